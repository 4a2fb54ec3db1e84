/*
 * Runs one UPDATE with no WHERE clause that copies UserCode and UserName into the call-completion
 * columns of every PhoneCall row, inside the caller's transaction or a new one.
 */
using Tortalor.Aquilon2.Core;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;

namespace DRADELIN.Base.DbMigrations.Telephony
{
    public static class Actual
    {
        #region UpdatePhoneCallCompletionUser

        public static void UpdatePhoneCallCompletionUser(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                SqlCommand command = new SqlCommand("update PhoneCall set CallCompletionUserCode = UserCode, CallCompletionUserName = UserName", t.Connection as SqlConnection);
                // ADO.NET requires the command to be enlisted in the connection's pending
                // transaction; without this line ExecuteNonQuery throws InvalidOperationException.
                command.Transaction = t as SqlTransaction;
                command.ExecuteNonQuery();
            }, transaction);
        }

        #endregion
    }
}
