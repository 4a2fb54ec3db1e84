/*
 * Requires a non-null transaction and walks the notifications that
 * NotificationsFactory.GetAllWithIncorrectSubType returns for it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Notifications;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Parsing;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Payments;

namespace DRADELIN.Base.DBMigrations.Notifications
{
    public static class TypesSplitMigration
    {
        public static void SplitTypes(IDbTransaction transaction)
        {
            // A null transaction is rejected before any query runs.
            if (transaction == null) throw new ArgumentNullException("transaction");

            foreach (var notif in new NotificationsFactory().GetAllWithIncorrectSubType(transaction))
            {
            }
        }
    }
}
