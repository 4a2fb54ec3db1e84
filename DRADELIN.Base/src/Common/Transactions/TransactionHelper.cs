/*
 * Runs a delegate against a SQL Server transaction: the caller's when one is given, otherwise one
 * opened here on a new connection from Settings.ConnectionString. A transaction opened here is
 * committed when the delegate returns and rolled back when it throws, and any rollback failure is
 * swallowed so the delegate's exception reaches the caller. Variants return a value or not, run
 * async with a CancellationToken, use read uncommitted isolation without accepting an outer
 * transaction, or roll back even on success for tests. MyTask routes all its database work through
 * here.
 */
using System;
using System.Data;
using OBBELOR.Libs.Services.Tasks;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace DRADELIN.Base.Common.Transactions
{
    public static class TransactionHelper
    {
        /// <summary>
        /// Returns the action's result. With an outer transaction, the action just runs inside it
        /// and its exceptions pass through untouched; otherwise a connection and a transaction are
        /// opened here and closed when the call ends.
        /// </summary>
        public static TRet InTransaction<TRet>(Func<IDbTransaction, TRet> action, IDbTransaction transaction = null)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // если passed в качестве параметра внешняя транзакция - то выполняем её по ней 
            if (transaction != null)
            {
                // The caller owns this transaction, so nothing is committed or rolled back here.
                return action(transaction);
            }

            // если транзакция передана не была - то создаём новую 
            using (var connection = new SqlConnection(Settings.ConnectionString))
            {
                connection.Open();

                // The parameter variable is reused for the owned transaction; the nested using
                // disposes it before the connection.
                using (transaction = connection.BeginTransaction())
                {
                    try
                    {
                        var res = action(transaction);
                        // Commit is inside the try, so a failed commit also triggers the rollback
                        // attempt.
                        transaction.Commit();
                        return res;
                    }
                    catch (Exception)
                    {
                        // A rollback failure, for instance on a broken connection, is swallowed so
                        // that the action's own exception is the one rethrown.
                        try
                        {
                            transaction.Rollback();
                        }
                        catch
                        {
                            //                            ignored
                        }
                        // наружу даже в случае rollback - пробрасываем исключение
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as the generic overload, for actions without a result.
        /// </summary>
        public static void InTransaction(Action<IDbTransaction> action, IDbTransaction transaction = null)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            if (transaction != null)
            {
                action.Invoke(transaction);
                return;
            }

            using (var connection = new SqlConnection(Settings.ConnectionString))
            {
                connection.Open();

                using (transaction = connection.BeginTransaction())
                {
                    try
                    {
                        action.Invoke(transaction);
                        transaction.Commit();
                        return;
                    }
                    catch (Exception)
                    {
                        try
                        {
                            transaction.Rollback();
                        }
                        catch
                        {
                            //                            ignored
                        }
                        // наружу даже в случае rollback - пробрасываем исключение
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Always opens its own connection and takes no outer transaction. Read uncommitted
        /// isolation lets the action see rows that other transactions have not committed yet. The
        /// transaction is committed on success and rolled back on an exception.
        /// </summary>
        public static void InTransactionReadUncommitted(Action<IDbTransaction> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            using (var connection = new SqlConnection(Settings.ConnectionString))
            {
                connection.Open();

                using (var transaction = connection.BeginTransaction(IsolationLevel.ReadUncommitted))
                {
                    try
                    {
                        action(transaction);
                        transaction.Commit();
                        return;
                    }
                    catch (Exception)
                    {
                        try
                        {
                            transaction.Rollback();
                        }
                        catch
                        {
                            // ignored
                        }
                        // наружу даже в случае rollback - пробрасываем исключение
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Value-returning form of the read uncommitted variant.
        /// </summary>
        public static TRet InTransactionReadUncommitted<TRet>(Func<IDbTransaction, TRet> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            using (var connection = new SqlConnection(Settings.ConnectionString))
            {
                connection.Open();

                using (var transaction = connection.BeginTransaction(IsolationLevel.ReadUncommitted))
                {
                    try
                    {
                        var res = action(transaction);
                        transaction.Commit();
                        return res;
                    }
                    catch (Exception)
                    {
                        try
                        {
                            transaction.Rollback();
                        }
                        catch
                        {
                            // ignored
                        }
                        // наружу даже в случае rollback - пробрасываем исключение
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Rolls back even when the action succeeds, so its writes never persist; given an outer
        /// transaction, it only runs the action and leaves the outcome to the caller.
        /// </summary>
        public static void InTransactionForTests(Action<IDbTransaction> action, IDbTransaction transaction = null)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            if (transaction != null)
            {
                action.Invoke(transaction);
                return;
            }

            using (var connection = new SqlConnection(Settings.ConnectionString))
            {
                connection.Open();

                using (transaction = connection.BeginTransaction())
                {
                    try
                    {
                        action.Invoke(transaction);
                        transaction.Rollback();
                        return;
                    }
                    catch (Exception)
                    {
                        try
                        {
                            transaction.Rollback();
                        }
                        catch
                        {
                            // ignored
                        }
                        // наружу даже в случае rollback - пробрасываем исключение
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Async form: the connection opens through OpenAsync with the token, which is also handed
        /// to the action, while BeginTransaction, Commit and Rollback run synchronously. A
        /// cancellation surfacing from the action is an exception like any other and rolls back an
        /// owned transaction.
        /// </summary>
        public static async Task<TRet> InTransactionAsync<TRet>(
            Func<IDbTransaction, CancellationToken, Task<TRet>> action,
            IDbTransaction transaction = null,
            CancellationToken ct = default(CancellationToken))
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            if (transaction != null)
            {
                return await action(transaction, ct);
            }

            using (var connection = new SqlConnection(Settings.ConnectionString))
            {
                // If the token is cancelled here, the exception comes before any transaction
                // exists, so there is nothing to roll back.
                await connection.OpenAsync(ct);

                using (transaction = connection.BeginTransaction())
                {
                    try
                    {
                        var res = await action(transaction, ct);
                        transaction.Commit();
                        return res;
                    }
                    catch (Exception)
                    {
                        try
                        {
                            transaction.Rollback();
                        }
                        catch
                        {
                            // ignored
                        }
                        // наружу даже в случае rollback - пробрасываем исключение
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Non-generic async form, with the same ownership and rollback rules.
        /// </summary>
        public static async Task InTransactionAsync(
            Func<IDbTransaction, CancellationToken, Task> action,
            IDbTransaction transaction = null,
            CancellationToken ct = default(CancellationToken))
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            if (transaction != null)
            {
                await action(transaction, ct);
                return;
            }

            using (var connection = new SqlConnection(Settings.ConnectionString))
            {
                await connection.OpenAsync(ct);

                using (transaction = connection.BeginTransaction())
                {
                    try
                    {
                        await action(transaction, ct);
                        transaction.Commit();
                        return;
                    }
                    catch (Exception)
                    {
                        try
                        {
                            transaction.Rollback();
                        }
                        catch
                        {
                            // ignored
                        }
                        // наружу даже в случае rollback - пробрасываем исключение
                        throw;
                    }
                }
            }
        }
    }
}
