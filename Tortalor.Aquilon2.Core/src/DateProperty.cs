using System;
using Tortalor.KORM;
using System.Globalization;
#if NET_2_8
#endif
#if NET_4_6
using Newtonsoft.Json;
#elif (!NET_2_8)
#endif

#if NET_2_8
using StringDictionary = System.Collections.Specialized.StringDictionary;
#endif
namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Класс (проперти), который хранит дату 
    /// </summary>
    [Serializable]
    [ClassMap("Properties_{CatalogId}")]
    public class DateProperty : DateTimeProperty
    {
        public DateProperty()
            : base()
        {
        }

        public DateProperty(ContentLanguage currentLanguage)
            : base(currentLanguage)
        {
        }

        public DateProperty(ContentLanguage currentLanguage, long catalogId)
            : base(currentLanguage, catalogId)
        {
        }

        public DateProperty(
            ContentLanguage currentLanguage,
            long catalogId,
            long id
            )
            : base(currentLanguage, catalogId, id)
        {
        }

        public DateProperty(long id,
        string title,
        string description,
        string metaTitle,
        string metaDescription,
        string metaKeywords,
        DateTime creationDate,
        ContentLanguage currentLanguage,
        User lastChangeAuthor,
        long lastChangeAuthorId,
        DateTime lastModification,
        User owner,
        long ownerId,
        long sortIndex,
        EntityMetaStatus metaStatus,
        long catalogId,
        long groupId,
        PropertyType ptype,
        Object value,

        PropertiesGroup group,
        Boolean isGlobal,
        Boolean isLigual,
        Boolean isMain,
        Boolean isGroup,
        long holderId,

        string additionalInfo,

        string defaultValue,
        string alias,
        bool isRequired,
        bool isUnique,
        bool isSystem
            )
            : base(
        id,
        title,
        description,
        metaTitle,
        metaDescription,
        metaKeywords,
        creationDate,
        currentLanguage,
        lastChangeAuthor,
        lastChangeAuthorId,
        lastModification,
        owner,
        ownerId,
        sortIndex,
        metaStatus,
        catalogId,
        groupId,
        ptype,
        value,

        group,
        isGlobal,
        isLigual,
        isMain,
        isGroup,
        holderId,
        additionalInfo,

        defaultValue,
        alias,
        isRequired,
        isUnique,
        isSystem
            )
        {
        }

        #region Override Properties

        [PropertyMap(Ignore = true)]
        public override DateTime TypedValue
        {
            get
            {
                return _datetimeValue.Date;
            }
            set
            {
                if (_datetimeValue.Date != value.Date)
                    IsChanged = true;
                _datetimeValue = value.Date;
            }
        }

        [PropertyMap(Ignore = true)]
        public override object ObjectValue
        {
            get
            {
                return _datetimeValue.Date;
            }
            set
            {
                if ((value is DateTime) || (value is System.Data.SqlTypes.SqlDateTime))
                {
                    DateTime tmp = (value is System.Data.SqlTypes.SqlDateTime)
                        ? ((System.Data.SqlTypes.SqlDateTime)value).Value
                        : (DateTime)value;
                    DateTime sdt = tmp.Date;
                    if (_datetimeValue.Date != sdt)
                    {
                        IsChanged = true;
                    }
                    _datetimeValue = sdt;
                }
                else if ((value is float) || (value is double))
                {
                    DateTime start = new DateTime().AddYears(1899);
                    long days = (long)Convert.ToDouble(value);
                    DateTime end = start.AddDays(days);
                    if (_datetimeValue.Date != end.Date)
                    {
                        IsChanged = true;
                    }
                    _datetimeValue = end;
                }
            }
        }

        [PropertyMap(Ignore = true)]
        public override string StringValue
        {
            get
            {
                return _datetimeValue.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            }
            set
            {
                DateTime sdt = DateTime.ParseExact(value, "dd.MM.yyyy", CultureInfo.InvariantCulture);
                if (_datetimeValue.Date != sdt.Date)
                {
                    IsChanged = true;
                }
                _datetimeValue = sdt;
            }
        }

        /// <summary>
        /// Копирует объект
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            return new DateProperty(
                _ID,
        _title.Clone().ToString(),
        _description.Clone().ToString(),
        _metaTitle.Clone().ToString(),
        _metaDescription.Clone().ToString(),
        _metaKeywords.Clone().ToString(),
        _creationDate,
        _currentLanguage,
        null,
        _lastChangeAuthorId,
        _lastModification,
        null,
        _ownerId,
        _sortIndex,
        _metaStatus,
        _catalogId,
        _propertiesGroupId,
        _ptype,
        _value,

        null,
        _isGlobal,
        _isLingual,
        _isMain,
        _isGroup,
        _holderId,

        _additionalInfo,

        _systemDefaultValue,
        _alias,
        _isRequired,
        _isUnique,
        _isSystem
                );
        }
        #endregion
    }
}
