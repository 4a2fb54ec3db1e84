/*
 * Plain classes that XmlSerializer maps to and from the bureau's XML. Each public property becomes
 * a child element unless it is marked as an attribute, as text or as ignored. Optional dates and
 * amounts use the serializer's Specified pairing: a bool property named after the value decides
 * whether the value is written, and it is set when the value was read. An array with an element
 * name repeats that element directly inside its parent, with no wrapper.
 */
namespace DRADELIN.Services.Nbki
{
    using System;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    // Parts of the bureau's request and reply (CreditReportRequest, CreditReport, Account), with
    // the members that the request builder (Service) and the reply translator (ResultTranslator)
    // use. Element names are the members' own names, unqualified, as in the neighbouring parts.
    // They stand in this namespace so that Service, which also imports the simple model's Person,
    // Address, Inquiry ..., builds the bureau's ones.

    public class Person
    {
        /// <summary>
        /// An unqualified form writes these elements with no namespace of their own, even when the
        /// enclosing element sits in one.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string name1 { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string first { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string paternal { get; set; }
        /// <summary>
        /// The date DataType writes only the calendar date, so any time of day in the DateTime is
        /// dropped when writing.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "date")] public DateTime birthDt { get; set; }
        /// <summary>
        /// While this is false, birthDt is left out of the XML. On reading it turns true only if
        /// the element was present, so false means there was no birth date, not a real date.
        /// </summary>
        [XmlIgnore] public bool birthDtSpecified { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string placeOfBirth { get; set; }
    }

