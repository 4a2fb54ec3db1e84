using System;
using OBBELOR.Libs;

namespace DRADELIN.Common.CircleCheck
{
	/// <summary>
	/// One registry section of the periodic pledge check (owners, restrictions, wanted, accidents,
	/// pledge registry, bankruptcy registry, arbitration): what the last check found and how it
	/// changed.
	/// </summary>
	public class CircleCheckSection
	{
		public string Code { get; set; } = "";
		public string Title { get; set; } = "";

		/// <summary>
		/// Rows the registry returned at the last check.
		/// </summary>
		public long CountResults { get; set; }

		/// <summary>
		/// Rows dated after the contract date (the findings).
		/// </summary>
		public long OverDateResult { get; set; }

		/// <summary>
		/// OverDateResult before the last change.
		/// </summary>
		public long PrevOverCount { get; set; }

		/// <summary>
		/// How far OverDateResult moved at the last change.
		/// </summary>
		public long ChangedValue { get; set; }

		/// <summary>
		/// Day of the last change of OverDateResult.
		/// </summary>
		public DateTime ChangedDate { get; set; } = DateTime2.MinSystemDate;

		public DateTime LastCheckDate { get; set; } = DateTime2.MinSystemDate;

		/// <summary>
		/// Latest date among the counted rows.
		/// </summary>
		public DateTime LastActionDate { get; set; } = DateTime2.MinSystemDate;

		/// <summary>
		/// The stored check that holds the registry answer of the section.
		/// </summary>
		public long CheckId { get; set; }

		public CircleCheckSection()
		{
		}

		public CircleCheckSection(string code, string title)
		{
			Code = code;
			Title = title;
		}
	}
}
