/*
 * Adds to DogovorInfo the extension of a contract into a new copied record and the calculation of
 * the amount owed on a contract. GetPaymentSumm is the entry point for the amount due. It counts
 * used days through CountUsedDays and takes the percent, preferential-period and step-penalty
 * parts from GetPercentSumm. It then adds overdue surcharges, parking and prolongation fees,
 * subtracts action discounts and rounds each part. NeedCalcPeny gates the penalty and
 * preferential-period charges, so overdue days that fall only on holidays can be skipped when a
 * setting is on. When a payment graph exists, CountUsedDays and GetPercentSumm read the graph
 * instead of the tariff, and GetPaymentSumm then returns zero with closedType ZeroPay.
 * CreateNewDogWithProlongation calls GetPaymentSumm on the new copy inside the caller's
 * transaction.
 */
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml;
using DRADELIN.Base;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Operations;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Utils;
using DRADELIN.Common;
using DRADELIN.Common.Tarifs;
using DRADELIN.Validator;
using static RennoLio.Dogovor;

namespace RennoLio
{
    public partial class Dogovor
    {
        public partial class DogovorInfo : BaseDogovor
        {
            #region НЕ ИСПОЛЬЗУЯ 8.1

            /// <summary>
            /// создает копию текущего договора для продления, и возвращает его ID
            /// </summary>
            public long CreateNewDogWithProlongation(DateTime dateBegin, long userId, IDbTransaction tran, out string error)
            {
                // The result is -1 with a message in error on every failure path, and the new item
                // ID on success; callers must check for -1, not only for an empty error.
                error = "";
                var newDogID = -1L;
                // Only Opened, Isk and Overdue contracts may be extended; any other state skips
                // all work and returns -1 with the status message from the final else.
                if (State == DogovorState.Opened
                    || State == DogovorState.Isk
                    || State == DogovorState.Overdue)
                {
                    // Counts as a registry contract only when an attorney letter exists and
                    // carries a non-empty registry number; this flag is passed on to the number
                    // generator.
                    var isFedResDog = this.AttorneyLetter != null && !string.IsNullOrEmpty(this.AttorneyLetter.RegistryNumber);
                    // The index and number are produced before the try block, so an exception
                    // thrown while generating them reaches the caller instead of being turned into
                    // an error message.
                    var nextDogIndex = new DogovorNumbersGenerator(new ContractItemsFactory()).GetNextDogovorIndex(FilialId, CompanyId, Family, ContractTypeName);
                    // The number is generated for today's date, not for dateBegin, so the number's
                    // date and the creation date written later can differ.
                    var dogNumber = GetNextDogovorNumber(this.FilialId, this.CompanyId, System.DateTime.Now.Date, this.Family, DBItem.Description, CollateralField1, this.Client?.IsCitizenshipRF ?? false, isFedResDog, DBItem.ID, tran);
                    // An empty number stops the extension only for the listed contract types when
                    // their registry setting is "1"; in every other case the copy goes ahead with
                    // an empty StringNumber.
                    if (string.IsNullOrEmpty(dogNumber))
                    {
                        // Because && binds tighter than ||, this reads as (bilet or bilet_pts with
                        // the Bilet setting on) or (bilet2 or bilet2_pts with the Bilet2 setting
                        // on).
                        if ((DBItem.Description == "bilet" || DBItem.Description == "bilet_pts")
                            && Config.Bilet.UseBSOReestr == "1" || (DBItem.Description == "bilet2" || DBItem.Description == "bilet2_pts")
                            && Config.Bilet2.UseBSOReestr == "1")
                        {
                            error = "Закончились чистые БСО, продление договора невозможно. Воспользуйтесь реестром БСО для регистрации новых бланков.";
                            return -1L;
                        }
                    }

                    // All writes below go through tran; the catch only sets the error and does not
                    // delete a copy already created, so undoing partial writes is left to the
                    // caller's transaction.
                    try
                    {
                        // копируем договор
                        var copyItem = DBItem.Copy(0, tran);
                        //  выбираем нашу новую копию
                        copyItem.Select(LoadingType.Full, tran);
                        // A positive ID is the sign that the copy was stored; otherwise nothing
                        // else is written and the copy-error message is returned.
                        if (copyItem.ID > 0)
                        {
                            newDogID = copyItem.ID;

                            //назначаем новый код, номер и дату договора
                            copyItem.Description = DBItem.Description;
                            // The contract date is today's date, while the creation date is set to
                            // dateBegin after the save.
                            copyItem.Properties[DogovorFields.DATE].ObjectValue = System.DateTime.Now.Date;

                            // Stores the current time including the time of day, unlike the
                            // date-only values set around it.
                            copyItem.AliasProperties["LastChangeTimeBeforeActualizationContract"].ObjectValue = DateTime.Now;

                            // Uses the index computed before the copy, so the copy does not reuse
                            // the source contract's index.
                            copyItem.Properties[DogovorFields.INDEX].ObjectValue = nextDogIndex;
                            copyItem.Properties[(long)WellKnownContractTableFields.StringNumber].StringValue = dogNumber;

                            // Marks the copy as an extension by storing the Extended state value,
                            // cast to long, in the DogovorType field.
                            copyItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)DogovorState.Extended;

                            //назначаем свойство родителя
                            copyItem.Properties[111].ObjectValue = DBItem.ID;

                            //назначаем свойство перечня родительских договоров
                            var parentContractIds = new List<long>
                                                                          {
                                                                              ID
                                                                          };
                            // The current contract comes first, then the ancestors it already
                            // lists; for example, extending contract 30 whose ParentContractsIds
                            // holds 20 and 10 stores "30,20,10".
                            if (ParentContractId > 0)
                            {
                                parentContractIds.AddRange(ParentContractsIds);
                            }

                            // The list is stored as one comma-separated string in the alias
                            // property.
                            copyItem.AliasProperties["ParentContractsIds"].ObjectValue = String.Join(",", parentContractIds);

                            // The caller's userId goes into two property slots and the third slot
                            // is cleared on the copy.
                            copyItem.Properties[76].ObjectValue = userId;
                            copyItem.Properties[49].ObjectValue = userId;
                            copyItem.Properties[84].ObjectValue = "";

                            //Сохраняем новый договор
                            var newDog = new DogovorInfo(copyItem);
                            // Only when both one-day-reduction flags are set is the percent
                            // recomputed on the new contract and written to the paymentSumm alias
                            // of copyItem before the save below.
                            if (newDog.MinusOneDayToCalcPercent && newDog.MinusOneDayToCalcPercentOnlyForOpen)
                            {
                                //если открытый договор и расчет 1 вычитается, то пересчитаем сумму с учетом этого вычитания
                                double percentSumm = 0;
                                // The other out values of GetPaymentSumm are required by its
                                // signature but only percentSumm is used here.
                                int usedDays_dummy;
                                double legalPeriodSumm_dummy, penySumm_dummy, actionsDiscountSumm_dummy, additionalServiceSumm_dummy;
                                var closedType = ClosedPayTypes.MinPay;
                                // Runs as a closing calculation (isProlongation false) at the new
                                // contract's ClosedDate, within the same transaction.
                                newDog.GetPaymentSumm(false, out usedDays_dummy, out percentSumm, out legalPeriodSumm_dummy, out penySumm_dummy, out actionsDiscountSumm_dummy, out additionalServiceSumm_dummy, out closedType, newDog.ClosedDate, false, tran);
                                copyItem.AliasProperties["paymentSumm"].ObjectValue = percentSumm;
                            }
                            // A failed save removes the copy through Delete and then Erase and
                            // reports -1, so no half-saved extension is left behind by this path.
                            if (newDog.Update(tran))
                            {
                                var endPayment = newDog.EndPaymentsSumm;
                                // Links the source contract's main collateral to the new contract
                                // as incoming; the null-conditional skips this when there is none.
                                GetMainCollateral(tran)?.LinkToContractAsIn(newDog, tran);

                                // The creation date is set by direct SQL after Update, on the same
                                // connection and transaction; tran must really be a SqlTransaction
                                // over a SqlConnection, otherwise the casts throw and the catch
                                // returns -1.
                                var updateCreationDate = new SqlCommand("update items_16 set creationdate = @creationdate where id = @id", (SqlConnection)tran.Connection) { Transaction = (SqlTransaction)tran };
                                updateCreationDate.Parameters.AddWithValue("@creationdate", dateBegin);
                                updateCreationDate.Parameters.AddWithValue("@id", copyItem.ID);
                                updateCreationDate.ExecuteNonQuery();
                            }
                            else
                            {
                                // Delete runs before Erase, both inside tran.
                                copyItem.Delete(tran);
                                copyItem.Erase(tran);
                                newDogID = -1L;
                                error = "Ошибка сохранения нового договора.";
                            }
                        }
                        else
                        {
                            error = "Ошибка создания копии договора.";
                        }
                    }
                    catch (Exception ex)
                    {
                        newDogID = -1L;
                        error = ex.Message;
                    }
                }
                else
                {
                    // Reached for any state other than the three accepted above.
                    error = "В текущем статусе договор не может быть продлен.";
                }
                return newDogID;
            }

