using System.Drawing;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using GALMEZA.Settings.Manager;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.ImageProcessing.Processor;
using GALMEZA.Vision.Models;
using OpenCvSharp;
using OpenCvSharp.Features2D;
using OpenCvSharp.Text;
using CvPoint = OpenCvSharp.Point;
using Point = System.Drawing.Point;

namespace GALMEZA.Vision.Core.ImageProcessing
{
    // The operations of the image processors. A blob is an outer contour of a binary image, given as a RectangleInfo: the
    // vertices of its minimum-area box, the contour's area and the box's tilt from the image axes in (-45, 45] degrees,
    // clockwise on screen (y down) positive: ImageRotation(image, a) tilts the blobs of the image by -a.
    public static partial class GALMEZAImaging
    {
        #region Matching

        /// <summary>The place where the template matches best. Its yield (percent) is the score there (1 - score for SqdiffNormed);
        /// the match is valid from <paramref name="threshold"/> (0-1). The result image frames the place, green when valid, red otherwise.</summary>
        public static Image<Bgr, byte> LocateMatch(Image<Bgr, byte> source, Image<Bgr, byte> template, double threshold, out TemplateMatchInfo matchZone, TemplateMatchingType matchType)
        {
            using var scores = new Mat();
            Cv2.MatchTemplate(source.Mat, template.Mat, scores, (TemplateMatchModes)matchType);
            Cv2.MinMaxLoc(scores, out double min, out double max, out CvPoint minAt, out CvPoint maxAt);
            var (score, at) = matchType == TemplateMatchingType.SqdiffNormed ? (1 - min, minAt) : (max, maxAt);
            matchZone = new TemplateMatchInfo(new Point(at.X, at.Y), template.Size, Math.Clamp(score, 0, 1) * 100, threshold * 100);
            var result = source.Clone();
            Cv2.Rectangle(result.Mat, new Rect(at.X, at.Y, template.Width, template.Height), ToScalar(matchZone.IsValidMatch ? Color.LimeGreen : Color.Red, result.Mat), 2);
            return result;
        }

        /// <summary>Matches the template's key points (the parameters' detector) with the image's: a best match counts when closer than
        /// UniquenessThreshold times the second best. From 4 counted matches a homography (RANSAC) places the template's corners in the
        /// image; the template is found when they make a convex quadrilateral, which the result image shows.</summary>
        public static Image<Bgr, byte> LocateFeatureMatch(this Image<Bgr, byte> source, Image<Bgr, byte> template, FeatureMatchParameters parameters, out FeatureMatchResult result)
        {
            using Feature2D detector = parameters.Detector switch
            {
                FeatureDetectorType.Brisk => BRISK.Create(),
                FeatureDetectorType.ORB => ORB.Create(1000),
                FeatureDetectorType.SIFT => SIFT.Create(),
                _ => AKAZE.Create()
            };
            using var templateGray = GrayMat(template);
            using var sourceGray = GrayMat(source);
            using var templateDescriptors = new Mat();
            using var sourceDescriptors = new Mat();
            detector.DetectAndCompute(templateGray, null, out var templatePoints, templateDescriptors);
            detector.DetectAndCompute(sourceGray, null, out var sourcePoints, sourceDescriptors);
            using var matcher = new BFMatcher(parameters.Detector == FeatureDetectorType.SIFT ? NormTypes.L2 : NormTypes.Hamming);
            var matches = templateDescriptors.Empty() || sourceDescriptors.Empty() ? Array.Empty<DMatch>() :
                matcher.KnnMatch(templateDescriptors, sourceDescriptors, 2).Where(m => m.Length == 2 && m[0].Distance < parameters.UniquenessThreshold * m[1].Distance)
                       .Select(m => m[0]).ToArray();

            var image = source.Clone();
            VectorOfPoint corners = null;
            if (matches.Length >= 4)
            {
                using var homography = Cv2.FindHomography(matches.Select(m => ToPoint2d(templatePoints[m.QueryIdx].Pt)),
                                                          matches.Select(m => ToPoint2d(sourcePoints[m.TrainIdx].Pt)), HomographyMethods.Ransac, 5);
                var templateCorners = new[] { new Point2d(0, 0), new Point2d(template.Width, 0), new Point2d(template.Width, template.Height), new Point2d(0, template.Height) };
                var projected = homography.Empty() ? null
                    : Cv2.PerspectiveTransform(templateCorners, homography).Select(p => new CvPoint((int)Math.Round(p.X), (int)Math.Round(p.Y))).ToArray();
                if (projected != null && Cv2.IsContourConvex(projected))
                {
                    corners = new VectorOfPoint(projected.Select(p => new Point(p.X, p.Y)));
                    Cv2.Polylines(image.Mat, new[] { projected }, true, ToScalar(Color.LimeGreen, image.Mat), 2);
                }
            }
            result = new FeatureMatchResult(corners != null, matches.Length, corners,
                $"Key points: {templatePoints.Length} in the template, {sourcePoints.Length} in the image, {matches.Length} matching.{(corners == null ? " Template not located." : "")}");
            return image;
        }

