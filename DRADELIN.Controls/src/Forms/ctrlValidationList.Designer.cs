namespace DRADELIN.Controls.Forms
{
    partial class ctrlValidationList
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
			this.lstFieds = new System.Windows.Forms.ListView();
			this.col_field = new System.Windows.Forms.ColumnHeader();
			this.col_desc = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// lstFieds
			// 
			this.lstFieds.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.col_field,
            this.col_desc});
			this.lstFieds.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstFieds.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lstFieds.FullRowSelect = true;
			this.lstFieds.GridLines = true;
			this.lstFieds.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lstFieds.HideSelection = false;
			this.lstFieds.Location = new System.Drawing.Point(0, 0);
			this.lstFieds.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.lstFieds.Name = "lstFieds";
			this.lstFieds.Size = new System.Drawing.Size(459, 165);
			this.lstFieds.TabIndex = 95;
			this.lstFieds.UseCompatibleStateImageBehavior = false;
			this.lstFieds.View = System.Windows.Forms.View.Details;
			// 
			// col_field
			// 
			this.col_field.Text = "Поле";
			this.col_field.Width = 219;
			// 
			// col_desc
			// 
			this.col_desc.Text = "Ошибка";
			this.col_desc.Width = 219;
			// 
			// ctrlValidationList
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.lstFieds);
			this.Name = "ctrlValidationList";
			this.Size = new System.Drawing.Size(459, 165);
			this.ResumeLayout(false);

        }
		#endregion

	    private System.Windows.Forms.ListView lstFieds;
	    private System.Windows.Forms.ColumnHeader col_field;
	    private System.Windows.Forms.ColumnHeader col_desc;
    }
}
