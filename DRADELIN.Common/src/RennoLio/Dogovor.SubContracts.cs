/*
 * Splits a pledge contract into linked sub-contracts that are stored as copies and point back
 * through a base-contract property, deletes them, records prolongations on them, and redirects
 * their cash-desk print documents to the base contract. The sub-contract methods share one
 * pattern: a sub-contract keeps the AdditionalDogovor state, is given the base contract's state
 * only around a call that computes amounts or documents, and is then set back. All database work
 * runs in a transaction supplied by the caller. Failures are reported as a bool and error text,
 * and committing or rolling back is left to the caller. The remaining properties map
 * ContractTypeName to settings of the matching config section, and each "_pts" type shares its
 * base type's settings.
 */
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;
using LANBEREX.InterOp;
using DRADELIN.Base;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Print;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Utils;
using DRADELIN.Base.WPF.Utils;
using DRADELIN.Base.WPF.Utils.Annotations;
using DRADELIN.Common;
using static DRADELIN.Common.Reports;
using DRADELIN.Common.Tarifs;
using DRADELIN.Finmonitoring;
using DRADELIN.Spec;
using OBBELOR.Libs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Windows;
using System.Threading;
using System.Windows.Markup;
using System.Data;
using System.Data.SqlClient;
using Point = System.Drawing.Point;
using Timer = System.Windows.Forms.Timer;
using System.CodeDom.Compiler;
using System.CodeDom;
using Microsoft.CSharp;
using Path = System.IO.Path;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;


namespace RennoLio
{
    public partial class Dogovor
    {
        public partial class DogovorInfo : BaseDogovor
        {
            /// <summary>
            /// Builds cash-desk print arguments for each sub-contract and redirects them to this
            /// base contract. The four output lists are parallel, one entry per sub-contract, and
            /// an entry may be null when InitKassaPrintArgs produced no document of that kind. The
            /// lists stay empty when there are no sub-contracts.
            /// </summary>
            public void InitKassaPrintArgsForSubDocs(long userId, Operation operation, Operation paymentOperation, ClientInfo client, SourceObject sourceType, PrintArgs argsOriginal1, PrintArgs argsOriginal2, PrintArgs argsOriginal3, IDbTransaction transaction, out List<PrintArgs> argsList1, out List<PrintArgs> argsList2, out List<PrintArgs> argsList3, out List<PrintArgs> argsList4)
            {
                // The lists are created before the null check on the sub-contracts, so callers
                // always receive non-null lists, even when GetSubContracts returns null.
                argsList1 = new List<PrintArgs>();
                argsList2 = new List<PrintArgs>();
                argsList3 = new List<PrintArgs>();
                argsList4 = new List<PrintArgs>();
                // These four locals are overwritten as out arguments by every InitKassaPrintArgs
                // call, so no document carries over from one sub-contract to the next.
                PrintArgs pa_acceptCost = null;
                PrintArgs pa_acceptKorrectCost = null;
                PrintArgs pa_giveCost = null;
                PrintArgs pa_recordActionCorrect = null;

                // The foreach below declares its element as DogovorInfo, so each BaseDogovor entry
                // is cast. An entry of another runtime type would throw InvalidCastException.
                List<BaseDogovor> subDogs = GetSubContracts(transaction);
                if (subDogs != null)
                {
                    foreach (DogovorInfo subDog in subDogs)
                    {
                        // Sub-contracts are stored with a placeholder state of -5 and a minimal
                        // date in properties 48 and 78. They briefly take the base contract's
                        // values so that InitKassaPrintArgs computes documents for the base
                        // contract's current state.
                        subDog.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue;
                        subDog.DBItem.Properties[78].ObjectValue = DBItem.Properties[78].ObjectValue;
                        // Documents are built once per sub-contract. One operation on the base
                        // contract therefore yields up to four documents for each sub-contract,
                        // all in the same transaction.
                        KassaDocuments.InitKassaPrintArgs(userId, operation, paymentOperation, sourceType, subDog, client, subDog.State, transaction, out pa_acceptCost, out pa_acceptKorrectCost, out pa_giveCost, out pa_recordActionCorrect);
                        if (pa_acceptCost != null)
                        {
                            // Each document is bound to the base contract and grouped by its
                            // title, so the sub-contract documents print under the base contract.
                            pa_acceptCost.DogovorId = this.ID;
                            pa_acceptCost.Tag = this;
                            pa_acceptCost.OrderGroupName = pa_acceptCost.DocumentTitle;
                        }

                        if (pa_acceptKorrectCost != null)
                        {
                            pa_acceptKorrectCost.DogovorId = this.ID;
                            pa_acceptKorrectCost.Tag = this;
                            pa_acceptKorrectCost.OrderGroupName = pa_acceptKorrectCost.DocumentTitle;
                        }

                        if (pa_giveCost != null)
                        {
                            pa_giveCost.DogovorId = this.ID;
                            pa_giveCost.Tag = this;
                            pa_giveCost.OrderGroupName = pa_giveCost.DocumentTitle;
                        }

                        if (pa_recordActionCorrect != null)
                        {
                            pa_recordActionCorrect.DogovorId = this.ID;
                            pa_recordActionCorrect.Tag = this;
                            pa_recordActionCorrect.OrderGroupName = pa_recordActionCorrect.DocumentTitle;
                        }
                        // Null entries are added as well, which keeps the four lists
                        // index-aligned: position k in every list belongs to the k-th
                        // sub-contract.
                        argsList1.Add(pa_acceptCost);
                        argsList2.Add(pa_acceptKorrectCost);
                        argsList3.Add(pa_giveCost);
                        argsList4.Add(pa_recordActionCorrect);

                    }

                    // Restores the placeholder state and date. This must run after all documents
                    // are built and before anything saves the sub-contracts, so the placeholder
                    // values persist.
                    foreach (DogovorInfo subDog in subDogs)
                    {
                        subDog.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)DogovorState.AdditionalDogovor;
                        subDog.DBItem.Properties[78].ObjectValue = DateTime2.MinSystemDate;
                    }

                    List<PrintArgs> argsList = null;
                    PrintArgs argsOriginal = null;
                    if (argsOriginal1 != null)
                    {
                        argsOriginal = argsOriginal1;
                        // ToList copies references, not the documents. Changing Summ through
                        // argsList therefore changes the same objects the caller receives in
                        // argsList1.
                        argsList = argsList1.Where(x => x != null).ToList();
                    }
                    if (argsOriginal != null && argsList != null && argsList.Count > 0)
                    {
                        // Sub-document sums are brought to match the original document's sum by
                        // adding or removing one unit per step, starting at the first
                        // sub-document. For example, with an original of 1000 and sub-documents of
                        // 333, 333 and 333, the first one becomes 334. Only the first argument
                        // list (pa_acceptCost) is adjusted, and only when argsOriginal1 is given.
                        // Nulls are filtered out first so that the indexing only touches real
                        // documents.
                        if (argsOriginal.Summ > argsList.Sum(x => x.Summ))
                        {
                            // Если сумма по документам расчета меньше общей суммы займа, то найдем разницу, закинем ее в первые копейки
                            // выдачи пока сумма по документам не будет равна сумме по основному договору, для двойного расчета то же самое
                            while (argsOriginal.Summ > argsList.Sum(x => x.Summ))
                            {
                                // The index restarts at the first sub-document on every outer
                                // pass. When the gap is larger than the count, the early documents
                                // receive the extra units again.
                                int i = 0;
                                // The do-while adds a unit before it tests, and the outer while
                                // has already confirmed a positive gap. The inner test stops as
                                // soon as the totals match, so a gap of whole units is never
                                // overshot. For example, 1000 against a total of 999 adds one unit
                                // to the first document and stops.
                                do
                                {
                                    // With a gap of 5 over three documents, the first pass adds 1
                                    // to each, which leaves a gap of 2. The second pass adds 1 to
                                    // the first two. The result is +2, +2 and +1.
                                    argsList[i].Summ += 1;
                                    i++;
                                }
                                while (argsOriginal.Summ > argsList.Sum(x => x.Summ) && i < argsList.Count);
                            }
                        }
                        else if (argsOriginal.Summ < argsList.Sum(x => x.Summ))
                        {
                            // Если сумма по документам расчета больше общей суммы займа
                            // найдем разницу и удалим копейки у первых суб документов
                            while (argsOriginal.Summ < argsList.Sum(x => x.Summ))
                            {
                                // This branch mirrors the increase branch. For example, an
                                // original of 1000 against 334, 334 and 334 takes one unit from
                                // each of the first two documents, giving 333, 333 and 334. The
                                // total is recomputed over the whole list after every unit.
                                int i = 0;
                                do
                                {
                                    argsList[i].Summ -= 1;
                                    i++;
                                }
                                while (argsOriginal.Summ < argsList.Sum(x => x.Summ) && i < argsList.Count);
                            }

                        }
                    }
                }
            }

