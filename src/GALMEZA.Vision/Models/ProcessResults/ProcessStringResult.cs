/*
 * Judges recognised text against an expected string, either by whole-string comparison under a
 * StringComparison or by regular-expression search under RegexOptions. The mode is fixed by the
 * constructor's useRegex flag. The expected text and both option sets can change afterwards
 * through ChangeRange, SetMin and the context argument of Judge and DetailedJudge. Option changes
 * made through a context persist, so they also affect later calls made without one. DetailedJudge
 * wraps the verdict with a message quoting both strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.Interfaces;

namespace GALMEZA.Vision.Models.ProcessResults
{
    public class ProcessStringResult : IProcessResult
    {
        public string Value { get; set; }
        public string CompareValue { get; set; }
        /// <summary>
        /// This defaults to StringComparison.CurrentCulture, the enum's zero value, until it is
        /// set.
        /// </summary>
        public StringComparison Options { get; set; }
        /// <summary>
        /// This defaults to RegexOptions.None until it is set.
        /// </summary>
        public RegexOptions RegexOptions { get; set; }
        private bool UseRegex { get; set; }
        public JudgementType JudgeType => JudgementType.String;
        public string Details { get; set; }
        public List<VisionObject> Objects { get; set; }
        public System.Drawing.Bitmap Bitmap => Image.AsBitmap();
        public Image<Bgr, byte> Image { get; set; }

        public ProcessStringResult(string value, string compare, bool useRegex)
        {
            Value = value;
            // Windows line breaks are stripped from the expected text only here, and values set
            // later through ChangeRange or SetMin keep theirs. A null compare throws
            // NullReferenceException.
            CompareValue = compare.Replace("\r\n", string.Empty);
            Objects = new List<VisionObject>();
            UseRegex = useRegex;
        }

        public void SetRegexCompareOptions(RegexOptions options)
        {
            RegexOptions = options;
        }

        public void SetCompareOptions(StringComparison options)
        {
            Options = options;
        }

        public void ChangeRange(object newMin, object newMax)
        {
            // newMin supplies the expected text and newMax may be either option type, and
            // arguments of other types are ignored.
            if (newMin is string str)
            {
                CompareValue = str;
            }
            if (newMax is StringComparison comparison)
            {
                Options = comparison;
            }
            if (newMax is RegexOptions options)
            {
                RegexOptions = options;
            }
        }

        public object GetComparisonValue()
        {
            return Value;
        }

        public bool Judge()
        {
            if (string.IsNullOrEmpty(Value) || string.IsNullOrEmpty(CompareValue))
            {
                return false;
            }
            // In regex mode CompareValue is a pattern that may match anywhere in Value, so "LOT"
            // matches "LOT-123". In plain mode the whole strings must compare equal, so the same
            // pair fails. An invalid pattern makes Regex.IsMatch throw ArgumentException.
            return UseRegex ? Regex.IsMatch(Value, CompareValue, RegexOptions) : string.Compare(Value, CompareValue, Options) == 0;
        }

        public bool Judge(object context)
        {
            // The chosen option is stored on the object, not just applied to this call.
            switch (context)
            {
                case StringComparison comparison:
                    Options = comparison;
                    break;
                case RegexOptions options:
                    RegexOptions = options;
                    break;
            }
            return Judge();
        }

        public JudgeResult DetailedJudge()
        {
            var judgeResult = Judge();
            return new JudgeResult(judgeResult, GetJudgeDetails(judgeResult), Value);
        }

        private string GetJudgeDetails(bool judgeResult)
        {
            return judgeResult ? $"Expected text \"{CompareValue}\" is found correctly in \"{Value}\"." : $"Expected text \"{CompareValue}\" is missing in the text \"{Value}\".";
        }

        public JudgeResult DetailedJudge(object context)
        {
            switch (context)
            {
                case StringComparison comparison:
                    Options = comparison;
                    break;
                case RegexOptions options:
                    RegexOptions = options;
                    break;
            }
            return DetailedJudge();
        }

        public void SetComparisonValue(object newValue)
        {
            if (newValue is string value) 
                Value = value;
        }

        public void SetMin(object newMin)
        {
            if (newMin is string value) 
                CompareValue = value;
        }

        public void SetMax(object newMax)
        {

        }

        public ExecutionResult ToExecutionResult()
        {
            var shapes = Objects.Select(obj => new ExecutionShapeInfo(obj.Name, obj.BlobInfo.Index,
                obj.BlobInfo.Center, obj.BlobInfo.ToEnclosingRectangle()));
            return new ExecutionResult(JudgeType, DetailedJudge(), shapes.ToList());
        }
    }
}
