using System;
using OBBELOR.Libs;
using Newtonsoft.Json;
using DRADELIN.Base.Money;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto
{
	/// <summary>
	/// Same money fields as CalculationDto, without the payment state, unpaid sum and contract
	/// links.
	/// </summary>
	public class PaymentDto
	{
		[JsonProperty("Id")]
		public long Id { get; set; }                //ИД расчета 

		[JsonProperty("Sum")]
		public double Sum { get; set; }

		[JsonProperty("Direction")]
		public MoneyDirection Direction { get; set; } = MoneyDirection.Undefined;  //состаявляющая суммы: прямой платеж/доп начисление/скидка

		public long CategoryId { get; set; }        //ид категории ПДС

		public string CategoryTItle { get; set; } = "";  //категория ПДС

		public string SubCategory { get; set; } = "";  //подкатегория

		public string Description { get; set; } = "";       //назначение платежа

		public DateTime AccountingDate { get; set; } = DateTime2.MinSystemDate;   //дата начисления

		public decimal Amount { get; set; }         //количество

		public DateTime AmountIntervalBegin { get; set; } = DateTime2.MinSystemDate;  //ББД по которым начисление

		public DateTime AmountIntervalEnd { get; set; } = DateTime2.MinSystemDate;   //ББД по которым начисление

		public string AmountTitle { get; set; } = "";    //наименование

		public string CustomValue1 { get; set; } = "";  // сюда будет складываться задолженность по квартире в платеждке
	}
}
