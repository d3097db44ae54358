// Stand-in for XNA Game Studio 3.1, written for this project: the members that it calls.
namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// 32-bit RGBA colour, one byte a channel.
    /// </summary>
    public struct Color
    {
        private byte mR;
        private byte mG;
        private byte mB;
        private byte mA;

        public Color(byte r, byte g, byte b, byte a)
        {
            mR = r;
            mG = g;
            mB = b;
            mA = a;
        }

        public byte R
        {
            get { return mR; }
            set { mR = value; }
        }

        public byte G
        {
            get { return mG; }
            set { mG = value; }
        }

        public byte B
        {
            get { return mB; }
            set { mB = value; }
        }

        public byte A
        {
            get { return mA; }
            set { mA = value; }
        }

        public static Color Black
        {
            get { return new Color(0, 0, 0, 255); }
        }

        public static Color CornflowerBlue
        {
            get { return new Color(100, 149, 237, 255); }
        }
    }
}
