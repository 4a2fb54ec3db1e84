using System;
using System.Drawing;
using System.Windows.Forms;
using DRADELIN.Controls;
using DRADELIN.Spec.Classes;
using static LANBEREX.InterOp.Api;

namespace DRADELIN.Spec
{
    /// <summary>
    /// Shows a filled specification (ctrlSpecInfo) with its inspection act (ctrlAct). Unless
    /// ReadOnly, the spec can be changed in frmEditSpec and the act attached or detached; Save
    /// returns OK with the new ModInfo and ActInfo, Close leaves them unchanged.
    /// </summary>
    public class frmViewSpec : Form
    {
        private readonly ctrlHeaderPanel ctrlHeader;
        private readonly ctrlSpecInfo ctrlSpecInfo;
        private readonly ctrlAct ctrlAct;
        private readonly XButton btnEdit;
        private readonly XButton btnSave;
        private readonly XButton btnClose;
        private bool _readOnly;

        public frmViewSpec()
        {
            ctrlHeader = new ctrlHeaderPanel { Dock = DockStyle.Top, ViewCloseButton = true, ViewTurnButton = false };
            ctrlSpecInfo = new ctrlSpecInfo { Location = new Point(10, 44), Size = new Size(738, 179) };
            ctrlAct = new ctrlAct { Location = new Point(10, 233), Size = new Size(738, 33) };
            btnClose = new XButton { Text = "Закрыть", ButtonStyle = XButtonStyle.Gray, Location = new Point(10, 286), Size = new Size(110, 28) };
            btnEdit = new XButton { Text = "Изменить", ButtonStyle = XButtonStyle.Blue, Location = new Point(518, 286), Size = new Size(110, 28) };
            btnSave = new XButton { Text = "Сохранить", ButtonStyle = XButtonStyle.Green, Location = new Point(638, 286), Size = new Size(110, 28) };

            btnClose.Click += (s, e) => XDialogs.CloseForm(this);
            btnEdit.Click += btnEdit_Click;
            btnSave.Click += (s, e) =>
            {
                DialogResult = DialogResult.OK;
                XDialogs.CloseForm(this);
            };

            ClientSize = new Size(758, 324);
            Controls.Add(ctrlSpecInfo);
            Controls.Add(ctrlAct);
            Controls.Add(btnClose);
            Controls.Add(btnEdit);
            Controls.Add(btnSave);
            Controls.Add(ctrlHeader);
            FormBorderStyle = FormBorderStyle.None;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Спецификация ТС";
        }

        public ModificationInfo ModInfo
        {
            get { return ctrlSpecInfo.ModInfo; }
            set { ctrlSpecInfo.ModInfo = value; }
        }

        public ActInfo ActInfo
        {
            get { return ctrlAct.ActInfo; }
        }

        /// <summary>
        /// Read-only hides Edit and Save and stops the act from being changed.
        /// </summary>
        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                _readOnly = value;
                btnEdit.Visible = !value;
                btnSave.Visible = !value;
                ctrlAct.ReadOnly = value;
            }
        }

        /// <summary>
        /// Opens the editor on the shown spec; on OK its spec, and its act when it loaded one,
        /// replace the shown ones.
        /// </summary>
        private void btnEdit_Click(object sender, EventArgs e)
        {
            using (var frm = new frmEditSpec())
            {
                frm.InitSpecification(ModInfo);
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    ModInfo = frm.ModInfo;
                    if (frm.ActInfo != null)
                    {
                        ctrlAct.ActInfo = frm.ActInfo;
                    }
                }
            }
        }
    }
}
