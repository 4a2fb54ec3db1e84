namespace DRADELIN.Services.PaymentServices.Acquirinq.MonetaAcquiring
{
    /// <summary>
    /// Notification fields from Moneta. Property names match the provider's parameter names
    /// exactly, so binding depends on them being left unchanged.
    /// </summary>
    public class PaymentCallbackResponse
    {
        /// <summary>
        ///да	Идентификатор счета получателя платежа.
        /// </summary>
        public int MNT_ID { get; set; }
        /// <summary>
        /// да	Номер транзакции в системе Plat.Ru.Монеты.
        /// </summary>
        public string MNT_TRANSACTION_ID { get; set; }
        /// <summary>
        ///да	Уникальный номер операции в системе Plat.Ru.Монеты.
        /// </summary>
        public int MNT_OPERATION_ID { get; set; }
        /// <summary>
        ///да	Сумма транзакции согласно валюте счета получателя платежа (МНТ_CURRENCY_CODE)
        ///с точностью до двух знаков после точки ( целое_число . ХХ.)
        /// </summary>
        public decimal MNT_AMOUNT { get; set; }
        /// <summary>
        /// да
        ///Код валюты транзакции – символьный код. Должна совпадать с валютой счета продавца.Список доступных для платежа валют.
        /// </summary>
        public string MNT_CURRENCY_CODE { get; set; }
        /// <summary>
        ///нет
        ///Идентификатор плательщика на стороне продавца.
        /// </summary>
        public string MNT_SUBSCRIBER_ID { get; set; }
        /// <summary>
        /// да	Режим тестирования
        ///0
        ///— рабочий режим;
        ///1 
        ///- тестовый режим.
        /// </summary>
        public int MNT_TEST_MODE { get; set; }
        /// <summary>
        /// <para>да	  MD5 подпись, в соответствии с методом подписи оповещения.</para>
        /// </summary>
        public string MNT_SIGNATURE { get; set; }
        /// <summary>
        /// да	Идентификатор сотрудника клиента в Plat.Ru.Монеты.
        /// </summary>
        public string MNT_USER { get; set; }
        /// <summary>
        /// нет	Идентификатор структурного подразделения в Мoneta.Ru.
        /// </summary>
        public string UNIT_ID { get; set; }
        /// <summary>
        /// нет	Внутренний счет клиента в Мoneta.Ru. Если платеж был произведен через интерфейс оператора с внутреннего счета клиента в Plat.Ru.Монеты, то заполняется МНТ_CORRACCOUNT.
        /// </summary>
        public string MNT_CORRACCOUNT { get; set; }
        /// <summary>
        /// нет	Произвольные данные (n0). По умолчанию - конструкция формата base64.
        /// </summary>
        public string MNT_CUSTOM1 { get; set; }
        /// <summary>
        /// нет	Произвольные данные (n1). По умолчанию - конструкция формата base64.
        /// </summary>
        public string MNT_CUSTOM2 { get; set; }
        /// <summary>
        /// нет	Произвольные данные (n2). По умолчанию - конструкция формата base64.
        /// </summary>
        public string MNT_CUSTOM3 { get; set; }
    }
}
