/*
 * Static helpers that keep client records in the database consistent inside transactions. One
 * saves a contact's name and phones on a client that is found or created by phone number. Two
 * overloads merge one or many old clients into a surviving client. Each public method runs its
 * body through TransactionHelper.InTransaction with the caller's optional transaction, and every
 * SqlCommand is built on that transaction's own connection, so all statements of a call share one
 * transaction. The merges first repoint references in many tables from the old ID to the new one,
 * then delete the old items_15 rows and call RecalcClientValues on the survivor; the single-client
 * merge also carries phones and contact-person links across.
 */
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Model;
using DRADELIN.Base.Model.Clients;
using DRADELIN.Base.Strategy;
using DRADELIN.Base.WPF.Utils;
using DRADELIN.Services;

namespace DRADELIN.Base.Helpers
{
    public static class ClientsHelper
    {
        /// <summary>
        /// Extension method that returns the client to use for a contact. When instance is null,
        /// the client is looked up or created from the cleared phone numbers, and a null phones
        /// argument passes a null list to the factory. Returns null when Update reports false or
        /// when no client was obtained; otherwise it returns the instance, unchanged if it is not a
        /// Contact-type client.
        /// </summary>
        public static Clients.ClientInfo SaveContactIfNeed(this Clients.ClientInfo instance, string fio, Classes.Phones phones, IDbTransaction transaction = null)
        {
            // The caller's transaction is handed to InTransaction, so the lookup, creation and
            // Update below all run on the same t.
            return TransactionHelper.InTransaction(t =>
            {
                var updated = true;
                // A null name is treated as empty, so Fio.CreateFromString always receives a
                // string.
                fio = fio ?? "";
                if (instance == null)
                    instance = Clients.ClientItemsFactory.GetOrCreateClientByClearingPhoneNumbers(phones?.List?.Select(p => p.ClearingPhone).ToList(), "", "", t);

                // Only Contact-type clients get their name replaced and phones merged; for other
                // types updated stays true and the instance is returned as it came.
                if (instance?.ClientObjectType == ClientObjectTypes.Contact)
                {
                    instance.FIO = Fio.CreateFromString(fio);
                    instance.Phones = PhoneHelper.MergePhones(phones, instance.Phones);
                    updated = instance.Update(t);
                }
                if (!updated)
                    return null;
                return instance;
            }, transaction);
        }

