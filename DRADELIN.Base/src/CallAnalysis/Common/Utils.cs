/*
 * Extension methods that turn two call-analysis enum values into Russian display text for the UI;
 * each switch names four members, and any other value yields an empty string.
 */
namespace DRADELIN.Base.CallAnalysis.Common
{
    public static class Utils
    {
        /// <summary>
        /// Преобразует значение в отображение
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static string ToViewRepresentation(this TargetCallTypes instance)
        {
            // Starting from an empty string makes an unlisted value return "" rather than throw.
            var result = "";

            switch (instance)
            {
                case TargetCallTypes.Unknown:
                {
                    result = "Неизвестно";
                    break;
                }
                case TargetCallTypes.Yes:
                {
                    result = "Да";
                    break;
                }
                case TargetCallTypes.No:
                {
                    result = "Нет";
                    break;
                }
                case TargetCallTypes.Unrecognized:
                {
                    result = "Не определён";
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Преобразует значение в отображение
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static string ToViewRepresentation(this LeaderTypes instance)
        {
            // As above, a value outside the four listed cases returns "".
            var result = "";

            switch (instance)
            {
                case LeaderTypes.Unknown:
                {
                    result = "Неизвестно";
                    break;
                }
                case LeaderTypes.Client:
                {
                    result = "Клиент";
                    break;
                }
                case LeaderTypes.MOP:
                {
                    result = "МОП";
                    break;
                }
                case LeaderTypes.Equal:
                {
                    result = "На равных";
                    break;
                }
            }

            return result;
        }
    }
}
