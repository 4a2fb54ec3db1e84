namespace DRADELIN.Services.Nbki.DataModel
{
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// The bureau's reply inside a product: the report, or the errors that replaced it.
    /// </summary>
    public class ProductReply
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public CreditReport report { get; set; }

        [XmlElement("err", Form = XmlSchemaForm.Unqualified)]
        public CodeText[] err { get; set; }
    }

    /// <summary>
    /// A coded message of the bureau (an error of a reply).
    /// </summary>
    public class CodeText
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Text { get; set; }
    }
}
