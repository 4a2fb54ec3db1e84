/*
 * Payee details of the division that issued a fine; ToShtrafovnetVehicleFineData copies all nine
 * fields into VehicleFineData's division name and Wire fields.
 */
namespace DRADELIN.Base.Services.VehicleFinesServices.Taksi._0nalog.Dto
{
    public class DivisionInfo
    {
        public string Name { get; set; }
        public string PaymentName { get; set; }
        public string INN { get; set; }
        public string KPP { get; set; }
        public string KBK { get; set; }
        public string Bank { get; set; }
        public string BIK { get; set; }
        public string AccountNumber { get; set; }
        public string OKTMO { get; set; }
    }
}
