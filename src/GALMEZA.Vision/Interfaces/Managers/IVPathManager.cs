using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.DB;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

namespace GALMEZA.Vision.Interfaces.Managers
{
    /// <summary>
    /// Path methods mostly take useTemporalPath defaulting to false, so omitting it always targets
    /// the regular category directories rather than the temporal ones. The Vprocess and Vstep
    /// overloads of GetBitmapSet and GetImagePath take matching parameters, so a change to one
    /// overload's signature needs the same change on the other. GetImagePath takes a nullable nest
    /// while GetBitmapSet requires one, and it returns null for a missing image, so callers must
    /// handle that case. The two bitmap loaders also return nullable Bitmaps, and Bitmap is
    /// IDisposable. RegisterNode throws on image save errors unless told otherwise, whereas
    /// SaveChanges and SaveChangesAsync make the caller choose explicitly and report the overall
    /// outcome as a bool. UnregisterNode forces per-file deletion unless forceFileDeletion is
    /// passed as false.
    /// </summary>
    public interface IVPathManager
    {
        #region Methods

        /// <summary>
        /// Returns the enumerable of directory paths of all available <see cref="NodeCategory"/>'s.
        /// </summary>
        /// <returns>An enumerable of paths.</returns>
        IEnumerable<string> GetAllCategoryDirectories();

        /// <summary>
        /// Returns the enumerable of temporal path of all available <see cref="NodeCategory"/>'s.
        /// </summary>
        /// <returns>An enumerable of paths.</returns>
        IEnumerable<string> GetAllCategoryTemporalDirectories();

        /// <summary>
        /// Returns the vision base directory. e.g. ./Data.
        /// </summary>
        /// <returns>The path to the base directory.</returns>
        string GetBaseDirectory();

        /// <summary>
        /// Get required images for a process associated to the respective node directory.
        /// </summary>
        /// <param name="selectedProcess"> The selected process used to generate the <see cref="ProcessBitmapSet"/>.</param>
        /// <param name="mainImageType"> The image set to be set as the main image.</param>
        /// <param name="nest"> The nest where the images are located.</param>
        /// <param name="inProcessMode"> Indicates if the set is going to be used within process creation.</param>
        /// <param name="capture"> An auxiliar capture if any.</param>
        /// <returns> The <see cref="ProcessBitmapSet"/> bitmap set including the needed images.</returns>
        ProcessBitmapSet GetBitmapSet(Vprocess selectedProcess, ProcessImageType mainImageType, int nest, bool inProcessMode, Bitmap? capture = null);

        /// <summary>
        /// Get required images for a step associated to the respective node directory.
        /// </summary>
        /// <param name="selectedStep">The selected step used to generate the <see cref="ProcessBitmapSet"/>.</param>
        /// <param name="mainImageType">The image set to be set as the main image.</param>
        /// <param name="nest"> The nest where the images are located.</param>
        /// <param name="inProcessMode">Indicates if the set is going to be used within process creation.</param>
        /// <param name="capture">An auxiliar capture if any.</param>
        /// <returns>The <see cref="ProcessBitmapSet"/> bitmap set including the needed images.</returns>
        ProcessBitmapSet GetBitmapSet(Vstep selectedStep, ProcessImageType mainImageType, int nest, bool inProcessMode, Bitmap? capture = null);

        /// <summary>
        /// Returns the path directory to a specified <see cref="NodeCategory"/>.
        /// The path depends on the category provided and if the request is for a defines node directory.
        /// </summary>
        /// <param name="category">The node category.</param>
        /// <param name="useTemporalPath">Indicates if the path is temporal</param>
        /// <returns>The path to the category directory specified.</returns>
        string GetCategoryDirectory(NodeCategory category, bool useTemporalPath = false);

        /// <summary>
        /// Get a path to an specific image type into a process directory.
        /// </summary>
        /// <param name="selectedProcess">The selected process.</param>
        /// <param name="imageType">The image type to get the path from.</param>
        /// <param name="allowExplicitPath">Indicates if ignore temporal paths for extensions.</param>
        /// <param name="nest">The nest of the path if any.</param>
        /// <param name="useTemporalPath">Indicates if the path is temporal.</param>
        /// <returns>The path to the image. NULL if its not found.</returns>
        string? GetImagePath(Vprocess selectedProcess, ProcessImageType imageType, bool allowExplicitPath, int? nest = null, bool useTemporalPath = false);

        /// <summary>
        /// Get a path to an specific image type into a step directory.
        /// </summary>
        /// <param name="selectedStep">The selected step.</param>
        /// <param name="imageType">The image type to get the path from.</param>
        /// <param name="allowExplicitPath">Indicates if ignore temporal paths for extensions.</param>
        /// <param name="nest">The nest of the path if any.</param>
        /// <param name="useTemporalPath">Indicates if the path is temporal.</param>
        /// <returns>The path to the image. NULL if its not found.</returns>
        string? GetImagePath(Vstep selectedStep, ProcessImageType imageType, bool allowExplicitPath, int? nest = null, bool useTemporalPath = false);

