/*
 * Holds one internal money source, its type, the balance before an operation and the amount
 * moving, and derives the balance after it and the most that can be paid from it. Both stored sums
 * are rounded to two places when set, and Clone copies the settable state into a new instance.
 */
using System;

namespace DRADELIN.Base.Money
{
    public class InnerSumInfo
    {
        public bool Enabled;

        public InnerSourceTypes SourceType;

        private double _beforeSum;

        public double BeforeSum
        {
            get { return _beforeSum; }
            set { _beforeSum = Math.Round(value, 2); }
        }

        /// <summary>
        /// Computed on every read, not stored: BeforeSum 100 with FlowSum -30 gives 70.
        /// </summary>
        public double AfterSum
        {
            get { return Math.Round(BeforeSum + FlowSum, 2); }
        }

        private double _flowSum;

        public double FlowSum
        {
            get { return _flowSum; }
            set { _flowSum = Math.Round(value, 2); }
        }

        /// <summary>
        /// Starts as true for every new instance.
        /// </summary>
        public bool IsLast = true;

        /// <summary>
        /// A non-negative flow is returned whole. A negative flow is capped by a positive
        /// BeforeSum, and 0 is returned when BeforeSum is 0 or less. BeforeSum 50 with FlowSum -80
        /// gives 50; BeforeSum 100 with FlowSum -30 gives 30.
        /// </summary>
        public double ToPaymentMaxSum
        {
            get
            {
                if (FlowSum >= 0) return Math.Abs(FlowSum);
                if (AviableNegativeBalance) return Math.Abs(FlowSum);

                if (BeforeSum > 0)
                {
                    if (BeforeSum >= Math.Abs(FlowSum))
                    {
                        return Math.Abs(FlowSum);
                    }
                    else
                    {
                        return BeforeSum;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Every branch, and the case of any other source type, leaves ret false, so the result is
        /// false for all source types.
        /// </summary>
        public bool AviableNegativeBalance
        {
            get
            {
                bool ret = false;

                if (SourceType == InnerSourceTypes.ClientAccount)
                {
                    ret = false;
                }
                else if (SourceType == InnerSourceTypes.ContractPrepayment)
                {
                    ret = false;
                }
                else if (SourceType == InnerSourceTypes.ContractDeposit)
                {
                    ret = false;
                }
                else if (SourceType == InnerSourceTypes.ClientBonuses)
                {
                    ret = false;
                }

                return ret;
            }
        }

        /// <summary>
        /// Returns a Russian display label for each listed source type; any other value gives an
        /// empty string.
        /// </summary>
        public string SumTypeName
        {
            get
            {
                string ret = "";

                if (SourceType == InnerSourceTypes.ClientAccount)
                {
                    ret = "Клиентский счет";
                }
                else if (SourceType == InnerSourceTypes.ContractPrepayment)
                {
                    ret = "Предоплата по договору";
                }
                else if (SourceType == InnerSourceTypes.ContractDeposit)
                {
                    ret = "Депозит по договору";
                }
                else if (SourceType == InnerSourceTypes.ClientBonuses)
                {
                    ret = "Бонусные баллы";
                }

                return ret;
            }
        }

        /// <summary>
        /// Goes through the property setters, which round again; the values are already rounded, so
        /// they come out unchanged.
        /// </summary>
        public InnerSumInfo Clone()
        {
            return new InnerSumInfo()
            {
                Enabled = Enabled,
                SourceType = SourceType,
                BeforeSum = BeforeSum,
                FlowSum = FlowSum,
                IsLast = IsLast
            };
        }
    }
}
