/*
 * Sends clients, orders and the order status list to the Yandex Metrica CDP API.
 * SendStatusComparison, SendClient and AddOrder each build a payload object and serialize it to
 * JSON. They then hand it to SendData, which posts it to the configured counter with an OAuth
 * header and turns an error response into an exception. The counter number and API key are static,
 * so they are shared by every caller. They are read lazily from Config when empty and are
 * overwritten by SendStatusComparison. Extensions maps funnel stage values to the text codes used
 * in the status list.
 */
using OBBELOR.Libs.SimpleHttp;
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Net;
using DRADELIN.Base.Clients;
using DRADELIN.Base.FinTech;
using DRADELIN.Base.Integration.AtolOnline.Classes;
using DRADELIN.Base.Integration.YandexMetric;
using DRADELIN.Base.Money;
using DRADELIN.Base.Requests;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Integration.YandexMetric
{
    /// <summary>
    /// Класс-обработчик данных, отправляемых на серверы Яндекс.Метрика
    /// </summary>
    public class Manager
    {
        /// <summary>
        /// Static values shared by every caller in the process. A null or empty value makes the
        /// matching getter reload it from Config.
        /// </summary>
        private static string _counterNumber;
        private static string _apiKey;

        /// <summary>
        /// Номер счётчика, к которому привязана система-отправитель
        /// </summary>
        public static string CounterNumber
        {
            // Setting an empty string does not clear the value: the next read falls back to the
            // configured counter number.
            get
            {
                if (string.IsNullOrEmpty(_counterNumber))
                {
                    _counterNumber = Config.Modules_YandexMetric_CounterNumber;
                }

                return _counterNumber;
            }
            set { _counterNumber = value; }            
        }

        /// <summary>
        /// Ключ доступа к внешнему API системы
        /// </summary>
        public static string ApiKey
        {
            get
            {
                if (string.IsNullOrEmpty(_apiKey))
                {
                    _apiKey = Config.Modules_YandexMetric_ApiKey;
                }

                return _apiKey;
            }
            set { _apiKey = value; }
        }

        /// <summary>
        /// Адрес сервера Яндекс.Метрика
        /// </summary>
        public static string Url { get; set; } = "https://api-metrika.yandex.net/cdp/api/v1";

        /// <summary>
        /// Builds the address as Url + "/counter/" + CounterNumber + urlParams. For example,
        /// counter 123 with "/data/orders?merge_mode=SAVE" ends in
        /// "/counter/123/data/orders?merge_mode=SAVE".
        /// </summary>
        public static void SendData(string urlParams, string postData, out string resultHtml, string contentType = "application/json")
        {
            // resultHtml is passed by reference, so the raw body stored below stays visible to the
            // caller even when a later check throws. AddOrder relies on this to log the response.
            resultHtml = "";
            string strReq = Url + "/counter/" + CounterNumber + urlParams;

            // This setting is process-wide and limits every later connection in the process to TLS
            // 1.1 and 1.2.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Authorization", "OAuth " + ApiKey) };
            SimpleRequest request = new OBBELOR.Libs.SimpleHttp.SimpleRequest(
                strReq,
                OBBELOR.Libs.SimpleHttp.HttpMetod.POST,
                null,
                3000,
                contentType,
                headers);
            SimpleResponse response = request.Execute(postData);
            // A missing response object or a missing inner response means no answer arrived. The
            // exception then carries the request's own error text and response.
            if (response != null && response.Response != null)
            {
                resultHtml = response.ResultHtml;
                if (response.Response.StatusCode == HttpStatusCode.OK)
                {
                    Response res = (Response)Newtonsoft.Json.JsonConvert.DeserializeObject(response.ResultHtml, typeof(Response));

                    // Success is nullable, so only an explicit false throws; a body without that
                    // field passes.
                    if (res.Success != null && res.Success == false)
                    {
                        throw new System.Exception("операция сопоставления статусов завершилась неудачно: " + response.ResultHtml);
                    }

                    // Only an uploading block whose validation status is exactly "FAILED" throws;
                    // a body without the block passes.
                    if (res.Uploading != null && res.Uploading.ApiValidationStatus == "FAILED")
                    {
                        throw new System.Exception("операция завершилась неудачно, некоторые данные не прошли валидацию: " + response.ResultHtml);
                    }
                }
                else
                {
                    // Any status other than 200 throws, with the body already copied to
                    // resultHtml.
                    throw new System.Exception("некорректный статус ответа: " + response.Response.StatusCode);
                }

            }
            else
            {
                throw new System.Exception("ответ от севера Yandex не получен: " + request.OriginalError + "\r\n" + request.OriginalResponse);
            }
        }

        /// <summary>
        /// Overwrites the shared counter number and key, so every later send in the process uses
        /// these values.
        /// </summary>
        public static void SendStatusComparison(string counterNumber, string apiKey)
        {
            CounterNumber = counterNumber;
            ApiKey = apiKey;

            // All nine working states are listed, and each one is turned into an id, a readable
            // name and a funnel stage by StatesRequestOrderStatus.
            string strReqPart = "/schema/order_statuses?";
            StatesRequest statusSenderObject = new StatesRequest()
            {
                OrderStates = new List<StatesRequestOrderStatus>() {
                    new StatesRequestOrderStatus(DRADELIN.Base.Requests.RequestWorkingState.ClientFailure),
                    new StatesRequestOrderStatus(DRADELIN.Base.Requests.RequestWorkingState.ClientLoss),
                    new StatesRequestOrderStatus(DRADELIN.Base.Requests.RequestWorkingState.CompanyFailure),
                    new StatesRequestOrderStatus(DRADELIN.Base.Requests.RequestWorkingState.Complete),
                    new StatesRequestOrderStatus(DRADELIN.Base.Requests.RequestWorkingState.InProcess),
                    new StatesRequestOrderStatus(DRADELIN.Base.Requests.RequestWorkingState.New),
                    new StatesRequestOrderStatus(DRADELIN.Base.Requests.RequestWorkingState.ProcessingCancel),
                    new StatesRequestOrderStatus(DRADELIN.Base.Requests.RequestWorkingState.Success),
                    new StatesRequestOrderStatus(DRADELIN.Base.Requests.RequestWorkingState.Unknown)
                }
            };

            string res;
            SendData(
                strReqPart,
                Newtonsoft.Json.JsonConvert.SerializeObject(statusSenderObject),
                out res,
                "application/x-yametrika+json");
        }

        /// <summary>
        /// Sends one contact. The serialized payload is returned through postData so the caller can
        /// log it when a send fails.
        /// </summary>
        public static void SendClient(string ymId, DRADELIN.Base.Clients.ClientInfo client, out string postData)
        {
            string strReqPart = "/data/contacts?merge_mode=SAVE";
            RequestClient clientSenderObject = new RequestClient()
            {
                Contacts = new List<Client>() { new Client(ymId, client) }
            };
            // Dates in the contact are written as text in the "yyyy-MM-dd HH:mm:ss" form.
            Newtonsoft.Json.JsonSerializerSettings jsonSettingsUpdate = new Newtonsoft.Json.JsonSerializerSettings
            {
                DateFormatHandling = Newtonsoft.Json.DateFormatHandling.MicrosoftDateFormat,
                DateFormatString = "yyyy-MM-dd HH:mm:ss"
            };

            postData = Newtonsoft.Json.JsonConvert.SerializeObject(clientSenderObject, jsonSettingsUpdate);

            string res;
            SendData(
                strReqPart,
                postData,
                out res);
        }

        public static void AddOrder(DRADELIN.Base.Requests.Request request, DRADELIN.Base.Clients.ClientInfo client)
        {
            string strReqPart = "/data/orders?merge_mode=SAVE";
            // The order object is built before the try block, so an error while building it is not
            // logged here.
            RequestOrder orderSenderObject = new RequestOrder()
            {
                Orders = new List<Order>() { new Order(request) }
            };

            // Both start empty so the error logs can join them even when the failure happens
            // before either is assigned.
            string res = "";
            string postData = "";

            try
            {
                // With no client, only the order is sent.
                if (client != null)
                {
                    
                    // If RequestOtherFields is null or its id is null, an empty string is passed,
                    // and Client then leaves ClientIds null.
                    SendClient(request.RequestOtherFields?.AdvertClientId_1 ?? "", client, out postData);
                }

                try
                {
                    Newtonsoft.Json.JsonSerializerSettings jsonSettingsUpdate = new Newtonsoft.Json.JsonSerializerSettings
                    {
                        DateFormatHandling = Newtonsoft.Json.DateFormatHandling.MicrosoftDateFormat,
                        DateFormatString = "yyyy-MM-dd HH:mm:ss"
                    };

                    // postData is reassigned, so the inner log shows the order payload rather than
                    // the client payload.
                    postData = Newtonsoft.Json.JsonConvert.SerializeObject(orderSenderObject, jsonSettingsUpdate);

                    SendData(
                       strReqPart,
                       postData,
                       out res);

                }
                catch (Exception ex)
                {
                    // Logs the order payload and response body, then rethrows to the outer
                    // handler.
                    DRADELIN.Base.UserLogs.UserLogManager.Instance.AddErrorLog("ошибка отправки заявки в Яндекс.Метрика", ex.Message, postData + Environment.NewLine + Environment.NewLine + res, "", false);
                    throw ex;
                }
            }
            catch (System.Exception ex)
            {
                // Reached by a failed client send, and also by the rethrow from the order send, so
                // that failure is logged here as well. The client payload is logged when the
                // client send failed.
                UserLogManager.Instance.AddErrorLog("ошибка отправки данных клиента в Яндекс.Метрика", ex.Message, postData + Environment.NewLine + Environment.NewLine + res, "", false);
                throw ex;
            }

        }
    }


    public static class Extensions
    {
        /// <summary>
        /// Returns the text code for the four funnel stages; any other value gives an empty string.
        /// StatesRequestOrderStatus uses it for its Type field.
        /// </summary>
        public static string ToBaseViewRepresentation(this States states)
        {
            string retVal = "";
            switch (states)
            {
                case States.CANCELLED:
                    retVal = "CANCELLED";
                    break;
                case States.IN_PROGRESS:
                    retVal = "IN_PROGRESS";
                    break;
                case States.PAID:
                    retVal = "PAID";
                    break;
                case States.SPAM:
                    retVal = "SPAM";
                    break;
                default:
                    break;
            }
            return retVal;
        }
    }
}
