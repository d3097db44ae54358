using System;
using Microsoft.Xna.Framework.Graphics;

namespace XNBase.Files.Tileset
{
    /// <summary>
    /// One channel of a tileset: its name, the path prefix and suffix of its per-tile source
    /// files, the whole channel image that tiles are cut from, and the texture made from it.
    /// </summary>
    public class XNTilesetChannel
    {
        private String mName = "";
        private String mPathprefix = "";
        private String mSuffix = "";
        private XNImage mImage;
        private Texture2D mTexture;

        /// <summary>
        /// The tileset makes its channels with their parent and index, which nothing here needs.
        /// </summary>
        public XNTilesetChannel(XNTileset parent, int index)
        {
        }

        /// <summary>
        /// Field order here must match LoadFromFile: name, prefix, suffix, whether an image
        /// follows, and the image as XNImage.LoadFromFile reads it.
        /// </summary>
        public void SaveToFile(XNStream data)
        {
            data.write(mName);
            data.write(mPathprefix);
            data.write(mSuffix);
            data.write(mImage != null);
            if (mImage != null)
                mImage.SaveToFile(data);
        }

        /// <summary>
        /// Makes the texture from the image; keepimagedata false drops the image afterwards, so
        /// tiles can no longer be cut from it.
        /// </summary>
        public void LoadFromFile(XNStream data, Boolean keepimagedata)
        {
            data.read(out mName);
            data.read(out mPathprefix);
            data.read(out mSuffix);

            Boolean hasImage;
            data.read(out hasImage);
            if (!hasImage)
                return;

            XNImage image = new XNImage();
            image.LoadFromFile(data);
            Image = image;

            if (!keepimagedata)
                mImage = null;
        }

        public String Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public String Pathprefix
        {
            get { return mPathprefix; }
            set { mPathprefix = value; }
        }

        public String Suffix
        {
            get { return mSuffix; }
            set { mSuffix = value; }
        }

        /// <summary>
        /// Setting an image makes the channel's texture from it on the running game's device.
        /// </summary>
        public XNImage Image
        {
            get { return mImage; }
            set
            {
                mImage = value;
                if (mTexture != null)
                    mTexture.Dispose();
                mTexture = new Texture2D(XNBase.Base.XNCore.XNInstance.GraphicsDevice, mImage.Width, mImage.Height);
                mTexture.SetData<Color>(mImage.ColorData);
            }
        }

        public Texture2D Texture
        {
            get { return mTexture; }
        }
    }
}
