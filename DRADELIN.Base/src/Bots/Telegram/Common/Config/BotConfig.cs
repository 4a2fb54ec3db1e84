/*
 * Keeps the catalog group that holds the bot's message field settings, plus a static buffer of
 * every field in that group keyed by item ID. The group is found by its alias in catalog 17 and is
 * created on the first Init if it is absent. Init must run before the factory's queries, because
 * they read the group's ID.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using DRADELIN.Base.Common.CoreLink; //Группы
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;

namespace DRADELIN.Base.Bots.Telegram.Common.Config
{
	public class BotConfig
	{
		private const string GroupAlias = "telegrambots_fields_config";

		#region [Fileds for Notification]
		private static Group _botConfigFieldsConfigGroup;
		public static Group BotConfigFieldsConfigGroup
		{
			get
			{
				// The lookup is lazy. If no group has the alias, the property stays null and every
				// access queries again.
				if (_botConfigFieldsConfigGroup == null)
				{
					_botConfigFieldsConfigGroup = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17).Condition(DbItemField.Alias, GroupAlias).QueryGroup();
				}

				return _botConfigFieldsConfigGroup;
			}
			set
			{
				_botConfigFieldsConfigGroup = value;
			}
		}
		#endregion

		public static Dictionary<long, BotConfigFieldItem> BotConfigFieldsBuffer = new Dictionary<long, BotConfigFieldItem>();

		#region [Init]
		/// <summary>
		/// Инициализация
		/// </summary>
		/// <param name="exception"></param>
		/// <returns></returns>
		public static bool Init(out string exception)
		{
			exception = string.Empty;
			// Any exception, including the one thrown inside the transaction, is caught here and
			// reported through the out message with a false result.
			ExceptionsEater.TryCallDefault(() => 
			{
				if (BotConfigFieldsConfigGroup == null)
				{
					TransactionHelper.InTransaction(t => 
					{
						BotConfigFieldsConfigGroup = CoreGroup.AddCoreGroup(17, 0, out string msg, t);

						BotConfigFieldsConfigGroup.Alias = GroupAlias;
						BotConfigFieldsConfigGroup.Title = "Поля для сообщений telegram бота";

						if (!BotConfigFieldsConfigGroup.Update(t))
						{
							msg = ((!string.IsNullOrEmpty(msg)) ? msg : "unknown error");
							throw new Exception("ошибка обновления группы telegrambots_fields_config: " + msg);
						}
					});
				}

				// The buffer is replaced rather than cleared. A duplicate ItemID from GetAll would
				// make Add throw and end Init with false.
				BotConfigFieldsBuffer = new Dictionary<long, BotConfigFieldItem>();
				var factory = new BotConfigFieldItemFactory();

				foreach (var item in factory.GetAll())
				{
					BotConfigFieldsBuffer.Add(item.ItemID, item);
				}
			}, out Exception ex);
			if (ex != null) {
				exception = ex.Message;
				return false;
			}
			return true;
		}
		#endregion
	}
}
