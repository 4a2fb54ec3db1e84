using System;
using System.Data;
using static Tortalor.KORM.ORM;

namespace Tortalor.Aquilon2.Core
{
	public static class Geography
	{
		private static long _geoCatalogId = 0;

		/// <summary>
		/// ID каталога, в котором будут хранить системную информацию о гео объектах
		/// </summary>
		public static long GeoCatalogId
		{
			get
			{
				// 0 means the value has not been loaded yet. It is read once from SystemSettings
				// and kept. long.Parse throws if the setting is missing or not numeric.
				if (_geoCatalogId == 0)
					_geoCatalogId = long.Parse(DbInfo.GetValue("SystemSettings", "GeoCatalogId"));

				return _geoCatalogId;
			}
			private set
			{
				// The value is persisted before the static field changes, so the stored setting
				// and the in-memory value agree.
				DbInfo.SetValue("SystemSettings", "GeoCatalogId", value.ToString());
				_geoCatalogId = value;
			}
		}


		/// <summary>
		/// Функция инициализации Географической подсистемы. Создает все необходимые каталоги, которые будут хранить служебную информацию про геоинформационные объекты
		/// </summary>
		/// <param name="owner">User, от которого будут создаваться корневые группы (нужно смотреть в сторону использования root группы, или создавать и root пользователя)</param>
		/// <returns>true, если операция прошла успешно, иначе false</returns>
		public static bool InitGeography(User owner)
		{
			bool res = false;
			//Выключим использование кэширования (заодно и проинициализруем объекты каталогов:)
			CatalogsCache.IsUseCache = false;

			ContentLanguage lang = BaseInfo.ConfigSettings.DefaultLanguage;

			using (IDbConnection con = Tortalor.KORM.ORM.DataProvider.GetNewDbConnection())
			{
				//Привязываем сессию к транзакции:
				IDbTransaction tran = null;				
				
				try
				{

					con.Open();
					tran = con.BeginTransaction();

					//1. Создадим каталог, где будем хранить информацию о всех геообъектах:
					var geocat = new Catalog(lang, "Geography subsystem", "Geography", owner);
					geocat.IsSystem = true;
					geocat.Type = CatalogType.None;
					geocat.InsertIdentity(tran); //Вставляем основной каталог. На этот каталог далее не имеем ссылки, вся информация храниться в табличках из kwin_system

					//Перечитаем каталоги
					var dummy = CatalogsCache.IsActual;

					// Must run before the property group and properties are built, because their
					// constructors read GeoCatalogId.
					_geoCatalogId = geocat.ID;

					//3. Создадим группу свойств: Geo
					var geogroup = new PropertiesGroup(lang, GeoCatalogId);
					geogroup.Title = "Geo properties";
					geogroup.IsGroup = false;
					geogroup.IsGlobal = true;
					geogroup.InsertIdentity(tran);
					// и поля в ней:

					// ItemId (integer)
					new IntegerProperty(lang, GeoCatalogId) { Title = "ItemId", Alias = GeoIDPropertyAlias, PropertiesGroupId = geogroup.ID, IsGlobal = true, IsGroup = false, IsLingual = false }.InsertIdentity(tran);
					// PropId (int)
					new IntegerProperty(lang, GeoCatalogId) { Title = "CatID", Alias = GeoPropIDPropertyAlias, PropertiesGroupId = geogroup.ID, IsGlobal = true, IsGroup = false, IsLingual = false }.InsertIdentity(tran);
					// CatID (int)
					new IntegerProperty(lang, GeoCatalogId) { Title = "CatID", Alias = GeoCatIDPropertyAlias, PropertiesGroupId = geogroup.ID, IsGlobal = true, IsGroup = false, IsLingual = false }.InsertIdentity(tran);
					// PointX (float)
					new DoubleProperty(lang, GeoCatalogId) { Title = GeoXPropertyAlias, PropertiesGroupId = geogroup.ID, IsGlobal = true, IsGroup = false, IsLingual = false }.InsertIdentity(tran);
					// PointY (float)
					new DoubleProperty(lang, GeoCatalogId) { Title = GeoYPropertyAlias, PropertiesGroupId = geogroup.ID, IsGlobal = true, IsGroup = false, IsLingual = false }.InsertIdentity(tran);
					// Zoom (int)
					new IntegerProperty(lang, GeoCatalogId) { Title = "Zoom", PropertiesGroupId = geogroup.ID, IsGlobal = true, IsGroup = false, IsLingual = false }.InsertIdentity(tran);
					// AdresXML (string)
					new StringProperty(lang, GeoCatalogId) { Title = "Adres", PropertiesGroupId = geogroup.ID, IsGlobal = true, IsGroup = false, IsLingual = false }.InsertIdentity(tran);


					// The commit happens only after every property insert has succeeded. Any
					// exception before it rolls the transaction back.
					tran.Commit();

					//2. Занесем в kwin_system, что каталог всех гео. информации ИД: geocat.ID (это categotyID, не id каталога, содержащий все с геообъекты)
					DbInfo.AddValue("SystemSettings", "GeoCatalogId", geocat.ID.ToString());
					// Registers the geo catalog's items table under the NOALIAS, NOSORTINDEX and
					// NORIGHTS settings. For a catalog ID of 7 the key is "Items_7".
					DbInfo.AddValue("NOALIAS", "Items_" + geocat.ID, "");
					DbInfo.AddValue("NOSORTINDEX", "Items_" + geocat.ID, "");
					DbInfo.AddValue("NORIGHTS", "Items_" + geocat.ID, "");

					//Включим обратно кэширование
					CatalogsCache.IsUseCache = true;
					//Помечаем кэш каталогов, как неактуальный
					CatalogsCache.IsActual = false;

					// Caching is turned back on only on success, so after a failure
					// CatalogsCache.IsUseCache stays false.
					res = true;
				}
				catch (Exception ex)
				{
					if (tran != null) tran.Rollback();
					_geoCatalogId = 0;
					// In ThrowOut mode the exception is rethrown. Otherwise it is logged and false
					// is returned.
					if (Logs.LoggingType == Logs.LogsType.ThrowOut) throw ex;
					else new Logs(1, "Cannot init geography subsystem, Error: " + ex.Message, ex.StackTrace).InsertIdentity();
					res = false;
				}
				finally
				{
					con.Close();
				}
			}

			return res;
		}

