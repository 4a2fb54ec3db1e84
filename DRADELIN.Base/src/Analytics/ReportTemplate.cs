/*
 * Defines a report as a tree of variables together with a period, auto-generation settings,
 * comma-separated codes of linked reports and a user filter; it is stored as JSON. Calculation
 * goes in this order: SetPeriod, then CalculateBeginValue, then CalculateResult.
 * CalculateBeginValue loads the linked reports for the same period and, when category variables
 * exist, the payments and calculations for the period. CalculateResult passes each variable the
 * flattened variables, the linked report variables and the global vars, and marks the template as
 * generated. ResetBeginValue undoes this.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DRADELIN.Base.Analytics
{
    public class SubItemValue
    {
        public string Title { get; set; } = "";

        public decimal CalculatedValue { get; set; }

        public decimal ResultValue { get; set; }
    }

    public class ReportTemplate
    {
        public string Id { get; set; } = "";


        public string Title { get; set; } = "";


        [JsonIgnore]
        public string DisplayName { get; set; } = "";


        public string Description { get; set; } = "";


        public DateTime BeginDate { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;


        public DateTime EndDate { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;


        public DateTime AutoGenerateBeginDate { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;


        public Metrics.Periods.TimeSpanPeriodType AutoGeneratePeriod { get; set; } = Metrics.Periods.TimeSpanPeriodType.Day;


        public bool Generate { get; set; }


        public ReportTypes ReportType { get; set; }

        public bool AutoGenerate { get; set; }


        public string ReportCode { get; set; } = "";

        public string LinkedReportsIds { get; set; } = "";

        public List<string> LinkedReportsIdsList
        {
            get 
            {
                var result = new List<string>();
                if (!string.IsNullOrEmpty(LinkedReportsIds))
                {
                    // Example: "ab, cd,,ef" gives AB, CD, EF. Empty pieces are dropped, and each
                    // code is trimmed and uppercased.
                    return LinkedReportsIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.ToUpper().Trim()).ToList();
                }
                else 
                {
                    return result;
                }
            }
            set 
            {
                if (value != null && value.Count > 0)
                {
                    // Codes are joined as given, without trimming or uppercasing; a null or empty
                    // list clears the string.
                    LinkedReportsIds = string.Join(",", value);
                }
                else 
                {
                    LinkedReportsIds = "";
                }
            }
        }

        public List<string> UserRoleIds { get; set; } = new List<string>();


        public long UserIdForFiltering { get; set; } = -1;


        public string UserNameForFiltering { get; set; } = "";


        [JsonIgnore]
        public List<ReportTemplate> ChildReports { get; set; } = new List<ReportTemplate>();


        public List<Variable> Variables = new List<Variable>();

        /// <summary>
        /// Variables are copied through Variable.Clone, but the clone shares the same UserRoleIds
        /// list instance. DisplayName, ChildReports and the cached linked templates are not copied.
        /// </summary>
        public ReportTemplate Clone() 
        {
            var t = new ReportTemplate();
            t.Id = Id;
            t.ReportCode = ReportCode;
            t.Title = Title;
            t.ReportType = ReportType;
            t.UserRoleIds = UserRoleIds;
            t.LinkedReportsIds = LinkedReportsIds;
            t.UserIdForFiltering = UserIdForFiltering;
            t.UserNameForFiltering = UserNameForFiltering;
            t.Description = Description;
            t.BeginDate = BeginDate;
            t.EndDate = EndDate;
            t.AutoGenerate = AutoGenerate;
            t.AutoGenerateBeginDate = AutoGenerateBeginDate;
            t.AutoGeneratePeriod = AutoGeneratePeriod;

            t.Variables = new List<Variable>();

            t.Variables.AddRange(Variables.Select(x => x.Clone()).ToList());

            t.Generate = this.Generate;

            return t;

        }

        #region linked Templates

        /// <summary>
        /// Filled by the first GetLinkedTemplateObjects call and never refreshed, so later edits to
        /// LinkedReportsIds have no effect on it.
        /// </summary>
        [JsonIgnore] private List<TemplateContainer> _linkedTemplates { get; set; }

        public List<TemplateContainer> GetLinkedTemplateObjects() 
        {
            if (_linkedTemplates == null)
            {
                if (!string.IsNullOrEmpty(LinkedReportsIds))
                {
                    _linkedTemplates = new List<TemplateContainer>();

                    var list = AnalyticsFactory.GetTemplates();

                    foreach (var linkedId in LinkedReportsIdsList)
                    {
                        // The uppercased code is compared exactly with each template's ReportCode,
                        // so templates with lowercase codes never match. Codes with no matching
                        // template are skipped.
                        var t = list.FirstOrDefault(x => x.Template.ReportCode == linkedId);
                        if (t != null)
                        {
                            _linkedTemplates.Add(t);
                        }
                    }
                }
                else 
                {
                    _linkedTemplates = new List<TemplateContainer>();
                }
            }

            return _linkedTemplates;
        }

        #endregion

        public List<Variable> GetPlaneVariablesList() 
        {
            var vars = new List<Variable>();

            foreach (var v in Variables) 
            {
                vars.AddRange(v.GetPlaneVariablesList(true));
            }

            return vars;
        }

        #region linked reports 

        protected List<ReportContainer> _linkedReports = new List<ReportContainer>();

        /// <summary>
        /// Keyed by the linked report's group id, each entry pairs the report with its flattened
        /// variables. It is rebuilt by every CalculateBeginValue call, and CalculateResult reads
        /// it, so it must run after CalculateBeginValue.
        /// </summary>
        protected Dictionary<long, KeyValuePair<ReportContainer, List<Variable>>> _linkedVariables = new Dictionary<long, KeyValuePair<ReportContainer, List<Variable>>>();

        #endregion

        public void CalculateBeginValue(IDbTransaction transaction)
        {
            #region linked reports 

            _linkedVariables = new Dictionary<long, KeyValuePair<ReportContainer, List<Variable>>>();
            _linkedReports = new List<ReportContainer>();

            if (LinkedReportsIdsList.Count > 0)
            {
                var linkedTemplates = GetLinkedTemplateObjects();

                foreach (var t in linkedTemplates)
                {
                    var reports = AnalyticsFactory.GetReports(t.GroupID, BeginDate, EndDate, -1, transaction);
                    if (reports.Count > 0)
                    {
                        // Only the first report that the linked template's group has for this
                        // exact period is used; a template with none contributes nothing. A code
                        // listed twice adds the same group id twice, and Add then throws.
                        var r = reports.First();

                        _linkedReports.Add(r);
                        _linkedVariables.Add(r.GroupId, new KeyValuePair<ReportContainer, List<Variable>>(r, r.Report.GetPlaneVariablesList()));
                    }
                }
            }

            #endregion

            List<DRADELIN.Base.Calculations.CalculationInfo> calculations = new List<DRADELIN.Base.Calculations.CalculationInfo>();
            List<DRADELIN.Base.Payments.PayTask> operations = new List<DRADELIN.Base.Payments.PayTask>();

            // Only top-level variables are checked for the Category type.
            var cats = Variables.Where(x => x.VariableType == VariableTypes.Category).ToList();
            if (cats.Count > 0)
            {
                DateTime bd = BeginDate;
                DateTime ed = EndDate;

                foreach (var v in cats)
                {
                    var categorySettings = v.Settings as VariableCategorySettings;
                    if (categorySettings != null)
                    {
                        // Any category that ignores the begin date makes the load start at
                        // MinSystemDate; the search stops at the first such category.
                        if (categorySettings.IgnoreBeginDate)
                        {
                            bd = OBBELOR.Libs.DateTime2.MinSystemDate;
                            break;
                        }
                    }
                }

                bool CategoryFound = false;

                foreach (var v in cats)
                {
                    if (v.VariableType == VariableTypes.Category)
                    {
                        CategoryFound = true;
                    }
                    var categorySettings = v.Settings as VariableCategorySettings;
                    if (categorySettings != null)
                    {
                        if (categorySettings.IgnoreEndDate)
                        {
                            ed = OBBELOR.Libs.DateTime2.MinSystemDate;
                            break;
                        }
                    }
                }

                if (CategoryFound)
                {
                    // Payments and calculations are loaded once for the whole template and shared
                    // by every variable below. Without categories both lists stay empty.
                    operations = new DRADELIN.Base.Payments.PaymentItemsFactory().GetPaysAll(DRADELIN.Base.Money.MoneyDirection.Undefined, -1, bd, ed, OBBELOR.Libs.Services.Tasks.TaskStates.Undefined, null, -1, -1, -1, -1, 1, "", null, -1, -1, transaction);
                    calculations = new DRADELIN.Base.Calculations.CalculationItemsFactory().GetCalculations(DRADELIN.Base.Money.MoneyDirection.Undefined, null, bd, ed, -1, null, -1, 1, "", null, -1, -1, transaction);
                }
            }

            foreach (var variable in Variables)
            {
                var error = "";

                // The first variable that fails throws its error text. Variables processed before
                // it keep their computed begin values.
                if (!variable.CalculateBeginValue(UserIdForFiltering, calculations, operations, transaction, out error))
                {
                    throw new Exception(error);
                }
            }
        }

        public void SetContext(object data)
        {
            foreach (var variable in Variables)
            {
                variable.ContextData = data;
            }
        }

        public void CalculateResult(IGlobalVars globalVars, IDbTransaction transaction) 
        {
            // Built once before the loop, so every variable receives the same flattened list,
            // nested variables included.
            var listVars = GetPlaneVariablesList();

            foreach (var variable in Variables)
            {
                var error = "";

                if (!variable.CalculateResult(listVars, _linkedVariables, globalVars, transaction, out error))
                {
                    throw new Exception(error);
                }
            }

            // Reached only when every variable succeeded.
            Generate = true;
        }

        public void ResetBeginValue()
        {
            Generate = false;

            foreach (var variable in Variables)
            {
                variable.ResetBeginValue();
            }
        }

        public void SetPeriod(DateTime beginDate, DateTime endDate)
        {
            // The time part is dropped, so 15:30 becomes midnight of the same day. Variables
            // receive these truncated dates.
            this.BeginDate = beginDate.Date;
            this.EndDate = endDate.Date;

            foreach (var variable in Variables)
            {
                variable.SetPeriod(this.BeginDate, this.EndDate);
            }
        }
    }
}
