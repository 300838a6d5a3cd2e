using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Versioning;
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Utilities;
using GALMEZA.Vision.Models.ProcessResults;

namespace GALMEZA.Vision.ImageProcessing;

/// <summary>
/// Provides image processing capabilities for feature matching of a template inside an image.
/// </summary>
[SupportedOSPlatform("Windows")]
public class FeatureMatchProcessor :
    RoiSeparableImageProcessorBase<Core.Models.FeatureMatchParameters, IProcessResult, Bgr, byte, Bgr, byte>
{
    #region Public Properties

    /// <summary>
    /// Gets a value indicating whether this instance works on a single ROI or it's possible to process multiple
    /// ROIs at once. 
    /// </summary>
    public override bool IsSingleRoiProcess => false;

    /// <summary>
    /// Gets a value indicating whether the processor requires access to the ObjectFinder or
    /// it can work independently.
    /// </summary>
    public override bool IsObjectManagerRequired => false;

    /// <summary>
    /// The template is the same search zone of the reference, as the whole reference is without zones.
    /// </summary>
    protected override bool UsesTemplate => true;

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="FeatureMatchProcessor"/> class.
    /// </summary>
    public FeatureMatchProcessor()
    {
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// The core method that will be called if there's no external <see cref="RoiFindMethod" /> assigned.
    /// This method processes the input images (the main image in the input model and the template image in
    /// the template model) using the ROI separable approach and returns the process result.
    /// </summary>
    /// <param name="processModel">The process model.</param>
    /// <param name="inputModel">The main image that contain the object to match.</param>
    /// <param name="parameters">The parameters used to process the images.</param>
    /// <param name="templateModel">The template image to find inside the main image.</param>
    /// <param name="visionObjects">The vision objects that were found during processing the image.</param>
    /// <returns>
    /// The process result made based on the matching achievement.
    /// </returns>
    protected override IProcessResult RoiSeparableMethodProcess(IProcessModel processModel,
        Core.Models.ImageRoiModel<Bgr, byte> inputModel, Core.Models.FeatureMatchParameters parameters,
        Core.Models.ImageRoiModel<Bgr, byte> templateModel,
        out Models.VisionObjectSets visionObjects)
    {

        // Created first, so every return leaves the out parameter set. It stays empty unless
        // enclosing points are registered.
        visionObjects = new Models.VisionObjectSets();
        // The minimum is read from the Parameters property, not from the parameters argument.
        var minValidKeyPoints = Parameters.MinValidKeyPoints;
        var resultImage = inputModel.Image.LocateFeatureMatch(templateModel.Image, parameters, out var matchResult);
        var isMatched = matchResult.Found;
        var keyPointsCount = matchResult.KeyPointsCount;
        var enclosingPointsVector = matchResult.EnclosingPoints;
        var details = matchResult.Details;

        // Checked before Found, so with too few key points the result reports the count even when
        // the template was not located.
        if (keyPointsCount < minValidKeyPoints)
        {
            return GenerateMinProcessResult(resultImage, minValidKeyPoints, keyPointsCount);
        }
        // Enough key points but no location: the matcher's details explain the failure.
        if (!isMatched)
        {
            //If matching achievement was not sufficient
            return new FailProcessResult(resultImage, null, details);
        }
        // A located match still needs enclosing points, since they are what gets registered.
        if (enclosingPointsVector is null || enclosingPointsVector.Size is 0)
        {
            return new FailProcessResult(resultImage, null, "Could not get object enclosing points properly.");
        }
        var points = GetEnclosingPointsList(enclosingPointsVector);
        // One object per enclosing point, registered against the input ROI.
        visionObjects.RegisterRange(points, inputModel.Roi);
        // Same kind of result as the key point check above, built from the same minimum and count.
        return GenerateMinProcessResult(resultImage, minValidKeyPoints, keyPointsCount);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// When no details are given they report the count, e.g. "Matching points found: 42."
    /// </summary>
    private static IProcessResult GenerateMinProcessResult(Image<Bgr, byte> resImage, int minValidKeyPoints,
        int keyPointsCount, string details = null) =>
        new MinProcessResult<int>(resImage, minValidKeyPoints, keyPointsCount, true, details:
            details ?? $"Matching points found: {keyPointsCount}.");

    /// <summary>
    /// Names the objects Point_0, Point_1 and so on, in the order of the converted points.
    /// </summary>
    private static List<Models.VisionObject> GetEnclosingPointsList(Emgu.CV.Util.VectorOfPoint enclosingPointsVector)
    {
        if (enclosingPointsVector is null) throw new ArgumentNullException(nameof(enclosingPointsVector));
        var points = enclosingPointsVector.ToPointInfoList();
        //Convert the points to a list of VisionObjects
        var res = new List<Models.VisionObject>();
        for (var i = 0; i < points.Count; i++)
        {
            res.Add(new Models.VisionObject($"Point_{i}", points[i]));
        }

        return res;
    }

    #endregion
}
