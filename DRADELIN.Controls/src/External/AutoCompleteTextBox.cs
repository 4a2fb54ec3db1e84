/*
 * Shows a drop-down list of suggestions from MyAutoCompleteSource under a text box, using a hidden
 * DropDownList ComboBox that is a child of this control and of which only the drop-down is
 * visible. Text changes, clicks, Enabled or ReadOnly changes, focus loss and setting the source
 * all run FixViewState, which refills the box and opens or closes its drop-down. While the list is
 * open, OnKeyDown takes over Return and the arrow and page keys to move the selection or copy the
 * chosen item into Text. Choosing with the mouse goes through BoxOnSelectionChangeCommitted, and
 * both ways raise AutocompleteItemChanged. The box is configured and its events are hooked in
 * OnHandleCreated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DRADELIN.Base.Common.Utils.Delegates;

namespace DRADELIN.Controls.External
{
    public class AutoCompleteTextBox : TextBox
    {
        /// <summary>
        /// Holds the suggestion strings; the getter hands out this list itself, and the setter
        /// replaces its contents.
        /// </summary>
        private readonly List<string> _autoCompleteSource = new List<string>();
        /// <summary>
        /// The box is a child of this text box, so its coordinates are relative to it.
        /// </summary>
        private readonly ComboBox _box = new ComboBox();

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _box?.Dispose();
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            if (_box != null)
            {
                _box.Location = new System.Drawing.Point(0, 0);
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (_box != null)
            {
                _box.Size = new System.Drawing.Size(Width, Height);
            }
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            // If focus moved into the box, such as by clicking the list, the list is left alone;
            // otherwise FixViewState closes it, because Focused is now false.
            if (_box != null && _box.Focused)
            {
                return;
            }
            FixViewState();
        }

        public bool DisableAutoComplite { get; set; }
        public bool IsExplicitInclusion { get; set; }


        protected override void OnKeyDown(KeyEventArgs e)
        {
            // When auto-completion is disabled, every key goes to the normal TextBox handling.
            if (DisableAutoComplite)
            {
                base.OnKeyDown(e);
                return;
            }
            // Navigation keys are taken over only while the drop-down is open; when it is closed,
            // the text box gets them unchanged.
            if (_box != null && !_box.DroppedDown)
            {
                base.OnKeyDown(e);
                return;
            }

            switch (e.KeyCode)
            {
                case Keys.Return:
                    // Copies the highlighted item into Text, then puts the caret at the end with
                    // nothing selected.
                    SetCurrentBoxItem();
                    SelectionLength = 0;
                    SelectionStart = Text.Length;
                    e.Handled = true;
                    break;
                case Keys.Down:
                    SelectItem(1);
                    e.Handled = true;
                    break;
                case Keys.Up:
                    SelectItem(-1);
                    e.Handled = true;
                    break;
                case Keys.PageDown:
                    // Page keys move seven items at a time, and SelectItem clamps the result to
                    // the list bounds.
                    SelectItem(7);
                    e.Handled = true;
                    break;
                case Keys.PageUp:
                    SelectItem(-7);
                    e.Handled = true;
                    break;
                default:
                    base.OnKeyDown(e);
                    break;
            }


        }

        public override System.Drawing.Font Font
        {
            get { return base.Font; }
            set
            {
                base.Font = value;
                if (_box != null)
                {
                    _box.Font = value;
                }
            }
        }

        public IEnumerable<string> MyAutoCompleteSource
        {
            get { return _autoCompleteSource; }
            set
            {
                // A null value leaves the source empty, and the view is refreshed either way.
                _autoCompleteSource.Clear();
                if (value != null)
                {
                    _autoCompleteSource.AddRange(value);
                }
                FixViewState();
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            FixViewState();
        }

        private bool InputEnabled
        {
            // Suggestions are offered only when the control is neither read-only nor disabled.
            get { return !ReadOnly && Enabled; }
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            FixViewState();
        }

        protected override void OnReadOnlyChanged(EventArgs e)
        {
            base.OnReadOnlyChanged(e);
            FixViewState();
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            FixViewState();
        }

        private void FixViewState()
        {
            if (DisableAutoComplite)
            {
                return;
            }

            // The old count is read before the items are cleared so that it can be compared with
            // the new match count below.
            var oldItemsCount = _box.Items.Count;
            _box?.Items.Clear();
            if (!Focused)
            {
                if (_box != null)
                {
                    _box.DroppedDown = false;
                }
                return;
            }
            if (!InputEnabled)
            {
                if (_box != null)
                {
                    _box.DroppedDown = false;
                }
                Cursor = DefaultCursor;
                return;
            }

            if (string.IsNullOrWhiteSpace(Text))
            {
                if (_box != null)
                {
                    _box.DroppedDown = false;
                }
                Cursor = DefaultCursor;
                return;
            }

            // With IsExplicitInclusion, the list keeps entries that contain the trimmed text,
            // ignoring case; for example "ar" matches "Carl" and "ARGON". Without it, the whole
            // source is listed whatever was typed.
            var autocompleteResult = IsExplicitInclusion ? _autoCompleteSource.Where(i => i.IndexOf(Text.Trim(), StringComparison.InvariantCultureIgnoreCase) > -1).ToList() : _autoCompleteSource;

            // When there are more matches than before, the drop-down is closed before the items
            // are added and opened again further down, so it is shown again with the larger set.
            if (autocompleteResult.Count > oldItemsCount && _box != null)
            {
                _box.DroppedDown = false;
            }
            _box.Items.AddRange(autocompleteResult.OfType<object>().ToArray());

            if (0 >= autocompleteResult.Count)
            {
                if (_box != null)
                {
                    _box.DroppedDown = false;
                }
                Cursor = DefaultCursor;
                return;
            }

            if (_box != null)
            {
                _box.DroppedDown = true;
            }
            Cursor = DefaultCursor;
        }

        public event Action AutocompleteItemChanged;

        /// <summary>
        /// Works only with an open list and a non-empty selected item. Setting Text runs
        /// FixViewState through OnTextChanged, which may reopen the list, because the text now
        /// matches the item; the list is then closed again afterwards.
        /// </summary>
        private void SetCurrentBoxItem()
        {
            if (_box != null && !_box.DroppedDown)
            {
                return;
            }
            var item = _box.SelectedItem?.ToString();
            if (String.IsNullOrEmpty(item))
            {
                return;
            }
            Text = item;
            if (_box != null)
            {
                _box.DroppedDown = false;
            }
            ActionUtils.SafeInvoke(AutocompleteItemChanged);
        }

        /// <summary>
        /// Moves the selection by shift and clamps it to 0..Count-1. With no selection (index -1),
        /// Down gives 0. With 10 items at index 5, PageDown gives 12, clamped to 9. From index 3,
        /// PageUp gives -4, clamped to 0.
        /// </summary>
        private void SelectItem(int shift)
        {
            if (_box != null && !_box.DroppedDown)
            {
                return;
            }
            var minIndex = 0;
            var maxIndex = _box.Items.Count - 1;
            // An empty list has maxIndex -1, so there is nothing to select.
            if (maxIndex < minIndex)
            {
                return;
            }
            var nextIndex = _box.SelectedIndex;
            nextIndex += shift;
            nextIndex = Math.Max(nextIndex, minIndex);
            nextIndex = Math.Min(nextIndex, maxIndex);
            if (_box != null)
            {
                _box.SelectedIndex = nextIndex;
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (_box == null)
            {
                return;
            }
            _box.Font = Font;
            // DropDownList style means the box text can only be one of its items; the list height
            // is capped at 150 pixels.
            _box.DropDownStyle = ComboBoxStyle.DropDownList;
            _box.DropDownHeight = 150;
            _box.DroppedDown = false;
            _box.Visible = false;
            _box.Parent = this;
            _box.Width = Width;
            _box.Height = Height;
            _box.DropDown += BoxOnDropDown;
            _box.SelectionChangeCommitted += BoxOnSelectionChangeCommitted;
        }

        private void BoxOnSelectionChangeCommitted(object sender, EventArgs eventArgs)
        {
            if (_box == null)
            {
                return;
            }
            // Only a non-empty committed item replaces the text; setting Text also refreshes the
            // list through OnTextChanged.
            if (string.IsNullOrEmpty(_box.Text))
            {
                return;
            }
            Text = _box.Text;
            ActionUtils.SafeInvoke(AutocompleteItemChanged);
        }

        private void BoxOnDropDown(object sender, EventArgs eventArgs)
        {
            // While the list is open, the current cursor is set to this control's cursor.
            Cursor.Current = Cursor;
        }
    }
}
