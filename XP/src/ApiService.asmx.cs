/*
 * Exposes an ASMX web service that reloads server caches and settings, manages per-company
 * document template files and uploaded certificates on disk, and copies image folders. Template
 * locations all come from GetCompanyTemplatesPath, which builds a folder under the site's print
 * directory from a database value. The plain document methods fix the format to DOCX, while the V3
 * variants take the format as an int cast to DocumentFormats and otherwise run the same steps.
 * Most file methods catch every exception and report it only as false, null or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.IO;
using System.Xml.XPath;
using System.Security.Cryptography.X509Certificates;

using DRADELIN.Base;
using DRADELIN.Api;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Modules.Configs.Telephony;
using DRADELIN.Base.Bots.Telegram;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Modules.Configs.Acquiring;
using DRADELIN.Base.DbMigrations;

using Tortalor.Aquilon2.Core;
using static Tortalor.Aquilon2.Core.BaseInfo;
using RennoLio;
using Config = DRADELIN.Base.Config;

using DRADELIN.Common.LK;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Transactions;

using Exception = System.Exception;

[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class ApiService : System.Web.Services.WebService {

    public ApiService () {
    }

    [WebMethod]
    public bool Ping()
    {
        // Reaching this line shows only that the service is hosted and answering; nothing else is
        // checked.
        return true;
    }

    [WebMethod]
    public string Check()
    {
        DRADELIN.Api.Common com = new DRADELIN.Api.Common();
        return com.Check();
    }
    [WebMethod]
    public string Login(string login, string password)
    {
        DRADELIN.Api.Common com = new DRADELIN.Api.Common();
        // The third argument is always passed as null, and the returned string is whatever
        // Common.Login produces.
        return com.Login(login, password, null);
    }


    [WebMethod]
    public bool InitConfiguration()
    {
		string strError = "";
        // The appSettings values are read first because the cache loading and every later step
        // depend on them; a missing key yields null.
        Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.ConnectionString = System.Configuration.ConfigurationManager.AppSettings["connectionString"];
		DRADELIN.Base.Config.ServiceRootPath  = System.Configuration.ConfigurationManager.AppSettings["rootPath"];
        
		string log_errors = "";


        // Snapshots of the current telephony and acquiring settings are taken before any reload,
        // so the FireSettingsChsnged calls below receive the settings as they were before this
        // run.
        var oldTelephonySettings = new TelephonyConfigProxy(TelephonyConfig.Instance);
        var oldAcquiringSettings = new AcquiringConfigProxy(AcquiringConfig.Instance);

        // The core cache result seeds bRes; its error text in strError is overwritten by later
        // steps and never returned.
        bool bRes = DRADELIN.Base.DbMigrations.DbManager.Instance.InitCoreCache(out strError);
		
		Exception resExtern = null;
        // The user and role caches are reloaded inside one transaction, and any exception is
        // captured into resExtern rather than thrown here.
        ExceptionsEater.TryCallDefault(
            () =>
            {
                TransactionHelper.InTransaction(
                    (t) =>
                    {
                        string err = "";
                        // The error text from the user reload is not inspected; only an exception
                        // counts as a failure of this step.
                        DRADELIN.Base.Users.UserItemsFactory.Instance.ReloadCache(t, out err);
                        DRADELIN.Base.UserRoles.UserRolesCacheManager.Instance.ReloadCache(t);
                    }, null);
            }
            , out resExtern
        );

        // Unlike the other steps, a failure here is rethrown with its message and stack trace
        // joined by an HTML line break, so the caller gets a fault instead of false.
        if (resExtern != null)
            throw new Exception("UserItemsFactory.Instance.ReloadCache:<br />" + resExtern.Message + ":" + resExtern.StackTrace);
        
        // Each later step is chained with && and runs only while bRes is still true; for example,
        // if RennoLio.Config.Init fails, LkConfig.Init and both settings notifications are
        // skipped.
        bRes = bRes && RennoLio.Config.Init(null, out strError, out log_errors);
        bRes = bRes && LkConfig.Init(out strError);

        // An exception in either notification is captured and makes bRes false.
        bRes = bRes && ExceptionsEater.TryCallDefault(()=> TelephonyConfig.Instance.FireSettingsChsnged(oldTelephonySettings), out resExtern);
        bRes = bRes && ExceptionsEater.TryCallDefault(()=> AcquiringConfig.Instance.FireSettingsChsnged(oldAcquiringSettings), out resExtern);

        // Bot handling runs whatever bRes is and never changes it. With the flag equal to "1", an
        // existing instance is kept and only a missing one is created; any other value stops a
        // running bot. Errors are logged, not returned.
        var bot = TelegramBot.GetInstance();
        if (Config.GetConfigurationValue("TelegramBot_Enabled") == "1")
        {
            if (!ExceptionsEater.TryCallDefault(
                    () =>
                    {
                        if (bot == null)
                            bot = TelegramBot.CreateInstance(Config.GetConfigurationValue("TelegramBot_Token"));
                    }
                    , out resExtern
            ))
            {
                DRADELIN.Base.UserLogs.UserLogManager.Instance.AddErrorLog("TelegramBot Listen ERROR", resExtern, "");
            }
        }
        else if (bot != null)
        {
            if (!ExceptionsEater.TryCallDefault(
                    () =>
                    {
                        bot.StopListen();
                    }
                    , out resExtern
            ))
            {
                DRADELIN.Base.UserLogs.UserLogManager.Instance.AddErrorLog("TelegramBot StopListen ERROR", resExtern, "");
            }
            // This clears only the local variable; the next call fetches the instance again
            // through GetInstance.
            bot = null;
        }
        
        // Unlike the Telegram bot, this bot is created whenever its flag is "1", even if
        // GetInstance already returned an instance.
        var requestsBot = ClientRequestBot.GetInstance();
        if (Config.GetConfigurationValue("RequestsBot_Enabled") == "1")
        {
            if (!ExceptionsEater.TryCallDefault(
                    () =>
                    {
                        requestsBot = ClientRequestBot.CreateInstance(Config.GetConfigurationValue("RequestsBot_Token"));
                    }
                    , out resExtern
            ))
            {
                DRADELIN.Base.UserLogs.UserLogManager.Instance.AddErrorLog("RequestsBot Listen ERROR", resExtern, "");
            }
        }
        else if (requestsBot != null)
        {
            if (!ExceptionsEater.TryCallDefault(
                    () =>
                    {
                        requestsBot.StopListen();
                    }
                    , out resExtern
            ))
            {
                DRADELIN.Base.UserLogs.UserLogManager.Instance.AddErrorLog("RequestsBot StopListen ERROR", resExtern, "");
            }
            requestsBot = null;
        }
        


		// The result combines the cache, configuration and settings steps only; bot outcomes are
		// not part of it.
		return bRes;
    }
	[WebMethod]
    public bool UpdateUsers()
    {
		string strExcept = "";
        // Reloads without a transaction and discards the error text, returning only the success
        // flag.
        return DRADELIN.Base.Users.UserItemsFactory.Instance.ReloadCache(null, out strExcept);
    }
	[WebMethod]
    public bool UpdateRoles()
    {
        // Reloads the role cache without a transaction and returns its result.
        return DRADELIN.Base.UserRoles.UserRolesCacheManager.Instance.ReloadCache(null);
    }
    [WebMethod]
    public string GetDocumentTypes()
    {
        // Produces a root element with one doc element per distinct type name; if CheckTemplates
        // fails, the result is just an empty root.
        string doctypes = @"<root>";

        string excp = "";
        if (CheckTemplates(Context, out excp))
        {
            int n;
            string name;
            Dictionary<string, int> names = new Dictionary<string, int>();
            foreach (var pack in DocumentsFactory.Packs)
            {
                foreach (long ID in pack.DocumentsIds)
                {
                    // Pack IDs are longs narrowed to int for both the name lookup and the id
                    // attribute.
                    n = (int)ID;

                    name = DocumentsFactory.GetDocumentTypeName(n);
                    // Entries are deduplicated by name, so only the first ID seen is listed; for
                    // example, IDs 5 and 9 sharing one name give only the doc element with id 5.
                    if (!names.ContainsKey(name))
                    {
                        names.Add(name, n);
                        doctypes += "<doc id=\"" + n + "\"" + ">" + name + "</doc>";
                    }
                }
            }
        }

        doctypes += @"</root>";

        return doctypes;
    }
    [WebMethod]
    public string GetDocumentVersions(int documentType, int collateralType, int legalType)
    {
		// The format is fixed to DOCX, and the collateral and legal type ints are cast to their
		// enums, which accepts any int value.
		DocumentFormats df = DocumentFormats.DOCX;
        CollateralTypes ct = (CollateralTypes)collateralType;
        
        Document doc = new Document(GetCompanyTemplatesPath(Context), (long)documentType, df, null, ct, (ClientLegalStatusTypes)legalType, null);
        
        string doc_versions = "";
        // Each version's Xml fragment is appended inside a single root element.
        foreach (var v in doc.GetVersionNumbers(null))
        {
            doc_versions += v.Xml;
        }
        return "<root> " + doc_versions + "</root>";
    }
	[WebMethod]
    public string GetDocumentVersionsV3(int documentType, int documentFormat, int collateralType, int legalType)
    {
		// Follows the same steps as GetDocumentVersions, except that the format comes from the
		// caller.
		DocumentFormats df = (DocumentFormats) documentFormat;
        CollateralTypes ct = (CollateralTypes)collateralType;
        
        Document doc = new Document(GetCompanyTemplatesPath(Context), (long)documentType, df, null, ct, (ClientLegalStatusTypes)legalType, null);
        
        string doc_versions = "";
        foreach (var v in doc.GetVersionNumbers(null))
        {
            doc_versions += v.Xml;
        }
        return "<root> " + doc_versions + "</root>";
    }
    [WebMethod]
    public bool UploadCert(byte[] certBinaryarray, long companyId, string certType, string certExt)
    {
        bool res = false;

        try
        {
            DirectoryInfo dir;
            // Files go under the site's cert folder as certType\companyId followed by certExt, so
            // certExt must carry its own dot; for example, type "sign", company 42 and ".pfx" give
            // cert\sign\42.pfx.
            var certDir = Context.Server.MapPath("~/") + "cert\\";
            dir = new DirectoryInfo(certDir);
            if (!dir.Exists)
                dir.Create();
            var certDirType = certDir + certType+"\\";
            var certFilePath = certDirType + companyId.ToString() + certExt;
            // certType and certExt come from the caller, so both levels are checked. A value that
            // resolves outside cert, such as one climbing with "..", returns false before the type
            // folder or file is created.
            if (!IsInsideFolder(certDir, certDirType) || !IsInsideFolder(certDirType, certFilePath))
                return false;
            dir = new DirectoryInfo(certDirType);
            if (!dir.Exists)
                dir.Create();
            // FileMode.Create replaces any certificate already stored for the same company and
            // type.
            FileStream the_filestream = new FileStream(certFilePath, FileMode.Create, FileAccess.ReadWrite);
            the_filestream.Write(certBinaryarray, 0, certBinaryarray.Length);
            the_filestream.Close();
            res = true;
        }
        catch (System.Exception ex)
        {
            // Any error, including a null byte array failing at Length, ends as false with no
            // detail kept.
            ex.ToString();
            res = false;
        }

        return res;
    }

    [WebMethod]
    public string GetCertNumber(long companyId, string certType, string certExt)
    {
        string certNumber = "";

        try
        {
            DirectoryInfo dir;
            // Uses the same folder layout and containment checks as UploadCert before reading the
            // file.
            var certDir = Context.Server.MapPath("~/") + "cert\\";
            dir = new DirectoryInfo(certDir);
            if (!dir.Exists)
                dir.Create();
            var certDirType = certDir + certType + "\\";
             var certFilePath = certDirType +"\\"+ companyId.ToString() + certExt;
            if (!IsInsideFolder(certDir, certDirType) || !IsInsideFolder(certDirType, certFilePath))
                return "";
            dir = new DirectoryInfo(certDirType);
            if (!dir.Exists)
                dir.Create();
             // The stored file is loaded as an X.509 certificate and its serial number, a hex
             // string, is returned. A missing or unreadable file lands in the catch and yields an
             // empty string.
             var cert = new X509Certificate2(certFilePath);
             certNumber = cert.SerialNumber;

        }
        catch (System.Exception ex)
        {
            ex.ToString();
            certNumber = "";
        }
        return certNumber;
    }
    [WebMethod]
    public bool DeleteDocument(int documentType, int version, int collateralType, int legalType)
    {
		// The format is fixed to DOCX; a negative version skips everything and returns false.
		DocumentFormats df = DocumentFormats.DOCX;

        bool res = false;

        Document doc = null;
        CollateralTypes ct = (CollateralTypes)collateralType;
        try
        {
            if (version >= 0)
            {
                // This Document constructor takes an explicit version, so DocumentTemplateFileName
                // names that version's template.
                doc = new Document(GetCompanyTemplatesPath(Context), documentType, df, null, version, ct, (ClientLegalStatusTypes)legalType);
                if (!string.IsNullOrEmpty(doc.DocumentTemplateFileName))
                {
                    var filepath = GetCompanyTemplatesPath(Context) + "\\" + doc.DocumentTemplateFileName;
                    var fi = new FileInfo(filepath);
                    if (fi.Exists)
                    {
                        fi.Delete();
                    }
                    // Returns true once a template name resolves, even when no file existed to
                    // delete; only an empty name or an exception gives false.
                    res = true;
                }
            }
        }
        catch (System.Exception ex)
        {
            ex.ToString();
            res = false;
        }
        return res;
    }
	[WebMethod]
    public bool DeleteDocumentV3(int documentType, int documentFormat, int version, int collateralType, int legalType)
    {
		// Follows the same steps as DeleteDocument, using the caller's format.
		DocumentFormats df = (DocumentFormats) documentFormat;
        bool res = false;

        Document doc = null;
        CollateralTypes ct = (CollateralTypes)collateralType;
        try
        {
            if (version >= 0)
            {
                doc = new Document(GetCompanyTemplatesPath(Context), documentType, df, null, version, ct, (ClientLegalStatusTypes)legalType);
                if (!string.IsNullOrEmpty(doc.DocumentTemplateFileName))
                {
                    var filepath = GetCompanyTemplatesPath(Context) + "\\" + doc.DocumentTemplateFileName;
                    var fi = new FileInfo(filepath);
                    if (fi.Exists)
                    {
                        fi.Delete();
                    }
                    res = true;
                }
            }
        }
        catch (System.Exception ex)
        {
            ex.ToString();
            res = false;
        }
        return res;
    }
    [WebMethod]
    public bool SaveDocument(byte[] docbinaryarray, int documentType, int version, int collateralType, int legalType)
    {
		// The format is fixed to DOCX.
		DocumentFormats df = DocumentFormats.DOCX;
        bool res = false;

        Document doc = null;
        CollateralTypes ct = (CollateralTypes)collateralType;
        try
        {
            // Version -1 means append, taking the number after the highest stored version, or 1
            // when the maximum is negative; for example, a maximum of 3 gives version 4.
            if (version == -1)
            {
                doc = new Document(GetCompanyTemplatesPath(Context), documentType, df, null, ct, (ClientLegalStatusTypes)legalType, null);
                int maxVersion = doc.GetMaxDocumentVersion(null);
                
                if (maxVersion >= 0)
                {
                    version = maxVersion + 1;
                }
                else
                    version = 1;
            }
            // Zero and negative versions other than -1 write nothing and return false.
            if (version > 0)
            {
                doc = new Document(GetCompanyTemplatesPath(Context), documentType, df, null, version, ct, (ClientLegalStatusTypes)legalType);
                // FileMode.Create replaces an existing file for the same version.
                FileStream the_filestream = new FileStream(doc.DocumentTemplateFilePath, FileMode.Create, FileAccess.ReadWrite);
                the_filestream.Write(docbinaryarray, 0, docbinaryarray.Length);
                the_filestream.Close();
                res = true;
            }
        }
        catch (System.Exception ex)
        {
            ex.ToString();
            res = false;
        }

        return res;
    }
	[WebMethod]
    public bool SaveDocumentV3(byte[] docbinaryarray, int documentType, int documentFormat, int version, int collateralType, int legalType)
    {
		// Uses the same version rules as SaveDocument, with the caller's format.
		DocumentFormats df = (DocumentFormats)documentFormat;
        bool res = false;

        Document doc = null;
        CollateralTypes ct = (CollateralTypes)collateralType;
        try
        {
            if (version == -1)
            {
                doc = new Document(GetCompanyTemplatesPath(Context), documentType, df, null, ct, (ClientLegalStatusTypes)legalType, null);
                int maxVersion = doc.GetMaxDocumentVersion(null);
                
                if (maxVersion >= 0)
                {
                    version = maxVersion + 1;
                }
                else
                    version = 1;
            }
            if (version > 0)
            {
                doc = new Document(GetCompanyTemplatesPath(Context), documentType, df, null, version, ct, (ClientLegalStatusTypes)legalType);
                FileStream the_filestream = new FileStream(doc.DocumentTemplateFilePath, FileMode.Create, FileAccess.ReadWrite);
                the_filestream.Write(docbinaryarray, 0, docbinaryarray.Length);
                the_filestream.Close();
                res = true;
            }
        }
        catch (System.Exception ex)
        {
            ex.ToString();
            res = false;
        }

        return res;
    }
    [WebMethod]
    public byte[] GetDocument(int documentType, int version, int collateralType, int legalType)
    {
        byte[] result = null;
		DocumentFormats df = DocumentFormats.DOCX;
        CollateralTypes ct = (CollateralTypes)collateralType;
        // Returns null rather than failing when no template file exists for this version.
        Document doc = new Document(GetCompanyTemplatesPath(Context), documentType, df, null, version, ct, (ClientLegalStatusTypes)legalType);
        if (File.Exists(doc.DocumentTemplateFilePath))
        {
            FileStream fileStream = new FileStream(doc.DocumentTemplateFilePath, FileMode.Open, System.IO.FileAccess.Read);
            // The file length is cast to int to size a buffer meant to hold the whole file.
            int byteLength = (int)fileStream.Length;
            byte[] fileBytes = new byte[byteLength];
            fileStream.Read(fileBytes, 0, byteLength);
            fileStream.Close();
            result = fileBytes;
        }
        return result;
    }
	[WebMethod]
    public byte[] GetDocumentV3(int documentType, int documentFormat, int version, int collateralType, int legalType)
    {
        byte[] result = null;
		// Follows the same steps as GetDocument, using the caller's format.
		DocumentFormats df = (DocumentFormats) documentFormat;
        CollateralTypes ct = (CollateralTypes)collateralType;
        Document doc = new Document(GetCompanyTemplatesPath(Context), documentType, df, null, version, ct, (ClientLegalStatusTypes)legalType);
        if (File.Exists(doc.DocumentTemplateFilePath))
        {
            FileStream fileStream = new FileStream(doc.DocumentTemplateFilePath, FileMode.Open, System.IO.FileAccess.Read);
            int byteLength = (int)fileStream.Length;
            byte[] fileBytes = new byte[byteLength];
            fileStream.Read(fileBytes, 0, byteLength);
            fileStream.Close();
            result = fileBytes;
        }
        return result;
    }
    [WebMethod]
    public bool SetDocumentCurrentVersion(int documentType, int version , int collateralType, int legalType)
    {
		DocumentFormats df = DocumentFormats.DOCX;
        bool res = true;
        // Delegates entirely to DocumentsFactory; the initial true is always overwritten.
        res = DocumentsFactory.SetDocumentCurrentVersion(documentType, df ,version, (CollateralTypes)collateralType, (ClientLegalStatusTypes)legalType, null);
        return res;

    }
	[WebMethod]
    public bool SetDocumentCurrentVersionV3(int documentType, int documentFormat, int version , int collateralType, int legalType)
    {
		// Same as SetDocumentCurrentVersion, except that the format comes from the caller.
		DocumentFormats df = (DocumentFormats) documentFormat;
        bool res = true;
        res = DocumentsFactory.SetDocumentCurrentVersion(documentType, df ,version, (CollateralTypes)collateralType, (ClientLegalStatusTypes)legalType, null);
        return res;

    }
    /// <summary>
    /// Resolves both paths with GetFullPath and tests a case-insensitive prefix. The trailing
    /// separator stops a sibling from matching, so C:\site\cert\ is not a prefix of
    /// C:\site\cert2\x.
    /// </summary>
    private static bool IsInsideFolder(string baseFolder, string path)
    {
        var basePath = Path.GetFullPath(baseFolder);
        if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            basePath += Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
    }
	/// <summary>
	/// Returns the site root plus print\ plus the value read through DbInfo.GetValue, or an empty
	/// string when that value is null or empty; callers treat an empty result as an invalid company
	/// folder.
	/// </summary>
	protected string GetCompanyTemplatesPath(HttpContext context)
	{
        string templatesPath = "";
		string regKey = DbInfo.GetValue("AZ","regKey");
        if (!string.IsNullOrEmpty(regKey))
        {
            templatesPath = context.Server.MapPath("~/") + "print\\" + regKey;
        }
		return templatesPath;
	}
    /// <summary>
    /// Makes sure the company template folder exists and seeds it from print\docTemplates. Only
    /// files that are not already present are copied, so existing company copies are never
    /// overwritten. Returns false with a message when the path is empty or any IO step throws.
    /// </summary>
    protected bool CheckTemplates(HttpContext context, out string exception)
	{
		exception = "";
        bool res = false; 
        try
        {
            var templatesPath = GetCompanyTemplatesPath(context);

            if (!string.IsNullOrEmpty(templatesPath))
            {
                if (!Directory.Exists(templatesPath))
                {
                    Directory.CreateDirectory(templatesPath);    
                }
                // This list is the only filter on which source files get seeded; both sides are
                // lower-cased, so the match ignores case.
                string[] templateDirectories = new string[] { "kassa_book_a.xls" };

                var templatedirs = templateDirectories.Select(x => x.ToLower()).ToArray();
                var companyTemplateSource = context.Server.MapPath("~/") + "print\\docTemplates";
                DirectoryInfo di = new DirectoryInfo(companyTemplateSource);
                FileInfo fi;
                foreach (FileInfo dfi in di.GetFiles())
                {
                    fi = new FileInfo(templatesPath + "\\" + dfi.Name);

                    if (!fi.Exists && templatedirs.Contains(dfi.Name.ToLower()))
                        dfi.CopyTo(templatesPath + "\\" + dfi.Name);
                }
                res = true;
            }
            else
            {
                exception = "company folder invalid path";
            }
        }
        catch(Exception ex)
        {
            exception = ex.Message;
            res = false;
        }   
		return res;
	}
    [WebMethod]
    public string CheckCompanyTemplates()
    {
        string excp = "";
		// Only the error text is returned; an empty string means the check succeeded.
		CheckTemplates(Context, out excp);
		return excp;
    }
    [WebMethod]
    public bool CloneImages(long sourceDogId, long destDogId)
    {
        bool res = false;
        try
        {
            DirectoryInfo the_dir;
            // Copies the top-level files of images\sourceDogId into images\destDogId, overwriting
            // same-named files; subfolders are not copied.
            var the_imagesdir = Context.Server.MapPath("~/") + "images\\";
            var sourcedir = the_imagesdir + sourceDogId.ToString();
            var destdir = the_imagesdir + destDogId.ToString();
            the_dir = new DirectoryInfo(sourcedir);
            if (the_dir.Exists)
            {
                var copydir = new DirectoryInfo(destdir);
                if (!copydir.Exists)
                    copydir.Create();
                foreach (FileInfo fi in the_dir.GetFiles())
                {
                    fi.CopyTo(copydir.FullName + "\\" + fi.Name, true);
                }
            }
            // A missing source folder still returns true, with nothing copied.
            res = true;
        }
        catch(Exception exc)
        {
            exc.ToString();
            res = false;
        }
        return res;
    }
}
