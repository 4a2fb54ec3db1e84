/*
 * Periodically re-checks vehicle-collateral contracts against external vehicle-history, register
 * and arbitration lookups, and stores the outcome on each contract. ProcessCheck reads a per-day
 * counter and builds a filter with GetQuery. It then runs CheckContractsByQuery twice: first for
 * contracts not checked in the last six days, then for contracts whose previous run left error
 * flags. For each contract, CheckContract starts lookups as parallel tasks through GetResult,
 * which appends a timing and status entry to a list shared by those tasks. SetSectionResult and
 * GetRowsData turn each returned table into counts and dates on a CircleCheckSection, and
 * CheckFedAndReestrZalogov adds the pledge-register results and collects second-loan rows.
 * Everything found is saved in one transaction together with a new check record, after which the
 * gathered log entries go to a file and to grouped recording actions.
 */
using OBBELOR.Libs;
using OBBELOR.Libs.DB;
using OBBELOR.Libs.Services;
using Tortalor.Aquilon2.Core;
using static Tortalor.Aquilon2.Core.BaseInfo;
using Tortalor.KORM;
using RennoLio;
using static RennoLio.Dogovor;
using Newtonsoft.Json;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Collaterals.Vehicle;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.CommonChecks;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.RecordingAction;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Utils;
using DRADELIN.Parser.Shared;
using DRADELIN.Services.Telegram;
using DRADELIN.Validator;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using DRADELIN.Base.Common.Utils.TaskManagment;
using System.Text.RegularExpressions;

namespace DRADELIN.Common.CircleCheck
{
    /// <summary>
    /// Scheduled within the time-of-day window given to the constructor; CanRun and NeedRun add a
    /// weekday filter and an hourly throttle on top of the base class checks, and Run drives the
    /// whole cycle through ProcessCheck.
    /// </summary>
    public sealed class CircleCheckTask : ScheduledRangeTask
    {
        /// <summary>
        /// Allowed only when the base check passes, the module is enabled and today's UTC weekday
        /// number is listed in Days; DayOfWeek casts Sunday to 0 and Saturday to 6, so Days = {1,
        /// 3} allows Monday and Wednesday only. The day is taken from UTC, so near midnight it can
        /// differ from the local day.
        /// </summary>
        public override bool CanRun 
        { 
            get 
            {
                bool weekDayEquals = RennoLio.Config.Modules.CircleCheckConfig.Days.Contains((int)DateTime.UtcNow.DayOfWeek);
                return base.CanRun && RennoLio.Config.Modules.CircleCheckConfig.Enabled && weekDayEquals;
            }
        }

        /// <summary>
        /// Due when base.NeedRun holds and the task was never launched (LastLaunchTime still at
        /// either minimum sentinel) or more than one hour has passed since the last launch;
        /// launched at 10:00 UTC, it is due again only after 11:00 UTC.
        /// </summary>
        public override bool NeedRun
        {
            get
            {
                bool needRunInner = false;
                if (base.NeedRun)
                {
                    needRunInner = LastLaunchTime == DateTime.MinValue ||
                              LastLaunchTime == DateTime2.MinSystemDate ||
                              DateTime.UtcNow - LastLaunchTime > TimeSpan.FromHours(1);
                }
                return needRunInner;
            }
        }

        private DateTime LastGetDate { get; set; } = DateTime.MinValue;
        
        public CircleCheckTask(TimeSpan timeOfDayMin, TimeSpan timeOfDayMax):
            base(ct => null, timeOfDayMin, timeOfDayMax) 
        {

        }

        /// <summary>
        /// Sets Laucnhed and stamps LastLaunchTime before the work starts, so the one-hour throttle
        /// in NeedRun counts from the start of a run, not from its end. ProcessCheck runs
        /// synchronously on a thread-pool thread; the token only decides whether that work is
        /// started, because ProcessCheck does not take it. Exceptions are logged rather than
        /// rethrown, and the finally block clears Laucnhed so a failed run never leaves the task
        /// marked as running.
        /// </summary>
        public override async Task Run(CancellationToken ct)
        {
            try
            {
                UserLogManager.Instance?.AddMessageLog("CircleCheckTask:Run", UserActionType.Start);
                Laucnhed = true;
                // Stamped even if the run later fails, so a failing run is not retried until an
                // hour has passed.
                this.LastLaunchTime = DateTime.UtcNow;

                await Task.Run(() => {
                    this.ProcessCheck();
                }, ct);

                UserLogManager.Instance?.AddMessageLog("CircleCheckTask:Run", UserActionType.Stop);
            }
            catch (Exception ex)
            {
                UserLogManager.Instance?.AddErrorLog("CircleCheckTask:Run", ex);
            }
            finally
            {
                Laucnhed = false;
            }
        }

        /// <summary>
        /// One table row whose date passed the filter in GetRowsData; Title_1 and Title_2 hold the
        /// values of the optional title columns and stay null when those columns are not requested
        /// or not found in the table.
        /// </summary>
        public class OverRowData
        {
            public DateTime Date { get; set; }
            public string Title_1 { get; set; }
            public string Title_2 { get; set; }
        }

        /// <summary>
        /// Runs one lookup of the given kind and copies the parser result into a DataResult,
        /// returning null when the parser returned nothing or set ServerError. The out flags come
        /// from the parser through ref arguments. Each call appends one CircleCheckContractLog
        /// entry to log, under a lock because CheckContract runs up to five of these calls at once
        /// into the same list. For the Arbitr kind the vin argument carries a client INN rather
        /// than a VIN.
        /// </summary>
        public static DataResult GetResult(string contractNumber, long baseObjectId, DateTime contractOpenedDate, VinInfoCheckType checkType, string vin, 
            out bool serviceUnavalable, out string originalResponse, out string error, out bool originalOKFlag, out bool queueFull, List<CircleCheckContractLog> log)
        {
            serviceUnavalable = false;

            // BeginTime and EndTime use local time, so the entry records how long the parser call
            // took, retries by the parser included.
            var logMessage = new CircleCheckContractLog();
            logMessage.CheckType = checkType;
            logMessage.Vin = vin;
            logMessage.BeginTime = DateTime.Now;

            queueFull = false;
            originalOKFlag = false;
            originalResponse = "";
            // Stays null on every failure path, which callers treat as "no data" and, in
            // CheckContract, as a reason to retry once.
            DataResult result = null;

            // В некоторых функциях входным параметров является список пары- имя параметра и значение
            var parameters = new List<KeyValuePair<string, string>>();
            // Arbitr lookups send the INN together with the contract opened date formatted with
            // DefaultDateFormat; every other kind sends only the VIN under the "vin" name.
            if (checkType == VinInfoCheckType.Arbitr)
            {
                parameters.Add(new KeyValuePair<string, string>("inn", vin));
                parameters.Add(new KeyValuePair<string, string>("DateFrom", contractOpenedDate.ToString(DRADELIN.Base.Config.DefaultDateFormat)));
            }
            else
            {
                parameters.Add(new KeyValuePair<string, string>("vin", vin));
            }

            error = "";
            bool cacheData = false;
            string parserKey = "";

            // The three register kinds are dispatched here; all other kinds go to the
            // vehicle-history parser below. Only that parser fills originalResponse,
            // originalOKFlag and queueFull, so register lookups always return them as "", false
            // and false.
            if (checkType == VinInfoCheckType.ReestrZalogov || checkType == VinInfoCheckType.FedResurs || checkType == VinInfoCheckType.Arbitr)
            {
                parserKey = "YOUR_REGISTRY_PARSER_KEY";
                switch (checkType)
                {
                    case VinInfoCheckType.ReestrZalogov:
                        {
                            CheckVin.ReestrZalogovVinResult res = CheckVin.ExecuteByVin(parserKey, parameters, ref error, ref cacheData, ref serviceUnavalable);
                            if (res != null && !res.ServerError)
                            {
                                result = new DataResult();
                                result.Fields = res.Fields;
                                result.ResultState = res.ResultState;
                                result.ShortResultText = res.ResponseResultText;
                                // FunctionName tags which source produced the DataResult; the tag
                                // travels with the result into the list saved on the check record.
                                result.FunctionName = "vin.reestr-zalogov.ru";
                            }
                            break;
                        }
                    case VinInfoCheckType.FedResurs:
                        {
                            var cacheFlag = false;
                            var res = FedResursEncumbrance.Execute(parameters, "", ref error, ref cacheData, ref serviceUnavalable, ref cacheFlag);
                            if (res != null && !res.ServerError)
                            {
                                result = new DataResult();
                                result.Fields = res.Fields;
                                result.ResultState = res.ResultState;
                                result.ShortResultText = res.ResponseResultText;
                                result.FunctionName = "encumbrance.fedresurs.ru";
                            }
                            break;
                        }
                    case VinInfoCheckType.Arbitr:
                        {
                            KadArbitr.KadArbitrResult res = KadArbitr.Execute(parserKey, parameters, ref error, ref cacheData, ref serviceUnavalable);
                            if (res != null && !res.ServerError)
                            {
                                result = new DataResult();
                                result.Fields = res.Fields;
                                result.ResultState = res.ResultState;
                                result.ShortResultText = res.ResponseResultText;
                                result.FunctionName = "kad.arbitr.ru";
                            }
                            break;
                        }
                }
            }
            else
            {
                
                // Both parser variants return the same result type, so the code after this choice
                // does not depend on which one served the request.
                DRADELIN.Parser.Gibdd.CheckVinInfo.GibddVinInfoResult resInner = null;
                // UseGibdd3 selects the parser implementation; the variant used here also receives
                // a fixed count argument of 1 that the other variant does not take.
                if (RennoLio.Config.Modules.CircleCheckConfig.UseGibdd3)
                {
                    parserKey = "YOUR_GIBDD3_PARSER_KEY";
                    resInner = DRADELIN.Parser.PersonalParser.Gibdd.CheckVinInfo.Execute(parserKey, checkType, parameters, 1, ref error, ref cacheData,
                                                                               ref serviceUnavalable, ref originalResponse, ref originalOKFlag, ref queueFull);
                }
                else
                {
                    parserKey = "YOUR_GIBDD_PARSER_KEY";
                    resInner = DRADELIN.Parser.ParserApi.Gibdd.CheckVinInfo.Execute(parserKey, checkType, parameters, ref error, ref cacheData,
                                                                               ref serviceUnavalable, ref originalResponse, ref originalOKFlag, ref queueFull);
                }
                

                // When detail logging is on, every vehicle lookup is logged with its flags in the
                // key and the raw response in the body, whether or not it succeeded.
                if (RennoLio.Config.Modules.CircleCheckConfig.DetailLogOn)
                {
                    UserLogManager.Instance.AddMessageLog("CircleCheckTask:QueryLog:" + originalOKFlag + ":" + serviceUnavalable + ":" + queueFull,
                                                          UserActionType.Change, checkType + ":" + vin + ":" + error, originalResponse);
                }

                // ResultState and ShortResultText are copied as-is; success or failure of the
                // lookup itself is carried only by the out flags and by whether a result exists.
                if (resInner != null && !resInner.ServerError)
                {
                    result = new DataResult();
                    result.Fields = resInner.Fields;
                    result.ResultState = resInner.ResultState;
                    result.ShortResultText = resInner.ResponseResultText;

                    // Any kind not listed in this switch keeps FunctionName unset.
                    switch (checkType)
                    {
                        case VinInfoCheckType.AutoHistory:
                            result.FunctionName = "vin.gibdd.ru";
                            break;
                        case VinInfoCheckType.Dtp:
                            result.FunctionName = "vin_dtp.gibdd.ru";
                            break;
                        case VinInfoCheckType.Restrict:
                            result.FunctionName = "vin_restrict.gibdd.ru";
                            break;
                        case VinInfoCheckType.Wanted:
                            result.FunctionName = "vin_wanted.gibdd.ru";
                            break;
                    }
                }
            }

            // The log entry records the final values of the out flags, so it shows exactly what
            // the caller receives.
            logMessage.serviceUnavalable = serviceUnavalable;
            logMessage.originalResponse = originalResponse;
            logMessage.error = error;
            logMessage.originalOKFlag = originalOKFlag;
            logMessage.queueFull = queueFull;
            logMessage.Result = result;
            logMessage.ContractNumber = contractNumber;
            logMessage.BaseObjectId = baseObjectId;
            logMessage.EndTime = DateTime.Now;

            // Locking the list instance is what serializes concurrent appends from the parallel
            // lookup tasks in CheckContract and CheckFedAndReestrZalogov.
            lock (log)
            {
                log.Add(logMessage);
            }

            return result;
        }

