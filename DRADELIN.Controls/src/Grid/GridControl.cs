/*
 * Provides a grid-shaped user control whose header, content and scroll-bar panels are laid out in
 * the designer part; Init then sizes the headers, stores row and column metrics and counts, and
 * sets the scroll-bar step sizes.
 */
using System;
using System.Windows.Forms;

namespace DRADELIN.Controls.Grid
{
    public partial class GridControl : UserControl
    {
        protected int VerticalCount { get; set; } = 1;
        protected int HorizontalCount { get; set; } = 1;
        protected int RowHeight { get; set; } = 20;
        protected int ColumnWidth { get; set; } = 20;

        public GridControl()
        {
            this.InitializeComponent();
        }

        public void Init(int hHeaderSize, int vHeaderSize, int rowHeight, int columnWidth, int hCount, int vCount)
        {
            // All four checks run before anything is assigned, so a rejected call leaves the
            // control unchanged; zero header sizes pass, but counts must be at least 1, and
            // rowHeight and columnWidth are not checked.
            if (0 > hHeaderSize)
            {
                throw new ArgumentException("hHeaderSize");
            }

            if (0 > vHeaderSize)
            {
                throw new ArgumentException("vHeaderSize");
            }

            if (0 >= vCount)
            {
                throw new ArgumentException("vCount");
            }

            if (0 >= hCount)
            {
                throw new ArgumentException("hCount");
            }

            this.pnlTmpLeft.Width = vHeaderSize;
            this.pnlHHeader.Height = hHeaderSize;
            this.pnlHeadersName.Height = hHeaderSize;
            this.RowHeight = rowHeight;
            this.ColumnWidth = columnWidth;
            this.VerticalCount = vCount;
            this.HorizontalCount = hCount;


            this.hScrollBar.SmallChange = 1;
            // A page step moves by the whole count, e.g. hCount 10 scrolls 10 per page click but 1
            // per arrow click.
            this.hScrollBar.LargeChange = hCount;
            this.vScrollBar.SmallChange = 1;
            this.vScrollBar.LargeChange = vCount;
        }

        public int ScrollWidth
        {
            // Returns the panel's width, 17 as laid out, even while the panel is hidden.
            get { return this.pnlVScroll.Width; }
        }
    }
}
