/*
 * Splits large square texture tiles into a 4×4 grid of BMP chunks and bakes a grayscale alpha mask
 * into the fourth byte of each 32-bit chunk. It can then hand the chunks to nvDXT for DXT3
 * compression. ChunkifyTiles and ProcessChunks are the two entry points. Each first calls
 * GetFileList, which fills the shared static lists of textures with and without an "a"-prefixed
 * alpha file, and then works through those lists. InputFolder must be set beforehand and must not
 * end in a separator, because names are cut at InputFolder.Length + 1; progress goes to LogLine
 * when it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using Imaging = System.Drawing.Imaging;

namespace TextureWater
{
    /// <summary>
    /// Callback used for progress text; every call site uses ?.Invoke, so leaving it null just
    /// silences logging.
    /// </summary>
    public delegate void Output(string s);

    /// <summary>
    /// Inputs are bitmap texture tiles, optionally with matching alpha bitmaps.
    /// Output:
    /// Chunk bitmaps in the input folder and its dds subfolder, optionally converted to DDS by nvDXT.
    /// </summary>
    public static class Waterizer
    {
        /// <summary>
        /// A 14-byte BMP file header plus a 40-byte BITMAPINFOHEADER; AddAlphaFromFile treats
        /// everything after this offset as pixel data.
        /// </summary>
        private const int BMP_HEADER_SIZE = 54;

        /// <summary>
        /// Filled by GetFileList: all alpha files matching the alpha mask, including ones with no
        /// matching texture.
        /// </summary>
        private static List<string> _aBmpFiles;
        /// <summary>
        /// After GetFileList, the textures that have an alpha file of the same name with an "a"
        /// prefix.
        /// </summary>
        private static List<string> _tBmpFiles;
        /// <summary>
        /// After GetFileList, the textures with no matching alpha file.
        /// </summary>
        private static List<string> _nBmpFiles;

        #region Properties

        public static List<string> Files { get; set; } = new List<string>();

        // stuff back to form
        public static Output LogLine { get; set; } = null;

        public static string InputFolder { get; set; }

        public static int TileWidth { get; set; } = 8192;
        /// <summary>
        /// The initializer runs once during static initialization, so this is 2048 from the default
        /// TileWidth; later changes to TileWidth do not update it.
        /// </summary>
        public static int ChunkWidth { get; set; } = TileWidth / 4;
        public static bool Nvdxt { get; set; } = true;
        #endregion

        public static void GetFileList(string folder, string textureMask, string alphaMask)
        {
            // Process input directory.
            _tBmpFiles = Directory.EnumerateFiles(folder, textureMask, SearchOption.TopDirectoryOnly).ToList();
            _aBmpFiles = Directory.EnumerateFiles(folder, alphaMask, SearchOption.TopDirectoryOnly).ToList();
            // The alpha mask can also match the texture mask, so alpha files are removed from the
            // texture list before pairing.
            _tBmpFiles = _tBmpFiles.Except(_aBmpFiles).ToList();

            _nBmpFiles = new List<string>(_tBmpFiles);

            // split textures into those with and without an alpha
            foreach (string t in _tBmpFiles)
            {
                // Strips the folder and its separator to get the bare file name, e.g.
                // "C:\in\0312.bmp" gives "0312.bmp", so the alpha partner is "a0312.bmp".
                string n = t.Substring(folder.Length + 1);
                string a = Path.Combine(folder, "a" + n);

                if (File.Exists(a))
                {
                    _nBmpFiles.Remove(t);
                }
                LogLine?.Invoke(n);
            }
            // Whatever was not kept as alpha-less is a texture with an alpha, so the two lists are
            // disjoint and together cover every texture found.
            _tBmpFiles = _tBmpFiles.Except(_nBmpFiles).ToList();
        }

        public static void SavePNG(string filename, Bitmap bmp)
        {
            bmp.Save(filename + ".png", System.Drawing.Imaging.ImageFormat.Png);
        }
        public static void SaveBMP(string filename, Bitmap bmp)
        {
            bmp.Save(filename + ".bmp", System.Drawing.Imaging.ImageFormat.Bmp);
        }

        /// <summary>
        /// Tile pass: tiles named ????.bmp are cut into chunks, with or without alpha, and the dds
        /// subfolder holding the finished chunks is compressed.
        /// </summary>
        public static void ChunkifyTiles()
        {
            GetFileList(InputFolder, @"????.bmp", @"a????.bmp");

            foreach (var ba in _tBmpFiles)
            {
                ChunkifyTile(ba, TileWidth);
            }
            foreach (var nba in _nBmpFiles)
            {
                ChunkifyTile(nba, TileWidth, false);
            }

            // Process.Start does not wait, so the completion message below is logged while nvDXT
            // may still be running.
            if (Nvdxt) RunNvdxt(Path.Combine(InputFolder, "dds"));
            LogLine?.Invoke("\r\nProcessing complete...");
        }

        /// <summary>
        /// Chunk pass: t????.bmp chunks with an at????.bmp partner get their alpha merged in place;
        /// chunks without one are left as they are.
        /// </summary>
        public static void ProcessChunks()
        {
            GetFileList(InputFolder, @"t????.bmp", @"at????.bmp");

            foreach (var ba in _tBmpFiles)
            {
                ChunkAddAlpha(ba, ChunkWidth);
            }

            // Here the merged chunks are written back into InputFolder itself, so nvDXT runs there
            // rather than in a dds subfolder.
            if (Nvdxt) RunNvdxt(InputFolder);
            LogLine?.Invoke("\r\nProcessing complete...");
        }

        public static void RunNvdxt(string folder)
        {
            string f = AppDomain.CurrentDomain.BaseDirectory + "nvDXT.exe";
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = Path.GetFileName(f);
            startInfo.WorkingDirectory = Path.GetDirectoryName(f);
            // Compresses every t*.bmp in the folder to DXT3 with 12 mip levels, writing the output
            // next to the inputs.
            startInfo.Arguments = "-quality_highest -nmips 12 -dxt3 -Triangle -file \"" + Path.Combine(folder, "t*.bmp") + @""" -outdir """ + folder + "\"";
            LogLine?.Invoke("\r\nRunning Nvdxt: \n\n" + startInfo.Arguments);
            Process.Start(startInfo);
        }

        /// <summary>
        /// Cuts one tile into 16 chunks of tileW/4 pixels. Chunks whose alpha is all white stay
        /// 24-bit and are written to both InputFolder and its dds folder. The rest get an at*.bmp
        /// alpha chunk in InputFolder and a merged 32-bit chunk in dds.
        /// </summary>
        public static void ChunkifyTile(string filename, int tileW, bool isAlpha = true)
        {
            int tw = tileW / 4;
            // The tile name encodes its grid position as two two-digit numbers, e.g. "0312.bmp"
            // gives tx = 3, ty = 12.
            int tx = Convert.ToInt32(filename.Substring(InputFolder.Length + 1, 2));
            int ty = Convert.ToInt32(filename.Substring(InputFolder.Length + 3, 2));
            string shortName = filename.Substring(InputFolder.Length + 1);
            string alphaFile = Path.Combine(InputFolder, "a" + shortName);

            // Load the texture tile
            Bitmap tiBmp = new Bitmap(filename);

            // Alpha is grayscale
            Bitmap alBmp = new Bitmap(1024, 1024);
            // Set per chunk when its alpha slice is all white; such a chunk is then handled
            // exactly like one from a tile with no alpha.
            bool empty = false;
            if (isAlpha)
            {
                alBmp.Dispose();
                alBmp = new Bitmap(alphaFile);
                LogLine?.Invoke("Merging: " + filename);
                LogLine?.Invoke("with alpha: " + alphaFile);
            }
            else
                LogLine?.Invoke("Processing with no alpha: " + filename);

            // Slice into 16 chunks and save BMP
            Directory.CreateDirectory(Path.Combine(InputFolder, "dds"));
            for (int ity = 0; ity < 4; ity++)
            {
                for (int itx = 0; itx < 4; itx++)
                {
                    empty = false;
                    Bitmap iBmp;
                    if (!isAlpha)
                        iBmp = new Bitmap(tw, tw, PixelFormat.Format24bppRgb);
                    else
                        iBmp = new Bitmap(tw, tw, PixelFormat.Format32bppArgb);

                    // Chunk names continue the tile grid at four times its resolution: tx = 3, ty
                    // = 12, ity = 1, itx = 2 gives "t1350". ity selects the source column counted
                    // from the right, and itx selects the row counted from the bottom.
                    string cFile = "t" + (ity + tx * 4).ToString("D2") + (itx + ty * 4).ToString("D2");
                    string aFile = "at" + (ity + tx * 4).ToString("D2") + (itx + ty * 4).ToString("D2");

                    LogLine?.Invoke("  - Processing patch: " + cFile);
                    if (isAlpha)
                        LogLine?.Invoke("  - Processing patch: " + aFile);
                    if (isAlpha)
                    {
                        using (Graphics G = Graphics.FromImage(iBmp))
                        {
                            // With tileW = 8192 and tw = 2048, ity = 1 and itx = 2 copy the
                            // 2048-pixel square whose top-left corner is at x = 4096, y = 2048.
                            G.DrawImage(alBmp, new Rectangle(0, 0, tw, tw), tileW - (ity + 1) * tw, tileW - (itx + 1) * tw, tw, tw, GraphicsUnit.Pixel);
                        }

                        // A white mask gives alpha 255 everywhere once merged, so the chunk needs
                        // no transparency and its alpha file is not written.
                        if (AllWhite(iBmp))
                        {
                            empty = true;
                            LogLine?.Invoke("  - empty Alpha, discarding...");
                        }
                        else
                            SaveBMP(Path.Combine(InputFolder, aFile), iBmp);
                    }
                    // A fresh 24-bit bitmap keeps empty and alpha-less chunks as plain RGB files.
                    // For the other chunks the 32-bit bitmap is reused, and the texture drawn into
                    // it replaces the mask pixels.
                    if (!isAlpha || empty)
                    {
                        iBmp.Dispose();
                        iBmp = new Bitmap(tw, tw, PixelFormat.Format24bppRgb);
                    }
                    using (Graphics G = Graphics.FromImage(iBmp))
                    {
                        G.DrawImage(tiBmp, new Rectangle(0, 0, tw, tw), tileW - (ity + 1) * tw, tileW - (itx + 1) * tw, tw, tw, GraphicsUnit.Pixel);
                    }
                    SaveBMP(Path.Combine(InputFolder, cFile), iBmp);
                    // Only non-empty alpha chunks go through AddAlphaFromFile, which reads the
                    // cFile and aFile just saved in InputFolder and writes the merged result into
                    // dds.
                    if (!isAlpha || empty)
                        SaveBMP(Path.Combine(InputFolder, "dds", cFile), iBmp);
                    else
                        AddAlphaFromFile(InputFolder, Path.Combine(InputFolder, "dds"), cFile + ".bmp", aFile + ".bmp", tw);

                    iBmp.Dispose();
                }
            }
            tiBmp.Dispose();
            alBmp.Dispose();
        }

        /// <summary>
        /// Pairs a chunk such as "t1350.bmp" with "at1350.bmp" in InputFolder and overwrites the
        /// chunk with the merged result.
        /// </summary>
        public static void ChunkAddAlpha(string chunkTFile, int chunkW)
        {
            string chunk = chunkTFile.Substring(InputFolder.Length + 1);
            string alpha = "a" + chunk;

            AddAlphaFromFile(InputFolder, InputFolder, chunk, alpha, chunkW);
        }
        /// <summary>
        /// Both files are first rewritten in input as 32-bit ARGB if they are 24-bit, so that both
        /// have four bytes per pixel. Then the alpha file's red channel is copied byte-for-byte
        /// into the chunk's alpha channel. This relies on both bitmaps having the same size, so
        /// that equal offsets address the same pixel.
        /// </summary>
        public static void AddAlphaFromFile(string input, string output, string chunk, string alpha, int chunkW)
        {
            Bitmap cBmp = new Bitmap(Path.Combine(input, chunk));
            Bitmap aBmp = new Bitmap(Path.Combine(input, alpha));

            // GDI+ keeps a file opened through new Bitmap(path) locked, so the source is disposed
            // before the converted copy is saved over it.
            if (cBmp.PixelFormat == PixelFormat.Format24bppRgb)
            {
                Bitmap o = new Bitmap(cBmp.Width, cBmp.Height, PixelFormat.Format32bppArgb);
                using (Graphics G = Graphics.FromImage(o))
                {
                    G.DrawImage(cBmp, new Rectangle(0, 0, cBmp.Width, cBmp.Height));
                }
                cBmp.Dispose();
                o.Save(Path.Combine(input, chunk), ImageFormat.Bmp);
                o.Dispose();
            }

            if (aBmp.PixelFormat == PixelFormat.Format24bppRgb)
            {
                Bitmap o = new Bitmap(aBmp.Width, aBmp.Height, PixelFormat.Format32bppArgb);
                using (Graphics G = Graphics.FromImage(o))
                {
                    G.DrawImage(aBmp, new Rectangle(0, 0, aBmp.Width, aBmp.Height));
                }
                aBmp.Dispose();
                o.Save(Path.Combine(input, alpha), ImageFormat.Bmp);
                o.Dispose();
            }
            cBmp.Dispose();
            aBmp.Dispose();

            // The pixel loop reads the files again as raw bytes so it can work on offsets directly
            // rather than through GDI+.
            byte[] cb = File.ReadAllBytes(Path.Combine(input, chunk));
            byte[] ab = File.ReadAllBytes(Path.Combine(input, alpha));

            // In 32-bit BMP pixel data each pixel is stored as B, G, R, A. Starting 3 bytes past the
            // header therefore visits every alpha byte, and p - 1 is the red byte of the same pixel in
            // the alpha file. The alpha file must be at least as long as the chunk file, or the
            // read runs past its end.
            for (int p = BMP_HEADER_SIZE + 3; p < cb.Length; p += 4)

            {
                cb[p] = ab[p - 1];
            }
            // When output equals input, as in ChunkAddAlpha, the chunk file is replaced with its
            // merged version.
            File.WriteAllBytes(Path.Combine(output, chunk), cb);
        }

        /// <summary>
        /// Returns true only if every pixel has red, green and blue all at 255; any alpha byte is
        /// ignored, and the scan stops at the first other pixel.
        /// </summary>
        public static bool AllWhite(Bitmap bmp1)
        {
            Size s1 = bmp1.Size;
            Imaging.PixelFormat pf1 = bmp1.PixelFormat;

            Rectangle r = new Rectangle(0, 0, s1.Width, s1.Height);

            Imaging.BitmapData bmp1data = bmp1.LockBits(r, Imaging.ImageLockMode.ReadOnly, pf1);
            int bytes = bmp1data.Stride * bmp1data.Height;
            byte[] b1bytes = new byte[bytes];

            Marshal.Copy(bmp1data.Scan0, b1bytes, 0, bytes);

            // Formats other than 24 and 32 bits per pixel fall back to four bytes per pixel.
            int step = 4;

            if (pf1 == Imaging.PixelFormat.Format24bppRgb)
                step = 3;
            else if (pf1 == Imaging.PixelFormat.Format32bppArgb)
                step = 4;


            for (int y = 0; y < s1.Height; y++)
            {
                for (int x = 0; x < s1.Width; x++)
                {
                    // Rows are addressed through Stride because GDI+ pads each row, which matters
                    // for 24-bit widths not divisible by four.
                    int i = y * bmp1data.Stride + x * step;

                    if (b1bytes[i + 2] >= 255 && b1bytes[i + 1] >= 255 && b1bytes[i] >= 255)
                    {
                        // it's OK
                    }
                    else
                    {
                        bmp1.UnlockBits(bmp1data);
                        return false;
                    }
                }
            }
            bmp1.UnlockBits(bmp1data);
            return true;
        }
        /// <summary>
        /// Builds a new 32-bit ARGB bitmap from bmp1's colour and bmp2's brightness as alpha. It
        /// returns null when the sizes differ or either format is not 24- or 32-bit; these checks
        /// come before any bits are locked.
        /// </summary>
        public static Bitmap AddAlpha(Bitmap bmp1, Bitmap bmp2)
        {
            Size s1 = bmp1.Size;
            Size s2 = bmp2.Size;

            // Don't proceed if the images don't have the same size.
            if (s1 != s2)
                return null;

            Imaging.PixelFormat pf1 = bmp1.PixelFormat;
            Imaging.PixelFormat pf2 = bmp2.PixelFormat;

            Imaging.PixelFormat pfout = Imaging.PixelFormat.Format32bppArgb;

            // Work out the parameters used during iteration.
            byte pixel1Size = 4;
            byte pixel2Size = 4;
            byte pixelOutSize = 4;

            if (pf1 == Imaging.PixelFormat.Format24bppRgb)
                pixel1Size = 3;
            else if (pf1 == Imaging.PixelFormat.Format32bppArgb)
                pixel1Size = 4;
            else
                return null;

            if (pf2 == Imaging.PixelFormat.Format24bppRgb)
                pixel2Size = 3;
            else if (pf2 == Imaging.PixelFormat.Format32bppArgb)
                pixel2Size = 4;
            else
                return null;

            Bitmap outimg = new Bitmap(s1.Width, s1.Height, pfout);

            Rectangle r = new Rectangle(0, 0, s1.Width, s1.Height);

            // Lock the bitmap in memory so we can directly manipulate the bytes.
            Imaging.BitmapData bmp1data = bmp1.LockBits(r, Imaging.ImageLockMode.ReadOnly, pf1);
            Imaging.BitmapData bmp2data = bmp2.LockBits(r, Imaging.ImageLockMode.ReadOnly, pf2);
            Imaging.BitmapData outimgdata = outimg.LockBits(r, Imaging.ImageLockMode.ReadWrite, pfout);

            int bytes1 = bmp1data.Stride * bmp1data.Height;
            int bytes2 = bmp2data.Stride * bmp2data.Height;
            int bytesout = outimgdata.Stride * outimgdata.Height;

            // Declare an array to hold the bytes of the bitmap. We'll do the same for the out image.
            byte[] b1bytes = new byte[bytes1];
            byte[] b2bytes = new byte[bytes2];
            byte[] boutbytes = new byte[bytesout];

            // Copy the RGB values into the array.
            Marshal.Copy(bmp1data.Scan0, b1bytes, 0, bytes1);
            Marshal.Copy(bmp2data.Scan0, b2bytes, 0, bytes2);
            Marshal.Copy(outimgdata.Scan0, boutbytes, 0, bytesout);


            // Iterate pixels...
            for (int y = 0; y < s1.Height; y++)
            {
                for (int x = 0; x < s1.Width; x++)
                {
                    int position1 = y * bmp1data.Stride + x * pixel1Size;
                    int position2 = y * bmp2data.Stride + x * pixel2Size;
                    int positionOut = y * outimgdata.Stride + x * pixelOutSize;

                    // Get pixels from the two images.
                    Color pixel1;
                    if (pixel1Size == 4)
                        pixel1 = Color.FromArgb(b1bytes[position1 + 3], b1bytes[position1 + 2], b1bytes[position1 + 1], b1bytes[position1]);
                    else
                        pixel1 = Color.FromArgb(255, b1bytes[position1 + 2], b1bytes[position1 + 1], b1bytes[position1]);
                    Color pixel2;
                    // GetBrightness is the HSL lightness, (max + min) / 2 on a 0–1 scale. Pure red
                    // (255, 0, 0) gives 0.5, and the cast truncates 127.5 to an alpha of 127;
                    // greys map straight to their own value.
                    if (pixel2Size == 4)
                        pixel2 = Color.FromArgb(b2bytes[position2 + 3], b2bytes[position2 + 2], b2bytes[position2 + 1], b2bytes[position2]);
                    else
                        pixel2 = Color.FromArgb(255, b2bytes[position2 + 2], b2bytes[position2 + 1], b2bytes[position2]);

                    // The alpha is the brightness of the second image.
                    byte alphaValue = (byte)(255f * pixel2.GetBrightness());

                    // Set those pixels into the output bitmap...
                    boutbytes[positionOut] = pixel1.B;
                    // Output is written in memory order B, G, R, A, the byte layout of
                    // Format32bppArgb.
                    boutbytes[positionOut + 1] = pixel1.G;
                    boutbytes[positionOut + 2] = pixel1.R;
                    boutbytes[positionOut + 3] = alphaValue;
                }
            }

            // Copy the bytes in the output array back into the bitmap...
            Marshal.Copy(boutbytes, 0, outimgdata.Scan0, boutbytes.Length);

            // Clean-up...
            bmp1.UnlockBits(bmp1data);
            bmp2.UnlockBits(bmp2data);
            outimg.UnlockBits(outimgdata);

            // The caller owns the returned bitmap; bmp1 and bmp2 are unlocked but not disposed.
            return outimg;
        }
    }
}
