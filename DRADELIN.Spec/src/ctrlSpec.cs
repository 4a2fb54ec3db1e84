/*
 * Shows a vehicle specification in one ctrlInfoPanel and opens dialogs to create, view or change
 * it. Assigning Modification refreshes the panel through SetModValues. A click then opens the edit
 * form when no specification is set, or the view form when one is. When either dialog is
 * confirmed, it hands back both a specification and an act, which replace the stored ones and are
 * passed on together through ModificationChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using static LANBEREX.InterOp.Api;

using Newtonsoft.Json;

using DRADELIN.ARP.InterOp;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Controls;
using DRADELIN.Spec.Classes;

namespace DRADELIN.Spec
{
    public class ctrlSpec : UserControl
    {
        /// <summary>
        /// Either null or IsEmpty counts as no specification.
        /// </summary>
        protected ModificationInfo _modification;
        private bool _readOnly;
        /// <summary>
        /// Filled only from the dialogs and passed on through ModificationChanged; this control
        /// never displays it.
        /// </summary>
        protected ActInfo _actInfo;
        private IContainer components = null;
        private ctrlInfoPanel infoSpec;

        public ctrlSpec()
        {
            InitializeComponent();
        }

        public ModificationInfo Modification
        {
            get
            {
                return _modification;
            }
            set
            {
                _modification = value;
                SetModValues();
            }
        }

        /// <summary>
        /// Stored only to pass on to the view dialog; setting it does not change the panel's view
        /// modes.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return _readOnly;
            }
            set
            {
                _readOnly = value;
            }
        }

        /// <summary>
        /// The view mode doubles as state: Hyperlink marks that a specification is present and
        /// HyperlinkRO that none is, and infoSpec_ValueChanged branches on this.
        /// </summary>
        protected void SetModValues()
        {
            if (_modification != null && !_modification.IsEmpty)
            {
                infoSpec.Value = _modification.Title;
                infoSpec.ViewMode = ctrlInfoPanel.CustomViewModes.Hyperlink;
                // The value type is SimpleAutoString when the inner modification object is missing
                // or its id is empty, and AutoString otherwise.
                if ((_modification.Modification == null) ||
                    (_modification.Modification != null && _modification.Modification.id == ""))
                {
                    infoSpec.DataValueType = DataValueTypes.SimpleAutoString;
                }
                else
                {
                    infoSpec.DataValueType = DataValueTypes.AutoString;
                }
            }
            else
            {
                infoSpec.DataValueType = DataValueTypes.AutoString;
                infoSpec.ViewMode = ctrlInfoPanel.CustomViewModes.HyperlinkRO;
                infoSpec.ViewMode_2 = ctrlInfoPanel.CustomViewModes.Info;
            }
        }

        /// <summary>
        /// Seeds the edit form with the current specification, which may be null or empty.
        /// </summary>
        protected void ShowEditForm()
        {
            var frm = new frmEditSpec();
            frm.InitSpecification(_modification);
            if (frm.ShowDialog() == DialogResult.OK)
            {
                // Both fields are replaced only when the user confirms with OK; cancelling leaves
                // them as they were.
                _modification = frm.ModInfo;
                _actInfo = frm.ActInfo;
                SetModValues();
                if (ModificationChanged != null)
                {
                    ModificationChanged(this, _modification, _actInfo);
                }
            }
        }

        private void infoSpec_ValueChanged(object sender, EventArgs e)
        {
            if (infoSpec.ViewMode == ctrlInfoPanel.CustomViewModes.HyperlinkRO)
            {
                ShowEditForm();
            }
            else if (infoSpec.ViewMode == ctrlInfoPanel.CustomViewModes.Hyperlink)
            {
                // The view form gets the current specification and the read-only flag.
                var frm = new frmViewSpec();
                frm.ModInfo = _modification;
                frm.ReadOnly = _readOnly;
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    _modification = frm.ModInfo;
                    _actInfo = frm.ActInfo;
                    SetModValues();
                    if (ModificationChanged != null)
                    {
                        ModificationChanged(this, _modification, _actInfo);
                    }
                }
            }
        }

        public event ModificationChangedEvent ModificationChanged;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup. The initial HyperlinkRO mode matches the state with no specification, so
        /// the first click opens the edit form.
        /// </summary>
        private void InitializeComponent()
        {
            this.infoSpec = new ctrlInfoPanel();
            this.SuspendLayout();
            // 
            // infoSpec
            // 
            this.infoSpec.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.infoSpec.AutoWidth = false;
            this.infoSpec.ButtonToolTipText = "";
            this.infoSpec.ButtonToolTipText_2 = "";
            this.infoSpec.DataValueType = DataValueTypes.AutoString;
            this.infoSpec.Location = new Point(0, 0);
            this.infoSpec.Margin = new Padding(0);
            this.infoSpec.Name = "infoSpec";
            this.infoSpec.Size = new Size(485, 33);
            this.infoSpec.SmallFontValue = true;
            this.infoSpec.TabIndex = 0;
            this.infoSpec.Title = "Спецификация ТС";
            this.infoSpec.TitlePanelWidth = 120;
            this.infoSpec.Value = "...";
            this.infoSpec.ViewMode = ctrlInfoPanel.CustomViewModes.HyperlinkRO;
            this.infoSpec.ViewMode_2 = ctrlInfoPanel.CustomViewModes.Info;
            this.infoSpec.ValueChanged += new EventHandler(this.infoSpec_ValueChanged);
            // 
            // ctrlSpec
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.infoSpec);
            this.Name = "ctrlSpec";
            this.Size = new Size(485, 33);
            this.ResumeLayout(false);
        }
    }
}
