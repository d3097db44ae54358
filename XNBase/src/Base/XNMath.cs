using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace XNBase.Base
{
    public class XNMath
    {
        private static Random mRandom = new Random(10);

        /// <summary>
        /// Returns a value in [min, max) from the shared generator with a fixed seed, so the
        /// sequence is the same on every run.
        /// </summary>
        public static float RandomBetween(float min, float max)
        {
            float randomNumber = (float)mRandom.NextDouble();

            return randomNumber * (max - min) + min;
        }

        /// <summary>
        /// The shared generator with the fixed seed; calls from any caller advance the same
        /// sequence.
        /// </summary>
        public static Random Random
        {
            get { return mRandom; }
        }
    }
}
