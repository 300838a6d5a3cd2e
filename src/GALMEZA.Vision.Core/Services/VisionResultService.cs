using GALMEZA.MVVM;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Properties;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GALMEZA.Vision.Services
{
    /// <summary>
    /// Observable state of the most recent vision process run.
    ///
    /// - Holds the pass/fail flag, pass and fail counters, the run details string and a
    ///   tabular DataView of the run's presentable rows.
    /// </summary>
    public class VisionResultService : BindableBase
    {
        #region Properties
        /// <summary>
        /// Header texts are read from resources once, when the type is first used; a later change
        /// to Resource.Culture does not rename the columns. They also serve as the column keys in
        /// FillRowsInDataTable.
        /// </summary>
        public static readonly string ColumnHeaderIndex = Resource.HeaderIndex;
        public static readonly string ColumnHeaderName = Resource.HeaderName;

        int _failedCount;
        public int FailedCount
        {
            get => _failedCount;
            set => SetProperty(ref _failedCount, value);
        }

        int _passedCount;
        public int PassedCount
        {
            get => _passedCount;
            set => SetProperty(ref _passedCount, value);
        }

        bool? _passed;
        /// <summary>
        /// Null until a run completes or after Clear; otherwise the judgement of the last run.
        /// </summary>
        public bool? Passed
        {
            get => _passed;
            set => SetProperty(ref _passed, value);
        }

        string? _runDetails;
        /// <summary>
        /// Details reported by the last run, or a fallback message when it reported none.
        /// </summary>
        public string? RunDetails
        {
            get => _runDetails;
            set => SetProperty(ref _runDetails, value);
        }

        DataView? _vObjDataView;
        /// <summary>
        /// Tabular view of the last run's presentable rows.
        /// </summary>
        public DataView? VObjDataView
        {
            get => _vObjDataView;
            set => SetProperty(ref _vObjDataView, value);
        }
        #endregion

        public VisionResultService()
        {
            PassedCount = 0;
            FailedCount = 0;
        }

        /// <summary>
        /// Hard-clears state. Counters reset to zero; the per-run detail bindings clear to null.
        /// </summary>
        public void Clear()
        {
            Passed = null;
            RunDetails = null;
            VObjDataView = null;
            PassedCount = 0;
            FailedCount = 0;
        }

        /// <summary>
        /// Aggregates a complete run's IProcessResult into the per-service state.
        /// A null result clears all state. When createResults is false the DataView is left unchanged.
        /// </summary>
        public void Update(IProcessResult? processResult, bool createResults = true)
        {
            if (processResult == null)
            {
                Clear();
                return;
            }

            try
            {
                // If Judge or anything below throws, the catch logs it and the properties already
                // assigned keep their new values. A null judgement counts as neither pass nor
                // fail.
                Passed = processResult.Judge();
                // Counters add up across calls; only Clear or a null result resets them.
                if (Passed is true) { PassedCount++; }
                if (Passed is false) { FailedCount++; }

                RunDetails = string.IsNullOrEmpty(processResult.Details)
                    ? Resource.ProcessReturnedNoData
                    : processResult.Details;

                // The DataView still holds the previous run's table, so it may not match Passed
                // and RunDetails.
                if (!createResults)
                {
                    return;
                }

                VObjDataView = GenerateObjectsDataView(processResult);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not update vision process results.");
            }
        }

        #region Protected
        /// <summary>
        /// Renders an IProcessResult's presentable rows as a tabular DataView with an index column,
        /// a name column and one column per row value.
        /// </summary>
        protected static DataView GenerateObjectsDataView(IProcessResult processResult)
        {
            if (processResult == null)
            {
                throw new ArgumentNullException(nameof(processResult));
            }

            var dataTable = new DataTable();
            var rowsCollection = processResult.GetPresentableData();
            // An empty or null row set gives a view with no columns rather than a null view.
            if (rowsCollection == null || !rowsCollection.Any())
            {
                return dataTable.DefaultView;
            }

            var indexColumn = new DataColumn(ColumnHeaderIndex);
            var nameColumn = new DataColumn(ColumnHeaderName);

            dataTable.Columns.Add(indexColumn);
            dataTable.Columns.Add(nameColumn);

            FillRowsInDataTable(ref dataTable, rowsCollection);
            return dataTable.DefaultView;
        }

        private static void FillRowsInDataTable(ref DataTable dataTable, IEnumerable<GALMEZA.CommonModels.Columnizable.RowColumnValueSet>? presentableRows)
        {
            if (presentableRows == null || !presentableRows.Any())
            {
                return;
            }

            foreach (var presentableRow in presentableRows)
            {
                // A row added before its value columns exist gets string.Empty in those columns
                // later, not DBNull. Columns appear in the order their names are first seen.
                var dataRow = dataTable.NewRow();
                dataTable.Rows.Add(dataRow);
                // A null index shows as "N/A".
                dataRow[ColumnHeaderIndex] = presentableRow.Index == null ? "N/A" : presentableRow.Index.ToString();
                dataRow[ColumnHeaderName] = presentableRow.Name;

                var rowValues = presentableRow.RowValues;
                if (rowValues == null || !rowValues.Any()) continue;

                foreach (var rowValue in rowValues)
                {
                    // Each value must be non-null for ToString below. If one row has the same
                    // column name twice, the last value wins.
                    var (columnName, value) = rowValue;
                    if (!dataTable.Columns.Contains(columnName))
                    {
                        dataTable.Columns.Add(new DataColumn(columnName)
                        {
                            DefaultValue = string.Empty
                        });
                    }

                    dataRow[columnName] = value.ToString();
                }
            }
        }
        #endregion
    }
}
