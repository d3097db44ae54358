// Stand-in for XNA Game Studio 3.1, written for this project: textures and render targets that
// keep their size and data.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SurfaceFormat
    {
        Color,
        Vector2,
        Single
    }

    public abstract class Texture : IDisposable
    {
        public abstract void Dispose();
    }

    public class Texture2D : Texture
    {
        private readonly int mWidth;
        private readonly int mHeight;
        private Array mData;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
        {
            mWidth = width;
            mHeight = height;
        }

        public int Width
        {
            get { return mWidth; }
        }

        public int Height
        {
            get { return mHeight; }
        }

        /// <summary>
        /// The array must hold exactly one element a texel.
        /// </summary>
        public void SetData<T>(T[] data) where T : struct
        {
            if (data == null || data.Length != mWidth * mHeight)
                throw new ArgumentException("The array must hold width x height elements.", "data");
            mData = (T[])data.Clone();
        }

        public void GetData<T>(T[] data) where T : struct
        {
            Array.Copy(mData, data, mData.Length);
        }

        public override void Dispose()
        {
            mData = null;
        }
    }

    public class RenderTarget2D
    {
        private readonly Texture2D mTexture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
        {
            mTexture = new Texture2D(graphicsDevice, width, height);
        }

        /// <summary>
        /// The texture that holds what was drawn into the target.
        /// </summary>
        public Texture2D GetTexture()
        {
            return mTexture;
        }
    }

    public enum VertexElementFormat
    {
        Vector2,
        Vector3,
        Vector4
    }

    public enum VertexElementMethod
    {
        Default
    }

    public enum VertexElementUsage
    {
        Position,
        TextureCoordinate
    }

    /// <summary>
    /// Describes one part of a vertex; nothing here reads it back.
    /// </summary>
    public struct VertexElement
    {
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
        }
    }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
        }
    }
}
