using System;
using System.Linq;
using System.Runtime.Versioning;
using Serilog;
using GALMEZA.Vision.Core.Catalog;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Utilities.ROI;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Interfaces;
using GALMEZA.Vision.DB.Services;
using GALMEZA.Vision.Models;


namespace GALMEZA.Vision.Utilities;

///<summary>Utilities to work with process methods</summary>
[SupportedOSPlatform("Windows")]
public static class ProcessMethodUtilities
{
    ///<summary>
    /// Changes the linked process method in context for the inspection associated to the given TLower Assembly.<br/>
    /// Updates all process parameter values associated to the inspection steps with the process parameters of the new process method<br/>
    /// Also modify the search zone associated with the inspection steps to adapt them for the new process method if needed <br/><br/>
    /// 
    /// NOTE: This method does not save context changes in DB
    /// </summary>
    /// <param name="context">The context containing the inspection and process methods</param>
    /// <param name="vProcess">The inspection process</param>
    /// <param name="newProcessType">The process type that will be linked to the given inspection process</param>
    public static void SetNewProcessType(VDatabaseService context, Vprocess vProcess, ProcessType newProcessType)
    {
        if (vProcess == null)
            throw new ArgumentNullException(nameof(vProcess));

        // Parameter values are reset before search zones are checked. The search zone pass runs on
        // every call, even when the process method is already the requested one.
        UpdateProcessMethodDataInContext(context, vProcess, newProcessType);

        if (vProcess.Vsteps == null)
            return;

        // Fiducial steps are skipped here and in the parameter update, so their search zones and
        // parameter values never change.
        var inspectionSteps = vProcess.Vsteps.Where(s => !s.IsFiducial);
        foreach (var step in inspectionSteps)
            UpdateSearchZonesForNewProcessMethod(context, step, newProcessType);
    }

    ///<summary>
    /// Changes the linked process method in context for the inspection process.<br/>
    /// Updates all process parameter values associated to the inspection steps with the process parameters of the new process method
    /// </summary>
    /// <param name="context">The context containing the inspection and process methods</param>
    /// <param name="vProcess">The inspection process</param>
    /// <param name="newProcessType">The process type that will be linked to the given inspection process</param>
    private static void UpdateProcessMethodDataInContext(VDatabaseService context, Vprocess vProcess, ProcessType newProcessType)
    {
        var currentMethod = vProcess.ProcessMethod;
        // This throws before anything on vProcess is modified, so a missing type leaves the
        // process untouched.
        var newMethod = context.ProcessMethods.FirstOrDefault(pm => pm.Type == newProcessType);
        if (newMethod == null)
        {
            Log.Error("Process Method Type '{Type}' was not found in DB", newProcessType);
            throw new InvalidOperationException($"Process Method Type '{newProcessType}' was not found in DB");
        }

        // Load the new method parameters
        context.Entry(newMethod).Collection(pm => pm.ProcessParameters).Load();

        // The new method's parameters are loaded before this check. If the method is unchanged,
        // existing parameter values are kept as they are.
        if (vProcess.ProcessMethodId.Equals(newMethod.Id))
            return;

        // Update the link to the new method
        vProcess.ProcessMethod = newMethod;
        vProcess.ProcessMethodId = newMethod.Id;


        var inspectionSteps = vProcess.Vsteps.Where(s => !s.IsFiducial);
        foreach (var step in inspectionSteps)
        {
            // Remove all parameter values set for the current method
            context.ProcessParamValues.RemoveRange(step.ProcessParamValues);
            // RemoveRange only marks the old values for deletion in the context. Clearing the
            // navigation collection as well leaves only the values added below on the step.
            step.ProcessParamValues.Clear();

            // Set each param value with the corresponding new method parameter
            foreach (var param in newMethod.ProcessParameters)
                context.AddProcessParamValue(step, param);
        }
    }

    ///<summary>
    /// Updates the search zones of the given step so they are adapted to the given process type by removing all search zones that are invalid for the process<br/>
    /// If a search zone never ends up the same but would be valid for the given process it adapts it with a new shape
    /// </summary>
    /// <param name="context">The context containing the inspection and process methods</param>
    /// <param name="vstep">The inspection step to update its search zones</param>
    /// <param name="newProcessType">The new process type used to identify the search zones that need to be updated or removed</param>
    private static void UpdateSearchZonesForNewProcessMethod(VDatabaseService context, Vstep vstep, ProcessType newProcessType)
    {
        int removeCount = 0;
        int adaptCount = 0;
        // The list is copied so that removing entries from vstep.SearchZones inside the loop does
        // not alter the sequence being enumerated.
        foreach (var searchZone in vstep.SearchZones.ToList())
        {
            if (ProcessVisionDbCatalog.IsValidForProcess(newProcessType, searchZone.ShapeType))
                continue;

            // A dual ROI is kept only when its internal definition suits the new process.
            // Otherwise it falls through and is deleted like any other invalid zone.
            if (ROIUtilities.GetRoiDefinition(searchZone) is IDualRoiDefinition dualRoiDefWrapper)
            {
                // If the search zone uses a dual ROI wrapper and the internal ROI definition is valid for the process
                // The search zone is adapted to use the internal ROI definition instead
                var internalRoiDefinition = dualRoiDefWrapper.GetInternalSearchZone();
                if (ProcessVisionDbCatalog.IsValidForProcess(newProcessType, internalRoiDefinition.RoiType))
                {
                    SetNewRoi(context, searchZone, internalRoiDefinition);
                    adaptCount++;
                    continue;
                }
            }

            // If the search zone is no valid for the process and it either does not use a dual ROI wrapper
            // Or the dual ROI wrapper search zone still does not ends with the same combination with the new process type
            // Then the search zone needs to be removed
            context.DeleteSearchZone(searchZone);
            vstep.SearchZones.Remove(searchZone);
            removeCount++;
        }

        // Each count is logged only when nonzero, so a step with nothing changed writes no
        // warning.
        if (adaptCount > 0)
            Log.Warning("{SearchZonesCount} search zones were adapted in step \"{StepName}\"", adaptCount, vstep.Name);

        if (removeCount > 0)
            Log.Warning("{SearchZonesCount} search zones were removed in step \"{StepName}\"", removeCount, vstep.Name);
    }

    ///<summary>
    /// Sets a new ROI definition for the given search zone
    /// </summary>
    /// <param name="context">The context containing the inspection and process methods</param>
    /// <param name="searchZone">The search zone to set the new ROI definition</param>
    /// <param name="roiDefinition">The ROI definition to set</param>
    private static void SetNewRoi(VDatabaseService context, SearchZone searchZone, IRoiDefinition roiDefinition)
    {
        // The shape type and coordinates are replaced together, so the stored shape matches its
        // coordinate set. Old coordinates are deleted before the new ones are created.
        searchZone.ShapeType = roiDefinition.RoiType;
        var newCoordinates = roiDefinition.ToDbCoordinates();
        context.DeleteCoordinates(searchZone.Coordinates);
        foreach (var newCoord in newCoordinates)
            context.CreateCoordinate(newCoord, searchZone);
    }
}