        /// <summary>
        /// Merges oldClient into newClient. Every stored reference to the old ID is repointed, then
        /// phones and contact-person links are carried over and the old items_15 row is deleted.
        /// Both clients must be non-null, or an ArgumentException without a message is thrown
        /// before any transaction starts.
        /// </summary>
        public static void UnionClients(Clients.ClientInfo oldClient, Clients.ClientInfo newClient, IDbTransaction transaction)
        {
            if (oldClient == null || newClient == null)
                throw new ArgumentException();

            // The contract guard applies only when all three hold: ItemID values differ, the old
            // client has at least one contract, and DisableChangeClientAfterCreateContract is
            // exactly the string "1". Any other setting value lets the merge proceed.
            if (oldClient.ItemID != newClient.ItemID &&
                oldClient.CountContracts > 0 &&
                Clients.Config.DisableChangeClientAfterCreateContract == "1")
            {
                throw new Exception("Настройками безопасности запрещено изменение клиентов с договорами.");
            }
            TransactionHelper.InTransaction(t =>
            {
                // Merging a client with itself does nothing: the IDs are compared as strings, and
                // the lambda returns before any SQL runs.
                if (oldClient.ID.ToString() == newClient.ID.ToString())
                    return;
                var newId = newClient.ID.ToString();
                // Display names are cut to 50 characters before being written into name columns.
                // For example, a 63-character name keeps its first 50 characters, while a
                // 20-character name is used whole.
                var newClientDisplayName = newClient.DisplayName.Length >= 50 ? newClient.DisplayName.Substring(0, 50) : newClient.DisplayName;
                // Column names are built as property_1_<id>, so the property IDs are looked up by
                // table number first. The first four must be positive, or a plain Exception aborts
                // the merge before any SQL runs.
                var fullClientFIO = CoreValues.GetPropertyId(16, "fullClientFIO");
                if (fullClientFIO <= 0) throw new Exception();
                var propertyClientId = CoreValues.GetPropertyId(11, "clientId");
                if (propertyClientId <= 0) throw new Exception();
                var propertyCpid = CoreValues.GetPropertyId(ClientItemsFactory.ClientsTableId, "ContactPersons");
                if (propertyCpid <= 0) throw new Exception();
                var propertyRcpid = CoreValues.GetPropertyId(ClientItemsFactory.ClientsTableId, "ReverseContactPersons");
                if (propertyRcpid <= 0) throw new Exception();
                var propertyIdCurrentClient = CoreValues.GetPropertyId(12, "CurrentClientId");
                var propertyClientPhoneSt = CoreValues.GetPropertyId(12, "ClientPhoneSt");
                var propertyClientFioSt = CoreValues.GetPropertyId(12, "ClientFioSt");
                // One batch of semicolon-separated UPDATE statements repoints every referencing
                // row from the old ID to the new one. Most statements also overwrite the stored
                // client name, and the items_16 and items_12 statements also overwrite the phone.
                string cmdText = "update items_16 set property_1_11 = @newid, property_1_17 = @phone, property_1_" + fullClientFIO + " = @newDisplayName where property_1_11 = @oldId";
                cmdText += ";update items_12 set property_1_" + propertyIdCurrentClient + " = @newId, property_1_" + propertyClientPhoneSt + " = @phone, property_1_" + propertyClientFioSt + " = @newDisplayName where property_1_" + propertyIdCurrentClient + " = @oldId";
                cmdText += ";update items_14 set property_1_23 = @newid, property_1_20 = @newDisplayName where property_1_23 = @oldId";
                cmdText += ";update PhoneCall set ClientCode = @newid, ClientName = @newDisplayName where ClientCode = @oldId";
                cmdText += ";update object_events set objectid_1 = @newid where systemid = 4 and objectid_1 = @oldId";
                cmdText += ";update a2_tasks set dogovorClientId = @newid, dogovorClientFio = @newDisplayName where dogovorClientId = @oldId";
                cmdText += ";update Collateral set ClientCode = @newid, ClientName = @newDisplayName where ClientCode = @oldId";
                cmdText += ";update Collateral set OwnerCode = @newid, OwnerName = @newDisplayName where OwnerCode = @oldId";
                cmdText += ";update CommonCheck set ClientCode = @newid, ClientName = @newDisplayName where ClientCode = @oldId";
                cmdText += ";update dog_operations set dogovorClientId = @newid, dogovorClientFio = @newDisplayName where dogovorClientId = @oldId";
                cmdText += ";update Notifications set LinkedObjectCode = @newid, LinkedObjectName = @newDisplayName where LinkedObjectTypeSh = 4 and LinkedObjectCode = @oldId";
                cmdText += ";update pay_orders set employeeid = @newid, employeename = @newDisplayName where employeeid = @oldId";
                cmdText += ";update sms_tasks set employeeid = @newid, employeename = @newDisplayName where employeeid = @oldId";
                cmdText += ";update BusinessTask set PrimaryObjectCode = @newid, PrimaryObjectName = @newDisplayName where PrimaryObjectCode = @oldId and PrimaryObjectTypeLong = 4";
                cmdText += ";update VehicleFine set ClientCode = @newid, ClientName = @newDisplayName where ClientCode = @oldId";
                cmdText += ";update TpsEvent set ClientCode = @newid, ClientName = @newDisplayName where ClientCode = @oldId";
                cmdText += ";update items_11 set property_1_" + propertyClientId + " = @newid, MetaDescription_1 = @newDisplayName where property_1_" + propertyClientId + " = @oldId";
                
                cmdText += ";update ChatDialogs set DialogClientId = @newid, DialogClientFio = @newDisplayName where DialogClientId = @oldId";
                cmdText += ";update ChatMessages set DialogClientId = @newid, DialogClientFio = @newDisplayName where DialogClientId = @oldId";
                cmdText += ";update AccountsReceivable set AccountClientId = @newid, AccountClientFIO = @newDisplayName where AccountClientId = @oldId";
                cmdText += ";update kenejda_service set ContractClientId = @newid, ContractClientFio = @newDisplayName where ContractClientId = @oldId";
                cmdText += ";update warehouse_balance set ContractClientId = @newid, ContractClientFio = @newDisplayName where ContractClientId = @oldId";
                cmdText += ";update warehouse_balance set LastContractClientId = @newid, LastContractClientFio = @newDisplayName where LastContractClientId = @oldId";
                cmdText += ";update warehouse_documents set dogovorClientId = @newid, dogovorClientFio = @newDisplayName where dogovorClientId = @oldId";
                // StrategyHelper receives the batch, the old ID and the new client, and returns
                // the text that is actually executed, so further statements can be appended there.
                cmdText = Strategy.StrategyHelper.Instance.AppendUnionClientCmdText(cmdText, oldClient.ID, newClient);
                // The command uses the transaction's own connection; a command on another
                // connection would run outside this transaction.
                using (var command = new SqlCommand(cmdText, (SqlConnection)t.Connection, (SqlTransaction)t))
                {
                    command.Parameters.AddWithValue("@newid", newId);
                    command.Parameters.AddWithValue("@newDisplayName", newClientDisplayName);
                    command.Parameters.AddWithValue("@oldId", oldClient.ID.ToString());
                    // When the new client has no main phone, an empty string is written rather
                    // than NULL.
                    command.Parameters.AddWithValue("@phone", newClient.Phones?.MainPhone?.FormattedPhone ?? "");
                    command.ExecuteNonQuery();
                }
                // A single factory serves every GetById and Modify call below, all on transaction
                // t.
                var cf = new Clients.ClientItemsFactory();
                var contactPersonsJson = "";
                var reverseContactPersonsJson = "";
                // The old client's contact-person and reverse-contact-person JSON has to be read
                // here, before its items_15 row is deleted further down.
                cmdText = "select property_1_" + propertyCpid + ", property_1_" + propertyRcpid + " from items_15 where Id = @oldId";
                using (var command = new SqlCommand(cmdText, (SqlConnection)t.Connection, (SqlTransaction)t))
                {
                    command.Parameters.AddWithValue("@oldId", oldClient.ID.ToString());
                    using (var reader = command.ExecuteReader())
                    {
                        // A missing row for the old ID aborts the whole merge with an exception.
                        if (!reader.HasRows)
                            throw new Exception("ошибка чтения контактных лиц");
                        reader.Read();
                        contactPersonsJson = reader[0].ToString();
                        reverseContactPersonsJson = reader[1].ToString();
                    }
                }
                // A NULL column reads back as an empty string, which Json.NET deserializes to
                // null, so both lists fall back to an empty ContactPersons.
                var oldContactPersons = JsonConvert.DeserializeObject<ContactPersons>(contactPersonsJson) ?? new ContactPersons();
                var oldReverseContactPersons = JsonConvert.DeserializeObject<ContactPersons>(reverseContactPersonsJson) ?? new ContactPersons();
                if (oldClient.ID != newClient.ID)
                {
                    // The new client is reloaded inside the transaction, so the phones and
                    // contacts merged below start from its stored state rather than from the
                    // caller's copy.
                    var newClientFull = cf.GetById(newClient.ID, t);
                    if (newClientFull == null)
                        throw new Exception("ошибка выборки клиента");
                    var updateNewClient = false;
                    // Each old phone whose ClearingPhone is not already on the new client is
                    // added. For example, old {A, B} and new {B, C} leaves the new client holding
                    // B, C and A.
                    foreach (var oldPhone in oldClient.Phones.List)
                    {
                        if (newClientFull.Phones.List.Count(x => x.ClearingPhone == oldPhone.ClearingPhone) == 0)
                        {
                            newClientFull.Phones.Add(oldPhone);
                            updateNewClient = true;
                        }
                    }
                    if (updateNewClient)
                        newClientFull.Phones = newClientFull.Phones;
                    if (oldContactPersons.List.Count > 0)
                    {
                        var newClientContactPersons = newClientFull.ContactPersons;
                        foreach (var person in oldContactPersons.List)
                        {
                            // An old contact person is copied only if the new client has no entry
                            // with the same ClientCode and the entry does not point at the new
                            // client itself, which would make it its own contact.
                            if (newClientContactPersons.List.FirstOrDefault(p => p.ClientCode == person.ClientCode) == null && person.ClientCode != newClientFull.ID)
                                newClientContactPersons.List.Add(person);
                        }
                        newClientFull.ContactPersons = newClientContactPersons;
                    }
                    // Every client that listed the old client as a contact person gets that entry
                    // replaced by one pointing at the new client, keeping Type and AddInfo, and is
                    // then saved with Modify. Clients that cannot be loaded, or that hold no such
                    // entry, are skipped.
                    foreach (var person in oldReverseContactPersons.List)
                    {
                        var rcp = cf.GetById(person.ClientCode, t);
                        var rl = rcp?.ContactPersons;
                        var np = rl?.List?.FirstOrDefault(p => p.ClientCode == oldClient.ID);
                        if (np != null)
                        {
                            // The replacement is added before np is removed; np still refers to
                            // the old entry, so Remove drops only that one.
                            rl.List.Add(new ContactPerson { Client = newClientFull, Type = np.Type, AddInfo = np.AddInfo });
                            rl.List.Remove(np);
                            rcp.ContactPersons = rl;
                            cf.Modify(rcp, t);
                        }
                    }
                    // The old row is deleted only after its references, phones and contact links
                    // have been moved, because the steps above read from it.
                    cmdText = "delete from Items_15 where Id = @oldId";
                    using (var command = new SqlCommand(cmdText, (SqlConnection)t.Connection, (SqlTransaction)t))
                    {
                        command.Parameters.AddWithValue("@oldId", oldClient.ID.ToString());
                        command.ExecuteNonQuery();
                    }
                    // RecalcClientValues runs last, on the reloaded new client, after the old row
                    // is gone.
                    newClientFull.RecalcClientValues(t);
                }
                else
                {
                    foreach (var person in oldContactPersons.List)
                    {
                        var rcp = cf.GetById(person.ClientCode, t);
                        var rl = rcp?.ReverseContactPersons;
                        var np = rl?.List?.FirstOrDefault(p => p.ClientCode == oldClient.ID);
                        if (np != null)
                        {
                            np.ClientName = newClient.DisplayName;
                            rcp.ReverseContactPersons = rl;
                            cf.Modify(rcp, t);
                        }
                    }
                    foreach (var person in oldReverseContactPersons.List)
                    {
                        var rcp = cf.GetById(person.ClientCode, t);
                        var rl = rcp?.ContactPersons;
                        var np = rl?.List?.FirstOrDefault(p => p.ClientCode == oldClient.ID);
                        if (np != null)
                        {
                            np.ClientName = newClient.DisplayName;
                            rcp.ContactPersons = rl;
                            cf.Modify(rcp, t);
                        }
                    }
                }
            }, transaction);
        }

