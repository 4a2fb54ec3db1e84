// Stands in for the CheckBoxComboBox control of the PresentationControls library (not served by any
// registry): a combo box whose drop-down shows one check box per item. Only the members that
// DRADELIN.Controls calls are here: CheckBoxItems, CheckBoxCheckedChanged and ClearSelection.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PresentationControls
{
    /// <summary>
    /// One check box of the drop-down, bound to the combo box item it stands for.
    /// </summary>
    public class CheckBoxComboBoxItem : CheckBox
    {
        private readonly CheckBoxComboBox _owner;

        public CheckBoxComboBoxItem(CheckBoxComboBox owner, object comboBoxItem)
        {
            _owner = owner;
            ComboBoxItem = comboBoxItem;
            Text = comboBoxItem?.ToString() ?? "";
            AutoSize = true;
        }

        public object ComboBoxItem { get; }

        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            _owner.OnItemCheckedChanged(this, e);
        }

        public override string ToString() => Text;
    }

    /// <summary>
    /// Combo box with a check box for each item; the text shows the checked items joined by ", ".
    /// </summary>
    public class CheckBoxComboBox : ComboBox
    {
        private readonly List<CheckBoxComboBoxItem> _checkBoxItems = new List<CheckBoxComboBoxItem>();
        private ToolStripDropDown _popup;

        public CheckBoxComboBox()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
            DropDownHeight = 1;
        }

        /// <summary>
        /// Raised with the check box as sender whenever one of them is ticked or unticked.
        /// </summary>
        public event EventHandler CheckBoxCheckedChanged;

        /// <summary>
        /// One check box per item of Items, in the same order; an item keeps its check box while it
        /// stays in Items.
        /// </summary>
        public List<CheckBoxComboBoxItem> CheckBoxItems
        {
            get
            {
                var current = Items.Cast<object>().ToList();
                if (current.Count != _checkBoxItems.Count || current.Where((o, i) => !ReferenceEquals(o, _checkBoxItems[i].ComboBoxItem)).Any())
                {
                    var old = _checkBoxItems.ToList();
                    _checkBoxItems.Clear();
                    foreach (var o in current)
                    {
                        var kept = old.FirstOrDefault(c => ReferenceEquals(c.ComboBoxItem, o));
                        if (kept != null)
                        {
                            old.Remove(kept);
                        }
                        _checkBoxItems.Add(kept ?? new CheckBoxComboBoxItem(this, o));
                    }
                }
                return _checkBoxItems;
            }
        }

        public void ClearSelection()
        {
            foreach (var item in CheckBoxItems)
            {
                item.Checked = false;
            }
        }

        /// <summary>
        /// The checked items joined by ", ".
        /// </summary>
        public string CheckedText => string.Join(", ", CheckBoxItems.Where(i => i.Checked).Select(i => i.Text));

        internal void OnItemCheckedChanged(CheckBoxComboBoxItem item, EventArgs e)
        {
            CheckBoxCheckedChanged?.Invoke(item, e);
            Invalidate();
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            // The edit area (index -1 or the edit state) shows the checked items, not one item.
            var text = e.Index < 0 || (e.State & DrawItemState.ComboBoxEdit) != 0
                ? CheckedText
                : Items[e.Index]?.ToString();
            TextRenderer.DrawText(e.Graphics, text ?? "", Font, e.Bounds, ForeColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
        }

        protected override void OnDropDown(EventArgs e)
        {
            base.OnDropDown(e);
            BeginInvoke((Action)ShowPopup);
        }

        private void ShowPopup()
        {
            DroppedDown = false;
            foreach (var item in CheckBoxItems)
            {
                item.Font = Font;
            }
            var panel = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoScroll = true,
                BackColor = SystemColors.Window,
                Font = Font,
                Width = Width,
                Height = Math.Min(200, Math.Max(24, CheckBoxItems.Sum(c => c.PreferredSize.Height + c.Margin.Vertical)) + 4)
            };
            panel.Controls.AddRange(CheckBoxItems.Cast<Control>().ToArray());
            _popup?.Dispose();
            _popup = new ToolStripDropDown { Padding = Padding.Empty, AutoClose = true };
            _popup.Items.Add(new ToolStripControlHost(panel) { Padding = Padding.Empty, AutoSize = false, Size = panel.Size });
            _popup.Closed += (s, a) => panel.Controls.Clear();
            _popup.Show(this, new Point(0, Height));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _popup?.Dispose();
                foreach (var item in _checkBoxItems)
                {
                    item.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
