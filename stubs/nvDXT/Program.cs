// Stand-in for NVIDIA's nvDXT, a Windows-only DDS converter that can't be had here. It takes the
// arguments that Waterizer.RunNvdxt passes (-file "<folder>/t*.bmp" -outdir "<folder>"; the other
// switches are accepted and ignored) and hands each BMP to nvcompress -bc2 (Debian's libnvtt-bin),
// which writes <outdir>/<name>.dds as DXT3 with the full mip chain. nvcompress reads no BMP, so the
// BMP's own pixel rows go to it as a TGA, keeping the alpha byte of 32-bit BMPs.
using System;
using System.Diagnostics;
using System.IO;

namespace NvdxtStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            string mask = null, outdir = null;
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "-file") mask = args[i + 1];
                if (args[i] == "-outdir") outdir = args[i + 1];
            }
            if (mask == null || outdir == null)
            {
                Console.Error.WriteLine("usage: nvDXT -file <folder>/<mask>.bmp -outdir <folder>");
                return 1;
            }

            int failed = 0;
            foreach (string bmp in Directory.GetFiles(Path.GetDirectoryName(mask), Path.GetFileName(mask)))
            {
                string tga = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".tga");
                string dds = Path.Combine(outdir, Path.GetFileNameWithoutExtension(bmp) + ".dds");
                bool alpha = BmpToTga(bmp, tga);
                ProcessStartInfo nvcompress = new ProcessStartInfo("nvcompress", (alpha ? "-alpha " : "") + "-bc2 \"" + tga + "\" \"" + dds + "\"");
                nvcompress.UseShellExecute = false;
                using (Process p = Process.Start(nvcompress))
                {
                    p.WaitForExit();
                    if (p.ExitCode != 0) failed++;
                }
                File.Delete(tga);
                Console.WriteLine(bmp + " -> " + dds);
            }
            return failed == 0 ? 0 : 2;
        }

        /// <summary>
        /// Writes the BMP's pixel rows, without their padding, as an uncompressed TGA. Both store
        /// BGR or BGRA, bottom-up unless the height is negative. Returns whether it has alpha.
        /// </summary>
        static bool BmpToTga(string bmpFile, string tgaFile)
        {
            byte[] b = File.ReadAllBytes(bmpFile);
            int offset = BitConverter.ToInt32(b, 10);
            int width = BitConverter.ToInt32(b, 18);
            int height = BitConverter.ToInt32(b, 22);
            int bpp = BitConverter.ToInt16(b, 28);
            int rowBytes = width * bpp / 8;
            int stride = (rowBytes + 3) & ~3;
            int rows = Math.Abs(height);

            byte[] header = new byte[18];
            header[2] = 2; // uncompressed true colour
            BitConverter.GetBytes((short)width).CopyTo(header, 12);
            BitConverter.GetBytes((short)rows).CopyTo(header, 14);
            header[16] = (byte)bpp;
            header[17] = (byte)((bpp == 32 ? 8 : 0) | (height < 0 ? 0x20 : 0));

            using (FileStream tga = File.Create(tgaFile))
            {
                tga.Write(header, 0, header.Length);
                for (int r = 0; r < rows; r++)
                    tga.Write(b, offset + r * stride, rowBytes);
            }
            return bpp == 32;
        }
    }
}
