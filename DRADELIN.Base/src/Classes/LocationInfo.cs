/*
 * Plain data holder for a location: subject and region codes with their names, RegionTz and City.
 * The codes may be null.
 */
namespace DRADELIN.Base.Classes
{
    public class LocationInfo
    {
        public int? SubjectCode { get; set; }
        public string SubjectName { get; set; }
        public int? RegionCode { get; set; }
        public string RegionName { get; set; }
        public int? RegionTz { get; set; }
        public string City { get; set; }
    }
}
