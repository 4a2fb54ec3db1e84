/*
 * Specializes the string property for URLs: the text stays in the inherited string value, and
 * TypedValue exposes it as an absolute Uri when it is well formed. An IsInternalURL flag is kept
 * among the space-separated key:value tokens of AdditionalInfo. The class has its own
 * GetAddInfoValue and CombineAddInfo, which follow the same token rules as the text property.
 */
using System;
using Tortalor.KORM;
using System.Text;

namespace Tortalor.Aquilon2.Core
{
    [ClassMap("Properties_{CatalogId}")]
    [Serializable]
    public class URLProperty : StringProperty
    {
        public URLProperty() { Init("''", PropertyType.URLProperty); }

        public URLProperty(ContentLanguage currentLanguage) : base(currentLanguage) { Init("''", PropertyType.URLProperty); }

        public URLProperty(ContentLanguage currentLanguage, long catalogId) : base(currentLanguage, catalogId) { Init("''", PropertyType.URLProperty); }

        public URLProperty(ContentLanguage currentLanguage, long catalogId, long id) : base(currentLanguage, catalogId, id) { Init("''", PropertyType.URLProperty); }

        public URLProperty(long id, string title, string description, string metaTitle, string metaDescription, string metaKeywords, DateTime creationDate,
            ContentLanguage currentLanguage, User lastChangeAuthor, long lastChangeAuthorId, DateTime lastModification,
            User owner, long ownerId, long sortIndex, EntityMetaStatus metaStatus,
            long catalogId, long groupId, PropertyType ptype, object value, PropertiesGroup group, bool isGlobal, bool isLigual, bool isMain, bool isGroup, long holderId, string additionalInfo, string defaultValue, string alias, bool isRequired, bool isUnique, bool isSystem)
            : base(id, title, description, metaTitle, metaDescription, metaKeywords, creationDate, currentLanguage, lastChangeAuthor, lastChangeAuthorId, lastModification, 
            owner, ownerId, sortIndex, metaStatus, catalogId, groupId, ptype, value, group, isGlobal, isLigual, isMain, isGroup, holderId, additionalInfo, defaultValue, 
            alias, isRequired, isUnique, isSystem)
        { }

        /// <summary>
        /// Copies the fields into a new URLProperty; author, owner and group objects are not
        /// copied, only their IDs.
        /// </summary>
        public override object Clone()
        {
            return new URLProperty(
                _ID, _title.Clone().ToString(), _description.Clone().ToString(), _metaTitle.Clone().ToString(), _metaDescription.Clone().ToString(), _metaKeywords.Clone().ToString(), _creationDate,
                _currentLanguage, null, _lastChangeAuthorId, _lastModification, null, _ownerId, _sortIndex, _metaStatus,
                _catalogId, _propertiesGroupId, _ptype, _value, null, 
                _isGlobal, _isLingual, _isMain, _isGroup, _holderId, _additionalInfo, _systemDefaultValue, _alias, _isRequired, _isUnique, _isSystem
                );
        }

        [PropertyMap(Ignore = true)]
        public Uri TypedValue
        {
            get
            {
                // Only a well-formed absolute URI is returned; relative or malformed text gives
                // null instead of throwing.
                if (IsCorrectUrl(_stringValue, UriKind.Absolute))
                    return new Uri(_stringValue);
                else return null;
            }
            set 
            {
                // Stores the absolute form; a relative Uri makes AbsoluteUri throw
                // InvalidOperationException.
                _stringValue = value.AbsoluteUri;
            }
        }

        public static bool IsCorrectUrl(string url, UriKind kind)
        {
            // Uri.IsWellFormedUriString returns false for null, so an unset value reads as no URL.
            return Uri.IsWellFormedUriString(url, kind);
        }

        [PropertyMap(Ignore = true)]
        public virtual bool IsInternalURL
        {
            get
            {
                bool result;
                // A missing or unparsable value reads as false; the setter writes True or False,
                // both of which bool.TryParse accepts.
                if (bool.TryParse(GetAddInfoValue("IsInternalURL"), out result))
                    return result;

                return false;
            }
            set
            {
                AdditionalInfo = CombineAddInfo("IsInternalURL", value.ToString());
            }
        }

        /// <summary>
        /// Разбирает поле с дополнительными параметрами
        /// </summary>
        public string GetAddInfoValue(string key)
        {

            // The first space-separated token containing key: gives the text after it, and an
            // empty string means no match.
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
            // Returns the new string for the setter to assign. Example: on "x:1" a missing key
            // becomes "x:1 IsInternalURL:True"; an existing key is removed and re-added at the
            // end, and the result is trimmed.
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
    }
}
