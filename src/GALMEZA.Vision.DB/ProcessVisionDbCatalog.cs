namespace GALMEZA.Vision.DB
{
    /// <summary>
    /// Every process method: the search zone shapes it runs on, and its parameters with their defaults
    /// (the names the processors' parameter classes read).
    /// </summary>
    public static class ProcessVisionDbCatalog
    {
        private static readonly Dictionary<ProcessType, (ShapeType[] Shapes, (string Name, string Default, bool Restricted)[] Parameters)> Methods = new()
        {
            [ProcessType.EdgeFind] = (Shapes(ShapeType.Rectangle), Parameters()),
            [ProcessType.Search] = (Shapes(ShapeType.Rectangle), Parameters()),
            [ProcessType.Color] = (Shapes(ShapeType.Rectangle), Parameters()),
            [ProcessType.Intensity] = (Shapes(ShapeType.Rectangle), Parameters()),
            [ProcessType.AutoFocus] = (Shapes(ShapeType.Rectangle), Parameters()),
            [ProcessType.Fiducial] = (Shapes(ShapeType.Rectangle), Parameters()),
            [ProcessType.TemplateMatch] = (Shapes(ShapeType.DualRectangle), Parameters(("Percentage", "80", false), ("MatchType", "CcoeffNormed", false))),
            [ProcessType.FiducialIdentification] = (Shapes(ShapeType.DualRectangle), Parameters(("Percentage", "80", false), ("MatchType", "CcoeffNormed", false), ("CompensateAngle", "false", false))),
            [ProcessType.ContourBlobCount] = (Shapes(ShapeType.Rectangle, ShapeType.None, ShapeType.Point), BlobCount())
        };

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

        private static (string, string, bool)[] BlobCount(params (string, string, bool)[] parameters)
            => Parameters(("ExpectedMin", "1", true), ("ExpectedMax", "1", true), ("ShowIndices", "false", false), ("SweepDirection", "TopToBottom", false)).Concat(parameters).ToArray();

        private static ShapeType[] Shapes(params ShapeType[] shapes) => shapes;

        private static (string, string, bool)[] Parameters(params (string, string, bool)[] parameters) => parameters;
    }
}
