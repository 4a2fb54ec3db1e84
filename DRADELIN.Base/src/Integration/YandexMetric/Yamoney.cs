using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.FinTech;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Requests.View;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Integration.YandexMetric
{
    public class RequestClient
    {
        [JsonProperty("contacts")]
        public List<Client> Contacts { get; set; }
    }

    /// <summary>
    /// Null collections such as ClientIds, Emails and Phones are left out of the JSON instead of
    /// being sent as null.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Client
    {
        [JsonProperty("uniq_id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string FullName { get; set; }

        [JsonProperty("create_date_time")]
        public DateTime DateCreated { get; set; }

        [JsonProperty("update_date_time")]
        public DateTime DateUpdated { get; set; }

        [JsonProperty("client_ids")]
        public List<string> ClientIds { get; set; }

        [JsonProperty("emails")]
        public List<string> Emails { get; set; }

        [JsonProperty("phones")]
        public List<string> Phones { get; set; }

        [JsonProperty("emails_md5")]
        public List<string> EmailsMd5 { get; set; }

        [JsonProperty("phones_md5")]
        public List<string> PhonesMd5 { get; set; }

        public Client(string ymId, ClientInfo client)
        {
            this.Id = client.ID.ToString();
            this.FullName = client.DisplayName;
            // A null DisplayName is left as null; the length check is skipped for it.
            if (this.FullName?.Length > 50)
            {
                this.FullName = this.FullName.Substring(0, 50);
            }

            if (!string.IsNullOrEmpty(this.FullName))
            {
                // Keeps only Latin and Cyrillic letters, digits, spaces and hyphens. Ё and ё fall
                // outside the а-я range and are removed.
                var rgx = new Regex("[^a-zA-Z0-9а-яА-Я -]");
                this.FullName = rgx.Replace(this.FullName, "");
            }

            this.DateCreated = client.DBItem.CreationDate;
            this.DateUpdated = DateTime.Now;

            ClientIds = null;
            // The id is sent only if it parses to a positive number, so "0" or non-numeric ids are
            // dropped.
            if (!string.IsNullOrEmpty(ymId) && CommonTools.GetLong(ymId) > 0)
            {
                ClientIds = new List<string>() { ymId };
            }

            // Despite the variable name, this is a format check. An email that does not match
            // leaves Emails and EmailsMd5 null, so both are omitted.
            Regex emptyEmails = new Regex(@"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$");

            if (emptyEmails.IsMatch(client?.Email ?? ""))
            {
                Emails = new List<string>() { client?.Email };

                EmailsMd5 = new List<string>();

                Emails.ForEach(e =>
                {
                    this.EmailsMd5.Add(GetMD5Hash(e));
                });
            }

            if (client.Phones != null)
            {
                // Only valid phones are kept. An empty result still sends empty lists, unlike a
                // null Phones.
                Phones = client.Phones.List.Where(p => p.IsValid).Select(p => p.Phone.Value.Number).ToList();

                PhonesMd5 = new List<string>();

                Phones.ForEach(p =>
                {
                    this.PhonesMd5.Add(GetMD5Hash(p));
                });
            }
        }

        /// <summary>
        /// преобразует строку в хэш
        /// </summary>
        private string GetMD5Hash(string input)
        {
            byte[] data;

            // Convert a string to array of bytes.
            using (MD5 md5 = MD5.Create())
            {
                data = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
            }


            // Create a new Stringbuilder to collect the bytes and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // Lowercase hex, two characters per byte, so an MD5 hash always gives 32
                // characters.
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }
    }

    public class RequestOrder
    {
        [JsonProperty("orders")]
        public List<Order> Orders { get; set; }
    }

    public class Order
    {
        /// <summary>
        /// Уникальный идентификатор заказа.
        /// Если в качестве order.id были переданы значения типа Long или числа с плавающей точкой, то при отправке заказа в конфигурацию нативный набор атрибутов yacdp_order_internal_id и yacdp_order_import_id также будет содержать числовое значение.Использовать эти атрибуты для сегментации и фильтрации не рекомендуется, так как они хранят в себе округлённое значение из-за ограничения разрядности типа Double.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Уникальный идентификатор клиента, сделавшего заказ.
        /// </summary>
        [JsonProperty("client_uniq_id")]
        public string ClientUniqId { get; set; }

        /// <summary>
        /// Дата создания заказа.
        /// Для приёма сырых (raw) данных дата создания не может быть больше текущей даты на 2 часа.
        /// </summary>
        [JsonProperty("create_date_time")]
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Доход компании с текущего заказа, идея состоит в том, что мы отнимаем расходы на заказ от полученного в заказе дохода. Деньги, потраченные с одной валюты в Другую, также должны быть вычтены.
        /// </summary>
        [JsonProperty("revenue")]
        public decimal Revenue { get; set; }

        /// <summary>
        /// Идентификатор (code) статуса в статус-бутилке bscription.
        /// Как вариант, можно использовать метод /schema/order_statuses (Получение статус-бутилок).
        /// </summary>
        [JsonProperty("order_status")]
        public string OrderStatus { get; set; }

        /// <summary>
        /// Этот параметр всегда передаётся как "CONTACT", навсегда.
        /// </summary>
        [JsonProperty("client_type")]
        public string ClientType { get; set; } = "CONTACT";

        public Order(Request request)
        {
            this.Id = request.RequestId.ToString(); //свойство id тут определено как string, но так как данные отправляем в Яндекс динамически, то можно будет оставить тут просто id заявки
            this.ClientUniqId = request.ClientId.ToString();

            this.DateCreated = request.CreationDate;

            // Negative or zero deal sums are sent as 0.
            this.Revenue = request.DealSum > 0 ? request.DealSum : 0;

            RequestWorkingState statusCode = request.WorkingState;
            // Any request that has a contract is reported as Success, whatever its working state.
            if (statusCode != RequestWorkingState.Success && request.DogovorId > 0)
            {
                statusCode = RequestWorkingState.Success;
            }
            // The enum name is used, which matches the ids registered by SendStatusComparison.
            this.OrderStatus = statusCode.ToString();

        }
    }

    /// <summary>
    /// Класс отвечает за ответ от Яндекса (успех или провал операции)
    /// </summary>
    public class Response
    {
        [JsonProperty("success")]
        public bool? Success { get; set; }

        [JsonProperty("uploading")]
        public ResponseElement Uploading { get; set; }
    }

    public class ResponseElement
    {
        [JsonProperty("uploading_id")]
        public string UploadingId { get; set; }

        [JsonProperty("datetime")]
        public DateTime UploadingDate { get; set; }

        [JsonProperty("api_validation_status")]
        public string ApiValidationStatus { get; set; }

        [JsonProperty("elements_count")]
        public string ElementsCount { get; set; }

        [JsonProperty("entity_type")]
        public string EntityType { get; set; }

        [JsonProperty("entity_subtype")]
        public string EntitySubtype { get; set; }

        [JsonProperty("uploading_format")]
        public string UploadingFormat { get; set; }

        [JsonProperty("uploading_source")]
        public string UploadingSource { get; set; }
    }

    public class StatesRequest
    {
        [JsonProperty("order_statuses")]
        public List<StatesRequestOrderStatus> OrderStates { get; set; }
    }

    public class StatesRequestOrderStatus
    {
        /// <summary>
        /// Идентификатор статуса
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Читаемое название статуса
        /// </summary>
        [JsonProperty("humanized")]
        public string Humanized { get; set; }

        /// <summary>
        /// Тип стадии воронки
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Id is the enum name. Humanized relies on a ToBaseViewRepresentation overload for
        /// RequestWorkingState that is defined elsewhere.
        /// </summary>
        public StatesRequestOrderStatus(RequestWorkingState status)
        {
            this.Id = status.ToString();

            this.Humanized = status.ToBaseViewRepresentation();

            switch (status)
            {
                case RequestWorkingState.New:
                case RequestWorkingState.InProcess:
                    this.Type = States.IN_PROGRESS.ToBaseViewRepresentation();
                    break;
                case RequestWorkingState.ClientLoss:
                // ClientLoss is mapped to the PAID stage together with Success.
                case RequestWorkingState.Success:
                    this.Type = States.PAID.ToBaseViewRepresentation();
                    break;
                case RequestWorkingState.ClientFailure:
                case RequestWorkingState.CompanyFailure:
                    this.Type = States.CANCELLED.ToBaseViewRepresentation();
                    break;
                default:
                    // States not listed here, such as Complete, ProcessingCancel and Unknown, fall
                    // into the SPAM stage.
                    this.Type = States.SPAM.ToBaseViewRepresentation();
                    break;
            }
        }
    }
}
