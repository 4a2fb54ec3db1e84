using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DRADELIN.Services.Nbki.DataModel.SimpleModel.ModelsQBCH
{
    // The reply of the quick check: the client, the payments of its obligations and the
    // restrictions on it, with the members the translator reads.

    [XmlRoot("Response", Namespace = "", IsNullable = false)]
    public class Response
    {
        public ResponseInfo Info { get; set; }
    }

    public class ResponseInfo
    {
        public Client Client { get; set; }

        public ResponseData ResponseData { get; set; }
    }

    public class ResponseData
    {
        public Responsibilities Responsibilities { get; set; }

        public Restrictions Restrictions { get; set; }
    }

    public class Responsibilities
    {
        public ResponsibilitiesData Data { get; set; }
    }

    public class ResponsibilitiesData
    {
        [XmlArrayItem("Payment")]
        public List<Payment> Payments { get; set; }
    }

    public class Payment
    {
        public string ContractId { get; set; }

        public PaymentInner PaymentInner { get; set; }
    }

    public class PaymentInner
    {
        public string Currency { get; set; }

        public DateTime DatePayment { get; set; }

        public double Value { get; set; }
    }

    public class Restrictions
    {
        [XmlArrayItem("Restriction")]
        public List<Restriction> Data { get; set; }
    }

    public class Restriction
    {
        public DateTime ApplicationDate { get; set; }

        public string ApplicationTime { get; set; }

        public DateTime DateStart { get; set; }

        public string Value { get; set; }
    }
}

namespace DRADELIN.Services.Nbki.DataModel.SimpleModel.ModelsQBCH.Old
{
    /// <summary>
    /// The earlier layout of the reply: client and response data at the top, no restrictions.
    /// </summary>
    [XmlRoot("Response", Namespace = "", IsNullable = false)]
    public class Response
    {
        public Client Client { get; set; }

        public ResponseData ResponseData { get; set; }
    }

    public class ResponseData
    {
        public Responsibilities Responsibilities { get; set; }
    }
}
