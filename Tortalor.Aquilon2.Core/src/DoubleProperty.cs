/*
 * Stores a numeric catalog property as a double, mapped to the Properties_{CatalogId} table. The
 * typed, object and string accessors all write the same _doubleValue field. Each marks the
 * property changed only when the new value differs by more than a tiny threshold. The string form
 * always uses the invariant culture, so text round-trips the same way whatever the server locale.
 * Clone copies every base field but drops object references.
 */
using System;
using System.Globalization;
using Tortalor.KORM;

namespace Tortalor.Aquilon2.Core
{
	[Serializable]
	[ClassMap("Properties_{CatalogId}")]
	public class DoubleProperty : Property
	{
		[PropertyValue] 
		private double _doubleValue;
		/// <summary>
		/// Tolerance for change detection: setting 1.0 over 1.0 leaves IsChanged untouched, while
		/// 1.5 over 1.0 (difference 0.5) sets it; the value is stored either way, and IsChanged is
		/// never reset here.
		/// </summary>
		private const double DoubleThreshold = 1e-24;

		//constructors
		public DoubleProperty()
		{
			Init("0", PropertyType.DoubleProperty);
		}
		
		public DoubleProperty(ContentLanguage currentLanguage) :
			base(currentLanguage)
		{
			Init("0", PropertyType.DoubleProperty);
		}

		public DoubleProperty(ContentLanguage currentLanguage, Int64 catalogId) :
			base(currentLanguage, catalogId)
		{
			Init("0", PropertyType.DoubleProperty);
		}
		
		public DoubleProperty(ContentLanguage currentLanguage, Int64 catalogId, Int64 id) :
			base(currentLanguage, catalogId, id) 
		{
			Init("0", PropertyType.DoubleProperty);
		}

		public DoubleProperty(	Int64 id,   string title, string description, 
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
		public double TypedValue
		{
			get{return _doubleValue;}
			set
			{
				if(Math.Abs(_doubleValue - value)>DoubleThreshold)
				{
					IsChanged = true;
				}
				_doubleValue = value;
			}
		}

		[PropertyMap(Ignore=true)]
		public override object ObjectValue
		{
			get{return _doubleValue;}
			set
			{
				double newValue = (double)Convert.ToDouble(value);
			    if (Math.Abs(_doubleValue - newValue) > DoubleThreshold)
				{
					IsChanged = true;
				}
				_doubleValue = newValue; 
			}
		}

		[PropertyMap(Ignore=true)]
		public override string StringValue 
		{
			get
			{
				return _doubleValue.ToString(CultureInfo.InvariantCulture);
			}
			set
			{
			    // Parses with the invariant culture to match the getter, so "2.5" always reads as
			    // two and a half; malformed or null text throws before the field changes.
			    double newValue = Double.Parse(value, CultureInfo.InvariantCulture);
			    if (Math.Abs(_doubleValue - newValue) > DoubleThreshold)
				{
					IsChanged = true;
				}
				_doubleValue = newValue; 
			}
		}

		public override string _systemColumnType
		{
			// Global properties report the SQL type float; the others report FloatData; the setter
			// discards assignments.
			get { return IsGlobal ? "float" : "FloatData"; }
			set { }
		}

		/// <summary>
		/// Rebuilds through the full constructor, keeping author, owner and group ids but passing
		/// null for the User and PropertiesGroup objects.
		/// </summary>
		public override object Clone()
		{
			return new DoubleProperty(_ID,  _title.Clone().ToString(), _description.Clone().ToString(), 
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
	}
}
