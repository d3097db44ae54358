/*
 * Groups a set of 2D render targets into one channel value; the array is shared, not copied, when
 * the struct is copied.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace XNBase.Graphics
{
    public struct XNRenderChannel
    {
        public RenderTarget2D[] Targets;
    }
}
