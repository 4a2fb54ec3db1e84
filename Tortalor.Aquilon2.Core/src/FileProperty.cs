/*
 * Represents a catalog property whose value is an uploaded file, tracked by its size and extension
 * rather than its content. Every disk location is built from CatalogId, a folder chosen by
 * IsGroup, the shared FilePrefix, the language, holder and property ids, and Extension.
 * InitFileProperty reads size and extension from an upload before DownloadFile writes the bytes,
 * since DownloadFile refuses an invalid extension. CheckPath creates the target folders before any
 * write or delete, and every disk method reports failure as false instead of throwing.
 */
using System;
using System.IO;
using Tortalor.KORM;

namespace Tortalor.Aquilon2.Core
{
	[Serializable]
	[ClassMap("Properties_{CatalogId}")]
	[ComplexValue]
	public class FileProperty : Property
	{
		[PropertyValue]
		private long _size;
		
		[PropertyValue]
		private string _extension = "";

		/// <summary>
		/// Shared by all instances and used in every name and path built below; changing it moves
		/// where every file property is looked up.
		/// </summary>
		public static string FilePrefix = "file_";
		
		//constructors
		public FileProperty()
		{
			Init("''", PropertyType.FileProperty);
		}
		
		public FileProperty(ContentLanguage currentLanguage) :
			base(currentLanguage)
		{
			Init("''", PropertyType.FileProperty);
		}
		
		public FileProperty(ContentLanguage currentLanguage, long catalogId) :
			base(currentLanguage, catalogId)
		{
			Init("''", PropertyType.FileProperty);
		}
		
		public FileProperty(ContentLanguage currentLanguage, long catalogId, long id) :
			base(currentLanguage, catalogId, id) 
		{
			Init("''", PropertyType.FileProperty);
		}

		public FileProperty(	Int64 id,   string title, string description, 
			  						string metaTitle, string metaDescription, string metaKeywords,
										DateTime creationDate, ContentLanguage currentLanguage, User lastChangeAuthor, Int64 lastChangeAuthorId, 
										DateTime lastModification, User owner, Int64 ownerId, Int64 sortIndex ,
										EntityMetaStatus metaStatus,
										Int64 catalogId, Int64 groupId,
										PropertyType ptype,	object value,
										PropertiesGroup group,
										bool isGlobal, bool isLigual,
										bool isMain, bool isGroup,
										Int64 holderId, string additionalInfo, string defaultValue, string alias, bool isRequired, bool isUnique, bool isSystem):
			base(id,  title,  description, 
				metaTitle,  metaDescription,  metaKeywords, 
				 creationDate,  currentLanguage,  lastChangeAuthor,  lastChangeAuthorId,  
				lastModification,  owner,  ownerId,  sortIndex , 
				 metaStatus, 
				 catalogId,  groupId,
				 ptype,	 value,
				 group,
				 isGlobal,	 isLigual,
				 isMain,	 isGroup,
				holderId,   additionalInfo,  defaultValue,  alias, 
				isRequired,  isUnique, isSystem)
		{
		}
		
		//public methods
		[PropertyMap(Ignore=true)]
		public string FilesFolder{get { return IsGroup ? "FileGroupData":"FileData"; } }
		
		[PropertyMap(Ignore=true)]
		public string TypedValue 
		{
			get
			{
				string folder = FilesFolder; 
				// Relative path, e.g. CatalogId 3, non-group, language 1, holder 10, id 25,
				// extension "jpg" gives "catalog_3/FileData/file_1_10_25.jpg"; an empty extension
				// still leaves a trailing dot.
				return "catalog_" + CatalogId + "/" + folder + "/" + FilePrefix + CurrentLanguage.ID.ToString() + "_" + HolderId.ToString() + "_" + ID.ToString() + "." + Extension;
			}
		}

		[PropertyMap(Ignore=true)]
		public string FileName
		{
			get 
			{
				// Unlike TypedValue, returns "" when no extension is set, so a property without an
				// upload has no file name.
				return string.IsNullOrEmpty(Extension) ? 
					"" : FilePrefix + CurrentLanguage.ID.ToString() + "_" + HolderId.ToString() + "_" + ID.ToString() + "." + Extension;
			}
		}
		
		public bool DeleteFile(string portalRootFolder)
		{
			bool result = false; 
			if (CheckPath(portalRootFolder))
			{
				try
				{
					// FileName is read before Extension is cleared below; clearing it first would
					// make the path point at the folder itself.
					FileInfo fi = new FileInfo(portalRootFolder + "/catalog_" + CatalogId + "/" + FilesFolder + "/" + FileName);
					if (fi.Exists)
					{
						fi.Delete();
					}
					// Clearing Extension makes FileName return "" afterwards, marking the property
					// as having no file.
					Extension = "";
					result = true;
				}
				catch
				{
					result = false;
				}
			}
			else
			{
				result = false;
			}
			return result;
		}

		[PropertyMap(Ignore=true)]
		public override object ObjectValue
		{
			get
			{
				return GetComplexValue();
			}
			set 
			{
				base.ObjectValue = value;
				// The incoming value goes to the base first; null or empty input is then replaced
				// by the current GetComplexValue result, so SetComplexValue always receives a
				// non-null string.
				if(value == null || value.ToString() == "")
				{
					value = GetComplexValue();
				}
				string obj = value.ToString();
				SetComplexValue(obj);
			}
		}
		
