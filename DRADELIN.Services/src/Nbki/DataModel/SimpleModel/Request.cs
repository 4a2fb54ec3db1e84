/*
 * Bundles everything one request carries: requester credentials, inquiry, consent, person data
 * with passport and two addresses, and business data with its numbers and codes. Every part is a
 * reference that stays null until set.
 */
using Newtonsoft.Json;

namespace DRADELIN.Services.Nbki.DataModel.SimpleModel
{
    public class Request
    {
        public Inquiry Inquiry { get; set; }
        public RequestType RequestType { get; set; }
        public NbkiUser Requestor { get; set; }
        public Consent Consent { get; set; }
        public Person Person { get; set; }
        public Passport Passport { get; set; }
        public Address RegistryAddress { get; set; }
        public Address ActualAddress { get; set; }
        /// <summary>
        /// Only a flag: nothing here clears the person or business parts or requires them to match
        /// it.
        /// </summary>
        public bool IsBusiness { get; set; }
        public Business Business { get; set; }
        public BusinessTin Tin { get; set; }
        public BusinessOgrn Ogrn { get; set; }
        public string CompanyOkato { get; set; }
        public string CompanyOksm { get; set; }
    }
}
