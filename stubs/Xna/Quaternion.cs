// Stand-in for XNA Game Studio 3.1, written for this project: XNStream reads and writes its
// four fields, and nothing else is called.
namespace Microsoft.Xna.Framework
{
    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;
    }
}
