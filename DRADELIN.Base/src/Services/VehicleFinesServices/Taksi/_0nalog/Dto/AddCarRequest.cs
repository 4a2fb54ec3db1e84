/*
 * Carries the fields sent to register a car: plate number, STS series and number, company INN and
 * model.
 */
namespace DRADELIN.Base.Services.VehicleFinesServices.Taksi._0nalog.Dto
{
    public class AddCarRequest
    {
        public string Number { get; set; }
        public string STSSeries { get; set; }
        public string STSNumber { get; set; }
        public string CompanyINN { get; set; }
        public string Model { get; set; }
    }
}
