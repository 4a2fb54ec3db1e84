/*
 * Talks to the TBank API for one company: it checks a payment's status, submits a ruble transfer
 * for a vehicle fine, and applies the bank's status callbacks to stored payment orders. Every
 * outbound call needs IsConfigReady to hold, plus a bearer token and a client certificate found by
 * serial number in the machine's personal store. SendForPayment first calls GetPaymentState with
 * the order's ExternalNumber, which MakeRequestObject also sends as the transfer Id, so both calls
 * refer to the same bank payment. The static ProcessPostback needs no instance. On EXECUTED it
 * books an outgoing payment and marks the order and fine paid in one transaction; on FAILED or
 * CANCELLED it only updates the order state.
 */
using OBBELOR.Libs.SimpleHttp;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;

using DRADELIN.Base.PaymentOrders;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.VehicleFines;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Money;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Integration.PaymentOrders.TBank.Models;

namespace DRADELIN.Base.Integration.PaymentOrders.TBank
{
    /// <summary>
    /// НЕ ПЕРЕИМЕНОВЫВАТЬ! RMQ вызывает обратку по имени класса
    /// </summary>
    public class TBankService : IPaymentOrderService
    {
        #region Поля и свойства сервиса

        /// <summary>
        /// Source of every setting this service reads (token, account, certificate serial, enable
        /// flag). It is set once, by the constructor.
        /// </summary>
        private Company _company;

        public static string _baseUrl = "https://secured-openapi.tbank.ru";
        private string _testUrl = "https://business.tbank.ru/openapi/sandbox/secured/api/v1/payment/ruble-transfer/pay";

        /// <summary>
        /// Выдает web клиента для TBank
        /// </summary>
        /// <param name="certSerial"></param>
        /// <returns></returns>
        TBankWebClient GetWebClient(String certSerial)
        {
            // Each call returns a new client bound to certSerial. The client itself looks up the
            // certificate on every request.
            return new TBankWebClient(certSerial);
        }


        #endregion Поля и свойства сервиса

        public TBankService(Company company)
        {
            _company = company;
        }

        /// <summary>
        /// Проверяет, что настройки выставлены корректно
        /// </summary>
        public bool IsConfigReady
        {
            get
            {
                // All four settings must be present. IsNullOrEmpty lets a whitespace-only value
                // pass as set.
                var result =        _company.Orders_TBank_Enable
                            && !String.IsNullOrEmpty(_company.Orders_TBank_CertSerial)
                            && !String.IsNullOrEmpty(_company.Orders_TBank_Token)
                            && !String.IsNullOrEmpty(_company.Orders_TBank_AccountId);

                return result;
            }
        }

