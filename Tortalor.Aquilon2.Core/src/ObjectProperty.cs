/*
 * Stores an object of type T in a text-valued property by binary-serializing it and keeping the
 * bytes as a string decoded with code page 1251. Two representations are kept in step: the
 * serialized text in _stringValue, which ObjectValue returns, and a cached deserialized object in
 * _objectValue, which TypedValue builds on demand and ObjectValue2 returns. Every writer raises
 * IsChanged only when the stored text changes. Subclasses such as LongPairProperty fix T and
 * replace the type tag.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Xml.Serialization;
using Tortalor.KORM;
using System.IO;

namespace Tortalor.Aquilon2.Core
{
    [Serializable]
    [ClassMap("Properties_{CatalogId}")]
    public class ObjectProperty<T> : TextProperty
    {
        private T _objectValue;

        public ObjectProperty() : base()
        {
            // The default text is two single quotes. TypedValue treats it like empty text and
            // returns default(T).
            Init("''", PropertyType.ObjectProperty);
        }

        public ObjectProperty(ContentLanguage currentLanguage)
            : base(currentLanguage)
        {
            Init("''", PropertyType.ObjectProperty);
        }

        public ObjectProperty(ContentLanguage currentLanguage, long catalogId)
            : base(currentLanguage, catalogId)
        {
            Init("''", PropertyType.ObjectProperty);
        }

        public ObjectProperty(ContentLanguage currentLanguage, long catalogId, long id)
            : base(currentLanguage, catalogId, id)
        {
            Init("''", PropertyType.ObjectProperty);
        }


        /// <summary>
        /// Конструктор используется при загрузке данных из БД.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="metaTitle"></param>
        /// <param name="metaDescription"></param>
        /// <param name="metaKeywords"></param>
        /// <param name="creationDate"></param>
        /// <param name="currentLanguage"></param>
        /// <param name="lastChangeAuthor"></param>
        /// <param name="lastChangeAuthorId"></param>
        /// <param name="lastModification"></param>
        /// <param name="owner"></param>
        /// <param name="ownerId"></param>
        /// <param name="sortIndex"></param>
        /// <param name="metaStatus"></param>
        /// <param name="catalogId"></param>
        /// <param name="groupId"></param>
        /// <param name="ptype"></param>
        /// <param name="value"></param>
        /// <param name="holderId"></param>
        public ObjectProperty(long id, string title, string description, string metaTitle, string metaDescription, string metaKeywords, DateTime creationDate, ContentLanguage currentLanguage, User lastChangeAuthor, long lastChangeAuthorId, DateTime lastModification, User owner, long ownerId, long sortIndex, EntityMetaStatus metaStatus, long catalogId, long groupId, PropertyType ptype, object value, PropertiesGroup group, bool isGlobal, bool isLigual, bool isMain, bool isGroup, long holderId, string additionalInfo, string defaultValue, string alias, bool isRequired, bool isUnique, bool isSystem)
            : base(id, title, description, metaTitle, metaDescription, metaKeywords, creationDate, currentLanguage, lastChangeAuthor, lastChangeAuthorId, lastModification, owner, ownerId, sortIndex, metaStatus, catalogId, groupId, ptype, value, group, isGlobal, isLigual, isMain, isGroup, holderId, additionalInfo, defaultValue, alias, isRequired, isUnique, isSystem)
        {
        }

        /// <summary>
        /// Получает или задает объект, связанный со свойством
        /// </summary>
        [PropertyMap(Ignore = true)]        
        public T TypedValue
        {
            get
            {
                // The cache is rebuilt whenever it is null or equals default(T). A value type
                // whose value equals its default is therefore deserialized again on every read.
                if (_objectValue == null || _objectValue.Equals(default(T)))
                {
                    // Empty text or the two-quote default gives default(T) without calling the
                    // formatter.
                    if ((_stringValue == "") || (_stringValue=="''"))
                    {
                        return default(T);
                    }
                    // The text is turned back into bytes with the same code page the setter used
                    // to build it from the serialized bytes.
                    MemoryStream stm = new MemoryStream(Encoding.GetEncoding(1251).GetBytes(this._stringValue));
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = 
                        new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    // The result is cached, so later reads skip deserialization until a write
                    // replaces or clears the cache.
                    _objectValue = (T)(formatter.Deserialize(stm));
                }
                return _objectValue;
            }
            set
            {
                if (value != null)
                {
                    MemoryStream stm = new MemoryStream();
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = 
                        new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    formatter.Serialize(stm, value);
                    // The serialized bytes become text through code page 1251. IsChanged is raised
                    // only when that text differs from the stored one.
                    string valueStr = Encoding.GetEncoding(1251).GetString(stm.GetBuffer());
                    if (this._stringValue != valueStr)
                        IsChanged = true;
                    this._stringValue = valueStr;
                    this._objectValue = value;
                }
                else
                {
                    // Null clears both the text and the cache. IsChanged is raised only if some
                    // text was stored before.
                    if (_stringValue != "")
                        IsChanged = true;
                    this._stringValue = "";
                    this._objectValue = default(T);
                }
            }
        }

        /// <summary>
        /// Возвращает сериализованное строковое представление значения.
        /// При записи принимает объект типа T либо строку; любое другое значение очищает свойство.
        /// </summary>
        [PropertyMap(Ignore = true)]
        public override object ObjectValue
        {            
            get
            {
                return this._stringValue;
            }
            set
            {
                if (value is T)
                {
                    // A T value goes through TypedValue, which updates both the text and the
                    // cache. The reference comparison reads TypedValue first, which can
                    // deserialize the stored text.
                    if ((object)this.TypedValue != value)
                        IsChanged = true;
                    this.TypedValue = (T)value;
                }
                else if (value is string)
                {
                    // A string is taken as text that is already serialized. It is stored through
                    // StringValue, and the cache is reset so the next TypedValue read deserializes
                    // it.
                    if (StringValue != (string)value)
                        IsChanged = true;
                    StringValue = (string)value;
                    this._objectValue = default(T);
                }
                else
                {
                    // Any other value, including null, empties both the text and the cache.
                    if (_stringValue != "")
                        IsChanged = true;
                    this._objectValue = default(T);
                    this._stringValue = "";
                }
            }
        }
        
        /// <summary>
        /// Получает или задает значение свойства как объект типа T
        /// </summary>
        [PropertyMap(Ignore = true)]
        public override object ObjectValue2
        {
            get
            {
                return this.TypedValue;
            }
            set
            {
                // The setter casts, so a non-null value that is not a T throws
                // InvalidCastException.
                TypedValue = (T)value;
            }
        }
        

        public override object Clone()
        {
            // Copies through the loading constructor, passing _value and leaving the user and
            // group references null.
            return new ObjectProperty<T>(_ID, this._title.Clone().ToString(), this._description.Clone().ToString(), this._metaTitle.Clone().ToString(), this._metaDescription.Clone().ToString(), this._metaKeywords.Clone().ToString(), _creationDate, _currentLanguage, null, _lastChangeAuthorId, _lastModification, null, _ownerId, _sortIndex, _metaStatus, _catalogId, _propertiesGroupId, _ptype, _value, null, _isGlobal, _isLingual, _isMain, _isGroup, _holderId, _additionalInfo, _systemDefaultValue, _alias, _isRequired, _isUnique, _isSystem);
        }
        
    }
} 
