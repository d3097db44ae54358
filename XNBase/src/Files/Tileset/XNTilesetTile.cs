/*
 * Describes one tile: display settings, texture coordinates, animation, markers and collision
 * settings, saved to and loaded from the tileset's stream in a fixed field order. Separately, it
 * builds one image and one texture per tileset channel. LoadFromSources derives a file name for
 * each channel, and LoadSource reads that file or falls back to cutting the tile's area out of the
 * channel's image. CropImage trims channel 0 to its visible pixels and records the size and corner
 * that the later channels are cut to. Images and textures are not part of the saved data; after
 * LoadFromFile they come from UpdateFromSources.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace XNBase.Files.Tileset
{
    public class XNTilesetTile
    {
        /// <summary>
        /// Tileset that owns the tile. Its channels decide how many images the tile holds and where
        /// missing sources are taken from.
        /// </summary>
        private XNTileset mParent;
        private String mName;
        /// <summary>
        /// Position in the tileset's list. It is not saved, because on load it comes from the order
        /// of the tiles.
        /// </summary>
        private int mIndex;
        /// <summary>
        /// Pixel size of the tile. LoadSource sets it from channel 0, and CropImage shrinks it to
        /// the cropped area.
        /// </summary>
        private int mWidth;
        private int mHeight;
        private int mBlending;
        private Vector4 mColor;
        private float mSize;
        private int mShader;

        // ComponentOfID::TileDisplacement
        private Vector2 mCenter;

        // ComponentOfID::TileImage
        private Boolean mTilingX;
        private Boolean mTilingY;
        private Boolean mClampX;
        private Boolean mClampY;
        private String mSource;
        private ImageInfo mImageInfo;

        // ComponentOfID::TileAnimation
        private Animation mAnimation;

        // ComponentOfID::TileMarker
        private Marker[] mMarkers;

        // ComponentOfID::TileCollision
        private Collision mCollision;
        /// <summary>
        /// One image and one texture per channel, indexed like the tileset's channels; an image
        /// entry stays null when no image could be made.
        /// </summary>
        private XNImage[] mImages;
        private Texture2D[] mTextures;
        /// <summary>
        /// When false, CropImage still records channel 0's size but cuts nothing; the flag is saved
        /// and loaded with the tile.
        /// </summary>
        private Boolean mCrop = true;

        // Channel 0's size before CropImage and the corner of the area it kept; the other
        // channels' source files must have that size and are cut to the same area.
        private int mSourceWidth;
        private int mSourceHeight;
        private int mCropX;
        private int mCropY;

        /// <summary>
        /// Sets defaults and empty image and texture arrays, so no image is held until
        /// SetSourceCount sizes them.
        /// </summary>
        public XNTilesetTile(XNTileset parent, int index)
        {
            mParent = parent;
            mIndex = index;
            mWidth = 0;
            mHeight = 0;
            mBlending = 0;
            mColor = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
            mSize = 1.0f;
            mShader = 1;
            mCenter = new Vector2(0.0f, 1.0f);
            mTilingX = false;
            mTilingY = false;
            mClampX = false;
            mClampY = false;
            mSource = "";
            mImageInfo.Min = new Vector2(0.0f, 0.0f);
            mImageInfo.Max = new Vector2(0.0f, 0.0f);
            mAnimation.AnimationType = 0;
            mAnimation.Speed = 10.0f;
            mAnimation.Tiles = 2;
            mMarkers = new Marker[0];
            mCollision.CollisionType = 0;
            mCollision.BorderMin = new Vector2(0.0f, 0.0f);
            mCollision.BorderMax = new Vector2(0.0f, 0.0f);
            mCollision.BitfieldGranularity = 16;
            mCollision.BitfieldAlphaThreshold = 0.5f;
            mCollision.BitfieldData = new Boolean[0];
            mImages = new XNImage[0];
            mTextures = new Texture2D[0];
        }

        ~XNTilesetTile()
        {
            DeleteAllSources();
        }

        /// <summary>
        /// Trims one image to the smallest rectangle that holds every pixel with alpha above zero,
        /// then sets the tile size to it. For channel 0 it first records the uncropped size with a
        /// zero corner, and afterwards the corner it cut at, so LoadSource can cut the other
        /// channels to the same area. Example: a 64 by 64 image whose visible pixels span x 10 to
        /// 41 and y 5 to 60 becomes 32 by 56 with its corner at (10, 5).
        /// </summary>
        public void CropImage(int index)
        {
            if (index == 0 && mImages[index] != null)
            {
                mSourceWidth = mImages[index].Width;
                mSourceHeight = mImages[index].Height;
                mCropX = 0;
                mCropY = 0;
            }

            if (!mCrop)
                return;

            if (mImages[index] == null)
                return;

            Int32 minX = mImages[index].Width;
            Int32 minY = mImages[index].Height;

            // With no visible pixel the maxima stay at -1 and the image is kept whole.
            Int32 maxX = -1;
            Int32 maxY = -1;

            // Scans every pixel, so the cost grows with width times height.
            for (Int32 x = 0; x < mImages[index].Width; x++)
                for (Int32 y = 0; y < mImages[index].Height; y++)
                    if (mImages[index].GetPixel(x, y).A > 0) {
                        minX = Math.Min(x, minX);
                        minY = Math.Min(y, minY);

                        maxX = Math.Max(x, maxX);
                        maxY = Math.Max(y, maxY);
                    }

            if (maxX < 0)
                return;

            // An image that is already tight at all four edges is left as it is.
            if (minX == 0 &&
                minY == 0 &&
                maxX == mImages[index].Width - 1 &&
                maxY == mImages[index].Height - 1)
                return;

            int width = maxX - minX + 1;
            int height = maxY - minY + 1;

            XNImage tmpImage = new XNImage(width, height);
            tmpImage.InsertImage(mImages[index], 0, 0, width, height, minX, minY);
            
            mImages[index] = tmpImage;

            // This runs for any channel, so cropping a later channel on its own resizes the tile
            // to that channel's area.
            mWidth = width;
            mHeight = height;

            if (index == 0)
            {
                mCropX = minX;
                mCropY = minY;
            }
        }

        /// <summary>
        /// Crops each loaded channel against its own pixels. The channels can therefore end up with
        /// different areas, and the tile size follows the last one that was actually cut.
        /// </summary>
        public void CropImages ()
        {
            for (int i = 0; i < mImages.Length; i++)
                if (mImages[i] != null)
                    CropImage(i);
        }

        /// <summary>
        /// Drops the images and disposes the textures; both arrays keep their length.
        /// </summary>
        public void DeleteAllSources()
        {
            for (int i = 0; i < mImages.Length; i++)
                mImages[i] = null;

            for (int i = 0; i < mTextures.Length; i++)
                if (mTextures[i] != null)
                    mTextures[i].Dispose();
        }

        /// <summary>
        /// Releases the old images and textures and makes new arrays of the given length, all
        /// entries null. Until channel 0 is cropped, the other channels are held to the tile's size.
        /// </summary>
        public void SetSourceCount(int number)
        {
            for (int i = 0; i < mImages.Length; i++)
                mImages[i] = null;

            for (int i = 0; i < mTextures.Length; i++)
                if (mTextures[i] != null)
                    mTextures[i].Dispose();

            // New arrays replace the old ones, so their length follows the current channel count.
            mImages = new XNImage[number];
            mTextures = new Texture2D[number];

            for (int i = 0; i < mImages.Length; i++)
                mImages[i] = null;

            for (int i = 0; i < mTextures.Length; i++)
                mTextures[i] = null;

            mSourceWidth = mWidth;
            mSourceHeight = mHeight;
            mCropX = 0;
            mCropY = 0;
        }

        /// <summary>
        /// Fallback for a channel with no source file: copies a tile-sized block from the channel's
        /// own image. The block starts at the column from ImageInfo.Min.X and the row from 1 −
        /// ImageInfo.Min.Y, both scaled by the image size and rounded down. Example: Min = (0.25,
        /// 0.75) on a 256 by 256 channel image starts the block at (64, 64). If the channel has no
        /// image, the entry stays null and no texture is made.
        /// </summary>
        public void LoadSourceFromChannelTexture(int index)
        {
            XNTilesetChannel c;

            c = mParent.GetChannel(index);

            XNImage im = c.Image;
            if (im != null)
            {
                mImages[index] = new XNImage(mWidth, mHeight);

                int minx = (int)Math.Floor(mImageInfo.Min.X * im.Width);
                int miny = (int)Math.Floor((1.0f - mImageInfo.Min.Y) * im.Height);

                mImages[index].InsertImage(im, 0, 0, mWidth, mHeight, minx, miny);

                // For channel 0, cropping here also records its size and crop corner.
                CropImage(index);

                // The texture takes the tile size after cropping, which is the size of the image
                // just cut.
                mTextures[index] = new Texture2D(XNBase.Base.XNCore.XNInstance.GraphicsDevice, mWidth, mHeight);
                mTextures[index].SetData<Color>(mImages[index].ColorData);
            }
        }

        /// <summary>
        /// Loads one channel's image from a file read as TGA, brings it to the tile's area and
        /// uploads it as a texture. The texture previously in the slot is disposed first. A missing
        /// file falls back to LoadSourceFromChannelTexture.
        /// </summary>
        public void LoadSource(int index, String sourceFilename)
        {
            mImages[index] = null;
            if (mTextures[index] != null)
                mTextures[index].Dispose();

            if (!File.Exists(sourceFilename)) {
                LoadSourceFromChannelTexture(index);
                return;
            }

            mImages[index] = new XNImage();

            mImages[index].LoadFromTGAFile(sourceFilename);

            // Channel 0 sets the tile size; other channels must match its size before the crop and
            // are cut to the area it kept, or their image is dropped and no texture is made.
            if (index == 0) {
                mWidth = mImages[index].Width;
                mHeight = mImages[index].Height;
            }
            else
                if (mImages[index].Width != mSourceWidth ||
                    mImages[index].Height != mSourceHeight)
                {
                    mImages[index] = null;
                    return;
                }

            // Channel 0 defines the area by cropping. The other channels copy the block at channel
            // 0's crop corner, which works because LoadFromSources loads channel 0 first.
            if (index == 0)
                CropImage(index);
            else
            {
                XNImage area = new XNImage(mWidth, mHeight);
                area.InsertImage(mImages[index], 0, 0, mWidth, mHeight, mCropX, mCropY);
                mImages[index] = area;
            }

            // The texture data comes from the image's colors and has the tile size.
            mTextures[index] = new Texture2D(XNBase.Base.XNCore.XNInstance.GraphicsDevice, mWidth, mHeight);
            mTextures[index].SetData<Color>(mImages[index].ColorData);
        }

        /// <summary>
        /// For each channel the file is built as directory, channel path prefix, base name, channel
        /// suffix, extension, joined with the platform's separator. Example: "tiles/grass.tga" with
        /// prefix "n" and suffix "_n" gives "tiles/n/grass_n.tga".
        /// </summary>
        public void LoadFromSources(String source)
        {
            mSource = source;

            // Sizing the arrays to the channel count here keeps image i paired with channel i.
            SetSourceCount(mParent.Channels.Count);

            string path = Path.GetDirectoryName(source);
            string basename = Path.GetFileNameWithoutExtension(source);
            string extension = Path.GetExtension(source);

            for (int i = 0; i < mImages.Length; i++)
            {
                string filename = path + Path.DirectorySeparatorChar + mParent.GetChannel(i).Pathprefix + Path.DirectorySeparatorChar;
                filename += basename;
                filename += mParent.GetChannel(i).Suffix;
                filename = filename + extension;

                // A channel whose file does not exist takes its image from the channel's own image
                // instead.
                LoadSource(i, filename);
            }
        }

        /// <summary>
        /// Rebuilds images and textures from the stored source path, which is needed after
        /// LoadFromFile.
        /// </summary>
        public void UpdateFromSources()
        {
            LoadFromSources(mSource);
        }

        /// <summary>
        /// The field order here is the file format and must stay identical to LoadFromFile.
        /// Collision data, images and textures are not written.
        /// </summary>
        public void SaveToFile(XNStream data)
        {
            data.write(mName);
            data.write(mWidth);
            data.write(mHeight);
            data.write(mBlending);
            data.write(mColor);
            data.write(mSize);
            data.write(mShader);
            data.write(mCenter);

            // ComponentOfID::TileImage
            data.write(mTilingX);
            data.write(mTilingY);
            data.write(mClampX);
            data.write(mClampY);
            data.write(mSource);

            // The Y of the texture coordinates is stored negated and LoadFromFile negates it back,
            // so 0.75 is written as −0.75 and read as 0.75.
            Vector2 flippedMin = new Vector2(mImageInfo.Min.X, -mImageInfo.Min.Y);
            Vector2 flippedMax = new Vector2(mImageInfo.Max.X, -mImageInfo.Max.Y);
            // remember to re-flip when loading!!

            data.write(flippedMin);
            data.write(flippedMax);

            // ComponentOfID::TileAnimation
            data.write(mAnimation.AnimationType);
            data.write(mAnimation.Speed);
            data.write(mAnimation.Tiles);

            data.write(mCrop);

            // The count comes first, then a name and a position for each marker.
            data.write(mMarkers.Length);

            for (int i = 0; i < mMarkers.Length; i++) {
                data.write(mMarkers[i].Name);
                data.write(mMarkers[i].Position);
            }
        }

        /// <summary>
        /// Reads the fields in the order SaveToFile writes them. The collision settings keep their
        /// current values and no images are loaded; the caller rebuilds those with
        /// UpdateFromSources.
        /// </summary>
        public void LoadFromFile(XNStream data)
        {
            data.read(out mName);
            data.read(out mWidth);
            data.read(out mHeight);
            data.read(out mBlending);
            data.read(out mColor);
            data.read(out mSize);
            data.read(out mShader);
            data.read(out mCenter);

            // ComponentOfID::TileImage
            data.read(out mTilingX);
            data.read(out mTilingY);
            data.read(out mClampX);
            data.read(out mClampY);
            data.read(out mSource);

            data.read(out mImageInfo.Min);
            mImageInfo.Min.Y = -mImageInfo.Min.Y;

            data.read(out mImageInfo.Max);
            mImageInfo.Max.Y = -mImageInfo.Max.Y;

            // ComponentOfID::TileAnimation
            data.read(out mAnimation.AnimationType);
            data.read(out mAnimation.Speed);
            data.read(out mAnimation.Tiles);

            data.read(out mCrop);

            Int32 markerCount = 0;

            data.read(out markerCount);

            // A negative count from the stream makes this allocation throw an OverflowException.
            mMarkers = new Marker[markerCount];

            for (int i = 0; i < mMarkers.Length; i++) {
                data.read(out mMarkers[i].Name);
                data.read(out mMarkers[i].Position);
            }
        }

        public String Name
        {
            get
            {
                return mName;
            }
            set
            {
                mName = value;
            }
        }

        public int Index
        {
            get
            {
                return mIndex;
            }
            set
            {
                mIndex = value;
            }
        }

        /// <summary>
        /// Setting Width or Height by hand changes the block size that the next load cuts and
        /// uploads.
        /// </summary>
        public int Width
        {
            get
            {
                return mWidth;
            }
            set
            {
                mWidth = value;
            }
        }

        public int Height
        {
            get
            {
                return mHeight;
            }
            set
            {
                mHeight = value;
            }
        }

        public int Blending
        {
            get
            {
                return mBlending;
            }
            set
            {
                mBlending = value;
            }
        }

        public Vector4 Color
        {
            get
            {
                return mColor;
            }
            set
            {
                mColor = value;
            }
        }

        public float Size
        {
            get
            {
                return mSize;
            }
            set
            {
                mSize = value;
            }
        }

        public int Shader
        {
            get
            {
                return mShader;
            }
            set
            {
                mShader = value;
            }
        }

        public Vector2 Center
        {
            get
            {
                return mCenter;
            }
            set
            {
                mCenter = value;
            }
        }

        public Boolean TilingX
        {
            get
            {
                return mTilingX;
            }
            set
            {
                mTilingX = value;
            }
        }

        public Boolean TilingY
        {
            get
            {
                return mTilingY;
            }
            set
            {
                mTilingY = value;
            }
        }

        public Boolean ClampX
        {
            get
            {
                return mClampX;
            }
            set
            {
                mClampX = value;
            }
        }

        public Boolean ClampY
        {
            get
            {
                return mClampY;
            }
            set
            {
                mClampY = value;
            }
        }

        public String Source
        {
            get
            {
                return mSource;
            }
            set
            {
                mSource = value;
            }
        }

        public ImageInfo ImageInfo
        {
            get
            {
                return mImageInfo;
            }

            set
            {
                mImageInfo = value;
            }
        }

        public Animation Animation
        {
            get
            {
                return mAnimation;
            }

            set
            {
                mAnimation = value;
            }
        }

        public Marker[] Markers
        {
            get
            {
                return mMarkers;
            }

            set
            {
                mMarkers = value;
            }
        }

        public Collision Collision
        {
            get
            {
                return mCollision;
            }

            set
            {
                mCollision = value;
            }
        }

        /// <summary>
        /// Replacing the arrays bypasses SetSourceCount, so their length need not match the channel
        /// count.
        /// </summary>
        public XNImage[] Images
        {
            get
            {
                return mImages;
            }

            set
            {
                mImages = value;
            }
        }

        public Texture2D[] Textures
        {
            get
            {
                return mTextures;
            }

            set
            {
                mTextures = value;
            }
        }
    }
}
