/*
 * Builds automatic SMS tasks for clients and sends them one at a time. CreateNewSmses runs only
 * while SmsesConfig is enabled. It collects payment reminder and overdue tasks for each matching
 * client template, then adds tasks from filter-based client rule templates. Every path ends in
 * CreateSms, which resolves a filial, phone and rendered text, drops a message already sent today
 * and adds the new task through SmsTaskItemsFactory. ProcessSms later sends one task, and
 * FilialsBuffer is the shared filial lookup.
 */
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Modules.Configs.Smses;
using DRADELIN.Base.Smses.Templates;
using Tortalor.Aquilon2.Core;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Clients;
using System;
using System.Linq;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Filials;
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Common.CoreLink;
using Newtonsoft.Json;
using DRADELIN.Base.Utils;
using static DRADELIN.Base.Filials.Config;
using Task = System.Threading.Tasks.Task;

namespace DRADELIN.Base.Smses.Tasks
{
    /// <summary>
	/// Класс, реализующий интерфейс формирования sms по заранее известным событиям
	/// </summary>
    public abstract class SmsesAutoProcessor
        : ISmsesAutoProcessor
    {
        #region ISmsesAutoProcessor

        /// <summary>
        /// Results come in a fixed order: reminder tasks, then overdue tasks, then client rule
        /// tasks. Each awaited helper returns a finished list, so Concat only chains lists that are
        /// already built.
        /// </summary>
        public virtual async Task<List<SmsTask>> CreateNewSmses(CancellationToken ct)
        {
            if (!SmsesConfig.Instance.Enabled)
                return new List<SmsTask>();

            // Starts as an empty sequence so that each Concat below can append to it; the ToList
            // at the end flattens the chain into one list.
            var result = Enumerable.Empty<SmsTask>();

            // Both template sets are fetched before any task is created, and each template then
            // loads contracts again in its own call.
            IEnumerable<SmsTemplate> paymentReminderTemplates = await GetPaymentReminderTemplates(ct);
            IEnumerable<SmsTemplate> overdueTemplates = await GetOverdueTemplates(ct);

            foreach (SmsTemplate template in paymentReminderTemplates)
                result = result.Concat(await GetPaymentReminderSmses(template, ct));

            foreach (SmsTemplate template in overdueTemplates)
                result = result.Concat(await GetOverdueSmses(template, ct));

            result = result.Concat(await GetSmsForClientRules(ct));

            return await Task.Run(() => result.ToList(), ct);
        }

        /// <summary>
        /// Only the GetTemplatesForClient call runs inside Task.Run; the Where filter is deferred
        /// and runs when the caller enumerates it. The `is` check comes before the casts, so
        /// &amp;&amp; stops templates with other Params types before any cast happens.
        /// </summary>
        protected virtual async Task<IEnumerable<SmsTemplate>> GetPaymentReminderTemplates(CancellationToken ct)
        {
            return await Task.Run(() => 
                SmsTemplatesManager.Instance.GetTemplatesForClient()
                    .Where(t => t.Params is ClientTemplateParams && 
                        ((ClientTemplateParams)t.Params).UseForAutoDistribution &&
                        ((ClientTemplateParams)t.Params).OnMemoryCloseDog), ct);
        }

        /// <summary>
        /// A template passes if either overdue flag is set; GetOverdueSmses uses OnMemoryOverdueDog
        /// when both are set.
        /// </summary>
        protected virtual async Task<IEnumerable<SmsTemplate>> GetOverdueTemplates(CancellationToken ct)
        {
            return await Task.Run(() =>
                SmsTemplatesManager.Instance.GetTemplatesForClient()
                    .Where(t => t.Params is ClientTemplateParams &&
                        ((ClientTemplateParams)t.Params).UseForAutoDistribution &&
                        (((ClientTemplateParams)t.Params).OnMemoryOverdueDog || ((ClientTemplateParams)t.Params).OnMemoryOverdueDogSingle)), ct);
        }

        /// <summary>
        /// Сформировать список sms-оповещений для отправки
        /// </summary>
        /// <returns></returns>
        public async Task<List<SmsTask>> GetSmsForClientRules(CancellationToken ct)
        {
            List<SmsTask> resultList = new List<SmsTask>();
            // Reads every cached template and filters by type rather than by the
            // ClientTemplateParams flags used above.
            List<SmsTemplate> templates = SmsTemplatesManager.Instance.GetAllTemplatesFromCache().ToList();

            // Params is checked for null before UseForAutoDistribution is read, so templates
            // without params are dropped instead of throwing.
            templates = templates.Where(x => x.TemplateType != SmsTemplateTypes.UserEvent
                && x.TemplateType != SmsTemplateTypes.ClientEvent).Where(t => t.Params != null &&
                t.Params.UseForAutoDistribution).ToList();

            foreach (SmsTemplate template in templates)
            {
                // A template yields SMS only when FilterTags holds at least one entry and
                // FilterQuery is non-empty; otherwise it is skipped without a message.
                string filtres = template.FilterTags;
                if (!string.IsNullOrEmpty(filtres))
                {
                    var itemData = JsonConvert.DeserializeObject(filtres, typeof(Dictionary<string, string>), Config.JsonDateFormatSettings) as Dictionary<string, string>;

                    if (itemData.Count > 0)
                    {
                        string queryStr = template.FilterQuery;
                        if (!string.IsNullOrEmpty(queryStr))
                        {
                            // The condition list is deserialized again for each template, so the
                            // birthday bounds set below change only this copy and never the stored
                            // FilterQuery text.
                            List<SearchCondition> conditions = JsonConvert.DeserializeObject(queryStr, typeof(List<SearchCondition>), Config.JsonDateFormatSettings) as List<SearchCondition>;

                            // A missing key or the value "0" leaves the conditions as stored; "2",
                            // "3" and "4" replace the birthday bounds.
                            if (itemData.ContainsKey("ddlBithday"))// проверка на дату рождения
                            {
                                if (itemData["ddlBithday"] != "0")
                                {
                                    DateTime beginDate = DateTime2.MinSystemDate;
                                    DateTime endDate = DateTime2.MinSystemDate;

                                    // Each case gives a one-day window: "2" covers today to
                                    // tomorrow, "3" covers tomorrow to the day after, and "4"
                                    // starts two days ahead. Any other value leaves beginDate at
                                    // MinSystemDate.
                                    switch (itemData["ddlBithday"])
                                    {
                                        case "2":
                                            beginDate = DateTime.Now.Date;
                                            endDate = DateTime.Now.Date.AddDays(1);
                                            break;
                                        case "3":
                                            beginDate = DateTime.Now.Date.AddDays(1);
                                            endDate = DateTime.Now.Date.AddDays(1).AddDays(1);
                                            break;
                                        case "4":
                                            beginDate = DateTime.Now.Date.AddDays(2);
                                            endDate = DateTime.Now.Date.AddDays(2).AddDays(1);
                                            break;
                                    }

                                    // An unknown window value skips the whole template, not just
                                    // the birthday filter.
                                    if (beginDate == DateTime2.MinSystemDate)
                                        continue;


                                    // Birthdays are matched on a fixed reference year two years
                                    // before MaxSystemDate, so only month and day count. If the
                                    // window crosses into the next year, endDate moves to the year
                                    // after the reference year so it stays after beginDate.
                                    endDate = new DateTime(DateTime2.MaxSystemDate.Year - 2 + (endDate.Year - beginDate.Year), endDate.Month, endDate.Day);
                                    // Example: with "3" on March 5, the window becomes March 6 to
                                    // March 7, both in the year MaxSystemDate.Year - 2.
                                    beginDate = new DateTime(DateTime2.MaxSystemDate.Year - 2, beginDate.Month, beginDate.Day);
                                    // The stored query must already hold both a Greater and a
                                    // Lower condition on this property; the code only overwrites
                                    // their values.
                                    long dateBirdayPropertyId = CoreValues.GetPropertyId(ClientItemsFactory.ClientsTableId, "BirthdayWithoutYear");

                                    var baseSis = conditions.FirstOrDefault(x => x.PropertyId == dateBirdayPropertyId && x.SearchSign == SearchSign.Greater);

                                    // If either bound is missing, no clients are selected for this
                                    // template.
                                    if (baseSis == null)
                                    {
                                        continue;
                                    }
                                    baseSis.Value = beginDate;

                                    baseSis = conditions.FirstOrDefault(x => x.PropertyId == dateBirdayPropertyId && x.SearchSign == SearchSign.Lower);

                                    if (baseSis == null)
                                    {
                                        continue;
                                    }
                                    baseSis.Value = endDate;
                                }
                            }

                            // The query runs over the clients table in the default language, using
                            // the possibly adjusted conditions.
                            Query q = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ClientItemsFactory.ClientsTableId);
                            q.GetFilterManager().Conditions = conditions;
                            q.GetFilterManager().GetFilterSqlString();

                            IEnumerable<ClientInfo> Clients = new ClientItemsFactory().GetByFilter(q);

                            foreach (var item in Clients)
                            {

                                // With no contract, CreateSms takes the company and filial from
                                // the client's last contract or creation filial.
                                SmsTask sms = await CreateSms(null, item, template, SmsTaskTypes.ClientRules, ct);
                                if (sms != null)
                                {
                                   resultList.Add(sms);
                                }
                            }
                        }
                    }
                }
            }
            // Templates that match no clients, or whose clients all fail the checks in CreateSms,
            // add nothing.
            return resultList;
        }

