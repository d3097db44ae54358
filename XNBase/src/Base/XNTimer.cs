/*
 * Measures frame time with the Windows high-resolution performance counter through kernel32. The
 * constructor reads the counter frequency and Init records a start reading. Each Update turns the
 * ticks since the previous reading into seconds and adds them to a running total that Reset
 * clears.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using System.Runtime.InteropServices;

namespace XNBase.Base
{
    public class XNTimer
    {
        private long mLastTime;
        private long mCurrentTime;
        private long mTicksPerSecond;
        private bool mInitialized;

        private float mElapsedSeconds;
        private float mCurrentSeconds;	// time since the last reset, measured in S

        [DllImport("kernel32")]
        private static extern bool QueryPerformanceFrequency(ref long Frequency);

        [DllImport("kernel32")]
        private static extern bool QueryPerformanceCounter(ref long Count);

        public long TicksPerSecond
        {
            get
            {
                return mTicksPerSecond;
            }
        }

        public float ElapsedSeconds
        {
            get
            {
                return mElapsedSeconds;
            }
        }

        public float CurrentSeconds
        {
            get
            {
                return mCurrentSeconds;
            }
        }

        /// <summary>
        /// Throws if the counter frequency cannot be read.
        /// </summary>
        public XNTimer()
        {
            if (!QueryPerformanceFrequency(ref mTicksPerSecond))
                throw new Exception("Performance Counter not supported on this system!");

            mInitialized = true;
        }

        /// <summary>
        /// Call this before the first Update. Otherwise mLastTime is still 0 and the first interval
        /// spans the whole counter value.
        /// </summary>
        public void Init()
        {
            if (!mInitialized)
                throw new Exception("Timer not initialized!");

            QueryPerformanceCounter(ref mLastTime);
        }

        public void Update(GameTime gametime)
        {
            if (!mInitialized)
                throw new Exception("Timer not initialized!");

            QueryPerformanceCounter(ref mCurrentTime);

            // Example: at 10,000,000 ticks per second, a difference of 166,667 ticks gives about
            // 0.0167 seconds.
            mElapsedSeconds = (float)(mCurrentTime - mLastTime) / mTicksPerSecond;
            mCurrentSeconds += mElapsedSeconds;

            mLastTime = mCurrentTime;
        }

        /// <summary>
        /// Clears only the running total; the next Update still measures from the previous reading.
        /// </summary>
        public void Reset()
        {
            mCurrentSeconds = 0;
        }
    }
}
