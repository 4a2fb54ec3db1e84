/*
 * Defines the property type whose typed value is a System.Array, built on ObjectProperty<Array>.
 * The short constructors first run the matching base constructor and then set defaults through
 * Init, while the full constructor only forwards its arguments. A clone therefore keeps the
 * source's settings instead of fresh defaults. Clone copies the object field by field through that
 * full constructor.
 */
namespace Tortalor.Aquilon2.Core
{

    #region Using

    using System;
    using Tortalor.KORM;
    using static Tortalor.KORM.ORM;

    #endregion

    #region ArrayProperty

    /// <summary>
    /// Stored in the per-catalogue properties table like the other property types.
    /// </summary>
    [ClassMap("Properties_{CatalogId}")]
    [Serializable]
    public class ArrayProperty : ObjectProperty<Array>
    {
        #region Constructors
		/// <summary>
		/// Sets no language or catalogue, so the catalogue id has to be assigned before the
		/// instance is persisted, because it forms part of the table name.
		/// </summary>
		public ArrayProperty()
		{
			// All four short constructors set the same quoted-empty default and array type tag.
			Init("''", PropertyType.ArrayProperty);
		}
		public ArrayProperty(ContentLanguage currentLanguage)
			:base(currentLanguage)
		{
			Init("''", PropertyType.ArrayProperty);
		}
		public ArrayProperty(ContentLanguage currentLanguage, long catalogId)
			:base(currentLanguage, catalogId)
		{
			Init("''", PropertyType.ArrayProperty);
		}
		public ArrayProperty(ContentLanguage currentLanguage, long catalogId, long id)
			:base(currentLanguage, catalogId, id)
		{
			Init("''", PropertyType.ArrayProperty);
		}


		/// <summary>
		/// Takes every field in the base's parameter order; defaultValue and ptype reach the base
		/// as given because no Init call follows.
		/// </summary>
		public ArrayProperty(long id, string title, string description, string metaTitle, string metaDescription,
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

		/// <summary>
		/// The clone shares the current language and value object with the source and passes null
		/// for author, owner and group objects, keeping their ids.
		/// </summary>
		public override object Clone()
		{
            // Each argument must sit in the full constructor's slot: _systemDefaultValue fills
            // defaultValue and _isLingual fills isLigual. Swapping two adjacent longs or bools
            // would still compile.
            return new ArrayProperty(_ID, this._title.Clone().ToString(), this._description.Clone().ToString(), 
				this._metaTitle.Clone().ToString(), this._metaDescription.Clone().ToString(), this._metaKeywords.Clone().ToString(), 
				this._creationDate, this._currentLanguage, null, this._lastChangeAuthorId, this._lastModification, 
				null, this._ownerId, this._sortIndex, this._metaStatus, this._catalogId, this._propertiesGroupId, 
				this._ptype, this._value, null, _isGlobal, _isLingual, _isMain, _isGroup, _holderId, 
				_additionalInfo, _systemDefaultValue, _alias, _isRequired, _isUnique, _isSystem);
		}
    }
    #endregion ArrayProperty
}
