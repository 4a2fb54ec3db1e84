/*
 * Produces sequential invoice numbers per company and stores one number on an operation.
 * GetNextInvoceIndex reads the largest InvoceIndex already in a2_tasks for the company within the
 * current period and returns the next one. SetInvoiceNumberForOperation writes a number to both
 * a2_tasks and dog_operations, and a2_tasks is where a later GetNextInvoceIndex finds it.
 */
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using System;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Invoices
{
    /// <summary>
    /// Фабрика счетов (связаннных с операций в бытовых/коммуникациях, гарантиках, автоуслугах и тп)
    /// </summary>
    public class InvoicesFactory
    {
        public long GetNextInvoceIndex(long companyId, IDbTransaction transaction)
        {
            return DRADELIN.Base.Common.Transactions.TransactionHelper.InTransaction<long>(t =>
                {
                    // The period comes from this value. With ByDay it is the current local day,
                    // from midnight to the next midnight, so numbering restarts at 1 each day.
                    InvoiceNumberGeneratorType generatorType = InvoiceNumberGeneratorType.ByDay;

                    var beginDate = DateTime2.MinSystemDate;
                    var endDate = DateTime2.MinSystemDate;

                    switch (generatorType)
                    {
                        case DRADELIN.Base.Invoices.InvoiceNumberGeneratorType.ByYear:
                            {
                                beginDate = new DateTime(DateTime.Now.Year, 1, 1);
                                endDate = new DateTime(DateTime.Now.Year, 12, 31);
                                break;
                            }
                        case DRADELIN.Base.Invoices.InvoiceNumberGeneratorType.ByDay:
                            {
                                beginDate = DateTime.Now.Date;
                                endDate = beginDate.Date.AddDays(1);
                                break;
                            }
                        case DRADELIN.Base.Invoices.InvoiceNumberGeneratorType.ByMonth:
                            {
                                beginDate = DateTools.GetFirstDayOfMonth(DateTime.Now);
                                endDate = DateTools.GetLastDayOfMonth(beginDate);
                                // The end is moved to the midnight after the last day because the
                                // query uses a strict less-than.
                                endDate = endDate.Date.AddDays(1);
                                break;
                            }

                        // Any other value leaves both dates at MinSystemDate, an empty range, so
                        // the result is 1.
                        default:
                            break;
                    }

                    var sqlCommand = new System.Data.SqlClient.SqlCommand(@"select max(InvoceIndex) from a2_tasks where objectType = 1 and companyId = @companyId and factCreationDate >= @beginDate and factCreationDate < @endDate", t.Connection as SqlConnection);
                    // The casts need a SqlClient transaction. The command runs on that
                    // transaction's connection, so it sees uncommitted rows of the same
                    // transaction.
                    sqlCommand.Transaction = t as SqlTransaction;
                    
                    sqlCommand.Parameters.AddWithValue("@companyId", companyId);
                    sqlCommand.Parameters.AddWithValue("@beginDate", beginDate);
                    sqlCommand.Parameters.AddWithValue("@endDate", endDate);
                    var result = sqlCommand.ExecuteScalar();
                    long resImt = 0;

                    // No matching rows give a NULL maximum, so numbering starts at 1, and a
                    // negative maximum is treated as 0. Example: a maximum of 41 returns 42.
                    if (result == null)
                        resImt++;
                    else if (result is DBNull)
                        resImt++;
                    else
                    {
                        resImt = Convert.ToInt64(result);
                        if (resImt < 0)
                        {
                            resImt = 0;
                        }
                        resImt++;
                    }

                    return resImt;


                }, transaction);
        }

        public void SetInvoiceNumberForOperation(long index, long operationId, IDbTransaction transaction)
        {
            // Both updates run in one transaction, the caller's if given. The a2_tasks rows are
            // matched by calcOperationId and the operation row by its id.
            DRADELIN.Base.Common.Transactions.TransactionHelper.InTransaction(t =>
                {
                    var sqlCommandTask = new System.Data.SqlClient.SqlCommand(@"update a2_tasks set InvoceIndex = @index where calcOperationId = @operationId", t.Connection as SqlConnection);
                    sqlCommandTask.Transaction = t as SqlTransaction;
                    sqlCommandTask.Parameters.AddWithValue("@index", index);
                    sqlCommandTask.Parameters.AddWithValue("@operationId", operationId);
                    sqlCommandTask.ExecuteNonQuery();

                    var sqlCommandOp = new System.Data.SqlClient.SqlCommand(@"update dog_operations set InvoceIndex = @index where id = @operationId", t.Connection as SqlConnection);
                    sqlCommandOp.Transaction = t as SqlTransaction;
                    sqlCommandOp.Parameters.AddWithValue("@index", index);
                    sqlCommandOp.Parameters.AddWithValue("@operationId", operationId);
                    sqlCommandOp.ExecuteNonQuery();
                }, transaction);
        }
    }
}
