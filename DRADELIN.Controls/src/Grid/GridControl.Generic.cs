/*
 * Shows a paged grid made of a fixed set of child controls: a row of column-header controls, a
 * column of row-header controls and a block of data cells. Init creates all of these once. Setting
 * DataSource then loads one page, using the scroll bar values as skip offsets, and pushes the
 * items into the controls by position, hiding any control that gets no item. A DataUpdated event
 * from the source triggers a full reload. For sources that support a cache, scrolling schedules a
 * debounced reload 300 ms after the last scroll. Init must run before DataSource is set or any
 * reload happens, because both throw otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DRADELIN.Base.Common.Utils.Delegates;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Controls.Utils;
using DRADELIN.Base.Common.Utils.Enumerable;

namespace DRADELIN.Controls.Grid
{
    public class GridControl<TData, THHeader, TVHeader, THHeaderControl, TVHeaderControl, TDataControl>
        : GridControl
        where THHeaderControl : Control, IItemControl<THHeader>, new()
        where TVHeaderControl : Control, IItemControl<TVHeader>, new()
        where TDataControl : Control, IItemControl<TData>, new()
    {
        /// <summary>
        /// Runs once only, since a second call throws. If an instanciator is omitted, the control
        /// is built with new(). The HHeaders, VHeaders and Data setters later find controls by
        /// their index in the panels, so they depend on the order in which this method adds them.
        /// </summary>
        public void Init(
            int hHeaderSize,
            int vHeaderSize,
            int rowHeight,
            int columnWidth,
            int hCount,
            int vCount,
            Func<THHeaderControl> hHeaderControlInstanciator = null,
            Func<TVHeaderControl> vHeaderControlInstanciator = null,
            Func<TDataControl> dataControlInstanciator = null)
        {
            if (Inited)
            {
                throw new InvalidOperationException();
            }

            // Drawing stays suspended while all controls are added and during PostInit, and
            // resumes only at the end.
            this.SuspendDrawing();

            base.Init(hHeaderSize, vHeaderSize, rowHeight, columnWidth, hCount, vCount);

            hScrollBar.Scroll += HScrollBarOnScroll;
            vScrollBar.Scroll += VScrollBarOnScroll;

            for (int i = 0; i < hCount; i++)
            {
                THHeaderControl c = hHeaderControlInstanciator == null 
                    ? new THHeaderControl() 
                    : hHeaderControlInstanciator();
                c.Location = new System.Drawing.Point(i * columnWidth, 0);
                c.Width = columnWidth;
                pnlHHeader.Controls.Add(c);
            }

            for (int i = 0; i < vCount; i++)
            {
                TVHeaderControl c = vHeaderControlInstanciator == null
                    ? new TVHeaderControl()
                    : vHeaderControlInstanciator();
                c.Location = new System.Drawing.Point(0, i * rowHeight);
                c.Height = rowHeight;
                pnlVHeader.Controls.Add(c);
            }

            // Cells are added row by row, so the cell at row r and column c has index r * hCount +
            // c; with hCount 4, the cell at row 2, column 1 is index 9.
            for (var r = 0; r < vCount; r++)
            {
                for (var c = 0; c < hCount; c++)
                {
                    TDataControl cl =  dataControlInstanciator == null
                        ? new TDataControl()
                        : dataControlInstanciator();
                    cl.Location = new System.Drawing.Point(c * columnWidth, r * rowHeight);
                    cl.Width = columnWidth;
                    cl.Height = rowHeight;
                    pnlContent.Controls.Add(cl);
                }
            }

            // Inited is set before PostInit so that an override can already assign DataSource,
            // whose setter throws while Inited is false.
            Inited = true;
            
            PostInit();

            this.ResumeDrawing();
        }

        /// <summary>
        /// Cancels any pending debounced reload and unsubscribes, so a later DataUpdated from the
        /// source no longer calls ReGetData on this grid.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            RegetCts?.Cancel();
            RegetCts?.Dispose();
            RegetCts = null;
            if (_dataSource != null)
            {
                _dataSource.DataUpdated -= DataSourceOnDataUpdated;
            }
        }

        /// <summary>
        /// Only cached sources react to scrolling. Each scroll cancels the previous pending reload
        /// and starts a new one, so a burst of scrolls ends in a single reload after the last one.
        /// </summary>
        private void VScrollBarOnScroll(object sender, ScrollEventArgs scrollEventArgs)
        {
            if (_dataSource is ICachedGridDataSource<TData, THHeader, TVHeader>)
            {
                RegetCts?.Cancel();
                RegetCts?.Dispose();
                RegetCts = new CancellationTokenSource();
                RegetTask(RegetCts.Token);
            }
        }

        private void HScrollBarOnScroll(object sender, ScrollEventArgs scrollEventArgs)
        {
            if (_dataSource is ICachedGridDataSource<TData, THHeader, TVHeader>)
            {
                RegetCts?.Cancel();
                RegetCts?.Dispose();
                RegetCts = new CancellationTokenSource();
                RegetTask(RegetCts.Token);
            }
        }

        /// <summary>
        /// async void wrapper so that the scroll handlers can start the delayed reload without
        /// awaiting it.
        /// </summary>
        private async void RegetTask(CancellationToken ct)
        {
            await RegetTaskAsync(ct);
        }

        /// <summary>
        /// A cancellation during the delay ends here through the exception. The later
        /// IsCancellationRequested check covers a cancellation that arrives after the delay has
        /// already finished.
        /// </summary>
        private async Task RegetTaskAsync(CancellationToken ct)
        {
            try
            {
                await Task.Delay(300, ct);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            if (!ct.IsCancellationRequested)
            {
                ReGetData(cache: true);
            }
        }

        private CancellationTokenSource RegetCts { get; set; }

        /// <summary>
        /// Re-entrancy guard: a ReGetData call made while a load is running returns at once without
        /// loading.
        /// </summary>
        private bool Getting { get; set; } = false;
        private void ReGetData(bool cache = false)
        {
            if (!Inited)
            {
                throw new InvalidOperationException();
            }

            if (Getting)
            {
                return;
            }

            Getting = true;
            var needReload = false;

            if (!ExceptionsEater.TryCallDefault(() =>
            {
                // The cached path only reads the page and leaves scroll ranges as they are. Its
                // tuple order is data, column headers, row headers, whereas LoadData returns the
                // two totals first.
                if (cache && _dataSource is ICachedGridDataSource<TData, THHeader, TVHeader> cds)
                {
                    var res = cds.LoadCachedData(vScrollBar.Value, VerticalCount, hScrollBar.Value, HorizontalCount);
                    HHeaders = res?.Item2;
                    VHeaders = res?.Item3;
                    Data = res?.Item1;
                }
                else
                {
                    var res = _dataSource?.LoadData(vScrollBar.Value, VerticalCount, hScrollBar.Value, HorizontalCount);

                    // The horizontal maximum is total columns minus visible columns, so the last
                    // position still fills the grid; 10 columns with HorizontalCount 4 give a
                    // maximum of 6, showing columns 6 to 9. A null result gives 0.
                    var maxH = Math.Max(0, (res?.Item2 ?? 0) - HorizontalCount);
                    hScrollBar.Maximum = (int)maxH;
                    // If the data shrank below the current offset, the offset is clamped and a
                    // reload is flagged, because the page just fetched used the old offset.
                    if (hScrollBar.Value > hScrollBar.Maximum)
                    {
                        hScrollBar.Value = hScrollBar.Maximum;
                        needReload = true;
                    }

                    pnlHScroll.Visible = 0 < hScrollBar.Maximum;

                    // The vertical maximum is total rows minus 1, so scrolling goes on until only
                    // the last row is at the top; 50 rows give a maximum of 49.
                    var maxV = Math.Max(0, (res?.Item1 ?? 0) - 1);
                    vScrollBar.Maximum = (int)maxV;
                    if (vScrollBar.Value > vScrollBar.Maximum)
                    {
                        vScrollBar.Value = vScrollBar.Maximum;
                        needReload = true;
                    }

                    pnlVScroll.Visible = 0 < vScrollBar.Maximum;

                    // A null result passes null to each setter, which hides every control.
                    HHeaders = res?.Item4;
                    VHeaders = res?.Item5;
                    Data = res?.Item3;
                }
            }, out _))
            {
                Getting = false;

                // Failures on the scroll-triggered cached path are silent; only full loads show a
                // message box.
                if (cache)
                {
                    return;
                }

                MessageBox.Show(@"Ошибка загрузки данных из источника");
                return;
            }

            Getting = false;
            
            // Reloads once with the clamped offsets. Getting has already been cleared, so the
            // guard does not block this call.
            if (needReload)
            {
                ReGetData();
            }
        }

        public bool Inited { get; set; } = false;

        private IGridDataSource<TData, THHeader, TVHeader> _dataSource;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IGridDataSource<TData, THHeader, TVHeader> DataSource
        {
            get => _dataSource;
            // Throws before Init. The setter detaches the old source and resets both scroll bars
            // to 0, so the new source starts at its first page, then does a full load. Assigning
            // null hides all controls.
            set
            {
                if (!Inited)
                {
                    throw new InvalidOperationException();
                }

                if (_dataSource != null)
                {
                    _dataSource.DataUpdated -= DataSourceOnDataUpdated;
                }

                _dataSource = null;
                ResetScrolling();
                _dataSource = value;

                if (_dataSource != null)
                {
                    _dataSource.DataUpdated += DataSourceOnDataUpdated;
                }

                ReGetData();
            }
        }

        public void ResetScrolling()
        {
            hScrollBar.Minimum = 0;
            hScrollBar.Maximum = 0;
            hScrollBar.Value = 0;

            vScrollBar.Minimum = 0;
            vScrollBar.Maximum = 0;
            vScrollBar.Value = 0;
        }

        /// <summary>
        /// Uses at most HorizontalCount items; controls past the end of the items are hidden. With
        /// 3 items and 5 controls, controls 3 and 4 are hidden.
        /// </summary>
        private IEnumerable<THHeader> HHeaders
        {
            set
            {
                var items = value?.Take(HorizontalCount)?.ToList() ?? new List<THHeader>();
                for (var c = 0; c < HorizontalCount; c++)
                {
                    var control = (THHeaderControl) pnlHHeader.Controls[c];
                    if (c < items.Count)
                    {
                        control.Visible = true;
                        control.Item = items[c];
                    }
                    else
                    {
                        control.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Same rule as HHeaders, applied to the row-header controls.
        /// </summary>
        private IEnumerable<TVHeader> VHeaders
        {
            set
            {
                var items = value?.Take(VerticalCount)?.ToList() ?? new List<TVHeader>();
                for (var r = 0; r < VerticalCount; r++)
                {
                    var control = (TVHeaderControl) pnlVHeader.Controls[r];
                    if (r < items.Count)
                    {
                        control.Visible = true;
                        control.Item = items[r];
                    }
                    else
                    {
                        control.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Rows past the item count are hidden entirely, and cells past a row's length are hidden.
        /// In a 3×3 grid given rows of lengths 3 and 1, row 0 is full, row 1 shows one cell and row
        /// 2 is hidden.
        /// </summary>
        private IEnumerable<IEnumerable<TData>> Data
        {
            set
            {
                var items = value?.Take(VerticalCount)?.NotNull()?.Select(arr => arr.Take(HorizontalCount).ToList())?.ToList() ?? new List<List<TData>>();
                for (var r = 0; r < VerticalCount; r++)
                {
                    var rowItems = r < items.Count ? items[r] : null;
                    for (var c = 0; c < HorizontalCount; c++)
                    {
                        var control = (TDataControl)pnlContent.Controls[r * HorizontalCount + c];
                        if (rowItems != null && c < rowItems.Count)
                        {
                            control.Visible = true;
                            control.Item = rowItems[c];
                        }
                        else
                        {
                            control.Visible = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every source update triggers a full, non-cached reload, which also recomputes the scroll
        /// ranges.
        /// </summary>
        private void DataSourceOnDataUpdated()
        {
            ReGetData();
        }

        /// <summary>
        /// Hook that runs once at the end of Init, while drawing is still suspended.
        /// </summary>
        protected virtual void PostInit()
        {
        }
    }
}
