/*
 * A value type that describes a 2D line segment by two end points, one color shared by both ends
 * and one texture coordinate for each end. Being a struct, each assignment copies all five fields.
 */
using Microsoft.Xna.Framework;

namespace XNBase.Base
{
    public struct XNLine
    {
        private Vector2 mPoint1;
        private Vector2 mPoint2;
        /// <summary>
        /// One color covers the whole segment and is stored as a Vector4.
        /// </summary>
        private Vector4 mColor;
        private Vector2 mTextureCoordinate1;
        private Vector2 mTextureCoordinate2;

        /// <summary>
        /// Color defaults to Vector4.One, with every component 1, and both texture coordinates
        /// default to zero.
        /// </summary>
        public XNLine(Vector2 point1, Vector2 point2)
        {
            mPoint1 = point1;
            mPoint2 = point2;
            mColor = Vector4.One;
            mTextureCoordinate1 = Vector2.Zero;
            mTextureCoordinate2 = Vector2.Zero;
        }

        /// <summary>
        /// Only the texture coordinates take defaults here, both zero.
        /// </summary>
        public XNLine(Vector2 point1, Vector2 point2, Vector4 color)
        {
            mPoint1 = point1;
            mPoint2 = point2;
            mColor = color;
            mTextureCoordinate1 = Vector2.Zero;
            mTextureCoordinate2 = Vector2.Zero;
        }

        public XNLine(Vector2 point1, Vector2 point2, Vector4 color, Vector2 texcoord1, Vector2 texcoord2)
        {
            mPoint1 = point1;
            mPoint2 = point2;
            mColor = color;
            mTextureCoordinate1 = texcoord1;
            mTextureCoordinate2 = texcoord2;
        }

        public Vector2 Point1
        {
            get { return mPoint1; }
            set { mPoint1 = value; }
        }

        public Vector2 Point2
        {
            get { return mPoint2; }
            set { mPoint2 = value; }
        }

        /// <summary>
        /// Pairs with Point1. Only the five-argument constructor sets it.
        /// </summary>
        public Vector2 TextureCoordinate1
        {
            set { mTextureCoordinate1 = value; }
            get { return mTextureCoordinate1; }
        }

        public Vector2 TextureCoordinate2
        {
            set { mTextureCoordinate2 = value; }
            get { return mTextureCoordinate2; }
        }

        public Vector4 Color
        {
            set { mColor = value; }
            get { return mColor; }
        }
    };
}
