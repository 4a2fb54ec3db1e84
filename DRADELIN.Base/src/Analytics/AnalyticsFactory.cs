/*
 * Creates report templates and the dated reports built from them, in one catalog where groups hold
 * templates and items hold reports. AutoGenerateReports drives the main path. It reads templates
 * through GetTemplates and finds periods already stored with GetReportDates. For each missing
 * period it calls BuidReport to compute the report, then AddReportContainer to save it together
 * with its child reports. Every method works on the catalog named by Config.CatalogId, and the
 * methods that take a transaction pass it on to TransactionHelper.InTransaction or to the query.
 */
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DRADELIN.Base.Strategy;
using DRADELIN.Base.Users;

namespace DRADELIN.Base.Analytics
{
    /// <summary>
    /// Has only static members and keeps no state between calls; each call builds its own Query
    /// objects.
    /// </summary>
    public class AnalyticsFactory
    {
        /// <summary>
        /// Queries the groups under id 0 in the default language and wraps each one as a
        /// TemplateContainer; no transaction is used.
        /// </summary>
        public static List<TemplateContainer> GetTemplates()
        {
            var qr = new Query(BaseInfo.ConfigSettings.DefaultLanguage, Config.CatalogId);
            return qr.QueryGroupList(0).Select(x => new TemplateContainer(x)).ToList();
        }

        public static TemplateContainer GetTemplate(long templateContainerId)
        {
            // Ids of zero or below, such as 0 or -1, return null without touching the database.
            if (templateContainerId <= 0)
            {
                return null;
            }
            var qr = new Query(BaseInfo.ConfigSettings.DefaultLanguage, Config.CatalogId);
            qr.Condition(DbItemField.ID, templateContainerId);
            // With the ID condition set, QueryGroup yields the one matching group; when there is
            // none, null is returned.
            var gr = qr.QueryGroup(0);
            return gr == null ? null : new TemplateContainer(gr);
        }

