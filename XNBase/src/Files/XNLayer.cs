/*
 * Holds one level layer's sprites and objects, writes and reads them in a fixed field order, and
 * draws and updates them each frame. Loading depends on the parent level: sprite tilesets and
 * effects are looked up by name in its tables, and each object is read by the level's LoadObject.
 * Draw and Update both point the camera at this layer first, so culling and transforms use this
 * layer's settings. Update runs every object before removing those marked destroyed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using System.ComponentModel;
using XNBase.Base;
using XNBase.Graphics;
using XNBase.RenderItems;

namespace XNBase.Files
{
    /// <summary>
    /// A layer - containing all sprites and objects for a layer inside a level.
    /// </summary>
    public class XNLayer
    {
        /// <summary>
        /// Supplies the tileset and effect tables and object loading used by LoadFromFile, so it
        /// must be set before loading.
        /// </summary>
        protected XNLevel mParent;
        protected List<XNSprite> mSprites = new List<XNSprite>();
        protected List<XNObject> mObjects = new List<XNObject>();
        /// <summary>
        /// A layer that is never loaded or assigned keeps unit speed and scale.
        /// </summary>
        protected Vector2 mSpeed = Vector2.One;
        protected Vector2 mScale = Vector2.One;
        protected string mName = "";

        /// <summary>
        /// The flag and effect name are written and read whether or not the flag is set.
        /// </summary>
        protected bool mHasLayerEffect = false;
        protected string mLayerEffect = "";

        public XNLayer(XNLevel parent)
        {
            mParent = parent;
        }

        public XNLayer(string name, XNLevel parent)
        {
            mName = name;
            mParent = parent;
        }

        /// <summary>
        /// Writes the header fields, then a count-prefixed sprite list and a count-prefixed object
        /// list; LoadFromFile reads in this exact order, so any change must be made in both.
        /// </summary>
        public void SaveToFile(XNStream data)
        {
            data.write(mName);
            data.write(mSpeed);
            data.write(mScale);
            data.write(mHasLayerEffect);
            data.write(mLayerEffect);

            // The count goes first so the loader knows how many sprite records follow.
            data.write(mSprites.Count);
            foreach (XNSprite sprite in mSprites)
            {
                sprite.SaveToFile(data);
            }

            data.write(mObjects.Count);
            foreach (XNObject obj in mObjects)
            {
                obj.SaveToFile(data);
            }
        }

        /// <summary>
        /// Appends to the existing lists rather than clearing them, so call it on a fresh layer.
        /// </summary>
        public void LoadFromFile(XNStream data)
        {
            data.read(out mName);
            data.read(out mSpeed);
            data.read(out mScale);
            data.read(out mHasLayerEffect);
            data.read(out mLayerEffect);

            int spriteCount = 0;
            data.read(out spriteCount);
            for (int i = 0; i < spriteCount; ++i)
            {
                // Sprite fields are read inline as name, position, size, active tile, tileset
                // name, effect name; this order must match what XNSprite.SaveToFile writes.
                XNSprite sprite = new XNSprite();

                string spriteName = "";
                data.read(out spriteName);
                sprite.Name = spriteName;

                Vector2 spritePosition = Vector2.Zero;
                data.read(out spritePosition);
                sprite.Position = spritePosition;

                Vector2 spriteSize = Vector2.Zero;
                data.read(out spriteSize);
                sprite.Size = spriteSize;

                int activeTile = 0;
                data.read(out activeTile);
                sprite.ActiveTile = activeTile;

                string tilesetName = "";
                data.read(out tilesetName);
                // The parent level's tileset table must already hold this name when the layer
                // loads.
                sprite.Tileset = mParent.Tilesets[tilesetName];
                // The box needs the tile's pivot, which was unknown when Position and Size were set.
                sprite.UpdateBounds();

                string effectName = "";
                data.read(out effectName);
                // The effect table must likewise already hold this name.
                sprite.Effect = mParent.Effects[effectName];

                mSprites.Add(sprite);
            }

            int objectCount = 0;
            data.read(out objectCount);
            for (int i = 0; i < objectCount; ++i)
            {
                // A null result is dropped, so the loaded object list can be shorter than
                // objectCount.
                XNObject obj = mParent.LoadObject(data, this);
                if (obj != null)
                {
                    mObjects.Add(obj);
                }
            }
        }

        /// <summary>
        /// Sprites are submitted before objects, and anything whose bounding rectangle lies outside
        /// the camera's view rect is skipped.
        /// </summary>
        public void Draw(int channel)
        {
            XNCore.XNInstance.Camera.SetLayer(this);

            foreach (XNSprite sprite in mSprites)
            {
                if (XNCore.XNInstance.Camera.IsInViewRect(sprite.BoundingRectangle))
                {
                    sprite.Draw(channel);
                }
            }

            foreach (XNObject obj in mObjects)
            {
                // Don't draw objects without sprites - collision only.
                // Or objects not in the view rect.
                if (obj.Sprite != null && XNCore.XNInstance.Camera.IsInViewRect(obj.Sprite.BoundingRectangle))
                {
                    obj.Draw(channel);
                }
            }

            // Debug/Editor rendering
            XNCore.XNInstance.IMRenderer.Draw();
        }

        /// <summary>
        /// Objects use an index loop that rereads Count, so objects appended during an update are
        /// also updated this frame, where a foreach would throw on the change.
        /// </summary>
        public void Update()
        {
            XNCore.XNInstance.Camera.SetLayer(this);

            foreach (XNSprite sprite in mSprites)
            {
                sprite.Update();
            }

            for (int i = 0; i < mObjects.Count; ++i)
            {
                mObjects[i].Update();
            }

            // Destroyed objects are gathered first and removed in a second pass, since removing
            // inside the foreach would invalidate its enumerator.
            List<XNObject> removeList = new List<XNObject>();
            foreach (XNObject obj in mObjects)
            {
                if (obj.Destroyed)
                {
                    removeList.Add(obj);
                }
            }

            foreach (XNObject obj in removeList)
            {
                mObjects.Remove(obj);
            }
        }

        #region Picking

        /// <summary>
        /// Returns the first sprite in list order whose Intersect test passes, so the
        /// earliest-added wins where sprites overlap; null when none does.
        /// </summary>
        public XNSprite GetSpriteAtPos(Vector2 pos)
        {
            foreach (XNSprite sprite in mSprites)
            {
                if (sprite.Intersect(pos))
                {
                    return sprite;
                }
            }

            return null;
        }

        /// <summary>
        /// Same first-match rule for objects, returning null when no object hits the point.
        /// </summary>
        public XNObject GetObjectAtPos(Vector2 pos)
        {
            foreach (XNObject obj in mObjects)
            {
                if (obj.Intersect(pos))
                {
                    return obj;
                }
            }

            return null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Hidden from property grids; returns the live list, so callers who add or remove items
        /// change the layer directly.
        /// </summary>
        [Browsable(false), DefaultValue(false)]
        public List<XNSprite> Sprites
        {
            get { return mSprites; }
        }

        [Browsable(false), DefaultValue(false)]
        public List<XNObject> Objects
        {
            get { return mObjects; }
        }

        public Vector2 Speed
        {
            get { return mSpeed; }
            set { mSpeed = value; }
        }

        public Vector2 Scale
        {
            get { return mScale; }
            set { mScale = value; }
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public bool HasLayerEffect
        {
            get { return mHasLayerEffect; }
            set { mHasLayerEffect = value; }
        }

        public string LayerEffect
        {
            get { return mLayerEffect; }
            set { mLayerEffect = value; }
        }

        #endregion
    }
}
