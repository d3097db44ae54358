// Stand-in for XNA Game Studio 3.1, written for this project: the members that it calls.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// 4x4 matrix for row vectors (v * M), so the translation sits in M41..M43 and a product
    /// A * B applies A first.
    /// </summary>
    public struct Matrix
    {
        /// <summary>
        /// Unlike XNA's Matrix, this stub declares no == or != operator and no Equals override, so
        /// equality falls back to ValueType.Equals.
        /// </summary>
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity
        {
            get { return CreateScale(1, 1, 1); }
        }

        public static Matrix CreateScale(float scale)
        {
            return CreateScale(scale, scale, scale);
        }

        public static Matrix CreateScale(float x, float y, float z)
        {
            Matrix result = new Matrix();
            result.M11 = x;
            result.M22 = y;
            result.M33 = z;
            result.M44 = 1;
            return result;
        }

        public static Matrix CreateTranslation(Vector3 position)
        {
            Matrix result = Identity;
            result.M41 = position.X;
            result.M42 = position.Y;
            result.M43 = position.Z;
            return result;
        }

        /// <summary>
        /// Turns counter-clockwise about Z, seen from +Z, by radians.
        /// </summary>
        public static Matrix CreateRotationZ(float radians)
        {
            float cos = (float)Math.Cos(radians);
            float sin = (float)Math.Sin(radians);
            Matrix result = Identity;
            result.M11 = cos;
            result.M12 = sin;
            result.M21 = -sin;
            result.M22 = cos;
            return result;
        }

        /// <summary>
        /// Right-handed view matrix: the camera at cameraPosition looks down its -Z axis at
        /// cameraTarget.
        /// </summary>
        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            float[] z = Normalize(cameraPosition.X - cameraTarget.X, cameraPosition.Y - cameraTarget.Y, cameraPosition.Z - cameraTarget.Z);
            float[] x = Normalize(cameraUpVector.Y * z[2] - cameraUpVector.Z * z[1],
                cameraUpVector.Z * z[0] - cameraUpVector.X * z[2],
                cameraUpVector.X * z[1] - cameraUpVector.Y * z[0]);
            float[] y = { z[1] * x[2] - z[2] * x[1], z[2] * x[0] - z[0] * x[2], z[0] * x[1] - z[1] * x[0] };
            float[] eye = { cameraPosition.X, cameraPosition.Y, cameraPosition.Z };

            Matrix result = Identity;
            result.M11 = x[0];
            result.M21 = x[1];
            result.M31 = x[2];
            result.M12 = y[0];
            result.M22 = y[1];
            result.M32 = y[2];
            result.M13 = z[0];
            result.M23 = z[1];
            result.M33 = z[2];
            result.M41 = -(x[0] * eye[0] + x[1] * eye[1] + x[2] * eye[2]);
            result.M42 = -(y[0] * eye[0] + y[1] * eye[1] + y[2] * eye[2]);
            result.M43 = -(z[0] * eye[0] + z[1] * eye[1] + z[2] * eye[2]);
            return result;
        }

        /// <summary>
        /// Right-handed orthographic projection of a width x height view centred on the axis;
        /// depth zNearPlane..zFarPlane maps to 0..1.
        /// </summary>
        public static Matrix CreateOrthographic(float width, float height, float zNearPlane, float zFarPlane)
        {
            Matrix result = Identity;
            result.M11 = 2 / width;
            result.M22 = 2 / height;
            result.M33 = 1 / (zNearPlane - zFarPlane);
            result.M43 = zNearPlane / (zNearPlane - zFarPlane);
            return result;
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            float[] l = a.ToArray();
            float[] r = b.ToArray();
            float[] m = new float[16];
            for (int row = 0; row < 4; row++)
                for (int column = 0; column < 4; column++)
                    for (int k = 0; k < 4; k++)
                        m[row * 4 + column] += l[row * 4 + k] * r[k * 4 + column];

            Matrix result;
            result.M11 = m[0]; result.M12 = m[1]; result.M13 = m[2]; result.M14 = m[3];
            result.M21 = m[4]; result.M22 = m[5]; result.M23 = m[6]; result.M24 = m[7];
            result.M31 = m[8]; result.M32 = m[9]; result.M33 = m[10]; result.M34 = m[11];
            result.M41 = m[12]; result.M42 = m[13]; result.M43 = m[14]; result.M44 = m[15];
            return result;
        }

        private float[] ToArray()
        {
            return new float[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
        }

        private static float[] Normalize(float x, float y, float z)
        {
            float length = (float)Math.Sqrt(x * x + y * y + z * z);
            return new float[] { x / length, y / length, z / length };
        }
    }
}
