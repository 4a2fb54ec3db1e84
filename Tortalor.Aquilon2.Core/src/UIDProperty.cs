/*
 * Implements a catalog property holding a nullable Guid, exposed through typed, object and string
 * accessors that set IsChanged only when the value differs. A helper assigns a freshly generated
 * Guid. Serialization of the field goes through a type converter transformer, and the storage
 * column type depends on whether the property is global.
 */
using System;
using Tortalor.KORM;
using XmlSerializerPlus.Core;
using Tortalor.Aquilon2.Core;

namespace Tortalor.Aquilon2.Core
{
    [ClassMap("Properties_{CatalogId}")]
    [Serializable]
    public class UIDProperty : Property
    {
        /// <summary>
        /// Null means no value; the field is serialized through TypeConverterTransformer for Guid?.
        /// </summary>
        [PropertyValue]
        [Transformer(typeof(XmlSerializerPlus.Core.Transformers.TypeConverterTransformer<Guid?>))]
        private Guid? _typedvalue;

        public UIDProperty()
        {
            Init("newid()", PropertyType.UIDProperty);
        }

        public UIDProperty(ContentLanguage currentLanguage) : base(currentLanguage) { Init("newid()", PropertyType.UIDProperty); }

        public UIDProperty(ContentLanguage currentLanguage, long catalogId) : base(currentLanguage, catalogId) { Init("newid()", PropertyType.UIDProperty); }

        public UIDProperty(ContentLanguage currentLanguage, long catalogId, long id) : base(currentLanguage, catalogId, id) { Init("newid()", PropertyType.UIDProperty); }

        public UIDProperty(long id, string title, string description, string metaTitle, string metaDescription, string metaKeywords, DateTime creationDate,
            ContentLanguage currentLanguage, User lastChangeAuthor, long lastChangeAuthorId, DateTime lastModification,
            User owner, long ownerId, long sortIndex, EntityMetaStatus metaStatus,
            long catalogId, long groupId, PropertyType ptype, object value, PropertiesGroup group, bool isGlobal, bool isLigual, bool isMain, bool isGroup, long holderId, string additionalInfo, string defaultValue, string alias, bool isRequired, bool isUnique, bool isSystem)
            : base(id, title, description, metaTitle, metaDescription, metaKeywords, creationDate, currentLanguage, lastChangeAuthor, lastChangeAuthorId, lastModification, 
            owner, ownerId, sortIndex, metaStatus, catalogId, groupId, ptype, value, group, isGlobal, isLigual, isMain, isGroup, holderId, additionalInfo, defaultValue, 
            alias, isRequired, isUnique, isSystem)
        { }

        [PropertyMap(Ignore = true)]
        public Guid? TypedValue
        {
            get { return _typedvalue; }
            set 
            {
                // Nullable comparison: going from null to a Guid, or the reverse, also counts as a
                // change.
                if (_typedvalue != value) IsChanged = true;
                _typedvalue = value; 
            }
        }

        [PropertyMap(Ignore = true)]
        public override object ObjectValue
        {
            get { return _typedvalue; }
            // The cast accepts a Guid or null; any other type throws InvalidCastException.
            set { if (_typedvalue != (Guid?)value) IsChanged = true; _typedvalue = (Guid?)value; }
        }

        [PropertyMap(Ignore = true)]
        public override string StringValue
        {
            get 
            {                
                // Yields null, not an empty string, when no Guid is set.
                if (_typedvalue == null)
                    return null;
                return _typedvalue.ToString();
            }
            set
            {
                // The Guid string constructor throws FormatException for a malformed string and
                // ArgumentNullException for null, in both cases before the stored value changes.
                Guid gr = new Guid(value);
                if (_typedvalue != gr)
                    IsChanged = true;
                _typedvalue = gr;
            }
        }

        public void GenerateNewGUID()
        {
            // Assigns through TypedValue, so the new Guid marks the property as changed.
            TypedValue = Guid.NewGuid();
        }

        public override string _systemColumnType
        {
            get
            {
                // Global properties report the SQL type uniqueidentifier, others StringData;
                // assignments are ignored.
                if (IsGlobal)
                    return "uniqueidentifier";
                return "StringData";
            }
            set { }
        }
        public override object Clone()
        {
            // The value is taken from ObjectValue, so the copy holds the current Guid; user and
            // group objects are passed as null.
            return new UIDProperty(
                _ID, _title.Clone().ToString(), _description.Clone().ToString(), _metaTitle.Clone().ToString(), _metaDescription.Clone().ToString(), _metaKeywords.Clone().ToString(), _creationDate,
                _currentLanguage, null, _lastChangeAuthorId, _lastModification, null, _ownerId, _sortIndex, _metaStatus,
                _catalogId, _propertiesGroupId, _ptype, ObjectValue, null,
                IsGlobal, IsLingual, IsMain, IsGroup, HolderId, AdditionalInfo, _systemDefaultValue, _alias, _isRequired, _isUnique, _isSystem
                );
        }
    }
}
