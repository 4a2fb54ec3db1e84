/*
 * Creates or edits a client discount on a contract inside one database transaction, and declares
 * the form fields the discount dialog submits. Execute loads the contract first. With a positive
 * calculation id it rewrites the sum and comment of that existing charge; otherwise it adds a new
 * outgoing charge in the client-discount category, linked to the contract, its client and its main
 * collateral. Both paths write a contract log entry. GetFormFields supplies the comment, sum and
 * base-object fields for validation.
 */
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Log;
using DRADELIN.Base.Money;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Security;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Validation;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.Calculations.Processor
{
    public class AddDiscount : ValidationProcessor
    {
        /// <summary>
        /// Returns the edited or newly added charge. It throws when the contract or the given
        /// charge can't be loaded. comment must not be null, because it is trimmed on both paths.
        /// </summary>
        public static CalculationInfo Execute(Int64 calculationId, Int64 contractId, double sum, string comment, User currentUser, Dictionary<string, FieldValidResult> fields, IDbTransaction transaction = null)
        {
            CalculationInfo calculation = null;

            // The caller's transaction, which may be null, goes to InTransaction. Its t is then
            // handed to each factory read and to the update or insert, so they share one
            // transaction.
            TransactionHelper.InTransaction(t =>
            {
                BaseDogovor dogovor = new ContractItemsFactory().GetById(contractId, t);
                if (dogovor == null) throw new Exception("не удалось получить договор");
                
                var calculationsFactory = new CalculationItemsFactory();
                // An id of zero or less takes the create path; for example, calculationId 0 adds a
                // new discount.
                if (calculationId > 0)
                {
                    calculation = calculationsFactory.GetById(calculationId, t);
                    if (calculation == null) throw new Exception("переданное начисление не найдено");
                    // The old sum is kept only for the log detail, which reads old:new, for
                    // example 500:750.
                    var oldCalcSum = calculation.Sum;
                    // The partner arguments are -1, an empty name and 0, so no partner share is
                    // set. These are the slots that SaveCalculation fills from the contract.
                    calculation.SetCalculationSum(sum, -1, "", 0);
                    calculation.MoneyDescription = comment.Trim();
                    // UpdateTask takes a SqlTransaction, so t is cast. A false result throws, so
                    // the change is logged only after a successful update.
                    if (calculation.UpdateTask((SqlTransaction)t))
                        LogFactory.AppendDogovorLog(dogovor.FilialId, currentUser.ID, dogovor.ID, "Операции с договором", "Изменение скидки", oldCalcSum + ":" + sum, 0);
                    else throw new Exception("ошибка обновления скидки");
                }
                else
                {
                    ClientInfo client = dogovor.GetClient(t);
                    var collateral = new Collaterals.CollateralContractLinks.CollateralContractLinkItemsFactory().GetMainCollateralForContract(dogovor.ID, t);
                    // Outgoing direction plus the ClientDiscount category make this a discount.
                    // The contract is the base object, the main collateral the secondary one and
                    // DateTime.Now the date. Amount is 0, the amount title is empty, the interval
                    // is set to minimum system dates and there is no partner.
                    calculation = calculationsFactory.AddCalculation(dogovor.FilialId, dogovor.CompanyId, MoneyDirection.Out, "", dogovor, collateral, client, DateTime.Now, false, dogovor.GetUserTypes(), PaysStandartCategories.ClientDiscount, "", currentUser.ID, currentUser.FIO, comment.Trim(), "", sum, 0, "", DateTime2.MinSystemDate, DateTime2.MinSystemDate, -1, "", 0, 0, OperationTypes.None, t);
                    LogFactory.AppendDogovorLog(dogovor.FilialId, currentUser.ID, dogovor.ID, "Операции с договором", "Добавление скидки", sum.ToString(), 0);
                }
            }, transaction);

            // calculation is assigned inside the lambda, so once InTransaction returns it holds
            // the loaded or created charge.
            return calculation;
        }


        /// <summary>
        /// functionName is not consulted; the same three fields come back for every call.
        /// </summary>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            // txtSumm is typed Long, while Execute takes the sum as a double. baseObject must
            // deserialize to BaseObjectDto.
            return new List<FieldValidResult>()
            {
                 new FieldValidResult(){ FieldCode = "txtComment", FieldTitle = "Комментарий", FieldType = FieldType.Standart, ValidationValueType = ValidationValueType.String}
                ,new FieldValidResult(){ FieldCode = "txtSumm", FieldTitle = "Размер скидки, руб.", FieldType = FieldType.Editable, ValidationValueType = ValidationValueType.Long}
                ,new FieldValidResult()
                {
                    FieldCode = "baseObject"
                    ,FieldTitle = "baseObject"
                    ,FieldType = FieldType.Standart
                    ,ValidationValueType = ValidationValueType.JObjectStr
                    ,Validator = DtoUtils.ValidateDeserializeObject<BaseObjectDto>
                },
            };
        }

    }
}
