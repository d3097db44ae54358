/*
 * Checks that a level built in code saves to a file and loads back with its tilesets, effects,
 * object interfaces, layers, sprites and caller-defined objects. It also checks that layers
 * update, drop, draw and pick as expected. Crate and CrateLevel play the library's caller: Crate
 * writes its one field when saved and CrateLevel reads it back for each saved object, so their
 * write and read order must match. Media copies the built shaders into a temporary folder handed
 * to TestCore.Run so that effects named shaders/Tile load. Tileset gives each test a saved and
 * reloaded tileset.
 */
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using XNBase.Base;
using XNBase.Files;
using XNBase.Files.Tileset;
using XNBase.Graphics;
using XNBase.RenderItems;
using Xunit;

namespace WaterSim.Tests
{
    /// <summary>
    /// A level object of the library's caller: it saves its weight and counts its updates and
    /// draws.
    /// </summary>
    public class Crate : XNObject
    {
        public int Weight;
        public int Updates;
        public int Draws;

        public override void Update()
        {
            // Counting before base.Update lets a test see that an object was updated even in the
            // pass where the layer drops it.
            Updates++;
            base.Update();
        }

        public override void Draw(int channel)
        {
            // Base Draw is not called, so a crate draws nothing and only counts, and the count
            // shows whether the layer judged it visible.
            Draws++;
        }

        public override void SaveToFile(XNStream data)
        {
            // Only Weight is written, so CrateLevel.LoadObject must read exactly this one value
            // back.
            data.write(Weight);
        }
    }

    /// <summary>
    /// The caller's level, which builds crates back from what they saved.
    /// </summary>
    public class CrateLevel : XNLevel
    {
        public override XNObject LoadObject(XNStream data, XNLayer layer)
        {
            Crate crate = new Crate();
            // Reads the one int that Crate.SaveToFile wrote; the crate returned here is the one
            // the test later finds among the loaded layer's objects.
            data.read(out crate.Weight);
            return crate;
        }
    }

    public class LevelTests
    {
        /// <summary>
        /// A media folder holding WaterSim's shaders.
        /// </summary>
        private static string Media()
        {
            string media = Files.Temp();
            Directory.CreateDirectory(media + "shaders");
            // Copies every file from the build output's Content/shaders folder so that effects
            // named shaders/... can be loaded from the media folder passed to TestCore.Run.
            foreach (string shader in Directory.GetFiles(Path.Combine(TestCore.Output, "Content", "shaders")))
                File.Copy(shader, media + "shaders/" + Path.GetFileName(shader));
            return media;
        }

        /// <summary>
        /// A saved and reloaded one-tile tileset whose tile is 64 x 32 pixels, with its pivot at
        /// center.
        /// </summary>
        private static XNTileset Tileset(string media, Vector2 center)
        {
            XNTileset tileset = new XNTileset();
            tileset.Channels[0].Image = TilesetTests.Image(media + "forest.tga", 2, 2, 0, 0, 1, 1);
            XNTilesetTile tile = new XNTilesetTile(tileset, 0);
            tile.Name = "tree";
            tile.Width = 64;
            tile.Height = 32;
            tile.Center = center;
            tileset.Tiles.Add(tile);
            // The tests use the reloaded copy returned below, so they go through the tileset file
            // format as well.
            tileset.SaveToFile("forest.tileset");
            return new XNTileset(media + "forest.tileset");
        }

        private static Crate CrateAt(XNLevel level, float x, int weight)
        {
            Crate crate = new Crate();
            crate.Weight = weight;
            // The crate's sprite uses the level's first tileset but is given no size of its own.
            crate.Sprite = new XNSprite(level.Tilesets.Values.First());
            crate.Sprite.Position = new Vector2(x, 0);
            return crate;
        }

