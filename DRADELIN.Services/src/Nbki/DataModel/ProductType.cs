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
    [XmlRootAttribute("product", Namespace = "", IsNullable = false)]
    public class ProductType {
        private ProductRequest prequestField;

        private ProductReply preplyField;

        private ProductReply preply2Field;

        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)]
        public ProductRequest prequest {
            get {
                return this.prequestField;
            }
            set {
                this.prequestField = value;
            }
        }

        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)]
        public ProductReply preply {
            get {
                return this.preplyField;
            }
            set {
                this.preplyField = value;
            }
        }

        [XmlElementAttribute(Form = XmlSchemaForm.Unqualified)]
        public ProductReply preply2 {
            get {
                return this.preply2Field;
            }
            set {
                this.preply2Field = value;
            }
        }
    }
}
