/*
 * Creates or edits a fine charged on a contract, along the same two paths as the discount
 * processor. With a positive calculation id, the existing charge gets a new sum and trimmed
 * comment. Otherwise, a new incoming charge in the contract-bill category is added for the
 * contract, its client and its main collateral. Both branches run in one transaction and write a
 * contract log entry. GetFormFields describes the comment, fine size and base-object inputs.
 */
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Log;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Money;
using DRADELIN.Base.Operations;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Security;
using DRADELIN.Base.Smses;
using DRADELIN.Base.Users;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Validation;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.Calculations.Processor
{
    public class AddFine : ValidationProcessor
    {
        /// <summary>
        /// Returns the updated or new fine. It throws when the contract or the named charge can't
        /// be loaded. comment must not be null, because both branches trim it.
        /// </summary>
        public static CalculationInfo Execute(Int64 calculationId, Int64 contractId, double sum, string comment, User currentUser, Dictionary<string, FieldValidResult> fields, IDbTransaction transaction = null)
        {
            CalculationInfo calculation = null;
            // InTransaction receives the caller's transaction, possibly null. Each factory call
            // gets t, so the loads and the write happen in one transaction.
            TransactionHelper.InTransaction(t =>
            {
                BaseDogovor dogovor = new ContractItemsFactory().GetById(contractId, t);
                // The contract is loaded before branching because both paths log with its branch
                // id and id. The create path also needs its client, collateral and user types.
                if (dogovor == null) throw new Exception("не удалось получить договор");

                var calculationsFactory = new CalculationItemsFactory();
                // Any id of zero or less creates a new fine; for example, -1 takes the else
                // branch.
                if (calculationId > 0)
                {
                    calculation = calculationsFactory.GetById(calculationId, t);
                    if (calculation == null) throw new Exception("переданное начисление не найдено");
                    // The previous sum is kept so the log detail reads old:new, for example
                    // 1000:1500 after raising a fine.
                    var oldCalcSum = calculation.Sum;
                    // Partner id -1, an empty name and 0 leave the fine without a partner share.
                    // These are the slots SaveCalculation fills from the contract's partner
                    // scheme.
                    calculation.SetCalculationSum(sum, -1, "", 0);
                    // The description becomes the trimmed comment, so a blank comment leaves an
                    // empty description.
                    calculation.MoneyDescription = comment.Trim();
                    // UpdateTask gets t, so the update runs in the surrounding transaction, as
                    // on the discount path.
                    if (calculation.UpdateTask((SqlTransaction)t))
                        LogFactory.AppendDogovorLog(dogovor.FilialId, currentUser.ID, dogovor.ID, "Операции с договором", "Изменение штрафа", oldCalcSum + ":" + sum, 0);
                    else throw new Exception("ошибка обновления штрафа");
                }
                else
                {
                    // The contract's client is passed to AddCalculation as the client of the new
                    // charge.
                    ClientInfo client = dogovor.GetClient(t);
                    var collateral = new Collaterals.CollateralContractLinks.CollateralContractLinkItemsFactory().GetMainCollateralForContract(dogovor.ID, t);
                    // Passes t as the transaction argument, as AddDiscount does.
                    // MoneyDirection.In with DogovorBill is what marks this charge as a fine. The
                    // main collateral of the contract becomes the secondary linked object.
                    calculation = calculationsFactory.AddCalculation(dogovor.FilialId, dogovor.CompanyId, MoneyDirection.In, "", dogovor, collateral, client, DateTime.Now, false, dogovor.GetUserTypes(), PaysStandartCategories.DogovorBill, "", currentUser.ID, currentUser.FIO, comment.Trim(), "", sum, 0, "", DateTime2.MinSystemDate, DateTime2.MinSystemDate, -1, "", 0, 0, OperationTypes.None, t);
                    // Only the new sum is logged, since a new fine has no earlier value.
                    LogFactory.AppendDogovorLog(dogovor.FilialId, currentUser.ID, dogovor.ID, "Операции с договором", "Добавление штрафа", sum.ToString(), 0);
                }
            }, transaction);

            // Assigned inside the lambda. After InTransaction returns, it holds the loaded or
            // created fine.
            return calculation;
        }


        /// <summary>
        /// functionName is ignored, so these three inputs are returned for every function.
        /// </summary>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            // Matches the discount form except for the sum title. txtSumm is typed Long, and
            // baseObject must deserialize to BaseObjectDto.
            return new List<FieldValidResult>()
            {
                 new FieldValidResult(){ FieldCode = "txtComment", FieldTitle = "Комментарий", FieldType = FieldType.Standart, ValidationValueType = ValidationValueType.String}
                ,new FieldValidResult(){ FieldCode = "txtSumm", FieldTitle = "Размер штрафа, руб.", FieldType = FieldType.Editable, ValidationValueType = ValidationValueType.Long}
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
