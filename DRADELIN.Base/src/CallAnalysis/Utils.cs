/*
 * Maps a 0–100 score to a cell color in three bands: up to 29, 30–69, and 70 and up.
 * GetHighlightColor uses the fixed palette, and invert swaps the low and high colors;
 * GetHighlightColorForGui3 turns that color into a DataValueTypes value. GetColorForCell instead
 * uses browser-named colors and colors a band only when the matching config switch is on.
 * GetPositivePercent formats a score for display.
 */
using System.Drawing;
using DRADELIN.Base.Modules.Configs.CallAnalysis;
using DRADELIN.Controls;
using DRADELIN.Controls.Colors;

namespace DRADELIN.Base.CallAnalysis
{
    public static class Utils
    {
        /// <summary>
        /// Определяет цвет фона ячейки по значению показателя
        /// </summary>
        /// <param name="item"></param>
        /// <param name="value">0-100</param>
        /// <param name="invert">Если True то зеленый для области 0-29 и красный для 70-100. В дефолтных настройках наоборот</param>
        /// <returns></returns>
        public static Color GetHighlightColor(
           this CallAnalysisItem item,
           int value,
           bool invert = false
       )
        {
            // The three branches cover every int, so a value below 0 lands in the low band, e.g.
            // -5 gives Danger, and above 100 in the high band.
            var backColor = Color.Empty;
            if (value <= 29)
            {
                backColor = invert ? DefaultColors.Success : DefaultColors.Danger;
            }
            else if (value >= 30 && value <= 69)
            {
                backColor = DefaultColors.Warning;
            }
            else if (value >= 70)
            {
                backColor = invert ? DefaultColors.Danger : DefaultColors.Success;
            }
            return backColor;
        }

        /// <summary>
        /// Same bands and colors as the overload above, for callers that have no item.
        /// </summary>
        public static Color GetHighlightColor(
            int value,
            bool invert = false
        )
        {
            var backColor = Color.Empty;
            if (value <= 29)
            {
                backColor = invert ? DefaultColors.Success : DefaultColors.Danger;
            }
            else if (value >= 30 && value <= 69)
            {
                backColor = DefaultColors.Warning;
            }
            else if (value >= 70)
            {
                backColor = invert ? DefaultColors.Danger : DefaultColors.Success;
            }
            return backColor;
        }

        public static DataValueTypes GetHighlightColorForGui3(int value, bool invert = false)
        {
            // Each palette color maps to the value of the same name, e.g. 45 gives Warning and,
            // with invert, 10 gives Success.
            var color = GetHighlightColor(value, invert);

            if (color == DefaultColors.Success) return DataValueTypes.Success;
            if (color == DefaultColors.Warning) return DataValueTypes.Warning;
            if (color == DefaultColors.Danger) return DataValueTypes.Danger;

            return DataValueTypes.None;
        }

        /// <summary>
        /// Определяет цвет фона ячейки на основании цветов, которые понимают браузеры.
        /// </summary>
        /// <param name="value">0-100</param>
        /// <param name="invert">Если True то голубой для области 0-29 и розовый для 70-100. В дефолтных настройках наоборот</param>
        /// <returns></returns>
        public static Color GetColorForCell(int value, bool invert = false)
        {
            var backColor = Color.Empty;
            // Because && binds tighter than ||, the low band is pink only when HighlightLow is on,
            // or aquamarine under invert only when HighlightHigh is on; unlike GetHighlightColor,
            // a negative value matches no band here and stays Color.Empty.
            if (!invert && CallAnalysisConfig.Instance.Module_HighlightLow && (value >= 0 && value <= 29) || invert && CallAnalysisConfig.Instance.Module_HighlightHigh && (value >= 0 && value <= 29))
            {
                backColor = invert ? Color.Aquamarine : Color.Pink;
            }
            else if (CallAnalysisConfig.Instance.Module_HighlightMid && (value >= 30 && value <= 69))
            {
                // Yellow for the middle band depends only on HighlightMid; invert has no effect on
                // it.
                backColor = Color.Yellow;
            }
            else if (!invert && CallAnalysisConfig.Instance.Module_HighlightHigh && (value >= 70) || invert && CallAnalysisConfig.Instance.Module_HighlightLow && (value >= 70))
            {
                // With all switches off, every value keeps Color.Empty.
                backColor = invert ? Color.Pink : Color.Aquamarine;
            }
            return backColor;
        }

        /// <summary>
        /// A negative value gives an empty string, e.g. -1 gives "", while 0 gives "0%".
        /// </summary>
        public static string GetPositivePercent(int value)
        {
            if(value < 0)
                return "";

            return $"{value}%";
        }
    }
}
