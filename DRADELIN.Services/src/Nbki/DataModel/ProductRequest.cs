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
    public class ProductRequest {
        private CreditReportRequest reqField;

        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)]
        public CreditReportRequest req {
            get {
                return this.reqField;
            }
            set {
                this.reqField = value;
            }
        }
    }
}
