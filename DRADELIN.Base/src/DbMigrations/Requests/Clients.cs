/*
 * Fills in missing client legal and loyalty statuses on requests, taking them from each request's
 * linked client record. Everything runs inside one transaction, either the caller's or a new one.
 * Requests are selected when property 23 is greater than 0 and at least one of the two statuses is
 * None.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Data;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Requests;

namespace DRADELIN.Base.DBMigrations.Requests
{
    public static class Clients
    {
        #region UpdateContracts

        public static void UpdateClientsTypes(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var requestFactory = new RequestItemsFactory();
                Query filter
                    = requestFactory.CreateNewEmptyFilter().Condition(23L, SearchSign.Greater, 0L);
                filter                    
                    .And(requestFactory.CreateNewEmptyFilter().Or().Condition("ClientLegalStatus", SearchSign.Equal, (long)ClientLegalStatusTypes.None).Condition("ClientLoyaltyStatus", SearchSign.Equal, (long)ClientLoyaltyStatusTypes.None));
                

                foreach (Request request in requestFactory.GetByFilter(filter, t))
                {
                    bool changed = false;

                    // A new client factory is created for every request, and clients are not
                    // cached, so each request loads its client separately.
                    var clientFactory = new DRADELIN.Base.Clients.ClientItemsFactory();
                    var client = clientFactory.GetById(request.ClientId, t);

                    if (request.ClientLegalStatus == ClientLegalStatusTypes.None)
                    {
                        // A client that is missing or has no legal type gives Person as the
                        // default.
                        request.ClientLegalStatus = client?.LegalClientType ?? ClientLegalStatusTypes.Person;
                        changed = true;
                    }

                    if (request.ClientLoyaltyStatus == ClientLoyaltyStatusTypes.None)
                    {
                        // With no client this stays None, yet changed is still set, so the request
                        // is saved anyway.
                        request.ClientLoyaltyStatus = client?.ClientLoyaltyStatus ?? ClientLoyaltyStatusTypes.None;
                        changed = true;
                    }

                    // The first failed save throws, which stops the loop and leaves the remaining
                    // requests unprocessed.
                    if (changed)
                        if (!request.Update(t))
                            throw new Exception("FAIL");
                }
            }, transaction);
        }

        #endregion
    }
}
