using System.Collections.Generic;
using Newtonsoft.Json;

namespace DRADELIN.Services.Ascort
{
    /// <summary>
    /// Объект "Договор залога"
    /// Содержимое: Код договора, Код контрагента, Код договора займа, Код предмета залога
    /// </summary>
    public class LoanerPawnAgreement
    {
        /// <summary>
        /// Код договора
        /// </summary>
        public string ID { get; set; } = "";

        /// <summary>
        /// Код контрагента
        /// </summary>
		public string Client { get; set; } = "";

        /// <summary>
        /// Код договора займа
        /// </summary>
		public string Loan { get; set; } = "";

        /// <summary>
        /// Код организации
        /// </summary>
		public string Dept { get; set; } = "";		

        /// <summary>
        /// Номер соглашения
        /// </summary>
		public string Num { get; set; } = "";

        /// <summary>
        /// Дата создания
        /// </summary>
		public string Date { get; set; } = "";

        /// <summary>
        /// Дата регистрации
        /// </summary>
		public string RegDate { get; set; } = "";

        /// <summary>
        /// Срок действия договора - Начало периода
        /// </summary>
		public string BeginDate { get; set; } = "";

        /// <summary>
        /// Срок действия договора - Конец периода
        /// </summary>
		public string EndDate { get; set; } = "";

        /// <summary>
        /// Начало периода реализации
        /// </summary>
		public string SellingBeginDate { get; set; } = "";
        		
        /// <summary>
        /// Вид договора
        /// </summary>
		public string PawnType { get; set; } = "";
		

		/// <summary>
		/// Список заложенного имущества
		/// </summary>
		public List<LoanerPawnObjectSImpleInfo> PawnObjects { get; set; } = new List<LoanerPawnObjectSImpleInfo>();
	}

    /// <summary>
    /// Командный объект сообщения "LoanerPawnAgreement"
    /// </summary>
    public class LoanerPawnAgreementMsg : BasicMsg<LoanerPawnAgreement>
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public LoanerPawnAgreementMsg() => MsgType = nameof(LoanerPawnAgreement);

        /// <summary>
        /// Формат сообщения для записи в csv
        /// </summary>
        /// <returns>Формат сообщения для записи в csv</returns>
        public override string ToCsvFormat()
        {
            // MsgType comes from nameof(LoanerPawnAgreement), so it reads "LoanerPawnAgreement"
            // and follows a rename of the class.
            var res = MsgType + ";";
            if (MsgData != null)
            {
                res += "ID: " + MsgData.ID + ";";
                res += "Client: " + MsgData.Client + ";";
                res += "Loan: " + MsgData.Loan + ";";
                res += "Dept: " + MsgData.Dept + ";";
                res += "Num: " + MsgData.Num + ";";
                res += "Date: " + MsgData.Date + ";";
                res += "RegDate: " + MsgData.RegDate + ";";
                res += "BeginDate: " + MsgData.BeginDate + ";";
                res += "EndDate: " + MsgData.EndDate + ";";
                res += "SellingBeginDate: " + MsgData.SellingBeginDate + ";";
                res += "PawnType: " + MsgData.PawnType + ";";
                // Unlike the other messages, the item list is written as one JSON array, e.g.
                // [{"ID":"5","Amount":100.0}]. A null list prints the literal "пусто". The default
                // initializer makes an empty list print "[]".
                res += "PawnObjects: " + (MsgData.PawnObjects != null ? JsonConvert.SerializeObject(MsgData.PawnObjects) : "пусто") + ";";
            }
            return res;
        }
    }
}
