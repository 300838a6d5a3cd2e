namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// What becomes of the image data outside the ROIs when processed ROI images are put together.
    /// </summary>
    public enum DataOutsideRoiCondition
    {
        /// <summary>The whole image, with its original data outside the ROIs.</summary>
        Keep,
        KeepOriginal = Keep,
        Show = Keep,
        /// <summary>The whole image, black outside the ROIs.</summary>
        SetToZero,
        Hidden = SetToZero,
        LoadEmptyData = SetToZero,
        /// <summary>Only the ROIs: the image is cropped to their enclosing rectangle, black outside them.</summary>
        Discard,
        DontMake = Discard,
        FILL_BLACK = Discard,
        /// <summary>As <see cref="Discard"/>, and masked by each ROI's own shape (e.g. an annulus).</summary>
        MaskByRoi,
        MaskROI = MaskByRoi
    }
}
