using GALMEZA.Settings.Manager;
using Microsoft.EntityFrameworkCore;

namespace GALMEZA.Vision.DB.Services
{
    /// <summary>
    /// The vision database (SQLite file of the vision settings): processes, steps, search zones, preprocesses and
    /// the process and preprocess methods of the catalogs.
    /// </summary>
    public class VDatabaseService : DbContext
    {
        private readonly string _databaseFile;

        public DbSet<Vprocess> Vprocesses { get; set; }
        public DbSet<SearchZone> SearchZones { get; set; }
        public DbSet<Coordinate> Coordinates { get; set; }
        public DbSet<PreprocessMethod> PreprocessMethods { get; set; }
        public DbSet<ProcessMethod> ProcessMethods { get; set; }
        public DbSet<ProcessParamValue> ProcessParamValues { get; set; }

        public VDatabaseService() : this(SettingsManager.Instance.VisionSettings.DatabaseFile)
        {
        }

        public VDatabaseService(string databaseFile)
        {
            _databaseFile = databaseFile;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(databaseFile)));
            if (!Database.EnsureCreated())
                return;

            ProcessMethods.AddRange(ProcessVisionDbCatalog.ProcessTypes.Select(ProcessVisionDbCatalog.CreateProcessMethod));
            PreprocessMethods.AddRange(PreprocessVisionDbCatalog.CreatePreprocessMethods());
            SaveChanges();
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
            => optionsBuilder.UseSqlite($"Data Source={_databaseFile}");

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Vstep>().HasOne(s => s.Process).WithMany(p => p.Vsteps).HasForeignKey(s => s.VprocessId);
        }

        /// <summary>
        /// Links the process to the method of the type and gives each non-fiducial step the method's parameter values:
        /// the defaults, except that a restricted parameter keeps the step's value of the same name unless <paramref name="updateRestrictedParameters"/>.
        /// Changes are saved by the caller.
        /// </summary>
        public void ChangeProcessMethod(Vprocess process, ProcessType type, bool updateRestrictedParameters)
        {
            var method = ProcessMethods.Include(m => m.ProcessParameters).Single(m => m.Type == type);
            process.ProcessMethod = method;

            foreach (var step in process.Vsteps.Where(s => !s.IsFiducial))
            {
                var oldValues = step.ProcessParamValues.Where(v => v.ProcessParameter != null)
                                                       .GroupBy(v => v.ProcessParameter.Name)
                                                       .ToDictionary(g => g.Key, g => g.First().Value);
                ProcessParamValues.RemoveRange(step.ProcessParamValues);
                step.ProcessParamValues = method.ProcessParameters.OrderBy(p => p.Position).Select(p => new ProcessParamValue
                {
                    ProcessParameter = p,
                    Value = p.IsRestricted && !updateRestrictedParameters && oldValues.TryGetValue(p.Name, out var kept) ? kept : p.DefaultValue
                }).ToList();
            }
        }

        public void DeleteSearchZone(SearchZone searchZone) => SearchZones.Remove(searchZone);

        public void DeleteCoordinates(IEnumerable<Coordinate> coordinates) => Coordinates.RemoveRange(coordinates.ToList());

        /// <summary>Adds the coordinate to the search zone, at <paramref name="position"/> when given.</summary>
        public void CreateCoordinate(Coordinate coordinate, SearchZone searchZone, int? position)
        {
            coordinate.Position = position ?? coordinate.Position;
            searchZone.Coordinates.Add(coordinate);
            Coordinates.Add(coordinate);
        }
    }
}
