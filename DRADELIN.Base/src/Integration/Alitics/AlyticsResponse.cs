namespace DRADELIN.Base.Integration.Alitics
{
    /// <summary>
    /// Ответ выгрузки для сервиса аналитики: данные с перечнем транзакций
    /// </summary>
    public class AlyticsResponse
    {
        public AlyticsResult data;
    }
}
