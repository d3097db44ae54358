// Stand-in for XNA Game Studio 3.1, written for this project: loads effects by asset name from
// the HLSL source in the content folder.
using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        private string mRootDirectory = "";

        internal ContentManager()
        {
        }

        public string RootDirectory
        {
            get { return mRootDirectory; }
            set { mRootDirectory = value; }
        }

        /// <summary>
        /// "shaders/Advect" reads RootDirectory/shaders/Advect.fx. Only effects are served.
        /// </summary>
        public T Load<T>(string assetName)
        {
            if (typeof(T) != typeof(Effect))
                throw new NotSupportedException("Only effects can be loaded here: " + typeof(T).Name);
            return (T)(object)new Effect(Path.Combine(mRootDirectory, assetName + ".fx"));
        }
    }
}
