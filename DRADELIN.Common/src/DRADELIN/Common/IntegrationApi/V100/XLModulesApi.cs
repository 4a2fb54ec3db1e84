/*
 * Serves the X-Leasing JSON-RPC methods: a contract list narrowed by the user's read access and
 * partly served from the shared GlobalContractsCashe, per-month report statistics for a date
 * range, and the start of a payment-graph calculation task. Each method times its stages and
 * appends them to a text log written once through UserLogManager, only when
 * Security.Config.EnablePerfomanceLog is "1", except GetReports, which always writes it. The cache
 * is shared across requests and guarded by GlobalContractsCashe.Locker.
 */
namespace DRADELIN.Common.IntegrationApi.V100
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Tortalor.Aquilon2.Core;
    using DRADELIN.Common.Contracts;
    using DRADELIN.Common.Contracts.Processor;
    using DRADELIN.Common.IntegrationApi.V100.Dto;
    using DRADELIN.Common.IntegrationApi.V100.Dto.Helpers;
    using DRADELIN.Common.IntegrationApi.V100.Requests;
    using DRADELIN.Base.Clients;
    using DRADELIN.Base.Common.BaseObjects;
    using DRADELIN.Base.Contracts;
    using DRADELIN.Base;
    using DRADELIN.Base.Dogovors;
    using DRADELIN.Base.FinTech.PaymentGraph;
    using DRADELIN.Base.Money;
    using DRADELIN.Base.Operations;
    using DRADELIN.Base.Security;
    using DRADELIN.Base.Strategy;
    using DRADELIN.Base.Users;
    using DRADELIN.Base.UserLogs;
    using DRADELIN.Base.UserRoles.RoleModuleSettings;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Core;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;
    using DRADELIN.Common.IntegrationApi.V100.XLContract;
    using OBBELOR.Libs;
    using Newtonsoft.Json;
    using static Reports;
    using static RennoLio.Dogovor;
    
    /// <summary>
    /// Хост для web функций пакета модулей X-Leasing
    /// </summary>
    public class XLModulesApi : ModulesApi
    {
        /// <summary>
        /// Returns the selected contracts as module DTOs with client data attached, together with
        /// the count from the same query.
        /// </summary>
        public GetXLContractsModuleResponceDto GetXLContractsModule(GetCoreModuleObjectsDtoRequest parameters)
        {
            // The flag is read once per call; every performanceLog append below is guarded by it,
            // so with logging off the string stays empty.
            var enablePerfomanceLog = DRADELIN.Base.Security.Config.EnablePerfomanceLog == "1";
            var performanceLog = "";
            if (enablePerfomanceLog)
            {
                performanceLog += "user: " + parameters.CurrentUser?.FIO + Environment.NewLine;
            }
            var factory = new XLContractItemsFactory();
            var beginOpTime = DateTime.Now;
            var startTime = beginOpTime;

            // The query is rebuilt from the request through the factory, and every later step, the
            // total count included, reuses this same object.
            var query = parameters.RestoreQuery(factory);

            // Without a user or a ModuleId no access condition is added and the query runs as the
            // client sent it.
            if (parameters.CurrentUser != null)
            {
                if (!string.IsNullOrEmpty(parameters.ModuleId))
                {
                    //Добавим условия отбора, в зависимости от настроек прав
                    var readPermitLevels = parameters.CurrentUser.GetDataReadingAccessLevel(parameters.ModuleId);
                    if (enablePerfomanceLog)
                    {
                        performanceLog += "GetDataReadingAccessLevel: " + (DateTime.Now - startTime).TotalSeconds + Environment.NewLine;
                    }
                    startTime = DateTime.Now;
                    // Only access levels from Minimal to Extended are narrowed; any level outside
                    // that range adds no condition here.
                    if (readPermitLevels >= CommonPermitionLevels.Minimal
                        && readPermitLevels <= CommonPermitionLevels.Extended)
                    {
                        // The sub-query ORs the three KPI manager fields against the user's ID and
                        // is ANDed into the main query, so such a user sees only contracts where
                        // they fill one of the three manager slots.
                        var kpiQuery = new Query(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, query.CatalogID);
                        kpiQuery.Or();
                        kpiQuery.Condition("KPIManagerId", parameters.CurrentUser.ID);
                        kpiQuery.Condition("KPIManagerId_2", parameters.CurrentUser.ID);
                        kpiQuery.Condition("KPIManagerId_3", parameters.CurrentUser.ID);

                        query.And(kpiQuery);
                        if (enablePerfomanceLog)
                        {
                            performanceLog += "AddKPISubQuery: " + (DateTime.Now - startTime).TotalSeconds + Environment.NewLine;
                        }
                    }
                }
            }
            var allDataRequest = false;

            // Missing either PageSize or PageNumber marks a request for all data, which bypasses
            // the id-first cached path.
            if (!parameters.PageSize.HasValue || !parameters.PageNumber.HasValue)
            {
                allDataRequest = true;
            }

            List<DogovorInfo> contracts = null;
            var commandText = "";
            // The optimized path selects only the matching ids first, serves what it can from
            // GlobalContractsCashe and loads the rest.
            if (DRADELIN.Base.Security.Config.OptimizeListQuery == "1" && !allDataRequest)
            {
                //1. Select ids
                startTime = DateTime.Now;
                // commandText is filled only in this branch and is logged as cmdText at the end.
                var ids = factory.GetIdsByFilter(query, out commandText);
                if (enablePerfomanceLog)
                {
                    performanceLog += "Select IDS: idsCount: " + ids.Count + ": " + (DateTime.Now - startTime).TotalSeconds + Environment.NewLine;
                }
                //Define cached ids
                var checkDicts = new Dictionary<long, DogovorInfo>();
                var cachedItemsCount = 0L;
                // Reads here and writes below both happen under GlobalContractsCashe.Locker
                // because the cache is shared by all requests.
                lock (GlobalContractsCashe.Locker)
                {
                    foreach (var id in ids)
                    {
                        DogovorInfo res = null;
                        if (GlobalContractsCashe.Items.ContainsKey(id))
                        {
                            var cachedItem = GlobalContractsCashe.Items[id];
                            // Entries older than 180 minutes are removed and treated as missing,
                            // so such an id is loaded again below.
                            if ((DateTime.Now - cachedItem.AddingTime).TotalMinutes > 180)
                            {
                                //object is ND sutisfied - remove object actuality limiter
                                GlobalContractsCashe.Items.Remove(id);
                            }
                            else
                            {
                                res = cachedItem.Contract;
                                cachedItemsCount++;
                            }
                        }
                        checkDicts.Add(id, res);
                    }
                }

                // ids is reused to hold only the ids not found in the cache.
                ids = checkDicts.Where(x => x.Value == null).Select(x => x.Key).ToList();
                if (ids.Count > 0)
                {
                    // If the cached ids are fewer than the missing ones, or more than 50 are
                    // missing, the full query runs again; otherwise only the missing ids are
                    // fetched. Example: 20 ids with 15 cached leave 5 missing, and 15 ≥ 5 and 5 ≤
                    // 50, so only those 5 are loaded; with 8 cached, 12 are missing and the full
                    // query runs.
                    if (cachedItemsCount < ids.Count || ids.Count > 50)
                    {
                        startTime = DateTime.Now;
                        contracts = factory.GetByFilter(query).ToList();
                        if (enablePerfomanceLog)
                        {
                            performanceLog += "GetByFilter: " + (DateTime.Now - startTime).TotalSeconds + Environment.NewLine;
                        }
                    }
                    else
                    {
                        startTime = DateTime.Now;
                        var idsFilter = factory.CreateNewFilter();
                        idsFilter.Condition(DbItemField.ID, SearchSign.In, ids);
                        // The ID filter copies the main query's sort conditions so the fetched
                        // contracts are sorted the same way.
                        idsFilter.GetSortManager().Conditions = query.GetSortManager().Conditions;
                        contracts = factory.GetByFilter(idsFilter).ToList();
                        if (enablePerfomanceLog)
                        {
                            performanceLog += "Get By IDS: " + (DateTime.Now - startTime).TotalSeconds + Environment.NewLine;
                        }
                    }

                    //cache it
                    lock (GlobalContractsCashe.Locker)
                    {
                        // Contracts already cached are left in place, so a full re-query never
                        // replaces existing entries; each loaded contract also fills its slot in
                        // checkDicts.
                        foreach (var contractInfo in contracts)
                        {
                            if (!GlobalContractsCashe.Items.ContainsKey(contractInfo.ID))
                            {
                                GlobalContractsCashe.Items.Add(contractInfo.ID, new CacheItem { AddingTime = DateTime.Now, Contract = contractInfo });
                            }
                            if (checkDicts.ContainsKey(contractInfo.ID))
                            {
                                checkDicts[contractInfo.ID] = contractInfo;
                            }
                        }
                    }
                }
                // The result is built from checkDicts, so it has exactly one entry per id selected
                // at the start; extra contracts from a full re-query reach only the cache.
                contracts = checkDicts.Select(x => x.Value).ToList();
            }
            else
            {
                startTime = DateTime.Now;
                // Without the optimized path one query returns the contracts directly, and the
                // cache is neither read nor written.
                contracts = factory.GetByFilter(query).ToList();
                if (enablePerfomanceLog)
                {
                    performanceLog += "GetByFilter: " + (DateTime.Now - startTime).TotalSeconds + Environment.NewLine;
                }
            }

            startTime = DateTime.Now;
            var selectedItems = contracts.Select(r => r.ToModuleDto()).ToList();
            if (enablePerfomanceLog)
            {
                performanceLog += "ToModuleDto: " + (DateTime.Now - startTime).TotalSeconds + Environment.NewLine;
            }
            // Client data is attached only when the configured RegKey equals neither of these two
            // values.
            if (DRADELIN.Base.Config.RegKey != "REG_KEY_PLACEHOLDER_1" && DRADELIN.Base.Config.RegKey != "REG_KEY_PLACEHOLDER_2")
            {
                //Пока не реализована однодневная загрузка договоров с клиентом => получаем клиентов
                startTime = DateTime.Now;
                // Client ids and owner codes are merged and de-duplicated so one GetByIds call
                // loads every needed client: client ids 5, 5, 7 with owner codes 7 and 9 give 5,
                // 7, 9; without owner codes the client ids go on as they are, duplicates included.
                var clientIds = contracts.Where(c => c != null && c.ClientId > 0).Select(c => c.ClientId).ToList();
                if (clientIds != null)
                {
                    var ownerCodes = contracts.Where(x => x.OwnerCode > 0).Select(x => x.OwnerCode).Distinct().ToList();
                    if (ownerCodes != null && ownerCodes.Count > 0)
                    {
                        clientIds.AddRange(ownerCodes);
                        clientIds = clientIds.Distinct().ToList();
                    }
                }
                if (enablePerfomanceLog)
                {
                    performanceLog += "GetClientIds: " + (DateTime.Now - startTime).TotalSeconds + Environment.NewLine;
                }
                startTime = DateTime.Now;
                var clients = new ClientItemsFactory().GetByIds(clientIds).ToList();
                if (enablePerfomanceLog)
                {
                    performanceLog += "GetClients: " + (DateTime.Now - startTime).TotalSeconds + Environment.NewLine;
                }
                startTime = DateTime.Now;
                // Each contract searches the loaded clients linearly; a property owner with no
                // matching client gets an empty PropertyOwnerFio.
                foreach (var contractDto in selectedItems)
                {
                    contractDto.ClientDto = clients.FirstOrDefault(c => c.ID == contractDto.ClientId).ToDto();
                    contractDto.PropertyOwnerFio = clients.FirstOrDefault(x => x.ID == contractDto.PropertyOwnerId)?.DisplayName?? "";
                }
                if (enablePerfomanceLog)
                {
                    performanceLog += "ClientDto: " + (DateTime.Now - startTime).TotalSeconds + Environment.NewLine;
                }
            }
            startTime = DateTime.Now;
            // The count reuses the same query object, so it applies the same access condition as
            // the list.
            var totalContractsCount = factory.GetCountByFilter(query);
            if (enablePerfomanceLog)
            {
                performanceLog += "GetTotalCount: " + (DateTime.Now - startTime).TotalSeconds + Environment.NewLine;
            }

            if (enablePerfomanceLog)
            {
                performanceLog += "selected: " + selectedItems.Count + Environment.NewLine;
                performanceLog += "total: " + totalContractsCount + Environment.NewLine;
                performanceLog += "cmdText: " + commandText + Environment.NewLine;
            }
            if (enablePerfomanceLog)
            {
                // The whole log goes out as one message, with the call's total duration in seconds
                // as the last argument.
                UserLogManager.Instance.AddMessageLog("производительность операций", UserActionType.Action, "GetContracts", performanceLog, "", (DateTime.Now - beginOpTime).TotalSeconds.ToString());
            }
            // Items is assigned through its setter, which copies selectedItems into the response's
            // own list.
            return new GetXLContractsModuleResponceDto
            {
                Items = selectedItems,
                TotalCount = totalContractsCount
            };

        }
        
        /// <summary>
        /// Splits the range into calendar-month periods, computes statistics for each and always
        /// logs the timings, whatever the perf-log flag.
        /// </summary>
        public GetReportsResponceDto GetReports(GetReportsInputRequest parameters)
        {
            var user = parameters.CurrentUser;
            // A call without a resolved user is rejected before any work is done.
            if (user == null)
                throw new Exception("пользователь не авторизован");
            var res = new GetReportsResponceDto();
            res.Periods = new List<PeriodData>();
            res.Dates = new List<PeriodInfo>();

            //формируем даты
            if (parameters.EndDate.Month != parameters.BeginDate.Month || parameters.EndDate.Year != parameters.BeginDate.Year)
            {
                // A range crossing a month boundary is cut at month ends: from day 15 of one month
                // to day 10 two months later gives day 15 to that month's end, the whole next
                // month, then day 1 to day 10. If BeginDate is after EndDate here the loop never
                // runs and Dates stays empty.
                var dateInfoLoc = parameters.BeginDate;
                while (dateInfoLoc <= parameters.EndDate)
                {
                    // Month 12 wraps to 1 with the year incremented, so December also gets a valid
                    // first day of the next month; one day before it is the current month's last
                    // day.
                    var year = dateInfoLoc.Year; var month = dateInfoLoc.Month + 1; if (month > 12) { month = 1; year++; }
                    var nextMonthLastDate = new DateTime(year, month, 1).AddDays(-1);
                    // A month end on or after EndDate closes the last period at EndDate itself and
                    // ends the loop.
                    if (nextMonthLastDate < parameters.EndDate)
                    {
                        res.Dates.Add(new PeriodInfo(dateInfoLoc, nextMonthLastDate, new List<double>()));
                        dateInfoLoc = nextMonthLastDate.AddDays(1);
                    }
                    else { res.Dates.Add(new PeriodInfo(dateInfoLoc, parameters.EndDate, new List<double>())); break; }
                }
            }
            else
                res.Dates.Add(new PeriodInfo(parameters.BeginDate, parameters.EndDate, new List<double>()));
            string timeLog = "";
            var startTime = DateTime.Now; var beginOpTime = startTime;
            foreach (var dateInfo in res.Dates)
            {
                var date = dateInfo.BeginDate;
                var dateEnd = dateInfo.EndDate;
                // Each PeriodData is built for its own dates and the request's FilialId, keeping
                // Periods aligned by index with Dates.
                var period = new PeriodData(date, dateEnd, parameters.FilialId, -1, null, true, dateEnd);
                timeLog += period.TimeLog + Environment.NewLine + Environment.NewLine;
                res.Periods.Add(period);
                startTime = DateTime.Now;
                // The statistics are stored into the PeriodInfo already held in res.Dates, so the
                // response carries them without another list.
                dateInfo.Values = period.GetStatArray();
                timeLog += "GetStatArray: " + (DateTime.Now - startTime).TotalSeconds + Environment.NewLine;
            }
            startTime = DateTime.Now;
            // The result is serialized only to measure it; the method returns res itself, not this
            // string.
            var jres = JsonConvert.SerializeObject(res, DRADELIN.Base.Config.JsonDateFormatSettings);
            // The size counts two bytes per character with integer division: 3,000 characters give
            // 6,000 bytes, reported as 5 Kb.
            timeLog += "result size: " + ((jres.Length * 2) / 1024) + "Kb" + Environment.NewLine;
            timeLog += "Serialization: " + (DateTime.Now - startTime).TotalSeconds + Environment.NewLine;
            UserLogManager.Instance.AddMessageLog("производительность операций", UserActionType.Action, "GetReportsSRV", timeLog, "", (DateTime.Now - beginOpTime).TotalSeconds.ToString());
            return res;
        }

        /// <summary>
        /// Starts the payment-graph calculation through the processor, refreshes the contract in
        /// the global cache and returns a reference to the created task.
        /// </summary>
        public BaseObjectProxy CretatePaymentGraphCalculations(CretatePaymentGraphCalculationsInputRequest parameters)
        {
            var performanceLog = "";
            var beginOpTime = DateTime.Now;
            var enablePerfomanceLog = DRADELIN.Base.Security.Config.EnablePerfomanceLog == "1";

            // Request fields are passed through unchanged with transaction set to null;
            // performanceLog receives the processor's time log.
            var newTask = DRADELIN.Common.Contracts.Processor.CretatePaymentGraphCalculations.Execute(
                parameters.CurrentUserId,
                parameters.CurrentUserName,
                parameters.CurrentFilialId,
                parameters.DocumentsSignUser,
                parameters.FactOperationDate,
                parameters.ActualSourceType,
                parameters.ContractId,
                parameters.PaymentInfo,
                parameters.OperationComment,
                parameters.SetFullCloseAviableFlag,
                transaction: null,
                timeLog: out performanceLog,
                needTimeLog: enablePerfomanceLog);

            // The serialized input is put in front of the processor's log on every call, though
            // the log is written only when logging is enabled.
            performanceLog = "input params: " + Environment.NewLine + JsonConvert.SerializeObject(parameters, DRADELIN.Base.Config.JsonDateFormatSettings) + Environment.NewLine + performanceLog;
            var startTime = DateTime.Now;
            // The contract is reloaded after the processor has run, so
            // SyncItemToGlobalContractsCache receives its current state rather than what cached
            // entries held.
            var contract = new DRADELIN.Base.Dogovors.ContractItemsFactory().GetById(parameters.ContractId);
            StrategyHelper.Instance.SyncItemToGlobalContractsCache(contract);
            if (enablePerfomanceLog)
            {
                performanceLog += "SyncItemToGlobalContractsCache: " + (DateTime.Now - startTime).TotalSeconds + Environment.NewLine;
            }
            if (enablePerfomanceLog)
            {
                UserLogManager.Instance.AddMessageLog(
                    "производительность операций",
                    UserActionType.Action,
                    "CretatePaymentGraphCalculations",
                    performanceLog,
                    "",
                    (DateTime.Now - beginOpTime).TotalSeconds.ToString());
            }
            // The response points at the created task by its Id, typed as BaseObjectTypes.Task,
            // not at the contract.
            return new BaseObjectProxy
            {
                BaseObjectId = newTask.Id,
                BaseObjectType = BaseObjectTypes.Task
            };

        }

        /// <summary>
        /// Список процессоров API, которые не должны проходить серверную валидацию входных данных
        /// </summary>
        /// <returns></returns>
        public static List<string> GetVoidValidationProcessors()
        {
            // The entries are the names of the three API methods of this class and must change
            // together with them.
            return new List<string> { "GetXLContractsModule", "CretatePaymentGraphCalculations", "GetReports" };
        }
    }
}
