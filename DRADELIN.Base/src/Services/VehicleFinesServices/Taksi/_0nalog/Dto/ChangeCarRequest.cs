/*
 * Carries a car's plate, its STS series and number, and an activity flag for a change request.
 */
namespace DRADELIN.Base.Services.VehicleFinesServices.Taksi._0nalog.Dto
{
    public class ChangeCarRequest
    {
        public string Number { get; set; }
        public string STSSeries { get; set; }
        public string STSNumber { get; set; }
        public bool Activity { get; set; }
    }
}
