namespace DRADELIN.Spec
{
    partial class ctrlSpecInfo
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.infoModification = new DRADELIN.Controls.ctrlInfoPanel();
            this.infoPrivod = new DRADELIN.Controls.ctrlInfoPanel();
            this.infoTransmission = new DRADELIN.Controls.ctrlInfoPanel();
            this.infoComplectation = new DRADELIN.Controls.ctrlInfoPanel();
            this.infoEngine = new DRADELIN.Controls.ctrlInfoPanel();
            this.infoBody = new DRADELIN.Controls.ctrlInfoPanel();
            this.infoGeneration = new DRADELIN.Controls.ctrlInfoPanel();
            this.infoYear = new DRADELIN.Controls.ctrlInfoPanel();
            this.infoModel = new DRADELIN.Controls.ctrlInfoPanel();
            this.SuspendLayout();
            // 
            // infoModification
            // 
            this.infoModification.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.infoModification.AutoWidth = false;
            this.infoModification.BtnEditBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(166)))), ((int)(((byte)(208)))));
            this.infoModification.ButtonToolTipText = "";
            this.infoModification.ButtonToolTipText_2 = "";
            this.infoModification.DataValueType = DRADELIN.Controls.DataValueTypes.dvString;
            this.infoModification.Location = new System.Drawing.Point(0, 146);
            this.infoModification.Margin = new System.Windows.Forms.Padding(0);
            this.infoModification.Name = "infoModification";
            this.infoModification.OneClickAction = false;
            this.infoModification.Size = new System.Drawing.Size(738, 33);
            this.infoModification.SmallFontValue = true;
            this.infoModification.TabIndex = 19;
            this.infoModification.Title = "Модификация";
            this.infoModification.TitleCursor = null;
            this.infoModification.TitlePanelWidth = 110;
            this.infoModification.TitleViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoModification.TitleViewMode2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoModification.Value = "...";
            this.infoModification.ValueCursor = null;
            this.infoModification.ViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoModification.ViewMode_2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            // 
            // infoPrivod
            // 
            this.infoPrivod.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.infoPrivod.AutoWidth = false;
            this.infoPrivod.BtnEditBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(166)))), ((int)(((byte)(208)))));
            this.infoPrivod.ButtonToolTipText = "";
            this.infoPrivod.ButtonToolTipText_2 = "";
            this.infoPrivod.DataValueType = DRADELIN.Controls.DataValueTypes.dvString;
            this.infoPrivod.Location = new System.Drawing.Point(378, 66);
            this.infoPrivod.Margin = new System.Windows.Forms.Padding(0);
            this.infoPrivod.Name = "infoPrivod";
            this.infoPrivod.OneClickAction = false;
            this.infoPrivod.Size = new System.Drawing.Size(360, 33);
            this.infoPrivod.SmallFontValue = true;
            this.infoPrivod.TabIndex = 18;
            this.infoPrivod.Title = "Привод";
            this.infoPrivod.TitleCursor = null;
            this.infoPrivod.TitlePanelWidth = 110;
            this.infoPrivod.TitleViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoPrivod.TitleViewMode2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoPrivod.Value = "...";
            this.infoPrivod.ValueCursor = null;
            this.infoPrivod.ViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoPrivod.ViewMode_2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            // 
            // infoTransmission
            // 
            this.infoTransmission.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.infoTransmission.AutoWidth = false;
            this.infoTransmission.BtnEditBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(166)))), ((int)(((byte)(208)))));
            this.infoTransmission.ButtonToolTipText = "";
            this.infoTransmission.ButtonToolTipText_2 = "";
            this.infoTransmission.DataValueType = DRADELIN.Controls.DataValueTypes.dvString;
            this.infoTransmission.Location = new System.Drawing.Point(378, 33);
            this.infoTransmission.Margin = new System.Windows.Forms.Padding(0);
            this.infoTransmission.Name = "infoTransmission";
            this.infoTransmission.OneClickAction = false;
            this.infoTransmission.Size = new System.Drawing.Size(360, 33);
            this.infoTransmission.SmallFontValue = true;
            this.infoTransmission.TabIndex = 17;
            this.infoTransmission.Title = "Трансмиссия";
            this.infoTransmission.TitleCursor = null;
            this.infoTransmission.TitlePanelWidth = 110;
            this.infoTransmission.TitleViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoTransmission.TitleViewMode2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoTransmission.Value = "...";
            this.infoTransmission.ValueCursor = null;
            this.infoTransmission.ViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoTransmission.ViewMode_2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            // 
            // infoComplectation
            // 
            this.infoComplectation.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.infoComplectation.AutoWidth = false;
            this.infoComplectation.BtnEditBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(166)))), ((int)(((byte)(208)))));
            this.infoComplectation.ButtonToolTipText = "";
            this.infoComplectation.ButtonToolTipText_2 = "";
            this.infoComplectation.DataValueType = DRADELIN.Controls.DataValueTypes.dvString;
            this.infoComplectation.Location = new System.Drawing.Point(378, 99);
            this.infoComplectation.Margin = new System.Windows.Forms.Padding(0);
            this.infoComplectation.Name = "infoComplectation";
            this.infoComplectation.OneClickAction = false;
            this.infoComplectation.Size = new System.Drawing.Size(360, 33);
            this.infoComplectation.SmallFontValue = true;
            this.infoComplectation.TabIndex = 16;
            this.infoComplectation.Title = "Комплектация";
            this.infoComplectation.TitleCursor = null;
            this.infoComplectation.TitlePanelWidth = 110;
            this.infoComplectation.TitleViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoComplectation.TitleViewMode2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoComplectation.Value = "...";
            this.infoComplectation.ValueCursor = null;
            this.infoComplectation.ViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoComplectation.ViewMode_2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            // 
            // infoEngine
            // 
            this.infoEngine.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.infoEngine.AutoWidth = false;
            this.infoEngine.BtnEditBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(166)))), ((int)(((byte)(208)))));
            this.infoEngine.ButtonToolTipText = "";
            this.infoEngine.ButtonToolTipText_2 = "";
            this.infoEngine.DataValueType = DRADELIN.Controls.DataValueTypes.dvString;
            this.infoEngine.Location = new System.Drawing.Point(378, 0);
            this.infoEngine.Margin = new System.Windows.Forms.Padding(0);
            this.infoEngine.Name = "infoEngine";
            this.infoEngine.OneClickAction = false;
            this.infoEngine.Size = new System.Drawing.Size(360, 33);
            this.infoEngine.SmallFontValue = true;
            this.infoEngine.TabIndex = 15;
            this.infoEngine.Title = "Двигатель";
            this.infoEngine.TitleCursor = null;
            this.infoEngine.TitlePanelWidth = 110;
            this.infoEngine.TitleViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoEngine.TitleViewMode2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoEngine.Value = "...";
            this.infoEngine.ValueCursor = null;
            this.infoEngine.ViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoEngine.ViewMode_2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            // 
            // infoBody
            // 
            this.infoBody.AutoWidth = false;
            this.infoBody.BtnEditBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(166)))), ((int)(((byte)(208)))));
            this.infoBody.ButtonToolTipText = "";
            this.infoBody.ButtonToolTipText_2 = "";
            this.infoBody.DataValueType = DRADELIN.Controls.DataValueTypes.dvString;
            this.infoBody.Location = new System.Drawing.Point(0, 99);
            this.infoBody.Margin = new System.Windows.Forms.Padding(0);
            this.infoBody.Name = "infoBody";
            this.infoBody.OneClickAction = false;
            this.infoBody.Size = new System.Drawing.Size(360, 33);
            this.infoBody.SmallFontValue = true;
            this.infoBody.TabIndex = 14;
            this.infoBody.Title = "Кузов";
            this.infoBody.TitleCursor = null;
            this.infoBody.TitlePanelWidth = 110;
            this.infoBody.TitleViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoBody.TitleViewMode2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoBody.Value = "...";
            this.infoBody.ValueCursor = null;
            this.infoBody.ViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoBody.ViewMode_2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            // 
            // infoGeneration
            // 
            this.infoGeneration.AutoWidth = false;
            this.infoGeneration.BtnEditBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(166)))), ((int)(((byte)(208)))));
            this.infoGeneration.ButtonToolTipText = "";
            this.infoGeneration.ButtonToolTipText_2 = "";
            this.infoGeneration.DataValueType = DRADELIN.Controls.DataValueTypes.dvString;
            this.infoGeneration.Location = new System.Drawing.Point(0, 66);
            this.infoGeneration.Margin = new System.Windows.Forms.Padding(0);
            this.infoGeneration.Name = "infoGeneration";
            this.infoGeneration.OneClickAction = false;
            this.infoGeneration.Size = new System.Drawing.Size(360, 33);
            this.infoGeneration.SmallFontValue = true;
            this.infoGeneration.TabIndex = 13;
            this.infoGeneration.Title = "Поколение";
            this.infoGeneration.TitleCursor = null;
            this.infoGeneration.TitlePanelWidth = 110;
            this.infoGeneration.TitleViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoGeneration.TitleViewMode2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoGeneration.Value = "...";
            this.infoGeneration.ValueCursor = null;
            this.infoGeneration.ViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoGeneration.ViewMode_2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            // 
            // infoYear
            // 
            this.infoYear.AutoWidth = false;
            this.infoYear.BtnEditBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(166)))), ((int)(((byte)(208)))));
            this.infoYear.ButtonToolTipText = "";
            this.infoYear.ButtonToolTipText_2 = "";
            this.infoYear.DataValueType = DRADELIN.Controls.DataValueTypes.dvString;
            this.infoYear.Location = new System.Drawing.Point(0, 33);
            this.infoYear.Margin = new System.Windows.Forms.Padding(0);
            this.infoYear.Name = "infoYear";
            this.infoYear.OneClickAction = false;
            this.infoYear.Size = new System.Drawing.Size(360, 33);
            this.infoYear.SmallFontValue = true;
            this.infoYear.TabIndex = 12;
            this.infoYear.Title = "Год выпуска";
            this.infoYear.TitleCursor = null;
            this.infoYear.TitlePanelWidth = 110;
            this.infoYear.TitleViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoYear.TitleViewMode2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoYear.Value = "...";
            this.infoYear.ValueCursor = null;
            this.infoYear.ViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoYear.ViewMode_2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            // 
            // infoModel
            // 
            this.infoModel.AutoWidth = false;
            this.infoModel.BtnEditBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(166)))), ((int)(((byte)(208)))));
            this.infoModel.ButtonToolTipText = "";
            this.infoModel.ButtonToolTipText_2 = "";
            this.infoModel.DataValueType = DRADELIN.Controls.DataValueTypes.dvString;
            this.infoModel.Location = new System.Drawing.Point(0, 0);
            this.infoModel.Margin = new System.Windows.Forms.Padding(0);
            this.infoModel.Name = "infoModel";
            this.infoModel.OneClickAction = false;
            this.infoModel.Size = new System.Drawing.Size(360, 33);
            this.infoModel.SmallFontValue = true;
            this.infoModel.TabIndex = 11;
            this.infoModel.Title = "Марка, модель";
            this.infoModel.TitleCursor = null;
            this.infoModel.TitlePanelWidth = 110;
            this.infoModel.TitleViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoModel.TitleViewMode2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoModel.Value = "...";
            this.infoModel.ValueCursor = null;
            this.infoModel.ViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            this.infoModel.ViewMode_2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.DescrView;
            // 
            // ctrlSpecInfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.infoModification);
            this.Controls.Add(this.infoPrivod);
            this.Controls.Add(this.infoTransmission);
            this.Controls.Add(this.infoComplectation);
            this.Controls.Add(this.infoEngine);
            this.Controls.Add(this.infoBody);
            this.Controls.Add(this.infoGeneration);
            this.Controls.Add(this.infoYear);
            this.Controls.Add(this.infoModel);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ctrlSpecInfo";
            this.Size = new System.Drawing.Size(738, 179);
            this.Resize += new System.EventHandler(this.ctrlSpecInfo_Resize);
            this.ResumeLayout(false);

        }

        #endregion

        private Controls.ctrlInfoPanel infoModification;
		private Controls.ctrlInfoPanel infoPrivod;
		private Controls.ctrlInfoPanel infoTransmission;
        private Controls.ctrlInfoPanel infoComplectation;
        private Controls.ctrlInfoPanel infoEngine;
        private Controls.ctrlInfoPanel infoBody;
        private Controls.ctrlInfoPanel infoGeneration;
        private Controls.ctrlInfoPanel infoYear;
        private Controls.ctrlInfoPanel infoModel;
    }
}