        /// <summary>
        /// Выполняет запрос статуса по платежному поручению
        /// </summary>
        /// <returns></returns>
        public PaymentOrderStates? GetPaymentState(string paymentId)
        {
            // Thrown outside the try below, so a bad configuration reaches the caller, while every
            // later failure in this method is only logged.
            if (!IsConfigReady)
            {
                throw new Exception("Некорректная конфигурация TBank");
            }

            // Stays null on any failure and for any status outside the four handled below, so
            // callers must treat null as unknown rather than as a state.
            PaymentOrderStates? result = null;

            // paymentId is the order's ExternalNumber, the same value MakeRequestObject sends as
            // the transfer Id.
            var url = _baseUrl + $"/api/v1/payment/{paymentId}";
            try
            {
                string response = null;

                var headers = new List<KeyValuePair<string, string>>();
                headers.Add(new KeyValuePair<string, string>("Authorization", "Bearer " + _company.Orders_TBank_Token));

                // ServicePointManager settings are process-wide, so they also apply to every other
                // HttpWebRequest in the application domain. They are set before the request object
                // is created.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var req = new SimpleRequest(url, HttpMetod.Get, null, -1, "", headers, "", "", false);

                var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);

                store.Open(OpenFlags.ReadOnly);

                // Spaces are stripped so that a serial stored as "0A 1B 2C" matches a certificate
                // serial "0A1B2C". The comparison below also ignores case.
                var clearingCertSerial = _company.Orders_TBank_CertSerial.Replace(" ", "").ToUpper();

                var cert = store.Certificates.Cast<X509Certificate2>().FirstOrDefault(cert1 => cert1.SerialNumber.Equals(clearingCertSerial, StringComparison.InvariantCultureIgnoreCase));

                // Thrown inside the try, so a missing certificate ends in the error log and a null
                // result rather than an exception.
                if (cert == null)
                {
                    throw new Exception($"Ошибка сертификата для запроса в ТБанк: сертификат с серийным номером {clearingCertSerial} не найден");
                }

                req.Request.ClientCertificates.Add(cert);

                response = req.Execute().ResultHtml;

                if (!String.IsNullOrEmpty(response))
                {
                    var respObject = Newtonsoft.Json.JsonConvert.DeserializeObject<PaymentStatusResponse>(response);

                    if (respObject != null)
                    {
                        // A non-empty ErrorMessage in the parsed body marks a bank-side error,
                        // even though the body itself parsed.
                        if (String.IsNullOrEmpty(respObject?.ErrorMessage))
                        {
                            UserLogManager.Instance.AddMessageLog("BankPayments.TBank.GetPaymentState", UserActionType.Action, $"Статус платежа {paymentId}: {respObject.Status}", "");
                            // The status is written to the user log first. Any status string other
                            // than the four cases leaves result null.
                            switch (respObject.Status)
                            {
                                case "IN_PROGRESS":
                                    result = PaymentOrderStates.InProgress;
                                    break;
                                case "EXECUTED":
                                    result = PaymentOrderStates.Success;
                                    break;
                                case "FAILED":
                                    result = PaymentOrderStates.Failed;
                                    break;
                                case "CANCELLED":
                                    result = PaymentOrderStates.Cancelled;
                                    break;
                            }
                        }
                        else
                        {
                            throw new Exception($"Ошибка при получении статусе платежа {paymentId}: {respObject.ErrorMessage}");
                        }
                    }
                    else
                    {
                        throw new Exception($"Ошибка при получении статусе платежа {paymentId}: ");
                    }
                }
                else
                {
                    throw new Exception($"Не получен ответ о статусе платежа {paymentId}");
                }
            }
            catch (Exception ex)
            {
                // Catches everything from the request, the JSON parse and the explicit throws
                // above. It logs the error with the URL and falls through to return null.
                UserLogManager.Instance.AddErrorLog("BankPayments.TBank.GetPaymentState", ex, url);
            }
            return result;
        }

