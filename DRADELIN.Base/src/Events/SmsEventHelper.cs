/*
 * Records one SMS as an event on tape 0 of each contract, client and request that is not null. The
 * SMS is serialised to JSON as the event description, and its hash code serves as the slave object
 * id. All inserts run in one transaction, and any failed insert throws, ending the whole call.
 */
using System;
using System.Data;
using Newtonsoft.Json;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Security;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Requests;

namespace DRADELIN.Base.Events
{
    public static class SmsEventHelper
    {
        public static void CreateSmsEvent(ClientInfo client, BaseDogovor contract, RequestModuleDto request,
            long? userId, string userName, string fio, string text, IDbTransaction transaction = null)
        {
            var slaveType = EventSlaveObjectType.Sms;

            var item = new SmsEvent
            {
                Fio = fio ?? "",
                Text = text ?? ""
            };

            var json = JsonConvert.SerializeObject(item);
            // Equal name and text give the same code, so identical messages share a slave id. Null
            // inputs were already replaced by empty strings.
            var code = item.GetHashCode().ToString();

            TransactionHelper.InTransaction(t =>
            {
                Exception ex = null;
                if (contract != null)
                {
                    // The empty title lets AddEvent use the default SMS caption. SMS is not a
                    // comment type, so no last-comment update happens on the contract.
                    var result = EventsFactory.AddEvent(0,
                        BaseObjectTypes.Contract, contract.ItemID, slaveType, code,
                        userId, userName, "", json, DateTime.Now, out ex,
                        false, t);
                    if (result == null)
                    {
                        // AddEvent reports failure through a null result rather than throwing, so
                        // its cause is rethrown here to leave the transaction. With no cause, a
                        // generic message is thrown instead.
                        if (ex != null)
                            throw ex;
                        throw new Exception( "ошибка добавления события в ленту: " + contract.ItemID + ":" + BaseObjectTypes.Contract );
                    }
                }

                if (client != null)
                {
                    var result = EventsFactory.AddEvent(0,
                        BaseObjectTypes.Client, client.ID, slaveType, code,
                        userId, userName, "", json, DateTime.Now, out ex,
                        false, t);
                    if (result == null)
                    {
                        if (ex != null)
                            throw ex;
                        throw new Exception( "ошибка добавления события в ленту: " + client.ItemID + ":" + BaseObjectTypes.Client );
                    }
                }

                if (request != null)
                {
                    var result = EventsFactory.AddEvent(0,
                        BaseObjectTypes.Request, request.BaseObjectId, slaveType, code,
                        userId, userName, "", json, DateTime.Now, out ex,
                        false, t);
                    if (result == null)
                    {
                        if (ex != null)
                            throw ex;
                        throw new Exception( "ошибка добавления события в ленту: " + request.BaseObjectId + ":" + BaseObjectTypes.Request );
                    }
                }
            }, transaction);
        }
    }
}
