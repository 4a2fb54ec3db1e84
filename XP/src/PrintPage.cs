using System;
using System.Collections.Generic;
using System.IO;

using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Documents;
using static RennoLio.Dogovor;

public partial class Print
{
    /// <summary>
    /// print/print.aspx: the document whose HTML template the print handler (WordHandler) found,
    /// filled with the tags of the same parameters.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        long documentType;
        DogovorInfo di;
        CollateralTypes collateralType;
        ClientLegalStatusTypes legalType;
        ParseDocumentParameters(Request, out documentType, out di, out collateralType, out legalType);

        Document doc = WordHandler.GetTemplate(Context, documentType, DocumentFormats.HTML, di, collateralType, legalType);
        object contextResult;
        Dictionary<string, string> tags = RenderDocumentTags(Request, documentType, di, collateralType, legalType, out contextResult);

        Response.ContentType = "text/html";
        Response.Write(ReplaceTags(File.ReadAllText(doc.DocumentTemplateFilePath), tags));
    }
}
