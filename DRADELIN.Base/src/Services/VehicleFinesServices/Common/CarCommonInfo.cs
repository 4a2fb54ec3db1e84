/*
 * Plain data holder for a car's RegNumber, StsNumber, IsActive flag and ExternalId, with no
 * behavior.
 */
namespace DRADELIN.Base.Services.VehicleFinesServices.Common
{
    public class CarCommonInfo
    {
        public string RegNumber { get; set; }

        public string StsNumber { get; set; }

        public bool IsActive { get; set; }

        public string ExternalId { get; set; }
    }
}
