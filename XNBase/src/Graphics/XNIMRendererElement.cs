/*
 * A vertex value type holding a 3D position, a four-component color and a 2D texture coordinate,
 * plus the byte size and XNA vertex element table that describe this layout to the graphics
 * device.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNBase.Graphics
{
    public struct XNIMRendererElement
    {
        private Vector3 mPosition;
        private Vector4 mColor;
        private Vector2 mTextureCoordinate;

        public Vector3 Position
        {
            set { mPosition = value; }
            get { return mPosition; }
        }

        public Vector2 TextureCoordinate
        {
            set { mTextureCoordinate = value; }
            get { return mTextureCoordinate; }
        }

        public Vector4 Color
        {
            set { mColor = value; }
            get { return mColor; }
        }

        #region Vertex handling
        /// <summary>
        /// Nine floats, 36 bytes, covering the three fields in declaration order.
        /// </summary>
        public static int SizeInBytes
        {
            get { return sizeof(float) * (3 + 4 + 2); }
        }

        /// <summary>
        /// The offsets 0, 12 and 28 must follow the field order Position, Color, TextureCoordinate;
        /// reordering the fields without changing these offsets would pass mismatched data. The
        /// color is declared with texture-coordinate usage index 0 and the texture coordinate with
        /// index 1, so a shader reads them from those two semantics.
        /// </summary>
        public static readonly VertexElement[] VertexElements = new[]
                                                                      {
                                                                          new VertexElement(0, 0,
                                                                             VertexElementFormat.Vector3,
                                                                             VertexElementMethod.Default,
                                                                             VertexElementUsage.Position, 0),
                                                                         new VertexElement(0, sizeof(float) * 3,
                                                                            VertexElementFormat.Vector4,
                                                                            VertexElementMethod.Default,
                                                                            VertexElementUsage.TextureCoordinate, 0),
                                                                         new VertexElement(0, sizeof(float) * 7,
                                                                            VertexElementFormat.Vector2,
                                                                            VertexElementMethod.Default,
                                                                            VertexElementUsage.TextureCoordinate, 1)
                                                                        };
        #endregion
    };
}
