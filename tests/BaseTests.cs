/*
 * Tests the base library's rotatable bounding rectangle, key-press detection inside a running game
 * loop, and the frame timer. The rectangle numbers fit a box centred on its first constructor
 * argument, with the second argument as its full width and height. The input test sends simulated
 * key messages at fixed frames of TestCore.Run and records what XNInput reports each frame. The
 * timer test runs on the real clock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using XNBase.Base;
using Xunit;

namespace WaterSim.Tests
{
    public class BoundingRectangleTests
    {
        [Fact]
        public void RotationTurnsTheEnclosingBoxAndThePointTest()
        {
            // With half-extents 2 and 1, the point (2, 1) is exactly a corner, so a point on the
            // border counts as inside. The point (0, 1.5) lies past the top edge at 1.
            XNBoundingRectangle rect = new XNBoundingRectangle(Vector2.Zero, new Vector2(4, 2));
            Assert.True(rect.Intersect(new Vector2(2, 1)));
            Assert.False(rect.Intersect(new Vector2(0, 1.5f)));

            // A quarter turn swaps the extents to 1 and 2. Now (0, 1.5) falls inside and (1.5, 0)
            // outside, and the first axis-aligned corner sits at x = -1.
            rect.Rotate((float)Math.PI / 2);
            Assert.Equal(2, rect.RotatedSize.X, 4);
            Assert.Equal(4, rect.RotatedSize.Y, 4);
            Assert.True(rect.Intersect(new Vector2(0, 1.5f)));
            Assert.False(rect.Intersect(new Vector2(1.5f, 0)));
            Assert.Equal(-1, rect.GetAACorners()[0].X, 4);
        }

        [Fact]
        public void RectangleTestsAlignedAndRotated()
        {
            XNBoundingRectangle square = new XNBoundingRectangle(Vector2.Zero, new Vector2(2, 2));
            Assert.True(square.Intersect(new XNBoundingRectangle(new Vector2(1.9f, 0), new Vector2(2, 2))));
            Assert.False(square.Intersect(new XNBoundingRectangle(new Vector2(2.1f, 0), new Vector2(2, 2))));

            // Turned by 45 degrees the square reaches 1.41 along the axes, but its sides pass
            // below the corner (1, 1) of a box centred at (2, 2).
            XNBoundingRectangle diamond = new XNBoundingRectangle(Vector2.Zero, new Vector2(2, 2));
            diamond.Rotate((float)Math.PI / 4);
            Assert.True(diamond.Intersect(new XNBoundingRectangle(new Vector2(2.3f, 0), new Vector2(2, 2))));
            Assert.False(diamond.Intersect(new XNBoundingRectangle(new Vector2(2, 2), new Vector2(2, 2))));
            // The unturned square spans -1..1 and this box spans 1..3 on both axes, so they share
            // only the corner (1, 1), and touching counts as intersecting.
            Assert.True(new XNBoundingRectangle(new Vector2(2, 2), new Vector2(2, 2)).Intersect(square));
        }
    }

    public class InputTests
    {
        [Fact]
        public void KeyGotPressedIsTrueOncePerPress()
        {
            List<string> frames = new List<string>();
            int frame = 0;
            // The callback runs once per frame and ends the run by returning true, here after
            // frame 26.
            TestCore.Run(core =>
            {
                XNInput input = core.Input;
                frames.Add((input.IsKeyPressed(Keys.K) ? "down" : "up") + (input.KeyGotPressed(Keys.K) ? "!" : ""));
                frame++;
                if (frame == 2)
                {
                    XInput.Focus(System.Windows.Forms.Control.FromHandle(core.Window.Handle));
                    XInput.Do("keydown k");
                }
                if (frame == 8 || frame == 20)
                    XInput.Do("keyup k");
                if (frame == 14)
                    XInput.Do("keydown k");
                return frame == 26;
            });

            string seen = string.Join(" ", frames);
            // Keys go down at frames 2 and 14. Exactly two "down!" entries mean each press is
            // reported once, while the held frames read plain "down". After the last key-up at
            // frame 20, the final frames read "up".
            Assert.Equal(2, frames.FindAll(f => f == "down!").Count);
            Assert.Contains("down! down down", seen);
            Assert.DoesNotContain("up!", seen);
            Assert.EndsWith("up up", seen);
        }
    }

    public class TimerTests
    {
        [Fact]
        public void ElapsedAndAccumulatedSecondsAdvanceAndResetClearsTheTotal()
        {
            XNTimer timer = new XNTimer();
            // Ticks are counted in nanoseconds, one billion per second.
            Assert.Equal(1000000000, timer.TicksPerSecond);
            timer.Init();

            Thread.Sleep(50);
            timer.Update(null);
            float first = timer.ElapsedSeconds;
            // The lower bound allows 5 ms below the 50 ms sleep for clock granularity, and the
            // upper bound allows a full second for a slow machine.
            Assert.InRange(first, 0.045f, 1);
            Assert.Equal(first, timer.CurrentSeconds);

            Thread.Sleep(20);
            timer.Update(null);
            Assert.InRange(timer.ElapsedSeconds, 0.015f, 1);
            // CurrentSeconds is the running sum of elapsed times. It is compared to five decimals
            // because float sums round.
            Assert.Equal(first + timer.ElapsedSeconds, timer.CurrentSeconds, 5);

            timer.Reset();
            Assert.Equal(0, timer.CurrentSeconds);
            timer.Update(null);
            // Reset clears only the total, so the next update's elapsed time becomes all of
            // CurrentSeconds.
            Assert.Equal(timer.ElapsedSeconds, timer.CurrentSeconds);
        }
    }
}
