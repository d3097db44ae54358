// Stand-in for XNA Game Studio 3.1, written for this project: the members that it calls.
namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// 32-bit RGBA colour, one byte a channel.
    /// </summary>
    public struct Color
    {
        private readonly byte mR;
        private readonly byte mG;
        private readonly byte mB;
        private readonly byte mA;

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
        }

        public byte G
        {
            get { return mG; }
        }

        public byte B
        {
            get { return mB; }
        }

        public byte A
        {
            get { return mA; }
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
