using Tortalor.KORM;
using System;
using System.Data.SqlTypes;
using System.Globalization;
using XmlSerializerPlus.Core;
using XmlSerializerPlus.Core.Transformers;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Property for DateTime value
    /// </summary>
    [Serializable]
    [ClassMap(@"Properties_{CatalogId}")]
    public class DateTimeProperty : Tortalor.Aquilon2.Core.Property
    {
        /// <summary>
        /// Real value
        /// </summary>
        [Transformer(typeof(TypeConverterTransformer<DateTime>))]
        [PropertyValue]
        protected DateTime _datetimeValue = new DateTime(1900, 1, 1);

        #region Construcotrs

        /// <summary>
        /// Initializes a new instance of the <see cref="DateTimeProperty"/> class.
        /// </summary>
        public DateTimeProperty()
        {
            // The same constructor serves the DateProperty subclass, so the runtime type picks the
            // property type passed to Init. Every constructor repeats this check.
            if (this is DateProperty)
            {
                // The default text is given in day-month-year order, matching the 1 January 1900
                // initial value of the field.
                Init("1-1-1900", PropertyType.DateProperty);
            }
            else
            {
                Init("1-1-1900", PropertyType.DateTimeProperty);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DateTimeProperty"/> class.
        /// </summary>
        /// <param name="currentLanguage">The current language.</param>
        public DateTimeProperty(ContentLanguage currentLanguage)
            : base(currentLanguage)
        {
            if (this is DateProperty)
            {
                Init("1-1-1900", PropertyType.DateProperty);
            }
            else
            {
                Init("1-1-1900", PropertyType.DateTimeProperty);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DateTimeProperty"/> class.
        /// </summary>
        /// <param name="currentLanguage">The current language.</param>
        /// <param name="catalogId">The catalog id.</param>
        public DateTimeProperty(ContentLanguage currentLanguage, Int64 catalogId)
            : base(currentLanguage, catalogId)
        {
            if (this is DateProperty)
            {
                Init("1-1-1900", PropertyType.DateProperty);
            }
            else
            {
                Init("1-1-1900", PropertyType.DateTimeProperty);
            }

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DateTimeProperty"/> class.
        /// </summary>        
        /// <param name="catalogId">The catalog id.</param>
        /// <param name="currentLanguage">The current language.</param>
        /// <param name="id">The id.</param>
        public DateTimeProperty(ContentLanguage currentLanguage, Int64 catalogId, Int64 id)
            : base(currentLanguage, catalogId, id)
        {
            if (this is DateProperty)
            {
                Init("1-1-1900", PropertyType.DateProperty);
            }
            else
            {
                Init("1-1-1900", PropertyType.DateTimeProperty);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DateTimeProperty"/> class.
        /// </summary>        
        /// <param name="id">The id.</param>
        /// <param name="alias">The alias.</param>
        /// <param name="title">The title.</param>
        /// <param name="description">The description.</param>
        /// <param name="creationDate">The creation date.</param>
        /// <param name="currentLanguage">The language.</param>
        /// <param name="lastChangeAuthor">The last change author.</param>
        /// <param name="lastChangeAuthorId">The last change author id.</param>
        /// <param name="lastModification">The last modification.</param>
        /// <param name="owner">The owner.</param>
        /// <param name="ownerId">The owner id.</param>
        /// <param name="sortIndex">Index of the sort.</param>
        public DateTimeProperty(Int64 id, String title, String description, String metaTitle, String metaDescription, String metaKeywords, DateTime creationDate, ContentLanguage currentLanguage, User lastChangeAuthor, Int64 lastChangeAuthorId, DateTime lastModification, User owner, Int64 ownerId, Int64 sortIndex, EntityMetaStatus metaStatus, Int64 catalogId, Int64 groupId, PropertyType ptype, Object value, PropertiesGroup group, Boolean isGlobal, Boolean isLigual, Boolean isMain, Boolean isGroup, Int64 holderId, string additionalInfo, string defaultValue, string alias, Boolean isRequired, Boolean isUnique, Boolean isSystem)
            : base(id, title, description, metaTitle, metaDescription, metaKeywords, creationDate, currentLanguage, lastChangeAuthor, lastChangeAuthorId, lastModification, owner, ownerId, sortIndex, metaStatus, catalogId, groupId, ptype, value, group, isGlobal, isLigual, isMain, isGroup, holderId, additionalInfo, defaultValue, alias, isRequired, isUnique, isSystem)
        {
        }

        #endregion

        #region Prpoperties

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        [PropertyMap(Ignore = true)]
        public virtual DateTime TypedValue
        {
            set
            {
                // IsChanged is only ever raised here, never cleared. Assigning an equal value
                // leaves the flag as it was.
                if (_datetimeValue != value)
                    IsChanged = true;
                _datetimeValue = value;
            }
            get
            {
                return _datetimeValue;
            }
        }

        /// <summary>
        /// Gets or sets the object value.
        /// </summary>
        /// <value>The object value.</value>
        [PropertyMap(Ignore = true)]
        public override Object ObjectValue
        {
            set
            {
                // Only DateTime, SqlDateTime, Single, Double, Int32 and Int64 are accepted. Null
                // and any other type are skipped without an error, so the stored value and
                // IsChanged stay as they were.
                if (value is DateTime || value is SqlDateTime)
                {
                    // SqlDateTime.Value throws on a SQL null, and the field is left unchanged.
                    DateTime _value = value is SqlDateTime ? ((SqlDateTime)value).Value : (DateTime)value;
                    if (_value != _datetimeValue)
                        IsChanged = true;
                    _datetimeValue = _value;
                }
                else if (value is Single || value is Double)
                {
                    DateTime _value = new DateTime();
                    // A default DateTime is 1 January of year 1, so adding 1899 years moves the
                    // base to 1 January 1900, the same day as the field's initial value.
                    _value = _value.AddYears(1899);
                    // The number counts fractional days from 1 January 1900. For example, 1.5
                    // gives 2 January 1900 at 12:00 and 0 gives the base date itself.
                    _value = _value.AddDays(Convert.ToDouble(value));
                    if (_value != _datetimeValue)
                        IsChanged = true;
                    _datetimeValue = _value;
                }
                else if (value is Int32 || value is Int64)
                {
                    DateTime _value = new DateTime();
                    // The base is 1 January 1900 here too, but whole numbers count seconds, not
                    // days. For example, 3600 gives 1 January 1900 at 01:00:00.
                    _value = _value.AddYears(1899);
                    // An Int64 outside the Int32 range makes Convert.ToInt32 throw
                    // OverflowException before the field is touched.
                    _value = _value.AddSeconds(Convert.ToInt32(value));
                    if (_value != _datetimeValue)
                        IsChanged = true;
                    _datetimeValue = _value;
                }
            }
            get
            {
                // The value is boxed, so a change to the returned object never reaches the stored
                // field.
                return _datetimeValue;
            }
        }

        /// <summary>
        /// Gets or sets the string value.
        /// </summary>
        /// <value>The string value.</value>
        [PropertyMap(Ignore = true)]
        public override String StringValue
        {
            set
            {
                // The text must match this exact pattern in the invariant culture. A mismatch
                // throws FormatException and null throws ArgumentNullException, and in both cases
                // the stored value is left as it was.
                DateTime _value = DateTime.ParseExact(value, "dd.MM.yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                if (_value != _datetimeValue)
                    IsChanged = true;
                _datetimeValue = _value;
            }
            get
            {
                // This uses the same pattern as the setter, so the text this getter writes is the
                // form the setter reads.
                return _datetimeValue.ToString("dd.MM.yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The column type follows IsGlobal: global properties use "datetime" and the others use
        /// "DateTimeData".
        /// </summary>
        public override string _systemColumnType
        {
            get
            {
                return IsGlobal ? "datetime" : "DateTimeData";
            }
            // The column type is derived from IsGlobal, so any value assigned here is discarded.
            set
            {
                //IGNORE
            }
        }
        #endregion

        #region Public Methods

        public override Object Clone()
        {
            // The author, owner and group objects are passed as null, and only their ids are
            // carried over. The text fields are copied through Clone, so they must be non-null, or
            // this call throws NullReferenceException.
            return new DateTimeProperty(this._ID, _title.Clone().ToString(), _description.Clone().ToString(), _metaTitle.Clone().ToString(), _metaDescription.Clone().ToString(), _metaKeywords.Clone().ToString(), _creationDate, _currentLanguage, null, _lastChangeAuthorId, _lastModification, null, _ownerId, _sortIndex, this._metaStatus, this._catalogId, this._propertiesGroupId, this._ptype, this._value, null, this._isGlobal, this._isLingual, this._isMain, this._isGroup, this._holderId, this._additionalInfo, this._systemDefaultValue, this._alias, this._isRequired, this._isUnique, this._isSystem);
        }
        #endregion
    }
}
