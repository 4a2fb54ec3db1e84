/*
 * Writes partner-deal values onto a contract and recalculates its balance. Execute loads the
 * contract inside TransactionHelper.InTransaction and assigns nine values from the fields
 * dictionary. It then calls RecalcCurrentBalance with the same transaction and returns the
 * contract. GetFormFields declares the nine field codes that Execute reads, with their titles,
 * types and validation kinds. The keys in the two methods must match exactly.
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
    public class UpdatePartnerParams : ValidationProcessor
    {
        /// <summary>
        /// Every one of the nine field codes must be present in fields, or indexing throws
        /// KeyNotFoundException. The decimal values are read through DecimalValue.Value without a
        /// null check, so each decimal field needs a value by the time Execute runs.
        /// </summary>
        public static DogovorInfo Execute(long contractId, Dictionary<string, FieldValidResult> fields, IDbTransaction transaction = null)
        {
            DogovorInfo contract = null;
            TransactionHelper.InTransaction(t =>
            {
                // A missing contract is turned into an exception before any field is read.
                contract = new XLContractItemsFactory().GetById(contractId, t);
                if (contract is null)
                {
                    throw new Exception("ошибка выборки контракта");
                }

                // Unlike UpdateAdditionalData, no State check is made here. Every value is written
                // whatever its validation state, so an empty partner or broker name overwrites the
                // stored one.
                contract.PartnerNameForPartnerDealSt = fields["infoPartnerState1_PartnerTitle"].StringValue;
                contract.BrokerNameForPartnerDealSt = fields["txtBrokerNameForPartnerDeal"].StringValue;
                // The seven decimal assignments follow the field list in GetFormFields one to one,
                // each suffixed ForPartnerDealSt on the contract side.
                contract.ClientComissionSumForPartnerDealSt = fields["txtClientComissionSumForPartnerDeal"].DecimalValue.Value;
                contract.TransitComissionForPartnerDealSt = fields["txtTransitComissionForPartnerDeal"].DecimalValue.Value;
                contract.PartnerComissionPercentForPartnerDealSt = fields["txtPartnerComissionPercentForPartnerDeal"].DecimalValue.Value;
                contract.BrokerComissionPercentForPartnerDealSt = fields["txtBrokerComissionPercentForPartnerDeal"].DecimalValue.Value;
                contract.PartnerComissionSumForPartnerDealSt = fields["txtPartnerComissionSumForPartnerDeal"].DecimalValue.Value;
                contract.BrokerComissionSumForPartnerDealSt = fields["txtBrokerComissionSumForPartnerDeal"].DecimalValue.Value;
                contract.DealProfitForPartnerDealSt = fields["txtDealProfitForPartnerDeal"].DecimalValue.Value;
                // Runs after all nine assignments and uses the same transaction t, so it works on
                // the contract object with the new partner-deal values already set.
                contract.RecalcCurrentBalance(t);
            }, transaction);

            return contract;
        }

        /// <summary>
        /// The two name fields carry no validation kind, so they accept empty text. Six decimal
        /// fields are NotNegativeDecimal. The deal-profit field has no such rule, so a negative
        /// profit passes validation.
        /// </summary>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            return new List<FieldValidResult>()
            {
                new FieldValidResult { FieldCode = "infoPartnerState1_PartnerTitle", FieldTitle = "Имя партнера", FieldType = FieldType.String },
                new FieldValidResult { FieldCode = "txtBrokerNameForPartnerDeal", FieldTitle = "Название брокера", FieldType = FieldType.String },
                new FieldValidResult { FieldCode = "txtClientComissionSumForPartnerDeal", FieldTitle = "Сумма комиссии с клиента", FieldType = FieldType.Decimal, ValidationValueType = ValidationValueType.NotNegativeDecimal },
                new FieldValidResult { FieldCode = "txtTransitComissionForPartnerDeal", FieldTitle = "Транзитная комиссия", FieldType = FieldType.Decimal, ValidationValueType = ValidationValueType.NotNegativeDecimal },
                new FieldValidResult { FieldCode = "txtPartnerComissionPercentForPartnerDeal", FieldTitle = "% вознаграждения от партнера", FieldType = FieldType.Decimal, ValidationValueType = ValidationValueType.NotNegativeDecimal },
                new FieldValidResult { FieldCode = "txtBrokerComissionPercentForPartnerDeal", FieldTitle = "% комиссии брокера", FieldType = FieldType.Decimal, ValidationValueType = ValidationValueType.NotNegativeDecimal },
                new FieldValidResult { FieldCode = "txtPartnerComissionSumForPartnerDeal", FieldTitle = "Сумма вознаграждения от партнера", FieldType = FieldType.Decimal, ValidationValueType = ValidationValueType.NotNegativeDecimal },
                new FieldValidResult { FieldCode = "txtBrokerComissionSumForPartnerDeal", FieldTitle = "Сумма комиссии брокера", FieldType = FieldType.Decimal, ValidationValueType = ValidationValueType.NotNegativeDecimal },
                new FieldValidResult { FieldCode = "txtDealProfitForPartnerDeal", FieldTitle = "Доходность по сделке", FieldType = FieldType.Decimal }
            };
        }
    }
}
