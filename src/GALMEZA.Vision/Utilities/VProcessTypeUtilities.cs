/*
 * Helpers for switching a process to a new method and for classifying process types.
 * ChangeProcessMethod updates the process through the database service, then walks each
 * non-fiducial step and reconciles its search zones with the new type. Zones whose shape already
 * fits stay, dual ROI zones whose inner zone fits are reshaped to it, and the rest are deleted.
 * The remaining static members map a process type to its result kind and image needs.
 */
using GALMEZA.Databases.Models;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Core.Utilities.ROI;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Extensions;
using GALMEZA.Vision.DB.Interfaces;
using GALMEZA.Vision.DB.Services;
using Serilog;
using System;
using System.Linq;

namespace GALMEZA.Vision.Utilities
{
	public static class VProcessTypeUtilities
	{
		public static void ChangeProcessMethod(VDatabaseService context, Vprocess vProcess, ProcessType newProcessType)
		{
			if (vProcess == null)
				throw new ArgumentNullException(nameof(vProcess));

			context.ChangeProcessMethod(vProcess, newProcessType, updateRestrictedParameters: false);

			if (vProcess.Vsteps == null)
				return;

			foreach (Vstep vstep in vProcess.Vsteps.Where(s => !s.IsFiducial))
				UpdateSearchZones(context, vstep, newProcessType);

		}

		private static void UpdateSearchZones(VDatabaseService context, Vstep vstep, ProcessType newProcessType)
		{
			int unableToAdaptCount = 0;
			int adaptedCount = 0;

			// Iterates a copy because zones are removed from the collection inside the loop.
			foreach (SearchZone searchZone in vstep.SearchZones.ToList())
			{
				if (searchZone.ShapeType.IsValidForProcess(newProcessType))
					continue;

				if (ROIUtilities.GetRoiDefinition(searchZone) is IDualRoiDefinition dualRoiDefinition)
				{
					var newSearchZone = dualRoiDefinition.GetInternalSearchZone();

					if (newSearchZone.RoiType.IsValidForProcess(newProcessType))
					{
						SetNewRoi(context, searchZone, newSearchZone);
						adaptedCount++;
						continue;
					}
				}

				// Reached both when the zone is not dual and when its inner zone is still
				// unsuitable.
				context.DeleteSearchZone(searchZone);
				vstep.SearchZones.Remove(searchZone);
				unableToAdaptCount++;
			}

			if (adaptedCount > 0)
				Log.Warning("{SearchZonesCount} search zones were adapted in step \"{StepName}\"", adaptedCount, vstep.Name);

			if (unableToAdaptCount > 0)
				Log.Warning("{SearchZonesCount} search zones were removed in step \"{StepName}\"", unableToAdaptCount, vstep.Name);
		}

		private static void SetNewRoi(VDatabaseService context, SearchZone searchZone, IRoiDefinition roiDefinition)
		{
			searchZone.ShapeType = roiDefinition.RoiType;

			var newCoordinates = roiDefinition.ToDbCoordinates();
			// Old coordinates are deleted in the database and cleared from the entity before the
			// new ones are created, so the zone holds only the new set.
			context.DeleteCoordinates(searchZone.Coordinates);
			searchZone.Coordinates.Clear();

			foreach (var coordinate in newCoordinates)
			{
				context.CreateCoordinate(coordinate, searchZone, null);
			}
		}
		public static bool IsDualSearchZoneProcess(this ProcessType type)
		{
			return type == ProcessType.ReferenceMatch ||
					type == ProcessType.ReferenceMatch2;
		}
		/// <summary>
		/// True for any type whose enum value is at or before Search, or from AutoFocus through
		/// Fiducial.
		/// </summary>
		public static bool IsSpecialRoiProcessMethod(ProcessType type) =>
			type is <= ProcessType.Search or (>= ProcessType.AutoFocus and <= ProcessType.Fiducial);
		public static ObjectResultType GetCompatibleResultType(ProcessType type)
		{
			switch (type)
			{
				case ProcessType.ReferenceMatch:
				case ProcessType.ReferenceMatch2:
					return ObjectResultType.Objects;
				case ProcessType.EdgeFind:
					return ObjectResultType.OnlyValue;
				case ProcessType.Search:
				case ProcessType.Fiducial:
					return ObjectResultType.OnlyObject;
				case ProcessType.Color:
				case ProcessType.Intensity:
					return ObjectResultType.NoObjects;

			}
			return ObjectResultType.None;

		}

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so a Reference image type always needs a reference
		/// image. Otherwise only process mode with a dual search zone type does.
		/// </summary>
		public static bool NeedsReferenceImage(ProcessType processType, ProcessImageType imageType, bool inProcessMode) => imageType == ProcessImageType.Reference || inProcessMode && IsDualSearchZoneProcess(processType);

		public static bool NeedsCaptureImage(ProcessImageType imageType) => imageType != ProcessImageType.Reference;
	}
}
