/*
 * Holds the cookies of a logged-in session from Check.Logon and forwards catalog calls to Check's
 * static methods, keeping the error text of the most recent call in LastError.
 */
using System.Net;
using OBBELOR.Libs.SimpleHttp;
using Newtonsoft.Json;
using OBBELOR.Libs;
using OBBELOR.Libs.Text;
using Newtonsoft.Json.Linq;
using Ionic.Zip;
using System.Collections.Generic;
using DRADELIN.Finmonitoring.Classes;
using HtmlAgilityPack;

namespace DRADELIN.Finmonitoring
{
	public class CheckSession
	{
		protected CookieContainer _cookies = null;
		protected string _lastError = "";

		public CheckSession(CookieContainer cookies)
		{
			this._cookies = cookies;
		}

		public CatalogRecord GetCurrentCatalog(RosFinCatalogType catalogType)
		{
			return Check.GetActiveCatalog(catalogType, this._cookies, out this._lastError);
		}

		public List<TerrorRecord> GetList(RosFinCatalogType catalogType, string bufferFolder, out CatalogRecord currentCatalog)
		{
			List<TerrorRecord> list = new List<TerrorRecord>();
			// ParseCatalog receives the downloaded path even when the download failed and gave "",
			// and because it also writes _lastError, its error alone decides whether the list or
			// null is returned.
			list = CatalogRecord.ParseCatalog(Check.SimpleDownloadActiveCatalog(this._cookies, catalogType, bufferFolder, out this._lastError), catalogType, out currentCatalog, out this._lastError);
			if (string.IsNullOrEmpty(this._lastError)) { return list; }
			return null;
		}

		public string LastError { get { return this._lastError; } }

	}
}
