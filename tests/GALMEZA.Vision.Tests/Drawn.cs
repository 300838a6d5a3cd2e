using System.Drawing;
using System.Globalization;
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Interfaces;
using GALMEZA.Vision.ImageProcessing;
using OpenCvSharp;
using Point = System.Drawing.Point;

namespace GALMEZA.Vision.Tests
{
    /// <summary>Images drawn in the tests, and steps built in code and run through <see cref="ImageProcessingRunner"/> (on copies of the images).</summary>
    internal static class Drawn
    {
        /// <summary>
        /// Mat(150, 200) is 150 rows by 200 columns, so the image is 200 wide and 150 high, with
        /// every BGR channel set to the background.
        /// </summary>
        public static Bitmap Image(Action<Mat> draw, double background = 0)
        {
            using var image = new Image<Bgr, byte>(new Mat(150, 200, MatType.CV_8UC3, Scalar.All(background)));
            draw(image.Mat);
            return image.ToBitmap();
        }

        /// <summary>A step of a process of the type, a search zone per ROI (positions in order) and the parameter values given by name.</summary>
        public static Vstep Step(ProcessType type, IEnumerable<IRoiDefinition> rois, params (string Name, object Value)[] values)
        {
            // Each given name must match exactly one parameter of the method, because Single
            // throws for an unknown name.
            var method = ProcessVisionDbCatalog.CreateProcessMethod(type);
            return new Vstep
            {
                Id = 1,
                Process = new Vprocess { ProcessMethod = method },
                SearchZones = rois.Select((roi, i) => new SearchZone { Position = i, ShapeType = roi.RoiType, Coordinates = roi.ToDbCoordinates().ToList() }).ToList(),
                ProcessParamValues = values.Select(v => new ProcessParamValue
                {
                    ProcessParameter = method.ProcessParameters.Single(p => p.Name == v.Name),
                    Value = Convert.ToString(v.Value, CultureInfo.InvariantCulture)
                }).ToList()
            };
        }

        /// <summary>
        /// With preprocess true, the step's preprocesses run before the process. The offset and
        /// rotation are the ones the ROI of the model reports.
        /// </summary>
        public static IProcessResult Run(Vstep step, Bitmap reference, Bitmap capture, IVisionObjectManager manager = null, Point offset = default, int rotation = 0, bool preprocess = true)
        {
            using var model = new ProcessModel(step, new ProcessBitmapSet(new ProcessBitmapSet(reference, capture)), DataOutsideRoiCondition.Keep,
                new ExplicitProcessParameters(preprocess, offset, rotation, ProcessImageType.Capture));
            return ImageProcessingRunner.ProcessImage(model, null, manager);
        }
    }
}
