using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace DRADELIN.Finmonitoring.Classes
{
	/// <summary>
	/// One edition of a portal list. The portal fields (IDTerroristCatalog, the date and number of
	/// the edition, the download link and file key) come from the portal; CatalogName, SearchDate
	/// and SearchState describe a check of a client against this edition and are stored as JSON in
	/// the check log.
	/// </summary>
	public class CatalogRecord
	{
		public long IDTerroristCatalog { get; set; }
		public string TerroristCatalogDate { get; set; } = "";
		public string TerroristCatalogNumber { get; set; } = "";
		public bool IsActive { get; set; }
		public string DownloadUrl { get; set; } = "";
		public Guid XmlFileKey { get; set; }
		public RosFinCatalogType CatalogType { get; set; }
		public string CatalogName { get; set; } = "";
		public DateTime SearchDate { get; set; }
		public CatalogSearchState SearchState { get; set; }

		private static readonly string[] DateFormats = { "yyyy-MM-dd", "dd.MM.yyyy", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:sszzz" };

		/// <summary>
		/// Reads a downloaded list file: the edition date from its ДатаПеречня element and one
		/// record per Субъект, a person under ФЛ (ФИО, ДатаРождения, ИНН) or an organisation under
		/// ЮЛ (Наименование, ИНН, ОГРН). Returns null with error set when the file is missing, is no
		/// XML or has no edition date; currentCatalog then stays null.
		/// </summary>
		public static List<TerrorRecord> ParseCatalog(string xmlFullPath, RosFinCatalogType catalogType, out CatalogRecord currentCatalog, out string error)
		{
			error = "";
			currentCatalog = null;

			if (string.IsNullOrEmpty(xmlFullPath) || !System.IO.File.Exists(xmlFullPath))
			{
				error = "xml file not found";
				return null;
			}

			XDocument doc;
			try
			{
				doc = XDocument.Load(xmlFullPath);
			}
			catch (Exception ex)
			{
				error = "xml parse fail: " + ex.Message;
				return null;
			}

			var dateText = Value(doc.Root, "ДатаПеречня");
			DateTime date;
			if (!DateTime.TryParseExact(dateText, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
			{
				error = "catalog date not found";
				return null;
			}

			var list = new List<TerrorRecord>();
			foreach (var subject in doc.Root.Descendants().Where(x => x.Name.LocalName == "Субъект"))
			{
				var person = Child(subject, "ФЛ");
				var organisation = Child(subject, "ЮЛ");
				var data = person ?? organisation ?? subject;

				list.Add(new TerrorRecord
				{
					Id = Value(subject, "ИдСубъекта"),
					IsPerson = person != null,
					Name = person != null ? Value(person, "ФИО") : Value(data, "Наименование"),
					BirthDate = Value(data, "ДатаРождения"),
					Inn = Value(data, "ИНН"),
					Ogrn = Value(data, "ОГРН"),
				});
			}

			currentCatalog = new CatalogRecord
			{
				CatalogType = catalogType,
				TerroristCatalogDate = date.ToString("dd.MM.yyyy"),
				TerroristCatalogNumber = date.ToString("dd.MM.yyyy"),
				IsActive = true,
			};

			return list;
		}

		private static XElement Child(XElement element, string localName)
		{
			return element?.Elements().FirstOrDefault(x => x.Name.LocalName == localName);
		}

		/// <summary>
		/// The trimmed text of the first element of that name at any depth below, "" when absent.
		/// </summary>
		private static string Value(XElement element, string localName)
		{
			return element?.Descendants().FirstOrDefault(x => x.Name.LocalName == localName)?.Value.Trim() ?? "";
		}
	}
}
