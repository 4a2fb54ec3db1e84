/*
 * Carries the input for adding a payment operation. ContractId, CalculationOperationId, ClientId
 * and PaymentSourceCode default to -1, which AddPaymentOperation treats as not given. PaymentDate
 * defaults to MinSystemDate, and the list and context properties start as null.
 */
namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V500.Requests
{
	public class AddPaymentOperationRequest
	{
		public long UserId { get; set; } = -1;
		public string UserName { get; set; } = "";
		public long PaymentSourceCode { get; set; } = -1;
		public double FactPaymentSum { get; set; }
		public string Comment { get; set; } = "";
		public long FilialId { get; set; } = -1;
		public long CompanyId { get; set; } = -1;
		public long ContractId { get; set; } = -1;
		public long CalculationOperationId { get; set; } = -1;
		public long ClientId { get; set; } = -1;
		public System.DateTime PaymentDate { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;
		public long ExternalPaymentId { get; set; } = -1;
		/// <summary>
		/// PaymentCalculations and PenyByCalculations are passed straight to the payment processor.
		/// </summary>
		public System.Collections.Generic.List<long> PaymentCalculations { get; set; }
		public Common.BaseObjects.BaseObjectProxy PaymentContext { get; set; }
		public System.Collections.Generic.List<Money.InnerSumInfo> InnerSums { get; set; }
		//Пени по начислениям
		public System.Collections.Generic.List<Money.Peny.CalculatedPeny> PenyByCalculations { get; set; }
	}
}
