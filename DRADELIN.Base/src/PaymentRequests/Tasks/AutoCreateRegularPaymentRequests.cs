/*
 * Creates the next occurrence of every regular payment request whose factCreationDate is before
 * now and which has no successor recorded yet. For each one it adds a copy with the same data and
 * copies over the security-status fields. It then moves the copy's accounting date forward by a
 * month, a week or a day, saves the copy, and stores the copy's Id in the original's
 * PaymentRequestRegularIdInFuture, so the filter does not pick the original again. The error texts
 * for failed requests are gathered and written as one error log entry.
 */
using System;
using System.Data.SqlClient;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.UserLogs;

namespace DRADELIN.Base.PaymentRequests.Tasks
{
    public class AutoCreateRegularPaymentRequests
    {
        public static void Run()
        {
            // All copies are made in one transaction; a failure for one request is caught, rolled
            // back to the savepoint taken before it and logged below, so the others still go through.
            TransactionHelper.InTransaction(t =>
            {
                var errors = "";
                var factory = new PaymentRequestItemsFactory();
                var filter = factory.CreateFilter();
                // The last condition excludes requests that already have a successor. Because the
                // copy is not yet linked to a successor, it becomes a candidate itself once its
                // own factCreationDate has passed.
                filter.AdditionalFilter = "IsRegularPayment = 1 and factCreationDate < @endDate and PaymentRequestRegularIdInFuture = 0";
                // DateTime.Now is local time, so the comparison assumes factCreationDate is stored
                // in local time.
                filter.FilterParams.Add(new SqlParameter("@endDate", DateTime.Now));
                foreach (var regPaymentRequest in factory.GetByFilter(filter, t))
                {
                    try
                    {
                        ((SqlTransaction)t).Save("regPaymentRequest");
                        // The copy starts with the original's accounting date; the date is moved
                        // forward further down before the copy is saved again.
                        var newPaymentRequest = factory.AddPaymentRequest(regPaymentRequest.PrimaryObject, null,
                            regPaymentRequest.AccountingDate, regPaymentRequest.CategoryId, regPaymentRequest.SubCategory, regPaymentRequest.OwnerId, regPaymentRequest.OwnerTitle,
                            regPaymentRequest.MoneyDescription, regPaymentRequest.Sum, 1, "", regPaymentRequest.TransferMoneyType, regPaymentRequest.FilialId,
                            regPaymentRequest.CompanyId, regPaymentRequest.IsRegularPayment, regPaymentRequest.PaymentRequestRegularType, regPaymentRequest.ResultComment, t, null);
                        
                        // These fields are not arguments of AddPaymentRequest, so they are set on
                        // the copy here and saved by the TryModify call below.
                        newPaymentRequest.CategoryTitle = regPaymentRequest.CategoryTitle;
                        newPaymentRequest.AggregatedSecurityStatusString = regPaymentRequest.AggregatedSecurityStatusString;
                        newPaymentRequest.AggregatedSecurityStatusCode = regPaymentRequest.AggregatedSecurityStatusCode;
                        newPaymentRequest.LastSecurityStepCode = regPaymentRequest.LastSecurityStepCode;
                        newPaymentRequest.LastSecurityStepAuthorName = regPaymentRequest.LastSecurityStepAuthorName;

                        // MinSystemDate marks "no shift". Any regular type other than Month, Week
                        // or Day leaves the copy on the original's accounting date.
                        var newAccountingDaate = OBBELOR.Libs.DateTime2.MinSystemDate;
                        switch (regPaymentRequest.PaymentRequestRegularType)
                        {
                            case PaymentRequestRegularType.Month:
                                // AddMonths clamps the day to the target month's length, so an
                                // accounting date on day 31 moves to day 30 when the next month
                                // has 30 days.
                                newAccountingDaate = regPaymentRequest.AccountingDate.AddMonths(1);
                                break;
                            case PaymentRequestRegularType.Week:
                                newAccountingDaate = regPaymentRequest.AccountingDate.AddDays(7);
                                break;
                            case PaymentRequestRegularType.Day:
                                newAccountingDaate = regPaymentRequest.AccountingDate.AddDays(1);
                                break;
                        }

                        if ((newAccountingDaate > OBBELOR.Libs.DateTime2.MinSystemDate))
                        {
                            newPaymentRequest.AccountingDate = newAccountingDaate;
                        }
                        
                        // A false result is turned into an exception, so the catch block rolls
                        // back to the savepoint, including the copy added above.
                        if (!factory.TryModify(newPaymentRequest, t))
                        {
                            throw new Exception("ошибка обновления регулярной заявки на оплату на будущий период, Id: " + newPaymentRequest.Id);
                        }

                        // The original is linked only after the copy has been saved. If this
                        // second update fails, the rollback removes both changes, and the original
                        // is picked up again on a later run.
                        regPaymentRequest.PaymentRequestRegularIdInFuture = newPaymentRequest.Id;
                        if (!factory.TryModify(regPaymentRequest, t))
                        {
                            throw new Exception("Ошибка обновления текущей регулярной заявки на оплату, Id: " + regPaymentRequest.Id);
                        }
                    }
                    catch (Exception ex)
                    {
                        ((SqlTransaction)t).Rollback("regPaymentRequest");
                        // Messages accumulate one per line, each carrying the failing request's
                        // Id.
                        errors += $"Возникла ошибка при попытке создать регулярную заявку на основе текущей Id: {regPaymentRequest.Id}, ошибка: {ex.Message}{Environment.NewLine}";
                    }
                }

                // The log entry is written only when at least one request failed; successful runs
                // leave no log entry.
                if (!string.IsNullOrEmpty(errors))
                {
                    UserLogManager.Instance.AddErrorLog("AutoCreateRegularPaymentRequests", "Ошибка автоматического создания регулярных заявок на оплату на сервере", errors, "", false);
                }

            }, null);
        }
    }
}