            /// <summary>
            /// Deletes every items_16 row whose BaseDogovorId property points to this contract,
            /// inside the caller's transaction. Returns false on any exception instead of throwing.
            /// Committing or rolling back is left to the caller.
            /// </summary>
            public bool DeleteSubDocs(SqlTransaction tran)
            {
                // res becomes true only after ExecuteNonQuery returns, so deleting zero rows still
                // counts as success.
                bool res = false;

                try
                {
                    // The column name is built from the catalog ID of the BaseDogovorId alias
                    // property, so the SQL follows whatever column that alias maps to.
                    long baseDogProp = Tortalor.Aquilon2.Core.CatalogsCache.Catalogs[Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage.ID][(long)Tortalor.Aquilon2.Core.ItemTypes.Contract].AliasProperties["BaseDogovorId"].ID;
                    SqlCommand cmd = new SqlCommand("delete from items_16 where property_1_" + baseDogProp + " = @baseId", tran.Connection);
                    // A command on a connection with a pending local transaction must have its
                    // Transaction set, otherwise ADO.NET refuses to execute it.
                    cmd.Transaction = tran;
                    // Only the contract ID is passed as a parameter. The column name is
                    // concatenated because SQL parameters cannot stand for column names.
                    cmd.Parameters.AddWithValue("@baseId", this.ID);
                    cmd.ExecuteNonQuery();
                    res = true;
                }
                catch
                {
                    // Every exception ends here, including a missing alias in the catalog cache or
                    // a null transaction, so the caller only sees false with no detail.
                    res = false;
                }

                return res;
            }

