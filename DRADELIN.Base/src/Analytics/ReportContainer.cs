/*
 * Wraps a stored item that holds a report's results. The item's Description carries the JSON of a
 * ReportTemplate, and its properties hold the user, the period and the parent report id. Report
 * deserializes that JSON lazily. Assigning Report, or calling UpdateReport, writes the title, JSON
 * and dates back into the item, and UpdateReport also persists it. RecalcReport rebuilds the
 * report from a fresh copy of a template. Delete on a top-level container removes its child
 * reports first.
 */
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using OBBELOR.Libs;
using DRADELIN.Base.Common.CoreLink;

namespace DRADELIN.Base.Analytics
{
    public class ReportContainer: CoreValues
    {
        public ReportContainer(Item item) : base(item)
        {
        }

        /// <summary>
        /// The first read fills this from Report's flattened variable list. Assigning Report does
        /// not reset it; set VariablesCache to null so the next read rebuilds it.
        /// </summary>
        public List<Variable> _variablesCache;
        [JsonIgnore]
        public List<Variable> VariablesCache
        {
            get 
            {
                if (_variablesCache == null && Report != null)
                {
                    _variablesCache = Report.GetPlaneVariablesList();
                }

                return _variablesCache;
            }
            set 
            {
                _variablesCache = value;
            }
        }

        /// <summary>
        /// Queries the same group with both dates set to MinSystemDate and this container's ItemID
        /// as the last filter. Delete and RecalcReport treat the results as this report's children.
        /// </summary>
        public List<ReportContainer> GetChildReports(IDbTransaction transaction) 
        {
            return AnalyticsFactory.GetReports(GroupId, DateTime2.MinSystemDate, DateTime2.MinSystemDate, ItemID, transaction);
        }

        /// <summary>
        /// Only containers with ParentReportId zero or below cascade. Each child is deleted in the
        /// same transaction, and a failed child delete throws before this container is deleted.
        /// </summary>
        public override bool Delete(IDbTransaction transaction = null)
        {
            if (ParentReportId <= 0)
            {
                var childReports = GetChildReports(transaction);
                foreach (var c in childReports)
                {
                    if (!c.Delete(transaction))
                    {
                        throw new Exception("ошибка удаления подчиненного шаблона");
                    }
                }
            }

            return base.Delete(transaction);
        }

        /// <summary>
        /// Does nothing when the stored report can't be loaded. The result is built from a clone of
        /// currentTemplate, not from the stored report. The clone takes the stored report's user
        /// filter and period.
        /// </summary>
        public void RecalcReport(ReportTemplate currentTemplate, IGlobalVars globalVars, IDbTransaction transaction) 
        {
            if (this.Report != null)
            {
                //calculate result of report (only values)
                var t = currentTemplate.Clone();

                t.UserIdForFiltering = Report.UserIdForFiltering;
                t.UserNameForFiltering = Report.UserNameForFiltering;
                t.SetPeriod(Report.BeginDate, Report.EndDate);
                // Plain reports and child reports compute their values directly. Initial values
                // are carried over from the stored report by matching variable Id; variables with
                // no match keep the template's value. Begin values are then computed before
                // results.
                if (t.ReportType == ReportTypes.Plain || ParentReportId > 0)
                {
                    var oldVariables = Report.GetPlaneVariablesList();
                    foreach (var v in t.GetPlaneVariablesList())
                    {
                        var rv = oldVariables.FirstOrDefault(x => x.Id == v.Id);
                        if (rv != null)
                        {
                            v.InitialValue = rv.InitialValue;
                        }
                    }
                    t.CalculateBeginValue(transaction);
                    t.CalculateResult(globalVars, transaction);
                }
                else
                {
                    // A top-level report that is not plain recalculates and saves each child with
                    // the same template. Its own clone is stored uncalculated.
                    var childReports = GetChildReports(transaction);
                    foreach (var r in childReports)
                    {
                        r.RecalcReport(currentTemplate, globalVars, transaction);
                    }
                }

                // The Report setter already calls SetValues; UpdateReport repeats it and then
                // persists, throwing if the update fails.
                this.Report = t;

                UpdateReport(transaction);
            }
        }

        protected ReportTemplate _report;
        [JsonIgnore]
        public ReportTemplate Report 
        {
            get 
            {
                // Returns null when there is no item. An empty Description also leaves this null,
                // and the next read tries again; once a template is deserialized it is cached.
                if (DBItem == null)
                    return null;
                if (_report == null)
                {
                    if (!string.IsNullOrEmpty(DBItem?.Description ?? ""))
                    {
                        _report = (ReportTemplate)Newtonsoft.Json.JsonConvert.DeserializeObject(DBItem.Description, typeof(ReportTemplate), Base.Config.JsonDateFormatSettings);
                    }
                }
                return _report;
            }
            set 
            {
                _report = value;
                SetValues();
            }
        }

        public long UserId
        {
            get { return GetLongPropertyValue("UserId"); }
            set { SetProperty("UserId", value); }
        }

        public string UserName
        {
            get { return GetStringPropertyValue("UserName"); }
            set { SetProperty("UserName", value); }
        }

        public DateTime BeginDate
        {
            // The period is stored under the property names BeginPeriodDateTime and
            // EndPeriodDateTime, not BeginDate and EndDate.
            get { return GetDateTimePropertyValue("BeginPeriodDateTime"); }
            set { SetProperty("BeginPeriodDateTime", value); }
        }

        public DateTime EndDate
        {
            get { return GetDateTimePropertyValue("EndPeriodDateTime"); }
            set { SetProperty("EndPeriodDateTime", value); }
        }

        public long ParentReportId
        {
            get { return GetLongPropertyValue("ParentReportId"); }
            set { SetProperty("ParentReportId", value); }
        }

        /// <summary>
        /// Copies the template's title, JSON and period into the item. With no template it clears
        /// the title and JSON and sets both dates to MinSystemDate. DBItem must not be null here.
        /// </summary>
        protected void SetValues() 
        {
            if (_report != null)
            {
                DBItem.Title = _report.Title;
                DBItem.Description = Newtonsoft.Json.JsonConvert.SerializeObject(_report, Base.Config.JsonDateFormatSettings);

                BeginDate = _report.BeginDate;
                EndDate = _report.EndDate;
            }
            else
            {
                DBItem.Title = "";
                DBItem.Description = "";

                BeginDate = DateTime2.MinSystemDate;
                EndDate = DateTime2.MinSystemDate;
            }
        }

        public void UpdateReport(IDbTransaction transaction) 
        {
            SetValues();
            if (!Update(transaction))
            {
                throw new Exception("ошибка обновления контейнера отчета");
            }
        }

        public override string ToString()
        {
            return DBItem?.Title ?? "";
        }
    }
}
