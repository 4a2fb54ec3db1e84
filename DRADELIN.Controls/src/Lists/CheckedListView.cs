/*
 * A ListView that can stop a double-click from toggling an item's checkbox, and can clear an
 * item's checkbox image. WndProc passes each reflected notification to OnWmReflectNotify. When
 * DoubleClickDoesCheck is false and CheckBoxes is on, an NM_DBLCLK notification sets a flag. The
 * next LVM_HITTEST is then answered with -1 without reaching the base handler, so a double-click
 * notification must come before the hit test it suppresses. HideCheckbox works on its own and
 * sends LVM_SETITEM directly.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;


namespace DRADELIN.Controls.Lists
{
    /// <summary>
    /// Контролл, позволяющий разорвать связь с чекбоксом checkBoxes, и указывать checked во время множественного выбора
    /// </summary>
    public class CheckedListView : System.Windows.Forms.ListView
    {
        #region Infrastructure 

        /// <summary>
        /// Defaults to true, matching the DefaultValue attribute.
        /// </summary>
        private bool m_doubleClickDoesCheck = true;
        /// <summary>
        /// Carries state between two separate messages: it is set on the double-click notification
        /// and reset by the next hit test.
        /// </summary>
        private bool m_inDoubleClickCheckHack;
        private const int LVIF_STATE = 0x0008;
        /// <summary>
        /// Covers the state image bits of an item's state, which is where the checkbox image index
        /// lives.
        /// </summary>
        private const int LVIS_STATEIMAGEMASK = 0xF000;
        private const int LVM_FIRST = 0x1000;
        /// <summary>
        /// 0x1000 + 76 = 0x104C.
        /// </summary>
        private const int LVM_SETITEM = LVM_FIRST + 76;

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, ref LVITEM lParam);
        /// <summary>
        /// Field order and types follow the native list-view item structure, because it is
        /// marshalled by reference into SendMessage.
        /// </summary>
        private struct LVITEM
        {
            public int mask;
            public int iItem;
            public int iSubItem;
            public int state;
            public int stateMask;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpszText;
            public int cchTextMax;
            public int iImage;
            public IntPtr lParam;
        }
        /// <summary>
        /// Reads only the notification header and leaves m unchanged, so WndProc still hands the
        /// message to the base handler.
        /// </summary>
        private void OnWmReflectNotify(ref Message m)
        {
            if (!DoubleClickDoesCheck && CheckBoxes)
            {
                var hdr = (NativeMethods.NMHDR)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.NMHDR));
                if (hdr.code == NativeMethods.NM_DBLCLK)
                {
                    m_inDoubleClickCheckHack = true;
                }
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // 0x2000 + 0x4E = 0x204E, the notification as reflected back to this control.
                case NativeMethods.WM_REFLECT + NativeMethods.WM_NOTIFY:
                    OnWmReflectNotify(ref m);
                    break;
                case NativeMethods.LVM_HITTEST:
                    if (m_inDoubleClickCheckHack)
                    {
                        m_inDoubleClickCheckHack = false;
                        // -1 means no item at the point. Returning before base.WndProc skips the
                        // real hit test. Because the flag is cleared, only one hit test is
                        // affected per double-click.
                        m.Result = new IntPtr(-1);
                        return;
                    }
                    break;
            }
            base.WndProc(ref m);
        }

        #endregion

        #region The basic extra members, peculiar to custom controls

        [DefaultValue(true)]
        [Category("My Controls")]
        [Description("When CheckBoxes is true, this controls whether or not double clicking will toggle the check.")]
        [Browsable(true)]
        public bool DoubleClickDoesCheck
        {
            get { return m_doubleClickDoesCheck; }
            set { m_doubleClickDoesCheck = value; }
        }

        #endregion

        #region Public Method (Hide Checkbox)

        /// <summary>
        /// Скрывает состояние выбранного Элемента ListView
        /// </summary>
        /// <param name="lvw">Контрол, элемент которого, будет сброшен</param>
        /// <param name="item">Элемент, которого сбрасывают заранее</param>
        public void HideCheckbox(ListView lvw, ListViewItem item)
        {
            LVITEM lvi = new LVITEM();
            lvi.iItem = item.Index;
            lvi.mask = LVIF_STATE;
            lvi.stateMask = LVIS_STATEIMAGEMASK;
            // A state of 0 under the state image mask clears only the image index; stateMask keeps
            // the other state bits as they are.
            lvi.state = 0;

            // Uses lvw's handle rather than this control's, so item.Index must belong to lvw.
            SendMessage(lvw.Handle, LVM_SETITEM, IntPtr.Zero, ref lvi);
        }
        #endregion
    }

    public class NativeMethods
    {
        public const int WM_USER = 0x0400;
        public const int WM_REFLECT = 0x2000;
        public const int WM_NOTIFY = 0x004E;

        public const int LVM_HITTEST = 0x1012;
        public const int NM_DBLCLK = -3;

        public struct NMHDR
        {
            public IntPtr hwndFrom;
            public UIntPtr idFrom;
            public int code;
        }
    }
}
