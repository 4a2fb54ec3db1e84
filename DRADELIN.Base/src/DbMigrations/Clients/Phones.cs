using System;
using System.Data;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Phone;

namespace DRADELIN.Base.DbMigrations.Clients
{
    public static class Phones
    {
        /// <summary>
        /// Re-runs the fix of client phones stored in international form: for each such phone the
        /// flag is set again from parsing its original text (as when the phones are built), which
        /// re-parses the number; a failed save aborts the transaction.
        /// </summary>
        public static void RetryFixInternationalPhones(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                foreach (var client in ClientItemsFactory.GetClients(new Query() { ThrowExceptions = true, Transaction = t }))
                {
                    if (client?.DBItem == null)
                        continue;

                    var phones = client.Phones;
                    if (phones == null || !phones.List.Any(p => p.International))
                        continue;

                    foreach (var phone in phones.List.Where(p => p.International))
                        phone.International = PhoneNumberUtils.ParseNumber(phone.OriginalPhone)?.Item2 == true;

                    client.Phones = phones;
                    if (!client.Update(t, null))
                        throw new Exception("FAIL");
                }
            }, transaction);
        }
    }
}