            #endregion НЕ ИСПОЛЬЗУЯ 8.1

            #region АВАНС

            /// <summary>
            /// True only for a contract in Avance state that has at least one advance period
            /// covering today inclusively at both ends; a period ending today still counts.
            /// </summary>
            public bool IsAvanse
            {
                get
                {
                    bool result = false;
                    if (State == DogovorState.Avance)
                    {
                        // Stops at the first covering period; the order of PList does not change
                        // the result.
                        foreach (ProlongationInfo aPlong in Avanses.PList)
                        {
                            if (aPlong.ProngationDate <= DateTime.Now.Date)
                            {
                                if (aPlong.ProlongationToDate >= DateTime.Now.Date)
                                {
                                    result = true;
                                    break;
                                }
                            }
                        }
                    }
                    return result;
                }
            }

            #endregion АВАНС

            #region ДОГОВОР

            #region ОСНОВНЫЕ СВОЙСТВА

            /// <summary>
            /// Unknown codes, including null, map to DogovorFamily.None.
            /// </summary>
            public override DogovorFamily Family
            {
                // The switch on FamilyCode is case-sensitive, so "Zalog" or "zalog " also falls
                // through to None.
                get
                {
                    DogovorFamily aResult = DogovorFamily.None;
                    switch (FamilyCode)
                    {
                        case "plainLeasing":
                            aResult = DogovorFamily.PlainLeasing;
                            break;

                        case "zalog":
                            aResult = DogovorFamily.Loan;
                            break;

                        case "komissia":
                            aResult = DogovorFamily.Commission;
                            break;

                        case "buyauto":
                            aResult = DogovorFamily.Purchase;
                            break;

                        case "prokat":
                            aResult = DogovorFamily.Lease;
                            break;

                        case "sale":
                            aResult = DogovorFamily.Sale;
                            break;

                        case "inst":
                            aResult = DogovorFamily.Installment;
                            break;
                    }

                    return aResult;
                }
            }