        public static List<PointInfo> ToPointInfoList(this VectorOfPoint points) => points.ToArray().Select(p => new PointInfo(p)).ToList();

        #endregion

        #region Text and lines

        /// <summary>The text that Tesseract reads in the image, with the trained data of the vision settings' tessdata folder
        /// (checked first: Tesseract ends the process when it cannot load it).</summary>
        public static string OCR(Image<Bgr, byte> image, OcrEngineMode engineMode, string language)
        {
            var folder = SettingsManager.Instance.VisionSettings?.TessdataDirectory ?? string.Empty;
            if (!File.Exists(Path.Combine(folder, language + ".traineddata")))
                throw new InvalidOperationException($"No trained data for language '{language}' in the tessdata folder '{folder}'.");
            using var tesseract = OCRTesseract.Create(folder, language, null, (int)engineMode);
            tesseract.Run(image.Mat, out var text, out _, out _, out _);
            return text;
        }

        /// <summary>The segments (Line_i) of the probabilistic Hough transform of the non-zero pixels (e.g. edges), theta in degrees,
        /// the longest first and at most <paramref name="maxLines"/>; the result is a copy of the image with them drawn.</summary>
        public static Image<TColor, TDepth> DetectLinesProbabilistic<TColor, TDepth>(Image<TColor, TDepth> source, Color color, out List<VisionObject> lines, double rhoResolution,
            double thetaResolution, int threshold, int minLineLength, int maxGap, int thickness, int maxLines)
            where TColor : struct, IColor
            where TDepth : new()
        {
            using var gray = GrayMat(source);
            lines = Cv2.HoughLinesP(gray, rhoResolution, thetaResolution * Math.PI / 180, threshold, minLineLength, maxGap)
                       .OrderByDescending(s => s.P1.DistanceTo(s.P2)).Take(maxLines)
                       .Select((s, i) => new VisionObject($"Line_{i}", new LineInfo(new LineSegment2D(new Point(s.P1.X, s.P1.Y), new Point(s.P2.X, s.P2.Y))))).ToList();
            var result = source.Clone();
            foreach (var line in lines.Select(l => (LineInfo)l.BlobInfo))
                DrawLine(ref result, line.P1, line.P2, color, thickness);
            return result;
        }

        /// <summary>Draws the path through the objects' centres in their order (<paramref name="gridColor"/>) and each one's index at its centre.</summary>
        public static void DrawIndexes(ref Image<Bgr, byte> image, IEnumerable<VisionObject> objects, FontFace fontFace, double fontScale, Color gridColor, Color indicesColor, int thickness)
        {
            var shapes = objects.Select(o => o.BlobInfo).ToList();
            Cv2.Polylines(image.Mat, new[] { shapes.Select(s => ToCv(s.Center)) }, false, ToScalar(gridColor, image.Mat), thickness);
            foreach (var shape in shapes)
                Cv2.PutText(image.Mat, shape.Index.ToString(), ToCv(shape.Center), (HersheyFonts)fontFace, fontScale, ToScalar(indicesColor, image.Mat), thickness);
        }

        #endregion

        #region Blobs

        /// <summary>The blobs (Blob_i) of the Otsu foreground: bright on dark, dark on bright when <paramref name="invert"/>, the smaller side when null;
        /// with an area in [<paramref name="minArea"/>, <paramref name="maxArea"/>], and not touching the border when <paramref name="rejectBorderBlobs"/>.</summary>
        public static Image<Bgr, byte> LocateContourBlobs(Image<Bgr, byte> image, out List<VisionObject> blobs, bool? invert, double minArea, double maxArea, bool rejectBorderBlobs)
        {
            using var binary = Foreground(image, invert);
            blobs = OuterContours(binary).Where(c => Cv2.ContourArea(c) >= minArea && Cv2.ContourArea(c) <= maxArea && !(rejectBorderBlobs && TouchesBorder(c, binary)))
                                         .Select(ToBlob).ToList();
            return WithBlobs(image, blobs);
        }

