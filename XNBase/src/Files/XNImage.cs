using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using XNBase.Files.Tileset;
using static XNBase.Base.XNCore;

namespace XNBase.Files
{
    /// <summary>
    /// RGBA image from a TGA file or from a level stream, kept as Color[] in row-major order with
    /// y*Width+x indexing.
    /// </summary>
    public class XNImage
    {
        // Hier werden Colorinformationen im XNA's Colortype gespeichert (nötig für Content's)
		private Color[] mColorData;
        // Hier werden Colorinformationen als float's gespeichert, für plattformunahbängige Berechnung
        private float[] mFloatData;
        // Pfad des aktuell geladenen Bildes
        private string mFilename;
        // Breite des Bildes
        private int mWidth;
        // Höhe des Bildes
        private int mHeight;
        private string mName;
        private int mDataFormat;
        private int mPixelFormat; // Wobei dieser nie ganz deutlich zu entschlüsseln sein wird ;-)
        private int mElementsPerPixel;
        private int mByteSize;
        private int mFloatSize;
        private bool mReady;
		
		public XNImage()
		{
            mColorData    = null;
            mFloatData    = null;
            mFilename     = "";
            mWidth        = 0;
            mHeight       = 0;
            mName         = "";
            mDataFormat   = 0;
            mPixelFormat  = 0;
            mElementsPerPixel = 4;
            mByteSize     = 0;
            mFloatSize    = 0;
            mReady        = false;
		}

        /// <summary>
        /// Sizes only; the pixel array stays null, so GetPixel would fail until something is
        /// loaded.
        /// </summary>
        public XNImage( int width, int height )
		{
            mWidth = width;
            mHeight = height;
		}

        /// <summary>
        /// Writes what LoadFromFile reads: the header fields, then data format 0 with four RGBA
        /// bytes a pixel.
        /// </summary>
        public void SaveToFile(XNStream data)
        {
            data.write(mName ?? "");
            data.write(mWidth);
            data.write(mHeight);
            data.write(0);
            data.write(mPixelFormat);
            data.write(4);
            foreach (Color pixel in mColorData)
            {
                data.write(pixel.R);
                data.write(pixel.G);
                data.write(pixel.B);
                data.write(pixel.A);
            }
        }

        public void LoadFromTGAFile(string file)
        {
            XNFileStream filestream = new XNFileStream(file, XNFileAccessMode.Read);
            try
            {
                filestream.ByteOrdering = ByteOrdering.LittleEndian;
                // Der Header besteht aus 18 Bytes, ID, Colormaptype, Image-type, starghinformationen der Colormap (5 Bytes)
                // Wie auch, da keine vorhanden mit Typ 0, und dann Bildspezifikationen wie Width, Height, Bitsperpixel(-3Bytes), 
                // Der Rest ist dann "Image", wobei nach weitreichender Einsicht, in den Header die ERstreckung des Imagequaders 
                // in x und y Richtung der Ausdehung (von Kante zu Kante), die ID, der Colormaptype und der Imagetytpe interessieren
                // alles andere kann amn ohne Weiteres wegräumen
                byte id;
                filestream.read(out id);
                byte colorMapType;
                filestream.read(out colorMapType);
                byte imageType;
                filestream.read(out imageType);

                short colorMapFirstEntry;
                filestream.read(out colorMapFirstEntry);
                short colorMapLength;
                filestream.read(out colorMapLength);
                byte colorMapEntrySize;
                filestream.read(out colorMapEntrySize);
                short originX;
                filestream.read(out originX);
                short originY;
                filestream.read(out originY);
                short width; 
                filestream.read(out width);
                short height;
                filestream.read(out height);
                byte bitsPerPixel;
                filestream.read(out bitsPerPixel);
                byte imageDescriptor;
                filestream.read(out imageDescriptor);
                // Bit 5 of the descriptor clear means rows are stored bottom-up; they are placed
                // flipped so row 0 is the top.
                bool inverted = (imageDescriptor & 0x20) == 0;
                // The image ID field, id bytes long, comes between the header and the pixels.
                byte[] imageID;
                filestream.read(out imageID, id);

                mWidth = Math.Max((int)width, 0);
                mHeight = Math.Max((int)height, 0);
                // 4 bytes a pixel for 32-bit BGRA data, 3 for 24-bit BGR data, whose pixels are
                // opaque.
                mElementsPerPixel = bitsPerPixel / 8;
                mByteSize = mWidth * mHeight * mElementsPerPixel;
                mColorData = new Color[mWidth * mHeight];

                // TGA image types 9 and above are run-length encoded.
                if (imageType > 8)
                {
                    // RLE-Coded Data
                    LoadRLETGAData(filestream, inverted);
                }
                else
                {
                    byte[] image;
                    filestream.read(out image, mByteSize);
                    // A truncated file fills only as many pixels as it holds whole pixels; the rest
                    // stay default (transparent black).
                    int pixelCount = Math.Min(mColorData.Length, image.Length / Math.Max(mElementsPerPixel, 3));

                    if (!inverted)
                    {
                        for (int k = 0; k < pixelCount; k++)
                        {
                            // TGA stores pixels as BGRA, so bytes 2, 1, 0 become R, G, B.
                            mColorData[k] = new Color(image[k * mElementsPerPixel + 2],
                                image[k * mElementsPerPixel + 1],
                                image[k * mElementsPerPixel + 0],
                                mElementsPerPixel == 4 ? image[k * mElementsPerPixel + 3] : (byte)255);
                        }
                    }
                    else
                    {
                        int k = 0;
                        for (int y = mHeight - 1; y >= 0 && k < pixelCount; y--)
                        {
                            for (int x = 0; x < mWidth && k < pixelCount; x++)
                            {
                                mColorData[x + y * mWidth] = new Color(image[k * mElementsPerPixel + 2],
                                    image[k * mElementsPerPixel + 1],
                                    image[k * mElementsPerPixel + 0],
                                    mElementsPerPixel == 4 ? image[k * mElementsPerPixel + 3] : (byte)255);
                                k++;
                            }
                        }
                    }
                }            
            }
            finally
            {
                filestream.close();
            }
        }

