/*
 * Plain data holder for a view identifier string and a flag.
 */
namespace DRADELIN.Base.Users
{
    public class FavoriteModule
    {
        public string FullViewId { get; set; } = "";
        public bool HasTableWidget { get; set; }
    }
}
