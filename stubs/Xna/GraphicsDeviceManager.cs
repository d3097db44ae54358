// Stand-in for XNA Game Studio 3.1, written for this project: makes the device and keeps its
// presentation settings.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GraphicsDeviceInformation
    {
        private readonly PresentationParameters mPresentationParameters;

        internal GraphicsDeviceInformation(PresentationParameters presentationParameters)
        {
            mPresentationParameters = presentationParameters;
        }

        public PresentationParameters PresentationParameters
        {
            get { return mPresentationParameters; }
        }
    }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        private readonly GraphicsDeviceInformation mGraphicsDeviceInformation;

        internal PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation information)
        {
            mGraphicsDeviceInformation = information;
        }

        public GraphicsDeviceInformation GraphicsDeviceInformation
        {
            get { return mGraphicsDeviceInformation; }
        }
    }

    /// <summary>
    /// Keeps the preferred back-buffer size and the full-screen state, and applies them to the
    /// device when the game makes it and on ApplyChanges.
    /// </summary>
    public class GraphicsDeviceManager
    {
        private readonly Game mGame;
        private GraphicsDevice mDevice;
        private int mPreferredBackBufferWidth = 800;
        private int mPreferredBackBufferHeight = 600;
        private bool mIsFullScreen;
        private bool mSynchronizeWithVerticalRetrace = true;

        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

        public GraphicsDeviceManager(Game game)
        {
            mGame = game;
            game.mGraphicsDeviceManager = this;
        }

        /// <summary>
        /// Internal in this stub, whereas XNA's GraphicsDeviceManager exposes GraphicsDevice
        /// publicly.
        /// </summary>
        internal GraphicsDevice GraphicsDevice
        {
            get { return mDevice; }
        }

        public int PreferredBackBufferWidth
        {
            get { return mPreferredBackBufferWidth; }
            set { mPreferredBackBufferWidth = value; }
        }

        public int PreferredBackBufferHeight
        {
            get { return mPreferredBackBufferHeight; }
            set { mPreferredBackBufferHeight = value; }
        }

        /// <summary>
        /// In this stub the flag is only stored, because Apply never copies it into the
        /// presentation parameters; XNA uses it to choose the device's presentation interval.
        /// </summary>
        public bool SynchronizeWithVerticalRetrace
        {
            get { return mSynchronizeWithVerticalRetrace; }
            set { mSynchronizeWithVerticalRetrace = value; }
        }

        public void ToggleFullScreen()
        {
            mIsFullScreen = !mIsFullScreen;
            ApplyChanges();
        }

        /// <summary>
        /// Before the device exists the settings wait for it.
        /// </summary>
        public void ApplyChanges()
        {
            if (mDevice != null)
                Apply(mDevice.PresentationParameters);
        }

        internal void CreateDevice()
        {
            PresentationParameters parameters = new PresentationParameters();
            parameters.DeviceWindowHandle = mGame.Window.Handle;
            Apply(parameters);

            if (PreparingDeviceSettings != null)
                PreparingDeviceSettings(this, new PreparingDeviceSettingsEventArgs(new GraphicsDeviceInformation(parameters)));

            mDevice = new GraphicsDevice(parameters);
        }

        private void Apply(PresentationParameters parameters)
        {
            parameters.BackBufferWidth = mPreferredBackBufferWidth;
            parameters.BackBufferHeight = mPreferredBackBufferHeight;
            parameters.IsFullScreen = mIsFullScreen;
        }
    }
}
