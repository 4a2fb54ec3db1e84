/*
 * Read-only aggregate figures taken from a credit history: account counts, keyed monetary totals,
 * the first and last dates, inquiry and request counts, and bankruptcy data.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Services.Nbki.DataModel.SimpleModel.Out.Base;

namespace DRADELIN.Services.Nbki.DataModel.SimpleModel.Out
{
	public interface IAggregationData
	{
		/// <summary>
		/// The counts are nullable, so a missing figure (null) can be told apart from a real zero.
		/// </summary>
		int? AccountsTotal { get; }
		int? AccountsNegative { get; }
		int? AccountsOpened { get; }

		/// <summary>
		/// Each total is a dictionary of decimal amounts under string keys, so it holds several
		/// separate amounts rather than a single sum.
		/// </summary>
		Dictionary<string, decimal> TotalLimits { get; }
		Dictionary<string, decimal> TotalPayment { get; }
		Dictionary<string, decimal> TotalBalance { get; }
		Dictionary<string, decimal> TotalLoan { get; }
		Dictionary<string, decimal> TotalLoanFailed { get; }

		/// <summary>
		/// The dates are nullable as well, so having no accounts can show up as null.
		/// </summary>
		DateTime? FirstAccountOpened { get; }
		DateTime? LastAccountOpened { get; }

		int? AllInquiries { get; }
		int? AllInquiriesLastMonth { get; }
		int? AllInquiriesLastTwoYears { get; }
		string LastInquiryPerioud { get; }

		int? RequestsCount { get; }
		DateTime? FirstRequestDate { get; }
		DateTime? LastRequestDate { get; }
		int? RequestsRejectedCount { get; }
		int? RequestsSuccededCount { get; }
		int? RequestsDefaultedCount { get; }

		int? BamkruptcyCount { get; }
		DateTime? LastBamkruptcyDate { get; }
		int? FinishedForLastFiveYears { get; }
	}
}
