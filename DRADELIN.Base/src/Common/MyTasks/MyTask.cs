/*
 * Maps one row of a SQL Server table, keyed by an id column, onto an object. Subclasses name the
 * table through GetTableName and supply their own columns through the load, add and update hooks.
 * Every public operation runs through TransactionHelper, either inside the caller's transaction or
 * in a fresh one that is committed on success and rolled back on an exception. IdField and
 * LoadedField are the shared state: loads and inserts set them and refuse an already loaded
 * instance, updates demand a loaded one, and Delete resets both. Each default async hook just
 * calls its sync twin, so overriding a sync hook changes both paths.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Reflection;

namespace DRADELIN.Base.Common.MyTasks
{
    /// <summary>
    /// Простейший класс для работы с задачей.
    /// Задача считается загруженной - если данные получены из существующей записи в БД.
    /// Задача считается незагруженной - если данных я нет (или если они не получены из БД), 
    /// даже если на момент запроса запись с таким Id действительно есть.
    /// 
    /// Ключ всегда - id.
    /// Тип ключа - обобщённый, все параметры запросов называются согласно id.
    /// 
    /// Требование - таблицы обязательно имеют колонку id типа int identity.
    /// Либо id передано явно, либо не передано вовсе вместо id.
    /// </summary>
    /// <typeparam name="TId"></typeparam>
    [Serializable]
    public class MyTask<TId>
    {
        #region const definitions

        protected const string IdDbParameter = "@Id";
        /// <summary>
        /// Column that LoadFromReader reads the id from, and the key under which explicit-id
        /// subclasses insert it.
        /// </summary>
        protected const string IdDbFieldString = "id";

        #endregion

        #region protected fields

        /// <summary>
        /// True only after a row was read or an insert returned its id; Load and LoadAsync clear it
        /// first, and Delete clears it after removing the row.
        /// </summary>
        protected bool LoadedField = false;
        /// <summary>
        /// Set before a load, check or delete so the command builders can bind it, replaced by the
        /// database value after a read or insert, and reset to default by Delete.
        /// </summary>
        protected TId IdField;

        #endregion

        #region public properties

        public bool Loaded
        { get { return LoadedField; } }

        public TId Id
        { get { return IdField; } }

        #endregion

        #region public virhrtual methods

        /// <summary>
        /// Subclasses override this to name their table; the text is spliced unquoted into every
        /// statement built below.
        /// </summary>
        protected virtual string GetTableName()
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns a select of every column for the current Id, enlisted in the given transaction;
        /// the casts require a SqlTransaction on a SqlConnection, and the caller disposes the
        /// command.
        /// </summary>
        protected virtual SqlCommand GetSelectByIdCommand(IDbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }

            var selectCommand = new SqlCommand(
                "select * from " + GetTableName() + " where id = @Id",
                (SqlConnection)transaction.Connection,
                (SqlTransaction)transaction);

            // If adding the parameter throws, the command is disposed before the exception is
            // rethrown, so no half-built command escapes undisposed.
            try
            {
                selectCommand.Parameters.AddWithValue(IdDbParameter, Id);

                return selectCommand;
            }
            catch (Exception)
            {
                selectCommand.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Selects the constant 1 for a matching row, so ExecuteScalar returns 1, or null when no
        /// row has this Id; Check and CheckAsync turn that into true or false.
        /// </summary>
        protected virtual SqlCommand GetCheckByIdCommand(IDbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }

            var selectCommand = new SqlCommand(
                "select (1) from " + GetTableName() + " where id = @Id",
                (SqlConnection)transaction.Connection,
                (SqlTransaction)transaction);

            try
            {
                selectCommand.Parameters.AddWithValue(IdDbParameter, Id);

                return selectCommand;
            }
            catch (Exception)
            {
                selectCommand.Dispose();
                throw;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Refuses a second load on the same instance; Id is stored first because Load builds its
        /// command from it.
        /// </summary>
        public void LoadById(TId id, IDbTransaction transaction = null)
        {
            if (Loaded)
            {
                throw new InvalidOperationException();
            }

            IdField = id;
            Load(transaction);
        }

        /// <summary>
        /// A loaded instance answers true without querying and ignores the id argument; otherwise
        /// the id is kept in IdField whether or not the row exists.
        /// </summary>
        public bool CheckById(TId id, IDbTransaction transaction = null)
        {
            if (Loaded)
            {
                return true;
            }

            IdField = id;
            return Check(transaction);
        }

        public async Task<bool> CheckByIdAsync(TId id, IDbTransaction transaction, CancellationToken ct)
        {
            if (Loaded) // фактически не нужно - дальше всё равно запрос примерно такой же выполняется 
            {
                return true;
            }

            // Stored before the query because GetCheckByIdCommand binds Id.
            IdField = id;
            return await CheckAsync(transaction, ct);
        }


        /// <summary>
        /// Hook for reading subclass columns from the current row; it runs after Id is set and
        /// before Loaded turns true.
        /// </summary>
        protected virtual void LoadAdditionalFields(SqlDataReader reader)
        {
        }

        /// <summary>
        /// A null transaction makes TransactionHelper open and commit its own.
        /// </summary>
        protected void Load(IDbTransaction transaction = null)
        {
            // Cleared first so the loaded guard in LoadFromReader passes when a subclass calls
            // Load to reload; if no row matches, nothing is read and the instance stays unloaded
            // without an exception, whereas LoadAsync throws.
            LoadedField = false;

            TransactionHelper.InTransaction((t) =>
                {
                    using (var selectCommand = GetSelectByIdCommand(t))
                    using (var reader = selectCommand.ExecuteReader())
                    {
                        // Only the first row is used; HasRows false or a failed Read skips
                        // loading.
                        if (reader.HasRows && reader.Read())
                        {
                            LoadFromReader(reader);
                        }
                    }
                },
                transaction);
        }

        /// <summary>
        /// Convert.ToInt64 maps the null scalar of a missing row to 0, so no row gives false and a
        /// found row, scalar 1, gives true.
        /// </summary>
        protected bool Check(IDbTransaction transaction = null)
        {
            return TransactionHelper.InTransaction(
                (t) =>
                {
                    using (var selectCommand = GetCheckByIdCommand(t))
                    {
                        var rowCountObject = selectCommand.ExecuteScalar();
                        return (0 < Convert.ToInt64(rowCountObject));
                    }
                },
                transaction);
        }

        /// <summary>
        /// Same as Check, with the token handed through InTransactionAsync to ExecuteScalarAsync.
        /// </summary>
        protected async Task<bool> CheckAsync(IDbTransaction transaction, CancellationToken ct)
        {
            return await TransactionHelper.InTransactionAsync(
                async (t, c) =>
                {
                    using (var selectCommand = GetCheckByIdCommand(t))
                    {
                        var rowCountObject = await selectCommand.ExecuteScalarAsync(c);
                        return (0 < Convert.ToInt64(rowCountObject));
                    }
                },
                transaction,
                ct);
        }

        /// <summary>
        /// Public so a caller holding an open reader can fill an instance from its current row. The
        /// order matters: Id first, then subclass columns, then Loaded, then PostLoad, so PostLoad
        /// sees a loaded object. If LoadAdditionalFields throws, Id has changed but Loaded stays
        /// false.
        /// </summary>
        public void LoadFromReader(SqlDataReader reader)
        {
            if (Loaded)
            {
                throw new InvalidOperationException();
            }
            IdField = reader[IdDbFieldString].GetValueOfType<TId>();

            LoadAdditionalFields(reader);

            LoadedField = true;

            PostLoad();
        }

        /// <summary>
        /// Hook run after Loaded becomes true; the base does nothing.
        /// </summary>
        protected virtual void PostLoad()
        { }
        #endregion

        #region public asyn methods

        /// <summary>
        /// The default builds the command synchronously through GetSelectByIdCommand and ignores
        /// the token.
        /// </summary>
        protected virtual async Task<SqlCommand> GetSelectByIdCommandAsync(
            IDbTransaction transaction, CancellationToken ct)
        {
            return GetSelectByIdCommand(transaction);
        }

        /// <summary>
        /// Same contract as LoadById, awaiting LoadAsync.
        /// </summary>
        public async Task LoadByIdAsync(TId id, IDbTransaction transaction, CancellationToken ct)
        {
            if (Loaded)
            {
                throw new InvalidOperationException();
            }

            IdField = id;
            await LoadAsync(transaction, ct);
        }

        /// <summary>
        /// Unlike Load, a missing row raises SimpleErrorMessageException, which rolls back a
        /// transaction the helper opened.
        /// </summary>
        protected async Task LoadAsync(IDbTransaction transaction, CancellationToken ct)
        {
            LoadedField = false;

            await TransactionHelper.InTransactionAsync(
                async (t, c) =>
                {
                    using (var selectCommand = await GetSelectByIdCommandAsync(t, c))
                    using (var reader = await selectCommand.ExecuteReaderAsync(c))
                    {
                        if (false == reader.HasRows || false == await reader.ReadAsync(c))
                        {
                            throw new Utils.Exceptions.SimpleErrorMessageException("id not found");
                        }

                        await LoadFromReaderAsync(reader, c);
                    }
                },
                transaction,
                ct);
        }

        /// <summary>
        /// Follows the LoadFromReader order but calls the async hooks, whose defaults reach the
        /// sync ones.
        /// </summary>
        public async Task LoadFromReaderAsync(SqlDataReader reader, CancellationToken ct)
        {
            if (Loaded)
            {
                throw new InvalidOperationException();
            }

            IdField = reader[IdDbFieldString].GetValueOfType<TId>();

            await LoadAdditionalFieldsAsync(reader, ct);

            LoadedField = true;

            await PostLoadAsync(ct);

        }

        /// <summary>
        /// The default runs PostLoad synchronously, so sync PostLoad overrides also apply on the
        /// async path.
        /// </summary>
        protected virtual async Task PostLoadAsync(CancellationToken ct)
        { PostLoad(); }

        /// <summary>
        /// The default delegates to LoadAdditionalFields without using the token.
        /// </summary>
        protected virtual async Task LoadAdditionalFieldsAsync(SqlDataReader reader, CancellationToken ct)
        {
            LoadAdditionalFields(reader);
        }

        #endregion

        #region insert

        protected virtual SqlCommand GetInsertCommand(IDbTransaction transaction, Dictionary<string, object> values)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }

            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            // "insert into tablename (fieldnname1, fieldname2, fieldname3) values (@5,@7,@8)";
            var insertCommand = new SqlCommand();

            try
            {
                // No fields gives "insert into T OUTPUT Inserted.id default values", so the new id
                // still comes back as the scalar.
                if (0 >= values.Count)
                {
                    var s = "insert into " + GetTableName() + " OUTPUT Inserted.id default values";
                    insertCommand.CommandText = s;
                }
                else
                {
                    var sb = new StringBuilder("insert into " + GetTableName() + " (");

                    foreach (string name in values.Keys)
                    {
                        sb = sb.Append(name).Append(",");
                    }

                    // Drops the comma after the last column name before closing the column list.
                    sb = sb.Remove(sb.Length - (",".Length), ",".Length).Append(") OUTPUT Inserted.id values (");

                    // Enumerates the same unchanged dictionary again, so the parameters come out
                    // in the same order as the columns.
                    foreach (var item in values)
                    {
                        string str = "@" + item.Key;
                        sb = sb.Append(str).Append(",");

                        // A parameter with a null Value counts as not supplied, so null is sent as
                        // DBNull to store SQL NULL.
                        insertCommand.Parameters.AddWithValue(str, item.Value ?? DBNull.Value);
                    }


                    // Drops the trailing comma after the last parameter and closes the values
                    // list.
                    sb = sb.Remove(sb.Length - (",".Length), ",".Length).Append(")");

                    insertCommand.CommandText = sb.ToString();
                }

                // The casts require a SqlTransaction on a SqlConnection; a failure lands in the
                // catch, which disposes the command.
                insertCommand.Connection = (SqlConnection)transaction.Connection;
                insertCommand.Transaction = (SqlTransaction)transaction;

                return insertCommand;
            }
            catch (Exception)
            {
                insertCommand.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Runs inside the transaction before GetAddAdditionalFields, so an override can prepare
        /// values that it returns, as VerySmartTaskStringGuidId does with its id; the base only
        /// rejects null.
        /// </summary>
        protected virtual void PreAdd(IDbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }
        }

        /// <summary>
        /// Runs in the same transaction after Id and Loaded have been set from the insert.
        /// </summary>
        protected virtual void PostAdd(IDbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }
        }

        // чтобы не передавать параметры через объект, можно такими методами вытаскивать их
        // (особенно в асинхронном варианте, где вслучае колбэков или ...)
        protected virtual Dictionary<string, object> GetAddAdditionalFields()
        {
            // No columns by default, so the insert falls back to the default values form.
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// The order is PreAdd, collect fields, insert, take the returned id, mark loaded, then
        /// PostAdd. Any exception rolls back a transaction the helper owns; if PostAdd throws, Id
        /// and Loaded are already set on the instance.
        /// </summary>
        public void Add(IDbTransaction transaction)
        {
            if (Loaded)
            {
                throw new NotSupportedException();
            }

            TransactionHelper.InTransaction((t) =>
                {
                    PreAdd(t);
                    using (var addCommand = GetInsertCommand(t, GetAddAdditionalFields()))
                    {
                        var scalarValueOfInsertedId = addCommand.ExecuteScalar();

                        // A null or DBNull scalar means OUTPUT returned no id.
                        if (scalarValueOfInsertedId is DBNull || null == scalarValueOfInsertedId)
                        {
                            throw new Utils.Exceptions.SimpleErrorMessageException("Addition failed");
                        }

                        // The returned id is converted to TId through GetValueOfType.
                        IdField = scalarValueOfInsertedId.GetValueOfType<TId>();
                        LoadedField = true;
                    }
                    PostAdd(t);
                },
                transaction);
        }
        #endregion

        #region insert async
        /// <summary>
        /// The default builds the command synchronously and ignores the token; the same holds for
        /// the other async command builders and async Pre/Post hooks below, which call their sync
        /// versions.
        /// </summary>
        protected virtual async Task<SqlCommand> GetInsertCommandAsync(
            IDbTransaction transaction,
            Dictionary<string, object> values,
            CancellationToken ct)
        {
            return GetInsertCommand(transaction, values);
        }

        protected virtual async Task PreAddAsync(IDbTransaction transaction, CancellationToken ct)
        {
            PreAdd(transaction);
        }

        protected virtual async Task PostAddAsync(IDbTransaction transaction, CancellationToken ct)
        {
            PostAdd(transaction);
        }

        /// <summary>
        /// Unlike the other async defaults, this runs the sync hook on the thread pool through
        /// Task.Run; a token that is already cancelled cancels the task before the hook runs.
        /// </summary>
        protected virtual async Task<Dictionary<string, object>> GetAddAdditionalFieldsAsync(CancellationToken ct)
        {
            return await Task.Run(() => GetAddAdditionalFields(), ct);
        }

        /// <summary>
        /// Mirrors Add step for step, with the fields collected after PreAddAsync has run.
        /// </summary>
        public async Task AddAsync(IDbTransaction transaction, CancellationToken ct)
        {
            if (Loaded)
            {
                throw new NotSupportedException();
            }

            await TransactionHelper.InTransactionAsync(
                async (t, c) =>
                {
                    await PreAddAsync(t, c);
                    using (var addCommand = await GetInsertCommandAsync(t, await GetAddAdditionalFieldsAsync(c), c))
                    {
                        var scalarValueOfInsertedId = await addCommand.ExecuteScalarAsync(c);

                        if (scalarValueOfInsertedId is DBNull || null == scalarValueOfInsertedId)
                        {
                            throw new Utils.Exceptions.SimpleErrorMessageException("Addition failed");
                        }

                        IdField = scalarValueOfInsertedId.GetValueOfType<TId>();
                        LoadedField = true;
                    }
                    await PostAddAsync(t, c);
                },
                transaction,
                ct);


        }
        #endregion

        #region update
        protected virtual SqlCommand GetUpdateCommand(IDbTransaction transaction, Dictionary<string, object> values)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }

            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            if (0 >= values.Count)
            {
                throw new ArgumentException(nameof(values));
            }

            var updateCommand = new SqlCommand();
            try
            {
                var sb = new StringBuilder("update " + GetTableName() + " set ");

                foreach (string name in values.Keys)
                {
                    string str = "@" + name;
                    sb = sb.Append(name).Append("=").Append(str).Append(",");

                    updateCommand.Parameters.AddWithValue(str, values[name] ?? DBNull.Value);
                }

                // Removes the comma after the last assignment before appending the key condition.
                sb = sb.Remove(sb.Length - (",".Length), ",".Length).Append(" where id = @Id");

                updateCommand.CommandText = sb.ToString();

                updateCommand.Connection = (SqlConnection)transaction.Connection;
                updateCommand.Transaction = (SqlTransaction)transaction;
                updateCommand.Parameters.AddWithValue(IdDbParameter, Id);

                return updateCommand;
            }
            catch (Exception)
            {
                updateCommand.Dispose();
                throw;
            }
        }

        protected virtual void PreUpdate(IDbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }
        }

        protected virtual void PostUpdate(IDbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }
        }

        /// <summary>
        /// Nothing to update by default, so Update then only runs its hooks.
        /// </summary>
        protected virtual Dictionary<string, object> GetUpdateAdditionalFields()
        {
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Requires a loaded instance. An empty field set skips the statement but still runs both
        /// hooks. Zero affected rows, for example when the row is already gone, throws and rolls
        /// back an owned transaction.
        /// </summary>
        public void Update(IDbTransaction transaction)
        {
            if (false == Loaded)
            {
                throw new NotSupportedException();
            }

            TransactionHelper.InTransaction((t) =>
                {
                    PreUpdate(t);
                    var updateParams = GetUpdateAdditionalFields();
                    if (0 < updateParams.Count)
                    {
                        using (var updateCommand = GetUpdateCommand(t, updateParams))
                        {
                            if (0 >= updateCommand.ExecuteNonQuery())
                            {
                                throw new Utils.Exceptions.SimpleErrorMessageException("Updation failed");
                            }
                        }
                    }

                    PostUpdate(t);
                },
                transaction);
        }
        #endregion

        #region update async
        protected virtual async Task<SqlCommand> GetUpdateCommandAsync(
            IDbTransaction transaction,
            Dictionary<string, object> values,
            CancellationToken ct)
        {
            return GetUpdateCommand(transaction, values);
        }

        protected virtual async Task PreUpdateAsync(IDbTransaction transaction, CancellationToken ct)
        {
            PreUpdate(transaction);
        }

        protected virtual async Task PostUpdateAsync(IDbTransaction transaction, CancellationToken ct)
        {
            PostUpdate(transaction);
        }

        /// <summary>
        /// Calls the sync hook on the current thread, not through Task.Run as the add variant does.
        /// </summary>
        protected virtual async Task<Dictionary<string, object>> GetUpdateAdditionalFieldsAsync(CancellationToken ct)
        {
            return GetUpdateAdditionalFields();
        }

        /// <summary>
        /// Mirrors Update, awaiting each step with the token.
        /// </summary>
        public async Task UpdateAsync(IDbTransaction transaction, CancellationToken ct)
        {
            if (false == Loaded)
            {
                throw new NotSupportedException();
            }

            await TransactionHelper.InTransactionAsync(
                async (t, c) =>
                {
                    await PreUpdateAsync(t, c);

                    var updateParams = await GetUpdateAdditionalFieldsAsync(c);
                    if (0 < updateParams.Count)
                    {
                        using (var updateCommand = await GetUpdateCommandAsync(t, updateParams, c))
                        {
                            int res = await updateCommand.ExecuteNonQueryAsync(c);
                            if (0 >= res)
                            {
                                throw new Utils.Exceptions.SimpleErrorMessageException("Updation failed");
                            }
                        }
                    }

                    await PostUpdateAsync(t, c);
                },
                transaction,
                ct);


        }

        #endregion

        #region delete

        /// <summary>
        /// Deletes by the current Id; the casts and the disposal on failure follow the select
        /// builder.
        /// </summary>
        protected virtual SqlCommand GetDeleteCommand(IDbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }

            // "delete from tablename where fieldnname1 = @5"; 
            var deleteCommand = new SqlCommand(
                "delete from " + GetTableName() + " where id = @Id",
                (SqlConnection)transaction.Connection,
                (SqlTransaction)transaction);

            try
            {
                deleteCommand.Parameters.AddWithValue(IdDbParameter, Id);

                return deleteCommand;
            }
            catch (Exception)
            {
                deleteCommand.Dispose();
                throw;
            }
        }

        protected virtual void PreDelete(IDbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }
        }

        protected virtual void PostDelete(IDbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }
        }

        /// <summary>
        /// Does not check Loaded, so it deletes whatever row Id names, and zero affected rows
        /// throws. After the delete, Loaded and Id are reset before PostDelete runs, so PostDelete
        /// sees the default id.
        /// </summary>
        public void Delete(IDbTransaction transaction)
        {
            TransactionHelper.InTransaction((t) =>
                {
                    PreDelete(t);
                    using (var deleteCommand = GetDeleteCommand(t))
                    {
                        if (0 >= deleteCommand.ExecuteNonQuery())
                        {
                            throw new Utils.Exceptions.SimpleErrorMessageException("Updation failed");
                        }
                    }
                    LoadedField = false;
                    IdField = default(TId);
                    PostDelete(t);
                },
                transaction);
        }

        #endregion

        #region delete async

        protected virtual async Task<SqlCommand> GetDeleteCommandAsync(IDbTransaction transaction, CancellationToken ct)
        {
            return GetDeleteCommand(transaction);
        }

        protected virtual async Task PreDeleteAsync(IDbTransaction transaction, CancellationToken ct)
        {
            PreDelete(transaction);
        }

        protected virtual async Task PostDeleteAsync(IDbTransaction transaction, CancellationToken ct)
        {
            PostDelete(transaction);
        }

        /// <summary>
        /// Mirrors Delete, including the reset before PostDeleteAsync.
        /// </summary>
        public async Task DeleteAsync(IDbTransaction transaction, CancellationToken ct)
        {
            await TransactionHelper.InTransactionAsync(
                async (t, c) =>
                {
                    await PreDeleteAsync(t, c);
                    using (var deleteCommand = await GetDeleteCommandAsync(t, c))
                    {
                        int res = await deleteCommand.ExecuteNonQueryAsync(c);
                        if (0 >= res)
                        {
                            throw new Utils.Exceptions.SimpleErrorMessageException("Updation failed");
                        }
                    }
                    LoadedField = false;
                    IdField = default(TId);
                    await PostDeleteAsync(t, c);
                },
                transaction,
                ct);

        }
        #endregion
    }
}