        protected virtual async Task<List<SmsTask>> GetPaymentReminderSmses(SmsTemplate template, CancellationToken ct)
        {
            int daysCountType = 0;
            
            var ctp = (ClientTemplateParams)template.Params;
            // MemoryCloseDogDays selects a matching rule below; a negative value produces no SMS.
            daysCountType = ctp.MemoryCloseDogDays;

            if (0 > daysCountType)
                return new List<SmsTask>();

            List<SmsTask> resultList = new List<SmsTask>();
            // Contracts are loaded with the full permission level through the shared SMS query
            // builder, once per template.
            IEnumerable<BaseDogovor> Contracts = await Task.Run(() => 
                new ContractItemsFactory().GetByFilter(SmsHelper.ContractsQueryBuilderForSmsEvents(CommonPermitionLevels.Full,-1,null,"","",-1), null), ct);

            foreach (BaseDogovor contract in Contracts)
            {
                Filial filial = null;
                if (FilialsBuffer.ContainsKey(contract.FilialId))
                {
                    filial = FilialsBuffer[contract.FilialId];
                }
                // Contracts whose filial is not in FilialsBuffer, or whose filial disables auto
                // SMS, are skipped.
                if (filial == null || filial.AdditionalSettings.DisableAutoSms)
                    continue;

                bool addSms = false;
                int diff = contract.DaysToPayment();

                // Values 0 to 2 need an exact DaysToPayment match. A value of 3 matches days 0 to
                // 1, and 4 matches days 0 to 2 (for example, 4 - 2 = 2). A value of 5 matches only
                // day 3, 6 matches only day 5, and higher values never match.
                if (daysCountType >= 0 && daysCountType <= 2)
                {
                    if (diff == daysCountType)
                        addSms = true;
                }
                else if (daysCountType == 3 || daysCountType == 4)
                {
                    if (diff >= 0 && diff <= daysCountType - 2)
                        addSms = true;
                }
                else if (daysCountType == 5)
                {
                    if (diff == 3)
                        addSms = true;
                }
                else if (daysCountType == 6)
                {
                    if (diff == 5)
                        addSms = true;
                }

                if (addSms)
                {
                    // CreateSms throws ArgumentNullException when contract.Client is null, which
                    // ends the whole run.
                    SmsTask sms = await CreateSms(contract, contract.Client, template, SmsTaskTypes.Reminder, ct);

                    if (sms != null)
                        resultList.Add(sms);
                }
            }

            return resultList;
		}

