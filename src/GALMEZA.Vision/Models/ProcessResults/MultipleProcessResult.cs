/*
 * Wraps several process results of one judgement type and passes each call on to them. The
 * constructor rejects a null sequence or a mix of JudgeType values, then copies the sequence into
 * Results. Judge passes only when every inner result passes, stopping at the first failure.
 * DetailedJudge visits all of them and joins their detail text line by line. The range and
 * comparison setters are forwarded to each inner result in list order.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace GALMEZA.Vision.Models.ProcessResults
{
	public class MultipleProcessResult : IProcessResult
	{
		public List<IProcessResult> Results { get; private set; }

		public JudgementType JudgeType => JudgementType.MultipleProcess;

		public string Details { get; set; }

		public List<VisionObject> Objects { get; set; }

		public Bitmap Bitmap => Image.AsBitmap<Bgr, byte>();

		public Image<Bgr, byte> Image { get; set; }

		public MultipleProcessResult(IEnumerable<IProcessResult> results)
		{
			if (results == null)
				throw new ArgumentNullException(nameof(results));

			// An empty sequence skips the type check and is accepted, and Judge on it returns
			// true.
			if (results.Any())
			{
				var distinctTypeCount = results.Select(r => r.JudgeType).Distinct().Count();

				if (distinctTypeCount > 1)
				{
					throw new ArgumentException($"More than one judge type is not allowed. Count: {distinctTypeCount}");
				}
			}
			Results = results.ToList();
			Objects = new List<VisionObject>();
		}

		public bool Judge()
		{
			foreach (var result in Results)
			{
				if (!result.Judge())
					return false;
			}
			return true;
		}

		public bool Judge(object context) => Judge();

		public JudgeResult DetailedJudge()
		{
			var details = new StringBuilder();

			var passed = true;

			foreach (var result in Results)
			{
				if (!result.Judge())
				{
					passed = false;
				}

				// Each inner result is judged twice here, once by Judge and once inside
				// DetailedJudge, and every line is kept even after a failure.
				details.AppendLine(result.DetailedJudge().Details);
			}

			return new JudgeResult(passed, details.ToString(), null);
		}


		public JudgeResult DetailedJudge(object context) => DetailedJudge();


		public void ChangeRange(object newMin, object newMax)
		{
			foreach (var result in Results)
			{
				result.ChangeRange(newMin, newMax);
			}
		}

		public void SetComparisonValue(object newValue)
		{
			foreach (var result in Results)
			{
				result.SetComparisonValue(newValue);
			}
		}

		public object GetComparisonValue()
		{
			// Returns a lazy sequence of the inner values rather than a single value, evaluated
			// only when enumerated.
			return Results.Select(r => r.GetComparisonValue());
		}

		public void SetMin(object newMin)
		{
			foreach (var result in Results)
			{
				result.SetMin(newMin);
			}
		}

		public void SetMax(object newMax)
		{
			foreach (var result in Results)
			{
				result.SetMax(newMax);
			}
		}

		public ExecutionResult ToExecutionResult()
		{
			var executionShapeInfo = Objects.Select(obj => new ExecutionShapeInfo(obj.Name, obj.BlobInfo.Index, obj.BlobInfo.Center, obj.BlobInfo.ToEnclosingRectangle()));

			return new ExecutionResult(JudgeType, DetailedJudge(), executionShapeInfo.ToList());
		}
	}
}
