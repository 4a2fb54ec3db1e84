/*
 * Deletes a batch of payment requests on behalf of a user and reports the outcome as a four-column
 * table with one row per requested id, in input order. Each id is loaded, checked for delete
 * rights and deleted in its own transaction, so a failure for one id only affects that id's row.
 * The row colour encodes the outcome: dark red for a request not found or an exception, orange for
 * refused rights, and light green for a deletion. The message in the status column says why.
 */
using System;
using Tortalor.Aquilon2.Core;
using System.Collections.Generic;
using System.Drawing;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.GroupAction;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.PaymentRequests.Processor
{
    public class GroupActions
    {
        public static GroupActionResult DeleteUnpaid(User currentUser, ModuleManager userModuleManager, List<long> requestIds)
        {
            // A null list is rejected, while an empty list returns a table with columns and no
            // rows.
            if (requestIds == null)
            {
                throw new Exception("Необходимо передать значение не как null");
            }

            var deleteResult = "";

            var result = new GroupActionResult()
            {
                BaseObjectType = BaseObjectTypes.PaymentRequest, TableValue = new ModuleTableDto()
                {
                    CurrentColumns = new List<ColumnDto>()
                    {
                        new ColumnDto("colCreationTime", "Время создания", 0, 130, false),
                        new ColumnDto("colCategory", "Категория", 0, 100, false),
                        new ColumnDto("colSumm", "Сумма", 0, 100, false),
                        new ColumnDto("colStatus", "Статус", 0, 150, false),
                    },
                    CurrentRows = new List<TableRowDto>()
                }
            };
            
            var factory = new PaymentRequestItemsFactory();
            foreach (var requestId in requestIds)
            {
                // Declared outside the transaction lambda so the cells below can still show the
                // request's data after the lambda returns, or when it throws after loading.
                PaymentRequest paymentRequest = null;
                var curRow = new TableRowDto();
                try
                {
                    // A request that is not found or refused leaves the lambda by a normal return.
                    // Exceptions from loading, the rights check or the delete are caught below and
                    // shown as the row's message.
                    TransactionHelper.InTransaction(t =>
                    {
                        paymentRequest = factory.GetById(requestId, t);

                        if (paymentRequest == null)
                        {
                            deleteResult = "заявка не найдена";
                            curRow.Color = Color.DarkRed.ConvertColorToHex();
                            return;
                        }

                        // The row points at the request while it still exists. After a successful
                        // delete the Id is set back to 0.
                        curRow.Id = paymentRequest.Id;
                        // Rights are checked against the request's accounting date. When no reason
                        // is returned, a generic access-error message is shown instead.
                        if (!AccessFactory.ReadyToDrop(userModuleManager, paymentRequest, currentUser, paymentRequest.AccountingDate, out var error))
                        {
                            if (string.IsNullOrEmpty(error))
                            {
                                deleteResult = "ошибка прав доступа";
                            }
                            else
                            {
                                deleteResult = error;
                            }

                            curRow.Color = Color.Orange.ConvertColorToHex();
                            return;
                        }

                        paymentRequest.DeletePaymentRequest(t);
                        deleteResult = "удалено";
                        curRow.Color = Color.LightGreen.ConvertColorToHex();
                        curRow.Id = 0;

                    }, null);
                }
                catch (Exception ex)
                {
                    deleteResult = ex.Message;
                    curRow.Color = Color.DarkRed.ConvertColorToHex();
                }
                

                // Cells are built for every outcome. When the request was never loaded, the time,
                // category and sum cells are empty strings, and only the status message is filled.
                curRow.Cells = new List<TableCellDto>()
                {
                    new TableCellDto { Value = paymentRequest != null ? CommonTools.GetSmartYearTimeString(paymentRequest.CreationTime) : "" , CellType = TableCellTypes.Text},
                    new TableCellDto { Value = paymentRequest?.CategoryTitle ?? "", CellType = TableCellTypes.Text},
                    new TableCellDto { Value = paymentRequest != null ? paymentRequest.Sum.FormatSumm() : "", CellType = TableCellTypes.Text},
                    new TableCellDto { Value = deleteResult, CellType = TableCellTypes.Text},
                };
                        
                result.TableValue.CurrentRows.Add(curRow);
            }

            return result;

        }
    }
}
