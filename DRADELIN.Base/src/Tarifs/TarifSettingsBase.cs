/*
 * Config.Init stores the tarif class to instantiate and a calculator, finds or creates the base
 * tarif group by the given alias, and fills a static cache with one instance per item in that
 * group, built through Activator with the core item as constructor argument. TarifsFactory reads
 * that cache by id or title and converts tarif lists to and from a JSON array of ids, optionally
 * building fresh instances from core items instead of the cache. TarifSettingsItem exposes the
 * item's title and meta title. Init must run before any TarifsFactory call, since the factory
 * reads its static fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Common.CoreLink;
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;
using Newtonsoft.Json;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common;

namespace DRADELIN.Base.Tarifs
{
	public class Config
	{
		public static Type TarifSettingsType = null;
		public static ICalc Calculator = null;
		public static Group TarifsBaseGroup = null;
		public static Dictionary<long, TarifSettingsItem> TarifsCache = null;

		/// <summary>
		/// tarifItemType must derive from TarifSettingsItem and have a constructor taking the core
		/// item, or CreateInstance or the cast throws. Returns false only when the group was
		/// neither found nor inserted.
		/// </summary>
		public static bool Init(Type tarifItemType, ICalc calculator, string baseGroupAlias)
		{
			Calculator = calculator;
			TarifSettingsType = tarifItemType;
			TarifsBaseGroup = null;
			TarifsCache = new Dictionary<long, TarifSettingsItem>();

			string cTarifBaseGroupAlias = baseGroupAlias;

			TarifsBaseGroup = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17L)
							.Condition(DbItemField.Alias, cTarifBaseGroupAlias)

							.QueryGroup(0L)
							;

			if (TarifsBaseGroup == null)
			{
				TarifsBaseGroup = new Group(BaseInfo.ConfigSettings.DefaultLanguage, 17L);

				TarifsBaseGroup.ParentId = 0;
				TarifsBaseGroup.Title = "Базовые тарифы";
				TarifsBaseGroup.Alias = cTarifBaseGroupAlias;

				if (TarifsBaseGroup.InsertIdentity() == null)
				{ TarifsBaseGroup = null; }
				else
				{ TarifsBaseGroup.Select(); }
			}

			if (TarifsBaseGroup != null)
			{
				foreach (var tarifCoreItem in TarifsBaseGroup.Items.Values)
				{
					TarifSettingsItem tarifItem = (TarifSettingsItem)Activator.CreateInstance(TarifSettingsType, tarifCoreItem);

					if (!TarifsCache.ContainsKey(tarifCoreItem.ID))
					{
						TarifsCache.Add(tarifItem.ItemID, tarifItem);
					}
				}
			}


			if (TarifsBaseGroup == null)
			{ return false; }


			return true;
		}
	}


	public class TarifsFactory
	{
		public static TarifSettingsItem GetTarif(long id)
		{
			if (Config.TarifsCache.ContainsKey(id))
			{
				return Config.TarifsCache[id];
			}

			return null;
		}

		/// <summary>
		/// Compares both sides lowered, so the match ignores case; returns the first match or null,
		/// and a null title throws.
		/// </summary>
		public static TarifSettingsItem GetTarifByTitle(string title)
		{
			var titleForSearch = title.ToLower();
			return Config.TarifsCache.Values.FirstOrDefault(x => x.Title.ToLower() == titleForSearch);
		}

		/// <summary>
		/// Expects a JSON array of numbers such as "[5, 0, 7]"; ids of zero or below are skipped,
		/// and ids with no cache entry or core item are dropped silently, so the result can be
		/// shorter than the input.
		/// </summary>
		public static List<TarifSettingsItem> DeserializeTarifs(string json, bool fromCache = true)
		{
			var tarifs = new List<TarifSettingsItem>();
			var arrayItems = (List<long>)JsonConvert.DeserializeObject(json, typeof(List<long>));

			if ((arrayItems != null) && (Config.TarifSettingsType != null))
			{
				foreach (var id in arrayItems.Where(x => x > 0))
				{
					if (fromCache)
					{

						//подгружаем данные тарифов из кэша
						var tarif = Config.TarifsCache.Values.FirstOrDefault(x => x.TarifId == id);

						if (tarif != null)
						{
							tarifs.Add(tarif);
						}
					}
					else
					{
						//подгружаем данные тарифов с ядра

						var tarif = CoreValues.GetCoreItem(17L, id);

						if (tarif != null)
						{

							// Builds a new instance the same way Init does, so it is not shared
							// with the cache.
							var tarifInstance = (TarifSettingsItem)Activator.CreateInstance(Config.TarifSettingsType, tarif);

							if (tarifInstance != null)
							{
								tarifs.Add(tarifInstance);
							}
						}
					}
				}
			}

			return tarifs;
		}

		/// <summary>
		/// Writes the ItemID of each item, e.g. "[5,7]", the form DeserializeTarifs reads; a null
		/// list gives an empty string rather than "[]".
		/// </summary>
		public static string SerializeTarifs(List<TarifSettingsItem> items)
		{
			if (items != null)
			{
				return JsonConvert.SerializeObject(items
									.Select(x => x.ItemID)
									.ToList()
									);
			}


			return "";
		}
	}






	public class TarifSettingsItem : CoreValues
	{
		/// <summary>
		/// Группа тарифа
		/// </summary>
		public string TarifGroup
		{
			get
			{
				// A missing core item reads as an empty string, and writes to it are ignored.
				return _item?.MetaTitle ?? "";
			}

			set
			{
				if (_item != null)
				{
					_item.MetaTitle = value;
				}
			}
		}


		/// <summary>
		/// Название тарифа
		/// </summary>
		public virtual string Title
		{
			get
			{
				return _item?.Title ?? "";
			}

			set
			{
				if (_item != null)
				{
					_item.Title = value;
				}
			}
		}

		/// <summary>
		/// Полное название тарифа (- группа + название)
		/// </summary>
		public virtual string FullTitle
		{
			get
			{
				return _item?.Title ?? "";
			}
		}

		/// <summary>
		/// Описание тарифа
		/// </summary>
		public virtual string Desription
		{
			get
			{
				return "";
			}
		}


		/// <summary>
		/// ID базового тарифа
		/// </summary>
		public virtual long TarifId
		{
			get
			{
				return ItemID;
			}
		}

		/// <summary>
		/// Инициализация класса тарифа
		/// </summary>
		public TarifSettingsItem(Item item) : base(item)
		{ }
	}
}
