namespace DRADELIN.Services.Nbki.DataModel {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Banking {
        
        private string fidField;
        
        private long serialNumField;
        
        private bool serialNumFieldSpecified;
        
        private string acctNumField;
        
        private string srcCountryCodeField;
        
        private string srcCountryCodeTextField;
        
        private string memberCodeField;
        
        private string memberTypeTextField;
        
        private string memberNameTextField;
        
        private string memberContactTextField;
        
        private System.DateTime fileSinceDtField;
        
        private bool fileSinceDtFieldSpecified;
        
        private string bkTypeField;
        
        private string bkTypeTextField;
        
        private string bkStatusField;
        
        private string bkStatusTextField;
        
        private string bkBalanceField;
        
        private string bkOverdraftField;
        
        private string narrativeCodeField;
        
        private string narrativeCodeTextField;
        
        private string ownerIndicField;
        
        private string ownerIndicTextField;
        
        private string currencyCodeField;
        
        private System.DateTime openedDtField;
        
        private bool openedDtFieldSpecified;
        
        private System.DateTime closedDtField;
        
        private bool closedDtFieldSpecified;
        
        private System.DateTime reportingDtField;
        
        private bool reportingDtFieldSpecified;
        
        private System.DateTime lastUpdatedDtField;
        
        private bool lastUpdatedDtFieldSpecified;
        
        private string freezeFlagField;
        
        private string suppressFlagField;
        
        private System.DateTime suppressStrDtField;
        
        private bool suppressStrDtFieldSpecified;
        
        private System.DateTime suppressEndDtField;
        
