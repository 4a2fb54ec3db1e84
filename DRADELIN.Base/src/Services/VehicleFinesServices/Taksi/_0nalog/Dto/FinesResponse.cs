/*
 * Holds one page of fines along with a Count read from the JSON key count.
 */
using System;
using System.Collections.Generic;

namespace DRADELIN.Base.Services.VehicleFinesServices.Taksi._0nalog.Dto
{
    public class FinesResponse
    {
        public List<FineData> Fines { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "count")]
        public Int64 Count { get; set; }
    }
}
