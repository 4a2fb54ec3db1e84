/*
 * Builds a borderless dialog in code that searches inspection acts by a free-text filter and hands
 * one back to the caller. Search passes LoadActs as the work and FillActs as the completion
 * handler to XDialogs.LoadingDataDialog, so FillActs reads whatever LoadActs left in _acts and
 * _lastError. Each list row keeps its ActInfo in Tag. SelectAct reads that Tag back, sets ActInfo
 * and DialogResult OK, and closes the form; closing any other way leaves ActInfo null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DRADELIN.Controls;
using static DRADELIN.Controls.XTypes;
using static LANBEREX.InterOp.Api;

namespace DRADELIN.Spec
{
    /// <summary>
    /// Finds inspection acts in the acts service by a filter (VIN, registration number, car) and
    /// returns the chosen one as ActInfo with DialogResult OK.
    /// </summary>
    public class frmBaseDocsSearch : Form, EndActionInterface
    {
        private readonly ctrlHeaderPanel ctrlHeader;
        private readonly TextBox txtFilter;
        private readonly XButton btnSearch;
        private readonly ListView lstActs;
        private readonly XButton btnSelect;
        private readonly XButton btnClose;

        /// <summary>
        /// Null after a failed search or when no token was obtained, and FillActs then shows
        /// _lastError; an empty list means the search ran and found nothing.
        /// </summary>
        private List<ActInfo> _acts;
        private string _lastError = "";

        public frmBaseDocsSearch()
        {
            ctrlHeader = new ctrlHeaderPanel { Dock = DockStyle.Top, ViewCloseButton = true, ViewTurnButton = false };
            txtFilter = new TextBox { Location = new Point(10, 46), Size = new Size(560, 26), Font = new Font("Microsoft Sans Serif", 12F) };
            btnSearch = new XButton { Text = "Найти", ButtonStyle = XButtonStyle.Blue, Location = new Point(580, 45), Size = new Size(110, 28) };
            lstActs = new ListView
            {
                Location = new Point(10, 84),
                Size = new Size(680, 260),
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                HideSelection = false,
                MultiSelect = false
            };
            // The column widths add up to 676 (120 + 200 + 140 + 90 + 126), which fits inside the
            // 680-pixel list.
            lstActs.Columns.Add("Дата", 120);
            lstActs.Columns.Add("Автомобиль", 200);
            lstActs.Columns.Add("VIN", 140);
            lstActs.Columns.Add("Гос. номер", 90);
            lstActs.Columns.Add("Сотрудник", 126);
            btnClose = new XButton { Text = "Закрыть", ButtonStyle = XButtonStyle.Gray, Location = new Point(10, 356), Size = new Size(110, 28) };
            btnSelect = new XButton { Text = "Выбрать", ButtonStyle = XButtonStyle.Green, Location = new Point(580, 356), Size = new Size(110, 28) };

            btnSearch.Click += (s, e) => Search();
            // Enter in the filter box runs the same search as the Найти button.
            txtFilter.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Return)
                {
                    e.Handled = true;
                    Search();
                }
            };
            lstActs.DoubleClick += (s, e) => SelectAct();
            btnSelect.Click += (s, e) => SelectAct();
            // Closing here sets no DialogResult and leaves ActInfo null, so a caller can tell that
            // nothing was chosen.
            btnClose.Click += (s, e) => XDialogs.CloseForm(this);

            ClientSize = new Size(700, 394);
            Controls.Add(txtFilter);
            Controls.Add(btnSearch);
            Controls.Add(lstActs);
            Controls.Add(btnClose);
            Controls.Add(btnSelect);
            Controls.Add(ctrlHeader);
            FormBorderStyle = FormBorderStyle.None;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Поиск акта осмотра";
        }

        /// <summary>
        /// The chosen act; null until one is chosen.
        /// </summary>
        public ActInfo ActInfo { get; private set; }

        public bool ActionFinished { get; set; } = true;

        public string LoadingError { get; set; }

        private void Search()
        {
            XDialogs.LoadingDataDialog(LoadActs, this, FillActs);
        }

        /// <summary>
        /// Asks the service for the acts that match the filter; a failure leaves _acts null and the
        /// reason in _lastError.
        /// </summary>
        private void LoadActs()
        {
            // Both fields are reset first, so results or an error from an earlier search never
            // show after this one.
            _acts = null;
            _lastError = "";
            try
            {
                // With an empty token GetActObjects is not called, _acts stays null, and
                // _lastError holds whatever the token lookup reported.
                var token = Config.GetCurrentBaseDocsToken(out _lastError);
                if (token != Guid.Empty)
                {
                    // The filter is trimmed and percent-escaped before it goes into the request,
                    // so " a b " is sent as "a%20b".
                    _acts = InspectionActFactory.GetActObjects(token, Uri.EscapeDataString(txtFilter.Text.Trim()), out _lastError);
                }
            }
            catch (Exception ex)
            {
                _acts = null;
                _lastError = ex.Message;
            }
        }

        private void FillActs(object sender, EventArgs e)
        {
            // The list is cleared before the error check, so a failed search leaves it empty and
            // drops any earlier selection.
            lstActs.Items.Clear();
            if (_acts == null)
            {
                MessageBox.Show($"В процессе поиска актов осмотра произошли ошибки. Оригинальный код ошибки: {_lastError}");
                return;
            }
            foreach (var act in _acts)
            {
                // The first column shows CreationTime as the act supplies it, and the remaining
                // subitems follow the column order added in the constructor.
                var item = lstActs.Items.Add(act.CreationTime);
                item.SubItems.Add(act.AutoString);
                item.SubItems.Add(act.Vin);
                item.SubItems.Add(act.GosNumber);
                item.SubItems.Add(act.UserTitle);
                item.Tag = act;
            }
        }

        private void SelectAct()
        {
            // MultiSelect is off, so at most one item is selected. The cast uses "as", so an item
            // whose Tag is not an ActInfo counts as no selection.
            var act = lstActs.SelectedItems.Count > 0 ? lstActs.SelectedItems[0].Tag as ActInfo : null;
            if (act == null)
            {
                MessageBox.Show("Выберите акт осмотра из списка.");
                return;
            }
            ActInfo = act;
            // DialogResult is set to OK before the form closes, so the caller sees OK together
            // with a non-null ActInfo.
            DialogResult = DialogResult.OK;
            XDialogs.CloseForm(this);
        }
    }
}
