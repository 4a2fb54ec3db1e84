/*
 * Recalculates a contract's stored balance figures inside a caller-supplied database transaction,
 * then saves the contract and, when asked, recalculates the owning client. RecalcCurrentBalance
 * loads every money movement once through a LombardMoneyInfo built from this contract. It zeroes
 * all the cached "St" fields and refills them according to the contract family and state. It then
 * derives reserves and profit, writes the contract with Update, and optionally triggers the
 * client's own recalculation. RecalcRequestInfo is called from it when total profit changed,
 * copying deal sum, profit and contract identity onto the linked request and logging a state
 * entry. Both methods can build an optional timing log that is returned or passed out to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using OBBELOR.Libs;

namespace RennoLio
{
    public partial class Dogovor
    {
        public partial class DogovorInfo : DRADELIN.Base.Dogovors.BaseDogovor
        {
            public override string RecalcCurrentBalance(IDbTransaction tran, bool recalcClientBalance = true, bool needTimeLog = false)
            {
                // Each timed step below follows one pattern: reset startTimeMethod, do the work,
                // and, only when needTimeLog is true, append "label: elapsed seconds" plus a
                // newline. With needTimeLog false the method returns an empty string.
                string timeLog = "";
                // Every database read and write below goes through this transaction, so a null one
                // is rejected before any field is touched.
                if (tran == null)
                {
                    throw new ArgumentNullException("tran");
                }
                
                // Stamped at the start of the run, so it records when recalculation began rather
                // than when it finished.
                RecalcBalanceTime = DateTime.Now;
                
                DateTime startTimeMethod = DateTime.Now;

                PaymentDateSt = PaymentDate;
                if (needTimeLog)
                    timeLog += "PaymentDate: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;
                
                startTimeMethod = DateTime.Now;
                DaysToPaymentSt = DaysToPayment();
                if (needTimeLog)
                    timeLog += "DaysToPayment: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;
                
                bool returnAccountingDates = IsPaymentGraphContract;

                bool observeFirstDayIntoPeriodOfPayment = true;
                
                
                startTimeMethod = DateTime.Now;
                // The single source of payments and calculations for everything that follows;
                // payment-graph contracts ask it for accounting dates. Every later sum reads from
                // this one instance.
                DRADELIN.Common.Contracts.LombardMoneyInfo moneyInfo = new DRADELIN.Common.Contracts.LombardMoneyInfo(DRADELIN.Common.IntegrationApi.V100.Dto.Helpers.XLContractModuleHelper.ToModuleDto(this), ClientId, returnAccountingDates, tran, observeFirstDayIntoPeriodOfPayment);
                
                
                // Sorted ascending by accounting date so that FirstOrDefault below yields the
                // earliest payment, and the earliest deposit payment.
                List<DRADELIN.Base.Payments.PayTask> allPayments = moneyInfo.AllPayments.OrderBy(x => x.AccountingDate).ToList();
                if (needTimeLog)
                    timeLog += "moneyInfo.AllPayments: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;
                
                
                var firstDepositPayment = allPayments.FirstOrDefault(x => x.CategoryId == DRADELIN.Base.PaymentCategories.PaysStandartCategories.DogovorDeposit);

                // Falls back to -1 when the contract has no deposit payment at all.
                FirstDepositPaymentSourceCode = firstDepositPayment?.SourceTypeId ?? -1;

                var firstPayment = allPayments.FirstOrDefault();

                if (firstPayment != null)
                {
                    // The first-payment user is rewritten only when the owner of the earliest
                    // payment differs from the one already stored, which avoids a write on every
                    // recalculation.
                    if (this.FirstPaymentManagerId != firstPayment.OwnerId)
                    {
                        startTimeMethod = DateTime.Now;
                        UpdateContractUser(DRADELIN.Base.Contracts.ContractUserTypes.FirstPayment, firstPayment.OwnerId, firstPayment.OwnerTitle, false, tran);
                        if (needTimeLog)
                            timeLog += "UpdateContractUser: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;
                    }
                    FirstPaymentSourceCode = firstPayment.SourceTypeId;
                }
                else
                {
                    FirstPaymentSourceCode = -1;
                    // With no payments, any previously stored first-payment manager is cleared to
                    // -1 (empty title) so the contract doesn't keep a stale owner.
                    if (FirstPaymentManagerId != -1)
                    {
                        startTimeMethod = DateTime.Now;
                        UpdateContractUser(DRADELIN.Base.Contracts.ContractUserTypes.FirstPayment, -1, "", false, tran);
                        if (needTimeLog)
                            timeLog += "UpdateContractUser2: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;
                    }
                }

                startTimeMethod = DateTime.Now;
                var clientPayments = moneyInfo.ClientPaymentsWithotAccountPayments;
                if (needTimeLog)
                    timeLog += "moneyInfo.ClientPaymentsWithotAccountPayments: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;

                // The previous total profit is kept in existTotalProfit before zeroing, so the end
                // of the method can tell whether profit changed and the linked request needs
                // updating. All other cached sums start from zero; any family or state branch that
                // doesn't set a field leaves it at zero.
                OperationBalanceSumSt = 0;
                TotalBalanceSumSt = 0;
                decimal existTotalProfit = TotalProfitSt;
                TotalProfitSt = 0;

                BalanceBaseSumSt = 0;
                BalancePercentSumSt = 0;


                InSalonSumSt = 0;

                PaydBaseSumSt = 0;
                PaydPercentSumSt = 0;
                PaydPenySumSt = 0;
                PaydDiscountSumSt = 0;
                PaydFineSumSt = 0;
                PaydAddServicesSumSt = 0;

                CaclBaseSumSt = 0;
                CaclPercentSumSt = 0;
                CaclPenySumSt = 0;
                CaclAdditionalServicesSumSt = 0;
                TotalCalcSumSt = 0;

                CurrentToPaymentBaseSumSt = 0;
                CurrentToPaymentPercentSumSt = 0;
                CurrentToPaymentPenySumSt = 0;
                CurrentToPaymentAdditionalServicesSumSt = 0;
                CurrentToPaymentTotalSumSt = 0;
                CurrentToPaymentBaseAndPercentSumSt = 0;

                DebitBaseSumSt = 0;
                DebitPercentSumSt = 0;
                DebitPenySumSt = 0;
                DebitAdditionalServicesSumSt = 0;

                AutoExpensesSt = 0;
                OtherExpensesSt = 0;

                TotalSumByGraphSt = 0;
                BaseSumByGraphSt = 0;
                PercentSumByGraphSt = 0;
                ContractCurrentPaymentSt = 0;

                BaseSumReserved = 0;

                
                // Lombard and PKU contracts only take the contract sum as the base balance; Loan,
                // Installment and Contragent compute paid sums, base and percent balances, graph
                // figures and, when overdue, debits.
                switch (Family)
                {
                    case DRADELIN.Base.Dogovors.DogovorFamily.Lombard:
                        {
                            BalanceBaseSumSt = ContractSum;
                            break;
                        }
                    case DRADELIN.Base.Dogovors.DogovorFamily.PKU:
                        {
                            BalanceBaseSumSt = ContractSum;
                            break; 
                        }
                    case DRADELIN.Base.Dogovors.DogovorFamily.Loan:
                    case DRADELIN.Base.Dogovors.DogovorFamily.Installment:
                    case DRADELIN.Base.Dogovors.DogovorFamily.Contragent:
                        {

                            startTimeMethod = DateTime.Now;
                            CountOpenedDaysSt = GetCountOpenedDays(tran);
                            if (needTimeLog)
                                timeLog += "GetCountOpenedDays: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;

                            startTimeMethod = DateTime.Now;
                            // Paid amounts are copied straight from the money info, converted to
                            // decimal for the stored fields.
                            PaydBaseSumSt = Convert.ToDecimal(moneyInfo.PaydBaseSum);
                            if (needTimeLog)
                                timeLog += "moneyInfo.PaydBaseSum: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;

                            startTimeMethod = DateTime.Now;
                            PaydPercentSumSt = Convert.ToDecimal(moneyInfo.PaydPercentSum);
                            if (needTimeLog)
                                timeLog += "moneyInfo.PaydPercentSum: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;

                            startTimeMethod = DateTime.Now;
                            PaydPenySumSt = Convert.ToDecimal(moneyInfo.PaydPenySum);
                            if (needTimeLog)
                                timeLog += "moneyInfo.PaydPenySum: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;

                            startTimeMethod = DateTime.Now;
                            PaydFineSumSt = Convert.ToDecimal(moneyInfo.PaydFineSum);
                            if (needTimeLog)
                                timeLog += "moneyInfo.PaydFineSum: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;

                            startTimeMethod = DateTime.Now;
                            PaydAddServicesSumSt = Convert.ToDecimal(moneyInfo.PaydAddServicesSum);
                            if (needTimeLog)
                                timeLog += "moneyInfo.PaydAddServicesSum: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;

                            startTimeMethod = DateTime.Now;
                            PaydDiscountSumSt = Convert.ToDecimal(moneyInfo.PaydDiscountSum);
                            if (needTimeLog)
                                timeLog += "moneyInfo.PaydDiscountSum: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;

                            startTimeMethod = DateTime.Now;
                            PaydTotalSumSt = Convert.ToDecimal(moneyInfo.PaydTotalSum);
                            if (needTimeLog)
                                timeLog += "moneyInfo.PaydTotalSum: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;


                            if (Family == DRADELIN.Base.Dogovors.DogovorFamily.Loan || Family == DRADELIN.Base.Dogovors.DogovorFamily.Contragent)
                            {
                                switch (Family)
                                {
                                    case DRADELIN.Base.Dogovors.DogovorFamily.Loan:
                                        {
                                            //кусок скопирован из расчета задолженности
                                            startTimeMethod = DateTime.Now;
                                            // The rounded sum of incoming base-category
                                            // calculations, negated. Example: calculations
                                            // totalling 300 give baseSum = -300; with
                                            // moneyInfo.BalanceBaseSum = -5000 the next line gives
                                            // -1 * (-5000 - (-300)) = 4700.
                                            double baseSum =
                                                -1 * Math.Round(
                                                    moneyInfo.ClientCalculations.Where(x =>
                                                        x.CategoryId == DRADELIN.Base.PaymentCategories.PaysStandartCategories.DogovorBaseSummPay
                                                        && x.Direction == DRADELIN.Base.Money.MoneyDirection.In).Sum(x => x.ToPaymentSum), 2);

                                            BalanceBaseSumSt = Decimal.MinusOne * (Convert.ToDecimal(moneyInfo.BalanceBaseSum - baseSum));
                                            if (needTimeLog)
                                                timeLog += "BalanceBaseSumSt: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;
                                            break;
                                        }
                                    case DRADELIN.Base.Dogovors.DogovorFamily.Contragent:
                                        {
                                            startTimeMethod = DateTime.Now;
                                            // For Contragent the base balance is the negated sum
                                            // of base-category payments that have a positive
                                            // PaymentClientId.
                                            BalanceBaseSumSt = Decimal.MinusOne * Convert.ToDecimal(DRADELIN.Base.Money.MoneyExtensions.PaymentsSum(moneyInfo.AllPayments.Where(
                                                x =>
                                                    x.PaymentClientId > 0 &&
                                                    x.CategoryId == DRADELIN.Base.PaymentCategories.PaysStandartCategories.DogovorBaseSummPay)));
                                            if (needTimeLog)
                                                timeLog += "BalanceBaseSumSt2: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;
                                            break;
                                        }
                                }

                                // With a payment graph, the current payment and end date come from
                                // the graph; otherwise ClosedDate and EndPaymentsSumm are used.
                                if (CurrentPaymentGraph != null)
                                {

                                    if (CurrentPaymentGraph.NearestPayment != null)
                                    {
                                        ContractCurrentPaymentSt =
                                            CurrentPaymentGraph.NearestPayment?.TotalSumm ?? 0;
                                    }
                                    // An empty graph gives MinSystemDate as the end date.
                                    EndContractDateSt = CurrentPaymentGraph.Items.LastOrDefault()?.PaymentDate ?? DateTime2.MinSystemDate;

                                    // Only graph items whose interval has already begun (on or
                                    // before today) are counted toward the percent, base and total
                                    // sums by graph.
                                    PercentSumByGraphSt = CurrentPaymentGraph.Items.Where(x => x.IntervalBeginDate <= DateTime.Now.Date)
                                    .Sum(x => x.PercentSumm);

                                    BaseSumByGraphSt = CurrentPaymentGraph.Items.Where(x => x.IntervalBeginDate <= DateTime.Now.Date).Sum(x => x.BaseSumm);

                                    TotalSumByGraphSt = CurrentPaymentGraph.Items.Where(x => x.IntervalBeginDate <= DateTime.Now.Date).Sum(x => x.TotalSumm);


                                    // For a constant-saldo graph, once today reaches the last
                                    // payment's interval start, that payment's saldo is added to
                                    // both the total and base sums by graph.
                                    if (CurrentPaymentGraph.GraphSettings.IsContantSaldoGraph && CurrentPaymentGraph.LastPayment != null)
                                    {
                                        if (DateTime.Now.Date >= CurrentPaymentGraph.LastPayment.IntervalBeginDate)
                                        {
                                            TotalSumByGraphSt += CurrentPaymentGraph.LastPayment.Saldo;
                                            BaseSumByGraphSt += CurrentPaymentGraph.LastPayment.Saldo;
                                        }
                                    }
                                }
                                else
                                {
                                    EndContractDateSt = ClosedDate;
                                    ContractCurrentPaymentSt = Convert.ToDecimal(EndPaymentsSumm);
                                }
                            }
                            else
                            {
                                // Installment contracts take the base balance as the original
                                // contract sum minus the base balance reported by the money info.
                                BalanceBaseSumSt = OriginalContractSumSt - Convert.ToDecimal(moneyInfo.BalanceBaseSum);
                            }

                            if (CurrentPaymentGraph != null)
                            {
                                // The percent balance comes from the graph when there is one, else
                                // from EndPaymentsSumm.
                                BalancePercentSumSt = CurrentPaymentGraph.PercentSumBalance;
                            }
                            else
                            {
                                BalancePercentSumSt = Convert.ToDecimal(EndPaymentsSumm);
                            }
                                     

                            // Expired, Custody and Extended contracts carry a zero total balance
                            // here; every other state gets the negated sum of percent and base
                            // balances. Calculation and debit amounts are added to it later, at
                            // the TotalBalanceSumSt += step.
                            if (State != DRADELIN.Base.Dogovors.DogovorState.Expired
                                && State != DRADELIN.Base.Dogovors.DogovorState.Custody 
                                && State != DRADELIN.Base.Dogovors.DogovorState.Extended)
                            {
                                TotalBalanceSumSt = Decimal.MinusOne * (BalancePercentSumSt + BalanceBaseSumSt);
                            }
                            else if(State == DRADELIN.Base.Dogovors.DogovorState.Realisation)
                            {
                                TotalBalanceSumSt = 0;
                            }
                            else
                            {
                                TotalBalanceSumSt = 0;
                            }

                            //рассчет текущей задолженности/начислений договоров в просроченку и в состоянии реализации
                            if (State == DRADELIN.Base.Dogovors.DogovorState.OverdueCustody
                                || State == DRADELIN.Base.Dogovors.DogovorState.OverdueExpired
                                || State == DRADELIN.Base.Dogovors.DogovorState.OverdueProlonged
                                || State == DRADELIN.Base.Dogovors.DogovorState.Realisation
                            )
                            {
                                // These out values stay zero unless CalculateDebit or the
                                // fact-payment check below fills them.
                                decimal calcBaseSum = 0;
                                decimal calcPercentSum = 0;
                                decimal calcPenySum = 0;
                                decimal calcAdServicesSum = 0;
                                decimal closeSum = 0;

                                // A negative DaysToPaymentSt means the payment date has passed, so
                                // the full debit breakdown comes from CalculateDebit for today.
                                // Otherwise, with a graph, only a penalty is recognised: the last
                                // fact payment's planned penalty minus the penalty paid, when that
                                // difference is positive. Example: planned 120, paid 50 gives
                                // calcPenySum 70.
                                if (DaysToPaymentSt < 0)
                                {
                                    startTimeMethod = DateTime.Now;
                                    CalculateDebit(DateTime.Now.Date, tran, out calcBaseSum, out calcPercentSum, out calcPenySum, out calcAdServicesSum, out closeSum);
                                    if (needTimeLog)
                                        timeLog += "CalculateDebit: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;
                                }
                                else if (CurrentPaymentGraph != null)
                                {
                                    DRADELIN.Base.FinTech.PaymentGraph.KassaPaymentInfo lastFactPayment =
                                        CurrentPaymentGraph.FactPayments
                                            .LastOrDefault(); //могут приходить не раз в месяц, а любыми отрезками
                                    if (lastFactPayment != null)
                                    //если есть пеня по плану и на нее пока еще не начислено (с учетом расчетов и платежей) - то пеня есть расчет
                                    {
                                        if ((lastFactPayment.InputSumms.PenySumm - lastFactPayment.InputSumms.PaydPenySum) > Decimal.Zero)
                                        {
                                            calcPenySum = lastFactPayment.InputSumms.PenySumm - lastFactPayment.InputSumms.PaydPenySum;
                                        }
                                    }

                                }

                                DebitBaseSumSt = calcBaseSum;
                                DebitPercentSumSt = calcPercentSum;
                                DebitPenySumSt = calcPenySum;
                                DebitAdditionalServicesSumSt = calcAdServicesSum;

                                startTimeMethod = DateTime.Now;
                                // This call always runs for these states and feeds the
                                // current-to-payment fields and the close sum, whatever the
                                // earlier branch did to the debit fields.
                                CalculateDebit(DateTime.Now.Date, tran, out calcBaseSum, out calcPercentSum, out calcPenySum, out calcAdServicesSum, out closeSum);
                                if (needTimeLog)
                                    timeLog += "CalculateDebit2: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;


                                TotalCloseSumSt = closeSum;

                                CurrentToPaymentBaseSumSt = calcBaseSum;
                                CurrentToPaymentPercentSumSt = calcPercentSum;
                                CurrentToPaymentPenySumSt = calcPenySum;
                                CurrentToPaymentAdditionalServicesSumSt = calcAdServicesSum;

                            }

                            break;
                        }
                  

                }

                startTimeMethod = DateTime.Now;
                // Payment sums are negated so that expenses are stored as positive values.
                AutoExpensesSt =
                    Convert.ToDecimal(DRADELIN.Base.Money.MoneyExtensions.PaymentsSum(moneyInfo.AutoExpenses)) * -1;
                if (needTimeLog)
                    timeLog += "AutoExpensesSt: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;

                startTimeMethod = DateTime.Now;
                OtherExpensesSt =
                    Convert.ToDecimal(DRADELIN.Base.Money.MoneyExtensions.PaymentsSum(moneyInfo.OtherExpenses)) * -1;
                if (needTimeLog)
                    timeLog += "OtherExpensesSt: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;


                // Max throws on an empty sequence, so a contract without client payments gets
                // MinSystemDate instead.
                if (moneyInfo.ClientPayments.Count > 0)
                {
                    startTimeMethod = DateTime.Now;
                    LastPaymentDateTime = moneyInfo.ClientPayments.Max(x => x.AccountingDate);
                    if (needTimeLog)
                        timeLog += "LastPaymentDateTime: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;
                }
                else
                {
                    LastPaymentDateTime = DateTime2.MinSystemDate;
                }
                

                startTimeMethod = DateTime.Now;
                // For contracts in realisation, expired, or PKU in custody, the in-salon sum
                // starts from the base balance.
                if (State == DRADELIN.Base.Dogovors.DogovorState.Realisation
                    || State == DRADELIN.Base.Dogovors.DogovorState.Expired
                    || (State == DRADELIN.Base.Dogovors.DogovorState.Custody && Family == DRADELIN.Base.Dogovors.DogovorFamily.PKU)
                )
                {
                    InSalonSumSt = BalanceBaseSumSt;
                    // When the setting is "1" (and not for PKU), auto expenses are added to the
                    // in-salon sum. A MinSystemDate cut-off means all auto expenses count;
                    // otherwise only those on or after the configured date.
                    if (Config.SalonInSummPlusPays == "1" && Family != DRADELIN.Base.Dogovors.DogovorFamily.PKU)
                    {
                        List<DRADELIN.Base.Payments.PayTask> autoExp = moneyInfo.AutoExpenses.ToList();

                        decimal salonSum;

                        if (Config.SalonInSummPlusPaysDate == DateTime2.MinSystemDate)
                        {
                            salonSum = Decimal.MinusOne * Convert.ToDecimal(DRADELIN.Base.Money.MoneyExtensions.PaymentsSum(autoExp));
                        }
                        else
                        {
                            salonSum = Decimal.MinusOne * Convert.ToDecimal(DRADELIN.Base.Money.MoneyExtensions.PaymentsSum(autoExp.Where( x => x.AccountingDate >= Config.SalonInSummPlusPaysDate)));
                        }

                        // The part of auto expenses not counted toward the salon is moved to other
                        // expenses. Example: AutoExpensesSt 1000 and salonSum 600 give exSum 400,
                        // so AutoExpensesSt becomes 600, OtherExpensesSt grows by 400 and
                        // InSalonSumSt grows by 600.
                        decimal exSum = AutoExpensesSt - salonSum;
                        AutoExpensesSt = salonSum;
                        OtherExpensesSt += exSum;
                        InSalonSumSt += salonSum;
                    }


                    if (State == DRADELIN.Base.Dogovors.DogovorState.Expired)
                    {
                        // Runs after the salon adjustment, so it receives the possibly reduced
                        // AutoExpensesSt.
                        CalculateRealisationTotalParams(this.AutoExpensesSt);
                    }
                    
                }
                if (needTimeLog)
                    timeLog += "InSalonSumSt and other: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;

                //величину задолженности считать после определения дней просрочки
             
                startTimeMethod = DateTime.Now;
                // Must follow the debit figures above, since the totals below combine unpaid
                // calculations with them. The unpaid calculations sum is negated into the stored
                // debit figure.
                CurrentCalculationsDebitSumSt = Convert.ToDecimal(moneyInfo.NotPaydCalculationsSumTotal*-1);

                // Debit total is stored as the negated sum of its four parts, while the
                // current-to-payment totals on the next lines are plain sums.
                DebitTotalSumSt = Decimal.MinusOne * (DebitBaseSumSt + DebitPercentSumSt + DebitPenySumSt + DebitAdditionalServicesSumSt);

                CurrentToPaymentTotalSumSt = CurrentToPaymentBaseSumSt + CurrentToPaymentPercentSumSt + CurrentToPaymentPenySumSt + CurrentToPaymentAdditionalServicesSumSt;

                CurrentToPaymentBaseAndPercentSumSt = CurrentToPaymentBaseSumSt + CurrentToPaymentPercentSumSt;

                // The operation balance is the calculation debit plus the debit total. The total
                // balance adds the calculation debit and the negated penalty and
                // additional-services debits, but not the base and percent debits.
                OperationBalanceSumSt = CurrentCalculationsDebitSumSt +
                                   DebitTotalSumSt;
                TotalBalanceSumSt += CurrentCalculationsDebitSumSt + Decimal.MinusOne * (DebitPenySumSt + DebitAdditionalServicesSumSt);
                if (needTimeLog)
                    timeLog += "TotalBalanceSumSt: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;


                startTimeMethod = DateTime.Now;
                DepositSummSt = moneyInfo.DepositSumm;
                DepositBalanceSt = moneyInfo.DepositBalance;
                DepositStateSt = moneyInfo.DepositState;
                if (needTimeLog)
                    timeLog += "DepositStateSt: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;

                // A reserve on the base balance is set only for overdue states past their payment
                // date, with a coefficient stepping up by days overdue. Example: DaysToPaymentSt =
                // -40 gives 40 days, which falls under 90, so k = 0.27; a base balance of 1000
                // reserves 270.00. From 370 days on the whole base balance is reserved.
                if (DaysToPaymentSt < 0) 
                {
                    if (State == DRADELIN.Base.Dogovors.DogovorState.OverdueCustody 
                        || State == DRADELIN.Base.Dogovors.DogovorState.OverdueExpired 
                        || State == DRADELIN.Base.Dogovors.DogovorState.OverdueProlonged)
                    {
                        decimal k = 0;
                        long daysInOverdue = DaysToPaymentSt * -1;
                        if (daysInOverdue < 35)
                        {
                            k = 0.03M;
                        }
                        else if (daysInOverdue < 90)
                        {
                            k = 0.27M;
                        }
                        else if (daysInOverdue < 180)
                        {
                            k = 0.515M;
                        }
                        else if (daysInOverdue < 370)
                        {
                            k = 0.82M;
                        }
                        else
                        {
                            k = 1;
                        }

                        BaseSumReserved = Math.Round(k * BalanceBaseSumSt, 2);
                    }
                }


                startTimeMethod = DateTime.Now;
                // Recalculates profit fields after all balance sums are in place; TotalProfitSt is
                // compared with its earlier value afterwards.
                CalculateProfitBalance(tran);
                if (needTimeLog)
                    timeLog += "CalculateProfitBalance: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;
                
                //получить общую доходность для созданных внутренних сделок
                if (this.Family == DRADELIN.Base.Dogovors.DogovorFamily.PKU)
                {
                    // PKU contracts take their total profit from the sale profit, overriding the
                    // result of CalculateProfitBalance.
                    this.TotalProfitSt = SaleProfitSt;
                }

                // For this exact registration key and filial pair the total profit is replaced by
                // the partner-deal profit.
                if (DRADELIN.Base.Config.RegKey == "00000000-0000-0000-0000-000000000000" && FilialId == 78)
                {
                    TotalProfitSt = DealProfitForPartnerDealSt;
                }

                // The linked request is touched only when total profit differs from the value held
                // before this recalculation; forceUpdateRequestInfo is passed as false.
                if (existTotalProfit != this.TotalProfitSt)
                {
                    string timeLogStr = "";
                    RecalcRequestInfo(ContractSum, this.TotalProfitSt, tran, false, needTimeLog, out timeLogStr);

                    if (needTimeLog)
                        timeLog += timeLogStr;
                }
                


                startTimeMethod = DateTime.Now;
                // Runs before Update, so the synchronised debit values belong to the same save.
                this.SyncDebitSumWithAccountDeloObject(tran);
                if (needTimeLog)
                    timeLog += "SyncDebitSumWithAccountDeloObject: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;

                // For the same key and filial pair, lost income is the incoming profit minus the
                // client, transit and partner commissions of the partner deal.
                if (DRADELIN.Base.Config.RegKey == "00000000-0000-0000-0000-000000000000" && FilialId == 78)
                    LostIncomeSt = ProfitInSt - (ClientComissionSumForPartnerDealSt +
                                                 TransitComissionForPartnerDealSt + PartnerComissionSumForPartnerDealSt);

                startTimeMethod = DateTime.Now;
                // All recalculated fields are written in one Update; a failed update throws, so
                // the client recalculation and the returned log are reached only after a
                // successful save.
                if (this.Update(tran))
                {
                    if (needTimeLog)
                        timeLog += "Update: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;
                    
                    // The client is recalculated only when the contract has a positive client id
                    // and the caller asked for it; a missing client throws and aborts the run.
                    if (ClientId > 0 & recalcClientBalance)
                    {
                        startTimeMethod = DateTime.Now;
                        var client = new DRADELIN.Base.Clients.ClientItemsFactory().GetById(this.ClientId, tran);
                        if (needTimeLog)
                            timeLog += "GetClient: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;
                        if (client == null)
                            throw new Exception("клиент с кодом " + ClientId + " не найден");
                        startTimeMethod = DateTime.Now;
                        string clientTimeLog = client.RecalcClientValues(tran, needTimeLog);
                        if (needTimeLog)
                        {
                            timeLog += clientTimeLog;
                            timeLog += "RecalcClientValues: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;
                        }

                        // The Client reference is dropped after the client's values were
                        // recalculated.
                        this.Client = null;
                    }
                    
                }
                else
                {
                    throw new Exception("ошибка обновления баланса договора");
                }
                // Holds the accumulated timing lines, including those returned by the client and
                // request recalculations.
                return timeLog;
            }


            /// <summary>
            /// Copies deal sum, profit, contract number and creation date onto the request linked
            /// to this contract and records a state log entry for it. Nothing happens when no
            /// request is linked, or when its profit already equals dealProfit and
            /// forceUpdateRequestInfo is false. A failed request update throws.
            /// </summary>
            public void RecalcRequestInfo(long dealSum, decimal dealProfit, IDbTransaction tran, bool forceUpdateRequestInfo, bool needTimeLog, out string timeLog)
            {
                timeLog = "";
                DateTime startTimeMethod = DateTime.Now;
                var request = new DRADELIN.Base.Requests.RequestItemsFactory().GetLinkedRequest(this.ID, tran);
                if (needTimeLog)
                    timeLog += "GetLinkedRequest: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;

                // Both operands of | are evaluated; either a profit change or the force flag is
                // enough to update.
                if (request != null && (request.DealProfit != dealProfit | forceUpdateRequestInfo))
                {
                    request.DealProfit = dealProfit;
                    request.DealSum = dealSum;
                    request.ContractStringNumber = this.StringNumber;
                    // Only the date part of the contract creation date is stored as the deal date.
                    request.DealDate = this.CreationDate.Date;

                    startTimeMethod = DateTime.Now;
                    // Upload flags are raised only when the corresponding integration module
                    // setting is exactly "1"; they are never cleared here.
                    if (DRADELIN.Base.Integration.Config.Modules_Roistat_Enabled == "1" || DRADELIN.Base.Integration.Config.Modules_SmartAnalytics_Enabled == "1")
                        request.NeedUploadedToExternalSystem = true;

                    if (DRADELIN.Base.Integration.Config.Modules_YandexMetric_Enabled == "1")
                        request.NeedUploadedToExternalSystem2 = true;

                    // The request is saved before the state log entry, so the log is written only
                    // for a stored update.
                    if (!request.DBItem.Update(tran))
                    {
                        throw new Exception("ошибка обновления связанной заявки");
                    }

                    if (needTimeLog)
                        timeLog += "request.Update: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;
                    startTimeMethod = DateTime.Now;
                    // The logged sum and profit are read back from the request just updated and
                    // converted to double for the log entry.
                    new DRADELIN.Base.Requests.RequestStateLog.StateLogItemsFactory().AddStateLogItem(request.LastManagerId, "", request.ItemID, request.WorkingState,
                        request.CreationDate, this.ItemID, this.StringNumber, Convert.ToDouble(request.DealSum), Convert.ToDouble(request.DealProfit), tran);
                    if (needTimeLog)
                        timeLog += "AddStateLogItem: " + (DateTime.Now - startTimeMethod).TotalSeconds + Environment.NewLine;

                }
            }
        }


    }
}
