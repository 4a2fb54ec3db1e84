/*
 * Records a change of one decimal client property in two places, the client's event feed and the
 * user action log. Execute calls it for each initial balance value that a user at Super level or
 * above alters. Both writes use the caller's transaction. A failed event insert throws before the
 * log entry is written, so the caller gets an exception rather than a half-recorded change.
 */
using System.Collections.Generic;
using System.Data;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Events;
using DRADELIN.Base.UserLogs;

namespace DRADELIN.Base.Clients.Processor
{
	public partial class SaveClient
	{
		private static void AppendChanges(User currentUser, ClientInfo client, string properrtyTitle, decimal oldValue,
			decimal newValue,
			IDbTransaction transaction)
		{
			// Nothing is recorded for a missing client, a client without a positive ID, or an
			// unchanged value; e.g. 150 to 150 returns silently.
			if (client != null && client.ID > 0 && oldValue != newValue)
			{
				var messageContent =
					new ChangesHistoryItemMessage
					{
						Changes =
							new List<FieldChange>
							{
								new FieldChange
								{
									FiledGroupName = "Свойства клиента",
									FiledName = properrtyTitle,
									NewValue = newValue.ToString("F2"),
									OldValue = oldValue.ToString("F2"),
									NewShortValue = newValue.ToString("F2"),
									OldShortValue = oldValue.ToString("F2")
								}
							}
					};


				System.Exception exitError = null;

				var item = EventsFactory.AddEvent(0, BaseObjectTypes.Client, client.ID, EventSlaveObjectType.JSonChangesHistoryItem,
					"", "изменение клиента", JsonConvert.SerializeObject(messageContent), System.DateTime.Now, out exitError,
					transaction);

				if (item == null)
				{
					if (exitError == null)
					{
						throw new SimpleErrorMessageException("ошибка добавления события в ленту");
					}
					throw exitError;
				}

				UserLogManager.Instance.AddLogAction(UserEventTypes.UserAction, UserActionType.Create, $@"Изменение значения: {
						properrtyTitle
					}", client, "", currentUser.ID, currentUser.FIO, oldValue.ToString(), newValue.ToString(), "",
					transaction);
			}
		}
	}
}
