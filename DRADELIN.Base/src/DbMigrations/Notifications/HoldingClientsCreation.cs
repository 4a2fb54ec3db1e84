/*
 * Fills LinkedClientCode and LinkedClientName on notifications that lack a linked client. The
 * values come from the notification's linked object when that object implements IClientHolder, and
 * each notification is saved in the supplied transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using OBBELOR.Libs;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Notifications;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Payments;

namespace DRADELIN.Base.DBMigrations.Notifications
{
	/// <summary>
	/// Перенос клиентов по контрактам в поля оповещений
	/// </summary>
	public static class HoldingClientsCreation
	{
		public static void FillLinkedClientsInformation(IDbTransaction transaction)
		{
			if (transaction == null) throw new ArgumentNullException("transaction");

			foreach (var notif in new NotificationsFactory().GetAllWithEmptyLinkedClient(transaction))
			{
				var linkedObject = notif.GetLinkedObject(transaction);
                IClientHolder linwdObjectHolder = linkedObject as IClientHolder;
				// Only a code of zero or less is overwritten. When the linked object is null or is
				// not an IClientHolder, the notification is still saved unchanged.
				if (notif.LinkedClientCode <= 0 && linwdObjectHolder != null)
				{
					notif.LinkedClientCode = linwdObjectHolder.ClientSlaveId;
					notif.LinkedClientName = linwdObjectHolder.ClientSlaveName;
				}
				// Every notification reaches this save, and the first failure throws FAIL.
				if (!notif.UpdateTask(transaction as SqlTransaction))
					throw new SimpleErrorMessageException("FAIL");
			}
		}
	}
}