            #endregion ОСНОВНЫЕ СВОЙСТВА

            #region ПРОЛОНГАЦИИ

            /// <summary>
            /// Parses property 112 into Comments once and caches it in _dogComments; later changes
            /// to the property itself are not seen until a new instance is made.
            /// </summary>
            public Comments DogComments
            {
                get
                {
                    if (_dogComments == null)
                    {
                        var str = _item.Properties[112].StringValue;
                        _dogComments = new Comments(str);
                    }
                    return _dogComments;
                }
            }

            /// <summary>
            /// Writes the cached comments back as XML into property 112 and saves the item without
            /// a transaction; returns the result of _item.Update.
            /// </summary>
            public bool UpdateComments()
            {
                var str = DogComments.Xml;
                _item.Properties[112].ObjectValue = str;
                return _item.Update();
            }

            /// <summary>
            /// Сумма продления, закрытого указанной датой
            /// </summary>
            public double GetProlongationSumm(DateTime prolongationClosedDate, out double percentSumm, out double legalPeriodPercentSumm, out double penySumm, out double discountSumm, out double actionsDiscountSumm, out double additionalServiceSumm)
            {
                // Adds penalty, percent, preferential-period percent and services for the
                // prolongation closed on the given date and subtracts action and plain discounts,
                // flooring at zero before rounding.
                double result = 0.0;
                percentSumm = 0.0;
                legalPeriodPercentSumm = 0.0;
                penySumm = 0.0;
                discountSumm = 0.0;
                additionalServiceSumm = 0.0;
                actionsDiscountSumm = 0.0;

                // percentSumm falls back to the remaining balance when no prolongation matches,
                // but the returned total then stays 0.
                percentSumm = this.EndPaymentsSumm;
                var prolongation = ProlongationsInfo.GetProlongationByClosedDate(prolongationClosedDate);
                if (prolongation != null)
                {
                    // A stored penalty of 0 is treated as not stored and is recomputed from
                    // ProlongationsInfo for that date; a negative result is then clamped to 0.
                    if (prolongation.PenySumm == 0)
                        penySumm = ProlongationsInfo.GetPenySumm(prolongationClosedDate);
                    else
                        penySumm = prolongation.PenySumm;

                    if (penySumm < 0)
                        penySumm = 0;

                    // The discount uses the same fallback to a recomputed value but, unlike the
                    // penalty, is not clamped.
                    if (prolongation.DiscountSumm == 0)
                        discountSumm = ProlongationsInfo.GetDiscountSumm(prolongationClosedDate);
                    else
                        discountSumm = prolongation.DiscountSumm;

                    percentSumm = prolongation.OriginalSumm;
                    legalPeriodPercentSumm = prolongation.LegalPeriodPercentSumm;
                    additionalServiceSumm = prolongation.AdditionalServiceSumm;
                    actionsDiscountSumm = prolongation.ActionsDiscountSumm;

                    // Example: penalty 100, percent 1000, preferential 0, services 50, action
                    // discount 200, discount 0 gives 950; if the discounts exceed the charges the
                    // total becomes 0.
                    result += penySumm;
                    result += percentSumm;
                    result += legalPeriodPercentSumm;
                    result += additionalServiceSumm;
                    result -= actionsDiscountSumm;
                    result -= discountSumm;
                }

                if (result < 0)
                    result = 0;

                result = DRADELIN.Common.Utils.GetRoundedSum(result);
                return result;
            }

            #endregion ПРОЛОНГАЦИИ

            #region КАЛЬКУЛЯЦИЯ

