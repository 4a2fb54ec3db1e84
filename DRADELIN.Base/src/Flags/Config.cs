/*
 * Loads flag templates into a shared static cache and makes sure the required system flags exist.
 * Init clears the cache, then in one transaction finds or creates the base group, wraps each of
 * its items in a FlagTemplate, fills in empty flag codes and calls CheckSystemFlag for each system
 * flag, storing the returned item IDs in the static code properties. CheckSystemFlag reads
 * FlagsCache, so Init must have built the cache before it is called, and it adds any flag it
 * creates to that cache. Init returns true only when neither the transaction nor the
 * OrderFlagsByAlphabet setting read reported an error.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;


namespace DRADELIN.Base.Flags
{
    /// <summary>
    /// Общие настройки флагов
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Кеширование шаблонов флагов
        /// </summary>
        public static Dictionary<long, FlagTemplate> FlagsCache = null;

        /// <summary>
        /// Group that holds every flag item; null until Init finds or creates it, and set back to
        /// null if creating it fails.
        /// </summary>
        public static Group FlagsBaseGroup = null;

        /// <summary>
        /// Filled by Init from the OrderFlagsByAlphabet configuration value and kept as the raw
        /// string.
        /// </summary>
        public static string OrderFlagsByAlphabet = "";

        /// <summary>
        /// Each code property holds the item ID of one system flag and stays -1 until Init reaches
        /// the CheckSystemFlag call for it; Init never resets them, so a run that fails before
        /// those calls keeps the IDs from an earlier run.
        /// </summary>
        public static long PayFinesHimselfCode { get; private set; } = -1;
        public static long ClientIsDebtorCode { get; private set; } = -1;
        public static long ContractDisbaleCashBoxPrintFlagCode { get; private set; } = -1;
        public static long ContractDisbaleCashBoxPrintFlagCode_RKO { get; private set; } = -1;
        public static long ContractDisbaleCashBoxPrintFlagCode_PKO { get; private set; } = -1;
        public static long ContractPaymentsByFirstSourceFlagCode { get; private set; } = -1;
        public static long PaymentImportPaymentFlagCode { get; private set; } = -1;
        public static long PaymentImportClientAccountFlagCode { get; private set; } = -1;

        /// <summary>
        /// Инициализация настроек флагов
        /// </summary>
        /// <param name="error">Текст ошибки</param>
        /// <returns></returns>
        public static bool Init(out string error)
        {
            error = "";
            string tmp_err = "";
            FlagsBaseGroup = null;
            // Rebuilt on every call, so a second Init discards templates cached by the first.
            FlagsCache = new Dictionary<long, FlagTemplate>();

            string FLAGS_BASEGROUP_ALIAS = "flagsbasegroup";

            // The string the lambda returns becomes error: empty on success, or a message when no
            // base group could be obtained.
            error = TransactionHelper.InTransaction((t) =>
                {
                    // Looks the base group up by its alias in table 17, inside the same
                    // transaction as everything below.
                    Query qBaseFlags = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17).Condition(DbItemField.Alias, FLAGS_BASEGROUP_ALIAS);
                    qBaseFlags.Transaction = t;
                    FlagsBaseGroup = qBaseFlags.QueryGroup();
                    // A missing group is created at the root (ParentId 0) and then reloaded in
                    // full so that its Items are filled for the caching loop; if the insert
                    // returns null, the group stays null and the error branch is taken.
                    if (FlagsBaseGroup == null)
                    {
                        FlagsBaseGroup = new Group(BaseInfo.ConfigSettings.DefaultLanguage, 17);
                        FlagsBaseGroup.ParentId = 0;
                        FlagsBaseGroup.Title = "Флаги";
                        FlagsBaseGroup.Alias = FLAGS_BASEGROUP_ALIAS;
                        if (FlagsBaseGroup.InsertIdentity(t) == null)
                            FlagsBaseGroup = null;
                        else
                            FlagsBaseGroup.Select(LoadingType.Full, t);
                    }
                    if (FlagsBaseGroup != null)
                    {
                        // Кеширование флагов
                        foreach (var item in FlagsBaseGroup.Items.Values)
                        {
                            var flag = new FlagTemplate(item);
                            // Only the first item with a given ID is cached; later duplicates are
                            // skipped instead of making Add throw.
                            if (!FlagsCache.ContainsKey(item.ID))
                            {
                                FlagsCache.Add(flag.ItemID, flag);
                            }
                        }
                        
                        //для "старых" флагов, создаваемых не в UI, при сохранении код флага не заполняется (это поле используется при поиске флага по коду)
                        foreach (var flag in FlagsCache.Values)
                        {
                            // For example, a flag titled "X" with an empty code gets FlagCode "X"
                            // and is saved at once; a failed save throws and the rest of the
                            // lambda, including the system flag checks, does not run.
                            if (string.IsNullOrEmpty(flag.FlagCode))
                            {
                                flag.FlagCode = flag.Title;
                                if (!flag.Update(t))
                                    throw new Exception("ошибка обновления поля FlagCode объекта Flag");
                            }
                        }

                        //Системный флаг "Оплачивает штрафы сам"
                        PayFinesHimselfCode = CheckSystemFlag("Оплачивает штрафы сам", "Оплачивает штрафы сам", "#C0C0C0", BaseObjectTypes.Client, t);

                        //Системный флаг "Должник"
                        ClientIsDebtorCode = CheckSystemFlag("Должник", "Должник", "#FF0000", BaseObjectTypes.Client, t);

                        //Системный флаг "Запрет печати чеков" 
                        ContractDisbaleCashBoxPrintFlagCode = CheckSystemFlag("Запрет печати чеков", "Запрет печати чеков", "#FF0000", BaseObjectTypes.Contract, t);
                        
                        //Системный флаг "РКО - Запрет печати чеков" 
                        ContractDisbaleCashBoxPrintFlagCode_RKO = CheckSystemFlag("РКО - Запрет печати чеков", "РКО - Запрет печати чеков", "#FF0000", BaseObjectTypes.Contract, t);

                        //Системный флаг "ПКО - Запрет печати чеков" 
                        ContractDisbaleCashBoxPrintFlagCode_PKO = CheckSystemFlag("ПКО - Запрет печати чеков", "ПКО - Запрет печати чеков", "#FF0000", BaseObjectTypes.Contract, t);

                        // Системный флаг "Оплаты по первому источнику"
                        ContractPaymentsByFirstSourceFlagCode = CheckSystemFlag("Оплаты по первому источнику", "Оплаты по первому источнику", "#4169e1", BaseObjectTypes.Contract, t);
                    
                        // Payment flags go through the same find-or-create path; the lookup
                        // matches on both code and object type, so the same code under another
                        // type gives a separate flag.
                        PaymentImportPaymentFlagCode = CheckSystemFlag("Загружено автоматически", "Загружено автоматически", "#FF0000", BaseObjectTypes.Payment, t);
                    
                        PaymentImportClientAccountFlagCode = CheckSystemFlag("Разнесение счета", "Разнесение счета", "#C0C0C0", BaseObjectTypes.Payment, t);
                    
                        return "";
                    }
                    else
                    {
                        // Returned rather than thrown, so no system flag codes are assigned, but
                        // Init still goes on to read the ordering setting.
                        return "Flags: base group is empty";
                    }
                }
            );

            // Runs whatever the transaction returned; a failure appends its message and a line
            // break to error, so Init returns false even if the flag setup succeeded.
            if (!DRADELIN.Base.Config.InitConfigurationValue("OrderFlagsByAlphabet", out OrderFlagsByAlphabet, "0", out tmp_err, null))
            {
                error += tmp_err + "\r\n";
            }

            return string.IsNullOrEmpty(error);
        }

        /// <summary>
        /// Returns the item ID of the system flag with this code and object type, creating it in
        /// the given transaction when the cache has none. Only flags marked IsSystem are matched,
        /// so a user flag that has the same code does not count and a system flag is created next
        /// to it. A new flag is added to FlagsCache, so a repeated call with the same code in the
        /// same run finds it instead of creating another.
        /// </summary>
        public static long CheckSystemFlag(string flagTitle, string flagCode, string colorCode, BaseObjectTypes objectType, IDbTransaction transaction)
        {
            long FlagId = 0;

            var filteredFlags = FlagsCache.Values.Where(f => f.IsSystem);
            var flag = filteredFlags.FirstOrDefault(f => f.FlagCode == flagCode && f.BaseObjectType == objectType);

            if (flag == null)
            {
                TransactionHelper.InTransaction((t) =>
                {
                    FlagTemplate flagTemplate = FlagsFactory.AddFlag(t);

                    flagTemplate.Title = flagTitle;
                    flagTemplate.FlagCode = flagCode;
                    flagTemplate.ColorCode = colorCode;
                    // Marking it as system is what lets later lookups through the IsSystem filter
                    // find this flag.
                    flagTemplate.DBItem.IsSystem = true;
                    flagTemplate.BaseObjectType = objectType;
                    if (!flagTemplate.Update(t))
                        throw new Exception("Ошибка создания системного флага");

                    // Uses the ID the factory gave the new item; the cache is checked only by code
                    // before this, so the Add relies on that ID not being cached yet.
                    FlagsCache.Add(flagTemplate.ItemID, flagTemplate);

                    FlagId = flagTemplate.ItemID;
                }, transaction);
            }
            else
            {
                FlagId = flag.ItemID;
            }

            return FlagId;
        }
    }
}
