/*
 * Builds, parses and checks contract numbers, maps contract state codes to Russian display labels,
 * asks the server to rebuild its contract cache, and posts contract data to external webhooks for
 * one installation. To make a number, GetNextDogovorNumber chooses a scheme from
 * Dogovors.Config.DogNumberType and takes either a running index or a count of the day's contracts
 * from database queries built by GetQueryForNextDogovorIndex. AppendPrefix then wraps the result
 * with a pack or family prefix, a company-filial prefix and a non-resident suffix.
 * RemovePrefixFromDogNumber strips those parts in reverse order so the existence checks can
 * compare the bare index or date part. The shared state is the static prefix fields in
 * FamilyPrefix and DogovorTypePrefix and the filial and company buffers in configuration, which
 * both prefix methods must read the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Tortalor.Aquilon2.Core;
using static Tortalor.Aquilon2.Core.BaseInfo;
using static OBBELOR.Libs.DateTime2;
using OBBELOR.Libs;
using OBBELOR.Libs.DB;
using OBBELOR.Libs.Text;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Integration;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Security;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Base.WebHelpers;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc;
using DRADELIN.Base.UtilsContainer;

namespace DRADELIN.Base.Contracts
{
    public class ContractUserTypeInfo
    {
        public ContractUserTypes UserType { get; set; }

        /// <summary>
        /// Defaults to -1 and UserName to an empty string until the caller assigns them.
        /// </summary>
        public long UserId { get; set; } = -1;

        public string UserName { get; set; } = "";
    }

    /// <summary>
    /// Хелпер для отправки вызова удаленного метода который перестраивает кеш на сервере
    /// </summary>
    public static class ContractsHelper
    {
        /// <summary>
        /// обновление кэша договоров на сервере
        /// </summary>
        /// <param name="contractId"> Договор, если не указан то весь кэш сбрасывается, но время обновления кэша зависит от мощностей сервера и БД</param>
        public static void RefrechContractServerCash(long contractId)
        {
            // The empty catch swallows every failure, including configuration lookups, so the
            // caller never sees an exception from this refresh.
            try
            {
                // Sends only when list-query optimisation is set to "1" and the id is positive; a
                // zero or negative id sends nothing at all.
                if (Security.Config.OptimizeListQuery == "1" && contractId > 0)
                {
                    //отправляем запрос на сервере обновить кэш для договора
                    var inpObj = new SimpleInputDto { LongParamValue = contractId };
                    // Calls the remote method by name with the contract id in LongParamValue; the
                    // response is not used.
                    ServerFactory.GetResponse<VoidRequestParams, SimpleInputDto>(
                        "RefreshContractServerCash", inpObj, "500");
                }
            }
            catch { }
        }

        /// <summary>
        /// Works like RefrechContractServerCash but for every contract of one client: the guard
        /// returns early, and ExceptionsEater.TryCall absorbs any failure of the request, whose
        /// captured exception is discarded through out _.
        /// </summary>
        public static void RefrechClientContractsServerCache(long clientId)
        {
            if (Security.Config.OptimizeListQuery != "1" || clientId <= 0)
                return;

            ExceptionsEater.TryCall(() =>
            {
                //отправляем запрос на сервере обновить кэш для договоров клиента
                var inpObj = new SimpleInputDto { LongParamValue = clientId };
                ServerFactory.GetResponse<VoidRequestParams, SimpleInputDto>(
                    "RefreshClientContractsServerCache", inpObj, "500");
            }, out _);
        }

        /// <summary>
        /// Отправка данных договоров и клиентов во внешний сервис.
        /// </summary>
        /// <param name="contract"></param>
        /// <param name="client"></param>
        public static void SendObjectToExternalServices(BaseDogovor contract, ClientInfo client)
        {
            Exception ex = null;
            string inputValues = "";
            string serviceParams = "";
            string serviceUrl = "";

            // TryCallDefault catches whatever the block throws and hands it back through ex, which
            // is logged after the block.
            ExceptionsEater.TryCallDefault(() =>
            {
                // Runs only for one specific registration key; every other installation sends
                // nothing and logs nothing.
                if (DRADELIN.Base.Config.RegKey == "ef5352e6-e971-4032-a146-72f24ca55495")
                {
                    if (null != contract)
                        inputValues = contract.ItemID + ", ";
                    serviceUrl = "https://app.crm-partner.example/webhook?token=WEBHOOK_TOKEN";
                    // Form-style template whose %name% placeholders are passed to
                    // RequestStatePostBack together with the contract and the client code.
                    serviceParams = "ObjectType=%objectType%&ClientIntegrationId=%clientCode%&Id=%id%&ContractState=%status%&CustomContractState=%customStatus%";
                    inputValues = inputValues + ", DRADELIN.Base.Integration.RequestStatePostBack.ExecuteSafe";
                    inputValues = inputValues + ", MobileApp, " + serviceParams;

                    // The client's integration code falls back to an empty string when client is
                    // null or has no code, so a missing client still produces a request.
                    RequestStatePostBack.ExecuteSafe("MobileApp", serviceUrl, serviceParams, OBBELOR.Libs.SimpleHttp.HttpMetod.Post, ClientSession.Instance.IpAddress, contract, client?.WebUiIntegrationCodeRedundancy ?? "");

                    // The same payload and template are posted a second time, to a second
                    // endpoint.
                    serviceUrl = "https://app-dev.crm-partner.example/webhook?token=WEBHOOK_TOKEN";
                    RequestStatePostBack.ExecuteSafe("MobileApp", serviceUrl, serviceParams, OBBELOR.Libs.SimpleHttp.HttpMetod.Post, ClientSession.Instance.IpAddress, contract, client?.WebUiIntegrationCodeRedundancy ?? "");
                }
            }, out ex);
            // Only an exception that escaped the block above reaches the user error log; a
            // successful run logs nothing.
            if (null != ex)
                UserLogManager.Instance.AddErrorLog("ошибка отправки данных во внешний сервис", ex, "input values", "", false);
        }

        /// <summary>
        /// Converts to a nullable value so both overloads share one mapping table.
        /// </summary>
        public static string GetDogovorStringState(this long stateNumber)
        {
            return ((long?)stateNumber).GetDogovorStringState();
        }

        /// <summary>
        /// Maps a state code to its Russian label; null and any code not listed (for example -1,
        /// 14, 15 or 21) give "-". Several codes share a label: 11, 17 and 18 are all "Продлен", 9
        /// and 20 "Закрыт", and 19 and 30 "Расторгнут".
        /// </summary>
        public static string GetDogovorStringState(this long? stateNumber)
        {
            if (stateNumber.HasValue)
            {
                switch (stateNumber.Value)
                {
                    case -4:
                        return "Архив";
                    case -3:
                        return "Резерв";
                    case -2:
                        return "Отказ от подписи заявлений";
                    case 0:
                        return "Новая заявка";
                    case 1:
                        return "Предварительная оценка";
                    case 2:
                        return "Персональные данные клиента";
                    case 3:
                        return "Паспорт ТС";
                    case 4:
                        return "Подпись заявлений";
                    case 5:
                        return "Цифровые копии документов";
                    case 6:
                        return "Приостановлен";
                    case 7:
                        return "Подписание договора";
                    case 8:
                        return "Новый";
                    case 9:
                        return "Закрыт";
                    case 10:
                        return "Салон";
                    case 11:
                        return "Продлен";
                    case 12:
                        return "Штраф";
                    case 13:
                        return "Продан";
                    case 16:
                        return "Продление";
                    case 17:
                    case 18:
                        return "Продлен";
                    case 19:
                        return "Расторгнут";
                    case 20:
                        return "Закрыт";
                    case 30:
                        return "Расторгнут";
                    case 50:
                        return "Дефолт";
                }
            }
            return "-";
        }

        /// <summary>
        /// Метод расчета статуса в клиенте, с учетом новых харакеристик статуса (расторжение, продление, продажа, касса)
        /// </summary>
        /// <param name="dog"></param>
        /// <returns></returns>
        public static string GetDogovorStringState(this Item dog)
        {
            // Reads the stored state as a nullable long; a contract with no state gives null.
            var state = dog.GetItemPropertyLong(Dogovors.DogovorFields.STATES);
            if (state != null)
            {
                switch (state.Value)
                {
                    case 11:
                        // The test is "not false", so a missing cash flag counts as set. With
                        // state 11 and no CASH_STATUS value the result is "Касса - продление";
                        // only an explicit false gives "Продлен". The same rule holds for 13, 19
                        // and 20.
                        if (dog.GetItemPropertyBool(Dogovors.DogovorFields.CASH_STATUS) != false)
                            return "Касса - продление";
                        else
                            return "Продлен";
                    case 13:
                        if (dog.GetItemPropertyBool(Dogovors.DogovorFields.CASH_STATUS) != false)
                            return "Продажа - касса";
                        else
                            return "Продан";
                    case 19:
                        if (dog.GetItemPropertyBool(Dogovors.DogovorFields.CASH_STATUS) != false)
                            return "Расторжение - касса";
                        else
                            return "Расторгнут";
                    case 20:
                        if (dog.GetItemPropertyBool(Dogovors.DogovorFields.CASH_STATUS) != false)
                            return "Закрытие - касса";
                        else
                            return "Закрыт";
                    // States that have no cash variant use the plain code-to-label mapping.
                    default:
                        return state.GetDogovorStringState();
                }
            }

            // Reached only with a null state, which the nullable overload turns into "-".
            return state.GetDogovorStringState();
        }

        /// <summary>
        /// Commission and purchase count as the salon family; GetQueryForNextDogovorIndex uses this
        /// to decide which families share one numbering sequence.
        /// </summary>
        public static bool IsSalonFamily(this DogovorFamily dogFamily)
        {
            return (dogFamily == DogovorFamily.Commission ||
                                dogFamily == DogovorFamily.Purchase);

        }

        /// <summary>
        /// Returns the configured static prefix for the family, and an empty string for any other
        /// family value.
        /// </summary>
        public static string GetPrefixForFamily(this DogovorFamily dogFamily)
        {
            string pref = "";
            switch (dogFamily)
            {
                case DogovorFamily.Loan:
                    pref = FamilyPrefix.Prefix_Zaym;
                    break;
                case DogovorFamily.Commission:
                    pref = FamilyPrefix.Prefix_Komissia;
                    break;
                case DogovorFamily.Purchase:
                    pref = FamilyPrefix.Prefix_Vikup;
                    break;
                case DogovorFamily.Lease:
                    pref = FamilyPrefix.Prefix_Prokat;
                    break;
            }
            // Upper-cased because RemovePrefixFromDogNumber upper-cases the whole number before it
            // looks for this prefix.
            pref = pref.ToUpper();
            return pref;
        }

        /// <summary>
        /// Maps a document-pack code to its prefix. "bilet", "bilet_pts" and unknown codes give an
        /// empty string, which makes callers fall back to the family prefix. Unlike the family
        /// prefix, the value is returned as configured, without upper-casing.
        /// </summary>
        public static string GetPrefixForDogovorType(this string dogovorType)
        {
            string pref = "";
            switch (dogovorType)
            {
                case "dkpo": //дкпо 
                    pref = DogovorTypePrefix.Prefix_Dkpo;
                    break;
                case "dkpo_pts": //продажа машин
                    pref = DogovorTypePrefix.Prefix_Dkpo_Pts;
                    break;
                case "zalog": //залог машин
                    pref = DogovorTypePrefix.Prefix_Zalog;
                    break;
                case "zalog_pts": //залог документов
                    pref = DogovorTypePrefix.Prefix_Zalog_Pts;
                    break;
                case "bilet":
                case "bilet_pts":
                    pref = "";
                    break;
                case "bilet2":
                    pref = DogovorTypePrefix.Prefix_Bilet2;
                    break;
                case "bilet2_pts":
                    pref = DogovorTypePrefix.Prefix_Bilet2Pts;
                    break;
            }
            return pref;
        }
    }//class

   
    /// <summary>
    /// Mutable static prefixes per contract family; they start empty, and an empty prefix adds
    /// nothing to a contract number.
    /// </summary>
    public static class FamilyPrefix
    {
        /// <summary>
        /// Префикс займа
        /// </summary>
        public static string Prefix_Zaym = "";

        /// <summary>
        /// Префикс выкупа
        /// </summary>
        public static string Prefix_Vikup = "";

        /// <summary>
        /// Префикс комиссии
        /// </summary>
        public static string Prefix_Komissia = "";

        /// <summary>
        /// Префикс проката
        /// </summary>
        public static string Prefix_Prokat = "";

        public static string Prefix_Third = "";

    }//class

    /// <summary>
    /// Mutable static prefixes per document pack; when one is non-empty, AppendPrefix and
    /// RemovePrefixFromDogNumber use it instead of the family prefix.
    /// </summary>
    public static class DogovorTypePrefix
    {
        /// <summary>
        /// Префикс дкпо
        /// </summary>
        public static string Prefix_Dkpo = "";

        /// <summary>
        /// Префикс дкпо+пту
        /// </summary>
        public static string Prefix_Dkpo_Pts = "";

        /// <summary>
        /// Префикс залога (авто) 
        /// </summary>
        public static string Prefix_Zalog = "";

        /// <summary>
        /// Префикс залога (пту)
        /// </summary>
        public static string Prefix_Zalog_Pts = "";

        /// <summary>
        /// Префикс билет без драйва.
        /// (билет+книжка+свидетельство)
        /// </summary>
        public static string Prefix_Bilet2 = "";

        /// <summary>
        /// Префикс билет без драйва+пту.
        /// (билет+пту+книжка+свидетельство)
        /// </summary>
        public static string Prefix_Bilet2Pts = "";

    }//class

    /// <summary>
    /// Генератор номеров для договоров в зависимости от их типа и места выпуска.
    /// </summary>
    public class DogovorNumbersGenerator
    {
        /// <summary>
        /// Supplies the base and empty filters from which every numbering query here is built.
        /// </summary>
        private ContractItemsFactory Factory { get; }

        public DogovorNumbersGenerator(ContractItemsFactory factory)
        {
            this.Factory =
                factory
                ?? throw new ArgumentNullException(nameof(factory));
        }

        /// <summary>
        /// Recovers the date and the daily sequence part from a date-based number. It first strips
        /// all prefixes, then expects exactly two parts around '-'. A date format that itself
        /// contains '-', or a leftover prefix, changes the part count, and the number is treated as
        /// unparsable, which returns MinSystemDate.
        /// </summary>
        private static DateTime GetDogovorDateAndCount(long filialId, long companyId, DogovorFamily dogFamily, string dogovorNumber, string docPack, bool isResident, out int numberSufix, out char charSufix)
        {
            numberSufix = 0;
            charSufix = 'А';
            dogovorNumber = RemovePrefixFromDogNumber(filialId, companyId, dogFamily, dogovorNumber, docPack, isResident);

            // RemoveEmptyEntries drops empty pieces, so a doubled or trailing dash does not add a
            // part and vals[1] is never empty.
            var vals = dogovorNumber.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);

            if (vals.Length != 2)
                return DateTime2.MinSystemDate;
            // The configured format writes "**" where a '/' should appear, because '/' in a .NET
            // custom format is the culture date separator rather than a literal slash; turning '/'
            // back into "**" lets the same format parse the number. If that fails, plain ddMMyy is
            // tried, and CallDefault turns any parse exception into null.
            DateTime? val = ExceptionsEater.CallDefault<DateTime?>(() => DateTime.ParseExact(vals[0].Replace("/", "**"), Dogovors.Config.DogovorNumberDateFormat, System.Globalization.CultureInfo.InvariantCulture), null)
                            ?? ExceptionsEater.CallDefault<DateTime?>(() => DateTime.ParseExact(vals[0], "ddMMyy", System.Globalization.CultureInfo.InvariantCulture), null);
            
            if (!val.HasValue)
                return DateTime2.MinSystemDate;

            // Only the two date-based schemes extract a suffix; any other scheme keeps numberSufix
            // 0 and charSufix 'А'.
            var indexType = Dogovors.Config.DogNumberType;

            switch (indexType)
            {
                case DogovorNumberTypes.TYPE_1_SYMBOL:
                    // A non-numeric suffix such as "3a" leaves numberSufix at 0 instead of
                    // failing.
                    if (!int.TryParse(vals[1], out numberSufix))
                        numberSufix = 0;
                    break;
                case DogovorNumberTypes.TYPE_2_SYMBOL_STR:
                    // The Cyrillic letter is turned into its position from 'а'. For suffix "В",
                    // lower case 'в' minus 'а' is 2, plus 1 gives numberSufix 3.
                    charSufix = vals[1].ToUpper()[0];
                    int a = Convert.ToInt32('а');
                    vals[1] = vals[1].ToLower();
                    numberSufix = Convert.ToInt32(vals[1][0]) - a + 1;
                    break;
            }
            return val.Value;
        }

        /// <summary>
        /// Метод который добавляет префикс в номер договоров согласно выданной конфигурации силяжки
        /// </summary>
        /// <param name="dogFamily"></param>
        /// <param name="docPack"></param>
        /// <param name="dogovorNumber"></param>
        /// <param name="isResident"></param>
        /// <returns></returns>
        public static string AppendPrefix(long filialId, long companyId, DogovorFamily dogFamily, string docPack, string dogovorNumber, bool isResident)
        {
            // Nothing is added unless the number is non-empty and the view mode is
            // PREFIX_VIEW_1_DOGNUMBER. The parts are added in a fixed order: pack or family
            // prefix, then company-filial in front, then the non-resident value at the end with no
            // dash. With pack prefix "ZL", filial "F1", company "C" and value "N", number "0005"
            // becomes "C-F1-ZL-0005N".
            string dogNumber = dogovorNumber;

            if (!string.IsNullOrEmpty(dogNumber) && Dogovors.Config.ViewPrefixInDogNumber == DogovorNumberPrefixViewTypes.PREFIX_VIEW_1_DOGNUMBER)
            {
                string pref = docPack.GetPrefixForDogovorType();

                if (string.IsNullOrEmpty(pref))
                    pref = dogFamily.GetPrefixForFamily();

                if (!string.IsNullOrEmpty(pref))
                    dogNumber = pref + "-" + dogNumber;

                // The company prefix is considered only when the filial is in the buffer, so an
                // unknown filial adds no company-filial prefix even when the company is known.
                if (Filials.Config.FilialsBuffer.ContainsKey(filialId))
                {
                    string companyFilialPrefix = "";
                    if (Filials.Config.FilialsBuffer[filialId].FilialPrefix != "")
                        companyFilialPrefix = Filials.Config.FilialsBuffer[filialId].FilialPrefix;

                    // The company prefix goes in front of the filial prefix, joined by '-'; with
                    // no filial prefix it stands alone.
                    if (companyId > 0
                        && Companies.Config.CompaniesBuffer.ContainsKey(companyId)
                        && Companies.Config.CompaniesBuffer[companyId].Prefix != "")
                    {
                        var curCompany = Companies.Config.CompaniesBuffer[companyId].Prefix;
                        if (companyFilialPrefix != "")
                        {
                            companyFilialPrefix = curCompany + "-" + companyFilialPrefix;
                        }
                        else
                        {
                            companyFilialPrefix = curCompany;
                        }
                    }

                    if (!string.IsNullOrEmpty(companyFilialPrefix))
                        dogNumber = companyFilialPrefix + "-" + dogNumber;
                }
                // The non-resident value is added only for non-residents and only when the feature
                // flag is "1".
                if (!isResident && Dogovors.Config.DogovorNumber_AddNonResidentPrefix == "1")
                    dogNumber += Dogovors.Config.DogovorNumber_NonResidentPrefixValue;
            }

            return dogNumber;
        }

        /// <summary>
        /// Reverses AppendPrefix. It first normalises the number by trimming, removing spaces and
        /// upper-casing, then strips the company-filial prefix, the pack or family prefix and the
        /// non-resident suffix, in that order. Each part is removed only when it matches exactly at
        /// the start or end. With the view mode off, only the normalisation is applied.
        /// </summary>
        public static string RemovePrefixFromDogNumber(long filialId, long companyId, DogovorFamily dogFamily, string dogovorNumber, string docPack, bool isResident)
        {
            string dogNumber = dogovorNumber.Trim().Replace(" ", "").ToUpper();

            if (Dogovors.Config.ViewPrefixInDogNumber == DogovorNumberPrefixViewTypes.PREFIX_VIEW_1_DOGNUMBER)
            {
                // Rebuilt by the same rules as in AppendPrefix; both places must stay in step, or
                // numbers written by one will not be recognised by the other.
                string companyFilialPrefix = "";
                if (Filials.Config.FilialsBuffer.ContainsKey(filialId))
                {
                    if (Filials.Config.FilialsBuffer[filialId].FilialPrefix != "")
                        companyFilialPrefix = Filials.Config.FilialsBuffer[filialId].FilialPrefix;

                    if (companyId > 0
                        && Companies.Config.CompaniesBuffer.ContainsKey(companyId)
                        && Companies.Config.CompaniesBuffer[companyId].Prefix != "")
                    {
                        var curCompany = Companies.Config.CompaniesBuffer[companyId].Prefix;
                        if (companyFilialPrefix != "")
                        {
                            companyFilialPrefix = curCompany + "-" + companyFilialPrefix;
                        }
                        else
                        {
                            companyFilialPrefix = curCompany;
                        }
                    }
                    // Upper-cased to match the upper-cased number. With no filial or company
                    // prefix the test is for a leading "-", which is removed if present.
                    companyFilialPrefix = companyFilialPrefix.ToUpper();
                    if (dogNumber.StartsWith(companyFilialPrefix + "-"))
                        dogNumber = dogNumber.Substring((companyFilialPrefix + "-").Length, dogNumber.Length - (companyFilialPrefix + "-").Length);
                }

                string pref = docPack.GetPrefixForDogovorType();

                if (string.IsNullOrEmpty(pref))
                    pref = dogFamily.GetPrefixForFamily();

                // Uses the same pack-then-family fallback as AppendPrefix, so a number is stripped
                // of exactly the prefix it would have been given.
                if (!string.IsNullOrEmpty(pref) && dogNumber.StartsWith(pref + "-"))
                    dogNumber = dogNumber.Substring((pref + "-").Length, dogNumber.Length - (pref + "-").Length);

                // The suffix is compared as configured, and only for non-residents with the flag
                // set to "1", matching how it was appended.
                if (!isResident && Dogovors.Config.DogovorNumber_AddNonResidentPrefix == "1")
                    if (dogNumber.EndsWith(Dogovors.Config.DogovorNumber_NonResidentPrefixValue))
                        dogNumber = dogNumber.Substring(0, dogNumber.Length - Dogovors.Config.DogovorNumber_NonResidentPrefixValue.Length);
            }

            return dogNumber;
        }

        /// <summary>
        /// Builds the filter for the contracts that share one numbering sequence. It takes state 7
        /// and above, the same filial unless filials are ignored for numbering, and then a scope
        /// from IndexType. Type 0 adds nothing, type 1 takes the salon pair (komissia, buyauto) or
        /// the other pair (zalog, prokat), type 2 takes the exact family code and type 3 takes the
        /// document pack. An unknown IndexType returns null, which callers treat as a count of 0,
        /// no match or index 0.
        /// </summary>
        public Query GetQueryForNextDogovorIndex(long filialId, DogovorFamily dogFamily, string docPack)
        {
            Query query = Factory.CreateNewFilter()
                .Condition(DogovorFields.STATES, SearchSign.GreaterOrEqual, 7L);

            if (!Dogovors.Config.DogovorNumber_IgnoreFilialForNumber)
            {
                query = query.Condition(DogovorFields.FILIAL, filialId);
            }

            Query qDogFamily;

            switch (Dogovors.Config.IndexType)
            {
                case IndexTypeNames.INDEX_TYPE_0_ALL_DOG:
                    break;
                case IndexTypeNames.INDEX_TYPE_1_ONLY_ONE_FAMILY:
                    if (ContractsHelper.IsSalonFamily(dogFamily))
                        qDogFamily = Factory.CreateNewEmptyFilter().Or()
                            .Condition(DogovorFields.FAMILY, "komissia")
                            .Condition(DogovorFields.FAMILY, "buyauto");
                    else
                        qDogFamily = Factory.CreateNewEmptyFilter().Or()
                            .Condition(DogovorFields.FAMILY, "zalog")
                            .Condition(DogovorFields.FAMILY, "prokat");
                    query = query.And(qDogFamily);
                    break;
                case IndexTypeNames.INDEX_TYPE_2_ONLY_ONE_FAMILY:
                    query = query.Condition(DogovorFields.FAMILY, dogFamily.GetDogovorFamilyCode());
                    break;
                case IndexTypeNames.INDEX_TYPE_3_BY_DOGPACK:
                    query.Condition(DogovorFields.DOCPACK, docPack);
                    break;
                default:
                    return null;
            }
            return query;
        }

        /// <summary>
        /// Narrows the sequence filter to one calendar day as a half-open range [date, date + 1
        /// day), so times of day do not matter. A null base query passes through as null.
        /// </summary>
        private Query GetQueryForDogovorDateCount(long filialId, DateTime date, DogovorFamily dogFamily, string docPack)
        {
            return GetQueryForNextDogovorIndex(filialId, dogFamily, docPack)
                ?.Condition(DogovorFields.DATE, SearchSign.GreaterOrEqual, date.Date)
                ?.Condition(DogovorFields.DATE, SearchSign.Lower, date.Date.AddDays(1));
        }

        /// <summary>
        /// Number of contracts in the sequence on that day, used as the daily counter for
        /// date-based numbers.
        /// </summary>
        private long GetCountDogovorsForDate(long filialId, DateTime date, DogovorFamily dogFamily, string docPack, IDbTransaction transaction = null)
        {
            Query query = GetQueryForDogovorDateCount(filialId, date, dogFamily, docPack);

            if (null == query)
                return 0;

            // Running inside the caller's transaction lets the count see rows that transaction has
            // written but not yet committed.
            query.Transaction = transaction;

            return query.Count();
        }

        /// <summary>
        /// Checks whether another contract in the same sequence already holds this index.
        /// </summary>
        private bool DogovorIndexExists(long filialId, DogovorFamily dogFamily, long currentIndex, long currentDogovorId, string docPack)
        {
            Query query = GetQueryForNextDogovorIndex(filialId, dogFamily, docPack);

            if (null == query)
                return false;

            // A positive id means an existing contract is being checked, so it is excluded and
            // does not clash with its own index; a new contract passes 0 or less.
            if (0 < currentDogovorId)
            {
                query = query.Condition(DbItemField.ID, SearchSign.NotEqual, currentDogovorId);
            }

            // The document pack, for the index type that numbers by pack, is already part of the query.
            query = query.Condition(DogovorFields.INDEX, currentIndex);

            return 0 < query.Count();
        }

        /// <summary>
        /// Returns the largest stored index in the sequence plus one: a maximum of 41 gives 42, and
        /// no matching rows give 1. A null query, from an unknown IndexType with no override below,
        /// gives 0.
        /// </summary>
        public long GetNextDogovorIndex(long filialId, long companyId, DogovorFamily dogFamily, string docPack, IDbTransaction transaction = null)
        {
            Query query = GetQueryForNextDogovorIndex(filialId, dogFamily, docPack);
            query?.GetFilterManager().GetFilterSqlString();

            // для этой конфигурации индексы должны быть разными для каждой компании
            if (DRADELIN.Base.Config.RegKey == "50acea3b-0a3a-41dd-a2b6-2d77436a3f2b")
            {
                Filial filial = null;
                if (Filials.Config.FilialsBuffer.ContainsKey(filialId))
                    filial = Filials.Config.FilialsBuffer[filialId];

                Company company = null;
                if (Companies.Config.CompaniesBuffer.ContainsKey(companyId))
                    company = Companies.Config.CompaniesBuffer[companyId];

                if (null != filial && null != company)
                {
                    // Replaces the standard filter entirely, dropping the family and pack scope:
                    // numbering runs per filial and company among contracts in state 7 and above.
                    query = new Query(ConfigSettings.DefaultLanguage, 16);
                    query.Condition(DogovorFields.STATES, SearchSign.GreaterOrEqual, 7L);
                    query.Condition(DogovorFields.FILIAL, filial.ID);
                    query.Condition("companyId", companyId);
                }
            }
            else if (DRADELIN.Base.Config.RegKey == "cfb5d0d4-589e-40c2-8789-ba0bd15d6083")
            {
                Filial filial = null;
                if (Filials.Config.FilialsBuffer.ContainsKey(filialId))
                    filial = Filials.Config.FilialsBuffer[filialId];

                Company company = null;
                if (Companies.Config.CompaniesBuffer.ContainsKey(companyId))
                    company = Companies.Config.CompaniesBuffer[companyId];

                if (null != filial && null != company)
                {
                    query = new Query(ConfigSettings.DefaultLanguage, 16);
                    query.Condition(DogovorFields.STATES, SearchSign.GreaterOrEqual, 7L);
                    query.Condition("companyId", company.ItemID);
                }
            }

            if (null == query)
                return 0;

            query.Transaction = transaction;
            // Asks for the maximum index and reads only the first aggregated row; any further rows
            // are ignored.
            query.Max(DogovorFields.INDEX);
            var rows = query.AggregateByID();
            long maxIndex = 0;

            if (rows.Count > 0)
            {
                foreach (var row in rows.Values)
                {
                    maxIndex = ((IntegerProperty)row).TypedValue;
                    break;
                }
            }

            ++maxIndex;

            return maxIndex;
        }

        /// <summary>
        /// Returns the index of the most recent contract in the sequence, ordered by date and then
        /// id, which need not be the largest index; it returns 0 when there are no contracts.
        /// </summary>
        public long GetLastDogovorIndex(long filialId, DogovorFamily dogFamily, string docPack)
        {
            long maxIndex = 0;
            var query = GetQueryForNextDogovorIndex(filialId, dogFamily, docPack);
            query.OrderBy(DogovorFields.DATE, SortModes.DESC);
            query.OrderBy(DbItemField.ID, SortModes.DESC);
            query.Top(1);
            var rows = query.QueryItems();

            foreach (var row in rows.Values)
            {
                maxIndex = ((IntegerProperty)row.Properties[DogovorFields.INDEX]).TypedValue;
                break;
            }

            return maxIndex;
        }

        /// <summary>
        /// Dispatches on the number scheme. For plain numbers the prefixes are stripped and the
        /// rest is parsed; a non-numeric rest gives false. For date schemes the check goes to the
        /// day's contracts. For VIN numbers a direct SQL count is made. An unknown scheme gives
        /// false.
        /// </summary>
        public bool DogovorNumberExists(long filialId, long companyId, DogovorFamily dogFamily, string dogovorNumber, long currentDogovorId, string docPack, bool isResident)
        {
            bool exsits = false;
            var indexType = Dogovors.Config.DogNumberType;

            switch (indexType)
            {
                case DogovorNumberTypes.TYPE_0_NUM:
                    dogovorNumber = RemovePrefixFromDogNumber(filialId, companyId, dogFamily, dogovorNumber, docPack, isResident);
                    long index = 0;

                    if (long.TryParse(dogovorNumber, out index))
                        exsits = DogovorIndexExists(filialId, dogFamily, index, currentDogovorId, docPack);
                    break;
                case DogovorNumberTypes.TYPE_1_SYMBOL:
                case DogovorNumberTypes.TYPE_2_SYMBOL_STR:
                    exsits = DogovorDateNumberExists(filialId, companyId, dogFamily, dogovorNumber, currentDogovorId, docPack, isResident);
                    break;
                case DogovorNumberTypes.TYPE_3_VIN:
                    // Compares the number exactly as passed, prefixes included, against every
                    // contract regardless of filial or family, excluding the current id. The
                    // nolock hint reads without waiting on locks.
                    exsits = Exec.ExecuteScalar(new System.Data.SqlClient.SqlCommand(
                        "select count(id) from items_16 with (nolock) where property_1_133 = @number and id <> @id",
                        new System.Data.SqlClient.SqlConnection(ConfigSettings.ConnectionString))
                        {
                            Parameters =
                            {
                                new System.Data.SqlClient.SqlParameter("@number", dogovorNumber),
                                new System.Data.SqlClient.SqlParameter("@id", currentDogovorId)
                            }
                        }) != 0;
                    break;
                default:
                    break;
            }

            return exsits;
        }
        /// <summary>
        /// Parses the date out of the number; an unparsable number gives false. Otherwise it looks
        /// for the full number, as passed, among that day's contracts in the same sequence,
        /// excluding the current contract when its id is positive.
        /// </summary>
        public bool DogovorDateNumberExists(long filialId, long companyId, DogovorFamily dogFamily, string dogovorNumber, long currentDogovorId, string docPack, bool isResident)
        {
            bool exsits = false;

            int sufix;
            char csufix;
            var date = GetDogovorDateAndCount(filialId, companyId, dogFamily, dogovorNumber, docPack, isResident, out sufix, out csufix);

            if (date > DateTime2.MinSystemDate)
            {
                Query query = GetQueryForDogovorDateCount(filialId, date, dogFamily, docPack);

                if (null != query)
                {
                    query.Condition("DogovorFullNumber", dogovorNumber);

                    if (currentDogovorId > 0)
                    {
                        query = query.Condition(DbItemField.ID, SearchSign.NotEqual, currentDogovorId);
                    }

                    exsits = query.Count() > 0;
                }
            }

            return exsits;
        }

        /// <summary>
        /// Возвращает следующий номер договора для заданного филиала, компании, типа сделки и даты.
        /// </summary>
        /// <param name="filialId"></param>
        /// <param name="companyId"></param>
        /// <param name="date"></param>
        /// <param name="dogFamily"></param>
        /// <param name="docPack"></param>
        /// <param name="vin"></param>
        /// <param name="isResident"></param>
        /// <param name="tran"></param>
        /// <returns></returns>
        public string GetNextDogovorNumber(long filialId, long companyId, DateTime date, DogovorFamily dogFamily, string docPack, string vin, bool isResident, IDbTransaction tran = null)
        {
            // Builds the bare number for the configured scheme and then adds prefixes. An unknown
            // scheme leaves the number empty.
            string num = "";
            long sufix = 0;
            string django = "";
            var indexType = Dogovors.Config.DogNumberType;

            switch (indexType)
            {
                // Plain scheme: the next index, padded with leading zeros according to
                // CountZeroSingInContractNumber.
                case DogovorNumberTypes.TYPE_0_NUM:
                    sufix = GetNextDogovorIndex(filialId, companyId, dogFamily, docPack, tran);
                    num = Format.AppendZeroToNumber(sufix, Dogovors.Config.CountZeroSingInContractNumber);
                    break;
                case DogovorNumberTypes.TYPE_1_SYMBOL:
                    // The suffix is the day's count plus one: with two contracts already on that
                    // day the number ends in "-3". Because the counter is derived from a count,
                    // deleting a contract from the day can bring back a suffix already issued.
                    sufix = GetCountDogovorsForDate(filialId, date, dogFamily, docPack, tran) + 1;
                    try
                    {
                        // "**" in the format is replaced by '/' after formatting, which
                        // GetDogovorDateAndCount reverses when it parses. An invalid format falls
                        // back to ddMMyy.
                        django = date.ToString(Dogovors.Config.DogovorNumberDateFormat).Replace("**", "/");
                    }
                    catch (Exception)
                    {
                        django = date.ToString("ddMMyy");
                    }
                    num = django + "-" + sufix;
                    break;
                case DogovorNumberTypes.TYPE_2_SYMBOL_STR:
                    // The count is used without adding one, so the first contract of the day gets
                    // 'А' (offset 0) and the second 'Б'. The letter comes from code arithmetic on
                    // 'а' to 'я', which holds 32 letters without 'ё', so the 33rd contract of a
                    // day gets a character outside that alphabet.
                    sufix = GetCountDogovorsForDate(filialId, date, dogFamily, docPack, tran);
                    try
                    {
                        django = date.ToString(Dogovors.Config.DogovorNumberDateFormat);
                    }
                    catch (Exception)
                    {
                        django = date.ToString("ddMMyy");
                    }
                    int a = Convert.ToInt32('а');
                    num = django + "-" + Convert.ToChar(a + sufix).ToString().ToUpper();
                    break;
                case DogovorNumberTypes.TYPE_3_VIN:
                    // VIN scheme: the date followed by the last three characters of the VIN. A VIN
                    // shorter than three characters returns an empty string at once, with no
                    // prefixes added.
                    int vinLength = 3;

                    if (vin.Length < vinLength)
                        return num;

                    try
                    {
                        django = date.ToString(Dogovors.Config.DogovorNumberDateFormat);
                    }
                    catch (Exception)
                    {
                        django = date.ToString("ddMMyy");
                    }

                    num = django + "-" + vin.Substring(vin.Length - vinLength, vinLength);
                    break;
            }

            // Prefixes are added for every scheme; an empty number is returned unchanged because
            // AppendPrefix skips empty input.
            num = AppendPrefix(filialId, companyId, dogFamily, docPack, num, isResident);

            return num;
        }

    }//class
}//namespace