            /// <summary>
            /// Считаем кол-во используемых дней
            /// </summary>
            public int CountUsedDays(PaymentGraphInfo graph, DateTime? factPaymentDate = null)
            {
                // toDate is taken from factPaymentDate first, then FactClosedDate, then today.
                int result = 0;
                DateTime toDate = DateTime2.MinSystemDate;
                DateTime fromDate = DateTime2.MinSystemDate;
                if (factPaymentDate.HasValue)
                    toDate = factPaymentDate.Value; // это прокалькулированная дата
                else if (FactClosedDate != DateTime2.MinSystemDate)
                    toDate = FactClosedDate;
                else
                    toDate = DateTime.Now.Date; // это просто текущая дата (напр. для открытия договора, так как FactClosedDate будет пустой)

                // A factPaymentDate equal to MinSystemDate would otherwise be used as is, so it is
                // replaced by today as well.
                if (toDate == DateTime2.MinSystemDate)
                    toDate = DateTime.Now.Date;

                // Without a graph, days run from the start of the prolongation that covers toDate,
                // or from the creation date when none does.
                if (graph == null)
                {
                    var prolongation = ProlongationsInfo.GetProlongationByDate(toDate);
                    if (prolongation == null)
                        fromDate = this.CreationDate.Date;
                    else
                        fromDate = prolongation.ProngationDate;

                    if (toDate > fromDate)
                    {
                        // The inclusive count is then reduced by settings; example: created on day
                        // 1, toDate day 10, no prolongation, UseStrongZaymPeriod not "1",
                        // ProlongationType "0" gives 10, then 9, and 8 if OneDayPlusToPaymentDate
                        // is set.
                        result = (int)(toDate.Date - fromDate.Date).TotalDays + 1;
                        if (UseStrongZaymPeriod != "1")
                        {
                            if (ProlongationType == "0")
                            {
                                // With ProlongationType "0" the day is removed only when no
                                // prolongation covers toDate, so inside a prolongation its first
                                // day is counted as a full day.
                                if (ProlongationsInfo.GetProlongationByDate(toDate) == null)
                                    --result;
                                // при продлении первый день продления как term + 1
                            }
                            else
                                --result;
                        }
                        if (OneDayPlusToPaymentDate)
                            --result;
                    }
                    else if (toDate == fromDate)
                    {
                        // A same-day toDate always gives 1, whatever the settings, and an earlier
                        // toDate gives 0.
                        result = 1;
                    }
                    else
                    {
                        result = 0;
                    }

                }
                else
                {
                    // With a graph, counting starts the day after the last closed payment, or at
                    // the graph's opened date, and the day count is left to DateTools.
                    if (graph.LastClosedPayment != null)
                        fromDate = graph.LastClosedPayment.PaymentDate.AddDays(1);
                    else
                        fromDate = graph.GraphSettings.OpenedDate;

                    result = DateTools.GetCountDaysBeetwenDates(fromDate, toDate);
                }
                return result;
            }

