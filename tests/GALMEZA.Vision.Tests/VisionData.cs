using GALMEZA.Settings.Manager;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.Services;
using System.Drawing;

namespace GALMEZA.Vision.Tests
{
    /// <summary>
    /// Vision data for tests: a fresh data folder in the settings (2 nests), small drawn images, a process with its images in memory.
    /// </summary>
    internal static class VisionData
    {
        public static PathManagerService NewPathService()
        {
            // The settings are a shared singleton; each call points them at a new unique temp
            // folder so tests never see another test's files.
            SettingsManager.Instance.VisionSettings = new VisionSettings { NestCount = 2, DataBaseDirectory = Path.Combine(Path.GetTempPath(), $"vision-{Guid.NewGuid():N}") };
            return new PathManagerService();
        }

        public static Bitmap Bmp(Color color)
        {
            var bitmap = new Bitmap(8, 6);
            using var graphics = Graphics.FromImage(bitmap);
            graphics.Clear(color);
            return bitmap;
        }

        /// <summary>Writes a small bitmap of the colour as a BMP file (never PNG: libgdiplus's PNG writer is not safe beside other GDI+ work).</summary>
        public static void SaveBmp(Color color, string path)
        {
            using var bitmap = Bmp(color);
            bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Bmp);
        }

        /// <summary>The ARGB colour of a bitmap (then disposed), or of an image file; null for none.</summary>
        public static int? ColorOf(Bitmap bitmap)
        {
            // Disposes the bitmap it is given, and returns null without failing when that bitmap
            // is null.
            using (bitmap)
                return bitmap?.GetPixel(0, 0).ToArgb();
        }

        /// <summary>
        /// The loaded file bitmap is disposed by the overload above once its colour is read.
        /// </summary>
        public static int? ColorOf(string path) => ColorOf(File.Exists(path) ? new Bitmap(path) : null);

        /// <summary>A process named <paramref name="name"/>: red reference, green capture in nest 1, blue in nest 2, step "S" (and a runnable fiducial step).</summary>
        public static Vprocess Process(string name, ProcessType type = ProcessType.ContourBlobCount, bool fiducial = false)
        {
            var process = new Vprocess { Name = name, ProcessMethod = new ProcessMethod { Type = type }, ReferenceBitmap = Bmp(Color.Red) };
            // Nests 1 and 2 match NestCount = 2 set by NewPathService.
            process.CaptureBitmaps[1] = Bmp(Color.Lime);
            process.CaptureBitmaps[2] = Bmp(Color.Blue);
            process.Vsteps.Add(new Vstep { Name = "S", Process = process });
            if (fiducial)
                process.Vsteps.Add(new Vstep { Name = "F", IsFiducial = true, Process = process, SearchZones = { new SearchZone() } });
            return process;
        }
    }
}
