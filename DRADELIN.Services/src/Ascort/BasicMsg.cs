/*
 * Defines message envelopes that pair a message type with a typed payload and can turn themselves
 * into one semicolon-separated text line. BasicMsg<T> keeps the payload in MsgData, and its
 * default ToCsvFormat returns an empty string. Each subclass sets MsgType in its constructor and
 * overrides ToCsvFormat to print the type and then chosen payload fields as "Label: value;" pairs.
 * ClientPersonalObject and FullEarlyPaymentObject are payload types carried by these messages.
 */
namespace DRADELIN.Services.Ascort
{
    /// <summary>
    /// T is limited to reference types, so MsgData can be null, and each override in this file
    /// checks it before reading any field.
    /// </summary>
    public class BasicMsg<T> : MsgWithId where T : class
    {
        public virtual string ToCsvFormat()
        {
            return "";
        }

        public T MsgData { get; set; }
    }

    public class ClientPersonalObject : ClientBaseObject
    {
        public string LastName { get; set; } = "";

        public string FirstName { get; set; } = "";

        public string Patronymic { get; set; } = "";

        /// <summary>
        /// A new object reports Sex as "Male" until it is set.
        /// </summary>
        public string Sex { get; set; } = "Male";

        public string LoadDate { get; set; } = "";

        public string BirthDate { get; set; } = "";

        public string BirthPlace { get; set; } = "";

        public string TelephoneNumber { get; set; } = "";

        public string RegirstrationAddress { get; set; } = "";

        public string ResidentialAddress { get; set; } = "";

        public string CitizenCountryCode { get; set; } = "";

        public string IdDocSeries { get; set; } = "";

        public string IdDocNumber { get; set; } = "";

        public string IdDocIssueDate { get; set; } = "";

        public string IdDocIssueDepartment { get; set; } = "";

        public string IdDocIssueDepartmentCode { get; set; } = "";

        /// <summary>
        /// This is the only string in the class without an initializer, so it stays null when not
        /// set, while the other strings start empty.
        /// </summary>
        public string IdDocType { get; set; }

        public bool IndividualBusinessman { get; set; }
    }

    public class ClientWtIdDocMsg : BasicMsg<ClientPersonalObject>
    {
        public ClientWtIdDocMsg()
        {
            this.MsgType = "ClientWtIdDoc";
        }

        public override string ToCsvFormat()
        {
            // Example: with ID "42" and CitizenCountryCode "RU" the result is "ClientWtIdDoc;ID:
            // 42;CitizenCountryCode: RU;". With no MsgData, only "ClientWtIdDoc;" is returned.
            string csv = this.MsgType + ";";

            if (MsgData != null)
            {
                csv += "ID: " + MsgData.ID + ";";
                csv += "CitizenCountryCode: " + MsgData.CitizenCountryCode + ";";
            }

            return csv;
        }
    }

    public class FullEarlyPaymentMsg : BasicMsg<FullEarlyPaymentObject>
    {
        public FullEarlyPaymentMsg()
        {
            this.MsgType = "fullEarlyPayment";
        }

        public override string ToCsvFormat()
        {
            // Apart from MsgType, this matches FullPaymentMsg: both print the same ten payload
            // fields in the same order, each followed by a semicolon.
            string csv = this.MsgType + ";";

            if (MsgData != null)
            {
                csv += "ID: " + MsgData.ID + ";";
                csv += "Dept: " + MsgData.Dept + ";";
                csv += "Date: " + MsgData.Date + ";";
                csv += "Client: " + MsgData.Client + ";";
                csv += "Loan: " + MsgData.Loan + ";";
                csv += "Accrual: " + MsgData.Accrual + ";";
                csv += "Amount: " + MsgData.Amount + ";";
                csv += "paymentForm: " + MsgData.paymentForm + ";";
                csv += "Currency: " + MsgData.Currency + ";";
                csv += "PayDate: " + MsgData.PayDate + ";";
            }
            return csv;
        }
    }

    public class FullPaymentMsg : BasicMsg<FullPaymentObject>
    {
        public FullPaymentMsg()
        {
            this.MsgType = "FullPayment";
        }

        public override string ToCsvFormat()
        {
            string csv = this.MsgType + ";";

            if (MsgData != null)
            {
                csv += "ID: " + MsgData.ID + ";";
                csv += "Dept: " + MsgData.Dept + ";";
                csv += "Date: " + MsgData.Date + ";";
                csv += "Client: " + MsgData.Client + ";";
                csv += "Loan: " + MsgData.Loan + ";";
                csv += "Accrual: " + MsgData.Accrual + ";";
                csv += "Amount: " + MsgData.Amount + ";";
                csv += "paymentForm: " + MsgData.paymentForm + ";";
                csv += "Currency: " + MsgData.Currency + ";";
                csv += "PayDate: " + MsgData.PayDate + ";";
            }
            return csv;
        }
    }

    /// <summary>
    /// Adds no members to PaymentObject; it gives FullEarlyPaymentMsg a payload type parameter of
    /// its own.
    /// </summary>
    public class FullEarlyPaymentObject : PaymentObject
    {
    }
}
