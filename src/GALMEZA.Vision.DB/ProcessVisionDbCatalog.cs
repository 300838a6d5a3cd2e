/*
 * Maps each process type to the search zone shapes it accepts and to its ordered parameters, each
 * a name, a default as text and a restricted flag. The shape check, the default lookup and new
 * ProcessMethod entities all read this one table, and VisionProcessParametersBase.Load falls back
 * to GetDefaultValue for any value a step lacks. Small helpers build the lists so that related
 * methods share their leading parameters. CreateProcessMethod indexes the table directly and
 * throws for a type with no entry, where IsValidForProcess returns false and GetDefaultValue
 * returns null. For a known type without the named parameter, FirstOrDefault gives a default tuple
 * whose Default is null.
 */
namespace GALMEZA.Vision.DB
{
    /// <summary>
    /// Every process method: the search zone shapes it runs on, and its parameters with their defaults
    /// (the names the processors' parameter classes read).
    /// </summary>
    public static class ProcessVisionDbCatalog
    {
        /// <summary>Blob counts take rectangles (plain or as connected components) and a point to index from.</summary>
        private static readonly ShapeType[] BlobShapes = Shapes(ShapeType.Rectangle, ShapeType.None, ShapeType.Point);
        /// <summary>
        /// BlobShapes must stay declared above this field: static initializers run in textual
        /// order, so moving it below would give the blob entries null shape arrays. List order
        /// becomes each parameter's Position. FiducialIdentification, for example, has Percentage,
        /// MatchType and CompensateAngle at 0 to 2 and the contour filter at 3 to 5. LineCount gets
        /// 3 Canny + 5 Hough + its own 3 = 11 parameters, and PointerAngle gets 5 + 4 = 9. StepId's
        /// null default makes Load leave StepId unchanged when a step has no value for it.
        /// </summary>
        private static readonly Dictionary<ProcessType, (ShapeType[] Shapes, (string Name, string Default, bool Restricted)[] Parameters)> Methods = new()
        {
            [ProcessType.EdgeFind] = (Shapes(ShapeType.Rectangle), Parameters()),
            [ProcessType.Search] = (Shapes(ShapeType.Rectangle), Parameters()),
            [ProcessType.Color] = (Shapes(ShapeType.Rectangle), Parameters()),
            [ProcessType.Intensity] = (Shapes(ShapeType.Rectangle), Parameters()),
            [ProcessType.AutoFocus] = (Shapes(ShapeType.Rectangle), Parameters()),
            [ProcessType.Fiducial] = (Shapes(ShapeType.Rectangle), Parameters()),
            [ProcessType.TemplateMatch] = (Shapes(ShapeType.DualRectangle), Parameters(("Percentage", "80", false), ("MatchType", "CcoeffNormed", false))),
            [ProcessType.FiducialIdentification] = (Shapes(ShapeType.DualRectangle), Parameters(("Percentage", "80", false), ("MatchType", "CcoeffNormed", false), ("CompensateAngle", "false", false)).Concat(Contours()).ToArray()),
            [ProcessType.ContourBlobCount] = (BlobShapes, BlobCount(Contours())),
            [ProcessType.WaterShedBlobCount] = (BlobShapes, BlobCount(("KernelSize", "3", false), ("Binarize", "true", false), ("InvertValues", "false", false), ("PreprocessIterations", "1", false))),
            [ProcessType.TilesCount] = (BlobShapes, BlobCount()),
            [ProcessType.LineCount] = (Shapes(ShapeType.Rectangle), HoughLines(true, ("ExpectedMin", "1", true), ("ExpectedMax", "1", true), ("LineMergeDistance", "10", false))),
            [ProcessType.BlobColor] = (Shapes(ShapeType.Rectangle), Parameters(("Hue", "0", true), ("Saturation", "255", true), ("Value", "255", true),
                ("HueLowerOffset", "10", false), ("HueUpperOffset", "10", false), ("SaturationLowerOffset", "60", false), ("SaturationUpperOffset", "60", false), ("ValueLowerOffset", "60", false), ("ValueUpperOffset", "60", false))),
            [ProcessType.BlobInfo] = (Shapes(ShapeType.Rectangle), Parameters(("MinArea", "0", true), ("MaxArea", "1000000", true))),
            [ProcessType.BlobIntensity] = (Shapes(ShapeType.Rectangle), Parameters(("MinIntensity", "0", true), ("MaxIntensity", "255", true))),
            [ProcessType.TextRecognition] = (Shapes(ShapeType.Rectangle), Parameters(("ExpectedText", "", true), ("UseRegex", "false", false), ("RemoveSpaces", "false", false), ("EngineMode", "Default", false), ("Language", "eng", false))),
            [ProcessType.PointerCenterLine] = (Shapes(ShapeType.Annulus), HoughLines(true)),
            [ProcessType.PointerAngle] = (Shapes(ShapeType.Annulus, ShapeType.None), HoughLines(false, ("StepId", null, true), ("MinAngle", "-5", true), ("MaxAngle", "5", true), ("DisplayLines", "false", false))),
            [ProcessType.BriskTemplateMatch] = (Shapes(ShapeType.Rectangle), FeatureMatch()),
            [ProcessType.ORBTemplateMatch] = (Shapes(ShapeType.Rectangle), FeatureMatch()),
            [ProcessType.SIFTTemplateMatch] = (Shapes(ShapeType.Rectangle), FeatureMatch()),
            [ProcessType.AKAZETemplateMatch] = (Shapes(ShapeType.Rectangle), FeatureMatch())
        };

