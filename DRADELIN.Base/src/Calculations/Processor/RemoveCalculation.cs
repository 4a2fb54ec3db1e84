/*
 * Deletes one charge by id within a transaction. The charge is loaded first, so an unknown id
 * throws a readable error instead of reaching the delete. DeleteCalculation then runs with three
 * true flags and the same transaction. The form declares no fields, so field validation has
 * nothing to check.
 */
using System;
using System.Collections.Generic;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Log;
using DRADELIN.Base.Security;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Validation;
using System.Data;
using DRADELIN.Base.Money;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.Calculations.Processor
{
    public class RemoveCalculation : ValidationProcessor
    {
        public static void Execute(Int64 calculationId, User currentUser, IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var calculation = new CalculationItemsFactory().GetById(calculationId, t);
                if(calculation == null) throw new Exception("переданное начисление не найдено");

                // t keeps the delete inside the transaction that InTransaction opened or received.
                calculation.DeleteCalculation(true, true, true, t);
            }, transaction);
        }


        public override List<FieldValidResult> GetFormFields(string functionName)
            => new List<FieldValidResult>();
    }
}
