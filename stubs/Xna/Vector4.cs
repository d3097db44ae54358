// Stand-in for XNA Game Studio 3.1, written for this project: the members that it calls.
namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Four-component vector; the project keeps colours in it as 0..1 floats.
    /// </summary>
    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public static Vector4 One
        {
            get { return new Vector4(1, 1, 1, 1); }
        }
    }
}
