/*
 * Reports a fiducial template match with its rotation and offset, held together in one
 * FiducialAngledResult. Judge is that result's IsValidMatch flag, and DetailedJudge pairs it with
 * a text summary of the flag, rotation and offset. SetComparisonValue can swap in a whole new
 * FiducialAngledResult, which the convenience properties then read. Minimum, maximum and range
 * changes throw NotSupportedException.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace GALMEZA.Vision.Models.ProcessResults
{
	public class ProcessFiducialAngledResult : IProcessResult
	{
		public JudgementType JudgeType => JudgementType.FiducialAngled;
		public FiducialAngledResult FiducialResult { get; set; }

		/// <summary>
		/// These properties fall back to 0, an empty point or null when FiducialResult has been set
		/// to null.
		/// </summary>
		public int Rotation => FiducialResult?.Rotation ?? 0;

		public Point Offset => FiducialResult?.Offset ?? Point.Empty;

		public TemplateMatchInfo MatchInfo => FiducialResult?.MatchInfo;

		public string Details { get; set; }
		public List<VisionObject> Objects { get; set; }

		public Bitmap Bitmap => Image.AsBitmap<Bgr, byte>();
		public Image<Bgr, byte> Image { get; set; }

		public ProcessFiducialAngledResult(TemplateMatchInfo matchInfo, Point offset, int rotation = 0, bool? explicitValidMatch = null)
		{
			// An explicit flag overrides the match's own IsValidMatch. When it is null, matchInfo
			// is read, so matchInfo must not be null in that case.
			FiducialResult = new FiducialAngledResult()
			{
				Offset = offset,
				Rotation = rotation,
				MatchInfo = matchInfo,
				IsValidMatch = explicitValidMatch ?? matchInfo.IsValidMatch
			};
			Details = string.Empty;
			Objects = new List<VisionObject>();
		}

		public bool Judge(object context) => Judge();

		public JudgeResult DetailedJudge(object context) => DetailedJudge();

		public JudgeResult DetailedJudge() => new JudgeResult(Judge(), GetJudgeDetails(), FiducialResult);

		private string GetJudgeDetails() => $"Valid match: {FiducialResult.IsValidMatch}, Rotation: {FiducialResult.Rotation}, Offset: {FiducialResult.Offset.X},{FiducialResult.Offset.Y}";

		public bool Judge() => FiducialResult.IsValidMatch;

		public object GetComparisonValue() => FiducialResult;

		public void SetComparisonValue(object newValue)
		{
			// Values of any other type are ignored, leaving the current result in place.
			if (newValue is FiducialAngledResult fiducialAngledResult)
				FiducialResult = fiducialAngledResult;
		}

		public ExecutionResult ToExecutionResult()
		{
			var executionShapeInfo = Objects.Select(obj => new ExecutionShapeInfo(obj.Name, obj.BlobInfo.Index, obj.BlobInfo.Center, obj.BlobInfo.ToEnclosingRectangle()));

			return new ExecutionResult(JudgeType, DetailedJudge(), executionShapeInfo.ToList());
		}

		public void SetMax(object newMax)
		{
			throw new NotSupportedException();
		}

		public void SetMin(object newMin)
		{
			throw new NotSupportedException();
		}

		public void ChangeRange(object newMin, object newMax)
		{
			throw new NotSupportedException();
		}
	}
}
