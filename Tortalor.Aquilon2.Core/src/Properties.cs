/*
 * Holds two type converters that turn a dictionary of groups or items into a one-line text with a
 * count and the titles. It also holds an image property that keeps width, height, alt text and a
 * file name in the first ImageInfo of the base XML item list. That property mirrors each of these
 * values into a cached nullable field, and its setters create the list and item when they are
 * missing. Its file methods build paths of the form root/catalog_{CatalogId}/{ImageData or
 * ImageGroupData}/{name}. InitFileProperty reads the image size and sets the name, then UploadFile
 * creates the folders through CheckPath and copies the file. ImageInfo reads and writes its four
 * fields as XML attributes.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Collections.Generic;
using Tortalor.KORM;
namespace Tortalor.Aquilon2.Core
{
	/// <summary>
	/// Summary description for GroupCollectionTypeConverter.
	/// </summary>
	public class GroupCollectionTypeConverter : TypeConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// The test is made on context.Instance, not on the value, so context must not be null
			// here.
			if (context.Instance is Dictionary<long, Group> && destinationType == typeof(string))
			{
				return true;
			}
			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo( ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if ((value is Dictionary<long, Group>) && destinationType == typeof(string))
			{
				StringBuilder tmp = new StringBuilder();
				Dictionary<long, Group> coll = (Dictionary<long, Group>)value;
				// For example, two groups titled A and B give "Всего: 2, Названия: A, B", and an
				// empty dictionary gives "Всего: 0".
				tmp.AppendFormat("Всего: {0}", coll.Count.ToString());
				if (coll.Count > 0)
					tmp.Append(", Названия: ");
				
				foreach (Group prop in coll.Values)
				{
					tmp.Append(prop.Title + ", ");
				}
				// Drops the trailing ", " that the loop appends after the last title.
				if (coll.Count > 0)
					tmp.Remove(tmp.Length - 2, 2);
				return tmp.ToString();
			}
			
			return base.ConvertTo (context, culture, value, destinationType);
		}
	}

	/// <summary>
	/// Produces the same format as the group converter, but for items.
	/// </summary>
	public class ItemCollectionTypeConverter : TypeConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (context.Instance is System.Collections.Generic.Dictionary<long, Item> && destinationType == typeof(string))
			{
				return true;
			}
			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo( ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			// The output format and the trailing-separator removal are the same as in the group
			// converter.
			if ((value is System.Collections.Generic.Dictionary<long, Item> ) && destinationType == typeof(string))
			{
				StringBuilder tmp = new StringBuilder();
                Dictionary<long, Item> coll = (Dictionary<long, Item>)value;
				tmp.AppendFormat("Всего: {0}", coll.Count.ToString());
				if (coll.Count > 0)
					tmp.Append(", Названия: ");
				
				foreach (Item prop in coll.Values)
				{
					tmp.Append(prop.Title + ", ");
				}
				if (coll.Count > 0)
					tmp.Remove(tmp.Length - 2, 2);
				return tmp.ToString();
			}
			
			return base.ConvertTo (context, culture, value, destinationType);
		}
	}
	
	[ClassMap("Properties_{CatalogId}")]	
	[Serializable]
	public class ImageProperty : XMLProperty
	{
		/// <summary>
		/// These are cached copies of the fields of item 0 in the base list. Null means the value
		/// has not been read from the list yet.
		/// </summary>
		[PropertyValue]
		private int? _width;
		[PropertyValue]
		private int? _height;
		[PropertyValue]
		private string _alt;
		[PropertyValue]
		private string _extension;
		
		public ImageProperty():base()
		{
			// Seeds the base list with one empty ImageInfo, because the accessors below read item
			// 0 and cast it to ImageInfo.
			Init("''", PropertyType.ImageProperty);
			base.TypedValue = new List<XMLItem>();
			base.TypedValue.Add(new ImageInfo());
			ObjectIsLast = true;
		}
		
		public ImageProperty(ContentLanguage currentLanguage):base(currentLanguage)
		{
			Init("''", PropertyType.ImageProperty );
			base.TypedValue = new List<XMLItem>();
			base.TypedValue.Add(new ImageInfo());
			ObjectIsLast = true;
		}

		public ImageProperty(ContentLanguage currentLanguage,long catalogId):base(currentLanguage,catalogId)
		{
			Init("''", PropertyType.ImageProperty );
			base.TypedValue = new List<XMLItem>();
			base.TypedValue.Add(new ImageInfo());
			ObjectIsLast = true;
		}

		public ImageProperty(ContentLanguage currentLanguage,long catalogId, long id):base(currentLanguage,catalogId, id)
		{
			Init("''", PropertyType.ImageProperty );
			base.TypedValue = new List<XMLItem>();
			base.TypedValue.Add(new ImageInfo());
			ObjectIsLast = true;
		}

		/// <summary>
		/// This constructor neither seeds the list nor calls Init. It relies on the value argument
		/// passed to base.
		/// </summary>
		public ImageProperty(long id, string title, string description, string metaTitle, string metaDescription, string metaKeywords, DateTime creationDate, 
		          ContentLanguage currentLanguage, User lastChangeAuthor, long lastChangeAuthorId, DateTime lastModification,
		          User owner, long ownerId, long sortIndex, EntityMetaStatus metaStatus, long catalogId, long groupId,
		          PropertyType ptype, object value, PropertiesGroup group, bool isGlobal, bool isLigual, bool isMain, bool isGroup, 
		          long  holderId, string additionalInfo, string defaultValue, string alias, bool isRequired, bool isUnique, bool isSystem) :
		base( id,  title,  description,  metaTitle,  metaDescription,  metaKeywords,  creationDate, 
		     currentLanguage,  lastChangeAuthor,  lastChangeAuthorId,  lastModification, 
		     owner, ownerId, sortIndex,  metaStatus, catalogId, groupId, 
		     ptype,  value,  group,  isGlobal,  isLigual,  isMain,  isGroup, 
					 holderId,  additionalInfo,  defaultValue,  alias,  isRequired,  isUnique,  isSystem)
		{
		}

		public override object Clone() 
		{
			// The cached width, height, alt and name fields are not passed on; the clone gets them
			// only through _value.
			return new ImageProperty(_ID,_title.Clone().ToString(),_description.Clone().ToString(), 
				_metaTitle.Clone().ToString(), _metaDescription.Clone().ToString(), 
				_metaKeywords.Clone().ToString(), _creationDate, 
				_currentLanguage, null, _lastChangeAuthorId, _lastModification, 
				null, _ownerId, _sortIndex, _metaStatus, _catalogId, _propertiesGroupId, 
				_ptype, _value, null, _isGlobal, _isLingual, _isMain, _isGroup, 
				_holderId, _additionalInfo, _systemDefaultValue, _alias, _isRequired, _isUnique, _isSystem);
		}

		#region NotSaved
		public static string FilePrefix = "img_"; 
		[PropertyMap(Ignore = true)]
        public string FilesFolder
        {
            get
            {
                // Group properties keep their files in a separate folder from ordinary ones.
                if (IsGroup)
                {
                    return "ImageGroupData";
                }
                return "ImageData";
            }
        }
		public static string GetCurrentDateFolderName() 
		{
			// The month and the day are zero-padded to two digits, so month 3 and day 5 give
			// "_03_05" after the year.
			return DateTime.Now.Year + "_" + (
			        DateTime.Now.Month < 10 ? "0" + DateTime.Now.Month.ToString() :
			        DateTime.Now.Month.ToString())  + "_" +
			        (DateTime.Now.Day < 10 ? "0" + DateTime.Now.Day.ToString() :
			        DateTime.Now.Day.ToString());
		}
        [PropertyMap(Ignore = true)]
        public string ImageName
        {
        	get 
        	{ 
        		// Returns the full stored file name, whereas Extension returns only the part after
        		// the last dot.
        		if ((_extension == null) && base.TypedValue != null && base.TypedValue.Count > 0)
        		{
        			_extension = ((ImageInfo)base.TypedValue[0]).Extension;
        		}
        		return _extension;
        	}
        }
		[PropertyMap(Ignore = true)]
        public string ImagePath 
        {
        	get 
        	{
        		// Builds a path that starts at the site root. For example, CatalogId 7, a
        		// non-group property and the name "a.jpg" give "/catalog_7/ImageData/a.jpg".
        		return "/catalog_" + CatalogId + "/" + FilesFolder + "/" + ImageName;
        	}
        }
        /// <summary>
        /// This string property hides the base TypedValue, which is why the rest of the class
        /// writes base.TypedValue to reach the item list.
        /// </summary>
        [PropertyMap(Ignore = true)]
        public string TypedValue
        {
        	get 
        	{
        		// Returns an empty string when the name has no dot. Otherwise it returns the path
        		// without a leading slash and with backslashes turned into forward slashes, such
        		// as "catalog_7/ImageData/photo.png".
        		if (!String.IsNullOrEmpty(Extension))
        		{
        			return "catalog_" + CatalogId + "/" + FilesFolder + "/" + ImageName.Replace(@"\", "/");
        		}
        		return "";
        	}
        }
        #endregion
        #region Backward Compability
        
        [PropertyMap(Ignore = true)]
        public override object ObjectValue
        {
        	set
        	{
        		// The comparison is by reference on object. The value must be a string, because it
        		// is cast with "as" and then Contains is called on it.
        		if (base.ObjectValue != value)
				{
					IsChanged = true;
				}
				// Text containing "<Height>" is passed to SetComplexValue. The current Width,
				// Height, Alt and ImageName are then packed into a new single-item list. Any other
				// text goes to the base setter unchanged.
				if ((value as string).Contains("<Height>"))
				{
					string tmpVal = value.ToString();
					SetComplexValue(tmpVal);
					ImageInfo ii = new ImageInfo(Width, Height, Alt, ImageName);
					List<XMLItem> xmlItems = new List<XMLItem>();
					xmlItems.Add(ii);
					base.ObjectValue = xmlItems;
				}
				else 
				{
					base.ObjectValue = value;
				}
        	}
        }
        [PropertyMap(Ignore = true)]
        public override string StringValue
        {
        	get 
        	{
        		// Returns the relative path from the hiding TypedValue. This class does not
        		// override the setter.
        		return TypedValue;
        	}
        }
        [ComplexValue]
        [PropertyMap(Ignore = true)]
        public int Width
        {
        	get 
        	{ 
        		// Reads item 0 only while the cache is null, so later changes to the list do not
        		// refresh a cache that is already filled. If there is no list or no item, the
        		// getter returns 0.
        		if ((_width == null )&& base.TypedValue != null && base.TypedValue.Count > 0) 
        		{
        			_width = ((ImageInfo)base.TypedValue[0]).Width;
        		}
        		return (_width == null ? 0 : (int)_width);
        	}
        	set
        	{
        		// The comparison is between an int? and an int, so an empty cache always counts as
        		// a change. A null cache set to 0 therefore sets IsChanged.
        		if (_width != value)
        		{
        			IsChanged = true;
        		}
        		_width = value;
        		// Creates the list and item 0 when they are missing, then writes through to item 0
        		// so the cache and the item agree.
        		if (base.TypedValue == null)
        		 {
        		 	base.TypedValue = new List<XMLItem>();
        		 }
        		 if (base.TypedValue.Count == 0) 
        		 {
        		 	base.TypedValue.Add(new ImageInfo());
        		 }
        		 ((ImageInfo)base.TypedValue[0]).Width = value;
        		 ObjectIsLast = true;
        	}
        } 
        [ComplexValue]
        [PropertyMap(Ignore = true)]
        public int Height
        {
        	get 
        	{ 
        		// Works the same way as the Width getter: it is filled once from item 0 and
        		// returns 0 when there is nothing to read.
        		if ((_height == null) && base.TypedValue != null && base.TypedValue.Count > 0)
        		{
        			_height = ((ImageInfo)base.TypedValue[0]).Height;
        		}
        		return (_height == null ? 0 : (int)_height);
        	}
        	set
        	{
        		if (_height != value)
        		{
        			IsChanged = true;
        		}
        		_height = value;
        		if (base.TypedValue == null)
        		 {
        		 	base.TypedValue = new List<XMLItem>();
        		 }
        		 if (base.TypedValue.Count == 0) 
        		 {
        		 	base.TypedValue.Add(new ImageInfo());
        		 }
        		 ((ImageInfo)base.TypedValue[0]).Height = value;
        		 ObjectIsLast = true;
        		
        	}
        }
        [ComplexValue]
        [PropertyMap(Ignore = true)]
        public string Alt
        {
        	get 
        	{
        		// Fills the cache from item 0 only while it is null. The getter returns null when
        		// there is nothing to read.
        		if ((_alt == null) && base.TypedValue != null && base.TypedValue.Count > 0)
        		{
        			_alt = ((ImageInfo)base.TypedValue[0]).Alt;
        		}
        		return _alt;
        	}
        	set
        	{
        		if (_alt != value)
        		{
        			IsChanged = true;
        		}
        		_alt = value;
        		if (base.TypedValue == null)
        		 {
        		 	base.TypedValue = new List<XMLItem>();
        		 }
        		 if (base.TypedValue.Count == 0) 
        		 {
        		 	base.TypedValue.Add(new ImageInfo());
        		 }
        		 ((ImageInfo)base.TypedValue[0]).Alt = value;
        		 ObjectIsLast = true;
        	}
        }
        [ComplexValue]
        [PropertyMap(Ignore = true)]
        public string Extension
        {
        	get 
        	{
        		// Returns an empty string without caching when the list is null. Unlike the other
        		// getters, it reads item 0 only when that item is an ImageInfo.
        		if (_extension == null)
        		{
	        		if (base.TypedValue == null)
	        		{
	        			return "";
	        		}
	        		if (base.TypedValue != null && base.TypedValue.Count > 0 && base.TypedValue[0] is ImageInfo)
	        		{
	        			_extension = ((ImageInfo)base.TypedValue[0]).Extension;
	        		}
        		}
        		string tmp = "";
        		if (!String.IsNullOrEmpty(_extension))
        		{
        			// Keeps only the text after the last dot. "photo.jpg" gives "jpg", "a.tar.gz"
        			// gives "gz", and "noext" gives an empty string.
        			int index = _extension.LastIndexOf(@".");
        			if (index > -1)
        			{
        				tmp = _extension.Substring(index + 1, _extension.Length - (index + 1));
        			}
        		}
        		return tmp;
        	}
        	set
        	{
        		if (_extension != value)
        		{
        			IsChanged = true;
        		}
        		// Stores the full name as given. ImageName returns it unchanged, and UploadFile
        		// uses it as the target file name.
        		_extension = value;
        		if (base.TypedValue == null)
        		 {
        		 	base.TypedValue = new List<XMLItem>();
        		 }
        		 if (base.TypedValue.Count == 0) 
        		 {
        		 	base.TypedValue.Add(new ImageInfo());
        		 }
        		 ((ImageInfo)base.TypedValue[0]).Extension = _extension;
        		 ObjectIsLast = true;
        	}
        }
        #endregion
        
        #region KORM
        public override string _systemColumnType
        {
            get
            {
                // Global properties report varchar(8000); all others report StringData.
                if (IsGlobal)
                {
                    return "varchar(8000)";
                }
                return "StringData";
            }
            set { }
        }
        #endregion

		#region Функции Бизнес Логики
		/// <summary>
		/// Returns false when the folders cannot be created, when the target falls outside the
		/// files folder, or when the copy throws.
		/// </summary>
		public bool UploadFile(string filePath, string portalRootFolder)
		{
			if (CheckPath(portalRootFolder))
			{
				try 
				{
					string newFilePath = portalRootFolder + "/catalog_" + CatalogId + "/" + FilesFolder + "/" + ImageName;
					if (!IsInsideFilesFolder(portalRootFolder, newFilePath))
					{
						return false;
					}
					FileInfo delFi = new FileInfo(newFilePath);
					
					if (delFi.Exists)
					{
						// An existing target is deleted first, because File.Copy without the
						// overwrite flag throws when the target already exists.
						delFi.Delete();
					}
					File.Copy(filePath, newFilePath);
					return true;
				}
				catch 
				{
					return false;
				}
			}
			
			return false;
		}
		
		private bool IsInsideFilesFolder(string portalRootFolder, string filePath)
		{
			// The trailing separator stops a sibling folder such as ImageData2 from passing the
			// prefix test. Both paths are normalised, so a name like "../x.jpg" resolves outside
			// the folder and is rejected. The comparison ignores case.
			string baseDir = Path.GetFullPath(portalRootFolder + "/catalog_" + CatalogId + "/" + FilesFolder)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(filePath);
			return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
		}
		
		public bool DeleteFile(string portalRootFolder)
		{
			bool result = false;
			if (CheckPath(portalRootFolder))
			{
				try 
				{
					string newFilePath = portalRootFolder + "/catalog_" + CatalogId + "/" + FilesFolder + "/" + ImageName;
					
					FileInfo delFi = new FileInfo(newFilePath);
					
					// The file is deleted only when it lies inside the catalog's files folder, as
					// UploadFile requires; then the stored metadata is cleared.
					if (delFi.Exists && IsInsideFilesFolder(portalRootFolder, newFilePath))
					{
						delFi.Delete();
					}
					// Clearing the name also empties ImageName and TypedValue. Alt text is kept,
					// and IsChanged is set only for values that actually differ.
					Extension = "";
					Height = 0;
					Width = 0;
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
        
		/// <summary>
		/// Creates the catalog folder and then its files folder. It must run before any copy,
		/// because File.Copy does not create directories. Any exception, such as a missing
		/// permission, gives false.
		/// </summary>
		public bool CheckPath(string portalRootFolder)
		{
			try 
			{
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

		public bool InitFileProperty(string filePath, string portalRootFolder, string newFileName) 
		{
			bool result = false;
			try
			{
			
				// A source path with no dot returns false, and no property value is changed.
				if (filePath.LastIndexOf(".") > -1) 
				{
					try 
					{
						// Image.FromFile keeps the source file locked until the image is disposed,
						// so it is disposed before the copy below.
						using (Image img = Image.FromFile(filePath))
						{
							Width = img.Width;
							Height = img.Height;
						}
					}
					catch (Exception ex) 
					{
						// When the file cannot be read as an image, the error is discarded. Width
						// and height keep their earlier values, and the upload is still attempted.
						ex.ToString();
					}
					// The new file name becomes the stored name, and from it UploadFile builds the
					// target path.
					Extension = newFileName;
					// The upload result is returned, so this method returns false when the copy
					// fails.
					result = UploadFile(filePath, portalRootFolder);
				}
			}
			catch (Exception ex)
			{
				ex.ToString();
			}
			return result;
		}
		#endregion
    }
    /// <summary>
    /// Holds the image fields that the image property reads and writes at list index 0.
    /// </summary>
    public class ImageInfo : XMLItem 
    {
    	private int _width;
    	private int _height;
    	private string _alt;
    	private string _extension;

        public int Width
        {
        	get 
        	{
        		return _width;
        	}
        	set
        	{
        		_width = value;
        	}
        }

        public int Height
        {
        	get 
        	{
        		return _height;
        	}
        	set
        	{
        		_height = value;
        	}
        }

        public string Alt
        {
        	get 
        	{
        		return _alt;
        	}
        	set
        	{
        		_alt = value;
        	}
        }
        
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
    	
		public ImageInfo() {}
    				
    	public ImageInfo(int width, int height, string alt, string extension) 
    	{
    		_width = width;
    		_height = height;
    		_alt = alt;
			_extension = extension;
    	}
    	
		protected override void ReadFields( System.Xml.XmlReader reader ) {
			// int.Parse throws when Width or Height is missing or not numeric. A missing Alt or
			// Extension becomes null.
			Width = int.Parse(reader["Width"]);
			Height = int.Parse(reader["Height"]);
			Alt = reader["Alt"];
			Extension = reader["Extension"];
		}

		protected override void WriteFields( System.Xml.XmlWriter writer ) {
			// Writes the same attribute names that ReadFields expects, so a written item can be
			// read back.
			writer.WriteAttributeString("Width", Width.ToString());
			writer.WriteAttributeString("Height", Height.ToString());
			writer.WriteAttributeString("Alt", Alt);
			writer.WriteAttributeString("Extension", Extension);
		}
    }
}
