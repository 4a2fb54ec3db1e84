/*
 * Keeps a geographic point (GeoId, GeoX, GeoY, Zoom, Adres) behind a string-typed property, so the
 * same data exists both as _stringValue and as separate fields. The ObjectIsLast flag records
 * which side was written last. The string accessors rebuild the string from the fields when
 * needed, and the field getters parse the string when needed. Before the property is saved, the
 * point is added, moved or removed through Geography within the caller's transaction. Before the
 * property is deleted, its point is removed.
 */
using System;
using System.Data;
using static Tortalor.KORM.ORM;

namespace Tortalor.Aquilon2.Core
{
	[Tortalor.KORM.ClassMap("Properties_{CatalogId}")]
	[Serializable]
	public class GeoProperty : StringProperty
	{
		/// <summary>
		/// True when a geo field was assigned after the string, so _stringValue is stale and must
		/// be rebuilt from the fields; false when the string is current and the fields should be
		/// read from it.
		/// </summary>
		private bool _objectIsLast = false;

		[Tortalor.KORM.PropertyMap(Ignore = true)]
		public bool ObjectIsLast
		{
			get { return _objectIsLast; }
			set { _objectIsLast = value; }
		}

		/// <summary>
		/// Each constructor defers to StringProperty and then calls Init with
		/// PropertyType.GeoProperty, so every instance carries this property type.
		/// </summary>
		public GeoProperty()
			: base()
		{
			Init("''", PropertyType.GeoProperty);
		}
		public GeoProperty(ContentLanguage currentLanguage)
			: base(currentLanguage)
		{
			Init("''", PropertyType.GeoProperty);
		}
		public GeoProperty(ContentLanguage currentLanguage, long catalogId)
			: base(currentLanguage, catalogId)
		{
			Init("''", PropertyType.GeoProperty);
		}
		public GeoProperty(ContentLanguage currentLanguage, long catalogId, long id)
			: base(currentLanguage, catalogId, id)
		{
			Init("''", PropertyType.GeoProperty);
		}
		public GeoProperty(
			long id, string title, string description, string metaTitle, string metaDescription, string metaKeywords,
			DateTime creationDate, ContentLanguage currentLanguage,
			User lastChangeAuthor, long lastChangeAuthorId,
			DateTime lastModification, User owner, long ownerId,
			long sortIndex, EntityMetaStatus metaStatus,
			long catalogId, long groupId, PropertyType ptype, object value,
			PropertiesGroup group,
			bool isGlobal, bool isLigual, bool isMain, bool isGroup, long holderId,
			string additionalInfo, string defaultValue, string alias,
			bool isRequired, bool isUnique, bool isSystem)
			: base(
			id, title, description, metaTitle, metaDescription, metaKeywords,
			creationDate, currentLanguage,
			lastChangeAuthor, lastChangeAuthorId,
			lastModification, owner, ownerId,
			sortIndex, metaStatus, catalogId, groupId,
			ptype, value,
			group,
			isGlobal, isLigual, isMain, isGroup, holderId,
			additionalInfo, defaultValue, alias,
			isRequired, isUnique, isSystem)
		{ }

		//Перехватываем get и set для _stringValue
		[Tortalor.KORM.PropertyMap(Ignore = true)]
		public override object ObjectValue
		{
			// When a geo field changed last, the result of GetComplexValue is stored in
			// _stringValue before returning. The flag is then cleared, so later reads skip the
			// rebuild.
			get
			{
				if (ObjectIsLast)
				{
					_stringValue = GetComplexValue();
					ObjectIsLast = false;
				}

				return _stringValue;
			}
			set
			{
				// Clearing the flag first makes the incoming value authoritative; the geo getters
				// then parse it on their next read.
				ObjectIsLast = false;
				base.ObjectValue = value;
			}
		}

		[Tortalor.KORM.PropertyMap(Ignore = true)]
		public override string StringValue
		{
			get
			{
				if (ObjectIsLast)
				{
					_stringValue = GetComplexValue();
					ObjectIsLast = false;
				}

				return _stringValue;
			}
			set
			{
				ObjectIsLast = false;
				base.StringValue = value;
			}
		}

		/// <summary>
		/// Mass updates do nothing here, so geo points are written only through BeforeUpdate.
		/// </summary>
		internal override void BeforeMassUpdate(ContentLanguage language, long catalogId, FilterManager fm, IDbTransaction tran)
		{

		}

