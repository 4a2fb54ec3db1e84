/*
 * Derives one client's money figures for a contract: payments, calculations and payment operations
 * are fetched through BaseContractModuleHelper on first access (or up front by PreloadData),
 * cached in protected fields, and recomputed into sums on every property read. Payments and
 * calculations are narrowed to the ClientId given to the constructor and then split by category
 * into prepayment, service and deposit groups, while payment operations are taken for the contract
 * as a whole. The transaction passed in is reused by every load, so it has to stay usable until
 * each data set is first read. ToDto copies the derived values into a ContractMoneyInfoDto in one
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Money;
using DRADELIN.Base.Operations;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Payments;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;
using Newtonsoft.Json;

namespace DRADELIN.Base.Contracts
{
    /// <summary>
    /// Holds no computed figures of its own: each public property filters the cached lists again
    /// when read, so every read costs a fresh LINQ pass over them.
    /// </summary>
    public class ContractMoneyInfo
    {
        /// <summary>
        /// When true, the helper's fast load path is requested for payments and calculations; the
        /// operations load does not take this flag.
        /// </summary>
        private bool _loadPaymentsAndCalculationsWithFastMethod = false;
        /// <summary>
        /// Passed unchanged to all three helper loads.
        /// </summary>
        private bool _withotParentContracts = false;

        [JsonIgnore] protected IDbTransaction _tran;

        /// <summary>
        /// Every client filter below compares PaymentClientId or CalculationClientId against this
        /// value.
        /// </summary>
        [JsonIgnore] public long ClientId { get; private set; } = -1;

        public ContractMoneyInfo(BaseContractModuleDto contract, long clientId, bool withotParentContracts,
            IDbTransaction tran, bool loadPaymentsAndCalculationsWithFastMethod)
        {
            Contract = contract;
            ClientId = clientId;
            _tran = tran;
            _withotParentContracts = withotParentContracts;
            _loadPaymentsAndCalculationsWithFastMethod = loadPaymentsAndCalculationsWithFastMethod;
        }

        /// <summary>
        /// Reading these properties triggers the lazy loads of payments, calculations and
        /// operations if PreloadData was not called first, and several of them rebuild the same
        /// client lists more than once.
        /// </summary>
        public virtual ContractMoneyInfoDto ToDto()
        {
            var dto = new ContractMoneyInfoDto()
            {
                ContractPrePaymentsSum = ContractPrePaymentsSum,
                NotPaydCalculationsSumTotal = NotPaydCalculationsSumTotal,
                NotPaydCalculationsSumCurrent = NotPaydCalculationsSumCurrent,
                ServicesTotalSum = ServicesTotalSum,
                ServicesTotalPaydPaysSum = ServicesTotalPaydPaysSum,
                ServicesPaymentState = ServicesPaymentState,
                DepositBalance = DepositBalance,
                PaydDepositSum = PaydDepositSumm,
                AviableDepositSum = AviableDepositSum,
                DepositOverSum = DepositOverSum,
                DepositState = DepositState,
                DepositSum = DepositSumm,
                DepositIsPayd = DepositIsPayd,
                PaymentsBalance = PaymentsBalance,
                PaymentsBalanceIn = PaymentsBalanceIn,
                PaymentsBalanceOut = PaymentsBalanceOut

            };
            return dto;
        }

        /// <summary>
        /// Forces the loads now, inside _tran; a false flag only defers that load to the first
        /// property that needs it, because the lazy getters still load whenever their field is
        /// null. Calling it again replaces the cached lists with fresh ones.
        /// </summary>
        public void PreloadData(bool loadCalculations = true, bool loadPayments = true, bool loadOperations = true)
        {
            if(loadCalculations)
                _allCalculations = LoadCalculations();

            if(loadPayments)
                _allPayments = LoadPayments();

            if (loadOperations)
                _paymentsOperations = LoadOperations().Where(x => x.IsPaymentOperation && !x.СonsiderAsPaymentOperation).ToList();
        }

        [JsonIgnore] public BaseContractModuleDto Contract { get; private set; }

        #region Предоплата договора

        [JsonIgnore]
        public List<PayTask> ContractPrePayments
        {
            get
            {
                if (ClientPayments != null && ClientPayments.Count>0)
                {
                    return
                        ClientPayments.Where(
                            x => x.CategoryId == PaysStandartCategories.ContractPrepayment)
                            .ToList();
                }
                return new List<PayTask>();
            }
        }

        #endregion

        #region Платежі без поповнення рахунку
        [JsonIgnore]
        public List<PayTask> ClientPaymentsWithotAccountPayments
        {
            get
            {
                // Keeps every client payment except those in the configured client deposit
                // category.
                return ClientPayments.Where(x => x.CategoryId != PaymentCategories.Config.PaysCategoryClientsDeposit).ToList();
            }
        }
        #endregion

        #region Предоплата договора

        [JsonIgnore]
        public double ContractPrePaymentsSum
        {
            get { return ContractPrePayments.PaymentsSum(); }
        }

        #endregion

        #region Послуги

        [JsonIgnore]
        public List<CalculationInfo> ServicesCalulculations
        {
            get
            {
                if (ClientCalculations != null && ClientCalculations.Count>0)
                {

                    // Client deposit, balance flow and contract deposit categories are excluded,
                    // so deposit charges never enter ServicesTotalSum.
                    return ClientCalculations.Where(x =>
                        x.CategoryId != PaymentCategories.Config.PaysCategoryClientsDeposit && x.CategoryId != PaysStandartCategories.ClientBalanceFlow && x.CategoryId != PaysStandartCategories.DogovorDeposit
                        ).ToList();
                }
                return new List<CalculationInfo>();

            }
        }

        #endregion

        #region Інфо про борг по наданих послугах (

        // суми з розрахункових задач не оплачені


        [JsonIgnore]
        public List<CalculationInfo> CalculationsToPayment
        {
            get
            {
                if (ClientCalculations != null)
                {
                    // Any nonzero ToPaymentSum counts, including negative ones that lower the
                    // totals below; ordering by CreationTime puts the oldest items first for
                    // callers, the sums do not depend on it.
                    return ClientCalculations.Where(x => x.ToPaymentSum != 0).OrderBy(x => x.CreationTime).ToList();
                }
                return new List<CalculationInfo>();
            }
        }


        [JsonIgnore]
        public double NotPaydCalculationsSumTotal
        {
            get { return CalculationsToPayment.Sum(x => x.ToPaymentSum); }
        }

        /// <summary>
        /// Unlike its neighbours this property has no JsonIgnore, so Newtonsoft serialization of
        /// the object includes it and triggers the calculation load.
        /// </summary>
        public double NotPaydCalculationsSumCurrent
        {
            // Only calculations whose interval begins on or before today's local date count; one
            // starting tomorrow with 50 outstanding is in the total but not here.
            get { return CalculationsToPayment.Where(x => x.AmountIntervalBegin.Date <= DateTime.Now.Date).Sum(x => x.ToPaymentSum); }
        }


        #endregion

        [JsonIgnore]
        public double ServicesTotalSum
        {
            get
            {
                var res = (double)0;

                if (ServicesCalulculations != null && ServicesCalulculations.Count > 0)
                {
                    res = ServicesCalulculations.CalculationsSum();
                }

                return res;
            }
        }

        [JsonIgnore]
        public virtual List<PayTask> ServicesPayments
        {
            get
            {
                // Payments drop the prepayment and bonus categories that ServicesCalulculations
                // keeps, while balance-flow payments stay in although their calculations are left
                // out of ServicesTotalSum.
                return
                    ClientPayments.Where(
                        x =>
                            x.CategoryId != PaysStandartCategories.ContractPrepayment  && x.CategoryId != PaysStandartCategories.DogovorDeposit
                            && x.CategoryId != PaymentCategories.Config.PaysCategoryClientsDeposit && x.CategoryId != PaymentCategories.Config.PaysCategoryClientBonus
                        ).ToList();
            }
        }

        [JsonIgnore]
        public double ServicesTotalPaydPaysSum
        {
            get { return ServicesPayments.PaymentsSum(); }
        }

        [JsonIgnore]
        public PaymentResultStates ServicesPaymentState
        {
            get
            {
                var total = ServicesTotalSum;
                var payd = ServicesTotalPaydPaysSum;

                // Exact comparison of the two doubles: total 100 with paid 120 gives Over, paid 80
                // gives PartPayd, and no services with no payments (0 and 0) give Payd.
                if (payd == total)
                {
                    return PaymentResultStates.Payd;
                }
                else if (payd > total)
                {
                    return PaymentResultStates.Over;
                }
                else
                {
                    return PaymentResultStates.PartPayd;
                }
            }
        }

        // (інфо про борг по наданих послугах )

        #region Payments

        [JsonIgnore] protected List<PayTask> _allPayments;

        [JsonIgnore]
        public List<PayTask> AllPayments
        {
            get
            {
                // A null field means not loaded yet; an empty list from the helper is kept and not
                // reloaded.
                if (_allPayments == null)
                    _allPayments = LoadPayments();

                return _allPayments;
            }
            set
            {
                // Lets a caller inject payments; assigning null makes the next read load from the
                // helper again.
                _allPayments = value;
            }
        }

        List<PayTask> LoadPayments()
        {
            return BaseContractModuleHelper.GetAllContractPayments(Contract, _withotParentContracts, _tran, _loadPaymentsAndCalculationsWithFastMethod);
        }

        # endregion

        #region Calculations

        [JsonIgnore] protected List<CalculationInfo> _allCalculations;

        [JsonIgnore]
        public List<CalculationInfo> AllCalculations
        {
            get
            {
                if (_allCalculations == null)
                    _allCalculations = LoadCalculations();

                return _allCalculations;
            }
            set
            {
                _allCalculations = value;
            }
        }

        List<CalculationInfo> LoadCalculations()
        {
            return BaseContractModuleHelper.GetAllContractCalculations(Contract, _withotParentContracts, _tran,
                _loadPaymentsAndCalculationsWithFastMethod);
        }

        #endregion

        [JsonIgnore]
        public List<PayTask> ClientPayments
        {
            get
            {
                if (AllPayments != null && AllPayments.Count > 0)
                {
                    // A new list is built on every read, so adding or removing items in it does
                    // not change AllPayments.
                    return AllPayments.Where(x => x.PaymentClientId == ClientId).ToList();
                }
                return new List<PayTask>();

            }
        }


        [JsonIgnore]
        public List<CalculationInfo> ClientCalculations
        {
            get
            {
                if (AllCalculations != null && AllCalculations.Count>0)
                {
                    return AllCalculations.Where(x => x.CalculationClientId == ClientId).ToList();
                }
                return new List<CalculationInfo>();

            }
        }


        #region Депозит - Инфо

        [JsonIgnore]
        public List<PayTask> DepositPays
        {
            get
            {
                if (ClientPayments != null)
                {
                    return ClientPayments.Where(x => x.CategoryId == PaysStandartCategories.DogovorDeposit).ToList();
                }
                return new List<PayTask>();
            }
        }

        [JsonIgnore]
        public List<CalculationInfo> DepositCalculations
        {
            get
            {
                if (ClientCalculations != null)
                {
                    return ClientCalculations.Where(x => x.CategoryId == PaysStandartCategories.DogovorDeposit).ToList();
                }
                return new List<CalculationInfo>();
            }
        }

        // задолженность по депозиту
        [JsonIgnore]
        public double DepositBalance
        {
            get
            {
                if (!DepositIsPayd)
                {
                    // While the charged deposit is not fully covered, the whole charge is
                    // subtracted: paid 400 with no write-off and a charge of 1000 gives 400 - 1000
                    // = -600; once covered, the available sum is returned unchanged.
                    return AviableDepositSum - DepositSumm;
                }
                return AviableDepositSum;
            }

        }

        // оплаченная сумма депозита
        [JsonIgnore]
        public double PaydDepositSumm
        {
            get { return DepositPays.PaymentsSum(); }
        }

        // доступная сумма по депозиту
        [JsonIgnore]
        public double AviableDepositSum
        {
            get
            {
                // Subtracting (-1) times the write-off adds the non-positive DepositOverSum, so
                // paid 1000 with a write-off of -300 leaves 700.
                return PaydDepositSumm - (-1) * DepositOverSum;
            }
        }

        // списание по депозиту
        [JsonIgnore]
        public double DepositOverSum
        {
            get
            {
                var res = Math.Round(DepositCalculations.Sum(x => x.ToPaymentSum), 2);
                // Positive outstanding totals are clamped to 0, so only a negative total counts as
                // a write-off; -120.456 rounds to -120.46 and is kept, while 50 becomes 0.
                if (res > 0) res = 0;

                return res;
            }
        }

        [JsonIgnore]
        public DepositStates DepositState
        {
            get
            {
                // With no incoming deposit charges the state is None regardless of payments;
                // otherwise Returned means the charges are covered but the deposit-category
                // payments sum to zero or less.
                if (DepositSumm > 0)
                {
                    if (!DepositIsPayd)
                    {
                        return DepositStates.NotPayd;
                    }
                    else if (PaydDepositSumm > 0)
                    {
                        return DepositStates.Payd;
                    }
                    else
                    {
                        return DepositStates.Returned;
                    }
                }
                else
                {
                    return DepositStates.None;
                }
            }
        }

        [JsonIgnore]
        public double DepositSumm
        {
            // Only incoming deposit calculations count as the charged deposit.
            get { return DepositCalculations.Where(x => x.Direction == MoneyDirection.In).Sum(x => x.Sum); }
        }

        // оплачен ли депозит
        [JsonIgnore]
        public bool DepositIsPayd
        {
            get
            {
                var depositCalcs =
                    DepositCalculations.Where(x => x.Direction == MoneyDirection.In).ToList();

                var chargedSum = depositCalcs.Sum(x => x.Sum);
                var paidSum = depositCalcs.Sum(x => x.PaydSum);

                // With no incoming deposit calculations both sums are 0 and the deposit counts as
                // paid; DepositState avoids reporting that as Payd by checking DepositSumm first.
                if (chargedSum <= paidSum)
                {
                    return true;
                }

                return false;
            }
        }



        #endregion

        #region Операции, относящиеся к платежам
        [JsonIgnore]
        public List<Operation> PaymentsOperations
        {
            get
            {
                // Cached after the first read; there is no setter, so only PreloadData can refresh
                // it.
                if (_paymentsOperations == null)
                    _paymentsOperations = LoadOperations().Where(x => x.IsPaymentOperation && !x.СonsiderAsPaymentOperation).ToList();

                return _paymentsOperations;
            }
        }

        List<Operation> LoadOperations()
        {
            // Operations are requested without the fast-load flag and are not filtered by ClientId
            // here, so PaymentsBalance is not narrowed to one client.
            return DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts.BaseContractModuleHelper.GetContractOperations(Contract, _withotParentContracts, _tran);
        }

        [JsonIgnore]
        public double PaymentsBalance
        {
            get{
                // Incoming minus outgoing: 500 in and 120 out give 380.
                return PaymentsBalanceIn - PaymentsBalanceOut;
            }
        }

        [JsonIgnore]
        public double PaymentsBalanceIn
        {
            get{
                return PaymentsOperations.Where(x => x.Direction == MoneyDirection.In).Sum(x => x.Sum);
            }
        }

        [JsonIgnore]
        public double PaymentsBalanceOut
        {
            get{
                return PaymentsOperations.Where(x => x.Direction == MoneyDirection.Out).Sum(x => x.Sum);
            }
        }

        List<Operation> _paymentsOperations;

        #endregion

    }
}
