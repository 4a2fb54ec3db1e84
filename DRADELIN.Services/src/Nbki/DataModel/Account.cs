namespace DRADELIN.Services.Nbki.DataModel {
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Account {
        
        private History[] historyReplyField;
        
        private PaymentPattern[] paymentPatternField;
        
        private string fidField;
        
        private long serialNumField;
        
        private bool serialNumFieldSpecified;
        
        private string memberCodeField;
        
        private string memberTypeTextField;
        
        private string memberNameTextField;
        
        private string memberContactTextField;
        
        private string acctNumField;
        
        private string srcCountryCodeField;
        
        private string srcCountryCodeTextField;
        
        private System.DateTime fileSinceDtField;
        
        private bool fileSinceDtFieldSpecified;
        
        private string acctNumDisplayField;
        
        private string ownerIndicField;
        
        private string ownerIndicTextField;
        
        private string consentField;
        
        private string consentTextField;
        
        private System.DateTime openedDtField;
        
        private bool openedDtFieldSpecified;
        
        private System.DateTime lastPaymtDtField;
        
        private bool lastPaymtDtFieldSpecified;
        
        private System.DateTime completePerformDtField;
        
        private bool completePerformDtFieldSpecified;
        
        private System.DateTime closedDtField;
        
        private bool closedDtFieldSpecified;
        
        private System.DateTime reportingDtField;
        
        private bool reportingDtFieldSpecified;
        
        private System.DateTime postedDtField;
        
        private bool postedDtFieldSpecified;
        
        private string acctTypeField;
        
        private string acctTypeTextField;
        
        private string acctStatusField;
        
        private string acctStatusTextField;
        
        private string loanCodeField;
        
        private string loanCodeTextField;

        private string paymtHistory1Field;
        
        private string paymtHistory2Field;
        
        private System.DateTime paymtHistoryStartDtField;
        
        private bool paymtHistoryStartDtFieldSpecified;
        
        private System.DateTime paymtHistoryEndDtField;
        
        private bool paymtHistoryEndDtFieldSpecified;
        
        private string loanObjectiveTextField;

        private string collateralCodeField;
        
        private string collateralValueField;
        
        private System.DateTime collateralDateField;
        
        private bool collateralDateFieldSpecified;
        
        private System.DateTime collateralExpirationDateField;
        
        private bool collateralExpirationDateFieldSpecified;
        
        private string collateral1TextField;
        
        private string collateral2TextField;
        
        private string collateral3TextField;
        
        private Collateral[] collateralField;
        
        private System.DateTime lastDebtRestructureDtField;
        
        private bool lastDebtRestructureDtFieldSpecified;
        
        private string percentPaymentField;
        
        private string creditCardTypeCodeField;
        
        private string creditCardTypeCodeTextField;
        
        private string numCoborrowersField;
        
        private string unitMakeTextField;
        
        private string unitModelTextField;
        
        private string creditTypeFlagCodeField;
        
        private string narrativeCode1Field;
        
        private string narrativeCode2Field;
        
        private string narrativeCode1TextField;
        
        private string narrativeCode2TextField;
        
        private string currencyCodeField;
        
        private string highCreditAmtField;
        
        private string creditLimitField;
        
        private string curBalanceAmtField;
        
        private string amtPastDueField;
        
        private string termsNumPaymtsField;
        
        private string termsFrequencyField;
        
        private string guarantorIndicatorCodeField;
        
        private string guarantorIndicatorCodeTextField;
        
        private string guaranteeVolumeCodeField;
        
        private string guaranteeVolumeCodeTextField;
        
        private string guaranteeAmtField;
        
        private System.DateTime guaranteeTermField;
        
        private bool guaranteeTermFieldSpecified;
        
        private Guarantor[] guarantorField;
        
        private string bankGuaranteeIndicatorCodeField;
        
        private string bankGuaranteeIndicatorCodeTextField;
        
        private string bankGuaranteeVolumeCodeField;
        
        private string bankGuaranteeVolumeCodeTextField;
        
        private string bankGuaranteeAmtField;
        
        private System.DateTime bankGuaranteeTermField;
        
        private bool bankGuaranteeTermFieldSpecified;
        
        private BankGuarantee[] bankGuaranteeField;
        
        private string rightOfClaimNameField;
        
        private string rightOfClaimIDField;
        
        private string rightOfClaimINNField;
        
        private string rightOfClaimSNILSField;
        
        private string creditTotalAmtField;
        
        private string termsAmtField;
        
        private string baloonPaymtAmtField;
        
        private System.DateTime baloonPaymtDtField;
        
        private bool baloonPaymtDtFieldSpecified;
        
        private System.DateTime lastPurchasedDtField;
        
        private bool lastPurchasedDtFieldSpecified;
        
        private string amtOutstandingField;
        
        private System.DateTime firstDelqDtField;
        
        private bool firstDelqDtFieldSpecified;
        
        private System.DateTime maxDelqDtField;
        
        private bool maxDelqDtFieldSpecified;
        
        private string maxDelqField;
        
        private System.DateTime maxDelqAmtDtField;
        
        private bool maxDelqAmtDtFieldSpecified;
        
        private string maxDelqAmtField;
        
        private string monthsReviewedField;
        
        private string numDays30Field;
        
        private string numDays60Field;
        
        private string numDays90Field;
        
        private string numDays120Field;
        
        private string paymtPatField;
        
        private string mOPField;
        
        private string mOPTextField;
        
        private string mOPMaxValueField;
        
        private string mOPMaxValueTextField;

        private System.DateTime paymtPatStartDtField;
        
        private bool paymtPatStartDtFieldSpecified;
        
        private System.DateTime lastUpdatedDtField;
        
        private bool lastUpdatedDtFieldSpecified;
        
        private string freezeFlagField;
        
        private string suppressFlagField;
        
        private System.DateTime suppressStrDtField;        
        
        private bool suppressStrDtFieldSpecified;

        
        private System.DateTime suppressEndDtField;
        
        private bool suppressEndDtFieldSpecified;
        
        private string paymtFreqTextField;

        private string creditAgreementNumField;
        private string accountRelationshipField;
        
        private string accountRelationshipTextField;
        
        private string accountRatingField;
        
        private string accountRatingTextField;
        
        private System.DateTime accountRatingDateField;
        
        private bool accountRatingDateFieldSpecified;
        
        private System.DateTime contractTerminationDateField;
        
        private bool contractTerminationDateFieldSpecified;

        private System.DateTime paymentDueDateField;
        
        private bool paymentDueDateFieldSpecified;        
        private string oldMemeberCodeField;
        
        private string oldCreditAgreementNumberField;
        
        private System.DateTime interestPaymentDueDateField;
        
        private bool interestPaymentDueDateFieldSpecified;
        
        private string interestPaymentFrequencyCodeField;
        
        private string interestPaymentFrequencyTextField;
        
        private string memberFullNameField;
        
        private string memberShortNameField;
        
        private string memberLastNameField;
        
        private string memberFirstNameField;
        
        private string memberMiddleNameField;
        
        private string memberRegNumField;
        
        private string memberTypeField;
        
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
        
        private string disputedStatusField;
        
        private System.DateTime disputedDateField;
        
        private bool disputedDateFieldSpecified;

        private string disputedStatusTextField;

        private string disputedRemarksField;

        [System.Xml.Serialization.XmlElementAttribute("HistoryReply", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public History[] HistoryReply {
            get {
                return this.historyReplyField;
            }
            set {
                this.historyReplyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PaymentPattern", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PaymentPattern[] PaymentPattern {
            get {
                return this.paymentPatternField;
            }
            set {
                this.paymentPatternField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string fid {
            get {
                return this.fidField;
            }
            set {
                this.fidField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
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
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberCode {
            get {
                return this.memberCodeField;
            }
            set {
                this.memberCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberTypeText {
            get {
                return this.memberTypeTextField;
            }
            set {
                this.memberTypeTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberNameText {
            get {
                return this.memberNameTextField;
            }
            set {
                this.memberNameTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberContactText {
            get {
                return this.memberContactTextField;
            }
            set {
                this.memberContactTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string acctNum {
            get {
                return this.acctNumField;
            }
            set {
                this.acctNumField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string srcCountryCode {
            get {
                return this.srcCountryCodeField;
            }
            set {
                this.srcCountryCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string srcCountryCodeText {
            get {
                return this.srcCountryCodeTextField;
            }
            set {
                this.srcCountryCodeTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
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
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string acctNumDisplay {
            get {
                return this.acctNumDisplayField;
            }
            set {
                this.acctNumDisplayField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ownerIndic {
            get {
                return this.ownerIndicField;
            }
            set {
                this.ownerIndicField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ownerIndicText {
            get {
                return this.ownerIndicTextField;
            }
            set {
                this.ownerIndicTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string consent {
            get {
                return this.consentField;
            }
            set {
                this.consentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string consentText {
            get {
                return this.consentTextField;
            }
            set {
                this.consentTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime openedDt {
            get {
                return this.openedDtField;
            }
            set {
                this.openedDtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool openedDtSpecified {
            get {
                return this.openedDtFieldSpecified;
            }
            set {
                this.openedDtFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime lastPaymtDt {
            get {
                return this.lastPaymtDtField;
            }
            set {
                this.lastPaymtDtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lastPaymtDtSpecified {
            get {
                return this.lastPaymtDtFieldSpecified;
            }
            set {
                this.lastPaymtDtFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime completePerformDt {
            get {
                return this.completePerformDtField;
            }
            set {
                this.completePerformDtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool completePerformDtSpecified {
            get {
                return this.completePerformDtFieldSpecified;
            }
            set {
                this.completePerformDtFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime closedDt {
            get {
                return this.closedDtField;
            }
            set {
                this.closedDtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool closedDtSpecified {
            get {
                return this.closedDtFieldSpecified;
            }
            set {
                this.closedDtFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime reportingDt {
            get {
                return this.reportingDtField;
            }
            set {
                this.reportingDtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool reportingDtSpecified {
            get {
                return this.reportingDtFieldSpecified;
            }
            set {
                this.reportingDtFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime postedDt {
            get {
                return this.postedDtField;
            }
            set {
                this.postedDtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool postedDtSpecified {
            get {
                return this.postedDtFieldSpecified;
            }
            set {
                this.postedDtFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string acctType {
            get {
                return this.acctTypeField;
            }
            set {
                this.acctTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string acctTypeText {
            get {
                return this.acctTypeTextField;
            }
            set {
                this.acctTypeTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string acctStatus {
            get {
                return this.acctStatusField;
            }
            set {
                this.acctStatusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string acctStatusText {
            get {
                return this.acctStatusTextField;
            }
            set {
                this.acctStatusTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string loanCode {
            get {
                return this.loanCodeField;
            }
            set {
                this.loanCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string loanCodeText {
            get {
                return this.loanCodeTextField;
            }
            set {
                this.loanCodeTextField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string paymtHistory1 {
            get {
                return this.paymtHistory1Field;
            }
            set {
                this.paymtHistory1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string paymtHistory2 {
            get {
                return this.paymtHistory2Field;
            }
            set {
                this.paymtHistory2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime paymtHistoryStartDt {
            get {
                return this.paymtHistoryStartDtField;
            }
            set {
                this.paymtHistoryStartDtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool paymtHistoryStartDtSpecified {
            get {
                return this.paymtHistoryStartDtFieldSpecified;
            }
            set {
                this.paymtHistoryStartDtFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime paymtHistoryEndDt {
            get {
                return this.paymtHistoryEndDtField;
            }
            set {
                this.paymtHistoryEndDtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool paymtHistoryEndDtSpecified {
            get {
                return this.paymtHistoryEndDtFieldSpecified;
            }
            set {
                this.paymtHistoryEndDtFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string loanObjectiveText {
            get {
                return this.loanObjectiveTextField;
            }
            set {
                this.loanObjectiveTextField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string collateralCode {
            get {
                return this.collateralCodeField;
            }
            set {
                this.collateralCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string collateralValue {
            get {
                return this.collateralValueField;
            }
            set {
                this.collateralValueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime collateralDate {
            get {
                return this.collateralDateField;
            }
            set {
                this.collateralDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool collateralDateSpecified {
            get {
                return this.collateralDateFieldSpecified;
            }
            set {
                this.collateralDateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime collateralExpirationDate {
            get {
                return this.collateralExpirationDateField;
            }
            set {
                this.collateralExpirationDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool collateralExpirationDateSpecified {
            get {
                return this.collateralExpirationDateFieldSpecified;
            }
            set {
                this.collateralExpirationDateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string collateral1Text {
            get {
                return this.collateral1TextField;
            }
            set {
                this.collateral1TextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string collateral2Text {
            get {
                return this.collateral2TextField;
            }
            set {
                this.collateral2TextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string collateral3Text {
            get {
                return this.collateral3TextField;
            }
            set {
                this.collateral3TextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("collateral", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Collateral[] collateral {
            get {
                return this.collateralField;
            }
            set {
                this.collateralField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime lastDebtRestructureDt {
            get {
                return this.lastDebtRestructureDtField;
            }
            set {
                this.lastDebtRestructureDtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lastDebtRestructureDtSpecified {
            get {
                return this.lastDebtRestructureDtFieldSpecified;
            }
            set {
                this.lastDebtRestructureDtFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string percentPayment {
            get {
                return this.percentPaymentField;
            }
            set {
                this.percentPaymentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string creditCardTypeCode {
            get {
                return this.creditCardTypeCodeField;
            }
            set {
                this.creditCardTypeCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string creditCardTypeCodeText {
            get {
                return this.creditCardTypeCodeTextField;
            }
            set {
                this.creditCardTypeCodeTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string numCoborrowers {
            get {
                return this.numCoborrowersField;
            }
            set {
                this.numCoborrowersField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string unitMakeText {
            get {
                return this.unitMakeTextField;
            }
            set {
                this.unitMakeTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string unitModelText {
            get {
                return this.unitModelTextField;
            }
            set {
                this.unitModelTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string creditTypeFlagCode {
            get {
                return this.creditTypeFlagCodeField;
            }
            set {
                this.creditTypeFlagCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string narrativeCode1 {
            get {
                return this.narrativeCode1Field;
            }
            set {
                this.narrativeCode1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string narrativeCode2 {
            get {
                return this.narrativeCode2Field;
            }
            set {
                this.narrativeCode2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string narrativeCode1Text {
            get {
                return this.narrativeCode1TextField;
            }
            set {
                this.narrativeCode1TextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string narrativeCode2Text {
            get {
                return this.narrativeCode2TextField;
            }
            set {
                this.narrativeCode2TextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string currencyCode {
            get {
                return this.currencyCodeField;
            }
            set {
                this.currencyCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string highCreditAmt {
            get {
                return this.highCreditAmtField;
            }
            set {
                this.highCreditAmtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string creditLimit {
            get {
                return this.creditLimitField;
            }
            set {
                this.creditLimitField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string curBalanceAmt {
            get {
                return this.curBalanceAmtField;
            }
            set {
                this.curBalanceAmtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string amtPastDue {
            get {
                return this.amtPastDueField;
            }
            set {
                this.amtPastDueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string termsNumPaymts {
            get {
                return this.termsNumPaymtsField;
            }
            set {
                this.termsNumPaymtsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string termsFrequency {
            get {
                return this.termsFrequencyField;
            }
            set {
                this.termsFrequencyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string guarantorIndicatorCode {
            get {
                return this.guarantorIndicatorCodeField;
            }
            set {
                this.guarantorIndicatorCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string guarantorIndicatorCodeText {
            get {
                return this.guarantorIndicatorCodeTextField;
            }
            set {
                this.guarantorIndicatorCodeTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string guaranteeVolumeCode {
            get {
                return this.guaranteeVolumeCodeField;
            }
            set {
                this.guaranteeVolumeCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string guaranteeVolumeCodeText {
            get {
                return this.guaranteeVolumeCodeTextField;
            }
            set {
                this.guaranteeVolumeCodeTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string guaranteeAmt {
            get {
                return this.guaranteeAmtField;
            }
            set {
                this.guaranteeAmtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime guaranteeTerm {
            get {
                return this.guaranteeTermField;
            }
            set {
                this.guaranteeTermField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool guaranteeTermSpecified {
            get {
                return this.guaranteeTermFieldSpecified;
            }
            set {
                this.guaranteeTermFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("guarantor", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Guarantor[] guarantor {
            get {
                return this.guarantorField;
            }
            set {
                this.guarantorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string bankGuaranteeIndicatorCode {
            get {
                return this.bankGuaranteeIndicatorCodeField;
            }
            set {
                this.bankGuaranteeIndicatorCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string bankGuaranteeIndicatorCodeText {
            get {
                return this.bankGuaranteeIndicatorCodeTextField;
            }
            set {
                this.bankGuaranteeIndicatorCodeTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string bankGuaranteeVolumeCode {
            get {
                return this.bankGuaranteeVolumeCodeField;
            }
            set {
                this.bankGuaranteeVolumeCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string bankGuaranteeVolumeCodeText {
            get {
                return this.bankGuaranteeVolumeCodeTextField;
            }
            set {
                this.bankGuaranteeVolumeCodeTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string bankGuaranteeAmt {
            get {
                return this.bankGuaranteeAmtField;
            }
            set {
                this.bankGuaranteeAmtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime bankGuaranteeTerm {
            get {
                return this.bankGuaranteeTermField;
            }
            set {
                this.bankGuaranteeTermField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool bankGuaranteeTermSpecified {
            get {
                return this.bankGuaranteeTermFieldSpecified;
            }
            set {
                this.bankGuaranteeTermFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("bankGuarantee", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public BankGuarantee[] bankGuarantee {
            get {
                return this.bankGuaranteeField;
            }
            set {
                this.bankGuaranteeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string rightOfClaimName {
            get {
                return this.rightOfClaimNameField;
            }
            set {
                this.rightOfClaimNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string rightOfClaimID {
            get {
                return this.rightOfClaimIDField;
            }
            set {
                this.rightOfClaimIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string rightOfClaimINN {
            get {
                return this.rightOfClaimINNField;
            }
            set {
                this.rightOfClaimINNField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string rightOfClaimSNILS {
            get {
                return this.rightOfClaimSNILSField;
            }
            set {
                this.rightOfClaimSNILSField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string creditTotalAmt {
            get {
                return this.creditTotalAmtField;
            }
            set {
                this.creditTotalAmtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string termsAmt {
            get {
                return this.termsAmtField;
            }
            set {
                this.termsAmtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string baloonPaymtAmt {
            get {
                return this.baloonPaymtAmtField;
            }
            set {
                this.baloonPaymtAmtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime baloonPaymtDt {
            get {
                return this.baloonPaymtDtField;
            }
            set {
                this.baloonPaymtDtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool baloonPaymtDtSpecified {
            get {
                return this.baloonPaymtDtFieldSpecified;
            }
            set {
                this.baloonPaymtDtFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime lastPurchasedDt {
            get {
                return this.lastPurchasedDtField;
            }
            set {
                this.lastPurchasedDtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lastPurchasedDtSpecified {
            get {
                return this.lastPurchasedDtFieldSpecified;
            }
            set {
                this.lastPurchasedDtFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string amtOutstanding {
            get {
                return this.amtOutstandingField;
            }
            set {
                this.amtOutstandingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime firstDelqDt {
            get {
                return this.firstDelqDtField;
            }
            set {
                this.firstDelqDtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool firstDelqDtSpecified {
            get {
                return this.firstDelqDtFieldSpecified;
            }
            set {
                this.firstDelqDtFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime maxDelqDt {
            get {
                return this.maxDelqDtField;
            }
            set {
                this.maxDelqDtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool maxDelqDtSpecified {
            get {
                return this.maxDelqDtFieldSpecified;
            }
            set {
                this.maxDelqDtFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string maxDelq {
            get {
                return this.maxDelqField;
            }
            set {
                this.maxDelqField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime maxDelqAmtDt {
            get {
                return this.maxDelqAmtDtField;
            }
            set {
                this.maxDelqAmtDtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool maxDelqAmtDtSpecified {
            get {
                return this.maxDelqAmtDtFieldSpecified;
            }
            set {
                this.maxDelqAmtDtFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string maxDelqAmt {
            get {
                return this.maxDelqAmtField;
            }
            set {
                this.maxDelqAmtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string monthsReviewed {
            get {
                return this.monthsReviewedField;
            }
            set {
                this.monthsReviewedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string numDays30 {
            get {
                return this.numDays30Field;
            }
            set {
                this.numDays30Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string numDays60 {
            get {
                return this.numDays60Field;
            }
            set {
                this.numDays60Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string numDays90 {
            get {
                return this.numDays90Field;
            }
            set {
                this.numDays90Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string numDays120 {
            get {
                return this.numDays120Field;
            }
            set {
                this.numDays120Field = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string paymtPat {
            get {
                return this.paymtPatField;
            }
            set {
                this.paymtPatField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MOP {
            get {
                return this.mOPField;
            }
            set {
                this.mOPField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MOPText {
            get {
                return this.mOPTextField;
            }
            set {
                this.mOPTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string MOPMaxValue {
            get {
                return this.mOPMaxValueField;
            }
            set {
                this.mOPMaxValueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string MOPMaxValueText {
            get {
                return this.mOPMaxValueTextField;
            }
            set {
                this.mOPMaxValueTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime paymtPatStartDt {
            get {
                return this.paymtPatStartDtField;
            }
            set {
                this.paymtPatStartDtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool paymtPatStartDtSpecified {
            get {
                return this.paymtPatStartDtFieldSpecified;
            }
            set {
                this.paymtPatStartDtFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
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
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string freezeFlag {
            get {
                return this.freezeFlagField;
            }
            set {
                this.freezeFlagField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string suppressFlag {
            get {
                return this.suppressFlagField;
            }
            set {
                this.suppressFlagField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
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
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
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
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string paymtFreqText {
            get {
                return this.paymtFreqTextField;
            }
            set {
                this.paymtFreqTextField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string creditAgreementNum {
            get {
                return this.creditAgreementNumField;
            }
            set {
                this.creditAgreementNumField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string accountRelationship {
            get {
                return this.accountRelationshipField;
            }
            set {
                this.accountRelationshipField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string accountRelationshipText {
            get {
                return this.accountRelationshipTextField;
            }
            set {
                this.accountRelationshipTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string accountRating {
            get {
                return this.accountRatingField;
            }
            set {
                this.accountRatingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string accountRatingText {
            get {
                return this.accountRatingTextField;
            }
            set {
                this.accountRatingTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime accountRatingDate {
            get {
                return this.accountRatingDateField;
            }
            set {
                this.accountRatingDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool accountRatingDateSpecified {
            get {
                return this.accountRatingDateFieldSpecified;
            }
            set {
                this.accountRatingDateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime contractTerminationDate {
            get {
                return this.contractTerminationDateField;
            }
            set {
                this.contractTerminationDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool contractTerminationDateSpecified {
            get {
                return this.contractTerminationDateFieldSpecified;
            }
            set {
                this.contractTerminationDateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime paymentDueDate {
            get {
                return this.paymentDueDateField;
            }
            set {
                this.paymentDueDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool paymentDueDateSpecified {
            get {
                return this.paymentDueDateFieldSpecified;
            }
            set {
                this.paymentDueDateFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string oldMemeberCode {
            get {
                return this.oldMemeberCodeField;
            }
            set {
                this.oldMemeberCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string oldCreditAgreementNumber {
            get {
                return this.oldCreditAgreementNumberField;
            }
            set {
                this.oldCreditAgreementNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime interestPaymentDueDate {
            get {
                return this.interestPaymentDueDateField;
            }
            set {
                this.interestPaymentDueDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool interestPaymentDueDateSpecified {
            get {
                return this.interestPaymentDueDateFieldSpecified;
            }
            set {
                this.interestPaymentDueDateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string interestPaymentFrequencyCode {
            get {
                return this.interestPaymentFrequencyCodeField;
            }
            set {
                this.interestPaymentFrequencyCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string interestPaymentFrequencyText {
            get {
                return this.interestPaymentFrequencyTextField;
            }
            set {
                this.interestPaymentFrequencyTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberFullName {
            get {
                return this.memberFullNameField;
            }
            set {
                this.memberFullNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberShortName {
            get {
                return this.memberShortNameField;
            }
            set {
                this.memberShortNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberLastName {
            get {
                return this.memberLastNameField;
            }
            set {
                this.memberLastNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberFirstName {
            get {
                return this.memberFirstNameField;
            }
            set {
                this.memberFirstNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberMiddleName {
            get {
                return this.memberMiddleNameField;
            }
            set {
                this.memberMiddleNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberRegNum {
            get {
                return this.memberRegNumField;
            }
            set {
                this.memberRegNumField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberType {
            get {
                return this.memberTypeField;
            }
            set {
                this.memberTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberTaxpayerID {
            get {
                return this.memberTaxpayerIDField;
            }
            set {
                this.memberTaxpayerIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberOKPO {
            get {
                return this.memberOKPOField;
            }
            set {
                this.memberOKPOField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberIDIssueAuth {
            get {
                return this.memberIDIssueAuthField;
            }
            set {
                this.memberIDIssueAuthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberIDIssueLoc {
            get {
                return this.memberIDIssueLocField;
            }
            set {
                this.memberIDIssueLocField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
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
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string memberBusinessCode {
            get {
                return this.memberBusinessCodeField;
            }
            set {
                this.memberBusinessCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string businessCategory {
            get {
                return this.businessCategoryField;
            }
            set {
                this.businessCategoryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string partnerRating {
            get {
                return this.partnerRatingField;
            }
            set {
                this.partnerRatingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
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
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string disputedStatus {
            get {
                return this.disputedStatusField;
            }
            set {
                this.disputedStatusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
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
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string disputedStatusText {
            get {
                return this.disputedStatusTextField;
            }
            set {
                this.disputedStatusTextField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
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
