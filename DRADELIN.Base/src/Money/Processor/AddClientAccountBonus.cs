/*
 * Credits or debits a client's bonus account inside one transaction, and describes the form fields
 * and the cross-field rule used to validate that request. A positive sum goes through
 * BonusEmission, which books a paired emission and credit. A zero or negative sum books a single
 * outgoing bonus payment for its absolute value and then recalculates the client's bonus balance.
 * Clients flagged DontAddBonuses are rejected before either path starts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using OBBELOR.Libs;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Operations;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Security;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Validation;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.Money.Processor
{
    /// <summary>
    /// Последовательность действий для зачисления/списания бонусов на счет клиента
    /// </summary>
    public class AddClientAccountBonus : ValidationProcessor
    {
        /// <summary>
        /// The client is read outside the transaction. The DontAddBonuses check runs before the
        /// sign of sum is examined, so a flagged client is refused for deductions as well as for
        /// accruals.
        /// </summary>
        public static void Execute(long userId, string userName, long filialId, long companyId,
            long clientId, double sum, DateTime dateValidTo, string comment, IDbTransaction transaction = null)
        {
            var client = new ClientItemsFactory().GetById(clientId);
            
            if (client.DontAddBonuses)
            {
                throw new Exception("У клиента установлена опция запрета начисления бонусов. Операция отменена");
            }

            TransactionHelper.InTransaction(t =>
            {
                string secondLine;
                // Only sum > 0 takes this branch and zero falls to the deduction branch. That
                // split matters because BonusEmission throws for any sum that is not strictly
                // positive.
                if (sum > 0) //Если на счет зачисляют бонусы, то создаём эмиссию и начисление
                {
                    // The validity suffix is added only when dateValidTo is later than
                    // DateTime2.MinSystemDate, which the code treats as no expiry date. The date
                    // is printed with Config.DefaultDateFormat.
                    secondLine =
                        $"Зачисление бонусов на счет клиента: {comment}{(dateValidTo > OBBELOR.Libs.DateTime2.MinSystemDate ? $" (использовать до даты: {dateValidTo.ToString(DRADELIN.Base.Config.DefaultDateFormat)})" : "")}";
                    BonusEmission.Execute(userId, userName, MoneyDirection.In, sum, dateValidTo,
                        "Зачисление бонусов: " + comment, "Эмиссия бонусов", secondLine, clientId, filialId, companyId, t);
                }
                else //Если со счета списывают бонусы, то создаём сразу списание без зачисления
                {
                    secondLine = $"Списание бонусов со счета клиента: {comment}";

                    // Math.Abs turns the negative sum into the positive amount the Out payment
                    // carries; for example, sum -150 books an outgoing payment of 150.
                    new PaymentItemsFactory().AddPayment(MoneyDirection.Out, "", null, null,
                        client, DateTime.Now, null, PaymentCategories.Config.PaysCategoryClientBonus, "",
                        userId, userName, secondLine, Math.Abs(sum), 1, "", SourcesManager.InnerSource, filialId, companyId, true, null, false, -1, -1, t);

                    // The client is re-read with t before the balance is recalculated, so the
                    // recalculation runs on an object loaded inside the same transaction as the
                    // payment just added.
                    client = new ClientItemsFactory().GetById(clientId, t);
                    client.RecalcBonusesBalanse(t);
                }
            }, transaction);
        }

        /// <summary>
        /// For the bonus form, a negative entered sum marks the expiry date field as not required,
        /// since the deduction branch of Execute never uses a date. A null or non-negative value
        /// leaves the flag as GetFormFields set it. Any other function name throws
        /// NotImplementedException.
        /// </summary>
        public override void ComplexValidation(string functionName, Dictionary<string, FieldValidResult> fields)
        {
            if (functionName == "MoneyApi.AddClientAccountBonus")
            {
                var bonusSumValue = fields["txtBonusSum"].LongValue;
                if (bonusSumValue != null && bonusSumValue < 0)
                {
                    fields["dateBonusBeforeDate"].IsRequired = false;
                }
            }
            else
            {
                throw new NotImplementedException("Не найдена реализация для проверки: " + functionName);
            }
        }

        /// <summary>
        /// The field codes here must match the keys ComplexValidation reads (txtBonusSum,
        /// dateBonusBeforeDate). Filial and company codes are checked by CommonValidator, and the
        /// expiry date starts out optional.
        /// </summary>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            if (functionName == "MoneyApi.AddClientAccountBonus")
            {
                return new List<FieldValidResult>
                {
                    new FieldValidResult
                    {
                        FieldCode = "txtBonusSum", FieldTitle = "Сумма", FieldType = FieldType.TextBox,
                        ValidationValueType = ValidationValueType.Int32
                    },
                    new FieldValidResult
                    {
                        FieldCode = "dateBonusBeforeDate", FieldTitle = "Использовать до даты",
                        FieldType = FieldType.DatePicker,  ValidationValueType = ValidationValueType.Date,
                        IsRequired = false
                    },
                    new FieldValidResult
                    {
                        FieldCode = "ddlBonusFilials", FieldType = FieldType.TextBox, FieldTitle = "Код филиала",
                        ValidationValueType = ValidationValueType.String, Validator = CommonValidator.ValidateFilial
                    },
                    new FieldValidResult
                    {
                        FieldCode = "ddlBonusCompanies", FieldType = FieldType.TextBox, FieldTitle = "Код компании",
                        ValidationValueType = ValidationValueType.String, Validator = CommonValidator.ValidateCompany
                    },
                    new FieldValidResult
                    {
                        FieldCode = "txtBonusDescription", FieldTitle = "Комментарий", FieldType = FieldType.String,
                        ValidationValueType = ValidationValueType.Memo
                    }
                };
            }

            throw new NotImplementedException("Не найдена реализация для проверки: " + functionName);
        }
    }
}
