/*
 * Runs a fluid simulation on the GPU over a 256x256 grid and draws the result to the back buffer.
 * The constructor creates ping-pong render target managers for velocity, ink, pressure and a water
 * field, plus single targets for divergence, vorticity and diffusion, and registers shader effects
 * in the shared WaterCore effect table. Draw initialises the targets on its first call and then
 * advances one step. Velocity is advected, diffused, pushed by the user impulse, passed through
 * the Divergence, Jacobi and Gradient shaders, and given vorticity; ink and water are then
 * advected through the new velocity. Stages hand data on by drawing into the target bound with Set
 * while sampling a manager's InactiveRenderTarget, then calling SwitchActiveRenderTarget. Update
 * and the properties feed keyboard and pointer input into the impulse position and the flags that
 * Draw reads.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using XNBase.Graphics;
using XNBase.RenderItems;
using Microsoft.Xna.Framework.Input;
using XNBase.Base;

namespace WaterSim.Objects
{
    /// <summary>
    /// State carries over between frames in the render targets, while mInit, mOldTime and
    /// mOldInkPos hold the per-frame bookkeeping that Draw updates at its end.
    /// </summary>
    public class WaterObject
    {
        /// <summary>
        /// Number of Jacobi passes for both the diffusion solve and the pressure solve. Each pass
        /// also runs DrawBorders, so one frame runs 2 x 50 = 100 Jacobi passes, each with its own
        /// border pass.
        /// </summary>
        protected int mIterations = 50;

        /// <summary>
        /// Grid size in texels for every target created in the constructor. mInvDim and the fixed
        /// shader parameters are derived from these values, so a change only takes effect at
        /// construction.
        /// </summary>
        protected int mWidth = 256;
        protected int mHeight = 256;

        /// <summary>
        /// Draw uses this for the diffusion alpha = 1/(viscosity*dt). With 0.001 and dt 0.056 that
        /// is about 17857, and rbeta = 1/(4+alpha) is about 0.000056.
        /// </summary>
        protected float mViscosity = 0.001F;

        /// <summary>
        /// Passed as xImpulseRadius to both the AddForce and AddInk shaders, so force and ink share
        /// one footprint.
        /// </summary>
        protected float mInfluenceRadius = 0.0008F;
        /// <summary>
        /// mAngle and mForce are changed by Update through the A/D and W/S keys, and AddForce
        /// combines them into a vector.
        /// </summary>
        protected float mAngle = (3 * (float)Math.PI)/4;
        protected float mForce = 50.0F;
        /// <summary>
        /// Holds the default step only until the first Draw. Init uses it to back-date mOldTime,
        /// and after that Draw replaces it with the measured time between calls.
        /// </summary>
        protected float mDeltaTime = 0.056F;
        /// <summary>
        /// The constructor turns this into mRDX and mHalfRDX; at 1.0 they stay 1 and 0.5.
        /// </summary>
        protected float mGridSize = 1.0F;

        /// <summary>
        /// These initial values are overwritten by the constructor from mGridSize.
        /// </summary>
        protected float mRDX = 1.0F / 1.0F;
        protected float mHalfRDX = 0.5F / 1.0F;

        /// <summary>
        /// Written once into the Vorticity effect's xVortScale, and only when that effect is first
        /// created.
        /// </summary>
        protected float mVorticityScale = 1.0F;
        /// <summary>
        /// Written once into AdvectWater's xBeta, under the same first-creation rule as the other
        /// fixed parameters.
        /// </summary>
        protected float mWaterBeta = 0.8F;

        protected XNRenderTargetManager mVelocityTex; //because vector3 not supported
        protected XNRenderTargetManager mInkTex;
        protected XNRenderTargetManager mWaterTex; //because float16 not supported
        protected XNRenderTargetManager mPressureTex; //because float16 not supported
        /// <summary>
        /// These three have no ping-pong partner. mDivergenceTex and mVorticityTex are redrawn
        /// within a frame before they are read; mDiffusionTex is only cleared in Init.
        /// </summary>
        protected RenderTarget2D mDivergenceTex;
        protected RenderTarget2D mVorticityTex;
        protected RenderTarget2D mDiffusionTex;

        /// <summary>
        /// mQuad carries every simulation pass; mRenderQuad, sized 2x2, draws results to the
        /// screen.
        /// </summary>
        protected XNQuad mQuad;
        protected XNQuad mRenderQuad;

        /// <summary>
        /// Draw sets this once Init has cleared and filled the targets, so initialisation happens
        /// on the first draw rather than in the constructor.
        /// </summary>
        protected bool mInit = false;

        /// <summary>
        /// Size of one texel in texture coordinates: 1/256 = 0.00390625 on each axis. Most passes
        /// upload it as xInvDim.
        /// </summary>
        protected Vector2 mInvDim;

        /// <summary>
        /// Impulse centre in 0..1 texture space. mOldInkPos holds the value from the end of the
        /// previous Draw, and AddForce turns the difference between the two into the force.
        /// </summary>
        protected Vector2 mInkPos = new Vector2(0.5f, 0.5f);
        protected Vector2 mOldInkPos = new Vector2(0.5f, 0.5f);

        protected bool mForceEnabled = false;
        /// <summary>
        /// mAddInk and mAddForce gate the impulse passes in AddForce. mShowAll switches Draw to a
        /// four-panel view and changes how InkPos maps its input.
        /// </summary>
        protected bool mAddInk = false;
        protected bool mAddForce = false;
        protected bool mShowAll = false;

        /// <summary>
        /// PlayTime at the end of the last Draw; Draw subtracts it from the current PlayTime to get
        /// mDeltaTime.
        /// </summary>
        protected float mOldTime = 0.0f;

        /// <summary>
        /// Allocates targets and quads, then creates any missing effects. Effects live in the
        /// shared WaterCore.Instance.Effects table and get their fixed parameters only when their
        /// key is absent, so a later instance reuses the first one's effects and values as they
        /// stand. Target contents are not set here; Init does that on the first Draw.
        /// </summary>
        public WaterObject()
        {
            // mRDX and mHalfRDX must be set before the effect blocks below upload them.
            mRDX = 1.0F / mGridSize;
            mHalfRDX = 0.5F / mGridSize;

            // Velocity uses two floats per texel (Vector2); pressure and water use one float
            // (Single); ink uses the manager's default format.
            mVelocityTex = new XNRenderTargetManager(1, mWidth, mHeight, SurfaceFormat.Vector2);
            mVelocityTex.LoadContent();

            mInkTex = new XNRenderTargetManager(1, mWidth, mHeight);
            mInkTex.LoadContent();

            mPressureTex = new XNRenderTargetManager(1, mWidth, mHeight, SurfaceFormat.Single);
            mPressureTex.LoadContent();

            mWaterTex = new XNRenderTargetManager(1, mWidth, mHeight, SurfaceFormat.Single);
            mWaterTex.LoadContent();

            // These three are plain RenderTarget2D objects, bound directly with SetRenderTarget
            // rather than through a manager.
            mDivergenceTex = new RenderTarget2D(WaterCore.Instance.GraphicsDevice, mWidth, mHeight, 0, SurfaceFormat.Single);
            mVorticityTex = new RenderTarget2D(WaterCore.Instance.GraphicsDevice, mWidth, mHeight, 0, SurfaceFormat.Single);
            mDiffusionTex = new RenderTarget2D(WaterCore.Instance.GraphicsDevice, mWidth, mHeight, 0, SurfaceFormat.Vector2);

            mInvDim = new Vector2(1.0f / mWidth, 1.0f / mHeight);

            // With 256 texels, the size passed here is 2 - 4/256 = 1.984375 on both axes, and the
            // other two arguments are 1/256 and 255/256.
            mQuad = new XNQuad(new Vector2(2 - (mInvDim.X * 4), 2 - (mInvDim.Y * 4)), mInvDim.X, 1 - mInvDim.X);
            mRenderQuad = new XNQuad(new Vector2(2, 2));

            // Every block below follows the same pattern: build the effect once, register it, and
            // set the parameters that stay fixed for the run. Per-frame inputs such as textures
            // and xDt are set by the stage methods.
            if (!WaterCore.Instance.Effects.Keys.Contains("shaders/Simple"))
            {
                XNEffect temp = new XNEffect("shaders/Simple");
                WaterCore.Instance.Effects.Add("shaders/Simple", temp);
            }

            if (!WaterCore.Instance.Effects.Keys.Contains("shaders/WaterShader"))
            {
                XNEffect temp = new XNEffect("shaders/WaterShader");
                WaterCore.Instance.Effects.Add("shaders/WaterShader", temp);
            }


            if (!WaterCore.Instance.Effects.Keys.Contains("shaders/Advect"))
            {
                XNEffect temp = new XNEffect("shaders/Advect");
                WaterCore.Instance.Effects.Add("shaders/Advect", temp);

                temp.Parameters["xViewportSize"].SetValue(new Vector2(mWidth, mHeight));
                temp.Parameters["xInvDim"].SetValue(new Vector2(1.0F / mWidth, 1.0F / mHeight));
                temp.Parameters["xRDX"].SetValue(mRDX);
                temp.Parameters["xHalfrdx"].SetValue(mHalfRDX);
            }

            if (!WaterCore.Instance.Effects.Keys.Contains("shaders/AdvectWater"))
            {
                XNEffect temp = new XNEffect("shaders/AdvectWater");
                WaterCore.Instance.Effects.Add("shaders/AdvectWater", temp);

                temp.Parameters["xViewportSize"].SetValue(new Vector2(mWidth, mHeight));
                temp.Parameters["xInvDim"].SetValue(new Vector2(1.0F / mWidth, 1.0F / mHeight));
                temp.Parameters["xHalfrdx"].SetValue(mHalfRDX);
                temp.Parameters["xBeta"].SetValue(mWaterBeta);
            }

            if (!WaterCore.Instance.Effects.Keys.Contains("shaders/Jacobi"))
            {
                XNEffect temp = new XNEffect("shaders/Jacobi");
                WaterCore.Instance.Effects.Add("shaders/Jacobi", temp);

                temp.Parameters["xViewportSize"].SetValue(new Vector2(mWidth, mHeight));
                temp.Parameters["xInvDim"].SetValue(new Vector2(1.0F / mWidth, 1.0F / mHeight));
                temp.Parameters["xHalfrdx"].SetValue(mHalfRDX);
            }

            if (!WaterCore.Instance.Effects.Keys.Contains("shaders/AddForce"))
            {
                XNEffect temp = new XNEffect("shaders/AddForce");
                WaterCore.Instance.Effects.Add("shaders/AddForce", temp);

                temp.Parameters["xViewportSize"].SetValue(new Vector2(mWidth, mHeight));
                temp.Parameters["xInvDim"].SetValue(new Vector2(1.0F / mWidth, 1.0F / mHeight));
                temp.Parameters["xHalfrdx"].SetValue(mHalfRDX);
            }

            if (!WaterCore.Instance.Effects.Keys.Contains("shaders/AddInk"))
            {
                XNEffect temp = new XNEffect("shaders/AddInk");
                WaterCore.Instance.Effects.Add("shaders/AddInk", temp);

                temp.Parameters["xViewportSize"].SetValue(new Vector2(mWidth, mHeight));
                temp.Parameters["xInvDim"].SetValue(new Vector2(1.0F / mWidth, 1.0F / mHeight));
                temp.Parameters["xHalfrdx"].SetValue(mHalfRDX);
            }

            if (!WaterCore.Instance.Effects.Keys.Contains("shaders/AddWater"))
            {
                XNEffect temp = new XNEffect("shaders/AddWater");
                WaterCore.Instance.Effects.Add("shaders/AddWater", temp);
                temp.Parameters["xViewportSize"].SetValue(new Vector2(mWidth, mHeight));
                temp.Parameters["xInvDim"].SetValue(new Vector2(1.0F / mWidth, 1.0F / mHeight));
            }

            if (!WaterCore.Instance.Effects.Keys.Contains("shaders/Divergence"))
            {
                XNEffect temp = new XNEffect("shaders/Divergence");
                WaterCore.Instance.Effects.Add("shaders/Divergence", temp);

                temp.Parameters["xViewportSize"].SetValue(new Vector2(mWidth, mHeight));
                temp.Parameters["xInvDim"].SetValue(new Vector2(1.0F / mWidth, 1.0F / mHeight));
                temp.Parameters["xHalfrdx"].SetValue(mHalfRDX);
            }

            if (!WaterCore.Instance.Effects.Keys.Contains("shaders/Gradient"))
            {
                XNEffect temp = new XNEffect("shaders/Gradient");
                WaterCore.Instance.Effects.Add("shaders/Gradient", temp);

                temp.Parameters["xViewportSize"].SetValue(new Vector2(mWidth, mHeight));
                temp.Parameters["xInvDim"].SetValue(new Vector2(1.0F / mWidth, 1.0F / mHeight));
                temp.Parameters["xHalfrdx"].SetValue(mHalfRDX);
            }

            if (!WaterCore.Instance.Effects.Keys.Contains("shaders/Vorticity"))
            {
                XNEffect temp = new XNEffect("shaders/Vorticity");
                WaterCore.Instance.Effects.Add("shaders/Vorticity", temp);

                temp.Parameters["xViewportSize"].SetValue(new Vector2(mWidth, mHeight));
                temp.Parameters["xInvDim"].SetValue(new Vector2(1.0F / mWidth, 1.0F / mHeight));
                temp.Parameters["xHalfrdx"].SetValue(mHalfRDX);
                temp.Parameters["xVortScale"].SetValue(mVorticityScale);
            }

            if (!WaterCore.Instance.Effects.Keys.Contains("shaders/Copy"))
            {
                XNEffect temp = new XNEffect("shaders/Copy");
                WaterCore.Instance.Effects.Add("shaders/Copy", temp);

                temp.Parameters["xViewportSize"].SetValue(new Vector2(mWidth, mHeight));
            }

            if (!WaterCore.Instance.Effects.Keys.Contains("shaders/Borders"))
            {
                XNEffect temp = new XNEffect("shaders/Borders");
                WaterCore.Instance.Effects.Add("shaders/Borders", temp);

                temp.Parameters["xInvDim"].SetValue(new Vector2(1.0F / mWidth, 1.0F / mHeight));
                temp.Parameters["xViewportSize"].SetValue(new Vector2(mWidth, mHeight));
            }
        }

        /// <summary>
        /// Prepares the targets for the first step. It clears both targets of the velocity, ink and
        /// pressure managers, fills both water targets with the AddWater shader, clears the three
        /// single targets, and returns output to the back buffer.
        /// </summary>
        private void Init()
        {
            // Runs for indices 0 and 1 so both halves of every ping-pong pair start from the same
            // contents, whichever one is read first.
            for (int i = 0; i < 2; i++)
            {
                mVelocityTex.SetActiveRenderTarget(0, i);
                // Velocity is cleared to zero in all four channels, so the fluid starts at rest.
                WaterCore.Instance.GraphicsDevice.Clear(new Color(0, 0, 0, 0));

                mInkTex.SetActiveRenderTarget(0, i);
                WaterCore.Instance.GraphicsDevice.Clear(Color.Black);

                mPressureTex.SetActiveRenderTarget(0, i);
                WaterCore.Instance.GraphicsDevice.Clear(Color.Black);

                mWaterTex.SetActiveRenderTarget(0, i);
                // Water is not cleared; it is drawn by AddWater over the quad, which gives the
                // initial water field.
                WaterCore.Instance.Effects["shaders/AddWater"].Begin();
                for (int j = 0; j < WaterCore.Instance.Effects["shaders/AddWater"].CurrentTechnique.Passes.Count; j++)
                {
                    WaterCore.Instance.Effects["shaders/AddWater"].CurrentTechnique.Passes[j].Begin();
                    mQuad.Draw();
                    WaterCore.Instance.Effects["shaders/AddWater"].CurrentTechnique.Passes[j].End();
                }
                WaterCore.Instance.Effects["shaders/AddWater"].End();
            }

            WaterCore.Instance.GraphicsDevice.SetRenderTarget(0, mDivergenceTex);
            WaterCore.Instance.GraphicsDevice.Clear(Color.Black);

            WaterCore.Instance.GraphicsDevice.SetRenderTarget(0, mVorticityTex);
            WaterCore.Instance.GraphicsDevice.Clear(Color.Black);

            WaterCore.Instance.GraphicsDevice.SetRenderTarget(0, mDiffusionTex);
            WaterCore.Instance.GraphicsDevice.Clear(Color.Black);

            // Sends output back to the screen so the caller's later drawing does not land in a
            // simulation target.
            XNRenderTargetManager.SetBackbuffer();
            
            // Starts the clock one default step before initialisation, so the first dt is that
            // step and not zero or the total play time.
            mOldTime = WaterCore.Instance.PlayTime - mDeltaTime;
        }

        /// <summary>
        /// Draws the water to a texture. Also blits to back buffer for testing.
        /// </summary>
        public void Draw(int channel)
        {
            // Init uses the graphics device, so it runs lazily here on the first frame rather than
            // at construction.
            if (!mInit)
            {
                Init();
                mInit = true;
            }

            // Measured step since the previous Draw. Because Init back-dates mOldTime, the first
            // value is 0.056. Every stage below reads this field, so it must be set before them.
            mDeltaTime = WaterCore.Instance.PlayTime - mOldTime;

            //Store render state vars
            bool alphaBlend = WaterCore.Instance.GraphicsDevice.RenderState.AlphaBlendEnable;
            Blend destBlend = WaterCore.Instance.GraphicsDevice.RenderState.DestinationBlend;
            Blend sourceBlend = WaterCore.Instance.GraphicsDevice.RenderState.SourceBlend;
            bool depthWrite = WaterCore.Instance.GraphicsDevice.RenderState.DepthBufferWriteEnable;
            BlendFunction blendFunc = WaterCore.Instance.GraphicsDevice.RenderState.BlendFunction;
            CullMode cull = WaterCore.Instance.GraphicsDevice.RenderState.CullMode;

            //Set them to new required values.
            WaterCore.Instance.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            // Blending is switched off so each pass replaces its target with the shader output,
            // and culling is off so the quads draw whatever their winding.
            WaterCore.Instance.GraphicsDevice.RenderState.SourceBlend = Blend.One;
            WaterCore.Instance.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            WaterCore.Instance.GraphicsDevice.RenderState.BlendFunction = BlendFunction.Add;
            WaterCore.Instance.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
            WaterCore.Instance.GraphicsDevice.RenderState.CullMode = CullMode.None;

            // Velocity borders are applied before advection, so the advect pass samples edge
            // texels that already hold boundary values.
            DrawBorders(mVelocityTex, -1.0f);

            //Update
            mVelocityTex.Set();
            WaterCore.Instance.GraphicsDevice.Clear(Color.Black);
            // Velocity advects itself: the field being moved and the field doing the moving are
            // both read from mVelocityTex's inactive target.
            Advect(mVelocityTex.InactiveRenderTarget.GetTexture(), false);
            mVelocityTex.SwitchActiveRenderTarget();

            DrawBorders(mVelocityTex, -1.0f);

            // These values feed the Jacobi solve below; a smaller dt gives a larger alpha and a
            // smaller rbeta. At dt 0.016, alpha = 1/(0.001*0.016) = 62500 and rbeta is about
            // 0.000016. At dt 0 the float division gives an infinite alpha and an rbeta of zero.
            float alpha = 1.0f / (mViscosity * mDeltaTime);
            float rbeta = 1.0f / (4.0f + alpha);

            // With velocity true, each Jacobi pass takes its constant term from the solution's own
            // inactive target and re-applies borders with scale -1.
            Jacobi(mVelocityTex, mDiffusionTex.GetTexture(), alpha, rbeta, mIterations, false, true);
            // Order matters here. The force is added after diffusion and before the pressure
            // stage, so the injected velocity is part of the divergence computed next. Vorticity
            // then acts on the gradient-corrected field.
            AddForce();
            ComputePressure();
            ComputeVorticity();

            //Update Ink
            mInkTex.Set();
            // Ink is advected only after every velocity stage, so it moves with this frame's final
            // velocity. Ink and water borders use scale 0, where velocity uses -1.
            Advect(mInkTex.InactiveRenderTarget.GetTexture(), false);
            mInkTex.SwitchActiveRenderTarget();
            DrawBorders(mInkTex, 0);

            mWaterTex.Set();
            // Water uses the AdvectWater effect, which carries the xBeta set in the constructor.
            Advect(mWaterTex.InactiveRenderTarget.GetTexture(), true);
            mWaterTex.SwitchActiveRenderTarget();
            DrawBorders(mWaterTex, 0);

            // The simulation step ends here; everything below only displays results.
            XNRenderTargetManager.SetBackbuffer();

            //Set them to new required values.
            WaterCore.Instance.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            WaterCore.Instance.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            // Blend factors are set, but AlphaBlendEnable stays false, so the panels below
            // overwrite rather than blend.
            WaterCore.Instance.GraphicsDevice.RenderState.AlphaBlendEnable = false;

            WaterCore.Instance.GraphicsDevice.Clear(Color.Black);

            // Four-panel layout: each panel is the 2x2 render quad scaled by 0.5 and shifted by
            // 0.5 on each axis. This puts velocity at top-left, ink at top-right, pressure at
            // bottom-right and divergence at bottom-left. With mShowAll off, only the ink is
            // drawn, full-screen with the identity matrix.
            if (mShowAll)
            {
                //Draw velocity
                WaterCore.Instance.Effects["shaders/SimpleTex"].Parameters["xTexture"].SetValue(mVelocityTex.InactiveRenderTarget.GetTexture());
                WaterCore.Instance.Effects["shaders/SimpleTex"].Parameters["xColor"].SetValue(new Vector4(1, 1, 0, 1));
                // xFactor differs per panel: -10 for velocity, 3 for ink, 5 for pressure and 1 for
                // divergence.
                WaterCore.Instance.Effects["shaders/SimpleTex"].Parameters["xFactor"].SetValue(-10.0f);
                WaterCore.Instance.Effects["shaders/SimpleTex"].Parameters["xWorldViewProj"].SetValue(Matrix.CreateScale(0.5f) * Matrix.CreateTranslation(new Vector3(-0.5f, 0.5f, 0)));
                WaterCore.Instance.Effects["shaders/SimpleTex"].Begin();
                for (int j = 0; j < WaterCore.Instance.Effects["shaders/SimpleTex"].CurrentTechnique.Passes.Count; j++)
                {
                    WaterCore.Instance.Effects["shaders/SimpleTex"].CurrentTechnique.Passes[j].Begin();
                    mRenderQuad.Draw();
                    WaterCore.Instance.Effects["shaders/SimpleTex"].CurrentTechnique.Passes[j].End();
                }
                WaterCore.Instance.Effects["shaders/SimpleTex"].End();
            }
            //Draw ink on top
            WaterCore.Instance.Effects["shaders/SimpleTex"].Parameters["xTexture"].SetValue(mInkTex.InactiveRenderTarget.GetTexture());
            WaterCore.Instance.Effects["shaders/SimpleTex"].Parameters["xColor"].SetValue(Vector4.One);
            WaterCore.Instance.Effects["shaders/SimpleTex"].Parameters["xFactor"].SetValue(3.0f);
            if (mShowAll)
            {
                WaterCore.Instance.Effects["shaders/SimpleTex"].Parameters["xWorldViewProj"].SetValue(Matrix.CreateScale(0.5f) * Matrix.CreateTranslation(new Vector3(0.5f, 0.5f, 0)));
            }
            else
            {
                WaterCore.Instance.Effects["shaders/SimpleTex"].Parameters["xWorldViewProj"].SetValue(Matrix.Identity);
            }
            WaterCore.Instance.Effects["shaders/SimpleTex"].Begin();
            for (int j = 0; j < WaterCore.Instance.Effects["shaders/SimpleTex"].CurrentTechnique.Passes.Count; j++)
            {
                WaterCore.Instance.Effects["shaders/SimpleTex"].CurrentTechnique.Passes[j].Begin();
                mRenderQuad.Draw();
                WaterCore.Instance.Effects["shaders/SimpleTex"].CurrentTechnique.Passes[j].End();
            }
            WaterCore.Instance.Effects["shaders/SimpleTex"].End();

            if (mShowAll)
            {
                //Draw pressure
                WaterCore.Instance.Effects["shaders/SimpleTex"].Parameters["xTexture"].SetValue(mPressureTex.InactiveRenderTarget.GetTexture());
                WaterCore.Instance.Effects["shaders/SimpleTex"].Parameters["xColor"].SetValue(new Vector4(1, 0, 0, 1));
                WaterCore.Instance.Effects["shaders/SimpleTex"].Parameters["xFactor"].SetValue(5.0f);
                WaterCore.Instance.Effects["shaders/SimpleTex"].Parameters["xWorldViewProj"].SetValue(Matrix.CreateScale(0.5f) * Matrix.CreateTranslation(new Vector3(0.5f, -0.5f, 0)));
                WaterCore.Instance.Effects["shaders/SimpleTex"].Begin();
                for (int j = 0; j < WaterCore.Instance.Effects["shaders/SimpleTex"].CurrentTechnique.Passes.Count; j++)
                {
                    WaterCore.Instance.Effects["shaders/SimpleTex"].CurrentTechnique.Passes[j].Begin();
                    mRenderQuad.Draw();
                    WaterCore.Instance.Effects["shaders/SimpleTex"].CurrentTechnique.Passes[j].End();
                }
                WaterCore.Instance.Effects["shaders/SimpleTex"].End();

                //Draw divergence
                WaterCore.Instance.Effects["shaders/SimpleTex"].Parameters["xTexture"].SetValue(mDivergenceTex.GetTexture());
                WaterCore.Instance.Effects["shaders/SimpleTex"].Parameters["xColor"].SetValue(new Vector4(1, 0, 0, 1));
                WaterCore.Instance.Effects["shaders/SimpleTex"].Parameters["xFactor"].SetValue(1.0f);
                WaterCore.Instance.Effects["shaders/SimpleTex"].Parameters["xWorldViewProj"].SetValue(Matrix.CreateScale(0.5f) * Matrix.CreateTranslation(new Vector3(-0.5f, -0.5f, 0)));
                WaterCore.Instance.Effects["shaders/SimpleTex"].Begin();
                for (int j = 0; j < WaterCore.Instance.Effects["shaders/SimpleTex"].CurrentTechnique.Passes.Count; j++)
                {
                    WaterCore.Instance.Effects["shaders/SimpleTex"].CurrentTechnique.Passes[j].Begin();
                    mRenderQuad.Draw();
                    WaterCore.Instance.Effects["shaders/SimpleTex"].CurrentTechnique.Passes[j].End();
                }
                WaterCore.Instance.Effects["shaders/SimpleTex"].End();
            }

            //Restore render state vars
            WaterCore.Instance.GraphicsDevice.RenderState.AlphaBlendEnable = alphaBlend;
            // Every render state changed above is put back to the caller's saved values.
            WaterCore.Instance.GraphicsDevice.RenderState.DestinationBlend = destBlend;
            WaterCore.Instance.GraphicsDevice.RenderState.SourceBlend = sourceBlend;
            WaterCore.Instance.GraphicsDevice.RenderState.BlendFunction = blendFunc;
            WaterCore.Instance.GraphicsDevice.RenderState.DepthBufferWriteEnable = depthWrite;
            WaterCore.Instance.GraphicsDevice.RenderState.CullMode = cull;

            // Stored after all stages so the next AddForce sees only the movement between two Draw
            // calls. If InkPos does not change between them, the force is zero.
            mOldInkPos = mInkPos;

            // The next Draw measures its mDeltaTime from this moment.
            mOldTime = WaterCore.Instance.PlayTime;
        }

        /// <summary>
        /// Re-applies boundary values to a ping-pong field. It binds the field, copies the inactive
        /// target into it with the Copy shader, then draws four lines over the outermost rows and
        /// columns with the Borders shader, which reads the same inactive target and xScale.
        /// Finally it switches targets. Callers pass -1 for velocity, 1 for pressure and 0 for ink
        /// and water.
        /// </summary>
        public void DrawBorders(XNRenderTargetManager target, float scale)
        {
            target.Set();
            WaterCore.Instance.GraphicsDevice.Clear(Color.Black);

            //Copy pass
            WaterCore.Instance.Effects["shaders/Copy"].Parameters["xCopyTex"].SetValue(target.InactiveRenderTarget.GetTexture());
            WaterCore.Instance.Effects["shaders/Copy"].Begin();
            for (int i = 0; i < WaterCore.Instance.Effects["shaders/Copy"].CurrentTechnique.Passes.Count; i++)
            {
                WaterCore.Instance.Effects["shaders/Copy"].CurrentTechnique.Passes[i].Begin();

                mQuad.Draw();

                WaterCore.Instance.Effects["shaders/Copy"].CurrentTechnique.Passes[i].End();
            }
            WaterCore.Instance.Effects["shaders/Copy"].End();

            //Draw lines
            Vector2 invDim = mInvDim;

            // invDim.X is 1/256, about 0.0039. In clip space from -1 to 1, one texel spans 2/256,
            // so this offset is half a texel and these vertical lines pass through the centres of
            // the first and last columns.
            Vector2 vecTL = new Vector2(-1 + invDim.X, -1);
            Vector2 vecBL = new Vector2(-1 + invDim.X, 1);
            Vector2 vecBR = new Vector2(1 - invDim.X, 1);
            Vector2 vecTR = new Vector2(1 - invDim.X, -1);

            // The horizontal lines are placed the same way, on the centres of the first and last
            // rows.
            Vector2 vecBLR = new Vector2(-1, -1 + invDim.Y);
            Vector2 vecBRR = new Vector2(1, -1 + invDim.Y);
            Vector2 vecTRR = new Vector2(1, 1 - invDim.Y);
            Vector2 vecTLR = new Vector2(-1, 1 - invDim.Y);

            Vector2 texTR = new Vector2(1, 1);
            Vector2 texTL = new Vector2(0, 1);
            Vector2 texBR = new Vector2(1, 0);
            Vector2 texBL = new Vector2(0, 0);

            WaterCore.Instance.IMRenderer.Effect = WaterCore.Instance.Effects["shaders/Borders"];
            // Each line carries a direction vector whose sign is opposite on the opposite edge,
            // plus a pair of texture coordinates for its two ends.
            WaterCore.Instance.IMRenderer.AddLine(new XNLine(vecTL, vecBL, new Vector4(1, 0, 0, 0), texTR, texBR));
            WaterCore.Instance.IMRenderer.AddLine(new XNLine(vecBR, vecTR, new Vector4(-1, 0, 0, 0), texTL, texBL));

            WaterCore.Instance.IMRenderer.AddLine(new XNLine(vecBLR, vecBRR, new Vector4(0, -1, 0, 0), texTR, texTL));
            WaterCore.Instance.IMRenderer.AddLine(new XNLine(vecTRR, vecTLR, new Vector4(0, 1, 0, 0), texBR, texBL));

            // The parameters are set after the lines are queued and before IMRenderer.Draw, which
            // is called last.
            WaterCore.Instance.Effects["shaders/Borders"].Parameters["xScale"].SetValue(scale);
            WaterCore.Instance.Effects["shaders/Borders"].Parameters["xTargetTex"].SetValue(target.InactiveRenderTarget.GetTexture());
            WaterCore.Instance.IMRenderer.Draw();

            // Switching makes the bordered result the target that later stages read through
            // InactiveRenderTarget.
            target.SwitchActiveRenderTarget();
        }


        /// <summary>
        /// Draws one advection pass into whatever target is bound; callers bind a manager with Set
        /// first and switch it afterwards. advectTex is the quantity being moved, and velocity
        /// comes from mVelocityTex's inactive target. The water flag selects AdvectWater instead of
        /// Advect.
        /// </summary>
        private void Advect(Texture2D advectTex, bool water)
        {
            string shader = "";
            if (water)
            {
                shader = "shaders/AdvectWater";
            }
            else
            {
                shader = "shaders/Advect";
            }

            WaterCore.Instance.GraphicsDevice.Clear(Color.Black);

            //Advection pass
            WaterCore.Instance.Effects[shader].Parameters["xAdvectTex"].SetValue(advectTex);
            WaterCore.Instance.Effects[shader].Parameters["xVelocityTex"].SetValue(mVelocityTex.InactiveRenderTarget.GetTexture());
            WaterCore.Instance.Effects[shader].Parameters["xInvDim"].SetValue(mInvDim);
            WaterCore.Instance.Effects[shader].Parameters["xDt"].SetValue(mDeltaTime);
            WaterCore.Instance.Effects[shader].Begin();
            for (int i = 0; i < WaterCore.Instance.Effects[shader].CurrentTechnique.Passes.Count; i++)
            {
                WaterCore.Instance.Effects[shader].CurrentTechnique.Passes[i].Begin();

                mQuad.Draw();

                WaterCore.Instance.Effects[shader].CurrentTechnique.Passes[i].End();
            }
            WaterCore.Instance.Effects[shader].End();
        }

        /// <summary>
        /// Runs the given number of Jacobi passes on a ping-pong field. Each pass reads the
        /// previous estimate from solution's inactive target, draws the new one, switches, and
        /// applies DrawBorders with scale -1 for velocity and 1 otherwise. alpha and rBeta go
        /// straight to the shader: the pressure solve passes -1 and 0.25, the diffusion solve the
        /// viscosity-derived pair.
        /// </summary>
        private void Jacobi(XNRenderTargetManager solution, Texture2D constant, float alpha, float rBeta, int iterations, bool borders, bool velocity)
        {
            solution.Set();

            for (int i = 0; i < iterations; i++)
            {
                // The active target is cleared before each new estimate is drawn.
                WaterCore.Instance.GraphicsDevice.Clear(Color.Black);

                WaterCore.Instance.Effects["shaders/Jacobi"].Parameters["xSolutionTex"].SetValue(solution.InactiveRenderTarget.GetTexture());
                // For velocity, the constant term is the solution's inactive target, the same
                // texture as the estimate. Otherwise the caller's texture is used, which for
                // pressure is the divergence.
                if (velocity)
                {
                    WaterCore.Instance.Effects["shaders/Jacobi"].Parameters["xConstantTex"].SetValue(solution.InactiveRenderTarget.GetTexture());
                }
                else
                {
                    WaterCore.Instance.Effects["shaders/Jacobi"].Parameters["xConstantTex"].SetValue(constant);
                }
                // The water field is supplied to every pass, so both solves also depend on
                // mWaterTex as it was last switched.
                WaterCore.Instance.Effects["shaders/Jacobi"].Parameters["xWaterTex"].SetValue(mWaterTex.InactiveRenderTarget.GetTexture());
                WaterCore.Instance.Effects["shaders/Jacobi"].Parameters["xInvDim"].SetValue(mInvDim);
                WaterCore.Instance.Effects["shaders/Jacobi"].Parameters["xAlpha"].SetValue(alpha);
                WaterCore.Instance.Effects["shaders/Jacobi"].Parameters["xRBeta"].SetValue(rBeta);

                WaterCore.Instance.Effects["shaders/Jacobi"].Begin();
                for (int j = 0; j < WaterCore.Instance.Effects["shaders/Jacobi"].CurrentTechnique.Passes.Count; j++)
                {
                    WaterCore.Instance.Effects["shaders/Jacobi"].CurrentTechnique.Passes[j].Begin();

                    mQuad.Draw();

                    WaterCore.Instance.Effects["shaders/Jacobi"].CurrentTechnique.Passes[j].End();
                }
                WaterCore.Instance.Effects["shaders/Jacobi"].End();
                // Switching must come before DrawBorders, because DrawBorders copies from the
                // inactive target and so must see the estimate just drawn.
                solution.SwitchActiveRenderTarget();

                if (velocity)
                {
                    DrawBorders(solution, -1);
                }
                else
                {
                    DrawBorders(solution, 1);
                }
            }
        }

        /// <summary>
        /// Applies the user impulse and ink. The velocity pass runs every frame, with xForce zero
        /// unless mAddForce is set. The V key zeroes the new velocity, the C key blanks the ink,
        /// and the ink pass runs only while mAddInk is set. Velocity borders are re-applied after
        /// the force.
        /// </summary>
        private void AddForce()
        {
            mVelocityTex.Set();
            WaterCore.Instance.GraphicsDevice.Clear(Color.Black);

            WaterCore.Instance.Effects["shaders/AddForce"].Parameters["xWaterTex"].SetValue(mWaterTex.InactiveRenderTarget.GetTexture());
            WaterCore.Instance.Effects["shaders/AddForce"].Parameters["xImpulseRadius"].SetValue(mInfluenceRadius);
            WaterCore.Instance.Effects["shaders/AddForce"].Parameters["xDt"].SetValue(mDeltaTime);
            WaterCore.Instance.Effects["shaders/AddForce"].Parameters["xVelocityTex"].SetValue(mVelocityTex.InactiveRenderTarget.GetTexture());
            WaterCore.Instance.Effects["shaders/AddForce"].Parameters["xImpulsePos"].SetValue(mInkPos);

            Vector2 vecForce = new Vector2((float)Math.Sin(mAngle) * mForce, (float)Math.Cos(mAngle) * mForce);
            // The force is the impulse movement since the last Draw, scaled by 600. Moving InkPos
            // by 0.01 in X gives (6, 0).
            vecForce = (mInkPos - mOldInkPos) * 600;
            if (mAddForce)
            {
                WaterCore.Instance.Effects["shaders/AddForce"].Parameters["xForce"].SetValue(vecForce);
            }
            else
            {
                WaterCore.Instance.Effects["shaders/AddForce"].Parameters["xForce"].SetValue(Vector2.Zero);
            }

            WaterCore.Instance.Effects["shaders/AddForce"].Begin();
            for (int i = 0; i < WaterCore.Instance.Effects["shaders/AddForce"].CurrentTechnique.Passes.Count; i++)
            {
                WaterCore.Instance.Effects["shaders/AddForce"].CurrentTechnique.Passes[i].Begin();

                mQuad.Draw();

                WaterCore.Instance.Effects["shaders/AddForce"].CurrentTechnique.Passes[i].End();
            }
            WaterCore.Instance.Effects["shaders/AddForce"].End();

            // Clearing here, after the force pass but before the switch, replaces this frame's
            // velocity with zero, and the switch then exposes that zero field.
            if (WaterCore.Instance.Input.IsKeyPressed(Keys.V)) //CLEAR FORCE
            {
                WaterCore.Instance.GraphicsDevice.Clear(Color.Black);
            }

            mVelocityTex.SwitchActiveRenderTarget();
            DrawBorders(mVelocityTex, -1);

            if (WaterCore.Instance.Input.IsKeyPressed(Keys.C)) //CLEAR INK
            {
                // The cleared ink target is switched in, so the blank field is the one read next.
                mInkTex.Set();
                WaterCore.Instance.GraphicsDevice.Clear(Color.Black);
                mInkTex.SwitchActiveRenderTarget();
            }

            if (mAddInk)
            {
                mInkTex.Set();
                WaterCore.Instance.GraphicsDevice.Clear(Color.Black);

                //Impulse pass, ink
                WaterCore.Instance.Effects["shaders/AddInk"].Parameters["xImpulseRadius"].SetValue(mInfluenceRadius);
                // The old ink is read from the inactive target while the pass draws into the
                // active one.
                WaterCore.Instance.Effects["shaders/AddInk"].Parameters["xOldInkTex"].SetValue(mInkTex.InactiveRenderTarget.GetTexture());
                WaterCore.Instance.Effects["shaders/AddInk"].Parameters["xImpulsePos"].SetValue(mInkPos);
                // Ink colour cycles with PlayTime. Red is (sin(5t)+1)/2, green is (cos(5t)+1)/2,
                // and blue is (cos(5t+pi/2)+1)/2, which equals 1 minus red. At t = 0 the colour is
                // (0.5, 1, 0.5, 1).
                WaterCore.Instance.Effects["shaders/AddInk"].Parameters["xInkColor"].SetValue(new Vector4(((float)(Math.Sin(WaterCore.Instance.PlayTime * 5) + 1)) / 2, ((float)(Math.Cos(WaterCore.Instance.PlayTime * 5) + 1)) / 2, ((float)(Math.Cos(WaterCore.Instance.PlayTime * 5 + (Math.PI / 2)) + 1)) / 2, 1));
                WaterCore.Instance.Effects["shaders/AddInk"].Begin();
                for (int i = 0; i < WaterCore.Instance.Effects["shaders/AddInk"].CurrentTechnique.Passes.Count; i++)
                {
                    WaterCore.Instance.Effects["shaders/AddInk"].CurrentTechnique.Passes[i].Begin();

                    mQuad.Draw();

                    WaterCore.Instance.Effects["shaders/AddInk"].CurrentTechnique.Passes[i].End();
                }
                WaterCore.Instance.Effects["shaders/AddInk"].End();

                mInkTex.SwitchActiveRenderTarget();
            }
        }

        /// <summary>
        /// Draws the divergence of the inactive velocity into mDivergenceTex and solves for
        /// pressure with mIterations Jacobi passes. It then runs the Gradient pass, which reads
        /// pressure and velocity and writes the new velocity, and finally re-applies velocity
        /// borders.
        /// </summary>
        private void ComputePressure()
        {
            WaterCore.Instance.GraphicsDevice.SetRenderTarget(0, mDivergenceTex);
            WaterCore.Instance.GraphicsDevice.Clear(Color.Black);

            //Compute divergence
            WaterCore.Instance.Effects["shaders/Divergence"].Parameters["xVelocityTex"].SetValue(mVelocityTex.InactiveRenderTarget.GetTexture());
            WaterCore.Instance.Effects["shaders/Divergence"].Parameters["xInvDim"].SetValue(mInvDim);

            WaterCore.Instance.Effects["shaders/Divergence"].Begin();
            for (int i = 0; i < WaterCore.Instance.Effects["shaders/Divergence"].CurrentTechnique.Passes.Count; i++)
            {
                WaterCore.Instance.Effects["shaders/Divergence"].CurrentTechnique.Passes[i].Begin();
                
                mQuad.Draw();

                WaterCore.Instance.Effects["shaders/Divergence"].CurrentTechnique.Passes[i].End();
            }
            WaterCore.Instance.Effects["shaders/Divergence"].End();

            // Both pressure targets are cleared, so each frame's solve starts from zero instead of
            // from the previous frame's pressure.
            mPressureTex.Set();
            WaterCore.Instance.GraphicsDevice.Clear(Color.Black);
            mPressureTex.SwitchActiveRenderTarget();
            WaterCore.Instance.GraphicsDevice.Clear(Color.Black);

            //Compute pressure
            Jacobi(mPressureTex, mDivergenceTex.GetTexture(), -1.0F, 0.25f, mIterations, true, false);

            //Compute the gradient of the pressure and subtract it from the velocity can
            mVelocityTex.Set();
            WaterCore.Instance.GraphicsDevice.Clear(Color.Black);

            WaterCore.Instance.Effects["shaders/Gradient"].Parameters["xPressureTex"].SetValue(mPressureTex.InactiveRenderTarget.GetTexture());
            WaterCore.Instance.Effects["shaders/Gradient"].Parameters["xVelocityTex"].SetValue(mVelocityTex.InactiveRenderTarget.GetTexture());
            WaterCore.Instance.Effects["shaders/Gradient"].Parameters["xInvDim"].SetValue(mInvDim);

            WaterCore.Instance.Effects["shaders/Gradient"].Begin();
            for (int i = 0; i < WaterCore.Instance.Effects["shaders/Gradient"].CurrentTechnique.Passes.Count; i++)
            {
                WaterCore.Instance.Effects["shaders/Gradient"].CurrentTechnique.Passes[i].Begin();

                mQuad.Draw();

                WaterCore.Instance.Effects["shaders/Gradient"].CurrentTechnique.Passes[i].End();
            }
            WaterCore.Instance.Effects["shaders/Gradient"].End();

            mVelocityTex.SwitchActiveRenderTarget();
            DrawBorders(mVelocityTex, -1.0f);
        }

        /// <summary>
        /// Each pass draws into the target bound at that time. The first target is mVorticityTex,
        /// the others the velocity's active target, which is then swapped in.
        /// </summary>
        public void ComputeVorticity()
        {
            WaterCore.Instance.GraphicsDevice.SetRenderTarget(0, mVorticityTex);
            WaterCore.Instance.GraphicsDevice.Clear(Color.Black);

            // Velocity is read from the inactive target that ComputePressure just filled, and that
            // binding stays for every pass.
            WaterCore.Instance.Effects["shaders/Vorticity"].Parameters["xVelocityTex"].SetValue(mVelocityTex.InactiveRenderTarget.GetTexture());
            WaterCore.Instance.Effects["shaders/Vorticity"].Parameters["xDt"].SetValue(mDeltaTime);
            WaterCore.Instance.Effects["shaders/Vorticity"].Parameters["xInvDim"].SetValue(mInvDim);

            WaterCore.Instance.Effects["shaders/Vorticity"].Begin();
            for (int i = 0; i < WaterCore.Instance.Effects["shaders/Vorticity"].CurrentTechnique.Passes.Count; i++)
            {
                //Set the vorticity texture for all passes except the first
                if (i != 0)
                {
                    // The first pass is the one that fills mVorticityTex, so the texture can only
                    // be read from the second pass onward.
                    WaterCore.Instance.Effects["shaders/Vorticity"].Parameters["xVorticityTex"].SetValue(mVorticityTex.GetTexture());
                }

                WaterCore.Instance.Effects["shaders/Vorticity"].CurrentTechnique.Passes[i].Begin();

                mQuad.Draw();

                WaterCore.Instance.Effects["shaders/Vorticity"].CurrentTechnique.Passes[i].End();

                mVelocityTex.Set();
            }
            WaterCore.Instance.Effects["shaders/Vorticity"].End();

            // The swapped-in result carries the vorticity step and then gets velocity borders.
            mVelocityTex.SwitchActiveRenderTarget();
            DrawBorders(mVelocityTex, -1.0f);
        }

        /// <summary>
        /// Simple Keyboard Control.
        /// </summary>
        public void Update()
        {
            // Arrow keys move the impulse by ElapsedTime/10 per call; at an ElapsedTime of 0.016
            // that is 0.0016. Up lowers Y, which matches the InkPos mapping where Y grows
            // downward.
            if (WaterCore.Instance.Input.IsKeyPressed(Keys.Up))
            {
                mInkPos.Y -= WaterCore.Instance.ElapsedTime / 10;
            }
            if (WaterCore.Instance.Input.IsKeyPressed(Keys.Down))
            {
                mInkPos.Y += WaterCore.Instance.ElapsedTime / 10;
            }
            if (WaterCore.Instance.Input.IsKeyPressed(Keys.Left))
            {
                mInkPos.X -= WaterCore.Instance.ElapsedTime / 10;
            }
            if (WaterCore.Instance.Input.IsKeyPressed(Keys.Right))
            {
                mInkPos.X += WaterCore.Instance.ElapsedTime / 10;
            }

            // A and D turn mAngle by ElapsedTime/2; W and S change mForce by ElapsedTime*100, for
            // example 1.6 per call at 0.016.
            if (WaterCore.Instance.Input.IsKeyPressed(Keys.A))
            {
                mAngle -= WaterCore.Instance.ElapsedTime / 2;
            }
            if (WaterCore.Instance.Input.IsKeyPressed(Keys.D))
            {
                mAngle += WaterCore.Instance.ElapsedTime / 2;
            }
            if (WaterCore.Instance.Input.IsKeyPressed(Keys.W))
            {
                mForce += WaterCore.Instance.ElapsedTime * 100;
            }
            if (WaterCore.Instance.Input.IsKeyPressed(Keys.S))
            {
                mForce -= WaterCore.Instance.ElapsedTime * 100;
            }

            mForceEnabled = WaterCore.Instance.Input.IsKeyPressed(Keys.RightAlt);
        }

        /// <summary>
        /// The getter returns the stored simulation-space value, so with ShowAll on, reading it
        /// back differs from the last value set. ShowAll must already be on when a position is set
        /// for the remapping to apply.
        /// </summary>
        public Vector2 InkPos
        {
            get { return mInkPos; }
            set 
            {
                if (mShowAll)
                {
                    // In the four-panel view the ink is drawn in the top-right quarter. This
                    // remaps that quarter (X 0.5..1, Y 0..0.5 from the top) onto 0..1, so
                    // (0.75, 0.25) becomes (0.5, 0.5). With ShowAll off, the value is stored
                    // unchanged.
                    mInkPos = new Vector2((value.X - 0.5f) * 2, value.Y * 2);
                }
                else
                {
                    mInkPos = value;
                }
            }
        }

        /// <summary>
        /// AddForce reads this on every Draw; while it is true, new ink is added at InkPos each
        /// frame.
        /// </summary>
        public bool AddInk
        {
            get { return mAddInk; }
            set { mAddInk = value; }
        }

        /// <summary>
        /// While this is false, the force pass still runs, but with zero force.
        /// </summary>
        public bool AddForceB
        {
            get { return mAddForce; }
            set { mAddForce = value; }
        }

        /// <summary>
        /// Changes both the display layout in Draw and the InkPos mapping. Positions already stored
        /// are not remapped when it changes.
        /// </summary>
        public bool ShowAll
        {
            get { return mShowAll; }
            set { mShowAll = value; }
        }
    }
}
