/*
 * Deletes aged UserLog rows in one transaction, keeping important changes longer than ordinary
 * ones.
 */
using System.Data.SqlClient;
using DRADELIN.Base.Common.Transactions;

namespace DRADELIN.Base.UserLogs.Tasks
{
    public class ClearUserLogOlderThanMonth
    {
        public static void Run()
        {
            TransactionHelper.InTransaction(t =>
            {
                // DATEDIFF counts month boundaries crossed, so a row from January 31 counts as 2
                // on March 1 and is deleted if unimportant.
                var sqlCommand = new SqlCommand($@"DELETE 
                                FROM UserLog 
                                WHERE (DATEDIFF(month, creationtime, GETDATE()) > 1 and IsImportantChange = 0) or (DATEDIFF(month, creationtime, GETDATE()) > 3 and IsImportantChange = 1);", t.Connection as SqlConnection)
                {
                    Transaction = t as SqlTransaction
                };
                sqlCommand.ExecuteNonQuery();
            });
        }
    }
}
