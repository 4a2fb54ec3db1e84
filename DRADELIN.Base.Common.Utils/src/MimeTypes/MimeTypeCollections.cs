/*
 * Groups MIME type strings into image, Word, Excel and PDF sets, exposes each set as an
 * IEnumerable, and tests membership through string extension methods. Image, Excel and PDF checks
 * lower-case the input before comparing it with lower-case entries, while the Word check compares
 * without regard to case. A null input gives false in every check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRADELIN.Base.Common.Utils.MimeTypes
{
	public static class MimeTypeCollections
	{
		public const string WordOld = "application/msword"; // .doc, .dot
		public const string Word = "application/vnd.openxmlformats-officedocument.wordprocessingml.document"; // .docx
		public const string WordTemplate = "application/vnd.openxmlformats-officedocument.wordprocessingml.template"; // .dotx 
		public const string WordMacro = "application/vnd.ms-word.document.macroEnabled.12"; // .docm
		public const string WordMacroTemplate = "application/vnd.ms-word.template.macroEnabled.12"; // .dotm

		/// <summary>
		/// Every Excel extension maps to this one type, so the newer formats are not told apart.
		/// </summary>
		public const string Excel = "application/vnd.ms-excel"; // .xls, .xlt, .xlsm, .xlsb, .xlsx, .xltx

		public const string Csv = "text/csv";

		public const string Pdf = "application/pdf";

		public const string OctetStream = "application/octet-stream";

		public const string Png = "image/png";
		public const string Jpeg = "image/jpeg";
		public const string Bmp = "image/bmp";

		private static readonly List<string> ImagesCollection = new List<string> { Png, Jpeg, Bmp };

		public static IEnumerable<string> Images => ImagesCollection;

		public static bool IsImage(this string instance)
		{
			// Matching is case-insensitive only because the list entries are already lower case.
			return ImagesCollection.Contains(instance?.ToLowerInvariant());
		}

		private static readonly List<string> WordCollection = new List<string>
		{
			WordOld,
			Word,
			WordTemplate,
			WordMacro,
			WordMacroTemplate
		};

		public static IEnumerable<string> WordDocuments => WordCollection;

		public static bool IsWord(this string instance)
		{
			// The macro-enabled entries contain upper-case letters, so lower-casing the input as
			// the other checks do would miss them; the ordinal case-insensitive comparer matches
			// "application/vnd.ms-word.document.macroenabled.12" to WordMacro.
			return WordCollection.Contains(instance, StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Csv counts as an Excel document, so IsExcel("TEXT/CSV") is true after lower-casing.
		/// </summary>
		private static readonly List<string> ExcelCollection = new List<string> { Excel, Csv };

		public static IEnumerable<string> ExcelDocuments => ExcelCollection;

		public static bool IsExcel(this string instance)
		{
			return ExcelCollection.Contains(instance?.ToLowerInvariant());
		}

		private static readonly List<string> PdfCollection = new List<string> { Pdf };

		public static IEnumerable<string> PdfDocuments => PdfCollection;

		public static bool IsPdf(this string instance)
		{
			return PdfCollection.Contains(instance?.ToLowerInvariant());
		}
	}
}
