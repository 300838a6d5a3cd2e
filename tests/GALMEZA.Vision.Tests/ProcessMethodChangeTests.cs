/*
 * Checks that VProcessTypeUtilities.ChangeProcessMethod moves a stored process from template match
 * to contour blob count. It must rewrite the inspection step's zones and parameter values for the
 * new method and leave the fiducial step as it was. The process is saved in a new database file,
 * changed and saved again, then loaded in a second context. The assertions therefore read what was
 * persisted, not the objects tracked by the first context.
 */
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Core.Utilities.ROI;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Services;
using GALMEZA.Vision.Utilities;
using Microsoft.EntityFrameworkCore;
using System.Drawing;
using Xunit;

namespace GALMEZA.Vision.Tests
{
    public class ProcessMethodChangeTests
    {
        private static SearchZone Zone(int position, IEnumerable<Coordinate> coordinates, ShapeType shape)
            => new() { Position = position, ShapeType = shape, Coordinates = coordinates.ToList() };

        [Fact]
        public void ChangeProcessMethod_AdaptsZonesAndParameters_AndLeavesTheFiducialStep()
        {
            // A GUID in the name gives each run its own database file.
            var file = Path.Combine(Path.GetTempPath(), $"vision-{Guid.NewGuid():N}.db");
            int processId;
            using (var context = new VDatabaseService(file))
            {
                // The parameters are included so that the fiducial step can be given a value for
                // every template match parameter.
                var templateMatch = context.ProcessMethods.Include(m => m.ProcessParameters).Single(m => m.Type == ProcessType.TemplateMatch);
                // The dual's outer rectangle is 100x100 and its inner rectangle is (10, 20, 30,
                // 40); that inner rectangle is what the adapted zone must become.
                var dual = new DualRectangularRoiDefinition(new Rectangle(0, 0, 100, 100), new Rectangle(10, 20, 30, 40));
                var process = new Vprocess { Name = "P", ProcessMethod = templateMatch };
                // The fiducial step gets the dual zone and "50" for every parameter; none of these
                // may change.
                process.Vsteps.Add(new Vstep { Name = "Fiducial", IsFiducial = true, SearchZones = { Zone(0, dual.ToDbCoordinates(), ShapeType.DualRectangle) },
                    ProcessParamValues = templateMatch.ProcessParameters.Select(p => new ProcessParamValue { ProcessParameter = p, Value = "50" }).ToList() });
                // The inspection step has three zones at positions 0, 1 and 2: a rectangle, the
                // dual and an annulus. Only a plain rectangle fits contour blob count.
                process.Vsteps.Add(new Vstep
                {
                    Name = "Inspection",
                    SearchZones =
                    {
                        Zone(0, new RectangularRoiDefinition(new Rectangle(5, 5, 10, 10)).ToDbCoordinates(), ShapeType.Rectangle),
                        Zone(1, dual.ToDbCoordinates(), ShapeType.DualRectangle),
                        Zone(2, new AnnulusRoiDefinition(new PointF(50, 50), 10, 20).ToDbCoordinates(), ShapeType.Annulus)
                    }
                });
                context.Vprocesses.Add(process);
                context.SaveChanges();

                // Zone 1 is already the inner rectangle in memory, before the second save.
                VProcessTypeUtilities.ChangeProcessMethod(context, process, ProcessType.ContourBlobCount);
                Assert.Equal(new Rectangle(10, 20, 30, 40), ROIUtilities.GetRoiDefinition(process.Vsteps[1].SearchZones[1]).ToIntegerEnclosingRectangle());
                context.SaveChanges();
                processId = process.Id;
            }

            // A new context over the same file, so nothing is served from the first context's
            // tracked entities.
            using (var context = new VDatabaseService(file))
            {
                var process = context.Vprocesses.Include(p => p.ProcessMethod)
                    .Include(p => p.Vsteps).ThenInclude(s => s.SearchZones).ThenInclude(z => z.Coordinates)
                    .Include(p => p.Vsteps).ThenInclude(s => s.ProcessParamValues).ThenInclude(v => v.ProcessParameter)
                    .Single(p => p.Id == processId);
                Assert.Equal(ProcessType.ContourBlobCount, process.ProcessMethod.Type);

                var inspection = process.Vsteps.Single(s => !s.IsFiducial);
                // The value names, ordered by parameter position, must equal the contour blob
                // count parameter names in catalog order. Each new parameter therefore has exactly
                // one value, and no template match value is left over.
                Assert.Equal(ProcessVisionDbCatalog.CreateProcessMethod(ProcessType.ContourBlobCount).ProcessParameters.Select(p => p.Name),
                    inspection.ProcessParamValues.OrderBy(v => v.ProcessParameter.Position).Select(v => v.ProcessParameter.Name));
                Assert.All(inspection.SearchZones, z => Assert.Equal(ShapeType.Rectangle, z.ShapeType));
                // The three zones become two plain rectangles at positions 0 and 1.
                Assert.Equal(new[] { 0, 1 }, inspection.SearchZones.Select(z => z.Position).OrderBy(p => p));
                var adapted = inspection.SearchZones.Single(z => z.Position == 1);
                Assert.Equal(new Rectangle(10, 20, 30, 40), ROIUtilities.GetRoiDefinition(adapted).ToIntegerEnclosingRectangle());
                // The adapted zone is stored as a rectangle with two coordinates.
                Assert.Equal(2, adapted.Coordinates.Count);

                var fiducial = process.Vsteps.Single(s => s.IsFiducial);
                // The fiducial step keeps its dual zone and its "50" values after the change.
                Assert.Equal(ShapeType.DualRectangle, fiducial.SearchZones.Single().ShapeType);
                Assert.All(fiducial.ProcessParamValues, v => Assert.Equal("50", v.Value));
            }
        }
    }
}
