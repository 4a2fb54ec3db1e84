/*
 * Extends a list view so one window message can be kept from the base handler, which stops
 * double-clicks from toggling check boxes. Checking can also be blocked entirely by undoing every
 * proposed change.
 */
using System;
using System.Windows.Forms;

namespace DRADELIN.Controls
{
    public class CheckableListView : ListView
    {
        protected override void WndProc( ref Message m )
        {
            var message = m.Msg;
            // When this message arrives, the option is on and check boxes are shown, the base
            // handler is skipped. Mouse events are instead raised from the coordinates packed in
            // LParam.
            if ( ( message == 515 ) && DisableCheckingOnDoubleClick && CheckBoxes )
            {
                var x = Utils.WinApiUtils.GetX( m.LParam );
                var y = Utils.WinApiUtils.GetY( m.LParam );
                var eventArgs = new MouseEventArgs( MouseButtons.Left, 1, x, y, 0 );
                OnMouseDoubleClick( eventArgs );
                // DoubleClick is raised only when at least one item is selected; MouseDoubleClick
                // is always raised.
                if ( 0 < this.SelectedIndices.Count )
                {
                    OnDoubleClick( eventArgs );
                }
            }
            else
            {
                base.WndProc( ref m );
            }
        }

        public bool DisableCheckingOnDoubleClick { get; set; }

        protected override void OnItemCheck( ItemCheckEventArgs ice )
        {
            if ( DisableAllChecking )
            {
                // Setting the new value back to the current one cancels the change before base
                // handlers see it.
                ice.NewValue = ice.CurrentValue;
            }
            base.OnItemCheck( ice );
        }

        public bool DisableAllChecking { get; set; }
    }
}
