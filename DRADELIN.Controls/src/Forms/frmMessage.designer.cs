using DRADELIN.Controls.Properties;

namespace DRADELIN.Controls.Forms
{
	partial class frmMessage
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

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pnlMain = new System.Windows.Forms.Panel();
			this.pnlValidation = new System.Windows.Forms.Panel();
			this.infoErrorUrl = new DRADELIN.Controls.ctrlInfoPanel();
			this.btnMore = new DRADELIN.Controls.XButton();
			this.TextControl = new System.Windows.Forms.RichTextBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.btnClose = new DRADELIN.Controls.XButton();
			this.panelHeader = new DRADELIN.Controls.ctrlHeaderPanel();
			this.pnlMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// pnlMain
			// 
			this.pnlMain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlMain.Controls.Add(this.pnlValidation);
			this.pnlMain.Controls.Add(this.infoErrorUrl);
			this.pnlMain.Controls.Add(this.btnMore);
			this.pnlMain.Controls.Add(this.TextControl);
			this.pnlMain.Controls.Add(this.pictureBox1);
			this.pnlMain.Controls.Add(this.btnClose);
			this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlMain.Location = new System.Drawing.Point(0, 34);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(483, 228);
			this.pnlMain.TabIndex = 1;
			// 
			// pnlValidation
			// 
			this.pnlValidation.AutoScroll = true;
			this.pnlValidation.AutoSize = true;
			this.pnlValidation.Location = new System.Drawing.Point(11, 16);
			this.pnlValidation.Margin = new System.Windows.Forms.Padding(0);
			this.pnlValidation.Name = "pnlValidation";
			this.pnlValidation.Size = new System.Drawing.Size(459, 20);
			this.pnlValidation.TabIndex = 21;
			this.pnlValidation.Visible = false;
			// 
			// infoErrorUrl
			// 
			this.infoErrorUrl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.infoErrorUrl.AutoWidth = false;
			this.infoErrorUrl.BtnEditBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(166)))), ((int)(((byte)(208)))));
			this.infoErrorUrl.ButtonToolTipText = "";
			this.infoErrorUrl.ButtonToolTipText_2 = "";
			this.infoErrorUrl.ButtonToolTipText_3 = "";
			this.infoErrorUrl.DataValueType = DRADELIN.Controls.DataValueTypes.Normal;
			this.infoErrorUrl.ForceDisableOneClickEvent = false;
			this.infoErrorUrl.Location = new System.Drawing.Point(11, 141);
			this.infoErrorUrl.Margin = new System.Windows.Forms.Padding(0);
			this.infoErrorUrl.Name = "infoErrorUrl";
			this.infoErrorUrl.OneClickAction = false;
			this.infoErrorUrl.Size = new System.Drawing.Size(459, 33);
			this.infoErrorUrl.SmallFontValue = false;
			this.infoErrorUrl.TabIndex = 31;
			this.infoErrorUrl.Title = "";
			this.infoErrorUrl.TitleCursor = null;
			this.infoErrorUrl.TitlePanelWidth = 180;
			this.infoErrorUrl.TitleToolTipText = "";
			this.infoErrorUrl.TitleViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.None;
			this.infoErrorUrl.TitleViewMode2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.None;
			this.infoErrorUrl.Value = "Открыть ссылку в браузере";
			this.infoErrorUrl.ValueCursor = null;
			this.infoErrorUrl.ViewBorderTypes = DRADELIN.Controls.XTypes.BorderTypes.Bottom;
			this.infoErrorUrl.ViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.View;
			this.infoErrorUrl.ViewMode_2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.None;
			this.infoErrorUrl.ViewMode_3 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.None;
			this.infoErrorUrl.Visible = false;
			this.infoErrorUrl.ValueChanged += new System.EventHandler(this.infoErrorUrl_ValueChanged);
			// 
			// btnMore
			// 
			this.btnMore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnMore.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(166)))), ((int)(((byte)(208)))));
			this.btnMore.ButtonStyle = DRADELIN.Controls.XButtonStyle.Success;
			this.btnMore.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnMore.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			this.btnMore.ForeColor = System.Drawing.Color.White;
			this.btnMore.Location = new System.Drawing.Point(360, 187);
			this.btnMore.Name = "btnMore";
			this.btnMore.Size = new System.Drawing.Size(110, 28);
			this.btnMore.TabIndex = 5;
			this.btnMore.Text = "Подробнее";
			this.btnMore.UseVisualStyleBackColor = false;
			this.btnMore.Visible = false;
			this.btnMore.Click += new System.EventHandler(this.btnMore_Click);
			// 
			// TextControl
			// 
			this.TextControl.BackColor = System.Drawing.SystemColors.Control;
			this.TextControl.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TextControl.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.TextControl.Location = new System.Drawing.Point(131, 16);
			this.TextControl.Name = "TextControl";
			this.TextControl.ReadOnly = true;
			this.TextControl.Size = new System.Drawing.Size(339, 158);
			this.TextControl.TabIndex = 4;
			this.TextControl.Text = "В процессе выполнения операции произошли непредвиденные ошибки";
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = global::DRADELIN.Controls.Properties.Resources.error_icon;
			this.pictureBox1.Location = new System.Drawing.Point(11, 16);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(96, 96);
			this.pictureBox1.TabIndex = 1;
			this.pictureBox1.TabStop = false;
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnClose.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(206)))), ((int)(((byte)(219)))));
			this.btnClose.ButtonStyle = DRADELIN.Controls.XButtonStyle.Normal;
			this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
			this.btnClose.ForeColor = System.Drawing.Color.White;
			this.btnClose.Location = new System.Drawing.Point(11, 187);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(110, 28);
			this.btnClose.TabIndex = 0;
			this.btnClose.Text = "Закрыть";
			this.btnClose.UseVisualStyleBackColor = false;
			this.btnClose.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// panelHeader
			// 
			this.panelHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelHeader.Location = new System.Drawing.Point(0, 0);
			this.panelHeader.Name = "panelHeader";
			this.panelHeader.ShowBlurButton = false;
			this.panelHeader.Size = new System.Drawing.Size(483, 34);
			this.panelHeader.TabIndex = 0;
			this.panelHeader.ViewCloseButton = true;
			this.panelHeader.ViewTurnButton = false;
			// 
			// frmMessage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(483, 262);
			this.Controls.Add(this.pnlMain);
			this.Controls.Add(this.panelHeader);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "frmMessage";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Системное сообщение";
			this.pnlMain.ResumeLayout(false);
			this.pnlMain.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private ctrlHeaderPanel panelHeader;
		private System.Windows.Forms.Panel pnlMain;
		private XButton btnClose;
		private System.Windows.Forms.PictureBox pictureBox1;
		private XButton btnMore;
		private ctrlInfoPanel infoErrorUrl;
		private System.Windows.Forms.RichTextBox TextControl;
		private System.Windows.Forms.Panel pnlValidation;
	}
}
