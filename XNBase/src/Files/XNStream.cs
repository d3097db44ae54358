/*
 * Abstract base that reads and writes primitives, XNA math types, length-prefixed strings and text
 * lines over a wrapped Stream. A file must be read with the same ByteOrdering it was written with.
 * writeByteOrdering and readByteOrdering let a file carry that setting in a single byte. Nothing
 * here assigns mStream, so a derived class must supply it before any read or write.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNBase.Files
{
    /// <summary>
    /// Binary reader/writer over a Stream that converts to and from the byte order in ByteOrdering.
    /// The default is BigEndian, the enum's zero value.
    /// </summary>
    public abstract class XNStream
    {
        protected Stream mStream;
        protected ByteOrdering mByteOrdering;

        public Stream Stream
        {
            get { return mStream; }
        }

        public int Size
        {
            get { return getSize(); }
            set { setSize(value); }
        }

        public int Position
        {
            get { return getPosition(); }
            set { setPosition(value); }
        }

        public ByteOrdering ByteOrdering
        {
            get { return mByteOrdering; }
            set { mByteOrdering = value; }
        }

        /// <summary>
        /// The finalizer closes the wrapped stream when this object is collected, even if close was
        /// never called.
        /// </summary>
        ~XNStream()
        {
            close();
        }

        /// <summary>
        /// A second call does nothing because mStream is already null. After closing, any other
        /// member throws on the null stream.
        /// </summary>
        public void close()
        {
            if(mStream != null)
                mStream.Close();
            mStream = null;
        }

        /// <summary>
        /// Truncates the stream to zero bytes and rewinds it, leaving it empty and ready to be
        /// written again.
        /// </summary>
        public void clear()
        {
            setSize(0);
            setPositionToBeginning();
        }

        /// <summary>
        /// The stream's long Length is cast to int, and getPosition does the same with Position.
        /// </summary>
        private int getSize()
        {
            return (int)mStream.Length;
        }

        private void setSize(int size)
        {
            mStream.SetLength(size);
        }

        private int getPosition()
        {
            return (int)mStream.Position;
        }

        private void setPosition(int position)
        {
            mStream.Seek(position, SeekOrigin.Begin);
        }

        public void setPositionToBeginning()
        {
            mStream.Seek(0, SeekOrigin.Begin);
        }

        public void setPositionToEnd()
        {
            mStream.Seek(0, SeekOrigin.End);
        }

        public void write(byte value)
        {
            mStream.WriteByte(value);
        }

        /// <summary>
        /// Keeps only the low byte of the char, so characters above 255 lose their high byte.
        /// </summary>
        public void write(char value)
        {
            mStream.WriteByte((byte)value);
        }

        /// <summary>
        /// BitConverter yields host byte order, and BigEndian reverses it. On a little-endian host,
        /// 1.0f is written as 3F 80 00 00 in BigEndian and 00 00 80 3F in LittleEndian.
        /// </summary>
        public void write(float value)
        {
            byte[] tempBytes = BitConverter.GetBytes(value);

            bool reverseBytes = mByteOrdering == ByteOrdering.BigEndian;
            if(!reverseBytes)
                mStream.Write(tempBytes, 0, 4);
            else
            {
                int length = tempBytes.Length;
                byte[] newTempBytes = new byte[length];
                for(int i = 0; i < length; ++i)
                    newTempBytes[i] = tempBytes[length-i-1];
                mStream.Write(newTempBytes, 0, 4);
            }
        }

        /// <summary>
        /// Uses the same reversal as the float overload. For example, 1 is written as 00 00 00 01
        /// in BigEndian on a little-endian host.
        /// </summary>
        public void write(int value)
        {
            byte[] tempBytes = BitConverter.GetBytes(value);

            bool reverseBytes = mByteOrdering == ByteOrdering.BigEndian; 
            if(!reverseBytes)
                mStream.Write(tempBytes, 0, 4);
            else
            {
                int length = tempBytes.Length;
                byte[] newTempBytes = new byte[length];
                for(int i = 0; i < length; ++i)
                    newTempBytes[i] = tempBytes[length-i-1];
                mStream.Write(newTempBytes, 0, 4);
            }
        }

        public void write(short value)
        {
            byte[] tempBytes = BitConverter.GetBytes(value);

            bool reverseBytes = mByteOrdering == ByteOrdering.BigEndian;
            if(!reverseBytes)
                mStream.Write(tempBytes, 0, 2);
            else
            {
                int length = tempBytes.Length;
                byte[] newTempBytes = new byte[length];
                for(int i = 0; i < length; ++i)
                    newTempBytes[i] = tempBytes[length-i-1];
                mStream.Write(newTempBytes, 0, 2);
            }
        }

        /// <summary>
        /// Writes one byte, 1 for true and 0 for false, regardless of byte order.
        /// </summary>
        public void write(bool value)
        {
            byte[] tempBytes = BitConverter.GetBytes(value);

            mStream.Write(tempBytes, 0, 1);
        }

        public void write(Vector2 value)
        {
            write(value.X);
            write(value.Y);
        }

        public void write(Vector3 value)
        {
            write(value.X);
            write(value.Y);
            write(value.Z);
        }

        public void write(Vector4 value)
        {
            write(value.X);
            write(value.Y);
            write(value.Z);
            write(value.W);
        }

        /// <summary>
        /// Each channel is stored as a float from 0 to 1, so a color takes 16 bytes; for example, R
        /// 255 is written as 1.0f.
        /// </summary>
        public void write(Color value)
        {
            write(value.R / 255.0f);
            write(value.G / 255.0f);
            write(value.B / 255.0f);
            write(value.A / 255.0f);
        }

        public void write(Quaternion value)
        {
            write(value.X);
            write(value.Y);
            write(value.Z);
            write(value.W);
        }

        /// <summary>
        /// Writes column by column (M11, M21, M31, M41, then the second column), and read(out
        /// Matrix) fills the fields in the same order.
        /// </summary>
        public void write(Matrix value)
        {
            write(value.M11);
            write(value.M21);
            write(value.M31);
            write(value.M41);
            write(value.M12);
            write(value.M22);
            write(value.M32);
            write(value.M42);
            write(value.M13);
            write(value.M23);
            write(value.M33);
            write(value.M43);
            write(value.M14);
            write(value.M24);
            write(value.M34);
            write(value.M44);
        }

        /// <summary>
        /// The prefix is an int in the current byte order, followed by one byte per char with the
        /// same low-byte truncation as write(char). read(out string) reads this format back.
        /// </summary>
        public void write(string value)
        {
            int length = value.Length;
            write(length);
            for(int i = 0; i < length; ++i)
            {
                byte ch = (byte)value[i];
                mStream.WriteByte(ch);
            }
        }

        /// <summary>
        /// Stores any value that Convert.ToInt32 accepts, such as an enum, as a 4-byte int;
        /// read&lt;T&gt; converts it back into an enum.
        /// </summary>
        public void write<T>(T value)
            where T : IConvertible
        {
            int intValue = Convert.ToInt32(value);
            write(intValue);
        }

        /// <summary>
        /// Writes the raw low bytes followed by CR LF, with no length prefix; readLine reads this
        /// back.
        /// </summary>
        public void writeLine(string value)
        {
            for(int i = 0; i < value.Length; ++i)
            {
                byte ch = (byte)value[i];
                mStream.WriteByte(ch);
            }
            mStream.WriteByte(13);
            mStream.WriteByte(10);
        }

        /// <summary>
        /// Records the current order as 0 for LittleEndian or 1 for BigEndian, the same codes
        /// readByteOrdering interprets.
        /// </summary>
        public void writeByteOrdering()
        {
            switch(mByteOrdering)
            {
                case ByteOrdering.LittleEndian:
                    mStream.WriteByte(0);
                    break;
                case ByteOrdering.BigEndian:
                    mStream.WriteByte(1);
                    break;

                default:
                    break;
            }
        }

        public void read(out byte value)
        {
            value = (byte)mStream.ReadByte();
        }

        public void read(out char value)
        {
            value = (char)mStream.ReadByte();
        }

        public void read(out float value)
        {
            byte[] tempBytes = new byte[4];
            mStream.Read(tempBytes, 0, 4);

            bool reverseBytes = mByteOrdering == ByteOrdering.BigEndian;
            if(!reverseBytes)
                value = BitConverter.ToSingle(tempBytes, 0);
            else
            {
                int length = tempBytes.Length;
                byte[] newTempBytes = new byte[length];
                for(int i = 0; i < length; ++i)
                    newTempBytes[i] = tempBytes[length - i - 1];
                value = BitConverter.ToSingle(newTempBytes, 0);
            }
        }

        public void read(out int value)
        {
            byte[] tempBytes = new byte[4];
            mStream.Read(tempBytes, 0, 4);

            bool reverseBytes = mByteOrdering == ByteOrdering.BigEndian;
            if(!reverseBytes)
                value = BitConverter.ToInt32(tempBytes, 0);
            else
            {
                int length = tempBytes.Length;
                byte[] newTempBytes = new byte[length];
                for(int i = 0; i < length; ++i)
                    newTempBytes[i] = tempBytes[length - i - 1];
                value = BitConverter.ToInt32(newTempBytes, 0);
            }
        }

        public void read(out short value)
        {
            byte[] tempBytes = new byte[2];
            mStream.Read(tempBytes, 0, 2);

            bool reverseBytes = mByteOrdering == ByteOrdering.BigEndian;
            if(!reverseBytes)
                value = BitConverter.ToInt16(tempBytes, 0);
            else
            {
                int length = tempBytes.Length;
                byte[] newTempBytes = new byte[length];
                for(int i = 0; i < length; ++i)
                    newTempBytes[i] = tempBytes[length - i - 1];
                value = BitConverter.ToInt16(newTempBytes, 0);
            }
        }

        public void read(out bool value)
        {
            byte[] tempBytes = new byte[1];
            mStream.Read(tempBytes, 0, 1);
            value = BitConverter.ToBoolean(tempBytes, 0);
        }

        /// <summary>
        /// The vector overloads read floats in component order, each in the current byte order.
        /// </summary>
        public void read(out Vector2 value)
        {
            float x, y;
            read(out x);
            read(out y);
            value = new Vector2(x, y);
        }

        public void read(out Vector3 value)
        {
            float x, y, z;
            read(out x);
            read(out y);
            read(out z);
            value = new Vector3(x, y, z);
        }

        public void read(out Vector4 value)
        {
            float x, y, z, w;
            read(out x);
            read(out y);
            read(out z);
            read(out w);
            value = new Vector4(x, y, z, w);
        }

        /// <summary>
        /// The inverse of write(Color): each float is scaled by 255 and cast to byte, which
        /// truncates the fraction.
        /// </summary>
        public void read(out Color value)
        {
            float r, g, b, a;
            read(out r);
            read(out g);
            read(out b);
            read(out a);
            value = new Color((byte)(r * 255.0f), (byte)(g * 255.0f), (byte)(b * 255.0f), (byte)(a * 255.0f));
        }

        /// <summary>
        /// Reads directly into the four fields in X, Y, Z, W order, matching write(Quaternion).
        /// </summary>
        public void read(out Quaternion value)
        {
            read(out value.X);
            read(out value.Y);
            read(out value.Z);
            read(out value.W);
        }

        public void read (out Matrix value)
        {
            float[] m = new float[16];
            read(out m[0]);
            read(out m[1]);
            read(out m[2]);
            read(out m[3]);
            read(out m[4]);
            read(out m[5]);
            read(out m[6]);
            read(out m[7]);
            read(out m[8]);
            read(out m[9]);
            read(out m[10]);
            read(out m[11]);
            read(out m[12]);
            read(out m[13]);
            read(out m[14]);
            read(out m[15]);

            value.M11 = m[0];
            value.M21 = m[1];
            value.M31 = m[2];
            value.M41 = m[3];
            value.M12 = m[4];
            value.M22 = m[5];
            value.M32 = m[6];
            value.M42 = m[7];
            value.M13 = m[8];
            value.M23 = m[9];
            value.M33 = m[10];
            value.M43 = m[11];
            value.M14 = m[12];
            value.M24 = m[13];
            value.M34 = m[14];
            value.M44 = m[15];
        }

        /// <summary>
        /// Reads an int length, then that many single bytes, each widened to a char. A length of
        /// zero or less returns an empty string.
        /// </summary>
        public void read(out string value)
        {
            int length;
            read(out length);
            value = "";
            for(int i = 0; i < length; ++i)
            {
                int ch = mStream.ReadByte();
                value += (char)ch;
            }
        }

        /// <summary>
        /// Reads up to length raw bytes, with no byte-order handling.
        /// </summary>
        public void read(out byte[] value, int length)
        {
            value = new byte[length];
            mStream.Read(value, 0, length);
        }

        /// <summary>
        /// T must be an enum type, because Enum.ToObject rejects other types with an
        /// ArgumentException.
        /// </summary>
        public void read<T>(out T value)
            where T : struct
        {
            int intValue;
            read(out intValue);

            value = (T)Enum.ToObject(typeof(T), intValue);
        }

        /// <summary>
        /// Ends a line at CR LF, a lone CR, a lone LF, a zero byte or the end of the stream, and
        /// never includes the terminator. After a lone CR, the following byte is pushed back with a
        /// one-byte seek, so the wrapped stream must support seeking. At end of stream it returns
        /// "", which callers cannot tell apart from a blank line.
        /// </summary>
        public void readLine(out string value)
        {
            value = "";
            while(true)
            {
                int ch = mStream.ReadByte();
                if(ch <= 0)
                    break;
                if(ch == 13)
                {
                    int nch = mStream.ReadByte();
                    if(nch < 0 || nch == 10)
                        break;
                    mStream.Seek(-1, SeekOrigin.Current);
                    break;
                }
                if(ch == 10)
                    break;
                else
                    value += (char)ch;
            }
        }

        /// <summary>
        /// Accepts only 0 and 1; any other byte leaves ByteOrdering unchanged.
        /// </summary>
        public void readByteOrdering()
        {
            byte[] tempBytes = new byte[1];
            mStream.Read(tempBytes, 0, 1);
            switch(tempBytes[0])
            {
                case 0:
                    mByteOrdering = ByteOrdering.LittleEndian;
                    break;
                case 1:
                    mByteOrdering = ByteOrdering.BigEndian;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Each byte becomes one char with the same code, with no text decoding.
        /// </summary>
        public string getAsString()
        {
            byte[] byteData = getAsByteArray();
            char[] charData = new char[byteData.Length];
            int i;

            for(i = 0; i < byteData.Length; ++i)
                charData[i] = (char)byteData[i];

            return new string(charData);
        }

        /// <summary>
        /// Rewinds to the start first, so the caller's position is lost; afterwards the position
        /// sits past whatever Read consumed.
        /// </summary>
        public byte[] getAsByteArray()
        {
            mStream.Position = 0;
            byte[] tempBytes = new byte[mStream.Length];
            mStream.Read(tempBytes, 0, tempBytes.Length);
            return tempBytes;
        }

        /// <summary>
        /// Leaves mStream null, so a derived class must assign it.
        /// </summary>
        protected XNStream()
        {
        }
    }
}
