/*
 * Keeps a client's money figures and derives the contract balances from the per-contract list when
 * it has entries, falling back to the stored static sums otherwise. TotalBalance adds AccountSum
 * to that derived contract total, so AccountSum 20 with two contracts of TotalBalanceSum 100 and
 * 50 yields 170.
 */
using System;
using Newtonsoft.Json;
using OBBELOR.Libs;
using System.Collections.Generic;
using System.Linq;

namespace DRADELIN.Base.Clients
{
    public class ClientBalanceInfo
    {
        public long ClientId { get; set; } = -1;

        public decimal AccountSum { get; set; }

        public decimal BonusesSum { get; set; }

        public decimal ImprestSum { get; set; }

        public decimal ContractsOperationBalanceStatic { get; set; }

        /// <summary>
        /// JsonIgnore keeps the derived values out of the serialized form. A null or empty
        /// ContractsBalances makes this return ContractsOperationBalanceStatic instead.
        /// </summary>
        [JsonIgnore]
        public decimal ContractsOperationBalance
        {
            get
            {
                if ((ContractsBalances != null) && (ContractsBalances.Count > 0))
                {
                    return ContractsBalances.Sum(x => x.OperationBalanceSum);
                }

                return ContractsOperationBalanceStatic;
            }
        }

        public decimal ContractsTotalBalanceStatic { get; set; }

        [JsonIgnore]
        public decimal ContractsTotalBalance
        {
            get
            {
                if ((ContractsBalances != null) && (ContractsBalances.Count > 0))
                {
                    return ContractsBalances.Sum(x => x.TotalBalanceSum);
                }

                return ContractsTotalBalanceStatic;
            }
        }

        [JsonIgnore]
        public decimal TotalBalance
        {
            get
            {
                return AccountSum + ContractsTotalBalance;
            }
        }

        public List<Dogovors.ContractBalanceInfo> ContractsBalances { get; set; } = new List<Dogovors.ContractBalanceInfo>();

        public DateTime UpdateTime { get; set; } = DateTime2.MinSystemDate;
    }
}
