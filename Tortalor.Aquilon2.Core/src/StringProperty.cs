/*
 * Holds one string value for a catalog property and tells the storage layer which column kind it
 * uses, based on whether the property is global. The three value accessors all read and write the
 * same _stringValue field and set IsChanged only when the new value differs, so callers can use
 * any of them. The short constructors hand a default and the type tag to Init, and Clone rebuilds
 * the object through the full constructor.
 */
using System;
using Tortalor.KORM;
using System.Xml.Serialization;

namespace Tortalor.Aquilon2.Core
{
	/// <summary>
	/// Класс для работы с строковыми свойствами объектов (товара, раздела, категории).
	/// </summary>
	[Serializable]
	[ClassMap("Properties_{CatalogId}")]
	public class StringProperty : Property, ILikable
	{

		/// <summary>
		/// Содержит строковое значение свойства.
		/// </summary>
		[PropertyValue]
		protected string _stringValue = "";
		#region constructors
		/// <summary>
		/// Конструктор, создающий экземпляр класса StringProperty
		/// </summary>
		public StringProperty () : base ()
		{
			// Init gets the two-quote default "''" and the StringProperty type tag; each short
			// constructor below passes the same pair.
			Init("''", PropertyType.StringProperty);
		}
		public StringProperty (ContentLanguage currentLanguage)
			: base (currentLanguage)
		{
			Init("''", PropertyType.StringProperty);
		}
		public StringProperty (ContentLanguage currentLanguage, long catalogId)
			: base (currentLanguage, catalogId)
		{
			Init("''", PropertyType.StringProperty);
		}
		public StringProperty (ContentLanguage currentLanguage, long catalogId, long id)
			: base (currentLanguage, catalogId, id)
		{
			Init("''", PropertyType.StringProperty);
		}
		/// <summary>
		/// This constructor does not call Init; the type and default come in through the ptype and
		/// defaultValue arguments and go to the base.
		/// </summary>
		public StringProperty(long id, string title, string description, string metaTitle, string metaDescription,
			string metaKeywords, DateTime creationDate, ContentLanguage currentLanguage,User lastChangeAuthor, long lastChangeAuthorId, DateTime lastModification, User owner, long ownerId,
			long sortIndex, EntityMetaStatus metaStatus, long catalogId, long groupId, PropertyType ptype, object value, PropertiesGroup group,
			bool isGlobal, bool isLigual, bool isMain, bool isGroup, long holderId, string additionalInfo, string defaultValue, string alias, bool isRequired,
			bool isUnique, bool isSystem) 
			: base(id,title,description,metaTitle,metaDescription,metaKeywords,creationDate,currentLanguage,lastChangeAuthor,lastChangeAuthorId,lastModification,
			owner,ownerId,sortIndex,metaStatus,catalogId,groupId,ptype,value,group,isGlobal,isLigual,isMain,isGroup,holderId,
			additionalInfo,defaultValue,alias,isRequired,isUnique,isSystem)
		{
		}
		#endregion




		#region property equivalents

		[PropertyMap (Ignore = true)]
		public string TypedValue {
			get {
				return _stringValue;
			}
			set {
				// This is an ordinal inequality test: assigning "abc" over "abc" leaves IsChanged
				// as it was, while "Abc" over "abc" sets it. IsChanged is never cleared here.
				if (_stringValue != value) {
					IsChanged = true;
				}
				_stringValue = value;
			}
		}

		/// <summary>
		/// Возвращает или устанавливает значение, хранимого в свойстве
		/// </summary>
		[PropertyMap (Ignore = true)]
		public override object ObjectValue {
			get {
				return _stringValue;
			}
			set {
				// The cast throws InvalidCastException for a non-string argument; a null argument
				// casts to null and is stored as null.
				if (_stringValue != (string)value) {
					IsChanged = true;
				}
				_stringValue = (string)value;
			}
		}
		/// <summary>
		/// Возвращает или устанавливает значение, хранимого в свойстве в строковом виде
		/// </summary>
		[PropertyMap (Ignore = true)]
		public override string StringValue {
			get {
				return _stringValue;
			}
			set {
				if (_stringValue != value) {
					IsChanged = true;
				}
				_stringValue = value;
			}
		}
		#endregion
		#region db

		/// <summary>
		/// colType проверяет, на какой таблице работать колонке.
		/// </summary>
		public override string _systemColumnType {
			// A global property keeps its value in its own varchar(8000) column. Any other
			// property reports the shared StringData column name instead.
			get {
				if (IsGlobal) {
					return "varchar(8000)";
				} else {
					return "StringData";
				}
			}
			// Assignments are discarded, because the getter always derives the result from
			// IsGlobal.
			set {

			}
		}
		#endregion
		#region kernel

		public override object Clone ()
		{
			// Text fields are copied through Clone().ToString(). Both User references and the
			// group are passed as null, so the copy keeps only their ids.
			return new StringProperty(_ID,_title.Clone().ToString(),_description.Clone().ToString(),
				_metaTitle.Clone().ToString(),
				_metaDescription.Clone().ToString(),
				_metaKeywords.Clone().ToString(),
				_creationDate, _currentLanguage,null,
				_lastChangeAuthorId,
				_lastModification, null, _ownerId,
				_sortIndex, _metaStatus,
				_catalogId, 
				_propertiesGroupId, _ptype,
				_value, 
				null, //group
				_isGlobal,_isLingual, _isMain, 
				_isGroup, _holderId, _additionalInfo,
				_systemDefaultValue,
				_alias,
				_isRequired,
				_isUnique,_isSystem);
		}
		#endregion
	}
}
