using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNBase.Files;
using XNBase.Files.Tileset;
using Xunit;

namespace WaterSim.Tests
{
    public class TilesetTests
    {
        /// <summary>
        /// A width x height TGA whose pixel (x, y) is (x, y, 7) in RGB, opaque inside the given
        /// rectangle and transparent elsewhere.
        /// </summary>
        public static XNImage Image(string path, int width, int height, int left, int top, int right, int bottom)
        {
            byte[] pixels = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = (y * width + x) * 4;
                    bool visible = x >= left && x <= right && y >= top && y <= bottom;
                    pixels[i] = 7;
                    pixels[i + 1] = (byte)y;
                    pixels[i + 2] = (byte)x;
                    pixels[i + 3] = (byte)(visible ? 255 : 0);
                }
            }
            XNImage image = new XNImage();
            image.LoadFromTGAFile(Files.Tga(path, width, height, 2, 0x20, pixels));
            return image;
        }

        [Fact]
        public void SavedTilesetLoadsBackWithItsChannelsAndTiles()
        {
            string media = Files.Temp();
            TestCore.Run(media, core =>
            {
                XNTileset tileset = new XNTileset();
                tileset.Channels[0].Image = Image(media + "color.tga", 4, 2, 0, 0, 3, 1);
                XNTilesetChannel normal = new XNTilesetChannel(tileset, 1);
                normal.Name = "normal";
                normal.Pathprefix = "n";
                normal.Suffix = "_n";
                tileset.Channels.Add(normal);

                XNTilesetTile tile = new XNTilesetTile(tileset, 0);
                tile.Name = "grass";
                tile.Width = 4;
                tile.ImageInfo = new ImageInfo { Min = new Vector2(0.25f, 0.75f), Max = new Vector2(0.5f, 0.5f) };
                tile.Animation = new Animation { AnimationType = 1, Speed = 4, Tiles = 3 };
                tile.Markers = new[] { new Marker { Name = "feet", Position = new Vector2(0.5f, 1) } };
                tileset.Tiles.Add(tile);
                tileset.SaveToFile("set.tileset");

                XNTileset loaded = new XNTileset(media + "set.tileset");
                XNTileset withoutImages = new XNTileset();
                withoutImages.LoadFromFile(media + "set.tileset", false);

                Assert.Equal(new[] { "color", "normal" }, loaded.Channels.ConvertAll(c => c.Name));
                Assert.Equal("n", loaded.Channels[1].Pathprefix);
                Assert.Equal("_n", loaded.Channels[1].Suffix);
                Assert.Equal(tileset.Channels[0].Image.ColorData, loaded.Channels[0].Image.ColorData);
                Assert.Equal(4, loaded.Channels[0].Texture.Width);
                Assert.Null(loaded.Channels[1].Image);
                Assert.Null(withoutImages.Channels[0].Image);
                Assert.Equal(2, withoutImages.Channels[0].Texture.Height);

                XNTilesetTile back = Assert.Single(loaded.Tiles);
                Assert.Equal("grass", back.Name);
                Assert.Equal(4, back.Width);
                Assert.Equal(tile.ImageInfo, back.ImageInfo);
                Assert.Equal(3, back.Animation.Tiles);
                Assert.Equal("feet", back.Markers[0].Name);
                return true;
            });
        }

        [Fact]
        public void TilesLoadPerChannelSourcesOrCutTheChannelImageAndAreCropped()
        {
            string media = Files.Temp();
            TestCore.Run(media, core =>
            {
                XNTileset tileset = new XNTileset();
                tileset.Channels[0].Pathprefix = "c";
                tileset.Channels[0].Suffix = "_c";
                XNTilesetChannel normal = new XNTilesetChannel(tileset, 1);
                normal.Pathprefix = "n";
                normal.Image = Image(media + "normal.tga", 8, 8, 0, 0, 7, 7);
                tileset.Channels.Add(normal);

                // Only x 1..2 and y 1..3 of the colour source are visible, so the tile crops
                // to 2 x 3; the normal source is missing, so that channel is cut out of the
                // channel image from (0.25 * 8, (1 - 0.75) * 8) = (2, 2) on.
                Image(media + "tiles/c/grass_c.tga", 4, 5, 1, 1, 2, 3);
                XNTilesetTile tile = new XNTilesetTile(tileset, 0);
                tile.ImageInfo = new ImageInfo { Min = new Vector2(0.25f, 0.75f) };
                tile.LoadFromSources(media + "tiles/grass.tga");

                Assert.Equal(2, tile.Width);
                Assert.Equal(3, tile.Height);
                Assert.Equal(new Color(1, 1, 7, 255), tile.Images[0].GetPixel(0, 0));
                Assert.Equal(new Color(2, 3, 7, 255), tile.Images[0].GetPixel(1, 2));
                Assert.Equal(new Color(2, 2, 7, 255), tile.Images[1].GetPixel(0, 0));
                Assert.Equal(new Color(3, 4, 7, 255), tile.Images[1].GetPixel(1, 2));

                Color[] texels = new Color[6];
                tile.Textures[0].GetData(texels);
                Assert.Equal(tile.Images[0].ColorData, texels);
                Assert.Equal(3, tile.Textures[1].Height);

                // An opaque normal source of the colour source's size is cut to the same area.
                Image(media + "tiles/c/rock_c.tga", 4, 5, 1, 1, 2, 3);
                Image(media + "tiles/n/rock.tga", 4, 5, 0, 0, 3, 4);
                XNTilesetTile rock = new XNTilesetTile(tileset, 1);
                rock.LoadFromSources(media + "tiles/rock.tga");
                Assert.Equal(new Color(1, 1, 7, 255), rock.Images[1].GetPixel(0, 0));
                Assert.Equal(new Color(2, 3, 7, 255), rock.Images[1].GetPixel(1, 2));
                Assert.Equal(2, rock.Textures[1].Width);

                // A source with no visible pixel keeps its size.
                Image(media + "tiles/c/air_c.tga", 3, 2, 1, 1, 0, 0);
                XNTilesetTile air = new XNTilesetTile(tileset, 2);
                air.LoadFromSources(media + "tiles/air.tga");
                Assert.Equal(3, air.Width);
                Assert.Equal(2, air.Textures[0].Height);
                return true;
            });
        }
    }
}
