/*
 * Maps a stored task to one row of a SQL Server task table: reading it by id or from a reader, and
 * writing it back by INSERT, UPDATE or DELETE. A write first fills a SqlCommand with parameters,
 * base columns then the subclass's, and ColumnsOf derives the statement's column list from them,
 * so a subclass stores a column just by adding its "@column" parameter. Each statement runs on the
 * caller's transaction and its connection, or on a fresh connection from Settings.ConnectionString
 * that lives only for that statement. Writes report failure by returning false and setting
 * LastError instead of throwing. Unset dates travel as DateTime2.MinSystemDate, and NULL columns
 * are read back as 0, "" or that date.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace OBBELOR.Libs.Services.Tasks
{
    /// <summary>
    /// A stored task: one row of a task table (TaskFactory.DefaultTableName unless a subclass
    /// names another in GetTableName). The base columns are general-purpose; subclasses give them
    /// meanings and keep their own columns through LoadAdditionalFields (reading) and
    /// AddAdditionalFields / UpdateAdditionalFields (one "@column" parameter per column: the
    /// INSERT and UPDATE are written from the parameters of the command).
    /// </summary>
    public class Task
    {
        /// <summary>
        /// -1 marks a task that is not stored yet; AddTask replaces it with the identity value the
        /// INSERT returns.
        /// </summary>
        protected long _id = -1;
        protected bool _loaded;
        /// <summary>
        /// Taken from Settings.ClientId when the object is built; if that was still Guid.Empty then
        /// (Settings.Init not yet called), AddTask fills it in again at insert time.
        /// </summary>
        protected Guid _clientId = Settings.ClientId;
        protected int _systemId;
        protected long _object1;
        protected long _object2;
        protected long _object3;
        protected string _title = "";
        protected long _parentId;
        /// <summary>
        /// The "no date" marker, which is also what the table's column default '1900.01.01' holds,
        /// so unset and stored-unset compare equal.
        /// </summary>
        protected DateTime _creationTime = DateTime2.MinSystemDate;
        protected TaskStates _state = TaskStates.Undefined;
        protected DateTime _startTime = DateTime2.MinSystemDate;
        protected DateTime _endTime = DateTime2.MinSystemDate;
        protected DateTime _timerTime = DateTime2.MinSystemDate;
        protected long _currentSeconds;
        protected long _aproximateSeconds;
        protected long _factSeconds;
        protected long _ownerId;
        protected string _ownerTitle = "";
        protected long _employeeId;
        protected string _employeeTitle = "";
        protected string _description = "";
        protected string _resultComment = "";
        protected int _resultState;
        protected DateTime _lastModification = DateTime2.MinSystemDate;
        /// <summary>
        /// LastError and _errorTrace are per object; the copy constructor copies neither, so a copy
        /// starts with empty error text.
        /// </summary>
        protected string _lastError = "";
        protected string _errorTrace = "";

        /// <summary>
        /// Leaves Id at -1 and Loaded false; fill the columns and call AddTask to store it.
        /// </summary>
        public Task()
        {
        }

        /// <summary>Reads the row id on its own connection; Loaded tells whether it was found.</summary>
        public Task(long id)
            : this(id, (IDbTransaction)null)
        {
        }

        /// <summary>Reads the row id on connection (opened here if closed).</summary>
        public Task(long id, IDbConnection connection)
        {
            // Set before the read so Id keeps the requested value even when no row matches and
            // Loaded stays false.
            _id = id;
            // Without a connection the read goes through LoadById, which catches errors into
            // LastError.
            if (connection == null)
            {
                LoadById(id, null);
                return;
            }
            // Only a connection found Closed is opened here and closed again in finally; an open
            // one is left open. Exceptions on this path reach the caller, since nothing here
            // catches them.
            var opened = connection.State == ConnectionState.Closed;
            if (opened)
                connection.Open();
            try
            {
                // The cast requires a SqlConnection; any other IDbConnection throws
                // InvalidCastException.
                using (var cmd = SelectByIdCommand(id, (SqlConnection)connection, null))
                    LoadFirst(cmd);
            }
            finally
            {
                if (opened)
                    connection.Close();
            }
        }

        /// <summary>Reads the row id within transaction, or on its own connection when it is null.</summary>
        public Task(long id, IDbTransaction transaction)
        {
            _id = id;
            // The "as" cast turns a transaction that is not a SqlTransaction into null, and then
            // the read runs on its own connection outside that transaction.
            LoadById(id, transaction as SqlTransaction);
        }

        /// <summary>Takes the current row of reader.</summary>
        public Task(SqlDataReader reader)
        {
            // The reader must already be on a row (Read returned true); Load throws when a base
            // column is missing from it.
            Load(reader);
        }

        /// <summary>A copy of the base columns of task.</summary>
        public Task(Task task)
        {
            // Only base columns are copied; a subclass has to copy its own columns itself.
            if (task == null)
                throw new ArgumentNullException(nameof(task));
            _id = task._id;
            _loaded = task._loaded;
            _clientId = task._clientId;
            _systemId = task._systemId;
            _object1 = task._object1;
            _object2 = task._object2;
            _object3 = task._object3;
            _title = task._title;
            _parentId = task._parentId;
            _creationTime = task._creationTime;
            _state = task._state;
            _startTime = task._startTime;
            _endTime = task._endTime;
            _timerTime = task._timerTime;
            _currentSeconds = task._currentSeconds;
            _aproximateSeconds = task._aproximateSeconds;
            _factSeconds = task._factSeconds;
            _ownerId = task._ownerId;
            _ownerTitle = task._ownerTitle;
            _employeeId = task._employeeId;
            _employeeTitle = task._employeeTitle;
            _description = task._description;
            _resultComment = task._resultComment;
            _resultState = task._resultState;
            _lastModification = task._lastModification;
        }

        #region Columns

        /// <summary>Row id; -1 (or 0) while the task is not stored.</summary>
        public long Id { get { return _id; } set { _id = value; } }

        /// <summary>Whether the task was read from its row.</summary>
        public bool Loaded { get { return _loaded; } }

        /// <summary>Error text of the last failed read or write.</summary>
        public string LastError { get { return _lastError; } protected set { _lastError = value; } }

        public Guid ClientId { get { return _clientId; } set { _clientId = value; } }
        public int SystemId { get { return _systemId; } set { _systemId = value; } }
        public long Object1 { get { return _object1; } set { _object1 = value; } }
        public long Object2 { get { return _object2; } set { _object2 = value; } }
        public long Object3 { get { return _object3; } set { _object3 = value; } }
        public string Title { get { return _title; } set { _title = value; } }
        public long ParentId { get { return _parentId; } set { _parentId = value; } }
        public DateTime CreationTime { get { return _creationTime; } set { _creationTime = value; } }
        /// <summary>
        /// State holds whatever int the row had; Load casts it without checking it against
        /// TaskStates.
        /// </summary>
        public TaskStates State { get { return _state; } set { _state = value; } }
        public DateTime StartTime { get { return _startTime; } set { _startTime = value; } }
        public DateTime EndTime { get { return _endTime; } set { _endTime = value; } }
        public DateTime TimerTime { get { return _timerTime; } set { _timerTime = value; } }
        public long CurrentSeconds { get { return _currentSeconds; } set { _currentSeconds = value; } }
        public long AproximateSeconds { get { return _aproximateSeconds; } set { _aproximateSeconds = value; } }
        public long FactSeconds { get { return _factSeconds; } set { _factSeconds = value; } }
        public long OwnerId { get { return _ownerId; } set { _ownerId = value; } }
        public string OwnerTitle { get { return _ownerTitle; } set { _ownerTitle = value; } }
        public long EmployeeId { get { return _employeeId; } set { _employeeId = value; } }
        public string EmployeeTitle { get { return _employeeTitle; } set { _employeeTitle = value; } }
        public string Description { get { return _description; } set { _description = value; } }
        public string ResultComment { get { return _resultComment; } set { _resultComment = value; } }
        public int ResultState { get { return _resultState; } set { _resultState = value; } }
        public DateTime LastModification { get { return _lastModification; } set { _lastModification = value; } }

        #endregion

        #region Storage

        /// <summary>
        /// Inserts the task as a new row (in transaction, or on its own connection) and takes its
        /// id. False, with LastError, when it fails.
        /// </summary>
        public bool AddTask(SqlTransaction transaction = null)
        {
            // Everything up to PostAdd is inside this try, so an exception in PostAdd still
            // returns false even though the row is already inserted and _id is set.
            try
            {
                PreAdd();
                // Creation time is stamped only when unset: a task built with CreationTime
                // 01.01.1900 or default(DateTime) gets DateTime.Now, while one set to 10.03.2024
                // keeps it.
                if (_creationTime <= DateTime2.MinSystemDate)
                    _creationTime = DateTime.Now;
                // Last modification is always the local time of this insert, whatever the caller
                // set.
                _lastModification = DateTime.Now;
                if (_clientId == Guid.Empty)
                    _clientId = Settings.ClientId;
                using (var cmd = new SqlCommand())
                {
                    // Base parameters go first and the subclass's after them; since ColumnsOf
                    // keeps the last value of a repeated name, a subclass adding "@title"
                    // overrides the base title while the column keeps its first position.
                    AddBaseFields(cmd);
                    AddAdditionalFields(cmd);
                    // Also turns null parameter values into DBNull, so a null subclass value is
                    // sent as SQL NULL.
                    var columns = ColumnsOf(cmd);
                    // Column names are quoted as identifiers, but the same names are used bare
                    // after "@", so a column name must also be a valid parameter name.
                    cmd.CommandText = "insert into " + TaskFactory.QuoteName(TableName) + " (" + String.Join(", ", columns.Select(TaskFactory.QuoteName))
                        + ") output inserted.id values (" + String.Join(", ", columns.Select(c => "@" + c)) + ")";
                    // "output inserted.id" makes the INSERT return the new identity as the scalar
                    // result.
                    _id = Convert.ToInt64(Run(cmd, transaction, c => c.ExecuteScalar()));
                }
                _loaded = true;
                LastError = "";
                PostAdd();
                return true;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                _errorTrace = ex.ToString();
                return false;
            }
        }

        /// <summary>AddTask within transaction (a SqlTransaction, or null for its own connection).</summary>
        public bool Add(IDbTransaction transaction = null)
        {
            // The cast happens before AddTask's try, so a transaction that is not a SqlTransaction
            // throws instead of returning false.
            return AddTask((SqlTransaction)transaction);
        }

        /// <summary>
        /// Writes the task over its row (in transaction, or on its own connection). False, with
        /// LastError, when it fails or the row is not there.
        /// </summary>
        public bool UpdateTask(SqlTransaction transaction = null)
        {
            try
            {
                PreUpdate();
                // Each successful update restamps last modification with the local time.
                _lastModification = DateTime.Now;
                int count;
                using (var cmd = new SqlCommand())
                {
                    // The update omits clientid and creationtime, so those columns keep the values
                    // stored at insert.
                    UpdateBaseFields(cmd);
                    UpdateAdditionalFields(cmd);
                    var columns = ColumnsOf(cmd);
                    // Added after ColumnsOf has run, so id is used only in the WHERE and never
                    // listed as a column to set.
                    cmd.Parameters.AddWithValue("@id", _id);
                    cmd.CommandText = "update " + TaskFactory.QuoteName(TableName) + " set "
                        + String.Join(", ", columns.Select(c => TaskFactory.QuoteName(c) + " = @" + c)) + " where id = @id";
                    // The affected row count tells whether a row with this id exists; a task never
                    // stored (Id -1) gives 0.
                    count = (int)Run(cmd, transaction, c => c.ExecuteNonQuery());
                }
                // A missing row returns false without PostUpdate and without setting _errorTrace.
                if (count == 0)
                {
                    LastError = "строка " + _id + " не найдена в " + TableName;
                    return false;
                }
                LastError = "";
                PostUpdate();
                return true;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                _errorTrace = ex.ToString();
                return false;
            }
        }

        /// <summary>Deletes the task's row. False, with LastError, when it fails.</summary>
        public bool DeleteTask(SqlTransaction transaction = null)
        {
            try
            {
                // The affected row count is not checked, so deleting an id that has no row still
                // returns true.
                using (var cmd = new SqlCommand("delete from " + TaskFactory.QuoteName(TableName) + " where id = @id"))
                {
                    cmd.Parameters.AddWithValue("@id", _id);
                    Run(cmd, transaction, c => c.ExecuteNonQuery());
                }
                LastError = "";
                return true;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                _errorTrace = ex.ToString();
                return false;
            }
        }

        /// <summary>Name of the table of the task.</summary>
        protected virtual string GetTableName()
        {
            return TaskFactory.DefaultTableName;
        }

        /// <summary>
        /// Falls back to the default table when a subclass returns null or an empty name from
        /// GetTableName.
        /// </summary>
        internal string TableName
        {
            get
            {
                var name = GetTableName();
                return String.IsNullOrEmpty(name) ? TaskFactory.DefaultTableName : name;
            }
        }

        /// <summary>Reads the columns of a subclass from the current row.</summary>
        protected virtual void LoadAdditionalFields(SqlDataReader reader)
        {
        }

        /// <summary>Adds one "@column" parameter per column of a subclass to the INSERT.</summary>
        protected virtual void AddAdditionalFields(SqlCommand cmd)
        {
        }

        /// <summary>Adds one "@column" parameter per column of a subclass to the UPDATE.</summary>
        protected virtual void UpdateAdditionalFields(SqlCommand cmd)
        {
        }

        protected virtual void PreAdd()
        {
        }

        protected virtual void PostAdd()
        {
        }

        protected virtual void PreUpdate()
        {
        }

        protected virtual void PostUpdate()
        {
        }

        /// <summary>
        /// Whether value is unset: null, DBNull, empty text, a number of 0 or below, an empty Guid
        /// or a date not after DateTime2.MinSystemDate.
        /// </summary>
        protected static bool IsEmptyValue(object value)
        {
            // Examples: 0m, -1 and Guid.Empty count as empty; 5L, true and a date of 02.01.1900 do
            // not.
            switch (value)
            {
                case null: return true;
                case DBNull _: return true;
                case string s: return s.Length == 0;
                case Guid g: return g == Guid.Empty;
                // DateTime is matched before the IConvertible case, which would otherwise also
                // match it.
                case DateTime d: return d <= DateTime2.MinSystemDate;
                // Matched before the numeric case, so an enum is judged by its underlying number:
                // a member with value 0 counts as empty.
                case Enum e: return Convert.ToInt64(e) <= 0;
                // Only these seven numeric types are compared to 0; any other value, such as uint
                // or bool, reaches default and counts as set.
                case IConvertible c when value is int || value is long || value is short || value is decimal || value is double || value is float || value is byte:
                    return c.ToDecimal(System.Globalization.CultureInfo.InvariantCulture) <= 0;
                default: return false;
            }
        }

        /// <summary>Takes the base columns, then those of the subclass, from the current row of reader.</summary>
        protected void Load(SqlDataReader reader)
        {
            // Every base column must be in the row; reader["name"] throws for a missing one, so
            // queries select all columns.
            _id = Convert.ToInt64(reader["id"]);
            // A NULL or non-Guid clientid becomes Guid.Empty.
            _clientId = reader["clientid"] is Guid g ? g : Guid.Empty;
            _systemId = ToInt(reader["systemid"]);
            _object1 = ToLong(reader["objectid_1"]);
            _object2 = ToLong(reader["objectid_2"]);
            _object3 = ToLong(reader["objectid_3"]);
            _title = ToText(reader["title"]);
            _parentId = ToLong(reader["parentid"]);
            _creationTime = ToDate(reader["creationtime"]);
            _state = (TaskStates)ToInt(reader["state"]);
            _startTime = ToDate(reader["starttime"]);
            _endTime = ToDate(reader["endtime"]);
            _timerTime = ToDate(reader["timertime"]);
            _currentSeconds = ToLong(reader["currentseconds"]);
            _aproximateSeconds = ToLong(reader["aproximateseconds"]);
            _factSeconds = ToLong(reader["factseconds"]);
            _ownerId = ToLong(reader["ownerid"]);
            _ownerTitle = ToText(reader["ownername"]);
            _employeeId = ToLong(reader["employeeid"]);
            _employeeTitle = ToText(reader["employeename"]);
            _description = ToText(reader["description"]);
            _resultComment = ToText(reader["resultcomment"]);
            _resultState = ToInt(reader["resultstate"]);
            _lastModification = ToDate(reader["lastmodification"]);
            // Subclass columns are read last and _loaded is set only after them, so an exception
            // there leaves Loaded as it was.
            LoadAdditionalFields(reader);
            _loaded = true;
        }

        /// <summary>
        /// Lets TaskFactory fill a task built without a reader constructor.
        /// </summary>
        internal void LoadRow(SqlDataReader reader)
        {
            Load(reader);
        }

        private void LoadById(long id, SqlTransaction transaction)
        {
            try
            {
                // The transaction's connection is used as it is; it must already be open.
                if (transaction != null)
                {
                    using (var cmd = SelectByIdCommand(id, transaction.Connection, transaction))
                        LoadFirst(cmd);
                    return;
                }
                using (var connection = new SqlConnection(Settings.ConnectionString))
                {
                    connection.Open();
                    using (var cmd = SelectByIdCommand(id, connection, null))
                        LoadFirst(cmd);
                }
            }
            catch (Exception ex)
            {
                // A failed read clears Loaded and sets LastError but leaves _errorTrace unchanged.
                _loaded = false;
                LastError = ex.Message;
            }
        }

        private SqlCommand SelectByIdCommand(long id, SqlConnection connection, SqlTransaction transaction)
        {
            // "select *" brings the subclass columns too, for LoadAdditionalFields to read.
            var cmd = new SqlCommand("select * from " + TaskFactory.QuoteName(TableName) + " where id = @id", connection, transaction);
            cmd.Parameters.AddWithValue("@id", id);
            return cmd;
        }

        private void LoadFirst(SqlCommand cmd)
        {
            using (var reader = cmd.ExecuteReader())
            {
                // Only the first row is taken; id is the table's primary key, so there is at most
                // one.
                if (reader.Read())
                    Load(reader);
            }
        }

        /// <summary>
        /// clientid and creationtime are written only by the INSERT; the resulting column order is
        /// clientid, the base columns, then creationtime.
        /// </summary>
        private void AddBaseFields(SqlCommand cmd)
        {
            cmd.Parameters.AddWithValue("@clientid", _clientId);
            UpdateBaseFields(cmd);
            // Clamped again here, because an override of PreAdd could not change it after
            // AddTask's own check, but a caller can pass any date.
            cmd.Parameters.AddWithValue("@creationtime", NotBelowMin(_creationTime));
        }

        private void UpdateBaseFields(SqlCommand cmd)
        {
            cmd.Parameters.AddWithValue("@systemid", _systemId);
            cmd.Parameters.AddWithValue("@objectid_1", _object1);
            cmd.Parameters.AddWithValue("@objectid_2", _object2);
            cmd.Parameters.AddWithValue("@objectid_3", _object3);
            cmd.Parameters.AddWithValue("@title", _title ?? "");
            cmd.Parameters.AddWithValue("@parentid", _parentId);
            cmd.Parameters.AddWithValue("@state", (int)_state);
            // Dates before 01.01.1900 are raised to it: default(DateTime), year 1, lies below the
            // 1753 lower bound of SQL Server's datetime type, which the column uses.
            cmd.Parameters.AddWithValue("@starttime", NotBelowMin(_startTime));
            cmd.Parameters.AddWithValue("@endtime", NotBelowMin(_endTime));
            cmd.Parameters.AddWithValue("@timertime", NotBelowMin(_timerTime));
            cmd.Parameters.AddWithValue("@currentseconds", _currentSeconds);
            cmd.Parameters.AddWithValue("@aproximateseconds", _aproximateSeconds);
            cmd.Parameters.AddWithValue("@factseconds", _factSeconds);
            cmd.Parameters.AddWithValue("@ownerid", _ownerId);
            cmd.Parameters.AddWithValue("@ownername", _ownerTitle ?? "");
            cmd.Parameters.AddWithValue("@employeeid", _employeeId);
            cmd.Parameters.AddWithValue("@employeename", _employeeTitle ?? "");
            cmd.Parameters.AddWithValue("@description", _description ?? "");
            cmd.Parameters.AddWithValue("@resultcomment", _resultComment ?? "");
            cmd.Parameters.AddWithValue("@resultstate", _resultState);
            // Not clamped, since both AddTask and UpdateTask set it to DateTime.Now just before.
            cmd.Parameters.AddWithValue("@lastmodification", _lastModification);
        }

        /// <summary>Column names of the command's parameters, each once, in order (a repeated name keeps its last value).</summary>
        private static List<string> ColumnsOf(SqlCommand cmd)
        {
            // Walks a copied list of the parameters because it removes earlier duplicates from
            // cmd.Parameters while walking.
            var columns = new List<string>();
            // Names are matched without regard to case: "@Title" then "@title" leaves one
            // parameter, the later one, while the column list keeps the first spelling at the
            // first position.
            var seen = new Dictionary<string, SqlParameter>(StringComparer.OrdinalIgnoreCase);
            foreach (SqlParameter p in cmd.Parameters.Cast<SqlParameter>().ToList())
            {
                var name = p.ParameterName.TrimStart('@');
                if (seen.TryGetValue(name, out var earlier))
                {
                    cmd.Parameters.Remove(earlier);
                }
                else
                {
                    columns.Add(name);
                }
                seen[name] = p;
                // A parameter whose Value is null would make SqlClient report it as not supplied;
                // DBNull sends NULL instead.
                if (p.Value == null)
                    p.Value = DBNull.Value;
            }
            return columns;
        }

        private static object Run(SqlCommand cmd, SqlTransaction transaction, Func<SqlCommand, object> action)
        {
            // With a transaction the command joins it and its connection, which is neither opened
            // nor closed here.
            if (transaction != null)
            {
                cmd.Connection = transaction.Connection;
                cmd.Transaction = transaction;
                return action(cmd);
            }
            // The connection is disposed as soon as action returns, so action must finish all its
            // reading, as ExecuteScalar and ExecuteNonQuery do.
            using (var connection = new SqlConnection(Settings.ConnectionString))
            {
                connection.Open();
                cmd.Connection = connection;
                return action(cmd);
            }
        }

        private static DateTime NotBelowMin(DateTime value)
        {
            return value < DateTime2.MinSystemDate ? DateTime2.MinSystemDate : value;
        }

        /// <summary>
        /// NULL columns read as 0, 0, "" or DateTime2.MinSystemDate; other values go through
        /// Convert and throw when they do not fit, such as a bigint above int.MaxValue read by
        /// ToInt.
        /// </summary>
        private static long ToLong(object value) { return value == null || value is DBNull ? 0 : Convert.ToInt64(value); }
        private static int ToInt(object value) { return value == null || value is DBNull ? 0 : Convert.ToInt32(value); }
        private static string ToText(object value) { return value == null || value is DBNull ? "" : Convert.ToString(value); }
        private static DateTime ToDate(object value) { return value == null || value is DBNull ? DateTime2.MinSystemDate : Convert.ToDateTime(value); }

        #endregion
    }
}
