/*
 * Two plain data holders with no behavior. AscortLog groups a primary contract, a contract, an
 * operation and a client with both contracts' original closing dates, an original sum and a
 * message. ContractStateLog holds a contract's state fields alongside Original-prefixed
 * counterparts. Dates default to DateTime2.MinSystemDate and strings to empty, so unset fields
 * read as those values instead of null.
 */
using System;
using OBBELOR.Libs;

namespace DRADELIN.Common.Services.Ascort
{
	public class AscortLog
	{
		public RennoLio.Dogovor.DogovorInfo PrimaryContract { get; set; }
		public RennoLio.Dogovor.DogovorInfo Contract { get; set; }
		public DRADELIN.Base.Operations.Operation Operation { get; set; }
		public DRADELIN.Base.Clients.ClientInfo Client { get; set; }
		public DateTime PrimaryContractOriginalClosedDate { get; set; } = DateTime2.MinSystemDate;
		public DateTime ContractOriginalClosedDate { get; set; } = DateTime2.MinSystemDate;
		public double OriginalSum { get; set; }
		/// <summary>
		/// Typed as object, so a message of any type can be stored.
		/// </summary>
		public object Msg { get; set; }
	}

	public class ContractStateLog
	{
		public long Id { get; set; }
		public string Number { get; set; } = "";
		public string Operation { get; set; } = "";
		public DateTime CreationDate { get; set; } = DateTime2.MinSystemDate;
		public int CountUsingDays { get; set; }
		public int CountDaysInOverdue { get; set; }
		public bool ExtendPrepayment { get; set; }
		public double BodySum { get; set; }
		public double PercentSum { get; set; }
		public DateTime ExtendDate { get; set; } = DateTime2.MinSystemDate;
		public string ExtendNumber { get; set; } = "";
		public DateTime ExtendFrom { get; set; } = DateTime2.MinSystemDate;
		public DateTime ExtendTo { get; set; } = DateTime2.MinSystemDate;
		public DateTime PercentPayDate { get; set; } = DateTime2.MinSystemDate;
		/// <summary>
		/// The Original fields mirror the state fields above, except that Id, Number, Operation,
		/// CreationDate and BodySum have no Original counterpart.
		/// </summary>
		public int OriginalCountUsingDays { get; set; }
		public int OriginalCountDaysInOverdue { get; set; }
		public bool OriginalExtendPrepayment { get; set; }
		public double OriginalPercentSum { get; set; }
		public DateTime OriginalExtendDate { get; set; } = DateTime2.MinSystemDate;
		public string OriginalExtendNumber { get; set; } = "";
		public DateTime OriginalExtendFrom { get; set; } = DateTime2.MinSystemDate;
		public DateTime OriginalExtendTo { get; set; } = DateTime2.MinSystemDate;
		public DateTime OriginalPercentPayDate { get; set; } = DateTime2.MinSystemDate;
	}
}
