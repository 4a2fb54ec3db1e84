/*
 * Describes one document template, fixed by type, format, collateral type, legal status and an
 * optional contract, and works out which template file in the templates folder to use and what to
 * name a generated file. One constructor asks DocumentsFactory for the current version inside the
 * given transaction, and the other takes an explicit version with no database access.
 * GetVersionNumbers scans the folder for the factory's default file name (version 0) and for names
 * with a "_v<number>" suffix, and flags the one matching the factory's current version.
 * GetResultFileName builds output names from a title or prefix, the contract number and part of a
 * per-instance GUID.
 */
using System;
using System.Data;
using System.IO;
using System.Collections.Generic;

namespace DRADELIN.Base.Documents
{
    public class Document
    {
        #region "Переменные класса"

        /// <summary>
        /// May be null; GetResultFileName then leaves the contract number out of the name.
        /// </summary>
        protected Dogovors.BaseDogovor _di;

        /// <summary>
        /// Set once per instance by either constructor; its first two hex characters end up in
        /// result file names.
        /// </summary>
        protected Guid _documentUniqKey;

        public long DocumentType { get; private set; } = -1;

        public int DocumentVersion = -1;

        /// <summary>
        /// Joined with a backslash in DocumentTemplateFilePath and listed directly in
        /// GetVersionNumbers.
        /// </summary>
        protected string _templatesFolder = "";

        #endregion "Переменные класса"

        #region "Конструкторы класса"

        /// <summary>
        /// DocumentFormat, CollateralType and LegalType must be assigned before the last line,
        /// because GetDocumentCurrentVersion is passed those properties.
        /// </summary>
        public Document(string templatesFolder, long documentType, DocumentFormats documentFormat, Dogovors.BaseDogovor di, Collaterals.CollateralTypes collateralType, Contacts.ClientLegalStatusTypes legalType, IDbTransaction transaction)
        {
            _documentUniqKey = System.Guid.NewGuid();
            _di = di;
            _templatesFolder = templatesFolder;
            DocumentType = documentType;
            DocumentFormat = documentFormat;
            CollateralType = collateralType;
            LegalType = legalType;
            DocumentVersion = DocumentsFactory.GetDocumentCurrentVersion(DocumentType, DocumentFormat, CollateralType, LegalType, transaction);
        }

        /// <summary>
        /// Takes the version as given, so no transaction is needed and the factory is not
        /// consulted.
        /// </summary>
        public Document(string templatesFolder, long documentType, DocumentFormats documentFormat, Dogovors.BaseDogovor di, int version, Collaterals.CollateralTypes collateralType, Contacts.ClientLegalStatusTypes legalType)
        {
            _documentUniqKey = System.Guid.NewGuid();
            _di = di;
            _templatesFolder = templatesFolder;
            DocumentType = documentType;
            DocumentFormat = documentFormat;
            CollateralType = collateralType;
            DocumentVersion = version;
            LegalType = legalType;
        }
        #endregion "Конструкторы класса"

        #region "Свойство для получения нужной версии договора"

        public Contacts.ClientLegalStatusTypes LegalType { get; private set; }

        public Collaterals.CollateralTypes CollateralType { get; private set; }

        /// <summary>
        /// Queries the factory on every call, so the result can differ from the DocumentVersion
        /// fixed at construction.
        /// </summary>
        public int GetCurrentVersionNumber(IDbTransaction transaction)
        {
            return DocumentsFactory.GetDocumentCurrentVersion(DocumentType, DocumentFormat, CollateralType, LegalType, transaction);
        }

        /// <summary>
        /// Example: default name "Act.docx" gives base "Act", file "Act_v3.docx" leaves "3" and is
        /// listed as version 3. Files whose suffix is not an integer are skipped. An empty list is
        /// returned if the factory gives no default name.
        /// </summary>
        public List<DocumentVersionInfo> GetVersionNumbers(IDbTransaction transaction)
        {
            var fileList = new List<DocumentVersionInfo>();

            var directoryInfo = new DirectoryInfo(_templatesFolder);

            var defaultDocFileName = DocumentsFactory.GetDefaultDocumentFileName(DocumentType, DocumentFormat, LegalType, CollateralType);
            if (!String.IsNullOrEmpty(defaultDocFileName))
            {
                // Fetched once before the loop, so the factory is queried only once per scan.
                int currVersion = GetCurrentVersionNumber(transaction);
                var fileNameWithOutVersionAndExtension = defaultDocFileName.Replace(DocumentExtension, "");

                foreach (var f in directoryInfo.GetFiles())
                {
                    bool isCurrent = false;
                    if (f.Name == defaultDocFileName)
                    {
                        if (currVersion == 0)
                        {
                            isCurrent = true;
                        }
                        // The unsuffixed default file always counts as version 0, current only
                        // when the factory reports 0.
                        fileList.Add(new DocumentVersionInfo(0, f.LastWriteTime, isCurrent));
                        continue;
                    }

                    if (f.Name.StartsWith(fileNameWithOutVersionAndExtension + "_v"))
                    {
                        // Replace removes every occurrence of the base and extension, not only the
                        // leading and trailing ones.
                        string versionStr = f.Name.Replace(fileNameWithOutVersionAndExtension + "_v", "").Replace(DocumentExtension, "");
                        int version = 0;
                        if (int.TryParse(versionStr, out version))
                        {
                            if (version == currVersion)
                            {
                                isCurrent = true;
                            }
                            fileList.Add(new DocumentVersionInfo(version, f.LastWriteTime, isCurrent));
                        }
                    }
                }
            }

            return fileList;
        }

