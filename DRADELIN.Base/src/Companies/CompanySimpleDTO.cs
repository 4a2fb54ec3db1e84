/*
 * A lighter view of a company; ID starts at -1 until it is set.
 */
namespace DRADELIN.Base.Companies
{
    public class CompanySimpleDTO
    {
        public long ID { get; set; } = -1;
        public string DisplayName { get; set; } = "";
        public bool HideInFilters { get; set; }
    }
}
