/*
 * Fills in the filial code and name on stored common checks that have no positive filial code,
 * copying them from the filial of the check's author. All checks are loaded and saved inside one
 * transaction, either the caller's or one that TransactionHelper supplies. A check whose author or
 * author's filial cannot be found is skipped rather than failing the run.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Data;
using DRADELIN.Base.CommonChecks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Users;

namespace DRADELIN.Base.DbMigrations.CommonChecks
{
    public static class Actual
    {
        public static void UpdateFilials(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var f = new CommonCheckItemsFactory();

                // The arguments false and true are passed to GetAll as they stand, and null
                // entries in the result are skipped.
                foreach (var check in f.GetAll(false, true, t))
                {
                    if (check == null)
                        continue;

                    Exception error;
                    var success = ExceptionsEater.TryCallDefault(() =>
                    {
                        // A check that already has a positive code returns here without changes,
                        // but it still counts as successful, so it is saved again as it is.
                        if (0 < check.FilialCode) return;
                        var u = check.CheckAuthor;
                        // These throws are the signal for an unsuccessful result, so such checks
                        // are not modified.
                        if (u == null) throw new Exception();
                        var filial = u.GetUserFilial();
                        if (filial == null) throw new Exception();
                        check.FilialCode = filial.ID;
                        check.FilialName = filial.Title ?? "";
                    }, out error);

                    // A failed save throws out of the transaction body, so no later check is
                    // processed.
                    if (success && !f.TryModify(check, t))
                        throw new Exception("FAIL");
                }
            }, transaction);
        }
    } //class Actual
}
