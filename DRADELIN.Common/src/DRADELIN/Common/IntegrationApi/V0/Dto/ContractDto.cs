using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using OBBELOR.Libs;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto;

#pragma warning disable CS1591, CS1573, CS0612, CS0618

namespace DRADELIN.Common.IntegrationApi.V0.Dto
{
	/// <summary>
	/// Contract data sent to outside systems. Most fields map one-to-one from a DogovorInfo in
	/// ContractHelpers.ToDto; the numeric defaults of -1 apply only when a DTO is built some other
	/// way.
	/// </summary>
	public class ContractDto
	{
		#region Свойства
		/// <summary>
		/// Serialized names match the property names, so renaming a property does not change the
		/// JSON contract.
		/// </summary>
		[JsonProperty("ContractId")]
		public long ContractId { get; set; }
		/// <summary>
		/// Дата подписания
		/// </summary>
		[JsonProperty("CreationDate")]
		public DateTime? CreationDate { get; set; }
		/// <summary>
		/// Дата платежа
		/// </summary>
		[JsonProperty("PaymentDate")]
		public DateTime? PaymentDate { get; set; } = DateTime2.MinSystemDate;
		/// <summary>
		/// Filled from the opening manager's FIO, so it becomes null when that manager is absent,
		/// despite the empty-string default.
		/// </summary>
		[JsonProperty("CreateContractManagerName")]
		public string CreateContractManagerName { get; set; } = "";
		[JsonProperty("FilialTitle")]
		public string FilialTitle { get; set; } = "";
		[JsonProperty("StringNumber")]
		public string StringNumber { get; set; } = "";
		/// <summary>
		/// -1 marks "not set"; real ids come from the filial of the source contract.
		/// </summary>
		[JsonProperty("FilialId")]
		public long FilialId { get; set; } = -1;
		/// <summary>
		/// Компания
		/// </summary>
		[JsonProperty("CompanyId")]
		public long CompanyId { get; set; } = -1;
		/// <summary>
		/// Внутренний код контракта
		/// </summary>
		[JsonProperty("InternalCode")]
		public string InternalCode { get; set; } = "";
		/// <summary>
		/// Внешний код
		/// </summary>
		[JsonProperty("ExternalCode")]
		public string ExternalCode { get; set; } = "";
		/// <summary>
		/// Код пакета
		/// </summary>
		[JsonProperty("PackTitle")]
		public string PackTitle { get; set; } = "";
		/// <summary>
		/// Дата закрытия
		/// </summary>
		[JsonProperty("ClosedDate")]
		public DateTime? ClosedDate { get; set; } = DateTime2.MinSystemDate;
		/// <summary>
		/// Количество дней до платежа
		/// </summary>
		[JsonProperty("DaysToPayment")]
		public long DaysToPayment { get; set; }
		/// <summary>
		/// Тариф
		/// </summary>
		[JsonProperty("TarifTitle")]
		public string TarifTitle { get; set; } = "";
		/// <summary>
		/// Первоначальная сумма контракта
		/// </summary>
		[JsonProperty("OriginalContractSum")]
		public decimal OriginalContractSum { get; set; }
		/// <summary>
		/// Первоначальная сумма процентов контракта
		/// </summary>
		[JsonProperty("OriginalPercentSum")]
		public decimal OriginalPercentSum { get; set; }
		/// <summary>
		/// Остаток основного долга по графику
		/// </summary>
		[JsonProperty("BalanceBaseSum")]
		public decimal BalanceBaseSum { get; set; }
		/// <summary>
		/// Остаток долга по графику
		/// </summary>
		[JsonProperty("TotalBalanceSum")]
		public decimal TotalBalanceSum { get; set; }
		/// <summary>
		/// Остаток долга по период действия операции
		/// </summary>
		[JsonProperty("OperationBalanceSum")]
		public decimal OperationBalanceSum { get; set; }
		#region Движения
		/// <summary>
		/// Movement sums copied from the matching "St" fields of the source contract.
		/// </summary>
		[JsonProperty("CurrentCalculationsDebitSum")]
		public decimal CurrentCalculationsDebitSum { get; set; }
		[JsonProperty("DebitTotalSum")]
		public decimal DebitTotalSum { get; set; }
		[JsonProperty("DebitBaseSum")]
		public decimal DebitBaseSum { get; set; }
		[JsonProperty("DebitPercentSum")]
		public decimal DebitPercentSum { get; set; }
		[JsonProperty("DebitAdditionalServicesSum")]
		public decimal DebitAdditionalServicesSum { get; set; }
		[JsonProperty("DebitPenySum")]
		public decimal DebitPenySum { get; set; }
		[JsonProperty("PaydBaseSum")]
		public decimal PaydBaseSum { get; set; }
		[JsonProperty("PaydPercentSum")]
		public decimal PaydPercentSum { get; set; }
		[JsonProperty("PaydPenySum")]
		public decimal PaydPenySum { get; set; }
		[JsonProperty("PaydFineSum")]
		public decimal PaydFineSum { get; set; }
		[JsonProperty("PaydAddServicesSum")]
		public decimal PaydAddServicesSum { get; set; }
		[JsonProperty("PaydTotalSum")]
		public decimal PaydTotalSum { get; set; }
		#endregion
		#region Вспомогательная информация
		/// <summary>
		/// Numeric value of the source contract's State enum; the text form travels in StateString.
		/// </summary>
		[JsonProperty("State")]
		public int State { get; set; }
		/// <summary>
		/// The same graph object used to compute CurrentPayments, so both describe one schedule.
		/// </summary>
		[JsonProperty("PaymentGraph")]
		public PaymentGraphInfo PaymentGraph { get; set; }
		#endregion
		/// <summary>
		/// Null when the contract has no current payment graph; otherwise one entry per payment due
		/// as of today's date.
		/// </summary>
		[JsonProperty("CurrentPayments")]
		public List<KassaPaymentInfoDto> CurrentPayments { get; set; }
		/// <summary>
		/// Сумма всех операций "К оплате"
		/// </summary>
		public decimal CurrentToPaymentTotalSumSt { get; set; }
		/// <summary>
		/// Сумма осн. долга всех операций "К оплате"
		/// </summary>
		public decimal CurrentToPaymentBaseSumSt { get; set; }
		/// <summary>
		/// Сумма процентов всех операций "К оплате"
		/// </summary>
		public decimal CurrentToPaymentPercentSumSt { get; set; }
		/// <summary>
		/// Сумма пени процентов всех операций "К оплате"
		/// </summary>
		public decimal CurrentToPaymentPenySumSt { get; set; }
		/// <summary>
		/// Сумма доп услуг всех операций "К оплате"
		/// </summary>
		public decimal CurrentToPaymentAdditionalServicesSumSt { get; set; }
		/// <summary>
		/// Never set by ContractHelpers.ToDto, so it stays null there; only ClientId is filled.
		/// </summary>
		[JsonProperty("Client")]
		public ClientDto Client { get; set; }
		/// <summary>
		/// Идентификатор клиента
		/// </summary>
		[JsonProperty("ClientId")]
		public long ClientId { get; set; } = -1;
		#region Дополнительные поля
		/// <summary>
		/// Field order differs from the numbering, but JSON names are explicit, so order does not
		/// matter on the wire.
		/// </summary>
		[JsonProperty("CollateralField2")]
		public string CollateralField2 { get; set; } = "";
		[JsonProperty("CollateralField1")]
		public string CollateralField1 { get; set; } = "";
		[JsonProperty("CollateralField3")]
		public string CollateralField3 { get; set; } = "";
		[JsonProperty("StateString")]
		public string StateString { get; set; } = "";
		#endregion
		#endregion
		/// <summary>
		/// Информация по контракту
		/// </summary>
		public ContractDto()
		{ }
	}
}
