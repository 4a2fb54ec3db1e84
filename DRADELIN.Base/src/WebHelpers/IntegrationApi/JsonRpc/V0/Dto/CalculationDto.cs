using System;
using OBBELOR.Libs;
using Newtonsoft.Json;
using DRADELIN.Base.Money;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto
{
	/// <summary>
	/// One charge line of a client or contract. The Newtonsoft defaults turn unattributed members
	/// into JSON keys under their own names.
	/// </summary>
	public class CalculationDto
	{
		[JsonProperty("Id")]
		public long Id { get; set; }                //ИД расчета 

		[JsonProperty("Sum")]
		public double Sum { get; set; }

		[JsonProperty("Direction")]
		public MoneyDirection Direction { get; set; } = MoneyDirection.Undefined;  //состаявляющая суммы: прямой платеж/доп начисление/скидка
		
		public long CategoryId { get; set; }        //ид категории ПДС

		/// <summary>
		/// The spelling CategoryTItle is the JSON key, since no JsonProperty renames it; correcting
		/// the name changes the wire format.
		/// </summary>
		public string CategoryTItle { get; set; } = "";  //категория ПДС

		public string SubCategory { get; set; } = "";  //подкатегория

		public string Description { get; set; }  = "";       //назначение платежа

		/// <summary>
		/// MinSystemDate marks a date that has not been set; the three date fields start with it,
		/// not with DateTime.MinValue.
		/// </summary>
		public DateTime AccountingDate { get; set; }  = DateTime2.MinSystemDate;   //дата начисления

		public decimal Amount { get; set; }         //количество

		public DateTime AmountIntervalBegin { get; set; }  = DateTime2.MinSystemDate;  //ББД по которым начисление

		public DateTime AmountIntervalEnd { get; set; } = DateTime2.MinSystemDate;   //ББД по которым начисление

		public string AmountTitle { get; set; } = "";    //наименование

		public PaymentResultStates PaymentResultState { get; set; } = PaymentResultStates.NotPayd;  //состояние расчета после операции: полностью оплачен/частично оплачен/не оплачен
		/// <summary>
		/// Sum is a double while Amount is a decimal, so the money values here can carry binary
		/// rounding.
		/// </summary>
		public double ToPaymentSum { get; set; } = 0;  // не оплачено
		/// <summary>
		/// Zero means the charge is tied to no contract.
		/// </summary>
		public long ContractId { get; set; } = 0;   //без документа 0
		public string ContractNumber { get; set; } = "";  //ид договора (служебная инфа)
		public long LinkedObjectId { get; set; } = 0;   // с какого источника тянул
		public string LinkedObjectName { get; set; } = "";
		public string CustomValue1 { get; set; } = "";  // сюда будет складываться задолженность по квартире в платеждке
	}
}
