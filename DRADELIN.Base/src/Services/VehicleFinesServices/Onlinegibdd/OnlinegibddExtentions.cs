/*
 * Converts records from the onlinegibdd responses into the shared fine and car records used by the
 * fines services. ToShtrafovnetVehicleFineData maps one offense, taking the plate and certificate
 * number from its caller, who reads them from the vehicle entry that holds the offense. The two
 * car mappers build the same CarCommonInfo from the two vehicle response shapes. Each method
 * builds a new object from its arguments and keeps no state.
 */
using System;
using OBBELOR.Libs;
using DRADELIN.Base.Services.VehicleFinesServices.Common;
using DRADELIN.Base.Services.VehicleFinesServices.Onlinegibdd.Dto;
using DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto;

namespace DRADELIN.Base.Services.VehicleFinesServices.Onlinegibdd
{
    public static class OnlinegibddExtentions
    {
        /// <summary>
        /// Only the exact status "payed" counts as paid; any other value, null included, gives
        /// IsPaid false and "nopaid". BillId fills the unique id, the bill id and the external id.
        /// A discount is flagged only when GisDiscount is above zero, while DiscountSize is copied
        /// as is. An empty article text falls back to the article number. The picture list always
        /// starts empty, and the document is always the certificate.
        /// </summary>
        public static VehicleFineData ToShtrafovnetVehicleFineData(this OffenseInfo instance, string gosNumber, string stsNumber)
        {
            // Missing dates become DateTime2.MinSystemDate rather than null, so every date string
            // field is always filled in its fixed format.
            var result = new VehicleFineData
            {
                Sts = stsNumber,
                GosNumber = gosNumber,
                UniqueFineId = instance.BillId,
                BillId = instance.BillId,
                FineAccuringDateString = (instance.FineAccuringDateOriginalTz ?? DateTime2.MinSystemDate).ToString("yyyy-MM-dd"),
                ViolationDateTimeString = (instance.ViolationDateTimeOriginalTz ?? DateTime2.MinSystemDate).ToString("yyyy-MM-dd HH:mm:ss"),
                FineAmount = Convert.ToInt64(instance.PayBillAmount),
                IsPaid = instance.GisStatus == "payed",
                IsDiscount = instance.GisDiscount > 0,
                DiscountDateTimeString = (instance.DiscountDateTimeOriginalTz ?? DateTime2.MinSystemDate).ToString("yyyy-MM-dd HH:mm:ss"),
                PenaltyDateTimeString = (instance.PenaltyDateTimeOriginalTz ?? DateTime2.MinSystemDate).ToString("yyyy-MM-dd HH:mm:ss"),
                DiscountSize = instance.GisDiscount,
                KoapCode = instance.OffenseArticleNumber,
                KoapText = !string.IsNullOrEmpty(instance.OffenseArticle) ? instance.OffenseArticle : instance.OffenseArticleNumber,
                LocationDescription = instance.OffenseLocation,
                DivisionName = instance.GisPodrazdelenie,
                WireInn = instance.GisInn,
                WireKpp = instance.GisKpp,
                WireBankAccount = instance.GisSchet,
                WireBankBik = instance.GisBik,
                WireKbk = instance.GisKbk,
                WireBankName = instance.GisBank,
                WireOktmo = instance.GisWireoktmo,
                WireUsername = instance.GisSendTo,
                ExternalUpdationDateTimeString = (instance.ExternalUpdationDateTimeOriginalTz ?? DateTime2.MinSystemDate).ToString("yyyy-MM-dd HH:mm:ss"),
                ExternalCreationDateTimeString = (instance.ExternalCreationDateTimeOriginalTz ?? DateTime2.MinSystemDate).ToString("yyyy-MM-dd HH:mm:ss"),
                PaidStatusString = instance.GisStatus == "payed" ? "paid" : "nopaid",
                ExternalIdString = instance.BillId,
                Pictures = new System.Collections.Generic.List<Picture>(),
                DocumentType = "sts",
                DocumentNumber = stsNumber
            };
            return result;
        }

        /// <summary>
        /// The registration number is the upper-cased plate plus the region, e.g. "a123bc" and "77"
        /// give "A123BC77". A null AutoNumber throws.
        /// </summary>
        public static CarCommonInfo ToCommonCarInfo(this Dto.Auto instance)
        {
            // Every mapped vehicle is marked active. ExternalId holds the service's own vehicle
            // id, which MoveToArchive later sends as the id to delete. Only the plate is
            // upper-cased, not the region; a null region adds nothing to the number.
            return new CarCommonInfo
            {
                RegNumber = instance.AutoNumber.ToUpper() + instance.AutoRegion,
                StsNumber = instance.AutoCdi,
                IsActive = true,
                ExternalId = instance.AutoId
            };
        }

        /// <summary>
        /// Same mapping as ToCommonCarInfo, for the AutoV3 response shape.
        /// </summary>
        public static CarCommonInfo ToCommonCarInfoV3(this AutoV3 instance)
        {
            // A null AutoNumber throws here as well.
            return new CarCommonInfo
            {
                RegNumber = instance.AutoNumber.ToUpper() + instance.AutoRegion,
                StsNumber = instance.AutoCdi,
                IsActive = true,
                ExternalId = instance.AutoId
            };
        }
    }
}
