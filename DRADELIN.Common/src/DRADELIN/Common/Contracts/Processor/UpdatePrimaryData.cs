/*
 * Changes a contract's primary data in one transaction. It loads the contract and snapshots its
 * primary-parameter text, filial and number. If the number changed, it rewrites that number in
 * related task, history, operation, receivable and warehouse rows through parameterized SQL on the
 * same connection and transaction. It then sets the new number, filial, pack alias, company data,
 * territory codes, QR payment link and, for companies, the signer. After saving, it updates task
 * filials if the filial changed, and writes a user log entry when the primary-parameter text
 * differs. GetFormFields and ComplexValidation define and check the inputs, and make the signer
 * required for company clients.
 */
using RennoLio;
using static RennoLio.Dogovor;
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Integration;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Validation;
using DRADELIN.Base.VehicleFines;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Common.Contracts.Processor
{
    public class UpdatePrimaryData : ValidationProcessor
    {
        /// <summary>
        /// Takes no transaction argument. The lambda's return value passes through InTransaction
        /// and becomes the method's result.
        /// </summary>
        public static BaseDogovor Execute(User currentUser, long contractId, string contractNumber, long filialId, string packAlias, long companyId, string companyXmlData, string usingTerrytory, ContractSignInfo signInfo, ClientLegalStatusTypes clientLegalStatus)
        {
            return TransactionHelper.InTransaction(t =>
            {
                // The contract id must identify a DogovorInfo. The `as` cast yields null for any
                // other type or a missing record, and the next line dereferences the result.
                var dogovor = new ContractItemsFactory().GetById(contractId, t) as DogovorInfo;
                // Captured before any change, so the comparison at the end can tell whether the
                // edit altered the primary parameters.
                var oldValue = dogovor.GetPrimaryParams(Environment.NewLine);
                // Read before the filial is overwritten below. The task-filial update after saving
                // needs the old value for its comparison.
                var filialIdDog = (dogovor.DBItem.Properties[DogovorFields.FILIAL] as IntegerProperty).TypedValue;
                // Captured before the number is overwritten, because the SQL below needs the old
                // text to find and replace it.
                var oldNumber = dogovor.DBItem.Properties[(long)WellKnownContractTableFields.StringNumber].StringValue;

                // Uses ordinal, case-sensitive string comparison. For example, "a-15" changed to
                // "A-15" counts as a change and triggers all the rewrites below.
                if (oldNumber != contractNumber)
                {
                    // Each command needs t to be a SqlTransaction, because its Connection and
                    // Transaction come from that cast. REPLACE swaps every occurrence of the old
                    // number as a substring. For example, old "15" and new "16" turn "pay 15 of
                    // 150" into "pay 16 of 160".
                    var cmd = new SqlCommand("update a2_tasks set dogovorStringNumber = @number_new, moneyDescription = replace(moneyDescription, @number_old, @number_new) where " +
                        "dogId = @contract_id", (t as SqlTransaction).Connection)
                    { Transaction = t as SqlTransaction };
                    cmd.Parameters.AddWithValue("@number_old", oldNumber);
                    cmd.Parameters.AddWithValue("@number_new", contractNumber);
                    cmd.Parameters.AddWithValue("@contract_id", dogovor.ID);
                    cmd.ExecuteNonQuery();

                    // Covers task rows linked to the contract through the secondary-object
                    // columns, with type 2, rather than through dogId.
                    var cmd2 = new SqlCommand("update a2_tasks set SecondaryObjectName = @number_new, moneyDescription = replace(moneyDescription, @number_old, @number_new) where " +
                        "SecondaryObjectType = 2 and SecondaryObjectId = @contract_id", (t as SqlTransaction).Connection)
                    { Transaction = t as SqlTransaction };
                    cmd2.Parameters.AddWithValue("@number_old", oldNumber);
                    cmd2.Parameters.AddWithValue("@number_new", contractNumber);
                    cmd2.Parameters.AddWithValue("@contract_id", dogovor.ID);
                    cmd2.ExecuteNonQuery();

                    // The history rows only hold the number as a whole column, so it is set
                    // directly without substring replacement.
                    var cmd3 = new SqlCommand("update lombardContractHistory set ContractNumber = @number_new where ContractId = @contract_id", (t as SqlTransaction).Connection)
                    { Transaction = t as SqlTransaction };
                    cmd3.Parameters.AddWithValue("@number_new", contractNumber);
                    cmd3.Parameters.AddWithValue("@contract_id", dogovor.ID);
                    cmd3.ExecuteNonQuery();

                    // Operation rows are matched when the contract id appears in either objectId_2
                    // or objectid_3. Both title and resultcomment get the same substring
                    // replacement.
                    var cmd4 = new SqlCommand("update dog_operations set title = replace(title, @number_old, @number_new), resultcomment = replace(resultcomment, @number_old, @number_new) where objectId_2 = @contract_id or objectid_3 = @contract_id", (t as SqlTransaction).Connection)
                    { Transaction = t as SqlTransaction };
                    cmd4.Parameters.AddWithValue("@number_old", oldNumber);
                    cmd4.Parameters.AddWithValue("@number_new", contractNumber);
                    cmd4.Parameters.AddWithValue("@contract_id", dogovor.ID);
                    cmd4.ExecuteNonQuery();
                    
                    var cmdArchive = new SqlCommand("update AccountsReceivable set AccountContractStringNumber = @number_new where AccountContractId = @contract_id", (t as SqlTransaction).Connection)
                    { Transaction = t as SqlTransaction };
                    cmdArchive.Parameters.AddWithValue("@number_new", contractNumber);
                    cmdArchive.Parameters.AddWithValue("@contract_id", dogovor.ID);
                    cmdArchive.ExecuteNonQuery();
                    
                    // The balance table is updated twice on different key columns, so a row whose
                    // contractId and LastContractId both equal this contract receives both new
                    // values.
                    var cmd5 = new SqlCommand("update warehouse_balance set contractNumber = @number_new where contractId = @contract_id", (t as SqlTransaction).Connection)
                    { Transaction = t as SqlTransaction };
                    cmd5.Parameters.AddWithValue("@number_new", contractNumber);
                    cmd5.Parameters.AddWithValue("@contract_id", dogovor.ID);
                    cmd5.ExecuteNonQuery();
                    var cmd6 = new SqlCommand("update warehouse_balance set LastContractNumber = @number_new where LastContractId = @contract_id", (t as SqlTransaction).Connection)
                    { Transaction = t as SqlTransaction };
                    cmd6.Parameters.AddWithValue("@number_new", contractNumber);
                    cmd6.Parameters.AddWithValue("@contract_id", dogovor.ID);
                    cmd6.ExecuteNonQuery();
                    var cmd7 = new SqlCommand("update warehouse_documents set contractNumber = @number_new where contractId = @contract_id", (t as SqlTransaction).Connection)
                    { Transaction = t as SqlTransaction };
                    cmd7.Parameters.AddWithValue("@number_new", contractNumber);
                    cmd7.Parameters.AddWithValue("@contract_id", dogovor.ID);
                    cmd7.ExecuteNonQuery();
                }

                // These assignments change only the loaded item. They reach the database through
                // the Update call below.
                dogovor.DBItem.Properties[(long)WellKnownContractTableFields.StringNumber].ObjectValue = contractNumber;
                dogovor.DBItem.Properties[DogovorFields.FILIAL].ObjectValue = filialId;
                dogovor.DBItem.Description = packAlias;

                // The company XML and id are replaced only when the id differs. Passing the same
                // id with different XML keeps the stored XML.
                if (dogovor.CompanyId != companyId)
                {
                    dogovor.DBItem.AliasProperties["companyData"].ObjectValue = companyXmlData;
                    dogovor.DBItem.AliasProperties["companyId"].ObjectValue = companyId;
                }

                // Always overwritten, and the form does not require a value, so an empty string
                // clears the stored territory codes.
                dogovor.DBItem.AliasProperties["UsingTerritoryCodes"].StringValue = usingTerrytory;

                // Regenerated on every call, after the number, filial, description and company
                // values above have been assigned.
                string payLink = dogovor.GenerateQRCodeLink(RennoLio.Config.LK.LK_QrCodePaymentDescription);


                dogovor.PaymentQRCodeLink = payLink;

                // The signer is stored only for company clients. For other statuses the existing
                // CompanySignInfo is left as it was.
                if (clientLegalStatus == ClientLegalStatusTypes.Company)
                {
                    dogovor.CompanySignInfo = signInfo;
                }

                // A failed save becomes an exception. Any number rewrites above were already
                // executed on the same transaction t.
                if (!dogovor.Update(t))
                {
                    throw new Exception("Ошибка сохранения договора");
                }

                if (filialIdDog != filialId)
                {
                    // Only tasks with objectType 0 for this contract whose objectid_1 equals the
                    // DogovorBaseSummPay category are moved to the new filial. The category value
                    // is interpolated into the SQL text, while the filial and contract id are
                    // parameters.
                    SqlCommand cmd = new SqlCommand("update a2_tasks set reportsFilialId = @filial_id where objectType = 0 " +
                        "and dogId = @contract_id " +
                        $"and objectid_1 = {PaysStandartCategories.DogovorBaseSummPay}", (t as SqlTransaction).Connection)
                    {
                        Transaction = t as SqlTransaction
                    };
                    cmd.Parameters.AddWithValue("@filial_id", filialId);
                    cmd.Parameters.AddWithValue("@contract_id", dogovor.ID);
                    cmd.ExecuteNonQuery();
                }

                var newValue = dogovor.GetPrimaryParams(Environment.NewLine);
                // Logs only when the primary-parameter text differs from the snapshot. The entry
                // carries the user id, name, and old and new text, and is written on the same
                // transaction.
                if (oldValue != newValue)
                {
                    UserLogManager.Instance.AddLogAction(UserEventTypes.UserAction, UserActionType.Change, $"Изменение договора {dogovor.StringNumber}", null,  "", currentUser.ID, currentUser.FIO, oldValue, newValue, "", t);
                }

                return dogovor;
            });
        }

        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            // Filial and company id are declared Decimal with MustHaveValue. The signer is
            // optional at this stage and its validator checks that it deserializes as
            // ContractSignInfo. The client status must be a valid ClientLegalStatusTypes value.
            return new List<FieldValidResult>
            {
                new FieldValidResult {FieldCode = "txtNumber", FieldTitle = "Номер договора", FieldType = FieldType.String, ValidationValueType = ValidationValueType.NotEmptyString},
                new FieldValidResult {FieldCode = "ddlFilial", FieldTitle = "Филиал", FieldType = FieldType.Decimal, ValidationValueType = ValidationValueType.MustHaveValue},
                new FieldValidResult {FieldCode = "ddlPacks", FieldTitle = "Пакет документов", FieldType = FieldType.String, ValidationValueType = ValidationValueType.NotEmptyString},
                new FieldValidResult {FieldCode = "ddlCompany_Id", FieldTitle = "id компании", FieldType = FieldType.Decimal, ValidationValueType = ValidationValueType.MustHaveValue},
                new FieldValidResult {FieldCode = "ddlCompany_XmlData", FieldTitle = "xml компании", FieldType = FieldType.String, ValidationValueType = ValidationValueType.NotEmptyString},
                new FieldValidResult {FieldCode = "ddlUsingTerritory", FieldTitle = "территория эксплуатации", FieldType = FieldType.String },//не проверяем на заполненность
                new FieldValidResult {FieldCode = "ddlSignPerson", FieldTitle = "подписант в документах", FieldType = FieldType.String, ValidationValueType = ValidationValueType.Custom,
                    Validator = objectValue => DtoUtils.ValidateDeserializeObject<ContractSignInfo>(objectValue), IsRequired = false },
                new FieldValidResult {FieldCode = "clientLegalStatus", FieldTitle = "тип клиента", FieldType = FieldType.Decimal, ValidationValueType = ValidationValueType.Custom,
                    Validator = objectValue => DtoUtils.ValidateEnum<ClientLegalStatusTypes>(objectValue) }
            };
        }

        /// <summary>
        /// Tightens one rule across fields. When the client status passed validation and equals
        /// Company, the signer becomes required, and an empty signer string gets an error message.
        /// Any other status, or a status that failed validation, leaves the signer optional.
        /// Execute applies the same Company rule when it stores the signer.
        /// </summary>
        public override void ComplexValidation(string functionName, Dictionary<string, FieldValidResult> fields)
        {
            FieldValidResult ddlSignPerson = fields["ddlSignPerson"];
            FieldValidResult clientLegalStatus = fields["clientLegalStatus"];

            if (clientLegalStatus.State == FieldValidStates.ValidSuccess)
            {
                if (clientLegalStatus.LongValue.Value == (long)ClientLegalStatusTypes.Company)
                {
                    ddlSignPerson.IsRequired = true;
                    if (string.IsNullOrEmpty(ddlSignPerson.StringValue))
                    {
                        ddlSignPerson.ErrorDesription = "необходимо заполнить поле";
                    }
                }
            }
        }
    }
}