            /// <summary>
            /// Adds and saves a prolongation record for every secondary sub-contract and then for
            /// the primary one, using the payment amounts each sub-contract would owe in the base
            /// contract's state. Returns true only when every step succeeded and no error text was
            /// set. The loop stops at the first failure.
            /// </summary>
            public bool ProlongationSubDogs(DateTime factOperationDate, ProlongationInfo pi, SqlTransaction tran, out string errorText)
            {
                bool res = false;
                // errorText starts empty and serves as the second success test at the end, next to
                // the error flag.
                errorText = "";
                // A null SecondarySubContracts fails the whole call, even when a primary
                // sub-contract exists. An empty list skips the loop and goes straight to the
                // primary one.
                if (this.SecondarySubContracts != null)
                {
                    bool error = false;
                    // These locals only receive out values from GetPaymentSumm. They are reused
                    // for every sub-contract, so each AddNew call sees the values from the
                    // GetPaymentSumm call just before it.
                    double empty = 0;
                    double onlyPercent = 0, fee = 0, empty4 = 0;
                    int empty2 = 0;
                    double empty5 = 0;
                    double onlyCosts = 0, empty7 = 0;
                    double empty9 = 0;
                    // empty13 is never written in this method, so the primary sub-contract's
                    // AddNew always receives 0 in that position.
                    double empty13 = 0;
                    // The initial value only fixes the type for var. GetPaymentSumm overwrites it
                    // through its out parameter.
                    var empty15 = ClosedPayTypes.PeriodPay;

                    foreach (DogovorInfo subDog in this.SecondarySubContracts)
                    {
                        // GetPaymentSumm depends on the contract state, so the sub-contract
                        // temporarily takes the base state and returns to the placeholder -5 right
                        // after.
                        subDog.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)this.State;
                        double pSumm = subDog.GetPaymentSumm(true, out empty2, out empty5, out onlyPercent, out onlyCosts, out empty7, out empty9, out empty15, factOperationDate, false, tran);
                        subDog.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)DogovorState.AdditionalDogovor;
                        // The integer out value from GetPaymentSumm is subtracted from the total
                        // before accumulating. The totals gathered here are not used further in
                        // this method.
                        pSumm -= empty2;
                        empty += pSumm;
                        fee += onlyCosts;
                        empty4 += onlyPercent;

                        // The prolongation dates and object ID come from pi. The user ID and the
                        // first-plus-last name come from the current client session, and
                        // DateTime.Now stamps the record. onlyPercent and onlyCosts from the call
                        // above fill the percent and cost slots, and a null result counts as
                        // failure.
                        if (subDog.ProlongationsInfo.AddNew(pi.ProngationDate, pi.ProlongationToDate, DRADELIN.Base.ClientSession.Instance.User.ID, DRADELIN.Base.ClientSession.Instance.User.FistName + " " + DRADELIN.Base.ClientSession.Instance.User.LastName, DateTime.Now, false, empty5, "", BanPeriodType.None, 0, onlyPercent, onlyCosts, 0, 0, "", pi.ObjectId) == null)
                        {
                            error = true;
                            errorText = "Не удалось добавить объект пролонгации для одного из подчиненных договоров";
                            // break leaves the prolongations of earlier sub-contracts already
                            // saved in the transaction. Undoing them depends on the caller rolling
                            // back.
                            break;
                        }

                        // Update writes the new prolongation through the caller's transaction. A
                        // false result ends the loop the same way as a failed AddNew.
                        if (subDog.ProlongationsInfo.Update(tran) == false)
                        {
                            error = true;
                            errorText = "Не удалось сохранить объект пролонгации для одного из подчиненных договоров";
                            break;
                        }
                    }

                    // The primary sub-contract is handled only after every secondary one has been
                    // added and saved.
                    if (!error)
                    {
                        if (this.PrimarySubContract != null)
                        {
                            // The same temporary state swap is used here. The return value of
                            // GetPaymentSumm is discarded, and only its out values feed the AddNew
                            // call below.
                            this.PrimarySubContract.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)this.State;
                            (this.PrimarySubContract as DogovorInfo).GetPaymentSumm(true, out empty2, out empty5, out onlyPercent, out onlyCosts, out empty7, out empty9, out empty15, factOperationDate, false, tran);
                            // The state is restored right after the calculation, before AddNew and
                            // Update run.
                            this.PrimarySubContract.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)DogovorState.AdditionalDogovor;

