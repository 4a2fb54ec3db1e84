namespace DRADELIN.Services.StelsTps.Dto
{
    /// <summary>
    /// A vehicle as the Stels service gives it. Blocked and AllowBlockingControl come as text
    /// ("true"/"false"); StelsExtention turns them into the commands of the common format.
    /// </summary>
    public class Vehicle
    {
        public string Id { get; set; }

        public string GosNumber { get; set; }

        public string Blocked { get; set; }

        public string AllowBlockingControl { get; set; }
    }
}
