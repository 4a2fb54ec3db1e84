/*
 * Lists car numbers together with a last-renewal date string for a CKAD query.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.Services.VehicleFinesServices.Taksi._0nalog.Dto
{
    public class CkadRequest
    {
        public List<string> NumCars { get; set; }
        public string LastRenewalDate { get; set; }
    }
}