            /// <summary>
            /// Расчетная сумма процентов
            /// </summary>
            /// <returns>Расчетная сумма процентов</returns>
            public double GetPercentSumm(out ClosedPayTypes closedType, out double legalPeriodPercentSumm, out double penySum, bool isProlongation, bool useAlwaysFactCountDaysForPersent, DateTime? factPaymentDate = null)
            {
                // Defaults stand for any path that does not set them; the graph path below
                // overwrites closedType itself.
                closedType = ClosedPayTypes.PeriodPay;
                legalPeriodPercentSumm = 0;
                penySum = 0;

                // usedDays is adjusted further below, but overDays is derived from this unadjusted
                // value.
                int usedDays = this.CountUsedDays(CurrentPaymentGraph, factPaymentDate);
                double result = 0.0;

                if (CurrentPaymentGraph == null)
                {
                    //если нет графика в новом формате
                    result = this.EndPaymentsSumm; //остаток по займу.
                    // Days beyond the tariff term, never negative; example: 25 used days on a
                    // 10-period tariff gives 15.
                    int overDays = usedDays - Tarif.CountPeriods;
                    if (overDays < 0)
                        overDays = 0;

                    #region ПРОЦЕНТЫ

                    // Outside day-percent mode the result stays the balance unless the overdue
                    // multiplier branch below applies.
                    if (UseDayPercent == "1" && Tarif.DayPercent > 0)
                    {
                        if (usedDays > 0)
                        {
                            if (FirstDayWithotPercent) //уменьшение не нужно, так как в CountUsedDays()
                            {
                                // A nullable compared with a date is false when factPaymentDate is
                                // null, so the zeroing needs an explicit payment date equal to the
                                // creation date on an original, non-prolongation contract.
                                if ((factPaymentDate == this.CreationDate.Date) && isProlongation == false && this.ParentContractId <= 0)
                                    usedDays = 0;
                            }

                            if (MinusOneDayToCalcPercent)
                            {
                                //считаем проценты на день меньше, если не выводится что-либо, запрещающее эту операцию
                                if (MinusOneDayToCalcPercentOnlyForOpen)
                                {
                                    // With OnlyForOpen set, the day is removed only for an
                                    // original contract with no prolongations; otherwise it is
                                    // removed for every contract.
                                    if (ParentContractId <= 0 && (ProlongationsInfo == null || ProlongationsInfo.PList.Count <= 0))
                                    {
                                        //если исходный договор
                                        usedDays -= 1;
                                    }
                                }
                                else
                                {
                                    usedDays -= 1;
                                }
                            }

                            if (usedDays < 0)
                                usedDays = 0;

                            // Number of days charged at the base daily rate; the branches below
                            // choose between used days and the tariff term.
                            int usedDaysWithOutLegalPeriod = 0;

                            // When overdue and AppendPayWithOverdueCloused is "1", all used days
                            // are charged, except in a prolongation whose after-type is not "2",
                            // "3" or "4", which is charged the tariff term.
                            if (overDays > 0)
                            {
                                if (AppendPayWithOverdueCloused == "1")
                                {
                                    if (!isProlongation || (isProlongation && (NewDogProlongationStartedDateType_After == "2"
                                                                            || NewDogProlongationStartedDateType_After == "3"
                                                                            || NewDogProlongationStartedDateType_After == "4")))
                                        usedDaysWithOutLegalPeriod = usedDays;
                                    else
                                        usedDaysWithOutLegalPeriod = Tarif.CountPeriods;
                                }
                                else
                                {
                                    // This test is narrower than the one above: it needs
                                    // ParentContractId exactly 0 and a non-null, empty
                                    // prolongation list before charging one day less than the
                                    // term.
                                    if (MinusOneDayToCalcPercent &&
                                        MinusOneDayToCalcPercentOnlyForOpen &&
                                        ParentContractId == 0 &&
                                        ProlongationsInfo != null &&
                                        ProlongationsInfo.PList.Count == 0)
                                    {
                                        //если с 1 днем и просрочка, то считаем LP нужное незначительно меньше.
                                        usedDaysWithOutLegalPeriod = Tarif.CountPeriods - 1;
                                    }
                                    else
                                        usedDaysWithOutLegalPeriod = Tarif.CountPeriods;
                                }
                            }
                            else
                            {
                                // Before any prolongation the whole term can be charged even when
                                // fewer days were used; example: 3 used days on a 10-period tariff
                                // charges 10 days.
                                if (FirstProlongOrCloseWithContractCountDay && ProlongationsInfo.PList.Count == 0)
                                    usedDaysWithOutLegalPeriod = Tarif.CountPeriods;
                                // если первое продление или закрытие договора - то рассчитываем процент по условиям +FirstProlongationOrCloseWithContractCountDay
                                if (usedDaysWithOutLegalPeriod <= 0)
                                {
                                    // если не установлена настройка для просрочки расчитываем суммы согласно настройке расчет при продлении или закрытии
                                    // ("Считать при продлении / закрытии как договор:")
                                    // для настроек не просрочки и платежа указанного числа дней - расчет основной суммы согласно кол-ву использованных дней
                                    if (isProlongation &&
                                            (NewDogProlongationStartedDateType == "0" |
                                                NewDogProlongationStartedDateType == "1")
                                            )
                                    {
                                        // Первый день послезакрытия как целый.
                                        usedDaysWithOutLegalPeriod = Tarif.CountPeriods;
                                    }
                                    else
                                    {
                                        // Reached when no rule above set a day count: a
                                        // prolongation with started-date type "0" or "1" is
                                        // charged the full term, anything else only the days used.
                                        usedDaysWithOutLegalPeriod = usedDays;
                                        // БД:Расчет основной суммы согласно кол-ву использованных дней НЕ для просрочки 
                                    }
                                }
                            }

                            // This flag overrides every choice above with the adjusted used days.
                            if (useAlwaysFactCountDaysForPersent)
                            {
                                usedDaysWithOutLegalPeriod = usedDays;
                            }

                            double percentSumm = 0.0;
                            if (CustomPercent == null)
                            {
                                // Example: 9 days at a daily pay of 33.333 gives 299.997, rounded
                                // to 300.00; the custom percent instead gets the contract sum and
                                // the day count with its flag false.
                                percentSumm = Math.Round(usedDaysWithOutLegalPeriod * Tarif.NotRoundFloatDogovorDaylyPay, 2);
                            }
                            else
                            {
                                percentSumm = CustomPercent.CalcSum(this.ContractSum, Convert.ToInt32(usedDaysWithOutLegalPeriod), false);
                            }

                            // Example with balance 5000 and MinPay 300: percent 200 gives 300 as
                            // MinPay, 800 gives 800 as DaylyPay, and 6000 gives 6000 with
                            // closedType left as PeriodPay.
                            if (percentSumm < result)
                            {
                                if (percentSumm > this.MinPay)
                                {
                                    result = percentSumm;
                                    closedType = ClosedPayTypes.DaylyPay;
                                }
                                else
                                {
                                    result = this.MinPay;
                                    closedType = ClosedPayTypes.MinPay;
                                }
                            }
                            else
                            {
                                result = percentSumm;
                            }

                        }
                        else
                        {
                            // Reached when CountUsedDays returned zero or less; the unused-period
                            // setting decides between a zero payment and MinPay.
                            if (Config.EnableUnusedPeriod == "1")
                            {
                                result = 0.0;
                                closedType = ClosedPayTypes.ZeroPay;
                            }
                            else
                            {
                                result = this.MinPay;
                                closedType = ClosedPayTypes.MinPay;
                            }
                        }
                    }
                    else if (overDays > 0 && AppendPayWithOverdueCloused == "1" && !isProlongation)
                    {
                        // Here result is the balance, which gets multiplied by 1 + whole terms
                        // used. Example: 25 days on a 10-day term gives usedTerms 2, so the balance is
                        // tripled.
                        if (NeedCalcPeny(factPaymentDate, overDays))
                        {
                            if (Tarif.CountPeriods > 0)
                            {
                                // The division is truncated, so 9 days on a 10-period tariff gives
                                // 0 terms and leaves the balance unchanged.
                                int usedTerms = Convert.ToInt32(Math.Truncate((double)usedDays / (double)Tarif.CountPeriods));
                                result = result + result * usedTerms;
                            }
                        }
                    }

                    #endregion ПРОЦЕНТЫ

                    #region ЛЬГОТНЫЙ ПЕРИОД

                    // The preferential-period charge starts only once overDays reaches
                    // PreferentialPeriodBeginDayNumber; with a begin value of 3, two overdue days
                    // add nothing.
                    if (overDays > 0 && AutoCalcPercentInPreferentialPeriod == "1" && overDays >= PreferentialPeriodBeginDayNumber)
                    {
                        //начисляя проценты в ЛЬ
                        if (AutoCalcPercentInPreferentialPeriodOnlyClose == false || (isProlongation == false && AutoCalcPercentInPreferentialPeriodOnlyClose == true))
                        {
                            if (NeedCalcPeny(factPaymentDate, overDays))
                            {
                                int usedDaysLegalPeriod = 0;
                                int usedDaysAfterLegalPeriod = 0;
                                // With no after-period percent, all overdue days are charged at
                                // the preferential rate; otherwise they are split at the
                                // preferential-period length from GetLegalPeriodCountDays.
                                if (AfterLegalPeriodPercent == 0)
                                {
                                    usedDaysLegalPeriod = overDays;
                                    //кол-во используемых дней в ЛП
                                }
                                else
                                {
                                    int legalPeriodCountDays = GetLegalPeriodCountDays(ClosedDate);
                                    if (overDays > legalPeriodCountDays)
                                    {
                                        //расчитываем фиксированные процент за ЛП, и после.
                                        usedDaysLegalPeriod = legalPeriodCountDays;
                                        // Example: a 10-day period and 15 overdue days give 10
                                        // preferential days and 5 days after it.
                                        usedDaysAfterLegalPeriod = overDays - usedDaysLegalPeriod;
                                    }
                                    else
                                    {
                                        //фиксированный % как в ЛП.
                                        usedDaysLegalPeriod = overDays;
                                    }
                                }

                                if (usedDaysLegalPeriod > 0)
                                {
                                    if (CustomPercent == null)
                                    {
                                        legalPeriodPercentSumm = Math.Round(usedDaysLegalPeriod * Tarif.NotRoundFloatDogovorLegalPeriodDaylyPay, 2);
                                    }
                                    else
                                    {
                                        // The custom percent is called with its flag true here,
                                        // against false for the base percent above.
                                        legalPeriodPercentSumm = CustomPercent.CalcSum(ContractSum, usedDaysLegalPeriod, true);
                                    }
                                }

                                if (usedDaysAfterLegalPeriod > 0)
                                {
                                    // The after-period charge uses ContractSum, not the tariff;
                                    // example: ContractSum 10000 at 1 percent is 100 per day, so 5
                                    // days add 500.
                                    double percentDaySumm = Math.Round(usedDaysAfterLegalPeriod * (ContractSum * AfterLegalPeriodPercent / 100), 2);
                                    legalPeriodPercentSumm += percentDaySumm;
                                }
                            }

                        }
                    }

                    #endregion ЛЬГОТНЫЙ ПЕРИОД

                    #region ПЕНЯ

                    // The penalty is based on Tarif.DogovorSumm, while the preferential-period
                    // charge above uses ContractSum.
                    if (overDays > 0 && NeedCalcPeny(factPaymentDate, overDays))
                    {
                        //начисления пени за просрочку(при определенных настройках), пересчетом от фиксированной(добавляемой в счет) пени
                        decimal penyPercentSum = 0;

                        //просчитываем короткий по первоначальной пени
                        int countMonth;
                        decimal month;
                        int countDay;
                        decimal day;
                        // Splits overdue days into month and day counts with their rates; each
                        // count times rate is passed as the percent argument to
                        // GetPercentSummWithKop.
                        InitPenyPercentForShortContract(overDays, out month, out countMonth, out day, out countDay);

                        if (countMonth > 0)
                        {
                            penyPercentSum = DRADELIN.Base.Utils.CommonTools.GetPercentSummWithKop(this.Tarif.DogovorSumm, countMonth * month);
                        }

                        if (countDay > 0)
                        {
                            // -//********************  РАСЧЕТ ПЕНИ ДЛЯ КОРОТКОСРОЧНОГО ДОГОВОРА ******************
                            penyPercentSum = penyPercentSum + DRADELIN.Base.Utils.CommonTools.GetPercentSummWithKop(this.Tarif.DogovorSumm, countDay * day);
                        }

                        penySum = Convert.ToDouble(penyPercentSum);
                    }

                    // With the unused-period setting on and more days to payment than the term,
                    // the percent result is zeroed even after being computed; the preferential and
                    // penalty sums are kept.
                    if (Config.EnableUnusedPeriod == "1" && DaysToPayment(factPaymentDate) > this.Tarif.CountPeriods)
                    {
                        result = 0.0;
                        closedType = ClosedPayTypes.ZeroPay;
                    }
                    #endregion ПЕНЯ

                    // Only the result and the preferential sum are rounded here; penySum is
                    // rounded later by GetPaymentSumm.
                    result = DRADELIN.Common.Utils.GetRoundedSum(result);
                    legalPeriodPercentSumm = DRADELIN.Common.Utils.GetRoundedSum(legalPeriodPercentSumm);

                }
                else
                {
                    // With a graph, the nearest payment's total is the whole result; without one
                    // the result stays 0 with ZeroPay, and the preferential and penalty outs stay
                    // 0.
                    if (CurrentPaymentGraph.NearestPayment != null)
                    {
                        closedType = ClosedPayTypes.PeriodPay;
                        result = (double)CurrentPaymentGraph.NearestPayment.TotalSumm; // без пени и процентов
                    }
                    else
                    {
                        closedType = ClosedPayTypes.ZeroPay;
                    }
                }

                return result;
            }

