namespace DRADELIN.Base.Services.VehicleFinesServices.Taksi._0nalog.Dto
{
    /// <summary>
    /// Driver a fine is tied to (when OnDriver is set): the driver's licence.
    /// </summary>
    public class DriverData
    {
        public string DriverLicense { get; set; }
    }
}
