using System;
using System.Xml.Serialization;

namespace DRADELIN.Services.Nbki.DataModel
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class BankGuarantee
    {
        private System.DateTime fileSinceDtField;

        private bool fileSinceDtFieldSpecified;

        private long serialNumField;

        private bool serialNumFieldSpecified;

        private string acctSerialNumField;

        private string agreementNumberField;

        private string bankGuaranteeIndicatorCodeField;

        private string bankGuaranteeIndicatorCodeTextField;

        private string bankGuaranteeVolumeCodeField;

        private string bankGuaranteeVolumeCodeTextField;

        private string bankGuaranteeAmtField;

        private System.DateTime bankGuaranteeTermField;

        private bool bankGuaranteeTermFieldSpecified;

        private string bankGuaranteeOtherTerminationField;

        private System.DateTime lastUpdatedDtField;

        private bool lastUpdatedDtFieldSpecified;

        private string disputedStatusField;

        private System.DateTime disputedDateField;

        private bool disputedDateFieldSpecified;

        private string disputedStatusTextField;

        private string disputedRemarksField;

        private string freezeFlagField;

        private string suppressFlagField;

        private System.DateTime suppressStrDtField;

        private bool suppressStrDtFieldSpecified;

        private System.DateTime suppressEndDtField;

        private bool suppressEndDtFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime fileSinceDt
        {
            get
            {
                return this.fileSinceDtField;
            }
            set
            {
                this.fileSinceDtField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool fileSinceDtSpecified
        {
            get
            {
                return this.fileSinceDtFieldSpecified;
            }
            set
            {
                this.fileSinceDtFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public long serialNum
        {
            get
            {
                return this.serialNumField;
            }
            set
            {
                this.serialNumField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool serialNumSpecified
        {
            get
            {
                return this.serialNumFieldSpecified;
            }
            set
            {
                this.serialNumFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string acctSerialNum
        {
            get
            {
                return this.acctSerialNumField;
            }
            set
            {
                this.acctSerialNumField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string agreementNumber
        {
            get
            {
                return this.agreementNumberField;
            }
            set
            {
                this.agreementNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string bankGuaranteeIndicatorCode
        {
            get
            {
                return this.bankGuaranteeIndicatorCodeField;
            }
            set
            {
                this.bankGuaranteeIndicatorCodeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string bankGuaranteeIndicatorCodeText
        {
            get
            {
                return this.bankGuaranteeIndicatorCodeTextField;
            }
            set
            {
                this.bankGuaranteeIndicatorCodeTextField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string bankGuaranteeVolumeCode
        {
            get
            {
                return this.bankGuaranteeVolumeCodeField;
            }
            set
            {
                this.bankGuaranteeVolumeCodeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string bankGuaranteeVolumeCodeText
        {
            get
            {
                return this.bankGuaranteeVolumeCodeTextField;
            }
            set
            {
                this.bankGuaranteeVolumeCodeTextField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string bankGuaranteeAmt
        {
            get
            {
                return this.bankGuaranteeAmtField;
            }
            set
            {
                this.bankGuaranteeAmtField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime bankGuaranteeTerm
        {
            get
            {
                return this.bankGuaranteeTermField;
            }
            set
            {
                this.bankGuaranteeTermField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool bankGuaranteeTermSpecified
        {
            get
            {
                return this.bankGuaranteeTermFieldSpecified;
            }
            set
            {
                this.bankGuaranteeTermFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string bankGuaranteeOtherTermination
        {
            get
            {
                return this.bankGuaranteeOtherTerminationField;
            }
            set
            {
                this.bankGuaranteeOtherTerminationField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime lastUpdatedDt
        {
            get
            {
                return this.lastUpdatedDtField;
            }
            set
            {
                this.lastUpdatedDtField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lastUpdatedDtSpecified
        {
            get
            {
                return this.lastUpdatedDtFieldSpecified;
            }
            set
            {
                this.lastUpdatedDtFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string disputedStatus
        {
            get
            {
                return this.disputedStatusField;
            }
            set
            {
                this.disputedStatusField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime disputedDate
        {
            get
            {
                return this.disputedDateField;
            }
            set
            {
                this.disputedDateField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool disputedDateSpecified
        {
            get
            {
                return this.disputedDateFieldSpecified;
            }
            set
            {
                this.disputedDateFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string disputedStatusText
        {
            get
            {
                return this.disputedStatusTextField;
            }
            set
            {
                this.disputedStatusTextField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string disputedRemarks
        {
            get
            {
                return this.disputedRemarksField;
            }
            set
            {
                this.disputedRemarksField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string freezeFlag
        {
            get
            {
                return this.freezeFlagField;
            }
            set
            {
                this.freezeFlagField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string suppressFlag
        {
            get
            {
                return this.suppressFlagField;
            }
            set
            {
                this.suppressFlagField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime suppressStrDt
        {
            get
            {
                return this.suppressStrDtField;
            }
            set
            {
                this.suppressStrDtField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool suppressStrDtSpecified
        {
            get
            {
                return this.suppressStrDtFieldSpecified;
            }
            set
            {
                this.suppressStrDtFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime suppressEndDt
        {
            get
            {
                return this.suppressEndDtField;
            }
            set
            {
                this.suppressEndDtField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool suppressEndDtSpecified
        {
            get
            {
                return this.suppressEndDtFieldSpecified;
            }
            set
            {
                this.suppressEndDtFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Guarantor
    {

        private System.DateTime fileSinceDtField;

        private bool fileSinceDtFieldSpecified;

        private long serialNumField;

        private bool serialNumFieldSpecified;

        private string acctSerialNumField;

        private string agreementNumberField;

        private string guarantorIndicatorCodeField;

        private string guarantorIndicatorCodeTextField;

        private string guaranteeVolumeCodeField;

        private string guaranteeVolumeCodeTextField;

        private string guaranteeAmtField;

        private System.DateTime guaranteeTermField;

        private bool guaranteeTermFieldSpecified;

        private System.DateTime lastUpdatedDtField;

        private bool lastUpdatedDtFieldSpecified;

        private string disputedStatusField;

        private System.DateTime disputedDateField;

        private bool disputedDateFieldSpecified;

        private string disputedStatusTextField;

        private string disputedRemarksField;

        private string freezeFlagField;

        private string suppressFlagField;

        private System.DateTime suppressStrDtField;

        private bool suppressStrDtFieldSpecified;

        private System.DateTime suppressEndDtField;

        private bool suppressEndDtFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime fileSinceDt
        {
            get
            {
                return this.fileSinceDtField;
            }
            set
            {
                this.fileSinceDtField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool fileSinceDtSpecified
        {
            get
            {
                return this.fileSinceDtFieldSpecified;
            }
            set
            {
                this.fileSinceDtFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public long serialNum
        {
            get
            {
                return this.serialNumField;
            }
            set
            {
                this.serialNumField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool serialNumSpecified
        {
            get
            {
                return this.serialNumFieldSpecified;
            }
            set
            {
                this.serialNumFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string acctSerialNum
        {
            get
            {
                return this.acctSerialNumField;
            }
            set
            {
                this.acctSerialNumField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string agreementNumber
        {
            get
            {
                return this.agreementNumberField;
            }
            set
            {
                this.agreementNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string guarantorIndicatorCode
        {
            get
            {
                return this.guarantorIndicatorCodeField;
            }
            set
            {
                this.guarantorIndicatorCodeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string guarantorIndicatorCodeText
        {
            get
            {
                return this.guarantorIndicatorCodeTextField;
            }
            set
            {
                this.guarantorIndicatorCodeTextField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string guaranteeVolumeCode
        {
            get
            {
                return this.guaranteeVolumeCodeField;
            }
            set
            {
                this.guaranteeVolumeCodeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string guaranteeVolumeCodeText
        {
            get
            {
                return this.guaranteeVolumeCodeTextField;
            }
            set
            {
                this.guaranteeVolumeCodeTextField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string guaranteeAmt
        {
            get
            {
                return this.guaranteeAmtField;
            }
            set
            {
                this.guaranteeAmtField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime guaranteeTerm
        {
            get
            {
                return this.guaranteeTermField;
            }
            set
            {
                this.guaranteeTermField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool guaranteeTermSpecified
        {
            get
            {
                return this.guaranteeTermFieldSpecified;
            }
            set
            {
                this.guaranteeTermFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime lastUpdatedDt
        {
            get
            {
                return this.lastUpdatedDtField;
            }
            set
            {
                this.lastUpdatedDtField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lastUpdatedDtSpecified
        {
            get
            {
                return this.lastUpdatedDtFieldSpecified;
            }
            set
            {
                this.lastUpdatedDtFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string disputedStatus
        {
            get
            {
                return this.disputedStatusField;
            }
            set
            {
                this.disputedStatusField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime disputedDate
        {
            get
            {
                return this.disputedDateField;
            }
            set
            {
                this.disputedDateField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool disputedDateSpecified
        {
            get
            {
                return this.disputedDateFieldSpecified;
            }
            set
            {
                this.disputedDateFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string disputedStatusText
        {
            get
            {
                return this.disputedStatusTextField;
            }
            set
            {
                this.disputedStatusTextField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string disputedRemarks
        {
            get
            {
                return this.disputedRemarksField;
            }
            set
            {
                this.disputedRemarksField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string freezeFlag
        {
            get
            {
                return this.freezeFlagField;
            }
            set
            {
                this.freezeFlagField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string suppressFlag
        {
            get
            {
                return this.suppressFlagField;
            }
            set
            {
                this.suppressFlagField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime suppressStrDt
        {
            get
            {
                return this.suppressStrDtField;
            }
            set
            {
                this.suppressStrDtField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool suppressStrDtSpecified
        {
            get
            {
                return this.suppressStrDtFieldSpecified;
            }
            set
            {
                this.suppressStrDtFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime suppressEndDt
        {
            get
            {
                return this.suppressEndDtField;
            }
            set
            {
                this.suppressEndDtField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool suppressEndDtSpecified
        {
            get
            {
                return this.suppressEndDtFieldSpecified;
            }
            set
            {
                this.suppressEndDtFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Collateral
    {

        private System.DateTime fileSinceDtField;

        private bool fileSinceDtFieldSpecified;

        private long serialNumField;

        private bool serialNumFieldSpecified;

        private string acctSerialNumField;

        private string agreementNumberField;

        private string collateralCodeField;

        private string collateralValueField;

        private System.DateTime collateralDateField;

        private bool collateralDateFieldSpecified;

        private System.DateTime collateralExpirationDateField;

        private bool collateralExpirationDateFieldSpecified;

        private string collateral1TextField;

        private string collateral2TextField;

        private System.DateTime lastUpdatedDtField;

        private bool lastUpdatedDtFieldSpecified;

        private string disputedStatusField;

        private System.DateTime disputedDateField;

        private bool disputedDateFieldSpecified;

        private string disputedStatusTextField;

        private string disputedRemarksField;

        private string freezeFlagField;

        private string suppressFlagField;

        private System.DateTime suppressStrDtField;

        private bool suppressStrDtFieldSpecified;

        private System.DateTime suppressEndDtField;

        private bool suppressEndDtFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime fileSinceDt
        {
            get
            {
                return this.fileSinceDtField;
            }
            set
            {
                this.fileSinceDtField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool fileSinceDtSpecified
        {
            get
            {
                return this.fileSinceDtFieldSpecified;
            }
            set
            {
                this.fileSinceDtFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public long serialNum
        {
            get
            {
                return this.serialNumField;
            }
            set
            {
                this.serialNumField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool serialNumSpecified
        {
            get
            {
                return this.serialNumFieldSpecified;
            }
            set
            {
                this.serialNumFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string acctSerialNum
        {
            get
            {
                return this.acctSerialNumField;
            }
            set
            {
                this.acctSerialNumField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string agreementNumber
        {
            get
            {
                return this.agreementNumberField;
            }
            set
            {
                this.agreementNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string collateralCode
        {
            get
            {
                return this.collateralCodeField;
            }
            set
            {
                this.collateralCodeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string collateralValue
        {
            get
            {
                return this.collateralValueField;
            }
            set
            {
                this.collateralValueField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime collateralDate
        {
            get
            {
                return this.collateralDateField;
            }
            set
            {
                this.collateralDateField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool collateralDateSpecified
        {
            get
            {
                return this.collateralDateFieldSpecified;
            }
            set
            {
                this.collateralDateFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime collateralExpirationDate
        {
            get
            {
                return this.collateralExpirationDateField;
            }
            set
            {
                this.collateralExpirationDateField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool collateralExpirationDateSpecified
        {
            get
            {
                return this.collateralExpirationDateFieldSpecified;
            }
            set
            {
                this.collateralExpirationDateFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string collateral1Text
        {
            get
            {
                return this.collateral1TextField;
            }
            set
            {
                this.collateral1TextField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string collateral2Text
        {
            get
            {
                return this.collateral2TextField;
            }
            set
            {
                this.collateral2TextField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime lastUpdatedDt
        {
            get
            {
                return this.lastUpdatedDtField;
            }
            set
            {
                this.lastUpdatedDtField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lastUpdatedDtSpecified
        {
            get
            {
                return this.lastUpdatedDtFieldSpecified;
            }
            set
            {
                this.lastUpdatedDtFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string disputedStatus
        {
            get
            {
                return this.disputedStatusField;
            }
            set
            {
                this.disputedStatusField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime disputedDate
        {
            get
            {
                return this.disputedDateField;
            }
            set
            {
                this.disputedDateField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool disputedDateSpecified
        {
            get
            {
                return this.disputedDateFieldSpecified;
            }
            set
            {
                this.disputedDateFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string disputedStatusText
        {
            get
            {
                return this.disputedStatusTextField;
            }
            set
            {
                this.disputedStatusTextField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string disputedRemarks
        {
            get
            {
                return this.disputedRemarksField;
            }
            set
            {
                this.disputedRemarksField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string freezeFlag
        {
            get
            {
                return this.freezeFlagField;
            }
            set
            {
                this.freezeFlagField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string suppressFlag
        {
            get
            {
                return this.suppressFlagField;
            }
            set
            {
                this.suppressFlagField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime suppressStrDt
        {
            get
            {
                return this.suppressStrDtField;
            }
            set
            {
                this.suppressStrDtField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool suppressStrDtSpecified
        {
            get
            {
                return this.suppressStrDtFieldSpecified;
            }
            set
            {
                this.suppressStrDtFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime suppressEndDt
        {
            get
            {
                return this.suppressEndDtField;
            }
            set
            {
                this.suppressEndDtField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool suppressEndDtSpecified
        {
            get
            {
                return this.suppressEndDtFieldSpecified;
            }
            set
            {
                this.suppressEndDtFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PaymentPattern
    {

        private System.DateTime paymentDateField;

        private bool paymentDateFieldSpecified;

        private string paymentTextField;

        private string paymentValueField;

        private string mopTextField;

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "date")]
        public System.DateTime paymentDate
        {
            get
            {
                return this.paymentDateField;
            }
            set
            {
                this.paymentDateField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool paymentDateSpecified
        {
            get
            {
                return this.paymentDateFieldSpecified;
            }
            set
            {
                this.paymentDateFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string paymentText
        {
            get
            {
                return this.paymentTextField;
            }
            set
            {
                this.paymentTextField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string paymentValue
        {
            get
            {
                return this.paymentValueField;
            }
            set
            {
                this.paymentValueField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string mopText
        {
            get
            {
                return this.mopTextField;
            }
            set
            {
                this.mopTextField = value;
            }
        }
    }

}
