/*
 * Enumerates the left, right and middle mouse buttons as an enum, with Left as the default zero
 * value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace XNBase.Base
{
    public enum MouseButton
    {
        Left,
        Right,
        Middle
    }
} // namespace XNBase.Base
