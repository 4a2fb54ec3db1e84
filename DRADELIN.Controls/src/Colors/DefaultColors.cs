/*
 * A fixed palette for the controls, and one lookup that sorts DataValueTypes values into six
 * colour groups and sends every other value to Normal. The colours are static readonly fields,
 * created once when the class is first used and shared by all callers. GetColorByDataType only
 * returns these fields and never builds a new colour.
 */
using System.Drawing;

namespace DRADELIN.Controls.Colors
{
    /// <summary>
    /// The controls' colours: panels, states and the colour of each DataValueTypes value.
    /// </summary>
    public static class DefaultColors
    {
        /// <summary>
        /// TitlePanel and Blue are built from the same components, so they compare equal as
        /// colours. Changing one does not change the other.
        /// </summary>
        public static readonly Color TitlePanel = Color.FromArgb(0, 166, 208);
        public static readonly Color Title = Color.FromArgb(230, 231, 237);
        /// <summary>
        /// Normal is the plain panel colour and also the fallback of GetColorByDataType, so
        /// changing it recolours every data type that has no case of its own.
        /// </summary>
        public static readonly Color Normal = Color.White;
        public static readonly Color Disabled = Color.FromArgb(204, 206, 219);
        public static readonly Color Success = Color.FromArgb(103, 230, 103);
        public static readonly Color Warning = Color.FromArgb(255, 182, 16);
        public static readonly Color Danger = Color.FromArgb(255, 92, 92);
        public static readonly Color Blue = Color.FromArgb(0, 166, 208);
        public static readonly Color Teal = Color.FromArgb(0, 150, 136);
        public static readonly Color Violet = Color.FromArgb(155, 89, 182);

        /// <summary>
        /// Back colour of a value panel for a data type; a type with no colour of its own gets
        /// Normal.
        /// </summary>
        public static Color GetColorByDataType(DataValueTypes type)
        {
            // Several values share one return by falling through empty case labels. A value can
            // sit in only one group, because C# rejects a duplicate case label at compile time.
            // Example: DataValueTypes.Killed reaches the Danger return, and Planned reaches Blue.
            switch (type)
            {
                case DataValueTypes.Danger:
                case DataValueTypes.Error:
                case DataValueTypes.Failure:
                case DataValueTypes.Critical:
                case DataValueTypes.Alarm:
                case DataValueTypes.Red:
                case DataValueTypes.Killed:
                case DataValueTypes.Debet:
                    return Danger;
                case DataValueTypes.Result:
                case DataValueTypes.Success:
                case DataValueTypes.Ok:
                case DataValueTypes.Good:
                case DataValueTypes.Complete:
                case DataValueTypes.Completed:
                case DataValueTypes.Credit:
                    return Success;
                case DataValueTypes.Warning:
                // SimpleAutoString is grouped with the warning states, so such values draw in the
                // same colour as Warning.
                case DataValueTypes.SimpleAutoString:
                case DataValueTypes.Attention:
                case DataValueTypes.OnHold:
                case DataValueTypes.NotInitialized:
                    return Warning;
                case DataValueTypes.Disabled:
                case DataValueTypes.Default_Gray:
                case DataValueTypes.Secondary:
                case DataValueTypes.Cancel:
                case DataValueTypes.NoData:
                case DataValueTypes.NoStatus:
                    return Disabled;
                case DataValueTypes.Blue:
                case DataValueTypes.Info:
                case DataValueTypes.Primary:
                case DataValueTypes.Working:
                case DataValueTypes.Planned:
                    return Blue;
                case DataValueTypes.Teal:
                    return Teal;
                case DataValueTypes.Violet:
                    return Violet;
                // Any enum value not named in a case above lands here and gets Normal.
                default:
                    return Normal;
            }
        }
    }
}
