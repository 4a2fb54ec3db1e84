/*
 * Holds the terms of a commission contract, stores them as JSON and works out the commissioner's
 * fee for a sold contract. Json and RestoreFromJson pass the public fields and properties through
 * Newtonsoft.Json with the shared date settings, so the two must keep using the same settings.
 * CalculateProfit takes the sale sum and the salon day count from the passed DogovorInfo. It picks
 * a fee rule by ProfitType and a base sum by CalculationType, returns the fee, and fills a list
 * with a refund row for the client and a parking-cost row. The refund and the fee are computed
 * from each other, so changing one formula shifts the other.
 */
using System;
using System.Collections.Generic;
using static Tortalor.Aquilon2.Core.Utils;
using Newtonsoft.Json;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.FinTech;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Money;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Utils;


// ReSharper disable once CheckNamespace
namespace RennoLio
{
    public partial class Dogovor
    {
        /// <summary>
        /// Условия договора комиссии 
        /// </summary>
        public partial class CommissionContractInfo
        {
            /// <summary>
            /// Срок для периода комиссионных услуг
            /// </summary>
            public CommisionClosedPeriodType PeriodType;

            /// <summary>
            /// Сумма договора
            /// </summary>
            public long BeginContractSum { get; set; }
            
            /// <summary>
            /// Вознаграждение комиссионера
            /// </summary>
            public CommissionProfitType ProfitType;

            /// <summary>
            /// Вознаграждение комиссионера. Значение вознаграждения
            /// </summary>
            public double ComissionValue;

            /// <summary>
            /// Вознаграждение комиссионера. Минимальная сумма вознаграждения комиссионера
            /// </summary>
            public double MinimalComissionProfitSum;

            /// <summary>
            /// Вознаграждение комиссионера. Способ исчисления
            /// </summary>
            public CommissionCalculationType CalculationType;

            /// <summary>
            /// Сумма договора
            /// </summary>
            public long ContractSum { get; set; }

            /// <summary>
            /// Расходы в период действия договора
            /// </summary>
            public double ParkingCost;

            /// <summary>
            /// Сумма расходов по хранению (доп услуги и дополнительные расходы) за период после окончания срока договора
            /// </summary>
            public double ParkingCostAfterClosedContract;

            /// <summary>
            /// Устойчка за досрочное расторжение договора
            /// </summary>
            public double TerminationPenalty;

            /// <summary>
            /// Штраф за нарушение условий договора
            /// </summary>
            public double ConditionPenalty;

            /// <summary>
            /// Сериализованные данные
            /// </summary>
            [JsonIgnore]
            public string Json => JsonConvert.SerializeObject(this, DRADELIN.Base.Config.JsonDateFormatSettings);

            /// <summary>
            /// Returns null for a null or empty string without calling the deserializer; any other
            /// text goes to JsonConvert with the settings that Json writes with, which keeps the
            /// two compatible.
            /// </summary>
            public static CommissionContractInfo RestoreFromJson(string json)
            {
                if (string.IsNullOrEmpty(json))
                    return null;
                return (CommissionContractInfo)JsonConvert.DeserializeObject(json, typeof(CommissionContractInfo), DRADELIN.Base.Config.JsonDateFormatSettings);
            }

