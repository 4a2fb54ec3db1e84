/*
 * Stores a property value as a System.Decimal and exposes it in three ways: as a typed decimal, as
 * an object and as invariant-culture text. All three read and write the single field
 * _decimalValue. Each setter converts its input, compares it to the current value and sets
 * IsChanged only when the two differ; no setter ever clears the flag. The short constructors pass
 * a default text and the type code DecimalProperty to Init. The long constructor forwards every
 * stored field to the base, and Clone uses it to copy a property before it sets the decimal on the
 * copy.
 */
using System;
using Tortalor.KORM;
using System.Globalization;

namespace Tortalor.Aquilon2.Core
{
    [ClassMap("Properties_{CatalogId}")]
    [Serializable]
    public class DecimalProperty : Property
    {
        const double DoubleThreshold = 0.000000000000000000000001D;
        
        /// <summary>
        /// XMLIO's SerializeData keeps fields marked PropertyValue on classes derived directly from
        /// Property, so this field is what gets written when a DecimalProperty is saved as data.
        /// </summary>
        [PropertyValue]
        private decimal _decimalValue;

        public DecimalProperty()
            : base()
        {
            Init("0", PropertyType.DecimalProperty);
        }
        public DecimalProperty(ContentLanguage currentLanguage)
            : base(currentLanguage)
        {
            Init("0", PropertyType.DecimalProperty);
        }
        public DecimalProperty(ContentLanguage currentLanguage, long catalogId)
            : base(currentLanguage, catalogId)
        {
            Init("0", PropertyType.DecimalProperty);
        }
        public DecimalProperty(ContentLanguage currentLanguage, long catalogId, long id)
            : base(currentLanguage, catalogId, id)
        {
            Init("0", PropertyType.DecimalProperty);
        }

        /// <summary>
        /// Builds a property when every stored field is already known, which is how Clone uses it.
        /// Init is not called here, so _decimalValue stays 0 until something assigns it.
        /// </summary>
        public DecimalProperty(long id,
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
                    object value,
                    PropertiesGroup group,
                    bool isGlobal,
                    bool isLigual,
                    bool isMain,
                    bool isGroup,
                    long holderId,
                    string additionalInfo,
                    string defaultValue,
                    string alias,
                    bool isRequired,
                    bool isUnique,
                    bool isSystem
            )
            : base(id, title, description, metaTitle, metaDescription, metaKeywords,
                creationDate, currentLanguage, lastChangeAuthor, lastChangeAuthorId,
                lastModification, owner, ownerId, sortIndex, metaStatus, catalogId,
                groupId, ptype, value, group, isGlobal, isLigual, isMain, isGroup,
                holderId, additionalInfo, defaultValue, alias,
                isRequired, isUnique, isSystem)
        {
        }

        /// <summary>
        /// Typed value of Property (decimal)
        /// </summary>
        [PropertyMap(Ignore = true)]
        public decimal TypedValue
        {
            get
            {
                return _decimalValue;
            }
            set
            {
                // Decimal equality ignores scale. Replacing 2.5 with 2.50 therefore does not set
                // IsChanged, yet the assignment below still stores the two-digit scale.
                if (_decimalValue != value)
                {
                    IsChanged = true;
                }
                _decimalValue = value;
            }
        }

        /// <summary>
        /// Object Value
        /// </summary>
        [PropertyMap(Ignore = true)]
        public override object ObjectValue
        {
            get
            {
                return _decimalValue;
            }
            set
            {
                // Convert.ToDecimal turns null into 0 and parses strings with the current culture.
                // A value that cannot be converted throws before the field is touched, so the old
                // value stays.
                decimal newValue = Convert.ToDecimal(value);
                if (_decimalValue != newValue)
                {
                    IsChanged = true;
                }
                _decimalValue = newValue;
            }
        }
        /// <summary>
        /// String Value (for loading from db and internal dbword) in invariant culture format
        /// </summary>
        [PropertyMap(Ignore = true)]
        public override string StringValue
        {
            get
            {
                // Decimal keeps trailing zeros, so 2.50 comes back as "2.50". The invariant format
                // adds no group separator, so 1000 comes back as "1000".
                return _decimalValue.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                // The invariant culture makes "." the decimal point. The default number style also
                // accepts "," as a group separator, so "1,5" parses as 15. Null or unparsable text
                // throws before any field changes.
                decimal newValue = decimal.Parse(value, CultureInfo.InvariantCulture);
                if (_decimalValue != newValue)
                {
                    IsChanged = true;
                }
                _decimalValue = newValue;
            }
        }

        public override string _systemColumnType
        {
            get
            {
                // The result depends only on IsGlobal: "decimal" for a global property and
                // "DecimalData" otherwise. The setter discards anything assigned to it.
                if (IsGlobal)
                {
                    return "decimal";
                }
                return "DecimalData";
            }
            set { }
        }

		/// <summary>
		/// Clone() is called on each text field passed here, so title, description and the three
		/// meta texts must all be non-null.
		/// </summary>
		public override object Clone() 
        {
            // Authors, owner and group are passed as null and only ids are kept; _decimalValue is
            // copied onto the clone after construction.
            var clone = new DecimalProperty(this._ID,
                                this._title.Clone().ToString(),
                                this._description.Clone().ToString(),
                                this._metaTitle.Clone().ToString(),
                                this._metaDescription.Clone().ToString(),
                                this._metaKeywords.Clone().ToString(),
                                this._creationDate,
                                this._currentLanguage,
                                null,
                                this._lastChangeAuthorId,
                                this._lastModification,
                                null,
                                this._ownerId,
                                this._sortIndex,
                                this._metaStatus,
                                this._catalogId,
                                this._propertiesGroupId,
                                this._ptype,
                                this._value,
                                null,
                                this._isGlobal,
                                this._isLingual,
                                this._isMain,
                                this._isGroup,
                                this._holderId,
                                this._additionalInfo,
                                this._systemDefaultValue,
                                this._alias,
                                this._isRequired,
                                this._isUnique,
                                this._isSystem
                    );
            // This copy is needed because the long constructor never sets _decimalValue. Without
            // this line the clone would hold 0.
            clone._decimalValue = this._decimalValue;
            return clone;
        }

    }//End of DecimalProperty class

}//End of namespace