        /// <summary>
        /// The table's keys; alias names share values, so each method appears once.
        /// </summary>
        public static IEnumerable<ProcessType> ProcessTypes => Methods.Keys;

        /// <summary>Whether a search zone of the shape can be used by a process of the type.</summary>
        public static bool IsValidForProcess(ProcessType type, ShapeType shape) => Methods.TryGetValue(type, out var method) && method.Shapes.Contains(shape);

        /// <summary>The process method of the type, as a new entity with its parameters.</summary>
        public static ProcessMethod CreateProcessMethod(ProcessType type) => new()
        {
            Type = type,
            ProcessParameters = Methods[type].Parameters
                .Select((p, i) => new ProcessParameter { Name = p.Name, Position = i, DefaultValue = p.Default, IsRestricted = p.Restricted })
                .ToList()
        };

        /// <summary>The default value of a parameter of the type, or null when the type has no parameter of that name.</summary>
        public static string GetDefaultValue(ProcessType type, string parameterName)
            => Methods.TryGetValue(type, out var method) ? method.Parameters.FirstOrDefault(p => p.Name == parameterName).Default : null;

        /// <summary>
        /// Blob counts share ExpectedMin and ExpectedMax (restricted, default 1), ShowIndices and
        /// SweepDirection, placed before the method's own parameters. ContourBlobCount therefore
        /// has seven parameters and TilesCount four.
        /// </summary>
        private static (string, string, bool)[] BlobCount(params (string, string, bool)[] parameters)
            => Parameters(("ExpectedMin", "1", true), ("ExpectedMax", "1", true), ("ShowIndices", "false", false), ("SweepDirection", "TopToBottom", false)).Concat(parameters).ToArray();

        /// <summary>
        /// The contour area filter shared by ContourBlobCount and FiducialIdentification. Its names
        /// match FiducialTemplateMatchParameters' InvertValues, MinArea and MaxArea.
        /// </summary>
        private static (string, string, bool)[] Contours() => Parameters(("InvertValues", "false", false), ("MinArea", "20", false), ("MaxArea", "1000000", false));
        /// <summary>The Hough transform's parameters (with Canny's first when <paramref name="canny"/>), then the given ones.</summary>
        private static (string, string, bool)[] HoughLines(bool canny, params (string, string, bool)[] parameters)
            => (canny ? Parameters(("KernelSize", "3", false), ("CannyLowerThreshold", "50", false), ("CannyUpperThreshold", "150", false)) : Parameters())
                .Concat(Parameters(("RhoResolution", "1", false), ("ThetaResolution", "1", false), ("IntersectionsThreshold", "30", false), ("MinLineLength", "30", false), ("MaxGapBetweenLines", "10", false)))
                .Concat(parameters).ToArray();
        /// <summary>
        /// Shared by the four feature match types; FeatureMatchParameters picks the detector from
        /// the process type, not from a parameter.
        /// </summary>
        private static (string, string, bool)[] FeatureMatch() => Parameters(("UniquenessThreshold", "0.8", false), ("MinValidKeyPoints", "10", true));
        /// <summary>
        /// Shapes and Parameters just return their params array, so table entries can list items
        /// inline.
        /// </summary>
        private static ShapeType[] Shapes(params ShapeType[] shapes) => shapes;

        /// <summary>
        /// With no arguments this gives an empty array, so the plain rectangle steps have no
        /// parameters and GetDefaultValue returns null for them.
        /// </summary>
        private static (string, string, bool)[] Parameters(params (string, string, bool)[] parameters) => parameters;
    }
}