            /// <summary>
            /// Вычисление размера агентского вознаграждения комиссионера по договору
            /// </summary>
            public double CalculateProfit(DogovorInfo contract, out List<CalculationData> calculations)
            {
                double factSumm = contract.SaleSummSt;
                DateTime factDate = contract.SaledDateSt;

                // The list is created before any branch runs, so callers get a non-null list,
                // empty when there is neither a refund nor a parking cost.
                calculations = new List<CalculationData>();

                // Вознаграждение комиссионера
                double profitSumm = 0;
                double handBackSumm = 0;

                // A ProfitType outside the three cases leaves both sums at zero, so no refund row
                // is made and the method returns 0.
                switch (ProfitType)
                {
                    case CommissionProfitType.FixSum:
                        {
                            profitSumm = ComissionValue;
                            // MinimalComissionProfitSum acts as a floor: with ComissionValue 2000
                            // and a minimum of 3000 the fee becomes 3000.
                            if (profitSumm < MinimalComissionProfitSum)
                                profitSumm = MinimalComissionProfitSum;

                            switch (CalculationType)
                            {
                                case CommissionCalculationType.FromFactSum:
                                    // Everything above the fixed fee goes back to the client: a
                                    // sale of 100000 with a fee of 5000 refunds 95000.
                                    handBackSumm = factSumm - profitSumm;
                                    break;

                                case CommissionCalculationType.FromMinimalSum:
                                    // The client gets at most ContractSum. With ContractSum 90000
                                    // and a fee of 5000, a sale of 100000 covers 95000, so 90000
                                    // is refunded and the remaining 5000 is in neither sum. A sale
                                    // of 92000 does not cover it, so the refund falls to 87000.
                                    if (factSumm >= ContractSum + profitSumm)
                                        handBackSumm = ContractSum;
                                    else
                                        handBackSumm = factSumm - profitSumm;
                                    break;
                            }
                            break;
                        }

                    case CommissionProfitType.Percent:
                        {
                            // If CalculationType matches neither case, the base stays 0 and the
                            // refund below comes out as minus the fee, which adds no row.
                            double baseSumm = 0;
                            switch (CalculationType)
                            {
                                case CommissionCalculationType.FromFactSum:
                                    baseSumm = factSumm;
                                    break;
                                
                                case CommissionCalculationType.FromMinimalSum:
                                    // The base is capped at ContractSum: with ContractSum 90000 a
                                    // sale of 100000 uses 90000, and a sale of 80000 uses 80000.
                                    if (factSumm >= ContractSum)
                                        baseSumm = ContractSum;
                                    else
                                        baseSumm = factSumm;
                                    break;
                            }

                            // The percentage is applied to the chosen base, not always to the
                            // whole sale, and the minimum is applied after it, so the refund turns
                            // negative when the minimum exceeds the base.
                            profitSumm = CommonTools.GetPercentSummWithKop(baseSumm, ComissionValue);
                            if (profitSumm < MinimalComissionProfitSum)
                                profitSumm = MinimalComissionProfitSum;

                            // Refund plus fee equals the base, so with FromMinimalSum any part of
                            // the sale above ContractSum is left out of both.
                            handBackSumm = baseSumm - profitSumm;
                            break;
                        }

                    case CommissionProfitType.DeltaSum:
                        {
                            // The fee is whatever the sale exceeds the contract sum by;
                            // the rest of the sale is refunded to the client.
                            profitSumm = factSumm - ContractSum;
                            // A sale below ContractSum would give a negative fee, so the fee is
                            // clamped to zero and then raised to the minimum. With ContractSum
                            // 90000, a sale of 85000 and a minimum of 3000, the fee is 3000 and
                            // the refund 82000. A sale of 100000 gives a fee of 10000 and a refund
                            // of 90000.
                            if (profitSumm < 0)
                                profitSumm = 0;
                            
                            if (profitSumm < MinimalComissionProfitSum)
                                profitSumm = MinimalComissionProfitSum;

                            handBackSumm = factSumm - profitSumm;
                            break;
                        }
                }

                // Формируем расчетную сумму
                CalculationData calc = null;
                // A zero or negative refund, which a high minimum fee can produce, adds no row.
                if (handBackSumm > 0)
                {
                    calc = new CalculationData();
                    calc.CategoryId = PaysStandartCategories.ClientBalanceFlow;
                    // The row's title comes from the category looked up through
                    // CategoriesFactory's buffer, not from a fixed string.
                    FinCategory pc = CategoriesFactory.GetCategoryByIdFromBuffer(calc.CategoryId);
                    calc.CategoryTitle = pc.Title;
                    calc.Direction = MoneyDirection.In;
                    calc.Sum = handBackSumm;
                    calc.MoneyDescription = "Возврат ДС по договору комиссии " + contract.StringNumber + " от " + contract.CreationDate.ToString(DRADELIN.Base.Config.DefaultDateFormat);
                    calculations.Add(calc);
                }

                // Формируем РС через прибыльную паркпозицию
                if (ParkingCost > 0)
                {
                    calc = new CalculationData();
                    calc.CategoryId = DRADELIN.Base.PaymentCategories.Config.PaysCategoryAddServices;
                    FinCategory pc = CategoriesFactory.GetCategoryByIdFromBuffer(calc.CategoryId);
                    calc.CategoryTitle = pc.Title;
                    calc.SubCategory = "Стоимость парковки";
                    calc.Direction = MoneyDirection.Out;
                    // Parking is charged per salon day: 12 days at 150 give 1800, recorded as an
                    // outgoing row with the day count as its amount. Neither the fee nor the
                    // refund is reduced by it.
                    calc.Sum = contract.SalonCountDays * ParkingCost;
                    calc.Amount = contract.SalonCountDays;
                    calc.AmountTitle = CommonTools.GetPeriodLengthString(contract.SalonCountDays, PayPeriodType.Day, 1, false);
                    calc.MoneyDescription = "Оплата парковки ТС по договору комиссии " + contract.StringNumber + " от " + contract.CreationDate.ToString(DRADELIN.Base.Config.DefaultDateFormat);
                    calculations.Add(calc);
                }

                // Only the fee is returned; refund and parking amounts reach the caller solely
                // through calculations.
                return profitSumm;
            }
        }
    }
}
