/*
 * Maps this service's records onto the types shared across fine providers: a FineData becomes a
 * VehicleFineData and a GetCarInfo becomes a CarCommonInfo. Dates come from FineData's parsed
 * OriginalTz views and are written back out as strings. Because each passes through GetValueOrMin
 * first, a date that fails to parse is still formatted rather than left null.
 */
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Common.Utils.DateTimes;
using DRADELIN.Base.Services.VehicleFinesServices.Common;
using DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto;
using DRADELIN.Base.Services.VehicleFinesServices.Taksi._0nalog.Dto;

namespace DRADELIN.Base.Services.VehicleFinesServices.Taksi._0nalog
{
    public static class TaksiExtentions
    {
        /// <summary>
        /// Needs non-null Car and Division, since both are dereferenced directly. The accrual date
        /// keeps only the day, while every other date keeps seconds.
        /// </summary>
        public static VehicleFineData ToShtrafovnetVehicleFineData(this FineData instance)
        {
            List<Picture> pics = new List<Picture>();
            // Photos are copied only when the count is positive and the URL list is present;
            // otherwise Pictures is an empty list rather than null.
            if (instance.NumberOfPhotos > 0 && instance.OffensePhotosURL != null)
                foreach (string url in instance.OffensePhotosURL)
                    pics.Add(new Picture() { Url = url });
            // Number serves as both UniqueFineId and ExternalIdString, and KoapCode stays empty
            // while the article text goes into KoapText. A paid fine is always "paid"; otherwise a
            // PartPayment of 150 gives "partpaid" and 0 gives "nopaid". When OnDriver is false the
            // document is "sts" with the car's STS; when true it is "vu" with the driver license,
            // or an empty string if there is none.
            return new VehicleFineData
            {
                Sts = instance.Car.CarSTS,
                GosNumber = instance.Car.CarNumber,
                FineAccuringDateString = instance.FineAccuringDateOriginalTz.GetValueOrMin().ToString("yyyy-MM-dd"),
                UniqueFineId = instance.Number,
                ViolationDateTimeString = instance.ViolationDateTimeOriginalTz.GetValueOrMin().ToString("yyyy-MM-dd HH:mm:ss"),
                FineAmount = instance.Sum,
                IsPaid = instance.Paid,
                IsDiscount = instance.PossibleDiscount,
                DiscountDateTimeString = instance.DiscountDateTimeOriginalTz.GetValueOrMin().ToString("yyyy-MM-dd HH:mm:ss"),
                DiscountSize = instance.PercentDiscount,
                KoapCode = "",
                KoapText = instance.Article,
                LocationDescription = instance.OffenseAddress,
                DivisionName = instance.Division.Name,
                WireInn = instance.Division.INN,
                WireKpp = instance.Division.KPP,
                WireBankAccount = instance.Division.AccountNumber,
                WireBankBik = instance.Division.BIK,
                WireKbk = instance.Division.KBK,
                WireBankName = instance.Division.Bank,
                WireOktmo = instance.Division.OKTMO,
                WireUsername = instance.Division.PaymentName,
                ExternalUpdationDateTimeString = instance.ExternalUpdationDateTimeOriginalTz.GetValueOrMin().ToString("yyyy-MM-dd HH:mm:ss"),
                ExternalCreationDateTimeString = instance.ExternalCreationDateTimeOriginalTz.GetValueOrMin().ToString("yyyy-MM-dd HH:mm:ss"),
                PaidStatusString = instance.Paid ? "paid" : instance.PartPayment > 0 ? "partpaid" : "nopaid",
                ExternalIdString = instance.Number,
                Pictures = pics,
                DocumentType = !instance.OnDriver ? "sts" : "vu",
                DocumentNumber = (instance.OnDriver ? (instance.Driver?.DriverLicense ?? string.Empty) : (instance.Car?.CarSTS ?? string.Empty)),
            };
        }

        public static CarCommonInfo ToCommonCarInfo(this GetCarInfo instance)
        {
            // String concatenation turns a null part into an empty one, so series "12AB" and a
            // null number give "12AB"; ExternalId is left empty.
            return new CarCommonInfo()
            {
                RegNumber = instance.Number,
                StsNumber = instance.STSSeries + instance.STSNumber,
                IsActive = instance.Activity,
                ExternalId = "",
            };
        }
    }
}
