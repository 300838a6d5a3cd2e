/*
 * Runs a vision step against a bitmap set and records the outcome. The Run* entry points come in
 * sync and async pairs. Each gets a ProcessBitmapSet from PathManagerService and takes the shared
 * one-slot semaphore. It then removes search zones that fall outside the images, gets a fiducial
 * offset unless one is passed in, and either returns a plain or preprocessed bitmap (learning
 * mode) or runs the full processing pipeline. Reportable runs store the elapsed time and result in
 * LastResultTime/LastProcessResult and push them to ResultService; non-reportable runs only return
 * the judgement. The static UndistortAndMerge is separate: it undistorts per-camera images in
 * parallel and joins them side by side.
 */
#pragma warning disable S4136 // Method overloads should be grouped together
using GALMEZA.Extensions;
using GALMEZA.MVVM;
using GALMEZA.Settings.Manager;
using GALMEZA.Vision.Camera;
using GALMEZA.Vision.Enums;
using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Core.Utilities.ROI;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Interfaces;
using GALMEZA.Vision.Managers;
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
#pragma warning restore S4136 // Method overloads should be grouped together

namespace GALMEZA.Vision.Services
{
    /// <summary>
    /// Base class for process support services. To be implemented by an Vmodel.
    /// To make the class Dispose unmanaged resources and Dispose general resources, override <see cref="BindableBase.DisposeCore"/>
    /// </summary>
    [SupportedOSPlatform("Windows")]
    public abstract class ProcessingServiceBase : BindableBase
    {
        /// <summary>
        /// Thread safety mechanism
        /// </summary>
        private readonly SemaphoreSlim _semaphore;

        /// <summary>
        /// Milliseconds taken by the last reportable run, copied from ProcessingResult.TimeElapsed
        /// in UpdateResultInfo; null after construction and after ClearResources.
        /// </summary>
        public abstract double? LastResultTime
        {
            get;
            protected set;
        }

        /// <summary>
        /// Result of the last reportable run, set together with LastResultTime in UpdateResultInfo
        /// and reset to null by ClearResources.
        /// </summary>
        public abstract IProcessResult LastProcessResult
        {
            get;
            protected set;
        }

        /// <summary>
        /// Number of nests mapped for this vision service.
        /// </summary>
        public int NestCount
        {
            // Fixed at construction, either from the constructor argument or from the vision
            // settings.
            get;
        }

        /// <summary>
        /// Passed to preprocessing and to the processing runner; its DataVisualizerService, when
        /// present, is refreshed after each reported result.
        /// </summary>
        public IImagePreprocessorServiceContainer PreprocessorServiceContainer
        {
            get;
            private set;
        }

        /// <summary>
        /// Receives each reported result through Update and is emptied by ClearResources.
        /// </summary>
        public VisionResultService ResultService
        {
            get;
        }

        /// <summary>
        /// Supplies the bitmap set for every run through Manager.GetBitmapSet.
        /// </summary>
        public PathManagerService PathManagerService
        {
            get;
        }

        public VisionObjectManager VisionObjectManager
        {
            get;
        }

        /// <summary>
        /// An explicit nestCount wins; the settings are read only when it is null. For example,
        /// passing 4 gives NestCount 4 without touching settings, while passing null with no
        /// VisionSettings throws.
        /// </summary>
        public ProcessingServiceBase(PathManagerService pathManagerService, VisionObjectManager visionObjectManager, VisionResultService resultService, IImagePreprocessorServiceContainer preprocessorServiceContainer, int? nestCount = null)
        {
            this.ResultService = resultService;
            this.PathManagerService = pathManagerService;
            this.VisionObjectManager = visionObjectManager;
            this.PreprocessorServiceContainer = preprocessorServiceContainer;
            // The null-conditional means missing VisionSettings yields null here, which the next
            // check turns into an exception.
            nestCount ??= GALMEZA.Settings.Manager.SettingsManager.Instance.VisionSettings?.NestCount;

            if (nestCount == null)
            {
                throw new InvalidOperationException($"Could not determine the nest count properly.");
            }

            this.NestCount = nestCount.Value;
            this.LastProcessResult = null;
            this.LastResultTime = null;
            // Initial and maximum count 1 makes this a mutex shared by the sync and async paths;
            // SemaphoreSlim is not reentrant, so code already holding it must call only the
            // NoMutex helpers.
            _semaphore = new SemaphoreSlim(1, 1);
        }

