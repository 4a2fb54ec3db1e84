namespace DRADELIN.Controls
{
    partial class ctrlInfoPanel
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.pnlTitle = new System.Windows.Forms.Panel();
            this.btnTitle2 = new DRADELIN.Controls.XActionButton();
            this.btnTitle = new DRADELIN.Controls.XActionButton();
            this.lblTitle = new System.Windows.Forms.Label();
            this.pnlValue = new System.Windows.Forms.Panel();
            this.btnEdit_3 = new DRADELIN.Controls.XActionButton();
            this.btnEdit_2 = new DRADELIN.Controls.XActionButton();
            this.btnEdit = new DRADELIN.Controls.XActionButton();
            this.txtEditValue = new System.Windows.Forms.TextBox();
            this.lblValue = new System.Windows.Forms.Label();
            this.pnlTitle.SuspendLayout();
            this.pnlValue.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTitle
            // 
            this.pnlTitle.Controls.Add(this.btnTitle2);
            this.pnlTitle.Controls.Add(this.btnTitle);
            this.pnlTitle.Controls.Add(this.lblTitle);
            this.pnlTitle.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlTitle.Location = new System.Drawing.Point(0, 0);
            this.pnlTitle.Name = "pnlTitle";
            this.pnlTitle.Size = new System.Drawing.Size(181, 33);
            this.pnlTitle.TabIndex = 0;
            this.pnlTitle.Click += new System.EventHandler(this.pnlTitle_Click);
            this.pnlTitle.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlTitle_Paint);
            // 
            // btnTitle2
            // 
            this.btnTitle2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnTitle2.BackColor = System.Drawing.Color.FromArgb(0, 166, 208);
            this.btnTitle2.ButtonToolTipText = "";
            this.btnTitle2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnTitle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnTitle2.ForeColor = System.Drawing.Color.White;
            this.btnTitle2.Location = new System.Drawing.Point(116, 2);
            this.btnTitle2.Name = "btnTitle2";
            this.btnTitle2.Size = new System.Drawing.Size(28, 28);
            this.btnTitle2.TabIndex = 5;
            this.btnTitle2.UseVisualStyleBackColor = false;
            this.btnTitle2.Visible = false;
            this.btnTitle2.Click += new System.EventHandler(this.btnTitle2_Click);
            // 
            // btnTitle
            // 
            this.btnTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnTitle.BackColor = System.Drawing.Color.FromArgb(0, 166, 208);
            this.btnTitle.ButtonToolTipText = "";
            this.btnTitle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnTitle.ForeColor = System.Drawing.Color.White;
            this.btnTitle.Location = new System.Drawing.Point(150, 2);
            this.btnTitle.Name = "btnTitle";
            this.btnTitle.Size = new System.Drawing.Size(28, 28);
            this.btnTitle.TabIndex = 4;
            this.btnTitle.UseVisualStyleBackColor = false;
            this.btnTitle.Visible = false;
            this.btnTitle.Click += new System.EventHandler(this.btnTitle_Click);
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.ForeColor = System.Drawing.Color.Black;
            this.lblTitle.Location = new System.Drawing.Point(15, 10);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(35, 13);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "label1";
            this.lblTitle.Click += new System.EventHandler(this.lblTitle_Click);
            this.lblTitle.MouseHover += new System.EventHandler(this.lblTitle_MouseHover);
            // 
            // pnlValue
            // 
            this.pnlValue.Controls.Add(this.btnEdit_3);
            this.pnlValue.Controls.Add(this.btnEdit_2);
            this.pnlValue.Controls.Add(this.btnEdit);
            this.pnlValue.Controls.Add(this.txtEditValue);
            this.pnlValue.Controls.Add(this.lblValue);
            this.pnlValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlValue.Location = new System.Drawing.Point(181, 0);
            this.pnlValue.Name = "pnlValue";
            this.pnlValue.Size = new System.Drawing.Size(179, 33);
            this.pnlValue.TabIndex = 1;
            this.pnlValue.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlValue_Paint);
            this.pnlValue.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pnlValue_MouseClick);
            this.pnlValue.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.pnlValue_MouseDoubleClick);
            // 
            // btnEdit_3
            // 
            this.btnEdit_3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnEdit_3.BackColor = System.Drawing.Color.FromArgb(0, 166, 208);
            this.btnEdit_3.ButtonToolTipText = "";
            this.btnEdit_3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnEdit_3.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnEdit_3.ForeColor = System.Drawing.Color.White;
            this.btnEdit_3.Location = new System.Drawing.Point(81, 2);
            this.btnEdit_3.Name = "btnEdit_3";
            this.btnEdit_3.Size = new System.Drawing.Size(28, 28);
            this.btnEdit_3.TabIndex = 4;
            this.btnEdit_3.UseVisualStyleBackColor = false;
            this.btnEdit_3.Visible = false;
            this.btnEdit_3.Click += new System.EventHandler(this.btnEdit_3_Click);
            this.btnEdit_3.MouseHover += new System.EventHandler(this.btnEdit_3_MouseHover);
            // 
            // btnEdit_2
            // 
            this.btnEdit_2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnEdit_2.BackColor = System.Drawing.Color.FromArgb(0, 166, 208);
            this.btnEdit_2.ButtonToolTipText = "";
            this.btnEdit_2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnEdit_2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnEdit_2.ForeColor = System.Drawing.Color.White;
            this.btnEdit_2.Location = new System.Drawing.Point(115, 2);
            this.btnEdit_2.Name = "btnEdit_2";
            this.btnEdit_2.Size = new System.Drawing.Size(28, 28);
            this.btnEdit_2.TabIndex = 3;
            this.btnEdit_2.UseVisualStyleBackColor = false;
            this.btnEdit_2.Visible = false;
            this.btnEdit_2.Click += new System.EventHandler(this.btnEdit_2_Click);
            this.btnEdit_2.MouseHover += new System.EventHandler(this.btnEdit_2_MouseHover);
            // 
            // btnEdit
            // 
            this.btnEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnEdit.BackColor = System.Drawing.Color.FromArgb(0, 166, 208);
            this.btnEdit.ButtonToolTipText = "";
            this.btnEdit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnEdit.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnEdit.ForeColor = System.Drawing.Color.White;
            this.btnEdit.Location = new System.Drawing.Point(148, 2);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(28, 28);
            this.btnEdit.TabIndex = 2;
            this.btnEdit.UseVisualStyleBackColor = false;
            this.btnEdit.Visible = false;
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            this.btnEdit.MouseHover += new System.EventHandler(this.btnEdit_MouseHover);
            // 
            // txtEditValue
            // 
            this.txtEditValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.txtEditValue.Location = new System.Drawing.Point(19, 6);
            this.txtEditValue.Name = "txtEditValue";
            this.txtEditValue.Size = new System.Drawing.Size(124, 20);
            this.txtEditValue.TabIndex = 1;
            this.txtEditValue.Visible = false;
            this.txtEditValue.VisibleChanged += new System.EventHandler(this.txtEditValue_VisibleChanged);
            this.txtEditValue.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtEditValue_KeyDown);
            this.txtEditValue.Leave += new System.EventHandler(this.txtEditValue_Leave);
            // 
            // lblValue
            // 
            this.lblValue.AutoSize = true;
            this.lblValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.lblValue.ForeColor = System.Drawing.Color.Black;
            this.lblValue.Location = new System.Drawing.Point(15, 5);
            this.lblValue.Name = "lblValue";
            this.lblValue.Size = new System.Drawing.Size(51, 20);
            this.lblValue.TabIndex = 0;
            this.lblValue.Text = "label1";
            this.lblValue.Paint += new System.Windows.Forms.PaintEventHandler(this.lblValue_Paint);
            this.lblValue.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lblValue_MouseClick);
            this.lblValue.MouseHover += new System.EventHandler(this.lblValue_MouseHover);
            // 
            // ctrlInfoPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlValue);
            this.Controls.Add(this.pnlTitle);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ctrlInfoPanel";
            this.Size = new System.Drawing.Size(360, 33);
            this.Resize += new System.EventHandler(this.ctrlInfoPanel_Resize);
            this.pnlTitle.ResumeLayout(false);
            this.pnlTitle.PerformLayout();
            this.pnlValue.ResumeLayout(false);
            this.pnlValue.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnlTitle;
        private System.Windows.Forms.Panel pnlValue;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblValue;
        private System.Windows.Forms.TextBox txtEditValue;
        private XActionButton btnEdit;
        private XActionButton btnEdit_2;
        private XActionButton btnTitle;
        private XActionButton btnTitle2;
        private XActionButton btnEdit_3;
    }
}