        /// <summary>
        /// Reads the table named tableCode from res, updates the section counters from it and
        /// returns true only when that table exists and has non-null Rows. With no date columns
        /// every row counts as found; otherwise GetRowsData counts only rows dated on or after
        /// contractDate, optionally widened by contractDateShiftDays. overFindRows is never null on
        /// return. A null section is allowed: the flag and rows are still computed, only the
        /// section updates are skipped.
        /// </summary>
        public static bool SetSectionResult(CircleCheckSection section, DateTime contractDate, int contractDateShiftDays, 
            DataResult res, string tableCode, string dateFieldCode, string dateFieldCode2, string titleFieldCode, string titleFieldCode2,
            out List<OverRowData> overFindRows, string dateFormat = "")
        {
            bool result = false;

            // Initialised first so callers get an empty list when the table is missing.
            overFindRows = new List<OverRowData>();

            var dataField = res.GetField(tableCode);
            if (dataField != null)
            {
                var table = dataField as TableField;
                if (table != null && table.Rows != null)
                {
                    result = true;
                    List<DateTime> dates = new List<DateTime>();

                    // The previous count is captured before it is zeroed below, so the change
                    // against the last run can still be computed.
                    long prevOverVal = section?.OverDateResult ?? 0;

                    if (section != null)
                    {
                        // CountResults is the raw row count, while OverDateResult is rebuilt from
                        // zero by GetRowsData as only rows within the date window are counted.
                        section.CountResults = table.Rows.Count;
                        section.OverDateResult = 0;

                        section.LastCheckDate = DateTime.Now.Date;
                    }

                    // Each GetRowsData call adds to OverDateResult and to the shared dates list,
                    // while overFindRows holds the rows of the last call made.
                    if (!string.IsNullOrEmpty(dateFieldCode) || !string.IsNullOrEmpty(dateFieldCode2))
                    {
                        if (!string.IsNullOrEmpty(dateFieldCode))
                        {
                            int columndIndex = table.GetColumnIndex(dateFieldCode);
                            overFindRows = GetRowsData(section, dates, table, contractDate, contractDateShiftDays,
                                                       columndIndex, titleFieldCode, titleFieldCode2, dateFormat);
                        }

                        if (!string.IsNullOrEmpty(dateFieldCode2))
                        {
                            int columndIndex = table.GetColumnIndex(dateFieldCode2);
                            overFindRows = GetRowsData(section, dates, table, contractDate, contractDateShiftDays,
                                                       columndIndex, titleFieldCode, titleFieldCode2, dateFormat);
                        }

                        // A change is recorded only when the count moved: previous 2 and now 3
                        // gives ChangedValue 1, PrevOverCount 2 and ChangedDate today; an
                        // unchanged count leaves the earlier change record as it was.
                        if (section != null && section.OverDateResult != prevOverVal)
                        {
                            section.ChangedValue = section.OverDateResult - prevOverVal;
                            section.ChangedDate = DateTime.Now.Date;

                            section.PrevOverCount = prevOverVal;
                        }
                    }
                    else if (section != null)
                    {
                        section.CountResults = table.Rows.Count;
                        section.OverDateResult = table.Rows.Count;
                    }

                    // LastActionDate is the latest kept date above MinSystemDate; since dates is
                    // filled only in the date-column branch, sections without date columns always
                    // end up with MinSystemDate.
                    if (dates.Count(x => x > DateTime2.MinSystemDate) > 0)
                    {
                        if (section != null)
                        {
                            section.LastActionDate = dates.Max(x => x);
                        }
                    }
                    else
                    {
                        if (section != null)
                        {
                            section.LastActionDate = DateTime2.MinSystemDate;
                        }
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Parses each row's date in columnIndex with CommonTools.GetDate and keeps a row when it
        /// is on or after contractDate, or later than contractDate plus contractDateShiftDays when
        /// the shift is non-zero. Kept rows go into the returned list with their optional titles.
        /// For the register sections a row matching an excluded keyword stays in the returned list
        /// but is neither counted in OverDateResult nor added to dates; ExcludeValues removes such
        /// rows from the second-loan lists later.
        /// </summary>
        public static List<OverRowData> GetRowsData(CircleCheckSection section, List<DateTime> dates, TableField table, DateTime contractDate, int contractDateShiftDays,
            int columnIndex, string titleFieldCode, string titleFieldCode2, string dateFormat)
        {
            // Loaded once per call rather than once per row; the result is a lazy sequence, so
            // each enumeration splits the config value again.
            var exludedKeywords = GetCleanExludedCompanies();

            var overFindRows = new List<OverRowData>();

            foreach (var row in table.Rows)
            {
                var rowDataVal = CommonTools.GetDate(row.GetValueByColumnIndex(columnIndex), false, dateFormat);

                //при добавлении актуальных данных, вычитаем по условию
                if (rowDataVal >= contractDate || (contractDateShiftDays != 0 && rowDataVal > contractDate.AddDays(contractDateShiftDays)))
                {
                    var overRow = new OverRowData();
                    overRow.Date = rowDataVal;
                    overFindRows.Add(overRow);

                    if (!string.IsNullOrEmpty(titleFieldCode))
                    {
                        var indx = table.GetColumnIndex(titleFieldCode);
                        if (indx > -1)
                        {
                            var val = row.GetValueByColumnIndex(indx);
                            // An empty cell is replaced by a fixed text, and that text is what
                            // reaches the keyword check and the stored second-loan fields.
                            if (string.IsNullOrEmpty(val))
                            {
                                val = "информация скрыта";
                            }

                            overRow.Title_1 = val;
                        }
                    }

                    if (!string.IsNullOrEmpty(titleFieldCode2))
                    {
                        var indx = table.GetColumnIndex(titleFieldCode2);
                        if (indx > -1)
                        {
                            var val = row.GetValueByColumnIndex(indx);
                            if (string.IsNullOrEmpty(val))
                            {
                                val = "информация скрыта";
                            }

                            overRow.Title_2 = val;
                        }
                    }

                    if (section != null)
                    {
                        // Keyword exclusion applies only to sections coded "fedResurs" or
                        // "reestrZalogov"; other sections count every row that passed the date
                        // test.
                        if (section.Code == "fedResurs" || section.Code == "reestrZalogov")
                        {
                            if (ContainsInExludedCompanies(overRow, exludedKeywords))
                            {
                                // Setting the local to null only skips the counting below; the
                                // object already added to overFindRows remains there.
                                overRow = null;
                            }
                        }
                    }
                    
                    // Only rows that survived exclusion raise OverDateResult and feed
                    // LastActionDate through dates.
                    if (overRow != null)
                    {
                        if (section != null)
                        {
                            section.OverDateResult++;
                        }
                        dates.Add(rowDataVal);
                    }

                }
            }

            return overFindRows;
        }

        /// <summary>
        /// Runs the full check for one contract and reports through out values. serviceUnavalable
        /// is true when the main block threw or when at least four of the owners, DTP, restriction,
        /// wanted and arbitration lookups ended without data but with an error. countSuccess counts
        /// calls whose originalOKFlag came back true, retries included. isUpdate tells whether the
        /// contract row was saved. The main block runs inside ExceptionsEater, so the file log and
        /// recording actions still run after a failure. With correctionErrors set, only lookups
        /// flagged in CircleCheckLastErrors are repeated, and CircleCheckLastDate is left unchanged
        /// when the results are saved.
        /// </summary>
        public static void CheckContract(DogovorInfo contract, bool manualCheck, bool correctionErrors, out bool serviceUnavalable, out int countSuccess, out bool isUpdate)
        {
            // Collects one entry per GetResult call from every task below; it is written to the
            // log file and grouped into recording actions after the main block, whatever happened
            // inside it.
            var logMessages = new List<CircleCheckContractLog>();

            countSuccess = 0;
            // C# lambdas cannot capture out parameters, so the lambdas work on these locals and
            // the out values are copied from them at the end.
            int innerCountSuccess = 0;
            serviceUnavalable = false;
            bool providerError = false;

            isUpdate = false;
            bool innerIsUpdate = false;

            Exception error1;
            Exception error2;
            Exception error3;

            ExceptionsEater.TryCallDefault(() =>
            {
                // Only an auto collateral is checked; any other type falls through to saveLastDate
                // and just gets today's CircleCheckLastDate.
                var mainCollateral = contract.GetMainCollateral();

                bool saveLastDate = false;

                if (mainCollateral.CollateralType == CollateralTypes.Auto)
                {
                    var pts = (mainCollateral as CollateralAuto).ConcreteData.Pts;
                    var vin = pts?.Vin;
                    string pattern = @"[а-яА-ЯёЁ]";
                    // Проверка на наличие русских букв
                    bool containsUnwantedChars = !string.IsNullOrEmpty(vin) && Regex.IsMatch(vin, pattern);

                    // The VIN must be non-empty, contain no hyphen and no Cyrillic letters, and
                    // pass VIN.SimpleValidate. Otherwise the contract is only stamped with today's
                    // date, which keeps it out of the main query for the next seven days, because
                    // that query needs a last check date before today minus six days.
                    if (!string.IsNullOrEmpty(vin) && !vin.Contains("-") && VIN.SimpleValidate(vin) && !containsUnwantedChars)
                    {
                        // The same errors object is written by the parallel lookup tasks, each
                        // task setting its own property, and it is saved back on the contract only
                        // when HasErrors is true.
                        var info = contract.GetCircleCheckInfo() ?? new CircleCheckInfo();
                        var errors = contract.CircleCheckLastErrors;
                        if (errors == null)
                        {
                            errors = new CircleCheckErrors();
                        }

                        // Every DataResult that comes back non-null is gathered here, and a
                        // non-empty list is what triggers saving a new check record.
                        var results = new List<DataResult>();

                        int countErrors = 0;

                        //флаги нахождения таблиц

                        bool autoOwnersFound = false;
                        bool restrictionsFound = false;
                        bool wantedFound = false;
                        bool dtpFound = false;
                        bool reestrZalogovFound = false;
                        bool fedResursFound = false;
                        bool arbitrFound = false;

                        bool resetSecondLoanInfo = false;

                        DateTime creationDate = DateTime2.MinSystemDate;

                        // A contract without a parent uses its own creation date; a child contract
                        // uses the creation date of the parent with the lowest ID.
                        if (contract.ParentContractId <= 0)
                        {
                            creationDate = contract.CreationDate;
                        }
                        else
                        {
                            //берем дату создания исходного договора
                            if (contract.ParentContractsIds.Count > 0)
                            {
                                var parentId = contract.ParentContractsIds.OrderBy(x => x).First();
                                if (parentId > 0 && parentId != contract.ID)
                                {
                                    var parentContract = new ContractItemsFactory().GetById(parentId);
                                    creationDate = parentContract.CreationDate;
                                }
                            }
                        }

                        // If no date was found, for example because the parent list is empty or
                        // its lowest ID is this contract itself, the block ends here and nothing
                        // is saved, not even the last check date.
                        if (creationDate == DateTime2.MinSystemDate)
                        {
                            return;
                        }

                        //берем ограниченый период
                        creationDate = creationDate.Date.AddDays(RennoLio.Config.Modules.CircleCheckConfig.ShitCreationDays);

                        // These lists are filled by CheckFedAndReestrZalogov and later reduced to
                        // the latest-dated row written to the second-loan fields.
                        List<OverRowData> secondLoanDataReestr = new List<OverRowData>();

                        List<OverRowData> secondLoanDataFed = new List<OverRowData>();

                        //если договор не закрыт и не завершен проверяем.
                        if (contract.State != DogovorState.Closed && contract.State != DogovorState.Rejected && contract.State != DogovorState.Sold)
                        {
                            DataResult ownersResult = null;
                            string ownerResponse = "";
                            string ownerError = "";

                            Task ownersTask = null;

                            // A normal run starts every lookup; a correction run starts only those
                            // whose previous error flag is set. Each task tries once, waits 2
                            // seconds and tries once more when the result was null or the service
                            // reported unavailable, then stores the final state in
                            // errors.OwnersError, which decides whether the next correction run
                            // repeats this lookup.
                            if (!correctionErrors || (correctionErrors && errors.OwnersError == true))
                            {
                                ownersTask = Task.Factory.StartNew(() =>
                                {
                                    bool success = false;
                                    bool serviceUnavalableInner = false;

                                    ownersResult = GetResult(contract.StringNumber, contract.ID, creationDate.Date, VinInfoCheckType.AutoHistory, vin,
                                                                               out serviceUnavalableInner, out ownerResponse, out ownerError, out success, out _, logMessages);

                                    // A null result is treated like an unavailable service so that
                                    // it also triggers the single retry.
                                    if (ownersResult == null)
                                    {
                                        serviceUnavalableInner = true;
                                    }

                                    if (success)
                                    {
                                        // Interlocked is needed because up to five lookup tasks
                                        // can increment the shared counter at the same time.
                                        Interlocked.Increment(ref innerCountSuccess);
                                    }

                                    //пробуем еще раз для не полученных данных
                                    if (serviceUnavalableInner)
                                    {
                                        Thread.Sleep(2000);

                                        ownersResult = GetResult(contract.StringNumber, contract.ID, creationDate.Date, VinInfoCheckType.AutoHistory, vin,
                                                                         out serviceUnavalableInner, out ownerResponse, out ownerError, out success, out _, logMessages);

                                        if (success)
                                        {
                                            Interlocked.Increment(ref innerCountSuccess);
                                        }
                                    }

                                    errors.OwnersError = serviceUnavalableInner;
                                });
                            }



                            DataResult dtpResult = null;
                            string dtpResponse = "";
                            string dtpError = "";

                            Task dtpTask = null;

                            // Same attempt, wait, retry and flag pattern as the owners lookup,
                            // here for accident records.
                            if (!correctionErrors || (correctionErrors && errors.DtpError == true))
                            {
                                dtpTask = Task.Factory.StartNew(() =>
                                {
                                    bool success = false;
                                    bool serviceUnavalableInner = false;

                                    dtpResult = GetResult(contract.StringNumber, contract.ID, creationDate.Date, VinInfoCheckType.Dtp, vin,
                                                                               out serviceUnavalableInner, out dtpResponse, out dtpError, out success, out _, logMessages);

                                    if (dtpResult == null)
                                    {
                                        serviceUnavalableInner = true;
                                    }

                                    if (success)
                                    {
                                        Interlocked.Increment(ref innerCountSuccess);
                                    }

                                    //пробуем еще раз для не полученных данных
                                    if (serviceUnavalableInner)
                                    {
                                        Thread.Sleep(2000);

                                        dtpResult = GetResult(contract.StringNumber, contract.ID, creationDate.Date, VinInfoCheckType.Dtp, vin,
                                                                         out serviceUnavalableInner, out dtpResponse, out dtpError, out success, out _, logMessages);

                                        if (success)
                                        {
                                            Interlocked.Increment(ref innerCountSuccess);
                                        }
                                    }

                                    errors.DtpError = serviceUnavalableInner;
                                });
                            }

                            DataResult restrictResult = null;
                            string restrictResponse = "";
                            string restrictError = "";

                            Task restrictTask = null;

                            // Same attempt, wait, retry and flag pattern, here for registration
                            // restrictions.
                            if (!correctionErrors || (correctionErrors && errors.RestrictError == true))
                            {
                                restrictTask = Task.Factory.StartNew(() =>
                                {
                                    bool success = false;
                                    bool serviceUnavalableInner = false;

                                    restrictResult = GetResult(contract.StringNumber, contract.ID, creationDate.Date, VinInfoCheckType.Restrict, vin,
                                                                               out serviceUnavalableInner, out restrictResponse, out restrictError, out success, out _, logMessages);

                                    if (restrictResult == null)
                                    {
                                        serviceUnavalableInner = true;
                                    }

                                    if (success)
                                    {
                                        Interlocked.Increment(ref innerCountSuccess);
                                    }

                                    //пробуем еще раз для не полученных данных
                                    if (serviceUnavalableInner)
                                    {
                                        Thread.Sleep(2000);

                                        restrictResult = GetResult(contract.StringNumber, contract.ID, creationDate.Date, VinInfoCheckType.Restrict, vin,
                                                                         out serviceUnavalableInner, out restrictResponse, out restrictError, out success, out _, logMessages);

                                        if (success)
                                        {
                                            Interlocked.Increment(ref innerCountSuccess);
                                        }
                                    }

                                    errors.RestrictError = serviceUnavalableInner;
                                });
                            }

                            DataResult wantedResult = null;
                            string wantedResponse = "";
                            string wantedError = "";

                            Task wantedTask = null;

                            // Same attempt, wait, retry and flag pattern, here for the wanted
                            // list.
                            if (!correctionErrors || (correctionErrors && errors.WantedError == true))
                            {
                                wantedTask = Task.Factory.StartNew(() =>
                                {
                                    bool success = false;
                                    bool serviceUnavalableInner = false;

                                    wantedResult = GetResult(contract.StringNumber, contract.ID, creationDate.Date, VinInfoCheckType.Wanted, vin,
                                                                               out serviceUnavalableInner, out wantedResponse, out wantedError, out success, out _, logMessages);

                                    if (wantedResult == null)
                                    {
                                        serviceUnavalableInner = true;
                                    }

                                    if (success)
                                    {
                                        Interlocked.Increment(ref innerCountSuccess);
                                    }

                                    //пробуем еще раз для не полученных данных
                                    if (serviceUnavalableInner)
                                    {
                                        Thread.Sleep(2000);

                                        wantedResult = GetResult(contract.StringNumber, contract.ID, creationDate.Date, VinInfoCheckType.Wanted, vin,
                                                                         out serviceUnavalableInner, out wantedResponse, out wantedError, out success, out _, logMessages);

                                        if (success)
                                        {
                                            Interlocked.Increment(ref innerCountSuccess);
                                        }
                                    }

                                    errors.WantedError = serviceUnavalableInner;
                                });
                            }

                            DataResult arbitrResult = null;
                            string arbitrResponse = "";
                            string arbitrError = "";

                            Task arbitrTask = null;

                            // Arbitration is looked up only when the config switch is "1", the
                            // contract has overdue days and the client has a non-empty INN; the
                            // INN is sent in place of the VIN.
                            if (RennoLio.Config.CircleCheck_CheckArbitr == "1" && contract.OverdueDaysCount > 0)
                            {
                                if (!correctionErrors || (correctionErrors && errors.ArbitrError == true))
                                {
                                    var client = new ClientItemsFactory().GetById(contract.ClientId);
                                    var clientInn = client?.INN ?? "";
                                    if (!string.IsNullOrEmpty(clientInn))
                                    {
                                        arbitrTask = Task.Factory.StartNew(() =>
                                        {
                                            bool success = false;
                                            bool serviceUnavalableInner = false;

                                            arbitrResult = GetResult(contract.StringNumber, contract.ID, creationDate.Date, VinInfoCheckType.Arbitr, clientInn,
                                                                                       out serviceUnavalableInner, out arbitrResponse, out arbitrError, out success, out _, logMessages);

                                            if (arbitrResult == null)
                                            {
                                                serviceUnavalableInner = true;
                                            }

                                            if (success)
                                            {
                                                Interlocked.Increment(ref innerCountSuccess);
                                            }

                                            //пробуем еще раз для не полученных данных
                                            if (serviceUnavalableInner)
                                            {
                                                Thread.Sleep(2000);

                                                arbitrResult = GetResult(contract.StringNumber, contract.ID, creationDate.Date, VinInfoCheckType.Arbitr, clientInn,
                                                                                 out serviceUnavalableInner, out arbitrResponse, out arbitrError, out success, out _, logMessages);

                                                if (success)
                                                {
                                                    Interlocked.Increment(ref innerCountSuccess);
                                                }
                                            }

                                            errors.ArbitrError = serviceUnavalableInner;
                                        });
                                    }
                                }
                            }
                            

                            // All started lookups are awaited before any result variable is read;
                            // tasks that were never started are null and skipped. An exception
                            // thrown inside a task comes out of Wait and ends the main block
                            // through ExceptionsEater, which sets providerError.
                            wantedTask?.Wait();
                            restrictTask?.Wait();
                            dtpTask?.Wait();
                            ownersTask?.Wait();
                            arbitrTask?.Wait();

                            //сохраняем результаты
                            if (ownersResult != null)
                            {
                                results.Add(ownersResult);
                                // The owners section uses both the from and the to date columns,
                                // so a row whose dates both fall after creationDate is counted
                                // twice.
                                autoOwnersFound = CircleCheckTask.SetSectionResult(info.AutoOwnersSection, creationDate, 0, ownersResult,
                                                                                   "autoOwners", "autoOwnersOperationDateFrom", 
                                                                                   "autoOwnersOperationDateTo",
                                                                                   "", "", out _);

                                if (ownersResult != null)
                                {
                                    var dataField = ownersResult.GetField("autoOwners");
                                    if (dataField != null)
                                    {
                                        var table = dataField as TableField;
                                        if (table != null && table.Rows != null && table.Rows.Count > 0)
                                        {
                                            // RegStopFlag becomes true whenever the owners table
                                            // has rows and is cleared as soon as any row's to-date
                                            // cell, lowercased and with spaces removed, equals the
                                            // fixed marker compared below; a row reading "Н. в."
                                            // normalises to that marker and clears the flag.
                                            info.RegStopFlag = true;
                                            //здесь проверяем не осит ли результат проверки овнеров что у предмета не сняты обременения ТС
                                            var dateToIndex = table.GetColumnIndex("autoOwnersOperationDateTo");
                                            if (dateToIndex >= 0)
                                            {
                                                foreach (var row in table.Rows)
                                                {
                                                    var val = row.GetValueByColumnIndex(dateToIndex);
                                                    if (!string.IsNullOrEmpty(val))
                                                    {
                                                        if (val.ToLower().Replace(" ", "") == "н.в.")
                                                        {
                                                            info.RegStopFlag = false;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A missing result counts as an error only when the task flagged
                                // it or returned error text; a lookup skipped in a correction run
                                // has a false flag and empty text, so it is not counted.
                                if (errors.OwnersError || !string.IsNullOrEmpty(ownerError))
                                {
                                    countErrors++;

                                    UserLogManager.Instance?.AddErrorLog("CircleCheckTask:CheckContract",
                                                                         "ошибка проверки периодов владения:" + contract.ItemID + ":" + contract.StringNumber + ":" + contract.CollateralField1 + ":" + ownerError,
                                                                         ownerResponse);
                                }
                            }

                            if (dtpResult != null)
                            {
                                results.Add(dtpResult);
                                // Accident and restriction sections use one date column each, with
                                // no shift and no titles.
                                dtpFound = CircleCheckTask.SetSectionResult(info.DtpSection, creationDate, 0, dtpResult,
                                                                            "autoDTP", "autoDTPDate", "", "", "", out _);
                            }
                            else
                            {
                                if (errors.DtpError || !string.IsNullOrEmpty(dtpError))
                                {
                                    countErrors++;

                                    UserLogManager.Instance?.AddErrorLog("CircleCheckTask:CheckContract",
                                                                        "ошибка проверки дтп:" + contract.ItemID + ":" + contract.StringNumber + ":" + contract.CollateralField1 + ":" + dtpError,
                                                                        dtpResponse);
                                }
                            }

                            if (restrictResult != null)
                            {
                                results.Add(restrictResult);
                                restrictionsFound = CircleCheckTask.SetSectionResult(info.RestrictionSection, creationDate, 0, restrictResult,
                                                                                     "restrictions", "restrictionDate", "", "", "", out _);
                            }
                            else
                            {
                                if (errors.RestrictError || !string.IsNullOrEmpty(restrictError))
                                {
                                    countErrors++;

                                    UserLogManager.Instance?.AddErrorLog("CircleCheckTask:CheckContract",
                                                                        "ошибка проверки ограничений:" + contract.ItemID + ":" + contract.StringNumber + ":" + contract.CollateralField1 + ":" + restrictError,
                                                                        restrictResponse);
                                }
                            }

                            if (wantedResult != null)
                            {
                                results.Add(wantedResult);
                                // The wanted section has no date column, so every returned row
                                // counts as found.
                                wantedFound = CircleCheckTask.SetSectionResult(info.WantedSection, creationDate, 0, wantedResult, 
                                                                               "wanted", "", "", "", "", out _);
                            }
                            else
                            {
                                if (errors.WantedError || !string.IsNullOrEmpty(wantedError))
                                {
                                    countErrors++;

                                    UserLogManager.Instance?.AddErrorLog("CircleCheckTask:CheckContract",
                                                                        "ошибка проверки розыск:" + contract.ItemID + ":" + contract.StringNumber + ":" + contract.CollateralField1 + ":" + wantedError,
                                                                        wantedResponse);
                                }
                            }

                            if(arbitrResult != null)
                            {
                                results.Add(arbitrResult);
                                // Arbitration dates are parsed with the explicit "yyyy-MM-dd"
                                // format instead of the default parsing.
                                arbitrFound = CircleCheckTask.SetSectionResult(info.ArbitrSection, creationDate, 0, arbitrResult, "arbitrCases", 
                                                                               "CaseDate", "", "", "", out _, dateFormat: "yyyy-MM-dd");
                            }
                            else
                            {
                                if (errors.ArbitrError || !string.IsNullOrEmpty(arbitrError))
                                {
                                    countErrors++;

                                    UserLogManager.Instance?.AddErrorLog("CircleCheckTask:CheckContract",
                                                                        "ошибка проверки арбитраж:" + contract.ItemID + ":" + contract.StringNumber + ":" + arbitrError,
                                                                        arbitrResponse);
                                }
                            }

                            // Four or more failed lookups mark the provider as failing;
                            // CheckContractsByQuery stops after more than five such contracts in a
                            // row.
                            if (countErrors >= 4)
                            {
                                providerError = true;
                            }

                            // For open contracts the register lookup runs only when this switch is
                            // "1"; it runs after the count above, so its errors never affect
                            // providerError.
                            if (RennoLio.Config.CheckClosedContractsNeedCheckOpened == "1")
                            {
                                CheckFedAndReestrZalogov(contract, vin, correctionErrors, errors, ref innerCountSuccess, ref countErrors, logMessages, results, info,
                                                         secondLoanDataReestr, secondLoanDataFed, out reestrZalogovFound, out fedResursFound);
                            }
                        }
                        //для проданного не проверят вин, а только арбитура и федресурс, реествр
                        else if (contract.State == DogovorState.Sold)
                        {
                            // A sold contract gets the register lookups and an arbitration lookup
                            // only; the arbitration lookup here ignores overdue days and
                            // correction flags and is awaited at once, and a failed attempt is
                            // neither counted nor logged in this branch.
                            CheckFedAndReestrZalogov(contract, vin, correctionErrors, errors, ref innerCountSuccess, ref countErrors, logMessages, results, info,
                                                     secondLoanDataReestr, secondLoanDataFed, out reestrZalogovFound, out fedResursFound);

                            DataResult arbitrResult = null;
                            string arbitrResponse = "";
                            string arbitrError = "";

                            var client = new ClientItemsFactory().GetById(contract.ClientId);
                            var clientInn = client?.INN ?? "";
                            if (!string.IsNullOrEmpty(clientInn))
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    bool success = false;
                                    bool serviceUnavalableInner = false;

                                    arbitrResult = GetResult(contract.StringNumber, contract.ID, creationDate.Date, VinInfoCheckType.Arbitr, clientInn,
                                                                                out serviceUnavalableInner, out arbitrResponse, out arbitrError, out success, out _, logMessages);

                                    if (success)
                                    {
                                        innerCountSuccess++;
                                    }

                                    //пробуем еще раз для не полученных данных
                                    if (serviceUnavalableInner)
                                    {
                                        Thread.Sleep(2000);

                                        arbitrResult = GetResult(contract.StringNumber, contract.ID, creationDate.Date, VinInfoCheckType.Arbitr, clientInn,
                                                                            out serviceUnavalableInner, out arbitrResponse, out arbitrError, out success, out _, logMessages);

                                        if (success)
                                        {
                                            innerCountSuccess++;
                                        }
                                    }

                                    errors.ArbitrError = serviceUnavalableInner;
                                })?.Wait();

                                if (arbitrResult != null)
                                {
                                    results.Add(arbitrResult);
                                    arbitrFound = CircleCheckTask.SetSectionResult(info.ArbitrSection, creationDate, 0, arbitrResult, "arbitrCases",
                                                                                   "CaseDate", "", "", "", out _, dateFormat: "yyyy-MM-dd");
                                }
                            }
                            
                        }
                        //есть проблемы:
                        //бывает, что договор в результате закрытия списан, 
                        //а собственник предмета сменился, мы попадаем в этот кейс и вторые залоги после - записываются, но мы не показываем залог.
                        //если в списанном состоянии - пред-договор собственника - то так быть не должно.
                        //но пришлось спасаться, отключив проверку открытого залога в закрытых/спиасанных и установив ограничение проверки,
                        //только запиись в реестре заложников и Федресурсе.
                        else if (contract.State == DogovorState.Closed || contract.State == DogovorState.Rejected)
                        {
                            //проверка второго открытого залога в закрытом/списанном договоре
                            //потенциальная проблема, результат может записаться после фиксации собственника и мы будем показывать лишний залог, решается ручной коррекцией.
                            if (RennoLio.Config.CheckClosedContractsOnlyClosed == "1")
                            {
                                //проверка наличия второго залога
                                var sql = "select count(id) from items_16 where id <> " + contract.ID + " and property_1_48 = 8 and property_1_7 = '" + vin.Replace("'", "''") + "'";
                                // When another record with the same VIN matches this count, the
                                // register lookup is skipped and resetSecondLoanInfo later clears
                                // the second-loan fields on this contract.
                                if (Exec.ExecuteScalar(ConfigSettings.ConnectionString, sql) > 0)
                                {
                                    resetSecondLoanInfo = true;
                                }
                            }
                            
                            if (resetSecondLoanInfo == false)
                            {
                                CheckFedAndReestrZalogov(contract, vin, correctionErrors, errors, ref innerCountSuccess, ref countErrors, logMessages, results, info,
                                                         secondLoanDataReestr, secondLoanDataFed, out reestrZalogovFound, out fedResursFound);
                            }
                        }

                        // Saving happens in one transaction: a new check record holding every
                        // result, the CheckId of each found section, second-loan fields, error
                        // flags and the serialized info on the re-read contract.
                        if (results.Count > 0)
                        {
                            TransactionHelper.InTransaction((t) =>
                            {
                                //создается проверка
                                var commonCheckFactory = new CommonCheckItemsFactory();
                                // The check record is attributed to author code -1 named "system"
                                // and carries the contract's company and branch codes and names.
                                var commonCheckItem = commonCheckFactory.Create();
                                commonCheckItem.TotalReportCheckType = CheckTypes.AutoExpress;

                                commonCheckItem.TotalReportFieldsData = results;

                                commonCheckItem.PersonalDataProcessorCode = contract.CompanyId;
                                commonCheckItem.PersonalDataProcessorName = contract.Company?.CompanyShortName ?? "";

                                commonCheckItem.FilialCode = contract.FilialId;
                                commonCheckItem.FilialName = contract.Filial?.Title;

                                commonCheckItem.Contract = contract;
                                commonCheckItem.CheckAuthorCode = -1;
                                commonCheckItem.CheckAuthorName = "system";

                                commonCheckFactory.ModifyOrAdd(commonCheckItem, t);

                                // The Id is read after ModifyOrAdd, and only sections whose table
                                // was found are linked to this check; the others keep their
                                // earlier CheckId.
                                if (autoOwnersFound)
                                {
                                    info.AutoOwnersSection.CheckId = commonCheckItem.Id;
                                }
                                if (restrictionsFound)
                                {
                                    info.RestrictionSection.CheckId = commonCheckItem.Id;
                                }
                                if (wantedFound)
                                {
                                    info.WantedSection.CheckId = commonCheckItem.Id;
                                }
                                if (dtpFound)
                                {
                                    info.DtpSection.CheckId = commonCheckItem.Id;
                                }
                                if (reestrZalogovFound)
                                {
                                    info.ReestrZalogovSection.CheckId = commonCheckItem.Id;
                                }
                                if (fedResursFound)
                                {
                                    info.FedResursSection.CheckId = commonCheckItem.Id;
                                }
                                if (arbitrFound)
                                {
                                    info.ArbitrSection.CheckId = commonCheckItem.Id;
                                }

                                var factoryContracts = new ContractItemsFactory();
                                //т.к. мы выше не обновляли состояние договора, мы имеем дело с уже существующим в базе объектом.
                                //чтобы обновить дату последней проверки нам нужно заново его получить и обновить внутри транзакции.
                                var updatedContract = (DogovorInfo)factoryContracts.GetById(contract.ID, t);
                                // The big-data part of the re-read contract is loaded inside the
                                // same transaction before its fields are changed and saved with
                                // UpdateBigData.
                                updatedContract.InitBigDataItem(t);

                                // Correction runs leave the date alone, so a contract retried for
                                // errors keeps its place in the regular weekly schedule.
                                if (!correctionErrors)
                                {
                                    updatedContract.CircleCheckLastDate = DateTime.Now.Date;
                                }

                                //если получили второго кредитора - сохраняем данные
                                if (secondLoanDataReestr != null)
                                {
                                    // Keyword-matched rows are dropped, the list is emptied when
                                    // resetSecondLoanInfo is set, and the latest-dated remaining
                                    // row supplies company, client and date; with rows dated on
                                    // days 5 and 12, the day-12 titles are stored. An empty list
                                    // clears the three fields to empty strings and MinSystemDate.
                                    secondLoanDataReestr = ExcludeValues(secondLoanDataReestr);

                                    //очищаем дату второй оплаты, если в списанном попадаем по второму залогу, который был совершен до списания
                                    if (resetSecondLoanInfo)
                                    {
                                        secondLoanDataReestr = new List<OverRowData>();
                                    }

                                    secondLoanDataReestr = secondLoanDataReestr.OrderBy(x => x.Date).ToList();

                                    var lastSecondLoanCompany = secondLoanDataReestr.LastOrDefault();
                                    if (lastSecondLoanCompany != null)
                                    {
                                        updatedContract.SecondLoanCompanies = lastSecondLoanCompany.Title_1;
                                        updatedContract.SecondLoanClient = lastSecondLoanCompany.Title_2;
                                        updatedContract.SecondLoanDate = lastSecondLoanCompany.Date;
                                    }
                                    else
                                    {
                                        updatedContract.SecondLoanCompanies = "";
                                        updatedContract.SecondLoanClient = "";
                                        updatedContract.SecondLoanDate = DateTime2.MinSystemDate;
                                    }
                                }
                                else
                                {
                                    updatedContract.SecondLoanCompanies = "";
                                    updatedContract.SecondLoanClient = "";
                                    updatedContract.SecondLoanDate = DateTime2.MinSystemDate;
                                }

                                if (secondLoanDataFed != null)
                                {
                                    // Same handling for the second list, written to the fields
                                    // whose names end in 2.
                                    secondLoanDataFed = ExcludeValues(secondLoanDataFed);

                                    //очищаем дату второй оплаты, если в списанном попадаем по второму залогу, который был совершен до списания
                                    if (resetSecondLoanInfo)
                                    {
                                        secondLoanDataFed = new List<OverRowData>();
                                    }

                                    secondLoanDataFed = secondLoanDataFed.OrderBy(x => x.Date).ToList();

                                    var lastSecondLoanCompany = secondLoanDataFed.LastOrDefault();
                                    if (lastSecondLoanCompany != null)
                                    {
                                        updatedContract.SecondLoanCompanies2 = lastSecondLoanCompany.Title_1;
                                        updatedContract.SecondLoanClient2 = lastSecondLoanCompany.Title_2;
                                        updatedContract.SecondLoanDate2 = lastSecondLoanCompany.Date;
                                    }
                                    else
                                    {
                                        updatedContract.SecondLoanCompanies2 = "";
                                        updatedContract.SecondLoanClient2 = "";
                                        updatedContract.SecondLoanDate2 = DateTime2.MinSystemDate;
                                    }
                                }
                                else
                                {
                                    updatedContract.SecondLoanCompanies2 = "";
                                    updatedContract.SecondLoanClient2 = "";
                                    updatedContract.SecondLoanDate2 = DateTime2.MinSystemDate;
                                }

                                // Captured before the new info is stored, so the Telegram step
                                // below can tell whether CircleCheckChangedDate moved to another
                                // day.
                                var curentLast = updatedContract.CircleCheckChangedDate;

                                // When no lookup is flagged the stored errors become null, and the
                                // contract then drops out of the correction pass query, which
                                // needs a non-empty CircleCheckLastErrors.
                                updatedContract.CircleCheckLastErrors = errors.HasErrors ? errors : null;

                                // The stored info and the new info are both serialized into one
                                // log entry, giving a before/after record for every save.
                                var prevVal = updatedContract.GetCircleCheckInfo(t)?.Serialize(DRADELIN.Base.Config.JsonDateFormatSettings) ?? "null";
                                var currVal = info?.Serialize(DRADELIN.Base.Config.JsonDateFormatSettings) ?? "null";

                                string logMessage = "prev:" + Environment.NewLine + prevVal + Environment.NewLine + "current:" + Environment.NewLine + currVal;

                                UserLogManager.Instance.AddMessageLog("CircleCheck result log", UserActionType.Change, updatedContract.StringNumber + " (" + updatedContract.ID + ")", logMessage);

                                updatedContract.SetCircleCheckInfo(info);

                                updatedContract.UpdateBigData(t);

                                // A failed update throws inside the transaction instead of
                                // returning quietly, and innerIsUpdate stays false.
                                if (!updatedContract.DBItem.Update(t))
                                {
                                    throw new Exception("CircleCheck ошибка сохранения договора после проверки: " + updatedContract.StringNumber);
                                }

                                innerIsUpdate = true;

                                //отправка сообщения в телеграм
                                if (RennoLio.Config.SendInfoCircleCheckToTelegram == "1")
                                {
                                    // A Telegram message goes out only when the switch is "1", the
                                    // change date moved to another day during this save and the
                                    // bot settings are valid.
                                    if (curentLast.Date != updatedContract.CircleCheckChangedDate.Date)
                                    {
                                        var tService = new TelegramService(RennoLio.Config.SendInfoCircleCheckToTelegram_BotName, RennoLio.Config.SendInfoCircleCheckToTelegram_BotKey, RennoLio.Config.SendInfoCircleCheckToTelegram_ChatId);
                                        if (tService.IsSettingsValid)
                                        {
                                            Exception error = null;
                                            string originalRequest = "";
                                            string originalResponse = "";
                                            string originalError = "";

                                            var message = "";

                                            // Lists only the sections whose ChangedDate equals the
                                            // contract's new change date, each with its current
                                            // found count.
                                            var sections = updatedContract.GetCircleCheckInfo(t)?.Sections.Where(x => x.ChangedDate == updatedContract.CircleCheckChangedDate);

                                            message = curentLast.ToString(DRADELIN.Base.Config.DefaultDateFormat) + " : " + updatedContract.CircleCheckChangedDate.ToString(DRADELIN.Base.Config.DefaultDateFormat) + ", " +
                                                        updatedContract.StringNumber + ", " + updatedContract.ClientFIO;
                                            foreach (var section in sections)
                                            {
                                                message += ", " + section.Title + ": " + section.OverDateResult;
                                            }

                                            // Send failures are caught and logged with the message
                                            // text, so they never abort the surrounding
                                            // transaction.
                                            ExceptionsEater.TryCallDefault(() =>
                                            {
                                                tService.SendMessage(message, out originalRequest, out originalResponse, out originalError);
                                            }, out error);

                                            if (error != null)
                                            {
                                                UserLogManager.Instance.AddErrorLog("CircleCheck telegram send error", "", message);
                                            }
                                        }
                                    }
                                }
                            });
                        }
                        else if (resetSecondLoanInfo)
                        {
                            //обновляем дату
                            var factoryContracts = new ContractItemsFactory();
                            TransactionHelper.InTransaction((t) =>
                            {
                                var updatedContract = (DogovorInfo)factoryContracts.GetById(contract.ID, t);

                                updatedContract.CircleCheckLastDate = DateTime.Now.Date;

                                updatedContract.SecondLoanCompanies = "";
                                updatedContract.SecondLoanClient = "";
                                updatedContract.SecondLoanDate = DateTime2.MinSystemDate;

                                updatedContract.SecondLoanCompanies2 = "";
                                updatedContract.SecondLoanClient2 = "";
                                updatedContract.SecondLoanDate2 = DateTime2.MinSystemDate;

                                if (!updatedContract.DBItem.Update(t))
                                {
                                    throw new Exception("CircleCheck ошибка сохранения договора после проверки: " + updatedContract.StringNumber);
                                }

                                innerIsUpdate = true;
                            });
                        }
                        
                    }
                    else
                    {
                        saveLastDate = true;
                    }
                }
                else
                {
                    saveLastDate = true;
                }

                // Reached for a non-auto collateral or an unusable VIN; stamping today's date
                // keeps such contracts from being picked again for seven days.
                if (saveLastDate)
                {
                    var factoryContracts = new ContractItemsFactory();
                    TransactionHelper.InTransaction((t) =>
                    {
                        var updatedContract = (DogovorInfo)factoryContracts.GetById(contract.ID, t);

                        updatedContract.CircleCheckLastDate = DateTime.Now.Date;

                        if (!updatedContract.DBItem.Update(t))
                        {
                            throw new Exception("CircleCheck ошибка сохранения договора: " + updatedContract.StringNumber);
                        }

                        innerIsUpdate = true;
                    });
                }

            }, out error1);
            
            ExceptionsEater.TryCallDefault(() =>
            {
                // Runs only with detail logging on, a configured folder and at least one entry;
                // the file is opened in append mode with code page 1251 and gets one JSON line per
                // entry. The file name starts with a backslash, so the folder path is expected
                // without a trailing one.
                if (RennoLio.Config.Modules.CircleCheckConfig.EnableDetailLog && !string.IsNullOrEmpty(RennoLio.Config.Modules.CircleCheckConfig.LogFolderPath) && logMessages != null && logMessages.Count > 0)
                {
                    string folderPath = RennoLio.Config.Modules.CircleCheckConfig.LogFolderPath;
                    string filePath = "\\circleCheck_" + DateTime.Now.Date.ToString("yyyy-dd-MM") + ".txt";

                    StreamWriter sw = new StreamWriter(folderPath + filePath, true, Encoding.GetEncoding(1251));

                    foreach(var logMessage in logMessages)
                    {
                        sw.WriteLine(JsonConvert.SerializeObject(logMessage));
                    }

                    sw.Close();
                }

            }, out error2);

            // Entries are grouped by check kind and one recording action per kind is added in a
            // single transaction, holding the IDs of the contracts that succeeded and failed.
            ExceptionsEater.TryCallDefault(() =>
            {
                var factory = new RecordingActionFactory();

                //группируем по типу провекри
                var logGroups = logMessages.GroupBy(x => x.CheckType);

                TransactionHelper.InTransaction((t) =>
                {
                    foreach (var logGroup in logGroups)
                    {
                        // The two filters are exact complements, so every entry lands in exactly
                        // one list: an entry counts as failed only when originalOKFlag is false
                        // and error text is present. A register lookup with no error text
                        // therefore counts as successful even though its flag is always false.
                        var okData = logGroup.Where(x => x.originalOKFlag == true || string.IsNullOrEmpty(x.error)).Select(x => x.BaseObjectId).ToList();
                        var errors = logGroup.Where(x => x.originalOKFlag == false && string.IsNullOrEmpty(x.error) == false).Select(x => x.BaseObjectId).ToList();

                        var item = new RecordingActionItem
                        {
                            ActionType = ActionTypes.None,
                            ChecksSubActionType = logGroup.Key,
                            TotalCount = okData.Count + errors.Count,
                            SuccessCount = okData.Count,
                            FailedCount = errors.Count,
                            SuccessIds = okData,
                            FailedIds = errors
                        };

                        factory.AddRecordingAction(item, t);
                    }
                });
            }, out error3);

            if (error3 != null)
            {
                UserLogManager.Instance.AddErrorLog("RecordingAction:CircleCheck error", error3);
            }

            // A failure in the main block is logged and reported to the caller as an unavailable
            // provider, whatever the lookups returned.
            if (error1 != null)
            {
                UserLogManager.Instance?.AddErrorLog("CircleCheckTask:CheckContract", error1);
                providerError = true;
            }

            serviceUnavalable = providerError;
            countSuccess = innerCountSuccess;

            isUpdate = innerIsUpdate;
        }

        /// <summary>
        /// Concatenates both titles after trimming, lowercasing and removing spaces, then returns
        /// true on the first keyword found as a substring; the keyword "abc leasing" normalises to
        /// "abcleasing" and matches the title "ABC Leasing Ltd". Because the titles are joined, a
        /// keyword can also match across the end of Title_1 and the start of Title_2. A null
        /// keyword sequence means nothing is excluded.
        /// </summary>
        public static bool ContainsInExludedCompanies(OverRowData row, IEnumerable<string> exludedKeywords)
        {
            if (exludedKeywords == null)
            {
                return false;
            }

            var str = row.Title_1.Trim().ToLower().Replace(" ", "") + row.Title_2.Trim().ToLower().Replace(" ", "");

            bool result = false;

            foreach (var keyword in exludedKeywords)
            {
                if (str.Contains(keyword))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Splits the comma-separated config value and normalises each part the same way as the
        /// titles, dropping empty parts; " A B , ,c" yields "ab" and "c".
        /// </summary>
        public static IEnumerable<string> GetCleanExludedCompanies()
        {
            return RennoLio.Config.CheckClosedContractsExcludedKeywords.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim().ToLower().Replace(" ", "")).Where(x => string.IsNullOrEmpty(x) == false);
        }

        /// <summary>
        /// Returns a new list without the keyword-matched rows and leaves the input unchanged; an
        /// empty input returns an empty list without reading the config.
        /// </summary>
        public static List<OverRowData> ExcludeValues(List<OverRowData> secondLoanCompanies)
        {
            List<OverRowData> result = new List<OverRowData>();

            if (secondLoanCompanies.Count > 0)
            {
                var excludedKeywords = GetCleanExludedCompanies();

                foreach (var row in secondLoanCompanies)
                {
                    if (!ContainsInExludedCompanies(row, excludedKeywords))
                    {
                        result.Add(row);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the pledge-register lookup when NeedCheckReestr is "1", respecting correction
        /// flags, updates its section and appends new rows to the caller's second-loan list; a
        /// lookup that returns nothing with an error raises countErrors by ref. Successes go into a
        /// local counter that is added to innerCountSuccess at the end, because ref parameters
        /// cannot be captured in lambdas. Dates here come from this contract's own CreationDate,
        /// not from a parent contract as in CheckContract.
        /// </summary>
        public static void CheckFedAndReestrZalogov(DogovorInfo contract, string vin, bool correctionErrors, CircleCheckErrors errors, 
            ref int innerCountSuccess, ref int countErrors, List<CircleCheckContractLog> logMessages, List<DataResult> results, CircleCheckInfo info, 
            List<OverRowData> secondLoanCompaniesReestr, List<OverRowData> secondLoanCompaniesFed, 
            out bool reestrZalogovFound, out bool fedResursFound)
        {
            reestrZalogovFound = false;
            fedResursFound = false;

            bool requestError = false;
            bool requestSuccess = false;

            int innerCountSuccessLocal = 0;

            //реестр залогов
            DataResult reestrZalogovResult = null;
            string reestrZalogovResponse = "";
            string reestrZalogovError = "";

            Task reestrZalogovTask = null;

            var isCheckReestr = RennoLio.Config.NeedCheckReestr == "1";
            if (isCheckReestr)
            {
                if (!correctionErrors || (correctionErrors && errors.ReestrZalogovError == true))
                {
                    // The lookup tries once, waits 2 seconds and retries once if the service
                    // reported unavailable; the final state is stored in errors.ReestrZalogovError
                    // for the next correction run.
                    reestrZalogovTask = Task.Factory.StartNew(() =>
                    {
                        reestrZalogovResult = GetResult(contract.StringNumber, contract.ID, contract.CreationDate.Date, 
                                                        VinInfoCheckType.ReestrZalogov, vin, 
                                                        out requestError, out reestrZalogovResponse, out reestrZalogovError,
                                                        out requestSuccess, out _, logMessages);
                        if (requestSuccess)
                        {
                            innerCountSuccessLocal++;
                        }

                        //пробуем еще раз для не полученных данных
                        if (requestError)
                        {
                            Thread.Sleep(2000);

                            reestrZalogovResult = GetResult(contract.StringNumber, contract.ID, contract.CreationDate.Date, 
                                                            VinInfoCheckType.ReestrZalogov, vin,
                                                            out requestError, out reestrZalogovResponse, out reestrZalogovError,
                                                            out requestSuccess, out _, logMessages);
                            if (requestSuccess)
                            {
                                innerCountSuccessLocal++;
                            }
                        }

                        errors.ReestrZalogovError = requestError;
                    });
                }
            }

            //Данные Единого федерального реестра сведений о банкротстве                        
            DataResult fedresursResult = null;
            string fedresursResponse = "";
            string fedresursError = "";

            Task fedresursTask = null;

            var isCheckFed = false;
            if (isCheckFed)
            {
                if (!correctionErrors || (correctionErrors && errors.FedResursError == true))
                {
                    fedresursTask = Task.Factory.StartNew(() =>
                    {
                        fedresursResult = GetResult(contract.StringNumber, contract.ID, contract.CreationDate.Date, 
                                                    VinInfoCheckType.FedResurs, vin, 
                                                    out requestError, out fedresursResponse, out fedresursError,
                                                    out requestSuccess, out _, logMessages);
                        if (requestSuccess)
                        {
                            innerCountSuccessLocal++;
                        }

                        //пробуем еще раз для не полученных данных
                        if (requestError)
                        {
                            Thread.Sleep(2000);

                            fedresursResult = GetResult(contract.StringNumber, contract.ID, contract.CreationDate.Date, 
                                                        VinInfoCheckType.FedResurs, vin, 
                                                        out requestError, out fedresursResponse, out fedresursError,
                                                        out requestSuccess, out _, logMessages);
                            if (requestSuccess)
                            {
                                innerCountSuccessLocal++;
                            }
                        }

                        errors.FedResursError = requestError;
                    });
                }
            }

            if (isCheckReestr)
            {
                reestrZalogovTask?.Wait();
            }
            if (isCheckFed)
            {
                fedresursTask?.Wait();
            }

            //если проверялся залог - то проверяем не стоит ли залог в дату проверки в договорах.
            //актуального договора
            List<OverRowData> overFindRows = null;

            // For closed contracts the window starts 35 days before FactClosedDate; rejected and
            // open contracts use CreationDate with no shift. With
            // CheckClosedContractsIgnoreClosedDate set to "1", the start of the year 2000 replaces
            // both, so practically every registration counts.
            var addingDays = -35;
            DateTime dateInitValue = DateTime2.MinSystemDate;
            if (RennoLio.Config.CheckClosedContractsIgnoreClosedDate == "1")
            {
                dateInitValue = new DateTime(2000, 1, 1);
            }

            if (isCheckReestr)
            {
                if (reestrZalogovResult != null)
                {
                    results.Add(reestrZalogovResult);
                    if (contract.State == DogovorState.Closed)
                    {
                        // The three state branches differ only for closed contracts; the rejected
                        // branch and the default branch pass the same arguments.
                        reestrZalogovFound = SetSectionResult(info.ReestrZalogovSection, dateInitValue > DateTime2.MinSystemDate ? dateInitValue : contract.FactClosedDate, addingDays,
                                                              reestrZalogovResult, "autoZalog", "registerDate", 
                                                              "", "leasingCompany", "leasingClient", 
                                                              out overFindRows, dateFormat: "yyyy-MM-dd");
                    }
                    else if (contract.State == DogovorState.Rejected)
                    {
                        reestrZalogovFound = SetSectionResult(info.ReestrZalogovSection, dateInitValue > DateTime2.MinSystemDate ? dateInitValue : contract.CreationDate.Date, 0,
                                                              reestrZalogovResult, "autoZalog", "registerDate", 
                                                              "", "leasingCompany", "leasingClient", 
                                                              out overFindRows, dateFormat: "yyyy-MM-dd");
                    }
                    else
                    {
                        reestrZalogovFound = SetSectionResult(info.ReestrZalogovSection, dateInitValue > DateTime2.MinSystemDate ? dateInitValue : contract.CreationDate.Date, 0,
                                                              reestrZalogovResult, "autoZalog", "registerDate", 
                                                              "", "leasingCompany", "leasingClient", 
                                                              out overFindRows, dateFormat: "yyyy-MM-dd");
                    }

                    //выбираем список компаний с данными, чтобы сохранить в параметр договора
                    if (overFindRows != null && overFindRows.Count > 0)
                    {
                        // Rows are skipped when a row with the same trimmed, lowercased Title_1 is
                        // already in the shared list, so the caller sees each company once before
                        // picking the latest-dated row.
                        foreach (var row in overFindRows)
                        {
                            //проверяем чтобы компания oneList не добавлялась повторно
                            if (secondLoanCompaniesReestr.Count(x => x.Title_1.ToLower().Trim() == row.Title_1.ToLower().Trim()) == 0)
                            {
                                secondLoanCompaniesReestr.Add(row);
                            }
                        }
                    }
                }
                else
                {
                    // Counted only when the lookup flagged an error or returned error text,
                    // matching the rule CheckContract uses for the vehicle lookups.
                    if (errors.ReestrZalogovError || !string.IsNullOrEmpty(reestrZalogovError))
                    {
                        countErrors++;

                        UserLogManager.Instance?.AddErrorLog("CircleCheckTask:CheckContract",
                                                            "ошибка проверки реестра-залогов:" + contract.ItemID + ":" + contract.StringNumber + ":" + contract.CollateralField1 + ":" + reestrZalogovError,
                                                            reestrZalogovResponse);
                    }
                }
            }
            

            if (fedresursResult != null)
            {
                results.Add(fedresursResult);
                if (contract.State == DogovorState.Closed)
                {
                    fedResursFound = SetSectionResult(info.FedResursSection, dateInitValue > DateTime2.MinSystemDate ? dateInitValue : contract.FactClosedDate, addingDays, 
                                                      fedresursResult, "fedResursTable", "bankrot_encumbrance_date", 
                                                      "", "bankrot_encumbrance_lisingCompany", "bankrot_encumbrance_lisingClient", 
                                                      out overFindRows, dateFormat: "yyyy-MM-dd");
                }
                else if (contract.State == DogovorState.Rejected)
                {
                    fedResursFound = SetSectionResult(info.FedResursSection, dateInitValue > DateTime2.MinSystemDate ? dateInitValue : contract.CreationDate.Date, 0, 
                                                      fedresursResult, "fedResursTable", "bankrot_encumbrance_date", 
                                                      "", "bankrot_encumbrance_lisingCompany", "bankrot_encumbrance_lisingClient", 
                                                      out overFindRows, dateFormat: "yyyy-MM-dd");
                }
                else
                {
                    //Залоги в Федресурсе попадаются 2020-07-01, залоги, которые фиксятся при создании займа/залога
                    fedResursFound = SetSectionResult(info.FedResursSection, dateInitValue > DateTime2.MinSystemDate ? dateInitValue : contract.CreationDate.Date, 0, 
                                                      fedresursResult, "fedResursTable", "bankrot_encumbrance_date", 
                                                      "", "bankrot_encumbrance_lisingCompany", "bankrot_encumbrance_lisingClient", 
                                                      out overFindRows, dateFormat: "yyyy-MM-dd");
                }

                //выбираем список компаний с данными, чтобы сохранить в параметр договора
                if (overFindRows != null && overFindRows.Count > 0)
                {
                    foreach (var row in overFindRows)
                    {
                        if (secondLoanCompaniesFed.Count(x => x.Title_1.ToLower().Trim() == row.Title_1.ToLower().Trim()) == 0)
                        {
                            secondLoanCompaniesFed.Add(row);
                        }
                    }
                }
            }
            else
            {
                if (errors.FedResursError || !string.IsNullOrEmpty(fedresursError))
                {
                    countErrors++;
                    UserLogManager.Instance?.AddErrorLog("CircleCheckTask:CheckContract",
                                                        "ошибка проверки федресурса:" + contract.ItemID + ":" + contract.StringNumber + ":" + contract.CollateralField1 + ":" + fedresursError,
                                                        fedresursResponse);
                }
            }


            // Added once here, after the awaited tasks have finished writing the local counter.
            innerCountSuccess += innerCountSuccessLocal;

        }

        /// <summary>
        /// Builds the base contract filter: auto collateral, non-empty field 7, contract type zalog
        /// or plainLeasing, and a state group that accepts open-like states, plus optional blocks
        /// for closed, rejected and sold contracts. An optional description filter narrows the
        /// result by ContractTypes. The callers then add the last-date or error condition and a row
        /// limit.
        /// </summary>
        public Query GetQuery()
        {
            // Non-positive values fall back to 30 days for closed and 10 days for rejected
            // contracts, the same values passed to GetInt as defaults.
            int days = CommonTools.GetInt(RennoLio.Config.CheckClosedContractsCountDays, 30);
            if (days <= 0)
            {
                days = 30;
            }
            int daysRejected = CommonTools.GetInt(RennoLio.Config.CheckRejectedContractsCountDays, 10);
            if (daysRejected <= 0)
            {
                daysRejected = 10;
            }

            var query = new Query(ConfigSettings.DefaultLanguage, 16L);

            //по умолчанию всегда проверяем только автомобили
            query.Condition("CollateralTypeValue", CollateralTypes.Auto);

            //только с указанным паспортом ТС
            query.Condition(7L, SearchSign.NotEqual, "");

            //только с нужными типами договоров.
            query.Condition(70L, SearchSign.In, new List<string> { "zalog", "plainLeasing" });

            //договора в нужных состояниях + закрытые и отказанные за период.

            var inContractStates = new List<long>() { (long)DogovorState.Opened, (long)DogovorState.Extended, (long)DogovorState.ExtendedOpened, (long)DogovorState.Realisation };

            Query queryState = new Query(ConfigSettings.DefaultLanguage, 16L);

            // queryState is switched to OR mode, so the open-state condition and each AND
            // sub-query added below are alternatives.
            queryState.Or();
            queryState.Condition((long)WellKnownContractTableFields.DogovorType, SearchSign.In, inContractStates);


            //обработка закрытых договоров в закрытом месяце
            if (RennoLio.Config.CheckClosedContractsEnable == "1")
            {
                Query closedCondition = new Query(ConfigSettings.DefaultLanguage, 16L);
                closedCondition.And();
                closedCondition.Condition((long)WellKnownContractTableFields.DogovorType, (long)DogovorState.Closed);
                // Closed contracts are included only while field 78 falls within the last `days`
                // days.
                closedCondition.Condition(78L, SearchSign.GreaterOrEqual, DateTime.Now.AddDays(-1 * days));

                queryState.Or(closedCondition);
            }

            //так же обрабатываем отказанные договора
            if (RennoLio.Config.CheckClosedContractsEnable == "1")
            {
                // The rejected block is controlled by the same switch as the closed block and
                // keeps a rejected contract for `daysRejected` days after its creation.
                Query closedCondition = new Query(ConfigSettings.DefaultLanguage, 16L);
                closedCondition.And();
                closedCondition.Condition((long)WellKnownContractTableFields.DogovorType, (long)DogovorState.Rejected);
                closedCondition.Condition(DbItemField.CreationDate, SearchSign.GreaterOrEqual, DateTime.Now.AddDays(-1 * daysRejected));

                queryState.Or(closedCondition);
            }

            //таких договоров много, но при этом мы только проверяем и записываем информацию в договор о второй задолжности.
            // если запрос будет ошибочный - то он мог бы уничтожить данные в других основных полях -напр. owner_Changed
            if (RennoLio.Config.CircleCheck_CheckSoldContracts == "1")
            {
                Query soldCondition = new Query(ConfigSettings.DefaultLanguage, 16L);
                soldCondition.And();
                soldCondition.Condition((long)WellKnownContractTableFields.DogovorType, (long)DogovorState.Sold);
                // Combined with the caller's filter of a last check before today minus six days, a
                // sold contract is picked only when it was last checked between 7 and 30 days ago.
                soldCondition.Condition("CircleCheckLastDate", SearchSign.GreaterOrEqual, DateTime.Now.AddDays(-30));

                queryState.Or(soldCondition);
            }

            // The state group is ANDed onto the type, collateral and passport conditions.
            query.And(queryState);

            if (RennoLio.Config.Modules.CircleCheckConfig.ContractTypes != null && RennoLio.Config.Modules.CircleCheckConfig.ContractTypes.Count > 0)
            {
                query.Condition(DbItemField.Description, SearchSign.In, RennoLio.Config.Modules.CircleCheckConfig.ContractTypes);
            }

            return query;
        }

        /// <summary>
        /// Loads the matching contracts and their big-data rows in one batch, then checks them one
        /// at a time: each CheckContract call runs in a task that is awaited at once, so the
        /// counters below are never updated concurrently. It stops when the day limit is reached,
        /// when every tenth contract finds too little service limit left, or after more than five
        /// unavailable results in a row. checkToday is written back only at the end.
        /// </summary>
        private void CheckContractsByQuery(Query query, bool correctionErrors, ref long checkToday)
        {
            int serviceUnavalableCount = 0;
            long checkTodayInner = checkToday;

            string seCode = "CircleCheckTask:ProcessCheck" + (correctionErrors ? ":ERRORS" : "");

            //выбираем все необходимые договора по фильтру
            List<DogovorInfo> contracts = new ContractItemsFactory().GetByFilter(query, null).Cast<DogovorInfo>().ToList();
            var bigData = new ContractBigDataFactory().GetByIds(contracts.Select(x => x.BigDataId).ToList(), null);
            // Big-data rows are matched to contracts by Id; bigDataDic is null when nothing came
            // back.
            var bigDataDic = bigData?.ToDictionary(x => x.Id);

            UserLogManager.Instance?.AddMessageLog(seCode, UserActionType.Change, "contracts selected: " + contracts.Count.ToString());

            int checkCountLimit = 10;
            int checkCount = 0;

            int checkCunter = 0;

            List<long> updateContractIds = new List<long>();

            foreach (var contract in contracts)
            {
                contract.InitBigDataItem(null, bigDataDic);

                Task.Factory.StartNew(() =>
                {
                    //ВНИМАНИЕ: не меняем ничего в договоре до проверки вин-кода.
                    //иначе обновляем дату проверки на сегодняшнюю. она может измениться в ходе выполнения, поэтому нужно обновить.

                    bool serviceUnavalavbleLocal;
                    int countSuccessLocal;
                    bool isUpdateLocal;
                    CheckContract(contract, false, correctionErrors, out serviceUnavalavbleLocal, out countSuccessLocal, out isUpdateLocal);

                    // The day counter grows by successful lookups, not by contracts, so DayLimit
                    // caps lookups.
                    checkTodayInner += countSuccessLocal;

                    if (serviceUnavalavbleLocal)
                    {
                        // The counter measures consecutive failures: a success resets it, and six
                        // unavailable results in a row end the loop.
                        serviceUnavalableCount++;
                    }
                    else
                    {
                        serviceUnavalableCount = 0;
                        checkCount++;
                    }

                    if (isUpdateLocal)
                    {
                        updateContractIds.Add(contract.ID);
                    }
                }).Wait();

                if (checkTodayInner >= RennoLio.Config.Modules.CircleCheckConfig.DayLimit)
                {
                    UserLogManager.Instance?.AddMessageLog(seCode, UserActionType.Change, "достигнут дневной лимит проверок");
                    break;
                }

                checkCunter++;
                //делаем остановку если лимит достигнут по результатам первых 10 договоров из списка.
                if (checkCunter == checkCountLimit)
                {
                    checkCunter = 0;
                    
                    // Every 10 contracts the remaining parser limit must cover 10 × 4 = 40
                    // requests; this check runs only when UseGibdd3 is off.
                    if (RennoLio.Config.Modules.CircleCheckConfig.UseGibdd3 == false && LimitFactory.CheckEnoughLimit("YOUR_GIBDD_PARSER_KEY", "gibdd", checkCountLimit * 4, 100) == false)
                    {
                        UserLogManager.Instance?.AddMessageLog(seCode, UserActionType.Change, "достигнут лимит проверок сервиса");
                        break;
                    }
                }

                if (serviceUnavalableCount > 5)
                {
                    UserLogManager.Instance?.AddErrorLog(seCode, "exited with serviceUnavalableCount");
                    break;
                }
            }

            //выводим данные по датам, которые были обновлены
            if (checkCount > 0)
            {
                UserLogManager.Instance?.AddMessageLog(seCode, UserActionType.Change, String.Format("проверено: {0}; обновлено: {1}", checkCount, updateContractIds.Count),
                                                       "проверенные: " + String.Join(",", contracts.Select(x => x.ID)) + "; обновленные: " + String.Join(",", updateContractIds));
            }

            checkToday = checkTodayInner;
        }

        /// <summary>
        /// Keeps a per-day lookup counter in DbInfo under a key built from today's date, then runs
        /// the regular pass over up to 200 contracts not checked in the last six days, followed by
        /// a correction pass over up to 200 contracts with stored errors. Both passes share the
        /// counter, and the pass stops as soon as it reaches DayLimit; with DayLimit 500 and a
        /// stored 480, the first pass stops once the counter reaches 500 and the correction pass is
        /// skipped.
        /// </summary>
        public void ProcessCheck()
        {
            string checkKey = "CircleCheck-" + DateTime.Now.Date.ToString(DRADELIN.Base.Config.DefaultDateFormat);
            var scheduleCounterValue = DbInfo.GetValue("AZ", checkKey);

            long checkToday = 0;

            if (scheduleCounterValue == null)
            {
                // The first run of a day creates the counter at "0"; later runs continue from the
                // stored value.
                DbInfo.AddValue("AZ", checkKey, "0");
            }
            else
            {
                checkToday = CommonTools.GetLong(scheduleCounterValue, 0);
            }

            if (checkToday >= RennoLio.Config.Modules.CircleCheckConfig.DayLimit)
            {
                return;
            }

            //проверяем лимит
            if (RennoLio.Config.Modules.CircleCheckConfig.UseGibdd3 == false && LimitFactory.CheckEnoughLimit("YOUR_GIBDD_PARSER_KEY", "gibdd", 40, 100) == false)
            {
                return;
            }

            Query query = GetQuery();
            //проверяем договора, над которым проверка производилась 6-ю днями назад так, чтобы проверка проходила 1 раз в неделю
            query.Condition("CircleCheckLastDate", SearchSign.Lower, DateTime.Now.Date.AddDays(-6));

            query.Top(200);

            CheckContractsByQuery(query, false, ref checkToday);

            // Saved after each pass, so the count of the first pass survives if the second pass
            // throws.
            DbInfo.SetValue("AZ", checkKey, checkToday.ToString());

            if (checkToday >= RennoLio.Config.Modules.CircleCheckConfig.DayLimit)
            {
                return;
            }

            query = GetQuery();
            //проверяем договора, которые были не проверены в ходе полного цикла проверки
            query.Condition("CircleCheckLastErrors", SearchSign.NotEqual, "");

            query.Top(200);

            CheckContractsByQuery(query, true, ref checkToday);

            DbInfo.SetValue("AZ", checkKey, checkToday.ToString());
        }
    }
}
