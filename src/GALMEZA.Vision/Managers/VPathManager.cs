using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Settings.Manager;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.Interfaces.Managers;
using GALMEZA.Vision.Utilities;
using System.Drawing;
using System.Drawing.Imaging;

namespace GALMEZA.Vision.Managers
{
    /// <summary>
    /// Vision data on disk, under the settings' data base directory:
    /// <c>&lt;base&gt;/&lt;Category&gt;/&lt;Node&gt;/Reference.bmp</c> and <c>&lt;base&gt;/&lt;Category&gt;/&lt;Node&gt;/Nest&lt;n&gt;/Capture.bmp</c> (nests from 1),
    /// the same under <c>&lt;base&gt;/Temp</c> for temporal paths, and <c>&lt;base&gt;/History/&lt;Model&gt;/&lt;Process&gt;/Nest&lt;n&gt;</c>.
    /// </summary>
    public class VPathManager : IVPathManager
    {
        public const string TemporalDirectoryName = "Temp";
        public const string HistoryDirectoryName = "History";
        public const string ReferenceFileName = "Reference.bmp";
        public const string CaptureFileName = "Capture.bmp";

        /// <summary>
        /// The two values of useTemporalPath, so loops over it handle the final directory before
        /// the temporal one.
        /// </summary>
        private static readonly bool[] FinalAndTemporal = { false, true };

        private readonly string _baseDirectory;
        private readonly int _nestCount;

        public VPathManager(VisionSettings settings)
        {
            // Made absolute once, so every derived path is absolute and independent of later
            // changes to the working directory.
            _baseDirectory = Path.GetFullPath(settings.DataBaseDirectory);
            // Without a configured nest count a single nest is assumed.
            _nestCount = settings.NestCount ?? 1;
        }

        public IEnumerable<string> GetAllCategoryDirectories() => Enum.GetValues<NodeCategory>().Select(c => GetCategoryDirectory(c));

        public IEnumerable<string> GetAllCategoryTemporalDirectories() => Enum.GetValues<NodeCategory>().Select(c => GetCategoryDirectory(c, true));

        public string GetBaseDirectory() => _baseDirectory;

        public string GetCategoryDirectory(NodeCategory category, bool useTemporalPath = false)
            => useTemporalPath ? Path.Combine(_baseDirectory, TemporalDirectoryName, category.ToString()) : Path.Combine(_baseDirectory, category.ToString());

        public string GetTreeGroupableDirectory(INodePathModel nodePath, bool useTemporalPath = false)
            => NodeDirectory(nodePath, nodePath.Category, useTemporalPath);

        public string GetProcessHistoryPath(string modelName, string processName, int nest)
            => Path.Combine(_baseDirectory, HistoryDirectoryName, modelName, processName, NestDirectoryName(nest));

        /// <summary>
        /// Without a nest, nest 1 is used.
        /// </summary>
        public string? GetImagePath(Vprocess selectedProcess, ProcessImageType imageType, bool allowExplicitPath, int? nest = null, bool useTemporalPath = false)
            => GetImagePath(selectedProcess, selectedProcess.Category, imageType, allowExplicitPath, nest ?? 1, useTemporalPath);

        public string? GetImagePath(Vstep selectedStep, ProcessImageType imageType, bool allowExplicitPath, int? nest = null, bool useTemporalPath = false)
            => GetImagePath(selectedStep.Process, imageType, allowExplicitPath, nest, useTemporalPath);

        public ProcessBitmapSet GetBitmapSet(Vprocess selectedProcess, ProcessImageType mainImageType, int nest, bool inProcessMode, Bitmap? capture = null)
            => GetBitmapSet(selectedProcess, selectedProcess.ProcessMethod.Type, mainImageType, nest, inProcessMode, capture);

        public ProcessBitmapSet GetBitmapSet(Vstep selectedStep, ProcessImageType mainImageType, int nest, bool inProcessMode, Bitmap? capture = null)
        {
            // A fiducial step is served with the images of a fiducial identification, not of its
            // process type.
            var processType = selectedStep.IsFiducial ? ProcessType.FiducialIdentification : selectedStep.Process.ProcessMethod.Type;
            return GetBitmapSet(selectedStep.Process, processType, mainImageType, nest, inProcessMode, capture);
        }

        public Bitmap? GetNewLastCaptureBitmap(Vprocess selectedProcess, int nest)
            => LoadBitmap(GetImagePath(selectedProcess, ProcessImageType.Capture, false, nest));

        public Bitmap? GetNewReferenceBitmap(Vprocess selectedProcess)
            => LoadBitmap(GetImagePath(selectedProcess, ProcessImageType.Reference, false));

