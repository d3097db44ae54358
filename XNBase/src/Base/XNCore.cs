using Microsoft.Xna.Framework;
using XNBase.Files;
using XNBase.Graphics;
using XNBase.Graphics.Objects;

namespace XNBase.Base
{
    /// <summary>
    /// The game class the framework's parts reach through XNInstance. A derived game sets
    /// mInstance, configures graphics in its constructor, and chains its overrides to these.
    /// </summary>
    public class XNCore : Game
    {
        protected static XNCore mInstance;

        protected GraphicsDeviceManager graphics;
        protected XNPath mPathes = new XNPath();
        protected XNSettings mSettings = new XNSettings();
        protected XNCamera mCamera = new XNCamera();
        protected XNInput mInput = new XNInput();
        protected XNTimer mTimer = new XNTimer();
        protected XNIMRenderer mIMRenderer = new XNIMRenderer();
        protected XNFontRenderer mFontRenderer = new XNFontRenderer();
        protected XNQuad mRenderQuad;

        public XNCore()
        {
            graphics = new GraphicsDeviceManager(this);
        }

        /// <summary>
        /// The running game, or null before a derived game sets it.
        /// </summary>
        public static XNCore XNInstance
        {
            get { return mInstance; }
        }

        /// <summary>
        /// Effects load from the content folder, which is the media path as it stands here.
        /// </summary>
        protected override void Initialize()
        {
            Content.RootDirectory = mPathes.MediaPath;
            mTimer.Init();
            base.Initialize();
        }

        protected override void LoadContent()
        {
            mIMRenderer.LoadContent();
            mRenderQuad = new XNQuad(Vector2.One);
            base.LoadContent();
        }

        /// <summary>
        /// Advances the clock and the input state once a frame.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            mTimer.Update(gameTime);
            mInput.Update();
            base.Update(gameTime);
        }

        /// <summary>
        /// Renders the lines queued during the frame.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            mIMRenderer.Draw();
            base.Draw(gameTime);
        }

        public XNPath Pathes
        {
            get { return mPathes; }
        }

        public XNSettings Settings
        {
            get { return mSettings; }
        }

        public XNCamera Camera
        {
            get { return mCamera; }
        }

        public XNInput Input
        {
            get { return mInput; }
        }

        public XNIMRenderer IMRenderer
        {
            get { return mIMRenderer; }
        }

        public XNFontRenderer FontRenderer
        {
            get { return mFontRenderer; }
        }

        /// <summary>
        /// A 1x1 quad centred on the origin, which sprites and glyphs scale to their size.
        /// </summary>
        public XNQuad RenderQuad
        {
            get { return mRenderQuad; }
        }

        /// <summary>
        /// Seconds since the game was initialised.
        /// </summary>
        public float PlayTime
        {
            get { return mTimer.CurrentSeconds; }
        }

        /// <summary>
        /// Seconds between the last two frames.
        /// </summary>
        public float ElapsedTime
        {
            get { return mTimer.ElapsedSeconds; }
        }

        public int BackBufferWidth
        {
            get { return GraphicsDevice.PresentationParameters.BackBufferWidth; }
        }

        public int BackBufferHeight
        {
            get { return GraphicsDevice.PresentationParameters.BackBufferHeight; }
        }
    }
}
