/*
 * Describes a string-valued property whose SQL column type is chosen from a requested length.
 * Sizes under 8000 become varchar(n) and larger ones varchar(max). A non-global property always
 * reports StringData instead, and StringSize reads the length back out of the type text.
 */
using System;
using XmlSerializerPlus;

namespace Tortalor.Aquilon2.Core
{
    [Serializable]
    [KORM.ClassMap("Properties_{CatalogId}")]

    public class CustomStringProperty : Property, ILikable
    {
        public CustomStringProperty()
        {
            Init("''", PropertyType.CustomStringProperty);
        }

        public CustomStringProperty(long stringSize)
        {
            // For example, 255 gives "varchar(255)", while 8000 or 100000 give "varchar(max)".
            if (stringSize < 8000)
            {
                _systemColumnType = string.Format("varchar({0})", stringSize);
            }
            else
            {
                _systemColumnType = "varchar(max)";
            }

            Init("''", PropertyType.CustomStringProperty);
        }

        public CustomStringProperty(ContentLanguage currentLanguage, long catalogId)
            : base(currentLanguage, catalogId)
        {
            Init("''", PropertyType.CustomStringProperty);
        }

        public CustomStringProperty(ContentLanguage currentLanguage, long catalogId, long id)
            : base(currentLanguage, catalogId, id)
        {
            Init("''", PropertyType.CustomStringProperty);
        }

        public CustomStringProperty(long id, string title, string description, string metaTitle, string metaDescription,
            string metaKeywords, DateTime creationDate, ContentLanguage currentLanguage, User lastChangeAuthor,
            long lastChangeAuthorId, DateTime lastModification, User owner, long ownerId, long sortIndex,
            EntityMetaStatus metaStatus, long catalogId, long groupId, PropertyType ptype, object value,
            PropertiesGroup group, bool isGlobal, bool isLigual, bool isMain, bool isGroup, long holderId,
            string additionalInfo, string defaultValue, string alias, bool isRequired, bool isUnique, bool isSystem, string sysColumnType)
            : base(id, title, description, metaTitle, metaDescription, metaKeywords, creationDate, currentLanguage, lastChangeAuthor,
            lastChangeAuthorId, lastModification, owner, ownerId, sortIndex, metaStatus, catalogId, groupId, ptype, value,
            group, isGlobal, isLigual, isMain, isGroup, holderId, additionalInfo, defaultValue, alias, isRequired, isUnique, isSystem)
        {
            // This constructor takes the column type text directly rather than deriving it from a
            // size.
            _systemColumnType = sysColumnType;
        }


        #region Properties
        public override string _systemColumnType
        {
            get
            {
                // The stored type is always kept, but only a global property exposes it.
                if (IsGlobal)
                    return __systemColumnType;
                else
                    return "StringData";
            }
            set { __systemColumnType = value; }
        }

        [KORM.PropertyMap(Ignore = true)]
        public long StringSize 
        {
            get
            {
                long res = -1;
                // Strips the varchar wrapper and parses what remains. "varchar(255)" gives 255,
                // while "varchar(max)" and the non-global "StringData" give -1. A null stored type
                // makes Replace throw.
                if (long.TryParse(_systemColumnType.Replace("varchar(", "").Replace(")", ""), out res))
                {
                    return res;
                }
                return -1;
            }

        }
        #endregion

        #region Methods

        public override object Clone()
        {
            // Passes the type through the getter, so a non-global original hands "StringData" to
            // the copy as its stored type.
            return new CustomStringProperty(_ID, _title.Clone().ToString(), _description.Clone().ToString(),
            _metaTitle.Clone().ToString(), _metaDescription.Clone().ToString(), _metaKeywords.Clone().ToString(), _creationDate,
            _currentLanguage, null, _lastChangeAuthorId, _lastModification, null, _ownerId, _sortIndex,
            _metaStatus, _catalogId, _propertiesGroupId, _ptype, _value, null, _isGlobal, _isLingual, _isMain, _isGroup, _holderId,
            _additionalInfo, _systemDefaultValue, _alias, _isRequired, _isUnique, _isSystem, _systemColumnType);
        }

        #endregion
    }
}