		[PropertyMap(Ignore=true)]
		public override string StringValue 
		{
			get
			{
				// Reports the relative file path, not the stored complex value.
				return this.TypedValue;
			}
		}
		
		[ComplexValue]
		[PropertyMap(Ignore=true)]
		public long Size
		{
			get
			{
				return _size;
			}
			set
			{
				_size = value;
			}
		}
		
		[ComplexValue]
		[PropertyMap(Ignore=true)]
		public string Extension 
		{
			get
			{
				return _extension;
			}
			set
			{
				_extension = value;
			}
		}

		public override string _systemColumnType
		{
			// Global properties report the SQL type varchar(8000); the others report StringData;
			// the setter discards assignments.
			get { return IsGlobal ? "varchar(8000)" : "StringData"; }
			set {   }
		}

		public override object Clone()
		{
			return new FileProperty(_ID,  _title.Clone().ToString(), _description.Clone().ToString(), 
				_metaTitle.Clone().ToString(),  _metaDescription.Clone().ToString(),  _metaKeywords.Clone().ToString(), 
				_creationDate,  _currentLanguage, null,  _lastChangeAuthorId,  
				_lastModification, null,  _ownerId,  _sortIndex , 
				 _metaStatus, 
				 _catalogId,  _propertiesGroupId,
				 _ptype,	 _value,
				 null,
				 _isGlobal,	 _isLingual,
				 _isMain,	 _isGroup,
				_holderId,   _additionalInfo,  _systemDefaultValue,  _alias, 
				_isRequired,  _isUnique, _isSystem);
		}

		//protected methods
		protected bool CheckPath(string portalRootFolder)
		{
			try
			{
				// Creates catalog_<id> and then its FileData or FileGroupData subfolder if
				// missing; any I/O or permission error yields false.
				DirectoryInfo di = new DirectoryInfo(portalRootFolder + "/catalog_" + CatalogId);
				if (!di.Exists)
				{
					di.Create();
				}
				di = new DirectoryInfo(di.FullName + "/" + FilesFolder);
				if (!di.Exists)
				{
					di.Create();
				}
				return true;
			}
			catch
			{
				return false;
			}
		}
		
		public void InitFileProperty(Stream fileStream, string originalFileName)
		{
			if (fileStream != null)
			{
				Size = fileStream.Length;
			}
			// Searching for the dot only after the last slash or backslash ignores dots in folder
			// names: "C:\a.b\report" yields no extension, while "photo.jpeg" (start 0, dot at 5)
			// yields "jpeg".
			int start = originalFileName.LastIndexOfAny(new[] { '/', '\\' }) + 1;
			int pos = originalFileName.LastIndexOf(".");
			if (pos > -1 && pos >= start)
			{
				string extension = originalFileName.Substring(pos +1, originalFileName.Length - (pos +1));
				// "name." gives an empty extension, which passes the check; a rejected or missing
				// extension leaves the previous Extension in place.
				if (IsValidExtension(extension))
				{
					Extension = extension;
				}
			}
			// Pushes the new size and extension into the stored value through the ObjectValue
			// setter.
			ObjectValue = GetComplexValue();
		}

		private static bool IsValidExtension(string extension)
		{
			// Rejects null and any character from Path.GetInvalidFileNameChars, such as a path
			// separator; an empty string passes.
			return extension != null && extension.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
		}

		public bool DownloadFile(string filePath, string portalRootFolder)
		{
			if (IsValidExtension(Extension) && CheckPath(portalRootFolder))
			{
				var destination = portalRootFolder + "/catalog_" + CatalogId + "/" + FilesFolder + "/" + FilePrefix + CurrentLanguage.ID + "_" + HolderId + "_" + ID + "." + Extension;
				
				try
				{
					// File.Copy without an overwrite flag throws when the target exists, so the
					// old file is deleted first; any failure returns false.
					if(File.Exists(destination)) // overwrite file
						File.Delete(destination);

					File.Copy(filePath, portalRootFolder + "/catalog_" + CatalogId + "/" + FilesFolder + "/" + FilePrefix + CurrentLanguage.ID + "_" + HolderId + "_" + ID + "." + Extension);
					return true;
				}
				catch
				{
					return false;
				}
			}
			return false;
		}
		
		public bool DownloadFile(Stream fileStream, string portalRootFolder)
		{
			// Requires a non-empty stream; FileMode.Create truncates any existing file of the same
			// name.
			if (fileStream != null && fileStream.Length > 0 && IsValidExtension(Extension) && CheckPath(portalRootFolder))
			{
				try
				{
					FileStream fs = File.Open(portalRootFolder + "/catalog_" + CatalogId + "/" + FilesFolder + "/" + FilePrefix + CurrentLanguage.ID + "_" + HolderId + "_" + ID + "." + Extension, FileMode.Create);
					byte[] bytes = new byte[fileStream.Length];
					fileStream.Read(bytes, 0, bytes.Length);
					BinaryWriter bw = new BinaryWriter(fs);
					bw.Write(bytes, 0, bytes.Length);
					fs.Flush();
					fs.Close();
					return true;
				}
				catch
				{
					return false;
				}
			}
			return false;
		}
	}
}
