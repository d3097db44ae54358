using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNBase.Base;

namespace XNBase.Graphics
{
    /// <summary>
    /// A quad of the given size centred on the origin, drawn as two triangles. Texture
    /// coordinates run from texMin at the top-left corner to texMax at the bottom-right.
    /// </summary>
    public class XNQuad
    {
        protected XNIMRendererElement[] mVertices = new XNIMRendererElement[4];
        protected VertexDeclaration mVertexDecl;

        public XNQuad(Vector2 size)
            : this(size, 0, 1)
        {
        }

        public XNQuad(Vector2 size, float texMin, float texMax)
        {
            Vector2 half = size / 2;
            // Strip order: top-left, top-right, bottom-left, bottom-right.
            for (int i = 0; i < 4; i++)
            {
                bool right = i % 2 == 1;
                bool bottom = i > 1;
                mVertices[i].Position = new Vector3(right ? half.X : -half.X, bottom ? -half.Y : half.Y, 0);
                mVertices[i].Color = Vector4.One;
                mVertices[i].TextureCoordinate = new Vector2(right ? texMax : texMin, bottom ? texMax : texMin);
            }

            mVertexDecl = new VertexDeclaration(XNCore.XNInstance.GraphicsDevice, XNIMRendererElement.VertexElements);
        }

        public void Draw()
        {
            GraphicsDevice device = XNCore.XNInstance.GraphicsDevice;
            device.VertexDeclaration = mVertexDecl;
            device.DrawUserPrimitives(PrimitiveType.TriangleStrip, mVertices, 0, 2);
        }
    }
}
