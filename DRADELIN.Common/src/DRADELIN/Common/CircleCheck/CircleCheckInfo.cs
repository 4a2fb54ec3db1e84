using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace DRADELIN.Common.CircleCheck
{
	/// <summary>
	/// Result of the periodic pledge check of a contract, stored on the contract as JSON: one
	/// section per registry and the stop-registration flag.
	/// </summary>
	public class CircleCheckInfo
	{
		public CircleCheckSection AutoOwnersSection { get; set; } = new CircleCheckSection("autoOwners", "История владения");
		public CircleCheckSection RestrictionSection { get; set; } = new CircleCheckSection("restrictions", "Ограничения");
		public CircleCheckSection DtpSection { get; set; } = new CircleCheckSection("autoDTP", "ДТП");
		public CircleCheckSection WantedSection { get; set; } = new CircleCheckSection("wanted", "Розыск");
		public CircleCheckSection ReestrZalogovSection { get; set; } = new CircleCheckSection("reestrZalogov", "Реестр залогов");
		public CircleCheckSection FedResursSection { get; set; } = new CircleCheckSection("fedResurs", "Федресурс");
		public CircleCheckSection ArbitrSection { get; set; } = new CircleCheckSection("arbitr", "Арбитраж");

		/// <summary>
		/// The owners history shows the vehicle taken off the register (no open ownership period).
		/// </summary>
		public bool RegStopFlag { get; set; }

		/// <summary>
		/// All sections present, in a fixed order.
		/// </summary>
		[JsonIgnore]
		public List<CircleCheckSection> Sections
		{
			get
			{
				return new[] { AutoOwnersSection, RestrictionSection, DtpSection, WantedSection, ReestrZalogovSection, FedResursSection, ArbitrSection }
					.Where(x => x != null).ToList();
			}
		}

		/// <summary>
		/// Sections with findings, plus one for the stop-registration flag.
		/// </summary>
		[JsonIgnore]
		public long WarningLevel
		{
			get { return Sections.Count(x => x.OverDateResult > 0) + (RegStopFlag ? 1 : 0); }
		}

		/// <summary>
		/// The last change of each section: a copy whose findings are the rows added at the
		/// section's last change (none where the count did not grow).
		/// </summary>
		public CircleCheckInfo GetDelta()
		{
			return new CircleCheckInfo
			{
				AutoOwnersSection = GetSectionDelta(AutoOwnersSection),
				RestrictionSection = GetSectionDelta(RestrictionSection),
				DtpSection = GetSectionDelta(DtpSection),
				WantedSection = GetSectionDelta(WantedSection),
				ReestrZalogovSection = GetSectionDelta(ReestrZalogovSection),
				FedResursSection = GetSectionDelta(FedResursSection),
				ArbitrSection = GetSectionDelta(ArbitrSection),
				RegStopFlag = RegStopFlag
			};
		}

		private static CircleCheckSection GetSectionDelta(CircleCheckSection section)
		{
			if (section == null)
				return null;

			return new CircleCheckSection(section.Code, section.Title)
			{
				CountResults = section.CountResults,
				OverDateResult = section.ChangedValue > 0 ? section.ChangedValue : 0,
				PrevOverCount = section.PrevOverCount,
				ChangedValue = section.ChangedValue,
				ChangedDate = section.ChangedDate,
				LastCheckDate = section.LastCheckDate,
				LastActionDate = section.LastActionDate,
				CheckId = section.CheckId
			};
		}
	}
}
