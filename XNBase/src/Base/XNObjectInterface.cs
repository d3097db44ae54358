/*
 * Loads one object description from a data file through XNDataFile and keeps it for read-only
 * access. From the first section it takes the Class item, plus the Tileset and ActiveTile items of
 * that section's first Editor subsection. It then reads every item of the first Params subsection
 * into two dictionaries keyed by the item's name: one holds the item's type, the other its data as
 * a default value. The getters return the stored values and the live dictionaries themselves.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using static XNBase.Base.XNCore;
using XNBase.Files;

namespace XNBase.Base
{
    public class XNObjectInterface
    {
        protected int mActiveTile;
        protected string mTilesetFilename = "";
        protected string mClass = "";
        protected string mFilename = "";
        protected Dictionary<string, Type> mProperties = new Dictionary<string,Type>();
        protected Dictionary<string, object> mStdValues = new Dictionary<string, object>();

        public XNObjectInterface()
        {
        }

        public void LoadFromFile(string filename)
        {
            mFilename = filename;
            XNDataFile df = new XNDataFile(filename);
            mClass = (string)df.Sections[0].GetDataItemByName("Class").Data;
            mTilesetFilename = (string)df.Sections[0].GetSectionsByType("Editor")[0].GetDataItemByName("Tileset").Data;
            mActiveTile = (int)df.Sections[0].GetSectionsByType("Editor")[0].GetDataItemByName("ActiveTile").Data;

            // The dictionaries are never cleared, so calling LoadFromFile again on the same
            // instance, or a Params subsection with two items of one name, makes Dictionary.Add
            // throw on the duplicate key.
            foreach (XNDataItem di in df.Sections[0].GetSectionsByType("Params")[0].DataItems)
            {
                mProperties.Add(di.Name, di.Type);
                mStdValues.Add(di.Name, di.Data);
            }
            

        }

        public string TilesetFilename
        {
            get { return mTilesetFilename; }
        }

        public int ActiveTile
        {
            get { return mActiveTile; }
        }
        
        public string Class
        {
            get { return mClass; }
        }

        public string Filename
        {
            get { return mFilename; }
        }        

        public Dictionary<string, Type> Properties
        {
            get { return mProperties; }
        }

        public Dictionary<string, object> StdValues
        {
            get { return mStdValues; }
        }
    }
}
