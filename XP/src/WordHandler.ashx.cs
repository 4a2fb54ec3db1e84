using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Web;

using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Documents;
using XP.Srv.Printer;
using static RennoLio.Dogovor;

/// <summary>
/// The print handler (handlers/word.ashx) that XPrinter posts its parameters to. It fills the
/// Word template of the document with the tags of Print and answers "url:&lt;file name&gt;" for the
/// file placed in the buffer folder (appSettings bufferFolder), or "url-html:" when the document
/// has only an HTML template, which print/print.aspx renders with the same parameters. Anything
/// else it answers is the error text.
/// </summary>
public class WordHandler : IHttpHandler
{
    public bool IsReusable
    {
        get { return false; }
    }

    public void ProcessRequest(HttpContext context)
    {
        context.Response.ContentType = "text/plain";
        try
        {
            long documentType;
            DogovorInfo di;
            CollateralTypes collateralType;
            ClientLegalStatusTypes legalType;
            Print.ParseDocumentParameters(context.Request, out documentType, out di, out collateralType, out legalType);

            Document doc = GetTemplate(context, documentType, DocumentFormats.DOCX, di, collateralType, legalType);
            if (!doc.DocumentTemplateExists)
            {
                if (GetTemplate(context, documentType, DocumentFormats.HTML, di, collateralType, legalType).DocumentTemplateExists)
                {
                    context.Response.Write("url-html:");
                    return;
                }
                throw new Exception("не найден шаблон документа " + doc.DocumentTemplateFileName);
            }

            object contextResult;
            Dictionary<string, string> tags = Print.RenderDocumentTags(context.Request, documentType, di, collateralType, legalType, out contextResult);
            if (tags == null)
                throw new Exception("не задан пользователь (currentUser)");

            string bufferFolder = context.Server.MapPath("~/" + ConfigurationManager.AppSettings["bufferFolder"]);
            Directory.CreateDirectory(bufferFolder);
            string fileName = doc.GetResultFileName(null);
            string filePath = Path.Combine(bufferFolder, fileName);

            string exceptionText;
            if (!OpenXML.CreteWordFile(doc.DocumentTemplateFilePath, filePath, tags, out exceptionText)
                || !OpenXML.InsertBreak(filePath, true, out exceptionText)
                || !OpenXML.InsertBreakWithoutTab(filePath, out exceptionText))
                throw new Exception(exceptionText);

            context.Response.Write("url:" + fileName);
        }
        catch (Exception ex)
        {
            context.Response.Write(ex.Message);
        }
    }

    /// <summary>
    /// The current version of the document's template in the given format, in the company's
    /// templates folder (print\&lt;regKey&gt; of the web root, as ApiService keeps them).
    /// </summary>
    public static Document GetTemplate(HttpContext context, long documentType, DocumentFormats format, DogovorInfo di, CollateralTypes collateralType, ClientLegalStatusTypes legalType)
    {
        string templatesPath = context.Server.MapPath("~/") + "print\\" + DbInfo.GetValue("AZ", "regKey");
        return new Document(templatesPath, documentType, format, di, collateralType, legalType, null);
    }
}
