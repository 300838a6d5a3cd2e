// The README's example: a host program that runs an inspection step of a process with a fiducial step.
// It draws a reference and a capture (the part shifted and turned) into a data folder, runs the step and
// prints the result. Usage: dotnet run --project examples/GALMEZA.Vision.Example [data folder]
using System.Data;
using System.Drawing;
using GALMEZA.Settings.Manager;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Interfaces;
using GALMEZA.Vision.Enums;
using GALMEZA.Vision.Managers;
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Services;

var data = Path.GetFullPath(args.FirstOrDefault() ?? Path.Combine(Path.GetTempPath(), "galmeza-vision-example"));
SettingsManager.Instance.VisionSettings.DataBaseDirectory = data;

var process = new Vprocess { Name = "Cover", ProcessMethod = ProcessVisionDbCatalog.CreateProcessMethod(ProcessType.TemplateMatch), ReferenceBitmap = Scene(0, Point.Empty) };
process.CaptureBitmaps[1] = Scene(6, new Point(18, 12));
AddStep(process, "Fiducial", true, new DualRectangularRoiDefinition(new Rectangle(5, 5, 110, 90), new Rectangle(20, 20, 70, 50)), ("CompensateAngle", "true"), ("Percentage", "60"));
var logo = AddStep(process, "Logo", false, new DualRectangularRoiDefinition(new Rectangle(135, 95, 90, 70), new Rectangle(150, 110, 50, 40)));

var paths = new PathManagerService();
paths.Manager.RegisterNode(process);

var service = new InspectionService(paths);
service.Run(new VisionProcessingParams(logo, ProcessImageType.Capture, 1, ProcessingServiceRunMode.Run, true));

var results = service.ResultService;
Console.WriteLine($"Passed: {results.Passed} (passed {results.PassedCount}, failed {results.FailedCount})");
Console.WriteLine($"Details: {results.RunDetails}");
foreach (DataRowView row in results.VObjDataView)
    Console.WriteLine(string.Join(" | ", row.Row.Table.Columns.Cast<DataColumn>().Select(c => $"{c.ColumnName}: {row[c.ColumnName]}")));
var image = Path.Combine(data, "result.bmp");
service.LastProcessResult.Bitmap.Save(image, System.Drawing.Imaging.ImageFormat.Bmp);
Console.WriteLine($"Result image: {image}");

// A dark scene with a fiducial mark (two bars) and a logo (a ring with a cross), turned and shifted for a capture.
static Bitmap Scene(float angle, Point shift)
{
    var bitmap = new Bitmap(240, 180);
    using var graphics = Graphics.FromImage(bitmap);
    graphics.Clear(Color.FromArgb(30, 30, 30));
    graphics.TranslateTransform(120 + shift.X, 90 + shift.Y);
    graphics.RotateTransform(angle);
    graphics.TranslateTransform(-120, -90);
    graphics.FillRectangle(Brushes.White, 30, 30, 50, 10);
    graphics.FillRectangle(Brushes.White, 30, 50, 50, 10);
    graphics.DrawEllipse(new Pen(Color.Orange, 5), 155, 112, 40, 36);
    graphics.FillRectangle(Brushes.SkyBlue, 172, 115, 6, 30);
    graphics.FillRectangle(Brushes.SkyBlue, 160, 127, 30, 6);
    return bitmap;
}

static Vstep AddStep(Vprocess process, string name, bool fiducial, IRoiDefinition zone, params (string Name, string Value)[] values)
{
    var method = ProcessVisionDbCatalog.CreateProcessMethod(fiducial ? ProcessType.FiducialIdentification : process.ProcessMethod.Type);
    var step = new Vstep
    {
        Id = process.Vsteps.Count + 1, Name = name, IsFiducial = fiducial, Process = process,
        SearchZones = { new SearchZone { ShapeType = zone.RoiType, Coordinates = zone.ToDbCoordinates().ToList() } },
        ProcessParamValues = method.ProcessParameters.Select(p => new ProcessParamValue
        {
            ProcessParameter = p,
            Value = values.FirstOrDefault(v => v.Name == p.Name).Value ?? p.DefaultValue
        }).ToList()
    };
    process.Vsteps.Add(step);
    return step;
}

/// <summary>The host's processing service: runs a step and reports it to its result service.</summary>
class InspectionService(PathManagerService paths) : ProcessingServiceBase(paths, new VisionObjectManager(), new VisionResultService(), null)
{
    public override double? LastResultTime { get; protected set; }
    public override IProcessResult LastProcessResult { get; protected set; }
    public void Run(VisionProcessingParams parameters) => RunStepBase(parameters);
}
