using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace OBBELOR.Libs.Services.Tasks
{
    /// <summary>
    /// Selection of stored tasks from one table: the base columns it narrows by (a value of -1,
    /// or an empty States list, narrows nothing), a SQL condition of the caller (AdditionalFilter,
    /// with its values in FilterParams), the order and the page.
    /// </summary>
    public class TaskFilter
    {
        // Names of the parameters the filter adds for its own conditions.
        private const string OwnPrefix = "@tf_";

        public TaskFilter()
        {
            TableName = TaskFactory.DefaultTableName;
            States = new List<TaskStates>();
            _filterParams = new List<SqlParameter>();
            AdditionalFilter = "";
            OrderQuery = "";
            OrderColumnType = "";
            TableHint = "";
        }

        public string TableName { get; set; }

        /// <summary>systemid to match; -1 for any.</summary>
        public int SystemId { get; set; } = -1;

        /// <summary>ownerid to match; -1 for any.</summary>
        public long OwnerId { get; set; } = -1;

        /// <summary>employeeid to match; -1 for any.</summary>
        public long EmployeeId { get; set; } = -1;

        /// <summary>objectid_1 to match; -1 for any.</summary>
        public long Object1 { get; set; } = -1;

        /// <summary>objectid_2 to match; -1 for any.</summary>
        public long Object2 { get; set; } = -1;

        /// <summary>objectid_3 to match; -1 for any.</summary>
        public long Object3 { get; set; } = -1;

        /// <summary>parentid to match (0: tasks without a parent); -1 for any.</summary>
        public long ParentId { get; set; } = -1;

        /// <summary>States to match, any of them; empty for any state.</summary>
        public List<TaskStates> States { get; set; }

        /// <summary>Leaves out the condition on the installation's clientid (Settings.ClientId).</summary>
        public bool IgnoreClientIdInSelectQuery { get; set; }

        public PaginatorMode QueryMode { get; set; } = PaginatorMode.Query;

        /// <summary>Extra SQL condition, with or without a leading "and"; its values go in FilterParams.</summary>
        public string AdditionalFilter { get; set; }

        private List<SqlParameter> _filterParams;

        /// <summary>
        /// Values of the SQL of the filter: those the caller added for AdditionalFilter, and those
        /// of the filter's own conditions (named "@tf_..."), kept in step with them on each read.
        /// </summary>
        public List<SqlParameter> FilterParams
        {
            get
            {
                BuildWhere();
                return _filterParams;
            }
            set { _filterParams = value ?? new List<SqlParameter>(); }
        }

        /// <summary>ORDER BY clause ("order by id desc"); empty orders by id.</summary>
        public string OrderQuery { get; set; }

        /// <summary>SQL type of the order column ("datetime", "bigint"...), as the caller names it.</summary>
        public string OrderColumnType { get; set; }

        /// <summary>Table hint of the select, e.g. "nolock"; empty for none.</summary>
        public string TableHint { get; set; }

        /// <summary>1-based page of PageSize rows; 0 (or a PageSize of 0) reads all rows.</summary>
        public int Page { get; set; }

        public int PageSize { get; set; }

        /// <summary>Rows to skip and to take; when Take is set they are used instead of Page.</summary>
        public long? Skip { get; set; }

        public long? Take { get; set; }

        /// <summary>Error text of the last failed read by this filter (TaskFactory.GetTasksByPages).</summary>
        public string LastError { get; set; } = "";

        /// <summary>The whole condition of the filter (without WHERE); its values are in FilterParams.</summary>
        public string RealOutFilterQuery
        {
            get { return BuildWhere(); }
        }

        /// <summary>SELECT COUNT(*) of the filter's rows; its values are in FilterParams.</summary>
        public string CountQuery
        {
            get { return "select count(*) from " + QuotedTable + Hint + " where " + BuildWhere(); }
        }

        /// <summary>
        /// Fills cmd with the SELECT of the filter's rows in order, with the page, and copies of
        /// its values (a parameter belongs to one command only).
        /// </summary>
        internal void FillSelect(SqlCommand cmd)
        {
            var sql = "select * from " + QuotedTable + Hint + " where " + BuildWhere() + " " + Order;
            foreach (var p in _filterParams)
                cmd.Parameters.Add(((ICloneable)p).Clone());
            long? skip = Skip;
            long? take = Take;
            if (!take.HasValue && Page > 0 && PageSize > 0 && PageSize < int.MaxValue)
            {
                skip = (long)(Page - 1) * PageSize;
                take = PageSize;
            }
            if (take.HasValue)
            {
                sql += " offset @tfpage_skip rows fetch next @tfpage_take rows only";
                cmd.Parameters.AddWithValue("@tfpage_skip", Math.Max(0, skip ?? 0));
                cmd.Parameters.AddWithValue("@tfpage_take", take.Value);
            }
            cmd.CommandText = sql;
        }

        internal string QuotedTable
        {
            get { return TaskFactory.QuoteName(String.IsNullOrEmpty(TableName) ? TaskFactory.DefaultTableName : TableName); }
        }

        private string Hint
        {
            get { return String.IsNullOrEmpty(TableHint) ? "" : " with (" + TableHint + ")"; }
        }

        private string Order
        {
            get { return String.IsNullOrWhiteSpace(OrderQuery) ? "order by id" : OrderQuery.Trim(); }
        }

        private string BuildWhere()
        {
            _filterParams.RemoveAll(p => p.ParameterName.StartsWith(OwnPrefix, StringComparison.Ordinal));
            var sb = new StringBuilder("1 = 1");
            if (!IgnoreClientIdInSelectQuery)
            {
                sb.Append(" and clientid = " + OwnPrefix + "clientid");
                SetOwnParam("clientid", Settings.ClientId);
            }
            if (SystemId != -1)
            {
                sb.Append(" and systemid = " + OwnPrefix + "systemid");
                SetOwnParam("systemid", SystemId);
            }
            if (OwnerId != -1)
            {
                sb.Append(" and ownerid = " + OwnPrefix + "ownerid");
                SetOwnParam("ownerid", OwnerId);
            }
            if (EmployeeId != -1)
            {
                sb.Append(" and employeeid = " + OwnPrefix + "employeeid");
                SetOwnParam("employeeid", EmployeeId);
            }
            if (Object1 != -1)
            {
                sb.Append(" and objectid_1 = " + OwnPrefix + "object1");
                SetOwnParam("object1", Object1);
            }
            if (Object2 != -1)
            {
                sb.Append(" and objectid_2 = " + OwnPrefix + "object2");
                SetOwnParam("object2", Object2);
            }
            if (Object3 != -1)
            {
                sb.Append(" and objectid_3 = " + OwnPrefix + "object3");
                SetOwnParam("object3", Object3);
            }
            if (ParentId != -1)
            {
                sb.Append(" and parentid = " + OwnPrefix + "parentid");
                SetOwnParam("parentid", ParentId);
            }
            var states = (States ?? new List<TaskStates>()).Distinct().ToList();
            if (states.Count > 0)
            {
                var names = new List<string>();
                for (var i = 0; i < states.Count; i++)
                {
                    names.Add(OwnPrefix + "state" + i);
                    SetOwnParam("state" + i, (int)states[i]);
                }
                sb.Append(" and state in (" + String.Join(", ", names) + ")");
            }
            var additional = (AdditionalFilter ?? "").Trim();
            if (additional.Length > 0)
            {
                if (additional.StartsWith("and ", StringComparison.OrdinalIgnoreCase) || additional.StartsWith("or ", StringComparison.OrdinalIgnoreCase))
                    sb.Append(" " + additional);
                else
                    sb.Append(" and (" + additional + ")");
            }
            return sb.ToString();
        }

        private void SetOwnParam(string name, object value)
        {
            _filterParams.RemoveAll(p => p.ParameterName == OwnPrefix + name);
            _filterParams.Add(new SqlParameter(OwnPrefix + name, value));
        }
    }
}
