/*
 * Sends fine payment orders to the bank's API, polls their state and applies the bank's status
 * callbacks to stored orders. Each instance is built for one company, and its constructor turns
 * the company's token into a Bearer Authorization header that every request reuses. SendForPayment
 * first refreshes an already-sent order through GetPaymentState. It uploads only orders not yet in
 * progress or paid, with the body built by MakeRequestObject. The static ProcessPostback needs no
 * instance: it finds the order by the callback's operation id, and on a paid status it records the
 * outgoing payment and updates order and fine in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using OBBELOR.Libs.SimpleHttp;
using Newtonsoft.Json;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Integration.PaymentOrders.ModuleBank.Models;
using DRADELIN.Base.Modules.Configs.VehicleFines;
using DRADELIN.Base.OperationsExchange;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.PaymentOrders;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Sources;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.VehicleFines;

namespace DRADELIN.Base.Integration.PaymentOrders.ModuleBank
{
    public class ModuleBankService : IPaymentOrderService
    {
        /// <summary>
        /// Компания, к которой относится платежная операция
        /// </summary>
        private Company _company;

        /// <summary>
        /// Заголовки запроса к API МодульБанк
        /// </summary>
        private List<KeyValuePair<String, String>> _headers;

        /// <summary>
        /// Базовый URL для API МодульБанк
        /// </summary>
        public static String _baseUrl = "https://api.modulbank.ru/v1";

        /// <summary>
        /// Тестовый URL для API МодульБанк
        /// </summary>
        private String _testUrl = "/";

        public ModuleBankService(Company company)
        {
            _company = company;
            // The header is built once, so this instance keeps the token the company had at
            // construction, while the account id is read from the company on every call.
            _headers = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<String, String>("Authorization", $"Bearer {_company.Orders_ModuleBank_Token}")
            };
        }

        /// <summary>
        /// Проверка возможности использования Модуль банка
        /// </summary>
        public bool IsConfigReady => !_company.Orders_ModuleBank_Enable
            || !String.IsNullOrEmpty(_company.Orders_ModuleBank_Token) 
            || !String.IsNullOrEmpty(_company.Orders_ModuleBank_AccountId);

        /// <summary>
        /// Получить состояние платежного поручения
        /// </summary>
        /// <param name="paymentId">Номер платежного документа</param>
        /// <returns>Состояние платежного поручения, либо null, если его не удалось определить</returns>
        public PaymentOrderStates? GetPaymentState(String paymentId)
        {
            if (!IsConfigReady) { throw new Exception("Некорректная конфигурация ModuleBank"); }

            // Stays null when the call fails or the status has no case below, so null means
            // "undetermined" in both situations.
            PaymentOrderStates? orderState = null;
            // The account id goes into the path, and the body carries the single payment id to
            // look up.
            String url = _baseUrl + "/operation-history/" + _company.Orders_ModuleBank_AccountId;
            var operationRequestObject = new OperationRequest()
            {
                Operations = new List<String>() { paymentId }
            };

            String postData = JsonConvert.SerializeObject(operationRequestObject);
            try
            {
                SimpleRequest request = new SimpleRequest(url, HttpMetod.POST, null, -1, "application/json", _headers);
                SimpleResponse response = request.Execute(postData);
                if (response != null)
                {
                    // The reply is read as one OperationResponse object. Its Status is logged
                    // before mapping, so unrecognised values are still recorded.
                    OperationResponse orderResponse = JsonConvert.DeserializeObject<OperationResponse>(response.ResultHtml);
                    UserLogManager.Instance.AddMessageLog("BankPayments.ModuleBank.GetPaymentState", UserActionType.Action, $"Статус платежа {paymentId}: {orderResponse.Status}", "");

                    // Executed, Received and PayReceived all count as paid. Any other text,
                    // including ClarifyRequiredOutcome, leaves orderState null.
                    switch (orderResponse.Status)
                    {
                        case nameof(ModuleBankPaymentStates.SendToBank):
                            orderState = PaymentOrderStates.InProgress;
                            break;
                        case nameof(ModuleBankPaymentStates.Executed):
                        case nameof(ModuleBankPaymentStates.Received):
                        case nameof(ModuleBankPaymentStates.PayReceived):
                            orderState = PaymentOrderStates.Success;
                            break;
                        case nameof(ModuleBankPaymentStates.RejectByBank):
                            orderState = PaymentOrderStates.Failed;
                            break;
                        case nameof(ModuleBankPaymentStates.Canceled):
                            orderState = PaymentOrderStates.Cancelled;
                            break;
                    }
                }
                else { throw new Exception($"Не получен ответ о статусе платежа {paymentId}"); }
            }
            catch (Exception ex)
            {
                // Every failure ends here, including the no-response exception thrown just above
                // and JSON errors. It is logged with the URL and body, and the method returns null
                // instead of throwing.
                UserLogManager.Instance.AddErrorLog("BankPayments.ModuleBank.GetPaymentState", ex, url + "\r\n" + postData);
            }

            return orderState;
        }

        /// <summary>
        /// Отправить платежное поручение на оплату (либо запросить)
        /// </summary>
        /// <param name="payOrder">Платежная операция</param>
        public void SendForPayment(VehicleFine fine, PaymentOrderItem payOrder, Int64 userId)
        {
            if (!IsConfigReady) { throw new Exception("Некорректная конфигурация ModuleBank"); }

            String error = null;
            // An order still at the enum's zero value skips the bank query. Any other status is
            // refreshed from the bank first, so the upload decision below uses the bank's view
            // rather than the stored one.
            if (payOrder.OrderStatus != 0) {
                PaymentOrderStates? currentOrderState = GetPaymentState(payOrder.ExternalNumber);
                if (!currentOrderState.HasValue) {
                    // Without a known state nothing is uploaded: the method throws before building
                    // or sending the request.
                    throw new Exception("Не удалось получить статус поручения, операция отменена");
                }
                // The refreshed state only overwrites the in-memory order; nothing in this method
                // saves payOrder, so the caller has to persist it.
                payOrder.OrderStatus = currentOrderState.Value;
            }

            error = null;
            // The body is built even when the status check below skips the upload.
            PaymentRequest request = MakeRequestObject(fine, payOrder, this._company.Orders_ModuleBank_AccountId);

            // InProgress and Success orders are left as they are. Every other state, including
            // Failed, Cancelled and Error, is uploaded again.
            if (payOrder.OrderStatus != PaymentOrderStates.InProgress && payOrder.OrderStatus != PaymentOrderStates.Success) {
                String postData = JsonConvert.SerializeObject(request);
                // ExternalNumber is sent as the idempotency-key query value, so every attempt for
                // one order carries the same key.
                SimpleRequest httpRequest = new SimpleRequest(_baseUrl + "/operation-upload?idempotency-key=" + payOrder.ExternalNumber, HttpMetod.POST, null, -1, "application/json", _headers);
                SimpleResponse response = httpRequest.Execute(postData);
                // Only HTTP 200 moves the order to InProgress; the final paid or failed state
                // arrives later through ProcessPostback or GetPaymentState.
                if (response != null && response.Response.StatusCode == HttpStatusCode.OK) {
                    payOrder.OrderStatus = PaymentOrderStates.InProgress;
                } else if (response != null && response.Response.StatusCode == HttpStatusCode.ServiceUnavailable) {
                    payOrder.OrderStatus = PaymentOrderStates.Error;
                    UserLogManager.Instance.AddErrorLog("BankPayments.ModuleBank.SendForPayment: Сервис недоступен", new Exception(error), postData);
                } else {
                    payOrder.OrderStatus = PaymentOrderStates.Error;
                    UserLogManager.Instance.AddErrorLog("BankPayments.ModuleBank.SendForPayment", httpRequest.OriginalException, postData);
                }
            }
        }

        /// <summary>
        /// Генерирует объект для отправки платежного поручения в банк
        /// </summary>
        /// <param name="payOrder">Платежное поручение</param>
        /// <param name="accountNumber">Номер расчетного счета плательщика</param>
        /// <returns>Объект для отправки</returns>
        private PaymentRequest MakeRequestObject(VehicleFine fine, PaymentOrderItem payOrder, String accountNumber)
        {
            var requestObj = new PaymentRequest();

            // PayerAccount takes the accountNumber argument, which SendForPayment supplies as the
            // company's account id. Recipient details all come from the fine's FineData.
            requestObj.Payment = new Payment()
            {
                Number = fine.Id,
                Date = payOrder.CreationTime,
                Sum = payOrder.Summ,
                PayerAccount = accountNumber,
                RecipientName = fine.FineData.WireUsername,
                RecipientINN = fine.FineData.WireInn,
                RecipientKPP = fine.FineData.WireKpp,
                RecipientAccount = fine.FineData.WireBankAccount,
                RecipientBankBik = fine.FineData.WireBankBik,
                PaymentPurpose = $"Штраф за нарушение ПДД, пост. №{fine.FineData.DocumentNumber} от {fine.FineData.FineAccuringDate?.ToString("dd.MM.yyyy")}г." +
                    $"({payOrder.Summ} руб), а/м {fine.FineData.GosNumber} НДС не облагается",
                ExternalId = payOrder.ExternalNumber
            };
            
            return requestObj;
        }

        /// <summary>
        /// Static handler for the bank's status callback; origin is only passed to the message
        /// logs. Statuses are compared as text with ToStringRepresentation. PayReceived,
        /// ClarifyRequiredOutcome, RejectByBank and Canceled each have a branch, and every other
        /// status is only logged.
        /// </summary>
        public static void ProcessPostback(PostbackObject postData, String origin)
        {
            var payOrdersfactory = new PaymentOrderItemsFactory();
            String logMsg = "Статус платежа: " + postData.Operation.Status;

            if (postData.Operation.Status == ModuleBankPaymentStates.PayReceived.ToStringRepresentation())
            {
                Exception ex = null;
                // The paid branch is wrapped in ExceptionsEater.TryCall with an out exception that
                // is checked below. The other branches call TransactionHelper directly.
                ExceptionsEater.TryCall(() =>
                {
                    TransactionHelper.InTransaction((t) =>
                    {
                        String id = postData.Operation.Id;
                        // The callback's operation id is the key for finding the order by its
                        // external id, and every read and write below shares transaction t.
                        PaymentOrderItem payOrderItem = payOrdersfactory.GetOrderByExternalId(id, t);
                        // An order already marked Success returns early, so a repeated PayReceived
                        // callback does not record a second payment.
                        if (payOrderItem.OrderStatus == PaymentOrderStates.Success) { return; }
                        payOrderItem.OrderStatus = PaymentOrderStates.Success;

                        // The calculation and the fine are both found by the payment order's Id.
                        // The calculation then supplies the contract, company and branch ids used
                        // below.
                        var calculation = new Calculations.CalculationItemsFactory()
                            .GetByPaymentOrderId(payOrderItem.Id, t);
                        var vehicleFine = new VehicleFineItemsFactory()
                            .GetByPaymentOrderId(payOrderItem.Id, t);
                        vehicleFine.PaymentOrderStatusCode = 2;

                        var dogovor = new Dogovors.ContractItemsFactory().GetById(calculation.ContractId, t);
                        var client = dogovor.GetClient(t);
                        var userTypes = dogovor.GetUserTypes(t);
                        // The company comes from the calculation rather than from the callback's
                        // INN and KPP, and its configured source code selects the payment source.
                        var company = CompaniesFactory.GetCompanyByIdFromBuffer(calculation.CompanyId);
                        SourceObject payOrderSource = SourcesManager.GetSourceByCode(company.Orders_ModuleBank_SourceCode);

                        // The category is the entry in the sorted category list whose ItemID
                        // equals the configured payment-orders category code.
                        FinCategory category = CategoriesFactory
                            .GetSortedCategoryList(true, false)
                            .Where(c => c.ItemID == VehicleFinesConfig.Instance.PaymentOrdersCategoryCode)
                            .FirstOrDefault();

                        // A cash-point exchange is looked up only when the source is used in cash
                        // operations and cash points are not disabled; otherwise null is passed
                        // on.
                        OperationsExchangeItem opExchangeItem = null;
                        if (payOrderSource.UseInKassaOperations && !Money.Config.DisableCashPoint)
                        {
                            opExchangeItem = new OperationsExchangeItemsFactory()
                                .GetOpenedOperationExchangeItem(
                                    calculation.FilialId,
                                    OperationsExchangeTypes.CashPoint,
                                    false,
                                    tran: t);
                        }

                        // Records an outgoing payment for the fine, dated now and attributed to
                        // "system". Its amount is the order's decimal sum converted to double, and
                        // it is tied to the calculation's branch and the company.
                        new PaymentItemsFactory().AddPayment(
                            Money.MoneyDirection.Out,
                            "",
                            vehicleFine,
                            null,
                            client,
                            DateTime.Now,
                            userTypes,
                            category.ItemID, null, -1, "system",
                            payDescription: vehicleFine.FineData.KoapText,
                            sumNumber: Convert.ToDouble(payOrderItem.Summ),
                            currencyid: 1,
                            currencySymbol: "",
                            source: payOrderSource,
                            calculation.FilialId, company.ItemID,
                            true,
                            operationExchange: opExchangeItem,
                            transaction: t);

                        // Both updates run after the payment is added and throw on failure. A
                        // failed save therefore surfaces as ex and goes to the error log instead
                        // of the success message.
                        if (!payOrderItem.Update(t)) { throw new Exception("Не получилось обновить платежную операцию"); }
                        if (!vehicleFine.Update(t)) { throw new Exception("Не получилось обновить штраф"); }
                    });
                }, out ex);

                if (ex != null)
                {
                    UserLogManager.Instance.AddErrorLog("ModuleBankService:ProcessPostback", ex, "");
                }
                else
                {
                    UserLogManager.Instance.AddMessageLog("ModuleBankService:ProcessPostback", UserActionType.Action, logMsg, origin);
                }
            }
            else if (postData.Operation.Status == ModuleBankPaymentStates.ClarifyRequiredOutcome.ToStringRepresentation())
            {
                // This branch and the next are not wrapped in TryCall, so a failed lookup or
                // update is thrown to the caller instead of being logged here.
                String id = postData.Operation.Id;
                TransactionHelper.InTransaction((t) =>
                {
                    PaymentOrderItem payOrderItem = payOrdersfactory.GetOrderByExternalId(id, t);
                    // Converted through ToPaymentOrderStatus, which gives ClarifyRequired; the
                    // error log that follows records that the order needs clarification.
                    payOrderItem.OrderStatus = ModuleBankPaymentStates.ClarifyRequiredOutcome.ToPaymentOrderStatus();
                    if (!payOrderItem.Update(t)) { throw new Exception("Не получилось обновить платежную операцию"); }
                });
                UserLogManager.Instance.AddErrorLog("ModuleBankService:ProcessPostback-2", "Платежное поручение требует уточнения");
            }
            else if (
                postData.Operation.Status == ModuleBankPaymentStates.RejectByBank.ToStringRepresentation() ||
                postData.Operation.Status == ModuleBankPaymentStates.Canceled.ToStringRepresentation()
            )
            {
                //обрабатываем ошибку
                ModuleBankPaymentStates status = ModuleBankPaymentStates.Error;
                // The Error starting value is always replaced, because this branch is entered only
                // for RejectByBank or Canceled. The chosen state then maps to Failed or Cancelled.
                switch (postData.Operation.Status){
                    case nameof(ModuleBankPaymentStates.RejectByBank):
                        status = ModuleBankPaymentStates.RejectByBank;
                        break;
                    case nameof(ModuleBankPaymentStates.Canceled):
                        status = ModuleBankPaymentStates.Canceled;
                        break;
                }
                TransactionHelper.InTransaction((t) =>
                {
                    String id = postData.Operation.Id;
                    PaymentOrderItem payOrderItem = payOrdersfactory.GetOrderByExternalId(id, t);
                    payOrderItem.OrderStatus = status.ToPaymentOrderStatus();
                    if (!payOrderItem.Update(t)) { throw new Exception("Не получилось обновить платежную операцию"); }
                });

                // The logged text carries only the operation id, not which of the two statuses
                // arrived.
                String error = $"Ошибка обрабоки платежного поручения через МодульБанк, сервис вернул ошибку:" + Environment.NewLine;
                   error += $"код платежной операции: {postData.Operation.Id}";

                UserLogManager.Instance.AddErrorLog($"ModuleBankService:ProcessPostback-3", error, "");
            }
            else
            {
                // Any other status, for example SendToBank or Executed, changes no order and is
                // only recorded as a message together with the origin.
                UserLogManager.Instance.AddMessageLog("ModuleBankService:ProcessPostback-1", UserActionType.Create, logMsg, origin);
            }
        }
    }
}
