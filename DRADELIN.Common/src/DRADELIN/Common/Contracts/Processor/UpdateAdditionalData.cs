/*
 * Saves two optional external identifiers on a contract. Execute loads the contract inside
 * TransactionHelper.InTransaction and copies each value only when its field passed validation. It
 * then saves the record and returns the loaded contract. GetFormFields declares the same two field
 * codes, so the dictionary passed to Execute is expected to hold those keys.
 */
using RennoLio;
using static RennoLio.Dogovor;
using Tortalor.KORM;
using System.Data;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Validation;
using DRADELIN.Base.Dogovors;
using System;
using DRADELIN.Validator.Validation;
using System.Collections.Generic;
using DRADELIN.Base.Modules.DtoFactory;

namespace DRADELIN.Common.Contracts.Processor
{
    public class UpdateAdditionalData : ValidationProcessor
    {
        /// <summary>
        /// Indexing the fields dictionary throws KeyNotFoundException if either "infoReestrNumber"
        /// or "infoFedresursNumber" is absent. An optional caller transaction is handed to
        /// InTransaction together with the work.
        /// </summary>
        public static DogovorInfo Execute(long contractId, Dictionary<string, FieldValidResult> fields, IDbTransaction transaction = null)
        {
            // Assigned inside the lambda and read after InTransaction returns, so the caller
            // receives the contract object that was updated.
            DogovorInfo contract = null;
            TransactionHelper.InTransaction(t =>
            {
                contract = new XLContractItemsFactory().GetById(contractId, t);
                if (contract is null)
                {
                    throw new Exception("ошибка выборки контракта");
                }

                // A field in any state other than ValidSuccess leaves the contract's stored value
                // untouched, so leaving the form field unset does not clear it.
                if(fields["infoReestrNumber"].State == FieldValidStates.ValidSuccess)
                {
                    contract.ReestZalogovExternalId = fields["infoReestrNumber"].StringValue;
                }

                if(fields["infoFedresursNumber"].State == FieldValidStates.ValidSuccess)
                {
                    contract.FedresursExternalId = fields["infoFedresursNumber"].StringValue;
                }

                // A false result from Update is turned into an exception, so Execute does not
                // return normally after a failed save.
                if (!contract.DBItem.Update(t))
                {
                    throw new Exception("ошибка сохранения договора");
                }

            }, transaction);

            return contract;
        }

        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            return new List<FieldValidResult>()
            {
                new FieldValidResult { FieldCode = "infoReestrNumber", FieldTitle = "Реестр залогов", FieldType = FieldType.String, IsRequired = false },
                new FieldValidResult { FieldCode = "infoFedresursNumber", FieldTitle = "Федресурс", FieldType = FieldType.String, IsRequired = false }
            };
        }
    }
}
