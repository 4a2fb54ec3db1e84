/*
 * Describes the lines of an analytics report as a tree of Variable objects and computes their
 * values in two passes. CalculateBeginValue fills CalculatedValue for Value and Category lines,
 * from the entered amount and from accrual or payment lists filtered by category, user and period.
 * CalculateResult then turns those into ResultValue: it sums children for Aggregate, asks
 * IGlobalVars for Metrica and evaluates Formula text with mXparser after replacing %code%
 * placeholders. CalculateResult reads CalculatedValue, so it must run after CalculateBeginValue.
 * SetPeriod and ResetBeginValue clear the per-instance flag that otherwise makes a repeated
 * CalculateResult return the stored value.
 */
using Newtonsoft.Json;
using OBBELOR.Libs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Money;
using DRADELIN.Base.Payments;

namespace DRADELIN.Base.Analytics
{
    /// <summary>
    /// Settings of a category variable: the money categories summed over the report period.
    /// </summary>
    public class VariableCategorySettings
    {
        /// <summary>
        /// Matched against each item's CategoryId; an empty list selects no money, so the category
        /// sum is 0.
        /// </summary>
        public List<long> CategoryIds { get; set; } = new List<long>();

        /// <summary>
        /// true sums accruals (calculations), false sums payments.
        /// </summary>
        public bool UseCalculations { get; set; }

        /// <summary>
        /// Money before the report's begin date is counted too.
        /// </summary>
        public bool IgnoreBeginDate { get; set; }

        /// <summary>
        /// Money after the report's end date is counted too.
        /// </summary>
        public bool IgnoreEndDate { get; set; }
    }

    /// <summary>
    /// Settings of a formula variable: the expression, where %code% stands for the value of the
    /// report variable with that code, %reportcode.code% for a variable of a linked report and
    /// %name% for an outer (global) variable.
    /// </summary>
    public class VariableFormulaSettings
    {
        public string Formula { get; set; } = "";
    }

    /// <summary>
    /// A variable (line) of an analytics report. Value: entered by hand (InitialValue); Category:
    /// sum of money of the chosen categories; Formula: expression over other variables;
    /// Aggregate: sum of its child variables; Metrica: outer variable named by Code; Group: a
    /// titled container of child variables; Separator: no value.
    /// </summary>
    public class Variable
    {
        public string Id { get; set; } = "";

        /// <summary>
        /// Formulas compare codes lower-cased inside %...%, so a reference matches regardless of
        /// case; a variable with an empty Code can never be referenced.
        /// </summary>
        public string Code { get; set; } = "";

        public string Title { get; set; } = "";

        public VariableTypes VariableType { get; set; } = VariableTypes.Untyped;

        /// <summary>
        /// TypeNameHandling.Auto writes the concrete settings class into the JSON, so Clone and
        /// stored reports read back a VariableCategorySettings or VariableFormulaSettings rather
        /// than a plain JSON object.
        /// </summary>
        [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
        public object Settings { get; set; }

        /// <summary>
        /// For Value this is the whole value; for Category it is added to the summed money.
        /// </summary>
        public decimal InitialValue { get; set; }

        public decimal CalculatedValue { get; set; }

        /// <summary>
        /// CalculateResult does not touch this for Group, Separator and Untyped, so after
        /// ResetBeginValue those stay 0.
        /// </summary>
        public decimal ResultValue { get; set; }

        public List<SubItemValue> SubItems { get; set; } = new List<SubItemValue>();

        /// <summary>
        /// A value at or below MinSystemDate means no lower bound when summing category money;
        /// EndDate works the same way for the upper bound.
        /// </summary>
        public DateTime BeginDate { get; set; } = DateTime2.MinSystemDate;

        public DateTime EndDate { get; set; } = DateTime2.MinSystemDate;

        public List<Variable> Variables { get; set; } = new List<Variable>();

        /// <summary>
        /// Not serialized; Clone copies the reference by hand, so the copy shares the same object.
        /// </summary>
        [JsonIgnore]
        public object ContextData { get; set; }

        /// <summary>
        /// Memo flag: once set, CalculateResult returns at once with the stored ResultValue until
        /// SetPeriod, ResetBeginValue or CalculateBeginValue clears it.
        /// </summary>
        [JsonIgnore]
        private bool _resultCalculated;

        /// <summary>
        /// Set while this variable's result is being computed; finding it already set means a
        /// formula refers back to itself through other variables.
        /// </summary>
        [JsonIgnore]
        private bool _inCalculation;

        public Variable Clone()
        {
            // Json.NET skips private fields by default, so the copy starts with both calculation
            // flags false and must be calculated anew.
            var v = (Variable)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(this), typeof(Variable));
            v.ContextData = ContextData;
            return v;
        }

