/*
 * Judges a measured HSV color against an expected one with per-channel tolerances. The constructor
 * turns each expected channel and its lower and upper offsets into a range, computed once. Judge
 * and DetailedJudge need both colors and three valid ranges, then require each measured channel to
 * lie inside its range. The context overloads replace Resulting with the given HSV before judging.
 * The range and comparison setters do nothing.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Utilities;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace GALMEZA.Vision.Models.ProcessResults
{
	public class ProcessColorResult : IProcessResult
	{
		private readonly Range<double> _hueRange;
		private readonly Range<double> _saturationRange;
		private readonly Range<double> _valueRange;

		public JudgementType JudgeType => JudgementType.Color;

		public string Details { get; set; }
		public List<VisionObject> Objects { get; set; }

		public HSV Expected { get; private set; }
		public HSV Resulting { get; private set; }

		public Bitmap Bitmap => Image.AsBitmap<Bgr, byte>();
		public Image<Bgr, byte> Image { get; set; }

		public ProcessColorResult(HSV expected, HSV resulting)
		{
			Objects = new List<VisionObject>();

			// With a null expected color, Expected and the ranges stay null. Every judge method
			// checks Expected first, which keeps them from touching the null ranges.
			if (expected == null)
				return;

			Expected = expected;
			Resulting = resulting;

			// Example: Hue 100 with lower offset 10 and upper offset 5 gives the range 90 to 105.
			_hueRange = new Range<double>(Expected.Hue - Expected.HueLowerOffset, Expected.Hue + Expected.HueUpperOffset);
			_saturationRange = new Range<double>(Expected.Saturation - Expected.SaturationLowerOffset, Expected.Saturation + Expected.SaturationUpperOffset);
			_valueRange = new Range<double>(Expected.Value - Expected.ValueLowerOffset, Expected.Value + Expected.ValueUpperOffset);
		}

		public bool Judge()
		{
			var judgeResult = true;

			if (Expected == null || Resulting == null)
				return false;

			// Ranges are checked before any containment test, and an invalid range counts as a
			// failure, not an error.
			if (!_hueRange.IsValid() || !_saturationRange.IsValid() || !_valueRange.IsValid())
				return false;

			// The three tests are combined with &=, so each channel is evaluated and any miss
			// yields false.
			judgeResult &= _hueRange.Contains(Resulting.Hue, true);
			judgeResult &= _valueRange.Contains(Resulting.Value, true);
			judgeResult &= _saturationRange.Contains(Resulting.Saturation, true);
			return judgeResult;
		}

		public bool Judge(object context)
		{
			if (Expected == null)
				return false;

			// A context that is not an HSV fails without changing Resulting.
			if (context is not HSV resulting)
				return false;

			Resulting = resulting;

			return Judge();
		}

		public JudgeResult DetailedJudge()
		{
			var judgeResult = true;

			if (Expected == null)
				return new JudgeResult(false, "Cannot compare. Expected color is null.", Resulting);

			if (Resulting == null)
				return new JudgeResult(false, "Cannot compare. Color is null.", Resulting);

			// Each failing precondition gets its own message, checked in the order expected color,
			// measured color, hue, saturation, value.
			if (!_hueRange.IsValid())
				return new JudgeResult(false, $"Cannot compare. Hue range ({_hueRange.Min}-{_hueRange.Max}) is not valid.", Resulting);

			if (!_saturationRange.IsValid())
				return new JudgeResult(false, $"Cannot compare. Saturation range ({_saturationRange.Min}-{_saturationRange.Max}) is not valid.", Resulting);

			if (!_valueRange.IsValid())
				return new JudgeResult(false, $"Cannot compare. Valid range ({_valueRange.Min}-{_valueRange.Max}) is not valid.", Resulting);

			judgeResult &= _hueRange.Contains(Resulting.Hue, true);
			judgeResult &= _valueRange.Contains(Resulting.Value, true);
			judgeResult &= _saturationRange.Contains(Resulting.Saturation, true);
			return new JudgeResult(judgeResult, GetJudgeDetails(), Resulting);
		}

		/// <summary>
		/// Assumes Resulting and the ranges are set. DetailedJudge calls it only after those checks
		/// pass.
		/// </summary>
		public string GetJudgeDetails()
		{
			var sb = new StringBuilder();

			sb.AppendLine($"Hue range: {_hueRange.Min}-{_hueRange.Max}.");
			sb.AppendLine($"Saturation range: {_saturationRange.Min}-{_saturationRange.Max}.");
			sb.AppendLine($"Color value range: {_valueRange.Min}-{_valueRange.Max}.");
			sb.Append($"Color: {Resulting.Hue} Hue, {Resulting.Saturation} Saturation, {Resulting.Value} Value.");

			return sb.ToString();
		}

		public JudgeResult DetailedJudge(object context)
		{
			if (Expected == null)
				return new JudgeResult(false, "Expected color is not valid.", context);

			if (context is not HSV resulting)
				return new JudgeResult(false, "Context is not valid.", context);

			Resulting = resulting;

			return DetailedJudge();
		}

		public ExecutionResult ToExecutionResult()
		{
			var executionShapeInfo = Objects.Select(obj => new ExecutionShapeInfo(obj.Name, obj.BlobInfo.Index, obj.BlobInfo.Center, obj.BlobInfo.ToEnclosingRectangle()));

			return new ExecutionResult(JudgeType, DetailedJudge(), executionShapeInfo.ToList());
		}

		/// <summary>
		/// These no-ops leave the ranges as fixed at construction.
		/// </summary>
		public void ChangeRange(object min, object max)
		{
		}

		public void SetComparisonValue(object value)
		{
		}

		public object GetComparisonValue() => null;

		public void SetMin(object newMin)
		{
		}

		public void SetMax(object newMax)
		{
		}
	}
}
