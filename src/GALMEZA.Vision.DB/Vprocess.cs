namespace GALMEZA.Vision.DB
{
    /// <summary>
    /// A vision process: its method, its preprocesses and its steps (at most one of them fiducial).
    /// </summary>
    public partial class Vprocess
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int ProcessMethodId { get; set; }
        public ProcessMethod ProcessMethod { get; set; }
        public List<Vstep> Vsteps { get; set; } = new();
        public List<Preprocess> Preprocesses { get; set; } = new();

        /// <summary>A reference image path set explicitly instead of the one in the process directory.</summary>
        public string ExplicitReferencePath { get; set; }

        /// <summary>Capture image paths set explicitly, one per nest (nest 1 first).</summary>
        public List<string> ExplicitCapturePaths { get; set; } = new();

        public bool HasExplicitReferencePath => !string.IsNullOrEmpty(ExplicitReferencePath);

        public bool HasExplicitCapturePath(int nest) => !string.IsNullOrEmpty(GetExplicitCapturePath(nest));

        public string GetExplicitCapturePath(int nest) => nest >= 1 && nest <= ExplicitCapturePaths.Count ? ExplicitCapturePaths[nest - 1] : null;

        public Vstep GetFiducialStep() => Vsteps.FirstOrDefault(s => s.IsFiducial);

        /// <summary>Whether a fiducial step exists with at least one enabled search zone.</summary>
        public bool HasRunnableFiducialStep() => GetFiducialStep()?.SearchZones.Any(z => z.IsEnabled) == true;
    }
}
