using System.Xml.Serialization;

namespace DRADELIN.Services.Nbki.DataModel.SimpleModel.ModelsQBCH
{
    // The quick credit-history check (QBCH): its request, as the core builds it, with the members
    // that are filled. Core sends it as UTF-8 XML; the element names are the members' names.

    [XmlRoot("Request", Namespace = "", IsNullable = false)]
    public class Request
    {
        /// <summary>
        /// Picks the service's relative path; it is not part of the document.
        /// </summary>
        [XmlIgnore]
        public RequestType RequestType { get; set; }

        public string RequestDate { get; set; }

        public Company Company { get; set; }

        public RequestInner RequestBody { get; set; }
    }

    public class RequestInner
    {
        public Company Source { get; set; }

        public Client Client { get; set; }

        public Consent Consent { get; set; }

        public PointOfConsent Point { get; set; }

        public Sum Sum { get; set; }
    }

    public class Company
    {
        public CompanyInfo CompanyInfo { get; set; }
    }

    public class CompanyInfo
    {
        public string TypeCode { get; set; }

        public string RegistrationCode { get; set; }

        public string INN { get; set; }

        public string OGRN { get; set; }

        public string FullName { get; set; }

        public string ShortName { get; set; }
    }

    public class Client
    {
        public FIO FIO { get; set; }

        public string BirthDate { get; set; }

        public Document Document { get; set; }

        public INN Inn { get; set; }
    }

    public class FIO
    {
        public string LastName { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }
    }

    public class Document
    {
        public int DocType { get; set; }

        public string Series { get; set; }

        public string Number { get; set; }

        public string DateIssued { get; set; }

        public int Citizenship { get; set; }
    }

    public class INN
    {
        public string Value { get; set; }
    }

    public class Consent
    {
        public string Date { get; set; }

        public Company Company { get; set; }

        public PointOfConsent Point { get; set; }

        public Dogovor Contract { get; set; }
    }

    public class PointOfConsent
    {
        public string PointCode { get; set; }
    }

    /// <summary>
    /// The contract the consent was given under.
    /// </summary>
    public class Dogovor
    {
        public string Date { get; set; }
    }

    public class Sum
    {
        public decimal Value { get; set; }
    }
}