		/// <summary>
		/// Алиас системного гео свойства с ID объекта
		/// </summary>
		public static string GeoIDPropertyAlias
		{
			get { return "GeoItemID"; }
		}
		public static string GeoPropIDPropertyAlias
		{
			get { return "GeoPropID"; }
		}
		public static string GeoCatIDPropertyAlias
		{
			get { return "GeoCatID"; }
		}
		public static string GeoXPropertyAlias
		{
			get { return "GeoPointX"; }
		}
		public static string GeoYPropertyAlias
		{
			get { return "GeoPointY"; }
		}

		/// <summary>
		/// Внутренняя функция добавления гео-точки
		/// </summary>
		/// <param name="x">Координата X</param>
		/// <param name="y">Координата Y</param>
		/// <param name="zoom">Масштаб</param>
		/// <param name="adres">адрес в формате "Страна;Область;Город;..." Например: Russia;Saratov;Saratov;Первомайский...</param>
		/// <returns></returns>
		public static long? AddPoint(long id, long PropId, long catid, double? x, double? y, long? zoom, string adres, IDbTransaction tran)
		{
			// All four values are required. If any is missing, null is returned and nothing is
			// written.
			if (!x.HasValue || !y.HasValue || !zoom.HasValue || adres == null)
				return null;

			var geopoint = new Item(BaseInfo.ConfigSettings.DefaultLanguage, GeoCatalogId);
			// The insert is followed by a select so that AliasProperties holds the geo fields
			// before they are assigned. Every cast below assumes the property types created in
			// InitGeography.
			geopoint.InsertIdentity(tran);
			geopoint.Select(LoadingType.GlobalProperties, tran);

			((IntegerProperty)geopoint.AliasProperties[GeoIDPropertyAlias]).TypedValue = id;
			((IntegerProperty)geopoint.AliasProperties[GeoPropIDPropertyAlias]).TypedValue = PropId;
			((IntegerProperty)geopoint.AliasProperties[GeoCatIDPropertyAlias]).TypedValue = catid;
			((DoubleProperty)geopoint.AliasProperties[GeoXPropertyAlias]).TypedValue = (double)x;
			((DoubleProperty)geopoint.AliasProperties[GeoYPropertyAlias]).TypedValue = (double)y;
			((IntegerProperty)geopoint.AliasProperties["Zoom"]).TypedValue = (long)zoom;
			((StringProperty)geopoint.AliasProperties["Adres"]).TypedValue = adres;
			geopoint.Update(tran);

			return geopoint.ID;
		}

		public static long? SetPoint(long id, long PropId, long catid, long? geoId, double? x, double? y, long? zoom, string adres, IDbTransaction tran)
		{
			if (!x.HasValue || !y.HasValue || !zoom.HasValue || adres == null)
				return null;

			// geoId must have a value, because the cast throws InvalidOperationException on null.
			var geopoint = new Item(BaseInfo.ConfigSettings.DefaultLanguage, GeoCatalogId, (long)geoId);
			geopoint = (Item)geopoint.Select(LoadingType.GlobalProperties, tran);
			// When no point exists for geoId, a new one is added, so the returned ID can differ
			// from geoId.
			if (geopoint != null)
			{
				((DoubleProperty)geopoint.AliasProperties[GeoXPropertyAlias]).TypedValue = (double)x;
				((DoubleProperty)geopoint.AliasProperties[GeoYPropertyAlias]).TypedValue = (double)y;
				((IntegerProperty)geopoint.AliasProperties["Zoom"]).TypedValue = (long)zoom;
				((StringProperty)geopoint.AliasProperties["Adres"]).TypedValue = adres;
				geopoint.Update(tran);
				return geopoint.ID;
			}
			else return AddPoint(id, PropId, catid, x, y, zoom, adres, tran);
		}

		/// <summary>
		/// Deletes the point record only. The property holding GeoId is left unchanged.
		/// </summary>
		public static void RemPoint(long geoId, IDbTransaction tran)
		{
			(new Item(BaseInfo.ConfigSettings.DefaultLanguage, GeoCatalogId, geoId)).Delete(tran);
		}
	}
}
