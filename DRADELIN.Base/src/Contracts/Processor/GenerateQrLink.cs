/*
 * Builds a QR code payment link for a contract from two form fields: GetFormFields declares them,
 * and Execute reads the same field codes from the validated dictionary, loads the contract by id
 * and passes the amount and optional description to its GenerateQRCodeLink.
 */
using System.Collections.Generic;
using DRADELIN.Base.Validation;
using DRADELIN.Validator.Validation;
using DRADELIN.Base.Dogovors;

namespace DRADELIN.Base.Contracts.Processor
{
    public class GenerateQrLink : ValidationProcessor
    {
        public static string Execute(long contractId, Dictionary<string, FieldValidResult> fields)
        {
            //Получить договор
            ContractItemsFactory factory = new ContractItemsFactory();
            BaseDogovor d = factory.GetById(contractId, null);

            // Throws if the dictionary lacks this key or its DecimalValue is null, so callers must
            // supply a parsed amount.
            decimal totalPaymentSum = fields["totalPaymentSum"].DecimalValue.Value;

            //Описание платежа

            string paymentDescription = "";

            // The description is optional; any state other than Valid sends an empty string
            // instead.
            if (fields["paymentDescription"].State == FieldValidStates.Valid)
            {
                paymentDescription = fields["paymentDescription"].StringValue;
            }
            return d.GenerateQRCodeLink(paymentDescription, totalPaymentSum);

        }

        /// <summary>
        /// functionName is not used; the field codes declared here must match the keys Execute
        /// reads.
        /// </summary>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            var fields = new List<FieldValidResult>()
            {
                new FieldValidResult
                {
                    FieldCode = "totalPaymentSum",
                    FieldTitle = "Сумма к оплате",
                    FieldType = FieldType.Decimal,
                    ValidationValueType = ValidationValueType.MoneyFormat
                },

                new FieldValidResult
                {
                    FieldCode = "paymentDescription",
                    FieldTitle = "Комментарий к оплате",
                    FieldType = FieldType.String,
                    IsRequired = false,
                },
            };
            return fields;
        }


    }
}
