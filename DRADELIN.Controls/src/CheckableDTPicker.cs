/*
 * Wraps a date-time picker that shows a check box and raises CheckedChanged with the new state.
 * The state can change through the Checked setter or through ValueChanged. Both compare against
 * and update the cached _checked, so a given change is reported once. The result properties return
 * null while unchecked.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DRADELIN.Base.Common.Utils.Delegates;

namespace DRADELIN.Controls
{
    public class CheckableDTPicker : DateTimePicker
    {
        /// <summary>
        /// Holds the last state that was reported; OnValueChanged raises the event only when the
        /// picker differs from it.
        /// </summary>
        private bool _checked;
        private IContainer components;

        public CheckableDTPicker()
        {
            InitializeComponent();
            ShowCheckBox = true;
            ValueChanged += OnValueChanged;
            _checked = Checked;
        }

        private void OnValueChanged( object sender, EventArgs eventArgs )
        {
            if ( Checked != _checked )
            {
                _checked = Checked;
                CheckedChanged.SafeInvoke( _checked );
            }
        }

        new public bool Checked
        {
            get { return base.Checked; }
            set
            {
                if ( value != base.Checked )
                {
                    base.Checked = value;
                    // The cache is updated before raising the event; if setting base.Checked also
                    // raises ValueChanged, the handler finds them equal and stays silent.
                    _checked = base.Checked;
                    CheckedChanged.SafeInvoke( _checked );
                }
            }
        }

        public event Action<bool> CheckedChanged;

        public void Reset( DateTime time, bool isChecked )
        {
            // Only Checked raises CheckedChanged here, and only if it actually differs.
            Value = time;
            Checked = isChecked;
        }

        public DateTime? ResultDateTime { get { return Checked ? (DateTime?)Value : null; } }

        /// <summary>
        /// Drops the time part: a value at 14:30 gives the same day at 00:00.
        /// </summary>
        public DateTime? ResultDate { get { return Checked ? (DateTime?)Value.Date : null; } }

        protected override void Dispose( bool disposing )
        {
            if ( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
