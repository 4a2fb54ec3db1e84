/*
 * Holds one offense with its payment bill as read from JSON, with dates and times kept as the
 * strings received. The JsonIgnore properties parse those strings on every read through
 * SerializationUtils.ReadDateTimeOrWriteErrorLog, passing the property name and the expected
 * format. Because of JsonIgnore, they are never written back to JSON. Bill amounts are doubles,
 * while the id and the discount are longs.
 */
using System;
using OBBELOR.Libs;
using Newtonsoft.Json;
using DRADELIN.Base.Common.Utils.DateTimes;

namespace DRADELIN.Base.Services.VehicleFinesServices.Onlinegibdd.Dto
{
	public class OffenseInfo
	{
		private const string DateFormat = "yyyy-MM-dd";

		private const string TimeFormat = "HH:mm";

		/// <summary>
		/// Parsed from PayBillDate with the date-only format.
		/// </summary>
		[JsonIgnore]
		public DateTime? FineAccuringDateOriginalTz => SerializationUtils.ReadDateTimeOrWriteErrorLog(PayBillDate, "FineAccuringDateOriginalTz", new string[1] { "yyyy-MM-dd" });

		[JsonIgnore]
		public DateTime? ViolationDateTimeOriginalTz
		{
			get
			{
				// Date and time are parsed separately and joined as the date's midnight plus the
				// time's time of day, so an offense time of "14:30" adds 14 hours 30 minutes. A
				// null parse result is replaced by DateTime2.MinSystemDate, so this property never
				// returns null, even when both strings are missing.
				DateTime? offenseDate = SerializationUtils.ReadDateTimeOrWriteErrorLog(OffenseDate, "ViolationDateTimeOriginalTz", new string[1] { "yyyy-MM-dd" });
				DateTime? offenseTime = SerializationUtils.ReadDateTimeOrWriteErrorLog(OffenseTime, "ViolationDateTimeOriginalTz", new string[1] { "HH:mm" });
				return (offenseDate ?? DateTime2.MinSystemDate).Date + (offenseTime ?? DateTime2.MinSystemDate).TimeOfDay;
			}
		}

		/// <summary>
		/// Creation comes from ReportDate and update from CheckDate, and both are parsed with the
		/// date-only format.
		/// </summary>
		[JsonIgnore]
		public DateTime? ExternalCreationDateTimeOriginalTz => SerializationUtils.ReadDateTimeOrWriteErrorLog(ReportDate, "ExternalCreationDateTimeOriginalTz", new string[1] { "yyyy-MM-dd" });

		[JsonIgnore]
		public DateTime? ExternalUpdationDateTimeOriginalTz => SerializationUtils.ReadDateTimeOrWriteErrorLog(CheckDate, "ExternalUpdationDateTimeOriginalTz", new string[1] { "yyyy-MM-dd" });

		/// <summary>
		/// The discount deadline comes from GisDiscountUptodate and the penalty date from
		/// LastBillDate.
		/// </summary>
		[JsonIgnore]
		public DateTime? DiscountDateTimeOriginalTz => SerializationUtils.ReadDateTimeOrWriteErrorLog(GisDiscountUptodate, "DiscountDateTimeOriginalTz", new string[1] { "yyyy-MM-dd" });

		[JsonIgnore]
		public DateTime? PenaltyDateTimeOriginalTz => SerializationUtils.ReadDateTimeOrWriteErrorLog(LastBillDate, "PenaltyDateTimeOriginalTz", new string[1] { "yyyy-MM-dd" });

		[JsonProperty("gis_id")]
		public long GisId { get; set; }

		[JsonProperty("gis_status")]
		public string GisStatus { get; set; }

		[JsonProperty("bill_id")]
		public string BillId { get; set; }

		[JsonProperty("pay_bill_date")]
		public string PayBillDate { get; set; }

		[JsonProperty("last_bill_date")]
		public string LastBillDate { get; set; }

		[JsonProperty("pay_bill_amount")]
		public double PayBillAmount { get; set; }

		[JsonProperty("gis_podrazdelenie")]
		public string GisPodrazdelenie { get; set; }

		[JsonProperty("gis_schet")]
		public string GisSchet { get; set; }

		[JsonProperty("gis_send_to")]
		public string GisSendTo { get; set; }

		[JsonProperty("gis_inn")]
		public string GisInn { get; set; }

		[JsonProperty("gis_bank")]
		public string GisBank { get; set; }

		[JsonProperty("gis_bill_about")]
		public string GisBillAbout { get; set; }

		[JsonProperty("gis_bik")]
		public string GisBik { get; set; }

		[JsonProperty("gis_kpp")]
		public string GisKpp { get; set; }

		[JsonProperty("gis_kbk")]
		public string GisKbk { get; set; }

		[JsonProperty("gis_wireoktmo")]
		public string GisWireoktmo { get; set; }

		/// <summary>
		/// A whole number, unlike the double amounts; the discounted amount arrives as its own
		/// field rather than being computed here.
		/// </summary>
		[JsonProperty("gis_discount")]
		public long GisDiscount { get; set; }

		[JsonProperty("gis_discount_uptodate")]
		public string GisDiscountUptodate { get; set; }

		[JsonProperty("pay_bill_amount_with_discount")]
		public double PayBillAmountWithDiscount { get; set; }

		/// <summary>
		/// OffenseDate and OffenseTime feed ViolationDateTimeOriginalTz, so they must match the
		/// yyyy-MM-dd and HH:mm formats.
		/// </summary>
		[JsonProperty("offense_date")]
		public string OffenseDate { get; set; }

		[JsonProperty("offense_time")]
		public string OffenseTime { get; set; }

		[JsonProperty("offense_location")]
		public string OffenseLocation { get; set; }

		[JsonProperty("offense_article_number")]
		public string OffenseArticleNumber { get; set; }

		[JsonProperty("offense_article")]
		public string OffenseArticle { get; set; }

		[JsonProperty("report_date")]
		public string ReportDate { get; set; }

		[JsonProperty("check_date")]
		public string CheckDate { get; set; }
	}
}
