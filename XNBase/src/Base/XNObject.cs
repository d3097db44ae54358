using Microsoft.Xna.Framework;
using XNBase.Files;
using XNBase.RenderItems;

namespace XNBase.Base
{
    /// <summary>
    /// Base of a level's objects. An object without a sprite only takes part in collision; a
    /// destroyed one is dropped by its layer after the layer's update.
    /// </summary>
    public class XNObject
    {
        protected XNSprite mSprite;
        protected bool mDestroyed;

        public XNObject()
        {
        }

        public virtual void Update()
        {
            if (mSprite != null)
                mSprite.Update();
        }

        public virtual void Draw(int channel)
        {
            if (mSprite != null)
                mSprite.Draw(channel);
        }

        public virtual bool Intersect(Vector2 pos)
        {
            return mSprite != null && mSprite.Intersect(pos);
        }

        /// <summary>
        /// A derived object writes its state here, and the derived level's LoadObject reads it
        /// back; the base writes nothing.
        /// </summary>
        public virtual void SaveToFile(XNStream data)
        {
        }

        public XNSprite Sprite
        {
            get { return mSprite; }
            set { mSprite = value; }
        }

        public bool Destroyed
        {
            get { return mDestroyed; }
            set { mDestroyed = value; }
        }
    }
}
