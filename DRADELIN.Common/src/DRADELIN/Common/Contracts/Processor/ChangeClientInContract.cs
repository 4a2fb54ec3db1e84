/*
 * Moves a contract to a different client, doing all the work on one transaction `t`. First it
 * rewrites the client id with raw SQL on the contract's operation rows and task rows. It then
 * copies the new client's status, birthday, gender, name and first phone onto the contract and
 * saves it. After that it recalculates the contract balance and the old client's values, then
 * writes the change to the event feed and the user action log. `Execute` does the reassignment and
 * hands back the changed contract. `GetFormFields` declares the one field a caller's form must
 * supply, the new client id.
 */
namespace DRADELIN.Common.Contracts.Processor
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    using Tortalor.KORM;

    using zUtils = OBBELOR.Libs;
    using DRADELIN.Base.Validation;
    using DRADELIN.Base.Dogovors;
    using DRADELIN.Base.Payments;
    using DRADELIN.Base.Operations;
    using DRADELIN.Base.Clients;
    using DRADELIN.Base.Contacts;
    using DRADELIN.Base.Calculations;
    using DRADELIN.Base.UserLogs;
    using DRADELIN.Base.Events;
    using DRADELIN.Base.Money;
    using DRADELIN.Base.Common.BaseObjects;
    using DRADELIN.Base.Common.Transactions;
    using DRADELIN.Base.Common.CoreLink;
    using DRADELIN.Base.Utils;
    using DRADELIN.Validator.Validation;

    public class ChangeClientInContract : ValidationProcessor
    {
        /// <summary>
        /// The contract is loaded, changed and saved inside the lambda, all on `t`. The object
        /// returned is the one changed in memory. The old client id is read from the loaded
        /// contract before `ClientId` is overwritten, because both UPDATE statements and the reload
        /// of the old client depend on it.
        /// </summary>
        public static BaseDogovor Execute(long userId, string userName, long contractId, long newClientId, IDbTransaction transaction)
        {
            // Declared outside the lambda so the contract loaded inside it can be returned once
            // `InTransaction` has finished.
            BaseDogovor contract = null;

            TransactionHelper.InTransaction(t =>
            {
                contract = new ContractItemsFactory().GetById(contractId, t);

                // берём старые значения
                long oldClientId = contract.ClientId;
                // The new client is loaded up front because its id, statuses, birthday, gender,
                // name and phones are all copied onto the contract below.
                ClientInfo newClient = new ClientItemsFactory().GetById(newClientId, t);
                
                //Установка клиента во всех операциях договора
                Operation operation = new Operation();
                PayTask pay_task = new PayTask();
                // Only operation rows that still point at the old client and are linked to this
                // contract through `objectid_2` or `objectid_3` are moved. For example, client 7
                // moving to 9 on contract 100 changes only rows with `dogovorClientId` 7 and
                // `objectid_2` or `objectid_3` equal to 100. Rows of client 7 under other
                // contracts keep 7.
                string osql1 = "update dog_operations set dogovorClientId = @newClientId where dogovorClientId = @oldClientId and (objectid_2 = @contractId or objectid_3 = @contractId)";

                // The command runs on the same connection and transaction as the rest of the work,
                // reached through casts to the SQL Server types.
                SqlCommand cmd1 = new SqlCommand(osql1, t.Connection as SqlConnection) { Transaction = t as SqlTransaction };
                cmd1.Parameters.AddWithValue("@newClientId", newClientId);
                cmd1.Parameters.AddWithValue("@oldClientId", oldClientId);
                cmd1.Parameters.AddWithValue("@contractId", contract.ID);
                cmd1.ExecuteNonQuery();
                // Task rows are matched by `dogId` alone, with the same old-client guard. The
                // string is built in two pieces but forms one WHERE clause.
                string osql2 = "update a2_tasks set dogovorClientId = @newClientId where dogovorClientId = @oldClientId and ";
                osql2 += "(" + "dogId = @contractId " + ")";
                SqlCommand cmd2 = new SqlCommand(osql2, t.Connection as SqlConnection) { Transaction = t as SqlTransaction };
                cmd2.Parameters.AddWithValue("@newClientId", newClientId);
                cmd2.Parameters.AddWithValue("@oldClientId", oldClientId);
                cmd2.Parameters.AddWithValue("@contractId", contract.ID);
                cmd2.ExecuteNonQuery();

                //Установка клиента в договоре
                contract.ClientId = newClient.ItemID;
                // The statuses are copied so the contract's own client fields describe the new
                // client after the save.
                contract.ClientLegalStatus = newClient.ClientLegalStatus;
                contract.ClientLoyaltyStatus = newClient.ClientLoyaltyStatus;

                // Birthday and gender are kept only for Person and Individual clients. For any
                // other legal status they are reset to the minimum system date and Unknown, so a
                // previous holder's personal data does not stay on the contract.
                if (newClient.ClientLegalStatus == ClientLegalStatusTypes.Person || newClient.ClientLegalStatus == ClientLegalStatusTypes.Individual)
                {
                    contract.ClientBirthday = newClient.Birthday.Date;
                    contract.ClientGender = newClient.Sex;
                }
                else
                {
                    contract.ClientBirthday = zUtils.DateTime2.MinSystemDate;
                    contract.ClientGender = DRADELIN.Base.Classes.Gender.Unknown;
                }

                // A null display name becomes an empty string, and a client with no first phone
                // gives an empty phone, so neither field is set to null here.
                contract.ClientFIO = newClient.DisplayName ?? "";
                contract.MainClientPhone = newClient.Phones.FirstPhone != null ? newClient.Phones.FirstPhone.FormattedPhone : "";

                // A false result from `Update` is turned into an exception, so the balance
                // recalculation and the log entries never run for an unsaved contract.
                if (!contract.DBItem.Update(t))
                {
                    throw new Exception("ошибка сохранения договора");
                }

                //пересчитываем текущий баланс у договора
                contract.RecalcCurrentBalance(t, true, false);

                //пересчитываем клиента
                ClientInfo oldClient = new ClientItemsFactory().GetById(oldClientId, t);
                // The old client is reloaded and its values are recomputed after the contract has
                // been saved under the new client.
                oldClient.SetClientValues(t, false);
                

                Exception innerException;
                // The feed event is attached to the contract, with a text naming both clients by
                // display name and id, e.g. "Было: A (7), стало: B (9)".
                var evnt = EventsFactory.AddEvent(0, BaseObjectTypes.Contract, contract.ItemID, EventSlaveObjectType.None, "", userId, userName, 
                    "изменение клиента в договоре", "Было: " + oldClient.DisplayName + " (" + oldClient.ID + "), стало: " + newClient.DisplayName + " (" + newClient.ID + ")", 
                    DateTime.Now, out innerException, true, t);

                // A null event means the feed write did not happen, and the method throws instead
                // of finishing without a feed entry.
                if (evnt == null)
                {
                    if (innerException == null)
                    {
                        throw new Exception("ошибка добавления события в ленту: " + innerException);
                    }

                    throw innerException;
                }

                //Запись события в журнал событий
                Exception innerExpt;

                // Unlike the feed event, the out error from this log call is not inspected
                // afterwards.
                UserLogManager.Instance.AddLogActionSafe(UserEventTypes.UserAction, UserActionType.Change, "изменение клиента в договоре", contract, "",
                    userId, userName, oldClient.DisplayName + " (" + oldClient.ID + ")", newClient.DisplayName + " (" + newClient.ID + ")", "", out innerExpt, t);

            }, transaction);

            // Holds the contract as changed and saved inside the lambda.
            return contract;
        }

        /// <summary>
        /// Получить список полей по функциям
        /// </summary>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            return new List<FieldValidResult>()
                {
                    new FieldValidResult()
                        {
                            // The only input this operation takes: a positive integer id of the
                            // client who becomes the contract holder.
                            FieldCode = "ClientId",
                            FieldTitle = "Новый клиент",
                            FieldType = FieldType.Int,
                            ValidationValueType = ValidationValueType.NotEmptyPositive,
                        }
                };
        }
    }
}
