using System;
using System.Globalization;
using Microsoft.Xna.Framework;

namespace XNBase.Base
{
    /// <summary>
    /// Turns the text right of '=' in a data-file item into a value. Numbers use the invariant
    /// culture (1.5 with a point); vector components are separated by spaces, e.g. "0.5 1 2".
    /// </summary>
    public static class XNConverter
    {
        public static Vector2 toVector2(string text)
        {
            float[] values = toFloats(text, 2);
            return new Vector2(values[0], values[1]);
        }

        public static Vector3 toVector3(string text)
        {
            float[] values = toFloats(text, 3);
            return new Vector3(values[0], values[1], values[2]);
        }

        public static Vector4 toVector4(string text)
        {
            float[] values = toFloats(text, 4);
            return new Vector4(values[0], values[1], values[2], values[3]);
        }

        public static int toInt(string text)
        {
            return int.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public static float toFloat(string text)
        {
            return float.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Throws a FormatException unless the text holds exactly count numbers.
        /// </summary>
        private static float[] toFloats(string text, int count)
        {
            string[] parts = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != count)
                throw new FormatException("Expected " + count + " numbers: " + text);

            float[] values = new float[count];
            for (int i = 0; i < count; i++)
                values[i] = toFloat(parts[i]);
            return values;
        }
    }
}
