/*
 * Tests for the manager that stores process images on disk per nest. Each test builds a fresh path
 * service, registers processes made by the VisionData helpers and reads back images, directories
 * or bitmap sets. The colour at pixel (0, 0) shows which image was read: the assertions expect red
 * for the reference, lime for the nest 1 capture and blue for the nest 2 capture. Registering with
 * the temporal flag writes into a second directory tree, so several tests check the final tree and
 * the temporal tree.
 */
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.DB;
using System.Drawing;
using Xunit;
using static GALMEZA.Vision.Tests.VisionData;

namespace GALMEZA.Vision.Tests
{
    /// <summary>
    /// xUnit runs the classes in the Settings collection one after another, so they do not overlap
    /// while using shared settings.
    /// </summary>
    [Collection("Settings")]
    public class PathManagerTests
    {
        /// <summary>
        /// These are ARGB integers compared with GetPixel(...).ToArgb(). Comparing Color values
        /// directly would fail, because a named colour such as Color.Red is not equal to the
        /// unnamed colour that GetPixel returns.
        /// </summary>
        private static readonly int Red = Color.Red.ToArgb(), Lime = Color.Lime.ToArgb(), Blue = Color.Blue.ToArgb(), Yellow = Color.Yellow.ToArgb();

        /// <summary>
        /// This is the smallest category set SaveChangesAsync accepts: the nodes to write and the
        /// nodes to remove.
        /// </summary>
        private record Changes(IEnumerable<ITreeGroupable> RegisteredNodes, IEnumerable<ITreeGroupable> UnregisteredNodes) : ITreeGroupableCategorySet;

        [Fact]
        public void PathManagerService_SavesAProcess_AndGivesItsStepTheReferenceAndCaptureOfTheNest()
        {
            var manager = NewPathService().Manager;
            var process = Process("P", ProcessType.TemplateMatch);
            manager.RegisterNode(process);

            // A template match step in process mode gets both images for nest 2: the red reference
            // and the blue nest 2 capture.
            using var set = manager.GetBitmapSet(process.Vsteps[0], ProcessImageType.Capture, 2, true);
            Assert.Equal(Red, set.Reference.GetPixel(0, 0).ToArgb());
            Assert.Equal(Blue, set.Capture.GetPixel(0, 0).ToArgb());
        }

        [Fact]
        public void RegisterNode_SavesImagesPerNest_WhereTheLastCaptureAndReferenceAreRead()
        {
            var manager = NewPathService().Manager;
            var process = Process("P");
            manager.RegisterNode(process);

            Assert.Equal(Red, ColorOf(manager.GetImagePath(process, ProcessImageType.Reference, false)));
            Assert.Equal(Blue, ColorOf(manager.GetImagePath(process.Vsteps[0], ProcessImageType.Capture, false, 2)));
            Assert.Equal(Red, ColorOf(manager.GetNewReferenceBitmap(process)));
            // Nest 3 was never written, so asking for its last capture is expected to give null
            // rather than throw.
            Assert.Equal(Lime, ColorOf(manager.GetNewLastCaptureBitmap(process, 1)));
            Assert.Null(manager.GetNewLastCaptureBitmap(process, 3));
            // Registering without the temporal flag must not create the temporal directory.
            Assert.False(Directory.Exists(manager.GetTreeGroupableDirectory(process, true)));

            // The final directory, the temporal directory and two history paths must be four
            // distinct directories, all under the base directory.
            var directories = new[] { manager.GetTreeGroupableDirectory(process), manager.GetTreeGroupableDirectory(process, true),
                manager.GetProcessHistoryPath("M", "P", 1), manager.GetProcessHistoryPath("M", "P", 2) };
            Assert.Equal(4, directories.Distinct().Count());
            Assert.All(directories, d => Assert.StartsWith(manager.GetBaseDirectory(), d));
        }

        /// <summary>
        /// The columns are process type, fiducial step, image type, process mode, whether a
        /// reference is expected and whether a lime capture is expected. A template match step
        /// loads the reference only in process mode. A contour blob count step loads it when the
        /// step is a fiducial or when the reference image itself is requested, and in that last
        /// case no capture is loaded.
        /// </summary>
        [Theory]
        [InlineData(ProcessType.ContourBlobCount, false, ProcessImageType.Capture, true, false, true)]
        [InlineData(ProcessType.ContourBlobCount, true, ProcessImageType.Capture, false, true, true)]
        [InlineData(ProcessType.TemplateMatch, false, ProcessImageType.Capture, true, true, true)]
        [InlineData(ProcessType.TemplateMatch, false, ProcessImageType.Capture, false, false, true)]
        [InlineData(ProcessType.ContourBlobCount, false, ProcessImageType.Reference, false, true, false)]
        public void GetBitmapSet_LoadsTheReferenceWhereTheRunOrItsFiducialNeedsIt(ProcessType type, bool fiducial, ProcessImageType imageType, bool inProcessMode, bool reference, bool capture)
        {
            var manager = NewPathService().Manager;
            var process = Process("P", type, fiducial);
            manager.RegisterNode(process);

            using var set = manager.GetBitmapSet(process.Vsteps[0], imageType, 1, inProcessMode);
            Assert.Equal(reference, set.Reference != null);
            // When no capture is loaded the null-conditional gives null, so the int? comparison
            // covers both expected outcomes.
            Assert.Equal(capture ? Lime : null, set.Capture?.GetPixel(0, 0).ToArgb());
        }