        /// <summary>
        /// Depth-first with each parent before its children: A with children B (which holds C) and
        /// D gives A, B, C, D.
        /// </summary>
        public List<Variable> GetPlaneVariablesList(bool includeSelf)
        {
            var result = new List<Variable>();
            if (includeSelf)
            {
                result.Add(this);
            }

            foreach (var v in Variables)
            {
                result.AddRange(v.GetPlaneVariablesList(true));
            }

            return result;
        }

        public void SetPeriod(DateTime beginDate, DateTime endDate)
        {
            BeginDate = beginDate;
            EndDate = endDate;
            _resultCalculated = false;

            foreach (var v in Variables)
            {
                v.SetPeriod(beginDate, endDate);
            }
        }

        public void ResetBeginValue()
        {
            CalculatedValue = 0;
            ResultValue = 0;
            SubItems = new List<SubItemValue>();
            _resultCalculated = false;

            foreach (var v in Variables)
            {
                v.ResetBeginValue();
            }
        }

        /// <summary>
        /// Only Value and Category set CalculatedValue here; other types keep theirs. Children are
        /// processed after the node itself, and the first failing child stops the walk, passing its
        /// error up.
        /// </summary>
        public bool CalculateBeginValue(long userIdForFiltering, List<CalculationInfo> calculations, List<PayTask> operations, IDbTransaction transaction, out string error)
        {
            error = "";
            _resultCalculated = false;

            try
            {
                switch (VariableType)
                {
                    case VariableTypes.Value:
                        CalculatedValue = InitialValue;
                        break;

                    case VariableTypes.Category:
                        var settings = Settings as VariableCategorySettings ?? new VariableCategorySettings();
                        var sums = settings.UseCalculations
                            ? SumByCategory(calculations ?? new List<CalculationInfo>(), settings, userIdForFiltering)
                            : SumByCategory(operations ?? new List<PayTask>(), settings, userIdForFiltering);

                        SubItems = sums.Select(x => new SubItemValue { Title = x.Key, CalculatedValue = x.Value, ResultValue = x.Value }).ToList();
                        // InitialValue 100 with category sums 20.50 and 30 gives 150.50, and each
                        // category sum also becomes one SubItem.
                        CalculatedValue = InitialValue + sums.Sum(x => x.Value);
                        break;
                }
            }
            catch (Exception ex)
            {
                error = $"{Title}: {ex.Message}";
                return false;
            }

            foreach (var v in Variables)
            {
                if (!v.CalculateBeginValue(userIdForFiltering, calculations, operations, transaction, out error))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sums of the chosen categories' money within the variable's period, by category title;
        /// a user filter above 0 keeps only that user's money.
        /// </summary>
        private List<KeyValuePair<string, decimal>> SumByCategory<T>(List<T> items, VariableCategorySettings settings, long userIdForFiltering) where T : SmartTask, IMoney
        {
            // Items are kept while AccountingDate is before EndDate plus one day, so with EndDate
            // at midnight the whole end day counts.
            var endBound = EndDate.AddDays(1);

            return items
                .Where(x => settings.CategoryIds.Contains(x.CategoryId))
                .Where(x => userIdForFiltering <= 0 || x.OwnerId == userIdForFiltering)
                .Where(x => settings.IgnoreBeginDate || BeginDate <= DateTime2.MinSystemDate || x.AccountingDate >= BeginDate)
                .Where(x => settings.IgnoreEndDate || EndDate <= DateTime2.MinSystemDate || x.AccountingDate < endBound)
                .GroupBy(x => x.CategoryTitle ?? "")
                .Select(g => new KeyValuePair<string, decimal>(g.Key, Math.Round(Convert.ToDecimal(g.Sum(x => x.Sum)), 2)))
                .ToList();
        }

        public bool CalculateResult(List<Variable> listVars, Dictionary<long, KeyValuePair<ReportContainer, List<Variable>>> linkedVariables, IGlobalVars globalVars, IDbTransaction transaction, out string error)
        {
            error = "";

            if (_resultCalculated)
            {
                return true;
            }

            if (_inCalculation)
            {
                error = $"{Title}: циклическая ссылка в формуле";
                return false;
            }

            _inCalculation = true;
            try
            {
                // Children go first, so Aggregate sums results that are already up to date.
                foreach (var v in Variables)
                {
                    if (!v.CalculateResult(listVars, linkedVariables, globalVars, transaction, out error))
                    {
                        return false;
                    }
                }

                switch (VariableType)
                {
                    case VariableTypes.Value:
                    case VariableTypes.Category:
                        ResultValue = CalculatedValue;
                        break;

                    case VariableTypes.Aggregate:
                        // Separators are skipped, and a Group child adds whatever ResultValue it
                        // holds.
                        ResultValue = Variables.Where(x => x.VariableType != VariableTypes.Separator).Sum(x => x.ResultValue);
                        break;

                    case VariableTypes.Metrica:
                        ResultValue = globalVars == null ? 0 : globalVars.Calculate(Code, BeginDate, EndDate, transaction);
                        break;

                    case VariableTypes.Formula:
                        var formula = (Settings as VariableFormulaSettings)?.Formula ?? "";
                        if (!TryCalcFormula(formula, listVars, linkedVariables, globalVars, transaction, out var value, out error))
                        {
                            return false;
                        }
                        ResultValue = value;
                        break;
                }
            }
            catch (Exception ex)
            {
                error = $"{Title}: {ex.Message}";
                return false;
            }
            finally
            {
                // Cleared even on failure, so a later run is not reported as a loop.
                _inCalculation = false;
            }

            _resultCalculated = true;
            return true;
        }

        private bool TryCalcFormula(string formula, List<Variable> listVars, Dictionary<long, KeyValuePair<ReportContainer, List<Variable>>> linkedVariables, IGlobalVars globalVars, IDbTransaction transaction, out decimal result, out string error)
        {
            result = 0;
            error = "";

            var expression = (formula ?? "").ToLower();

            // variables of this report; one not yet calculated is calculated first
            foreach (var v in listVars ?? new List<Variable>())
            {
                // Skipping itself leaves a self-reference unreplaced, so it fails the syntax check
                // instead of recursing.
                if (string.IsNullOrEmpty(v.Code) || ReferenceEquals(v, this))
                    continue;

                // The % delimiters keep %a% from matching inside %ab%.
                var placeholder = "%" + v.Code.ToLower() + "%";
                if (!expression.Contains(placeholder))
                    continue;

                // A loop such as A using %b% while B uses %a% stops here: B's call back into A
                // finds _inCalculation set and returns an error.
                if (!v.CalculateResult(listVars, linkedVariables, globalVars, transaction, out error))
                    return false;

                expression = expression.Replace(placeholder, DecimalToString(v.ResultValue));
            }

            // variables of linked reports, as %reportcode.code%
            foreach (var linked in (linkedVariables ?? new Dictionary<long, KeyValuePair<ReportContainer, List<Variable>>>()).Values)
            {
                var reportCode = (linked.Key?.Report?.ReportCode ?? "").ToLower();
                foreach (var v in linked.Value.Where(x => !string.IsNullOrEmpty(x.Code)))
                {
                    // Linked variables are not calculated here; their ResultValue is used as it
                    // stands.
                    expression = expression.Replace("%" + reportCode + "." + v.Code.ToLower() + "%", DecimalToString(v.ResultValue));
                }
            }

            // outer variables
            if (globalVars != null)
            {
                foreach (var name in globalVars.GetNames())
                {
                    var placeholder = "%" + name.ToLower() + "%";
                    if (expression.Contains(placeholder))
                    {
                        // Outer variables are evaluated only when the formula names them.
                        expression = expression.Replace(placeholder, DecimalToString(globalVars.Calculate(name, BeginDate, EndDate, transaction)));
                    }
                }
            }

            // a formula ending with a term stays numeric; an unknown %name% fails the syntax check
            expression += " + 0";

            var exp = new org.mariuszgromada.math.mxparser.Expression(expression, new org.mariuszgromada.math.mxparser.PrimitiveElement[] { });
            if (!exp.checkSyntax())
            {
                error = $"{Title}: ошибка синтаксиса в формуле: {formula}";
                return false;
            }

            var value = exp.calculate();
            // NaN (e.g. 0/0) gives 0, as in the print forms' formulas
            result = double.IsNaN(value) || double.IsInfinity(value) ? 0 : Convert.ToDecimal(Math.Round(value, 2));
            return true;
        }

        /// <summary>
        /// 5 - %a% with a = -2 becomes 5 - (2 * (-1)) rather than 5 - -2.
        /// </summary>
        private static string DecimalToString(decimal value)
        {
            // a negative value is written as "(abs * (-1))" so it cannot merge with an operator
            // before it; the decimal comma becomes a point
            return value < 0
                ? "(" + Math.Abs(value).ToString().Replace(",", ".") + " * (-1))"
                : value.ToString().Replace(",", ".");
        }
    }
}
