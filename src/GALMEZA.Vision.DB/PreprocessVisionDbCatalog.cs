/*
 * Holds every pre-processing type's parameter names and default strings in one table and builds
 * database entities from it. CreatePreprocessMethod turns one entry into a method whose parameters
 * take their table index as Position, and CreatePreprocessMethods does this for every key.
 * GeneratePreprocess builds an enabled preprocess whose values come from a given dictionary or
 * else from the defaults. Given values are turned into strings with the invariant culture, so a
 * double such as 0.2 is stored as "0.2" whatever the machine's culture.
 */
using System.Globalization;

namespace GALMEZA.Vision.DB
{
    /// <summary>
    /// Every pre-processing method with its parameters, in the order <c>ImagePreProcessing</c> reads them, and their defaults.
    /// </summary>
    public static class PreprocessVisionDbCatalog
    {
        /// <summary>
        /// The order of each array is significant, because a parameter's index becomes its
        /// Position. For Binarize, threshold is 0, preserveThreshold is 1 and truncate is 2. An
        /// empty array gives a method with no parameters.
        /// </summary>
        private static readonly Dictionary<PreprocessType, (string Name, string Default)[]> Methods = new()
        {
            [PreprocessType.None] = new (string, string)[0],
            [PreprocessType.ExtractPlane] = new[] { ("planeType", "Green") },
            [PreprocessType.ToGrayscale] = new (string, string)[0],
            [PreprocessType.Binarize] = new[] { ("threshold", "128"), ("preserveThreshold", "true"), ("truncate", "false") },
            [PreprocessType.SetBrightnessContrastGamma] = BrightnessContrastGamma(""),
            [PreprocessType.SetBrightnessContrastGamma_Clone] = BrightnessContrastGamma(""),
            [PreprocessType.SetBrightnessContrastGammaPerChannel] = BrightnessContrastGamma("", "Red", "Green"),
            [PreprocessType.SetBrightnessContrastGammaPerChannel_Clone] = BrightnessContrastGamma("", "Red", "Green"),
            [PreprocessType.Denoise] = new[] { ("kernelSize", "3"), ("filter", "Gaussian") },
            [PreprocessType.AdaptiveFilterDenoise] = new[] { ("kernelSize", "7"), ("filterStrength", "10"), ("searchWindow", "21") },
            [PreprocessType.BilateralFilterDenoise] = new[] { ("d", "9"), ("sigmaColor", "75"), ("sigmaSpace", "75") },
            [PreprocessType.SelectBitwiseOperation] = new[] { ("operation", "LogicalNot"), ("secondImagePath", ""), ("usePixelValue", "false"), ("red", "0"), ("green", "0"), ("blue", "0") },
            [PreprocessType.SelectMorphoOperation] = new[] { ("operation", "Dilation"), ("kernelSize", "3"), ("iterations", "1") },
            [PreprocessType.SelectComparisonOperation] = new[] { ("operation", "ValueGreater"), ("red", "128"), ("green", "128"), ("blue", "128") },
            [PreprocessType.SelectMathOperation] = new[] { ("operation", "Addition"), ("red", "0"), ("green", "0"), ("blue", "0") },
            [PreprocessType.SelectAdvancedMorphoOperation] = new[] { ("operation", "RemoveSmallObjects"), ("applyCanny", "false"), ("kernelSize", "3"), ("blobAreaLimit", "100"), ("cannyLowerThreshold", "50"), ("cannyUpperThreshold", "100"), ("contourType", "External") },
            [PreprocessType.SelectEdgeDetectionOperation] = new[] { ("operation", "DetectEdgesCanny"), ("kernelSize", "3"), ("iterations", "1"), ("cannyLowerThreshold", "50"), ("cannyUpperThreshold", "150") },
            [PreprocessType.SelectTransformImage] = new[] { ("flipHorizontal", "false"), ("flipVertical", "false"), ("rotationAngle", "0"), ("scale", "1"), ("outlierRedValue", "0"), ("outlierGreenValue", "0"), ("outlierBlueValue", "0") },
            [PreprocessType.Sharpen] = new[] { ("connectivity", "Connectivity4") },
            [PreprocessType.HistogramEqualization] = new (string, string)[0],
            [PreprocessType.SetColorThreshold] = new[] { ("minValueRed", "0"), ("maxValueRed", "255"), ("minValueGreen", "0"), ("maxValueGreen", "255"), ("minValueBlue", "0"), ("maxValueBlue", "255"), ("useValueToFill", "false") },
            [PreprocessType.SetGrayThreshold] = new[] { ("minValue", "0"), ("maxValue", "128"), ("useValueToFill", "false") },
            [PreprocessType.SetThinning] = new[] { ("thinningType", "ZhangSuen") },
            [PreprocessType.LocalVarianceThreshold] = new[] { ("kernelSize", "15"), ("mean", "0.2"), ("stdev", "0"), ("method", "Niblack") },
            [PreprocessType.Normalize] = new (string, string)[0],
            [PreprocessType.HysteresisThreshold] = new[] { ("minValue", "50"), ("maxValue", "150") },
            [PreprocessType.AdaptiveThreshold] = new[] { ("thresholdType", "GaussianC"), ("blockSize", "11"), ("param1", "2") },
            [PreprocessType.AdaptiveHistogramEqualization] = new[] { ("clipLimit", "2"), ("tileGridSize", "8") },
            [PreprocessType.SkewCorrection] = new[] { ("useCannyEdgeDetector", "false"), ("cannyLowerThreshold", "50"), ("customCannyHigherThreshold", "150") },
            [PreprocessType.UnsharpMasking] = new[] { ("kernelSize", "5"), ("weight", "1") },
            [PreprocessType.DCTDenoise] = new[] { ("blockSize", "16"), ("sigma", "15") }
        };

