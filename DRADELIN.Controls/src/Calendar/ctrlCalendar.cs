/*
 * A user control that lays out one day control per date in a wrapping grid, fills them from a
 * DayInfo list matched by date, and turns a click on a quarter-day part into a selection. Days and
 * the two colour flags push their values into the existing day controls, so InitCalendar must run
 * first to create them. A part click unselects the previously clicked context, selects parts
 * sharing the new context, and for a free part extends the selection over neighbouring free parts
 * and days before raising PartDayClick. selectedContext and _selectedParts carry that selection
 * state from one click to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using DRADELIN.Base.Common.Utils.Delegates;

namespace DRADELIN.Controls.Calendar
{
    public partial class ctrlCalendar : UserControl
    {
        /// <summary>
        /// Data assigned through Days; when null, InitData leaves the day controls as they are.
        /// </summary>
        private List<DayInfo> _days = new List<DayInfo>();
        /// <summary>
        /// Context of the last clicked part; its parts are unselected on the next click before
        /// anything new is selected.
        /// </summary>
        private object selectedContext;

        private bool _useWeekendColorize = true;

        private bool _useFirstDayColorize = true;

        /// <summary>
        /// Free parts gathered by the last free-time selection; a later click on a free part of a
        /// day that has any part in this list clears it, leaving nothing selected, so a second
        /// click toggles the selection off.
        /// </summary>
        private  readonly List<PartDayInfo> _selectedParts = new List<PartDayInfo>();

        public ctrlCalendar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hidden from designer serialization; setting it reapplies the list to the day controls by
        /// date, so it only has an effect after InitCalendar.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<DayInfo> Days
        {
            get { return _days; }
            set
            {
                _days = value;
                InitData();
            }
        }

        /// <summary>
        /// Setting either flag copies both flags to every day control and recolours each one.
        /// </summary>
        public bool UseWeekendColorize
        {
            get { return _useWeekendColorize; }
            set
            {
                _useWeekendColorize = value;
                ApplyColorize();
            }
        }

        public bool UseFirstDayColorize
        {
            get { return _useFirstDayColorize; }
            set
            {
                _useFirstDayColorize = value;
                ApplyColorize();
            }
        }

        /// <summary>
        /// Rebuilds the grid: removes the old day controls, then adds one per date from beginDate's
        /// date through endDate inclusive, left to right, starting a new row when the next control
        /// would pass Width.
        /// </summary>
        public void InitCalendar(DateTime beginDate, DateTime endDate)
        {
            SuspendLayout();
            foreach (var ctrl in DayControls)
            {
                this.Controls.Remove(ctrl);
            }

            int x = 0;
            int y = 0;
            // beginDate is cut to midnight, while endDate is compared with its time as given.
            for (var t = beginDate.Date; t <= endDate; t = t.AddDays(1))
            {
                var ctrl = new ctrlCalendarDay();
                ctrl.UseWeekendColorize = UseWeekendColorize;
                ctrl.UseFirstDayColorize = UseFirstDayColorize;
                // Each new control starts with an empty DayInfo for its date; Days fills data in
                // later by matching dates.
                ctrl.DayInfo = new DayInfo(t, "");
                ctrl.Location = new System.Drawing.Point(x, y);
                // Only wired when a PartDayClick subscriber already exists; controls created
                // earlier are wired by the add accessor.
                if(_partDayClick!=null)
                    ctrl.PartDayClick += DayOnPartDayClick;
                Controls.Add(ctrl);
                x = x + ctrl.Width + CalndarSettings.DayOffcet;
                // The wrap test runs after advancing x. With 48-pixel days, Width 659 and an
                // offset of 2, x grows by 50 and thirteen days fit per row: after the thirteenth x
                // is 650 and 650 + 48 > 659 wraps.
                if (x + ctrl.Width > Width)
                {
                    x = 0;
                    y = y + ctrl.Height + CalndarSettings.DayOffcet;
                }
            }

            if (_partDayClick != null)
            {
                foreach (var dayControl in Controls.OfType<ctrlCalendarDay>())
                {
                    dayControl.PartDayClick += DayOnPartDayClick;
                }
            }
            ResumeLayout();
        }

        /// <summary>
        /// Re-dates the existing day controls in date order with consecutive dates from beginDate's
        /// date; no controls are added or removed.
        /// </summary>
        public void UpdateCalendar(DateTime beginDate, DateTime endDate)
        {
            var date = beginDate.Date;
            foreach (var calendarDay in DayControls.OrderBy(c=>c.DayInfo.Date))
            {
                calendarDay.DayInfo.Date = date;
                date = date.AddDays(1);
            }
        }

        /// <summary>
        /// Built afresh on every access in Controls order, not date order, so indexed loops below
        /// re-query Controls each time.
        /// </summary>
        private List<ctrlCalendarDay> DayControls => Controls.OfType<ctrlCalendarDay>().ToList();

        /// <summary>
        /// Keeps each control's date but replaces its DayInfo with an empty one, dropping data set
        /// through Days.
        /// </summary>
        public void ClearCalendar()
        {
            foreach (var ctrl in DayControls)
            {
                ctrl.DayInfo = new DayInfo(ctrl.DayInfo.Date, "");
            }
        }

        private event Action<PartDayInfo> _partDayClick;
        public event Action<PartDayInfo> PartDayClick
        {
            add
            {
                // A handler already in the invocation list is not added again; each existing day
                // control is then subscribed to DayOnPartDayClick.
                if(_partDayClick==null||!_partDayClick.GetInvocationList().Contains(value))
                    _partDayClick += value;
                foreach (var calendarDay in Controls.OfType<ctrlCalendarDay>())
                {
                    calendarDay.PartDayClick += DayOnPartDayClick;
                }
            }
            remove
            {
                _partDayClick -= value;
                foreach (var calendarDay in Controls.OfType<ctrlCalendarDay>())
                {
                    calendarDay.PartDayClick += DayOnPartDayClick;
                }
            }
        }

        private void ApplyColorize()
        {
            foreach (var dayControl in DayControls.OrderBy(c => c.DayInfo.Date))
            {
                dayControl.UseWeekendColorize = UseWeekendColorize;
                dayControl.UseFirstDayColorize = UseFirstDayColorize;
                dayControl.Colorize();
            }
        }

        /// <summary>
        /// For each day control, takes the first DayInfo in _days with the same Date; a match
        /// replaces the control's DayInfo and no match resets it to an empty one. DateTime equality
        /// compares ticks, so the times must match too.
        /// </summary>
        private void InitData()
        {
            if (_days != null)
            {
                foreach (var ctrl in DayControls)
                {
                    var dayInfo = _days.Where(x => x.Date == ctrl.DayInfo.Date).FirstOrDefault();
                    if (dayInfo == null)
                    {
                        ctrl.DayInfo = new DayInfo(ctrl.DayInfo.Date, "");
                        continue;
                    }
                    ctrl.DayInfo = dayInfo;
                }
            }
        }

        /// <summary>
        /// Receives a part click from any day control and forwards it to PartDayClick subscribers
        /// after updating the selection; a null part only unselects the previous context.
        /// </summary>
        private void DayOnPartDayClick(PartDayInfo partDayInfo)
        {
            if (selectedContext != null)
            {
                foreach (var ctrl in DayControls)
                {
                    ctrl.UnselectPartsByContext(selectedContext);
                }
            }

            if (partDayInfo != null)
            {
                foreach (var ctrl in DayControls)
                {
                    ctrl.SelectPartsByContext(partDayInfo.Contex);
                }
                SelectFreeTime(partDayInfo);
                // Stored so the next click can unselect these parts first.
                selectedContext = partDayInfo.Contex;
                _partDayClick.SafeInvoke(partDayInfo);
            }
        }

        /// <summary>
        /// Clears every day's part selection, then for a free part, one with no context, colours
        /// the contiguous run of free parts around it. Parts are treated as ordered Part1 to Part4
        /// within a day, and the run may continue into earlier and later days.
        /// </summary>
        private void SelectFreeTime(PartDayInfo partDayInfo)
        {
            foreach (var ctrl in DayControls)
            {
                ctrl.UnselectParts();
            }

            // A part with a context is not free time, so only the list is cleared.
            if (partDayInfo.Contex != null)
            {
                _selectedParts.Clear();
              return;
            }

            // The scan does not stop at a match; if several parts compare equal, the last day and
            // highest part index win.
            var dayIndex = -1;
            var partIndex = 0;
            for (int i = 0; i < DayControls.Count; i++)
            {
                var dayInfo = DayControls[i].DayInfo;
                if (dayInfo == null)
                    continue;
                if (dayInfo.Part1.Equals(partDayInfo))
                {
                    dayIndex = i;
                    partIndex = 1;
                }
                if (dayInfo.Part2.Equals(partDayInfo))
                {
                    dayIndex = i;
                    partIndex = 2;
                }
                if (dayInfo.Part3.Equals(partDayInfo))
                {
                    dayIndex = i;
                    partIndex = 3;
                }
                if (dayInfo.Part4.Equals(partDayInfo))
                {
                    dayIndex = i;
                    partIndex = 4;
                }
            }

            // No day holds the clicked part, so nothing is coloured.
            if (dayIndex == -1)
                return;
            var dayControl = DayControls[dayIndex];


            // Whether the clicked day already has a selected part decides between a new selection
            // and toggling off.
            if (!(_selectedParts.Contains(dayControl.DayInfo.Part1) || _selectedParts.Contains(dayControl.DayInfo.Part2) ||
                  _selectedParts.Contains(dayControl.DayInfo.Part3) || _selectedParts.Contains(dayControl.DayInfo.Part4)))
            {
                _selectedParts.Clear();
                // Example: clicking free Part2 while Part1 is taken and Part3 and Part4 are free
                // colours Part2, Part3 and Part4 and walks on into later days; the taken Part1
                // blocks the backward walk.
                switch (partIndex)
                {
                    case 1:
                        dayControl.ColorizePart1();
                        _selectedParts.Add(dayControl.DayInfo.Part1);
                        // Part1 begins the day, so the run always reaches back into the previous
                        // day.
                        UpdateColorsFromEndToStart(dayIndex);
                        if (dayControl.DayInfo.Part2.Contex == null)
                        {
                            dayControl.ColorizePart2();
                            _selectedParts.Add(dayControl.DayInfo.Part2);
                            if (dayControl.DayInfo.Part3.Contex == null)
                            {
                                dayControl.ColorizePart3();
                                _selectedParts.Add(dayControl.DayInfo.Part3);
                                if (dayControl.DayInfo.Part4.Contex == null)
                                {
                                    dayControl.ColorizePart4();
                                    _selectedParts.Add(dayControl.DayInfo.Part4);
                                    UpdateColorsFromStartToEnd(dayIndex);
                                }
                            }
                        }
                        break;
                    case 2:
                        dayControl.ColorizePart2();
                        _selectedParts.Add(dayControl.DayInfo.Part2);
                        if (dayControl.DayInfo.Part1.Contex == null)
                        {
                            dayControl.ColorizePart1();
                            _selectedParts.Add(dayControl.DayInfo.Part1);
                            UpdateColorsFromEndToStart(dayIndex);
                        }
                        if (dayControl.DayInfo.Part3.Contex == null)
                        {
                            dayControl.ColorizePart3();
                            _selectedParts.Add(dayControl.DayInfo.Part3);
                            if (dayControl.DayInfo.Part4.Contex == null)
                            {
                                dayControl.ColorizePart4();
                                _selectedParts.Add(dayControl.DayInfo.Part4);
                                UpdateColorsFromStartToEnd(dayIndex);
                            }
                        }
                        break;
                    case 3:
                        dayControl.ColorizePart3();
                        _selectedParts.Add(dayControl.DayInfo.Part3);
                        if (dayControl.DayInfo.Part4.Contex == null)
                        {
                            dayControl.ColorizePart4();
                            _selectedParts.Add(dayControl.DayInfo.Part4);
                            UpdateColorsFromStartToEnd(dayIndex);
                        }
                        if (dayControl.DayInfo.Part2.Contex == null)
                        {
                            dayControl.ColorizePart2();
                            _selectedParts.Add(dayControl.DayInfo.Part2);
                            if (dayControl.DayInfo.Part1.Contex == null)
                            {
                                dayControl.ColorizePart1();
                                _selectedParts.Add(dayControl.DayInfo.Part1);
                                UpdateColorsFromEndToStart(dayIndex);
                            }
                        }
                        break;
                    case 4:
                        dayControl.ColorizePart4();
                        _selectedParts.Add(dayControl.DayInfo.Part4);
                        // Part4 ends the day, so the run always reaches forward into the next day.
                        UpdateColorsFromStartToEnd(dayIndex);
                        if (dayControl.DayInfo.Part3.Contex == null)
                        {
                            dayControl.ColorizePart3();
                            _selectedParts.Add(dayControl.DayInfo.Part3);
                            if (dayControl.DayInfo.Part2.Contex == null)
                            {
                                dayControl.ColorizePart2();
                                _selectedParts.Add(dayControl.DayInfo.Part2);
                                if (dayControl.DayInfo.Part1.Contex == null)
                                {
                                    dayControl.ColorizePart1();
                                    _selectedParts.Add(dayControl.DayInfo.Part1);
                                    UpdateColorsFromEndToStart(dayIndex);
                                }
                            }
                        }
                        break;
                }
            }
            else
            {
                // The clicked day was part of the previous selection, so it is dropped and stays
                // unselected.
                _selectedParts.Clear();
            }

        }

        /// <summary>
        /// Walks later days from dayIndex + 1, asking each to select from its start and adding its
        /// leading free parts, Part1 onward, until a taken part. The walk stops after the first day
        /// that has any taken part, so that day's leading free parts are still included. Example: a
        /// next day with Part1 and Part2 free and Part3 taken adds Part1 and Part2 and ends the
        /// walk.
        /// </summary>
        private void UpdateColorsFromStartToEnd(int dayIndex)
        {
            for (int i = dayIndex + 1; i < DayControls.Count; i++)
            {
                var nextDay = DayControls[i].DayInfo;
                DayControls[i].SelectPartsFromStartToEnd();

                if (nextDay.Part1.Contex == null)
                {
                    _selectedParts.Add(nextDay.Part1);
                    if (nextDay.Part2.Contex == null)
                    {
                        _selectedParts.Add(nextDay.Part2);
                        if (nextDay.Part3.Contex == null)
                        {
                            _selectedParts.Add(nextDay.Part3);
                            if (nextDay.Part4.Contex == null)
                            {
                                _selectedParts.Add(nextDay.Part4);
                            }
                        }
                    }
                }
                if (nextDay.Part1.Contex != null || nextDay.Part2.Contex != null || nextDay.Part3.Contex != null ||
                    nextDay.Part4.Contex != null)
                    break;
            }
        }

        /// <summary>
        /// Mirror of the forward walk: moves to earlier days from dayIndex - 1, adding each day's
        /// trailing free parts from Part4 backward and stopping after the first day with any taken
        /// part.
        /// </summary>
        private void UpdateColorsFromEndToStart(int dayIndex)
        {
            for (int i = dayIndex - 1; i >= 0; i--)
            {
                var prevDay = DayControls[i].DayInfo;
                DayControls[i].SelectPartsFromEndToStart();

                if (prevDay.Part4.Contex == null)
                {
                    _selectedParts.Add(prevDay.Part4);
                    if (prevDay.Part3.Contex == null)
                    {
                        _selectedParts.Add(prevDay.Part3);
                        if (prevDay.Part2.Contex == null)
                        {
                            _selectedParts.Add(prevDay.Part2);
                            if (prevDay.Part1.Contex == null)
                            {
                                _selectedParts.Add(prevDay.Part1);
                            }

                        }
                    }
                }
                if (prevDay.Part1.Contex != null || prevDay.Part2.Contex != null || prevDay.Part3.Contex != null ||
                    prevDay.Part4.Contex != null)
                    break;
            }
        }

        /// <summary>
        /// Resizing only reapplies the Days list to the existing day controls; their positions are
        /// set by InitCalendar.
        /// </summary>
        private void ctrlCalendar_Resize(object sender, EventArgs e)
        {
            InitData();
        }
    }
}