            /// <summary>
            /// Нужно ли начислять пеню: при включенной настройке просрочка, приходящаяся только на выходные дни, не учитывается
            /// </summary>
            /// <param name="factClosedDate">дата текущего взноса. Если не задана, то Now</param>
            public bool NeedCalcPeny(DateTime? factClosedDate, int overdueDaysCount)
            {
                bool result = false;

                // Zero or negative overdue never charges a penalty, whatever the setting.
                if (overdueDaysCount > 0)
                {
                    if (DontCalcPercentInPreferentialPeriodOnWeeknd == "1")
                    {
                        //определяем является ли текущий день последним днем каникул по просрочке - если да, то начисляем пеню в последний день
                        //определяем при помощи цикла

                        DateTime now = factClosedDate ?? DateTime.Now.Date;
                        // Walks back from the day before the payment date, one day per overdue
                        // day, and returns true at the first non-holiday; if IsHoliday marks
                        // Saturday and Sunday, a Monday payment with 2 overdue days gives false
                        // and with 3 gives true.
                        for (int i = 1; i <= overdueDaysCount; ++i)
                        {
                            now = now.AddDays(-1);
                            if (!DRADELIN.Base.Holydays.IsHoliday(now)) //если не выходной нашелся, то не последний день каникул
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        result = true;
                    }
                }
                return result;
            }

            public double GetCalculatedBanSumm(IDbTransaction tran)
            {
                // Sums the unpaid additional calculations in the DogovorBill category and rounds;
                // an empty list gives 0.
                return DRADELIN.Common.Utils.GetRoundedSum(GetAdditionalCalculations(tran).Where(x => x.CategoryId == (int)PaysStandartCategories.DogovorBill).Sum(x => x.Sum));
            }

            /// <summary>
            /// список скидок
            /// </summary>
            public double GetCalculatedDiscountSumm(IDbTransaction tran)
            {
                // Same filter as above for the ClientDiscount category; each call loads the
                // calculations again.
                return DRADELIN.Common.Utils.GetRoundedSum(GetAdditionalCalculations(tran).Where(x => x.CategoryId == (int)PaysStandartCategories.ClientDiscount).Sum(x => x.Sum));
            }

            /// <summary>
            /// список доп. начислений
            /// </summary>
            public List<CalculationInfo> GetAdditionalCalculations(IDbTransaction tran)
            {
                // Keeps only this contract's calculations that have no operation id (0 or less)
                // and belong to the contract's current client.
                return new CalculationItemsFactory().GetContractCalculations(new long[] { ItemID }, tran).Where(x => x.CalculationOperationId <= 0 && x.CalculationClientId == ClientId).ToList();
            }

            public bool PayAdditionalCalculations(long operationId, SourceObject source, out String error, SqlTransaction tran = null)
            {
                error = "";
                return false;
            }

            /// <summary>
            /// Расчет стоимости договора
            /// </summary>
            /// <param name="isProlongation">Признак продления</param>
            /// <param name="transaction">Трансакция</param>
            /// <returns>Сумма платежа по договору</returns>
            public double GetPaymentSumm(bool isProlongation, out Int32 baseSumm, out double percentSumm, out double legalPeriodPercentSumm, out double penySumm, out double actionsDiscountSumm, out double additionalServiceSumm, out ClosedPayTypes closedType, DateTime? factPaymentDate, bool useAlwaysFactCountDaysForPersent, IDbTransaction transaction)
            {
                // All outs start at zero and closedType at ZeroPay, which is what a caller gets
                // when a payment graph exists.
                double result = 0.0;

                penySumm = 0.0;
                baseSumm = 0;
                percentSumm = 0.0;
                legalPeriodPercentSumm = 0.0;
                additionalServiceSumm = 0.0;
                actionsDiscountSumm = 0.0;
                closedType = ClosedPayTypes.ZeroPay;

                int usedDays = this.CountUsedDays(CurrentPaymentGraph, factPaymentDate);
                int overDays = 0;

                if (CurrentPaymentGraph == null)
                {
                    //если нет графика в новом формате
                    baseSumm = Convert.ToInt32(ContractSum);

                    //начисляемые дополнительные услуги

                    additionalServiceSumm = 0.0;

                    double legalPeriodPercentSumm1 = 0.0;
                    double stepPenySumm1 = 0.0;

                    //последовательный расчет основной суммы, в зависимости от текущей суммы
                    percentSumm = GetPercentSumm(out closedType, out legalPeriodPercentSumm1, out stepPenySumm1, isProlongation, useAlwaysFactCountDaysForPersent, factPaymentDate);

                    legalPeriodPercentSumm = legalPeriodPercentSumm1;

                    //ЧТОБЫ ПЕРЕНЕСТИ В ПЕНЮ СРАЗУ
                    if (this.AutoCalcPercentInPreferentialPeriod == "1" &&
                        this.AutoCalcPercentInPreferentialPeriodType == "1" &&
                        legalPeriodPercentSumm > 0)
                    {
                        penySumm = legalPeriodPercentSumm;
                        legalPeriodPercentSumm = 0;
                    }

                    penySumm += stepPenySumm1;

                    // Recomputed the same way as in GetPercentSumm, from the unadjusted used days.
                    overDays = usedDays - this.Tarif.CountPeriods;
                    if (overDays < 0)
                    {
                        overDays = 0;
                    }

                    if (overDays > 0 && NeedCalcPeny(factPaymentDate, overDays))
                    {
                        // Both overdue surcharges need the same NeedCalcPeny check; example:
                        // ContractSum 10000 at 0.5 percent is 50 per day, so 4 overdue days add
                        // 200.
                        if (this.AppendFixedPayAtOverdueOperationSumm > 0)
                        {
                            //Фиксированная прибавка к просрочному счету
                            penySumm += this.AppendFixedPayAtOverdueOperationSumm;
                        }
                        if (this.PreferentialPeriodDayAlterPercent > 0)
                        {
                            //при просрочке, в сумму пени добавляется % за х день
                            double episodeSumm = this.ContractSum * this.PreferentialPeriodDayAlterPercent / 100;
                            penySumm += Math.Round(overDays * episodeSumm, 2);
                        }
                    }

                    // Parking is always added; the prolongation fee only when isProlongation is
                    // true.
                    additionalServiceSumm += GetZaimParkingSumm(transaction, factPaymentDate);

                    if (isProlongation)
                        additionalServiceSumm += this.GetProlongationPay();

                    string BSOString = "";
                    // The action discount is computed on percent plus preferential charge only,
                    // with the operation type chosen by isProlongation.
                    actionsDiscountSumm = CalcActionsSumm(isProlongation ? OperationTypes.ExtendContract : OperationTypes.CloseContract, percentSumm + legalPeriodPercentSumm, out BSOString);

                    // The contract sum itself is part of the total, so this is the full payoff and
                    // not only the interest.
                    result = baseSumm + percentSumm + legalPeriodPercentSumm;
                }

                // Each extra part is rounded before it is added, and a part that is zero or
                // negative is left out of the total.
                if (additionalServiceSumm > 0)
                {
                    additionalServiceSumm = DRADELIN.Common.Utils.GetRoundedSum(additionalServiceSumm);
                    result += additionalServiceSumm;
                }
                if (penySumm > 0)
                {
                    penySumm = DRADELIN.Common.Utils.GetRoundedSum(penySumm);
                    result += penySumm;
                }
                if (actionsDiscountSumm > 0)
                {
                    actionsDiscountSumm = DRADELIN.Common.Utils.GetRoundedSum(actionsDiscountSumm);
                    result -= actionsDiscountSumm;
                }

                // The final rounding covers the whole sum; the per-part rounding above means the
                // total can differ from rounding the raw sum.
                result = DRADELIN.Common.Utils.GetRoundedSum(result);

                return result;
            }

            #endregion КАЛЬКУЛЯЦИЯ

            #endregion ДОГОВОР

            #region СПЕЦИФИЧНЫЕ МЕТОДЫ
            /// <summary>
            /// LP + ПП или LP + ТАРИФ
            /// C учетом того, что первый день продления считается отдельно (+1) , сразу после истечения срока и конца льготного периода
            /// </summary>
            public bool FirstProlongOrCloseWithContractCountDay
            {
                get
                {
                    // Only the two dkpo types read a config setting; the listed zalog and bilet
                    // types and every unlisted type give false.
                    var result = false;
                    switch (ContractTypeName)
                    {
                        case "dkpo":
                            result = Config.DKP.DKP_FirstProlongOrCloseWithContractCountDays == "1";
                            break;
                        case "dkpo_pts":
                            result = Config.DKP.DKP_FirstProlongOrCloseWithContractCountDays_PTS == "1";
                            break;
                        case "zalog":
                        case "zalog_pts":
                        case "bilet":
                        case "bilet_pts":
                        case "bilet2":
                        case "bilet2_pts":
                            result = false;
                            break;
                    }
                    return result;
                }
            }

            #endregion СПЕЦИФИЧНЫЕ МЕТОДЫ
        }
    }
}
