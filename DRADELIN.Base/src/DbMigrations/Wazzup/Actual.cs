/*
 * Runs three chat migrations as raw SQL batches inside TransactionHelper.InTransaction. One fills
 * empty ChannelId values in dialogs and messages, one assigns objectid_3 on dialogs from the
 * employee's group parent, and one copies MessageText into MessageTextN. Each command runs on the
 * connection and transaction InTransaction supplies.
 */
using Tortalor.Aquilon2.Core;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Chat;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Integration.Wazzup24;

namespace DRADELIN.Base.DBMigrations.Wazzup
{
    public class Actual
    {
        public static void FillChannelIdForMessagesAndDialogs(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction((t) =>
            {
                // Nothing runs when Manager.WazzupChannelId is empty, so rows keep an empty
                // ChannelId until it is configured.
                if (!string.IsNullOrEmpty(Manager.WazzupChannelId))
                {
                    var command = new SqlCommand(@"UPDATE ChatDialogs 
                                    SET ChannelId = @channelId
                                    WHERE ChannelId = '';
                                   UPDATE ChatMessages 
                                    SET ChannelId = @channelId
                                    WHERE ChannelId = '';",
                        t.Connection as SqlConnection) { Transaction = t as SqlTransaction };

                    command.Parameters.AddWithValue("@channelId", Manager.WazzupChannelId);
                    command.ExecuteNonQuery();
                }
            }, transaction);
        }

        public static void SetAccessToFilialsForManagers(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction((t) =>
            {
                // Zero is turned into -1 first. Then unfinished dialogs with objectid_3 of zero or
                // less and a positive employeeid get the ParentId of that user's group. For
                // example, a dialog with 0 and employee 5 becomes -1, then takes the parent group
                // id of user 5. Finished dialogs keep -1.
                var command = new SqlCommand($@"UPDATE ChatDialogs 
                                    SET objectid_3 = -1
                                    WHERE objectid_3 = 0;
                            UPDATE ChatDialogs
                            SET objectid_3 = (SELECT TOP (1) groups.ParentId
				                            FROM Groups_1 as groups
				                            WHERE groups.Id = (SELECT TOP (1) users.GroupId
									                            FROM Items_1 as users
									                            WHERE users.Id = employeeid))
                            WHERE objectid_3 <= 0 AND employeeid > 0 AND IsFinihed = 0;",
                        t.Connection as SqlConnection) { Transaction = t as SqlTransaction };

                command.ExecuteNonQuery();

            }, transaction);
        }

        public static void SetMessageTextInNVarcharField(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction((t) =>
            {
                // Only rows where MessageTextN is empty and MessageText is not are copied, so
                // running it again leaves already filled rows untouched.
                var command = new SqlCommand($@"UPDATE ChatMessages
                            SET MessageTextN = MessageText
                            WHERE MessageTextN = '' AND MessageText != '';",
                    t.Connection as SqlConnection) { Transaction = t as SqlTransaction };

                command.ExecuteNonQuery();

            }, transaction);
        }
    }
}
