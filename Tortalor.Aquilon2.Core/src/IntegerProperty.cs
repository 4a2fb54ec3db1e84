/*
 * An integer property that keeps its value in one 64-bit field marked PropertyValue. Every
 * constructor except the full one calls Init with "0" and the integer property type. TypedValue,
 * ObjectValue and StringValue all read and write that same field, and each sets IsChanged only
 * when the new value differs from the old one. The KORM column type depends on IsGlobal, and Clone
 * rebuilds the object through the full constructor.
 */
using System;
using Tortalor.KORM;

namespace Tortalor.Aquilon2.Core
{
	/// <summary>
	/// Summary description for IntegerProperty.
	/// </summary>
	[ClassMap("Properties_{CatalogId}")]
	[Serializable]
	public class IntegerProperty : Property
	{
		/// <summary>
		/// The only stored value. The three accessors below are marked Ignore and all work on this
		/// field.
		/// </summary>
		[PropertyValue]
        private long _longValue;

	    public IntegerProperty():base()
		{
            Init("0", PropertyType.IntegerProperty);
		}
		
		public IntegerProperty(ContentLanguage currentLanguage):base(currentLanguage)
		{
		    Init("0", PropertyType.IntegerProperty);
		}

		public IntegerProperty(ContentLanguage currentLanguage,long catalogId):base(currentLanguage,catalogId)
		{
		    Init("0", PropertyType.IntegerProperty);
		}

		public IntegerProperty(ContentLanguage currentLanguage,long catalogId, long id):base(currentLanguage,catalogId, id)
		{
		    Init("0", PropertyType.IntegerProperty);
		}
		
		/// <summary>
		/// Unlike the shorter constructors, this one does not call Init, so the type and default
		/// value come only from the arguments.
		/// </summary>
		public IntegerProperty(long id, string title, string description, string metaTitle, string metaDescription, string metaKeywords, DateTime creationDate, 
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

        [PropertyMap(Ignore = true)]
        public long TypedValue
		{
			get 
			{
				return _longValue;
			}
			set
			{
				if (_longValue != value)
				{
					IsChanged = true;
				}
				_longValue = value;
			}
		}
		
		[PropertyMap(Ignore = true)]
		public override object ObjectValue
		{
			get
			{
				return _longValue;
			}
			set
			{
				// A boxed long is unboxed directly. Anything else is unboxed as int, so a boxed
				// int 5 becomes 5L, while a boxed short, a string or null throws before the field
				// is touched.
				long tmp = 0;
				if (value is long) 
				{
					tmp = (long)value;
				}
				else
				{
					tmp = (int)value;
				}
				
				if (_longValue != tmp)
				{
					IsChanged = true;
				}
				_longValue = tmp;
			}
		}
		[PropertyMap(Ignore = true)]
		public override string StringValue
		{
			get
			{
				return _longValue.ToString();
			}
			set
			{
				// Int64.Parse throws on null, on non-numeric text or on values outside the long
				// range, and it runs before the assignment, so a failed parse leaves the field
				// unchanged. For example, "42" against a stored 7 sets IsChanged and stores 42.
				if (_longValue != Int64.Parse(value))
				{
					IsChanged = true;
				}
				_longValue = Int64.Parse(value);
			}
		}
        
        #region KORM
        public override string _systemColumnType
        {
            get
            {
                // Global properties report the SQL type bigint; all others report IntData. The
                // setter ignores assignments.
                if (IsGlobal)
                {
                    return "bigint";
                }
                return "IntData";
            }
            set { }
        }
        #endregion
        
        public override object Clone() 
        {	
        	// The author, owner and group objects are passed as null, so only their ids survive.
        	// Calling Clone on a null title or meta field would throw.
        	return new IntegerProperty(_ID,_title.Clone().ToString(),_description.Clone().ToString(), 
				_metaTitle.Clone().ToString(), _metaDescription.Clone().ToString(), 
				_metaKeywords.Clone().ToString(), _creationDate, 
				_currentLanguage, null, _lastChangeAuthorId, _lastModification, 
				null, _ownerId, _sortIndex, _metaStatus, _catalogId, _propertiesGroupId, 
				_ptype, _value, null, _isGlobal, _isLingual, _isMain, _isGroup, 
				_holderId, _additionalInfo, _systemDefaultValue, _alias, _isRequired, _isUnique, _isSystem);
        }
	}
}
