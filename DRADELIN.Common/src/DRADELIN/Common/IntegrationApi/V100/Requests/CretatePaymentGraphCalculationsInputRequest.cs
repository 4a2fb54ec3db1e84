namespace DRADELIN.Common.IntegrationApi.V100.Requests
{
    using System;
    using OBBELOR.Libs;
    using DRADELIN.Base.FinTech.PaymentGraph;
    using DRADELIN.Base.Money;
    using DRADELIN.Base.Operations;

    /// <summary>
    /// Входные параметры для запроса расчета графика погашения договора
    /// </summary>
    public class CretatePaymentGraphCalculationsInputRequest
    {
        /// <summary>
        /// Источник средств из фактической выдачи
        /// </summary>
        public ActualPaymentSourceTypes ActualSourceType { get; set; }

        /// <summary>
        /// Расширенная информация о платеже
        /// </summary>
        public KassaPaymentInfo PaymentInfo { get; set; }

        /// <summary>
        /// Id текущего пользователя
        /// </summary>
        public long CurrentUserId { get; set; } = -1;

        /// <summary>
        /// ФИО пользователя
        /// </summary>
        public string CurrentUserName { get; set; } = "";

        /// <summary>
        /// Id текущего филиала
        /// </summary>
        public long CurrentFilialId { get; set; } = -1;

        /// <summary>
        /// Лицо, подписавшее документы
        /// </summary>
        public long DocumentsSignUser { get; set; } = -1;

        /// <summary>
        /// Дата фактической операции
        /// </summary>
        public DateTime FactOperationDate { get; set; } = DateTime2.MinSystemDate;

        /// <summary>
        /// Id договора
        /// </summary>
        public long ContractId { get; set; } = -1;

        /// <summary>
        /// Комментарий к операции
        /// </summary>
        public string OperationComment { get; set; } = "";

        /// <summary>
        /// Установить доступность для расчёта полного закрытия
        /// </summary>
        public bool SetFullCloseAviableFlag { get; set; }
    }
}
