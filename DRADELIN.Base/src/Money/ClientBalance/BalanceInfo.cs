/*
 * Holds a client's balance figures for one money object, together with the filter for choosing
 * such rows by contract, object type, payment result and source. BalanceRow can point to a parent
 * row and carry a list of linked money objects.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using DRADELIN.Base.Common.BaseObjects;

namespace DRADELIN.Base.Money.ClientBalance
{
    public class BalanceRow
    {
        public decimal ClientAccountBalance;
        public decimal ToPaymentSum;
        public decimal DepositBalance;
        public IMoney MoneyObject;

        public List<IMoney> LinkedObjects;
        public bool IsDetailed;
        public bool IsSelectedLinkedObjects;
        public BalanceRow Parent;

        /// <summary>
        /// Дата, по которой будет сортироваться платеж
        /// </summary>
        public DateTime SortedDate = OBBELOR.Libs.DateTime2.MinSystemDate;

        /// <summary>
        /// Net figure: client account plus deposit, minus the sum still to pay. For example,
        /// account 100 plus deposit 50 minus 120 to pay gives 30, and a negative result means more
        /// is owed than is held.
        /// </summary>
        public decimal Balance
        {
            get
            {
                return ClientAccountBalance + DepositBalance - ToPaymentSum;
            }
        }
    }

    public class BalanceInfoFilter
    {
        public long ContractId;
        public List<BaseObjectTypes> ObjectTypes = new List<BaseObjectTypes>();
        public PaymentResultStates? PaymentResult;
        public DRADELIN.Base.Sources.SourceObject Source;
        public bool ClientAccountOperations;
    }
}
