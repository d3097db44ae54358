using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using static XNBase.Base.XNCore;
using XNBase.Files.Tileset;
using XNBase.Graphics;
using XNBase.RenderItems;
using XNBase.Base;

namespace XNBase.Files
{
    // Ein Level ist im Prinzip ein Container, zur Speicherung der grafischen Darstellungen, z.B. eines 
    // Sprite, ebenso aber auch der Bachgroundlayer, gesondert behandelt werden, aber auch von Entites 
    // erzeugbare Graphics...
	public class XNLevel
	{		
        // "Container" für die einzelnen Darstellungen im Level
        protected List<XNLayer> mLayers = new List<XNLayer>();

        // Welcher Layer ist der Layer, auf dem gespielt wird?
        protected int mPlayLayer;

        // Liste aller im Level benutzten Tilesets
        protected Dictionary<string, XNTileset> mTilesets = new Dictionary<string, XNTileset>();
        // Liste aller im Level benutzten Graphikeffekte
        protected Dictionary<string, XNEffect> mEffects = new Dictionary<string, XNEffect>();
        // Liste aller im Level benutzen Schnittstellen zum Entity-Manager
        protected Dictionary<string, XNObjectInterface> mObjectInterfaces = new Dictionary<string, XNObjectInterface>();

        protected string mName = "";

        protected Vector4 mBackgroundColor = new Vector4(0.8f, 0.8f, 0.8f, 1);
        protected Vector2 mSpeed = Vector2.Zero;

        public XNLevel()
        {
        }

        /************************************************************************/
        /* Laden und Speicher eines Levels aus/in eine Datei                    */
        /************************************************************************/
        public void LoadFromFile(string filename)
        {
            XNStream file = new XNFileStream(filename, XNFileAccessMode.Read);
            try
            {
                file.ByteOrdering = ByteOrdering.LittleEndian;

                mLayers.Clear();
                mTilesets.Clear();
                mEffects.Clear();
                mObjectInterfaces.Clear();

                mName = "";

                // Lies Name des Levels, die Klasse bzw. der Name des Projekts sind Teil von XNInstance und sollen dort geladen werden
                file.read(out mName);

                file.read(out mBackgroundColor);
                file.read(out mPlayLayer);
                file.read(out mSpeed);

                // Anzahl der Tilesets lesen
                int tilesetCount = 0;
                file.read(out tilesetCount);

                // Lies die einzelnen Tilesets in den Container (dount load them twice, weil mit Map von LayerReader aus geladen wird)
                for (int k = 0; k < tilesetCount; k++)
                {
                    string filepath = "";
                    // Name des in verwendung befindlichen Tileset einlesen
                    file.read(out filepath);              

                    // Duplicate paths in the file are loaded only once; the first occurrence wins.
                    if (!mTilesets.Keys.Contains(filepath))
                    {
                        XNTileset tileset = new XNTileset();
                        tileset.LoadFromFile(filepath);
                        mTilesets.Add(filepath, tileset);
                    }
                }

                //--------------------------- Effect laden ------------------
                int effectCount = 0;
                file.read(out effectCount);
                for (int i = 0; i < effectCount; i++)
                {
                    string filepath = "";
                    file.read(out filepath);

                    if (!mEffects.Keys.Contains(filepath))
                    {
                        XNEffect effect = new XNEffect(filepath);
                        mEffects.Add(filepath, effect);
                    }
                }
                //---------------------Object Interface----------------
                int ifaceCount = 0;
                file.read(out ifaceCount);
                for (int i = 0; i < ifaceCount; i++)
                {
                    string filepath = "";
                    file.read(out filepath);

                    if (!mObjectInterfaces.Keys.Contains(filepath))
                    {
                        XNObjectInterface iFace = new XNObjectInterface();
                        iFace.LoadFromFile(filepath);
                        mObjectInterfaces.Add(filepath, iFace);
                    }
                }
            

                // Anzahl der Layer im aktuellen Dokument lesen
                int layerCount = 0;
                file.read(out layerCount);

                // Alle Layer im Dokument einlesen
                for (int k = 0; k < layerCount; k++)
                {
                    // Layers load after every tileset, effect and interface, since a layer can look
                    // them up by path through this level.
                    XNLayer layer = new XNLayer(this);
                    layer.LoadFromFile(file);
                    mLayers.Add(layer);
                }
            }
            finally
            {
                file.close();
            }
        }

