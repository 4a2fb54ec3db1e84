/*
 * Specializes the generic object-valued property for LongPair values, so a catalog/element id pair
 * can be kept in a property row. Every short constructor calls Init with the same default text and
 * the LongPair type tag. The full-argument constructor passes everything to the base unchanged.
 * Clone goes through that constructor, so the copy keeps this subclass and its type tag.
 */
using System;
using Tortalor.KORM;

namespace Tortalor.Aquilon2.Core
{
    [Serializable]
    [ClassMap("Properties_{CatalogId}")]
    public class LongPairProperty : ObjectProperty<LongPair>
    {
        public LongPairProperty() : base()
        {
            // Init runs after the base constructor, which has already called Init with the generic
            // ObjectProperty tag, so the type set here replaces it.
            Init("0", PropertyType.LongPairProperty);
        }

        public LongPairProperty(ContentLanguage currentLanguage)
            : base(currentLanguage)
        {
            Init("0", PropertyType.LongPairProperty);
        }

        public LongPairProperty(ContentLanguage currentLanguage, long catalogId)
            : base(currentLanguage, catalogId)
        {
            Init("0", PropertyType.LongPairProperty);
        }

        public LongPairProperty(ContentLanguage currentLanguage, long catalogId, long id)
            : base(currentLanguage, catalogId, id)
        {
            Init("0", PropertyType.LongPairProperty);
        }

        public LongPairProperty (long id, string title, string description, string metaTitle, string metaDescription, string metaKeywords, DateTime creationDate, ContentLanguage currentLanguage, User lastChangeAuthor, long lastChangeAuthorId, DateTime lastModification, User owner, long ownerId, long sortIndex, EntityMetaStatus metaStatus, long catalogId, long groupId, PropertyType ptype, object value, PropertiesGroup group, bool isGlobal, bool isLigual, bool isMain, bool isGroup, long holderId, string additionalInfo, string defaultValue, string alias, bool isRequired, bool isUnique, bool isSystem) : base (id, title, description, metaTitle, metaDescription, metaKeywords, creationDate, currentLanguage, lastChangeAuthor, lastChangeAuthorId, lastModification, owner, ownerId, sortIndex, metaStatus, catalogId, groupId, ptype, value, group, isGlobal, isLigual, isMain, isGroup, holderId, additionalInfo, defaultValue, alias, isRequired, isUnique, isSystem)
        {
        }

        public override object Clone()
        {
            // Text fields are copied through Clone().ToString(). The user and group references are
            // passed as null, so only their id fields carry over. The stored value is taken from
            // _value.
            return new LongPairProperty(_ID, _title.Clone().ToString(), _description.Clone().ToString(), _metaTitle.Clone().ToString(), _metaDescription.Clone().ToString(), _metaKeywords.Clone().ToString(), _creationDate, _currentLanguage, null, _lastChangeAuthorId, _lastModification, null, _ownerId, _sortIndex, _metaStatus, _catalogId, _propertiesGroupId, _ptype, _value, null, _isGlobal, _isLingual, _isMain, _isGroup, _holderId, _additionalInfo, _systemDefaultValue, _alias, _isRequired, _isUnique, _isSystem);
        }
    }
}
