// Stand-in for XNA Game Studio 3.1, written for this project: a Direct3D 9 device that keeps
// its state and draws no pixels.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum Blend
    {
        Zero,
        One,
        SourceAlpha,
        InverseSourceAlpha
    }

    public enum BlendFunction
    {
        Add
    }

    public enum CullMode
    {
        None,
        CullCounterClockwiseFace
    }

    public enum PrimitiveType
    {
        LineList,
        TriangleStrip
    }

    public class PresentationParameters
    {
        private int mBackBufferWidth;
        private int mBackBufferHeight;
        private bool mIsFullScreen;
        private IntPtr mDeviceWindowHandle;

        public int BackBufferWidth
        {
            get { return mBackBufferWidth; }
            set { mBackBufferWidth = value; }
        }

        public int BackBufferHeight
        {
            get { return mBackBufferHeight; }
            set { mBackBufferHeight = value; }
        }

        public bool IsFullScreen
        {
            get { return mIsFullScreen; }
            set { mIsFullScreen = value; }
        }

        /// <summary>
        /// The window or control that the device presents into.
        /// </summary>
        public IntPtr DeviceWindowHandle
        {
            get { return mDeviceWindowHandle; }
            set { mDeviceWindowHandle = value; }
        }
    }

    /// <summary>
    /// The fixed-function states the project sets, with Direct3D's defaults.
    /// </summary>
    public class RenderState
    {
        private bool mAlphaBlendEnable;
        private Blend mSourceBlend = Blend.One;
        private Blend mDestinationBlend = Blend.Zero;
        private BlendFunction mBlendFunction = BlendFunction.Add;
        private bool mDepthBufferWriteEnable = true;
        private CullMode mCullMode = CullMode.CullCounterClockwiseFace;

        public bool AlphaBlendEnable
        {
            get { return mAlphaBlendEnable; }
            set { mAlphaBlendEnable = value; }
        }

        public Blend SourceBlend
        {
            get { return mSourceBlend; }
            set { mSourceBlend = value; }
        }

        public Blend DestinationBlend
        {
            get { return mDestinationBlend; }
            set { mDestinationBlend = value; }
        }

        public BlendFunction BlendFunction
        {
            get { return mBlendFunction; }
            set { mBlendFunction = value; }
        }

        public bool DepthBufferWriteEnable
        {
            get { return mDepthBufferWriteEnable; }
            set { mDepthBufferWriteEnable = value; }
        }

        public CullMode CullMode
        {
            get { return mCullMode; }
            set { mCullMode = value; }
        }
    }

    /// <summary>
    /// Keeps the presentation parameters, render state, bound render target and vertex
    /// declaration. Clear and DrawUserPrimitives draw nothing.
    /// </summary>
    public class GraphicsDevice
    {
        private readonly PresentationParameters mPresentationParameters;
        private readonly RenderState mRenderState = new RenderState();
        private RenderTarget2D mRenderTarget;
        private VertexDeclaration mVertexDeclaration;

        internal GraphicsDevice(PresentationParameters presentationParameters)
        {
            mPresentationParameters = presentationParameters;
        }

        public PresentationParameters PresentationParameters
        {
            get { return mPresentationParameters; }
        }

        public RenderState RenderState
        {
            get { return mRenderState; }
        }

        public VertexDeclaration VertexDeclaration
        {
            get { return mVertexDeclaration; }
            set { mVertexDeclaration = value; }
        }

        public void Clear(Color color)
        {
        }

        /// <summary>
        /// Only slot 0 exists here; null binds the back buffer again.
        /// </summary>
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            if (renderTargetIndex != 0)
                throw new ArgumentOutOfRangeException("renderTargetIndex");
            mRenderTarget = renderTarget;
        }

        /// <summary>
        /// Null while the back buffer is bound.
        /// </summary>
        public RenderTarget2D GetRenderTarget(int renderTargetIndex)
        {
            if (renderTargetIndex != 0)
                throw new ArgumentOutOfRangeException("renderTargetIndex");
            return mRenderTarget;
        }

        /// <summary>
        /// As in XNA, drawing needs a vertex declaration on the device.
        /// </summary>
        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
        {
            if (mVertexDeclaration == null)
                throw new InvalidOperationException("A vertex declaration must be set before drawing.");
        }
    }
}