        [Fact]
        public void GetBitmapSet_HonoursExplicitPaths_AndTakesACopyOfAPassedCapture()
        {
            var manager = NewPathService().Manager;
            var process = Process("P", ProcessType.TemplateMatch);
            manager.RegisterNode(process);
            var explicitCapture = Path.Combine(manager.GetBaseDirectory(), "explicit.bmp");
            SaveBmp(Color.Yellow, explicitCapture);
            // The explicit capture is a yellow file, and the explicit reference points at a file
            // that is never written.
            process.ExplicitCapturePaths.Add(explicitCapture);
            process.ExplicitReferencePath = Path.Combine(manager.GetBaseDirectory(), "missing.bmp");

            // The fourth argument decides whether explicit paths take precedence; with false the
            // registered nest 1 path comes back instead.
            Assert.Equal(explicitCapture, manager.GetImagePath(process, ProcessImageType.Capture, true, 1));
            Assert.NotEqual(explicitCapture, manager.GetImagePath(process, ProcessImageType.Capture, false, 1));
            using (var set = manager.GetBitmapSet(process, ProcessImageType.Capture, 1, true))
            {
                // The missing explicit reference gives no reference at all; it does not fall back
                // to the registered red one.
                Assert.Null(set.Reference);
                Assert.Equal(Yellow, set.Capture.GetPixel(0, 0).ToArgb());
            }

            using var camera = Bmp(Color.Blue);
            // The set is built from a caller-owned camera bitmap and disposed at once; the bitmap
            // must stay readable, which requires the set to have worked on a copy.
            manager.GetBitmapSet(process, ProcessImageType.Capture, 1, true, camera).Dispose();
            Assert.Equal(Blue, camera.GetPixel(0, 0).ToArgb());
        }

        [Fact]
        public void RenameNode_AndRenameNodes_MoveFinalAndTemporalDirectories_EvenWhenNamesSwap()
        {
            var manager = NewPathService().Manager;
            var a = Process("A");
            var b = Process("B");
            // B's reference is blue so that A's red reference and B's reference can be told apart
            // after the renames.
            b.ReferenceBitmap = Bmp(Color.Blue);
            foreach (var temporal in new[] { false, true })
            {
                manager.RegisterNode(a, temporal);
                manager.RegisterNode(b, temporal);
            }

            a.Name = "C";
            manager.RenameNode(new RenamedModel<ITreeGroupable>(a, "A"));
            // After A is renamed to C, no temporal directory named A may remain.
            Assert.False(Directory.Exists(Path.Combine(manager.GetCategoryDirectory(NodeCategory.Process, true), "A")));
            // A goes from C to B while B goes from B to C. RenameNodes must move both without one
            // directory overwriting the other.
            a.Name = "B";
            b.Name = "C";
            manager.RenameNodes(new[] { new RenamedModel<ITreeGroupable>(a, "C"), new RenamedModel<ITreeGroupable>(b, "B") });

            // A, now named B, keeps its red reference in the temporal tree, and B, now named C,
            // keeps its blue one.
            Assert.Equal(Red, ColorOf(manager.GetImagePath(a, ProcessImageType.Reference, false, null, true)));
            Assert.Equal(Blue, ColorOf(manager.GetNewReferenceBitmap(b)));
            // Only two process directories remain in the final tree after the swap.
            Assert.Equal(2, Directory.GetDirectories(manager.GetCategoryDirectory(NodeCategory.Process)).Length);
        }

        [Fact]
        public async Task SaveChanges_WritesRegisteredNodesToFinalAndTemporalPaths_AndUnregisteredNodesGo()
        {
            var manager = NewPathService().Manager;
            var old = Process("Old");
            manager.RegisterNode(old);
            manager.RegisterNode(old, true);
            var added = Process("New");

            // New is registered and Old is unregistered in one call; the boolean also writes the
            // temporal paths.
            Assert.True(await manager.SaveChangesAsync(new Changes(new[] { added }, new[] { old }), true));

            Assert.Equal(Blue, ColorOf(manager.GetImagePath(added, ProcessImageType.Capture, false, 2)));
            Assert.Equal(Blue, ColorOf(manager.GetImagePath(added, ProcessImageType.Capture, false, 2, true)));
            // Across every category directory of both trees, New is the only node directory left.
            Assert.Equal(new[] { "New" }, manager.GetAllCategoryDirectories().Concat(manager.GetAllCategoryTemporalDirectories())
                .SelectMany(Directory.GetDirectories).Select(Path.GetFileName).Distinct());
        }

        [Fact]
        public void UpdatePathsOnReference_WritesTheExplicitReferenceIntoEveryDirectoryOfTheProcess()
        {
            var manager = NewPathService().Manager;
            var process = Process("P");
            manager.RegisterNode(process);
            manager.RegisterNode(process, true);
            // With ReferenceBitmap cleared, the yellow explicit file is the only source for the
            // reference.
            process.ReferenceBitmap = null;
            process.ExplicitReferencePath = Path.Combine(manager.GetBaseDirectory(), "explicit.bmp");
            SaveBmp(Color.Yellow, process.ExplicitReferencePath);

            manager.UpdatePathsOnReference(process);

            // The explicit reference must land in the final tree and in the temporal tree.
            Assert.Equal(Yellow, ColorOf(manager.GetNewReferenceBitmap(process)));
            Assert.Equal(Yellow, ColorOf(manager.GetImagePath(process, ProcessImageType.Reference, false, null, true)));
        }
    }
}