        private void LoadRLETGAData(XNStream data, bool invert)
        {
            byte[] ti;
            // Reads the rest of the file, after the header and the image ID.
            data.read(out ti, (int)(data.Stream.Length - data.Stream.Position));

            int pixLength = 0;
            int pos = 0;
            Color[] colData = new Color[mWidth * mHeight];

            while (pixLength < colData.Length && pos < ti.Length)
            {
                if ((ti[pos] & 0x80) != 0)
                {
                    // A high bit marks a run packet; the low 7 bits hold count-1, so 0x83 repeats
                    // one pixel 4 times.
                    int rep = (ti[pos] - 127);
                    pos++;
                    if (pos + Math.Max(mElementsPerPixel, 3) > ti.Length)
                        break;
                    int repCounter = 0;
                    while (repCounter != rep && pixLength < colData.Length)
                    {
                        colData[pixLength] = new Color(ti[pos + 2],
                            ti[pos + 1],
                            ti[pos + 0],
                            mElementsPerPixel == 4 ? ti[pos + 3] : (byte)255);
                        repCounter++;
                        pixLength++;
                    }
                    pos += mElementsPerPixel;
                }
                else
                {
                    // A raw packet header 0x02 is followed by 3 literal pixels.
                    int raw = (ti[pos] + 1);
                    pos++;
                    int rawCounter = 0;
                    while (rawCounter != raw && pixLength < colData.Length && pos + Math.Max(mElementsPerPixel, 3) <= ti.Length)
                    {
                        colData[pixLength] = new Color(ti[pos + 2],
                            ti[pos + 1],
                            ti[pos + 0],
                            mElementsPerPixel == 4 ? ti[pos + 3] : (byte)255);
                        pos += mElementsPerPixel;
                        rawCounter++;
                        pixLength++;
                    }
                }
            }

            if (invert)
            {
                int k = 0;
                for (int y = mHeight - 1; y >= 0; y--)
                {
                    for (int x = 0; x < mWidth; x++)
                    {
                        // The flip relies on colData having exactly Width*Height entries; unfilled
                        // entries copy as transparent black.
                        mColorData[x + y * mWidth] = colData[k];
                        k++;
                    }
                }
            }
            else
            {
                mColorData = colData;
            }            
        }

        /// <summary>
        /// Level-stream image: header fields, then for data format 0 raw RGBA bytes in order, with
        /// no byte swap.
        /// </summary>
        public void LoadFromFile(XNStream data)
        {
            mColorData = null;
            mFloatData = null;
            mFilename = "";

            data.read(out mName);
            data.read(out mWidth);
            data.read(out mHeight);
            data.read(out mDataFormat);
            data.read(out mPixelFormat);
            data.read(out mElementsPerPixel);
            if (mDataFormat == 0)
            {
                mByteSize = mWidth * mHeight * mElementsPerPixel;
                byte[] image;
                data.read(out image, mByteSize);
                mColorData = new Color[mWidth * mHeight];
                int pixelCount = Math.Min(mColorData.Length, image.Length / 4);
                for (int k = 0; k < pixelCount; k++)
                {
                    mColorData[k] = new Color(image[k*4], 
                        image[k*4+1], 
                        image[k*4+2],
                        image[k*4+3]);
                }
            }                     
        }

        public Color GetPixel(int x, int y)
        {
            // Bounds are checked on the flat index only, so an x past the row width wraps into the
            // next row.
            if (y * mWidth + x < 0 || y * mWidth + x >= mColorData.Length)
                return Color.Black;
            return mColorData[y * mWidth + x];
        }

        /// <summary>
        /// Copies insertWidth x insertHeight pixels of image, from (sourceOffsetx, sourceOffsety)
        /// on, into this image at (atx, aty). Pixels outside either image are left out, so their
        /// places stay as they were (transparent in a new image).
        /// </summary>
        public void InsertImage(XNImage image, int atx, int aty, int insertWidth, int insertHeight, int sourceOffsetx, int sourceOffsety)
        {
            if (mColorData == null)
                mColorData = new Color[mWidth * mHeight];

            for (int y = 0; y < insertHeight; y++)
            {
                for (int x = 0; x < insertWidth; x++)
                {
                    int sourceX = sourceOffsetx + x;
                    int sourceY = sourceOffsety + y;
                    int targetX = atx + x;
                    int targetY = aty + y;
                    if (sourceX < 0 || sourceY < 0 || sourceX >= image.Width || sourceY >= image.Height ||
                        targetX < 0 || targetY < 0 || targetX >= mWidth || targetY >= mHeight)
                        continue;

                    mColorData[targetY * mWidth + targetX] = image.ColorData[sourceY * image.Width + sourceX];
                }
            }
        }

        public float[] FloatData
        {
            get { return mFloatData; }
        }

        public Color[] ColorData
        {
            get { return mColorData; }
        }

        public int Width
        {
            get { return mWidth; }
        }

        public int Height
        {
            get { return mHeight; }
        }
    }
}
