namespace DRADELIN.Base.Services.AutoRu.Models
{
    /// <summary>
    /// Отчет проверки автомобиля (хранится в проверке в виде JSON)
    /// </summary>
    public class ReportData
    {
    }
}
