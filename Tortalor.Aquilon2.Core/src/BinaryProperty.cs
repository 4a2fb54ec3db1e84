/*
 * Models a catalog property whose value is a raw byte array kept in _binaryValue. TypedValue and
 * ObjectValue both read and write that array and set IsChanged when a different array reference is
 * assigned. The property has no text form. Its column type is "image" only when global. Clone
 * rebuilds through the full constructor and then carries the array over.
 */
namespace Tortalor.Aquilon2.Core
{

    #region Using

    using System;
    using Tortalor.KORM;
    using static Tortalor.KORM.ORM;

	#endregion

    #region BinaryProperty

    [ClassMap("Properties_{CatalogId}")]
    [Serializable]
    public class BinaryProperty : Property
    {
		/// <summary>
		/// Holds the value; null until bytes are assigned.
		/// </summary>
		[PropertyValue]
		protected byte[] _binaryValue = null;

		#region Constructors
		public BinaryProperty()
		{
			// Every short constructor sets the default "0" and the BinaryProperty type tag.
			Init("0", PropertyType.BinaryProperty);
		}
        public BinaryProperty(ContentLanguage currentLanguage)
			:base(currentLanguage)
		{
			Init("0", PropertyType.BinaryProperty);
		}
        public BinaryProperty(ContentLanguage currentLanguage, long catalogId)
			: base(currentLanguage, catalogId)			
		{
			Init("0", PropertyType.BinaryProperty);
		}
        public BinaryProperty(ContentLanguage currentLanguage, long catalogId, long id)
            : base(currentLanguage, catalogId, id)
        {
			Init("0", PropertyType.BinaryProperty);
		}
		public BinaryProperty(long id, string title, string description, string metaTitle, string metaDescription,
			string metaKeywords, DateTime creationDate, ContentLanguage currentLanguage, User lastChangeAuthor,
			long lastChangeAuthorId, DateTime lastModification, User owner, long ownerId, long sortIndex,
			EntityMetaStatus metaStatus, long catalogId, long groupId, PropertyType ptype, object value,
			PropertiesGroup group, bool isGlobal, bool isLigual, bool isMain, bool isGroup, long holderId,
			string additionalInfo, string defaultValue, string alias, bool isRequired, bool isUnique, bool isSystem)
			: 
			base(id, title, description, metaTitle, metaDescription, metaKeywords, creationDate, currentLanguage, lastChangeAuthor,
			lastChangeAuthorId, lastModification, owner, ownerId, sortIndex, metaStatus, catalogId, groupId, ptype, value, group,
			isGlobal, isLigual, isMain, isGroup, holderId, additionalInfo, defaultValue, alias, isRequired, isUnique, isSystem)
        {
        } 
		#endregion

		#region NotMappedFields
		[PropertyMap(Ignore = true)]        
		public byte[] TypedValue
		{
			get
			{
				return _binaryValue;
			}
			set
			{
				// Arrays are compared by reference, not by content. Editing the current array in
				// place and assigning it back does not set IsChanged, while assigning a new array
				// with equal bytes does. IsChanged is never cleared here.
				if (_binaryValue != value)
				{
					IsChanged = true;
				}
				_binaryValue = value;
			}
		}



        [PropertyMap(Ignore = true)]
		public override object ObjectValue
		{
			get
			{
				return _binaryValue;
			}
			set
			{
                // Anything that is not a byte array, null included, is ignored. So ObjectValue =
                // null keeps the old bytes, while TypedValue = null clears them.
                if (value is byte[])
                {
                    if (_binaryValue != (byte[])value)
                    {
                        IsChanged = true;
                    }

                    _binaryValue = (byte[])value;
                }
			}
		}

		[PropertyMap(Ignore = true)]
		public override string StringValue
		{
            get
            {
                // Binary data has no text form: reads give null and writes are discarded.
                return null;
            }
            set
            {
            }
		}		

		public override string _systemColumnType
		{
            get
            {
                // A global property gets an "image" column; a local one reports no column type.
                if (IsGlobal)
                {
                    return "image";
                }
                else
                {
                    return null;
                }
            }
            set
            {
                //do nothing
            }
		}
		#endregion NotMappedFields

		public override object Clone()
		{
			BinaryProperty clone = new BinaryProperty(_ID, this._title.Clone().ToString(), this._description.Clone().ToString(),
				this._metaTitle.Clone().ToString(), this._metaDescription.Clone().ToString(), this._metaKeywords.Clone().ToString(),
				this._creationDate, this._currentLanguage, null, this._lastChangeAuthorId, this._lastModification,
				null, this._ownerId, this._sortIndex, this._metaStatus, this._catalogId, this._propertiesGroupId,
				this._ptype,this._value, null, _isGlobal, _isLingual, _isMain, _isGroup, _holderId,
				_additionalInfo, _systemDefaultValue, _alias, _isRequired, _isUnique, _isSystem);
			// The bytes are set after construction and share the same array, so editing the
			// clone's bytes in place also changes the original.
			clone._binaryValue = this._binaryValue;
			return clone;
		}
    }
    #endregion BinaryProperty
}
