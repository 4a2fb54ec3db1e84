/*
 * Holds a contract's balance view: operation and total sums plus state fields, with -1, an empty
 * string and DateTime2.MinSystemDate as the unset values.
 */
namespace DRADELIN.Base.Dogovors
{
	using System;
	using OBBELOR.Libs;

	public class ContractBalanceInfo
	{
		public long ContractId { get; set; } = -1;

		public DateTime ContractDate { get; set; } = DateTime2.MinSystemDate;

		public string Title { get; set; } = "";

		public decimal OperationBalanceSum { get; set; }

		public decimal TotalBalanceSum { get; set; }

		public DogovorState ContractState { get; set; }

		public long ContractCustomState { get; set; } = -1;

		public string ContractStringState { get; set; } = "";

	}
}
