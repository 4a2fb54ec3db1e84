/*
 * Returns money from one of a contract's inner sources: its deposit, its prepayment or the client
 * account. The contract, its client and its money info are read within the caller's transaction,
 * and the amount is forced negative. The chosen source type decides which available balance is
 * offered to MoneyHelpers.GetInnerSources, and the resulting breakdown is handed to
 * AddPaymentOperation.Execute, whose operation is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Sources;
using DRADELIN.Base.WPF.Utils.Annotations;

namespace DRADELIN.Base.Money.Processor
{
    /// <summary>
    /// Процессор возврата внутренней суммы
    /// </summary>
    public class ReturnInnerSourceSum
    {
        /// <summary>
        /// Возврат внутренней суммы
        /// </summary>
        /// <param name="userId">ИД пользователя</param>
        /// <param name="userName">ФИО пользователя</param>
        /// <param name="filialId">ИД филиала</param>
        /// <param name="contractId">ИД договора</param>
        /// <param name="returnedSum">Возвращаемая сумма</param>
        /// <param name="innerSourceType">Вид внутренней суммы</param>
        /// <param name="source">Объект источника операции</param>
        /// <param name="comment">Коммент</param>
        /// <param name="transaction">Транзакция</param>
        /// <returns></returns>
        public static Operation Execute(long userId, string userName, long filialId, long contractId, double returnedSum, InnerSourceTypes innerSourceType, SourceObject source, string comment, [NotNull] IDbTransaction transaction)
        {
            // Both the transaction and the source object are checked before the contract is read.
            if (transaction == null)
                throw new ArgumentNullException(nameof(transaction));

            if (source == null)
                throw new Exception("не задан источник оплаты");
            
            // получаем договор
            var contract = new Dogovors.ContractItemsFactory().GetById(contractId, transaction);

            // проверяем получение объекта договора
            if (contract == null)
                throw new Exception("ошибка выборки текущего договора");

            // получаем клиент
            var client = contract.GetClient(transaction);

            // получаем финансовый объект
            var contractMoneyInfo = contract.GetMoneyInfo(transaction);

            // проверяем получение финансового объекта
            if (contractMoneyInfo == null)
                throw new Exception("ошибка получения объекта финансовой информации по договору");

            // возвращаемая сумма
            returnedSum = -1 * Math.Abs(returnedSum);

            // The amount reaching this point is always negative, since 250 and -250 both become
            // -250, and that value is passed both to GetInnerSources and to AddPaymentOperation.
            List<InnerSumInfo> innerSum = null;
            string description = "";

            // Each case passes the same negative amount but fills a different slot of
            // GetInnerSources with the available balance and sets that slot's flag to true,
            // leaving the other slots at 0 and false.
            switch (innerSourceType)
            {
                case InnerSourceTypes.ContractDeposit:

                    // For a deposit return, the contract's available deposit sum is the only
                    // balance offered.
                    innerSum = MoneyHelpers.GetInnerSources(0, returnedSum, 0, 0, false,
                        contractMoneyInfo.AviableDepositSum, 0, true, 0, 0, false, 0, 0, false);

                    description = "Возврат депозита по договору " + contract.BaseObjectName;
                    break;

                case InnerSourceTypes.ContractPrepayment:

                    // For a prepayment return, the contract's prepayment sum is offered instead.
                    innerSum = MoneyHelpers.GetInnerSources(0, returnedSum, 0, 0, false,
                        0, 0, false, contractMoneyInfo.ContractPrePaymentsSum, 0, true, 0, 0, false);

                    description = "Возврат предоплаты по договору " + contract.BaseObjectName;
                    break;

                case InnerSourceTypes.ClientAccount:
                    // The client account balance is read for account -1 by default; only when the
                    // SplitClientAccountForCompany setting is exactly the string "1" is it read
                    // for the contract's company id.
                    long bankAccounId = -1;
                    if (Config.SplitClientAccountForCompany == "1")
                    {
                        bankAccounId = contract.CompanyId;
                    }

                    var balance = client.GetClientAccountCurrentBalance(bankAccounId, transaction);
                    innerSum = MoneyHelpers.GetInnerSources(0, returnedSum, Convert.ToDouble(balance), 0, true, 0, 0, false,
                        0, 0, false, 0, 0, false);

                    description = "Возврат остатка по лицевому счету " + contract.BaseObjectName;

                    break;

                default:
                    // Any other inner source type is rejected before an operation is created.
                    throw new Exception($"тип внутреннего источника не поддерживается для операции возврата: {innerSourceType}");
            }

            // используем действие для создания операции оплаты/возврата задатка с указанием внутреннего источника денег
            return AddPaymentOperation.Execute(userId, userName, new List<long>(), filialId,
                contract.CompanyId, contract, client, description, comment,
                source, returnedSum, DateTime.Now, innerSum,
                false, -1, null, transaction, out _);
        }
    }
}
