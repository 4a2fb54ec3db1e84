namespace DRADELIN.Services.Nbki.DataModel
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class CreditReportRequest {

        private Account[] accountReqField;

        private Address[] addressReqField;

        private Employment employmentReqField;

        private Id[] idReqField;

        private Inquiry inquiryReqField;

        private Person personReqField;

        private Business businessReqField;

        private Classification[] classificationReqField;

        private Phone[] phoneReqField;

        private AlertMessage[] alertReqField;

        private Requestor requestorReqField;

        private Reference refReqField;

        private Broker brokerReqField;

        private System.DateTime requestDateTimeField;

        private bool requestDateTimeFieldSpecified;

        private string iOTypeField;

        private string outputFormatField;

        private string passwordField;

        private string langField;

        private VersionRequest versionField;

        private RegnumReq regnumReqField;

        [XmlElementAttribute("AccountReq", Form = XmlSchemaForm.Unqualified)]
        public Account[] AccountReq {
            get {
                return this.accountReqField;
            }
            set {
                this.accountReqField = value;
            }
        }

        [XmlElementAttribute("AddressReq", Form = XmlSchemaForm.Unqualified)]
        public Address[] AddressReq {
            get {
                return this.addressReqField;
            }
            set {
                this.addressReqField = value;
            }
        }

        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)]
        public Employment EmploymentReq {
            get {
                return this.employmentReqField;
            }
            set {
                this.employmentReqField = value;
            }
        }

        [XmlElementAttribute("IdReq", Form = XmlSchemaForm.Unqualified)]
        public Id[] IdReq {
            get {
                return this.idReqField;
            }
            set {
                this.idReqField = value;
            }
        }

        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)]
        public Inquiry InquiryReq {
            get {
                return this.inquiryReqField;
            }
            set {
                this.inquiryReqField = value;
            }
        }

        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)]
        public Person PersonReq {
            get {
                return this.personReqField;
            }
            set {
                this.personReqField = value;
            }
        }

        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)]
        public Business BusinessReq {
            get {
                return this.businessReqField;
            }
            set {
                this.businessReqField = value;
            }
        }

        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)]
        public RegnumReq RegnumReq {
            get {
                return this.regnumReqField;
            }
            set {
                this.regnumReqField = value;
            }
        }

        [XmlElementAttribute("ClassificationReq", Form = XmlSchemaForm.Unqualified)]
        public Classification[] ClassificationReq {
            get {
                return this.classificationReqField;
            }
            set {
                this.classificationReqField = value;
            }
        }

        [XmlElementAttribute("PhoneReq", Form = XmlSchemaForm.Unqualified)]
        public Phone[] PhoneReq {
            get {
                return this.phoneReqField;
            }
            set {
                this.phoneReqField = value;
            }
        }

        [XmlElementAttribute("alertReq", Form = XmlSchemaForm.Unqualified)]
        public AlertMessage[] alertReq {
            get {
                return this.alertReqField;
            }
            set {
                this.alertReqField = value;
            }
        }

        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)]
        public Requestor RequestorReq {
            get {
                return this.requestorReqField;
            }
            set {
                this.requestorReqField = value;
            }
        }

        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)]
        public Reference RefReq {
            get {
                return this.refReqField;
            }
            set {
                this.refReqField = value;
            }
        }

        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)]
        public Broker BrokerReq {
            get {
                return this.brokerReqField;
            }
            set {
                this.brokerReqField = value;
            }
        }

        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime requestDateTime {
            get {
                return this.requestDateTimeField;
            }
            set {
                this.requestDateTimeField = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool requestDateTimeSpecified {
            get {
                return this.requestDateTimeFieldSpecified;
            }
            set {
                this.requestDateTimeFieldSpecified = value;
            }
        }

        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)]
        public string IOType {
            get {
                return this.iOTypeField;
            }
            set {
                this.iOTypeField = value;
            }
        }

        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)]
        public string OutputFormat {
            get {
                return this.outputFormatField;
            }
            set {
                this.outputFormatField = value;
            }
        }

        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)]
        public string Password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }

        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)]
        public string lang {
            get {
                return this.langField;
            }
            set {
                this.langField = value;
            }
        }

        [XmlElementAttribute("version", Form = XmlSchemaForm.Unqualified)]
        public VersionRequest version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }
}
