/*
 * Stores a yes/no property value as a long in _longValue and exposes it as a bool (TypedValue), as
 * the raw long (ObjectValue) and as decimal text (StringValue). Every setter compares the new
 * value with _longValue and sets IsChanged only when they differ, so assigning the same value
 * again leaves the property unchanged. The column type depends on IsGlobal, and Clone rebuilds the
 * property through the full constructor.
 */
using System;
using XmlSerializerPlus;

namespace Tortalor.Aquilon2.Core
{
    [Serializable]
    [KORM.ClassMap("Properties_{CatalogId}")]

    public class BooleanProperty : Property
    {
        /// <summary>
        /// This is the single store behind every accessor, and any nonzero number reads as true:
        /// ObjectValue 5 gives TypedValue true but StringValue "5".
        /// </summary>
        [PropertyValue]
        private long _longValue;

        public BooleanProperty()
        {
            // The short constructors differ only in the base constructor they call, and each then
            // runs Init with "0" and the boolean type. The full-field constructor skips Init.
            Init("0", PropertyType.BooleanProperty);
        }

        public BooleanProperty(ContentLanguage currentLanguage)
            : base(currentLanguage)
        {
            Init("0", PropertyType.BooleanProperty);
        }

        public BooleanProperty(ContentLanguage currentLanguage, long catalogId)
            : base(currentLanguage, catalogId)
        {
            Init("0", PropertyType.BooleanProperty);
        }

        public BooleanProperty(ContentLanguage currentLanguage, long catalogId, long id)
            : base(currentLanguage, catalogId, id)
        {
            Init("0", PropertyType.BooleanProperty);
        }

        public BooleanProperty(long id, string title, string description, string metaTitle, string metaDescription,
            string metaKeywords, DateTime creationDate, ContentLanguage currentLanguage, User lastChangeAuthor,
            long lastChangeAuthorId, DateTime lastModification, User owner, long ownerId, long sortIndex,
            EntityMetaStatus metaStatus, long catalogId, long groupId, PropertyType ptype, object value,
            PropertiesGroup group, bool isGlobal, bool isLigual, bool isMain, bool isGroup, long holderId,
            string additionalInfo, string defaultValue, string alias, bool isRequired, bool isUnique, bool isSystem)
            : base(id, title, description, metaTitle, metaDescription, metaKeywords, creationDate, currentLanguage, lastChangeAuthor,
            lastChangeAuthorId, lastModification, owner, ownerId, sortIndex, metaStatus, catalogId, groupId, ptype, value,
            group, isGlobal, isLigual, isMain, isGroup, holderId, additionalInfo, defaultValue, alias, isRequired, isUnique, isSystem)
        {
        }


        #region Properties

        [KORM.PropertyMap(Ignore=true)]
        public bool TypedValue
        {
            get { return _longValue != 0; }
            set
            {
                // True maps to 1 and false to 0 before the comparison. For example, a stored 5
                // assigned true compares 5 with 1 and marks a change, even though TypedValue
                // already read true.
                if (_longValue != (value == true ? 1 : 0))
                {
                    IsChanged = true;
                }
                _longValue = value == true ? 1 : 0;
            }
        }

        #endregion

        #region Implemented Interface Members

        [KORM.PropertyMap(Ignore = true)]
        public override object ObjectValue
        {
            get { return _longValue; }
            set
            {
                long newLong = 0;
                // Only long, bool and int are accepted. Long and int are stored unchanged rather
                // than reduced to 0 or 1. Anything else, null included, throws before the field
                // changes.
                if (value is long)
                {
                    newLong = (long)value;
                }
                else if (value is bool)
                {
                    newLong = (bool)value == true ? 1 : 0;
                }
                else if (value is int)
                {
                    newLong = (int)value;
                }
                else
                {
                    throw new Exception("Type not recognized");
                }
                if (_longValue != newLong)
                {
                    IsChanged = true;
                }
                _longValue = newLong;
            }
        }

        [KORM.PropertyMap(Ignore = true)]

        public override string StringValue
        {
            get
            {
                return _longValue.ToString();
            }
            set
            {
                bool parsedBool = false;
                // bool.TryParse accepts "True" or "false" in any letter case and routes the result
                // through TypedValue. Digits such as "7" are stored as 7. Text that parses as
                // neither, including null or empty, leaves both the value and IsChanged untouched.
                if (bool.TryParse(value, out parsedBool))
                {
                    TypedValue = parsedBool;
                }
                else
                {
                    long parsedLong = 0;
                    if (long.TryParse(value, out parsedLong))
                    {
                        if (_longValue != parsedLong)
                        {
                            IsChanged = true;
                        }
                        _longValue = parsedLong;
                    }
                }
            }
        }

        public override string _systemColumnType 
        { 
            get
            {
                // A global property gets its own bigint column, and any other property reports
                // "IntData". The setter discards whatever is assigned.
                if (this.IsGlobal)
                    return "bigint";
                else
                    return "IntData";
            }
            set
            {
            }
        }
        #endregion

        #region Methods

        public override object Clone()
        {
            // Author, owner and group objects are passed as null, so the copy keeps only their
            // IDs. Every text field must be non-null here, or Clone throws.
            return new BooleanProperty(_ID, _title.Clone().ToString(), _description.Clone().ToString(),
            _metaTitle.Clone().ToString(), _metaDescription.Clone().ToString(), _metaKeywords.Clone().ToString(), _creationDate,
            _currentLanguage, null, _lastChangeAuthorId, _lastModification, null, _ownerId, _sortIndex,
            _metaStatus, _catalogId, _propertiesGroupId, _ptype, _value, null, _isGlobal, _isLingual, _isMain, _isGroup, _holderId,
            _additionalInfo, _systemDefaultValue, _alias, _isRequired, _isUnique, _isSystem);
        }
        #endregion
    }
}
