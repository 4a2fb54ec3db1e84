using System;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace DRADELIN.Base.Common.Utils.MimeTypes
{
	public static class MimeTypesExtension
	{
		public static FileTypes ToFileType(this string mimeType)
		{
			if (mimeType == null)
			{
				throw new ArgumentNullException(nameof(mimeType));
			}

			// Only the part before the first '/' counts, lowercased, so "Image/PNG" gives "image"
			// and then FileTypes.Image; a value without a slash, such as "text", is used whole.
			var type = mimeType.ParseMainMimeType();
			switch (type)
			{
				case "application":
					return FileTypes.Application;
				case "audio":
					return FileTypes.Audio;
				case "example":
					return FileTypes.Example;
				case "image":
					return FileTypes.Image;
				case "message":
					return FileTypes.Message;
				case "model":
					return FileTypes.Model;
				case "multipart":
					return FileTypes.Multipart;
				case "text":
					return FileTypes.Text;
				case "video":
					return FileTypes.Video;
				default:
					// Any other top-level type, the empty string included, throws with the full
					// input as its message.
					throw new NotSupportedException(mimeType);
			}
		}

		/// <summary>
		/// The checks run Word, Excel, Pdf, Image, and the first that matches wins, so a MIME type
		/// accepted by two predicates gets the earlier result; if none matches the result is
		/// DocTypes.Unknown.
		/// </summary>
		public static DocTypes ToDocType(this string mimeType)
		{
			if (MimeTypeCollections.IsWord(mimeType))
			{
				return DocTypes.Word;
			}

			if (MimeTypeCollections.IsExcel(mimeType))
			{
				return DocTypes.Excel;
			}

			if (MimeTypeCollections.IsPdf(mimeType))
			{
				return DocTypes.Pdf;
			}

			if (MimeTypeCollections.IsImage(mimeType))
			{
				return DocTypes.Image;
			}

			return DocTypes.Unknown;
		}

		/// <summary>
		/// Matching is exact and case-sensitive on the extension without its dot, so "PDF" and
		/// ".pdf" both fall to the octet-stream default, as do null and the empty string.
		/// </summary>
		public static string ToMimeType(this string extension)
		{
			switch (extension)
			{
				// MS Office
				case "doc":
				case "dot":
					return MimeTypeCollections.WordOld;
				case "docx":
					return MimeTypeCollections.Word;
				case "dotx": 
					return MimeTypeCollections.WordTemplate;
				case "docm": 
					return MimeTypeCollections.WordMacro;
				case "dotm": 
					return MimeTypeCollections.WordMacroTemplate;

				// All six spreadsheet extensions, including the macro-enabled and binary ones,
				// share the single Excel constant.
				case "xls":
				case "xlt":
				case "xlsm":
				case "xlsb":
				case "xlsx":
				case "xltx":
					return MimeTypeCollections.Excel;

				case "pdf":
					return MimeTypeCollections.Pdf;

				// archives
				case "zip":
					return "application/zip";
				case "gzip":
					return "application/gzip";
				case "rar":
					return "application/x-rar-compressed";
				case "7z":
					return "application/x-7z-compressed";

				// text
				case "bat":
				case "cmd":
					return "text/cmd";
				case "css":
					return "text/css";
				case "xcss":
					return "text/xcss";
				case "html":
					return "text/html";
				case "xhtml":
					return "text/xhtml";
				case "csv":
					return MimeTypeCollections.Csv;
				case "javascript":
					return "text/javascript";
				case "php":
					return "text/php";
				case "xml":
					return "text/xml";
				case "txt":
					return "text/plain";

				// images 
				case "png":
					return MimeTypeCollections.Png;
				case "jpg":
				case "jpeg":
					return MimeTypeCollections.Jpeg;
				case "bmp":
					return MimeTypeCollections.Bmp;

				case "":
				default:
					return MimeTypeCollections.OctetStream;
			}
		}

		public static string ParseMainMimeType(this string mimeType)
		{
			if (mimeType == null)
			{
				throw new ArgumentNullException(nameof(mimeType));
			}

			// The input is cut at the first '/', so "" yields "" and "a/b/c" yields "a".
			return mimeType
				.Split('/')
				.First()
				.ToLower()
				.ToLower();
		}
	}
}
