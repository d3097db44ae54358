/*
 * Holds one typed value parsed from a "Type Name = value" line, recording the name, the boxed
 * value and its runtime Type.
 */
using System;
using XNBase.Base;

namespace XNBase.Files
{
    public struct XNDataItem
    {
        private string mName;
        private object mData;
        private Type mType;

        public XNDataItem(string name, object dataObject, Type type)
        {
            mName = name;
            mData = dataObject;
            mType = type;
        }

        /// <summary>
        /// Splits at '=' and needs exactly two non-empty parts, so a line with a second '=' or no
        /// value yields a default item with all fields null. For "Float Width = 0.5", the left part
        /// splits on spaces into "Float" and "Width", and the right part " 0.5" goes to XNConverter
        /// untrimmed.
        /// </summary>
        public static XNDataItem LoadFromString(string objectData)
        {
            XNDataItem returnValue = new XNDataItem();
            char[] splitChars = { '=' };
            string[] values = objectData.Split(splitChars, StringSplitOptions.RemoveEmptyEntries);
            if (values.Length != 2)
                return returnValue;

            char[] splitChars2 = { ' ' };
            string[] types = values[0].Split(splitChars2, StringSplitOptions.RemoveEmptyEntries);

            returnValue.Name = types[1];
            // Type keywords are case-sensitive. An unlisted keyword keeps the Name but leaves Data
            // and Type null.
            if (types[0] == "Vector2")
            {
                returnValue.Data = XNConverter.toVector2(values[1]);
                returnValue.Type = typeof(Microsoft.Xna.Framework.Vector2);
            }
            else if (types[0] == "Vector3")
            {
                returnValue.Data = XNConverter.toVector3(values[1]);
                returnValue.Type = typeof(Microsoft.Xna.Framework.Vector3);
            }
            else if (types[0] == "Vector4")
            {
                returnValue.Data = XNConverter.toVector4(values[1]);
                returnValue.Type = typeof(Microsoft.Xna.Framework.Vector4);
            }
            else if (types[0] == "Int")
            {
                returnValue.Data = XNConverter.toInt(values[1]);
                returnValue.Type = typeof(int);
            }
            else if (types[0] == "Float")
            {
                returnValue.Data = XNConverter.toFloat(values[1]);
                returnValue.Type = typeof(float);
            }
            else if (types[0] == "String")
            {
                // Spaces are trimmed before the quotes, so ' "abc" ' becomes abc. Quotes inside
                // the text are kept.
                char[] quotChar = new char[1];
                quotChar[0] = '"';
                values[1] = values[1].Trim();
                returnValue.Data = values[1].Trim(quotChar);
                returnValue.Type = typeof(string);
            }
            

            return returnValue;
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public object Data
        {
            get { return mData; }
            set { mData = value; }
        }

        public Type Type
        {
            get { return mType; }
            set { mType = value; }
        }
    }

}