        protected virtual async Task<List<SmsTask>> GetOverdueSmses(SmsTemplate template, CancellationToken ct)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }

            int daysCount = 0;
            bool isSingle = false;

            var ctp = (ClientTemplateParams)template.Params;
            // OnMemoryOverdueDog takes precedence; isSingle marks the exact-day variant.
            if (ctp.OnMemoryOverdueDog)
            {
                daysCount = ctp.MemoryOverdueDogDays;
            }
            else if (ctp.OnMemoryOverdueDogSingle)
            {
                daysCount = ctp.MemoryOverdueDogSingleDays;
                isSingle = true;
            }
            else
                return new List<SmsTask>();

            // A count of zero passes this check but matches no contract, because overdueDays must
            // be greater than zero.
            if (0 > daysCount)
                return new List<SmsTask>();

            List<SmsTask> resultList = new List<SmsTask>();
            IEnumerable<BaseDogovor> Contracts = await Task.Run(() =>
                new ContractItemsFactory().GetByFilter(SmsHelper.ContractsQueryBuilderForSmsEvents(CommonPermitionLevels.Full, -1, null, "", "", -1), null), ct);

            foreach (BaseDogovor contract in Contracts)
            {
                Filial filial = null;
                if (FilialsBuffer.ContainsKey(contract.FilialId))
                {
                    filial = FilialsBuffer[contract.FilialId];
                }
                if (filial == null || filial.AdditionalSettings.DisableAutoSms)
                    continue;

                bool addSms = false;
                int overdueDays = contract.OverdueDaysCount;

                // Example with daysCount 3: the repeating mode matches contracts overdue 1, 2 or 3
                // days, while the single mode matches only on day 3.
                if (!isSingle)
                {
                    if (overdueDays > 0 && overdueDays <= daysCount)
                        addSms = true;
                }
                else
                {
                    if (overdueDays > 0 && overdueDays == daysCount)
                        addSms = true;
                }

                if (addSms)
                {
                    // Overdue tasks share the Reminder type with payment reminders, so the
                    // same-day duplicate check in CreateSms compares against both kinds by text.
                    SmsTask sms = await CreateSms(contract, contract.Client, template, SmsTaskTypes.Reminder, ct);

                    if (sms != null)
                        resultList.Add(sms);
                }
            }

            return resultList;
        }

        protected virtual async Task<SmsTask> CreateSms(BaseDogovor contract, ClientInfo client, SmsTemplate template, SmsTaskTypes taskType, CancellationToken ct)
		{
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }

            return await Task.Run(() =>
            {
                // Returns null for clients who have not agreed to contract messages, but only
                // while SendOnlyAgreeDogovorMessages is on.
                if (SmsesConfig.Instance.SendOnlyAgreeDogovorMessages && !client.AgreeDogovorMessages)
                    return null;

                long filialId = 0;
                long companyId = 0;
                // The filial is resolved in order: the contract's filial, then the client's last
                // contract filial, then the creation filial, then the first buffered filial.
                // Company comes from the contract or the client's last contract and otherwise
                // stays 0.
                if (contract != null)
                {
                    filialId = contract.FilialId;
                    companyId = contract.CompanyId;
                }
                else if (client != null)
                {
                    if (client.LastContractCompanyId > 0)
                        companyId = client.LastContractCompanyId;

                    if (client.LastContractFilialId > 0)
                        filialId = client.LastContractFilialId;
                    else if (client.CreationFilialId > 0)
                        filialId = client.CreationFilialId;
                }

                // If FilialsBuffer is empty, filialId becomes -1, no filial is found and no task
                // is created.
                if (filialId <= 0)
                    filialId = FilialsBuffer.Values.FirstOrDefault()?.ID ?? -1;

                Filial filial = null;
                if (FilialsBuffer.ContainsKey(filialId))
                {
                    filial = FilialsBuffer[filialId];
                }
                if (filial == null)
                    return null;

                // Returns null when Phones is null or has no notification number.
                string phone = client.Phones?.NotificationClearingNumber;

                if (string.IsNullOrEmpty(phone))
                    return null;

                // Rendering goes through ExceptionsEater.CallDefault with null as the default, and
                // a null text skips the client.
                string smsText = ExceptionsEater.CallDefault(() => SmsTemplatesManager.Instance.RenderSmsText(client, client.FIO?.FirstName ?? "", client.FIO?.MiddleName ?? "", client.FIO?.Gender ?? Classes.Gender.Unknown, filial, contract, null, 0, template.TemplateText, false), (string)null);
                if (smsText == null)
                    return null;

                // Проверяем не отправляли ли мы уже такое SMS сегодня.
                var duplicates = new SmsTaskItemsFactory().GetTasks(DateTime.Now.Date, DateTime.Now.Date, null, phone, taskType, new List<TaskStates> { TaskStates.Accepted, TaskStates.Completed })?.Where(s => s.Message == smsText)?.OrderByDescending(s => s.CreationTime)?.ToList();
                // A null lookup counts as no duplicates. Any Accepted or Completed task from today
                // with the same phone, type and exact text blocks a new one.
                if (duplicates == null)
                    duplicates = new List<SmsTask>();
                if (duplicates.Any())
                    return null;

                // WhatsApp delivery requires the template's SendToWhatsApp flag and the
                // Wazzap24_Enabled setting equal to "1"; the WhatsApp content passed is empty.
                bool IsAddToWapp = template.Params.SendToWhatsApp && Integration.Config.Wazzap24_Enabled == "1";
                string whattsAppContent = "";

                // Adds the task as user "system", with filial.ID passed for both filial arguments
                // and -1 as the contract id when there is no contract. AddTask's return value
                // becomes the result.
                return new SmsTaskItemsFactory().AddTask(-1, "system", filial.ID, filial.ID, companyId, client.Phones.NotificationClearingNumber, smsText,
                    client.ID, client.DisplayShortName, contract?.ItemID ?? -1, taskType, -1, null, true, DateTime2.MinSystemDate, IsAddToWapp, whattsAppContent);

            }, ct);
        }

        /// <summary>
        /// Обработать и отправить уведомление
        /// </summary>
        public virtual async Task<bool> ProcessSms(SmsTask sms, CancellationToken ct)
        {
            if (sms == null)
            {
                throw new ArgumentNullException("sms");
            }

            // Only Completed tasks count here, unlike CreateSms, which also counts Accepted ones.
            // A completed identical message from today makes the method return true without
            // sending again. A null or failed lookup falls back to an empty list, which means no
            // duplicate.
            if ((await Task.Run(() => ExceptionsEater.CallDefault(() =>
            {
                var duplicates = new SmsTaskItemsFactory().GetTasks(DateTime.Now.Date, DateTime.Now.Date, null, sms.Phone, sms.SmsType, new List<TaskStates> { TaskStates.Completed })?.Where(s => s.Message == sms.Message)?.OrderByDescending(s => s.CreationTime)?.ToList();
                if (duplicates == null)
                    return null;
                return duplicates;

            }, null) ?? new List<SmsTask>(), ct)).Any())
            {
                return true;
            }

            // Otherwise the result is whatever SendSmsWithClientSafe reports for this task.
            return await Task.Run(() => SmsHelper.SendSmsWithClientSafe(sms), ct);
        }

        #endregion


    }
}
