/*
 * Turns request status values into display forms: a status string into a background colour, and a
 * RequestWorkingState into its Russian title.
 */
using System.Drawing;

namespace DRADELIN.Base.Requests.View
{
    public static class RequestExtensions
    {
        /// <summary>
        /// Цвет стрингового представления статуса в заявке, выбо из dll вывода данных из базы
        /// перенесен сюда из FormRequest, т.к. требуется во FormDetailOfIssued
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static Color ToSBStateColor(this string instance)
        {
            // Matching is exact and case-sensitive. Null, empty and "Неизвестно" give the default
            // window colour, while "Одобрено" and any unrecognised text fall through to
            // Aquamarine.
            switch(instance)
            {
                case "В процессе проверки":
                    return Color.LightSkyBlue;
                case "Отклонено":
                    return Color.Pink;
                case "Запрос дополнительных данных":
                    return Color.Yellow;
                case null:
                case "":
                case "Неизвестно":
                    return SystemColors.Window;
                case "Одобрено":
                default:
                    return Color.Aquamarine;
            }
        }


        /// <summary>
        /// Each listed state gets a fixed title, and any other value returns the initial empty
        /// string; RequestWorkingStateInfo.WorkingStateTitle relies on this for its text.
        /// </summary>
        public static string ToBaseViewRepresentation(this RequestWorkingState instance)
        {
            string result = "";

            switch (instance)
            {
                case RequestWorkingState.Unknown:
                    // Unknown is shown as "неважно", and it is the same value that the state log
                    // factory treats as "no state filter", since only states above it are
                    // filtered.
                    result = "неважно";
                    break;
                case RequestWorkingState.New:
                    result = "новая заявка";
                    break;
                case RequestWorkingState.ClientFailure:
                    result = "отказ клиента";
                    break;
                case RequestWorkingState.ProcessingCancel:
                    result = "отмена обработки";
                    break;                    
                case RequestWorkingState.CompanyFailure:
                    result = "отказ компании";
                    break;
                case RequestWorkingState.ClientLoss:
                    result = "потеря клиента";
                    break;
                case RequestWorkingState.InProcess:
                    result = "обработка заявки";
                    break;
                case RequestWorkingState.Success:
                    result = "заключен договор";
                    break;
                case RequestWorkingState.Complete:
                    result = "обработка завершена";
                    break;
            }
            return result;
        }
    }
}
