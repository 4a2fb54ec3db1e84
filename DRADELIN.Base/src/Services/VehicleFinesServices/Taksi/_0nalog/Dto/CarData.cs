/*
 * Holds a car's number and STS as nested inside a fine record.
 */
namespace DRADELIN.Base.Services.VehicleFinesServices.Taksi._0nalog.Dto
{
    public class CarData
    {
        public string CarNumber { get; set; }
        public string CarSTS { get; set; }
    }
}