        /// <summary>The pre-processing methods, as new entities with their parameters (e.g. to fill a database).</summary>
        public static IEnumerable<PreprocessMethod> CreatePreprocessMethods() => Methods.Keys.Select(CreatePreprocessMethod);

        /// <summary>
        /// A type that is not a key of the table throws KeyNotFoundException. Each call builds new
        /// method and parameter objects, so two methods never share a parameter.
        /// </summary>
        public static PreprocessMethod CreatePreprocessMethod(PreprocessType type) => new()
        {
            Type = type,
            PreprocessParameters = Methods[type].Select((p, i) => new PreprocessParameter { Name = p.Name, Position = i, DefaultValue = p.Default }).ToList()
        };

        /// <summary>
        /// An enabled preprocess of the type with a value for each of its parameters: the one given by name, else the default.
        /// With <paramref name="addDefaultParams"/> its method also lists the parameter definitions.
        /// </summary>
        public static Preprocess GeneratePreprocess(PreprocessType type, bool addDefaultParams, Dictionary<string, object> paramValues)
        {
            // The method is built first so that each value can point at the parameter object it
            // belongs to.
            var method = CreatePreprocessMethod(type);
            // Dictionary keys that are not parameter names of the type are ignored, and a null
            // dictionary gives all defaults. For example, Binarize with threshold set to 100 gets
            // the values "100", "true" and "false".
            var preprocess = new Preprocess
            {
                IsEnabled = true,
                PreprocessMethod = method,
                PreprocessParamValues = method.PreprocessParameters.Select(p => new PreprocessParamValue
                {
                    PreprocessParameter = p,
                    Value = paramValues != null && paramValues.TryGetValue(p.Name, out var value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : p.DefaultValue
                }).ToList()
            };
            // The values are built before the list is emptied, so each value still points at its
            // parameter even when the method no longer lists the parameters.
            if (!addDefaultParams)
                method.PreprocessParameters = new List<PreprocessParameter>();
            return preprocess;
        }

        /// <summary>
        /// Each channel suffix gives three parameters in the order brightness, contrast, gamma,
        /// with defaults "0", "1" and "1". For example, "", "Red" and "Green" give nine parameters:
        /// brightness, contrast, gamma, brightnessRed, contrastRed, gammaRed, brightnessGreen,
        /// contrastGreen and gammaGreen. Each call returns a new array.
        /// </summary>
        private static (string, string)[] BrightnessContrastGamma(params string[] channels)
            => channels.SelectMany(c => new[] { ("brightness" + c, "0"), ("contrast" + c, "1"), ("gamma" + c, "1") }).ToArray();
    }
}