        [Fact]
        public void SavedLevelLoadsBackWithTilesetsEffectsInterfacesSpritesAndObjects()
        {
            string media = Media();
            // The object interface names the Crate class, which the loaded level reports back as
            // Class.
            File.WriteAllText(media + "crate.data", "Section Object\n{\nString Class = \"Crate\"\nSection Editor\n{\n" +
                "String Tileset = \"forest.tileset\"\nInt ActiveTile = 0\n}\nSection Params\n{\n}\n}\n");
            TestCore.Run(media, core =>
            {
                XNLevel level = new XNLevel();
                level.Tilesets.Add(media + "forest.tileset", Tileset(media, new Vector2(0, 1)));
                level.Effects.Add("shaders/Tile", new XNEffect("shaders/Tile"));
                XNObjectInterface iface = new XNObjectInterface();
                iface.LoadFromFile(media + "crate.data");
                level.ObjectInterfaces.Add(media + "crate.data", iface);
                level.Layers.Add(new XNLayer("front", level));
                level.AddSprite(level.Tilesets.Values.First(), 0, 0, new Vector2(2, 1));
                level.Layers[0].Objects.Add(CrateAt(level, 0, 7));
                // After loading, the checks expect exactly one effect, and expect the sprite to
                // use the very tileset and effect objects held by the loaded level.
                level.SaveToFile(media + "forest.level");

                CrateLevel loaded = new CrateLevel();
                loaded.LoadFromFile(media + "forest.level");

                Assert.Equal(64, loaded.Tilesets.Values.First().Tiles[0].Width);
                Assert.Equal("shaders/Tile", Assert.Single(loaded.Effects.Keys));
                Assert.Equal("Crate", loaded.ObjectInterfaces[media + "crate.data"].Class);
                XNLayer layer = Assert.Single(loaded.Layers);
                Assert.Equal("front", layer.Name);
                XNSprite sprite = Assert.Single(layer.Sprites);
                Assert.Equal(new Vector2(2, 1), sprite.Position);
                // AddSprite sizes the sprite at 32 pixels a unit.
                Assert.Equal(new Vector2(2, 1), sprite.Size);
                Assert.Same(loaded.Tilesets.Values.First(), sprite.Tileset);
                Assert.Same(loaded.Effects["shaders/Tile"], sprite.Effect);
                // Weight 7 comes back only because CrateLevel, not XNLevel, rebuilds the object.
                Assert.Equal(7, Assert.IsType<Crate>(Assert.Single(layer.Objects)).Weight);
                // The pivot (0, 1) is the tile's top left corner, so the box lies at x 2..4, y 0..1,
                // after loading as after AddSprite.
                foreach (XNLayer picked in new[] { level.Layers[0], layer })
                {
                    // Picking on both the built and the loaded layer checks that loading
                    // recomputes the same box as AddSprite.
                    Assert.Same(picked.Sprites[0], picked.GetSpriteAtPos(new Vector2(3.5f, 0.25f)));
                    Assert.Null(picked.GetSpriteAtPos(new Vector2(1.5f, 1.25f)));
                }
                return true;
            });
        }

        [Fact]
        public void LayersUpdateDropDestroyedObjectsDrawWhatTheCameraSeesAndPick()
        {
            string media = Media();
            TestCore.Run(media, core =>
            {
                XNLevel level = new XNLevel();
                // Here the pivot is at the centre, so the sprite at -3, 0 covers x -4..-2 and y
                // -0.5..0.5: -3.5, 0.2 picks it and 3, 0 does not.
                level.Tilesets.Add(media + "forest.tileset", Tileset(media, new Vector2(0.5f, 0.5f)));
                level.Effects.Add("shaders/Tile", new XNEffect("shaders/Tile"));
                XNLayer layer = new XNLayer("play", level);
                level.Layers.Add(layer);
                level.AddSprite(level.Tilesets.Values.First(), 0, 0, new Vector2(-3, 0));
                Crate near = CrateAt(level, 0, 1);
                Crate edge = CrateAt(level, 4, 1);
                Crate far = CrateAt(level, 100, 1);
                Crate gone = CrateAt(level, 0, 1);
                // The destroyed crate is placed last to show that it is still updated in the pass
                // that removes it.
                gone.Destroyed = true;
                layer.Objects.AddRange(new[] { near, edge, far, gone });

                // Update runs each object before dropping the destroyed ones and leaves the rest
                // in their order.
                level.Update();
                Assert.Equal(new[] { near, edge, far }, layer.Objects);
                Assert.Equal(1, gone.Updates);

                // The view is 10 units wide; a layer scaled by 2 sees half as far.
                level.Draw(0);
                layer.Scale = new Vector2(2, 2);
                level.Draw(0);
                // near, at x 0, is drawn at both scales; edge, at x 4, only before the layer is
                // scaled; far, at x 100, never.
                Assert.Equal(2, near.Draws);
                Assert.Equal(1, edge.Draws);
                Assert.Equal(0, far.Draws);

                Assert.Same(layer.Sprites[0], layer.GetSpriteAtPos(new Vector2(-3.5f, 0.2f)));
                Assert.Null(layer.GetSpriteAtPos(new Vector2(3, 0)));
                // Picking at 4.4 finds edge, whose sprite sits at x 4, and not near at 0; the
                // destroyed crate at 0 has already left the layer.
                Assert.Same(edge, layer.GetObjectAtPos(new Vector2(4.4f, 0)));
                Assert.Null(layer.GetObjectAtPos(new Vector2(50, 0)));
                return true;
            });
        }
    }
}