        /// <summary>
        /// Returns int.MinValue when no template files are found, so callers must treat that value
        /// as "none".
        /// </summary>
        public int GetMaxDocumentVersion(IDbTransaction transaction)
        {
            int ret = int.MinValue;
            var versions = GetVersionNumbers(transaction);
            foreach (var v in versions)
            {
                if (v.VersionNumber > ret)
                {
                    ret = v.VersionNumber;
                }
            }
            return ret;
        }
        #endregion

        #region "Свойства"

        public DocumentFormats DocumentFormat { get; private set; }

        public string DocumentTemplateFileName
        {
            get
            {
                return DocumentsFactory.GetVersionDocumentFileName(DocumentType, DocumentFormat, DocumentVersion, LegalType, CollateralType);
            }
        }

        public bool DocumentTemplateExists
        {
            get
            {
                return File.Exists(DocumentTemplateFilePath);
            }
        }

        public string DocumentTemplateFilePath
        {
            get
            {
                // Always uses a backslash separator, whatever the platform.
                return _templatesFolder + @"\" + DocumentTemplateFileName;
            }
        }

        public string FilePrefix
        {
            get
            {
                return DocumentsFactory.GetDocumentPrefix(DocumentType);
            }
        }

        public Guid DocumentUniqKey
        {
            get
            {
                return _documentUniqKey;
            }
        }

        /// <summary>
        /// Any other format throws, and so do GetVersionNumbers and GetResultFileName, which read
        /// this property.
        /// </summary>
        public string DocumentExtension
        {
            get
            {
                switch (DocumentFormat)
                {
                    case DocumentFormats.DOCX:
                        {
                            return ".docx";
                        }
                    case DocumentFormats.HTML:
                        {
                            return ".html";
                        }
                    case DocumentFormats.XLS:
                        {
                            return ".xls";
                        }
                    default:
                        {
                            throw new Exception("DocumentExtension: неизвестный формат документа");
                        }
                }
            }
        }
        #endregion "Свойства"

        #region "Функции"

        /// <summary>
        /// Example: title "Акт", contract number "12/5" and a GUID beginning "a3" give
        /// "Акт-№12/5-a3", then "Акт-№12-5-a3.docx". An empty title falls back to FilePrefix.
        /// </summary>
        public string GetResultFileName(string documentTitle)
        {
            var tmpPrefix = documentTitle;
            if (string.IsNullOrEmpty(tmpPrefix))
            {
                tmpPrefix = FilePrefix;
            }

            // Only two characters of the GUID are used, so two documents for the same contract can
            // still get the same name.
            var str = _documentUniqKey.ToString().Substring(0, 2);
            var resFileName = "";
            if (_di != null)
            {
                resFileName = tmpPrefix + "-№" + _di.StringNumber + "-" + str;
            }
            else
            {
                resFileName = tmpPrefix + "-" + str;
            }

            resFileName = ReplaceStoppedSings(resFileName);

            // Truncation happens before the extension is appended, so the extension survives, but
            // a long title or number can cut off the GUID characters.
            if (resFileName.Length > 50)
            {
                resFileName = resFileName.Substring(0, 50);
            }
            resFileName += DocumentExtension;
            return resFileName;
        }

        /// <summary>
        /// Replaces each listed character with a hyphen; null or empty input is returned unchanged.
        /// </summary>
        public static string ReplaceStoppedSings(string inputString)
        {
            char[] stopedSings = new char[] { ',', '.', '/', ':', '*', '?', '"', '<', '>', '|', ' ', '+' };
            if (!string.IsNullOrEmpty(inputString))
            {
                foreach (var s in stopedSings)
                {
                    inputString = inputString.Replace(s, '-');
                }
            }
            return inputString;
        }
        #endregion "Функции"
    }
}
