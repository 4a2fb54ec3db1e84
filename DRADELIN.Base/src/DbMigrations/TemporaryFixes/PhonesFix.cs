/*
 * Rewrites stored phone data in one transaction. Each client and request with a backing DBItem has
 * its Phones passed through FixPhones and saved. Phone calls are read in pages of 1000, and
 * eleven-digit numbers with a leading 8 are changed to start with 7. A failed client or request
 * save throws, which stops the remaining work.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Telephony;

namespace DRADELIN.Base.DbMigrations.TemporaryFixes
{
    public static class PhonesFix
    {
        public static void UpdatePhones(IDbTransaction transaction = null)
        {
            Common.Transactions.TransactionHelper.InTransaction(t =>
            {
                var q = new Query()
                {
                    ThrowExceptions = true,
                    Transaction = t
                };
                foreach (var client in ClientItemsFactory.GetClients(q))
                {
                    // Entries without a DBItem are skipped rather than saved.
                    if (client?.DBItem == null)
                    {
                        continue;
                    }
                    client.Phones = FixPhones(client.Phones);
                    if (!client.Update(t, null))
                    {
                        throw new Exception("FAIL");
                    }
                }

                var requestFactory = new RequestItemsFactory();
                foreach (var request in requestFactory.GetAll(t))
                {
                    if (request?.DBItem == null)
                    {
                        continue;
                    }
                    request.Phones = FixPhones(request.Phones);
                    // Requests are saved through their DBItem rather than through a request-level
                    // Update.
                    if (!CoreValues.UpdateCoreItem(request.DBItem, t))
                    {
                        throw new Exception("FAIL");
                    }
                }
                var index = 0;
                List<PhoneCall> calls;
                do
                {
                    var phoneCallsItemsFactory = new PhoneCallsItemsFactory();
                    var filter = phoneCallsItemsFactory
                        .GetFilter();
                    // The page offset is index times 1000, so index 2 reads rows 2000 to 2999.
                    filter.ApplyPaging(index * 1000, 1000);
                    calls = phoneCallsItemsFactory.GetByFilter(filter, t).ToList();
                    foreach (var call in calls)
                    {
                        var from = call.FromNumberClearing;
                        // Only non-null, eleven-character values starting with 8 change: 8
                        // followed by ten digits becomes 7 followed by the same ten. Other values
                        // are written back unchanged.
                        if (from != null && 11 == from.Length && '8' == from[0])
                        {
                            from = "7" + from.Substring(1);
                        }
                        call.FromNumberClearing = from;

                        var to = call.ToNumberClearing;
                        if (to != null && 11 == to.Length && '8' == to[0])
                        {
                            to = "7" + to.Substring(1);
                        }
                        call.ToNumberClearing = to;
                        // Every call on the page is modified, even when neither number changed.
                        phoneCallsItemsFactory.Modify(call, t);
                    }
                    // The loop stops only after a page comes back empty, so one extra query
                    // follows the last filled page.
                    index++;
                }
                while (calls.Count > 0);

            }, transaction);
        }

        public static Phones FixPhones(Phones origin)
        {
            // Null input yields null. Otherwise the same Phones instance is returned, with each
            // entry's OriginalPhone assigned back to itself.
            if (origin == null)
            {
                return null;
            }
            foreach (var phone in origin.List)
            {
                phone.OriginalPhone = phone.OriginalPhone;
            }

            return origin;
        }
    }
}
