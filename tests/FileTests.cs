/*
 * Parses and round-trips the file layer: the sectioned data-file format, the binary stream in both
 * byte orders, the TGA loader and image copy, the object description built on data files, the
 * settings file, path helpers and random ranges. Each test writes its own input under the folder
 * from Files.Temp, to which file names are appended directly. It then reads that input back
 * through the class under test and checks values traced by hand. Files.Tga builds a small TGA file
 * from header fields and raw pixel bytes and returns its path.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNBase.Base;
using XNBase.Files;
using Xunit;

namespace WaterSim.Tests
{
    public class DataFileTests
    {
        [Fact]
        public void ReadsSectionsNestedSectionsAndTypedItems()
        {
            string path = Files.Temp() + "level.data";
            File.WriteAllText(path, "Section Level Forest\r\n{\r\n  Int Width = 40\r\n  Float Speed = 1.5\r\n" +
                "  String Title = \"Dark wood\"\r\n  Vector2 Start = 1 2.5\r\n  Vector3 Light = 0 1 -1\r\n" +
                "  Vector4 Tint = 0.5 0.25 1 1\r\n  Section Layer Back\r\n  {\r\n    Float Depth = 0.1\r\n  }\r\n" +
                "  Section Layer Front\r\n  {\r\n  }\r\n}\r\nSection Meta\r\n{\r\n}\r\n");

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German culture reads a comma as the decimal separator. Parsing under it checks that
            // 1.5, 2.5 and the vector components are read independently of the thread's culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            XNDataFile file;
            try
            {
                file = new XNDataFile(path);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            XNDataFileSection level = file.GetSectionByName("Forest");
            Assert.Equal("Level", level.Type);
            // Data is compared as an object, so the boxed types must match exactly: Width must
            // come back as an int and Speed as a float, not a double.
            Assert.Equal(40, level.GetDataItemByName("Width").Data);
            Assert.Equal(1.5f, level.GetDataItemByName("Speed").Data);
            Assert.Equal("Dark wood", level.GetDataItemByName("Title").Data);
            Assert.Equal(new Vector2(1, 2.5f), level.GetDataItemByName("Start").Data);
            Assert.Equal(new Vector3(0, 1, -1), level.GetDataItemByName("Light").Data);
            Assert.Equal(new Vector4(0.5f, 0.25f, 1, 1), level.GetDataItemByName("Tint").Data);
            Assert.Equal(typeof(Vector4), level.GetDataItemByName("Tint").Type);
            // An unknown name still yields an item, only with null Data; if the lookup gave null,
            // reading .Data would throw.
            Assert.Null(level.GetDataItemByName("Missing").Data);

            // Sections of one type come back in file order, and the third word of a header is the
            // section's name.
            Assert.Equal(new[] { "Back", "Front" }, level.GetSectionsByType("Layer").ConvertAll(s => s.Name));
            Assert.Equal(0.1f, level.GetSectionByName("Back").GetDataItemByName("Depth").Data);
            // A header with only a type, such as Section Meta, still forms a section that can be
            // found by its type, while an unknown section name gives null itself.
            Assert.Single(file.GetSectionsByType("Meta"));
            Assert.Null(file.GetSectionByName("Nowhere"));
        }

        [Fact]
        public void AVectorWithTheWrongNumberOfComponentsIsRefused()
        {
            // Two components where a Vector3 needs three, and a word where an Int needs digits,
            // must both fail as format errors.
            Assert.Throws<FormatException>(() => XNDataItem.LoadFromString("Vector3 Light = 0 1"));
            Assert.Throws<FormatException>(() => XNDataItem.LoadFromString("Int Count = many"));
        }
    }

    public class StreamTests
    {
        [Fact]
        public void WritesAndReadsBackValuesInBothByteOrders()
        {
            string path = Files.Temp() + "values.bin";
            // Rotation followed by translation fills both the rotation block and the M41..M43
            // translation row.
            Matrix matrix = Matrix.CreateRotationZ(0.5f) * Matrix.CreateTranslation(new Vector3(1, 2, 3));
            XNStream output = new XNFileStream(path, XNFileAccessMode.Write);
            // The same values are written twice, first big-endian and then little-endian, with
            // ByteOrdering switched mid-stream.
            foreach (ByteOrdering order in new[] { ByteOrdering.BigEndian, ByteOrdering.LittleEndian })
            {
                output.ByteOrdering = order;
                output.write(0x01020304);
                output.write((short)-2);
                output.write(1.5f);
                output.write(new Vector3(1, -2, 3.25f));
                output.write(matrix);
                output.write(true);
                output.write("name");
                output.writeLine("line");
            }
            output.close();

            byte[] bytes = File.ReadAllBytes(path);
            // Big-endian puts the most significant byte first, so 0x01020304 starts the file as 1,
            // 2, 3, 4.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, new[] { bytes[0], bytes[1], bytes[2], bytes[3] });
            // Both passes write identical values, so the test relies on each pass taking the same
            // number of bytes. That puts the little-endian copy, starting 4, 3, 2, 1, at exactly
            // half the file.
            int half = bytes.Length / 2;
            Assert.Equal(new byte[] { 4, 3, 2, 1 }, new[] { bytes[half], bytes[half + 1], bytes[half + 2], bytes[half + 3] });

            XNStream input = new XNFileStream(path, XNFileAccessMode.Read);
            foreach (ByteOrdering order in new[] { ByteOrdering.BigEndian, ByteOrdering.LittleEndian })
            {
                input.ByteOrdering = order;
                int number;
                short small;
                float real;
                Vector3 vector;
                Matrix readMatrix;
                bool flag;
                string text;
                string line;
                input.read(out number);
                input.read(out small);
                input.read(out real);
                input.read(out vector);
                input.read(out readMatrix);
                input.read(out flag);
                input.read(out text);
                input.readLine(out line);
                Assert.Equal(0x01020304, number);
                Assert.Equal(-2, small);
                Assert.Equal(1.5f, real);
                Assert.Equal(new Vector3(1, -2, 3.25f), vector);
                // Matrix equality compares each float exactly, so every field must survive the
                // write and the read bit for bit.
                Assert.Equal(matrix, readMatrix);
                Assert.True(flag);
                Assert.Equal("name", text);
                Assert.Equal("line", line);
            }
            input.close();
        }

        [Fact]
        public void ReadLineEndsAtCrAtLfAndAtCrLf()
        {
            string path = Files.Temp() + "lines.txt";
            // The file uses three kinds of line end, and \r\n must count as one end, not as an end
            // followed by an empty line.
            File.WriteAllText(path, "one\rtwo\nthree\r\nfour");
            XNStream input = new XNFileStream(path, XNFileAccessMode.Read);
            // After the last line, which has no line end, a further read gives an empty string
            // rather than throwing.
            foreach (string expected in new[] { "one", "two", "three", "four", "" })
            {
                string line;
                input.readLine(out line);
                Assert.Equal(expected, line);
            }
            input.close();
        }

        [Fact]
        public void AccessModesOpenCreateAndTruncate()
        {
            string folder = Files.Temp();
            Assert.Throws<FileNotFoundException>(() => new XNFileStream(folder + "missing", XNFileAccessMode.Read));

            // ReadWrite creates the missing file. After setPositionToBeginning, the same stream
            // reads back the int it wrote.
            XNStream created = new XNFileStream(folder + "new", XNFileAccessMode.ReadWrite);
            created.write(7);
            created.setPositionToBeginning();
            int seven;
            created.read(out seven);
            created.close();
            Assert.Equal(7, seven);

            File.WriteAllBytes(folder + "old", new byte[100]);
            // Write mode truncates: none of the old 100 zero bytes remain, only the single byte
            // written.
            XNStream truncated = new XNFileStream(folder + "old", XNFileAccessMode.Write);
            truncated.write((byte)1);
            truncated.close();
            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(folder + "old"));
        }
    }

    public class ImageTests
    {
        // BGRA bytes of four pixels: red, green, blue, and half-transparent white.
        private static readonly byte[] sRed = { 0, 0, 255, 255 };
        private static readonly byte[] sGreen = { 0, 255, 0, 255 };
        private static readonly byte[] sBlue = { 255, 0, 0, 255 };
        private static readonly byte[] sWhite = { 255, 255, 255, 128 };

        private static byte[] Join(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        private static XNImage Load(string path)
        {
            XNImage image = new XNImage();
            image.LoadFromTGAFile(path);
            return image;
        }

        /// <summary>
        /// A 2 x 2 top-down file of 24 bits a pixel, pixels given as BGR bytes.
        /// </summary>
        private static XNImage Load24(string path, byte imageType, params byte[] pixels)
        {
            // Files.Tga receives 3-byte pixels, so its header is patched afterwards. Offset 16 of
            // a TGA header holds the bits per pixel, and it is set to 24 here before loading.
            byte[] file = File.ReadAllBytes(Files.Tga(path, 2, 2, imageType, 0x20, pixels));
            file[16] = 24;
            File.WriteAllBytes(path, file);
            return Load(path);
        }

        [Fact]
        public void ReadsRawAndRunLengthFilesTopDownAndBottomUp()
        {
            string folder = Files.Temp();
            byte[] raw = Join(sRed, sGreen, sBlue, sWhite);
            // Bit 5 of the descriptor (0x20) set means top-down; 0x08 and 0x00 are bottom-up.
            XNImage topDown = Load(Files.Tga(folder + "top.tga", 2, 2, 2, 0x28, raw));
            // Bottom-up files store the last row first, so with the same bytes red and green land
            // on row 1 and blue and white on row 0.
            XNImage bottomUp = Load(Files.Tga(folder + "bottom.tga", 2, 2, 2, 0, raw));

            Assert.Equal(2, topDown.Width);
            Assert.Equal(new Color(255, 0, 0, 255), topDown.GetPixel(0, 0));
            Assert.Equal(new Color(0, 255, 0, 255), topDown.GetPixel(1, 0));
            Assert.Equal(new Color(255, 255, 255, 128), topDown.GetPixel(1, 1));
            Assert.Equal(new Color(0, 0, 255, 255), bottomUp.GetPixel(0, 0));
            Assert.Equal(new Color(255, 0, 0, 255), bottomUp.GetPixel(0, 1));

            // A run of three blue pixels (0x82), then a raw packet of one white pixel (0x00).
            byte[] packets = Join(new byte[] { 0x82 }, sBlue, new byte[] { 0x00 }, sWhite);
            // The run of three pixels is longer than the 2-pixel row, so the decoder must let a
            // packet carry over from one row into the next.
            XNImage rle = Load(Files.Tga(folder + "rle.tga", 2, 2, 10, 0x28, packets));
            XNImage rleBottomUp = Load(Files.Tga(folder + "rle-bottom.tga", 2, 2, 10, 8, packets));

            Assert.Equal(new Color(0, 0, 255, 255), rle.GetPixel(0, 0));
            Assert.Equal(new Color(0, 0, 255, 255), rle.GetPixel(0, 1));
            Assert.Equal(new Color(255, 255, 255, 128), rle.GetPixel(1, 1));
            // In bottom-up order, the decoded blue, blue, blue, white fill row 1 first and then
            // row 0, leaving white at (1, 0) and blue at (1, 1).
            Assert.Equal(new Color(255, 255, 255, 128), rleBottomUp.GetPixel(1, 0));
            Assert.Equal(new Color(0, 0, 255, 255), rleBottomUp.GetPixel(1, 1));

            // 24-bit pixels have three bytes and are opaque: red, green, blue, white.
            XNImage rgb = Load24(folder + "rgb.tga", 2, 0, 0, 255, 0, 255, 0, 255, 0, 0, 255, 255, 255);
            // 0x82 repeats the BGR pixel 255, 0, 0 (blue) three times, and 0x00 adds one raw white
            // pixel; both load with alpha 255.
            XNImage rgbRle = Load24(folder + "rgb-rle.tga", 10, 0x82, 255, 0, 0, 0x00, 255, 255, 255);

            Assert.Equal(new Color(0, 255, 0, 255), rgb.GetPixel(1, 0));
            Assert.Equal(new Color(255, 255, 255, 255), rgb.GetPixel(1, 1));
            Assert.Equal(new Color(0, 0, 255, 255), rgbRle.GetPixel(0, 1));
            Assert.Equal(new Color(255, 255, 255, 255), rgbRle.GetPixel(1, 1));
        }

        [Fact]
        public void InsertImageCopiesARegionAndLeavesOutWhatLiesOutside()
        {
            XNImage source = Load(Files.Tga(Files.Temp() + "source.tga", 2, 2, 2, 0x20, Join(sRed, sGreen, sBlue, sWhite)));
            // A new image starts as transparent black, as the untouched pixels show.
            XNImage target = new XNImage(3, 2);

            // The expected results put source column 1 (green above white) into target column 1
            // and leave target column 2 empty. So the half of the 2 x 2 region that lies past the
            // source's width is skipped.
            target.InsertImage(source, 1, 0, 2, 2, 1, 0);
            // An offset of 5 lies beyond both the 3-wide target and the 2-wide source, so this
            // call must change nothing; column 0 staying empty shows it.
            target.InsertImage(source, 0, 0, 1, 2, 5, 0);

            Assert.Equal(new Color(0, 255, 0, 255), target.GetPixel(1, 0));
            Assert.Equal(new Color(255, 255, 255, 128), target.GetPixel(1, 1));
            Assert.Equal(new Color(0, 0, 0, 0), target.GetPixel(0, 0));
            Assert.Equal(new Color(0, 0, 0, 0), target.GetPixel(2, 0));
        }

        [Fact]
        public void SaveToFileWritesWhatLoadFromFileReads()
        {
            string folder = Files.Temp();
            XNImage image = Load(Files.Tga(folder + "image.tga", 2, 2, 2, 0, Join(sRed, sGreen, sBlue, sWhite)));
            XNStream output = new XNFileStream(folder + "image.bin", XNFileAccessMode.Write);
            image.SaveToFile(output);
            // The int written after the image lets the test check that LoadFromFile consumes
            // exactly what SaveToFile wrote, no more and no less.
            output.write(99);
            output.close();

            XNStream input = new XNFileStream(folder + "image.bin", XNFileAccessMode.Read);
            XNImage loaded = new XNImage();
            loaded.LoadFromFile(input);
            int after;
            input.read(out after);
            input.close();

            Assert.Equal(image.ColorData, loaded.ColorData);
            Assert.Equal(2, loaded.Height);
            Assert.Equal(99, after);
        }
    }

    public class ObjectInterfaceTests
    {
        [Fact]
        public void LoadsClassEditorTileAndTypedParameters()
        {
            string path = Files.Temp() + "crate.data";
            File.WriteAllText(path, "Section Object\n{\nString Class = \"Crate\"\nSection Editor\n{\n" +
                "String Tileset = \"tiles/crates.tileset\"\nInt ActiveTile = 3\n}\nSection Params\n{\n" +
                "Float Mass = 2.5\nString Loot = \"gold\"\nVector2 Size = 1 2\n}\n}\n");

            XNObjectInterface iface = new XNObjectInterface();
            // Class comes from the Object section, and the tileset and active tile come from its
            // Editor section. Each Params item gives a property type, such as float for Mass, and
            // a default value.
            iface.LoadFromFile(path);

            Assert.Equal("Crate", iface.Class);
            Assert.Equal("tiles/crates.tileset", iface.TilesetFilename);
            Assert.Equal(3, iface.ActiveTile);
            Assert.Equal(typeof(float), iface.Properties["Mass"]);
            Assert.Equal(2.5f, iface.StdValues["Mass"]);
            Assert.Equal("gold", iface.StdValues["Loot"]);
            Assert.Equal(new Vector2(1, 2), iface.StdValues["Size"]);
            // The parameter tables are never cleared, so a second load meets its own names.
            Assert.Throws<ArgumentException>(() => iface.LoadFromFile(path));
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void ValuesComeBackAsStringIntAndBool()
        {
            string path = Files.Temp() + "settings.cfg";
            // The comment line and the blank line affect nothing. Each bracketed line opens a
            // section of key = value pairs.
            File.WriteAllText(path, "# comment\n[Content]\nContentPath = Content/\n\n[Display]\nResX = 1024\nFullscreen = true\n");
            XNSettings settings = new XNSettings();
            settings.Load(path);

            Assert.Equal("Content/", settings["Content"]["ContentPath"]);
            // Values are typed from their text: 1024 comes back as a boxed int and true as a bool,
            // while Content/ stays a string. An unknown section throws from the indexer.
            Assert.Equal(1024, settings["Display"]["ResX"]);
            Assert.Equal(true, settings["Display"]["Fullscreen"]);
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => settings["Audio"]);

            File.WriteAllText(path, "[Display]\nResX 1024\n");
            // A line without = is refused with a FormatException, here when the same object is
            // reloaded.
            Assert.Throws<FormatException>(() => settings.Load(path));
        }
    }

    public class PathAndMathTests
    {
        [Fact]
        public void GetFilePathTriesThePathAsGivenThenUnderTheMediaPath()
        {
            string media = Files.Temp();
            File.WriteAllText(media + "here.txt", "");
            XNPath pathes = new XNPath();
            pathes.MediaPath = media;

            // A path that exists is returned as given; otherwise the name is tried under
            // MediaPath. If neither exists, the result is an empty string, not null.
            Assert.Equal(media + "here.txt", pathes.GetFilePath(media + "here.txt"));
            Assert.Equal(media + "here.txt", pathes.GetFilePath("here.txt"));
            Assert.Equal("", pathes.GetFilePath("gone.txt"));
            // MakeRelative measures from the base's parent folder, as if the base's last part were
            // a file name. From C:\a\b, the path C:\a\x becomes ..\x, and the base itself becomes
            // c.
            Assert.Equal("..\\x", XNPath.MakeRelative("C:\\a\\x", "C:\\a\\b\\c"));
            Assert.Equal("c\\d", XNPath.MakeRelative("C:\\a\\b\\c\\d", "C:\\a\\b\\c"));
            Assert.Equal("c", XNPath.MakeRelative("C:\\a\\b\\c", "C:\\a\\b\\c"));
            Assert.Equal("a\\b", XNPath.Normalize("a/b"));
        }

        [Fact]
        public void RandomBetweenStaysInsideTheRange()
        {
            float lowest = float.MaxValue;
            float highest = float.MinValue;
            // If the draws are uniform, the chance that none of the 200 falls in the lowest or the
            // highest sixth of the range is (5/6)^200, about 1e-16.
            for (int i = 0; i < 200; i++)
            {
                float value = XNMath.RandomBetween(2, 5);
                lowest = Math.Min(lowest, value);
                highest = Math.Max(highest, value);
            }
            Assert.InRange(lowest, 2, 2.5f);
            // The upper bound stops short of 5, so the test expects the top of the range to be
            // excluded.
            Assert.InRange(highest, 4.5f, 4.99999f);
        }
    }
}
