/*
 * Builds dictionaries that map template tag keys to display strings for printed documents: a sales
 * request, a client's Rosfinmonitoring questionnaire, a Rosfinmonitoring check act, and commission
 * contract terms. Each public builder creates its own dictionary and fills it, partly directly and
 * partly through shared Add* helpers of the Print class. Rosfinmonitoring check results are read
 * from log entries whose Message holds a JSON CatalogRecord. Lists of checks or clients are
 * written as "%key%" placeholders joined with "^^^", and each placeholder key gets its own entry.
 * Because Dictionary.Add throws on an existing key, every key added here must not already have
 * been added by a preceding helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using Tortalor.Aquilon2.Core;
using Tortalor.Aquilon2.ClientEnvironment;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Users;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Notifications;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Clients.Agreement;
using DRADELIN.Base.Log;
using DRADELIN.Base.Operations;
using DocumentFormat.OpenXml.Packaging;
using System.IO.Packaging;
using OBBELOR.Libs;
using OBBELOR.Libs.Text;
using DRADELIN.Base.Classes;
using System.Xml.Serialization;
using System.Globalization;
using System.Management;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Common;
using static RennoLio.Dogovor;
using LANBEREX.Fields;
using DRADELIN.Finmonitoring.Classes;
using Newtonsoft.Json;
using Config = DRADELIN.Base.Config;

public partial class Print
{
    /// <summary>
    /// Collects tags for a request: current date, client and contact persons, the request's filial,
    /// every simple sales-step field, and three sets of user tags.
    /// </summary>
    public static Dictionary<string, string> GetTagsForRequest(long userId, long requestId)
    {
        Dictionary<string, string> tags = new Dictionary<string, string>();
        AddTagForCurrentDate(tags, null);

        Request request = new RequestItemsFactory().GetById(requestId, null);

        ClientInfo client;

        // Client tags are added only for a positive ClientId, so a request without a client yields
        // no client keys at all.
        if (request.ClientId > 0)
        {
            client = new ClientItemsFactory().GetById(request.ClientId, null);
            AddTagForFizLico(tags, null, client, null, null, "");            
            AddTagsForContactsPersons(tags, null, client);
        }

        Filial requestFilial = null;

        // The filial comes from the in-memory buffer; when the request's FilialId is not in it,
        // null is passed on.
        if (DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(request.FilialId))
            requestFilial = DRADELIN.Base.Filials.Config.FilialsBuffer[request.FilialId];

        AddTagsFilialOnly(tags, requestFilial);

        GroupsList salesSteps = request.GetSalesSteps(null);


        foreach (var step in salesSteps.Steps)
        {
            foreach (var field in step.Fields)
            {
                // Complex fields are skipped, and each simple field yields two keys: the raw value
                // and a "letter" variant.
                if (!field.IsComplex)
                {
                    string fldTagKey = "request_field_" + field.Code;

                    // When a field code repeats in a later step, the first value found is kept and
                    // later ones are ignored.
                    if (!tags.ContainsKey(fldTagKey))
                        tags.Add(fldTagKey, field.Value);

                    fldTagKey = "request_field_letter_" + field.Code;

                    if (!tags.ContainsKey(fldTagKey))
                    {
                        string val = field.Value;

                        if (field.FieldType == "number" || field.FieldType == "summ-int")
                        {
                            try
                            {
                                if (field.Value != "")
                                    val = PrintedLetterSum(Convert.ToDouble(field.Value));
                            }
                            catch
                            {

                            }
                        }

                        tags.Add(fldTagKey, val);
                    }
                }
            }
        }

        Item managerItem = null;

        if (userId > 0)
        {
            var user = UserItemsFactory.Instance.GetUser(userId);

            if (user != null)
                managerItem = user.CurrentItem;
        }

        // The suffix separates the three user tag sets: "-CurManager" for the calling user,
        // "-FCManager" for the request's manager and "-RManager" for the first responsible
        // manager. A null item is passed when the id is not positive or the user is not found.
        AddTagsForUser(tags, "-CurManager", managerItem);

        Item requestManagerItem = null;

        if (request.ManagerId > 0)
        {
            var user = UserItemsFactory.Instance.GetUser(request.ManagerId);

            if (user != null)
                requestManagerItem = user.CurrentItem;
        }

        AddTagsForUser(tags, "-FCManager", requestManagerItem);

        long responsibleManagerId = 0;

        List<long> responsibleManagerList = request.GetResponsibleManagerListIds();

        // Only the first id of the responsible manager list is used.
        if (responsibleManagerList.Count() > 0)
            responsibleManagerId = responsibleManagerList.FirstOrDefault();

        Item responsibleManagerItem = null;

        if (responsibleManagerId > 0)
        {
            var user = UserItemsFactory.Instance.GetUser(responsibleManagerId);

            if (user != null)
                responsibleManagerItem = user.CurrentItem;
        }

        AddTagsForUser(tags, "-RManager", responsibleManagerItem);

        return tags;
    }        

    /// <summary>
    /// Adds the tags for one catalog's checks: totalTag lists placeholder pairs for each check with
    /// a non-blank message, and each pair resolves to a check date line and a catalog number line.
    /// For example, with itemTag "tt" and check ids 7 and 9, totalTag becomes "%ttcd7%,
    /// %ttld7%^^^%ttcd9%, %ttld9%". The placeholders keep the order of the list that is passed in.
    /// </summary>
    protected static void BuildCheckResult(Dictionary<string, string> tags, List<LogMessage> checks, string totalTag, string itemTag)
    {
        string checklist = String.Join("^^^", checks.Select(x => { return x.Message.Trim() != "" ? "%" + itemTag + "cd" + x.Id + "%, %" + itemTag + "ld" + x.Id + "%" : ""; }).Where(x => !string.IsNullOrEmpty(x)).ToArray());
        tags.Add(totalTag, checklist);

        foreach (var check in checks)
        {
            // Only messages that deserialize to a CatalogRecord get "cd"/"ld" entries; others
            // leave their placeholders without a value.
            if (check.Message != "")
            {
                var catalogRecord = (CatalogRecord)JsonConvert.DeserializeObject(check.Message, typeof(CatalogRecord));

                if (catalogRecord != null)
                {
                    tags.Add(itemTag + "cd" + check.Id, "Дата проверки: " + catalogRecord.SearchDate.ToString(Config.DefaultDateFormat));                    
                    tags.Add(itemTag + "ld" + check.Id, "Дата перечня: " + catalogRecord.TerroristCatalogNumber);
                }
            }
        }

        // The "-matched" tag holds the search date of the first Matched or Found record in
        // ascending creation order, or an empty string when there is none.
        DateTime rfmChecksMatched = DateTime2.MinSystemDate;

        // The list is re-sorted oldest first, and the loop stops at the first match, so that
        // match's SearchDate is the one reported.
        checks = checks.OrderBy(x => { return x.CreationDateTime; }).ToList();

        foreach (var check in checks)
        {
            if (check.Message != "")
            {
                var catalogRecord = (CatalogRecord)JsonConvert.DeserializeObject(check.Message, typeof(CatalogRecord));
                if (catalogRecord.SearchState == CatalogSearchState.Matched || catalogRecord.SearchState == CatalogSearchState.Found)
                {
                    if (rfmChecksMatched == DateTime2.MinSystemDate)
                    {
                        rfmChecksMatched = catalogRecord.SearchDate;
                        break;
                    }
                }
            }
        }

        tags.Add(totalTag + "-matched", (rfmChecksMatched > DateTime2.MinSystemDate ? rfmChecksMatched.ToString(Config.DefaultDateFormat) : ""));
    }

    /// <summary>
    /// Builds questionnaire tags for a client: activity begin/end dates, per-catalog and combined
    /// check lists within those dates, the manager's name, company tags for a contract, a risk
    /// factor with its reason, and the date of the last questionnaire change. With clientId of zero
    /// or less, only the final INN adjustment can apply.
    /// </summary>
    public static Dictionary<string, string> GetTagsForRosfinmonitoring(long clientId, long contractId, long userId, 
        DateTime clientBeginDate, DateTime clientEndDate)
    {
        Dictionary<string, string> tags = new Dictionary<string, string>();

        if (clientId > 0)
        {
            ClientInfo client = new ClientItemsFactory().GetById(clientId, null);

            // добавляем основные параметры клиента (фио, адрес и т.д.)
            AddTagForFizLico(tags, null, client, null, null, "");

            // в первую очередь получим даты клиента
            if (clientBeginDate == DateTime2.MinSystemDate || clientEndDate == DateTime2.MinSystemDate)
            {
                // Dates are derived only when the caller passed MinSystemDate for at least one of
                // them; a date that was passed in is never replaced.
                List<DogovorInfo> activeContracts = new List<DogovorInfo>();

                var list = client.GetActualClientContracts(null, true);
                if (list != null)
                {
                    foreach (var baseContract in list)
                        activeContracts.Add(baseContract as DogovorInfo);
                }

                // The begin date is the earliest contract opening. An end date is set only when no
                // contract is open (Opened, Extended or ExtendedOpened), and then it is the latest
                // actual closing date.
                if (activeContracts != null && activeContracts.Count > 0)
                {
                    // The begin date is the earliest GetOpenedDate among the actual contracts.
                    if (clientBeginDate == DateTime2.MinSystemDate)
                        clientBeginDate = activeContracts.Min(x => x.GetOpenedDate(null));

                    // If even one contract is Opened, Extended or ExtendedOpened, the end date
                    // stays MinSystemDate and is later printed as "-".
                    if (activeContracts.Count(x => x.State == DogovorState.Opened || x.State == DogovorState.Extended || x.State == DogovorState.ExtendedOpened) <= 0)
                    {
                        if (clientEndDate == DateTime2.MinSystemDate)
                            clientEndDate = activeContracts.Max(x => x.FactClosedDate);
                    }
                }
                else
                {
                    // With no actual contracts, the client record's creation date becomes the
                    // begin date.
                    if (clientBeginDate == DateTime2.MinSystemDate)
                        clientBeginDate = client.DBItem.CreationDate;
                }
            }

            tags.Add("clientBeginDate", clientBeginDate.ToString("dd.MM.yyyy"));

            // A missing end date is printed as "-" rather than as the minimum date.
            if (clientEndDate > DateTime2.MinSystemDate)
                tags.Add("clientEndDate", clientEndDate.ToString("dd.MM.yyyy"));
            else
                tags.Add("clientEndDate", "-");

            // Reads this client's entries from the Rosfinmonitoring log; each non-blank Message is
            // a serialized CatalogRecord.
            var contractLogData = LogFactory.GetLogData(DateTime2.MinSystemDate, DateTime2.MinSystemDate, LogFactory.RosFinLogId, -1, "", client.ID, 1, 10000, "", "");

            DateTime lastCheckDate = DateTime2.MinSystemDate;

            if (contractLogData != null && contractLogData.Count > 0)
            {
                // Blank messages are dropped and the rest are sorted newest first; this order
                // decides which record survives the per-day deduplication below.
                contractLogData = contractLogData.Where(x => { return x.Message.Trim() != ""; }).OrderByDescending(x => { return x.CreationDateTime; }).ToList();

                List<LogMessage> tmpContractLogData = new List<LogMessage>();
                // One dictionary per catalog type, keyed by the calendar day of SearchDate, so
                // each catalog keeps one check per day.
                Dictionary<DateTime, LogMessage> catalogTerror = new Dictionary<DateTime, LogMessage>();
                Dictionary<DateTime, LogMessage> catalogMoneyBlock = new Dictionary<DateTime, LogMessage>();
                Dictionary<DateTime, LogMessage> catalogWeapon = new Dictionary<DateTime, LogMessage>();

                foreach (var logMessage in contractLogData)
                {
                    if (logMessage.Message != "")
                    {
                        var catalogRecord = (CatalogRecord)JsonConvert.DeserializeObject(logMessage.Message, typeof(CatalogRecord));

                        if (catalogRecord != null)
                        {
                            Dictionary<DateTime, LogMessage> catalog = null;

                            // Records of any other catalog type leave catalog null and are
                            // ignored.
                            switch (catalogRecord.CatalogType)
                            {
                                case RosFinCatalogType.Terror: catalog = catalogTerror; break;
                                case RosFinCatalogType.MoneyBlock: catalog = catalogMoneyBlock; break;
                                case RosFinCatalogType.Weapon: catalog = catalogWeapon; break;
                            }

                            if (catalog != null)
                            {
                                // Because the input is newest first, the record kept for a day is
                                // the one created last among those searched on that day.
                                if (!catalog.ContainsKey(catalogRecord.SearchDate.Date))
                                {
                                    // Only checks inside the client's period are kept: SearchDate
                                    // must be on or after the begin date and, when an end date is
                                    // set, on or before it.
                                    if (catalogRecord.SearchDate >= clientBeginDate)
                                    {
                                        if (clientEndDate == DateTime2.MinSystemDate || catalogRecord.SearchDate <= clientEndDate)
                                            catalog.Add(catalogRecord.SearchDate.Date, logMessage);
                                    }
                                }
                            }
                        }
                    }
                }

                tmpContractLogData.AddRange(catalogTerror.Values.ToList());
                tmpContractLogData.AddRange(catalogMoneyBlock.Values.ToList());
                tmpContractLogData.AddRange(catalogWeapon.Values.ToList());

                // The combined list of kept checks from all three catalogs is ordered newest first
                // for the "rfm_checks" placeholders.
                contractLogData = tmpContractLogData.OrderByDescending(x => { return x.CreationDateTime; }).ToList();

                // Each catalog's checks are passed newest first under their own tag names and item
                // prefixes ("tt", "tm", "tw").
                var contractLogDataTerror = catalogTerror.Values.OrderByDescending(x => { return x.CreationDateTime; }).ToList();
                BuildCheckResult(tags, contractLogDataTerror, "rfm_checks_terror", "tt");

                var contractLogDataMoneyBlock = catalogMoneyBlock.Values.OrderByDescending(x => { return x.CreationDateTime; }).ToList();
                BuildCheckResult(tags, contractLogDataMoneyBlock, "rfm_checks_moneyBlock", "tm");

                var contractLogDataWeapon = catalogWeapon.Values.OrderByDescending(x => { return x.CreationDateTime; }).ToList();
                BuildCheckResult(tags, contractLogDataWeapon, "rfm_checks_weapon", "tw");

                // Each kept check appears as "%c{Id}%", joined with "^^^".
                string checklist = String.Join("^^^", contractLogData.Select(x => { return x.Message.Trim() != "" ? "%c" + x.Id + "%" : ""; }).Where(x => !string.IsNullOrEmpty(x)).ToArray());
                tags.Add("rfm_checks", checklist);

                foreach (var check in contractLogData)
                {
                    if (check.Message != "")
                    {
                        string chk = "";

                        var catalogRecord = (CatalogRecord)JsonConvert.DeserializeObject(check.Message, typeof(CatalogRecord));
                        if (catalogRecord != null)
                        {
                            // lastCheckDate ends up as the latest SearchDate among the kept
                            // checks.
                            if (catalogRecord.SearchDate > lastCheckDate)
                                lastCheckDate = catalogRecord.SearchDate;

                            // States other than Matched, Found and NotFound add no result text, so
                            // their tag holds only the " от" catalog-number suffix.
                            switch (catalogRecord.SearchState)
                            {
                                case CatalogSearchState.Matched:
                                case CatalogSearchState.Found:
                                    chk += "На " + catalogRecord.SearchDate.ToString("dd.MM.yyyy") + " – обнаружено совпадение в перечне " + catalogRecord.CatalogName;
                                    break;

                                case CatalogSearchState.NotFound:
                                    chk += "На " + catalogRecord.SearchDate.ToString("dd.MM.yyyy") + " – нет совпадений в перечне " + catalogRecord.CatalogName;
                                    break;
                            }

                            chk += " от " + catalogRecord.TerroristCatalogNumber;
                            tags.Add("c" + check.Id, chk);
                        }
                    }
                }                
            }

            // Ensures the "rfm_checks" key exists for any client, including one with no usable log
            // entries.
            if (!tags.ContainsKey("rfm_checks"))
                tags.Add("rfm_checks", "");

            string rfmRiskFactorDescription = "";
            string rfmRiskFactor = "";
            // The risk period is measured up to now, or up to the end date when one is set.
            DateTime lastChangeClientDate = DateTime.Now;

            if (clientEndDate > DateTime2.MinSystemDate)
                lastChangeClientDate = clientEndDate;

            User userItem = null;

            // "managerFullFio" is always added for a client: the user's full name, or an empty
            // string when no user is found.
            if (userId > 0)
            {
                userItem = UserItemsFactory.Instance.GetUser(userId, false);

                if (userItem != null)
                    tags.Add("managerFullFio", userItem.GetFio().Result);
                else
                    tags.Add("managerFullFio", "");
            }
            else
            {
                tags.Add("managerFullFio", "");
            }

            if (contractId > 0)
            {
                // The manually entered risk factor text on the contract, when not empty, becomes
                // the risk description.
                var contract = new ContractItemsFactory().GetById(contractId, null) as DogovorInfo;

                if (contract.RfmRiskFactorManual != "")
                    rfmRiskFactorDescription = contract.RfmRiskFactorManual;

                // userItem may be missing here, in which case no user item is passed on.
                AddTagsCompany(tags, contract, userItem != null ? userItem.CurrentItem : null, false, true);
            }

            // A client active longer than one year gets "Низкий" unless a manual description
            // exists, which raises it to "Высокий". For example, a begin date 14 months before
            // lastChangeClientDate gives "Низкий" when the contract has no manual text. A begin
            // date 8 months before gives "Высокий", with the fixed under-one-year reason when no
            // manual text was set.
            if (clientBeginDate.AddYears(1) < lastChangeClientDate)
            {
                rfmRiskFactor = "Низкий";

                if (!string.IsNullOrEmpty(rfmRiskFactorDescription))
                    rfmRiskFactor = "Высокий";
            }
            else
            {
                rfmRiskFactor = "Высокий";                

                if (string.IsNullOrEmpty(rfmRiskFactorDescription))
                    rfmRiskFactorDescription = "период деятельности с даты государственной регистрации клиента и/или выгодоприобретателя составляет менее 1 года";
            }

            if (rfmRiskFactorDescription == "" && contractId > 0)
            {
                var contract = new ContractItemsFactory().GetById(contractId, null) as DogovorInfo;

                if (contract.RfmRiskFactorManual != "")
                    rfmRiskFactorDescription = contract.RfmRiskFactorManual;
            }

            tags.Add("rfmRiskFactor", rfmRiskFactor);
            tags.Add("rfmRiskFactorDescription", rfmRiskFactorDescription);

            // Without any kept check, the end date is used as the last change date; if there is no
            // end date, the begin date is moved forward in whole years while it stays before now.
            if (lastCheckDate == DateTime2.MinSystemDate)
            {
                if (clientEndDate > DateTime2.MinSystemDate)
                {
                    lastCheckDate = clientEndDate;
                }
                else
                {
                    DateTime tmpDate = clientBeginDate;

                    // For example, a begin date 2 years 3 months ago stops at its second
                    // anniversary, because the third lies in the future.
                    while (tmpDate.AddYears(1) < DateTime.Now)
                    {
                        tmpDate = tmpDate.AddYears(1);
                    }

                    // If less than a year has passed since the begin date, tmpDate is unchanged
                    // and lastCheckDate stays at the minimum, so "-" is printed.
                    if (tmpDate != clientBeginDate)
                        lastCheckDate = tmpDate;
                }
            }

            // A date equal to the begin date is also printed as "-".
            if (lastCheckDate > DateTime2.MinSystemDate && lastCheckDate != clientBeginDate)
                tags.Add("lastChangeAnketaDate", lastCheckDate.ToString("dd.MM.yyyy"));
            else
                tags.Add("lastChangeAnketaDate", "-");
        }

        // The "clientINN" key comes from the client helpers; when its value is empty it is
        // replaced with fixed text.
        if (tags.ContainsKey("clientINN"))
        {
            if (string.IsNullOrEmpty(tags["clientINN"]))
                tags["clientINN"] = "не предоставлен";
        }

        return tags;
    }

    /// <summary>
    /// Builds tags for a check act: the user's full name, the act and check dates, the catalog
    /// title for actType, and the list of matched clients.
    /// </summary>
    public static Dictionary<string, string> GetTagsForRosfinmonitoringAct(long actId, long userId, RosFinCatalogType actType)
    {
        Dictionary<string, string> tags = new Dictionary<string, string>();

        var user = UserItemsFactory.Instance.GetUser(userId);
        // Reads the single act record by id from the complex Rosfinmonitoring log; Message holds
        // the act date, Value the check date time and PrevValue the matched client ids.
        var actLogData = LogFactory.GetLogData(DateTime2.MinSystemDate, DateTime2.MinSystemDate, LogFactory.RosFinComplexLog, -1, "", -1, 1, 1, "", " id =  " + actId);

        if (actLogData != null && actLogData.Count > 0)
        {
            string fullFio = user.GetFio().Result;
            string actDate = actLogData[0].Message;
            string checkDateValue = actLogData[0].Value;

            DateTime checkDate = DateTime2.MinSystemDate;

            try
            {
                // The check date must match "dd.MM.yyyy HH:mm"; text that does not parse gives
                // MinSystemDate.
                checkDate = DateTime.ParseExact(checkDateValue, "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
            }
            catch
            {
                checkDate = DateTime2.MinSystemDate;
            }

            tags.Add("fullFio", fullFio);
            tags.Add("actDate", actDate);
            tags.Add("checkDate", checkDate.ToString("dd.MM.yyyy"));

            string actTitle = "";

            // For a catalog type not listed here the title stays empty.
            switch (actType)
            {
                case RosFinCatalogType.MoneyBlock: actTitle = "Списка лиц, в отношении которых действует решение Комиссии о замораживании (блокировании) принадлежащих им денежных средств или иного имущества"; break;
                case RosFinCatalogType.Terror: actTitle = "Перечня организаций и физических лиц, в отношении которых имеются сведения об их причастности к экстремистской деятельности или терроризму"; break;
                case RosFinCatalogType.Weapon: actTitle = "Переченя организаций и физических лиц, в отношении которых имеются сведения об их причастности к распространению оружия массового уничтожения"; break;
            }

            tags.Add("actTitle", actTitle);

            // A positive ObjectId2 leads to the matched-client list; otherwise the fixed "no
            // persons found" text is used.
            if (actLogData[0].ObjectId2 > 0)
            {
                string ids = actLogData[0].PrevValue;
                if (!string.IsNullOrEmpty(ids)) // если не пустой список clientId-ов создаем фильтр
                {
                    // The id list from PrevValue is turned into an array of longs for an "ID In"
                    // filter on clients.
                    var checkClientsPlaces = DRADELIN.Base.Utils.CommonTools.GetLongArray(ids);

                    var cif = new ClientItemsFactory();
                    var clientFilter = cif.CreateNewFilter().Condition(DbItemField.ID, SearchSign.In, checkClientsPlaces.ToArray());

                    List<ClientInfo> clients = null;

                    var clientList = new ClientItemsFactory().GetByFilter(clientFilter);

                    if (clientList != null)
                        clients = new List<ClientInfo>(clientList);

                    if (clients != null)
                    {
                        // The header shows the count in digits and in words, followed by one
                        // "%c{ID}%" placeholder per client; for example, 3 clients give
                        // "Обнаружено совпадений: 3 (...)" plus three placeholders.
                        string coincidentClients = "Обнаружено совпадений: " + clients.Count + " (" + Morfology.ConvertNumericToText(clients.Count) + ")^^^";
                        coincidentClients += String.Join("^^^", clients.Select(x => { return "%c" + x.ID + "%"; }).ToArray());
                        tags.Add("checkResult", coincidentClients);

                        for (int i = 0; i < clients.Count; i++)
                        {
                            var client = clients[i];
                            string add = "";

                            // The living place address is used when filled in; otherwise the
                            // registration address is used.
                            if (!client.LeavingPlaceValue.IsEmpty)
                                add = "место жительства: " + client.LeavingPlaceValue.DisplayAddress;
                            else
                                add = "адрес прописки: " + client.AddressValue.DisplayAddress;

                            // Each client line is numbered from 1 in the order the filter
                            // returned, matching the placeholder order above.
                            tags.Add("c" + client.ID, (i + 1) + ". " + client.FIO.Result + ", " + client.Birthday.ToString("dd.MM.yyyy") + " г.р., " + client.Passpost.Birthplace + 
                                ", паспорт " + client.CitizenShip + " " + 
                                client.Passpost.Series + " " + client.Passpost.Number + ", " + add
                            );
                        }
                    }
                    else
                    {
                        tags.Add("checkResult", "ВНИМАНИЕ!!! Ошибка извлечения списка совпадений по перечню!");
                    }
                }
                else
                {
                    tags.Add("checkResult", "ВНИМАНИЕ!!! Ошибка извлечения списка совпадений по перечню!");
                }
            }
            else
            {
                tags.Add("checkResult", "Лиц из указанного Перечня среди клиентов не обнаружено.");
            }
        }

        return tags;
    }

    /// <summary>
    /// Adds commission contract tags, each key prefixed by prefix so several contracts can share
    /// one dictionary.
    /// </summary>
    public static void AddTagsForCommision(Dictionary<string, string> tags, string prefix, CommissionContractInfo commissionVals, DogovorInfo contract)
    {
        string val = "";

        // A MinSystemDate BeforeDate means no end date and is printed as "бессрочно"; any other
        // date uses the default date format.
        if (commissionVals.BeforeDate == DateTime2.MinSystemDate)
        {
            val = "бессрочно";
        }
        else
        {
            DateTime beforeDate = commissionVals.BeforeDate;

            val = beforeDate.ToString(Config.DefaultDateFormat);
        }

        tags.Add(prefix + "commisionBeforeDate", val);

        // Sum values are cast to decimal before being passed to AddTagsForSum, while text values
        // are added directly.
        AddTagsForSum(tags, prefix + "commisionBeginContractSum", (decimal)commissionVals.BeginContractSum);
        tags.Add(prefix + "commisionCalculationTypeTitle", commissionVals.CalculationTypeTitle);
        tags.Add(prefix + "commisionProfitTypeString", commissionVals.CommissionProfitTypeString_Full);
        AddTagsForSum(tags, prefix + "commisionCurrentContractSum", (decimal)commissionVals.ContractSum);
        tags.Add(prefix + "commisionCountMonthString", commissionVals.CountMonthString);
        tags.Add(prefix + "commisionBeginContractDate", commissionVals.OpenedDate.ToString(Config.DefaultDateFormat));
        AddTagsForSum(tags, prefix + "commisionMinimalComissionProfitSum", (decimal)commissionVals.MinimalComissionProfitSum);
        AddTagsForSum(tags, prefix + "commisionParkingCost", (decimal)commissionVals.ParkingCost);
        AddTagsForSum(tags, prefix + "commisionParkingCostAfterClosedContract", (decimal)commissionVals.ParkingCostAfterClosedContract);
        tags.Add(prefix + "commisionPeriodTypeTitle", commissionVals.PeriodTypeTitle);
        AddTagsForSum(tags, prefix + "commisionTerminationPenalty", (decimal)commissionVals.TerminationPenalty);
        AddTagsForSum(tags, prefix + "commisionConditionPenalty", (decimal)commissionVals.ConditionPenalty);
    }

}
