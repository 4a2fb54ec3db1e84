/*
 * Adapts a caller-supplied delegate into a migration body. The delegate is required at
 * construction, and ApplyInternal later invokes it with the transaction it receives, wrapped by
 * TransactionHelper.
 */
using System;
using System.Data;

namespace DRADELIN.Base.DbMigrations
{
    public abstract class ActionMigration : CommonMigration
    {
        private Action<IDbTransaction> Action { get; }
        protected ActionMigration(Action<IDbTransaction> action, string name, long? minDbVersion = null, 
            long? maxDbVersion = null) : base(name, minDbVersion, maxDbVersion)
        {
            Action = action ?? throw new ArgumentNullException(nameof(action));
        }
        public override void ApplyInternal(IDbTransaction transaction)
        {
            Common.Transactions.TransactionHelper.InTransaction(t =>
            {
                Action(t);
            }, transaction);
        }
    }
}
