/*
 * Draws one tile of a tileset as a textured quad through an effect, steps a frame animation across
 * a run of tiles, and keeps a bounding rectangle for hit tests. mActiveTile is the first frame and
 * the tile whose Animation data drives Update, while mRenderingTile is the frame on screen; Draw,
 * IntersectPP and UpdateBounds all read mRenderingTile. The Position, Rotation, Size and
 * BoundingRectangleScale setters rebuild the rectangle, so it reflects the frame shown at the last
 * such call. Draw renders nothing until both a tileset and an effect are set.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using XNBase.Files.Tileset;
using XNBase.Graphics;
using XNBase.Files;
using XNBase.Base;
using static XNBase.Base.XNCore;

namespace XNBase.RenderItems
{
    public class XNSprite
    {
        protected Vector2 mPosition = Vector2.Zero;
        protected float mRotation;
        protected Vector2 mSize = Vector2.One;
        protected XNTileset mTileset;
        protected string mName = "";
        protected XNEffect mEffect;
        protected int mActiveTile;
        protected Vector4 mColor = Vector4.One;
        protected bool mLooping;
        /// <summary>
        /// Frame on screen; while playing it stays within mActiveTile to mActiveTile +
        /// Animation.Tiles - 1.
        /// </summary>
        protected int mRenderingTile;
        /// <summary>
        /// PlayTime of the last frame step; Play does not reset it, so after a long pause the first
        /// step can come on the very next Update.
        /// </summary>
        protected float mLastAnimFrameTime;
        protected XNBoundingRectangle mBoundingRect = new XNBoundingRectangle();
        /// <summary>
        /// Factor applied to mSize for the bounding rectangle only, not for drawing.
        /// </summary>
        protected float mBRectangleScale = 1;
        protected XNSpriteAnimationState mAnimationState = XNSpriteAnimationState.Stop;
        /// <summary>
        /// Step direction of the animation, +1 or -1; only the looping ping-pong mode flips it.
        /// </summary>
        protected int mAnimDir = 1;

        /// <summary>
        /// Leaves the tileset null, so Draw returns at once and UpdateBounds centres the box on the
        /// position until a tileset is set.
        /// </summary>
        public XNSprite()
        {
            mTileset = null;
        }

        public XNSprite(string path)
        {
            Load(path);
        }

        public XNSprite(XNTileset tileset)
        {
            mTileset = tileset;
        }

        protected void Load(string path)
        {
            mTileset = new XNTileset();
            mTileset.LoadFromFile(path);
        }

        /// <summary>
        /// Writes name, position, size, active tile, tileset filename and effect filename in that
        /// order; rotation, colour, looping and animation state are not written. Both tileset and
        /// effect must be set.
        /// </summary>
        public void SaveToFile(XNStream data)
        {
            data.write(mName);
            data.write(mPosition);
            data.write(mSize);
            data.write(mActiveTile);
            data.write(mTileset.Filename);
            data.write(mEffect.Filename);
        }

        public void LoadFromFile(XNStream data)
        {

        }

        public void Draw(int channel)
        {
            if (mTileset == null || mEffect == null)
                return;

            Vector4 tmpColor = mColor;

            // A tileset with a single channel has nothing for channel 1, so channel 0 is drawn in
            // opaque black as a silhouette; the saved colour is put back after drawing.
            if (channel == 1 && mTileset.Channels.Count == 1)
            {
                mColor = new Vector4(0, 0, 0, 1);
                channel = 0;
            }
                        
            Texture2D tex = mTileset.Channels[channel].Texture;
            mEffect.Parameters["xTexture"].SetValue(tex);
            
            // Aus dem ursprungspunkt der TexturePos wird in das des Bildmittelpunktes transformiert 
            Vector2 texCenter = mTileset.Tiles[mRenderingTile].Center;
            // Tile Center is in unit-quad coordinates, so subtracting 0.5 gives the pivot's offset
            // from the quad middle, scaled to world units by mSize; e.g. Center (0.75, 0.5) with
            // size (2, 1) gives (0.5, 0), and Center (0.5, 0.5) gives no offset.
            texCenter.X -= 0.5f;
            texCenter.Y -= 0.5f;
            texCenter = texCenter * mSize;
            
            Vector2 texMinSprite = mTileset.Tiles[mRenderingTile].ImageInfo.Min;
            Vector2 texMaxSprite = mTileset.Tiles[mRenderingTile].ImageInfo.Max;
            
            mEffect.Parameters["xMinCoord"].SetValue(texMinSprite);
            mEffect.Parameters["xMaxCoord"].SetValue(texMaxSprite);
            
            mEffect.Parameters["xColor"].SetValue(mColor);
            mEffect.Parameters["xSize"].SetValue(mSize);

            // Shifting by -texCenter first puts the pivot at the origin, so the rotation turns the
            // quad around the pivot before it is moved to mPosition.
            Matrix xworld = Matrix.CreateTranslation(new Vector3(-texCenter, 0)) * 
                Matrix.CreateRotationZ(mRotation) * 
                Matrix.CreateTranslation(new Vector3(mPosition, 0));
            mEffect.Parameters["xWorldViewProj"].SetValue(
                xworld * 
                XNInstance.Camera.LayerView * XNInstance.Camera.LayerProjection);
            
            mEffect.Begin();
            for (int k = 0; k < mEffect.CurrentTechnique.Passes.Count; k++)
            {
                mEffect.CurrentTechnique.Passes[k].Begin();
                XNCore.XNInstance.RenderQuad.Draw();
                mEffect.CurrentTechnique.Passes[k].End();
            }
            mEffect.End();

            mColor = tmpColor;
        }

        public void Update()
        {
            if (mAnimationState == XNSpriteAnimationState.Play)
            {
                // A frame steps once more than 1/Speed seconds of PlayTime have passed since the
                // last step; Speed 10 gives 0.1 s a frame. At most one frame advances per Update,
                // however long the gap.
                if (XNCore.XNInstance.PlayTime - mLastAnimFrameTime > 1.0f / mTileset.Tiles[mActiveTile].Animation.Speed)
                {
                    // Einen Frame weiter setzen (vor oder zurück)                
                    mRenderingTile += mAnimDir;

                    // Min oder Max überschritten, was in Abhängigkeit zur "LoopingMode"
                    // beeinflussung hat
                    if (mAnimDir > 0 &&
                        mRenderingTile > mActiveTile + mTileset.Tiles[mActiveTile].Animation.Tiles - 1)
                    {
                        // No Looping
                        if (!mLooping)
                        {
                            // Die am mRenderingTile zugewiesene Graphic wird finalisiert
                            mAnimationState = XNSpriteAnimationState.Stop;
                            // Without looping, the step past the end is undone, so the last frame
                            // stays shown.
                            mRenderingTile--;
                        }
                            // Looping&None
                        else if (mTileset.Tiles[mActiveTile].Animation.AnimationType == 1)
                        {
                            mRenderingTile = mActiveTile;
                        }
                            // Looping&Inverted
                        else
                        {
                            // Ping-pong: with frames 4, 5, 6 (mActiveTile 4, Tiles 3), stepping to
                            // 7 lands on 5 and the direction turns, so 6 is not shown twice.
                            mRenderingTile -= 2;
                            mAnimDir *= -1;
                        }
                    }
                    // This check also runs right after a forward turn in the same step; with two
                    // frames 4 and 5, the turn lands on 4, trips this check and sets the direction
                    // back to +1, giving 4, 5, 4, 5.
                    if (mAnimDir < 0 && mRenderingTile <= mActiveTile)
                    {
                        // No Looping
                        if (!mLooping)
                        {
                            // Die am mRenderingTile zugewiesene Graphic wird finalisiert
                            mAnimationState = XNSpriteAnimationState.Stop;
                            mRenderingTile = mActiveTile;
                        }
                            // Looping&None
                        else if (mTileset.Tiles[mActiveTile].Animation.AnimationType == 1)
                        {
                            mRenderingTile = mActiveTile;
                        }
                            // Looping&Inverted: the first frame is shown once, then the
                            // direction turns.
                        else
                        {
                            mRenderingTile = mActiveTile;
                            mAnimDir *= -1;
                        }
                    }

                    mLastAnimFrameTime = XNCore.XNInstance.PlayTime;
                }
            }
        }

        // Prüft, ob Position innerhalt des Schriftes liegt
        public bool Intersect(Vector2 pos)
        {
            return mBoundingRect.Intersect(pos);
        }

        // Prüft, ob ein Sprite mit einem anderen kollidiert BoundingBox
        public bool Intersect(XNSprite sprite)
        {
            return mBoundingRect.Intersect(sprite.BoundingRectangle);
        }

        // Prüft Pixelpositionsbezogen, ob des übergebenen Position innerhalb der Darstellung liegt
        public bool IntersectPP(Vector2 pos)
        {
            if (mBoundingRect.Intersect(pos))
            {
                // Pixels always come from channel 0, whatever channel Draw uses.
                XNImage img = mTileset.GetChannel(0).Image;

                // Undoes Draw's transform: subtract the position, rotate by -mRotation, add the
                // pivot offset, divide by size and flip Y so rows count downward, then add 0.5 for
                // 0..1 tile coordinates. E.g. size (2, 2), no rotation, centred pivot, a point 0.5
                // right of and above the position: tile (0.75, 0.25), pixel (24, 8) in a 32 by 32
                // tile.
                pos = pos - mPosition;

                Vector2 localPos = new Vector2();
                localPos.X = (float)Math.Cos(-mRotation) * pos.X - (float)Math.Sin(-mRotation) * pos.Y;
                localPos.Y = (float)Math.Sin(-mRotation) * pos.X + (float)Math.Cos(-mRotation) * pos.Y;

                Vector2 texCenter = mTileset.Tiles[mRenderingTile].Center;
                texCenter.X -= 0.5f;
                texCenter.Y -= 0.5f;
                texCenter = texCenter * mSize;

                Vector2 quadPos = localPos + texCenter;
                Vector2 unitPos = quadPos / mSize;
                unitPos.Y = -unitPos.Y;
                Vector2 tileCoord = new Vector2(unitPos.X + 0.5f, unitPos.Y + 0.5f);
                // Negative tile coordinates are clamped to the near edge; values past 1 are left
                // as they are.
                if (tileCoord.X < 0)
                    tileCoord.X = 0;
                if (tileCoord.Y < 0)
                    tileCoord.Y = 0;

                Vector2 tilePixel = new Vector2(tileCoord.X * mTileset.Tiles[mRenderingTile].Width, tileCoord.Y * mTileset.Tiles[mRenderingTile].Height);
                // The tile's place in the image is added: Min.X times image width gives its
                // column, (1 - Min.Y) times image height its row counted from the top.
                Vector2 imagePixel = new Vector2(tilePixel.X + (float)Math.Floor(mTileset.Tiles[mRenderingTile].ImageInfo.Min.X * img.Width), tilePixel.Y + (float)Math.Floor((1.0f - mTileset.Tiles[mRenderingTile].ImageInfo.Min.Y) * img.Height));
                // Alpha above 5 counts as a hit, so nearly transparent pixels are ignored;
                // GetPixel returns Color.Black, alpha 255, for a flat index outside the image.
                if (img.GetPixel((int)imagePixel.X, (int)imagePixel.Y).A > 5)
                {
                    return true;
                }
                return false;                
            }
            return false;
        }

        // Prüft Pixelpositionsbezogen, ob des Sprite innerhalb des aktuellen liegt 
        public bool IntersectPP(XNSprite sprite)
        {
            if (mBoundingRect.Intersect(sprite.BoundingRectangle))
            {
                // After the box test, nine points of the other sprite's box are checked against
                // this sprite's pixels: centre, four corners and four edge midpoints. Only the
                // other sprite's points are sampled, so an overlap touching none of them is not
                // found.
                Vector2[] corners = sprite.BoundingRectangle.GetRotatedCorners();
                if (IntersectPP(sprite.BoundingRectangle.Center))
                {
                    return true;
                }

                for (int k = 0; k < 4; k++)
                {
                    if (IntersectPP(corners[k]))
                    {
                        return true;
                    }
                    // Each corner is paired with the next, k = 3 wrapping to 0, so the midpoint
                    // lies on an edge when GetRotatedCorners lists the corners in order around the
                    // box.
                    Vector2 v = (corners[k] + corners[(k + 1) % 4]) / 2;
                    if (IntersectPP(v))
                    {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }

        // Bounds müssen angepasst werden
        public void UpdateBounds()
        {
            // Bounds anpassen an Symmetrie im Texture
            if (mTileset != null)
            {
                // The pivot offset is rotated by mRotation as in Draw; e.g. offset (0.5, 0) at a
                // rotation of pi/2 becomes (0, 0.5), so the box centre sits at the position minus
                // (0, 0.5).
                Vector2 texCenter = mTileset.Tiles[mRenderingTile].Center;
                texCenter.X -= 0.5f;
                texCenter.Y -= 0.5f;
                texCenter = texCenter * mSize;
                // Moves the box by the rotated pivot offset, as Draw does, so it covers the drawn
                // quad and not the pivot.
                mBoundingRect.Center = mPosition - new Vector2(
                    (float)Math.Cos(mRotation) * texCenter.X - (float)Math.Sin(mRotation) * texCenter.Y,
                    (float)Math.Sin(mRotation) * texCenter.X + (float)Math.Cos(mRotation) * texCenter.Y);
            }
            else
            {
                mBoundingRect.Center = mPosition;
            }

            mBoundingRect.Size = mSize * mBRectangleScale;
            mBoundingRect.Rotate(mRotation);
        }

        // Animation starten
        public void Play()
        {
            mAnimationState = XNSpriteAnimationState.Play;
        }

        // Animtion pausieren
        public void Pause()
        {
            mAnimationState = XNSpriteAnimationState.Pause;
        }

        // Animation beenden
        public void Stop()
        {
            mAnimationState = XNSpriteAnimationState.Stop;
            mRenderingTile = mActiveTile;
        }

        public XNSpriteAnimationState AnimationState
        {
            get { return mAnimationState; }
        }

        public bool Looping
        {
            get { return mLooping; }
            set { mLooping = value; }
        }

        public Vector2 Position
        {
            get { return mPosition; }
            set { mPosition = value; UpdateBounds(); }
        }

        public float Rotation
        {
            get { return mRotation; }
            set { mRotation = value; UpdateBounds(); }
        }

        public Vector2 Size
        {
            get { return mSize; }
            set { mSize = value; UpdateBounds(); }
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public XNEffect Effect
        {
            get { return mEffect; }
            set { mEffect = value; }
        }

        public XNTileset Tileset
        {
            get { return mTileset; }
            set { mTileset = value; }
        }

        public int ActiveTile
        {
            get { return mActiveTile; }
            // Moves the shown frame to the new tile, restarting any animation at its first frame;
            // the bounding rectangle keeps the previous tile's pivot until a geometry setter runs.
            set { mActiveTile = value; mRenderingTile = mActiveTile; }
        }

        public Vector4 Color
        {
            get { return mColor; }
            set { mColor = value; }
        }

        public XNBoundingRectangle BoundingRectangle
        {
            get { return mBoundingRect; }
        }

        public float BoundingRectangleScale
        {
            get { return mBRectangleScale; }
            set { mBRectangleScale = value; UpdateBounds(); }
        }
    }
}
