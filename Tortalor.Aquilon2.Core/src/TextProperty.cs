/*
 * Implements a text-valued catalog property whose value lives in one string field. That field is
 * exposed through typed, object and string accessors, and each accessor sets IsChanged only when
 * the value actually differs. Extra settings such as the view type are packed into AdditionalInfo
 * as space-separated key:value tokens; GetAddInfoValue reads them and CombineAddInfo builds the
 * rewritten string. The storage column type depends on whether the property is global, and Clone
 * copies the fields into a new instance.
 */
using System;
using System.Text;
using Tortalor.KORM;
using XmlSerializerPlus.Core;
using Tortalor.Aquilon2.Core;

namespace Tortalor.Aquilon2.Core
{
    [ClassMap("Properties_{CatalogId}")]
    [Serializable]
    public class TextProperty : Property,ILikable
    {
        /// <summary>
        /// Key in AdditionalInfo under which ViewType is stored.
        /// </summary>
        private const string ViewTypeKey = "defcatid";

        /// <summary>
        /// Single backing value shared by every accessor; it starts empty rather than null.
        /// </summary>
        [PropertyValue]
        protected string _stringValue = "";

        public TextProperty()
        {
            Init("''", PropertyType.TextProperty);
        }

        public TextProperty(ContentLanguage currentLanguage) : base(currentLanguage) { Init("''", PropertyType.TextProperty); }

        public TextProperty(ContentLanguage currentLanguage, long catalogId) : base(currentLanguage, catalogId) { Init("''",PropertyType.TextProperty); }

        public TextProperty(ContentLanguage currentLanguage, long catalogId, long id) : base(currentLanguage, catalogId, id) { Init("''", PropertyType.TextProperty); }

        public TextProperty(long id, string title, string description, string metaTitle, string metaDescription, string metaKeywords, DateTime creationDate,
            ContentLanguage currentLanguage, User lastChangeAuthor, long lastChangeAuthorId, DateTime lastModification,
            User owner, long ownerId, long sortIndex, EntityMetaStatus metaStatus,
            long catalogId, long groupId, PropertyType ptype, object value, PropertiesGroup group, bool isGlobal, bool isLigual, bool isMain, bool isGroup, long holderId, string additionalInfo, string defaultValue, string alias, bool isRequired, bool isUnique, bool isSystem)
            : base(id, title, description, metaTitle, metaDescription, metaKeywords, creationDate, currentLanguage, lastChangeAuthor, lastChangeAuthorId, lastModification, 
            owner, ownerId, sortIndex, metaStatus, catalogId, groupId, ptype, value, group, isGlobal, isLigual, isMain, isGroup, holderId, additionalInfo, defaultValue, 
            alias, isRequired, isUnique, isSystem)
        { }

        [PropertyMap(Ignore = true)]
        public string TypedValue
        {
            get { return _stringValue; }
            // Assigning an equal string leaves IsChanged as it was; IsChanged is only ever set to
            // true here, never cleared.
            set { if (_stringValue != value) IsChanged = true; _stringValue = value; }
        }

        [PropertyMap(Ignore = true)]
        public override object ObjectValue
        {
            get { return _stringValue; }
            // The cast accepts a string or null; any other type throws InvalidCastException before
            // anything changes.
            set { if (_stringValue != (string)value) IsChanged = true; _stringValue = (string)value; }
        }

        [PropertyMap(Ignore = true)]
        public override string StringValue
        {
            get { return _stringValue; }
            set { if (_stringValue != value) IsChanged = true; _stringValue = value; }
        }

        [PropertyMap(Ignore=true)]
        public virtual object ObjectValue2
        {
            get
            {
                // Delegates to ObjectValue so change tracking stays in one place.
                return ObjectValue;
            }
            set
            {
                ObjectValue = value;
            }
        }

        public override string _systemColumnType
        {
            get
            {
                // Global properties report the SQL type varchar(max), others TextData; assignments
                // are ignored.
                if (IsGlobal)
                    return "varchar(max)";
                return "TextData";
            }
            set { }
        }

        [PropertyMap(Ignore = true)]
        public ViewTypes ViewType
        { 
            get 
            {
                // Throws when the key is missing or its value is not an integer, because
                // GetAddInfoValue then returns an empty or non-numeric string.
                int result = -1;
                if (Int32.TryParse(GetAddInfoValue(ViewTypeKey), out result))
                    return (ViewTypes)result;
                else throw new Exception();
            }
            set
            {
                // Stores the enum's integer value; example: value 3 is written as defcatid:3.
                AdditionalInfo = CombineAddInfo(ViewTypeKey, ((int)value).ToString());
            }
        }
        public string GetAddInfoValue(string key)
        {
            // Values cannot contain spaces because the string is split on single spaces; the first
            // token containing key: decides, and an empty string means no match. Example:
            // "defcatid:3 x:1" with key defcatid gives "3".
            string[] fields = AdditionalInfo.Split(' ');
            string result = "";

            foreach (string s in fields)
            {
                if (s.ToLower().IndexOf(key.ToLower() + ":") > -1)
                {
                    result = s.Substring((s.IndexOf(key + ":") + (key + ":").Length));
                    break;
                }
            }


            return result;
        }


        public string CombineAddInfo(string key, string value)
        {
            string result = "";
            // Returns the new string without assigning it. Example: on "x:1" with key defcatid and
            // value 5, a missing key is appended as "x:1 defcatid:5"; an existing key is removed
            // and re-added at the end, so "defcatid:3 x:1" becomes "x:1 defcatid:5".
            if (GetAddInfoValue(key) == "")
            {
                result = AdditionalInfo + " " + key + ":" + value.ToString();
            }
            else
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                string[] fields = AdditionalInfo.Split(' ');
                foreach (string s in fields)
                {
                    if (s.ToLower().IndexOf(key.ToLower() + ":") == -1)
                    {
                        sb.AppendFormat("{0} ", s);
                    }
                }
                result = (sb.ToString() + key + ":" + value).Trim();
            }


            return result;
        }


        /// <summary>
        /// Author, owner and property group objects are passed as null; only their IDs are carried
        /// over to the copy.
        /// </summary>
        public override object Clone()
        {
            return new TextProperty(
                _ID, _title.Clone().ToString(), _description.Clone().ToString(), _metaTitle.Clone().ToString(), _metaDescription.Clone().ToString(), _metaKeywords.Clone().ToString(), _creationDate,
                _currentLanguage, null, _lastChangeAuthorId, _lastModification, null, _ownerId, _sortIndex, _metaStatus,
                _catalogId, _propertiesGroupId, _ptype, _value, null, 
                _isGlobal, _isLingual, _isMain, _isGroup, _holderId, _additionalInfo, _systemDefaultValue, _alias, _isRequired, _isUnique, _isSystem
                );
        }

    }
}
