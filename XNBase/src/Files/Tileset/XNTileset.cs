/*
 * Holds a named set of channels and tiles and reads and writes them as one little-endian binary
 * file. Channels are kept in order, and each tile keeps one image and texture per channel, matched
 * by position. A new tileset starts with a single channel named "color", which LoadFromFile
 * replaces with the channels stored in the file. Loaded tiles get their properties from the file
 * but no images; UpdateTilesFromSources builds the images and textures from each tile's source
 * path.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNBase.Files.Tileset
{
    public class XNTileset
    {
        private String mName;
        private String mFilename;

        private List<XNTilesetChannel> mChannels = new List<XNTilesetChannel>();
        private List<XNTilesetTile> mTiles = new List<XNTilesetTile>();

        public XNTileset()
        {
            mName = "Tileset";
            CreateChannel("color");
        }

        /// <summary>
        /// LoadFromFile clears the default channel again, so afterwards the channels are exactly
        /// those in the file.
        /// </summary>
        public XNTileset(String path)
        {
            mName = "Tileset";
            CreateChannel("color");
            LoadFromFile(path);
        }

        /// <summary>
        /// The new tile's index is its position in the list. An empty source skips image loading,
        /// which is how LoadFromFile makes tiles whose data comes from the stream.
        /// </summary>
        internal XNTilesetTile CreateTile(String source) {
            XNTilesetTile newTile = new XNTilesetTile(this, mTiles.Count);
            if (source != "")
                newTile.LoadFromSources(source);

            mTiles.Add(newTile);

            return newTile;
        }

        internal XNTilesetTile GetTile(int index) {
            return mTiles[index];
        }

        /// <summary>
        /// Linear search; returns the first tile with that name, or null.
        /// </summary>
        internal XNTilesetTile GetTile(String name) {
            foreach (XNTilesetTile tile in mTiles)
                if (tile.Name == name) return tile;

            return null;
        }

        internal void DeleteAllTiles()
        {
            mTiles.Clear();
        }

        /// <summary>
        /// Reloads each tile's images from its stored source. The channels must already be in
        /// place, since each tile sizes its arrays to the channel count.
        /// </summary>
        public void UpdateTilesFromSources()
        {
            foreach (XNTilesetTile tile in mTiles)
                tile.UpdateFromSources();
        }

        /// <summary>
        /// Indices come from the current count, so they stay equal to list positions as long as
        /// channels are only added or cleared.
        /// </summary>
        internal XNTilesetChannel CreateChannel(String name) {
            XNTilesetChannel newChannel = new XNTilesetChannel(this, mChannels.Count);
            newChannel.Name = name;

            mChannels.Add(newChannel);

            return newChannel;
        }

        internal XNTilesetChannel GetChannel(int index) {
            return mChannels[index];
        }

        internal XNTilesetChannel GetChannel(String name) {
            foreach (XNTilesetChannel channel in mChannels)
                if (channel.Name == name) return channel;

            return null;
        }

		public void DeleteAllChannels()
        {
            mChannels.Clear();
        }

        /// <summary>
        /// Writes the name, the channel count, the channels, the tile count and the tiles, in the
        /// order LoadFromFile reads them. The file name is joined to the media path, whereas
        /// LoadFromFile opens its argument as given.
        /// </summary>
        public void SaveToFile(String filename)
        {
            XNStream file;

            file = new XNFileStream(XNBase.Base.XNCore.XNInstance.Pathes.MediaPath + filename, XNFileAccessMode.Write);
            file.ByteOrdering = ByteOrdering.LittleEndian;

            file.write(mName);
            file.write(mChannels.Count);
            foreach (XNTilesetChannel channel in mChannels)
                channel.SaveToFile(file);

            file.write(mTiles.Count);
            foreach (XNTilesetTile tile in mTiles)
                tile.SaveToFile(file);

            file.close();
        }

        public void LoadFromFile(String filename)
        {
            LoadFromFile(filename, true);
        }

        /// <summary>
        /// keepimagedata is handed to each channel's loader. Channels are read before tiles, so
        /// they exist when the tiles are later rebuilt from their sources.
        /// </summary>
        public void LoadFromFile(String filename, Boolean keepimagedata)
        {
            // Clearing first, including the default "color" channel, keeps a second load from
            // appending to the first.
            DeleteAllChannels();
            DeleteAllTiles();

            XNStream file;

            file = new XNFileStream(filename, XNFileAccessMode.Read);
            // The finally block closes the stream even when a read throws; whatever was loaded up
            // to that point stays in the lists.
            try
            {
                file.ByteOrdering = ByteOrdering.LittleEndian;

                file.read(out mName);
                mFilename = filename;

                Int32 length;

                file.read(out length);
                for (int i = 0; i < length; i++) {
                    XNTilesetChannel channel = CreateChannel("");
                    channel.LoadFromFile(file, keepimagedata);
                }

                file.read(out length);
                for (int i = 0; i < length; i++) {
                    XNTilesetTile tile = CreateTile("");
                    tile.LoadFromFile(file);
                }
            }
            finally
            {
                file.close();
            }
        }

        public String Name
        {
            get
            {
                return (mName);
            }
        }

        public String Filename
        {
            get
            {
                return (mFilename);
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made through it affect saving and lookups.
        /// </summary>
        public List<XNTilesetChannel> Channels
        {
            get
            {
                return mChannels;
            }
        }

        public List<XNTilesetTile> Tiles
        {
            get
            {
                return mTiles;
            }
        }
    }
}
