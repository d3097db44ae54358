/*
 * Drives the engine's sprite, font, line and render-target code inside TestCore.Run, whose
 * callback is called again and again until it returns true. Each test then checks the values a
 * Draw leaves in effect parameters or on the graphics device. Sprites and fonts are built from
 * small generated images and data files, so every expected texture coordinate, size and clip-space
 * position can be worked out by hand. The line renderer is reached through a subclass that exposes
 * its vertex array. The render-target manager is checked by comparing what GetRenderTarget returns
 * with what the device has bound.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNBase.Base;
using XNBase.Files;
using XNBase.Files.Tileset;
using XNBase.Graphics;
using XNBase.RenderItems;
using Xunit;

namespace WaterSim.Tests
{
    public class SpriteTests
    {
        /// <summary>
        /// A tileset of four 4 x 4 tiles side by side, told apart by ImageInfo.Min.X (0, 0.25, 0.5,
        /// 0.75), over a 16 x 4 channel image opaque at x 2..5, y 0..1: the top right quarter of
        /// tile 0 and the top left of tile 1; a sprite of size 2 on tile 0 at the origin.
        /// </summary>
        private static XNSprite Sprite(float speed, int animationType)
        {
            XNTileset tileset = new XNTileset();
            tileset.Channels[0].Image = TilesetTests.Image(Files.Temp() + "sprite.tga", 16, 4, 2, 0, 5, 1);
            for (int i = 0; i < 4; i++)
            {
                XNTilesetTile tile = new XNTilesetTile(tileset, i);
                tile.Width = 4;
                tile.Height = 4;
                tile.Center = new Vector2(0.5f, 0.5f);
                // Play reads Min.X of i / 4 back from xMinCoord to tell which tile was drawn, so
                // changing it breaks every expected sequence in the animation test.
                tile.ImageInfo = new ImageInfo { Min = new Vector2(i / 4f, 1), Max = new Vector2(1, 1) };
                // Tiles = 3 keeps the animation on tiles 0 to 2, which is why no expected sequence
                // ever shows 3.
                tile.Animation = new Animation { AnimationType = animationType, Speed = speed, Tiles = 3 };
                tileset.Tiles.Add(tile);
            }
            XNSprite sprite = new XNSprite(tileset);
            sprite.Effect = new XNEffect("shaders/Tile");
            sprite.ActiveTile = 0;
            sprite.Size = new Vector2(2, 2);
            return sprite;
        }

        /// <summary>
        /// The tile each frame draws, one Update a frame: Speed 1000 steps every frame.
        /// </summary>
        private static List<int> Play(float speed, int animationType, bool looping, int frames, Action<XNSprite, int> atFrame)
        {
            List<int> shown = new List<int>();
            XNSprite sprite = null;
            TestCore.Run(core =>
            {
                // The sprite is built on the first call, inside the run, and Play is called before
                // any Update; returning false here puts frame 0's Update on the next call.
                if (sprite == null)
                {
                    sprite = Sprite(speed, animationType);
                    sprite.Looping = looping;
                    sprite.Play();
                    return false;
                }
                // atFrame runs before Update and gets the count of frames already recorded, so an
                // action at frame 2 changes the third recorded tile.
                atFrame(sprite, shown.Count);
                sprite.Update();
                sprite.Draw(0);
                // Min.X grows by a quarter per tile, so multiplying by 4 and rounding turns, for
                // example, 0.5 back into tile 2 without float error deciding the result.
                shown.Add((int)Math.Round(sprite.Effect.Parameters["xMinCoord"].GetValueVector2().X * 4));
                return shown.Count == frames;
            });
            return shown;
        }

        [Fact]
        public void AnimationPlaysLoopsPingPongsPausesAndStops()
        {
            Action<XNSprite, int> none = (sprite, frame) => { };
            // Type 0 without looping advances once a frame and holds at the last tile, 2; type 1
            // with looping wraps 2 to 0; type 2 turns back at each end, 2 to 1 and 0 to 1.
            Assert.Equal(new[] { 1, 2, 2, 2 }, Play(1000, 0, false, 4, none));
            Assert.Equal(new[] { 1, 2, 0, 1, 2, 0 }, Play(1000, 1, true, 6, none));
            Assert.Equal(new[] { 1, 2, 1, 0, 1, 2, 1, 0 }, Play(1000, 2, true, 8, none));
            // At speed 0.001, three frames are not enough to leave tile 0.
            Assert.Equal(new[] { 0, 0, 0 }, Play(0.001f, 1, true, 3, none));

            Action<XNSprite, int> pauseThenStop = (sprite, frame) =>
            {
                if (frame == 2)
                    sprite.Pause();
                if (frame == 4)
                {
                    Assert.Equal(XNSpriteAnimationState.Pause, sprite.AnimationState);
                    sprite.Stop();
                }
            };
            // Frames 0 and 1 advance to tiles 1 and 2, Pause at frame 2 holds tile 2 for two
            // frames, and Stop at frame 4 sends the sprite back to tile 0, where it stays.
            Assert.Equal(new[] { 1, 2, 2, 2, 0, 0 }, Play(1000, 1, true, 6, pauseThenStop));
        }

        [Fact]
        public void BoxAndPerPixelHitTests()
        {
            TestCore.Run(core =>
            {
                XNSprite sprite = Sprite(10, 0);
                // Size 2 with the pivot at the tile centre puts the box over -1..1 on both axes,
                // so 0.9, 0.9 is inside and 1.2, 0 is outside.
                Assert.True(sprite.Intersect(new Vector2(0.9f, 0.9f)));
                Assert.False(sprite.Intersect(new Vector2(1.2f, 0)));

                // Pixels are read from the tile's own area of the channel image.
                Assert.True(sprite.IntersectPP(new Vector2(0.5f, 0.5f)));
                // Tile 0 spans image columns 0..3 and is opaque only in columns 2..3 of the top
                // rows, so the left half and the lower half of the sprite read as transparent; -3,
                // 0 misses the box altogether.
                Assert.False(sprite.IntersectPP(new Vector2(-0.5f, 0.5f)));
                Assert.False(sprite.IntersectPP(new Vector2(0.5f, -0.5f)));
                Assert.False(sprite.IntersectPP(new Vector2(-3, 0)));
                // Tile 1 spans columns 4..7 and is opaque in columns 4..5, so the opaque quarter
                // moves to the sprite's top left.
                sprite.ActiveTile = 1;
                Assert.True(sprite.IntersectPP(new Vector2(-0.5f, 0.5f)));
                Assert.False(sprite.IntersectPP(new Vector2(0.5f, 0.5f)));

                // Turned by 45 degrees, the corners of the 2 x 2 square reach about 1.41 along
                // each axis, which takes in 1.2, 0; in the turned frame, 0.9, 0.9 lies about 1.27
                // from the centre along one axis, past the half size of 1.
                sprite.Rotation = (float)Math.PI / 4;
                Assert.True(sprite.Intersect(new Vector2(1.2f, 0)));
                Assert.False(sprite.Intersect(new Vector2(0.9f, 0.9f)));

                // The box covers the quad Draw draws, turned about the pivot: here the tile's top
                // left corner, so a 4 x 2 sprite turned a quarter lies over x 0..2, y 0..4.
                sprite.Tileset.Tiles[1].Center = new Vector2(0, 1);
                sprite.Size = new Vector2(4, 2);
                sprite.Rotation = (float)Math.PI / 2;
                Assert.True(sprite.Intersect(new Vector2(1, 3.5f)));
                Assert.False(sprite.Intersect(new Vector2(2.5f, -2)));
                return true;
            });
        }

        [Fact]
        public void DrawBindsTheChannelTextureTileCoordinatesAndLayerTransform()
        {
            TestCore.Run(core =>
            {
                XNSprite sprite = Sprite(10, 0);
                // Tile 2 was built with Min (0.5, 1) and Max (1, 1), and the xMinCoord and
                // xMaxCoord checks below expect exactly these values.
                sprite.ActiveTile = 2;
                sprite.Position = new Vector2(3, 1);
                sprite.Color = new Vector4(1, 0.5f, 0.25f, 1);
                // SetLayer makes this the layer the camera draws with, and its scale of 2
                // multiplies the sprite's position in the transform checked below.
                XNLayer layer = new XNLayer(null);
                layer.Scale = new Vector2(2, 2);
                core.Camera.SetLayer(layer);
                sprite.Draw(0);

                EffectParameterCollection parameters = sprite.Effect.Parameters;
                Assert.Same(sprite.Tileset.Channels[0].Texture, parameters["xTexture"].GetValueTexture2D());
                Assert.Equal(new Vector2(0.5f, 1), parameters["xMinCoord"].GetValueVector2());
                Assert.Equal(new Vector2(1, 1), parameters["xMaxCoord"].GetValueVector2());
                Assert.Equal(new Vector2(2, 2), parameters["xSize"].GetValueVector2());
                Assert.Equal(sprite.Color, parameters["xColor"].GetValueVector4());
                // The sprite's origin lands at 3 * 2 (layer scale) of the view's 10 units across.
                Matrix transform = parameters["xWorldViewProj"].GetValueMatrix();
                // Clip space is 2 wide, so after dividing by M44 the x translation is the scaled
                // position times 2 over the view's width, and 3 * 2 = 6 gives 1.2.
                Assert.Equal(6 * 2 / 10f, transform.M41 / transform.M44, 4);
                Assert.Equal(2 * 2 / 7.5f, transform.M42 / transform.M44, 4);

                // A one-channel tileset draws channel 1 as opaque black, and keeps its colour.
                sprite.Draw(1);
                Assert.Equal(new Vector4(0, 0, 0, 1), parameters["xColor"].GetValueVector4());
                Assert.Equal(new Vector4(1, 0.5f, 0.25f, 1), sprite.Color);
                return true;
            });
        }
    }

    public class FontTests
    {
        [Fact]
        public void DrawTextPlacesEachGlyphAndSpecialSequenceLeftCentredAndRight()
        {
            // A 64 x 64 texture: glyph cells are 2 units; A is half a cell wide, B a whole one,
            // the special "[x]" two cells.
            string font = Files.Temp() + "font";
            Files.Tga(font + ".tga", 1, 1, 2, 0, 0, 0, 0, 0);
            StringBuilder data = new StringBuilder("Section Font\n{\nSection Chars\n{\n");
            // Every one of the 256 codes gets a glyph, each in its own 1/256 slice of the texture
            // width at v 0.5..0.75, so xMinCoord tells which glyph was drawn last.
            for (int i = 0; i < 256; i++)
            {
                // Widths are in cells: with 2-unit cells, A takes half a cell, which is 1 unit,
                // and B a whole cell, which is 2 units.
                float width = i == 'A' ? 0.5f : i == 'B' ? 1 : 0.25f;
                data.AppendFormat("Section Char\n{{\nVector2 MinCoord = {0} 0.5\nVector2 MaxCoord = {1} 0.75\n" +
                    "Float Width = {2}\nFloat Height = 1\n}}\n", i / 256f, (i + 1) / 256f, width);
            }
            // The specials section, the texture size and the closing braces follow the chars
            // section in the same nested Section layout.
            data.Append("}\nSection Specials\n{\nSection Char\n{\nVector2 MinCoord = 0.5 0.5\nVector2 MaxCoord = 0.75 1\n" +
                "Float Width = 2\nFloat Height = 1\nString CharSequence = \"[x]\"\n}\n}\nInt TextureWidth = 64\nInt TextureHeight = 64\n}\n");
            File.WriteAllText(font + ".data", data.ToString());

            TestCore.Run(core =>
            {
                XNFont loaded = new XNFont(font);
                XNFontRenderer renderer = new XNFontRenderer();
                renderer.Effect = new XNEffect("shaders/Tile");
                EffectParameterCollection parameters = renderer.Effect.Parameters;
                Vector4 color = new Vector4(1, 0, 0, 0.5f);

                Assert.Equal(new Vector2(64, 64), loaded.TextureSize);
                Assert.Equal("[x]", loaded.SpecialChars[0].CharSequence);

                // Pen: A centred at 0.5, ends at 1; B centred at 2, ends at 3; width 3.
                Func<string, XNTextAlign, float> lastGlyphAt = (text, align) =>
                {
                    // Each call draws from pen x 1 at scale 1, and the glyph drawn last leaves its
                    // transform in xWorldViewProj to be read back.
                    renderer.DrawText(text, loaded, new Vector2(1, 0), 1, color, align);
                    Matrix transform = parameters["xWorldViewProj"].GetValueMatrix();
                    // Dividing by M44 and scaling by 10 / 2 turns the clip-space x back into world
                    // units of the 10-unit view.
                    return transform.M41 / transform.M44 * 10 / 2;
                };
                // Left alignment: A fills 1..2 and B fills 2..4, so B's centre is at 3.
                Assert.Equal(3, lastGlyphAt("AB", XNTextAlign.Left), 4);
                Assert.Equal(new Vector2('B' / 256f, 0.5f), parameters["xMinCoord"].GetValueVector2());
                Assert.Equal(2 / 256f, parameters["xSize"].GetValueVector2().X, 5);
                // Centring shifts the text left by half the width of 3, giving 3 - 1.5 = 1.5;
                // right alignment shifts it by the whole width, giving 0.
                Assert.Equal(1.5f, lastGlyphAt("AB", XNTextAlign.Centered), 4);
                Assert.Equal(0, lastGlyphAt("AB", XNTextAlign.Right), 4);

                // The special glyph: pen 1 + 1 (A) + 2 (half of [x]); drawn untinted, colour kept.
                Assert.Equal(4, lastGlyphAt("A[x]", XNTextAlign.Left), 4);
                // "[x]" is matched as one special glyph rather than three characters, as its own
                // coordinate 0.5 in xMinCoord shows.
                Assert.Equal(new Vector2(0.5f, 0.5f), parameters["xMinCoord"].GetValueVector2());
                Assert.Equal(color, parameters["xColor"].GetValueVector4());
                return true;
            });
        }
    }

    /// <summary>
    /// Shows the vertices that XNIMRenderer built for its last draw.
    /// </summary>
    public class LineProbe : XNIMRenderer
    {
        public XNIMRendererElement[] Vertices
        {
            // The getter returns the renderer's own array, so reading it after Draw shows what
            // that draw built.
            get { return mLineArray; }
        }
    }

    public class LineTests
    {
        [Fact]
        public void QueuedLinesAndRectanglesDrawOnceThroughTheLayerTransform()
        {
            TestCore.Run(core =>
            {
                LineProbe lines = new LineProbe();
                lines.LoadContent();
                lines.Effect = new XNEffect("shaders/Simple");
                EffectParameter transform = lines.Effect.Parameters["xWorldViewProj"];
                RenderState state = core.GraphicsDevice.RenderState;
                // Alpha blending is switched on before the draw so the check below can show that
                // the draw leaves it on.
                state.AlphaBlendEnable = true;

                lines.AddLine(new XNLine(new Vector2(1, 2), new Vector2(3, 4), new Vector4(0, 1, 0, 1)));
                lines.AddBoundingRectangle(new XNBoundingRectangle(Vector2.Zero, new Vector2(2, 2)), Vector4.One);
                lines.Draw();

                // Vertex 1 is the line's far end; from vertex 2 the rectangle's edges start at -1,
                // -1, half its size from the origin, and vertex 9 comes back to that corner to
                // close the outline.
                Assert.Equal(18, lines.Vertices.Length);
                Assert.Equal(new Vector3(3, 4, 0), lines.Vertices[1].Position);
                Assert.Equal(new Vector4(0, 1, 0, 1), lines.Vertices[1].Color);
                Assert.Equal(new Vector3(-1, -1, 0), lines.Vertices[2].Position);
                Assert.Equal(new Vector3(-1, -1, 0), lines.Vertices[9].Position);
                // The transform comes from the camera's layer view and projection alone, with no
                // world matrix of its own.
                Assert.Equal(core.Camera.LayerView * core.Camera.LayerProjection, transform.GetValueMatrix());
                Assert.True(state.AlphaBlendEnable);
                Assert.Equal(CullMode.CullCounterClockwiseFace, state.CullMode);

                // The queue was emptied: a second draw does nothing.
                transform.SetValue(Matrix.Identity);
                // Identity was set just before, so an unchanged value afterwards shows that this
                // draw bound nothing.
                lines.Draw();
                Assert.Equal(Matrix.Identity, transform.GetValueMatrix());
                return true;
            });
        }
    }

    public class RenderTargetTests
    {
        [Fact]
        public void PingPongBindsAndSwapsTargetsPerChannel()
        {
            TestCore.Run(core =>
            {
                // Two channels of ping-pong targets; the width check below confirms 16.
                XNRenderTargetManager targets = new XNRenderTargetManager(2, 16, 8);
                targets.LoadContent();
                Func<RenderTarget2D> bound = () => core.GraphicsDevice.GetRenderTarget(0);

                // Set binds target 0 of channel 0 and leaves target 1 as the inactive one.
                targets.Set();
                Assert.Same(targets.GetRenderTarget(0, 0), bound());
                Assert.Same(targets.GetRenderTarget(0, 1), targets.InactiveRenderTarget);

                // Switching swaps the active and inactive targets and binds the new active target
                // at once.
                targets.SwitchActiveRenderTarget();
                Assert.Same(targets.GetRenderTarget(0, 1), bound());
                Assert.Same(targets.GetRenderTarget(0, 1), targets.ActiveRenderTarget);
                Assert.Same(targets.GetRenderTarget(0, 0), targets.InactiveRenderTarget);

                // Changing channel keeps the active index, which is 1 after the switch, so channel
                // 1's target 1 is bound.
                targets.SetActiveChannel(1);
                Assert.Same(targets.GetRenderTarget(1, 1), bound());
                // A two-channel manager has no channel 2, and this call leaves the binding as it
                // was; the three-channel manager below does accept channel 2.
                targets.SetActiveRenderTarget(2, 0);
                Assert.Same(targets.GetRenderTarget(1, 1), bound());
                targets.SetActiveRenderTarget(0, 0);
                Assert.Same(targets.GetRenderTarget(0, 0), bound());
                Assert.Equal(16, bound().GetTexture().Width);

                // With the back buffer bound, the device reports no render target at index 0.
                XNRenderTargetManager.SetBackbuffer();
                Assert.Null(bound());

                XNRenderTargetManager three = new XNRenderTargetManager(3, 4, 4);
                three.LoadContent();
                three.SetActiveChannel(2);
                Assert.Same(three.GetRenderTarget(2, 0), bound());

                // Built without sizes, the manager's targets take the back buffer's height, and it
                // has at least two channels of two targets.
                XNRenderTargetManager screenSized = new XNRenderTargetManager();
                screenSized.LoadContent();
                Assert.Equal(core.BackBufferHeight, screenSized.GetRenderTarget(1, 1).GetTexture().Height);
                return true;
            });
        }
    }
}
