/*
 * Reads and writes bot field settings stored as items of catalog 17 inside the group exposed by
 * BotConfig, and keeps BotConfig's static buffer in step with each write. The database methods
 * take an optional transaction and pass it to TransactionHelper.InTransaction or to the item's own
 * Update or Delete. The cache methods read only the buffer and never touch the database. Tags act
 * as lookup keys, so creation first checks GetByTag inside the same transaction.
 */
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;

namespace DRADELIN.Base.Bots.Telegram.Common.Config
{
	public class BotConfigFieldItemFactory
	{
		private const long CatalogId = 17; //Конфиг Бота

		#region [Public Common] 
		/// <summary>
		/// Выборка всех полей.
		/// </summary>
		/// <param name="transaction"></param>
		/// <returns></returns>
		public IEnumerable<BotConfigFieldItem> GetAll(IDbTransaction transaction = null)
		{
			var fieldList = new List<BotConfigFieldItem>();

			TransactionHelper.InTransaction(t => 
			{
				var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId).OrderBy(DbItemField.ID, SortModes.ASC);
				query.Transaction = t;

				// Returns the items of the config group ordered by ascending ID. This needs
				// BotConfig's group to exist, because its ID selects the items.
				fieldList = query.QueryItems(BotConfig.BotConfigFieldsConfigGroup.ID)
				   .Values.Select(x => new BotConfigFieldItem(x)).ToList();
			}, transaction);
			return fieldList;
		}

