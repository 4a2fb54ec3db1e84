/*
 * In-memory sample source for the grid: LoadData reports the row-header count and column-header
 * count as the totals, and returns the requested window of rows and headers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Common.Utils.Delegates;

namespace DRADELIN.Controls.Grid.Sample
{
    public class RandomIntsItemsSource : IGridDataSource<int?, int?, int?>
    {
        private List<List<int?>> Data { get; } = new List<List<int?>>();

        private List<int?> HHeaders { get; } = new List<int?>();
        private List<int?> VHeaders { get; } = new List<int?>();

        /// <summary>
        /// The tuple holds the row total, the column total, the data window, the column headers and
        /// the row headers. For example, vSkip 10 and vTake 5 return rows 10 to 14, each cut to the
        /// hSkip/hTake columns.
        /// </summary>
        public Tuple<long, long, IEnumerable<List<int?>>, IEnumerable<int?>, IEnumerable<int?>> LoadData(int vSkip, int vTake, int hSkip, int hTake)
        {
            return new Tuple<long, long, IEnumerable<List<int?>>, IEnumerable<int?>, IEnumerable<int?>>(
                VHeaders.Count,
                HHeaders.Count,
                Data
                    .Skip(vSkip)
                    .Take(vTake)
                    .Select(row => row
                        .Skip(hSkip)
                        .Take(hTake)
                        .ToList())
                    .ToList(),
                HHeaders.Skip(hSkip).Take(hTake).ToList(),
                VHeaders.Skip(vSkip).Take(vTake).ToList());
        }

        public event Action DataUpdated;

        /// <summary>
        /// Raises DataUpdated, which a grid bound to this source handles with a full reload.
        /// </summary>
        private void FireDataUpdated()
        {
            DataUpdated.SafeInvoke();
        }
    }
}
