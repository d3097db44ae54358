using Microsoft.Xna.Framework.Graphics;
using XNBase.Base;

namespace XNBase.Graphics
{
    /// <summary>
    /// An effect loaded by name from the content folder, e.g. "shaders/Advect"; each instance
    /// has parameters of its own.
    /// </summary>
    public class XNEffect : Effect
    {
        protected string mFilename;

        public XNEffect(string filename)
            : base(XNCore.XNInstance.GraphicsDevice, XNCore.XNInstance.Content.Load<Effect>(filename))
        {
            mFilename = filename;
        }

        /// <summary>
        /// The name it was loaded by, which levels save.
        /// </summary>
        public string Filename
        {
            get { return mFilename; }
        }
    }
}