        /// <summary>
        /// Отправляет платежное поручение в банк
        /// </summary>
        /// <param name="fine"></param>
        /// <param name="payOrder"></param>
        public void SendForPayment(VehicleFine fine, PaymentOrderItem payOrder, Int64 userId)
        {
            if (!IsConfigReady)
            {
                throw new Exception("Некорректная конфигурация TBank");
            }

            // первым делом проверим статус с предыдущей итерации поручения
            var currenPaymentState = GetPaymentState(payOrder.ExternalNumber);

            if (currenPaymentState != null)
            {
                payOrder.OrderStatus = currenPaymentState.Value;
                // Relies on the numeric order of PaymentOrderStates. Any state declared after
                // Success gets a fresh GUID as ExternalNumber, so the request built next carries a
                // new Id instead of the one the bank already reported on.
                if (currenPaymentState > PaymentOrderStates.Success)
                {
                    payOrder.ExternalNumber = Guid.NewGuid().ToString();
                }
            }

            // Built after the possible GUID reset so that the payload Id reflects it; swapping
            // these steps would resend the old Id.
            var payload = MakeRequestObject(fine, payOrder, _company.Orders_TBank_AccountId);

            // An order that is InProgress or Success, whether the bank reported it or the stored
            // value stands because the query returned null, is not sent again. The method never
            // saves payOrder, so persisting its changed status and ExternalNumber is up to the
            // caller.
            if (payOrder.OrderStatus != PaymentOrderStates.InProgress
                && payOrder.OrderStatus != PaymentOrderStates.Success)
            {
                var url = _baseUrl + $"/api/v1/payment/ruble-transfer/pay";

                var headers = new List<KeyValuePair<string, string>>();
                headers.Add(new KeyValuePair<string, string>("Authorization", "Bearer " + _company.Orders_TBank_Token));

                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var req = new SimpleRequest(url, HttpMetod.Post, null, -1, "application/json", headers, "", "", false);

                var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);

                store.Open(OpenFlags.ReadOnly);

                // Same lookup as in GetPaymentState, but outside any try. A missing certificate
                // therefore throws to the caller after the status query has already run.
                var clearingCertSerial = _company.Orders_TBank_CertSerial.Replace(" ", "").ToUpper();
                var cert = store.Certificates.Cast<X509Certificate2>().FirstOrDefault(cert1 => cert1.SerialNumber.Equals(clearingCertSerial, StringComparison.InvariantCultureIgnoreCase));

                if (cert == null)
                {
                    throw new Exception($"Ошибка сертификата для запроса в ТБанк: сертификат с серийным номером {clearingCertSerial} не найден");
                }

                req.Request.ClientCertificates.Add(cert);

                // NullValueHandling.Ignore leaves null properties out of the JSON. For example, a
                // fine without a Kpp sends no Kpp field at all.
                var jsonRequest = Newtonsoft.Json.JsonConvert.SerializeObject(payload, Formatting.None,
                        new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                // A null result means no HTTP response was obtained. The details are then read
                // from req's Original* properties.
                var result = req.Execute(jsonRequest);

                if (result != null)
                {
                    // Only 201 Created counts as accepted. Any other status, including 200, marks
                    // the order Error and logs the response body.
                    if (result.Response.StatusCode == HttpStatusCode.Created)
                    {
                        payOrder.OrderStatus = PaymentOrderStates.InProgress;
                        UserLogManager.Instance.AddMessageLog("BankPayments.TBank.SendForPayment", UserActionType.Create, jsonRequest, "", "", "");
                    }
                    else
                    {
                        payOrder.OrderStatus = PaymentOrderStates.Error;
                        UserLogManager.Instance.AddErrorLog("BankPayments.TBank.SendForPayment", new Exception($"Во время выполнения запроса произошла ошибка. Статус ответа: {result.Response.StatusCode}\r\n{result.ResultHtml}"), jsonRequest);
                    }
                }
                else
                {
                    payOrder.OrderStatus = PaymentOrderStates.Error;
                    UserLogManager.Instance.AddErrorLog("BankPayments.TBank.SendForPayment", new Exception($"Оригинальная ошибка: {req.OriginalError}\r\nОригинальное исключение: {req.OriginalException}\r\nОтвет: {req.OriginalResponse}"), jsonRequest);
                }
            }
        }

