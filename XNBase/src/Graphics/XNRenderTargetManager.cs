/*
 * Owns a set of channels, each holding two same-sized render targets used alternately, and binds
 * the chosen one to device slot 0. A single active index, mActiveRT, is shared by every channel,
 * so a swap changes which target counts as active or inactive in all channels at once. LoadContent
 * must run before any method that reads targets. Unless a size was given, the size is taken from
 * the back buffer at that moment.
 */
using Microsoft.Xna.Framework.Graphics;
using XNBase.Base;

namespace XNBase.Graphics
{
    public class XNRenderTargetManager
    {
        /// <summary>
        /// LoadContent sizes it for the channel count.
        /// </summary>
        protected XNRenderChannel[] mChannels = new XNRenderChannel[2];

        protected int mActiveRT;
        protected int mActiveChannel;

        /// <summary>
        /// Only the constructors that take a width and height clear this flag, so the others size
        /// their targets from the back buffer.
        /// </summary>
        private bool mUseBackbufferSize = true;
        private int mWidth;
        private int mHeight;
        /// <summary>
        /// Channel index checks below accept 0 to this count less one.
        /// </summary>
        private int mNumChannels = 2;
        private SurfaceFormat mFormat = SurfaceFormat.Color;

        public XNRenderTargetManager()
        {
        }

        public XNRenderTargetManager(int numChannels)
        {
            mNumChannels = numChannels;
        }

        public XNRenderTargetManager(int numChannels, int width, int height)
        {
            mUseBackbufferSize = false;
            mWidth = width;
            mHeight = height;
            mNumChannels = numChannels;
        }

        public XNRenderTargetManager(int numChannels, int width, int height, SurfaceFormat format)
        {
            mUseBackbufferSize = false;
            mWidth = width;
            mHeight = height;
            mNumChannels = numChannels;
            mFormat = format;
        }

        /// <summary>
        /// Creates new targets on each call, so calling it again after a back buffer resize picks
        /// up the new size when the back buffer size is in use.
        /// </summary>
        public void LoadContent()
        {
            if (mUseBackbufferSize)
            {
                mWidth = XNCore.XNInstance.BackBufferWidth;
                mHeight = XNCore.XNInstance.BackBufferHeight;
            }

            mChannels = new XNRenderChannel[mNumChannels];
            for (int i = 0; i < mNumChannels; ++i)
            {
                mChannels[i].Targets = new RenderTarget2D[2];
                mChannels[i].Targets[0] = new RenderTarget2D(XNCore.XNInstance.GraphicsDevice, mWidth, mHeight, 0,
                                                             mFormat);
                mChannels[i].Targets[1] = new RenderTarget2D(XNCore.XNInstance.GraphicsDevice, mWidth, mHeight, 0,
                                                             mFormat);
            }
        }

        public void Set()
        {
            XNCore.XNInstance.GraphicsDevice.SetRenderTarget(0, mChannels[mActiveChannel].Targets[mActiveRT]);
        }

        /// <summary>
        /// Flips 0 to 1 or 1 to 0 without binding anything. Call Set afterwards, or use
        /// SwitchActiveRenderTarget, to bind the new target.
        /// </summary>
        public void Swap()
        {
            mActiveRT = (mActiveRT + 1) % 2;
        }

        /// <summary>
        /// Out-of-range arguments return silently, keeping the previous selection and binding.
        /// </summary>
        public void SetActiveRenderTarget(int channel, int num)
        {
            if (num > 1 || num < 0 || channel >= mNumChannels || channel < 0)
                return;

            mActiveRT = num;
            mActiveChannel = channel;

            XNCore.XNInstance.GraphicsDevice.SetRenderTarget(0, mChannels[mActiveChannel].Targets[mActiveRT]);
        }

        /// <summary>
        /// Keeps the current slot index, so switching channels selects the same slot number in the
        /// new channel.
        /// </summary>
        public void SetActiveChannel(int channel)
        {
            if (channel >= mNumChannels || channel < 0)
                return;

            mActiveChannel = channel;

            XNCore.XNInstance.GraphicsDevice.SetRenderTarget(0, mChannels[mActiveChannel].Targets[mActiveRT]);
        }

        public void SwitchActiveRenderTarget()
        {
            mActiveRT = (mActiveRT + 1) % 2;

            XNCore.XNInstance.GraphicsDevice.SetRenderTarget(0, mChannels[mActiveChannel].Targets[mActiveRT]);
        }

        /// <summary>
        /// Binding null to slot 0 draws to the back buffer again; the active indices stay as they
        /// were.
        /// </summary>
        public static void SetBackbuffer()
        {
            XNCore.XNInstance.GraphicsDevice.SetRenderTarget(0, null);
        }

        /// <summary>
        /// Unlike the setters, this does no range check, so an invalid channel or target throws
        /// IndexOutOfRangeException.
        /// </summary>
        public RenderTarget2D GetRenderTarget(int channel, int target)
        {
            return mChannels[channel].Targets[target];
        }

        public RenderTarget2D GetActiveRenderTarget(int channel)
        {
            return mChannels[channel].Targets[mActiveRT];
        }

        /// <summary>
        /// With mActiveRT at 1, this returns target 0, the other slot of the pair.
        /// </summary>
        public RenderTarget2D GetInactiveRenderTarget(int channel)
        {
            int inactiveRT = (mActiveRT + 1) % 2;
            return mChannels[channel].Targets[inactiveRT];
        }

        public RenderTarget2D ActiveRenderTarget
        {
            get { return mChannels[mActiveChannel].Targets[mActiveRT]; }
        }

        public RenderTarget2D InactiveRenderTarget
        {
            get { return mChannels[mActiveChannel].Targets[(mActiveRT + 1) % 2]; }
        }
    }
}