        /// <summary>The blobs of the image (with Canny, of its edges dilated with a <paramref name="kernelSize"/> square; else the smaller side of Otsu),
        /// drawn on <paramref name="source"/>, with their indexes when <paramref name="addIndices"/>.</summary>
        public static List<VisionObject> GetBlobDetectedInfo(ref Image<Bgr, byte> source, bool applyCanny, int kernelSize, int cannyLowerThreshold, int cannyUpperThreshold, bool addIndices)
        {
            using var binary = applyCanny ? BinaryBlobs(source, kernelSize, cannyLowerThreshold, cannyUpperThreshold) : Foreground(source, null);
            var blobs = OuterContours(binary).Select(ToBlob).ToList();
            source = WithBlobs(source, blobs);
            if (addIndices)
                DrawIndexes(ref source, blobs, FontFace.HersheySimplex, 0.5, Color.Cyan, Color.Cyan, 1);
            return blobs;
        }

        /// <summary>The biggest blob (of the smaller side of Otsu) with its mean colour as HSV (hue 0-180, saturation and value 0-255)
        /// and its mean gray intensity; the result image frames it.</summary>
        public static Image<Bgr, byte> LocateBiggestBlob(this Image<Bgr, byte> image, out VisionObject blob, out HSV meanColor, out double meanIntensity)
        {
            using var binary = Foreground(image, null);
            var contour = OuterContours(binary).MaxBy(c => Cv2.ContourArea(c)) ?? throw new InvalidOperationException("No blob found.");
            using var mask = new Mat(binary.Size(), MatType.CV_8UC1, Scalar.All(0));
            Cv2.DrawContours(mask, new[] { contour }, 0, Scalar.All(255), -1);
            var mean = Cv2.Mean(image.Mat, mask);
            using var pixel = new Mat(1, 1, MatType.CV_32FC3, new Scalar(mean.Val0 / 255, mean.Val1 / 255, mean.Val2 / 255));
            Cv2.CvtColor(pixel, pixel, ColorConversionCodes.BGR2HSV);
            var hsv = pixel.Get<Vec3f>(0, 0);
            meanColor = new HSV { Hue = hsv.Item0 / 2, Saturation = hsv.Item1 * 255, Value = hsv.Item2 * 255 };
            meanIntensity = 0.114 * mean.Val0 + 0.587 * mean.Val1 + 0.299 * mean.Val2;
            blob = ToBlob(contour, 0);
            return WithBlobs(image, new[] { blob });
        }

        /// <summary>Splits touching blobs: the foreground (Otsu when <paramref name="binarize"/>, else the non-zero pixels; inverted when asked)
        /// opened with a <paramref name="kernelSize"/> square, seeded where the distance to the background passes 70% of its blob's peak, flooded
        /// by OpenCV's watershed on the image. Each seed's region is a blob (Blob_i).</summary>
        public static Image<Bgr, byte> Watershed(Image<Bgr, byte> source, out List<VisionObject> detectedBlobs, int kernelSize, bool binarize, bool invertValues, int preprocessIterations)
        {
            using var foreground = GrayMat(source);
            Cv2.Threshold(foreground, foreground, 0, 255, binarize ? ThresholdTypes.Binary | ThresholdTypes.Otsu : ThresholdTypes.Binary);
            if (invertValues)
                Cv2.BitwiseNot(foreground, foreground);
            using var kernel = Cv2.GetStructuringElement(MorphShapes.Rect, new OpenCvSharp.Size(kernelSize, kernelSize));
            Cv2.MorphologyEx(foreground, foreground, MorphTypes.Open, kernel, iterations: preprocessIterations);

            using var distance = new Mat();
            using var blobLabels = new Mat();
            Cv2.DistanceTransform(foreground, distance, DistanceTypes.L2, DistanceTransformMasks.Mask5);
            var peaks = new float[Cv2.ConnectedComponents(foreground, blobLabels)];
            blobLabels.GetArray(out int[] blobOf);
            distance.GetArray(out float[] depth);
            for (var i = 0; i < blobOf.Length; i++)
                peaks[blobOf[i]] = Math.Max(peaks[blobOf[i]], depth[i]);
            using var seeds = new Mat(foreground.Size(), MatType.CV_8UC1);
            seeds.SetArray(blobOf.Select((b, i) => b > 0 && depth[i] > 0.7 * peaks[b] ? (byte)255 : (byte)0).ToArray());

            // Seeds are labels 1..n-1, the background n, the rest of the foreground 0 (to flood).
            using var markers = new Mat();
            using var background = new Mat();
            var seedCount = Cv2.ConnectedComponents(seeds, markers);
            Cv2.BitwiseNot(foreground, background);
            markers.SetTo(Scalar.All(seedCount), background);
            Cv2.Watershed(source.Mat, markers);
            detectedBlobs = new List<VisionObject>();
            using var region = new Mat();
            for (var label = 1; label < seedCount; label++)
            {
                Cv2.Compare(markers, Scalar.All(label), region, CmpTypes.EQ);
                var contour = OuterContours(region).MaxBy(c => Cv2.ContourArea(c));
                if (contour != null)
                    detectedBlobs.Add(ToBlob(contour, detectedBlobs.Count));
            }
            return WithBlobs(source, detectedBlobs);
        }

