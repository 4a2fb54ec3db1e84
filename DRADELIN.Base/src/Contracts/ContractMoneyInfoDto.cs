/*
 * Carries a contract's money figures as plain settable properties: prepayment and unpaid
 * calculation sums, service totals with a payment state, deposit amounts with a deposit state, and
 * payment balances split into in and out. It holds no logic. Whatever fills it decides how the
 * numbers relate.
 */
using DRADELIN.Base.Money;
using OBBELOR.Libs;
using Newtonsoft.Json;
using Tortalor.Aquilon2.Core;

using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.FrameworkExtensions;
using DRADELIN.Base.Payments;

namespace DRADELIN.Base.Contracts
{
	public class ContractMoneyInfoDto
	{
		/// <summary>
		/// Every amount is a double, so sums built from these values can carry binary rounding.
		/// </summary>
		public double ContractPrePaymentsSum { set; get; }
        public double NotPaydCalculationsSumTotal { set; get; }
        public double NotPaydCalculationsSumCurrent { set; get; }
        public double ServicesTotalSum { set; get; }
        public double ServicesTotalPaydPaysSum { set; get; }
        public PaymentResultStates ServicesPaymentState { set; get; }

        public double DepositBalance { get; set; }
        public double PaydDepositSum { get; set; }
        public double AviableDepositSum { get; set; }
        public double DepositOverSum { get; set; }
        public DepositStates DepositState { set; get; }
        public double DepositSum { set; get; }
        public bool DepositIsPayd { set; get; }
        public double PaymentsBalance { set; get; }
        public double PaymentsBalanceIn { set; get; }
        public double PaymentsBalanceOut { set; get; }
    }
}
