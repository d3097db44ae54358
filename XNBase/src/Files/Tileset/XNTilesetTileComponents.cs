/*
 * Plain data structs for per-tile tileset data: animation settings, an image region given by min
 * and max corners, named marker points, and collision settings with a border box and bitfield
 * parameters.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNBase.Files.Tileset
{
    public struct Animation
    {
        public int AnimationType;
        public float Speed;
        public int Tiles;
    }

    public struct ImageInfo
    {
        public Vector2 Min;
        public Vector2 Max;
    }

    public struct Marker
    {
        public string Name;
        public Vector2 Position;
    }

    public struct Collision
    {
        public int CollisionType;
        public Vector2 BorderMin;
        public Vector2 BorderMax;
        public int BitfieldGranularity;
        public float BitfieldAlphaThreshold;
        /// <summary>
        /// Arrays are reference types, so copies of a Collision value share this same array.
        /// </summary>
        public bool[] BitfieldData;
    }
} // namespace XNBase.Files.Tileset
