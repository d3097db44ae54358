// Stand-in for XNA Game Studio 3.1, written for this project: the members that it calls.
namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Three-component vector.
    /// </summary>
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3(Vector2 value, float z)
        {
            X = value.X;
            Y = value.Y;
            Z = z;
        }

        public static Vector3 Zero
        {
            get { return new Vector3(0, 0, 0); }
        }

        public static Vector3 Up
        {
            get { return new Vector3(0, 1, 0); }
        }
    }
}
