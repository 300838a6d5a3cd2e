/*
 * Checks how each kind of process result judges a measured value against its rule, and how
 * VisionResultService turns one result into a judgement, counters, details text and an object
 * table. Every test builds results directly and needs no images, files or settings. Each result is
 * checked through Judge, DetailedJudge or the ToExecutionResult export, and in several cases
 * through more than one of them. The service test runs a single instance through a pass, a fail
 * and a null update, because its counters carry over from one update to the next.
 */
using System.Drawing;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Models.ProcessResults;
using GALMEZA.Vision.Services;
using Xunit;

namespace GALMEZA.Vision.Tests
{
    public class ResultTests
    {
        /// <summary>
        /// Builds a 4 by 2 rectangle starting at x with area 8 and rotation 0, so its centre is (x
        /// + 2, 1); at x = 10 that gives the table row "12", "1", "8", "0".
        /// </summary>
        private static VisionObject Blob(string name, uint index, int x)
            => new(name, new RectangleInfo(new[] { new Point(x, 0), new Point(x + 4, 0), new Point(x + 4, 2), new Point(x, 2) }, 0, 8) { Index = index });

        [Fact]
        public void VisionResultService_ReportsJudgementCountersDetailsAndTable_AndClearsOnNull()
        {
            var service = new VisionResultService();
            // The count 2 lies in the range 1 to 3, so this result passes and carries two objects
            // that become two table rows.
            var passed = new ProcessRangeResult<int>(1, 3, 2) { Details = "two found", Objects = { Blob("Blob_0", 0, 0), Blob("Blob_1", 1, 10) } };

            service.Update(passed);

            Assert.True(service.Passed);
            Assert.Equal((1, 0), (service.PassedCount, service.FailedCount));
            Assert.Equal("two found", service.RunDetails);
            var table = service.VObjDataView.Table;
            Assert.Equal(new[] { "Index", "Name", "Center X", "Center Y", "Area", "Rotation" }, table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            // Every cell reaches the table as a string; row 1 is the second blob, with centre (12,
            // 1).
            Assert.Equal(new object[] { "1", "Blob_1", "12", "1", "8", "0" }, table.Rows[1].ItemArray);

            // The value 5 lies outside 1 to 3, so this update fails. The failed counter rises
            // while the passed counter keeps its 1, and with no details or objects the service
            // shows its stock message and an empty table.
            service.Update(new ProcessRangeResult<int>(1, 3, 5));
            Assert.False(service.Passed);
            Assert.Equal((1, 1), (service.PassedCount, service.FailedCount));
            Assert.Equal("The process returned no data.", service.RunDetails);
            Assert.Empty(service.VObjDataView.Table.Rows);

            // A null update clears the judgement to null and resets both counters to zero.
            service.Update(null);
            Assert.Null(service.Passed);
            Assert.Equal((0, 0), (service.PassedCount, service.FailedCount));
        }

        /// <summary>
        /// Both bounds are inclusive: 1 and 3 pass, while 0 and 4 just outside them fail. The
        /// exported execution result must agree with Judge.
        /// </summary>
        [Theory]
        [InlineData(1, true)]
        [InlineData(3, true)]
        [InlineData(0, false)]
        [InlineData(4, false)]
        public void RangeResult_IncludesBothBounds(int value, bool expected)
        {
            var result = new ProcessRangeResult<int>(1, 3, value);
            Assert.Equal(expected, result.Judge());
            Assert.Equal(expected, result.ToExecutionResult().JudgeResult.Passed);
        }

        [Fact]
        public void Results_JudgeOnBothSidesOfTheirRule()
        {
            // A range whose minimum is above its maximum fails even for a value between them;
            // ChangeRange puts the bounds in order and the same value then passes.
            var reversed = new ProcessRangeResult<int>(3, 1, 2);
            Assert.False(reversed.Judge());
            reversed.ChangeRange(1, 3);
            Assert.Equal((1, 3, true), (reversed.Min, reversed.Max, reversed.Judge()));

            // With the third argument false the text is compared literally, and the default
            // comparison is case-sensitive, so "Lot 42" and "lot 42" differ until ignore-case is
            // set.
            var text = new ProcessStringResult("Lot 42", "lot 42", false);
            Assert.False(text.Judge());
            text.SetCompareOptions(StringComparison.OrdinalIgnoreCase);
            Assert.True(text.Judge());
            // With the third argument true the expected text is a regular expression; SetMin swaps
            // in a new pattern, and "^Lot \w$" accepts the single character X.
            var regex = new ProcessStringResult("Lot 42", @"^Lot \d+$", true);
            Assert.True(regex.Judge());
            var lot = new ProcessStringResult("Lot X", @"^Lot \d+$", true);
            Assert.False(lot.Judge());
            lot.SetMin(@"^Lot \w$");
            Assert.True(lot.Judge());

            // The ranges are hue 50 to 70, saturation 150 to 255 and value 150 to 255. The first
            // sample sits exactly on those edges and passes, and a hue of 71 fails. With no stored
            // sample, a colour can instead be passed to Judge.
            var expected = new HSV { Hue = 60, Saturation = 200, Value = 200, HueLowerOffset = 10, HueUpperOffset = 10, SaturationLowerOffset = 50, SaturationUpperOffset = 55, ValueLowerOffset = 50, ValueUpperOffset = 55 };
            Assert.True(new ProcessColorResult(expected, new HSV { Hue = 70, Saturation = 150, Value = 255 }).Judge());
            Assert.False(new ProcessColorResult(expected, new HSV { Hue = 71, Saturation = 200, Value = 200 }).Judge());
            Assert.True(new ProcessColorResult(expected, null).Judge(new HSV { Hue = 70, Saturation = 150, Value = 255 }));

            // The minimum check is inclusive by default, so 5 against 5 passes; made exclusive it
            // fails at 5 and passes at 6.
            Assert.True(new MinProcessResult<int>(null, 5, 5).Judge());
            Assert.False(new MinProcessResult<int>(null, 5, 5, isInclusive: false).Judge());
            Assert.True(new MinProcessResult<int>(null, 5, 6, isInclusive: false).Judge());

            Assert.True(new ProcessLineResult(new LineSegment2D(new Point(1, 2), new Point(3, 4))).DetailedJudge().Passed);
            Assert.False(ProcessLineResult.CreateInvalidLineResult(null).Judge());
            Assert.True(new ProcessImmutableResult<string>("A", "A").Judge());
            Assert.False(new ProcessImmutableResult<string>("A", "B").Judge());
            // The detailed judgement compares against the value given here ("C") rather than the
            // stored "B", and its message names both values.
            Assert.Equal(new JudgeResult(false, "Expected: C, Received: A.", "A"), new ProcessImmutableResult<string>("A", "B").DetailedJudge("C"));
            Assert.True(new PassProcessResult().Judge());
            Assert.False(new FailProcessResult(null, null, "broken").Judge());

            var match = new TemplateMatchInfo(new Point(4, 5), new Size(10, 10), 95, 80);
            // The same match passes by default and fails once explicitValidMatch is set to false.
            Assert.True(new ProcessFiducialAngledResult(match, new Point(4, 5), 3).Judge());
            Assert.False(new ProcessFiducialAngledResult(match, new Point(4, 5), 3, explicitValidMatch: false).Judge());
        }

        [Fact]
        public void PassFailAndImmutableResults_ExportTheirJudgementWithNoShapes()
        {
            // Pass, fail and immutable results export no shapes, and their exported pass flag
            // matches Judge.
            foreach (var result in new IProcessResult[] { new PassProcessResult(), new FailProcessResult(), new ProcessImmutableResult<int>(3, 3) })
            {
                var exported = result.ToExecutionResult();
                Assert.Empty(exported.Shapes);
                Assert.Equal(result.Judge(), exported.JudgeResult.Passed);
            }
        }

        [Fact]
        public void MultipleResult_PassesOnlyWhenAllPass_AndRefusesMixedJudgeTypes()
        {
            // The second range holds 9, outside 1 to 3, so the combined result fails even though
            // the first one passes.
            IProcessResult[] ranges = { new ProcessRangeResult<int>(1, 3, 2), new ProcessRangeResult<int>(1, 3, 9) };
            var multiple = new MultipleProcessResult(ranges);
            Assert.False(multiple.Judge());
            Assert.Equal(JudgementType.MultipleProcess, multiple.ToExecutionResult().JudgeType);
            // Setting the comparison value to 2 makes both ranges pass, so the combined result
            // passes.
            multiple.SetComparisonValue(2);
            Assert.True(multiple.DetailedJudge().Passed);

            // A range result and a string result cannot be combined, and the constructor throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => new MultipleProcessResult(new IProcessResult[] { ranges[0], new ProcessStringResult("a", "a", false) }));
        }
    }
}
