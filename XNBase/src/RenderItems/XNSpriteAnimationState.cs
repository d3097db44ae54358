/*
 * Playback states for a sprite animation: playing, stopped, or paused; Play is the default.
 */
using Microsoft.Xna.Framework;
using XNBase.Base;
using XNBase.Files;
using XNBase.Files.Tileset;
using XNBase.Graphics;

namespace XNBase.RenderItems
{
    public enum XNSpriteAnimationState
    {
        Play,
        Stop,
        Pause
    }
}
