/*
 * Looks up a deal type by numeric id inside a transaction, either the caller's or one the helper
 * supplies. It queries the configured deal-types group and wraps the first matching item in a
 * DealType, or returns null when none matches.
 */
using System.Data;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.Transactions;

namespace DRADELIN.Base.Requests
{
    public class DealTypeFactory
    {
        public DealType GetById(long id, IDbTransaction transaction = null)
        {
            // The delegate assigns this captured local so the result can leave the transaction
            // callback.
            DealType type = null;
            TransactionHelper.InTransaction(delegate (IDbTransaction t) {
                Query query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17L) {
                    Transaction = t
                };
                query.Condition((DbItemField)(-8), SearchSign.Equal, id);
                Item item = query.QueryItem(Config.BaseDealTypesGroup.ID);
                if (item != null)
                {
                    type = new DealType(item);
                }
            }, transaction);
            return type;
        }
    }
}
