namespace DRADELIN.Controls.Calendar
{
    partial class ctrlCalendar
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

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ctrlCalendar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ctrlCalendar";
            this.Size = new System.Drawing.Size(659, 150);
            this.Resize += new System.EventHandler(this.ctrlCalendar_Resize);
            this.ResumeLayout(false);
        }
    }
}
