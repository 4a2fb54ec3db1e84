/*
 * Creates and loads investors, which are core items of table 17, and gathers their interest
 * payouts and interest calculations. AddInvestor inserts a new item into the configured investors
 * group and removes it again if the follow-up update fails. GetInvestor returns the investor from
 * the shared investors cache and loads it from storage only when the cache has no entry. The two
 * list methods filter payments and calculations by the PaysCategoryInvestorPayPercent payment
 * category, and they can be narrowed to one investor.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Money;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Sources;
using Tortalor.Aquilon2.Core;
using static Tortalor.Aquilon2.Core.BaseInfo;

namespace DRADELIN.Base.Investors
{
    public class InvestorsFactory
    {
        /// <summary>
        /// Returns null when no investors group is configured, when the insert fails, or when the
        /// update fails.
        /// </summary>
        public static Investor AddInvestor()
        {
            Investor result = null;

            if (Config.InvestorsBaseGroup != null)
            {
                var itemInvestors = new Item(ConfigSettings.DefaultLanguage, 17);
                itemInvestors.GroupId = Config.InvestorsBaseGroup.ID;

                if (itemInvestors.InsertIdentity() != null)
                {
                    // The freshly inserted item is reloaded in full before Update is called on it.
                    itemInvestors.Select(LoadingType.Full);
                    if (itemInvestors.Update())
                    {
                        result = new Investor(itemInvestors);
                    }
                    else
                    {
                        // Delete followed by Erase undoes the insert, the same pair that
                        // InvestorSumm.Delete uses.
                        itemInvestors.Delete();
                        itemInvestors.Erase();
                    }
                }
            }

            return result;
        }

        public static Investor GetInvestor(long id)
        {
            Investor result = null;

            // On a cache hit the cached instance is returned. On a miss the investor is loaded
            // from storage but not added to the cache.
            if (Config.InvestorsCache != null && Config.InvestorsCache.ContainsKey(id))
            {
                result = Config.InvestorsCache[id];
            }
            else
            {
                var itemInvestors = new Item(ConfigSettings.DefaultLanguage, 17, id);
                itemInvestors.Select(LoadingType.Full);

                result = new Investor(itemInvestors);
            }

            return result;
        }

        /// <summary>
        /// Lists outgoing payments in the investor-interest category. investorId is passed
        /// unchanged to GetPaysAll, and its default of -1 matches the other numeric arguments given
        /// as -1.
        /// </summary>
        public static List<PayTask> GetPaydPercentPays(long investorId = -1, SqlTransaction tran = null)
        {
            var result = new List<PayTask>();
            result.AddRange(
                new PaymentItemsFactory().GetPaysAll(
                    MoneyDirection.Out,
                    -1,
                    DateTime2.MinSystemDate,
                    DateTime2.MinSystemDate,
                    default(TaskStates),
                    null,
                    -1,
                    -1,
                    PaymentCategories.Config.PaysCategoryInvestorPayPercent,
                    -1,
                    1,
                    "",
                    null,
                    investorId,
                    -1,
                    tran
                )
            );

            return result;
        }

        /// <summary>
        /// Lists calculations in the investor-interest category whose result state is Over,
        /// PartPayd or NotPayd.
        /// </summary>
        public static List<CalculationInfo> GetCalculatedPercentPays(long investorId = -1, SqlTransaction tran = null)
        {
            var calculatonsFactory = new CalculationItemsFactory();

            TaskFilter filter = calculatonsFactory.GetCalculationsFilter(
                    MoneyDirection.Undefined,
                    null,
                    DateTime2.MinSystemDate,
                    DateTime2.MinSystemDate,
                    DateTime2.MinSystemDate,
                    DateTime2.MinSystemDate,
                    BaseObjectTypes.None,
                    -1,
                    new List<long> { PaymentCategories.Config.PaysCategoryInvestorPayPercent },
                    null,
                    null,
                    null,
                    null,
                    null,
                    "",
                    null,
                    new List<PaymentResultStates>
                    {
                         PaymentResultStates.Over,
                         PaymentResultStates.PartPayd,
                         PaymentResultStates.NotPayd
                    },
                    null,
                    null,
                    null,
                    -1,
                    ""
                );

            // Only a positive id narrows the filter, so the default -1 or 0 leaves EmployeeId as
            // the filter built it.
            if (investorId > 0)
                filter.EmployeeId = investorId;

            // A null result from GetByFilter is returned as null rather than as an empty list.
            return calculatonsFactory.GetByFilter(filter, null)?.ToList();
        }
    }
}