        /// <summary>
        /// Creates the node directory (in the node's category) and, for a process, saves its in-memory reference and the
        /// captures of every nest into it.
        /// </summary>
        public void RegisterNode(ITreeGroupable node, bool useTemporalPath = false, bool throwExOnImageSaveError = true)
            => Register(node, useTemporalPath, throwExOnImageSaveError);

        public void RenameNode(RenamedModel<ITreeGroupable> renameModel) => RenameNodes(new[] { renameModel });

        /// <summary>
        /// Moves the final and temporal directories of each node from its old name to its new one; through a
        /// provisional name first, so that nodes may swap names.
        /// </summary>
        public void RenameNodes(IEnumerable<RenamedModel<ITreeGroupable>> renameModels)
        {
            // From comes from the rename model and To from the node. Pairs with equal paths or
            // without an existing source directory are dropped, so a node only renamed in memory
            // causes no move.
            var moves = renameModels
                .SelectMany(m => FinalAndTemporal.Select(t => (From: GetTreeGroupableDirectory(m, t), To: GetTreeGroupableDirectory(m.Node, t))))
                .Where(m => m.From != m.To && Directory.Exists(m.From))
                .Select(m => (Provisional: $"{m.From}.{Guid.NewGuid():N}", m.From, m.To))
                .ToList();
            // Every directory is moved aside before any reaches its new name, so nodes that swap
            // names do not collide. Directory.Move throws if a target still exists, and moves
            // already done stay done.
            moves.ForEach(m => Directory.Move(m.From, m.Provisional));
            moves.ForEach(m => Directory.Move(m.Provisional, m.To));
        }

        /// <summary>
        /// Deletes the directories of the unregistered nodes and registers the others in both the final and the temporal paths.
        /// </summary>
        public bool SaveChanges(ITreeGroupableCategorySet treeNodeSet, bool throwExOnImageSaveError)
        {
            // Deleting first means a registered node that reuses the name of an unregistered one
            // keeps its freshly saved directory.
            foreach (var node in treeNodeSet.UnregisteredNodes)
                UnregisterNode(node);

            var saved = true;
            foreach (var node in treeNodeSet.RegisteredNodes)
                foreach (var temporal in FinalAndTemporal)
                    saved &= Register(node, temporal, throwExOnImageSaveError);
            return saved;
        }

        public Task<bool> SaveChangesAsync(ITreeGroupableCategorySet treeNodeSet, bool throwExOnImageSaveError)
            => Task.Run(() => SaveChanges(treeNodeSet, throwExOnImageSaveError));

        /// <summary>
        /// Saves the process reference and the capture of the nest into the process directory of the category; without a
        /// capture of the nest the reference is saved as its capture when <paramref name="considerRefImgAsAuxCapture"/>.
        /// </summary>
        public void SaveImageInNodeDirectory(Vprocess node, NodeCategory category, int nest, bool considerRefImgAsAuxCapture, bool useTemporalPath)
        {
            // The nest directory is created even when no capture is saved into it.
            Directory.CreateDirectory(Path.Combine(NodeDirectory(node, category, useTemporalPath), NestDirectoryName(nest)));
            // The reference path does not depend on the nest, so each call for another nest writes
            // the same file.
            node.ReferenceBitmap?.Save(GetImagePath(node, category, ProcessImageType.Reference, false, nest, useTemporalPath), ImageFormat.Bmp);

            // A nest missing from CaptureBitmaps gives null, and falls back to the reference only
            // when allowed.
            var capture = node.CaptureBitmaps.GetValueOrDefault(nest) ?? (considerRefImgAsAuxCapture ? node.ReferenceBitmap : null);
            capture?.Save(GetImagePath(node, category, ProcessImageType.Capture, false, nest, useTemporalPath), ImageFormat.Bmp);
        }

        /// <summary>
        /// Deletes the final and temporal directories of the node with all their files.
        /// </summary>
        public void UnregisterNode(ITreeGroupable node, bool forceFileDeletion = true)
        {
            // Only directories that exist are handled, final before temporal.
            foreach (var directory in FinalAndTemporal.Select(t => GetTreeGroupableDirectory(node, t)).Where(Directory.Exists))
            {
                if (forceFileDeletion)
                {
                    // Directory.Delete fails on read-only files, so attributes are reset first.
                    foreach (var file in Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories))
                        File.SetAttributes(file, FileAttributes.Normal);
                }
                Directory.Delete(directory, true);
            }
        }

