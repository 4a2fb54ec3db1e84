namespace DRADELIN.Services.Nbki.DataModel {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class InformationPart {
        
        private string fidField;
        
        private long serialNumField;
        
        private bool serialNumFieldSpecified;
        
        private System.DateTime fileSinceDtField;
        
        private bool fileSinceDtFieldSpecified;
        
        private string memberCodeField;
        
        private string applicationNumberField;
        
        private System.DateTime applicationDateField;
        
        private bool applicationDateFieldSpecified;
        
        private string creditorTypeCodeField;
        
        private string creditorTypeCodeTextField;
        
        private string flagIndicatorCodeField;
        
        private string flagIndicatorCodeTextField;
        
        private string requestedLoanTypeCodeField;
        
        private string requestedLoanTypeCodeTextField;
        
        private string applicationShipmentCodeField;
        
        private string applicationShipmentCodeTextField;
        
        private string approvalFlagField;
        
        private string approvalFlagTextField;
        
        private System.DateTime approvalExpireDateField;
        
        private bool approvalExpireDateFieldSpecified;
        
        private string rejectedAmtField;
        
        private string rejectedAmtCurrencyCodeField;
        
        private System.DateTime rejectedDateField;
        
        private bool rejectedDateFieldSpecified;
        
        private string rejectedReasonCodeField;
        
        private string rejectedReasonCodeTextField;
        
        private string agreementNumberField;
        
        private string approvedLoanTypeCodeField;
        
        private string approvedLoanTypeCodeTextField;
        
        private string defaultFlagField;
        
        private string defaultFlagTextField;
        
        private string loanIndicatorField;
        
        private string cancelFlagField;
        
        private string memberFullNameField;
        
        private string memberShortNameField;
        
        private string memberLastNameField;
        
        private string memberFirstNameField;
        
        private string memberMiddleNameField;
        
        private string memberRegNumField;
        
        private string memberTypeField;
        
        private string memberTypeIDTextField;
        
        private string memberTaxpayerIDField;
        
        private string memberOKPOField;
        
        private string memberIDIssueAuthField;
        
        private string memberIDIssueLocField;
        
        private System.DateTime memberIDIssueDateField;
        
        private bool memberIDIssueDateFieldSpecified;
        
        private string memberBusinessCodeField;
        
        private string businessCategoryField;
        
        private string partnerRatingField;
        
        private System.DateTime partnerStartDateField;
        
        private bool partnerStartDateFieldSpecified;
        
        private string freezeFlagField;
        
        private string suppressFlagField;
        
        private System.DateTime suppressStrDtField;
        
        private bool suppressStrDtFieldSpecified;
        
        private System.DateTime suppressEndDtField;
        
        private bool suppressEndDtFieldSpecified;
        
        private System.DateTime lastUpdatedDtField;
        
        private bool lastUpdatedDtFieldSpecified;
        
        private string disputedStatusField;
        
        private System.DateTime disputedDateField;
        
        private bool disputedDateFieldSpecified;
        
        private string disputedStatusTextField;
        
        private string disputedRemarksField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="integer")]
        public string fid {
            get {
                return this.fidField;
            }
            set {
                this.fidField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public long serialNum {
            get {
                return this.serialNumField;
            }
            set {
                this.serialNumField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool serialNumSpecified {
            get {
                return this.serialNumFieldSpecified;
            }
            set {
                this.serialNumFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime fileSinceDt {
            get {
                return this.fileSinceDtField;
            }
            set {
                this.fileSinceDtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool fileSinceDtSpecified {
            get {
                return this.fileSinceDtFieldSpecified;
            }
            set {
                this.fileSinceDtFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberCode {
            get {
                return this.memberCodeField;
            }
            set {
                this.memberCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string applicationNumber {
            get {
                return this.applicationNumberField;
            }
            set {
                this.applicationNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime applicationDate {
            get {
                return this.applicationDateField;
            }
            set {
                this.applicationDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool applicationDateSpecified {
            get {
                return this.applicationDateFieldSpecified;
            }
            set {
                this.applicationDateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string creditorTypeCode {
            get {
                return this.creditorTypeCodeField;
            }
            set {
                this.creditorTypeCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string creditorTypeCodeText {
            get {
                return this.creditorTypeCodeTextField;
            }
            set {
                this.creditorTypeCodeTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string flagIndicatorCode {
            get {
                return this.flagIndicatorCodeField;
            }
            set {
                this.flagIndicatorCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string flagIndicatorCodeText {
            get {
                return this.flagIndicatorCodeTextField;
            }
            set {
                this.flagIndicatorCodeTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string requestedLoanTypeCode {
            get {
                return this.requestedLoanTypeCodeField;
            }
            set {
                this.requestedLoanTypeCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string requestedLoanTypeCodeText {
            get {
                return this.requestedLoanTypeCodeTextField;
            }
            set {
                this.requestedLoanTypeCodeTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string applicationShipmentCode {
            get {
                return this.applicationShipmentCodeField;
            }
            set {
                this.applicationShipmentCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string applicationShipmentCodeText {
            get {
                return this.applicationShipmentCodeTextField;
            }
            set {
                this.applicationShipmentCodeTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string approvalFlag {
            get {
                return this.approvalFlagField;
            }
            set {
                this.approvalFlagField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string approvalFlagText {
            get {
                return this.approvalFlagTextField;
            }
            set {
                this.approvalFlagTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime approvalExpireDate {
            get {
                return this.approvalExpireDateField;
            }
            set {
                this.approvalExpireDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool approvalExpireDateSpecified {
            get {
                return this.approvalExpireDateFieldSpecified;
            }
            set {
                this.approvalExpireDateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="integer")]
        public string rejectedAmt {
            get {
                return this.rejectedAmtField;
            }
            set {
                this.rejectedAmtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string rejectedAmtCurrencyCode {
            get {
                return this.rejectedAmtCurrencyCodeField;
            }
            set {
                this.rejectedAmtCurrencyCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime rejectedDate {
            get {
                return this.rejectedDateField;
            }
            set {
                this.rejectedDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool rejectedDateSpecified {
            get {
                return this.rejectedDateFieldSpecified;
            }
            set {
                this.rejectedDateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string rejectedReasonCode {
            get {
                return this.rejectedReasonCodeField;
            }
            set {
                this.rejectedReasonCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string rejectedReasonCodeText {
            get {
                return this.rejectedReasonCodeTextField;
            }
            set {
                this.rejectedReasonCodeTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string agreementNumber {
            get {
                return this.agreementNumberField;
            }
            set {
                this.agreementNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string approvedLoanTypeCode {
            get {
                return this.approvedLoanTypeCodeField;
            }
            set {
                this.approvedLoanTypeCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string approvedLoanTypeCodeText {
            get {
                return this.approvedLoanTypeCodeTextField;
            }
            set {
                this.approvedLoanTypeCodeTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string defaultFlag {
            get {
                return this.defaultFlagField;
            }
            set {
                this.defaultFlagField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string defaultFlagText {
            get {
                return this.defaultFlagTextField;
            }
            set {
                this.defaultFlagTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string loanIndicator {
            get {
                return this.loanIndicatorField;
            }
            set {
                this.loanIndicatorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string cancelFlag {
            get {
                return this.cancelFlagField;
            }
            set {
                this.cancelFlagField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberFullName {
            get {
                return this.memberFullNameField;
            }
            set {
                this.memberFullNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberShortName {
            get {
                return this.memberShortNameField;
            }
            set {
                this.memberShortNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberLastName {
            get {
                return this.memberLastNameField;
            }
            set {
                this.memberLastNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberFirstName {
            get {
                return this.memberFirstNameField;
            }
            set {
                this.memberFirstNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberMiddleName {
            get {
                return this.memberMiddleNameField;
            }
            set {
                this.memberMiddleNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberRegNum {
            get {
                return this.memberRegNumField;
            }
            set {
                this.memberRegNumField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberType {
            get {
                return this.memberTypeField;
            }
            set {
                this.memberTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberTypeIDText {
            get {
                return this.memberTypeIDTextField;
            }
            set {
                this.memberTypeIDTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberTaxpayerID {
            get {
                return this.memberTaxpayerIDField;
            }
            set {
                this.memberTaxpayerIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberOKPO {
            get {
                return this.memberOKPOField;
            }
            set {
                this.memberOKPOField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberIDIssueAuth {
            get {
                return this.memberIDIssueAuthField;
            }
            set {
                this.memberIDIssueAuthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberIDIssueLoc {
            get {
                return this.memberIDIssueLocField;
            }
            set {
                this.memberIDIssueLocField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime memberIDIssueDate {
            get {
                return this.memberIDIssueDateField;
            }
            set {
                this.memberIDIssueDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool memberIDIssueDateSpecified {
            get {
                return this.memberIDIssueDateFieldSpecified;
            }
            set {
                this.memberIDIssueDateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberBusinessCode {
            get {
                return this.memberBusinessCodeField;
            }
            set {
                this.memberBusinessCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string businessCategory {
            get {
                return this.businessCategoryField;
            }
            set {
                this.businessCategoryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string partnerRating {
            get {
                return this.partnerRatingField;
            }
            set {
                this.partnerRatingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime partnerStartDate {
            get {
                return this.partnerStartDateField;
            }
            set {
                this.partnerStartDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool partnerStartDateSpecified {
            get {
                return this.partnerStartDateFieldSpecified;
            }
            set {
                this.partnerStartDateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="integer")]
        public string freezeFlag {
            get {
                return this.freezeFlagField;
            }
            set {
                this.freezeFlagField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="integer")]
        public string suppressFlag {
            get {
                return this.suppressFlagField;
            }
            set {
                this.suppressFlagField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime suppressStrDt {
            get {
                return this.suppressStrDtField;
            }
            set {
                this.suppressStrDtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool suppressStrDtSpecified {
            get {
                return this.suppressStrDtFieldSpecified;
            }
            set {
                this.suppressStrDtFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime suppressEndDt {
            get {
                return this.suppressEndDtField;
            }
            set {
                this.suppressEndDtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool suppressEndDtSpecified {
            get {
                return this.suppressEndDtFieldSpecified;
            }
            set {
                this.suppressEndDtFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime lastUpdatedDt {
            get {
                return this.lastUpdatedDtField;
            }
            set {
                this.lastUpdatedDtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lastUpdatedDtSpecified {
            get {
                return this.lastUpdatedDtFieldSpecified;
            }
            set {
                this.lastUpdatedDtFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string disputedStatus {
            get {
                return this.disputedStatusField;
            }
            set {
                this.disputedStatusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime disputedDate {
            get {
                return this.disputedDateField;
            }
            set {
                this.disputedDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool disputedDateSpecified {
            get {
                return this.disputedDateFieldSpecified;
            }
            set {
                this.disputedDateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string disputedStatusText {
            get {
                return this.disputedStatusTextField;
            }
            set {
                this.disputedStatusTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string disputedRemarks {
            get {
                return this.disputedRemarksField;
            }
            set {
                this.disputedRemarksField = value;
            }
        }
    }
}
