/*
 * Models a catalog property whose value is a postal address. Every short constructor calls Init
 * with the default "''" and the AddressProperty type tag. Clone rebuilds the object through the
 * full constructor. StringValue is computed from the typed Address value rather than stored, and
 * Address.ToString turns an all-empty address into an empty string.
 */
namespace Tortalor.Aquilon2.Core
{
    #region Using

    using System;
    using Tortalor.KORM;
    using static Tortalor.KORM.ORM;

    #endregion

    #region AddressProperty

    /// <summary>
    /// The mapped table name is a template on CatalogId, so the table an instance maps to depends
    /// on its catalog id.
    /// </summary>
    [ClassMap("Properties_{CatalogId}")]
    [Serializable]
    public class AddressProperty : ObjectProperty<Address>
    {
        #region Constructors
		public AddressProperty()
		{
			// Each short constructor makes the same Init call, so every instance built without
			// explicit values gets the same default text and type tag.
			Init("''", PropertyType.AddressProperty);
		}
		public AddressProperty(ContentLanguage currentLanguage)
			:base(currentLanguage)
		{
			Init("''", PropertyType.AddressProperty);
		}
		public AddressProperty(ContentLanguage currentLanguage, long catalogId)
            : base(currentLanguage, catalogId)
		{
			Init("''", PropertyType.AddressProperty);
		}
		public AddressProperty(ContentLanguage currentLanguage, long catalogId, long id)
			:base(currentLanguage, catalogId, id)
		{
			Init("''", PropertyType.AddressProperty);
		}

		/// <summary>
		/// Full constructor used by Clone. It skips Init because the type tag and default value
		/// arrive as arguments and go straight to the base.
		/// </summary>
		public AddressProperty(long id, string title, string description, string metaTitle, string metaDescription,
			string metaKeywords, DateTime creationDate, ContentLanguage currentLanguage, User lastChangeAuthor,
			long lastChangeAuthorId, DateTime lastModification, User owner, long ownerId, long sortIndex,
			EntityMetaStatus metaStatus, long catalogId, long groupId, PropertyType ptype, object value,
			PropertiesGroup group, bool isGlobal, bool isLigual, bool isMain, bool isGroup, long holderId,
			string additionalInfo, string defaultValue, string alias, bool isRequired, bool isUnique, bool isSystem) : 
			base(id, title, description, metaTitle, metaDescription, metaKeywords, creationDate, currentLanguage, lastChangeAuthor,
			lastChangeAuthorId, lastModification, owner, ownerId, sortIndex, metaStatus, catalogId, groupId, ptype, value, group,
			isGlobal, isLigual, isMain, isGroup, holderId, additionalInfo, defaultValue, alias, isRequired, isUnique, isSystem)
        {
        } 
		#endregion

		public override object Clone()
		{
			// Clone is called on each of the five text fields, so none of them may be null.
			// String.Clone returns the same instance, which is harmless because strings are
			// immutable. The author and owner Users and the PropertiesGroup are passed as null, so
			// only their ids survive. _value is shared by reference.
			return new AddressProperty(_ID, this._title.Clone().ToString(), this._description.Clone().ToString(), 
				this._metaTitle.Clone().ToString(), this._metaDescription.Clone().ToString(), this._metaKeywords.Clone().ToString(), 
				this._creationDate, this._currentLanguage, null, this._lastChangeAuthorId, this._lastModification, 
				null, this._ownerId, this._sortIndex, this._metaStatus, this._catalogId, this._propertiesGroupId, 
				this._ptype, this._value, null, _isGlobal, _isLingual, _isMain, _isGroup, _holderId, 
				_additionalInfo, _systemDefaultValue, _alias, _isRequired, _isUnique, _isSystem);
		}

		#region NotMappedFields
		/// <summary>
		/// Excluded from mapping because the text is derived from the typed value on each read.
		/// </summary>
		[PropertyMap(Ignore = true)]
		public override string StringValue
		{
			get
			{
				// A property with no address yields "" rather than null, so callers can
				// concatenate the result without a null check.
				if (this.TypedValue != null)
				{
					return this.TypedValue.ToString();
				}
				return "";
			}

			set 
			{
				// Writes go to the base setter unchanged, so reading the value back still formats
				// the typed value, not this string.
				base.StringValue = value;
			}
		}
		#endregion NotMappedFields
    }
    #endregion AddressProperty

    /// <summary>
    /// Plain serializable record of six address parts. Each part starts as "", but the constructor
    /// assigns whatever it is given, including null.
    /// </summary>
    [Serializable]
    public class Address
    {
        #region Properties

        public string Index     = "";
        public string Country   = "";
        public string City      = "";
        public string Street    = "";
        public string House     = "";
        public string Appartment= "";
       
        #endregion Properties

        #region Constructors

        public Address(string index, string country, string city, string street, string house, string appartment)
        {
            Index       = index;
            Country     = country;
            City        = city;
            Street      = street;
            House       = house;
            Appartment  = appartment;
        }

        #endregion Constructors


		#region Methods

		#region ToString

		public override string ToString()
		{
			// The empty result needs all six parts to equal String.Empty. If any part is null, the
			// comparison fails and the formatted string is produced with that slot blank.
			if (String.Empty == Index && String.Empty == Country && String.Empty == City
				&& String.Empty == Street && String.Empty == House && String.Empty == Appartment)
			{
				return "";
			}
			// Address("101000","RU","Moscow","Tverskaya","5","12") gives "101000, RU, г. Moscow,
			// Tverskaya, д. 5, кв/офис 12". A lone empty part still leaves its comma and label in
			// place.
			return string.Format("{0}, {1}, г. {2}, {3}, д. {4}, кв/офис {5}", Index, Country, City, Street, House, Appartment);
		} 

		#endregion

		#endregion
	}
}
