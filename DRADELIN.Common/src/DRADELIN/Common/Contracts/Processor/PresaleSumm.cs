/*
 * Stores a presale valuation on a contract. `Execute` writes the estimated sale price, minimum
 * price, comment and manager into the contract's car sale info, mirrors the price into
 * `PreSaleSummSt`, and saves the contract in one transaction. `GetFormFields` declares the
 * matching form inputs.
 */
namespace DRADELIN.Common.Contracts.Processor
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    using Tortalor.Aquilon2.Core;
    using DRADELIN.Base.Dogovors;
    using DRADELIN.Validator.Validation;
    using DRADELIN.Base.Common.Transactions;
    using DRADELIN.Base.Common.CoreLink;
    using DRADELIN.Base.Common.Core;
    using DRADELIN.Base.Validation;

    public class PresaleSumm : ValidationProcessor
    {
        /// <summary>
        /// `actualPrice` is written to both `CarSaleInfo.PreSaleSumm` and `PreSaleSummSt`, so the
        /// two hold the same value after a save. The returned contract is the in-memory object with
        /// these changes.
        /// </summary>
        public static BaseDogovor Execute(long contractId, User manager, long actualPrice, long minPrice, string comment, IDbTransaction transaction = null)
        {
            RennoLio.Dogovor.DogovorInfo contract = null;

            TransactionHelper.InTransaction(t =>
            {
                BaseDogovor contractGeneric = new ContractItemsFactory().GetById(contractId, t);

                // An unknown contract id ends with an exception before any field is changed.
                if (contractGeneric == null)
                {
                    throw new Exception("ошибка выборки контракта");
                }

                contract = contractGeneric as RennoLio.Dogovor.DogovorInfo;
                contract.CarSaleInfo.PreSaleSumm = actualPrice;
                contract.CarSaleInfo.PreSaleComment = comment;
                contract.CarSaleInfo.PreSaleManager = manager;
                contract.CarSaleInfo.MinSaleSumm = minPrice;
                // The estimate is copied onto the contract's own field as well as into the car
                // sale info.
                contract.PreSaleSummSt = actualPrice;

                // A false result from `Update` becomes an exception.
                if (!contract.DBItem.Update(t))
                {
                    throw new Exception("ошибка сохранения договора");
                }
            }, transaction);

            return contract;
        }

        /// <summary>
        /// Получить список полей по функциям
        /// </summary>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            return new List<FieldValidResult>(){
                new FieldValidResult
                {
                    // Both prices must be positive integers. The comment is optional and has no
                    // value check.
                    FieldCode = "txtPresaleSumm",
                    FieldTitle = "Оценочная стоимость реализации АТС",
                    FieldType = FieldType.Int,
                    ValidationValueType = ValidationValueType.NotEmptyPositive,
                },
                new FieldValidResult
                {
                    FieldCode = "txtMinPrice",
                    FieldTitle = "Минимальная цена реализации АТС",
                    FieldType = FieldType.Int,
                    ValidationValueType = ValidationValueType.NotEmptyPositive,
                },
                new FieldValidResult
                {
                    FieldCode = "txtPreSaleComment",
                    FieldTitle = "Комментарий",
                    FieldType = FieldType.String,
                    ValidationValueType = ValidationValueType.None,
                    IsRequired = false
                }
            };
        }
    }
}