		/// <summary>
		/// Получить поле по id
		/// </summary>
		/// <param name="id"></param>
		/// <param name="transaction"></param>
		/// <returns></returns>
		public BotConfigFieldItem GetById(long id, IDbTransaction transaction = null)
		{
			BotConfigFieldItem field = null;
			TransactionHelper.InTransaction(t =>
			{
				var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId);
				query.Transaction = t;

				// The lookup is scoped to the config group's ID. With no match, the result stays
				// null.
				var item = query.Condition(DbItemField.ID, SearchSign.Equal, id)
					.QueryItem(BotConfig.BotConfigFieldsConfigGroup.ID);

				if (item != null)
				{
					field = new BotConfigFieldItem(item);
				}
			}, transaction);
			return field;
		}

		/// <summary>
		/// Возвращает поле конфигурации по заданному тэгу 
		/// </summary>
		/// <param name="tag"></param>
		/// <param name="transaction"></param>
		/// <returns></returns>
		public BotConfigFieldItem GetByTag(string tag, IDbTransaction transaction = null)
		{
			BotConfigFieldItem field = null;

			// A null or empty tag returns null without running a query.
			if (!string.IsNullOrEmpty(tag))
			{
				TransactionHelper.InTransaction(t => 
				{
					var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId);
					query.Transaction = t;

					// Matches on strValue0, the alias property behind Tag.
					var item = query.Condition("strValue0", SearchSign.Equal, tag)
						.QueryItem(BotConfig.BotConfigFieldsConfigGroup.ID);

					if (item != null)
					{
						field = new BotConfigFieldItem(item);
					}
				}, transaction);				
			}
			return field;
		}

		/// <summary>
		/// Добавление нового поля
		/// </summary>
		/// <param name="tag"></param>
		/// <param name="value"></param>
		/// <param name="description"></param>
		/// <param name="isEnable"></param>
		/// <param name="transaction"></param>
		/// <returns></returns>
		public BotConfigFieldItem CreateField(string tag, string value, string description = "", bool isEnable = true, IDbTransaction transaction = null)
		{
			// Both tag and value are required. The description may be empty, and a null
			// description is stored as empty by the setter.
			if (string.IsNullOrEmpty(tag))
			{
				throw new ArgumentNullException("tag");
			}
			if (string.IsNullOrEmpty(value))
			{
				throw new ArgumentNullException("value");
			}

			BotConfigFieldItem field = null;
			TransactionHelper.InTransaction(t =>
			{
				//Если тэга ещё нет.
				if (GetByTag(tag, t) == null)
				{
					var item = CoreValues.AddCoreItem(CatalogId, BotConfig.BotConfigFieldsConfigGroup.ID, t);
					if (item != null)
					{
						var boField = new BotConfigFieldItem(item);

						boField.Tag = tag;
						boField.Value = value;
						boField.Description = description;
						boField.IsEnable = isEnable;

						// The field is written to the database before the buffer, so a failed
						// update throws before the buffer changes. Add throws if the new ItemID is
						// already buffered.
						if (!boField.DBItem.Update(t))
							throw new Exception("Ошибка обновления конфигурации поля Личного кабинета: '" + boField.Tag + "'.");

						BotConfig.BotConfigFieldsBuffer.Add(boField.ItemID, boField);

						// The returned object is a new wrapper over the same item, not the
						// instance stored in the buffer.
						field = new BotConfigFieldItem(item);
					}
					else
					{
						throw new Exception("Ошибка создания конфигурации поля Личного кабинета.");
					}
				}
			}, transaction);
			return field;
		}

		/// <summary>
		/// Создание или обновление поля
		/// </summary>
		/// <param name="tag"></param>
		/// <param name="value"></param>
		/// <param name="description"></param>
		/// <param name="isEnable"></param>
		/// <param name="transaction"></param>
		/// <returns></returns>
		public BotConfigFieldItem CreateOrUpdate(string tag, string value, string description = "", bool isEnable = true, IDbTransaction transaction = null)
		{
			if (string.IsNullOrEmpty(tag))
			{
				throw new ArgumentNullException("tag");
			}
			if (string.IsNullOrEmpty(value))
			{
				throw new ArgumentNullException("value");
			}

			BotConfigFieldItem field = null;

			TransactionHelper.InTransaction(t =>
			{
				// The tag lookup and any insert share transaction t.
				var boField = GetByTag(tag, t);

				if (boField == null)
				{
					var item = CoreValues.AddCoreItem(CatalogId, BotConfig.BotConfigFieldsConfigGroup.ID, t);
					if (item != null)
					{
						boField = new BotConfigFieldItem(item);

						boField.Tag = tag;
						boField.Value = value;
						boField.Description = description;
						boField.IsEnable = isEnable;

						if (!boField.DBItem.Update(t))
							throw new Exception("Ошибка обновления конфигурации поля настроек бота: '" + boField.Tag + "'.");

						BotConfig.BotConfigFieldsBuffer.Add(boField.ItemID, boField);
						field = new BotConfigFieldItem(item);
					}
					else
					{
						throw new Exception("Ошибка создания конфигурации поля настроек бота.");
					}
				}
				else
				{
					// An existing field gets a new Value and Description, while Tag and IsEnable
					// keep their stored values. Because field is assigned only in the create
					// branch, this path returns null.
					boField.Value = value;
					boField.Description = description;
					if (!boField.Update(transaction))
					{
						throw new Exception("Ошибка обновления конфигурации поля настроек бота: '" + boField.Tag + "'.");
					}

					//Ищем в буфере и меняем непосредственно в памяти
					if (BotConfig.BotConfigFieldsBuffer.Count > 0 && BotConfig.BotConfigFieldsBuffer.ContainsKey(boField.ItemID))
					{
						BotConfig.BotConfigFieldsBuffer[boField.ItemID] = boField;
					}
				}
			}, transaction);

			return field;
		}

		/// <summary>
		/// Обновление поля
		/// </summary>
		/// <param name="botConfigField"></param>
		/// <param name="transaction"></param>
		public void Update(BotConfigFieldItem botConfigField, IDbTransaction transaction = null)
		{
			if (botConfigField == null)
			{
				throw new ArgumentNullException("botConfigField");
			}

			// The database write comes first, so on failure the exception leaves the buffer
			// unchanged.
			if (!botConfigField.Update(transaction))
			{
				throw new Exception("Ошибка обновления конфигурации поля настроек бота: '" + botConfigField.Tag + "'.");
			}

			// The passed instance itself becomes the buffered entry for its ItemID.
			if (BotConfig.BotConfigFieldsBuffer.Count > 0 && BotConfig.BotConfigFieldsBuffer.ContainsKey(botConfigField.ItemID))
			{
				BotConfig.BotConfigFieldsBuffer[botConfigField.ItemID] = botConfigField;
			}
		}

		/// <summary>
		/// Удаление поля
		/// </summary>
		/// <param name="botConfigField"></param>
		/// <param name="transaction"></param>
		public void Delete(BotConfigFieldItem botConfigField, IDbTransaction transaction = null)
		{
			if (botConfigField == null)
			{
				throw new ArgumentNullException("botConfigField");
			}

			if (!botConfigField.Delete(transaction))
			{
				throw new Exception("Не удалось удалить конфигурацию поля настроек бота: '" + botConfigField.Tag + "'.");
			}

			// The field is removed from the buffer only after a successful delete. A field that
			// was never buffered is skipped.
			if (BotConfig.BotConfigFieldsBuffer.Count > 0 && BotConfig.BotConfigFieldsBuffer.ContainsKey(botConfigField.ItemID))
			{
				BotConfig.BotConfigFieldsBuffer.Remove(botConfigField.ItemID);
			}
		}
		#endregion

		#region [Public Cache]
		public IEnumerable<BotConfigFieldItem> GetAllFromCache()
		{
			var list = new List<BotConfigFieldItem>();
			if (BotConfig.BotConfigFieldsBuffer.Count > 0)
			{
				// ToList copies the values, so callers can change the list without changing the
				// buffer, though the items themselves are shared. An empty buffer gives an empty
				// list, never null.
				list = BotConfig.BotConfigFieldsBuffer.Values.ToList();
			}
			return list;
		}

		public BotConfigFieldItem GetByIdFromCache(long id)
		{
			BotConfigFieldItem field = null;
			// Returns null when the ID is not buffered, even if it exists in the database, because
			// there is no fallback query.
			if (BotConfig.BotConfigFieldsBuffer.Count > 0 && BotConfig.BotConfigFieldsBuffer.ContainsKey(id))
			{
				field = BotConfig.BotConfigFieldsBuffer[id];
			}
			return field;
		}
		#endregion
	}
}
