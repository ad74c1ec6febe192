/*
 * Tests the texture water tool, mostly by driving MainForm's water tab against BMPs written to a
 * fresh temporary folder. The constructor creates the folder and sets Waterizer's static tile and
 * chunk widths to 64 and 16 px, so each tile is cut into 4 by 4 chunks. Dispose removes the folder
 * and everything in it. Helpers write square 24-bit images and read result files back as bytes,
 * and one assertion compares a chunk's alpha bytes with the red bytes of its alpha image.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using SceneryTools;
using TextureWater;
using Xunit;

namespace SceneryTools.Tests
{
    public class TextureWaterTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "water" + Guid.NewGuid().ToString("N"));

        public TextureWaterTests()
        {
            Directory.CreateDirectory(dir);
            Waterizer.TileWidth = 64;
            Waterizer.ChunkWidth = 16;
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        static Bitmap Image24(int w, Func<int, int, Color> colour)
        {
            Bitmap b = new Bitmap(w, w, PixelFormat.Format24bppRgb);
            for (int y = 0; y < w; y++)
                for (int x = 0; x < w; x++)
                    b.SetPixel(x, y, colour(x, y));
            return b;
        }

        void Save24(string name, int w, Func<int, int, Color> colour)
        {
            using (Bitmap b = Image24(w, colour))
                b.Save(Path.Combine(dir, name), ImageFormat.Bmp);
        }

        byte[] Bytes(params string[] name)
        {
            return File.ReadAllBytes(Path.Combine(dir, Path.Combine(name)));
        }

        // Bits per pixel, from the BMP header.
        static int Bpp(byte[] bmp) { return BitConverter.ToInt16(bmp, 28); }

        // Each alpha byte of a 32-bit BMP must be the red byte of the same pixel in the alpha BMP.
        static void AssertAlphaIsRedOf(byte[] chunk, byte[] alpha)
        {
            Assert.Equal(32, Bpp(chunk));
            Assert.Equal(32, Bpp(alpha));
            // Both files are read as 32-bit BGRA rows after a 54-byte header, so offset 57 is the
            // first alpha byte and each step of 4 moves one pixel; the byte before it in the alpha
            // file is red.
            for (int p = 54 + 3; p < chunk.Length; p += 4)
                Assert.Equal(alpha[p - 1], chunk[p]);
        }

        MainForm ShowWaterTab()
        {
            MainForm form = new MainForm();
            form.Show();
            form.tabs.SelectedTab = form.waterTab;
            form.folder.Text = dir;
            // With the nvDXT box cleared, the jobs leave only BMPs for the tests to inspect.
            form.runNvdxt.Checked = false;
            return form;
        }

        [Fact]
        public void ChunkifyTilesCutsTilesAndMergesTheirAlpha()
        {
            Save24("0102.bmp", 64, (x, y) => Color.FromArgb(x * 4, y * 4, 100));
            // Only 0102 gets a varying alpha image; 0103 has none, and 0104's is all white.
            Save24("a0102.bmp", 64, (x, y) => Color.FromArgb((x * 3 + y) % 200, 128, 50));
            Save24("0103.bmp", 64, (x, y) => Color.FromArgb(10, x, y));
            Save24("0104.bmp", 64, (x, y) => Color.FromArgb(20, x, y));
            Save24("a0104.bmp", 64, (x, y) => Color.White);

            using (MainForm form = ShowWaterTab())
            {
                form.chunkify.PerformClick();

                // Three 64 px tiles cut into 16 chunks each give 48 chunks, found both in the
                // folder and in its dds subfolder. Only 0102 keeps its alpha, so there are 16
                // alpha chunks.
                Assert.Equal(48, Directory.GetFiles(dir, "t????.bmp").Length);
                Assert.Equal(48, Directory.GetFiles(Path.Combine(dir, "dds"), "t????.bmp").Length);
                Assert.Equal(16, Directory.GetFiles(dir, "at????.bmp").Length);
                // Tile 0102 is column 1, row 2: its chunks are t04..07 by t08..11, the first
                // taken from the tile's far corner.
                for (int c = 4; c < 8; c++)
                    for (int r = 8; r < 12; r++)
                    {
                        string name = "t" + c.ToString("D2") + r.ToString("D2") + ".bmp";
                        AssertAlphaIsRedOf(Bytes("dds", name), Bytes("a" + name));
                    }
                using (Bitmap at = new Bitmap(Path.Combine(dir, "at0408.bmp")))
                    Assert.Equal(((48 * 3 + 48) % 200), at.GetPixel(0, 0).R);
                // Chunks of 0103 (rows 12 to 15) and of 0104 (rows 16 to 19) stay 24-bit, the
                // latter because its white alpha was discarded.
                Assert.Equal(24, Bpp(Bytes("dds", "t0412.bmp")));
                Assert.Equal(24, Bpp(Bytes("dds", "t0719.bmp")));

                string text = form.log.Text;
                Assert.Contains("with alpha: " + Path.Combine(dir, "a0102.bmp"), text);
                Assert.Contains("Processing with no alpha: " + Path.Combine(dir, "0103.bmp"), text);
                Assert.Contains("empty Alpha, discarding", text);
                Assert.Contains("Processing complete", text);
            }
        }

        [Fact]
        public void ProcessChunksMergesAlphaIntoPairedChunks()
        {
            Save24("t0001.bmp", 16, (x, y) => Color.FromArgb(x * 8, y * 8, 30));
            Save24("at0001.bmp", 16, (x, y) => Color.FromArgb(x * 15, 0, 0));
            Save24("t0002.bmp", 16, (x, y) => Color.FromArgb(1, 2, 3));
            // t0002 has no at0002 partner, and its bytes are kept to show it comes out unchanged.
            byte[] alone = Bytes("t0002.bmp");

            using (MainForm form = ShowWaterTab())
                form.processChunks.PerformClick();

            AssertAlphaIsRedOf(Bytes("t0001.bmp"), Bytes("at0001.bmp"));
            // Offset 54 + 15 × 4 + 3 is the alpha of pixel x = 15 in the first stored row, and its
            // alpha image's red there is 15 × 15 = 225 whatever the row, since red depends on x
            // alone.
            Assert.Equal(225, Bytes("t0001.bmp")[54 + 15 * 4 + 3]);
            Assert.Equal(alone, Bytes("t0002.bmp"));
        }

        [Fact]
        public void AllWhiteAndAddAlpha()
        {
            using (Bitmap white = Image24(4, (x, y) => Color.White))
            using (Bitmap spot = Image24(4, (x, y) => x == 3 && y == 2 ? Color.FromArgb(255, 255, 254) : Color.White))
            using (Bitmap colour = Image24(4, (x, y) => Color.FromArgb(x * 60, y * 60, 7)))
            using (Bitmap grey = Image24(4, (x, y) => Color.FromArgb(x * 50, x * 50, x * 50)))
            using (Bitmap small = Image24(2, (x, y) => Color.Black))
            {
                Assert.True(Waterizer.AllWhite(white));
                // spot differs from white only by a blue of 254 at one pixel, so AllWhite must
                // look at every channel.
                Assert.False(Waterizer.AllWhite(spot));

                using (Bitmap merged = Waterizer.AddAlpha(colour, grey))
                {
                    Assert.Equal(PixelFormat.Format32bppArgb, merged.PixelFormat);
                    Color c = merged.GetPixel(2, 1);
                    // At (2, 1) the colour image is (120, 60, 7) and the grey image is 100 in
                    // every channel, so the merged pixel keeps the colour and takes alpha 100.
                    Assert.Equal(Color.FromArgb(100, 120, 60, 7), c);
                }
                // Images of different sizes, 4 and 2 px, give null instead of a bitmap.
                Assert.Null(Waterizer.AddAlpha(colour, small));
            }
        }
    }
}
