using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto
{
    /// <summary>
    /// A fine in the common form every fines service converts its replies to. Dates travel as
    /// strings ("yyyy-MM-dd HH:mm:ss", the accrual date "yyyy-MM-dd"); the DateTime properties read
    /// them back, null when a string is missing or unreadable.
    /// </summary>
    public class VehicleFineData
    {
        public FineType FineType { get; set; } = FineType.Fine;

        /// <summary> Номер УИН </summary>
        public string UniqueFineId { get; set; } = "";

        public string ExternalIdString { get; set; } = "";

        public long? ExternalVehicleId { get; set; }

        public string BillId { get; set; } = "";

        public string Sts { get; set; } = "";

        public string GosNumber { get; set; } = "";

        /// <summary> "sts" or "vu" </summary>
        public string DocumentType { get; set; } = "";

        public string DocumentNumber { get; set; } = "";

        public long? FineAmount { get; set; }

        public bool IsPaid { get; set; }

        /// <summary> "paid", "partpaid" or "nopaid" </summary>
        public string PaidStatusString { get; set; } = "";

        public bool? IsDiscount { get; set; }

        /// <summary> Discount in percent </summary>
        public double? DiscountSize { get; set; }

        public bool? IsExpired { get; set; }

        public string KoapCode { get; set; } = "";

        public string KoapText { get; set; } = "";

        public string LocationDescription { get; set; } = "";

        public string DivisionName { get; set; } = "";

        public string WireInn { get; set; } = "";

        public string WireKpp { get; set; } = "";

        public string WireBankAccount { get; set; } = "";

        public string WireBankBik { get; set; } = "";

        public string WireKbk { get; set; } = "";

        public string WireBankName { get; set; } = "";

        public string WireOktmo { get; set; } = "";

        public string WireUsername { get; set; } = "";

        public string FineAccuringDateString { get; set; } = "";

        public string ViolationDateTimeString { get; set; } = "";

        public string DiscountDateTimeString { get; set; } = "";

        public string PenaltyDateTimeString { get; set; } = "";

        public string ExternalCreationDateTimeString { get; set; } = "";

        public string ExternalUpdationDateTimeString { get; set; } = "";

        public bool HasPictures { get; set; }

        /// <summary> 1 when a picture was loaded, 0 otherwise </summary>
        public int PicturesLoadingState { get; set; }

        public List<Picture> Pictures { get; set; } = new List<Picture>();

        /// <summary>
        /// The id fines are matched by: the external id, or the UIN when there is none.
        /// </summary>
        [JsonIgnore]
        public string CommonExteranlId => !string.IsNullOrEmpty(ExternalIdString) ? ExternalIdString : UniqueFineId;

        [JsonIgnore]
        public DateTime? FineAccuringDate => ParseDate(FineAccuringDateString);

        [JsonIgnore]
        public DateTime? ViolationDateTime => ParseDate(ViolationDateTimeString);

        [JsonIgnore]
        public DateTime? DiscountDateTime => ParseDate(DiscountDateTimeString);

        [JsonIgnore]
        public DateTime? PenaltyDateTime => ParseDate(PenaltyDateTimeString);

        [JsonIgnore]
        public DateTime? ExternalCreationDateTime => ParseDate(ExternalCreationDateTimeString);

        [JsonIgnore]
        public DateTime? ExternalUpdationDateTime => ParseDate(ExternalUpdationDateTimeString);

        private static readonly string[] DateFormats = { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd" };

        private static DateTime? ParseDate(string value)
        {
            return DateTime.TryParseExact(value ?? "", DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result)
                ? result
                : (DateTime?)null;
        }
    }

    /// <summary> A photo of the violation </summary>
    public class Picture
    {
        public string Url { get; set; } = "";
    }
}
