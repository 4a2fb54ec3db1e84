using System.ComponentModel;
using System.Windows.Forms;

namespace DRADELIN.Controls.Grid
{
    public partial class GridControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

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
            this.pnlMain = new System.Windows.Forms.Panel();
            this.pnlContent = new System.Windows.Forms.Panel();
            this.pnlHHeader = new System.Windows.Forms.Panel();
            this.pnlTmpLeft = new System.Windows.Forms.Panel();
            this.pnlVHeader = new System.Windows.Forms.Panel();
            this.pnlHeadersName = new System.Windows.Forms.Panel();
            this.pnlVScroll = new System.Windows.Forms.Panel();
            this.vScrollBar = new System.Windows.Forms.VScrollBar();
            this.pnlHScroll = new System.Windows.Forms.Panel();
            this.hScrollBar = new System.Windows.Forms.HScrollBar();
            this.pnlMain.SuspendLayout();
            this.pnlTmpLeft.SuspendLayout();
            this.pnlVScroll.SuspendLayout();
            this.pnlHScroll.SuspendLayout();
            this.SuspendLayout();
            this.pnlMain.Controls.Add(pnlContent);
            this.pnlMain.Controls.Add(pnlHHeader);
            this.pnlMain.Controls.Add(pnlTmpLeft);
            this.pnlMain.Controls.Add(pnlVScroll);
            this.pnlMain.Controls.Add(pnlHScroll);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Margin = new System.Windows.Forms.Padding(0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(997, 341);
            this.pnlMain.TabIndex = 0;
            this.pnlContent.BackColor = System.Drawing.SystemColors.Window;
            this.pnlContent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlContent.Location = new System.Drawing.Point(200, 100);
            this.pnlContent.Name = "pnlContent";
            this.pnlContent.Size = new System.Drawing.Size(780, 224);
            this.pnlContent.TabIndex = 6;
            this.pnlHHeader.BackColor = System.Drawing.SystemColors.Window;
            this.pnlHHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlHHeader.Location = new System.Drawing.Point(200, 0);
            this.pnlHHeader.Name = "pnlHHeader";
            this.pnlHHeader.Size = new System.Drawing.Size(780, 100);
            this.pnlHHeader.TabIndex = 5;
            this.pnlTmpLeft.Controls.Add(pnlVHeader);
            this.pnlTmpLeft.Controls.Add(pnlHeadersName);
            this.pnlTmpLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlTmpLeft.Location = new System.Drawing.Point(0, 0);
            this.pnlTmpLeft.Name = "pnlTmpLeft";
            this.pnlTmpLeft.Size = new System.Drawing.Size(200, 324);
            this.pnlTmpLeft.TabIndex = 4;
            this.pnlVHeader.BackColor = System.Drawing.SystemColors.Window;
            this.pnlVHeader.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlVHeader.Location = new System.Drawing.Point(0, 100);
            this.pnlVHeader.Name = "pnlVHeader";
            this.pnlVHeader.Size = new System.Drawing.Size(200, 224);
            this.pnlVHeader.TabIndex = 1;
            this.pnlHeadersName.BackColor = System.Drawing.SystemColors.Window;
            this.pnlHeadersName.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlHeadersName.Location = new System.Drawing.Point(0, 0);
            this.pnlHeadersName.Name = "pnlHeadersName";
            this.pnlHeadersName.Size = new System.Drawing.Size(200, 100);
            this.pnlHeadersName.TabIndex = 0;
            this.pnlVScroll.Controls.Add(vScrollBar);
            this.pnlVScroll.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlVScroll.Location = new System.Drawing.Point(980, 0);
            this.pnlVScroll.Name = "pnlVScroll";
            this.pnlVScroll.Size = new System.Drawing.Size(17, 324);
            this.pnlVScroll.TabIndex = 3;
            this.pnlVScroll.Visible = false;
            this.vScrollBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vScrollBar.Location = new System.Drawing.Point(0, 0);
            this.vScrollBar.Name = "vScrollBar";
            this.vScrollBar.Size = new System.Drawing.Size(17, 324);
            this.vScrollBar.TabIndex = 1;
            this.pnlHScroll.Controls.Add(hScrollBar);
            this.pnlHScroll.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlHScroll.Location = new System.Drawing.Point(0, 324);
            this.pnlHScroll.Name = "pnlHScroll";
            this.pnlHScroll.Size = new System.Drawing.Size(997, 17);
            this.pnlHScroll.TabIndex = 2;
            this.pnlHScroll.Visible = false;
            this.hScrollBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hScrollBar.Location = new System.Drawing.Point(0, 0);
            this.hScrollBar.Name = "hScrollBar";
            this.hScrollBar.Size = new System.Drawing.Size(997, 17);
            this.hScrollBar.TabIndex = 0;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(pnlMain);
            this.Name = "GridControl";
            this.Size = new System.Drawing.Size(997, 341);
            this.pnlMain.ResumeLayout(false);
            this.pnlTmpLeft.ResumeLayout(false);
            this.pnlVScroll.ResumeLayout(false);
            this.pnlHScroll.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnlMain;
        protected System.Windows.Forms.Panel pnlHScroll;
        protected System.Windows.Forms.Panel pnlVScroll;
        protected System.Windows.Forms.VScrollBar vScrollBar;
        protected System.Windows.Forms.HScrollBar hScrollBar;
        protected System.Windows.Forms.Panel pnlContent;
        protected System.Windows.Forms.Panel pnlHHeader;
        protected System.Windows.Forms.Panel pnlTmpLeft;
        protected System.Windows.Forms.Panel pnlVHeader;
        protected System.Windows.Forms.Panel pnlHeadersName;
    }
}
