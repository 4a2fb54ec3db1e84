/*
 * Maps each report status to a Russian display label; any other value, including undefined ones,
 * shows as the error label.
 */
namespace DRADELIN.Base.Services.XReCall
{
    public static class Extensions
    {
        public static string ToStringRepresentation(this Models.ReportStatuses instance) => instance switch
        {
            Models.ReportStatuses.Created => "Задача создана",
            Models.ReportStatuses.InProgress => "В процессе",
            Models.ReportStatuses.Success => "Готово",
            _ => "Ошибка",
        };
    }
}