        /// <summary>
        /// Batch merge of many old client IDs into newClient inside one transaction. The IDs are
        /// processed in chunks, and each chunk repoints a fixed set of tables and deletes the
        /// chunk's items_15 rows. Phones and contact-person links are not carried over, and no
        /// contract guard is checked. An empty list skips the loop, so only the reload and
        /// recalculation of the new client happen.
        /// </summary>
        public static void UnionClients(List<long> oldClientIds, Clients.ClientInfo newClient, IDbTransaction tran)
        {
            // When TryCallDefault returns false, the caller sees a SimpleErrorMessageException
            // with a fixed message.
            if (!ExceptionsEater.TryCallDefault(() =>
            {
                TransactionHelper.InTransaction(t =>
                {
                    var newClientDisplayName = newClient.DisplayName.Length >= 50 ? newClient.DisplayName.Substring(0, 50) : newClient.DisplayName;
                    var newId = newClient.ID.ToString();

                    // Chunking keeps each IN list to at most 100 IDs. For example, 250 IDs give
                    // passes at i = 0, 100 and 200, covering 100, 100 and 50 IDs.
                    var take = 100;
                    for (var i = 0; i < oldClientIds.Count; i += take)
                    {
                        // The chunk's long IDs are joined by commas into a literal list such as
                        // (5,9,12); the loop condition ensures a chunk is never empty.
                        var inCond = "(" + string.Join(",", oldClientIds.Skip(i).Take(take)) + ")";
                        // The fullClientFIO column ID is looked up again on every chunk, and a
                        // non-positive value aborts the whole batch.
                        var fullClientFIO = CoreValues.GetPropertyId(16, "fullClientFIO");
                        if (fullClientFIO <= 0) throw new Exception();
                        using (var command = new SqlCommand("update items_16 set property_1_11 = @newid, property_1_17 = @phone, property_1_" + fullClientFIO + " = @newDisplayName where property_1_11 in " + inCond, (SqlConnection)t.Connection, (SqlTransaction)t))
                        {
                            command.Parameters.AddWithValue("@newid", newId);
                            command.Parameters.AddWithValue("@newDisplayName", newClientDisplayName);
                            command.Parameters.AddWithValue("@phone", newClient.Phones?.MainPhone?.FormattedPhone ?? "");
                            command.ExecuteNonQuery();
                        }
                        using (var command = new SqlCommand("update items_14 set property_1_23 = @newid, property_1_20 = @newDisplayName where property_1_23 in " + inCond, (SqlConnection)t.Connection, (SqlTransaction)t))
                        {
                            command.Parameters.AddWithValue("@newid", newId);
                            command.Parameters.AddWithValue("@newDisplayName", newClientDisplayName);
                            command.ExecuteNonQuery();
                        }
                        using (var command = new SqlCommand("update PhoneCall set ClientCode = @newid, ClientName = @newDisplayName where ClientCode in " + inCond, (SqlConnection)t.Connection, (SqlTransaction)t))
                        {
                            command.Parameters.AddWithValue("@newid", newId);
                            command.Parameters.AddWithValue("@newDisplayName", newClientDisplayName);
                            command.ExecuteNonQuery();
                        }
                        using (var command = new SqlCommand("update object_events set objectid_1 = @newid where systemid = 4 and objectid_1 in " + inCond, (SqlConnection)t.Connection, (SqlTransaction)t))
                        {
                            command.Parameters.AddWithValue("@newid", newId);
                            command.ExecuteNonQuery();
                        }
                        using (var command = new SqlCommand("update a2_tasks set dogovorClientId = @newid, dogovorClientFio = @newDisplayName where dogovorClientId in " + inCond, (SqlConnection)t.Connection, (SqlTransaction)t))
                        {
                            command.Parameters.AddWithValue("@newid", newId);
                            command.Parameters.AddWithValue("@newDisplayName", newClientDisplayName);
                            command.ExecuteNonQuery();
                        }

                        using (var command = new SqlCommand("update Collateral set ClientCode = @newid, ClientName = @newDisplayName where ClientCode in " + inCond, (SqlConnection)t.Connection, (SqlTransaction)t))
                        {
                            command.Parameters.AddWithValue("@newid", newId);
                            command.Parameters.AddWithValue("@newDisplayName", newClientDisplayName);
                            command.ExecuteNonQuery();
                        }
                        using (var command = new SqlCommand("update Collateral set OwnerCode = @newid, OwnerName = @newDisplayName where OwnerCode in " + inCond, (SqlConnection)t.Connection, (SqlTransaction)t))
                        {
                            command.Parameters.AddWithValue("@newid", newId);
                            command.Parameters.AddWithValue("@newDisplayName", newClientDisplayName);
                            command.ExecuteNonQuery();
                        }
                        using (var command = new SqlCommand("update CommonCheck set ClientCode = @newid, ClientName = @newDisplayName where ClientCode in " + inCond, (SqlConnection)t.Connection, (SqlTransaction)t))
                        {
                            command.Parameters.AddWithValue("@newid", newId);
                            command.Parameters.AddWithValue("@newDisplayName", newClientDisplayName);
                            command.ExecuteNonQuery();
                        }
                        using (var command = new SqlCommand("update dog_operations set dogovorClientId = @newid, dogovorClientFio = @newDisplayName where dogovorClientId in " + inCond, (SqlConnection)t.Connection, (SqlTransaction)t))
                        {
                            command.Parameters.AddWithValue("@newid", newId);
                            command.Parameters.AddWithValue("@newDisplayName", newClientDisplayName);
                            command.ExecuteNonQuery();
                        }
                        // Only the linked code is repointed here; the stored name in Notifications
                        // is left unchanged.
                        using (var command = new SqlCommand("update Notifications set LinkedObjectCode = @newid where LinkedObjectTypeSh = 4 and LinkedObjectCode in " + inCond, (SqlConnection)t.Connection, (SqlTransaction)t))
                        {
                            command.Parameters.AddWithValue("@newid", newId);
                            command.ExecuteNonQuery();
                        }
                        using (var command = new SqlCommand("update pay_orders set employeeid = @newid, employeename = @newDisplayName where employeeid in " + inCond, (SqlConnection)t.Connection, (SqlTransaction)t))
                        {
                            command.Parameters.AddWithValue("@newid", newId);
                            command.Parameters.AddWithValue("@newDisplayName", newClientDisplayName);
                            command.ExecuteNonQuery();
                        }
                        using (var command = new SqlCommand("update sms_tasks set employeeid = @newid, employeename = @newDisplayName where employeeid in " + inCond, (SqlConnection)t.Connection, (SqlTransaction)t))
                        {
                            command.Parameters.AddWithValue("@newid", newId);
                            command.Parameters.AddWithValue("@newDisplayName", newClientDisplayName);
                            command.ExecuteNonQuery();
                        }
                        using (var command = new SqlCommand("update BusinessTask set PrimaryObjectCode = @newid, PrimaryObjectName = @newDisplayName where PrimaryObjectCode in " + inCond + " and PrimaryObjectTypeLong = 4", (SqlConnection)t.Connection, (SqlTransaction)t))
                        {
                            command.Parameters.AddWithValue("@newid", newId);
                            command.Parameters.AddWithValue("@newDisplayName", newClientDisplayName);
                            command.ExecuteNonQuery();
                        }
                        using (var command = new SqlCommand("update VehicleFine set ClientCode = @newid, ClientName = @newDisplayName where ClientCode in " + inCond, (SqlConnection)t.Connection, (SqlTransaction)t))
                        {
                            command.Parameters.AddWithValue("@newid", newId);
                            command.Parameters.AddWithValue("@newDisplayName", newClientDisplayName);
                            command.ExecuteNonQuery();
                        }
                        //remove old clients
                        if (!oldClientIds.Contains(newClient.ID))
                        {
                            using (var command = new SqlCommand("delete from Items_15 where Id in " + inCond, (SqlConnection)t.Connection, (SqlTransaction)t))
                            {
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                    // After all chunks, the new client is reloaded in the same transaction and
                    // recalculated. If it cannot be found, the thrown exception makes the whole
                    // batch fail.
                    var newClientFull = new Clients.ClientItemsFactory().GetById(newClient.ID, t);
                    if (newClientFull != null)
                        newClientFull.RecalcClientValues(t);
                    else
                        throw new Exception("ошибка выборки клиента");
                }, tran);
            }, out var ex
            ))
            {
                throw new SimpleErrorMessageException("Ошибка при объединении клиентов");
            }
        }
    }
}
