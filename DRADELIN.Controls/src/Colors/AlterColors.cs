using System.Drawing;

namespace DRADELIN.Controls.Colors
{
    /// <summary>
    /// Pale colours for highlighting cells and days beside the DefaultColors ones.
    /// </summary>
    public static class AlterColors
    {
        public static readonly Color Normal = Color.White;
        public static readonly Color Disabled = Color.FromArgb(230, 230, 230);
        public static readonly Color Success = Color.FromArgb(198, 239, 206);
        public static readonly Color Warning = Color.FromArgb(255, 235, 156);
        public static readonly Color Danger = Color.FromArgb(255, 199, 206);
        public static readonly Color CurrentItem = Color.FromArgb(189, 215, 238);
    }
}
