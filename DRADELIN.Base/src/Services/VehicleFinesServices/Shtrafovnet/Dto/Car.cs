namespace DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto
{
    /// <summary>
    /// Т.С. из списка Т.С. shtrafovnet: идентификатор, госномер, номер СТС и статус
    /// </summary>
    public class Car
    {
        public long Id { get; set; }

        public string Reg { get; set; }

        public string Cert { get; set; }

        public CarStatus Status { get; set; }
    }
}
