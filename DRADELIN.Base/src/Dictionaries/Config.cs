/*
 * Keeps an in-memory registry of user dictionaries, each stored as a child group under one root
 * group, and seeds the system dictionaries and their starting values. Init must run first: it
 * finds or creates the root group, loads every active child group with its items into Dicts, and
 * then creates any missing system dictionary through AddDictIfNotExist. Later calls to AddDict,
 * DelDict and the lookup methods read and change the same static Dicts map, and each database
 * write happens inside TransactionHelper.InTransaction with the caller's transaction. Task
 * dictionaries are also kept in a separate map keyed by object type, and interval dictionaries can
 * have a bound validator registered by code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json.Linq;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Dictionaries
{
    public class Config
    {
        #region Const

        /// <summary>
        /// Init looks the root group up by this alias and gives it this alias when creating it;
        /// AddDict puts every dictionary group under that root.
        /// </summary>
        public const string BaseGroupAlias = "user_dicts";
        /// <summary>
        /// Each code is the key used in Dicts and is written into the group's GroupStaticURL
        /// property by AddDict. Lookups go by this exact string, so changing a value after data
        /// exists makes Init create a second, empty dictionary under the new code.
        /// </summary>
        public const string ClientСitizenshipDictCode = "user_dicts_client_citizenship";
        public const string ClientCategoriesDictCode = "user_dicts_client_categories";

        public const string ClientTypeDictCode = "user_dicts_client_types";

        public const string ClientInOfficeVariantsDictCode = "user_dicts_clientInOficeVariants";
        public const string ClientRefusalDictCode = "user_dicts_client_refusal";
        /// <summary>
        /// The "_alter" codes are separate dictionaries from their base codes; Init creates them
        /// but seeds values into none of them.
        /// </summary>
        public const string AlterClientRefusalDictCode = "user_dicts_client_refusal_alter";
        public const string ProcessingCancelReasons = "user_dicts_processing_cancel_reasons";
        public const string AlterProcessingCancelReasons = "user_dicts_processing_cancel_reasons_alter";

        public const string CompanyRefusalDictCode = "user_dicts_company_refusal";
        public const string AlterCompanyRefusalDictCode = "user_dicts_company_refusal_alter";
        public const string RequestClientLossDictCode = "user_dicts_client_fail";
        public const string AlterRequestClientLossDictCode = "user_dicts_client_fail_alter";
        public const string RequestProcessDetalizationDictCode = "user_dicts_request_process";
        public const string AlterRequestProcessDetalizationDictCode = "user_dicts_request_process_alter";
        public const string CompanyIndustryDictCode = "user_dicts_company_industry";
        public const string MessageDeliveryTypeDictCode = "user_dicts_message_dlivery_type";
        public const string CompanyLegalTypesDictCode = "user_dicts_company_legal_type";

        public const string CeoPositionsDictCode = "user_dicts_ceo_position";

        public const string ClientRelationTypesDictCode = "user_dicts_clientRelationTypes";

        public const string ClientProfitabilityDictCode = "user_dicts_client_profitability";

        public const string RequestProcessComleteDictCode = "user_dicts_request_process_complete";
        public const string AlterRequestProcessComleteDictCode = "user_dicts_request_process_complete_alter";

        /// <summary>
        /// These task codes are private because only InitTaskDictionaries uses them, to map object
        /// types to dictionaries.
        /// </summary>
        private const string TaskConctractWithoutObject = "user_dicts_tasks_without_object";
        private const string TaskConctractDictCode = "user_dicts_tasks_on_the_contract";
        private const string TaskRequestDictCode = "user_dicts_tasks_on_the_request";
        private const string TaskCallDictCode = "user_dicts_tasks_on_the_call";
        private const string TaskClientDictCode = "user_dicts_tasks_on_the_client";
        private const string TaskOperationDictCode = "user_dicts_tasks_on_the_operation";
        private const string TaskPaymentDictCode = "user_dicts_tasks_on_the_payment";
        private const string TaskVehicleFinesDictCode = "user_dicts_tasks_on_the_vehicle_fines";
        #endregion

        /// <summary>
        /// Shared cache of all loaded dictionaries, keyed by code; Init replaces it with a new map,
        /// and AddDict and DelDict keep it in step with the database.
        /// </summary>
        public static Dictionary<string, DictInfo> Dicts = new Dictionary<string, DictInfo>();

        /// <summary>
        /// Validators keyed by dictionary code, called with the dictionary code and the left and
        /// right bound strings and returning a message; in this file only the client profitability
        /// dictionary registers one.
        /// </summary>
        public static Dictionary<string, Func<string, string, string, string>> ValidateFunctions =
            new Dictionary<string, Func<string, string, string, string>>();

        /// <summary>
        /// The root group that holds all dictionary groups; it stays null until Init finds or
        /// creates it, and AddDict reads its ID, so AddDict can't run before Init.
        /// </summary>
        public static Group BaseGroup = null;

        #region Клиенты

        /// <summary>
        /// These strings are also the value codes seeded into the client type dictionary by
        /// InitClientTypeDictionary.
        /// </summary>
        public const string ClientGroupClient = "client";
        public const string ClientGroupContractor = "contractor";
        public const string ClientGroupPartner = "partner";
        public const string ClientGroupInvestor = "investor";
        public const  string ClientGroupUser = "user";
        public const string ClientGroupAgent = "agent";
        public const string ClientGroupSupplier = "supplier";
        #endregion
        #region Задачи

        /// <summary>
        /// Maps each object type to the dictionary of task kinds for it; Init does not clear this
        /// map, unlike Dicts.
        /// </summary>
        private static readonly Dictionary<BaseObjectTypes, DictInfo> TaskDictionaries =
         new Dictionary<BaseObjectTypes, DictInfo>();

        /// <summary>
        /// Creates or loads the eight built-in task dictionaries and records each one against its
        /// object type.
        /// </summary>
        private static void InitTaskDictionaries(IDbTransaction tran)
        {
            // The map is filled only while it is empty, so once a process has filled it, a later
            // Init call leaves the old entries in place.
            if (TaskDictionaries.Count == 0)
            {
                // BaseObjectTypes.None maps to the dictionary for tasks that have no linked
                // object.
                var d = AddDictIfNotExist("Задачи без привязанного объекта", TaskConctractWithoutObject, false, false, tran);
                TaskDictionaries[BaseObjectTypes.None] = d;

                d = AddDictIfNotExist("Задачи по договорам", TaskConctractDictCode, false, false, tran);
                TaskDictionaries[BaseObjectTypes.Contract] = d;
                d = AddDictIfNotExist("Задачи по заявкам", TaskRequestDictCode, false, false, tran);
                TaskDictionaries[BaseObjectTypes.Request] = d;
                d = AddDictIfNotExist("Задачи по звонкам", TaskCallDictCode, false, false, tran);
                TaskDictionaries[BaseObjectTypes.Call] = d;
                d = AddDictIfNotExist("Задачи по платежам", TaskPaymentDictCode, false, false, tran);
                TaskDictionaries[BaseObjectTypes.Payment] = d;
                d = AddDictIfNotExist("Задачи по операциям", TaskOperationDictCode, false, false, tran);
                TaskDictionaries[BaseObjectTypes.Operation] = d;
                d = AddDictIfNotExist("Задачи по клиентам", TaskClientDictCode, false, false, tran);
                TaskDictionaries[BaseObjectTypes.Client] = d;
                d = AddDictIfNotExist("Задачи по штрафам", TaskVehicleFinesDictCode, false, false, tran);
                TaskDictionaries[BaseObjectTypes.VehicleFine] = d;
            }
        }

        /// <summary>
        /// Each entry's Item1 is passed as the title and Item2 as the code, the same positions the
        /// built-in calls use.
        /// </summary>
        public static void AddSpecificTaskDictionaries(Dictionary<BaseObjectTypes, Tuple<string, string>> dictsInfo)
        {
            foreach (var i in dictsInfo)
            {
                // No transaction is passed, so AddDict falls back to its default transaction
                // argument.
                var d = AddDictIfNotExist(i.Value.Item1, i.Value.Item2, false, false);
                // Plain indexer assignment, so a type already in the map, built-in or not, is
                // pointed at the new dictionary.
                TaskDictionaries[i.Key] = d;
            }
        }

        /// <summary>
        /// Items 1 to 5 of each tuple go to AddValueIfNotExists in the same positions the Init
        /// methods use: the two strings, the order number, the fourth string and the final flag.
        /// </summary>
        public static void AddSpecificValuesToDict(string dictKey, IEnumerable<Tuple<string, string, long, string, bool>> values)
        {
            if (Dicts.ContainsKey(dictKey))
            {
                var d = Dicts[dictKey];
                foreach (var i in values)
                {
                    // The transaction argument is null, unlike the seed calls made during Init,
                    // which pass their transaction.
                    d.AddValueIfNotExists(i.Item1, i.Item2, i.Item3, i.Item4, null, i.Item5);
                }
            }
            else
            {
                // This is thrown for any code missing from Dicts, not only for task dictionaries;
                // values processed before a failure can't occur because the check comes first.
                throw new Exception($"Не найден справочник задач с кодом {dictKey}");
            }
        }

        /// <summary>
        /// Returns null for an object type with no registered task dictionary, for example before
        /// Init has run.
        /// </summary>
        public static DictInfo GetTaskDictOnTheObjectCode(BaseObjectTypes objectType)
        {
            if (!TaskDictionaries.ContainsKey(objectType))
            {
                return null;
            }

            return TaskDictionaries[objectType];
        }
        #endregion

        /// <summary>
        /// A null or empty key throws; a code that isn't loaded gives null, so callers must handle
        /// both cases.
        /// </summary>
        public static DictInfo GetDictionary(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }

            if (Dicts.ContainsKey(key))
            {
                return Dicts[key];
            }

            return null;
        }

        /// <summary>
        /// These shortcuts read Dicts each time, so they return null before Init has run or after
        /// DelDict removes the dictionary.
        /// </summary>
        public static DictInfo CompanyLegalTypesDictionary => GetDictionary(CompanyLegalTypesDictCode);

        public static DictInfo CeoPositionsDictionary => GetDictionary(CeoPositionsDictCode);

        public static DictInfo ClientRelationTypesDictionary => GetDictionary(ClientRelationTypesDictCode);

        #region Роли пользователя
        private const string CustomUserRoleDictCode = "user_dicts_custom_user_role";

        /// <summary>
        /// Init does not seed this code, so the property is null unless a group with this code
        /// already exists under the root group or AddDict has created one.
        /// </summary>
        public static DictInfo UserRolesDictionary => GetDictionary(CustomUserRoleDictCode);
        #endregion

        /// <summary>
        /// Looks the code up exactly as given; only when it is absent does AddDict create and cache
        /// a new dictionary, so calling this twice with one code returns the same DictInfo.
        /// </summary>
        public static DictInfo AddDictIfNotExist(string title, string code, bool isSystem, bool isInterval = false, IDbTransaction transaction = null)
        {
            if (!Dicts.ContainsKey(code))
            {
                return AddDict(title, code, isSystem, isInterval,transaction);
            }

            return Dicts[code];
        }

        /// <summary>
        /// Adds or replaces the validator for a code, so the last registration wins; a null
        /// function is stored as given.
        /// </summary>
        public static void RegisterIntervalValidator(string dictCode, Func<string, string, string, string> validateFunction)
        {
            if (!ValidateFunctions.ContainsKey(dictCode))
            {
                ValidateFunctions.Add(dictCode, null);
            }

            ValidateFunctions[dictCode] = validateFunction;
        }

        /// <summary>
        /// Creates the dictionary group in the database and adds it to Dicts. The body runs through
        /// TransactionHelper.InTransaction with the caller's transaction, and each failed database
        /// step throws.
        /// </summary>
        public static DictInfo AddDict(string title, string code, bool isSystem, bool isInterval, IDbTransaction transaction = null)
        {
            return TransactionHelper.InTransaction((t) =>
               {
                   // The trimmed code is used for the duplicate check and for the GroupStaticURL
                   // value, so " abc" and "abc" count as one code here.
                   code = code.Trim();

                   // Throws instead of returning the existing entry, which is why callers that may
                   // repeat use AddDictIfNotExist.
                   if (Dicts.ContainsKey(code))
                   {
                       throw new Exception("справочник с указанным кодом уже существует");
                   }

                   // Uses the same language and second argument as Init's group queries, and sets
                   // ParentId from BaseGroup.ID, so a null BaseGroup makes this line throw
                   // NullReferenceException.
                   Group gr = new Group(BaseInfo.ConfigSettings.DefaultLanguage, 17L)
                              {
                                  Title = title.Trim(),
                                  ParentId = BaseGroup.ID
                              };

                   // A null result from InsertIdentity is treated as a failed insert.
                   if (gr.InsertIdentity(t) == null)
                   {
                       throw new Exception("ошибка добавления справочника " + title);
                   }

                   // The group is reloaded after insert so that AliasProperties is filled before
                   // the code is written into it.
                   gr.Select(LoadingType.None, t);

                   // The code is stored in the GroupStaticURL property, and the new DictInfo's
                   // Code is used as the Dicts key below.
                   gr.AliasProperties["GroupStaticURL"]
                       .ObjectValue = code;

                   // Interval dictionaries are marked only through the "interval" value in
                   // GroupStaticListURL; plain ones leave it unset.
                   if (isInterval)
                   {
                       gr.AliasProperties["GroupStaticListURL"]
                           .ObjectValue = "interval";
                   }
                   gr.IsSystem = isSystem;

                   // Alias properties and the system flag reach the database only through this
                   // update, so they are lost if it fails.
                   if (!gr.Update(transaction: t))
                   {
                       throw new Exception("ошибка обновления справочника " + title);
                   }

                   var dict = new DictInfo(gr, t);
                   // The cache changes only after the insert and update succeed, using the code
                   // read back through DictInfo, so a thrown step leaves Dicts untouched.
                   Dicts.Add(dict.Code, dict);

                   return dict;
               }, transaction);
        }

        /// <summary>
        /// Deletes every item of the dictionary, then its group, and removes the code from Dicts;
        /// any failed step throws.
        /// </summary>
        public static void DelDict(DictInfo dict, IDbTransaction tran = null)
        {
            TransactionHelper.InTransaction((t) =>
                                            {
                                                // Items are deleted one by one, and the first failed
                                                // deletion throws before the group is touched.
                                                foreach (var item in dict.Items)
                                                {
                                                    if (!CoreValues.DeleteCoreItem(item.DBItem, t))
                                                    {
                                                        throw new Exception("ошибка удаления элемента справочника");
                                                    }
                                                }

                                                // The code is read before the group is deleted so
                                                // the cache entry can still be found afterwards.
                                                var code = dict.Code;

                                                // Erase runs only if Delete returns true, because &&
                                                // short-circuits; both must succeed before the cache
                                                // entry is removed.
                                                if (dict.DictGroup.Delete(t) && dict.DictGroup.Erase(t))
                                                {
                                                    Dicts.Remove(code);
                                                }
                                                else
                                                {
                                                    throw new Exception("ошибка удаления справочника");
                                                }

                                            }, tran);

        }

        /// <summary>
        /// Returns true when the code already belongs to some dictionary other than currentDict.
        /// For example, editing a dictionary and keeping its own code gives false, while taking
        /// another dictionary's code gives true; a null or empty code always gives false.
        /// </summary>
        public static bool CodeExists(string code, DictInfo currentDict)
        {
            bool ret = false;

            if (!string.IsNullOrEmpty(code))
            {
                if (currentDict != null)
                {
                    if (Dicts.ContainsKey(code))
                    {
                        // Dictionaries are compared by group ID, not by reference, so a reloaded
                        // DictInfo for the same group still counts as the current one.
                        if (Dicts[code].DictGroup.ID != currentDict.DictGroup.ID)
                        {
                            ret = true;
                        }
                    }
                }
                else
                {
                    // With no current dictionary, any loaded code counts as taken.
                    ret = Dicts.ContainsKey(code);
                }
            }

            return ret;
        }

        /// <summary>
        /// Получить список значений справочника по списку кодов
        /// </summary>
        /// <param name="dictCode">Код справочника</param>
        /// <param name="vals">Список значений</param>
        /// <param name="searchByCode">Найти по коду или по имени</param>
        /// <returns></returns>
        protected static List<DictValue> GetValuesByVals(string dictCode, List<string> vals, bool searchByCode)
        {


            // Looks up each requested value in turn and skips the ones not found, so the result
            // keeps the input order and may be shorter than vals; an unknown dictionary code gives
            // an empty list.
            if (Dicts.TryGetValue(dictCode, out var dict))
            {
                var res = new List<DictValue>();

                // A value listed twice is looked up twice and, if found, appears twice in the
                // result.
                foreach (var val in vals)
                {

                    var it = dict.GetValue(val, searchByCode);
                    if (it != null)
                    {
                        res.Add(it);
                    }
                }
                return res;
            }
            else
            {
                return new List<DictValue>();
            }
        }

        /// <summary>
        /// Same as GetValuesByNames, but each string is matched against value codes.
        /// </summary>
        public static List<DictValue> GetValuesByCode(string dictCode, List<string> codes)
        {
            return GetValuesByVals(dictCode, codes, true);
        }

        /// <summary>
        /// Получить список значений справочника по списку имен. В случае не найденного значения его не будет в результирующем списке
        /// </summary>
        /// <param name="dictCode">Код справочника</param>
        /// <param name="names">Список имен</param>
        /// <returns></returns>
        public static List<DictValue> GetValuesByNames(string dictCode, List<string> names)
        {
            return GetValuesByVals(dictCode, names, false);
        }

        /// <summary>
        /// Получить значение словаря по имени или по коду
        /// </summary>
        /// <param name="dictCode">Код словаря</param>
        /// <param name="val">Код или имя значения</param>
        /// <param name="byCode">Поиск по коду (false - по имени)</param>
        /// <returns></returns>
        public static DictValue GetValue(string dictCode, string val, bool byCode = false)
        {
            // A null value gives null before the dictionary is looked up.
            if (val == null)
            {
                return null;
            }

            // An unknown dictionary code gives null, the same result as a value that isn't found.
            if (Dicts.TryGetValue(dictCode, out var dict))
            {
                return dict.GetValue(val, byCode);
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the whole cache from the database and then makes sure every system dictionary
        /// exists. It must finish before AddDict or any lookup is used.
        /// </summary>
        public static void Init(IDbTransaction tran = null)
        {
            // The static state is cleared before the transaction starts, so if the body throws,
            // BaseGroup and Dicts stay empty or partly filled.
            BaseGroup = null;
            Dicts = new Dictionary<string, DictInfo>();
            TransactionHelper.InTransaction(t =>
                                            {
                                                // The root group is found by its alias in the
                                                // catalogue selected by the second constructor
                                                // argument.
                                                var groupQuery =
                                                    new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17L)
                                                        .Condition(DbItemField.Alias,
                                                                   BaseGroupAlias);
                                                groupQuery.Transaction = t;
                                                BaseGroup = groupQuery.QueryGroup();
                                                // The root group is created on first start; its
                                                // ParentId of 0 puts it at the top level.
                                                if (BaseGroup == null)
                                                {
                                                    BaseGroup = new Group(BaseInfo.ConfigSettings.DefaultLanguage,
                                                                          17L);
                                                    BaseGroup.ParentId = 0;
                                                    BaseGroup.Title = "Пользовательские справочники";
                                                    BaseGroup.Alias = BaseGroupAlias;
                                                    if (BaseGroup.InsertIdentity(t) == null)
                                                    {
                                                        // A failed insert leaves BaseGroup null, which the
                                                        // check below turns into an exception.
                                                        BaseGroup = null;
                                                    }
                                                    else
                                                    {
                                                        // The new group is reloaded so that fields such as
                                                        // ID and CatalogId, used by the queries below, are
                                                        // filled in.
                                                        BaseGroup.Select(LoadingType.None, t);
                                                    }

                                                }

                                                if (BaseGroup == null)
                                                {
                                                    throw new Exception(
                                                        "Ошибка загрузки Пользовательских справочников");
                                                }

                                                // Loads only active child groups of the root;
                                                // AddDictIfNotExist below creates a new group for a
                                                // system code whose group is not among them.
                                                Dictionary<long, Group> groups =
                                                    Group.GetGroups(BaseInfo.ConfigSettings.DefaultLanguage,
                                                                    BaseGroup.CatalogId, BaseGroup.ID,
                                                                    HolderStatus.Active, t);


                                                // All items of all child groups are fetched in one
                                                // query and then split by GroupId in the loop below.
                                                var valuesQuery = new Query(BaseInfo.ConfigSettings.DefaultLanguage,
                                                                            17L)
                                                                      .Condition(
                                                                          DbItemField.GroupId,
                                                                          SearchSign.In, groups.Keys);
                                                valuesQuery.Transaction = t;
                                                var values = valuesQuery.QueryItems().Values;


                                                foreach (var group in groups.Values)
                                                {
                                                    var dict = new DictInfo(@group,
                                                                            values.Where(i => i.GroupId == @group.ID)
                                                        );
                                                    // When two groups carry the same code, the first one
                                                    // loaded wins and the others stay out of the cache.
                                                    if (!Dicts.ContainsKey(dict.Code))
                                                    {
                                                        Dicts.Add(dict.Code, dict);
                                                    }
                                                }

                                                // Existing dictionaries are already in Dicts at this
                                                // point, so these calls create only the missing
                                                // ones; all pass isSystem = true.
                                                AddDictIfNotExist("Категория клиента", ClientCategoriesDictCode, true, false, t);

                                                AddDictIfNotExist("Варианты присутствия клиента в офисе",
                                                                  ClientInOfficeVariantsDictCode, true, false, t);

                                                AddDictIfNotExist("Отказ клиента", ClientRefusalDictCode, true, false, t);
                                                AddDictIfNotExist("Отказ клиента (альтер)", AlterClientRefusalDictCode, true, false, t);
                                                AddDictIfNotExist("Отказ компании", CompanyRefusalDictCode, true, false, t);
                                                AddDictIfNotExist("Отказ компании (альтер)", AlterCompanyRefusalDictCode, true, false, t);
                                                AddDictIfNotExist("Причины потери клиентов", RequestClientLossDictCode, true, false, t);
                                                AddDictIfNotExist("Причины потери клиентов (альтер)", AlterRequestClientLossDictCode, true, false, t);

                                                // Each Init helper below creates its dictionary if
                                                // needed and adds seed values through
                                                // AddValueIfNotExists, so rerunning Init doesn't
                                                // duplicate them.
                                                InitCompanyIndustryDictionary(t);

                                                InitMessageDeliveryTypeDictionary(t);

                                                InitCompanyLegalTypesDictionary(t);
                                                InitClientCitizenshipDictionary(t);
                                                InitCeoPositionssDictionary(t);
                                                InitClientRelationTypesDictionary(t);


                                                // Task dictionaries are registered with isSystem =
                                                // false, unlike the other seeded dictionaries.
                                                InitTaskDictionaries(t);
                                                InitProcessingCancelReasonsDictionary(t);

                                                InitAlterProcessingCancelReasonsDictionary(t);

                                                InitRequestProcessDetalizationDictionary(t);
                                                InitAlterRequestProcessDetalizationDictionary(t);


                                                InitClientTypeDictionary(t);

                                                InitRequestProcessComleteDictionary(t);

                                                AlterInitRequestProcessComleteDictionary(t);


                                                // The profitability dictionary is created as an
                                                // interval dictionary, and its bound validator is
                                                // registered right after.
                                                AddDictIfNotExist("Категории доходности клиента", ClientProfitabilityDictCode, true, true, t);
                                                RegisterIntervalValidator(ClientProfitabilityDictCode, ValidateFunction);

                                                // The territory dictionary is also an interval
                                                // dictionary, but no validator is registered for it
                                                // here.
                                                AddDictIfNotExist("Территория эксплуатации", UsingTerritoryDictCode, true, true, t);
                                            }, transaction: tran);
        }

        /// <summary>
        /// Returns an error message for bad bounds. At least one bound must be given, and the left
        /// bound must be strictly below the right.
        /// </summary>
        private static string ValidateFunction(string dictCode, string leftBound, string rightBound)
        {
            if (string.IsNullOrEmpty(leftBound) && string.IsNullOrEmpty(rightBound))
            {
                return "Хотя бы одна граница должна быть задана";
            }

            // long.MinValue and long.MaxValue are the fallbacks passed to GetLong, so a missing
            // bound does not limit that side.
            long left = CommonTools.GetLong(leftBound, long.MinValue);
            long right = CommonTools.GetLong(rightBound, long.MaxValue);

            // Equal bounds fail too: left "50" and right "50" give 50 >= 50 and return the
            // message, while "10" and "20" pass.
            if (left >= right)
            {
                return "Левая граница должна быть меньше правой";
            }

            return ""; // Валидация прошла успешно
        }

        private static void InitRequestProcessComleteDictionary(IDbTransaction tran)
        {
            const string dictTitle = "Обработка завершена";

            // The dictionary is created with no seed values.
            AddDictIfNotExist(dictTitle, RequestProcessComleteDictCode, true, false, tran);
        }

        private static void AlterInitRequestProcessComleteDictionary(IDbTransaction tran)
        {
            const string dictTitle = "Обработка завершена (альтер)";

            AddDictIfNotExist(dictTitle, AlterRequestProcessComleteDictCode, true, false, tran);
        }

        private static void InitRequestProcessDetalizationDictionary(IDbTransaction tran)
        {
            const string dictTitle = "Детализация обработки заявок";

            var dict = AddDictIfNotExist(dictTitle, RequestProcessDetalizationDictCode, true, false, tran);
            // Only one value is seeded here; the alter version below gets none.
            dict.AddValueIfNotExists("ожидание приезда клиента", "r_p_0", 1, "", tran, true);
        }

        private static void InitAlterRequestProcessDetalizationDictionary(IDbTransaction tran)
        {
            const string dictTitle = "Детализация обработки заявок (альтер)";

            AddDictIfNotExist(dictTitle, AlterRequestProcessDetalizationDictCode, true, false, tran);
        }

        private static void InitProcessingCancelReasonsDictionary(IDbTransaction tran)
        {
            const string dictTitle = "Причины отмены обработки заявки";

            // Seeds three reasons with order numbers 1 to 3 and the final flag set to true.
            var dict = AddDictIfNotExist(dictTitle, ProcessingCancelReasons, true, false, tran);
            dict.AddValueIfNotExists(@"мусор", @"Garbadge", 1, "", tran, true);
            dict.AddValueIfNotExists(@"дубликат", @"Duplicate", 2, "", tran, true);
            dict.AddValueIfNotExists(@"просрочена", @"Overdue", 3, "", tran, true);
        }

        private static void InitAlterProcessingCancelReasonsDictionary(IDbTransaction tran)
        {
            const string dictTitle = "Причины отмены обработки заявки (альтер)";

            AddDictIfNotExist(dictTitle, AlterProcessingCancelReasons, true, false, tran);
        }

        private static void InitMessageDeliveryTypeDictionary(IDbTransaction tran)
        {
            const string dictTitle = "Способ отправки";

            // Seeds four delivery channels, passing the final flag as false.
            var dict = AddDictIfNotExist(dictTitle, MessageDeliveryTypeDictCode, true, false, tran);

            dict.AddValueIfNotExists(@"SMS", @"l", 1, "", tran, false);
            dict.AddValueIfNotExists(@"WhatsApp", @"2", 2, "", tran, false);
            dict.AddValueIfNotExists(@"Viber", @"3", 3, "", tran, false);
            dict.AddValueIfNotExists(@"Telegram", @"4", 4, "", tran, false);
        }

        private static void InitCompanyIndustryDictionary(IDbTransaction tran)
        {
            const string dictTitle = "Сфера деятельности";



            // Seeds thirty industry values; each order number runs from 1 to 30 in call order.
            var dict = AddDictIfNotExist(dictTitle, CompanyIndustryDictCode, true, false, tran);

            dict.AddValueIfNotExists(@"Автомобильный бизнес", @"l", 1, "", tran, false);
            dict.AddValueIfNotExists(@"Гостиницы, рестораны, общепит, кейтеринг", @"2", 2, "", tran, false);
            dict.AddValueIfNotExists(@"Государственные организации", @"3", 3, "", tran, false);
            dict.AddValueIfNotExists(@"Добывающая отрасль", @"4", 4, "", tran, false);
            dict.AddValueIfNotExists(@"ЖКХ", @"5", 5, "", tran, false);
            dict.AddValueIfNotExists(@"Информационные технологии, системная интеграция, интернет", @"6", 6, "", tran, false);
            dict.AddValueIfNotExists(@"Искусство, культура", @"7", 7, "", tran, false);
            dict.AddValueIfNotExists(@"Лесная промышленность, деревообработка", @"8", 8, "", tran, false);
            dict.AddValueIfNotExists(@"Медицина, фармацевтика, аптеки", @"9", 9, "", tran, false);
            dict.AddValueIfNotExists(@"Металлургия, металлообработка", @"l0", 10, "", tran, false);
            dict.AddValueIfNotExists(@"Нефть и газ", @"l1", 11, "", tran, false);
            dict.AddValueIfNotExists(@"Образовательные учреждения", @"l2", 12, "", tran, false);
            dict.AddValueIfNotExists(@"Общественная деятельность, партии, благотворительность, НКО", @"l3", 13, "", tran, false);
            dict.AddValueIfNotExists(@"Перевозки, логистика, склад, ВЭД", @"l4", 14, "", tran, false);
            dict.AddValueIfNotExists(@"Продукты питания", @"l5", 15, "", tran, false);
            dict.AddValueIfNotExists(@"Промышленное оборудование, техника, станки и комплектующие", @"l6", 16, "", tran, false);
            dict.AddValueIfNotExists(@"Розничная торговля", @"l7", 17, "", tran, false);
            dict.AddValueIfNotExists(@"СМИ, маркетинг, реклама, BTL, PR, дизайн, продюсирование", @"l8", 18, "", tran, false);
            dict.AddValueIfNotExists(@"Сельское хозяйство", @"l9", 19, "", tran, false);
            dict.AddValueIfNotExists(@"Строительство, недвижимость, эксплуатация, проектирование", @"20", 20, "", tran, false);
            dict.AddValueIfNotExists(@"Телекоммуникации, связь", @"2l", 21, "", tran, false);
            dict.AddValueIfNotExists(@"Товары народного потребления (непищевые)", @"22", 22, "", tran, false);
            dict.AddValueIfNotExists(@"Тяжелое машиностроение", @"23", 23, "", tran, false);
            dict.AddValueIfNotExists(@"Управление многопрофильными активами", @"24", 24, "", tran, false);
            dict.AddValueIfNotExists(@"Услуги для бизнеса", @"25", 25, "", tran, false);
            dict.AddValueIfNotExists(@"Услуги для населения", @"26", 26, "", tran, false);
            dict.AddValueIfNotExists(@"Финансовый сектор", @"27", 27, "", tran, false);
            dict.AddValueIfNotExists(@"Химическое производство, удобрения", @"28", 28, "", tran, false);
            dict.AddValueIfNotExists(@"Электроника, приборостроение, бытовая техника, компьютеры и оргтехника", @"29", 29, "", tran, false);
            dict.AddValueIfNotExists(@"Энергетика", @"30", 30, "", tran, false);


        }

        private static void InitClientCitizenshipDictionary(IDbTransaction tran)
        {
            const string dictTitle = "Гражданство физического лица";

            // Seeds two values with the final flag set to true.
            var dict = AddDictIfNotExist(dictTitle, ClientСitizenshipDictCode, true, false, tran);
            dict.AddValueIfNotExists(@"РФ", @"1", 1, "", tran, true);
            dict.AddValueIfNotExists(@"РБ", @"2", 2, "", tran, true);
        }

        private static void InitCompanyLegalTypesDictionary(IDbTransaction tran)
        {
            const string dictTitle = "Тип юридического лица";

            // Order numbers are given explicitly, so the call order here doesn't set the
            // numbering.
            var dict = AddDictIfNotExist(dictTitle, CompanyLegalTypesDictCode, true, false, tran);
            dict.AddValueIfNotExists(@"ООО", @"l", 1, "", tran, false);
            dict.AddValueIfNotExists(@"ЗАО", @"2", 2, "", tran, false);
            dict.AddValueIfNotExists(@"ОАО", @"3", 3, "", tran, false);
            dict.AddValueIfNotExists(@"НКО", @"4", 4, "", tran, false);
            dict.AddValueIfNotExists(@"АНО", @"6", 6, "", tran, false);
            dict.AddValueIfNotExists(@"Товарищество", @"5", 5, "", tran, false);
            dict.AddValueIfNotExists(@"АО", @"7", 7, "", tran, false);
            dict.AddValueIfNotExists(@"ПАО", @"8", 8, "", tran, false);
            dict.AddValueIfNotExists(@"ТОО", @"9", 9, "", tran, false);
        }

        private static void InitCeoPositionssDictionary(IDbTransaction tran)
        {
            const string dictTitle = "Должность руководителя";

            // Seeds five positions with order numbers 1 to 5.
            var dict = AddDictIfNotExist(dictTitle, CeoPositionsDictCode, true, false, tran);
            dict.AddValueIfNotExists(@"Генеральный директор", @"l", 1, "", tran, false);
            dict.AddValueIfNotExists(@"Председатель совета директоров", @"2", 2, "", tran, false);
            dict.AddValueIfNotExists(@"Исполнительный директор", @"3", 3, "", tran, false);
            dict.AddValueIfNotExists(@"Руководитель", @"4", 4, "", tran, false);
            dict.AddValueIfNotExists(@"Директор", @"5", 5, "", tran, false);
        }

        private static void InitClientRelationTypesDictionary(IDbTransaction tran)
        {
            const string dictTitle = "Кем приходится клиенту";

            // Order number 2 is not used by any seeded value.
            var dict = AddDictIfNotExist(dictTitle, ClientRelationTypesDictCode, true, false, tran);
            dict.AddValueIfNotExists(@"Супруг(а)", @"l", 1, "", tran, false);
            dict.AddValueIfNotExists(@"Брат", @"3", 3, "", tran, false);
            dict.AddValueIfNotExists(@"Сестра", @"4", 4, "", tran, false);
            dict.AddValueIfNotExists(@"Дети", @"5", 5, "", tran, false);
            dict.AddValueIfNotExists(@"Бывший супруг(а)", @"6", 6, "", tran, false);
            dict.AddValueIfNotExists(@"Дальний родственник", @"7", 7, "", tran, false);
            dict.AddValueIfNotExists(@"Знакомый", @"8", 8, "", tran, false);
        }

        private static void InitClientTypeDictionary(IDbTransaction tran)
        {
            const string dictTitle = "Тип клиента";

            // Value codes come from the client group constants, so code that compares against
            // those constants relies on these exact codes.
            var dict = AddDictIfNotExist(dictTitle, ClientTypeDictCode, true, false, tran);
            dict.AddValueIfNotExists(@"Клиент", ClientGroupClient, 1, "", tran, true);
            dict.AddValueIfNotExists(@"Подрядчик", ClientGroupContractor, 2, "", tran, true);
            dict.AddValueIfNotExists(@"Партнер", ClientGroupPartner, 3, "", tran, true);
            dict.AddValueIfNotExists(@"Инвестор", ClientGroupInvestor, 4, "", tran, true);
            dict.AddValueIfNotExists(@"Сотрудник", ClientGroupUser, 5, "", tran, true);
            dict.AddValueIfNotExists(@"Агент", ClientGroupAgent, 6, "", tran, true);
            dict.AddValueIfNotExists(@"Поставщик", ClientGroupSupplier, 7, "", tran, true);
        }

        /// <summary>
        /// Declared here but used by Init above, which a const allows.
        /// </summary>
        public const string UsingTerritoryDictCode = "auto_usingTerritory";
    }
}
