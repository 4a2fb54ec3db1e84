using DRADELIN.Services.PaymentServices.TinkoffE2C;

namespace DRADELIN.Services.PaymentServices.TinkoffASP
{
    public class CancelPaymentResponse : ResultResponse
    {
        public string TerminalKey { get; set; } = "";
        /// <summary>
        /// Уникальный идентификатор платежа в системе Банка
        /// </summary>
        public string PaymentId { get; set; } = "";
        /// <summary>
        /// Присвоенный мерчантом идентификатор заказа или счета
        /// </summary>
        public string OrderId { get; set; } = "";
        /// <summary>
        /// Сумма в копейках. То же, что передавалось при вызове Reverse. Параметр необходим для реализации отмены НДС при частичной отмене.
        /// </summary>
        public int OriginalAmount { get; set; }
        /// <summary>
        /// Сумма в копейках, к отмене на текущий момент. Для полностью отмененного платежа возвращается сумма 0
        /// </summary>
        public int NewAmount { get; set; }
    }

    public class InitSessionResultResponse_ASP : TinkoffE2C.InitSessionResultRespone
    {
        /// <summary>
        /// Ссылка на платежную форму
        /// </summary>
        public string PaymentURL { get; set; } = "";
    }

    public class NotificationResponse : PaymentResultRespone
    {
        /// <summary>
        /// CardId and RebillId are numeric here, while the E2C requests pass CardId as a string.
        /// </summary>
        public long CardId { get; set; }
        public long RebillId { get; set; }
        public string Pan { get; set; }= "";
        public string ExpDate { get; set; }= "";
    }
}
