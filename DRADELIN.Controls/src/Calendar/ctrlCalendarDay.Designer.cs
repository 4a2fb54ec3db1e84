namespace DRADELIN.Controls.Calendar
{
    partial class ctrlCalendarDay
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
            this.part2 = new System.Windows.Forms.Panel();
            this.part1 = new System.Windows.Forms.Panel();
            this.part3 = new System.Windows.Forms.Panel();
            this.part4 = new System.Windows.Forms.Panel();
            this.day = new System.Windows.Forms.Panel();
            this.lblDay = new System.Windows.Forms.Label();
            this.day.SuspendLayout();
            this.SuspendLayout();
            // 
            // part2
            // 
            this.part2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.part2.Location = new System.Drawing.Point(-1, -1);
            this.part2.Margin = new System.Windows.Forms.Padding(0);
            this.part2.Name = "part2";
            this.part2.Size = new System.Drawing.Size(24, 24);
            this.part2.TabIndex = 0;
            this.part2.MouseClick += new System.Windows.Forms.MouseEventHandler(this.part2_MouseClick);
            // 
            // part1
            // 
            this.part1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.part1.Location = new System.Drawing.Point(-1, 25);
            this.part1.Margin = new System.Windows.Forms.Padding(0);
            this.part1.Name = "part1";
            this.part1.Size = new System.Drawing.Size(24, 24);
            this.part1.TabIndex = 1;
            this.part1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.part1_MouseClick);
            // 
            // part3
            // 
            this.part3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.part3.Location = new System.Drawing.Point(25, -1);
            this.part3.Margin = new System.Windows.Forms.Padding(0);
            this.part3.Name = "part3";
            this.part3.Size = new System.Drawing.Size(24, 24);
            this.part3.TabIndex = 1;
            this.part3.MouseClick += new System.Windows.Forms.MouseEventHandler(this.part3_MouseClick);
            // 
            // part4
            // 
            this.part4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.part4.Location = new System.Drawing.Point(25, 25);
            this.part4.Margin = new System.Windows.Forms.Padding(0);
            this.part4.Name = "part4";
            this.part4.Size = new System.Drawing.Size(24, 24);
            this.part4.TabIndex = 2;
            this.part4.MouseClick += new System.Windows.Forms.MouseEventHandler(this.part4_MouseClick);
            // 
            // day
            // 
            this.day.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.day.Controls.Add(this.lblDay);
            this.day.Location = new System.Drawing.Point(12, 12);
            this.day.Margin = new System.Windows.Forms.Padding(0);
            this.day.Name = "day";
            this.day.Size = new System.Drawing.Size(24, 24);
            this.day.TabIndex = 2;
            this.day.MouseClick += new System.Windows.Forms.MouseEventHandler(this.day_MouseClick);
            // 
            // lblDay
            // 
            this.lblDay.AutoSize = true;
            this.lblDay.Location = new System.Drawing.Point(2, 4);
            this.lblDay.Name = "lblDay";
            this.lblDay.Size = new System.Drawing.Size(19, 13);
            this.lblDay.TabIndex = 0;
            this.lblDay.Text = "22";
            // 
            // ctrlCalendarDay
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.day);
            this.Controls.Add(this.part1);
            this.Controls.Add(this.part2);
            this.Controls.Add(this.part3);
            this.Controls.Add(this.part4);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ctrlCalendarDay";
            this.Size = new System.Drawing.Size(48, 48);
            this.day.ResumeLayout(false);
            this.day.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel part1;
        private System.Windows.Forms.Panel part2;
        private System.Windows.Forms.Panel part3;
        private System.Windows.Forms.Panel part4;
        private System.Windows.Forms.Panel day;
        private System.Windows.Forms.Label lblDay;
    }
}
