/*
 * Asks for one page of fines via Offset and Limit, with company INN, last renewal date and
 * photo-loading flags.
 */
using System;

namespace DRADELIN.Base.Services.VehicleFinesServices.Taksi._0nalog.Dto
{
    public class FinesRequest
    {
        public Int64 Offset { get; set; }
        public Int64 Limit { get; set; }
        public string LastRenewalDate { get; set; }
        public string CompanyINN { get; set; }
        public bool LoadPhotosURL { get; set; }
        public bool LoadPhotos { get; set; }
    }
}
