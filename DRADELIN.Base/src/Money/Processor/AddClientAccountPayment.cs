/*
 * Moves money onto or off a client's personal account as one operation, and provides the form
 * fields used to validate the request. Execute records an operation whose direction follows the
 * sign of sum and attaches a matching deposit-category payment, checking the balance first for
 * withdrawals. It then adds any acquiring commission and finally recalculates the operation and
 * the client's money balance. All database calls share the caller's transaction, and the method
 * opens none itself. A cash point exchange item is linked only when the source takes part in
 * cash-desk operations and cash points are not disabled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Operations;
using DRADELIN.Base.OperationsExchange;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Security;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Utils;
using DRADELIN.Validator.Validation;
using DRADELIN.Base.Validation;

namespace DRADELIN.Base.Money.Processor
{
    /// <summary>
    /// Последовательность действий для пополнения/списания со счета клиента
    /// </summary>
    public class AddClientAccountPayment : ValidationProcessor
    {
        public static void Execute(long userId, string userName,
            long clientId, string externalCode, Filial filial, Company company, SourceObject source, double sum,
            IBaseObject primaryObject, string comment, bool ignoreOperationExchange, IDbTransaction transaction)
        {
            // The client is loaded before anything is written, because its DisplayName goes into
            // the operation title and its balance is checked on withdrawal.
            var client = new ClientItemsFactory().GetById(clientId, transaction);
            var operationType = OperationTypes.ClientAccount;
            var date = DateTime.Now;

            //Получить открытый CashPoint
            OperationsExchangeItem openedItem = null;
            // When this condition fails, openedItem stays null and the payment is created without
            // a cash point.
            if (source.UseInKassaOperations && !Config.DisableCashPoint)
            {
                openedItem = new OperationsExchangeItemsFactory().GetOpenedOperationExchangeItem(filial.ID,
                    OperationsExchangeTypes.CashPoint, false, transaction);
            }

            var actionTitle = sum > 0 ? "Зачисление на лицевой счет" : "Списание с лицевого счета";

            #region Заполняем данные об объекте-основании

            // Defaults of -1 and empty strings mean no base object. They are replaced only when
            // primaryObject is a contract, and the descriptors are copied only if it also
            // implements IDescriptionsHolder.
            long baseId = -1;
            var baseName = "";
            var baseDescriptor1 = "";
            var baseDescriptor2 = "";
            if (primaryObject != null && primaryObject.BaseObjectType == BaseObjectTypes.Contract)
            {
                baseId = primaryObject.BaseObjectId;
                baseName = primaryObject.BaseObjectName;
                if (primaryObject is IDescriptionsHolder)
                {
                    baseDescriptor1 = ((IDescriptionsHolder)primaryObject).BaseObjectDescriptor1;
                    baseDescriptor2 = ((IDescriptionsHolder)primaryObject).BaseObjectDescriptor2;
                }
            }

            #endregion

            // The operation stores the absolute amount and lets the direction carry the sign, so
            // sum -300 becomes an Out operation of 300. Its Id is passed to the payment below to
            // tie the two together.
            var operation = new OperationItemsFactory().AddOperation(userId, userName,
                date, sum > 0 ? MoneyDirection.In : MoneyDirection.Out, source,
                operationType, filial.ID, filial.Title, company.ItemID, -1, baseId, -1,
                baseName, baseDescriptor1, baseDescriptor2, client, Math.Abs(sum), actionTitle + " " + client.DisplayName,
                comment, 0, "", "", -1, ignoreOperationExchange, null, false, "", transaction);

            // A sum of zero is not positive and so takes the withdrawal branch.
            if (sum > 0)
            {
                new PaymentItemsFactory().AddPayment(MoneyDirection.In, externalCode, baseObject: primaryObject, objectClient: client,
                operationDate: date, categoryId: PaymentCategories.Config.PaysCategoryClientsDeposit, subCategory: "", userId: userId, author: userName,
                payDescription: actionTitle + ": " + comment, sumNumber: sum, currencyid: 0, currencySymbol: "",
                source: source, filialId: filial.ID, companyId: company.ItemID, saveOperationExchange: ignoreOperationExchange,
                operationExchange: openedItem, cashOnline: false, operationId: operation.Id, operationExchangeId: 0, transaction: transaction);
            }
            else
            {
                long showCompanyBalance = -1;
                // With SplitClientAccountForCompany set to "1", the balance is read for this
                // company's ItemID; otherwise -1 is passed in its place.
                if (Config.SplitClientAccountForCompany == "1")
                {
                    showCompanyBalance = company.ItemID;
                }

                // A withdrawal is refused when the balance is below the absolute amount. A balance
                // of 500 with sum -700 throws, while sum -500 passes because equality is allowed.
                if (client.GetClientAccountCurrentBalance(showCompanyBalance, transaction) < Convert.ToDecimal(Math.Abs(sum)))
                {
                    throw new Exception("на лицевом счете недостаточно средств");
                }

                new PaymentItemsFactory().AddPayment(MoneyDirection.Out, "", baseObject: primaryObject, objectClient: client,
                operationDate: date, categoryId: PaymentCategories.Config.PaysCategoryClientsDeposit, subCategory: "", userId: userId, author: userName,
                payDescription: actionTitle + ": " + comment, sumNumber: Math.Abs(sum), currencyid: 1, currencySymbol: "",
                source: source, filialId: filial.ID, companyId: company.ItemID, saveOperationExchange: ignoreOperationExchange,
                operationExchange: openedItem, cashOnline: false, operationId: operation.Id, operationExchangeId: 0, transaction: transaction);
            }

            // The commission step receives the signed sum and the same operation. It runs before
            // RecalcOperation and RecalcMoneyBalance, so both recalculations come after the
            // payment and the commission step of this call.
            AddAcquiringCommission.Execute(operation, DateTime.Now, 
                filial.ID, company.ItemID, null, sum,
                source, ignoreOperationExchange, transaction);

            operation.RecalcOperation(transaction);

            client.RecalcMoneyBalance(transaction);
        }

        /// <summary>
        /// Returns six fields for the account payment form. The sum is an Int32, the payment source
        /// must pass CommonValidator.ValidateSource, and the contract field is optional with a
        /// dynamic value type. Any other function name throws NotImplementedException.
        /// </summary>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            if (functionName == "MoneyApi.AddClientAccountPayment")
            {
                return new List<FieldValidResult>
                {
                    new FieldValidResult
                    {
                        FieldCode = "txtSum", FieldTitle = "Сумма", FieldType = FieldType.TextBox,
                        ValidationValueType = ValidationValueType.Int32
                    },
                    new FieldValidResult
                    {
                        FieldCode = "ddlPaySources", FieldTitle = "Источник оплаты",
                        FieldType = FieldType.TextBox, ErrorDesription = "не указан",
                        ValidationValueType = ValidationValueType.String, Validator = CommonValidator.ValidateSource
                    },
                    new FieldValidResult
                    {
                        FieldCode = "ddlFilials", FieldType = FieldType.TextBox, FieldTitle = "Код филиала",
                        ValidationValueType = ValidationValueType.String, Validator = CommonValidator.ValidateFilial
                    },
                    new FieldValidResult
                    {
                        FieldCode = "ddlCompanies", FieldType = FieldType.TextBox, FieldTitle = "Код компании",
                        ValidationValueType = ValidationValueType.String, Validator = CommonValidator.ValidateCompany
                    },
                    new FieldValidResult
                    {
                        FieldCode = "txtComment", FieldTitle = "Комментарий", FieldType = FieldType.String,
                        ValidationValueType = ValidationValueType.Memo
                    },
                    new FieldValidResult //Если перекрестные ссылки используются, то необходимо проверить их в том числе
                    {
                        FieldCode = "infoContract", FieldType = FieldType.TextBox, FieldTitle = "Код договора",
                        IsRequired = false, ValidationValueType = ValidationValueType.Dynamic
                    }
                };
            }

            throw new NotImplementedException("Не найдена реализация для проверки: " + functionName);
        }

    }
}