		internal override void BeforeUpdate(IDbTransaction tran)
		{
			// Syncs in the direction of the last write: a current string is parsed into the
			// fields, otherwise the changed fields are serialized into the string.
			if (!ObjectIsLast)
				SetComplexValue(_stringValue);
			else
				_stringValue = GetComplexValue();

			// AddPoint returns null when X, Y, Zoom or Adres is null, which leaves GeoId null and
			// stores no point.
			if (!GeoId.HasValue)
				GeoId = Geography.AddPoint(HolderId, ID, CatalogId, GeoX, GeoY, Zoom, Adres, tran);
			else
			{
				long oldGeoId = GeoId.Value;
				GeoId = Geography.SetPoint(HolderId, ID, CatalogId, GeoId, GeoX, GeoY, Zoom, Adres, tran);
				// SetPoint returns null under the same rule, and in that case the previously
				// stored point is deleted. It also adds a fresh point when the old one no longer
				// loads.
				if (!GeoId.HasValue)
					Geography.RemPoint(oldGeoId, tran);
			}

			// Assigning GeoId above sets ObjectIsLast, so the string is rebuilt here to carry the
			// new id before the base update persists it.
			_stringValue = GetComplexValue();

			base.BeforeUpdate(tran);
		}

		internal override void BeforeDelete(IDbTransaction tran)
		{
			if (GeoId != null)
				Geography.RemPoint((long)GeoId, tran);

			base.BeforeDelete(tran);
		}
		#region Поля класса

		[PropertyValue]
		private long? _geoId;
		[ComplexValue]
		[Tortalor.KORM.PropertyMap(Ignore = true)]
		public long? GeoId
		{
			get { return _geoId; }
			set
			{
				// Each geo setter marks IsChanged only on a real change, but always sets
				// ObjectIsLast so the string is rebuilt on its next read.
				if (_geoId != value)
					IsChanged = true;

				_geoId = value;
				ObjectIsLast = true;
			}
		}

		[PropertyValue]
		private double? _geoX = null;
		[ComplexValue]
		[Tortalor.KORM.PropertyMap(Ignore = true)]
		public double? GeoX
		{
			get
			{
				// Parsing happens only while the string is current and non-empty. With an empty
				// string, the field keeps its present value, which starts as null.
				if (!ObjectIsLast && !string.IsNullOrEmpty(_stringValue))
					SetComplexValue(_stringValue);
				return _geoX;
			}
			set
			{
				if (_geoX != value)
					IsChanged = true;
				_geoX = value;
				ObjectIsLast = true;
			}
		}

		[PropertyValue]
		private double? _geoY = null;
		[ComplexValue]
		[Tortalor.KORM.PropertyMap(Ignore = true)]
		public double? GeoY
		{
			get
			{
				if (!ObjectIsLast && !string.IsNullOrEmpty(_stringValue))
					SetComplexValue(_stringValue);
				return _geoY;
			}
			set
			{
				if (_geoY != value)
					IsChanged = true;
				_geoY = value;
				ObjectIsLast = true;
			}
		}

		[PropertyValue]
		private long? _zoom = null;
		[ComplexValue]
		[Tortalor.KORM.PropertyMap(Ignore = true)]
		public long? Zoom
		{
			get
			{
				if (!ObjectIsLast && !string.IsNullOrEmpty(_stringValue))
					SetComplexValue(_stringValue);
				return _zoom;
			}
			set
			{
				// Unlike the other setters, this compares through the Zoom getter, so a current
				// string is parsed before the comparison.
				if (Zoom != value)
					IsChanged = true;
				_zoom = value;
				ObjectIsLast = true;
			}
		}

		[PropertyValue]
		private string _adres = null;
		[ComplexValue]
		[Tortalor.KORM.PropertyMap(Ignore = true)]
		public string Adres
		{
			get
			{
				if (!ObjectIsLast && !string.IsNullOrEmpty(_stringValue))
					SetComplexValue(_stringValue);
				return _adres;
			}
			set
			{
				if (_adres != value)
					IsChanged = true;
				_adres = value;
				ObjectIsLast = true;
			}
		}

		#endregion Поля класса

		#region Clonable

		public override object Clone()
		{
			// Keeps all ids and scalar values but passes null for the last-change author, the
			// owner and the properties group objects.
			return new GeoProperty(_ID, _title.Clone().ToString(), _description.Clone().ToString(), _metaTitle.Clone().ToString(), _metaDescription.Clone().ToString(), _metaKeywords.Clone().ToString(),
							_creationDate, _currentLanguage, null, _lastChangeAuthorId, _lastModification,
							null, _ownerId, _sortIndex, _metaStatus,
							_catalogId, _propertiesGroupId, _ptype, _value, null,
							_isGlobal, _isLingual, _isMain, _isGroup, _holderId,
							_additionalInfo, _systemDefaultValue, _alias, _isRequired, _isUnique, _isSystem);
		}
		#endregion Clonable
	}
}