        /// <summary>
        /// Формирует объект запроса на оплату
        /// </summary>
        /// <param name="fine"></param>
        /// <param name="payOrder"></param>
        /// <returns></returns>
        PaymentRequest MakeRequestObject(VehicleFine fine, PaymentOrderItem payOrder, string accountNumber)
        {
            // Id ties this transfer to later GetPaymentState calls. Meta carries BaseObjectId and
            // its type, which ProcessPostback reads back from the callback to load the order. With
            // Summ 1500, Purpose contains "(1500 руб)". A null FineAccuringDate adds nothing
            // between " от " and "г.".
            var result = new PaymentRequest()
            {
                Id = payOrder.ExternalNumber,
                From = new Payer()
                {
                    AccountNumber = accountNumber
                },
                To = new Receiver()
                {
                    Name = fine.FineData.WireUsername,
                    Inn = fine.FineData.WireInn,
                    Kpp = fine.FineData.WireKpp,
                    Bik = fine.FineData.WireBankBik,
                    BankName = fine.FineData.WireBankName,
                    AccountNumber = fine.FineData.WireBankAccount
                },
                Uin = fine.FineData.ExternalIdString,
                Tax = new Tax()
                {
                    Kbk = fine.FineData.WireKbk,
                    Oktmo = fine.FineData.WireOktmo,
                    Period = "0"
                },
                Meta = new TBankMeta()
                {
                    BaseObjectId = payOrder.BaseObjectId,
                    BaseObjectTypes = payOrder.BaseObjectType
                },
                Purpose = "Штраф за нарушение ПДД, пост. №" + fine.FineData.ExternalIdString + " от " + fine.FineData.FineAccuringDate?.ToString("dd.MM.yyyy") + "г." + $"({payOrder.Summ} руб), а/м {fine.FineData.GosNumber} НДС не облагается"
            };

            // If Summ carries a fraction, Convert.ToInt32 rounds to the nearest whole number with
            // halves to even: 100.5 gives 100 and 101.5 gives 102. Values beyond the Int32 range
            // throw OverflowException.
            result.Amount = Convert.ToInt32(payOrder.Summ);

            return result;
        }

