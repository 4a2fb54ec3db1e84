/*
 * A WinForms day cell that shows one date's number in a small box and four coloured part panels
 * taken from a DayInfo. Setting DayInfo paints the day box through Colorize and gives each part
 * its own colour, and Reset blanks the cell. The selection methods recolour parts by their current
 * BackColor or by whether a part's Contex is null or matches a given object. Clicking a part
 * raises PartDayClick with that part's data. Every method except Reset and the DayInfo setter
 * reads DayInfo without a null check, so DayInfo must be set before they are called.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DRADELIN.Base.Common.Utils.Delegates;
using DRADELIN.Controls.Colors;

namespace DRADELIN.Controls.Calendar
{
    public partial class ctrlCalendarDay : UserControl
    {
        private bool _part1Clicked;
        private bool _part2Clicked;
        private bool _part3Clicked;
        private bool _part4Clicked;
        /// <summary>
        /// Holds the shown day. It is null after Reset, and most public methods read it unchecked.
        /// </summary>
        private DayInfo _dayInfo;


        public ctrlCalendarDay()
        {
            InitializeComponent();
            // Reset must follow InitializeComponent because it writes to the part panels and label
            // that InitializeComponent creates. The new cell starts as a "0" day with every part
            // in the disabled colour.
            Reset();
        }

        /// <summary>
        /// This is read only in Colorize, so changing it after DayInfo is set shows nothing until
        /// DayInfo is assigned again or Colorize is called.
        /// </summary>
        public bool UseWeekendColorize { get; set; }

        public bool UseFirstDayColorize { get; set; }

        /// <summary>
        /// Hidden keeps the designer from writing DayInfo into generated code, so the value is only
        /// assigned at runtime.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DayInfo DayInfo
        {
            get { return _dayInfo; }
            set
            {
                // Null resets the day to a blank display showing "0".
                _dayInfo = value;
                if (_dayInfo == null)
                {
                    Reset();
                    return;
                }

                lblDay.Text = _dayInfo.Date.Day.ToString();
                // A single digit is shifted right so it sits roughly centred in the 24-pixel day
                // box.
                if (lblDay.Text.Length == 1)
                {
                    lblDay.Left = 4;
                }
                else
                {
                    lblDay.Left = 2;
                }
                // The day box is coloured independently of the parts. For example, a Saturday 14th
                // with UseWeekendColorize on gets AlterColors.Success, and with it off gets the
                // default back colour.
                Colorize();
                // A missing part shows the same disabled colour that Reset uses.
                part1.BackColor = _dayInfo.Part1?.PartColor ?? DefaultColors.Disabled;
                part2.BackColor = _dayInfo.Part2?.PartColor ?? DefaultColors.Disabled;
                part3.BackColor = _dayInfo.Part3?.PartColor ?? DefaultColors.Disabled;
                part4.BackColor = _dayInfo.Part4?.PartColor ?? DefaultColors.Disabled;
            }
        }

        /// <summary>
        /// Paints only the day-number box. First-of-month is applied after weekend, so it wins on a
        /// weekend 1st. DayInfo must be set.
        /// </summary>
        public void Colorize()
        {
            day.BackColor = Control.DefaultBackColor;
            if (UseWeekendColorize)
            {
                if (_dayInfo.Date.DayOfWeek == DayOfWeek.Saturday || _dayInfo.Date.DayOfWeek == DayOfWeek.Sunday)
                {
                    day.BackColor = AlterColors.Success;
                }
            }

            if (_dayInfo.Date.Day == 1 && UseFirstDayColorize)
                day.BackColor = AlterColors.Danger;
        }

        /// <summary>
        /// Leaves day.BackColor as it is.
        /// </summary>
        public void Reset()
        {
            _dayInfo = null;
            part1.BackColor = DefaultColors.Disabled;
            part2.BackColor = DefaultColors.Disabled;
            part3.BackColor = DefaultColors.Disabled;
            part4.BackColor = DefaultColors.Disabled;

            lblDay.Text = "0";
            lblDay.Left = 4;
        }

        private event Action<PartDayInfo> _partDayClick;
        public event Action<PartDayInfo> PartDayClick
        {
            add
            {
                // Contains compares delegates by target and method, so adding the same handler
                // twice registers it once and it fires once per click.
                if (_partDayClick == null || !_partDayClick.GetInvocationList().Contains(value))
                {
                    _partDayClick += value;
                    // The hand cursor shows the parts are clickable once someone listens.
                    part1.Cursor = part2.Cursor = part3.Cursor = part4.Cursor = Cursors.Hand;
                }
            }
            remove
            {
                _partDayClick -= value;
                part1.Cursor = part2.Cursor = part3.Cursor = part4.Cursor = Cursors.Default;
            }
        }

        private void part3_MouseClick(object sender, MouseEventArgs e)
        {
            // Passes the part itself, which may be null if DayInfo has no Part3.
            _partDayClick.SafeInvoke(_dayInfo?.Part3);
        }

        private void part2_MouseClick(object sender, MouseEventArgs e)
        {
            _partDayClick.SafeInvoke(_dayInfo?.Part2);
        }

        private void part1_MouseClick(object sender, MouseEventArgs e)
        {
            // After Reset, _dayInfo is null, so handlers receive null here too.
            _partDayClick.SafeInvoke(_dayInfo?.Part1);
        }

        private void part4_MouseClick(object sender, MouseEventArgs e)
        {
            _partDayClick.SafeInvoke(_dayInfo?.Part4);
        }

        private void day_MouseClick(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Toggles between AlterColors.Success and the part's own colour, so a second call undoes
        /// the first.
        /// </summary>
        public void ColorizePart1()
        {
            // The toggle state is the panel colour itself, not a stored flag. A part painted
            // Warning by SelectPartsByContext counts as unselected, so this paints it Success.
            // _dayInfo is read only on the undo branch.
            if (part1.BackColor == AlterColors.Success)
            {
                part1.BackColor = _dayInfo.Part1?.PartColor ?? DefaultColors.Disabled;
            }
            else
            {
                part1.BackColor = AlterColors.Success;
            }
        }

        public void ColorizePart2()
        {
            // The same colour toggle as ColorizePart1, applied to part 2.
            if (part2.BackColor == AlterColors.Success)
            {
                part2.BackColor = _dayInfo.Part2?.PartColor ?? DefaultColors.Disabled; ;
            }
            else
            {
                part2.BackColor = AlterColors.Success;
            }
        }

        public void ColorizePart3()
        {
            if (part3.BackColor == AlterColors.Success)
            {
                part3.BackColor = _dayInfo.Part3?.PartColor ?? DefaultColors.Disabled;
            }
            else
            {
                part3.BackColor = AlterColors.Success;
            }
        }

        public void ColorizePart4()
        {
            if (part4.BackColor == AlterColors.Success)
            {
                part4.BackColor = _dayInfo.Part4?.PartColor ?? DefaultColors.Disabled;
            }
            else
            {
                part4.BackColor = AlterColors.Success;
            }
        }

        /// <summary>
        /// Paints free parts from 1 upward and stops at the first booked part. A null part counts
        /// as free here.
        /// </summary>
        public void SelectPartsFromStartToEnd()
        {
            // Each step toggles, so a second call turns the same parts back. For example, with
            // parts 1 and 2 free and part 3 booked, the first call paints 1 and 2 Success and the
            // second restores their own colours. Parts 3 and 4 are untouched both times.
            if (_dayInfo.Part1?.Contex == null)
            {
                ColorizePart1();
                if (_dayInfo.Part2?.Contex == null)
                {
                    ColorizePart2();
                    if (_dayInfo.Part3?.Contex == null)
                    {
                        ColorizePart3();
                        if (_dayInfo.Part4?.Contex == null)
                        {
                            ColorizePart4();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same as SelectPartsFromStartToEnd, starting from part 4.
        /// </summary>
        public void SelectPartsFromEndToStart()
        {
            // If part 4 is booked, nothing at all is painted, even when parts 1 to 3 are free.
            if (_dayInfo.Part4?.Contex == null)
            {

                ColorizePart4();
                if (_dayInfo.Part3?.Contex == null)
                {

                    ColorizePart3();
                    if (_dayInfo.Part2?.Contex == null)
                    {
                        ColorizePart2();
                        if (_dayInfo.Part1?.Contex == null)
                        {
                            ColorizePart1();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only free parts are reset. Booked parts keep any booking highlight.
        /// </summary>
        public void UnselectParts()
        {
            // The part's own colour is set directly rather than toggled, so the result is the same
            // whether or not the part is currently painted Success.
            if (_dayInfo.Part1?.Contex == null)
                part1.BackColor = _dayInfo.Part1?.PartColor ?? DefaultColors.Disabled;
            if (_dayInfo.Part2?.Contex == null)
                part2.BackColor = _dayInfo.Part2?.PartColor ?? DefaultColors.Disabled;
            if (_dayInfo.Part3?.Contex == null)
                part3.BackColor = _dayInfo.Part3?.PartColor ?? DefaultColors.Disabled;
            if (_dayInfo.Part4?.Contex == null)
                part4.BackColor = _dayInfo.Part4?.PartColor ?? DefaultColors.Disabled;
        }

        /// <summary>
        /// Free parts (null Contex) are never matched.
        /// </summary>
        public void SelectPartsByContext(object context)
        {
            // Equals is called on the part's Contex with the argument. A null argument therefore
            // matches nothing, because Object.Equals returns false for null.
            if (_dayInfo.Part1?.Contex?.Equals(context) ?? false)
            {
                // Warning is not Success, so a later ColorizePart1 treats this part as unselected.
                part1.BackColor = DefaultColors.Warning;
            }
            if (_dayInfo.Part2?.Contex?.Equals(context) ?? false)
            {
                part2.BackColor = DefaultColors.Warning;
            }
            if (_dayInfo.Part3?.Contex?.Equals(context) ?? false)
            {
                part3.BackColor = DefaultColors.Warning;
            }
            if (_dayInfo.Part4?.Contex?.Equals(context) ?? false)
            {
                part4.BackColor = DefaultColors.Warning;
            }
        }

        public void UnselectPartsByContext(object context)
        {
            // Matching parts get their own colour back, which undoes both SelectPartsByContext and
            // any Success toggle on those parts.
            if (_dayInfo.Part1?.Contex?.Equals(context) ?? false)
            {
                part1.BackColor = _dayInfo.Part1?.PartColor ?? DefaultColors.Disabled;
            }
            if (_dayInfo.Part2?.Contex?.Equals(context) ?? false)
            {
                part2.BackColor = _dayInfo.Part2?.PartColor ?? DefaultColors.Disabled;
            }
            if (_dayInfo.Part3?.Contex?.Equals(context) ?? false)
            {
                part3.BackColor = _dayInfo.Part3?.PartColor ?? DefaultColors.Disabled;
            }
            if (_dayInfo.Part4?.Contex?.Equals(context) ?? false)
            {
                part4.BackColor = _dayInfo.Part4?.PartColor ?? DefaultColors.Disabled;
            }
        }
    }
}
