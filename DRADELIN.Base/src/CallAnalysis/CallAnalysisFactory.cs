/*
 * Builds query filters for call-analysis records and runs them through the inherited task factory.
 * RestoreCollectionFilter reads a dictionary of saved list-screen control values, keyed by control
 * id with every value as a string, and turns them into typed values. It drops each range whose
 * checkbox is not set and passes the rest to the first GetFilter overload. Both GetFilter
 * overloads start from CreateFilter and let AppendFilter write the text, provider and date
 * conditions into a StringBuilder; they then append more conditions to the filter's
 * AdditionalFilter text, joined by "and". The lookup methods set AdditionalFilter the same way and
 * hand the filter to GetByFilter, and several conditions read CallAnalysisConfig.Instance, so
 * results depend on the configured provider.
 */
using Tortalor.Aquilon2.Core;
using System;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.CallAnalysis.Estimation;
using System.Collections.Generic;
using OBBELOR.Libs.Services.Tasks;
using System.Text;
using System.Data;
using DRADELIN.Base.Common.Transactions;
using System.Linq;
using DRADELIN.Base.Modules.Configs.CallAnalysis;
using DRADELIN.Base.Services.Interaction.CallAnalysis;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Users;
using DRADELIN.Base.Modules.DtoFactory.Telephony;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.CallAnalysis
{
	/// <summary>
	/// The base class is closed over CallAnalysisItem, so GetAll and GetByFilter here yield
	/// CallAnalysisItem rows. CreateFilter, AppendFilter and GetByFilter, which every query below
	/// relies on, are inherited from it and not defined in this class.
	/// </summary>
	public class CallAnalysisFactory : TaskBaseObjectFactory<CallAnalysisItem>
	{
		protected override bool OnlyCreatedDefault { get; } = true; 
		
		public CallAnalysisFactory() : base("call_analysis")
		{
		}


        /// <summary>
        /// Reads every record through the inherited GetAll. The optional transaction is handed to
        /// TransactionHelper.InTransaction together with the callback, so a caller that already
        /// holds a transaction can make this read part of it.
        /// </summary>
        public IEnumerable<CallAnalysisItem> GetList(IDbTransaction transaction = null)
        {
            // Starts as an empty list rather than null, so the method returns an empty sequence,
            // not null, if the callback never assigns the variable.
            IEnumerable<CallAnalysisItem> listResult = new List<CallAnalysisItem>();

            // The lambda captures listResult and replaces it with the result of GetAll, run on the
            // transaction t that the helper passes to the callback.
            TransactionHelper.InTransaction(t =>
            {
                listResult = GetAll(t);
            }, transaction);

            return listResult;
        }


        #region Параметры интерфейса
        /// <summary>
        /// Восстановление фильтра по параметрам клиента (для списков)
        /// </summary>
        /// <returns></returns>
        public override object RestoreCollectionFilter(string moduleId, List<long> aviableUserFilials, long currentUserFilial, 
            List<long> aviableUserCompanies, long currentUserId, List<string> currentUserRoles, Dictionary<string, string> filter, 
            int? pageNumber, int? pageSize, string sortProperty, SortModes orderDirection)
        {
            // Every parsed value starts as null, so a control that is absent from the filter
            // dictionary contributes no condition to the final filter. Values are only filled in
            // by the matching case in the loop below.
            string txtSmartFilter = null;
            DateTime? dateFrom = null, dateTo = null;
            List<User> ddlUsers = null;
            string ddlPrompt = null;
            bool? ddlConflict = null;
            // ddlLeader and ddlTargetCall hold the integer codes that the Russian option labels
            // are translated into further down, not the labels themselves; these codes are what
            // GetFilter writes into the condition text.
            int? ddlLeader = null, ddlTargetCall = null, txtDurationMin = null, txtDurationMax = null;
            int? txtSellProbMin = null, txtSellProbMax = null;
            // ddlTaskStatus is tri-state: null for no preference, and false or true for the two
            // statuses. It is turned into -1, 0 or 1 only at the final GetFilter call. The other
            // booleans on this line gate the numeric ranges after the loop.
            bool? ddlTaskStatus = null, chbDuration = null, chbSellProbability = null, chbConflict = null, chbTotalPoints = null;
            int? txtTotalPointsMin = null, txtTotalPointsMax = null, txtConflictMin = null, txtConflictMax = null;
            // Declared as lists of nullable enums because that is the parameter type GetFilter
            // takes. The parsing below only ever puts values into them, or leaves them null when
            // nothing was chosen.
            List<EstimationManager?> ddlEstimationManager = null;
            List<EstimationRop?> ddlEstimationRop = null;
            // The twenty question checkboxes and the min/max pairs declared in the following lines
            // share one rule. The checkbox decides whether its pair is used at all, and a used
            // pair becomes one QuestionNumericN entry of the questions dictionary built after the
            // loop.
            bool? chbQuestionNumeric1 = null, chbQuestionNumeric2 = null, chbQuestionNumeric3 = null, chbQuestionNumeric4 = null, chbQuestionNumeric5 = null, chbQuestionNumeric6 = null;
            bool? chbQuestionNumeric7 = null, chbQuestionNumeric8 = null, chbQuestionNumeric9 = null, chbQuestionNumeric10 = null, chbQuestionNumeric11 = null, chbQuestionNumeric12 = null;
            bool? chbQuestionNumeric13 = null, chbQuestionNumeric14 = null, chbQuestionNumeric15 = null, chbQuestionNumeric16 = null, chbQuestionNumeric17 = null, chbQuestionNumeric18 = null;
            bool? chbQuestionNumeric19 = null, chbQuestionNumeric20 = null;
            int? txtQuestionNumeric1Min = null, txtQuestionNumeric1Max = null, txtQuestionNumeric2Min = null, txtQuestionNumeric2Max = null, txtQuestionNumeric3Min = null, txtQuestionNumeric3Max = null;
            int? txtQuestionNumeric4Min = null, txtQuestionNumeric4Max = null, txtQuestionNumeric5Min = null, txtQuestionNumeric5Max = null, txtQuestionNumeric6Min = null, txtQuestionNumeric6Max = null;
            int? txtQuestionNumeric7Min = null, txtQuestionNumeric7Max = null, txtQuestionNumeric8Min = null, txtQuestionNumeric8Max = null, txtQuestionNumeric9Min = null, txtQuestionNumeric9Max = null;
            int? txtQuestionNumeric10Min = null, txtQuestionNumeric10Max = null, txtQuestionNumeric11Min = null, txtQuestionNumeric11Max = null, txtQuestionNumeric12Min = null, txtQuestionNumeric12Max = null;
            int? txtQuestionNumeric13Min = null, txtQuestionNumeric13Max = null, txtQuestionNumeric14Min = null, txtQuestionNumeric14Max = null, txtQuestionNumeric15Min = null, txtQuestionNumeric15Max = null;
            int? txtQuestionNumeric16Min = null, txtQuestionNumeric16Max = null, txtQuestionNumeric17Min = null, txtQuestionNumeric17Max = null, txtQuestionNumeric18Min = null, txtQuestionNumeric18Max = null;
            int? txtQuestionNumeric19Min = null, txtQuestionNumeric19Max = null, txtQuestionNumeric20Min = null, txtQuestionNumeric20Max = null;

            // Scratch list shared by the ddlUsers case and both estimation cases. Each case
            // overwrites it before reading it, so the order in which the dictionary yields its
            // keys does not change the result.
            List<long> longArr = null;
            // All users are loaded once, before the loop, so the ddlUsers case can turn the
            // selected ids into User objects without a separate lookup for each key.
            List<User> users = UserItemsFactory.Instance.GetUsers(true, true, null).ToList();
            // A key that matches no case is ignored. Dictionary keys are unique, so each control
            // is handled at most once and its value cannot be overwritten by a later key.
            foreach (var cid in filter.Keys)
            {
                var cmd = filter[cid];
                switch (cid)
                {
                    case "txtSmartFilter":
                        txtSmartFilter = cmd;
                        break;
                    case "dateFrom":
                        dateFrom = DtoUtils.RestoreDate(cmd);
                        break;
                    case "dateTo":
                        dateTo = DtoUtils.RestoreDate(cmd);
                        break;
                    case "ddlUsers":
                        // The stored value is a collection of user ids. Ids with no matching user
                        // are dropped without error; if none match, ddlUsers is an empty list and
                        // GetFilter adds no user condition, because it requires users.Any(). A
                        // null collection leaves ddlUsers null.
                        longArr = DtoUtils.RestoreLongCollection(cmd);
                        if (longArr != null)
                            ddlUsers = users
                                .Where(x => longArr.Contains(x.ID))
                                .ToList();
                        break;
                    case "ddlPrompt":
                        switch (cmd)
                        {
                            // "-1" clears the prompt choice, so GetFilter adds no prompt condition
                            // at all.
                            case "-1":
                                ddlPrompt = null;
                                break;
                            case "0":
                                // The empty string, not null, is what makes the first GetFilter
                                // overload write PromptId = '' instead of skipping the prompt
                                // condition, so the two values must stay distinct.
                                ddlPrompt = "";
                                break;
                            default:
                                var dayIndex=CommonTools.GetInt(cmd);
                                // Option "0" means "no prompt" and "-1" means "any", so a numeric
                                // choice n picks the n-th entry of FieldsMapping ordered by
                                // PromptID (1-based): choice 3 takes index 2. A value past the
                                // list length or below 1 leaves the prompt unset.
                                var promptMapping = CallAnalysisConfig.Instance.FieldsMapping.OrderBy(x => x.PromptID).ToList();
                                // The list is sorted by PromptID on each call, so the numbering
                                // follows ID order, not the order of the configuration. With three
                                // mappings, a value of "4" is past Count and yields null, the same
                                // as choosing "-1".
                                ddlPrompt = dayIndex >= 1 && dayIndex <= promptMapping.Count ? promptMapping[dayIndex - 1].PromptID : null;
                                break;
                        }
                        break;
                    case "ddlConflict":
                        // An unrecognised label matches no case and leaves ddlConflict null.
                        // GetFilter turns true into HasConflict = 1 and false into HasConflict =
                        // 0, and writes nothing for null.
                        switch (cmd)
                        {
                            case "неважно":
                                ddlConflict = null;
                                break;
                            case "Нет":
                                ddlConflict = false;
                                break;
                            case "Да":
                                ddlConflict = true;
                                break;
                        }
                        break;
                    case "ddlLeader":
                        // The labels become WhoIsLeader codes: "Оператор" gives 0, "Клиент" 1 and
                        // "На равных" 2. GetFilter tests leader >= 0, so null from "неважно" or an
                        // unknown label adds nothing, while code 0 still adds a condition.
                        switch (cmd)
                        {
                            case "неважно":
                                ddlLeader = null;
                                break;
                            case "Клиент":
                                ddlLeader = 1;
                                break;
                            case "Оператор":
                                ddlLeader = 0;
                                break;
                            case "На равных":
                                ddlLeader = 2;
                                break;
                        }
                        break;
                    case "ddlTargetCall":
                        // "Да" gives 0, "Нет" gives 1 and "Не определён" gives 2, written by
                        // GetFilter as TargetCall = n. Because 0 is a real choice, GetFilter tests
                        // isTargetCall >= 0 rather than > 0.
                        switch (cmd)
                        {
                            case "неважно":
                                ddlTargetCall = null;
                                break;
                            case "Да":
                                ddlTargetCall = 0;
                                break;
                            case "Нет":
                                ddlTargetCall = 1;
                                break;
                            case "Не определён":
                                ddlTargetCall = 2;
                                break;
                        }
                        break;
                    case "ddlTaskStatus":
                        // "В обработке" becomes false and "Готово" becomes true. At the GetFilter
                        // call these turn into TaskStatus = 0 and TaskStatus = 1, and null becomes
                        // -1, which GetFilter skips.
                        switch (cmd)
                        {
                            case "неважно":
                                ddlTaskStatus = null;
                                break;
                            case "В обработке":
                                ddlTaskStatus = false;
                                break;
                            case "Готово":
                                ddlTaskStatus = true;
                                break;
                        }
                        break;
                    case "chbDuration":
                        // The result of RestoreBoolValue is stored as it is; after the loop only a
                        // stored true keeps the duration bounds, while null and false both discard
                        // them.
                        chbDuration = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtDurationMin":
                        // When RestoreLongValue yields null the bound stays null. Otherwise the
                        // value is narrowed with Convert.ToInt32, which throws OverflowException
                        // for a number outside the Int32 range rather than wrapping it. Every
                        // min/max text box below follows the same pattern.
                        var txtDurationMin_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtDurationMin_ == null)
                            break;
                        txtDurationMin = Convert.ToInt32(txtDurationMin_);    
                        break;
                    case "txtDurationMax":
                        var ddlDurationMax_ = DtoUtils.RestoreLongValue(cmd);
                        if (ddlDurationMax_ == null)
                            break;
                        txtDurationMax = Convert.ToInt32(ddlDurationMax_);
                        break;
                    case "chbSellProbability":
                        chbSellProbability = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtSellProbMin":
                        // Same pattern as the duration bounds; the sell-probability bounds are
                        // later written to SellProbability without any scaling.
                        var txtSellProbMin_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtSellProbMin_ == null)
                            break;
                        txtSellProbMin = Convert.ToInt32(txtSellProbMin_);
                        break;
                    case "txtSellProbMax":
                        var txtSellProbMax_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtSellProbMax_ == null)
                            break;
                        txtSellProbMax = Convert.ToInt32(txtSellProbMax_);
                        break;
                    case "chbConflict":
                        chbConflict = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtConflictMin":
                        var txtConflictMin_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtConflictMin_ == null)
                            break;
                        txtConflictMin = Convert.ToInt32(txtConflictMin_);
                        break;
                    case "txtConflictMax":
                        var txtConflictMax_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtConflictMax_ == null)
                            break;
                        txtConflictMax = Convert.ToInt32(txtConflictMax_);
                        break;
                    case "chbTotalPoints":
                        chbTotalPoints = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtTotalPointsMin":
                        var txtTotalPointsMin_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtTotalPointsMin_ == null)
                            break;
                        txtTotalPointsMin = Convert.ToInt32(txtTotalPointsMin_);
                        break;
                    case "txtTotalPointsMax":
                        var txtTotalPointsMax_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtTotalPointsMax_ == null)
                            break;
                        txtTotalPointsMax = Convert.ToInt32(txtTotalPointsMax_);
                        break;
                    case "ddlEstimationManager":
                        // A null or empty collection leaves ddlEstimationManager null, so
                        // GetFilter adds no EstimationManager condition.
                        longArr = DtoUtils.RestoreLongCollection(cmd);
                        if (!(longArr?.Count > 0))
                            break;
                        // Each long is narrowed with an (int) cast and then cast to the enum, so a
                        // number with no named enum member is still kept and later appears as that
                        // number inside the IN list.
                        ddlEstimationManager = longArr.Select(x => (EstimationManager?)(EstimationManager)(int)x).ToList();
                        break;
                    case "ddlEstimationRop":
                        longArr = DtoUtils.RestoreLongCollection(cmd);
                        if (!(longArr?.Count > 0))
                            break;
                        // Same conversion as for the manager estimation, producing the list
                        // GetFilter turns into an EstimationRop IN condition.
                        ddlEstimationRop = longArr.Select(x => (EstimationRop?)(EstimationRop)(int)x).ToList();
                        break;
                    case "chbQuestionNumeric1":
                        chbQuestionNumeric1 = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtQuestionNumeric1Min":
                        var txtQuestionNumeric1Min_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric1Min_ == null)
                            break;
                        txtQuestionNumeric1Min = Convert.ToInt32(txtQuestionNumeric1Min_);
                        break;
                    case "txtQuestionNumeric1Max":
                        var txtQuestionNumeric1Max_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric1Max_ == null)
                            break;
                        txtQuestionNumeric1Max = Convert.ToInt32(txtQuestionNumeric1Max_);
                        break;
                    case "chbQuestionNumeric2":
                        chbQuestionNumeric2 = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtQuestionNumeric2Min":
                        var txtQuestionNumeric2Min_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric2Min_ == null)
                            break;
                        txtQuestionNumeric2Min = Convert.ToInt32(txtQuestionNumeric2Min_);
                        break;
                    case "txtQuestionNumeric2Max":
                        var txtQuestionNumeric2Max_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric2Max_ == null)
                            break;
                        txtQuestionNumeric2Max = Convert.ToInt32(txtQuestionNumeric2Max_);
                        break;
                    case "chbQuestionNumeric3":
                        chbQuestionNumeric3 = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtQuestionNumeric3Min":
                        var txtQuestionNumeric3Min_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric3Min_ == null)
                            break;
                        txtQuestionNumeric3Min = Convert.ToInt32(txtQuestionNumeric3Min_);
                        break;
                    case "txtQuestionNumeric3Max":
                        var txtQuestionNumeric3Max_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric3Max_ == null)
                            break;
                        txtQuestionNumeric3Max = Convert.ToInt32(txtQuestionNumeric3Max_);
                        break;
                    case "chbQuestionNumeric4":
                        chbQuestionNumeric4 = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtQuestionNumeric4Min":
                        var txtQuestionNumeric4Min_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric4Min_ == null)
                            break;
                        txtQuestionNumeric4Min = Convert.ToInt32(txtQuestionNumeric4Min_);
                        break;
                    case "txtQuestionNumeric4Max":
                        var txtQuestionNumeric4Max_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric4Max_ == null)
                            break;
                        txtQuestionNumeric4Max = Convert.ToInt32(txtQuestionNumeric4Max_);
                        break;
                    case "chbQuestionNumeric5":
                        chbQuestionNumeric5 = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtQuestionNumeric5Min":
                        var txtQuestionNumeric5Min_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric5Min_ == null)
                            break;
                        txtQuestionNumeric5Min = Convert.ToInt32(txtQuestionNumeric5Min_);
                        break;
                    case "txtQuestionNumeric5Max":
                        var txtQuestionNumeric5Max_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric5Max_ == null)
                            break;
                        txtQuestionNumeric5Max = Convert.ToInt32(txtQuestionNumeric5Max_);
                        break;
                    case "chbQuestionNumeric6":
                        chbQuestionNumeric6 = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtQuestionNumeric6Min":
                        var txtQuestionNumeric6Min_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric6Min_ == null)
                            break;
                        txtQuestionNumeric6Min = Convert.ToInt32(txtQuestionNumeric6Min_);
                        break;
                    case "txtQuestionNumeric6Max":
                        var txtQuestionNumeric6Max_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric6Max_ == null)
                            break;
                        txtQuestionNumeric6Max = Convert.ToInt32(txtQuestionNumeric6Max_);
                        break;
                    case "chbQuestionNumeric7":
                        chbQuestionNumeric7 = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtQuestionNumeric7Min":
                        var txtQuestionNumeric7Min_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric7Min_ == null)
                            break;
                        txtQuestionNumeric7Min = Convert.ToInt32(txtQuestionNumeric7Min_);
                        break;
                    case "txtQuestionNumeric7Max":
                        var txtQuestionNumeric7Max_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric7Max_ == null)
                            break;
                        txtQuestionNumeric7Max = Convert.ToInt32(txtQuestionNumeric7Max_);
                        break;
                    case "chbQuestionNumeric8":
                        chbQuestionNumeric8 = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtQuestionNumeric8Min":
                        var txtQuestionNumeric8Min_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric8Min_ == null)
                            break;
                        txtQuestionNumeric8Min = Convert.ToInt32(txtQuestionNumeric8Min_);
                        break;
                    case "txtQuestionNumeric8Max":
                        var txtQuestionNumeric8Max_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric8Max_ == null)
                            break;
                        txtQuestionNumeric8Max = Convert.ToInt32(txtQuestionNumeric8Max_);
                        break;
                    case "chbQuestionNumeric9":
                        chbQuestionNumeric9 = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtQuestionNumeric9Min":
                        var txtQuestionNumeric9Min_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric9Min_ == null)
                            break;
                        txtQuestionNumeric9Min = Convert.ToInt32(txtQuestionNumeric9Min_);
                        break;
                    case "txtQuestionNumeric9Max":
                        var txtQuestionNumeric9Max_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric9Max_ == null)
                            break;
                        txtQuestionNumeric9Max = Convert.ToInt32(txtQuestionNumeric9Max_);
                        break;
                    case "chbQuestionNumeric10":
                        chbQuestionNumeric10 = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtQuestionNumeric10Min":
                        var txtQuestionNumeric10Min_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric10Min_ == null)
                            break;
                        txtQuestionNumeric10Min = Convert.ToInt32(txtQuestionNumeric10Min_);
                        break;
                    case "txtQuestionNumeric10Max":
                        var txtQuestionNumeric10Max_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric10Max_ == null)
                            break;
                        txtQuestionNumeric10Max = Convert.ToInt32(txtQuestionNumeric10Max_);
                        break;
                    case "chbQuestionNumeric11":
                        chbQuestionNumeric11 = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtQuestionNumeric11Min":
                        var txtQuestionNumeric11Min_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric11Min_ == null)
                            break;
                        txtQuestionNumeric11Min = Convert.ToInt32(txtQuestionNumeric11Min_);
                        break;
                    case "txtQuestionNumeric11Max":
                        var txtQuestionNumeric11Max_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric11Max_ == null)
                            break;
                        txtQuestionNumeric11Max = Convert.ToInt32(txtQuestionNumeric11Max_);
                        break;
                    case "chbQuestionNumeric12":
                        chbQuestionNumeric12 = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtQuestionNumeric12Min":
                        var txtQuestionNumeric12Min_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric12Min_ == null)
                            break;
                        txtQuestionNumeric12Min = Convert.ToInt32(txtQuestionNumeric12Min_);
                        break;
                    case "txtQuestionNumeric12Max":
                        var txtQuestionNumeric12Max_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric12Max_ == null)
                            break;
                        txtQuestionNumeric12Max = Convert.ToInt32(txtQuestionNumeric12Max_);
                        break;
                    case "chbQuestionNumeric13":
                        chbQuestionNumeric13 = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtQuestionNumeric13Min":
                        var txtQuestionNumeric13Min_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric13Min_ == null)
                            break;
                        txtQuestionNumeric13Min = Convert.ToInt32(txtQuestionNumeric13Min_);
                        break;
                    case "txtQuestionNumeric13Max":
                        var txtQuestionNumeric13Max_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric13Max_ == null)
                            break;
                        txtQuestionNumeric13Max = Convert.ToInt32(txtQuestionNumeric13Max_);
                        break;
                    case "chbQuestionNumeric14":
                        chbQuestionNumeric14 = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtQuestionNumeric14Min":
                        var txtQuestionNumeric14Min_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric14Min_ == null)
                            break;
                        txtQuestionNumeric14Min = Convert.ToInt32(txtQuestionNumeric14Min_);
                        break;
                    case "txtQuestionNumeric14Max":
                        var txtQuestionNumeric14Max_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric14Max_ == null)
                            break;
                        txtQuestionNumeric14Max = Convert.ToInt32(txtQuestionNumeric14Max_);
                        break;
                    case "chbQuestionNumeric15":
                        chbQuestionNumeric15 = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtQuestionNumeric15Min":
                        var txtQuestionNumeric15Min_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric15Min_ == null)
                            break;
                        txtQuestionNumeric15Min = Convert.ToInt32(txtQuestionNumeric15Min_);
                        break;
                    case "txtQuestionNumeric15Max":
                        var txtQuestionNumeric15Max_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric15Max_ == null)
                            break;
                        txtQuestionNumeric15Max = Convert.ToInt32(txtQuestionNumeric15Max_);
                        break;
                    case "chbQuestionNumeric16":
                        chbQuestionNumeric16 = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtQuestionNumeric16Min":
                        var txtQuestionNumeric16Min_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric16Min_ == null)
                            break;
                        txtQuestionNumeric16Min = Convert.ToInt32(txtQuestionNumeric16Min_);
                        break;
                    case "txtQuestionNumeric16Max":
                        var txtQuestionNumeric16Max_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric16Max_ == null)
                            break;
                        txtQuestionNumeric16Max = Convert.ToInt32(txtQuestionNumeric16Max_);
                        break;
                    case "chbQuestionNumeric17":
                        chbQuestionNumeric17 = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtQuestionNumeric17Min":
                        var txtQuestionNumeric17Min_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric17Min_ == null)
                            break;
                        txtQuestionNumeric17Min = Convert.ToInt32(txtQuestionNumeric17Min_);
                        break;
                    case "txtQuestionNumeric17Max":
                        var txtQuestionNumeric17Max_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric17Max_ == null)
                            break;
                        txtQuestionNumeric17Max = Convert.ToInt32(txtQuestionNumeric17Max_);
                        break;
                    case "chbQuestionNumeric18":
                        chbQuestionNumeric18 = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtQuestionNumeric18Min":
                        var txtQuestionNumeric18Min_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric18Min_ == null)
                            break;
                        txtQuestionNumeric18Min = Convert.ToInt32(txtQuestionNumeric18Min_);
                        break;
                    case "txtQuestionNumeric18Max":
                        var txtQuestionNumeric18Max_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric18Max_ == null)
                            break;
                        txtQuestionNumeric18Max = Convert.ToInt32(txtQuestionNumeric18Max_);
                        break;
                    case "chbQuestionNumeric19":
                        chbQuestionNumeric19 = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtQuestionNumeric19Min":
                        var txtQuestionNumeric19Min_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric19Min_ == null)
                            break;
                        txtQuestionNumeric19Min = Convert.ToInt32(txtQuestionNumeric19Min_);
                        break;
                    case "txtQuestionNumeric19Max":
                        var txtQuestionNumeric19Max_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric19Max_ == null)
                            break;
                        txtQuestionNumeric19Max = Convert.ToInt32(txtQuestionNumeric19Max_);
                        break;
                    case "chbQuestionNumeric20":
                        chbQuestionNumeric20 = DtoUtils.RestoreBoolValue(cmd);
                        break;
                    case "txtQuestionNumeric20Min":
                        var txtQuestionNumeric20Min_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric20Min_ == null)
                            break;
                        txtQuestionNumeric20Min = Convert.ToInt32(txtQuestionNumeric20Min_);
                        break;
                    case "txtQuestionNumeric20Max":
                        var txtQuestionNumeric20Max_ = DtoUtils.RestoreLongValue(cmd);
                        if (txtQuestionNumeric20Max_ == null)
                            break;
                        txtQuestionNumeric20Max = Convert.ToInt32(txtQuestionNumeric20Max_);
                        break;
                }
            }

            // A range is kept only when its checkbox is stored as true; a missing or false box
            // drops its bounds.
            if (chbDuration != true)
            {
                txtDurationMin = null;
                txtDurationMax = null;
            }

            if (chbSellProbability != true)
            {
                txtSellProbMin = null;
                txtSellProbMax = null;
            }

            if (chbConflict != true)
            {
                txtConflictMin = null;
                txtConflictMax = null;
            }

            if (chbTotalPoints != true)
            {
                txtTotalPointsMin = null;
                txtTotalPointsMax = null;
            }

            // The keys are the literal column names QuestionNumeric1 to QuestionNumeric20, because
            // GetFilter writes each key straight into the condition text. Example:
            // chbQuestionNumeric3 true with bounds 2 and null adds the entry (2, null), which
            // later becomes "QuestionNumeric3 >= 2".
            var questions = new Dictionary<string, Tuple<int?, int?>>();
            // As with the four ranges above, a question range is used only when its checkbox is
            // explicitly true; a missing or false box drops that question entirely.
            if (chbQuestionNumeric1 == true)
                questions.Add("QuestionNumeric1", new Tuple<int?, int?>(txtQuestionNumeric1Min, txtQuestionNumeric1Max));
            if (chbQuestionNumeric2 == true)
                questions.Add("QuestionNumeric2", new Tuple<int?, int?>(txtQuestionNumeric2Min, txtQuestionNumeric2Max));
            if (chbQuestionNumeric3 == true)
                questions.Add("QuestionNumeric3", new Tuple<int?, int?>(txtQuestionNumeric3Min, txtQuestionNumeric3Max));
            if (chbQuestionNumeric4 == true)
                questions.Add("QuestionNumeric4", new Tuple<int?, int?>(txtQuestionNumeric4Min, txtQuestionNumeric4Max));
            if (chbQuestionNumeric5 == true)
                questions.Add("QuestionNumeric5", new Tuple<int?, int?>(txtQuestionNumeric5Min, txtQuestionNumeric5Max));
            if (chbQuestionNumeric6 == true)
                questions.Add("QuestionNumeric6", new Tuple<int?, int?>(txtQuestionNumeric6Min, txtQuestionNumeric6Max));
            if (chbQuestionNumeric7 == true)
                questions.Add("QuestionNumeric7", new Tuple<int?, int?>(txtQuestionNumeric7Min, txtQuestionNumeric7Max));
            if (chbQuestionNumeric8 == true)
                questions.Add("QuestionNumeric8", new Tuple<int?, int?>(txtQuestionNumeric8Min, txtQuestionNumeric8Max));
            if (chbQuestionNumeric9 == true)
                questions.Add("QuestionNumeric9", new Tuple<int?, int?>(txtQuestionNumeric9Min, txtQuestionNumeric9Max));
            if (chbQuestionNumeric10 == true)
                questions.Add("QuestionNumeric10", new Tuple<int?, int?>(txtQuestionNumeric10Min, txtQuestionNumeric10Max));
            if (chbQuestionNumeric11 == true)
                questions.Add("QuestionNumeric11", new Tuple<int?, int?>(txtQuestionNumeric11Min, txtQuestionNumeric11Max));
            if (chbQuestionNumeric12 == true)
                questions.Add("QuestionNumeric12", new Tuple<int?, int?>(txtQuestionNumeric12Min, txtQuestionNumeric12Max));
            if (chbQuestionNumeric13 == true)
                questions.Add("QuestionNumeric13", new Tuple<int?, int?>(txtQuestionNumeric13Min, txtQuestionNumeric13Max));
            if (chbQuestionNumeric14 == true)
                questions.Add("QuestionNumeric14", new Tuple<int?, int?>(txtQuestionNumeric14Min, txtQuestionNumeric14Max));
            if (chbQuestionNumeric15 == true)
                questions.Add("QuestionNumeric15", new Tuple<int?, int?>(txtQuestionNumeric15Min, txtQuestionNumeric15Max));
            if (chbQuestionNumeric16 == true)
                questions.Add("QuestionNumeric16", new Tuple<int?, int?>(txtQuestionNumeric16Min, txtQuestionNumeric16Max));
            if (chbQuestionNumeric17 == true)
                questions.Add("QuestionNumeric17", new Tuple<int?, int?>(txtQuestionNumeric17Min, txtQuestionNumeric17Max));
            if (chbQuestionNumeric18 == true)
                questions.Add("QuestionNumeric18", new Tuple<int?, int?>(txtQuestionNumeric18Min, txtQuestionNumeric18Max));
            if (chbQuestionNumeric19 == true)
                questions.Add("QuestionNumeric19", new Tuple<int?, int?>(txtQuestionNumeric19Min, txtQuestionNumeric19Max));
            if (chbQuestionNumeric20 == true)
                questions.Add("QuestionNumeric20", new Tuple<int?, int?>(txtQuestionNumeric20Min, txtQuestionNumeric20Max));

            // Arguments are positional against the first overload: the conflict bounds come before
            // ddlConflict and the sell-probability bounds, so reordering that overload's
            // parameters would silently misplace values here. The task status is folded to an int:
            // null gives -1, true gives 1, false gives 0.
            return GetFilter(dateFrom, dateTo, txtSmartFilter, ddlUsers, ddlPrompt, ddlTaskStatus == null ? -1 : ddlTaskStatus == true?1:0, ddlLeader, ddlTargetCall,
                txtDurationMin, txtDurationMax, txtConflictMin, txtConflictMax, ddlConflict, txtSellProbMin, txtSellProbMax, txtTotalPointsMin, txtTotalPointsMax, ddlEstimationManager, ddlEstimationRop,
                questions);
        }
        #endregion

        #region методы

        /// <summary>
        /// Получить CallAnalysisItem по id звонка
        /// </summary>
        /// <param name="callId">id звонка</param>
        /// <returns>CallAnalysisItem</returns>
        public CallAnalysisItem GetByCallId(long callId)
        {
            // The filter starts from CreateFilter, and AppendFilter writes an equality condition
            // for callId into sb, which is then added to AdditionalFilter.
            var f = CreateFilter();
            var sb = new StringBuilder();

            AppendFilter(f, sb, callId, null, Conditions.Equal, "callid", "CallId");
            f.AdditionalFilter += sb.ToString();

            // The query runs without a transaction, the whole result is materialised with ToList,
            // and only the first row is kept.
            var list = GetByFilter(f, null).ToList();
            // With no matching row FirstOrDefault returns the default value, null for a class
            // type; if several rows match, the first one GetByFilter returned wins.
            return list.FirstOrDefault();
        }


        /// <summary>
        /// Получение всех задач с внешними звонками
        /// </summary>
        /// <param name="sended">Флаг отправки во внешний источник: true - только отправленные, false - только неотправленные, null - все</param>
        /// <returns></returns>
        public List<CallAnalysisItem> GetExternalCallsAnalyses(bool? sended = null, IDbTransaction transaction = null)
        {
            // AppendFilter writes both conditions into sb, and sb is added to AdditionalFilter
            // only once, after both calls, so the second call can see what the first wrote.
            var f = CreateFilter();
            var sb = new StringBuilder();
            // Records whose ExternalSourceCallId equals "-1" are left out; the value is passed as
            // a string.
            AppendFilter(f, sb, "-1", null, Conditions.NotEqual, "ExternalSourceCallId", "ExternalSourceCallId");
            if (sended != null)
            {
                // true is written as "1" and false as "0"; with sended null this call is skipped
                // and records are returned whatever their SendedToExternalSourceSh value.
                AppendFilter(f, sb, sended.Value ? "1" : "0", null, Conditions.Equal, "SendedToExternalSourceSh", "SendedToExternalSourceSh");
            }
            f.AdditionalFilter += sb.ToString();

            // The query runs inside the given transaction.
            return GetByFilter(f, transaction).ToList();
        }

        /// <summary>
        /// Получение звонков по их внешним идентификаторам
        /// </summary>
        /// <param name="exIds"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
		public IEnumerable<CallAnalysisItem> GetByExternalCallIds(IEnumerable<long> exIds, IDbTransaction transaction = null)
		{
			// The filter and builder are created before the empty check, so an empty input still
			// calls CreateFilter but never reaches GetByFilter.
			var f = CreateFilter();
			var sb = new StringBuilder();

            // The ids are joined straight into an IN list. An empty sequence returns an empty
            // result.
            if (!exIds.Any())
                return new List<CallAnalysisItem>();
            // The ids are joined with commas into a numeric IN list: ids 12 and 34 give "
            // (ExternalCallId IN (12,34))", appended to whatever AdditionalFilter CreateFilter
            // produced. exIds is enumerated twice, once by Any and once by Join, and a null exIds
            // makes Any throw ArgumentNullException.
            sb.Append($" (ExternalCallId IN ({String.Join(",", exIds)}))");
            f.AdditionalFilter += sb.ToString();

            // Unlike GetExternalCallsAnalyses, the sequence from GetByFilter is returned as it is,
            // without ToList.
            return GetByFilter(f, transaction);
		}
		#endregion

		#region filter
		/// <summary>
		/// Получить фильтр для запросов по звонкам
		/// </summary>
		/// <param name="dateFrom">дата, с которой необходимо выбрать данные</param>
		/// <param name="dateTo">дата, по которую необходимо выбрать данные</param>
		/// <param name="smartFilterText">содержимое умного фильтра</param>
		/// <param name="users">пользователи, звонки которых необходимо выбрать</param>
		/// <param name="promptId">id галочки</param>
		/// <param name="taskStatus">флаг готовности отчёта</param>
		/// <param name="leader">флаг лидерства</param>
		/// <param name="isTargetCall">флаг целевого звонка</param>
		/// <param name="durationMin">Минимальная продолжительность</param>
		/// <param name="durationMax">Максимальная продолжительность</param>
		/// <param name="sellProbabilityMin">Минимальная вероятность продажи</param>
		/// <param name="sellProbabilityMax">Максимальная вероятность продажи</param>
		/// <param name="conflictMin">Минимальный уровень конфликтной ситуации</param>
		/// <param name="conflictMax">Максимальный уровень конфликтной ситуации</param>
		/// <param name="hasConflict">Флаг конфликтной ситуации</param>
		/// <returns></returns>
		public TaskFilter GetFilter(DateTime? dateFrom, DateTime? dateTo, string smartFilterText, IEnumerable<User> users, string promptId,
            int? taskStatus = null, int? leader = null, int? isTargetCall = null, int? durationMin = null, int? durationMax = null, 
            int? conflictMin = null, int? conflictMax = null, bool? hasConflict = null, 
            int? sellProbabilityMin = null, int? sellProbabilityMax = null, int? totalPointsMin = null, int? totalPointsMax = null,
            List<EstimationManager?> estimationManager = null, List<EstimationRop?> estimationRop = null,
            Dictionary<string, Tuple<int?, int?>> questions = null)
		{
			// Conditions are built in two stages: AppendFilter writes into sb, and sb is copied
			// into AdditionalFilter once the users condition has been added; every later condition
			// is appended to AdditionalFilter directly.
			var t = CreateFilter();
			var sb = new StringBuilder();

			AppendFilter(t, sb, smartFilterText, null, Conditions.Like, "text", "id", "CallId", "TaskId", "TaskIdString", "CallManagerFIO", "CallClientFIO", "CallContractName");
         
            // In this overload the provider condition always comes from CallAnalysisConfig, not
            // from an argument, so the filter is tied to the currently configured provider type.
            AppendFilter(t, sb, CallAnalysisConfig.Instance.ProviderType, null, Conditions.Equal, "ProviderType", "ProviderType");

            AppendFilter(t, sb, dateFrom, null, Conditions.GreaterOrEqual, "CallDateMin", "CallDate");
			// dateTo is moved one day forward before the LessOrEqual comparison. A dateTo at
			// midnight of a day D becomes midnight of D+1, so calls anywhere during D pass, and a
			// call stamped exactly at midnight of D+1 passes too.
			AppendFilter(t, sb, dateTo == null ? dateTo : dateTo.Value.AddDays(1), null, Conditions.LessOrEqual, "CallDateMax", "CallDate");
			
            // The users become a raw IN list of numeric ids. " AND " is added only when
            // AppendFilter has already written something into sb, so the text never starts with a
            // connector; an empty users sequence adds nothing.
            if ((users != null) && users.Any())
			{
				if (0 < sb.Length)
					sb.Append(" AND ");
                var ids = users.Select(x => x.ID).ToList();
                sb.Append($"(CallManagerId IN ({String.Join(",", ids)}))");
			}
			// From here each block adds " and " only when AdditionalFilter is already non-empty;
			// the joins made inside sb use " AND " instead.
			t.AdditionalFilter += sb.ToString();
            
			// A lifted comparison of a null int? with 0 is false, so both null and -1 skip the
			// condition, while 0 still adds TaskStatus = 0. The same rule holds for every >= 0
			// test that follows.
			if (taskStatus >= 0)
			{
				if (t.AdditionalFilter != "")
					t.AdditionalFilter += " and ";
				t.AdditionalFilter += String.Format("{0} = {1}", "TaskStatus", taskStatus);
			}

			if (leader >= 0)
			{
				if (t.AdditionalFilter != "")
					t.AdditionalFilter += " and ";
				t.AdditionalFilter += String.Format("{0} = {1}", "WhoIsLeader", leader);
			}

            // hasConflict null adds nothing; true and false become HasConflict = 1 and HasConflict
            // = 0.
            if (hasConflict!=null)
            {
                if (t.AdditionalFilter != "")
                    t.AdditionalFilter += " and ";
                int val = hasConflict == true ? 1 : 0;
                t.AdditionalFilter += String.Format("{0} = {1}", "HasConflict", val);
            }

            if (isTargetCall >= 0)
            {
                if (t.AdditionalFilter != "")
                    t.AdditionalFilter += " and ";
                t.AdditionalFilter += String.Format("{0} = {1}", "TargetCall", isTargetCall);
            }

            // The duration bounds are multiplied by 60000 before they are written. Example:
            // durationMin 3 gives "TalkDurationRedundancy >= 180000", and durationMax 10 gives
            // "TalkDurationRedundancy <= 600000".
            if (durationMin >= 0)
			{
				if (t.AdditionalFilter != "")
					t.AdditionalFilter += " and ";
				t.AdditionalFilter += String.Format("{0} >= {1}", "TalkDurationRedundancy", durationMin == null ? (int?)null : durationMin * 60000);
			}

			if (durationMax >= 0)
			{
				if (t.AdditionalFilter != "")
					t.AdditionalFilter += " and ";
				t.AdditionalFilter += String.Format("{0} <= {1}", "TalkDurationRedundancy", durationMax == null ? (int?)null : durationMax * 60000);
			}

			// Sell probability, total points and conflict bounds are written without scaling and
			// are inclusive at both ends: min 20 and max 80 give "SellProbability >= 20 and
			// SellProbability <= 80".
			if (sellProbabilityMin >= 0)
			{
				if (t.AdditionalFilter != "")
					t.AdditionalFilter += " and ";
				t.AdditionalFilter += String.Format("{0} >= {1}", "SellProbability", sellProbabilityMin);
			}

			if (sellProbabilityMax >= 0)
			{
				if (t.AdditionalFilter != "")
					t.AdditionalFilter += " and ";
				t.AdditionalFilter += String.Format("{0} <= {1}", "SellProbability", sellProbabilityMax);
			}

			if (totalPointsMin >= 0)
			{
				if (t.AdditionalFilter != "")
					t.AdditionalFilter += " and ";
				t.AdditionalFilter += String.Format("{0} >= {1}", "TotalPoints", totalPointsMin);
			}

			if (totalPointsMax >= 0)
			{
				if (t.AdditionalFilter != "")
					t.AdditionalFilter += " and ";
				t.AdditionalFilter += String.Format("{0} <= {1}", "TotalPoints", totalPointsMax);
			}

			if (conflictMin >= 0)
			{
				if (t.AdditionalFilter != "")
					t.AdditionalFilter += " and ";
				t.AdditionalFilter += String.Format("{0} >= {1}", "ConflictProbability", conflictMin);
			}

			if (conflictMax >= 0)
			{
				if (t.AdditionalFilter != "")
					t.AdditionalFilter += " and ";
				t.AdditionalFilter += String.Format("{0} <= {1}", "ConflictProbability", conflictMax);
			}
            
			// Задачи без галки - если была передана строка, состоящая из 0 символов
			if (promptId == "")
			{
				if (t.AdditionalFilter != "")
					t.AdditionalFilter += " and ";
				// An empty promptId selects the records with no prompt, which is how the "0"
				// option of the list screen reaches the query.
				t.AdditionalFilter += "PromptId = ''";
			}
			// Указана конкретная галка - если была передана не пустая строка
			else if (!string.IsNullOrEmpty(promptId))
			{
				if (t.AdditionalFilter != "")
					t.AdditionalFilter += " and ";

				// Single quotes are doubled before the value is wrapped in quotes, so a promptId
				// of a'b becomes PromptId = 'a''b'. A null promptId reaches neither branch and
				// adds nothing.
				t.AdditionalFilter += "PromptId = '" + promptId.Replace("'", "''") + "'";
			}

            if (estimationManager != null)
			{
                // The condition is written only if at least one entry has a value. Example:
                // entries with values 1 and 3 give "EstimationManager in (1,3)", using the enums'
                // integer values.
                if (estimationManager.Where(x => x.HasValue).Count() > 0)
                {
                    if (t.AdditionalFilter != "")
                        t.AdditionalFilter += " and ";
                    var ids = estimationManager.Select(x => (int)x.Value);
                    t.AdditionalFilter += "EstimationManager in (" + String.Join(",", ids) + ")";
                }
			}

            if (estimationRop != null)
            {
                // Same rule as for the manager estimation: at least one entry must hold a value,
                // and the integer values are written into an EstimationRop IN list.
                if (estimationRop.Where(x => x.HasValue).Count() > 0)
                {
                    if (t.AdditionalFilter != "")
                        t.AdditionalFilter += " and ";
                    var ids = estimationRop.Select(x => (int)x.Value);
                    t.AdditionalFilter += "EstimationRop in (" + String.Join(",", ids) + ")";
                }
            }

            // Each dictionary key is inserted unquoted as the column name, and each bound present
            // adds its own condition with an inclusive comparison.
            if (questions != null && questions.Any())
            {
                foreach(var q in questions.Keys)
                {
                    // Question bounds are tested with > 0 rather than >= 0, so a bound of 0 adds
                    // nothing: the entry (0, 5) for QuestionNumeric3 yields only "QuestionNumeric3
                    // <= 5".
                    if (questions[q].Item1 > 0)
                    {
                        if (t.AdditionalFilter != "")
                            t.AdditionalFilter += " and ";
                        t.AdditionalFilter += String.Format("{0} >= {1}", q, questions[q].Item1);
                    }

                    if (questions[q].Item2 > 0)
                    {
                        if (t.AdditionalFilter != "")
                            t.AdditionalFilter += " and ";
                        t.AdditionalFilter += String.Format("{0} <= {1}", q, questions[q].Item2);
                    }
                }
                
            }

            // Only the filter is returned; no query is run here.
            return t;
		}

        /// <summary>
        /// Получить фильтр для запросов по звонкам
        /// </summary>
        /// <param name="dateFrom">дата, с которой необходимо выбрать данные</param>
        /// <param name="dateTo">дата, по которую необходимо выбрать данные</param>
        /// <param name="smartFilterText">содержимое умного фильтра</param>
        /// <param name="users">пользователи, звонки которых необходимо выбрать</param>
        /// <param name="promptId">id галочки</param>
        /// <param name="taskStatus">флаг готовности отчёта</param>
        /// <param name="providerType">тип поставщика анализа</param>
        /// <param name="leader">флаг лидерства</param>
        /// <param name="durationMin">Минимальная продолжительность</param>
        /// <param name="durationMax">Максимальная продолжительность</param>
        /// <param name="sellProbabilityMin">Минимальная вероятность продажи</param>
        /// <param name="sellProbabilityMax">Максимальная вероятность продажи</param>
        /// <param name="contactEstablishedMin">Минимальный уровень установления контакта</param>
        /// <param name="contactEstablishedMax">Максимальный уровень установления контакта</param>
        /// <param name="needsMin">Минимальный уровень выявления потребностей</param>
        /// <param name="needsMax">Максимальный уровень выявления потребностей</param>
        /// <param name="painMin">Минимальный уровень выявления проблем</param>
        /// <param name="painMax">Максимальный уровень выявления проблем</param>
        /// <param name="presentMin">Минимальный уровень презентации</param>
        /// <param name="presentMax">Максимальный уровень презентации</param>
        /// <param name="objectionsMin">Минимальный уровень работы с возражениями</param>
        /// <param name="objectionsMax">Максимальный уровень работы с возражениями</param>
        /// <param name="conflictMin">Минимальный уровень конфликтной ситуации</param>
        /// <param name="conflictMax">Максимальный уровень конфликтной ситуации</param>
        /// <param name="hasConflict">Флаг конфликтной ситуации</param>
        /// <returns></returns>
        public TaskFilter GetFilter(string smartFilterText, DateTime? dateFrom, DateTime? dateTo, IEnumerable<User> users, string promptId,
            int? taskStatus = null, CallAnalysisProviderTypes? providerType = null, int? leader = null,
            bool? hasConflict = null,
            int? sellProbabilityMin = null, int? sellProbabilityMax = null, int? contactEstablishedMin = null, int? contactEstablishedMax = null,
            int? needsMin = null, int? needsMax = null, int? painMin = null, int? painMax = null, int? presentMin = null, int? presentMax = null, int? objectionsMin = null, int? objectionsMax = null,
            int? conflictMin = null, int? conflictMax = null, int? durationMin = null, int? durationMax = null)
        {
            // Compared with the first overload, the provider type comes from an optional argument,
            // an empty promptId adds no condition, and the score, leader and conflict arguments
            // are written to QuestionNumeric columns instead of named columns.
            var t = CreateFilter();
            var sb = new StringBuilder();

            AppendFilter(t, sb, 
                smartFilterText, null, Conditions.Like, "text", 
                "id", "CallId", "TaskId", "TaskIdString", "CallManagerFIO", "CallClientFIO", "CallContractName"
                );

            // The enum is written as its integer value; with providerType null no provider
            // condition is added, so records of every provider can match.
            if (providerType != null)
            {
                AppendFilter(t, sb, (int)providerType.Value, null, Conditions.Equal, "ProviderType", "ProviderType");
            }

            AppendFilter(t, sb, dateFrom, null, Conditions.GreaterOrEqual, "CallDateMin", "CallDate");
            // Same one-day shift as in the first overload: the upper date bound is the start of
            // the day after dateTo, compared inclusively.
            AppendFilter(t, sb, dateTo == null ? dateTo : dateTo.Value.AddDays(1), null, Conditions.LessOrEqual, "CallDateMax", "CallDate");

            if ((users != null) && users.Any())
            {
                if (0 < sb.Length)
                    sb.Append(" AND ");
                var ids = users.Select(x => x.ID).ToList();
                sb.Append($"(CallManagerId IN ({String.Join(",", ids)}))");
            }
            t.AdditionalFilter += sb.ToString();

            if (taskStatus >= 0)
            {
                if (t.AdditionalFilter != "")
                    t.AdditionalFilter += " and ";
                t.AdditionalFilter += String.Format("TaskStatus = {0}", taskStatus);
            }

            // The duration bounds use the same factor of 60000 as the first overload, so 5 becomes
            // "TalkDurationRedundancy >= 300000".
            if (durationMin >= 0)
            {
                if (t.AdditionalFilter != "")
                    t.AdditionalFilter += " and ";
                t.AdditionalFilter += String.Format("{0} >= {1}", "TalkDurationRedundancy", durationMin == null ? (int?)null : durationMin * 60000);
            }

            if (durationMax >= 0)
            {
                if (t.AdditionalFilter != "")
                    t.AdditionalFilter += " and ";
                t.AdditionalFilter += String.Format("{0} <= {1}", "TalkDurationRedundancy", durationMax == null ? (int?)null : durationMax * 60000);
            }

            // IsNullOrEmpty means an empty promptId adds nothing here, whereas the first overload
            // turns it into PromptId = ''.
            if (!String.IsNullOrEmpty(promptId))
            {
                if (t.AdditionalFilter != "")
                    t.AdditionalFilter += " and ";

                t.AdditionalFilter += "PromptId = '" + promptId.Replace("'", "''") + "'";
            }

            // The configured provider, not the providerType argument, decides whether this block
            // runs; for any other configured provider every score, leader and conflict argument is
            // ignored. Inside, sell probability maps to QuestionNumeric1, contact to 2, needs to
            // 3, pain to 4, presentation to 5, objections to 6 and the conflict level to 9.
            if (CallAnalysisConfig.Instance.ProviderType == CallAnalysisProviderTypes.RechkaAI ||
                CallAnalysisConfig.Instance.ProviderType == CallAnalysisProviderTypes.XReCall)
            {
                if (sellProbabilityMin >= 0)
                {
                    if (t.AdditionalFilter != "")
                        t.AdditionalFilter += " and ";
                    t.AdditionalFilter += String.Format("QuestionNumeric1 >= {0}", sellProbabilityMin);
                }

                if (sellProbabilityMax >= 0)
                {
                    if (t.AdditionalFilter != "")
                        t.AdditionalFilter += " and ";
                    t.AdditionalFilter += String.Format("QuestionNumeric1 <= {0}", sellProbabilityMax);
                }

                if (contactEstablishedMin >= 0)
                {
                    if (t.AdditionalFilter != "")
                        t.AdditionalFilter += " and ";
                    t.AdditionalFilter += String.Format("QuestionNumeric2 >= {0}", contactEstablishedMin);
                }

                if (contactEstablishedMax >= 0)
                {
                    if (t.AdditionalFilter != "")
                        t.AdditionalFilter += " and ";
                    t.AdditionalFilter += String.Format("QuestionNumeric2 <= {0}", contactEstablishedMax);
                }

                if (needsMin >= 0)
                {
                    if (t.AdditionalFilter != "")
                        t.AdditionalFilter += " and ";
                    t.AdditionalFilter += String.Format("QuestionNumeric3 >= {0}", needsMin);
                }

                if (needsMax >= 0)
                {
                    if (t.AdditionalFilter != "")
                        t.AdditionalFilter += " and ";
                    t.AdditionalFilter += String.Format("QuestionNumeric3 <= {0}", needsMax);
                }

                if (painMin >= 0)
                {
                    if (t.AdditionalFilter != "")
                        t.AdditionalFilter += " and ";
                    t.AdditionalFilter += String.Format("QuestionNumeric4 >= {0}", painMin);
                }

                if (painMax >= 0)
                {
                    if (t.AdditionalFilter != "")
                        t.AdditionalFilter += " and ";
                    t.AdditionalFilter += String.Format("QuestionNumeric4 <= {0}", painMax);
                }

                if (presentMin >= 0)
                {
                    if (t.AdditionalFilter != "")
                        t.AdditionalFilter += " and ";
                    t.AdditionalFilter += String.Format("QuestionNumeric5 >= {0}", presentMin);
                }

                if (presentMax >= 0)
                {
                    if (t.AdditionalFilter != "")
                        t.AdditionalFilter += " and ";
                    t.AdditionalFilter += String.Format("QuestionNumeric5 <= {0}", presentMax);
                }

                if (objectionsMin >= 0)
                {
                    if (t.AdditionalFilter != "")
                        t.AdditionalFilter += " and ";
                    t.AdditionalFilter += String.Format("QuestionNumeric6 >= {0}", objectionsMin);
                }

                if (objectionsMax >= 0)
                {
                    if (t.AdditionalFilter != "")
                        t.AdditionalFilter += " and ";
                    t.AdditionalFilter += String.Format("QuestionNumeric6 <= {0}", objectionsMax);
                }

                // The leader code is matched against QuestionNumeric7 here, not WhoIsLeader as in
                // the first overload, and 0 still adds a condition because the test is >= 0.
                if (leader >= 0)
                {
                    if (t.AdditionalFilter != "")
                        t.AdditionalFilter += " and ";
                    t.AdditionalFilter += String.Format("QuestionNumeric7 = {0}", leader);
                }

                // The conflict flag is stored in QuestionNumeric8 for these providers: true gives
                // "QuestionNumeric8 = 1", false gives "QuestionNumeric8 = 0", and null adds
                // nothing.
                if (hasConflict != null)
                {
                    if (t.AdditionalFilter != "")
                        t.AdditionalFilter += " and ";
                    t.AdditionalFilter += "QuestionNumeric8 = " + (hasConflict.Value ? "1" : "0");
                }

                if (conflictMin >= 0)
                {
                    if (t.AdditionalFilter != "")
                        t.AdditionalFilter += " and ";
                    t.AdditionalFilter += String.Format("QuestionNumeric9 >= {0}", conflictMin);
                }

                if (conflictMax >= 0)
                {
                    if (t.AdditionalFilter != "")
                        t.AdditionalFilter += " and ";
                    t.AdditionalFilter += String.Format("QuestionNumeric9 <= {0}", conflictMax);
                }
            }

            // As in the first overload, only the filter is returned and no query is run.
            return t;
        }

        /// <summary>
        /// Получение необработанных задач
        /// </summary>
        /// <param name="provider">Тип провайдера (пока только Rechka или XReCall)</param>
        /// <param name="tran"></param>
        /// <returns></returns>
        public List<CallAnalysisItem> GetUnfinishedTasks(CallAnalysisProviderTypes provider, IDbTransaction tran = null)
        {
            var f = CreateFilter();
            // AdditionalFilter is assigned with = rather than appended to, so any text
            // CreateFilter put there is replaced by the provider condition.
            f.AdditionalFilter = String.Format("{0} = {1}", "ProviderType", (int) provider);
            // RechkaAI records count as unfinished only with TaskStatus 0, while XReCall records
            // count with 0 or 1 (TaskStatus < 2). For XReCall the text becomes "ProviderType = n
            // AND TaskStatus < 2", with n the enum's integer value; any other provider gets only
            // the provider condition, so all its records come back.
            if (provider == CallAnalysisProviderTypes.RechkaAI)
                f.AdditionalFilter += " AND TaskStatus = 0";
            if (provider == CallAnalysisProviderTypes.XReCall)
                f.AdditionalFilter += " AND TaskStatus < 2";

            var l = GetByFilter(f, tran);
            // A null result from GetByFilter is passed on as null rather than turned into an empty
            // list, so callers must check for it.
            if (l == null)
                return null;
            return l.ToList();
        }
        #endregion

        /// <summary>
        /// Creates a new TelephonyDtoFactory on every call; no instance is cached by this class.
        /// </summary>
        public override BaseDtoFactory GetDtoFactory()
        {
            return new TelephonyDtoFactory();
        }
    }
}
