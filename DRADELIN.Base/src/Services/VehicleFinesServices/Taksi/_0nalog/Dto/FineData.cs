/*
 * Holds a fine as received in JSON, where every date arrives as a string. Each OriginalTz property
 * parses one of those strings on every read with ReadDateTimeOrWriteErrorLog, and JsonIgnore keeps
 * these computed values out of serialization. ToShtrafovnetVehicleFineData reads these parsed
 * views together with the raw fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using DRADELIN.Base.Common.Utils.DateTimes;
using DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto;

namespace DRADELIN.Base.Services.VehicleFinesServices.Taksi._0nalog.Dto
{
    public class FineData
    {
        /// <summary>
        /// Every parsed date property uses this single pattern, so each source string must match it
        /// to parse.
        /// </summary>
        private const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss";



        [Newtonsoft.Json.JsonIgnore]
        public DateTime? FineAccuringDateOriginalTz => Date.ReadDateTimeOrWriteErrorLog(nameof(FineAccuringDateOriginalTz), DateTimeFormat);
        /// <summary>
        /// Joins the calendar day of OffenseDate with the time of day of OffenseTime; for example,
        /// a day D at midnight plus an OffenseTime of 14:30:00 gives D 14:30:00. Because both parts
        /// pass through GetValueOrMin, the result is never null even when a string fails to parse.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public DateTime? ViolationDateTimeOriginalTz =>
            OffenseDate.ReadDateTimeOrWriteErrorLog(nameof(ViolationDateTimeOriginalTz), DateTimeFormat).GetValueOrMin()
                .Date + OffenseTime.ReadDateTimeOrWriteErrorLog(nameof(ViolationDateTimeOriginalTz), DateTimeFormat).GetValueOrMin().TimeOfDay;
        [Newtonsoft.Json.JsonIgnore]
        public DateTime? ExternalCreationDateTimeOriginalTz => LoadDate.ReadDateTimeOrWriteErrorLog(nameof(ExternalCreationDateTimeOriginalTz), DateTimeFormat);
        [Newtonsoft.Json.JsonIgnore]
        public DateTime? ExternalUpdationDateTimeOriginalTz => Update.ReadDateTimeOrWriteErrorLog(nameof(ExternalUpdationDateTimeOriginalTz), DateTimeFormat);
        [Newtonsoft.Json.JsonIgnore]
        public DateTime? DiscountDateTimeOriginalTz => DiscountDate.ReadDateTimeOrWriteErrorLog(nameof(DiscountDateTimeOriginalTz), DateTimeFormat);

        public string Number { get; set; }
        /// <summary>
        /// Source string for FineAccuringDateOriginalTz.
        /// </summary>
        public string Date { get; set; }
        public string OffenseDate { get; set; }
        public string OffenseTime { get; set; }

        /// <summary>
        /// Сумма штрафа (could be null)
        /// </summary>
        public Int64? Sum { get; set; }
        /// <summary>
        /// Matters only when Paid is false: any value above zero makes the fine count as partly
        /// paid.
        /// </summary>
        public double PartPayment { get; set; }
        public bool Paid { get; set; }
        public bool PaidByCompany { get; set; }
        public string Article { get; set; }
        public bool PossibleDiscount { get; set; }
        public int? PercentDiscount { get; set; }
        public string OffenseAddress { get; set; }
        public string Department { get; set; }
        public DivisionInfo Division { get; set; }
        public string Update { get; set; }
        public string LoadDate { get; set; }
        public string Status { get; set; }
        public string DiscountDate { get; set; }
        public CarData Car { get; set; }
        /// <summary>
        /// Must be above zero for OffensePhotosURL to be turned into pictures.
        /// </summary>
        public int NumberOfPhotos { get; set; }
        public List<string> OffensePhotosURL { get; set; }

        /// <summary>
        /// The attribute maps this property to a JSON key with a different name.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("YandexСсылкаНаДиск")]
        public string PdfUrl { get; set; }
        public DriverData Driver { get; set; }
        /// <summary>
        /// Chooses the document: true uses Driver's license, false uses the car's STS.
        /// </summary>
        public bool OnDriver { get; set; }
    }
}