        public virtual void Unload()
        {
        }

        /// <summary>
        /// Hook for derived levels to build objects while layers load; the base returns null.
        /// </summary>
        public virtual XNObject LoadObject(XNStream data, XNLayer layer)
        {
            return null;
        }

        /// <summary>
        /// Dictionary key order decides the written list order; the reader only deduplicates by
        /// path, so the order does not matter on reload.
        /// </summary>
        public void SaveToFile(string filename)
        {
            XNStream file = new XNFileStream(filename, XNFileAccessMode.Write);
            try
            {
                file.ByteOrdering = ByteOrdering.LittleEndian;
                file.write(mName);

                // Füge Hintergrundfarbe hinzu
                file.write(mBackgroundColor);

                // Füge playLayer hinzu
                file.write(mPlayLayer);

                // Füge Speedvector hinzu
                file.write(mSpeed);

                // Füge Tilesetcount hinzu
                file.write(mTilesets.Keys.Count);

                // Alle in der Szene befindlichen Tilesets geschrieben
                foreach (string tileset in mTilesets.Keys)
                {
                    file.write(tileset);
                }

                // Füge Effectcount hinzu
                file.write(mEffects.Keys.Count);

                // Alle in der Szene befindlichen Effects werden geschrieben.            
                foreach (string effect in mEffects.Keys)
                {
                    file.write(effect);
                }

                // Füge IFace-Count hinzu
                file.write(mObjectInterfaces.Keys.Count);

                // Alle in der Szene befindlichen IFaces geschrieben.            
                foreach (string path in mObjectInterfaces.Keys)
                {
                    file.write(path);
                }

                // Schreibe Anzahl der Layer in die aktuelle Datei
                file.write(mLayers.Count);

                // Alle im Level befindliche Layer werden geschrieben
                foreach (XNLayer l in mLayers)
                {
                    l.SaveToFile(file);
                }
            }
            finally
            {
                file.close();
            }
        }

        /// <summary>
        /// Adds a sprite to an existing layer index. Needs at least one loaded effect, since the
        /// first one is used.
        /// </summary>
        public void AddSprite(XNTileset tileset, int activeTile, int layer, Vector2 pos)
        {
            if (tileset == null)
                return;

            XNSprite sprite = new XNSprite(tileset);
            sprite.Position = pos;
            sprite.Effect = mEffects.Values.ElementAt(0);
            sprite.ActiveTile = activeTile;

            // Sprite passt sich in der Größe an, was zu bedeuten hat, dass mit der der Füllung
            // eines Unitquad erreicht wird...
            float rectWidth = ((float)(tileset.Tiles[activeTile].Width) / 32);
            float rectHeight = ((float)(tileset.Tiles[activeTile].Height) / 32);
            sprite.Size = new Vector2(rectWidth, rectHeight);

            mLayers[layer].Sprites.Add(sprite);
        }        

		// Zeichne Sprites im Level. Kann u.a. auch verwendet werden, wie viele Layer mittel Renderer in der Instanz gezeichnet werden
		public void Draw(int channel)
		{
			foreach (XNLayer l in mLayers)
			{
				l.Draw(channel);
			}
		}

        public void Update()
        {
            foreach (XNLayer l in mLayers)
            {
                l.Update();
            }
        }

        public List<XNLayer> Layers
        {
            get { return mLayers; }
        }

        public int PlayLayer
        {
            get { return mPlayLayer; }
            set { mPlayLayer = value; }
        }

        public Dictionary<string, XNTileset> Tilesets
        {
            get { return mTilesets; }
        }

        public Dictionary<string, XNEffect> Effects
        {
            get { return mEffects; }
        }

        public Dictionary<string, XNObjectInterface> ObjectInterfaces
        {
            get { return mObjectInterfaces; }
        }

        public Vector4 BackgroundColor
        {
            get { return mBackgroundColor; }
            set { mBackgroundColor = value; }
        }

        public Vector2 Speed
        {
            get { return mSpeed; }
            set { mSpeed = value; }
        }
	}
}
