/*
 * Hosts an XNA game loop inside a Windows Forms window and drives a fluid simulation with the
 * mouse. The constructor shows a WaterWindow, points the graphics device and mouse polling at its
 * render panel, hides the separate XNA form whenever it gains focus, and exits the game when the
 * window is disposed. Initialize reads settings.cfg for the content path, resolution and
 * fullscreen flag. LoadContent registers three shader effects and creates the water object. Each
 * Update then feeds panel-relative mouse input into that object before Draw renders it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using XNBase.Base;
using XNBase.Files;
using XNBase.Graphics;
using XNBase.Graphics.Objects;

namespace WaterSim
{
    public class WaterCore : XNBase.Base.XNCore
    {
        #region Singleton
        /// <summary>
        /// Creates the instance on first access and afterwards returns the stored mInstance, cast
        /// back to WaterCore.
        /// </summary>
        public static WaterCore Instance
        {
            get
            {
                if (mInstance != null)
                    return (WaterCore)mInstance;
                mInstance = new WaterCore();
                return (WaterCore)mInstance;
            }
        }
        #endregion

        #region Protected Members
        protected WaterSim.Objects.WaterObject mWaterObject;

        protected Dictionary<string, XNEffect> mEffects = new Dictionary<string, XNEffect>();
        #endregion

        #region Private Members
        /// <summary>
        /// this is the area that should be clickable and represents the actual Xna drawing area
        /// </summary>
        private Control mRenderSurface;
        /// <summary>
        /// Set by MouseDown on the panel and cleared in Update once all three buttons are up, so a
        /// drag that starts outside the panel never stirs the fluid.
        /// </summary>
        private bool mClickedOnRenderWindow;

        private Vector2 mClickDist = Vector2.Zero;
        private int mOldMouseWheelPos;
        private Vector2 mOldMousePos;

        /// <summary>
        /// This is where we add our custom GUI
        /// </summary>
        private WaterWindow mWaterWindow;
        #endregion

        #region Protected Members
        protected XNFont mFont;

        #endregion

        private WaterCore()
        {
            #region Window
            // The window must exist and mRenderSurface must be assigned before the handlers below
            // and Mouse.WindowHandle read the panel's handle.
            mWaterWindow = new WaterWindow();
            mWaterWindow.Show();
            mRenderSurface = mWaterWindow.mRenderPanel;
            mWaterWindow.Disposed += this.Exit;
            #endregion

            #region Register Event-Handlers

            mRenderSurface.Resize += this.Resize;
            mRenderSurface.MouseDown += new System.Windows.Forms.MouseEventHandler(MouseClickedOnRenderPanel);
            
            #region XNA Window Event-Handlers

            // Mouse.GetState reports coordinates relative to the render panel, which Update
            // relies on to normalize them.
            Mouse.WindowHandle = mRenderSurface.Handle;

            // The game's own window is reached as a Form so it can be hidden whenever it gains
            // focus, leaving only the panel visible.
            Form xnaWindowForm = (Form)Form.FromHandle(this.Window.Handle);
            xnaWindowForm.GotFocus += new System.EventHandler(xnaWindow_GotFocus);

            #endregion
           
            // Device creation then presents into the render panel instead of the XNA window.
            graphics.PreparingDeviceSettings += new System.EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);

            #endregion
        }

        private void Exit(object sender, EventArgs arg) { this.Exit(); }

        private void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            e.GraphicsDeviceInformation.PresentationParameters.DeviceWindowHandle = mRenderSurface.Handle;
        }

        private void Resize(object sender, EventArgs e)
        {
            // Sizes below 1 pixel, which a collapsed panel can report, are skipped so the back
            // buffer never gets a zero dimension.
            if (mRenderSurface.Width < 1 || mRenderSurface.Height < 1)
                return;
            graphics.PreferredBackBufferWidth = mRenderSurface.Width;
            graphics.PreferredBackBufferHeight = mRenderSurface.Height;
            graphics.ApplyChanges();
        }
        private void xnaWindow_GotFocus(object sender, EventArgs e)
        {
            ((Form)sender).Visible = false; //<- As i couldn't get it work with WindowStyle.None, i had to do "a bit" more
        }
        private void MouseClickedOnRenderPanel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            mClickedOnRenderWindow = true;
        }

        protected override void Initialize()
        {
            // Settings must load before the lookups below, and each value is cast directly to
            // string, int or bool.
            this.mSettings = new XNSettings();
            this.mSettings.Load(@"settings.cfg");

            mPathes.MediaPath = (string)Instance.Settings["Content"]["ContentPath"];
            graphics.PreferredBackBufferWidth = (int)Instance.Settings["Display"]["ResX"];
            graphics.PreferredBackBufferHeight = (int)Instance.Settings["Display"]["ResY"];

            // Fullscreen is toggled after the resolution is set, and ApplyChanges then commits
            // everything in one step.
            if ((bool)Instance.Settings["Display"]["Fullscreen"])
                graphics.ToggleFullScreen();

            graphics.SynchronizeWithVerticalRetrace = true;
            graphics.ApplyChanges();

            mCamera.ViewWidth = 40;
            base.Initialize();
        }

        public Dictionary<string, XNEffect> Effects {
           get{return mEffects;}
        }

        protected override void LoadContent()
        {

            // Each effect is added only if its key is missing, so a repeated LoadContent never
            // calls Dictionary.Add with a duplicate key, which would throw.
            if (!mEffects.Keys.Contains("shaders/SimpleTex"))
                mEffects.Add("shaders/SimpleTex", new XNEffect("shaders/SimpleTex"));

            if (!mEffects.Keys.Contains("shaders/Simple"))
                mEffects.Add("shaders/Simple", new XNEffect("shaders/Simple"));

            if (!mEffects.Keys.Contains("shaders/Tile"))
                mEffects.Add("shaders/Tile", new XNEffect("shaders/Tile"));

            // This assignment must follow the registration above, since indexing a missing key
            // throws.
            Instance.IMRenderer.Effect = mEffects["shaders/Simple"];
            
            Instance.FontRenderer.Effect = mEffects["shaders/Tile"];

            mFont = new XNFont("fonts/arialR");
            mWaterObject = new Objects.WaterObject();
            base.LoadContent();

        }

        protected override void UnloadContent()
        {
            
        }

        protected override void Update(GameTime gameTime)
        {

            if (base.Input.KeyGotPressed(Keys.Escape))
            {
                this.Exit();
            }

            if (Mouse.GetState().LeftButton == ButtonState.Released && Mouse.GetState().RightButton == ButtonState.Released
                && Mouse.GetState().MiddleButton == ButtonState.Released)
                mClickedOnRenderWindow = false;

            Vector2 lPos;

            // Dividing by the panel size gives coordinates in 0 to 1 within the panel. For
            // example, (400, 150) on an 800x600 panel becomes (0.5, 0.25).
            lPos = new Vector2(Mouse.GetState().X / (float)mRenderSurface.Width, Mouse.GetState().Y / (float)mRenderSurface.Height);

            // Only a press that began on the render panel stirs the fluid.
            mWaterObject.AddInk = mClickedOnRenderWindow && Mouse.GetState().LeftButton == ButtonState.Pressed;
            mWaterObject.AddForceB = mClickedOnRenderWindow && Mouse.GetState().RightButton == ButtonState.Pressed;
            mWaterObject.InkPos =lPos;

            // K flips the water object's ShowAll flag on each fresh press.
            if (mInput.KeyGotPressed(Keys.K))
                mWaterObject.ShowAll = !mWaterObject.ShowAll;

            // The water updates only after this frame's ink, force and position are set.
            mWaterObject.Update();
            base.Update(gameTime);
                
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);
            mWaterObject.Draw(0);

            // Alpha blending is enabled after the water is drawn, so it affects what base.Draw
            // renders.
            GraphicsDevice.RenderState.AlphaBlendEnable = true;

            base.Draw(gameTime);
        }
        
    }
}