        private bool suppressEndDtFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="integer")]
        public string fid {
            get {
                return this.fidField;
            }
            set {
                this.fidField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public long serialNum {
            get {
                return this.serialNumField;
            }
            set {
                this.serialNumField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool serialNumSpecified {
            get {
                return this.serialNumFieldSpecified;
            }
            set {
                this.serialNumFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string acctNum {
            get {
                return this.acctNumField;
            }
            set {
                this.acctNumField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string srcCountryCode {
            get {
                return this.srcCountryCodeField;
            }
            set {
                this.srcCountryCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string srcCountryCodeText {
            get {
                return this.srcCountryCodeTextField;
            }
            set {
                this.srcCountryCodeTextField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberCode {
            get {
                return this.memberCodeField;
            }
            set {
                this.memberCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberTypeText {
            get {
                return this.memberTypeTextField;
            }
            set {
                this.memberTypeTextField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberNameText {
            get {
                return this.memberNameTextField;
            }
            set {
                this.memberNameTextField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberContactText {
            get {
                return this.memberContactTextField;
            }
            set {
                this.memberContactTextField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime fileSinceDt {
            get {
                return this.fileSinceDtField;
            }
            set {
                this.fileSinceDtField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool fileSinceDtSpecified {
            get {
                return this.fileSinceDtFieldSpecified;
            }
            set {
                this.fileSinceDtFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string bkType {
            get {
                return this.bkTypeField;
            }
            set {
                this.bkTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string bkTypeText {
            get {
                return this.bkTypeTextField;
            }
            set {
                this.bkTypeTextField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string bkStatus {
            get {
                return this.bkStatusField;
            }
            set {
                this.bkStatusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string bkStatusText {
            get {
                return this.bkStatusTextField;
            }
            set {
                this.bkStatusTextField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="integer")]
        public string bkBalance {
            get {
                return this.bkBalanceField;
            }
            set {
                this.bkBalanceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="integer")]
        public string bkOverdraft {
            get {
                return this.bkOverdraftField;
            }
            set {
                this.bkOverdraftField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string narrativeCode {
            get {
                return this.narrativeCodeField;
            }
            set {
                this.narrativeCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string narrativeCodeText {
            get {
                return this.narrativeCodeTextField;
            }
            set {
                this.narrativeCodeTextField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ownerIndic {
            get {
                return this.ownerIndicField;
            }
            set {
                this.ownerIndicField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ownerIndicText {
            get {
                return this.ownerIndicTextField;
            }
            set {
                this.ownerIndicTextField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string currencyCode {
            get {
                return this.currencyCodeField;
            }
            set {
                this.currencyCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime openedDt {
            get {
                return this.openedDtField;
            }
            set {
                this.openedDtField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool openedDtSpecified {
            get {
                return this.openedDtFieldSpecified;
            }
            set {
                this.openedDtFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime closedDt {
            get {
                return this.closedDtField;
            }
            set {
                this.closedDtField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool closedDtSpecified {
            get {
                return this.closedDtFieldSpecified;
            }
            set {
                this.closedDtFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime reportingDt {
            get {
                return this.reportingDtField;
            }
            set {
                this.reportingDtField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool reportingDtSpecified {
            get {
                return this.reportingDtFieldSpecified;
            }
            set {
                this.reportingDtFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime lastUpdatedDt {
            get {
                return this.lastUpdatedDtField;
            }
            set {
                this.lastUpdatedDtField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lastUpdatedDtSpecified {
            get {
                return this.lastUpdatedDtFieldSpecified;
            }
            set {
                this.lastUpdatedDtFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="integer")]
        public string freezeFlag {
            get {
                return this.freezeFlagField;
            }
            set {
                this.freezeFlagField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="integer")]
        public string suppressFlag {
            get {
                return this.suppressFlagField;
            }
            set {
                this.suppressFlagField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime suppressStrDt {
            get {
                return this.suppressStrDtField;
            }
            set {
                this.suppressStrDtField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool suppressStrDtSpecified {
            get {
                return this.suppressStrDtFieldSpecified;
            }
            set {
                this.suppressStrDtFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime suppressEndDt {
            get {
                return this.suppressEndDtField;
            }
            set {
                this.suppressEndDtField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool suppressEndDtSpecified {
            get {
                return this.suppressEndDtFieldSpecified;
            }
            set {
                this.suppressEndDtFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Subject {
        
        private string fidField;
        
        private string displaySubjField;
        
        private System.DateTime lastUpdatedDtField;
        
        private bool lastUpdatedDtFieldSpecified;
        
        private System.DateTime fileSinceDtField;
        
        private bool fileSinceDtFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="integer")]
        public string fid {
            get {
                return this.fidField;
            }
            set {
                this.fidField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string displaySubj {
            get {
                return this.displaySubjField;
            }
            set {
                this.displaySubjField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime lastUpdatedDt {
            get {
                return this.lastUpdatedDtField;
            }
            set {
                this.lastUpdatedDtField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lastUpdatedDtSpecified {
            get {
                return this.lastUpdatedDtFieldSpecified;
            }
            set {
                this.lastUpdatedDtFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime fileSinceDt {
            get {
                return this.fileSinceDtField;
            }
            set {
                this.fileSinceDtField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool fileSinceDtSpecified {
            get {
                return this.fileSinceDtFieldSpecified;
            }
            set {
                this.fileSinceDtFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CreditReport {
        
        private Subject subjectReplyField;
        
        private Person[] personReplyField;
        
        private Id[] idReplyField;
        
        private Address[] addressReplyField;
        
        private Phone[] phoneReplyField;
        
        private Employment[] employmentReplyField;
        
        private Account[] accountReplyField;
        
        private Banking[] bankingReplyField;
        
        private Collection[] collectionReplyField;
        
        private LegalItem[] legalItemsReplyField;
        
        private InformationPart[] informationPartReplyField;
        
        private OfficialInformation[] officialInfoReplyField;
        
        private BusinessBankruptcy[] bankruptcyReplyField;
        
        private ConsumerBankruptcy[][] consumerBankruptcyReplyField;
        
        private ClosedForCause[] closedForCauseReplyField;
        
        private ReturnedItem[] returnedItemReplyField;
        
        private ConsumerStatement[] consumerStatementReplyField;
        
        private Business[] businessReplyField;
        
        private Classification[] classificationReplyField;
        
        private Inquiry[] inquiryReplyField;
        
        private OwnInquiry[] ownInquiriesField;

        private OwnAccount[] ownAccountsField;
        
        private OwnIPRecord[] ownIPRecordsField;
        
        private addOns addOnsField;
        
        private Calculations calcField;
        
        private AccountGroupReply[] groupsField;
        
        private string inqControlNumField;
        
        private string suppressionStatusField;
        
        private string memberCodeField;
        
        private string memberCodeStatusField;
        
        private string returnCodeField;
        
        private System.DateTime replyDateTimeField;
        
        private bool replyDateTimeFieldSpecified;
        
        private string rawReplyField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Subject SubjectReply {
            get {
                return this.subjectReplyField;
            }
            set {
                this.subjectReplyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PersonReply", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Person[] PersonReply {
            get {
                return this.personReplyField;
            }
            set {
                this.personReplyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("IdReply", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Id[] IdReply {
            get {
                return this.idReplyField;
            }
            set {
                this.idReplyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AddressReply", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Address[] AddressReply {
            get {
                return this.addressReplyField;
            }
            set {
                this.addressReplyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PhoneReply", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Phone[] PhoneReply {
            get {
                return this.phoneReplyField;
            }
            set {
                this.phoneReplyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("EmploymentReply", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Employment[] EmploymentReply {
            get {
                return this.employmentReplyField;
            }
            set {
                this.employmentReplyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AccountReply", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Account[] AccountReply {
            get {
                return this.accountReplyField;
            }
            set {
                this.accountReplyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BankingReply", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Banking[] BankingReply {
            get {
                return this.bankingReplyField;
            }
            set {
                this.bankingReplyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CollectionReply", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Collection[] CollectionReply {
            get {
                return this.collectionReplyField;
            }
            set {
                this.collectionReplyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LegalItemsReply", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public LegalItem[] LegalItemsReply {
            get {
                return this.legalItemsReplyField;
            }
            set {
                this.legalItemsReplyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InformationPartReply", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public InformationPart[] InformationPartReply {
            get {
                return this.informationPartReplyField;
            }
            set {
                this.informationPartReplyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OfficialInfoReply", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public OfficialInformation[] OfficialInfoReply {
            get {
                return this.officialInfoReplyField;
            }
            set {
                this.officialInfoReplyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BankruptcyReply", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public BusinessBankruptcy[] BankruptcyReply {
            get {
                return this.bankruptcyReplyField;
            }
            set {
                this.bankruptcyReplyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ConsumerBankruptcy", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Bankruptcy", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false, NestingLevel=1)]
        public ConsumerBankruptcy[][] ConsumerBankruptcyReply {
            get {
                return this.consumerBankruptcyReplyField;
            }
            set {
                this.consumerBankruptcyReplyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ClosedForCauseReply", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ClosedForCause[] ClosedForCauseReply {
            get {
                return this.closedForCauseReplyField;
            }
            set {
                this.closedForCauseReplyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ReturnedItemReply", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ReturnedItem[] ReturnedItemReply {
            get {
                return this.returnedItemReplyField;
            }
            set {
                this.returnedItemReplyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ConsumerStatementReply", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ConsumerStatement[] ConsumerStatementReply {
            get {
                return this.consumerStatementReplyField;
            }
            set {
                this.consumerStatementReplyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BusinessReply", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Business[] BusinessReply {
            get {
                return this.businessReplyField;
            }
            set {
                this.businessReplyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ClassificationReply", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Classification[] ClassificationReply {
            get {
                return this.classificationReplyField;
            }
            set {
                this.classificationReplyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InquiryReply", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Inquiry[] InquiryReply {
            get {
                return this.inquiryReplyField;
            }
            set {
                this.inquiryReplyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Inquiry", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public OwnInquiry[] OwnInquiries {
            get {
                return this.ownInquiriesField;
            }
            set {
                this.ownInquiriesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Account", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public OwnAccount[] OwnAccounts {
            get {
                return this.ownAccountsField;
            }
            set {
                this.ownAccountsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("IPRecord", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public OwnIPRecord[] OwnIPRecords {
            get {
                return this.ownIPRecordsField;
            }
            set {
                this.ownIPRecordsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public addOns addOns {
            get {
                return this.addOnsField;
            }
            set {
                this.addOnsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Calculations calc {
            get {
                return this.calcField;
            }
            set {
                this.calcField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("accounts", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public AccountGroupReply[] groups {
            get {
                return this.groupsField;
            }
            set {
                this.groupsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string inqControlNum {
            get {
                return this.inqControlNumField;
            }
            set {
                this.inqControlNumField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string SuppressionStatus {
            get {
                return this.suppressionStatusField;
            }
            set {
                this.suppressionStatusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberCode {
            get {
                return this.memberCodeField;
            }
            set {
                this.memberCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MemberCodeStatus {
            get {
                return this.memberCodeStatusField;
            }
            set {
                this.memberCodeStatusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string returnCode {
            get {
                return this.returnCodeField;
            }
            set {
                this.returnCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public System.DateTime reportIssueDateTime {
            get {
                return this.replyDateTimeField;
            }
            set {
                this.replyDateTimeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool replyDateTimeSpecified {
            get {
                return this.replyDateTimeFieldSpecified;
            }
            set {
                this.replyDateTimeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string rawReply {
            get {
                return this.rawReplyField;
            }
            set {
                this.rawReplyField = value;
            }
        }
    }
}
