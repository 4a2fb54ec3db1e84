namespace DRADELIN.Services.Ascort
{
	/// <summary>
	/// Командный объект сообщения "AdditionalLoanAgreement"
	/// Субконто счета аналитического учета 51Ю «Договоры займа» (можно и таро)
	/// </summary>
	public class AdditionalLoanAgreementMsg : BasicMsg<ExtendObject>
	{
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public AdditionalLoanAgreementMsg() => MsgType = "AdditionalLoanAgreement";

        /// <summary>
        /// Формат сообщения для записи в csv
        /// </summary>
        /// <returns>Формат сообщения для записи в csv</returns>
        public override string ToCsvFormat()
        {
            // The field order here differs from the property order of ExtendObject, and Restructed
            // is printed last.
            var res = MsgType + ";";
            if (MsgData != null)
            {
                res += "ID: " + MsgData.ID + ";";
                res += "Client: " + MsgData.Client + ";";
                res += "Dept: " + MsgData.Dept + ";";
                res += "Loan: " + MsgData.Loan + ";";
                res += "Type: " + MsgData.Type + ";";
                res += "AgreementDate: " + MsgData.AgreementDate + ";";
                res += "RegDate: " + MsgData.RegDate + ";";
                res += "AgreementNumber: " + MsgData.AgreementNumber + ";";
                res += "NewEndDate: " + MsgData.NewEndDate + ";";
                // A bool concatenates as "True" or "False", so the line ends with e.g.
                // "Restructed: True;".
                res += "Restructed: " + MsgData.Restructed + ";";
            }
            return res;
        }
    }

    /// <summary>
    /// Информация по соглашению
    /// </summary>
    public class ExtendObject
    {
        /// <summary>
        /// Код записи
        /// </summary>
		public string ID { get; set; } = "";//Код записи

        /// <summary>
        /// Код контрагента
        /// </summary>
		public string Client { get; set; } = "";//Код контрагента

        /// <summary>
        /// Код договора займа
        /// </summary>
		public string Loan { get; set; } = "";//Код договора займа

        /// <summary>
        /// Код организации
        /// </summary>
		public string Dept { get; set; } = "";//Код организации

        /// <summary>
        /// Вид соглашения (Пролонгация ИЛИ Реструктуризация)
        /// </summary>
		public string Type { get; set; } = "";//Вид соглашения

        /// <summary>
        /// Дата создания
        /// </summary>
		public string AgreementDate { get; set; } = "";//Дата создания

        /// <summary>
        /// Дата регистрации
        /// </summary>
		public string RegDate { get; set; } = "";//Дата регистрации

        /// <summary>
        /// Номер соглашения
        /// </summary>
		public string AgreementNumber { get; set; } = "";//Номер соглашения

        /// <summary>
        /// Новый Срок завершения
        /// </summary>
		public string NewEndDate { get; set; } = "";//Новый Срок завершения

        /// <summary>
        /// Является реструктуризацией
        /// </summary>
        public bool Restructed { get; set; }
    }
}
