/*
 * Models a rectangle given by a center, a size and a rotation angle, and tests it against points
 * and against other such rectangles. Rotate stores the angle and recomputes mRotatedSize, the size
 * of the axis-aligned box that encloses the rotated rectangle. Both Intersect methods use that box
 * for a cheap early rejection before the exact test. GetBaseCorners, GetAACorners and
 * GetRotatedCorners give the four corners of the unrotated rectangle, of the enclosing box and of
 * the rotated rectangle, all in the same winding order. The Size setter does not touch
 * mRotatedSize, so Rotate has to be called again after a size change for the enclosing box to
 * follow.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace XNBase.Base
{
    public class XNBoundingRectangle
    {
        /// <summary>
        /// Angle in radians, as Math.Sin and Math.Cos expect; Rotate replaces it rather than adding
        /// to it.
        /// </summary>
        protected float mRotation = 0.0f;
        protected Vector2 mCenter = Vector2.Zero;
        protected Vector2 mSize = Vector2.One;
        /// <summary>
        /// Width and height of the axis-aligned box around the rotated rectangle. It equals mSize
        /// while nothing has rotated, and only the constructor and Rotate set it.
        /// </summary>
        protected Vector2 mRotatedSize = Vector2.One;

        /// <summary>
        /// Leaves a 1 by 1 rectangle at the origin with no rotation.
        /// </summary>
        public XNBoundingRectangle()
        {
        }

        public XNBoundingRectangle(Vector2 center, Vector2 size)
        {
            mCenter = center;
            mSize = size;
            mRotatedSize = size;
        }

        /// <summary>
        /// Sets the rotation to angle and derives mRotatedSize by rotating each base corner about
        /// the center and taking the spread of the results. Example: size (2, 1) at π/4 gives
        /// corners (±1, ±0.5); the largest rotated x is 0.707·1 + 0.707·0.5 ≈ 1.06, so the
        /// enclosing box is about 2.12 by 2.12. At π/2 the same rectangle gives (1, 2).
        /// </summary>
        public void Rotate(float angle)
        {
            Vector2[] corners = GetBaseCorners();

            mRotation = angle;

            Vector2 relCorner = new Vector2();
            float rotatedX;
            float rotatedY;
            // The extremes start at the opposite float limits so that the first corner sets both
            // the minimum and the maximum.
            Vector2 resMin = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 resMax = new Vector2(float.MinValue, float.MinValue);

            foreach (Vector2 corner in corners)
            {
                // Working relative to the center makes the result independent of where the
                // rectangle sits.
                relCorner = corner - mCenter;

                // Standard 2D rotation about the center.
                rotatedX = (float)Math.Cos(mRotation) * relCorner.X - (float)Math.Sin(mRotation) * relCorner.Y;
                rotatedY = (float)Math.Sin(mRotation) * relCorner.X + (float)Math.Cos(mRotation) * relCorner.Y;

                relCorner.X = rotatedX;
                relCorner.Y = rotatedY;

                if (relCorner.X < resMin.X)
                    resMin.X = relCorner.X;

                if (relCorner.X > resMax.X)
                    resMax.X = relCorner.X;

                if (relCorner.Y < resMin.Y)
                    resMin.Y = relCorner.Y;

                if (relCorner.Y > resMax.Y)
                    resMax.Y = relCorner.Y;
            }

            // Only the extent is kept; the box stays centered on mCenter because the rectangle is
            // symmetric about it.
            mRotatedSize = resMax - resMin;
        }

        /// <summary>
        /// Corners before rotation, going round from (−x, −y) to (+x, −y), (+x, +y) and (−x, +y)
        /// relative to the center, with x and y the half size.
        /// </summary>
        public Vector2[] GetBaseCorners()
        {
            Vector2[] result = new Vector2[4];

            result[0] = new Vector2(mCenter.X - mSize.X / 2.0f, mCenter.Y - mSize.Y / 2.0f);
            result[1] = new Vector2(mCenter.X + mSize.X / 2.0f, mCenter.Y - mSize.Y / 2.0f);
            result[2] = new Vector2(mCenter.X + mSize.X / 2.0f, mCenter.Y + mSize.Y / 2.0f);
            result[3] = new Vector2(mCenter.X - mSize.X / 2.0f, mCenter.Y + mSize.Y / 2.0f);

            return result;
        }

        /// <summary>
        /// Corners of the enclosing axis-aligned box, in the same order as GetBaseCorners; after
        /// Rotate(0) they equal the base corners.
        /// </summary>
        public Vector2[] GetAACorners()
        {
            Vector2[] result = new Vector2[4];

            result[0] = new Vector2(mCenter.X - mRotatedSize.X / 2.0f, mCenter.Y - mRotatedSize.Y / 2.0f);
            result[1] = new Vector2(mCenter.X + mRotatedSize.X / 2.0f, mCenter.Y - mRotatedSize.Y / 2.0f);
            result[2] = new Vector2(mCenter.X + mRotatedSize.X / 2.0f, mCenter.Y + mRotatedSize.Y / 2.0f);
            result[3] = new Vector2(mCenter.X - mRotatedSize.X / 2.0f, mCenter.Y + mRotatedSize.Y / 2.0f);

            return result;
        }

        /// <summary>
        /// Applies the same rotation as Rotate to each base corner and moves it back by the center,
        /// giving the rotated rectangle's corners in world coordinates.
        /// </summary>
        public Vector2[] GetRotatedCorners()
        {
            Vector2[] result = GetBaseCorners();

            for (int i = 0; i < 4; i++)
            {
                Vector2 relCorner = result[i] - mCenter;

                float rotatedX = (float)Math.Cos(mRotation) * relCorner.X - (float)Math.Sin(mRotation) * relCorner.Y;
                float rotatedY = (float)Math.Sin(mRotation) * relCorner.X + (float)Math.Cos(mRotation) * relCorner.Y;

                relCorner.X = rotatedX;
                relCorner.Y = rotatedY;

                result[i] = relCorner + mCenter;
            }

            return result;
        }

        /// <summary>
        /// A point outside the enclosing box is rejected at once. Otherwise it is turned by
        /// −mRotation into the rectangle's own frame and compared with the half size. Points
        /// exactly on an edge count as inside because both tests use a strict greater-than.
        /// </summary>
        public bool Intersect(Vector2 pos)
        {
            if (Math.Abs(mCenter.X - pos.X) > mRotatedSize.X / 2.0f ||
                Math.Abs(mCenter.Y - pos.Y) > mRotatedSize.Y / 2.0f)
                return false;

            pos -= mCenter;

            Vector2 intersectionPoint = new Vector2();

            // Rotating by the negative angle undoes the rectangle's rotation. Example: size (4, 2)
            // at π/2 and a point (0, 1.5) from the center maps to (1.5, 0), which is inside since
            // 1.5 ≤ 2.
            intersectionPoint.X = (float)Math.Cos(-mRotation) * pos.X - (float)Math.Sin(-mRotation) * pos.Y;
            intersectionPoint.Y = (float)Math.Sin(-mRotation) * pos.X + (float)Math.Cos(-mRotation) * pos.Y;

            if (Math.Abs(intersectionPoint.X) > mSize.X / 2.0f ||
                Math.Abs(intersectionPoint.Y) > mSize.Y / 2.0f)
                return false;

            return true;
        }

        /// <summary>
        /// Separating-axis test. After rejecting when the two enclosing boxes do not overlap, it
        /// handles two unrotated rectangles with a plain interval check. Otherwise it works in
        /// rect's frame, where rect is axis-aligned and this rectangle is turned by the difference
        /// of the two angles, and checks rect's two axes and then this rectangle's two axes. The
        /// rectangles are disjoint as soon as one axis separates them.
        /// </summary>
        public bool Intersect(XNBoundingRectangle rect)
        {
            if (Math.Abs(mCenter.X - rect.Center.X) > mRotatedSize.X / 2.0f + rect.RotatedSize.X / 2.0f ||
                Math.Abs(mCenter.Y - rect.Center.Y) > mRotatedSize.Y / 2.0f + rect.RotatedSize.Y / 2.0f)
                return false;

            double aLeft, aRight, aTop, aBottom, bLeft, bRight, bTop, bBottom;

            // Exact comparison with zero: a rotation that is only close to zero takes the general
            // path below, which reaches the same answer.
            if (mRotation == 0 && rect.Rotation == 0)
            {
                aLeft = mCenter.X - mSize.X / 2.0f;
                aRight = mCenter.X + mSize.X / 2.0f;
                aTop = mCenter.Y - mSize.Y / 2.0f;
                aBottom = mCenter.Y + mSize.Y / 2.0f;

                bLeft = rect.Center.X - rect.Size.X / 2.0f;
                bRight = rect.Center.X + rect.Size.X / 2.0f;
                bTop = rect.Center.Y - rect.Size.Y / 2.0f;
                bBottom = rect.Center.Y + rect.Size.Y / 2.0f;

                if (aLeft > bRight || bLeft > aRight || aTop > bBottom || bTop > aBottom)
                    return false;

                return true;
            }

            // dCos and dSin describe this rectangle's rotation relative to rect. Their signs
            // decide which corner is extreme along each axis in the branches below.
            double dCos = Math.Cos(mRotation - rect.Rotation);
            double dSin = Math.Sin(mRotation - rect.Rotation);

            bool cosPositive = dCos > 0;
            bool sinPositive = dSin > 0;

            // boxa is a scratch object that only holds this rectangle's size and its center
            // expressed in rect's frame; its rotation and RotatedSize are never used.
            XNBoundingRectangle boxa = new XNBoundingRectangle();
            boxa.Size = this.Size;
            boxa.Center = this.Center - rect.Center;

            Vector2 rotatedCenter = new Vector2();

            // Turning the offset between the centers by −rect.Rotation makes rect axis-aligned
            // around its own center.
            rotatedCenter.X = (float)Math.Cos(-rect.Rotation) * boxa.Center.X - (float)Math.Sin(-rect.Rotation) * boxa.Center.Y;
            rotatedCenter.Y = (float)Math.Sin(-rect.Rotation) * boxa.Center.X + (float)Math.Cos(-rect.Rotation) * boxa.Center.Y;
            boxa.Center = rotatedCenter + rect.Center;
            
            // Half width and half height of this rectangle.
            double x = .5 * boxa.Size.X;
            double y = .5 * boxa.Size.Y;

            double cosX = dCos * x;
            double sinX = dSin * x;

            double cosY = dCos * y;
            double sinY = dSin * y;

            double centerX = boxa.Center.X;
            double centerY = boxa.Center.Y;

            // b is rect's extent measured from this rectangle's center in rect's frame. From here
            // on only the offset between the centers matters.
            bLeft = rect.Center.X - centerX - rect.Size.X / 2.0f;
            bTop = rect.Center.Y - centerY - rect.Size.Y / 2.0f;
            bRight = bLeft + rect.Size.X;
            bBottom = bTop + rect.Size.Y;

            // Half extents of this rectangle along rect's axes: |cos|·x + |sin|·y wide and |cos|·y
            // + |sin|·x high, with the sign cases written out and a centered on zero. Example: x =
            // 2 and y = 1 at a relative angle of π/6 give a half width of 0.866·2 + 0.5·1 ≈ 2.23.
            if (cosPositive)
                if (sinPositive) {
                    aLeft = -(aRight = cosX + sinY);
                    aTop = -(aBottom = cosY + sinX);
                }
                else {
                    aLeft = -(aRight = cosX - sinY);
                    aTop = -(aBottom = cosY - sinX);
                }
            else
                if (sinPositive) {
                    aRight = -(aLeft = cosX - sinY);
                    aBottom = -(aTop = cosY - sinX);
                }
                else {
                    aRight = -(aLeft = cosX + sinY);
                    aBottom = -(aTop = cosY + sinX);
                }

            // Separation along rect's two axes.
            if (aLeft > bRight || bLeft > aRight || aTop > bBottom || bTop > aBottom)
                return false;

            // Separation along this rectangle's own axes. A point (u, v) of b projects to dCos·u +
            // dSin·v on its x axis and to dCos·v − dSin·u on its y axis, and each test takes the
            // corner of b with the smallest or largest projection, which depends on the signs. If
            // neither axis separates them, the rectangles overlap.
            if (cosPositive)
                if (sinPositive) {
                    if (dCos * bRight + dSin * bBottom < -x ||
                        dCos * bLeft + dSin * bTop > x ||
                        dCos * bBottom - dSin * bLeft < -y ||
                        dCos * bTop - dSin * bRight > y)
                        return false;

                    return true;
                }
                else {
                    if (dCos * bRight + dSin * bTop < -x ||
                        dCos * bLeft + dSin * bBottom > x ||
                        dCos * bBottom - dSin * bRight < -y ||
                        dCos * bTop - dSin * bLeft > y)
                        return false;

                    return true;
                }
            else
                if (sinPositive) {
                    if (dCos * bLeft + dSin * bBottom < -x ||
                        dCos * bRight + dSin * bTop > x ||
                        dCos * bTop - dSin * bLeft < -y ||
                        dCos * bBottom - dSin * bRight > y)
                        return false;

                    return true;
                }
                else {
                    if (dCos * bLeft + dSin * bTop < -x ||
                        dCos * bRight + dSin * bBottom > x ||
                        dCos * bTop - dSin * bRight < -y ||
                        dCos * bBottom - dSin * bLeft > y)
                        return false;

                    return true;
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

        public Vector2 Size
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

        /// <summary>
        /// Read-only; only Rotate and the constructor change it.
        /// </summary>
        public Vector2 RotatedSize
        {
            get
            {
                return mRotatedSize;
            }
        }

        /// <summary>
        /// Read-only; only Rotate sets it.
        /// </summary>
        public float Rotation
        {
            get
            {
                return mRotation;
            }
        }
    }
}
