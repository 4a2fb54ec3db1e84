using System;
using System.Security;

namespace DRADELIN.Base.Documents
{
    /// <summary>
    /// Одна версия шаблона документа: номер, дата файла и признак текущей версии
    /// </summary>
    public class DocumentVersionInfo
    {
        public DocumentVersionInfo(int versionNumber, DateTime date, bool isCurrent)
        {
            VersionNumber = versionNumber;
            Date = date;
            IsCurrent = isCurrent;
        }

        public int VersionNumber { get; private set; }

        public DateTime Date { get; private set; }

        public bool IsCurrent { get; private set; }

        /// <summary>
        /// Элемент списка версий для ответа сервиса: &lt;version number="1" date="..." current="1"/&gt;
        /// </summary>
        public string Xml
        {
            get
            {
                return "<version number=\"" + VersionNumber + "\" date=\"" + SecurityElement.Escape(Date.ToString("dd.MM.yyyy HH:mm:ss")) + "\" current=\"" + (IsCurrent ? 1 : 0) + "\"/>";
            }
        }
    }
}
