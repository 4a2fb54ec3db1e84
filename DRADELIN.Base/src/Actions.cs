/*
 * Manages discount promotions ("акции") stored as items of one base group found by the alias
 * "actionsbasegroup". Config.Init must run first: it finds or creates that group, sets the static
 * ActionsBaseGroup and rebuilds ActionsCache with one Action per item in it. AddAction depends on
 * that group being set. Each Action keeps its settings as a semicolon-separated string in its
 * item's Description; InitSettings parses it on construction and Update writes it back in the same
 * order. IsActive and GetActionSumm then decide, for a contract and an operation, whether a
 * promotion applies and how much discount it gives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DRADELIN.Base.Common.CoreLink;
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;

namespace DRADELIN.Base {
    /// <summary>
    /// Light carrier of an action's color code, built from an Action or left empty. Inside Actions
    /// the simple name ActionInfo resolves to the nested class, so code there reaches this type
    /// only by its full name.
    /// </summary>
    public class ActionInfo {

        public ActionInfo() {
        }

        /// <summary>
        /// Copies only ColorCode; the action's title and other settings are not carried over.
        /// </summary>
        public ActionInfo(Actions.Action action) {
            ColorCode = action.ColorCode;
        }

        public string ColorCode { get; set; }

    }
    public class Actions {

        /// <summary>
        /// Group holding the action items. Config.Init sets it, or leaves it null when lookup and
        /// creation both fail, in which case AddAction returns null.
        /// </summary>
        public static Tortalor.Aquilon2.Core.Group ActionsBaseGroup;
        /// <summary>
        /// Actions keyed by item ID, rebuilt from scratch on each Config.Init call.
        /// </summary>
        public static Dictionary<long, Action> ActionsCache;

        /// <summary>
        /// Creates a new action item in ActionsBaseGroup and returns it wrapped as an Action, or
        /// returns null when the group is missing or storing fails.
        /// </summary>
        public static Action AddAction() {
            Action action = null;

            if (ActionsBaseGroup != null) {
                Item _actionItem = new Item(BaseInfo.ConfigSettings.DefaultLanguage, 17L);
                _actionItem.GroupId = ActionsBaseGroup.ID;

                // The item is inserted first to get its identity, reloaded by Select, and then
                // Update is tried. If that Update fails, the just-inserted item is deleted and
                // erased so no half-built record remains. ActionsCache is not changed here.
                if (((bool)_actionItem.InsertIdentity())) {
                    _actionItem.Select();
                    if (_actionItem.Update()) {
                        action = new Action(_actionItem);
                    }
                    else {
                        _actionItem.Delete();
                        _actionItem.Erase();
                    }
                }
            }

            return action;
        }

        public class Config {
            /// <summary>
            /// Loads the action group and cache. Returns true only when error stays empty, that is,
            /// when the group was found or created.
            /// </summary>
            public static bool Init(out string error) {
                bool success = false;
                error = "";

                // error was just set to empty, so this block always runs.
                if (String.IsNullOrEmpty(error)) {

                    // Both statics are reset before the lookup, so a failed call leaves
                    // ActionsBaseGroup null and the cache empty rather than holding earlier data.
                    ActionsBaseGroup = null;
                    ActionsCache = new Dictionary<long, Action>();

                    String groupfilter = "actionsbasegroup";
                    ActionsBaseGroup = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17L).Condition(DbItemField.Alias, groupfilter).QueryGroup();
                    // When no group has the alias, a root-level group (ParentId 0) titled "Акции"
                    // is created. A null from InsertIdentity means creation failed, so the group
                    // stays null and produces the error below.
                    if (ActionsBaseGroup == null) {
                        ActionsBaseGroup = new Tortalor.Aquilon2.Core.Group(BaseInfo.ConfigSettings.DefaultLanguage, 17L);
                        ActionsBaseGroup.ParentId = 0;
                        ActionsBaseGroup.Title = "Акции";
                        ActionsBaseGroup.Alias = groupfilter;
                        if (ActionsBaseGroup.InsertIdentity() == null) {
                            ActionsBaseGroup = null;
                        }
                        else {
                            ActionsBaseGroup.Select();
                        }
                    }

                    if (ActionsBaseGroup != null) {
                        foreach (KeyValuePair<long, Tortalor.Aquilon2.Core.Item> item in ActionsBaseGroup.Items)
                        {
                            Action action = new Action(item.Value);
                            // A repeated ID keeps the first Action added for it and skips the
                            // rest.
                            if (!ActionsCache.ContainsKey(item.Value.ID)) {
                                ActionsCache.Add(action.ItemID, action);
                            }
                        }
                    }
                    else {
                        error = "Actions: base group is empty";
                    }
                }

                if (String.IsNullOrEmpty(error)) {
                    success = true;
                }

                return success;
            }
        }

        /// <summary>
        /// Display pair of title and color code; ToString returns Title so list controls show the
        /// entry by name.
        /// </summary>
        public class ActionInfo {
            public string Title = "";
            public string ColorCode = "";
            public override string ToString() {
                return Title;
            }
        }
        /// <summary>
        /// One promotion backed by a storage item. The fields below mirror the positions in the
        /// semicolon-separated Description string: -1 means unset for the type codes, and 0 is the
        /// default for counts and bounds.
        /// </summary>
        public class Action : CoreValues {

            protected string _colorCode = "";
            protected int _actionType = -1;
            protected int _periodType = -1;
            protected double _actionDiscount = 0;
            protected int _discountUnitType = -1;

            protected int _bonusDaysCount = 0;

            protected bool _autoSetAction = false;
            protected int _dogovorSummBegin = 0;
            protected int _dogovorSummEnd = 0;

            protected bool _setForRegularClients = false;
            protected bool _setForNewClients = false;
            
            protected int _dogovorDaysBegin = 0;
            protected int _dogovorDaysEnd = 0;

            public Action (Tortalor.Aquilon2.Core.Item item) : base(item) {
                InitSettings();
            }

            //проверяет можно ли применить акцию
            public bool IsActive(Dogovors.BaseDogovor di, DRADELIN.Base.Operations.OperationTypes operationType) {
                // Two gates apply. PeriodType decides which operations qualify (0 closing, 1
                // extension, 2 both; any other value never qualifies). ActionType then decides
                // eligibility: with type 0 and BonusDaysCount 14, a contract open 10 days passes
                // and one open 15 days fails. Type 1 passes whenever the operation qualifies, and
                // other values never do.
                bool result = false;
                bool operationAllow = false;
                switch (PeriodType) { //при завершении или пролонгации
                    case 0://при закрытии
                        if (operationType == DRADELIN.Base.Operations.OperationTypes.CloseContract) {
                            operationAllow = true;
                        }
                        break;
                    case 1://пролонгации
                        if (operationType == DRADELIN.Base.Operations.OperationTypes.ExtendContract) {
                            operationAllow = true;
                        }
                        break;
                    case 2://и при закрытии и при пролонгации
                        if ((operationType == DRADELIN.Base.Operations.OperationTypes.ExtendContract) || (operationType == DRADELIN.Base.Operations.OperationTypes.CloseContract)) {
                            operationAllow = true;
                        }
                        break;
                }
                if (operationAllow) {
                    switch (ActionType) {
                        case 0://если акция для бонусного периода. проверяем сколько дней разрешено и сколько фактически использовано
                            // The comparison is inclusive, so a contract open exactly
                            // BonusDaysCount days still qualifies.
                            if (di.GetCountOpenedDays(null) <= BonusDaysCount) {
                                result = true;
                            }
                            break;
                        case 1://если держим скидку для клиента в течении всего периода пролонгации или закрытия
                            result = true;
                            break;
                    }
                }
                return result;
            }

            //применяет активность акции для платежа
            public double GetActionSumm(Dogovors.BaseDogovor di, double paymentSumm, DRADELIN.Base.Operations.OperationTypes operationType) {
                // Returns 0 unless IsActive passes. DiscountUnitType 0 returns ActionDiscount as a
                // fixed amount whatever paymentSumm is, so a discount of 300 on a 5000 payment
                // gives 300. Type 1 passes paymentSumm and ActionDiscount to
                // Utils.CommonTools.GetPercentSummWithKop. Any other unit type gives 0.
                double summ = 0;
                if (IsActive(di, operationType)) {
                    if (DiscountUnitType == 0) {
                        summ = ActionDiscount;
                    }
                    else if (DiscountUnitType == 1) {
                        summ = Utils.CommonTools.GetPercentSummWithKop(paymentSumm, ActionDiscount);
                    }
                }
                return summ;
            }

            public override string ToString() {
                return _item.Title;
            }

            /// <summary>
            /// Parses _item.Description by position: 0 color code, 1 action type, 2 period type, 3
            /// discount, 4 unit type, 5 bonus days, 6 auto-set flag, 7 and 8 sum bounds, 9
            /// new-client flag, 10 and 11 day bounds, 12 regular-client flag. Missing trailing
            /// parts keep the field defaults, and a flag is true only for the exact text "1". For
            /// example "c;0;2;5;1;14" gives action type 0, period type 2, discount 5, unit type 1
            /// and 14 bonus days, with everything else at its default.
            /// </summary>
            protected void InitSettings() {
                string[] descritionParts = _item.Description.Split(new char[] { ';' });
                if (descritionParts.Length > 0) {
                    _colorCode = descritionParts[0];
                }
                if (descritionParts.Length > 1) {
                    // TryParse sets the out field to 0 on failure, so the explicit reset is what
                    // restores -1 for a type code.
                    if (!Int32.TryParse(descritionParts[1], out _actionType)) {
                        _actionType = -1;
                    }
                }
                if (descritionParts.Length > 2) {
                    if (!Int32.TryParse(descritionParts[2], out _periodType)) {
                        _periodType = -1;
                    }
                }
                if (descritionParts.Length > 3) {
                    // A negative discount is clamped to 0.
                    _actionDiscount = Utils.CommonTools.GetDouble(descritionParts[3]);
                    if (_actionDiscount < 0) {
                        _actionDiscount = 0;
                    }
                }
                if (descritionParts.Length > 4) {
                    if (!Int32.TryParse(descritionParts[4], out _discountUnitType)) {
                        _discountUnitType = -1;
                    }
                }
                if (descritionParts.Length > 5) {
                    if (!Int32.TryParse(descritionParts[5], out _bonusDaysCount)) {
                        _bonusDaysCount = 0;
                    }
                }
                if (descritionParts.Length > 6) {
                    _autoSetAction = (descritionParts[6] == "1" ? true : false);
                }
                if (descritionParts.Length > 7) {
                    if (!Int32.TryParse(descritionParts[7], out _dogovorSummBegin)) {
                        _dogovorSummBegin = 0;
                    }
                }
                if (descritionParts.Length > 8) {
                    if (!Int32.TryParse(descritionParts[8], out _dogovorSummEnd)) {
                        _dogovorSummEnd = 0;
                    }
                }
                if (descritionParts.Length > 9) {
                    _setForNewClients = (descritionParts[9] == "1" ? true : false);
                }
                if (descritionParts.Length > 10) {
                    if (!Int32.TryParse(descritionParts[10], out _dogovorDaysBegin)) {
                        _dogovorDaysBegin = 0;
                    }
                }
                if (descritionParts.Length > 11) {
                    if (!Int32.TryParse(descritionParts[11], out _dogovorDaysEnd)) {
                        _dogovorDaysEnd = 0;
                    }
                }
                if (descritionParts.Length > 12) {
                    _setForRegularClients = (descritionParts[12] == "1" ? true : false);
                }
            }

            public string Title {
                get {
                    return _item.Title;
                }
                set {
                    _item.Title = value;
                }
            }
            /// <summary>
            /// Reads and writes the item's property keyed 4, a different accessor from the
            /// _item.Description that InitSettings and Update use for the settings string.
            /// </summary>
            public string Description {
                get {
                    return _item.Properties[4L].StringValue;
                }
                set {
                    _item.Properties[4L].ObjectValue = value;
                }
            }

            /// <summary>
            /// Rebuilds _item.Description from the current properties in the order InitSettings
            /// reads them, with booleans as "1" or "0". The trailing ';' yields an empty 14th part,
            /// which parsing ignores. It then saves through the base Update; operationLog is not
            /// passed on. Returns false when there is no item.
            /// </summary>
            public override bool Update(System.Data.IDbTransaction t = null, System.Text.StringBuilder operationLog = null)
            {
                bool success = false;
                if (_item != null) {
                    _item.Description = ColorCode + ";" + ActionType + ";" + PeriodType + ";" + ActionDiscount + ";" + DiscountUnitType + ";" + BonusDaysCount + ";" +
                                        (AutoSetAction ? "1" : "0") + ";" + DogovorSummBegin + ";" + DogovorSummEnd + ";" + 
                                        (SetForNewClients ? "1" : "0") + ";" + DogovorDaysBegin + ";" + DogovorDaysEnd + ";" + (SetForRegularClients ? "1" : "0") + ";";
                    success = base.Update(t, null);
                }
                return success;
            }

            /// <summary>
            /// Deletes and then erases the item. Erase runs only when Delete succeeded, and the
            /// result is false if either step fails. ActionsCache is not updated.
            /// </summary>
            public bool Delete()
            {
                bool success = false;

                success = _item.Delete();
                if (success) {
                    success = _item.Erase();
                }

                return success;
            }

            public string ColorCode {
                get {
                    return _colorCode;
                }
                set {
                    _colorCode = value;
                }
            }
            /// <summary>
            /// Russian label for ActionType, empty for codes other than 0 and 1.
            /// </summary>
            public string ActionTypeTitle {
                get {
                    string result = "";
                    switch (ActionType) {
                        case 0: result = "бонусный период"; break;
                        case 1: result = "скидка"; break;
                    }
                    return result;
                }
            }
            public int ActionType {
                get {
                    return _actionType;
                }
                set {
                    _actionType = value;
                }
            }
            /// <summary>
            /// Russian label for PeriodType, empty for codes other than 0, 1 and 2.
            /// </summary>
            public string PeriodTypeTitle {
                get {
                    string result = "";
                    switch (PeriodType) {
                        case 0: result = "при закрытии"; break;
                        case 1: result = "при пролонгации"; break;
                        case 2: result = "при пролонгации и закрытии"; break;
                    }
                    return result;
                }
            }
            public int PeriodType {
                get {
                    return _periodType;
                }
                set {
                    _periodType = value;
                }
            }
            public double ActionDiscount {
                get {
                    return _actionDiscount;
                }
                set {
                    _actionDiscount = value;
                }
            }
            public int DiscountUnitType { //тип скидки  0-сумма, 1-процент
                get {
                    return _discountUnitType;
                }
                set {
                    _discountUnitType = value;
                }
            }

            public int BonusDaysCount { //дней бонусного периода
                get {
                    return _bonusDaysCount;
                }
                set {
                    _bonusDaysCount = value;
                }
            }
            public bool AutoSetAction { //автоматическое назначение скидки
                get {
                    return _autoSetAction;
                }
                set {
                    _autoSetAction = value;
                }
            }
            public int DogovorSummBegin { //минимальная сумма платежа для выполнения условий
                get {
                    return _dogovorSummBegin;
                }
                set {
                    _dogovorSummBegin = value;
                }
            }
            public int DogovorSummEnd { //максимальная сумма платежа при которой возможно выполнение условий акции
                get {
                    return _dogovorSummEnd;
                }
                set {
                    _dogovorSummEnd = value;
                }
            }

            public bool SetForRegularClients { //разрешено назначать для старых клиентов
                get {
                    return _setForRegularClients;
                }
                set {
                    _setForRegularClients = value;
                }
            }
            public bool SetForNewClients { //разрешено назначать для новых клиентов
                get {
                    return _setForNewClients;
                }
                set {
                    _setForNewClients = value;
                }
            }
            public int DogovorDaysBegin { //начало пред-акционного периода для долгов в днях (0 не рассматривается)
                get {
                    return _dogovorDaysBegin;
                }
                set {
                    _dogovorDaysBegin = value;
                }
            }
            public int DogovorDaysEnd { //конец пред-акционного периода для долгов в днях (0 не рассматривается)
                get {
                    return _dogovorDaysEnd;
                }
                set {
                    _dogovorDaysEnd = value;
                }
            }
        }
    }
}
