/*
 * Decides when two values of the same kind count as equal while merging: one static predicate per
 * type compares the listed fields pairwise with ==, and Register hands each predicate to the
 * shared MergeEqualityFactory instance under its type. Register must run before the factory can
 * use these comparers. None of the predicates checks its arguments for null, so passing a null
 * item throws NullReferenceException.
 */
using System;
using DRADELIN.Base.Classes;

namespace DRADELIN.Base.MergeUtils
{
    public static class DefaultMergeEqualityComparers
    {
        /// <summary>
        /// Each call registers all five comparers with the MergeEqualityFactory singleton, one per
        /// type parameter.
        /// </summary>
        public static void Register()
        {
            MergeEqualityFactory.Instance.RegisterComparer<Fio>(FioComparer);
            MergeEqualityFactory.Instance.RegisterComparer<Address>(AddressComparer);
            MergeEqualityFactory.Instance.RegisterComparer<DriverLicence>(DriverLicenceComparer);
            MergeEqualityFactory.Instance.RegisterComparer<JobPlace>(JobPlaceComparer);

            MergeEqualityFactory.Instance.RegisterComparer<ContactPerson>(ContactPersonComparer);
        }

        /// <summary>
        /// Two names are equal only if the source text, the recognition result, every case form,
        /// all three name parts and the gender all match, so identical names with different
        /// declension forms count as different.
        /// </summary>
        public static bool FioComparer(Fio item1, Fio item2)
        {
            return item1.RecognitionResult == item2.RecognitionResult
                && item1.Source == item2.Source
                && item1.Result == item2.Result
                && item1.ResultGenitive == item2.ResultGenitive
                && item1.ResultDative == item2.ResultDative
                && item1.ResultAblative == item2.ResultAblative
                && item1.LastName == item2.LastName
                && item1.FirstName == item2.FirstName
                && item1.MiddleName == item2.MiddleName
                && item1.Gender == item2.Gender;
        }

        /// <summary>
        /// Compares the raw and normalized text, each administrative level, the flat details, the
        /// coordinates and the qc value; a single differing field makes the addresses unequal.
        /// </summary>
        public static bool AddressComparer(Address item1, Address item2)
        {
            return item1.region_kladr_id == item2.region_kladr_id
                && item1.source == item2.source
                && item1.result == item2.result
                && item1.postal_code == item2.postal_code
                && item1.country == item2.country
                && item1.region == item2.region
                && item1.region_type_full == item2.region_type_full
                && item1.area_type_full == item2.area_type_full
                && item1.area == item2.area
                && item1.city_area == item2.city_area
                && item1.city_district == item2.city_district
                && item1.city == item2.city
                && item1.settlement == item2.settlement
                && item1.street_type_full == item2.street_type_full
                && item1.street == item2.street
                && item1.house_type_full == item2.house_type_full
                && item1.house == item2.house
                && item1.block_type_full == item2.block_type_full
                && item1.block == item2.block
                && item1.flat_area == item2.flat_area
                && item1.flat_price == item2.flat_price
                && item1.flat_type_full == item2.flat_type_full
                && item1.flat == item2.flat
                && item1.geo_lat == item2.geo_lat
                && item1.geo_lon == item2.geo_lon
                && item1.qc == item2.qc;
        }

        /// <summary>
        /// Equal only when number, issue date, issuing organization and experience start date all
        /// match.
        /// </summary>
        public static bool DriverLicenceComparer(DriverLicence item1, DriverLicence item2)
        {
            return item1.Number == item2.Number
                && item1.Date == item2.Date
                && item1.Organization == item2.Organization
                && item1.ExperienceBeginDate == item2.ExperienceBeginDate;
        }

        /// <summary>
        /// Because &amp; binds tighter than &amp;&amp;, the address check and the phone, period,
        /// position and industry comparisons form one group that runs only after the company names
        /// match; inside that group every comparison is evaluated even when an earlier one is
        /// false.
        /// </summary>
        public static bool JobPlaceComparer(JobPlace item1, JobPlace item2)
        {
            // AddressComparer runs only when company names match, and then throws if either
            // company address is null.
            return item1.CompanyName == item2.CompanyName
                && AddressComparer(item1.CompanyAddress, item2.CompanyAddress)
                & item1.WorkingPhone == item2.WorkingPhone
                & item1.WorkingPeriodLength == item2.WorkingPeriodLength
                & item1.Position == item2.Position
                & item1.Industry == item2.Industry;
        }

        /// <summary>
        /// Only ClientCode and Type decide equality, so two contact persons with the same client
        /// code and type count as one during a merge.
        /// </summary>
        public static bool ContactPersonComparer(ContactPerson item1, ContactPerson item2)
        {
            return item1.ClientCode == item2.ClientCode
                && item1.Type == item2.Type;
        }
    }

}
