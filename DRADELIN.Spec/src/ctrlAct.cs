/*
 * Shows the inspection act attached to a record in one ctrlInfoPanel and lets the user attach,
 * open or detach it. Assigning ActInfo or ReadOnly recomputes the panel's two view modes through
 * SetActValues and FixReadOnly. The first mode decides what a click on the value does, and the
 * second decides whether a detach button appears. A click either opens a search dialog to pick an
 * act or opens the act's edit URL, and the detach button clears the act. Only these user actions
 * set IsChanged and raise ActChanged.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using static LANBEREX.InterOp.Api;

using DRADELIN.Controls;
using DRADELIN.Spec.Classes;

namespace DRADELIN.Spec
{
    public class ctrlAct : UserControl
    {
        /// <summary>
        /// Null means no act is attached; every display decision in this control branches on it.
        /// </summary>
        protected ActInfo _actInfo;
        private bool _readOnly;
        private IContainer components = null;
        private ctrlInfoPanel infoAct;
        /// <summary>
        /// Receives, through the out parameter, the error text from the token lookup made when the
        /// edit URL is built.
        /// </summary>
        protected string _lastError = ""; 

        public ctrlAct()
        {
            InitializeComponent();
        }

        public ActInfo ActInfo
        {
            get
            {
                return _actInfo;
            }
            set
            {
                _actInfo = value;
                SetActValues();
            }
        }

        public bool ReadOnly
        {
            get
            {
                return _readOnly;
            }
            set
            {
                _readOnly = value;
                FixReadOnly();
            }
        }

        /// <summary>
        /// Applies the read-only flag on top of what SetActValues chose. Without an act, it
        /// switches the primary mode between HyperlinkRO (a click starts a search) and Info. With
        /// an act, it only toggles ViewMode_2 between the detach Button and Info, so the Hyperlink
        /// link stays usable and a read-only user can still open the act.
        /// </summary>
        private void FixReadOnly()
        {
            if (_actInfo == null)
            {
                if (!_readOnly)
                {
                    infoAct.ViewMode = ctrlInfoPanel.CustomViewModes.HyperlinkRO;
                }
                else
                {
                    infoAct.ViewMode = ctrlInfoPanel.CustomViewModes.Info;
                }
            }
            else
            {
                if (!_readOnly)
                {
                    infoAct.ViewMode_2 = ctrlInfoPanel.CustomViewModes.Button;
                }
                else
                {
                    infoAct.ViewMode_2 = ctrlInfoPanel.CustomViewModes.Info;
                }
            }
        }

        /// <summary>
        /// Each branch sets only one of the two view modes, so this must end with FixReadOnly,
        /// which sets the other from the read-only flag.
        /// </summary>
        protected void SetActValues()
        {
            if (_actInfo == null)
            {
                infoAct.Value = "...";
                infoAct.ViewMode_2 = ctrlInfoPanel.CustomViewModes.Info;
                infoAct.DataValueType = DataValueTypes.SimpleAutoString;
            }
            else
            {
                // Example: the creation time, then ", ", then the act's AutoString text.
                infoAct.Value = _actInfo.CreationTime + ", " + _actInfo.AutoString;
                infoAct.ViewMode = ctrlInfoPanel.CustomViewModes.Hyperlink;
                infoAct.DataValueType = DataValueTypes.AutoString;
            }
            FixReadOnly();
        }

        public event ActChangedEvent ActChanged;
        /// <summary>
        /// Set only by the user actions below and never by assigning ActInfo, so loading an act
        /// from code does not count as a change.
        /// </summary>
        public bool IsChanged { get; private set; }
        
        private void infoAct_ValueChanged(object sender, EventArgs e)
        {
            if (Config.EnableBaseDocs)
            {
                // HyperlinkRO is set only when no act is attached and the control is editable, so
                // a click here starts the search for an act.
                if (infoAct.ViewMode == ctrlInfoPanel.CustomViewModes.HyperlinkRO)
                {
                    var frm = new frmBaseDocsSearch();
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        _actInfo = frm.ActInfo;
                        SetActValues();
                        IsChanged = true;
                        if (ActChanged != null)
                        {
                            ActChanged(this, _actInfo);
                        }
                    }
                }
                else if (infoAct.ViewMode == ctrlInfoPanel.CustomViewModes.Hyperlink)
                {
                    // Hyperlink means an act is attached. The URL is built from its DocKey and the
                    // current token, and any error text from the token lookup goes to _lastError.
                    var url = InspectionActFactory.GetActEditUrl(_actInfo.DocKey, Config.GetCurrentBaseDocsToken(out _lastError));
                    if (!string.IsNullOrEmpty(url))
                    {
                        Process.Start(url);
                    }
                    else
                    {
                        MessageBox.Show("Ошибка формирования адреса просмотра акта осмотра");
                    }
                }
            }
            else
            {
                MessageBox.Show("Модуль акта осмотра не активирован в данной конфигурации.");
            }
        }

        private void infoAct_ValueChanged_2(object sender, EventArgs e)
        {
            // Button appears only when an act is attached and the control is not read-only, so
            // this is the detach action and asks the user to confirm first.
            if (infoAct.ViewMode_2 == ctrlInfoPanel.CustomViewModes.Button)
            {
                if (MessageBox.Show("Вы уверены что хотите открепить акт осмотра?", "Системное сообщение", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    _actInfo = null;
                    SetActValues();
                    IsChanged = true;
                    if (ActChanged != null)
                    {
                        // Subscribers receive null, which tells them the act was detached.
                        ActChanged(this, null);
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup. The initial modes (HyperlinkRO and Info) match the state with no act
        /// attached and the control editable.
        /// </summary>
        private void InitializeComponent()
        {
            this.infoAct = new ctrlInfoPanel();
            this.SuspendLayout();
            // 
            // infoAct
            // 
            this.infoAct.AutoWidth = false;
            this.infoAct.ButtonToolTipText = "";
            this.infoAct.ButtonToolTipText_2 = "";
            this.infoAct.DataValueType = DataValueTypes.AutoString;
            this.infoAct.Dock = DockStyle.Top;
            this.infoAct.Location = new Point(0, 0);
            this.infoAct.Margin = new Padding(0);
            this.infoAct.Name = "infoAct";
            this.infoAct.Size = new Size(485, 33);
            this.infoAct.SmallFontValue = true;
            this.infoAct.TabIndex = 0;
            this.infoAct.Title = "Акт осмотра";
            this.infoAct.TitlePanelWidth = 110;
            this.infoAct.Value = "...";
            this.infoAct.ViewMode = ctrlInfoPanel.CustomViewModes.HyperlinkRO;
            this.infoAct.ViewMode_2 = ctrlInfoPanel.CustomViewModes.Info;
            this.infoAct.ValueChanged += new EventHandler(this.infoAct_ValueChanged);
            this.infoAct.ValueChanged_2 += new EventHandler(this.infoAct_ValueChanged_2);
            // 
            // ctrlAct
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.infoAct);
            this.Name = "ctrlAct";
            this.Size = new Size(485, 33);
            this.ResumeLayout(false);
        }
    }

}