        public static void AutoGenerateReports()
        {
            // The list is materialized before the loop, and templates whose Template is null or
            // whose AutoGenerate is false are skipped.
            foreach (var template in GetTemplates().Where(x => x.Template?.AutoGenerate == true).ToList())
            {
                // The periods run from the template's begin date up to now, in steps of
                // AutoGeneratePeriod. An empty result means there is nothing to generate for this
                // template.
                var dates = DateTools.GetIntervalDates(template.Template.AutoGenerateBeginDate, DateTime.Now, template.Template.AutoGeneratePeriod);
                if (dates.Count > 0)
                {
                    var createParams = new List<Tuple<DateTime, DateTime>>();
                    // Stored top-level periods are read once per template, before anything is
                    // created, with no outer transaction.
                    var reportDates = GetReportDates(template.GroupID, null);
                    foreach (var dateKey in dates)
                    {
                        // Matching is on dates only, so a period is seen as already covered
                        // whatever its time of day.
                        if (reportDates.FirstOrDefault(x => x.Item1 == dateKey.BeginTime.Date && x.Item2 == dateKey.EndTime.Date) == null)
                        {
                            createParams.Add(new Tuple<DateTime, DateTime>(dateKey.BeginTime.Date, dateKey.EndTime.Date));
                        }
                    }

                    // A single global variables object is shared by every report built for this
                    // template in this run.
                    var globalVars = StrategyHelper.Instance.GetNewGlobalVarsObject();
                    foreach (var createParam in createParams)
                    {
                        // Each period is built in its own transaction, so one failure rolls back
                        // only that report and the others still get created.
                        ExceptionsEater.TryCallDefault(() =>
                        {
                            TransactionHelper.InTransaction(t =>
                            {
                                // Generated reports get an empty description and take their period
                                // as whole days.
                                var reportTemplate = BuidReport(template.Template, createParam.Item1, createParam.Item2, "", globalVars, t);
                                // The container is stored in the template's group, with user id -1
                                // and user name "system" recorded as its author.
                                var repC = AddReportContainer(reportTemplate, template.GroupID, -1, "system", t);
                                repC.Report = reportTemplate;
                                repC.UpdateReport(t);
                            });
                        }, out var ex);
                        if (ex != null)
                        {
                            // Logging errors are swallowed too, so a logging failure cannot stop
                            // the remaining periods.
                            ExceptionsEater.TryCallDefault(() => UserLogManager.Instance?.AddLogAction(UserEventTypes.Error, UserActionType.Create,
                                "ошибка создания автоматического отчета: " + ex.Message,
                                template.Title,
                                createParam.Item1.ToShortDateString() + " : " + createParam.Item2.ToShortDateString(), ex.StackTrace), out var _);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the begin and end of every top-level report (parent id &lt;= 0) of a template,
        /// ordered by begin time; child per-user reports are excluded.
        /// </summary>
        public static List<Tuple<DateTime, DateTime>> GetReportDates(long templateId, IDbTransaction transaction)
        {
            return TransactionHelper.InTransaction(t =>
            {
                var dates = new List<Tuple<DateTime, DateTime>>();
                // Property ids are looked up by name so the SQL can address the column names of
                // the items table. For example, ids 12 and 13 give the columns property_1_12 and
                // property_1_13.
                var btId = CoreValues.GetPropertyId(Config.CatalogId, "BeginPeriodDateTime");
                var etId = CoreValues.GetPropertyId(Config.CatalogId, "EndPeriodDateTime");
                var pr = CoreValues.GetPropertyId(Config.CatalogId, "ParentReportId");
                var sql = $"select property_1_{btId}, property_1_{etId} from items_{Config.CatalogId} " +
                          $"where groupId = {templateId} and property_1_{pr} <= 0 " +
                          $"order by property_1_{btId}";

                // The reader uses the connection and transaction that InTransaction supplies. It
                // is closed before returning, because SqlClient allows only one open reader per
                // connection by default.
                var dr = new SqlCommand(sql, t.Connection as SqlConnection) { Transaction = t as SqlTransaction }.ExecuteReader();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        // Convert.ToDateTime throws on DBNull, so a row missing either date makes
                        // the whole read fail.
                        dates.Add(new Tuple<DateTime, DateTime>(Convert.ToDateTime(dr[0]), Convert.ToDateTime(dr[1])));
                    }
                }

                dr.Close();
                return dates;
            }, transaction);
        }

        public static ReportTemplate BuidReport(ReportTemplate template, DateTime beginDate, DateTime endDate, string description, IGlobalVars globalVars, IDbTransaction transaction)
        {
            // Cloning leaves the caller's template unchanged. The copy is reset and then given the
            // period as whole days, with any time of day dropped.
            var reportTemplate = template.Clone();
            reportTemplate.ResetBeginValue();
            reportTemplate.SetPeriod(beginDate.Date, endDate.Date);
            reportTemplate.Description = description;
            // Accumulation reports are computed once; all other types get one computed child
            // report per matching user.
            if (reportTemplate.ReportType == ReportTypes.Plain)
            {
                reportTemplate.CalculateBeginValue(transaction);
                reportTemplate.CalculateResult(globalVars, transaction);
            }
            else
            {
                // Both flags are passed as false, in the caller's transaction. The list is
                // materialized so it can be scanned once for each role.
                var allUsers = new UserItemsFactory().GetUsers(false, false, transaction).ToList();
                var filtUsers = new List<User>();
                // Roles form the outer loop, so users are picked in role order and then in user
                // order. A user is added the first time one of their roles matches.
                foreach (var roleId in reportTemplate.UserRoleIds)
                {
                    foreach (var user in allUsers)
                    {
                        // Users whose property at index 7 is true are skipped.
                        if (!((BooleanProperty)user.GetItem().Properties[7]).TypedValue)
                        {
                            // A user holding several listed roles is added only once.
                            if (user.GetUserRoles().ToList().Count(x => x.Id == roleId) > 0 && filtUsers.Count(x => x.ID == user.ID) == 0)
                            {
                                filtUsers.Add(user);
                            }
                        }
                    }
                }
                foreach (var user in filtUsers)
                {
                    // Children clone the original template, not the prepared copy, so each one
                    // resets and sets its own period.
                    var realReport = template.Clone();
                    realReport.UserIdForFiltering = user.ID;
                    realReport.UserNameForFiltering = user.FIO;
                    realReport.ResetBeginValue();
                    realReport.SetPeriod(beginDate.Date, endDate.Date);
                    realReport.Description = description;
                    realReport.CalculateBeginValue(transaction);
                    realReport.CalculateResult(globalVars, transaction);
                    // Each child keeps its own computed result inside ChildReports of the returned
                    // copy, which AddReportContainer later saves as separate items.
                    reportTemplate.ChildReports.Add(realReport);
                }

                // Generate is set only in the per-user branch; in that branch the returned copy
                // itself is not given CalculateBeginValue or CalculateResult.
                reportTemplate.Generate = true;
            }

            return reportTemplate;
        }

        public static List<ReportContainer> GetReports(long templateId, DateTime beginDate, DateTime endDate, long parentReportId, IDbTransaction transaction)
        {
            var qr = new Query(BaseInfo.ConfigSettings.DefaultLanguage, Config.CatalogId);
            // The query runs in the caller's transaction, so it can see reports added earlier in
            // that transaction.
            qr.Transaction = transaction;
            // The minimum system date means no bound; the end bound covers the whole end day, e.g.
            // an end of 31.01 becomes "before 01.02".
            if (beginDate > DateTime2.MinSystemDate)
            {
                qr.Condition("BeginPeriodDateTime", SearchSign.GreaterOrEqual, beginDate);
            }

            if (endDate > DateTime2.MinSystemDate)
            {
                qr.Condition("EndPeriodDateTime", SearchSign.Lower, endDate.AddDays(1));
            }

            if (parentReportId > 0)
            {
                qr.Condition("ParentReportId", parentReportId);
            }
            else
            {
                // With no parent given, only top-level reports are returned.
                qr.Condition("ParentReportId", SearchSign.LowerOrEqual, 0);
            }

            // Results come newest first by begin time.
            qr.OrderBy("BeginPeriodDateTime", SortModes.DESC);

            // Items are read from the template's group, so reports of other templates never appear
            // in the result.
            return qr.QueryItemList(templateId).Select(x => new ReportContainer(x)).ToList();
        }

        public static ReportContainer AddReportContainer(ReportTemplate report, long reportTemplateContainerId, long userId, string userName, System.Data.IDbTransaction transaction)
        {
            // The parent is saved first so its item id exists before the children point to it.
            var repT = new ReportContainer(CoreValues.AddCoreItem(Config.CatalogId, reportTemplateContainerId, transaction));
            // The user fields are stored on the parent and copied unchanged to every child.
            repT.UserId = userId;
            repT.UserName = userName;
            repT.Report = report;
            repT.UpdateReport(transaction);
            // Each child is a separate item in the same template group, linked back through
            // ParentReportId. That link is what GetReportDates and GetReports use to tell
            // top-level reports apart from child reports.
            foreach (var rt in report.ChildReports)
            {
                new ReportContainer(CoreValues.AddCoreItem(Config.CatalogId, reportTemplateContainerId, transaction))
                {
                    UserId = userId,
                    UserName = userName,
                    Report = rt,
                    ParentReportId = repT.ItemID
                }.UpdateReport(transaction);
            }

            // Only the parent container is returned; its children are reached through their
            // ParentReportId.
            return repT;
        }

        public static TemplateContainer AddTemplateContainer(ReportTemplate template, IDbTransaction transaction)
        {
            // result is captured by the lambda so that the created container can be returned after
            // the transaction block completes.
            TemplateContainer result = null;
            TransactionHelper.InTransaction(t =>
            {
                var err = "";
                // The new group is created under id 0, the same level GetTemplates reads, and err
                // receives any failure text.
                var g = CoreGroup.AddCoreGroup(Config.CatalogId, 0L, out err, t);
                if (!string.IsNullOrEmpty(err))
                {
                    // Any group creation or update error throws, rolling back the transaction and
                    // leaving no half-made template.
                    throw new Exception(err);
                }
                result = new TemplateContainer(g);
                result.Template = template;
                result.Title = template.Title;
                // The template and title reach the database only through this Update. A false
                // result throws, just like a creation error does.
                if (!result.DBGroup.Update(t))
                {
                    throw new Exception("Ошибка обновления контейнера шаблона отчета");
                }
            }, transaction);
            return result;
        }
    }
}