        /// <summary>
        /// Занимается обработкой результатов постбека
        /// </summary>
        /// <param name="postData"></param>
        public static void ProcessPostback(PaymentStatusPostData postData, string origin)
        {
            var payOrdersfactory = new PaymentOrderItemsFactory();

            // FAILED and CANCELLED go to the failure branch. Every other status string, including
            // ones the enum does not list, takes this branch.
            if (postData.Status != TBankPaymentStatuses.FAILED.ToStringRepresentation()
                && postData.Status != TBankPaymentStatuses.CANCELLED.ToStringRepresentation())
            {
                var resultMessage = "Статус платежа: " + postData.Status;

                if (postData.Status == TBankPaymentStatuses.EXECUTED.ToStringRepresentation())
                {
                    Exception error = null;

                    // Any exception from the transaction, including the explicit throws below,
                    // comes back in error and is logged after the call.
                    DRADELIN.Base.Common.Utils.Exceptions.ExceptionsEater.TryCall(() =>
                    {
                        DRADELIN.Base.Common.Transactions.TransactionHelper.InTransaction((t) =>
                        {
                            var payOrder = payOrdersfactory.GetById(postData.Meta.BaseObjectId, t);

                            // A repeated EXECUTED callback for an order already marked Success
                            // returns early, so the outgoing payment is booked only once. The
                            // success message is still logged.
                            if (payOrder.OrderStatus == PaymentOrderStates.Success)
                            {
                                return;
                            }

                            payOrder.OrderStatus = PaymentOrderStates.Success;

                            var calculation = new CalculationItemsFactory().GetByPaymentOrderId(payOrder.Id, t);

                            var fine = new VehicleFineItemsFactory().GetByPaymentOrderId(payOrder.Id, t);
                            fine.PaymentOrderStatusCode = 2; // отправлено в банк и оплачено 

                            var contract = new ContractItemsFactory().GetById(calculation.ContractId, t);
                            var client = contract.GetClient(t);
                            var types = contract.GetUserTypes(t);
                            // The paying company comes from the calculation. The payment source
                            // comes from that company's Orders_TBank_SourceCode.
                            var comp_pay = CompaniesFactory.GetCompanyByIdFromBuffer(calculation.CompanyId);
                            var source = SourcesManager.GetSourceByCode(comp_pay.Orders_TBank_SourceCode);

                            // The category is matched against the configured
                            // PaymentOrdersCategoryCode. If none matches, category.ItemID below
                            // throws and the whole booking ends in the error log.
                            var category = CategoriesFactory.GetSortedCategoryList(true, false, false).Where(c => c.ItemID == Modules.Configs.VehicleFines.VehicleFinesConfig.Instance.PaymentOrdersCategoryCode).FirstOrDefault();

                            DRADELIN.Base.OperationsExchange.OperationsExchangeItem oei = null;
                            // An open cash-point exchange item for the calculation's filial is
                            // attached only when the source is used in cash operations and cash
                            // points are not disabled. Otherwise null is passed.
                            if (source.UseInKassaOperations && !DRADELIN.Base.Money.Config.DisableCashPoint)
                            {
                                oei = new DRADELIN.Base.OperationsExchange.OperationsExchangeItemsFactory().GetOpenedOperationExchangeItem(calculation.FilialId,
                                    DRADELIN.Base.OperationsExchange.OperationsExchangeTypes.CashPoint, false, t);
                            }

                            // Records outgoing money for the fine and client, dated now, for the
                            // order's Summ converted to double, under the calculation's filial and
                            // the paying company.
                            new Payments.PaymentItemsFactory().AddPayment(MoneyDirection.Out, "", fine, null, client, DateTime.Now, types,
                                                                        category.ItemID, null, -1, "system", fine.FineData.KoapText, Convert.ToDouble(payOrder.Summ),
                                                                        1, "", source, calculation.FilialId, comp_pay.ItemID, true, oei, false, 0, 0, t);

                            // A failed update throws, so the failure surfaces in error instead of
                            // passing unnoticed. Both updates use the same transaction t.
                            if (!payOrder.Update(t))
                            {
                                throw new Exception("Не получилось обновить платежную операцию");
                            }

                            if (!fine.Update(t))
                            {
                                throw new Exception("Не получилось обновить штраф");
                            }
                        }, null);
                    }, out error);

                    if (error != null)
                    {
                        UserLogManager.Instance.AddErrorLog("TBankService:ProcessPostback", error, "");
                    }
                    else
                    {
                        UserLogManager.Instance.AddMessageLog("TBankService.ProcessPostback", UserActionType.Action, resultMessage, origin);
                    }
                }
                else
                {
                    // Intermediate statuses such as IN_PROGRESS are only logged; the stored order
                    // is left unchanged.
                    UserLogManager.Instance.AddMessageLog("TBankService.ProcessPostback-2", UserActionType.Create, resultMessage, origin);
                }
            }
            else
            {
                // Only "FAILED" and "CANCELLED" reach this branch. The switch turns them into enum
                // values, which ToPaymentOrderStatus then maps to Failed or Cancelled.
                var status = TBankPaymentStatuses.ERROR;
                switch (postData.Status)
                {
                    case "FAILED":
                        status = TBankPaymentStatuses.FAILED;
                        break;
                    case "CANCELLED":
                        status = TBankPaymentStatuses.CANCELLED;
                        break;
                }

                // Unlike the EXECUTED branch, this transaction is not wrapped in ExceptionsEater.
                // A failed update therefore propagates to the caller, and the log entry below is
                // not written.
                DRADELIN.Base.Common.Transactions.TransactionHelper.InTransaction((t) =>
                {
                    var payOrder = payOrdersfactory.GetById(postData.Meta.BaseObjectId, t);

                    payOrder.OrderStatus = status.ToPaymentOrderStatus();

                    if (!payOrder.Update(t))
                    {
                        throw new Exception("Не получилось обновить платежную операцию");
                    }
                }, null);

                // The log names the bank's description and the callback's BaseObjectId, so the
                // affected order can be found.
                var message = $"Ошибка обрабоки платежного поручения через ТБанк, сервис вернул ошибку:{Environment.NewLine}";

                message += $"описание ошибки: {postData.Description}{Environment.NewLine}";
                message += $"код платежной операции: {postData.Meta.BaseObjectId}";

                UserLogManager.Instance.AddErrorLog("TBankService.ProcessPostback-3", message);
            }
        }
    }
}