                            // Unlike the secondary sub-contracts, the primary one also passes the
                            // additional amounts from GetPaymentSumm in place of zeros.
                            if ((this.PrimarySubContract as DogovorInfo).ProlongationsInfo.AddNew(pi.ProngationDate, pi.ProlongationToDate, DRADELIN.Base.ClientSession.Instance.User.ID, DRADELIN.Base.ClientSession.Instance.User.FistName + " " + DRADELIN.Base.ClientSession.Instance.User.LastName, DateTime.Now, false, empty5, "", BanPeriodType.None, empty9, onlyPercent, onlyCosts, empty13, empty7, "", pi.ObjectId) != null)
                            {

                                if ((this.PrimarySubContract as DogovorInfo).ProlongationsInfo.Update(tran) == false)
                                {
                                    error = true;
                                    errorText = "Не удалось сохранить объект пролонгации для основного подчиненного договора";
                                }

                            }
                            else
                            {
                                error = true;
                                errorText = "Не удалось добавить объект пролонгации для основного подчиненного договора";
                            }
                        }
                        else
                        {
                            // A missing primary sub-contract does not set error, but the non-empty
                            // error text alone makes the method return false.
                            errorText = "Основной подчиненный договор не загружен или не существует";
                        }

                    }
                    // Both tests are needed. error covers a failed add or save, while the text
                    // alone covers a missing primary sub-contract.
                    if (!error && string.IsNullOrEmpty(errorText))
                    {
                        res = true;
                    }
                }
                else
                {
                    // This is the only path where no GetPaymentSumm call and no state swap happen
                    // at all.
                    errorText = "Подчиненные договора не загружены или не существуют";
                }

                return res;
            }

            /// <summary>
            /// Splits a pledge loan whose yearly rate reaches the pledge PSK cap into one pledge
            /// sub-contract plus several microloan sub-contracts, all linked by BaseDogovorId.
            /// Together their daily interest matches the original daily pay. Contracts of other
            /// types, and pledges without the scheme or under the cap, return true with countDogs
            /// set to 0. Returns false when _item is null.
            /// </summary>
            public bool CreateSubDocs(SqlTransaction tran, out int countDogs, out string errorText)
            {
                // Every early return after a failure leaves res false. Nothing is rolled back
                // here, so copies already created stay in the transaction until the caller
                // decides.
                bool res = false;
                countDogs = 0;
                errorText = "";
                // With no underlying item the method returns false with an empty errorText. This
                // is the only failure path without a message.
                if (this._item != null)
                {
                    // This is the same alias look-up as in DeleteSubDocs, so creation, deletion
                    // and the creation-date update below all use one column.
                    long baseDogProp = Tortalor.Aquilon2.Core.CatalogsCache.Catalogs[Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage.ID][(long)Tortalor.Aquilon2.Core.ItemTypes.Contract].AliasProperties["BaseDogovorId"].ID;
                    bool error = false;
                    // 06.07.2020 Перевод залогов и микрозаймов на две схемы разделения договоров
                    if (this.ContractTypeName == "zalog" || this.ContractTypeName == "zalog_pts")
                    {
                        // The setting is compared as a string, and only exactly "1" enables the
                        // split.
                        if (Config.Zalog.Zalog_UseMicroZaimScheme == "1")
                        {
                            // A rate equal to or above the cap triggers the split. A lower rate
                            // skips it and returns true with no sub-contracts.
                            if (Tarif.YearPercent >= Config.MoneySettings.MaxPSK_MFO_ZalogValue)
                            {
                                // Both caps are yearly percentages, and dividing by 100 and by 365
                                // gives a daily fraction. For example, a cap of 36.5 gives 0.001
                                // per day.
                                double dayPercentForZalog = Config.MoneySettings.MaxPSK_MFO_ZalogValue / 100d / 365d;
                                double dayPercentForMicroZaym = Config.MoneySettings.MaxPSK_MFO_MicrozaimValue / 100d / 365d;
                                // The unrounded daily pay is used so that rounding of the tariff
                                // does not shift MZSum.
                                double dailyPay = Tarif.NotRoundFloatDogovorDaylyPay;
                                // Solves MZ·m + (S − MZ)·z = dailyPay for MZ, where z and m are
                                // the pledge and microloan daily rates. For example, with S =
                                // 100000, z = 0.001, m = 0.002 and dailyPay = 150, MZ = (150 −
                                // 100) / 0.001 = 50000.
                                double MZSum = (dailyPay - ContractSum * dayPercentForZalog) / (dayPercentForMicroZaym - dayPercentForZalog);
                                // A result outside (0, ContractSum) means the rates cannot
                                // reproduce the daily pay. This case falls through to the error
                                // text at the end.
                                if (MZSum > 0 && MZSum < ContractSum)
                                {
                                    // Holds only the copies that were saved successfully. Its
                                    // count later gives countDogs and the number suffix of the
                                    // fixing contract.
                                    List<Item> subDogs = new List<Item>();

                                    // The cast to long truncates MZSum, so any fraction stays with
                                    // the pledge portion. For example, ContractSum 100000 and
                                    // MZSum 49999.6 give DOSum 50001.
                                    long DOSum = ContractSum - (long)MZSum;
                                    // When the pledge portion exceeds its configured maximum (zero
                                    // means no limit), it is capped. The microloan portion then
                                    // absorbs the rest and its daily rate is recomputed, so the
                                    // combined daily pay stays unchanged.
                                    if (DOSum > Config.MoneySettings.Max_MFO_ZalogSumm && Config.MoneySettings.Max_MFO_ZalogSumm > 0)
                                    {
                                        DOSum = Config.MoneySettings.Max_MFO_ZalogSumm;
                                        MZSum = ContractSum - DOSum;
                                        // For example, with dailyPay 150, a pledge rate of 0.001,
                                        // a cap of 40000 and ContractSum 100000, MZSum becomes
                                        // 60000. The microloan rate becomes (150 − 40) / 60000 ≈
                                        // 0.001833, which keeps the daily total at 150.
                                        dayPercentForMicroZaym = (dailyPay - Config.MoneySettings.Max_MFO_ZalogSumm * dayPercentForZalog) / MZSum;
                                    }

                                    // Договор залога
                                    Item subDog1 = _item.Copy(_item.GroupId, tran);
                                    // Copy runs inside the transaction. A null result is treated
                                    // as a failure to create the pledge sub-contract.
                                    if (subDog1 != null)
                                    {
                                        // The copy is reloaded with LoadingType.Full before its
                                        // properties are edited, and the reloaded object replaces
                                        // the copy.
                                        subDog1 = (Item)subDog1.Select(LoadingType.Full, tran);
                                        // dogFlags is cleared and the state is set to
                                        // AdditionalDogovor. minPay and paymentSumm are zeroed, so
                                        // the copy does not keep the copied payment figures.
                                        subDog1.AliasProperties["dogFlags"].ObjectValue = "";
                                        subDog1.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)DogovorState.AdditionalDogovor;
                                        // This link to the base contract is the column
                                        // DeleteSubDocs deletes by and the creation-date update
                                        // matches on.
                                        subDog1.Properties[baseDogProp].ObjectValue = _item.ID;
                                        subDog1.AliasProperties["minPay"].ObjectValue = 0;
                                        subDog1.AliasProperties["paymentSumm"].ObjectValue = 0;

                                        // Property 72 receives the portion's sum. The fixing step
                                        // below sums property 72 over all saved copies and
                                        // compares the result with ContractSum.
                                        subDog1.Properties[72].ObjectValue = DOSum;
                                        // Stores the period rate as a percentage: daily rate ×
                                        // number of periods × 100, rounded to 4 decimals.
                                        // dayPercent divides this back out, and the guard protects
                                        // against division by zero periods.
                                        double tarifFloat1 = Math.Round(dayPercentForZalog * Tarif.CountPeriods * 100, 4);
                                        // For example, a daily rate of 0.001 over 30 periods
                                        // stores 3.0, and dayPercent becomes 3.0 / 30 = 0.1.
                                        subDog1.Properties[71].ObjectValue = tarifFloat1;

                                        if (Tarif.CountPeriods > 0)
                                        {
                                            subDog1.AliasProperties["dayPercent"].ObjectValue = Math.Round(tarifFloat1 / Tarif.CountPeriods, 4);
                                        }

                                        // Number suffixes order the scheme: "-1" is the pledge
                                        // sub-contract, "-2" onward are the microloans, and the
                                        // fixing contract takes the next number.
                                        subDog1.Properties[(long)WellKnownContractTableFields.StringNumber].ObjectValue = subDog1.Properties[(long)WellKnownContractTableFields.StringNumber].StringValue + "-1";
                                        // Выставляем для договора залога признак главного в схеме
                                        long mainInSubDocsId = Tortalor.Aquilon2.Core.CatalogsCache.Catalogs[Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage.ID][(long)Tortalor.Aquilon2.Core.ItemTypes.Contract].AliasProperties["IsMainInSubDocs"].ID;
                                        // IsMainInSubDocs is set to true only on the pledge copy.
                                        // The microloan and fixing copies do not set it here.
                                        subDog1.Properties[mainInSubDocsId].ObjectValue = true;

                                        // A failed Update drops the copy from the list and records
                                        // the error, which stops the method at the next error
                                        // check.
                                        if (!subDog1.Update(tran))
                                        {
                                            subDog1 = null;
                                            error = true;
                                            errorText = "Ошибка обновления договора залога";
                                        }
                                        else
                                        {
                                            subDogs.Add(subDog1);
                                        }
                                    }
                                    else
                                    {
                                        error = true;
                                        errorText = "Ошибка создания договора залога";
                                    }

                                    // Stops before any microloan is created when the pledge step
                                    // failed.
                                    if (error)
                                        return res;

                                    // Договора микрозайма
                                    int countMicroZaym = Convert.ToInt32(MZSum) / Config.MoneySettings.Max_MFO_MicrozaimSumm;
                                    for (int i = 0; i < countMicroZaym; i++)
                                    {
                                        Item subDog = _item.Copy(_item.GroupId, tran);
                                        if (subDog != null)
                                        {
                                            subDog = (Item)subDog.Select(LoadingType.Full, tran);
                                            subDog.AliasProperties["dogFlags"].ObjectValue = "";
                                            // Property 128 is zeroed on the microloan and fixing
                                            // copies, but not on the pledge copy.
                                            subDog.Properties[128].ObjectValue = 0;
                                            subDog.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)DogovorState.AdditionalDogovor;
                                            subDog.Properties[baseDogProp].ObjectValue = _item.ID;
                                            subDog.AliasProperties["minPay"].ObjectValue = 0;
                                            subDog.AliasProperties["paymentSumm"].ObjectValue = 0;

                                            // Each microloan in the loop takes exactly the
                                            // configured maximum, so the amount left over goes to
                                            // the fixing contract.
                                            subDog.Properties[72].ObjectValue = Config.MoneySettings.Max_MFO_MicrozaimSumm;
                                            // All microloans share dayPercentForMicroZaym, which
                                            // may have been recomputed in the pledge-cap branch
                                            // above.
                                            double tarifFloat = Math.Round(dayPercentForMicroZaym * Tarif.CountPeriods * 100, 4);
                                            subDog.Properties[71].ObjectValue = tarifFloat;

                                            if (Tarif.CountPeriods > 0)
                                            {
                                                subDog.AliasProperties["dayPercent"].ObjectValue = Math.Round(tarifFloat / Tarif.CountPeriods, 4);
                                            }

                                            // i starts at 0, so the first microloan gets suffix
                                            // -2, right after the pledge's -1. For a number N the
                                            // loop yields N-2, N-3 and so on.
                                            subDog.Properties[(long)WellKnownContractTableFields.StringNumber].ObjectValue = subDog.Properties[(long)WellKnownContractTableFields.StringNumber].StringValue + "-" + (i + 2);

                                            if (!subDog.Update(tran))
                                            {
                                                subDog = null;
                                                error = true;
                                                errorText = "Ошибка обновления одного из договоров микрозайма";
                                                // break leaves the microloans saved so far in
                                                // subDogs. The error check after the loop then
                                                // returns false.
                                                break;
                                            }
                                            subDogs.Add(subDog);
                                        }
                                        else
                                        {
                                            error = true;
                                            errorText = "Ошибка создания одного из договоров микрозайма";
                                            break;
                                        }
                                    }

                                    if (error)
                                        return res;

                                    // Закрепляющий договор, чтобы сумма по договорам схемы оказалась равной сумме займа
                                    long remainder = subDogs.Sum(x => (x.Properties[72] as Tortalor.Aquilon2.Core.IntegerProperty).TypedValue);
                                    long remainderSumm1 = ContractSum - remainder;
                                    // A zero remainder creates no fixing contract. A negative
                                    // remainder is reported as an error, with no contract created.
                                    if (remainderSumm1 > 0)
                                    {
                                        Item subDog = _item.Copy(_item.GroupId, tran);
                                        if (subDog != null)
                                        {
                                            subDog = (Item)subDog.Select(LoadingType.Full, tran);
                                            subDog.AliasProperties["dogFlags"].ObjectValue = "";
                                            subDog.Properties[128].ObjectValue = 0;
                                            subDog.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)DogovorState.AdditionalDogovor;
                                            subDog.Properties[baseDogProp].ObjectValue = _item.ID;
                                            subDog.AliasProperties["minPay"].ObjectValue = 0;
                                            subDog.AliasProperties["paymentSumm"].ObjectValue = 0;

                                            // The fixing contract takes exactly the remainder and
                                            // the microloan rate, so the property 72 values add up
                                            // to ContractSum.
                                            subDog.Properties[72].ObjectValue = remainderSumm1;
                                            double tarifFloat = Math.Round(dayPercentForMicroZaym * Tarif.CountPeriods * 100, 4);
                                            subDog.Properties[71].ObjectValue = tarifFloat;

                                            if (Tarif.CountPeriods > 0)
                                            {
                                                subDog.AliasProperties["dayPercent"].ObjectValue = Math.Round(tarifFloat / Tarif.CountPeriods, 4);
                                            }

                                            // subDogs.Count + 1 continues the numbering. After the
                                            // pledge and three microloans the count is 4, so the
                                            // fixing contract gets -5.
                                            subDog.Properties[(long)WellKnownContractTableFields.StringNumber].ObjectValue = subDog.Properties[(long)WellKnownContractTableFields.StringNumber].StringValue + "-" + (subDogs.Count + 1);

                                            if (!subDog.Update(tran))
                                            {
                                                subDog = null;
                                                error = true;
                                                errorText = "Ошибка обновления закрепляющего договора";
                                            }
                                            else
                                            {
                                                subDogs.Add(subDog);
                                            }
                                        }
                                        else
                                        {
                                            error = true;
                                            errorText = "Ошибка создания закрепляющего договора";
                                        }
                                    }
                                    else if (remainderSumm1 < 0)
                                    {
                                        error = true;
                                        errorText = "Сумма по сформированным договорам превышает общую сумму займа";
                                    }

                                    if (error)
                                        return res;

                                    // countDogs counts every saved copy: the pledge, the
                                    // microloans and the fixing contract, which is 5 in the
                                    // example.
                                    countDogs = subDogs.Count;
                                    SqlCommand cmd = new SqlCommand("", tran.Connection);
                                    cmd.Transaction = tran;
                                    // Sets every sub-contract's creation date to the base
                                    // contract's date, removing the time part, so the linked
                                    // contracts share the issue date.
                                    cmd.CommandText = "update items_16 set creationdate = @creationdate where property_1_" + baseDogProp + " = @baseId";
                                    cmd.Parameters.AddWithValue("@creationdate", this._item.CreationDate.Date);
                                    cmd.Parameters.AddWithValue("@baseId", this._item.ID);
                                    // Unlike in DeleteSubDocs, exceptions here are not caught and
                                    // propagate to the caller. The UPDATE matches every row linked
                                    // to this base contract.
                                    cmd.ExecuteNonQuery();

                                    res = true;
                                }
                                else
                                {
                                    errorText = "Ошибка применения схемы разнесения договоров. Сумма микрокредита при текущих процентных ставках превышает общую сумму займа.";
                                }

                                // This return skips the final res = true, so an MZSum out of range
                                // returns false together with the error text.
                                return res;
                            }
                        }
                    }

                    // Reached for other contract types, for a disabled scheme or for a rate below
                    // the cap. The result is success with no sub-contracts and countDogs 0.
                    res = true;
                }

                return res;
            }
            /// <summary>
            /// Read and written by name through GetDatePropertyValue and SetProperty, so no field
            /// in this class holds the value.
            /// </summary>
            public DateTime MoveToRealisationDateSt
            {
                get { return GetDatePropertyValue("MoveToRealisationDateSt"); }
                set { SetProperty("MoveToRealisationDateSt", value); }
            }
            /// <summary>
            /// Only ticket contracts that have a parent contract reuse the original contract for
            /// prolongation, and only when configured. All other types return false.
            /// </summary>
            public bool UseOriginalDogovorForProlongation
            {
                get
                {
                    bool res = false;
                    switch (ContractTypeName)
                    {
                        case "bilet":
                        case "bilet_pts":
                            // ParentContractId must be positive. Zero or a negative value yields
                            // false whatever the setting is.
                            res = this.ParentContractId > 0 && Config.Bilet.Bilet_UseOriginalDogovorForProlongation == "1";
                            break;
                        case "bilet2":
                        case "bilet2_pts":
                            // The second ticket type reads a setting of the same name, but from
                            // the Bilet2 section.
                            res = this.ParentContractId > 0 && Config.Bilet2.Bilet_UseOriginalDogovorForProlongation == "1";
                            break;
                        case "dkpo":
                        case "dkpo_pts":
                        case "zalog":
                        case "zalog_pts":
                        default:
                            break;
                    }
                    return res;
                }
            }
            /// <summary>
            /// true only when the matching section's OneDayPlus setting is exactly "1". Unknown
            /// types give false.
            /// </summary>
            public bool OneDayPlusToPaymentDate
            {
                get
                {
                    bool res = false;
                    switch (ContractTypeName)
                    {
                        case "dkpo":
                        case "dkpo_pts":
                            res = Config.DKP.DKP_OneDayPlus == "1";
                            break;
                        case "zalog":
                        case "zalog_pts":
                            res = Config.Zalog.Zalog_OneDayPlus == "1";
                            break;
                        case "bilet":
                        case "bilet_pts":
                            res = Config.Bilet.Bilet_OneDayPlus == "1";
                            break;
                        case "bilet2":
                        case "bilet2_pts":
                            res = Config.Bilet2.Bilet_OneDayPlus == "1";
                            break;
                        default:
                            break;
                    }
                    return res;
                }
            }
            /// <summary>
            /// Only dkpo types read a setting. Pledge and ticket types are fixed to false, the same
            /// as unknown types.
            /// </summary>
            public bool BlockCloseContractWithOverduePayment
            {
                get
                {
                    bool res = false;
                    switch (ContractTypeName)
                    {
                        case "dkpo":
                        case "dkpo_pts":
                            res = Config.DKP.DKP_BlockCloseContractWithOverduePayment == "1";
                            break;
                        case "zalog":
                        case "zalog_pts":
                            res = false;
                            break;
                        case "bilet":
                        case "bilet_pts":
                            res = false;
                            break;
                        case "bilet2":
                        case "bilet2_pts":
                            res = false;
                            break;
                        default:
                            break;
                    }
                    return res;
                }
            }
            public int AppendFixedPayAtOverdueOperationSumm
            {
                get
                {
                    int res = 0;
                    // The local names follow the dkpo setting, but they hold the values of
                    // whichever section matches the type. Ticket and unknown types get "0" for
                    // both.
                    string DKP_AppendFixedPayAtOverdueOperation, AppendFixedPayAtOverdueOperationType;
                    switch (ContractTypeName)
                    {
                        case "dkpo":
                        case "dkpo_pts":
                            DKP_AppendFixedPayAtOverdueOperation = Config.DKP.DKP_AppendFixedPayAtOverdueOperation;
                            AppendFixedPayAtOverdueOperationType = Config.DKP.DKP_AppendFixedPayAtOverdueOperationType;
                            break;
                        case "zalog":
                        case "zalog_pts":
                            DKP_AppendFixedPayAtOverdueOperation = Config.Zalog.Zalog_AppendFixedPayAtOverdueOperation;
                            AppendFixedPayAtOverdueOperationType = Config.Zalog.Zalog_AppendFixedPayAtOverdueOperationType;
                            break;
                        case "bilet":
                        case "bilet_pts":
                            DKP_AppendFixedPayAtOverdueOperation = "0";
                            AppendFixedPayAtOverdueOperationType = "0";
                            break;
                        case "bilet2":
                        case "bilet2_pts":
                            DKP_AppendFixedPayAtOverdueOperation = "0";
                            AppendFixedPayAtOverdueOperationType = "0";
                            break;
                        default:
                            DKP_AppendFixedPayAtOverdueOperation = "0";
                            AppendFixedPayAtOverdueOperationType = "0";
                            break;
                    }
                    // The setting is either a percentage of ContractSum (type "1") or a fixed
                    // amount. A value of zero or less yields 0, and fixed amounts are rounded to
                    // an integer.
                    double vNumber = DRADELIN.Base.Utils.CommonTools.GetDouble(DKP_AppendFixedPayAtOverdueOperation);
                    if (vNumber > 0)
                    {
                        if (AppendFixedPayAtOverdueOperationType == "1")
                            res = (int)DRADELIN.Base.Utils.CommonTools.GetPercentSumWithRound(ContractSum, vNumber);    // процент
                        else
                            res = Convert.ToInt32(Math.Round(vNumber, 0));                                        // сумма
                    }
                    return res;
                }
            }

            public string AppendPayWithOverdueCloused
            {
                get
                {
                    // Unknown contract types return "0". The configured values are returned
                    // unparsed.
                    string res = "0";
                    switch (ContractTypeName)
                    {
                        case "dkpo":
                        case "dkpo_pts":
                            res = Config.DKP.DKP_AppendPayWithOverdueCloused;
                            break;
                        case "zalog":
                        case "zalog_pts":
                            res = Config.Zalog.Zalog_AppendPayWithOverdueCloused;
                            break;
                        case "bilet":
                        case "bilet_pts":
                            res = Config.Bilet.Bilet_AppendPayWithOverdueCloused;
                            break;
                        case "bilet2":
                        case "bilet2_pts":
                            res = Config.Bilet2.Bilet_AppendPayWithOverdueCloused;
                            break;
                        default:
                            break;
                    }
                    return res;
                }
            }
            /// <summary>
            /// Returns the raw string of the matching section. Unknown types give "0", as
            /// AppendPayWithOverdueCloused does.
            /// </summary>
            public string UseStrongZaymPeriod
            {
                get
                {
                    string res = "0";
                    switch (ContractTypeName)
                    {
                        case "dkpo":
                        case "dkpo_pts":
                            res = Config.DKP.DKP_UseStrongZaymPeriod;
                            break;
                        case "zalog":
                        case "zalog_pts":
                            res = Config.Zalog.Zalog_UseStrongZaymPeriod;
                            break;
                        case "bilet":
                        case "bilet_pts":
                            res = Config.Bilet.Bilet_UseStrongZaymPeriod;
                            break;
                        case "bilet2":
                        case "bilet2_pts":
                            res = Config.Bilet2.Bilet_UseStrongZaymPeriod;
                            break;
                        default:
                            break;
                    }
                    return res;
                }
            }
            /// <summary>
            /// Only ticket types can turn this on. dkpo and pledge types are fixed to false, as are
            /// unknown types.
            /// </summary>
            public bool FirstDayWithotPercent
            {
                get
                {
                    bool res = false;
                    switch (ContractTypeName)
                    {
                        case "dkpo":
                        case "dkpo_pts":
                            res = false;
                            break;
                        case "zalog":
                        case "zalog_pts":
                            res = false;
                            break;
                        case "bilet":
                        case "bilet_pts":
                            res = Config.Bilet.Bilet_FirstDayWithotPercent == "1";
                            break;
                        case "bilet2":
                        case "bilet2_pts":
                            res = Config.Bilet2.Bilet_FirstDayWithotPercent == "1";
                            break;
                        default:
                            break;
                    }
                    return res;
                }
            }
            /// <summary>
            /// true only for ticket types whose section sets this flag to exactly "1". All other
            /// types give false.
            /// </summary>
            public bool MinusOneDayToCalcPercent
            {
                get
                {
                    bool res = false;
                    switch (ContractTypeName)
                    {
                        case "dkpo":
                        case "dkpo_pts":
                            res = false;
                            break;
                        case "zalog":
                        case "zalog_pts":
                            res = false;
                            break;
                        case "bilet":
                        case "bilet_pts":
                            res = Config.Bilet.Bilet_MinusOneDayToCalcPercent == "1";
                            break;
                        case "bilet2":
                        case "bilet2_pts":
                            res = Config.Bilet2.Bilet_MinusOneDayToCalcPercent == "1";
                            break;
                        default:
                            break;
                    }
                    return res;
                }
            }
            /// <summary>
            /// Follows the same pattern as MinusOneDayToCalcPercent, but reads its own OnlyForOpen
            /// setting from the ticket sections.
            /// </summary>
            public bool MinusOneDayToCalcPercentOnlyForOpen
            {
                get
                {
                    bool res = false;
                    switch (ContractTypeName)
                    {
                        case "dkpo":
                        case "dkpo_pts":
                            res = false;
                            break;
                        case "zalog":
                        case "zalog_pts":
                            res = false;
                            break;
                        case "bilet":
                        case "bilet_pts":
                            res = Config.Bilet.Bilet_MinusOneDayToCalcPercentOnlyForOpen == "1";
                            break;
                        case "bilet2":
                        case "bilet2_pts":
                            res = Config.Bilet2.Bilet_MinusOneDayToCalcPercentOnlyForOpen == "1";
                            break;
                        default:
                            break;
                    }
                    return res;
                }
            }
            public string AutoCalcPercentInPreferentialPeriod
            {
                get
                {
                    // Unknown types return an empty string here, not "0".
                    string res = "";
                    switch (ContractTypeName)
                    {
                        case "dkpo":
                        case "dkpo_pts":
                            res = Config.DKP.DKP_AutoCalcPercentInPreferentialPeriod;
                            break;
                        case "zalog":
                        case "zalog_pts":
                            res = Config.Zalog.Zalog_AutoCalcPercentInPreferentialPeriod;
                            break;
                        case "bilet":
                        case "bilet_pts":
                            res = Config.Bilet.Bilet_AutoCalcPercentInPreferentialPeriod;
                            break;
                        case "bilet2":
                        case "bilet2_pts":
                            res = Config.Bilet2.Bilet_AutoCalcPercentInPreferentialPeriod;
                            break;
                        default:
                            break;
                    }
                    return res;
                }
            }
            /// <summary>
            /// Only ticket types parse a configured value, calling GetDouble with 0 as the second
            /// argument. dkpo, pledge and unknown types return 0.
            /// </summary>
            public double PreferentialPeriodDayAlterPercent
            {
                get
                {
                    double res = 0;
                    switch (ContractTypeName)
                    {
                        case "dkpo":
                        case "dkpo_pts":
                            res = 0;
                            break;
                        case "zalog":
                        case "zalog_pts":
                            res = 0;
                            break;
                        case "bilet":
                        case "bilet_pts":
                            res = DRADELIN.Base.Utils.CommonTools.GetDouble(Config.Bilet.Bilet_PreferentialPeriodDayAlterPercent, 0);
                            break;
                        case "bilet2":
                        case "bilet2_pts":
                            res = DRADELIN.Base.Utils.CommonTools.GetDouble(Config.Bilet2.Bilet_PreferentialPeriodDayAlterPercent, 0);
                            break;
                        default:
                            break;
                    }
                    return res;
                }
            }
        }
    }
}
