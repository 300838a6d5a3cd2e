using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Models.ProcessResults;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;


namespace GALMEZA.Vision.Managers;

/// <summary>
/// Finds the fiducial offset and rotation by running the process's fiducial step over its enabled
/// search zones.
/// </summary>
[SupportedOSPlatform("Windows")]
public class FiducialManager
{
    #region Properties

    public Vprocess? Process { get; private set; }
    public Vstep? FiducialStep { get; private set; }
    public ProcessBitmapSet? BitmapSet { get; private set; }
    public bool HasFiducialStep => FiducialStep != null;

    #endregion

    #region Constructor

    /// <summary>
    /// Until SetProcessReference is called, GetFiducialData returns only the default result.
    /// </summary>
    public FiducialManager()
    {
        Process = null;
    }

    public FiducialManager(Vprocess process)
    {
        SetProcessReference(process);
    }

    public void SetProcessReference(Vprocess process)
    {
        Process = process ?? throw new ArgumentNullException(nameof(process));

        // This may leave FiducialStep null when the process has none, and HasFiducialStep then
        // reports false.
        FiducialStep = Process.GetFiducialStep();
    }

    #endregion

    #region Function

    /// <summary>
    /// Gets fiducial result by run vision on fiducial step with new set process and pic
    /// </summary>
    /// <param name="forProcess"> process to get fiducial result</param>
    /// <param name="selectedRoiPosition"> Selected ROI position to run vision with. If null all roi will be applied</param>
    public FiducialResult GetFiducialData(Vprocess forProcess, int? selectedRoiPosition = null)
    {
        // Only the process and step are replaced; the bitmap set from an earlier SetBitmapSet call
        // is reused.
        SetProcessReference(forProcess);

        return GetFiducialData(selectedRoiPosition);
    }

    /// <summary>
    /// Gets fiducial result by run vision on fiducial step with new set process and pic asynchronously
    /// </summary>
    /// <param name="forProcess"> process to get fiducial result</param>
    /// <param name="selectedRoiPosition"> Selected ROI position to run vision with. If null all roi will be applied</param>
    public async Task<FiducialResult> GetFiducialDataAsync(Vprocess forProcess, int? selectedRoiPosition = null)
    {
        SetProcessReference(forProcess);

        return await GetFiducialDataAsync(selectedRoiPosition);
    }

    /// <summary>
    /// A null set is accepted here; later runs then return the default result.
    /// </summary>
    public void SetBitmapSet(ProcessBitmapSet processBitmapSet)
    {
        BitmapSet = processBitmapSet;
    }

    /// <summary>
    /// Run vision on fiducial step and return fiducial result.
    /// </summary>
    public FiducialResult GetFiducialData(int? selectedRoiPosition = null)
    {
        // With no fiducial step or no bitmap set, the default result is returned rather than
        // throwing.
        if (FiducialStep == null || !HasFiducialStep || BitmapSet == null)
            return FiducialResult.GetDefaultResult();

        IEnumerable<SearchZone> fiducialZones = GetEnabledFiducialZones(selectedRoiPosition);
        foreach (SearchZone fiducialZone in fiducialZones)
        {
            // Each run covers only this zone, through selectedRoiPosition in the parameters. The
            // first passing angled result ends the loop.
            IProcessResult? processResult = RunFiducialStep(FiducialStep, fiducialZone.Position);

            if (processResult == null || !processResult.Judge())
                continue;

            // A passing result of another type gives no offset or rotation, so the next zone is
            // tried.
            if (processResult is ProcessFiducialAngledResult fiducial == false)
                continue;

            return new FiducialResult(fiducial.Offset, fiducial.Rotation, fiducialZone.Position);
        }

        return FiducialResult.GetDefaultResult();
    }

    /// <summary>
    /// Run vision on fiducial step and return fiducial result asynchronously.
    /// </summary>
    public async Task<FiducialResult> GetFiducialDataAsync(int? selectedRoiPosition = null)
    {
        if (FiducialStep == null || !HasFiducialStep || BitmapSet == null)
            return FiducialResult.GetDefaultResult();

        IEnumerable<SearchZone> fiducialZones = GetEnabledFiducialZones(selectedRoiPosition);
        foreach (SearchZone fiducialZone in fiducialZones)
        {
            IProcessResult? processResult = await RunFiducialStepAsync(FiducialStep, fiducialZone.Position);

            if (processResult == null || !processResult.Judge())
                continue;

            if (processResult is ProcessFiducialAngledResult fiducial == false)
                continue;

            return new FiducialResult(fiducial.Offset, fiducial.Rotation, fiducialZone.Position);
        }

        return FiducialResult.GetDefaultResult();
    }


    #endregion

    #region Helper methods

    private IEnumerable<SearchZone> GetEnabledFiducialZones(int? selectedRoiPosition)
    {
        if (selectedRoiPosition.HasValue)
        {
            SearchZone? selectedZone = FiducialStep!.SearchZones.FirstOrDefault(sz => sz.Position == selectedRoiPosition);
            // A missing or disabled selected zone gives an empty list and the default result;
            // other zones are not tried instead.
            if (selectedZone == null || !selectedZone.IsEnabled)
                return [];
            
            return [selectedZone];
        }

        // Zones run in ascending Position order, so when several zones would pass, the lowest
        // position wins.
        return FiducialStep!.SearchZones.Where(sz => sz.IsEnabled).OrderBy(sz => sz.Position);
    }

    /// <summary>
    /// Run vision on fiducial step for the given zone with a copy of the current pic
    /// </summary>
    private IProcessResult? RunFiducialStep(Vstep fiducialStep, int fiducialZonePosition)
    {
        if (fiducialStep == null)
            throw new ArgumentNullException(nameof(fiducialStep));

        ExplicitProcessParameters parameters = new(
            debugMode: true,
            selectedRoiPosition: fiducialZonePosition
        );

        using ProcessModel processModel = new(
            fiducialStep,
            new ProcessBitmapSet(BitmapSet),
            DataOutsideRoiCondition.LoadEmptyData,
            parameters
        );

        return ImageProcessing.ImageProcessingRunner.ProcessImage(processModel);
    }


    /// <summary>
    /// Run vision on fiducial step for the given zone with a copy of the current pic asynchronously
    /// </summary>
    private async Task<IProcessResult?> RunFiducialStepAsync(Vstep fiducialStep, int fiducialZonePosition)
    {
        if (fiducialStep == null)
            throw new ArgumentNullException(nameof(fiducialStep));

        ExplicitProcessParameters parameters = new(
            debugMode: true,
            selectedRoiPosition: fiducialZonePosition
        );

        using ProcessModel processModel = new(
            fiducialStep,
            new ProcessBitmapSet(BitmapSet),
            DataOutsideRoiCondition.LoadEmptyData,
            parameters
        );

        // The await must stay here so the using block keeps processModel alive until processing
        // finishes; returning the task without awaiting would dispose it too early.
        return await ImageProcessing.ImageProcessingRunner.ProcessImageAsync(processModel);
    }


    #endregion
}
