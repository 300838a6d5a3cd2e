using GALMEZA.CommonModels.Interfaces;
using GALMEZA.CommonModels.Services;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.DB;
using System;
using System.IO;
using System.Runtime.Versioning;

namespace GALMEZA.Vision.Services
{
    /// <summary>
    /// Watches the image file of a vision process so its bitmap can be reloaded when it changes on disk.
    ///
    /// - Tracks the current Vprocess + VisionImagePath resolved from a positionable node (Vprocess or Vstep).
    /// - Points the inherited file watcher at that image's directory via SetImageToWatch.
    /// </summary>
    [SupportedOSPlatform("Windows")]
    public class VisionImageWatchService : FileWatchService
    {
        /// <summary>
        /// Only .bmp files raise change events.
        /// </summary>
        public const string ImageFileFilter = "*.bmp";
        protected readonly PathManagerService _pathManagerService;

        public Vprocess? Vprocess { get; private set; }
        public string? VisionImagePath { get; private set; }

        /// <summary>
        /// The directory currently being watched.
        /// </summary>
        public string ImagePath => _fileWatcher.Path;

        public VisionImageWatchService(PathManagerService pathManagerService)
        {
            _pathManagerService = pathManagerService;
            SetFormatFilter(ImageFileFilter);
        }

        /// <summary>
        /// Stops watching and clears the cached process/image-path state.
        /// </summary>
        public override void DisableBitmapWatch()
        {
            base.DisableBitmapWatch();
            Vprocess = null;
            VisionImagePath = null;
        }

        /// <summary>
        /// Wires the file watcher to the image path the current Vprocess should observe.
        /// Passing a Vstep is also valid — we unwrap to its parent process. Watching stays off when:
        /// - the node is null
        /// - no parent process is resolved
        /// - the image is live, or its source path is set explicitly
        /// - the target directory does not exist
        /// </summary>
        public void SetImageToWatch(ITreePositionable? node, ProcessImageType imageType, int selectedNest)
        {
            // Watching is turned off and the cached state cleared first, so every early return
            // leaves the service idle with Vprocess and VisionImagePath null.
            DisableBitmapWatch();
            if (node == null) return;

            var process = ExtractVprocessFromNode(node);
            if (process == null) return;

            // Skip watching live images and images whose source path is set explicitly.
            if (imageType == ProcessImageType.Live) return;
            // Captured images have an explicit path per nest, so the check uses selectedNest. The
            // reference image check does not.
            if (imageType == ProcessImageType.Captured && process.HasExplicitCapturePath(selectedNest)) return;
            if (imageType == ProcessImageType.Reference && process.HasExplicitReferencePath) return;

            var imagePath = _pathManagerService.Manager.GetImagePath(process, imageType, true, selectedNest, false);
            if (imagePath == null) return;
            var fileInfo = new FileInfo(imagePath);
            // DirectoryName is null for a root path; Directory.Exists then returns false and no
            // watch starts.
            var directory = fileInfo.DirectoryName;
            if (!Directory.Exists(directory)) return;

            // These are set only once watching starts, so IsValidFile matches nothing while the
            // service is idle.
            Vprocess = process;
            VisionImagePath = imagePath;
            EnableBitmapWatch(directory);
        }

        private static Vprocess? ExtractVprocessFromNode(ITreePositionable node)
        {
            if (node == null) return null;
            if (node is Vprocess process) return process;
            // A step whose Process is null resolves to no process.
            if (node is Vstep step) return step.Process;
            return null;
        }

        #region IWatchService Overrides
        /// <summary>
        /// Only react to the specific image bound to the active vision process — avoids spurious
        /// bitmap reloads when sibling images in the same folder change.
        /// </summary>
        public override bool IsValidFile(string fileChangedPath)
        {
            // The comparison ignores case but does no path normalisation. A relative path or
            // different separators will not match the stored path.
            return string.Equals(VisionImagePath, fileChangedPath, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
