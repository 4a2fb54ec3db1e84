/*
 * Loads every request and saves it back unchanged in one transaction, so whatever Request.Update
 * writes on save is rewritten for all requests; the first failed save throws and stops the loop.
 */
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Requests;
using Tortalor.Aquilon2.Core;
using System.Data;
using System;


namespace DRADELIN.Base.DBMigrations.Requests
{
    public static class Phones
    {
        #region Запоринить телефонов

        public static void IntroducePhonesRedundancy(IDbTransaction transaction = null)
        {
            var factory = new RequestItemsFactory();

            TransactionHelper.InTransaction(t =>
            {
                foreach (Request request in factory.GetAll(t))
                {
                    if (!request.Update(t))
                        throw new Exception("FAIL");
                }
            }, transaction);
        }
        #endregion
    }
}