        /// <summary>
        /// Processes a step only to judge it: UpdateResultInfo is not called, so LastResultTime,
        /// LastProcessResult and ResultService stay unchanged. The bitmap set is fetched and
        /// disposed while the semaphore is held.
        /// </summary>
        protected async Task<bool?> RunNonReportableStepBaseAsync(VisionProcessingParams runParams, Bitmap cameraCapture = null, FiducialOffset explicitRoiOffset = null, DataOutsideRoiCondition cropMode = DataOutsideRoiCondition.Discard)
        {
            var (vstep, imageType, nest, runMode, applyPreprocess) = runParams;
            await _semaphore.WaitAsync();
            try
            {
                using var bitmapSet = this.PathManagerService.Manager.GetBitmapSet(vstep, imageType, nest, runMode == ProcessingServiceRunMode.Run, cameraCapture);
                var detection = await ProcessVstepAsyncNoMutex(runParams, bitmapSet, cropMode, explicitRoiOffset);
                // No detection counts as false; otherwise the judgement is returned as is, which
                // may itself be null.
                return detection is null ? false : detection.ProcessResult.Judge();
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as false, so a caller cannot tell a
                // processing error from a failing judgement.
                Serilog.Log.Error(ex, "Could not judge step {Step}", vstep?.Name);
                return false;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Reportable async run. Null parameters are ignored silently, and exceptions from
        /// processing propagate after the semaphore is released and the bitmap set disposed.
        /// </summary>
        protected async Task RunStepBaseAsync(VisionProcessingParams runParams, Bitmap cameraCapture = null, FiducialOffset explicitRoiOffset = null, DataOutsideRoiCondition cropMode = DataOutsideRoiCondition.Discard)
        {
            if (runParams is null)
            {
                return;
            }

            var (vstep, imageType, nest, runMode, applyPreprocess) = runParams;
            // The bitmap set is fetched before waiting on the semaphore; the fourth argument is
            // true only in Run mode.
            var bitmapSet = this.PathManagerService.Manager.GetBitmapSet(vstep, imageType, nest, runMode == ProcessingServiceRunMode.Run, cameraCapture);
            try
            {
                await _semaphore.WaitAsync();
                try
                {
                    var result = await ProcessVstepAsyncNoMutex(runParams, bitmapSet, cropMode, explicitRoiOffset);
                    // Updating inside the lock keeps LastResultTime and LastProcessResult from two
                    // concurrent runs from interleaving.
                    UpdateResultInfo(result);
                }
                finally
                {
                    _semaphore.Release();
                }
            }
            finally
            {
                // Disposal comes after the release, so the set outlives the processing that reads
                // it.
                bitmapSet?.Dispose();
            }
        }

        /// <summary>
        /// Caller must already hold the semaphore. Zones are trimmed to the image bounds before
        /// processing; the trimmed-count warning is skipped for Merge images.
        /// </summary>
        private async Task<ProcessingResult> ProcessVstepAsyncNoMutex(VisionProcessingParams runParams, ProcessBitmapSet bitmapSet, DataOutsideRoiCondition cropMode, FiducialOffset explicitRoiOffset = null)
        {
            var (vstep, imageType, _, runMode, applyPreprocessing) = runParams;
            DeleteOutOfBoundsZones(vstep, bitmapSet, imageType != ProcessImageType.Merge);

            return await GetProcessedResultAsync(vstep, bitmapSet, imageType, runMode, this.VisionObjectManager, explicitRoiOffset, cropMode, applyPreprocessing);
        }

        /// <summary>
        /// Blocking twin of RunNonReportableStepBaseAsync, with the same false-on-error behaviour
        /// and no result reporting.
        /// </summary>
        protected bool? RunNonReportableStepBase(VisionProcessingParams runParams, Bitmap cameraCapture = null, FiducialOffset explicitRoiOffset = null, DataOutsideRoiCondition cropMode = DataOutsideRoiCondition.Discard)
        {
            var (vstep, imageType, nest, runMode, applyPreprocess) = runParams;

            _semaphore.Wait();
            try
            {
                using var bitmapSet = this.PathManagerService.Manager.GetBitmapSet(vstep, imageType, nest, runMode == ProcessingServiceRunMode.Run, cameraCapture);
                var detection = ProcessVstepNoMutex(runParams, bitmapSet, cropMode, explicitRoiOffset);

                return detection is null ? false : detection.ProcessResult.Judge();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Could not judge step {Step}", vstep?.Name);
                return false;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Blocking twin of RunStepBaseAsync; release and disposal share one finally, with the
        /// semaphore freed first.
        /// </summary>
        protected void RunStepBase(VisionProcessingParams runParams, Bitmap cameraCapture = null, FiducialOffset explicitRoiOffset = null, DataOutsideRoiCondition cropMode = DataOutsideRoiCondition.Discard)
        {
            if (runParams is null)
            {
                return;
            }

            var (vstep, imageType, nest, runMode, applyPreprocess) = runParams;
            var bitmapSet = this.PathManagerService.Manager.GetBitmapSet(vstep, imageType, nest, runMode == ProcessingServiceRunMode.Run, cameraCapture);
            _semaphore.Wait();
            try
            {
                var result = ProcessVstepNoMutex(runParams, bitmapSet, cropMode, explicitRoiOffset);
                UpdateResultInfo(result);
            }
            finally
            {
                _semaphore.Release();
                bitmapSet?.Dispose();
            }
        }

        /// <summary>
        /// Blocking twin of ProcessVstepAsyncNoMutex; the caller must hold the semaphore.
        /// </summary>
        private ProcessingResult ProcessVstepNoMutex(VisionProcessingParams runParams, ProcessBitmapSet bitmapSet, DataOutsideRoiCondition cropMode, FiducialOffset explicitRoiOffset = null)
        {
            var (vstep, imageType, _, runMode, applyPreprocessing) = runParams;
            DeleteOutOfBoundsZones(vstep, bitmapSet, imageType != ProcessImageType.Merge);
            return GetProcessResult(vstep, bitmapSet, imageType, runMode, this.VisionObjectManager, explicitRoiOffset, cropMode, applyPreprocessing);
        }

        /// <summary>
        /// Resets the stored result and empties ResultService; overrides can add their own cleanup.
        /// </summary>
        public virtual void ClearResources(bool useDispatcher = false)
        {
            this.LastResultTime = null;
            this.LastProcessResult = null;
            this.ResultService.Clear();
        }

        /// <summary>
        /// Expects a non-null result, since TimeElapsed is read directly; createResults is
        /// forwarded to ResultService.Update unchanged.
        /// </summary>
        protected virtual void UpdateResultInfo(ProcessingResult result, bool createResults = true)
        {
            LastResultTime = result.TimeElapsed;
            LastProcessResult = result.ProcessResult;
            this.ResultService.Update(result.ProcessResult, createResults);


            // Both levels are null-conditional, so a service without a container or visualizer
            // simply skips the refresh.
            this.PreprocessorServiceContainer?.DataVisualizerService?.Update();
        }

        /// <summary>
        /// Returns null for an empty list. Otherwise each image is undistorted when its camera has
        /// calibration, and the outputs are joined horizontally in camera-position order.
        /// </summary>
        public static Bitmap UndistortAndMerge(List<CameraMergeInput> bitmapSet, CameraControl appliedPreset = null)
        {
            if (!bitmapSet.Any())
            {
                return default;
            }

            Bitmap[] correctedBitmapArray = new Bitmap[bitmapSet.Count];
            CameraControl[] presetArray = CreatePresetClonedArray(appliedPreset, bitmapSet.Count);
            // The sort sets the left-to-right order of the merged image: inputs from positions 2,
            // 0, 1 end up concatenated as 0, 1, 2.
            List<CameraMergeInput> inputList = [.. bitmapSet.OrderBy(s => s.Camera?.Position)];
            // Each iteration writes only its own array slot and uses its own preset clone, so the
            // parallel loop needs no locking.
            Parallel.For(0, bitmapSet.Count, i =>
            {
                correctedBitmapArray[i] = UndistortIfAvailable(inputList[i], presetArray[i]);
            });
            var calibratedBitmaps = correctedBitmapArray.ToList();
            if (calibratedBitmaps.Count != bitmapSet.Count)
            {
                throw new InvalidOperationException("More or less bitmap count after calibration attempt than input list.");
            }

            if (calibratedBitmaps is null || !calibratedBitmaps.Any())
            {
                Serilog.Log.Error("Could not get a valid capture from the bitmap set.");
                return null;
            }

            return GALMEZAImaging.ConcatenateHorizontally(calibratedBitmaps);
        }

        /// <summary>
        /// Returns an array of nulls when there is no preset; otherwise every slot holds a separate
        /// clone so parallel undistortions do not share one CameraControl instance.
        /// </summary>
        private static CameraControl[] CreatePresetClonedArray(CameraControl appliedPreset, int count)
        {
            CameraControl[] array = new CameraControl[count];
            if (appliedPreset is null)
            {
                return array;
            }

            for (int i = 0; i < array.Length; i++)
            {
                array[i] = appliedPreset.Clone() as CameraControl;
            }

            return array;
        }

        /// <summary>
        /// A null input throws. A bitmap with no camera is logged and returned unchanged, and one
        /// whose camera lacks calibration is returned unchanged without logging; only calibrated
        /// cameras are undistorted.
        /// </summary>
        private static Bitmap UndistortIfAvailable(CameraMergeInput bitmapData, CameraControl appliedPreset = null)
        {
            if (bitmapData is null)
            {
                throw new ArgumentNullException(nameof(bitmapData));
            }

            var bmp = bitmapData.Bitmap;
            var camera = bitmapData.Camera;
            if (camera is null)
            {
                Serilog.Log.Error("Bitmap does not have a camera assigned.");
                return bmp;
            }

            CameraCalibration calibration = camera.Calibration;
            if (calibration is null)
            {
                return bmp;
            }

            // The capture context combines the actual bitmap size, the camera and the optional
            // preset for the undistortion call.
            CameraCaptureContext current = GenerateCurrentCaptureContext(bmp.Size, camera, appliedPreset);
            return CameraCalibrationUtilities.Undistort(bmp, calibration, current);
        }

        private static CameraCaptureContext GenerateCurrentCaptureContext(Size size, GALMEZA.Vision.DB.Camera camera, CameraControl appliedPreset)
        {
            return new CameraCaptureContext(size, camera, appliedPreset);
        }

        /// <summary>
        /// Core async processing. Learning mode returns an image, either raw or preprocessed. Run
        /// mode applies the fiducial offset and runs the full pipeline, timing everything after the
        /// early learning shortcut.
        /// </summary>
        private async Task<ProcessingResult> GetProcessedResultAsync(Vstep vstepToRun, ProcessBitmapSet bitmapSet, ProcessImageType processableImageType, ProcessingServiceRunMode runMode, VisionObjectManager vObjManager, FiducialOffset explicitRoiOffset, DataOutsideRoiCondition cropMode, bool applyPreprocessing)
        {
            if (vstepToRun is null)
            {
                throw new InvalidOperationException("No step to process.");
            }

            if (bitmapSet is null)
            {
                throw new ArgumentNullException(nameof(bitmapSet));
            }

            // All() is true for an empty preprocess list too, so a learning step with no
            // preprocesses also returns the selected source bitmap with no timing.
            if (runMode == ProcessingServiceRunMode.Learning && vstepToRun.Process.Preprocesses.All(x => !x.IsEnabled))
            {
                //** no preprocess and running in learning mode, just return the capture
                return ProcessingResult.GenerateBitmapResult(GetSelectedBitmapFromSet(processableImageType, bitmapSet));
            }

            var processSw = Stopwatch.StartNew();
            // An explicit offset takes priority and skips the fiducial search entirely; either
            // source is deconstructed into a point and a rotation angle.
            var (point, rotAngle) = explicitRoiOffset ?? await GetFiducialDataAsync(bitmapSet, vstepToRun, processableImageType, runMode);
            ExplicitProcessParameters explParams = new(applyPreprocessing, point, rotAngle, processableImageType);
            if (runMode == ProcessingServiceRunMode.Learning)
            {
                var preprocessModel = new PreprocessModel(vstepToRun, bitmapSet, DataOutsideRoiCondition.Keep, explParams);
                // Learning always preprocesses with DataOutsideRoiCondition.Keep, ignoring
                // cropMode; without preprocessing it returns a new Bitmap copy of the source
                // image.
                var resultImage = applyPreprocessing ? (await ImageProcessing.ImagePreProcessing.PreProcessImageAsync<Emgu.CV.Structure.Bgr, byte>(preprocessModel, this.PreprocessorServiceContainer)).ToBitmap() : new Bitmap(bitmapSet.GetBitmap(processableImageType));
                processSw.Stop();
                return ProcessingResult.GenerateBitmapResult(resultImage, processSw.Elapsed.TotalMilliseconds);
            }

            using var model = new ProcessModel(vstepToRun, bitmapSet, cropMode, explParams);
            var result = await ImageProcessing.ImageProcessingRunner.ProcessImageAsync(model, this.PreprocessorServiceContainer, vObjManager);
            processSw.Stop();
            if (result is null)
            {
                throw new InvalidOperationException("Result is empty.");
            }

            if (result.Bitmap is null)
            {
                throw new InvalidOperationException($"Bitmap result is empty.");
            }

            // Bitmap does not override Equals, so this is a reference check. If the pipeline
            // returned the source bitmap itself, the image is cloned so the result does not depend
            // on the bitmap set the callers dispose.
            if (result.Bitmap.Equals(bitmapSet.GetBitmap(processableImageType)))
            {
                result.ReplaceImage(result.Image.Clone());
            }

            return ProcessingResult.GenerateFullProcessResult(result, processSw.Elapsed.TotalMilliseconds);
        }

        /// <summary>
        /// Returns the default result for learning mode, for fiducial steps, for Reference images
        /// and for processes without a runnable fiducial step. It throws when the process is null
        /// or either image is missing. The fiducial-step check comes before the null-process check,
        /// so a fiducial step with no process still returns the default.
        /// </summary>
        protected async static Task<FiducialResult> GetFiducialDataAsync(ProcessBitmapSet bitmapSet, Vstep stepToRunAfterFiducial, ProcessImageType processableImageType, ProcessingServiceRunMode runMode)
        {
            if (runMode == ProcessingServiceRunMode.Learning || stepToRunAfterFiducial.IsFiducial)
            {
                return FiducialResult.GetDefaultResult();
            }

            if (processableImageType == ProcessImageType.Reference)
            {
                return FiducialResult.GetDefaultResult();
            }

            var process = stepToRunAfterFiducial.Process;
            if (process is null)
            {
                throw new InvalidOperationException("Process to execute is null.");
            }

            if (!process.HasRunnableFiducialStep())
            {
                return FiducialResult.GetDefaultResult();
            }

            if (bitmapSet.Reference is null)
            {
                throw new InvalidOperationException("Cannot run fiducial step, reference image is missing.");
            }

            if (bitmapSet.Capture is null)
            {
                throw new InvalidOperationException("Cannot run fiducial step, capture image is missing.");
            }

            var fidSw = Stopwatch.StartNew();
            FiducialManager fiducialManager = new();
            fiducialManager.SetBitmapSet(bitmapSet);
            var fResult = await fiducialManager.GetFiducialDataAsync(process);
            fidSw.Stop();
            Serilog.Log.Information("Fiducial process took: {Elapsed}ms", fidSw.Elapsed.TotalMilliseconds);
            // Logs only when a fiducial ROI was found; unlike the sync overload, it neither skips
            // logging for Merge nor logs a not-found message.
            if (fResult.RoiPosition is int pos)
            {
                Serilog.Log.Information("Fiducial with ROI position {Position} was found. Offset: ({@OffsetX}, {@OffsetY}); rotation = {Rotation} grades.", pos, fResult.Offset.X, fResult.Offset.Y, fResult.Rotation);
            }

            return fResult;
        }

        /// <summary>
        /// Blocking twin of GetProcessedResultAsync, with the same learning shortcut, offset
        /// priority and source-bitmap cloning.
        /// </summary>
        private ProcessingResult GetProcessResult(Vstep vstepToRun, ProcessBitmapSet bitmapSet, ProcessImageType processableImageType, ProcessingServiceRunMode runMode, VisionObjectManager vObjManager, FiducialOffset explicitRoiOffset, DataOutsideRoiCondition cropMode, bool applyPreprocessing)
        {
            if (vstepToRun is null)
            {
                throw new InvalidOperationException("No step has been loaded.");
            }

            if (bitmapSet is null)
            {
                throw new ArgumentNullException(nameof(bitmapSet));
            }

            if (runMode == ProcessingServiceRunMode.Learning && vstepToRun.Process.Preprocesses.All(x => !x.IsEnabled))
            {
                //** no preprocess and running in learning mode, just return the capture
                return ProcessingResult.GenerateBitmapResult(GetSelectedBitmapFromSet(processableImageType, bitmapSet));
            }

            Stopwatch processSw = Stopwatch.StartNew();
            var (point, rotAngle) = explicitRoiOffset ?? GetFiducialData(bitmapSet, vstepToRun, processableImageType, runMode);
            ExplicitProcessParameters explParams = new(applyPreprocessing, point, rotAngle, processableImageType);
            if (runMode == ProcessingServiceRunMode.Learning)
            {
                var preprocessModel = new PreprocessModel(vstepToRun, bitmapSet, DataOutsideRoiCondition.Keep, explParams);
                var resultImage = applyPreprocessing ? ImageProcessing.ImagePreProcessing.PreProcessImage<Emgu.CV.Structure.Bgr, byte>(preprocessModel, this.PreprocessorServiceContainer).ToBitmap() : new Bitmap(bitmapSet.GetBitmap(processableImageType));
                processSw.Stop();
                return ProcessingResult.GenerateBitmapResult(resultImage, processSw.Elapsed.TotalMilliseconds);
            }

            using var model = new ProcessModel(vstepToRun, bitmapSet, cropMode, explParams);
            var result = ImageProcessing.ImageProcessingRunner.ProcessImage(model, this.PreprocessorServiceContainer, vObjManager);
            processSw.Stop();
            if (result is null)
            {
                throw new InvalidOperationException("Result is empty.");
            }

            if (result.Bitmap is null)
            {
                throw new InvalidOperationException($"Bitmap result is empty.");
            }

            if (result.Bitmap.Equals(bitmapSet.GetBitmap(processableImageType)))
            {
                result.ReplaceImage(result.Image.Clone());
            }

            return ProcessingResult.GenerateFullProcessResult(result, processSw.Elapsed.TotalMilliseconds);
        }

        /// <summary>
        /// Runs a fiducial step directly: non-fiducial steps or steps without a process get the
        /// default result. The bitmap set is fetched with the run flag set to true and disposed
        /// once the result is computed.
        /// </summary>
        protected FiducialResult GetFiducialData(Vstep fiducialStep, ProcessImageType imageType, int nest, Bitmap cameraCapture = null)
        {
            if (fiducialStep is null)
            {
                throw new ArgumentNullException(nameof(fiducialStep));
            }
            if (!fiducialStep.IsFiducial || fiducialStep.Process is not { } process)
            {
                return FiducialResult.GetDefaultResult();
            }

            using var bitmapSet = this.PathManagerService.Manager.GetBitmapSet(fiducialStep, imageType, nest, true, cameraCapture);
            return GetFiducialResult(process, bitmapSet);
        }

        /// <summary>
        /// Same gates as GetFiducialDataAsync, but logging is skipped for Merge images, and the
        /// not-found message appears only when the step has search zones.
        /// </summary>
        protected static FiducialResult GetFiducialData(ProcessBitmapSet bitmapSet, Vstep stepToRunAfterFiducial, ProcessImageType processableImageType, ProcessingServiceRunMode runMode)
        {
            if (runMode == ProcessingServiceRunMode.Learning || stepToRunAfterFiducial.IsFiducial)
            {
                return FiducialResult.GetDefaultResult();
            }

            if (processableImageType == ProcessImageType.Reference)
            {
                return FiducialResult.GetDefaultResult();
            }

            var process = stepToRunAfterFiducial.Process;
            if (process is null)
            {
                throw new InvalidOperationException("Process to execute is null.");
            }

            if (!process.HasRunnableFiducialStep())
            {
                return FiducialResult.GetDefaultResult();
            }

            if (bitmapSet.Reference is null)
            {
                throw new InvalidOperationException("Cannot run fiducial step, reference image is missing.");
            }

            if (bitmapSet.Capture is null)
            {
                throw new InvalidOperationException("Cannot run fiducial step, capture image is missing.");
            }

            var fResult = GetFiducialResult(process, bitmapSet);
            if (processableImageType != ProcessImageType.Merge)
            {
                if (fResult.RoiPosition is int pos)
                {
                    Serilog.Log.Information("Fiducial with ROI position {Position} was found. Offset: ({@OffsetX}, {@OffsetY}); rotation = {Rotation} grades.", pos, fResult.Offset.X, fResult.Offset.Y, fResult.Rotation);
                }
                else if (stepToRunAfterFiducial.SearchZones.Count > 0)
                {
                    Serilog.Log.Information("Could not find any fiducial in the image. No offset or rotation will be applied.");
                }
            }

            return fResult;
        }

        /// <summary>
        /// Uses a fresh FiducialManager for each call, so no fiducial state carries over between
        /// runs; the elapsed time is logged.
        /// </summary>
        private static FiducialResult GetFiducialResult(Vprocess process, ProcessBitmapSet bitmapSet)
        {
            if (process is null)
            {
                throw new ArgumentNullException(nameof(process));
            }
            if (bitmapSet is null)
            {
                throw new ArgumentNullException(nameof(bitmapSet));
            }

            Stopwatch fidSw = Stopwatch.StartNew();
            FiducialManager fiducialManager = new();
            fiducialManager.SetBitmapSet(bitmapSet);
            var fResult = fiducialManager.GetFiducialData(process);
            fidSw.Stop();
            Serilog.Log.Information("Fiducial process took: {Elapsed}ms", fidSw.Elapsed.TotalMilliseconds);
            return fResult;
        }

        /// <summary>
        /// Mutates the step by removing zones outside the limit box that ROIUtilities is given;
        /// nothing is removed when neither image exists.
        /// </summary>
        private static void DeleteOutOfBoundsZones(Vstep vstep, ProcessBitmapSet bitmapSet, bool logDeletedCount)
        {
            if (!TryGetImageBoxes(bitmapSet, out var limitBox))
            {
                return;
            }

            var deletedZones = ROIUtilities.DeleteOutOfBoundsZones(vstep, limitBox);
            if (logDeletedCount && deletedZones.Any())
            {
                Serilog.Log.Warning("{ZonesDeletedCount} zones were excluded from processing", deletedZones.Count());
            }
        }

        /// <summary>
        /// Builds a box at the origin for each image present and folds them together with
        /// GetIntersectionBox, capture first. With only a 640x480 capture, the limit box is the
        /// rectangle (0,0,640,480).
        /// </summary>
        private static bool TryGetImageBoxes(ProcessBitmapSet bitmapSet, out BoundingBox limitBox)
        {
            limitBox = null;
            //** get the image boxes
            var boxes = new List<BoundingBox>();

            // With neither image there is no box to limit against, so zone trimming is skipped.
            if (bitmapSet.Reference is null && bitmapSet.Capture is null)
            {
                return false;
            }

            if (bitmapSet.Capture != null)
            {
                boxes.Add(new BoundingBox(new Rectangle(Point.Empty, bitmapSet.Capture.Size), 0));
            }

            if (bitmapSet.Reference != null)
            {
                boxes.Add(new BoundingBox(new Rectangle(Point.Empty, bitmapSet.Reference.Size), 0));
            }

            limitBox = boxes[0];
            foreach (var box in boxes.Skip(1))
            {
                limitBox = limitBox.GetIntersectionBox(box);
            }

            return true;
        }

        /// <summary>
        /// Merge reads the Capture image; any type other than Reference, Capture or Merge throws
        /// NotSupportedException.
        /// </summary>
        private static Bitmap GetSelectedBitmapFromSet(ProcessImageType selectedImageType, ProcessBitmapSet set)
        {
            return selectedImageType switch
            {
                ProcessImageType.Reference => set.Reference,
                ProcessImageType.Capture or ProcessImageType.Merge => set.Capture,
                _ => throw new NotSupportedException("Unsupported image type"),
            };
        }
    }
}
