/*
 * Holds a property whose value is the display text of a dictionary entry, with the dictionary's ID
 * kept as a "dict:N" pair inside AdditionalInfo. The three value setters share one pattern: before
 * the first unsaved change they copy the current text into old_value, mark IsChanged when the text
 * differs, then store the new text; clearing IsChanged forgets old_value. UpdateDictionaryCounts
 * uses the current text and old_value to raise the count of the new entry and lower that of the
 * old one in DictionariesValues. GetAllValues reads the referenced dictionary through
 * Dictionaries.GetValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static Tortalor.KORM.ORM;
using Tortalor.KORM;
using System.Data;
using Tortalor.Aquilon2.Core;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// The mapped table name carries the catalogue ID, which matches the Properties_{0} subquery
    /// that DictionaryValue.Update builds for each catalogue.
    /// </summary>
    [Serializable]
    [ClassMap("Properties_{CatalogId}")]
    public class DictionaryProperty : Property, ILikable
    {
        /// <summary>
        /// Ключ для хранения айдишника словаря
        /// </summary>
        public const string DictionaryKeyString = "dict";

        /// <summary>
        /// Holds the chosen entry's display text, not its ID, so renaming an entry means rewriting
        /// every stored copy of the text, which DictionaryValue.Update does.
        /// </summary>
        [PropertyValue]
        private string _stringValue;

        /// <summary>
        /// Null means there is nothing to decrement; UpdateDictionaryCounts adds its second
        /// statement only when this is set.
        /// </summary>
        private string old_value = null;

        /// <summary>
        /// Every constructor except the full one starts with an empty AdditionalInfo, so
        /// DictionaryId reads -1 until its setter writes a dict: pair.
        /// </summary>
        public DictionaryProperty()
        {
            AdditionalInfo = "";
            // Init is called with "''", an SQL empty-string literal.
            Init("''", PropertyType.DictionaryProperty);
        }

        public DictionaryProperty(ContentLanguage currentLanguage)
            : base(currentLanguage)
        {
            AdditionalInfo = "";
            Init("''", PropertyType.DictionaryProperty);
        }

        public DictionaryProperty(ContentLanguage currentLanguage, long catalogId)
            : base(currentLanguage, catalogId)
        {
            AdditionalInfo = "";
            Init("''", PropertyType.DictionaryProperty);
        }

        public DictionaryProperty(ContentLanguage currentLanguage, long catalogId, long id)
            : base(currentLanguage, catalogId, id)
        {
            AdditionalInfo = "";
            Init("''", PropertyType.DictionaryProperty);
        }

        /// <summary>
        /// Passes every field to the base unchanged and skips Init, so additionalInfo, and with it
        /// the dict: pair, comes from the caller; Clone builds its copy through this constructor.
        /// </summary>
        public DictionaryProperty(long id, string title, string description, string metaTitle, string metaDescription, string metaKeywords,
            DateTime creationDate, ContentLanguage currentLanguage, User lastChangeAuthor, long lastChangeAuthorId, DateTime lastModification,
            User owner, long ownerId, long sortIndex, EntityMetaStatus metaStatus, long catalogId, long groupId, PropertyType ptype, object value,
            PropertiesGroup group, bool isGlobal, bool isLigual, bool isMain, bool isGroup, long holderId, string additionalInfo, string defaultValue,
            string alias, bool isRequired, bool isUnique, bool isSystem)
            : base(id, title, description, metaTitle, metaDescription, metaKeywords, creationDate, currentLanguage, lastChangeAuthor, lastChangeAuthorId,
                lastModification, owner, ownerId, sortIndex, metaStatus, catalogId, groupId, ptype, value, group, isGlobal, isLigual, isMain, isGroup,
                holderId, additionalInfo, defaultValue, alias, isRequired, isUnique, isSystem)
        {
        }

        /// <summary>
        /// Reads and writes the same field as StringValue, with the same change tracking.
        /// </summary>
        [PropertyMap(Ignore = true)]
        public string TypedValue
        {
            get
            {
                return _stringValue;
            }
            set
            {
                // Keeps the value held before the first unsaved change, so counts can move off the
                // value that was last saved.
                if (!IsChanged)
                {
                    old_value = _stringValue;
                }
                // String comparison is by value, so assigning equal text leaves IsChanged as it
                // was.
                if (_stringValue != value)
                {
                    IsChanged = true;
                }
                _stringValue = value;
            }
        }

        /// <summary>
        /// Accepts a DictionaryValue, whose DisplayValue is stored, or a string; null takes the
        /// string branch and stores null, and any other type makes the (string) cast throw
        /// InvalidCastException.
        /// </summary>
        [PropertyMap(Ignore = true)]
        public override object ObjectValue
        {
            get
            {
                return _stringValue;
            }
            set
            {
                if (!IsChanged)
                {
                    old_value = _stringValue;
                }
                if (value is DictionaryValue)
                {
                    if (_stringValue != (value as DictionaryValue).DisplayValue)
                    {
                        IsChanged = true;
                    }
                    _stringValue = (value as DictionaryValue).DisplayValue;
                }
                else
                {
                    if(_stringValue != (string)value)
                    {
                        IsChanged = true;
                    }
                    _stringValue = (string)value;
                }
            }
        }

        [PropertyMap(Ignore = true)]
        public override string StringValue
        {
            get
            {
                return _stringValue;
            }
            set
            {
                if (!IsChanged)
                {
                    old_value = _stringValue;
                }
                if (_stringValue != value)
                {
                    IsChanged = true;
                }
                _stringValue = value;
            }
        }

        [PropertyMap(Ignore = true)]
        public override bool IsChanged
        {
            get
            {
                return base.IsChanged;
            }
            set
            {
                // Clearing the flag drops the remembered old value.
                if (!value)
                {
                    old_value = null;
                }
                base.IsChanged = value;
            }
        }

        /// <summary>
        /// The setter goes through CombineAddInfo, so other pairs survive: for "dict:3 x:1" set to
        /// 9, the dict:3 part is dropped and the result is "x:1 dict:9".
        /// </summary>
        [PropertyMap(Ignore = true)]
        public long DictionaryId
        {
            get
            {
                long result = -1;
                // Returns -1 when the dict: entry is missing or not numeric.
                if (long.TryParse(this.GetAddInfoValue(DictionaryProperty.DictionaryKeyString), out result))
                {
                    return result;
                }
                else
                {
                    return -1;
                }

            }
            set
            {
                AdditionalInfo = CombineAddInfo(DictionaryProperty.DictionaryKeyString, value.ToString());
            }
        }

        /// <summary>
        /// Global properties have their own varchar(8000) column; non-global ones use the shared
        /// StringData storage.
        /// </summary>
        public override string _systemColumnType
        {
            get
            {
                if (IsGlobal)
                {
                    return "varchar(8000)";
                }
                else
                {
                    return "StringData";
                }
            }
            // The type is worked out from IsGlobal on every read, so an assigned value has no
            // effect.
            set
            {
               
            }
        }

        /// <summary>
        /// Opens its own connection and transaction and commits after the counts are adjusted; on
        /// failure it rolls back, then rethrows or logs and returns false, depending on
        /// Logs.LoggingType.
        /// </summary>
        private bool UpdateDictionaryCounts()
        {
            bool result = false;
            using (IDbConnection _conn = DataProvider.GetNewDbConnection())
            {
                IDbTransaction _tran = null;
                try
                {
                    _conn.Open();
                    _tran = _conn.BeginTransaction();

                    UpdateDictionaryCounts(_tran);

                    _tran.Commit();
                    result = true;
                }
                catch (Exception ex)
                {
                    // A failure in Open or BeginTransaction leaves _tran null, so this line raises
                    // NullReferenceException in place of the first error.
                    _tran.Rollback();
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut)
                    {
                        throw ex;
                    }
                    new Logs(1, "Cannot change Dictionary counts, Error: " + ex.Message, ex.StackTrace).InsertIdentity();
                    result = false;
                }
                finally
                {
                    _conn.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Sends one batch of one or two UPDATE statements in the given transaction. For example, a
        /// non-group, non-lingual property in catalogue 4 with default language 1 changes
        /// ItemsCount_4 on the row whose DisplayValue_1 matches.
        /// </summary>
        internal void UpdateDictionaryCounts(IDbTransaction tran)
        {
            StringBuilder sql = new StringBuilder();
            List<System.Data.SqlClient.SqlParameter> parameters = new List<System.Data.SqlClient.SqlParameter>();
            // Increments the count for the new value, then decrements the old one only when an old
            // value was recorded.
            sql.AppendFormat(@" update DictionariesValues set {0}Count_{1} = {0}Count_{1} + 1 where DisplayValue_{2} = @newValue and DictionaryId = @dictId ", IsGroup ? "Groups" : "Items", CatalogId, IsLingual ? CurrentLanguage.ID : BaseInfo.ConfigSettings.DefaultLanguage.ID);
            // -1 is sent when AdditionalInfo has no numeric dict: pair.
            parameters.Add(new System.Data.SqlClient.SqlParameter("@dictId", DictionaryId));
            // A null new value is passed as DBNull, and "= NULL" matches no rows.
            parameters.Add(new System.Data.SqlClient.SqlParameter("@newValue", (object)_stringValue ?? DBNull.Value));
            if (old_value != null)
            {
                sql.AppendFormat(@" update DictionariesValues set {0}Count_{1} = {0}Count_{1} - 1 where DisplayValue_{2} = @oldValue and DictionaryId = @dictId ", IsGroup ? "Groups" : "Items", CatalogId, IsLingual ? CurrentLanguage.ID : BaseInfo.ConfigSettings.DefaultLanguage.ID);
                // When the old and the new text are equal, for example both "Red", the row gets +1
                // and then -1 and ends unchanged.
                parameters.Add(new System.Data.SqlClient.SqlParameter("@oldValue", old_value));
            }
            DataQueries.Command(sql.ToString(), parameters.ToArray(), tran);
        }

        /// <summary>
        /// Only forwards to the base; no count adjustment happens in either Update overload.
        /// </summary>
        public override bool Update()
        {
            return base.Update();
        }

        public override bool Update(IDbTransaction transaction)
        {
            return base.Update(transaction);
        }

        /// <summary>
        /// Returns the entries in this property's language, keyed by title; a DictionaryId of -1
        /// raises an exception instead.
        /// </summary>
        public Dictionary<string, DictionaryValue> GetAllValues()
        {
            if (DictionaryId != -1)
            {
                return Dictionaries.GetValues(CurrentLanguage, DictionaryId);
            }
            else
            {
                throw new Exception("Incorect format of AdditionalInfo field.");
            }
        }

        /// <summary>
        /// Метод копирует свойство, при этом у нового свойства отсутствуют блоки IDataValue, PropertiesGroup, User
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Author, owner and group objects are passed as null while their IDs are kept; a null
            // title, description or meta string makes its Clone call throw NullReferenceException.
            return new DictionaryProperty(_ID, _title.Clone().ToString(), _description.Clone().ToString(), _metaTitle.Clone().ToString(),
                _metaDescription.Clone().ToString(), _metaKeywords.Clone().ToString(), _creationDate, _currentLanguage, null, _lastChangeAuthorId,
                _lastModification, null, _ownerId, _sortIndex, _metaStatus, _catalogId, _propertiesGroupId, _ptype, _value, null, _isGlobal, _isLingual,
                _isMain, _isGroup, _holderId, _additionalInfo, _systemDefaultValue, _alias, _isRequired, _isUnique, _isSystem);
        }

        /// <summary>
        /// Returns the text after "key:" in the first part that contains it, or "" when none does,
        /// so "dict:" with nothing after it reads as absent. The test is a substring match, so a
        /// part such as "olddict:4" also matches key "dict" and yields "4". A null AdditionalInfo
        /// makes Split throw.
        /// </summary>
        public string GetAddInfoValue(string key)
        {
            // AdditionalInfo holds space-separated key:value pairs, e.g. "dict:12".
            string[] parts = AdditionalInfo.Split(new char[] { ' ' });
            string result = "";
            foreach (string part in parts)
            {
                // The match ignores case, but the substring search on the next line is
                // case-sensitive, so a key in different case yields a wrong offset.
                if (part.ToLower().IndexOf(key.ToLower() + ":") > -1)
                {
                    result = part.Substring(part.IndexOf(key + ":") + (key + ":").Length);
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Only builds and returns the new string; the DictionaryId setter is what stores it.
        /// </summary>
        public string CombineAddInfo(string key, string value)
        {
            string result = "";
            if (GetAddInfoValue(key) == "")
            {
                // Appending puts a leading space in front of the first pair, e.g. "" becomes "
                // dict:5".
                result = AdditionalInfo + " " + key + ":" + value.ToString();
            }
            else
            {
                string[] parts = AdditionalInfo.Split(new char[] { ' ' });
                StringBuilder sb = new StringBuilder();
                foreach (string part in parts)
                {
                    // Every part containing "key:" is dropped, then the pair is appended again at
                    // the end.
                    if (part.ToLower().IndexOf(key.ToLower() + ":") == -1)
                    {
                        sb.AppendFormat("{0} ", part);
                    }
                }
                // Trim drops the trailing separator and any leading space: "dict:3" alone set to 9
                // gives an empty builder and the result "dict:9".
                result = (sb.ToString() + key + ":" + value).Trim();
            }
            return result;
        }
    }
}
