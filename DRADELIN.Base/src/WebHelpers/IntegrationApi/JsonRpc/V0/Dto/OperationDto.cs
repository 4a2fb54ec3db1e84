using System;
using System.Collections.Generic;
using OBBELOR.Libs;
using Newtonsoft.Json;
using DRADELIN.Base.Money;
using DRADELIN.Base.Operations;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto
{
	/// <summary>
	/// One money operation with the charges and payments it touched. Both lists stay null until
	/// filled, so callers must allow for a missing or null key.
	/// </summary>
	public class OperationDto
	{
		[JsonProperty("Sum")]
		public double Sum { get; set; }

		[JsonProperty("Direction")]
		public MoneyDirection Direction { get; set; } = MoneyDirection.Undefined;  //состаявляющая суммы: прямой платеж/доп начисление/скидка

		public decimal Amount { get; set; }         //количество

		[JsonProperty("OperationId")]
		public string OperationId { get; set; } = "";

		/// <summary>
		/// Unset is the value until the operation type is known.
		/// </summary>
		[JsonProperty("OperationType")]
		public OperationTypes OperationType { get; set; } = OperationTypes.None;

		[JsonProperty("OperationTypeTitle")]
		public string OperationTypeTitle { get; set; } = "";

		public string Description { get; set; } = "";       //назначение платежа

		public DateTime AccountingDate { get; set; } = DateTime2.MinSystemDate;   //дата начисления

		public DateTime AmountIntervalBegin { get; set; } = DateTime2.MinSystemDate;  //ББД по которым начисление

		public DateTime AmountIntervalEnd { get; set; } = DateTime2.MinSystemDate;   //ББД по которым начисление

		public string AmountTitle { get; set; } = "";    //наименование

		public PaymentResultStates PaymentResultState { get; set; } = PaymentResultStates.NotPayd;  //состояние расчета после операции: полностью оплачен/частично оплачен/не оплачен
		public double ToPaymentSum { get; set; } = 0;  // не оплачено, попадает в расчеты

		[JsonProperty("Calculations")]
		public List<CalculationDto> Calculations { get; set; } = null;

		[JsonProperty("Payments")]
		public List<PaymentDto> Payments { get; set; } = null;

	}
}