        /// <summary>
        /// Writes the reference of the process (its in-memory reference, else the file at its explicit reference path)
        /// as the reference image of every existing directory of the process, final and temporal.
        /// </summary>
        public void UpdatePathsOnReference(Vprocess processWithReference)
        {
            // The in-memory reference is copied because the using disposes this bitmap, which must
            // not dispose the one of the process.
            using var reference = processWithReference.ReferenceBitmap is { } inMemory ? new Bitmap(inMemory) : LoadBitmap(processWithReference.ExplicitReferencePath);
            if (reference is null)
                return;

            // Directories that do not exist are not created here. The explicit path is not
            // allowed, so the layout's reference file is written, not the explicit one.
            foreach (var temporal in FinalAndTemporal.Where(t => Directory.Exists(GetTreeGroupableDirectory(processWithReference, t))))
                reference.Save(GetImagePath(processWithReference, ProcessImageType.Reference, false, null, temporal), ImageFormat.Bmp);
        }

        /// <summary>
        /// For example nest 3 gives "Nest3".
        /// </summary>
        private static string NestDirectoryName(int nest) => $"Nest{nest}";

        private string NodeDirectory(INodePathModel node, NodeCategory category, bool useTemporalPath)
            => Path.Combine(GetCategoryDirectory(category, useTemporalPath), node.Name);

        /// <summary>The explicit path where allowed and set, else the layout's path; null for an image type that is not on disk.</summary>
        private string? GetImagePath(Vprocess process, NodeCategory category, ProcessImageType imageType, bool allowExplicitPath, int nest, bool useTemporalPath)
        {
            var directory = NodeDirectory(process, category, useTemporalPath);
            // The explicit-path cases must stay before the plain ones of the same image type, or
            // they would never match.
            return imageType switch
            {
                ProcessImageType.Reference when allowExplicitPath && process.HasExplicitReferencePath => process.ExplicitReferencePath,
                ProcessImageType.Reference => Path.Combine(directory, ReferenceFileName),
                ProcessImageType.Capture when allowExplicitPath && process.HasExplicitCapturePath(nest) => process.GetExplicitCapturePath(nest),
                ProcessImageType.Capture => Path.Combine(directory, NestDirectoryName(nest), CaptureFileName),
                _ => null
            };
        }

        /// <summary>
        /// The capture (a copy of <paramref name="capture"/> if given) unless only the reference is shown, and the reference
        /// where the process type needs it or where a fiducial step will run first.
        /// </summary>
        private ProcessBitmapSet GetBitmapSet(Vprocess process, ProcessType processType, ProcessImageType mainImageType, int nest, bool inProcessMode, Bitmap capture)
        {
            // A runnable fiducial step needs the reference whatever the process type.
            var needsReference = VProcessTypeUtilities.NeedsReferenceImage(processType, mainImageType, inProcessMode) || process.HasRunnableFiducialStep();
            var reference = needsReference ? LoadBitmap(GetImagePath(process, ProcessImageType.Reference, true)) : null;
            // A given capture is copied, so the caller keeps ownership of its own bitmap.
            var captureBitmap = !VProcessTypeUtilities.NeedsCaptureImage(mainImageType) ? null
                : capture is null ? LoadBitmap(GetImagePath(process, ProcessImageType.Capture, true, nest)) : new Bitmap(capture);
            return new ProcessBitmapSet(reference, captureBitmap);
        }

        private bool Register(ITreeGroupable node, bool useTemporalPath, bool throwExOnImageSaveError)
        {
            // Creation is outside the try, so a failure here always propagates.
            Directory.CreateDirectory(GetTreeGroupableDirectory(node, useTemporalPath));
            if (node is not Vprocess process)
                return true;

            // DefaultIfEmpty gives 0 when there are no captures. With a nest count of 2 and
            // captures in nests 1 and 4, nests 1 to 4 are saved.
            var nestCount = Math.Max(_nestCount, process.CaptureBitmaps.Keys.DefaultIfEmpty().Max());
            try
            {
                for (var nest = 1; nest <= nestCount; nest++)
                    SaveImageInNodeDirectory(process, process.Category, nest, false, useTemporalPath);
                return true;
            }
            catch (Exception ex) when (!throwExOnImageSaveError)
            {
                // Reached only when throwExOnImageSaveError is false; otherwise the exception
                // propagates unlogged.
                Serilog.Log.Error(ex, "Could not save the images of process {Process}", process.Name);
                return false;
            }
        }

        /// <summary>An independent copy of the image file, which stays free to be overwritten; null if there is no file.</summary>
        private static Bitmap LoadBitmap(string path)
            => File.Exists(path) ? new Bitmap(new MemoryStream(File.ReadAllBytes(path))) : null;
    }
}