        /// <summary>The tiles (Tile_i) of an upright chessboard. Its dark tiles are the 4-connected blobs of the dark side of Otsu that fill
        /// their box and are about as large as the median one; their union is the board, cut into cells of about the median tile's size.</summary>
        public static Image<Bgr, byte> LocateChessboardTiles(Image<Bgr, byte> image, out List<VisionObject> tiles)
        {
            using var dark = Foreground(image, true);
            var squares = Cv2.ConnectedComponentsEx(dark, OpenCvSharp.PixelConnectivity.Connectivity4).Blobs.Skip(1)
                             .Where(b => b.Area >= 0.8 * b.Width * b.Height).Select(b => b.Rect).ToList();
            var side = squares.Select(r => (r.Width + r.Height) / 2.0).OrderBy(s => s).ElementAtOrDefault(squares.Count / 2);
            squares = squares.Where(r => Math.Abs(r.Width - side) < side / 4 && Math.Abs(r.Height - side) < side / 4).ToList();
            tiles = new List<VisionObject>();
            if (squares.Count > 0)
            {
                var board = squares.Aggregate((a, b) => a.Union(b));
                int columns = (int)Math.Round(board.Width / side), rows = (int)Math.Round(board.Height / side);
                for (var row = 0; row < rows; row++)
                {
                    for (var column = 0; column < columns; column++)
                    {
                        int left = board.X + board.Width * column / columns, top = board.Y + board.Height * row / rows;
                        int right = board.X + board.Width * (column + 1) / columns, bottom = board.Y + board.Height * (row + 1) / rows;
                        var corners = new[] { new Point(left, top), new Point(right, top), new Point(right, bottom), new Point(left, bottom) };
                        tiles.Add(new VisionObject($"Tile_{tiles.Count}", new RectangleInfo(corners, 0, (right - left) * (bottom - top))));
                    }
                }
            }
            return WithBlobs(image, tiles);
        }

        #endregion

        #region Plumbing of the processors

        /// <summary>The Otsu foreground of the gray image: the bright side, the dark one when <paramref name="invert"/>, the smaller one when null.</summary>
        private static Mat Foreground<TColor, TDepth>(Image<TColor, TDepth> image, bool? invert)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var binary = GrayMat(image);
            Cv2.Threshold(binary, binary, 0, 255, ThresholdTypes.Binary | ThresholdTypes.Otsu);
            if (invert ?? Cv2.CountNonZero(binary) > binary.Total() / 2)
                Cv2.BitwiseNot(binary, binary);
            return binary;
        }

        private static CvPoint[][] OuterContours(Mat binary)
        {
            Cv2.FindContours(binary, out var contours, out _, RetrievalModes.External, ContourApproximationModes.ApproxSimple);
            return contours;
        }

        private static VisionObject ToBlob(CvPoint[] contour, int index)
        {
            var corners = Cv2.MinAreaRect(contour).Points();
            var tilt = (Math.Atan2(corners[1].Y - corners[0].Y, corners[1].X - corners[0].X) * 180 / Math.PI % 90 + 90) % 90;
            var vertices = corners.Select(p => Point.Round(new PointF(p.X, p.Y)));
            return new VisionObject($"Blob_{index}", new RectangleInfo(vertices, tilt > 45 ? tilt - 90 : tilt, Cv2.ContourArea(contour)) { Index = (uint)index });
        }

        private static Image<Bgr, byte> WithBlobs(Image<Bgr, byte> image, IEnumerable<VisionObject> blobs)
        {
            var result = image.Clone();
            foreach (var blob in blobs)
                DrawRotatedRectangle(ref result, ((RectangleInfo)blob.BlobInfo).Vertices, Color.Cyan, 2);
            return result;
        }

        private static Point2d ToPoint2d(Point2f point) => new(point.X, point.Y);

        #endregion
    }
}
