/*
 * Deletes a single payment that is not tied to an operation, together with the records that depend
 * on it. All work runs through TransactionHelper.InTransaction, which receives either the caller's
 * transaction or none. In order, it deletes the payment, recalculates its calculation, unlinks or
 * deletes the linked payment, deletes the cash documents and updates payment statistics, then
 * writes a user log. Any problem along the way is gathered into one message and thrown at the end.
 * The class also derives from a validation processor, but it declares no form fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Operations;
using DRADELIN.Base.PaymentRequests;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Security;
using DRADELIN.Base.Strategy;
using DRADELIN.Base.UserLogs;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using DRADELIN.Services;
using DRADELIN.Base.Contracts;

namespace DRADELIN.Base.Payments.Processor
{
    public class RemovePayment : DRADELIN.Base.Validation.ValidationProcessor
    {
        /// <summary>
        /// Throws if the payment cannot be loaded or if it has a positive PaymentOperationId; such
        /// payments must be removed by cancelling their operation.
        /// </summary>
        public static void Execute(long itemId, User currentUser, IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var item = new PaymentItemsFactory().GetById(itemId, t);
                if (item == null)
                {
                    throw new Exception("Объект платежа не загружен. Продолжение операции невозможно.");
                }
                if (item.PaymentOperationId <= 0)
                {
                    // The linked pay id is read before the try block, and the pay order id just
                    // before DeletePayment, so the values loaded with the item are the ones used
                    // afterwards.
                    long linkedPayId = item.LinkedPayId;
                    string result = "";
                    try
                    {
                        long imprest = item.PayOrderId;
                        item.DeletePayment(t);
                        // The calculation is recalculated only when the payment referenced one
                        // (CalculationId > 0).
                        if (item.CalculationId > 0 && item.PaymentOperationId <= 0)
                        {
                            var paymentRequestItemsFactory = new PaymentRequestItemsFactory();
                            var calculationPaymenst = paymentRequestItemsFactory.GetById(item.CalculationId, t);
                            calculationPaymenst.RecalcCalculation(t);
                        }
                        if (linkedPayId > 0)
                        {
                            PayTask linkPayment = new PayTask(linkedPayId, t);
                            if (linkPayment.Loaded)
                            {
                                // ImprestState 2 means the link is only cleared: LinkedPayId is
                                // reset and the state drops to 1. State 3 means the linked payment
                                // and its pay order are deleted. Any other state leaves the linked
                                // payment untouched.
                                if (linkPayment.ImprestState == 2)
                                {
                                    linkPayment.LinkedPayId = 0;
                                    linkPayment.ImprestState = 1;
                                    linkPayment.UpdatePayment(false, t);
                                }
                                else if (linkPayment.ImprestState == 3)
                                {
                                    linkPayment.DeletePayment(t);
                                    if (linkPayment.PayOrderId > 0)
                                    {
                                        PayOrder linkOrder = new PayOrder(linkPayment.PayOrderId, t);
                                        if (linkOrder != null)
                                        {
                                            // The cast needs the transaction to be a
                                            // SqlTransaction; any other type throws
                                            // InvalidCastException, which the catch block turns
                                            // into the error message.
                                            bool deletePayOrder = linkOrder.DeleteTask((SqlTransaction)t);
                                            if (!deletePayOrder)
                                            {
                                                result = "Ошибка удаления кассового документа связанного платежа";
                                            }
                                        }
                                        else
                                        {
                                            result = "Ошибка выборки кассового документа связанного платежа";
                                        }
                                    }
                                }
                            }
                            else
                            {
                                result = "Ошибка загрузки связанного элемента";
                            }
                        }
                        // The payment's own pay order is deleted only if no earlier step has
                        // recorded an error.
                        if ((imprest > 0) && string.IsNullOrEmpty(result))
                        {
                            PayOrder payOrder = new PayOrder(imprest, t);
                            if (payOrder != null)
                            {
                                bool deletePayOrder = payOrder.DeleteTask((SqlTransaction)t);
                                if (!deletePayOrder)
                                {
                                    result = "Ошибка удаления кассового документа";
                                }
                            }
                            else
                            {
                                result = "Ошибка выборки кассового документа";
                            }
                        }
                        // Statistics are updated only when no error has been recorded. The user
                        // log entry is written whether or not an error was recorded.
                        if (string.IsNullOrEmpty(result))
                        {
                            StrategyHelper.Instance.UpdatePaymentStatisticStrategy(item, null, DateTime2.MinSystemDate, t);
                        }
                        UserLogManager.Instance.AddLogAction(UserEventTypes.UserAction, UserActionType.Delete,
                                                        "Удаление платежа", item.BaseObject, "", currentUser.ID, currentUser.FIO, item.GetPaymentParams(Environment.NewLine), "", "", t);
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are not rethrown here; their message is kept so that the
                        // finally block reports it in the common format.
                        result = ex.Message;
                    }
                    finally
                    {
                        // A non-empty result means at least one step failed. Throwing here stops
                        // InTransaction normally and passes the wrapped message to the caller.
                        if (!string.IsNullOrEmpty(result))
                        {
                            throw new Exception("В процессе удаления платежа возникли ошибки. Оригинальная ошибка: " + result + ". Операция удаления отменена.");
                        }
                    }
                }
                else
                {
                    throw new Exception("Указанный платеж связан с операцией. Отмените связанную операцию и платеж будет удален автоматически.");
                }
            }, transaction);
        }

        /// <summary>
        /// Returns an empty list, so this processor declares no form fields for any function name.
        /// </summary>
        public override List<DRADELIN.Validator.Validation.FieldValidResult> GetFormFields(string functionName)
        {
            return new List<DRADELIN.Validator.Validation.FieldValidResult>();
        }
    }
}
