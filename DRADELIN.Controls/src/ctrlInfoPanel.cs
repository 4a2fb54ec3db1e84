/*
 * Implements a two-part row: a title panel docked left and a value panel filling the rest. The
 * value panel holds a label, an inline text editor and up to three action buttons. Each view-mode
 * property runs SetViewMode to choose a button's image and visibility. The matching click runs
 * ActionButtonClicked, which either opens txtEditValue (Edit mode) or raises the linked
 * ValueChanged event at once. Clicks on the value label or panel go first to ValuePanelEventClick,
 * then to the editor or the one-click path. FixCursors recomputes the cursors from event
 * subscriptions and modes, and OneClickAction, ViewMode, the cursor properties and the custom
 * event accessors call it again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DRADELIN.Base.Common.Utils.Delegates;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Controls.Colors;


namespace DRADELIN.Controls
{
    public partial class ctrlInfoPanel : UserControl
    {
        /// <summary>
        /// Backing value for OneClickAction; together with the Hyperlink modes it is one input of
        /// EnableOneClickEvent.
        /// </summary>
        bool _oneClickAction = false;
        bool _smallFontValue = false;
        DataValueTypes _dataValueType;
        /// <summary>
        /// Modes for btnEdit_2, btnEdit_3, btnTitle, btnTitle2 and btnEdit. They start as None,
        /// which matches the hidden state the designer gives those buttons.
        /// </summary>
        CustomViewModes _viewMode_2 = CustomViewModes.None;
        CustomViewModes _viewMode_3 = CustomViewModes.None;
        CustomViewModes _titleViewMode = CustomViewModes.None;
        CustomViewModes _titleViewMode2 = CustomViewModes.None;
        CustomViewModes _viewMode = CustomViewModes.None;
        /// <summary>
        /// Used only while TitlePanelEventClick or ValuePanelEventClick has a subscriber; null
        /// falls back to Cursors.Default.
        /// </summary>
        Cursor _titleCursor;
        Cursor _valueCursor;

        /// <summary>
        /// Flags read by both panel Paint handlers; the default draws only the bottom line of the
        /// row.
        /// </summary>
        public XTypes.BorderTypes ViewBorderTypes { get; set; } = XTypes.BorderTypes.Bottom;

        /// <summary>
        /// True makes RefreshSize split the control's width in half between title and value.
        /// </summary>
        bool _autoWidth = true;

        /// <summary>
        /// An empty string suppresses the hover tooltip for btnEdit; the _2, _3 and Title variants
        /// do the same for btnEdit_2, btnEdit_3 and the title label.
        /// </summary>
        public string ButtonToolTipText { get; set; } = "";
        public string ButtonToolTipText_2 { get; set; } = "";
        public string ButtonToolTipText_3 { get; set; } = "";
        public string TitleToolTipText { get; set; } = "";

        /// <summary>
        /// Colors are applied after InitializeComponent, so they override the designer's.
        /// ResizeRedraw repaints the whole control on resize, so the borders follow the new size.
        /// SetViewMode with None hides btnTitle2 and txtEditValue.
        /// </summary>
        public ctrlInfoPanel()
        {
            InitializeComponent();

            pnlTitle.BackColor = DefaultColors.Title;
            pnlValue.BackColor = DefaultColors.Normal;

            ResizeRedraw = true;
            SetViewMode(CustomViewModes.None, btnTitle2);
        }

        /// <summary>
        /// Parses the string with ColorConverter inside ExceptionsEater.CallDefault. If color is
        /// still Color.Empty afterwards, whether because the string was null or empty or because
        /// the conversion did not assign it, the overload below leaves the panel color unchanged.
        /// </summary>
        public void SetCustomColor(string colorCode)
        {
            var color = Color.Empty;

            if (!string.IsNullOrEmpty(colorCode))
            {
                var conv = new ColorConverter();
                ExceptionsEater.CallDefault(() => color = string.IsNullOrEmpty(colorCode) ? Color.Empty : (Color)conv.ConvertFromString(colorCode), default(Color));
            }
            SetCustomColor(color);
        }

        /// <summary>
        /// Color.Empty is treated as "no change", not as a color to apply.
        /// </summary>
        public void SetCustomColor(Color color)
        {
            if (Color.Empty != color)
            {
                pnlValue.BackColor = color;
            }
        }

        public void SetCustomValueColor(Color color)
        {
            lblValue.ForeColor = color;
        }

        /// <summary>
        /// Returns to DefaultColors.Normal, not to the data-type color that DataValueType may have
        /// set.
        /// </summary>
        public void ResetColorState()
        {
            pnlValue.BackColor = DefaultColors.Normal;
            lblValue.ForeColor = SystemColors.ControlText;
        }

        /// <summary>
        /// Refreshes the cursors because this flag feeds EnableOneClickEvent.
        /// </summary>
        public bool OneClickAction
        {
            get { return _oneClickAction; }
            set
            {
                _oneClickAction = value;
                FixCursors();
            }
        }

        public bool EnableOneClickEvent
        {
            get
            {
                // True only when OneClickAction is set (the Hyperlink modes count as set),
                // ForceDisableOneClickEvent is off, and there is somewhere for the click to go: a
                // OneClick subscriber, or a ValueChanged subscriber while ViewMode is Add,
                // EditView, View or a Hyperlink mode, where the click falls through to
                // btnEdit_Click.
                var hyperlink = ViewMode == CustomViewModes.Hyperlink || ViewMode == CustomViewModes.HyperlinkRO;
                return (OneClickAction || hyperlink)
                    && !ForceDisableOneClickEvent
                    && (_oneClick != null
                    || (ValueChanged != null && (ViewMode == CustomViewModes.Add || ViewMode == CustomViewModes.EditView || ViewMode == CustomViewModes.View || hyperlink)));
            }
        }

        /// <summary>
        /// Plain property: changing it does not refresh the cursors, so they only update at the
        /// next FixCursors call.
        /// </summary>
        public bool ForceDisableOneClickEvent { get; set; }

        /// <summary>
        /// The title panel never draws a right edge; the value panel's left edge (the Middle flag)
        /// is the divider between the two. Each edge is 1 px wide when its flag is set and 0
        /// otherwise.
        /// </summary>
        private void pnlTitle_Paint(object sender, PaintEventArgs e)
        {
            var drawLeft = ((ViewBorderTypes & XTypes.BorderTypes.Left) == 0) ? 0 : 1;
            var drawTop = ((ViewBorderTypes & XTypes.BorderTypes.Top) == 0) ? 0 : 1;
            var drawBottom = ((ViewBorderTypes & XTypes.BorderTypes.Bottom) == 0) ? 0 : 1;

            ControlPaint.DrawBorder(
                e.Graphics,
                pnlTitle.ClientRectangle,
                drawLeft > 0 ? Color.Black : Color.Transparent, drawLeft, drawLeft > 0 ? ButtonBorderStyle.Solid : ButtonBorderStyle.None,
                drawTop > 0 ? Color.Black : Color.Transparent, drawTop, drawTop > 0 ? ButtonBorderStyle.Solid : ButtonBorderStyle.None,
                Color.Transparent, 0, ButtonBorderStyle.None,
                drawBottom > 0 ? Color.Black : Color.Transparent, drawBottom, drawBottom > 0 ? ButtonBorderStyle.Solid : ButtonBorderStyle.None);
        }

        /// <summary>
        /// Middle maps to this panel's left side. For example, Top | Bottom draws lines above and
        /// below both panels and no divider.
        /// </summary>
        private void pnlValue_Paint(object sender, PaintEventArgs e)
        {
            var drawLeft = ((ViewBorderTypes & XTypes.BorderTypes.Middle) == 0) ? 0 : 1;
            var drawTop = ((ViewBorderTypes & XTypes.BorderTypes.Top) == 0) ? 0 : 1;
            var drawRight = ((ViewBorderTypes & XTypes.BorderTypes.Right) == 0) ? 0 : 1;
            var drawBottom = ((ViewBorderTypes & XTypes.BorderTypes.Bottom) == 0) ? 0 : 1;

            ControlPaint.DrawBorder(
                e.Graphics,
                pnlValue.ClientRectangle,
                drawLeft > 0 ? Color.Black : Color.Transparent, drawLeft, drawLeft > 0 ? ButtonBorderStyle.Solid : ButtonBorderStyle.None,
                drawTop > 0 ? Color.Black : Color.Transparent, drawTop, drawTop > 0 ? ButtonBorderStyle.Solid : ButtonBorderStyle.None,
                drawRight > 0 ? Color.Black : Color.Transparent, drawRight, drawRight > 0 ? ButtonBorderStyle.Solid : ButtonBorderStyle.None,
                drawBottom > 0 ? Color.Black : Color.Transparent, drawBottom, drawBottom > 0 ? ButtonBorderStyle.Solid : ButtonBorderStyle.None);
        }

        /// <summary>
        /// Uses 8.5 pt at y 7, or 12 pt at y 5 as in the designer, so the smaller font sits 2 px
        /// lower.
        /// </summary>
        public bool SmallFontValue
        {
            get { return _smallFontValue; }
            set
            {
                _smallFontValue = value;
                if (_smallFontValue)
                {
                    lblValue.Font = new Font(lblValue.Font.FontFamily, 8.5f, lblValue.Font.Style);
                    lblValue.Location = new Point(15, 7);
                }
                else
                {
                    lblValue.Font = new Font(lblValue.Font.FontFamily, 12, lblValue.Font.Style);
                    lblValue.Location = new Point(15, 5);
                }
            }
        }

        public string Title
        {
            get { return lblTitle.Text; }
            set { lblTitle.Text = value; }
        }

        /// <summary>
        /// Writes both the label and the editor, so a button action outside Edit mode sends the
        /// current value in its ValueChangedArgs.
        /// </summary>
        public string Value
        {
            get { return lblValue.Text; }
            set
            {
                lblValue.Text = value;
                txtEditValue.Text = value;
            }
        }

        private void ctrlInfoPanel_Resize(object sender, EventArgs e)
        {
            RefreshSize();
        }

        /// <summary>
        /// With AutoWidth the title gets half the width (360 gives 180) and pnlValue, docked Fill,
        /// takes the rest. Otherwise the title keeps the width TitlePanelWidth holds.
        /// </summary>
        public void RefreshSize()
        {
            if (_autoWidth)
            {
                pnlTitle.Width = Width / 2;
                Invalidate();
            }
            else
            {
                pnlTitle.Width = TitlePanelWidth;
                Invalidate();
            }
        }

        /// <summary>
        /// Setting a data type replaces any color set earlier through SetCustomColor.
        /// </summary>
        public DataValueTypes DataValueType
        {
            get
            {
                return _dataValueType;
            }
            set
            {
                _dataValueType = value;
                pnlValue.BackColor = DefaultColors.GetColorByDataType(_dataValueType);
            }
        }

        /// <summary>
        /// Exposes only the first action button, btnEdit.
        /// </summary>
        public Button PanelButton
        {
            get
            {
                return btnEdit;
            }
        }

        public Panel ValuePanel
        {
            get
            {
                return pnlValue;
            }
        }
        public Panel TitlePanel
        {
            get
            {
                return pnlTitle;
            }
        }

        public enum CustomViewModes
        {
            None,
            Edit,
            View,
            Save,
            Add,
            Call,
            Del,
            Sms,
            EditView,
            Refresh,
            Check,
            Chat,
            Print,
            Normal,
            DescrView,
            Info,
            CustomEdit,
            Hyperlink,
            HyperlinkRO,
            Button,
        }

        /// <summary>
        /// Every mode that shows btn also hides txtEditValue, so changing any mode during an edit
        /// closes the editor. Del and Button share the Del2 image. All enum members are listed, so
        /// default is reached only by values outside the enum, and then nothing changes.
        /// </summary>
        protected void SetViewMode(CustomViewModes mode, Button btn)
        {
            switch (mode)
            {
                case CustomViewModes.None:
                case CustomViewModes.Normal:
                case CustomViewModes.DescrView:
                case CustomViewModes.Info:
                case CustomViewModes.Hyperlink:
                case CustomViewModes.HyperlinkRO:
                    {
                        btn.Visible = false;
                        txtEditValue.Visible = false;
                    }
                    break;
                case CustomViewModes.Edit:
                case CustomViewModes.EditView:
                case CustomViewModes.CustomEdit:
                    {
                        btn.Visible = true;
                        btn.Image = ImagesContainer.Instance.Edit;
                        txtEditValue.Visible = false;
                    }
                    break;
                case CustomViewModes.View:
                    {
                        btn.Visible = true;
                        btn.Image = ImagesContainer.Instance.Open2;
                        txtEditValue.Visible = false;
                    }
                    break;
                case CustomViewModes.Save:
                    {
                        btn.Visible = true;
                        btn.Image = ImagesContainer.Instance.Save;
                        txtEditValue.Visible = false;
                    }
                    break;
                case CustomViewModes.Add:
                    {
                        btn.Visible = true;
                        btn.Image = ImagesContainer.Instance.Add;
                        txtEditValue.Visible = false;
                    }
                    break;
                case CustomViewModes.Call:
                    {
                        btn.Visible = true;
                        btn.Image = ImagesContainer.Instance.Call;
                        txtEditValue.Visible = false;
                    }
                    break;
                case CustomViewModes.Chat:
                    {
                        btn.Visible = true;
                        btn.Image = ImagesContainer.Instance.Chat;
                        txtEditValue.Visible = false;
                    }
                    break;
                case CustomViewModes.Del:
                case CustomViewModes.Button:
                    {
                        btn.Visible = true;
                        btn.Image = ImagesContainer.Instance.Del2;
                        txtEditValue.Visible = false;
                    }
                    break;
                case CustomViewModes.Sms:
                    {
                        btn.Visible = true;
                        btn.Image = ImagesContainer.Instance.Sms;
                        txtEditValue.Visible = false;
                    }
                    break;
                case CustomViewModes.Refresh:
                    {
                        btn.Visible = true;
                        btn.Image = ImagesContainer.Instance.Refresh;
                        txtEditValue.Visible = false;
                    }
                    break;
                case CustomViewModes.Check:
                    {
                        btn.Visible = true;
                        btn.Image = ImagesContainer.Instance.Check;
                        txtEditValue.Visible = false;
                    }
                    break;
                case CustomViewModes.Print:
                    {
                        btn.Visible = true;
                        btn.Image = ImagesContainer.Instance.Print;
                        txtEditValue.Visible = false;
                    }
                    break;
                default:
                    {
                        return;
                    }
            }
        }

        public CustomViewModes ViewMode_2
        {
            get { return _viewMode_2; }
            set
            {
                _viewMode_2 = value;
                if (btnEdit_2 != null && txtEditValue != null)
                {
                    SetViewMode(_viewMode_2, btnEdit_2);
                }
            }
        }
        public CustomViewModes ViewMode_3
        {
            get { return _viewMode_3; }
            set
            {
                _viewMode_3 = value;
                if (btnEdit_3 != null && txtEditValue != null)
                {
                    SetViewMode(_viewMode_3, btnEdit_3);
                }
            }
        }

        public CustomViewModes TitleViewMode
        {
            get { return _titleViewMode; }
            set
            {
                _titleViewMode = value;
                if (btnTitle != null)
                {
                    SetViewMode(_titleViewMode, btnTitle);
                }
            }
        }
        public Color BtnEditBackColor
        {
            get { return btnEdit.BackColor; }
            set { btnEdit.BackColor = value; }
        }
        public CustomViewModes TitleViewMode2
        {
            get { return _titleViewMode2; }
            set
            {
                _titleViewMode2 = value;
                if (btnTitle2 != null)
                {
                    SetViewMode(_titleViewMode2, btnTitle2);
                }
            }
        }
        /// <summary>
        /// Only this mode refreshes the cursors, because EnableOneClickEvent reads ViewMode and
        /// none of the other modes.
        /// </summary>
        public CustomViewModes ViewMode
        {
            get { return _viewMode; }
            set
            {
                _viewMode = value;
                if (btnEdit != null && txtEditValue != null)
                {
                    SetViewMode(_viewMode, btnEdit);
                    FixCursors();
                }
            }
        }

        /// <summary>
        /// Raised by ActionButtonClicked with XTypes.ValueChangedArgs carrying txtEditValue.Text;
        /// ValueChanged also serves as the one-click fallback. Subscribing does not call
        /// FixCursors, so subscribe before setting ViewMode or OneClickAction if the hand cursor
        /// should appear.
        /// </summary>
        public event EventHandler ValueChanged;
        public event EventHandler ValueChanged_2;
        public event EventHandler ValueChanged_3;
        public event EventHandler TitleEventClick;
        public event EventHandler TitleEvent2Click;

        /// <summary>
        /// Backing delegate for the custom accessors below, which refresh the cursors on every add
        /// or remove.
        /// </summary>
        private event EventHandler _titlePanelEventClick;
        public event EventHandler TitlePanelEventClick
        {
            add
            {
                _titlePanelEventClick += value;
                FixCursors();
            }
            remove
            {
                _titlePanelEventClick -= value;
                FixCursors();
            }
        }

        public Cursor TitleCursor
        {
            get { return _titleCursor; }
            set
            {
                _titleCursor = value;
                FixCursors();
            }
        }

        public Cursor ValueCursor
        {
            get { return _valueCursor; }
            set
            {
                _valueCursor = value;
                FixCursors();
            }
        }

        /// <summary>
        /// The title cursor applies only while TitlePanelEventClick has a subscriber. The value
        /// side uses ValueCursor while ValuePanelEventClick has one, else Hand when
        /// EnableOneClickEvent is true, else Default. The listed buttons are set to Default
        /// explicitly rather than taking the panel's Hand cursor.
        /// </summary>
        private void FixCursors()
        {
            if (_titlePanelEventClick == null)
            {
                pnlTitle.Cursor = Cursors.Default;
                lblTitle.Cursor = Cursors.Default;
            }
            else
            {
                pnlTitle.Cursor = TitleCursor ?? Cursors.Default;
                lblTitle.Cursor = TitleCursor ?? Cursors.Default;
            }
            if (_valuePanelEventClick == null)
            {
                if (EnableOneClickEvent)
                {
                    pnlValue.Cursor = Cursors.Hand;
                    lblValue.Cursor = Cursors.Hand;
                }
                else
                {
                    pnlValue.Cursor = Cursors.Default;
                    lblValue.Cursor = Cursors.Default;
                }
            }
            else
            {
                pnlValue.Cursor = ValueCursor ?? Cursors.Default;
                lblValue.Cursor = ValueCursor ?? Cursors.Default;
            }
            btnEdit.Cursor = Cursors.Default;
            btnEdit_2.Cursor = Cursors.Default;
            btnTitle.Cursor = Cursors.Default;
            btnTitle2.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Adding a delegate already in the invocation list is ignored, so OneClick holds each
        /// handler at most once; removal still goes through -=.
        /// </summary>
        private event EventHandler _oneClick;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public event EventHandler OneClick
        {
            add
            {
                if (_oneClick == null || !_oneClick.GetInvocationList().Contains(value))
                    _oneClick += value;
                FixCursors();
            }
            remove
            {
                _oneClick -= value;
                FixCursors();
            }
        }

        private event EventHandler _valuePanelEventClick;
        public event EventHandler ValuePanelEventClick
        {
            add
            {
                _valuePanelEventClick += value;
                FixCursors();
            }
            remove
            {
                _valuePanelEventClick -= value;
                FixCursors();
            }
        }

        /// <summary>
        /// Holds the event of the last button clicked, so Enter or Leave commits the inline edit to
        /// the event of the button that opened the editor.
        /// </summary>
        private event EventHandler _currentEvent;
        /// <summary>
        /// _customEventHandled is set first, so a Leave that follows hiding the editor does not
        /// commit a second time. The handler runs before lblValue is updated, so during it Value
        /// still returns the old text while the args carry the new one.
        /// </summary>
        protected void ChangeValue(EventHandler customEvent)
        {
            _customEventHandled = true;
            ActionUtils.SafeInvoke(customEvent, this, new XTypes.ValueChangedArgs(txtEditValue.Text));
            txtEditValue.Visible = false;
            lblValue.Text = txtEditValue.Text;
        }

        /// <summary>
        /// Both flags are reset whenever the editor becomes visible; if either is true, Leave skips
        /// the commit.
        /// </summary>
        bool _escapePressed { get; set; }
        bool _customEventHandled { get; set; }

        /// <summary>
        /// Enter commits, and e.Handled stops further handling of the key. Escape hides the editor
        /// and leaves the label unchanged.
        /// </summary>
        private void txtEditValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keys.Return == e.KeyCode)
            {
                e.Handled = true;
                ChangeValue(_currentEvent);
            }
            else if (Keys.Escape == e.KeyCode)
            {
                _escapePressed = true;
                txtEditValue.Visible = false;
            }
        }

        /// <summary>
        /// Edit copies the label into the editor, shows it, focuses it and puts the caret at 0; the
        /// commit happens later in ChangeValue. Every other button mode raises customEvent at once
        /// with the editor's text. None, Normal, DescrView and Info do nothing.
        /// </summary>
        private void ActionButtonClicked(CustomViewModes mode, EventHandler customEvent)
        {
            _currentEvent = customEvent;

            switch (mode)
            {
                case CustomViewModes.Edit:
                    {
                        txtEditValue.Text = lblValue.Text;
                        txtEditValue.Visible = true;
                        txtEditValue.Focus();
                        txtEditValue.Select(0, 0);
                    }
                    break;
                case CustomViewModes.EditView:
                case CustomViewModes.Refresh:
                case CustomViewModes.Save:
                case CustomViewModes.Add:
                case CustomViewModes.Call:
                case CustomViewModes.Chat:
                case CustomViewModes.Del:
                case CustomViewModes.Sms:
                case CustomViewModes.View:
                case CustomViewModes.Check:
                case CustomViewModes.Print:
                case CustomViewModes.CustomEdit:
                case CustomViewModes.Hyperlink:
                case CustomViewModes.HyperlinkRO:
                case CustomViewModes.Button:
                    {
                        ActionUtils.SafeInvoke(customEvent, this, new XTypes.ValueChangedArgs(txtEditValue.Text));
                    }
                    break;
            }
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            ActionButtonClicked(_viewMode, ValueChanged);
        }

        private void btnEdit_2_Click(object sender, EventArgs e)
        {
            ActionButtonClicked(_viewMode_2, ValueChanged_2);
        }

        /// <summary>
        /// A left click tries these in order: ValuePanelEventClick, called with null sender and
        /// args; else opening the editor when btnEdit or btnEdit_2 is in Edit mode; else, when
        /// one-click is enabled, OneClick or btnEdit's action. A right click copies a non-empty
        /// value to the clipboard, since Clipboard.SetText rejects an empty string, and confirms
        /// with a tooltip.
        /// </summary>
        private void lblValue_MouseClick(object sender, MouseEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.Left:
                    {
                        var handler = _valuePanelEventClick;
                        if (handler != null)
                            handler(null, null);
                        else if (CustomViewModes.Edit == _viewMode)
                            btnEdit_Click(null, null);
                        else if (CustomViewModes.Edit == _viewMode_2)
                            btnEdit_2_Click(null, null);
                        else if (EnableOneClickEvent)
                        {
                            if (_oneClick != null)
                                ActionUtils.SafeInvoke(_oneClick, this, null);
                            else
                                btnEdit_Click(null, null);
                        }
                    }
                    break;
                case MouseButtons.Right:
                    {
                        if (string.IsNullOrEmpty(lblValue.Text))
                            break;
                        Clipboard.SetText(lblValue.Text);
                        XDialogs.ShowToolTip(lblValue, "Скопировано в буффер обмена: " + lblValue.Text);
                    }
                    break;
            }
        }

        /// <summary>
        /// Changing this does not resize anything by itself; it takes effect on the next Resize or
        /// RefreshSize call.
        /// </summary>
        public bool AutoWidth
        {
            get
            {
                return _autoWidth;
            }
            set
            {
                _autoWidth = value;
            }
        }

        /// <summary>
        /// Returns 0, and ignores writes, while pnlTitle is null.
        /// </summary>
        public int TitlePanelWidth
        {
            get
            {
                return pnlTitle?.Width ?? 0;
            }
            set
            {
                if (pnlTitle == null)
                    return;
                pnlTitle.Width = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Shows the full value as a tooltip when the label is wider than the space left of the
        /// buttons. Each mode that is not None reserves its button's width plus 4; the modes decide
        /// this, not the buttons' visibility. Example: only ViewMode set gives 28+4=32; with
        /// pnlValue 179 wide and the label at x 15 the space is 132, so a 140 px label gets the
        /// tooltip.
        /// </summary>
        private void lblValue_MouseHover(object sender, EventArgs e)
        {
            var pButtonsWidth = 0;

            if (_viewMode != CustomViewModes.None)
            {
                pButtonsWidth = btnEdit.Width + 4;
            }
            if (_viewMode_2 != CustomViewModes.None)
            {
                pButtonsWidth += btnEdit_2.Width + 4;
            }
            if (_viewMode_3 != CustomViewModes.None)
            {
                pButtonsWidth += btnEdit_3.Width + 4;
            }

            if (lblValue.Width > pnlValue.Width - lblValue.Location.X - pButtonsWidth)
            {
                XDialogs.ShowToolTip(lblValue, lblValue.Text);
            }
        }

        private void btnEdit_MouseHover(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(ButtonToolTipText) && btnEdit.Visible)
            {
                XDialogs.ShowToolTip(btnEdit, ButtonToolTipText);
            }
        }

        /// <summary>
        /// Losing focus commits the edit unless Escape was pressed or Enter already committed.
        /// </summary>
        private void txtEditValue_Leave(object sender, EventArgs e)
        {
            if (!_escapePressed && !_customEventHandled)
            {
                ChangeValue(_currentEvent);
            }
        }

        /// <summary>
        /// When btnEdit_2 is visible, the editor is narrowed to end 4 px before it: with btnEdit_2
        /// at x 115 and the editor at x 19, the width becomes 92.
        /// </summary>
        private void txtEditValue_VisibleChanged(object sender, EventArgs e)
        {
            if (txtEditValue.Visible)
            {
                _customEventHandled = false;
                _escapePressed = false;
                if (btnEdit_2 != null && btnEdit_2.Visible)
                {
                    txtEditValue.Width = btnEdit_2.Location.X - txtEditValue.Location.X - 4;
                }
            }
        }

        private void btnEdit_2_MouseHover(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(ButtonToolTipText_2) && btnEdit_2.Visible)
            {
                XDialogs.ShowToolTip(btnEdit_2, ButtonToolTipText_2);
            }
        }

        /// <summary>
        /// Same order as a left click on the label, without the Edit-mode branches, so clicking the
        /// panel around the label never opens the editor.
        /// </summary>
        private void pnlValue_MouseClick(object sender, MouseEventArgs e)
        {
            var handler = _valuePanelEventClick;
            if (handler != null)
                handler(null, null);
            else if (EnableOneClickEvent)
            {
                if (_oneClick != null)
                    ActionUtils.SafeInvoke(_oneClick, this, null);
                else
                    btnEdit_Click(null, null);
            }
        }

        /// <summary>
        /// Raises TitleEventClick directly with null args.
        /// </summary>
        private void btnTitle_Click(object sender, EventArgs e)
        {
            TitleEventClick?.Invoke(this, null);
        }

        private void btnTitle2_Click(object sender, EventArgs e)
        {
            ActionUtils.SafeInvoke(TitleEvent2Click, this, null);
        }

        /// <summary>
        /// The title panel and its label raise the same event, so the whole title area reacts the
        /// same way.
        /// </summary>
        private void pnlTitle_Click(object sender, EventArgs e)
        {
            ActionUtils.SafeInvoke(_titlePanelEventClick, this, null);
        }

        private void lblTitle_Click(object sender, EventArgs e)
        {
            ActionUtils.SafeInvoke(_titlePanelEventClick, this, null);
        }

        /// <summary>
        /// Draws a 1 px dashed line in the text color along the label's bottom edge, only while a
        /// click on the value does something.
        /// </summary>
        private void lblValue_Paint(object sender, PaintEventArgs e)
        {
            if (!EnableOneClickEvent)
            {
                return;
            }
            ControlPaint.DrawBorder(
                e.Graphics,
                lblValue.ClientRectangle,
                Color.Transparent, 0, ButtonBorderStyle.None,
                Color.Transparent, 0, ButtonBorderStyle.None,
                Color.Transparent, 0, ButtonBorderStyle.None,
                lblValue.ForeColor, 1, ButtonBorderStyle.Dashed);
        }

        /// <summary>
        /// Only in Add mode does a double click run btnEdit's action, raising ValueChanged.
        /// </summary>
        private void pnlValue_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (_viewMode == CustomViewModes.Add)
            {
                ActionButtonClicked(_viewMode, ValueChanged);
            }
        }

        private void btnEdit_3_Click(object sender, EventArgs e)
        {
            ActionButtonClicked(_viewMode_3, ValueChanged_3);
        }

        private void btnEdit_3_MouseHover(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(ButtonToolTipText_3) && btnEdit_3.Visible)
            {
                XDialogs.ShowToolTip(btnEdit_3, ButtonToolTipText_3);
            }
        }

        private void lblTitle_MouseHover(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(TitleToolTipText))
            {
                XDialogs.ShowToolTip(lblTitle, TitleToolTipText);
            }
        }
    }
}
