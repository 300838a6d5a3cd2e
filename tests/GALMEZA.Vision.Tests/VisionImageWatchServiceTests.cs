/*
 * Checks VisionImageWatchService, which raises FileChanged when the image file chosen for a
 * process or step is written. Each test builds a fresh path service and registers a process "P"
 * with it, so that the process's image paths resolve inside a new folder. Live images, colour
 * bitmaps and explicit capture or reference paths get no watched path at all.
 */
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.Services;
using System.Collections.Concurrent;
using System.Drawing;
using Xunit;
using static GALMEZA.Vision.Tests.VisionData;

namespace GALMEZA.Vision.Tests
{
    /// <summary>
    /// NewPathService replaces the global vision settings, so these tests share the "Settings"
    /// collection, and xUnit runs such tests one at a time instead of in parallel.
    /// </summary>
    [Collection("Settings")]
    public class VisionImageWatchServiceTests
    {
        private static (PathManagerService, Vprocess) RegisteredProcess()
        {
            var paths = NewPathService();
            var process = Process("P");
            paths.Manager.RegisterNode(process);
            return (paths, process);
        }

        [Fact]
        public void WritingTheWatchedCaptureOfAStep_RaisesTheChange_AndASiblingFileDoesNot()
        {
            var (paths, process) = RegisteredProcess();
            using var watch = new VisionImageWatchService(paths);
            // FileChanged may be raised off the test thread, so paths are queued in a blocking
            // collection and taken with a 5 second timeout.
            var changed = new BlockingCollection<string>();
            watch.FileChanged += (_, path) => changed.Add(path);

            watch.SetImageToWatch(process.Vsteps[0], ProcessImageType.Capture, 2);
            var capture = paths.Manager.GetImagePath(process, ProcessImageType.Capture, false, 2);
            // The sibling file is written first in the same folder. Because the first change taken
            // must be the capture path, the sibling write raised nothing.
            SaveBmp(Color.Black, Path.Combine(Path.GetDirectoryName(capture), "Sibling.bmp"));
            SaveBmp(Color.Black, capture);

            Assert.True(changed.TryTake(out var first, TimeSpan.FromSeconds(5)));
            Assert.Equal(capture, first);
        }

        [Fact]
        public void LiveImagesExplicitPathsAndImagesWithNoFile_AreNotWatched()
        {
            var (paths, process) = RegisteredProcess();
            using var watch = new VisionImageWatchService(paths);

            watch.SetImageToWatch(process, ProcessImageType.Live, 1);
            Assert.Null(watch.VisionImagePath);
            watch.SetImageToWatch(process, ProcessImageType.ColorBitmap, 1);
            Assert.Null(watch.VisionImagePath);
            // Once the process has an explicit capture path, and later an explicit reference path,
            // those image types are no longer watched.
            process.ExplicitCapturePaths.Add(Path.Combine(paths.Manager.GetBaseDirectory(), "explicit.bmp"));
            watch.SetImageToWatch(process, ProcessImageType.Capture, 1);
            Assert.Null(watch.VisionImagePath);
            process.ExplicitReferencePath = process.ExplicitCapturePaths[0];
            watch.SetImageToWatch(process, ProcessImageType.Reference, 1);
            Assert.Null(watch.VisionImagePath);
        }
    }
}
