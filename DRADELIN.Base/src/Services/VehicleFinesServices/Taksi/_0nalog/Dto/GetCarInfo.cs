/*
 * Car record from the service; ToCommonCarInfo joins STSSeries and STSNumber into one STS string.
 */
namespace DRADELIN.Base.Services.VehicleFinesServices.Taksi._0nalog.Dto
{
    public class GetCarInfo
    {
        public string Number { get; set; }
        public string STSSeries { get; set; }
        public string STSNumber { get; set; }
        public bool Activity { get; set; }
        public string INN { get; set; }
    }
}
