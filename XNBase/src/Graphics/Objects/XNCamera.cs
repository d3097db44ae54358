using Microsoft.Xna.Framework;
using XNBase.Base;
using XNBase.Files;

namespace XNBase.Graphics.Objects
{
    /// <summary>
    /// Orthographic camera looking down -Z at the origin. ViewWidth world units span the back
    /// buffer's width and ViewHeight follows its aspect; the layer set last scales the view.
    /// </summary>
    public class XNCamera
    {
        protected float mViewWidth = 1;
        protected Vector2 mLayerScale = Vector2.One;

        public XNCamera()
        {
        }

        /// <summary>
        /// Sprites, objects and lines drawn next use this layer's scale.
        /// </summary>
        public void SetLayer(XNLayer layer)
        {
            mLayerScale = layer.Scale;
        }

        /// <summary>
        /// True when the rectangle overlaps the view area of the current layer.
        /// </summary>
        public bool IsInViewRect(XNBoundingRectangle rect)
        {
            XNBoundingRectangle view = new XNBoundingRectangle(Vector2.Zero,
                new Vector2(ViewWidth / mLayerScale.X, ViewHeight / mLayerScale.Y));
            return view.Intersect(rect);
        }

        public float ViewWidth
        {
            get { return mViewWidth; }
            set { mViewWidth = value; }
        }

        public float ViewHeight
        {
            get { return mViewWidth * XNCore.XNInstance.BackBufferHeight / XNCore.XNInstance.BackBufferWidth; }
        }

        public Matrix LayerView
        {
            get
            {
                return Matrix.CreateScale(mLayerScale.X, mLayerScale.Y, 1) *
                    Matrix.CreateLookAt(new Vector3(0, 0, 10), Vector3.Zero, Vector3.Up);
            }
        }

        public Matrix LayerProjection
        {
            get { return Matrix.CreateOrthographic(ViewWidth, ViewHeight, 1, 100); }
        }
    }
}
