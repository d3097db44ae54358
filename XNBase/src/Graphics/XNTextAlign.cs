/*
 * Horizontal text alignment options: left, centered or right, with Left the default.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XNBase.Graphics
{
    public enum XNTextAlign
    {
        Left,
        Centered,
        Right
    }
}