    public class Id
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string idType { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string idTypeText { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string seriesNumber { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string idNum { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string issueAuthority { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "date")] public DateTime issueDate { get; set; }
        /// <summary>
        /// issueDate and fileSinceDt each have their own flag, so either one can be sent without
        /// the other.
        /// </summary>
        [XmlIgnore] public bool issueDateSpecified { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string divCode { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string OKSM { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "date")] public DateTime fileSinceDt { get; set; }
        [XmlIgnore] public bool fileSinceDtSpecified { get; set; }
    }

    public class Address
    {
        /// <summary>
        /// All address parts are strings, including postal and houseNumber, so leading zeros and
        /// letters in them survive the round trip.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string addressType { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string addressTypeText { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string postal { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string countryCodeText { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string prov { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string provText { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string district { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string city { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string street { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string streetType { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string streetTypeText { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string houseNumber { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string block { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string building { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string apartment { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string OKATO { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string OKSM { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "date")] public DateTime fileSinceDt { get; set; }
        [XmlIgnore] public bool fileSinceDtSpecified { get; set; }
    }

    public class Business
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string businessName { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string OKSM { get; set; }
    }

    public class RegnumReq
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string regNumCode { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string regNum { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string taxpayerCode { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string taxpayerNum { get; set; }
    }

    public class Consent
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "date")] public DateTime consentDate { get; set; }
        /// <summary>
        /// consentDate is written only while this flag is true, in the same way as the dates in
        /// Person.
        /// </summary>
        [XmlIgnore] public bool consentDateSpecified { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string consentPeriod { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string consentPurpose { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string otherConsentPurpose { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string reportUser { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string liability { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string reportUserRegNum { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string reportUserTaxID { get; set; }
        /// <summary>
        /// A null member is simply left out, so one Consent can carry a person, a business or both,
        /// with any mix of ids, address and registration numbers.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public Person PersonReq { get; set; }
        /// <summary>
        /// Each Id is written as its own IdReq element straight inside Consent. A null array writes
        /// none, and on reading every IdReq found is collected.
        /// </summary>
        [XmlElement("IdReq", Form = XmlSchemaForm.Unqualified)] public Id[] IdReq { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public Business BusinessReq { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public Address AddressReq { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public RegnumReq RegnumReq { get; set; }
    }

    public class Inquiry
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string inqPurpose { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string inqPurposeText { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string otherInqPurpose { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string inquiryPeriod { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string inqAmount { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string currencyCode { get; set; }
        /// <summary>
        /// inquiryDt has no Specified partner, so it is always written. An unset value goes out as
        /// the date of the default DateTime.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "date")] public DateTime inquiryDt { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public Consent ConsentReq { get; set; }
    }

    public class Requestor
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string MemberCode { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string UserID { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string Password { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string OrgUnit { get; set; }
    }

    public class Reference
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string product { get; set; }
    }

    /// <summary>
    /// The version of the request format, with the format it is mapped to as an attribute.
    /// </summary>
    public class VersionRequest
    {
        [XmlAttribute] public string MappedFormat { get; set; }
        /// <summary>
        /// XmlText makes Value the element's text content, so the element carries only the
        /// MappedFormat attribute and the version string, with no child elements.
        /// </summary>
        [XmlText] public string Value { get; set; }
    }

    /// <summary>
    /// An amount in one currency, as the reply's calculations list them.
    /// </summary>
    public class CurrencyCode
    {
        /// <summary>
        /// Both parts are attributes, so each amount is one element carrying Code and Value.
        /// Amounts in several currencies appear as repeated elements.
        /// </summary>
        [XmlAttribute] public string Code { get; set; }
        [XmlAttribute] public decimal Value { get; set; }
        /// <summary>
        /// Value is a decimal, so a missing attribute would read as 0. ValueSpecified tells a real
        /// zero apart from an absent amount.
        /// </summary>
        [XmlIgnore] public bool ValueSpecified { get; set; }
    }

    /// <summary>
    /// The bureau's own totals over the report (the calc part of CreditReport).
    /// </summary>
    public class Calculations
    {
        /// <summary>
        /// Counts stay as the strings the reply carries, so nothing here parses them, and an absent
        /// count reads as null.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string totalAccts { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string negativeRating { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string totalActiveBalanceAccounts { get; set; }
        /// <summary>
        /// Each total is an array with one CurrencyCode per currency, written as repeated elements
        /// named after the total, with no wrapper.
        /// </summary>
        [XmlElement("totalHighCredit", Form = XmlSchemaForm.Unqualified)] public CurrencyCode[] totalHighCredit { get; set; }
        [XmlElement("totalScheduledPaymnts", Form = XmlSchemaForm.Unqualified)] public CurrencyCode[] totalScheduledPaymnts { get; set; }
        [XmlElement("totalCurrentBalance", Form = XmlSchemaForm.Unqualified)] public CurrencyCode[] totalCurrentBalance { get; set; }
        [XmlElement("totalOutstandingBalance", Form = XmlSchemaForm.Unqualified)] public CurrencyCode[] totalOutstandingBalance { get; set; }
        [XmlElement("totalPastDueBalance", Form = XmlSchemaForm.Unqualified)] public CurrencyCode[] totalPastDueBalance { get; set; }
        /// <summary>
        /// Read each optional date only when its Specified flag is true, because an absent date
        /// otherwise reads as the default DateTime.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "date")] public DateTime oldest { get; set; }
        [XmlIgnore] public bool oldestSpecified { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "date")] public DateTime mostRecentAcc { get; set; }
        [XmlIgnore] public bool mostRecentAccSpecified { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string totalInquiries { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string recentInquiries { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string collectionsInquiries { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string mostRecentInqText { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string totalIPRecords { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "date")] public DateTime oldestLoanAppDt { get; set; }
        [XmlIgnore] public bool oldestLoanAppDtSpecified { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "date")] public DateTime mostRecentLoanAppDt { get; set; }
        [XmlIgnore] public bool mostRecentLoanAppDtSpecified { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string totalRejectedIPRecords { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string totalApprovedIPRecords { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string totalDefaultFlagIPRecords { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string totalBankruptcies { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "date")] public DateTime mostRecentBankruptcy { get; set; }
        [XmlIgnore] public bool mostRecentBankruptcySpecified { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string totalClosedBankruptcies { get; set; }
        /// <summary>
        /// This field has no date DataType, so it carries a full date and time, unlike the
        /// date-only fields above.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public DateTime reportIssueDateTime { get; set; }
        [XmlIgnore] public bool reportIssueDateTimeSpecified { get; set; }
    }

    // Parts that the reply and the request carry and that nothing here reads.
    public class Phone { }
    /// <summary>
    /// Having no members, these types are written as empty elements. When read, any content inside
    /// them is skipped by the serializer, so a reply that contains them still deserializes.
    /// </summary>
    public class Employment { }
    public class Collection { }
    public class LegalItem { }
    public class OfficialInformation { }
    public class BusinessBankruptcy { }
    public class ConsumerBankruptcy { }
    public class ClosedForCause { }
    public class ReturnedItem { }
    public class ConsumerStatement { }
    public class Classification { }
    public class OwnInquiry { }
    public class OwnAccount { }
    public class OwnIPRecord { }
    public class addOns { }
    public class AccountGroupReply { }
    public class AlertMessage { }
    public class Broker { }
    public class History { }
}
