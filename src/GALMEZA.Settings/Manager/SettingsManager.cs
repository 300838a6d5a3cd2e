using System.Text.Json;

namespace GALMEZA.Settings.Manager
{
    /// <summary>
    /// The settings of the program, read from <see cref="VisionSettingsFile"/> beside it; a caller may replace them in code.
    /// </summary>
    public class SettingsManager
    {
        public const string VisionSettingsFile = "visionsettings.json";

        private static readonly Lazy<SettingsManager> _instance = new(() => new SettingsManager());

        public static SettingsManager Instance => _instance.Value;

        public VisionSettings VisionSettings { get; set; }

        private SettingsManager()
        {
            var path = Path.Combine(AppContext.BaseDirectory, VisionSettingsFile);
            VisionSettings = File.Exists(path) ? JsonSerializer.Deserialize<VisionSettings>(File.ReadAllText(path)) : null;
        }
    }
}
