/*
 * Registers orders with Calltouch and changes their status through GET requests whose query
 * strings carry the shared API key. An order state becomes text in two ways: its member name for
 * registration, and a lower-case operation word placed in the path for status changes. Both calls
 * read the reply through GetOrderID, which returns the orderId field as a number and reports
 * missing, unreadable or failed replies as zero or negative values, so callers judge success by
 * whether the result is positive.
 */
using Newtonsoft.Json.Linq;
using System;
using WelneLin.Libs;

namespace DRADELIN.CallTouch
{
    public partial class API
    {
       
        public class Orders
        {
            /// <summary>
            /// NOT_SET is zero and the others count up from it, so a default OrderStates value is
            /// NOT_SET, which ChangeOrderState has no operation for.
            /// </summary>
            public enum OrderStates
            {
                NOT_SET = 0,
                PENDING,
                APPROVED,
                CANCELED,
                REJECTED,
                COMPLETED
            }


            /// <summary>
            /// Gives the member name for the orderStatus parameter; a value outside the enum
            /// matches no case and yields an empty string.
            /// </summary>
            protected static string GetStateStringValue(OrderStates state)
            {
                string retVal = "";
                switch (state)
                {
                    case OrderStates.NOT_SET:
                        retVal = "NOT_SET";
                        break;
                    case OrderStates.PENDING:
                        retVal = "PENDING";
                        break;
                    case OrderStates.APPROVED:
                        retVal = "APPROVED";
                        break;
                    case OrderStates.CANCELED:
                        retVal = "CANCELED";
                        break;
                    case OrderStates.REJECTED:
                        retVal = "REJECTED";
                        break;
                    case OrderStates.COMPLETED:
                        retVal = "COMPLETED";
                        break; 
                }

                return retVal;
            }

            /// <summary>
            /// Results: the parsed orderId on success; 0 for empty input, a reply that is not a
            /// JSON object, or one without orderId; -2 when orderId is present but not a whole
            /// number; -1 when the text is not valid JSON. For example, a reply whose orderId is
            /// the text "abc" gives -2, and a JSON array gives 0.
            /// </summary>
            protected static long GetOrderID(string json)
            {
                long ret = 0;
                if (!string.IsNullOrEmpty(json))
                {
                    try
                    {
                        object jsonResult = Newtonsoft.Json.JsonConvert.DeserializeObject(json);

                        if (jsonResult != null && jsonResult is JObject)
                        {
                            JToken resultObject = (jsonResult as JObject).GetValue("orderId");
                            if (resultObject != null)
                            {
                                if (!long.TryParse(resultObject.ToString(), out ret))
                                {
                                    ret = -2; // если есть результат, но значения нет или преобразовать в числовое значение не удалось
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.ToString();
                        ret = -1; // ошибка обработки API
                    }
                }
                return ret;
            }
            /// <summary>
            /// Метод регистрации в Calltouch переходов на сайт с последующим оформлением заказа.
            /// </summary>
            /// <param name="innderId">
            /// Это уникальный ID заказа
            /// (например, id из вашей системы выставления счетов). 
            /// </param>
            /// <param name="phoneNumber">
            /// Это телефонный номер, по которому был сделан заказ. 
            /// Перед отправкой в Calltouch необходимо оставить только цифры, пробелы удалить. 
            /// </param>
            /// <param name="orderDate">
            /// Формат: dd.mm.yyyy hh24:mi:ss, например, 25.08.2015 10:45:19
            /// </param>
            /// <param name="state"></param>
            /// <returns></returns>
            public static long AddOrder(string innderId, string phoneNumber, DateTime orderDate, OrderStates state)
            {
                // Result codes: the order ID when the reply carries a readable one, -3 when the
                // service sends nothing back, otherwise the 0, -1 or -2 that GetOrderID returns.
                long ret = 0;
                // innderId goes into orderNumber and the state goes in as its member name; the
                // date is written day first with hours, minutes and seconds, as the summary
                // describes.
                string url = string.Format(ApiUrl + "calls-service/RestAPI/orders/register/?clientApiId={0}&phoneNumber={1}&orderNumber={2}&orderDate={3}&orderStatus={4}",
                                                                           ApiToken,
                                                                           phoneNumber,
                                                                           innderId,
                                                                           orderDate.ToString("dd.MM.yyyy HH:mm:ss"),
                                                                           GetStateStringValue(state));

                string result = HttpEngine.GetData(url);
                if (!string.IsNullOrEmpty(result))
                {
                    ret = GetOrderID(result);
                }
                else
                {
                    ret = -3; // нет ответа от сервиса
                }

                return ret;
            }

            /// <summary>
            /// Смена статуса заказа, зарегистрированного в Calltouch.
            /// </summary>
            /// <param name="innerId">
            /// Это уникальный ID заказа
            /// (например, id из вашей системы выставления счетов) 
            /// </param>
            /// <param name="state"></param>
            /// <returns></returns>
            public static bool ChangeOrderState(string innerId, OrderStates state)
            {
                // True only when a request was sent and its reply carried a positive orderId.
                bool ret = false;
                // http://api.calltouch.ru/calls-service/RestAPI/requests/orders/{orderId}/{operation}?clientApiId={your_api_key}
                string url = ApiUrl + "calls-service/RestAPI/requests/orders/" + innerId + "/{0}?clientApiId=" + ApiToken;
                // Stays empty for NOT_SET or any value outside the enum; then no request is made
                // and the method returns false.
                string operation = "";
                switch (state)
                {
                    case OrderStates.APPROVED:
                        operation = "approve";
                        break;
                    case OrderStates.CANCELED:
                        operation = "cancel";
                        break;
                    case OrderStates.REJECTED:
                        operation = "reject";
                        break;
                    case OrderStates.COMPLETED:
                        operation = "complete";
                        break;
                    case OrderStates.PENDING:
                        operation = "pending";
                        break;
                }
                if (!string.IsNullOrEmpty(operation))
                {
                    url = string.Format(url, operation);
                    string result = HttpEngine.GetData(url);
                    if (!string.IsNullOrEmpty(result))
                    {
                        // Only a positive ID counts as success; 0 and the negative codes, such as
                        // -1 for a non-JSON reply, all mean failure.
                        if (GetOrderID(result) > 0)
                        {
                            ret = true;
                        }
                    } 
                }

                return ret;
            }

           
        }
    }
}
