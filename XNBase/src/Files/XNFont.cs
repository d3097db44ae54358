/*
 * Builds a bitmap font from two files that share a base path: a TGA image uploaded into a texture,
 * and a data file that gives each glyph's Min and Max coordinates and its size. The first
 * top-level section of the data file must hold, in this order, a section of 256 glyph sections and
 * a section of multi-character sequences, plus the Int items TextureWidth and TextureHeight.
 * Glyphs are found by position, not by section name. The graphics device of XNCore.XNInstance must
 * exist before construction.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNBase.Base;

namespace XNBase.Files
{
    public class XNFont
    {
        protected Texture2D mTexture;
        /// <summary>
        /// Fixed at 256 entries, and the constructor fills every slot.
        /// </summary>
        protected XNChar[] mStdChars = new XNChar[256];
        protected List<XNSpecialChar> mSpecialChars = new List<XNSpecialChar>();
        protected Vector2 mTextureSize;

        public XNFont(string fontPath)
        {
            XNImage image = new XNImage();
            image.LoadFromTGAFile(fontPath + ".tga");
            // The texture's dimensions come from the image, while TextureSize below comes from the
            // data file; the two are read independently.
            mTexture = new Texture2D(XNBase.Base.XNCore.XNInstance.GraphicsDevice, image.Width, image.Height);
            mTexture.SetData(image.ColorData);

            XNDataFile dataFile = new XNDataFile(fontPath + ".data");
            // Glyph i is stored at mStdChars[i], so the array follows the child sections' order 0
            // to 255. Fewer than 256 child sections makes the list indexer throw.
            for (int i = 0; i < 256; ++i)
            {
                XNDataFileSection charSection = dataFile.Sections[0].Sections[0].Sections[i];

                XNChar character = new XNChar();
                XNDataItem di = charSection.GetDataItemByName("MinCoord");
                // Each cast needs the item to exist with the matching declared type: MinCoord and
                // MaxCoord as Vector2, Width and Height as Float. A missing or differently typed
                // item makes the unboxing throw.
                character.Min = (Vector2)di.Data;
                di = charSection.GetDataItemByName("MaxCoord");
                character.Max = (Vector2)di.Data;
                di = charSection.GetDataItemByName("Width");
                character.Width = (float)di.Data;
                di = charSection.GetDataItemByName("Height");
                character.Height = (float)di.Data;
                mStdChars[i] = character;
            }

            // Every child section here becomes one special character, in file order, and also
            // needs a String item named CharSequence.
            foreach(XNDataFileSection charSection in dataFile.Sections[0].Sections[1].Sections)
            {
                XNSpecialChar character = new XNSpecialChar();
                XNDataItem di = charSection.GetDataItemByName("MinCoord");
                character.Min = (Vector2)di.Data;
                di = charSection.GetDataItemByName("MaxCoord");
                character.Max = (Vector2)di.Data;
                di = charSection.GetDataItemByName("Width");
                character.Width = (float)di.Data;
                di = charSection.GetDataItemByName("Height");
                character.Height = (float)di.Data;
                di = charSection.GetDataItemByName("CharSequence");
                character.CharSequence = (string)di.Data;
                mSpecialChars.Add(character);
            }

            // TextureWidth and TextureHeight must be declared Int, because the boxed int is
            // unboxed before it is converted to float.
            mTextureSize = new Vector2((int)dataFile.Sections[0].GetDataItemByName("TextureWidth").Data, (int)dataFile.Sections[0].GetDataItemByName("TextureHeight").Data);
        }

        public XNChar[] StdChars
        {
            get { return mStdChars; }
        }

        public List<XNSpecialChar> SpecialChars
        {
            get { return mSpecialChars; }
        }

        public Texture2D Texture
        {
            get { return mTexture; }
        }

        public Vector2 TextureSize
        {
            get { return mTextureSize; }
        }
    }

    public struct XNChar
    {
        private Vector2 mMin;
        private Vector2 mMax;
        private float mWidth;
        private float mHeight;

        public Vector2 Min
        {
            get { return mMin; }
            set { mMin = value; }
        }

        public Vector2 Max
        {
            get { return mMax; }
            set { mMax = value; }

        }

        public float Width
        {
            get { return mWidth; }
            set { mWidth = value; }
        }

        public float Height
        {
            get { return mHeight; }
            set { mHeight = value; }
        }
    }

    public struct XNSpecialChar
    {
        private Vector2 mMin;
        private Vector2 mMax;
        private float mWidth;
        private float mHeight;
        private string mCharSequence;

        public Vector2 Min
        {
            get { return mMin; }
            set { mMin = value; }
        }

        public Vector2 Max
        {
            get { return mMax; }
            set { mMax = value; }

        }

        public float Width
        {
            get { return mWidth; }
            set { mWidth = value; }
        }

        public float Height
        {
            get { return mHeight; }
            set { mHeight = value; }
        }

        public string CharSequence
        {
            get { return mCharSequence; }
            set { mCharSequence = value; }
        }
    }



}
