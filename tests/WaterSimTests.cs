using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNBase.Graphics;
using Xunit;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace WaterSim.Tests
{
    public class WaterSimTests
    {
        /// <summary>
        /// A second simulation beside the program's, whose velocity pair the test can see.
        /// </summary>
        private class ProbedWater : WaterSim.Objects.WaterObject
        {
            public XNRenderTargetManager Velocity
            {
                get { return mVelocityTex; }
            }
        }

        private static EffectParameter Parameter(WaterCore water, string effect, string name)
        {
            return water.Effects["shaders/" + effect].Parameters[name];
        }

        /// <summary>
        /// Moves the pointer onto the panel, at a fraction of its size.
        /// </summary>
        private static Vector2 PointAt(WaterWindow window, float x, float y)
        {
            Panel panel = window.mRenderPanel;
            int px = (int)(x * panel.Width);
            int py = (int)(y * panel.Height);
            XInput.Do("mousemove --sync --window " + panel.Handle + " " + px + " " + py);
            return new Vector2(px / (float)panel.Width, py / (float)panel.Height);
        }

        private static void AssertNear(Vector2 expected, Vector2 actual)
        {
            Assert.Equal(expected.X, actual.X, 4);
            Assert.Equal(expected.Y, actual.Y, 4);
        }

        [Fact]
        public void StartsFromItsSettingsAndRunsUntilEscapeOrTheWindowCloses()
        {
            Form gameWindow = null;
            int frames = WaterRun.Run((water, window, frame) =>
            {
                if (frame == 0)
                {
                    gameWindow = (Form)Control.FromHandle(water.Window.Handle);
                    Assert.True(window.Visible);
                    Assert.Equal("Content/", water.Pathes.MediaPath);
                    Assert.Equal(800, water.BackBufferWidth);
                    Assert.Equal(600, water.BackBufferHeight);
                    Assert.Equal(window.mRenderPanel.Handle, water.GraphicsDevice.PresentationParameters.DeviceWindowHandle);
                    Assert.Equal(window.mRenderPanel.Handle, Microsoft.Xna.Framework.Input.Mouse.WindowHandle);
                    Assert.Equal(15, water.Effects.Count);
                    Assert.Same(water.Effects["shaders/Tile"], water.FontRenderer.Effect);
                }
                if (frame == 5)
                {
                    XInput.Focus(window);
                    XInput.Do("keydown Escape");
                }
                return false;
            });
            XInput.Do("keyup Escape");
            Assert.InRange(frames, 6, 20);
            Assert.True(gameWindow.IsDisposed);

            frames = WaterRun.Run((water, window, frame) =>
            {
                if (frame == 3)
                    window.Close();
                return false;
            });
            Assert.InRange(frames, 4, 10);
        }

        [Fact]
        public void HoldingTheLeftButtonAddsInkAtThePointerInACyclingColour()
        {
            Vector2 pointer = Vector2.Zero;
            List<Vector4> colours = new List<Vector4>();
            WaterRun.Run((water, window, frame) =>
            {
                if (frame == 1)
                {
                    Assert.Null(Parameter(water, "AddInk", "xOldInkTex").GetValueTexture2D());
                    pointer = PointAt(window, 0.25f, 0.75f);
                    XInput.Do("mousedown 1");
                }
                if (frame > 1 && Parameter(water, "AddInk", "xOldInkTex").GetValueTexture2D() != null)
                {
                    AssertNear(pointer, Parameter(water, "AddInk", "xImpulsePos").GetValueVector2());
                    float time = water.PlayTime * 5;
                    Vector4 colour = Parameter(water, "AddInk", "xInkColor").GetValueVector4();
                    Assert.Equal((Math.Sin(time) + 1) / 2, colour.X, 4);
                    Assert.Equal((Math.Cos(time) + 1) / 2, colour.Y, 4);
                    Assert.Equal((Math.Cos(time + Math.PI / 2) + 1) / 2, colour.Z, 4);
                    colours.Add(colour);
                }
                return colours.Count == 10;
            });
            XInput.Do("mouseup 1");
            Assert.NotEqual(colours[0], colours[9]);
        }

        [Fact]
        public void APressOnAnotherControlOfTheWindowAddsNoInk()
        {
            Button button = new Button();
            WaterRun.Run((water, window, frame) =>
            {
                if (frame == 1)
                {
                    button.Dock = DockStyle.Top;
                    window.Controls.Add(button);
                }
                if (frame == 3)
                {
                    XInput.Do("mousemove --sync --window " + button.Handle + " 5 5");
                    XInput.Do("mousedown 1");
                }
                Assert.Null(Parameter(water, "AddInk", "xOldInkTex").GetValueTexture2D());
                return frame == 8;
            });
            XInput.Do("mouseup 1");
        }

        [Fact]
        public void TheFirstStepIsTheDefaultStepAndVorticityIsCarriedIntoTheVelocity()
        {
            WaterRun.Run((water, window, frame) =>
            {
                ProbedWater probe = new ProbedWater();
                probe.Draw(0);
                Assert.Equal(0.056f, Parameter(water, "Advect", "xDt").GetValueSingle(), 4);

                // The second vorticity pass draws into the active velocity target; the border
                // pass must then copy it into the velocity that the next passes read.
                Texture2D written = probe.Velocity.ActiveRenderTarget.GetTexture();
                Parameter(water, "Copy", "xCopyTex").SetValue((Texture)null);
                probe.ComputeVorticity();
                Assert.Same(written, Parameter(water, "Copy", "xCopyTex").GetValueTexture2D());
                return true;
            });
        }

        [Fact]
        public void DraggingWithTheRightButtonPushesTheFluidAlongTheDrag()
        {
            Vector2 start = Vector2.Zero;
            Vector2 step = Vector2.Zero;
            List<Vector2> upForces = new List<Vector2>();
            List<Vector2> dragForces = new List<Vector2>();
            WaterRun.Run((water, window, frame) =>
            {
                Vector2 force = Parameter(water, "AddForce", "xForce").GetValueVector2();
                if (frame >= 2 && frame < 6)
                    upForces.Add(force);
                if (frame >= 8 && frame < 16)
                    dragForces.Add(force);

                if (frame == 1)
                    start = PointAt(window, 0.2f, 0.2f);
                if (frame == 3)
                    PointAt(window, 0.3f, 0.25f);
                if (frame == 5)
                {
                    start = PointAt(window, 0.2f, 0.2f);
                    XInput.Do("mousedown 3");
                }
                if (frame == 8 || frame == 11)
                    step = PointAt(window, frame == 8 ? 0.25f : 0.3f, frame == 8 ? 0.3f : 0.4f) - start;
                if (frame == 8)
                    start += step;
                return frame == 16;
            });
            XInput.Do("mouseup 3");

            Assert.All(upForces, f => Assert.Equal(Vector2.Zero, f));
            List<Vector2> pushes = dragForces.FindAll(f => f.X != 0 || f.Y != 0);
            Assert.Equal(2, pushes.Count);
            AssertNear(new Vector2(0.05f, 0.1f) * 600, pushes[0]);
            AssertNear(new Vector2(0.05f, 0.1f) * 600, pushes[1]);
        }

        [Fact]
        public void KTogglesTheFourPanelViewAndThePointerMapsIntoTheInkQuarter()
        {
            Matrix divergenceQuarter = Matrix.CreateScale(0.5f) * Matrix.CreateTranslation(new Vector3(-0.5f, -0.5f, 0));
            List<Vector2> inkPositions = new List<Vector2>();
            WaterRun.Run((water, window, frame) =>
            {
                Matrix lastView = Parameter(water, "SimpleTex", "xWorldViewProj").GetValueMatrix();
                switch (frame)
                {
                    case 1:
                        PointAt(window, 0.75f, 0.25f);
                        XInput.Focus(window);
                        break;
                    case 3:
                        Assert.Equal(Matrix.Identity, lastView);
                        XInput.Do("keydown k");
                        break;
                    case 5:
                        XInput.Do("keyup k");
                        break;
                    case 8:
                        Assert.Equal(divergenceQuarter, lastView);
                        XInput.Do("mousedown 1");
                        break;
                    case 11:
                        inkPositions.Add(Parameter(water, "AddInk", "xImpulsePos").GetValueVector2());
                        XInput.Do("mouseup 1");
                        XInput.Do("keydown k");
                        break;
                    case 13:
                        XInput.Do("keyup k");
                        break;
                    case 16:
                        Assert.Equal(Matrix.Identity, lastView);
                        return true;
                }
                return false;
            });
            AssertNear(new Vector2(0.5f, 0.5f), inkPositions[0]);
        }

        [Fact]
        public void ArrowKeysMoveTheInjectionPointATenthOfAUnitASecond()
        {
            Vector2 pointer = Vector2.Zero;
            float lastPlayTime = 0;
            float lastElapsed = 0;
            List<Vector2> offsets = new List<Vector2>();
            WaterRun.Run((water, window, frame) =>
            {
                if (frame == 0)
                    pointer = PointAt(window, 0.5f, 0.5f);
                Vector2 offset = Parameter(water, "AddForce", "xImpulsePos").GetValueVector2() - pointer;
                // The keys are applied before this frame's clock update, so the step uses the
                // elapsed time of the frame before; compare only consecutive frames.
                bool consecutive = Math.Abs(water.PlayTime - water.ElapsedTime - lastPlayTime) < 1e-5f;
                if (frame >= 5 && frame < 9 && consecutive)
                    offsets.Add(new Vector2(offset.X / lastElapsed, 0));
                if (frame >= 12 && frame < 16 && consecutive)
                    offsets.Add(new Vector2(0, offset.Y / lastElapsed));
                lastPlayTime = water.PlayTime;
                lastElapsed = water.ElapsedTime;

                if (frame == 1)
                {
                    XInput.Focus(window);
                    XInput.Do("keydown Right");
                }
                if (frame == 9)
                    XInput.Do("keyup Right keydown Up");
                if (frame == 16)
                    XInput.Do("keyup Up");
                return frame == 17;
            });

            Assert.NotEmpty(offsets.FindAll(o => o.Y == 0));
            Assert.NotEmpty(offsets.FindAll(o => o.X == 0));
            foreach (Vector2 perSecond in offsets)
                Assert.Equal(0.1f, perSecond.X - perSecond.Y, 3);
        }

        [Fact]
        public void HoldingCClearsTheInkAndVTheVelocity()
        {
            List<Texture2D> shownBefore = new List<Texture2D>();
            List<Texture2D> shownWhileHeld = new List<Texture2D>();
            bool vSeen = false;
            WaterRun.Run((water, window, frame) =>
            {
                Texture2D shown = Parameter(water, "SimpleTex", "xTexture").GetValueTexture2D();
                if (frame >= 2 && frame < 6)
                    shownBefore.Add(shown);
                if (frame >= 8 && frame < 14)
                {
                    shownWhileHeld.Add(shown);
                    vSeen |= water.Input.IsKeyPressed(Keys.V);
                }

                if (frame == 1)
                    XInput.Focus(window);
                if (frame == 6)
                    XInput.Do("keydown c keydown v");
                if (frame == 14)
                    XInput.Do("keyup c keyup v");
                return frame == 14;
            });

            // Clearing swaps the ink pair once more a frame, so the displayed buffer alternates.
            Assert.Single(new HashSet<Texture2D>(shownBefore));
            Assert.Equal(2, new HashSet<Texture2D>(shownWhileHeld).Count);
            Assert.True(vSeen);
        }

        [Fact]
        public void ResizingSizesTheBackBufferToThePanelAndAMinimisedPanelIsIgnored()
        {
            WaterRun.Run((water, window, frame) =>
            {
                if (frame == 1)
                    window.ClientSize = new Size(640, 480);
                if (frame == 3)
                {
                    Assert.Equal(640, water.BackBufferWidth);
                    Assert.Equal(480, water.BackBufferHeight);
                    window.mRenderPanel.Dock = DockStyle.None;
                    window.mRenderPanel.Size = Size.Empty;
                }
                if (frame == 5)
                {
                    Assert.Equal(0, window.mRenderPanel.Width);
                    Assert.Equal(640, water.BackBufferWidth);
                    Assert.Equal(480, water.BackBufferHeight);
                }
                return frame == 5;
            });
        }
    }
}
