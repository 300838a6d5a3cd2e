/*
 * Measures how far a pointer has turned by comparing a line detected now in an annulus ROI with a
 * line stored by an earlier vision step, relative to a reference point found in a second ROI.
 * GetProcessResult first runs the shared Hough center-line detection from the base class on the
 * annulus ROI and registers that line. If no ROI with ShapeType.None exists, it stops there with a
 * default result. Otherwise it loads the earlier step's single LineInfo from the object manager
 * and finds the center of the largest blob in the second ROI. It passes both lines and that point
 * to MisalignmentAngleCalculator and registers the computed lines and intersection. The rounded
 * angle difference is returned as a range result bounded by MinAngle and MaxAngle, with the lines
 * drawn on the image only when DisplayLines is set.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Extensions;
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
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GALMEZAImaging = GALMEZA.Vision.Core.ImageProcessing.GALMEZAImaging;

namespace GALMEZA.Vision.ImageProcessing
{
    /// <summary>
    /// Defines an angle processor.
    /// </summary>
    /// <remarks>
    /// This processor is intended to be the last step for the pointer angle
    /// misalignment, it includes:
    /// - Gets the previous center line result.
    /// - Gets the current center line result.
    /// - Calculate angle from misalignment.
    /// 
    /// As PointerProcessorBase this processor requires at least 2 ROIs:
    /// - Annulus ROI requiered for the CenterLineProcessor functionality detection.
    /// - An additional ROI is required (With a [Connected Components / ShapeType.None])
    ///   registered in the database to detect the root of the line called Chaplet.
    /// </remarks>
    [System.Runtime.Versioning.SupportedOSPlatform("Windows")]
    public class PointerAngleProcessor : PointerProcessorBase<PointerAngleParameters, Bgr, byte, Bgr, byte>
    {
        /// <summary>
        /// Pointer line found identifier.
        /// </summary>
        public const string PointerLineFoundName = "Pointer Line";

        /// <summary>
        /// Chaplet center identifier.
        /// </summary>
        public const string ChapletCenterName = "Chaplet Center";

        /// <summary>
        /// Previous pointer line identifier.
        /// </summary>
        public const string PreviousPointerLineName = "Previous Pointer Line";

        /// <summary>
        /// Pointer intersection identifier.
        /// </summary>
        public const string PointerCenterName = "Pointer Center";

        /// <summary>
        /// Zero degrees aligned line to the chaplet identifier.
        /// </summary>
        public const string ChapletAlignedLineName = "Chaplet Aligned Line";

        /// <summary>
        /// Actual pointer line identifier.
        /// </summary>
        public const string ActualPointerLineName = "Actual Pointer Line";

        /// <summary>
        /// The reference point color is used on the second ROI's image, and the other three are
        /// used on the final result image.
        /// </summary>
        private static readonly Color _chapletCenterColor = Color.YellowGreen;
        private static readonly Color _pointerBasePointColor = Color.LimeGreen;
        private static readonly Color _actualPointerLineColor = Color.Magenta;
        private static readonly Color _zeroDegreesPointerLineColor = Color.Cyan;

        /// <summary>
        /// Used both for the returned angle and for rounding every registered vision object, so the
        /// reported angle and the stored objects share the same precision.
        /// </summary>
        private const int _roundingDecimals = 5;

        /// <summary>
        /// Misalignment angle result.
        /// </summary>
        public MisalignmentAngleResults Results { get; private set; }

        /// <inheritdoc/>
        public override DataOutsideRoiCondition ProcessRoiCondition => _processRoiCondition;
        /// <summary>
        /// Assigned only in Initialize, so ProcessRoiCondition holds the enum default until
        /// Initialize has run.
        /// </summary>
        private DataOutsideRoiCondition _processRoiCondition;

        /// <inheritdoc/>
        public override bool IsObjectManagerRequired => true;

        /// <inheritdoc/>
        public override string LineName => PointerLineFoundName;

        /// <inheritdoc/>
        public override void Initialize(IProcessModel processModel, IVisionObjectManager vObjectManager)
        {
            base.Initialize(processModel, vObjectManager);
            // With DisplayLines on, the condition is forced to Show; otherwise the process model
            // ROI's own MaskApplication setting is used.
            _processRoiCondition = Parameters.DisplayLines ?
                DataOutsideRoiCondition.Show : processModel.Roi.MaskApplication;
        }

        /// <inheritdoc/>
        protected override IProcessResult GetProcessResult()
        {
            // Only the first annulus ROI is used; any further annulus ROIs are ignored.
            IRoiDefinition pointerRoi = GetFirstOrDefaultRoiDefinition(ShapeType.Annulus);

            if (pointerRoi == null)
            {
                throw new InvalidOperationException("Could not find any annulus ROI needed for pointer.");
            }

            // The out line is read from the offsetted objects of a set built with the annulus ROI,
            // while the returned image is the detector's result image for that ROI.
            Image<Bgr, byte> pointerRoiImg = GetPointerData(ProcessModel, Parameters, pointerRoi,
                out LineSegment2D pointerLineFound, out VisionObjectSet pointerLineFoundObj);

            VisionObjectSets.Register(pointerLineFoundObj);
            ImageRoiModels.AddModel(pointerRoi, pointerRoiImg);

            // The second ROI is recognized only by ShapeType.None; without it no angle is computed
            // and Results keeps whatever value it already had.
            IRoiDefinition chapletRoi = GetFirstOrDefaultRoiDefinition(ShapeType.None);

            if (chapletRoi == null)
            {
                return GetDefaultProcessResult(true, "Pointer Line found.");
            }

            // Parameters.StepId picks the earlier step whose line serves as the reference; a null
            // StepId throws before the manager is queried.
            LineSegment2D previousPointerLine = GetPreviousResultLine(this.VisionObjectManager, Parameters.StepId ??
                throw new InvalidOperationException("Vision previous step result is not set."));

            VisionObjectSets.Register(
                new VisionObject()
                {
                    BlobInfo = new LineInfo(previousPointerLine),
                    Name = PreviousPointerLineName
                }, null);

            // The returned point has already been shifted by the second ROI's offset inside
            // RetrieveChapletData.
            var chapletMatchingPoint = RetrieveChapletData(ProcessModel, chapletRoi, out Image<Bgr, byte> chapletRoiImg);
            VisionObjectSets.Register(new VisionObject()
            {
                BlobInfo = new CircleInfo(new CircleF(chapletMatchingPoint, 1)),
                Name = ChapletCenterName
            }, null);

            ImageRoiModels.AddModel(chapletRoi, chapletRoiImg);

            // The current and previous lines are passed in swapped order here;
            // CalculateMisalignmentAngle hands the previous line to the calculator first.
            Results = CalculateMisalignmentAngle(pointerLineFound, previousPointerLine, chapletMatchingPoint);

            List<VisionObject> visionObjs = GenerateVisionObjects(Results);
            VisionObjectSets.RegisterRange(visionObjs, null);

            // Rounding runs after every object, including the three computed ones, has been
            // registered, so all of them are rounded.
            VisionObjectSets.RoundElements(_roundingDecimals);

            // GenerateCompletedProcessResult reads Results, so it has to come after the assignment
            // above.
            return GenerateCompletedProcessResult();
        }

        private Image<Bgr, byte> GetPointerData(IProcessModel processModel, IHoughLinesParameters parameters,
            IRoiDefinition pointerRoi, out LineSegment2D pointerLineFound, out VisionObjectSet pointerLineFoundObj)
        {
            Image<Bgr, byte> pointerRoiImg = GetRoiOffsetedPreprocessedImage<Bgr, byte>(processModel, pointerRoi, null);

            return GetCenterLine(parameters, pointerRoi, pointerRoiImg, out pointerLineFound, out pointerLineFoundObj);
        }

        private static LineSegment2D GetPreviousResultLine(IVisionObjectManager vObjectManager, int vstepId)
        {
            var vObjs = vObjectManager.GetValue((uint)vstepId);

            if (vObjs == null)
            {
                throw new ArgumentNullException(nameof(vObjs), "List of vision results is null.");
            }

            // Exactly one object is accepted, so both an empty result and several results from
            // that step throw.
            if (vObjs.Count != 1)
            {
                throw new InvalidOperationException($"Only one result is expected from step id '{vstepId}', verify the selected result is correct.");
            }

            // The as cast gives null for any other shape type, and the check below turns that into
            // an error.
            LineInfo line = vObjs[0].BlobInfo as LineInfo;

            if (line is null)
            {
                throw new InvalidOperationException($"Info result type from step id '{vstepId}' is not a LineInfo type.");
            }

            return new LineSegment2D(line.P1, line.P2);
        }

        private static Point RetrieveChapletData(IProcessModel processModel, IRoiDefinition chapletRoi, out Image<Bgr, byte> chapletRoiImg)
        {
            var preproc = new List<Preprocess>();

            // A dilation of size 3 is added only when the model's preprocessing doesn't already
            // contain a dilation, so it is never applied twice through this path.
            if (!HasMorphologicalPreprocess(processModel, MorphologicalOperations.Dilation))
            {
                preproc.Add(GenerateMorphologicalPreprocess(MorphologicalOperations.Dilation, 3));
            }

            chapletRoiImg = GetRoiOffsetedPreprocessedImage<Bgr, byte>(processModel, chapletRoi, preproc);

            // The center is in ROI-image coordinates at this point, so the circle is drawn before
            // the offset is applied, placing it correctly on the ROI image.
            Point chapletCenter = RetrieveBiggestObject(ref chapletRoiImg).Center;
            GALMEZAImaging.DrawCircle(ref chapletRoiImg, chapletCenter, 3, _chapletCenterColor);

            Point chapletRoiOffset = ROIUtilities.GetRoiOffset(chapletRoi);
            // Shifting by the ROI offset moves the point into the same coordinate frame as the
            // offsetted pointer line.
            chapletCenter = chapletCenter.ApplyPointOffset(chapletRoiOffset);

            return chapletCenter;
        }

        private static IShapeInfo RetrieveBiggestObject(ref Image<Bgr, byte> source, bool applyCanny = false, bool addIndices = false)
        {
            var vObjs = GALMEZAImaging.GetBlobDetectedInfo(ref source, applyCanny, 3, 50, 100, addIndices);

            // An empty detection throws; when several blobs are found, only the largest by area is
            // kept.
            if (vObjs.Count < 1)
            {
                throw new InvalidOperationException($"At least one object is expected while looking for " +
                    $"angle reference object. Found: {vObjs.Count}.");
            }

            return vObjs.MaxBy(bi => bi.BlobInfo.Area).BlobInfo;
        }

        private static MisalignmentAngleResults CalculateMisalignmentAngle(LineSegment2D pointerLineFound,
            LineSegment2D previousPointerLine, Point chapletFigureCenter)
        {
            // The calculator takes the previous line first, then the current line, then the
            // reference point.
            MisalignmentAngleCalculator calculator = new(previousPointerLine,
                                            pointerLineFound, chapletFigureCenter);

            return calculator.Compute();
        }

        private static List<VisionObject> GenerateVisionObjects(MisalignmentAngleResults results)
        {
            if (results == null)
            {
                throw new ArgumentNullException(nameof(results));
            }

            // The intersection is stored as a circle of radius 1 so that it can be registered like
            // the other shapes.
            return new() {
                new VisionObject()
                {
                    BlobInfo = new LineInfo(results.ZeroDegreesLine),
                    Name = ChapletAlignedLineName
                },
                new VisionObject()
                {
                    BlobInfo = new LineInfo(results.ActualPointerLine),
                    Name = ActualPointerLineName
                },
                new VisionObject()
                {
                    BlobInfo = new CircleInfo(new CircleF(results.LinesIntersection, 1)),
                    Name = PointerCenterName
                }
            };
        }

        private IProcessResult GenerateCompletedProcessResult()
        {
            // For example, an angle difference of 12.3456789 becomes 12.34568.
            var angleResult = Math.Round(Results.AngleDifference, _roundingDecimals);
            Image<Bgr, byte> imgResult = GetCurrentImageResult();

            if (Parameters.DisplayLines)
            {
                DrawPointerResultsIntoImage(ref imgResult, Results);
            }

            // The same rounded angle is given both to the constructor, together with the MinAngle
            // and MaxAngle bounds, and to Value.
            return new ProcessRangeResult<double>(Parameters.MinAngle, Parameters.MaxAngle, angleResult)
            {
                Value = angleResult,
                Image = imgResult,
                Objects = VisionObjectSets.GetOffsetedVisionObjectList(),
                Details = $"Angle found: {angleResult}º"
            };
        }

        private static void DrawPointerResultsIntoImage(ref Image<Bgr, byte> source, MisalignmentAngleResults results)
        {
            // The zero-degrees line is drawn last, so it lies on top wherever it crosses the
            // actual pointer line or the intersection mark.
            GALMEZAImaging.DrawCircle(ref source, results.LinesIntersection, 4, _pointerBasePointColor);
            GALMEZAImaging.DrawLine(ref source, results.ActualPointerLine.P1, results.ActualPointerLine.P2, _actualPointerLineColor, 2);
            GALMEZAImaging.DrawLine(ref source, results.ZeroDegreesLine.P1, results.ZeroDegreesLine.P2, _zeroDegreesPointerLineColor, 2);
        }
    }
}
