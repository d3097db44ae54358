// Stand-in for XNA Game Studio 3.1, written for this project: the game loop over WinForms.
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four
    }

    /// <summary>
    /// Handed to Update and Draw; the project reads nothing from it.
    /// </summary>
    public class GameTime
    {
        internal GameTime()
        {
        }
    }

    /// <summary>
    /// The game's own window, a WinForms form.
    /// </summary>
    public class GameWindow
    {
        internal readonly Form mForm = new Form();

        public IntPtr Handle
        {
            get { return mForm.Handle; }
        }
    }

    /// <summary>
    /// Run shows the window, makes the device, calls Initialize (whose base calls LoadContent),
    /// then pumps the window messages and calls Update and Draw about 60 times a second until
    /// Exit.
    /// </summary>
    public class Game : IDisposable
    {
        private static readonly TimeSpan sTargetElapsedTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        private readonly GameWindow mWindow = new GameWindow();
        private readonly ContentManager mContent = new ContentManager();
        internal GraphicsDeviceManager mGraphicsDeviceManager;
        private bool mExiting;

        public Game()
        {
            Keyboard.Listen();
        }

        public GameWindow Window
        {
            get { return mWindow; }
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return mGraphicsDeviceManager == null ? null : mGraphicsDeviceManager.GraphicsDevice; }
        }

        public ContentManager Content
        {
            get { return mContent; }
        }

        public void Run()
        {
            mExiting = false;
            mWindow.mForm.Show();
            mGraphicsDeviceManager.CreateDevice();
            Initialize();

            Stopwatch clock = Stopwatch.StartNew();
            while (true)
            {
                Application.DoEvents();
                if (mExiting)
                    break;

                GameTime gameTime = new GameTime();
                Update(gameTime);
                Draw(gameTime);

                TimeSpan rest = sTargetElapsedTime - clock.Elapsed;
                if (rest > TimeSpan.Zero)
                    Thread.Sleep(rest);
                clock.Restart();
            }
        }

        public void Exit()
        {
            mExiting = true;
        }

        public void Dispose()
        {
            mWindow.mForm.Dispose();
        }

        protected virtual void Initialize()
        {
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        protected virtual void Update(GameTime gameTime)
        {
        }

        protected virtual void Draw(GameTime gameTime)
        {
        }
    }
}