        /// <summary>
        /// Gets the path of a process history directory.
        /// </summary>
        /// <param name="modelName"> The model name.</param>
        /// <param name="processName"> The process name.</param>
        /// <param name="nest"> The nest number.</param>
        /// <returns> The string with the complete path.</returns>
        string GetProcessHistoryPath(string modelName, string processName, int nest);

        /// <summary>
        /// Loads a Bitmap from the last capture directory for a given process.
        /// </summary>
        /// <param name="selectedProcess">The selected process.</param>
        /// <param name="nest">The nest.</param>
        /// <returns>A <see cref="Bitmap"/> of the last capture.</returns>
        Bitmap? GetNewLastCaptureBitmap(Vprocess selectedProcess, int nest);

        /// <summary>
        /// Loads a Bitmap from the reference directory for a given process.
        /// </summary>
        /// <param name="selectedProcess">The selected process.</param>
        /// <returns>A <see cref="Bitmap"/> of the reference image.</returns>
        Bitmap? GetNewReferenceBitmap(Vprocess selectedProcess);

        /// <summary>
        /// Gets the node directory for a given <see cref="ITreeGroupable"/> node.
        /// </summary>
        /// <param name="nodePath">The node path.</param>
        /// <param name="useTemporalPath">Indicates if the path is temporal</param>
        /// <returns>The path to the <see cref="ITreeGroupable"/> node directory.</returns>
        string GetTreeGroupableDirectory(INodePathModel nodePath, bool useTemporalPath = false);

        /// <summary>
        /// Registers a <see cref="ITreeGroupable"/> item within its node directory or moves it through the categories it contains. Used for creation or to have the corresponding files where they corresponds.
        /// </summary>
        /// <param name="node">The node ot be registered.</param>
        /// <param name="useTemporalPath">Indicatespaths are temporal.</param>
        /// <param name="throwExOnImageSaveError">Indicates if exceptions are going to be thrown if an error is found during image saving.</param>
        void RegisterNode(ITreeGroupable node, bool useTemporalPath = false, bool throwExOnImageSaveError = true);

        /// <summary>
        /// Renames a <see cref="ITreeGroupable"/> item within its node directory.
        /// </summary>
        /// <param name="renameModel">The renamed item model.</param>
        void RenameNode(RenamedModel<ITreeGroupable> renameModel);

        /// <summary>
        /// Renames a set of <see cref="ITreeGroupable"/> items within their node directories.
        /// </summary>
        /// <param name="renameModels">The set of renamed item model.</param>
        void RenameNodes(IEnumerable<RenamedModel<ITreeGroupable>> renameModels);

        /// <summary>
        /// Saves all changes to new directories or deletes deprecated ones from a defined categorized node set.
        /// </summary>
        /// <returns>If all registered and unregistered node changes were successfully saved in their respecive directories.</returns>
        bool SaveChanges(ITreeGroupableCategorySet treeNodeSet, bool throwExOnImageSaveError);

        /// <summary>
        /// Saves all changes to new directories or deletes deprecated ones from a defined categorized node set.
        /// </summary>
        /// <returns>If all registered and unregistered node changes were successfully saved in their respecive directories.</returns>
        Task<bool> SaveChangesAsync(ITreeGroupableCategorySet treeNodeSet, bool throwExOnImageSaveError);

        /// <summary>
        /// Saves all process nest subdirectories and their respective bitmaps to all possible locations where a process can be.
        /// </summary>
        /// <param name="node">The node to get images to saved in directory.</param>
        /// <param name="category">The corresponding category.</param>
        /// <param name="nest">Process nest number</param>
        /// <param name="considerRefImgAsAuxCapture">Indicates if the reference image will be used as the auxiliar capture.</param>
        /// <param name="useTemporalPath">Indicates if the path is temporal.</param>
        void SaveImageInNodeDirectory(Vprocess node, NodeCategory category, int nest, bool considerRefImgAsAuxCapture, bool useTemporalPath);

        /// <summary>
        /// Unregisters an <see cref="ITreeGroupable"/> item within its node directory.
        /// </summary>
        /// <param name="node">The node to be removed.</param>
        /// <param name="forceFileDeletion">Indicates if file deletion will be individually forced.</param>
        void UnregisterNode(ITreeGroupable node, bool forceFileDeletion = true);

        /// <summary>
        /// Updates the directory of vision process that depends on the reference by changing it to the given process.
        /// </summary>
        /// <param name="processWithReference"> The process to be used as the reference.</param>
        void UpdatePathsOnReference(Vprocess processWithReference);
        #endregion
    }
}
