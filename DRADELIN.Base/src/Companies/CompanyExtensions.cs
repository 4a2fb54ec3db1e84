/*
 * Converts a Company into the lighter CompanySimpleDTO, using the company's ToString() result as
 * its display name.
 */
namespace DRADELIN.Base.Companies
{
    public static class CompanyExtensions
    {
        public static CompanySimpleDTO ToSimpleDTO(this Company company) =>
            new CompanySimpleDTO()
            {
                ID = company.ItemID,
                DisplayName = company.ToString(),
                HideInFilters = company.HideInFilters
            };
    }
}
