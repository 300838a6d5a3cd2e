/*
 * Builds preprocessed images restricted to a region of interest for a process model. The two entry
 * points each take a shallow copy of the model and pick one zone from its first ROI definition:
 * the internal zone for the template and the external zone for the processable image when the
 * process type is dual-search-zone. They hand that zone to GetPreprocessedImage, which copies the
 * model again and settles its preprocess list, offset, mask condition and single ROI definition.
 * It then runs ImagePreProcessing.PreProcessImage, and the result is wrapped in an
 * ImageRoiManager.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Managers;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Interfaces;
using GALMEZA.Vision.ImageProcessing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Versioning;

using static Emgu.CV.BitmapExtension;

namespace GALMEZA.Vision.Utilities;

[SupportedOSPlatform("Windows")]
public static class ProcessRoiUtilities
{
    /// <summary>
    /// Gets a bitmap of the internal definition of the process model internal roi if the process type requires one. 
    /// Otherwise, it will return null.
    /// </summary>
    public static Image<TColor, TDepth> GetTemplateBitmap<TColor, TDepth>(IProcessModel processModel)
        where TColor : struct, IColor
        where TDepth : new()
    {
        // The copy gets ROI data with zero offset and zero rotation, so the template is cut in the
        // unshifted, unrotated frame.
        var model = processModel.GetShallowCopy(new RoiData(processModel.Roi) { Offset = Point.Empty, Rotation = 0 }) as IProcessModel;
        model.SetBitmapType(imageType: ProcessImageType.ImageTypeOriginal);

        ProcessType type = model.ProcessType;

        if (!type.IsDualSearchZoneProcess())
            return null;

        IRoiDefinition templateRoi = GetTemplateRoiDefinition(declaredRoi: model.Roi.Definitions.FirstOrDefault(), type);

        // GetPreprocessedImage runs here with its default SetToZero mask condition for the
        // internal zone.
        var manager = new ImageRoiManager<TColor, TDepth>(image: GetPreprocessedImage<TColor, TDepth>(model, templateRoi), templateRoi);

        return manager.GetImageCopy(DataOutsideRoiCondition.KeepOriginal);
    }

    public static ImageRoiManager<Bgr, byte> GetProcessableImgManager(IProcessModel processModel)
    {
        var model = processModel.GetShallowCopy() as IProcessModel;
        IRoiDefinition procRoi = GetProcessableRoiDefinition(declaredRoi: model.Roi.Definitions.FirstOrDefault(), type: model.ProcessType);
        // Here the ROI data is not reset, and the model's offset is also passed to the manager.
        return new ImageRoiManager<Bgr, byte>(image: GetPreprocessedImage<Bgr, byte>(model, procRoi), roi: procRoi, offset: model.Roi.Offset);
    }

    public static Image<TColor, TDepth> GetPreprocessedImage<TColor, TDepth>(
        IProcessModel processModel,
        IRoiDefinition processableRoi,
        DataOutsideRoiCondition roiCondition = DataOutsideRoiCondition.SetToZero,
        List<Preprocess> extraPreprocesses = null,
        Point? offset = null)
        where TColor : struct, IColor
        where TDepth : new()
    {
        var model = processModel.GetShallowCopy(new RoiData(existingData: processModel.Roi));

        // Without ApplyPreprocessing the list is emptied and any extras are ignored; with it and
        // no extras, the copy keeps its preprocesses as they are.
        if (!processModel.ApplyPreprocessing)
            model.Preprocesses = new List<Preprocess>();
        else if(extraPreprocesses != null && extraPreprocesses.Count > 0)
        {
            model.Preprocesses = new List<Preprocess>();
            if(processModel.Preprocesses != null && processModel.Preprocesses.Count > 0)
            {
                foreach (var pre in processModel.Preprocesses)
                    model.Preprocesses.Add(pre);
            }

            foreach (var extra in extraPreprocesses)
            {
                // Extras go after the model's own steps and are always enabled, with Position set
                // to the list count at that moment; two own steps plus two extras give the extras
                // Positions 2 and 3.
                model.Preprocesses.Add(new Preprocess()
                {
                    IsEnabled = true,
                    Position = model.Preprocesses.Count,
                    PreprocessMethod = extra.PreprocessMethod,
                    PreprocessParamValues = extra.PreprocessParamValues
                });
            }
        }

        if (offset.HasValue)
            model.Roi.Offset = new Point(model.Roi.Offset.X + offset.Value.X, model.Roi.Offset.Y + offset.Value.Y);

        model.Roi.MaskApplication = roiCondition;
        // Only the chosen zone is kept, so any other declared definitions play no part in this
        // image.
        model.Roi.Definitions = new List<IRoiDefinition> { processableRoi };

        return ImagePreProcessing.PreProcessImage<TColor, TDepth>(model);
    }

    public static IRoiDefinition GetTemplateRoiDefinition(IRoiDefinition declaredRoi, ProcessType type)
    {
        if (type.IsDualSearchZoneProcess() && declaredRoi is IDualRoiDefinition dual)
            return dual.GetInternalSearchZone();

        return declaredRoi;
    }

    public static IRoiDefinition GetProcessableRoiDefinition(IRoiDefinition declaredRoi, ProcessType type)
    {
        if (type.IsDualSearchZoneProcess())
            return (declaredRoi as IDualRoiDefinition)?.GetExternalSearchZone();

        return declaredRoi;
    }
}
