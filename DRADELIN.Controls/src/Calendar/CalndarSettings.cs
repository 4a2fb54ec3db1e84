namespace DRADELIN.Controls.Calendar
{
    /// <summary>
    /// Layout settings of ctrlCalendar.
    /// </summary>
    public static class CalndarSettings
    {
        /// <summary>
        /// Gap in pixels between neighbouring day controls, across and down.
        /// </summary>
        public const int DayOffcet = 2;
    }
}
