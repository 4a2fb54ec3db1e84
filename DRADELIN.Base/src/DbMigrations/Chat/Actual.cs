/*
 * Runs two chat migrations inside TransactionHelper.InTransaction. One fills each dialog's endtime
 * from its messages, and the other passes property strValue6 of catalog 17 to
 * CoreValues.ExecFixSizeCommandToNvarchar.
 */
using Tortalor.Aquilon2.Core;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Chat;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;

namespace DRADELIN.Base.DBMigrations.Chat
{
  public class Actual
  {
    public static void InitDialogEndime(IDbTransaction transaction = null)
    {
      TransactionHelper.InTransaction((t) =>
      {
        // CROSS APPLY takes the latest message creationtime per dialog. A dialog with no messages
        // gets a null MAX and falls back to its own creationtime.
        using (var cmd = new SqlCommand(@"UPDATE ChatDialogs SET endtime = case when a.ddd is null then creationtime else a.ddd end from ChatDialogs t CROSS APPLY(SELECT MAX(ChatMessages.creationtime) AS ddd  from ChatMessages WHERE ChatMessages.objectid_1 = t.id) a",
          t.Connection as SqlConnection, t as SqlTransaction))
        {
          cmd.ExecuteNonQuery();
        }
      }, transaction);
    }

    public static void InitTemplateMessageTextField(IDbTransaction transaction = null)
    {
      TransactionHelper.InTransaction((t) =>
      {
        long propertyId = CoreValues.GetPropertyId(17, "strValue6");
        CoreValues.ExecFixSizeCommandToNvarchar(17, propertyId, t);
      }, transaction);
    }
  }
}
