/*
 * Locates a fiducial by template matching and, when angle compensation is enabled, estimates its
 * rotation from blob orientations and repeats the match on a rotated capture. The unrotated match
 * always runs first, and its score is the baseline. Blobs are then found in the template and in
 * the matched source area. Each set must have a rotation spread within MaxAllowedRotationStdDev.
 * The rounded difference of their mean angles gives the rotation. If that rotation lies between
 * the min and max limits, the full Source is rotated and matched again, and the rotated result is
 * kept unless its score drops by more than MaxRotatedMatchDiff. Every match and blob set is
 * registered in the shared VisionObjectSets, and each early exit reports rotation 0.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Mathematics;
using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Core.Utilities.ROI;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Interfaces;
using GALMEZA.Vision.ImageProcessing.Helpers;
using GALMEZA.Vision.Managers;
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Models.Interfaces;
using GALMEZA.Vision.Models.ProcessResults;
using GALMEZA.Vision.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Versioning;
using static GALMEZA.Vision.Core.Utilities.ROI.RoiMaskUtilities;

namespace GALMEZA.Vision.ImageProcessing
{
    [SupportedOSPlatform("Windows")]
    public class FiducialTemplateMatchProcessor : TemplateMatchProcessorBase<FiducialTemplateMatchParameters, ProcessFiducialAngledResult, Bgr, byte, Bgr, byte>
    {
        /// <summary>
        /// Colour used to outline blob rectangles on the images returned when a rotation check
        /// fails.
        /// </summary>
        public static readonly Color DrawColor = Color.Cyan;
        public static readonly double MaxRotatedMatchDiff = RoiMaskUtilities.MaxRotatedMatchDiff;
        public static readonly double MaxAllowedRotationStdDev = RoiMaskUtilities.MaxAllowedRotationStdDev;

        public override bool IsSingleRoiProcess => true;

        public override bool IsObjectManagerRequired => false;

        protected override ProcessFiducialAngledResult RoiSeparableMethodProcess(IProcessModel processModel, ImageRoiModel<Bgr, byte> sourceModel, FiducialTemplateMatchParameters parameters, ImageRoiModel<Bgr, byte> templateModel, out VisionObjectSets visionObjectSet)
        {
            // Created before any work, so every return path hands back whatever objects were
            // registered up to that point.
            visionObjectSet = new VisionObjectSets();
            var (source, sourceRoiDefinition) = RetrieveDataFromModel<DualRectangularRoiDefinition>(sourceModel);
            var (template, templateRoiDefinition) = RetrieveDataFromModel<RectangularRoiDefinition>(templateModel);

            var unrotatedTemplateResult = GetTemplateMatchResult(source, parameters, template, out var unrotatedTemplateObj, "unrotated");
            var templateRegisterSet = visionObjectSet.Register(unrotatedTemplateObj, sourceRoiDefinition);
            // Position of the template ROI relative to the processable source ROI; subtracting it
            // from a match position turns that position into a displacement.
            var templateSourceOffset = GetTemplateSourceOffset(sourceRoiDefinition);
            var unrotatedTemplateInfo = GetFirstValidShapeInfo<TemplateMatchInfo>(templateRegisterSet, false);
            var candidateSourceInfo = GetFirstValidShapeInfo<TemplateMatchInfo>(templateRegisterSet, true);
            // Example: template originally at (40, 30) in the search area and match found at (45,
            // 28) gives an offset of (5, -2).
            var unrotatedResultOffset = unrotatedTemplateInfo.TopLeft.Subtract(templateSourceOffset);

            // Without compensation, or when the unrotated match fails its judgement, no rotation
            // is attempted.
            if (!parameters.CompensateAngle || !unrotatedTemplateResult.Judge())
            {
                // A failed match reports a zero offset instead of the position of the best
                // candidate.
                var resultOffset = unrotatedTemplateResult.Judge() ? unrotatedResultOffset : Point.Empty;
                var result = new ProcessFiducialAngledResult(candidateSourceInfo, resultOffset);
                result.Image = unrotatedTemplateResult.Image;
                result.Details = $"{unrotatedTemplateResult.Details}, Offset ({resultOffset.X}, {resultOffset.Y})";
                return result;
            }

            // Evaluate Template rotations.
            ContourBlobCountProcessor.LocateBlobsThroughContours(template, parameters, out var templateRectangles, true).Dispose();
            // No template blobs means no reference angle. The template is shown enlarged onto a
            // black canvas of the source size, and the result is returned with rotation 0 and the
            // false flag.
            if (templateRectangles.Count == 0)
            {
                var templateRoiAreaRect = sourceRoiDefinition.GetLocalInternalDefinition();
                var largeImageTemplateGrid = IncreaseImageSizeWBlackBackground(template, templateRoiAreaRect, source.Size);
                return new ProcessFiducialAngledResult(candidateSourceInfo, unrotatedResultOffset, 0, false)
                {
                    Image = largeImageTemplateGrid,
                    Details = $"{unrotatedTemplateResult.Details}, Offset ({unrotatedResultOffset.X}, {unrotatedResultOffset.Y}), Rotation: 0º - No template blobs could match the parameters"
                };
            }
            // The suffix separates template blobs from the capture blobs registered later in the
            // same set.
            templateRectangles.ForEach(b => { b.Name += "_reference"; });
            templateRegisterSet = visionObjectSet.RegisterRange(templateRectangles, templateRoiDefinition);
            var (templateMeanRotation, templateRotationInfoStdDev) = GetRotationStats(templateRegisterSet.OffsetedObjects);
            // Template blob angles that disagree beyond the limit make their mean unreliable. The
            // marked clone is disposed once it has been copied onto the enlarged canvas.
            if (templateRotationInfoStdDev > MaxAllowedRotationStdDev)
            {
                var largeImageMarked = template.Clone();
                ImageUtilities.DrawRectanglesOnImage(ref largeImageMarked, templateRectangles, DrawColor);
                var templateRoiAreaRect = sourceRoiDefinition.GetLocalInternalDefinition();
                var largeImageTemplateGrid = IncreaseImageSizeWBlackBackground(largeImageMarked, templateRoiAreaRect, source.Size);
                largeImageMarked.Dispose();
                return new ProcessFiducialAngledResult(candidateSourceInfo, unrotatedResultOffset, 0, false)
                {
                    Image = largeImageTemplateGrid,
                    Details = $"{unrotatedTemplateResult.Details}, Offset ({unrotatedResultOffset.X}, {unrotatedResultOffset.Y}), Rotation: 0º - Template blobs rotations are inconsistent (Std. deviation: {Math.Round(templateRotationInfoStdDev, 3)}, limit: {MaxAllowedRotationStdDev})"
                };
            }

            // Evaluate Source rotations.
            using var sourceRoiPreprocessedImage = GetRoiOffsetedPreprocessedImage(processModel, templateRoiDefinition, null, DataOutsideRoiCondition.FILL_BLACK, Source, unrotatedResultOffset);
            // Blobs are searched in the template ROI applied to Source shifted by the unrotated
            // offset, so the area examined is where the fiducial was just found. The image
            // returned by the blob search is disposed at once because only the rectangles are
            // needed.
            ContourBlobCountProcessor.LocateBlobsThroughContours(sourceRoiPreprocessedImage, parameters, out var sourceRectangles, true).Dispose();
            if (sourceRectangles.Count == 0)
            {
                return new ProcessFiducialAngledResult(candidateSourceInfo, unrotatedResultOffset, 0, false)
                {
                    Image = unrotatedTemplateResult.Image,
                    Details = $"{unrotatedTemplateResult.Details}, Offset ({unrotatedResultOffset.X}, {unrotatedResultOffset.Y}), Rotation: 0º - No source blobs could match the parameters"
                };
            }
            // Shifts capture blobs by the match position so they share coordinates with the
            // registered search area.
            sourceRectangles.ForEach(b => { b.AddOffset(unrotatedTemplateInfo.TopLeft); });
            sourceRectangles.ForEach(b => { b.Name += "_capture"; });
            var sourceRegisterSet = visionObjectSet.RegisterRange(sourceRectangles, sourceRoiDefinition);
            var (sourceMeanRotation, sourceRotationInfoStdDev) = GetRotationStats(sourceRegisterSet.OffsetedObjects);
            // Same spread check as for the template, using the same limit.
            if (sourceRotationInfoStdDev > MaxAllowedRotationStdDev)
            {
                var largeImageMarked = source.Clone();
                ImageUtilities.DrawRectanglesOnImage(ref largeImageMarked, sourceRectangles, DrawColor);
                return new ProcessFiducialAngledResult(candidateSourceInfo, unrotatedResultOffset, 0, false)
                {
                    Image = largeImageMarked,
                    Details = $"{unrotatedTemplateResult.Details}, Offset ({unrotatedResultOffset.X}, {unrotatedResultOffset.Y}), Rotation: 0º - Capture blobs rotations are inconsistent (Std. deviation: {Math.Round(sourceRotationInfoStdDev, 3)}, limit: {RoiMaskUtilities.MaxAllowedRotationStdDev})"
                };
            }

            // Rounds to whole degrees with Math.Round's default round-half-to-even. Source mean
            // 17.6 and template mean 12.2 give 5.4, which rounds to 5; 2.5 would round to 2.
            var rotation = Math.Round(sourceMeanRotation - templateMeanRotation);
            // Rotations below MinAllowedRotation are treated as none, and the unrotated match is
            // returned as a normal result.
            if (Math.Abs(rotation) < MinAllowedRotation)
                return new ProcessFiducialAngledResult(candidateSourceInfo, unrotatedResultOffset)
                {
                    Image = unrotatedTemplateResult.Image,
                    Details = $"{unrotatedTemplateResult.Details}, Offset ({unrotatedResultOffset.X}, {unrotatedResultOffset.Y}), Rotation: 0º"
                };

            // Rotations beyond MaxAllowedRotation are not applied; the capture is returned with
            // its blobs outlined.
            if (Math.Abs(rotation) > MaxAllowedRotation)
            {
                var largeImageMarked = source.Clone();
                ImageUtilities.DrawRectanglesOnImage(ref largeImageMarked, sourceRectangles, DrawColor);
                return new ProcessFiducialAngledResult(candidateSourceInfo, unrotatedResultOffset)
                {
                    Image = largeImageMarked,
                    Details = $"{unrotatedTemplateResult.Details}, Offset ({unrotatedResultOffset.X}, {unrotatedResultOffset.Y}), Rotation: 0º - Reached max rotation limit. Found : {rotation}, limit: {RoiMaskUtilities.MaxAllowedRotation}"
                };
            }

            // Rotated match.
            using var imageRotated = GALMEZAImaging.ImageRotation(Source, rotation);
            // The whole Source is rotated before the search ROI is extracted, so the search area
            // stays fixed while its content turns.
            var rotatedSourceRoiImage = GetRoiOffsetedPreprocessedImage(ProcessModel, sourceRoiDefinition, null, DataOutsideRoiCondition.FILL_BLACK, imageRotated);
            var rotatedTemplateResult = GetTemplateMatchResult(rotatedSourceRoiImage, parameters, template, out var rotatedTemplateObj, "rotated");
            var rotatedTemplateRegisterSet = visionObjectSet.Register(rotatedTemplateObj, sourceRoiDefinition);

            // Keep the unrotated result when the rotated match falls below it by more than the allowed tolerance.
            if (rotatedTemplateResult.Value + MaxRotatedMatchDiff < unrotatedTemplateResult.Value)
            {
                // With a tolerance of 5 and an unrotated score of 90, a rotated score of 84 falls
                // back to the unrotated result, while 86 keeps the rotation.
                return new ProcessFiducialAngledResult(candidateSourceInfo, unrotatedResultOffset, 0, false)
                {
                    Image = unrotatedTemplateResult.Image,
                    Details = $"{unrotatedTemplateResult.Details}, Offset ({unrotatedResultOffset.X}, {unrotatedResultOffset.Y}), Rotation: 0º - Rotated yield result fell to {Math.Round(rotatedTemplateResult.Value, 4)}% when rotated {rotation}º. Allowed tolerance fall is {RoiMaskUtilities.MaxRotatedMatchDiff}%"
                };
            }

            // Computed like the unrotated offset, so both offsets are measured from the template's
            // original location.
            var rotatedResultOffsetReal = GetFirstValidShapeInfo<TemplateMatchInfo>(rotatedTemplateRegisterSet, false).TopLeft.Subtract(templateSourceOffset);
            var rotatedSourceInfo = GetFirstValidShapeInfo<TemplateMatchInfo>(rotatedTemplateRegisterSet, true);
            // The cast loses nothing because the rotation was already rounded to a whole number.
            return new ProcessFiducialAngledResult(rotatedSourceInfo, rotatedResultOffsetReal, (int)rotation)
            {
                Details = $"{unrotatedTemplateResult.Details} (Not rotated). {rotatedTemplateResult.Details} (Rotated). Rotated offset ({rotatedResultOffsetReal.X}, {rotatedResultOffsetReal.Y}). Rotation: {rotation}º",
                Image = rotatedTemplateResult.Image
            };
        }
        /// <summary>
        /// Reads each registered object's BlobInfo. An empty list throws here, before
        /// RotationStatsGenerator would reject it with an ArgumentException.
        /// </summary>
        private static (double MeanRotation, double StdDevRotation) GetRotationStats(IEnumerable<VisionObject> visionObjects)
        {
            var blobInfo = visionObjects.Select(b => b.BlobInfo);
            if (!blobInfo.Any())
                throw new InvalidOperationException("Blob info element list is empty.");
            var statsGenerator = new RotationStatsGenerator(blobInfo);
            statsGenerator.Generate();
            var stats = statsGenerator.RotationStats;
            return (stats.MeanRotation, stats.StdDevRotation);
        }
        /// <summary>
        /// The suffix gives the unrotated and rotated match objects distinct names in the shared
        /// set.
        /// </summary>
        private static ProcessRangeResult<double> GetTemplateMatchResult(Image<Bgr, byte> source, ITemplateMatchParameters parameters, Image<Bgr, byte> template, out VisionObject templateMatchObj, string suffix)
        {
            var result = GetTemplateMatch(source, parameters, template, out templateMatchObj);
            templateMatchObj.Name += "_" + suffix;
            return result;
        }
        /// <summary>
        /// The source model must carry a DualRectangularRoiDefinition and the template model a
        /// RectangularRoiDefinition; any other ROI type or a missing image throws.
        /// </summary>
        private static (Image<Bgr, byte> Source, TRoi RoiDefinition) RetrieveDataFromModel<TRoi>(ImageRoiModel<Bgr, byte> model) where TRoi : class, IRoiDefinition
        {
            var image = model.Image;
            if (image == null)
                throw new InvalidOperationException("Image cannot be empty.");
            if (!(model.Roi is TRoi roiDefinition))
                throw new InvalidOperationException("Roi not properly defined.");
            return (image, roiDefinition);
        }
        /// <summary>
        /// Difference between the top-left corners of the integer enclosing rectangles: a template
        /// ROI at (120, 80) inside a source ROI at (100, 60) gives (20, 20).
        /// </summary>
        private static Point GetTemplateSourceOffset(IRoiDefinition roiDefinition)
        {
            if (roiDefinition is null)
                throw new ArgumentNullException(nameof(roiDefinition));
            var templateRoi = ProcessRoiUtilities.GetTemplateRoiDefinition(roiDefinition, ProcessType.RANGE_DETECTION);
            var sourceRoi = ProcessRoiUtilities.GetProcessableRoiDefinition(roiDefinition, ProcessType.RANGE_DETECTION);
            if (templateRoi is null)
                throw new InvalidOperationException("Could not find a valid template roi definition for the given search zone.");
            var templateSourcePoint = templateRoi.ToIntegerEnclosingRectangle().Location;
            var sourcePoint = sourceRoi.ToIntegerEnclosingRectangle().Location;
            return new Point(templateSourcePoint.X - sourcePoint.X, templateSourcePoint.Y - sourcePoint.Y);
        }
    }
}
