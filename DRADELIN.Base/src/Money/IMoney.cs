/*
 * Contract for a money movement, with id, date, direction, amounts, category, client, transfer
 * type and partner sum.
 */
using System;
using DRADELIN.Base.Dogovors;

namespace DRADELIN.Base.Money
{
	/// <summary>
	/// Денежное движение
	/// </summary>
	public interface IMoney  
	{
		long Id { get; }
		DateTime AccountingDate { get; set; }
		MoneyDirection Direction { get; set; }
		/// <summary>
		/// Sum and DirectionSum are read-only and typed double, while Amount is a settable decimal.
		/// </summary>
		double Sum { get; }
		double DirectionSum { get; }
		string MoneyDescription { get; set; }
		long CategoryId { get; set; }
		string CategoryTitle { get; set; }
		string SubCategory { get; set; }
		decimal Amount { get; set; }
		string AmountTitle { get; set; }
		/// <summary>
		/// Both ends of the interval are non-nullable DateTime values, so an unset end reads as
		/// DateTime.MinValue.
		/// </summary>
		DateTime AmountIntervalBegin { get; set; }
		DateTime AmountIntervalEnd { get; set; }
		long MoneyClientId { get; set; }
		MoneyTransferTypes TransferMoneyType { get; set; }
		double CalculatedPartnerSum { get; set; }
	}
}
