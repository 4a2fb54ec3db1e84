/*
 * Renumbers and re-describes an existing pay order inside a transaction, and supplies the two
 * matching form fields.
 */
using System.Collections.Generic;
using System.Data;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Validation;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.Money.Processor
{
    public class UpdatePayOrder : ValidationProcessor
    {
        /// <summary>
        /// A missing pay order or a failed Update throws. DocumentNumber and StringDocumentNumber
        /// are both set from documentNumber, so 42 is stored as 42 and "42".
        /// </summary>
        public static void Execute(long payOrderId, long documentNumber, string description, IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var payOrder = new PayOrderItemsFactory().GetById(payOrderId, t);

                if (payOrder == null)
                {
                    throw new System.Exception("Переданный документ не найден");
                }

                payOrder.DocumentNumber = documentNumber;
                payOrder.StringDocumentNumber = documentNumber.ToString();
                payOrder.Description = description;

                if (!payOrder.Update(t))
                {
                    throw new System.Exception("Не удалось обновить элемент");
                }
            }, transaction);
        }
        /// <summary>
        /// Unlike the other processors, this ignores functionName and returns the same two fields
        /// for any name. The number is validated as Int64 to match documentNumber.
        /// </summary>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            return new List<FieldValidResult>
            {
                new FieldValidResult
                {
                    FieldCode = "txtDocumentNumber", FieldTitle = "Номер", FieldType = FieldType.TextBox,
                    ValidationValueType = ValidationValueType.Int64
                },
                new FieldValidResult
                {
                    FieldCode = "txtDescription", FieldTitle = "Основание", FieldType = FieldType.String,
                    ValidationValueType = ValidationValueType.Memo
                }
            };
        }
    }
}
