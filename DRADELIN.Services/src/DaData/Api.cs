using OBBELOR.Libs.SimpleHttp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;

namespace DRADELIN.Services.DaData
{
    /// <summary>
    /// Static client for the address and bank lookup service; every call builds a fresh request and
    /// returns null plus an error string instead of throwing.
    /// </summary>
    public class Api
    {
        public enum OperationTypes
        {
            None = 0,

            /// <summary>
            /// API DaData - Постановка в одну строку адреса любой сложности
            /// </summary>
            Address,

            /// <summary>
            /// API DaData - Распознавание ФИО
            /// </summary>
            Fio,

            CityByIP,

            RegionByLocation,
            BankByBik,

            /// <summary>
            /// Names the base layer (DRADELIN.Base, DRADELIN.Common) uses for the cleaning operations.
            /// </summary>
            Clean = Address,
            CleanAdderss = Address,
            NAME = Fio
        }

        /// <summary>
        /// Возвращает все нужное для запроса к сервису
        /// </summary>
        /// <param name="operation">тип операции, к которой обращаемся</param>
        /// <param name="metod">функция Post или Get</param>
        /// <param name="data">Текст для отправки в формате JSON</param>
        /// <param name="token">ключ</param>
        /// <param name="secret">секретный ключ</param>
        public static SimpleRequest GetRequest(OperationTypes operation, HttpMetod metod, string data, string token = null, string secret = null)
        {
            // An empty or null token falls back to the configured one, so callers pass null to use
            // the default account.
            if (string.IsNullOrEmpty(token))
                token = Config.Token;

            if (string.IsNullOrEmpty(secret))
                secret = Config.Secret;

            // This sets a process-wide protocol list, not one for this request, so it changes
            // every later HttpWebRequest in the application as well.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
            // The service reads the key as "Token <key>" in Authorization and the secret in
            // X-Secret; both headers are sent for every operation.
            headers.Add(new KeyValuePair<string, string>("Authorization", "Token " + token));
            headers.Add(new KeyValuePair<string, string>("X-Secret", secret));

            string url = "";

            // Cleaning operations go to the configured base URL, suggestion operations to the
            // configured suggestions host.
            switch (operation)
            {
                case OperationTypes.Address:
                    url = Config.ApiUrl + "clean/address";
                    break;
                case OperationTypes.Fio:
                    url = Config.ApiUrl + "clean/name";
                    break;
                case OperationTypes.CityByIP:
                    // The IP is appended to the query string as given, with no URL encoding, so
                    // data must already be a bare address.
                    url = Config.SuggestionsUrl + "iplocate/address?ip=" + data;
                    break;
                case OperationTypes.RegionByLocation:
                    url = Config.SuggestionsUrl + "geolocate/address";
                    break;
                case OperationTypes.BankByBik:
                    url = Config.SuggestionsUrl + "suggest/bank";
                    break;
                // None and unknown values leave url empty, which makes this method return null
                // rather than a request.
                default:
                    break;
            }

            SimpleRequest rez = null;
            if (!String.IsNullOrEmpty(url))
            {
                // The 2000 passed here is presumably a timeout, so a slow answer shows up as a
                // failed response and not as a long wait.
                rez = new SimpleRequest(url, metod, null, 2000, "application/json", headers);
            }

            return rez;
        }

        /// <summary>
        /// Typed wrapper; a result of another type, or no result, both come back as null, so check
        /// error to tell them apart.
        /// </summary>
        public static T ExecuteSingleRequest<T>(string data, OperationTypes operation, out string error, string token = null, string secret = null) where T : class
        {
            return ExecuteSingleRequest(data, operation, typeof(T), out error, token, secret) as T;
        }

        /// <summary>
        /// Выполнить один запрос (не пакетом) и вернуть его результат в виде объекта C#. Т.е. прочитать Json из ответа сервера и преобразовать его к нужному
        /// объекту. <br/>
        /// <param name="data">Текст для отправки в формате JSON</param><br/>
        /// <param name="operation">тип операции, к которой обращаемся</param><br/>
        /// <param name="token">ключ</param><br/>
        /// <param name="secret">секретный ключ</param><br/>
        /// </summary>
        public static object ExecuteSingleRequest(string data, OperationTypes operation, Type resultObjectType, out string error, string token = null, string secret = null)
        {
            error = "";
            object results = null;
            HttpMetod hm = HttpMetod.POST;

            // Only CityByIP uses GET, since its input travels in the URL; every other operation
            // posts a body.
            switch (operation)
            {
                case OperationTypes.Address:
                case OperationTypes.Fio:
                    hm = HttpMetod.POST;
                    break;
                case OperationTypes.CityByIP:
                    hm = HttpMetod.GET;
                    break;
                case OperationTypes.RegionByLocation:
                case OperationTypes.BankByBik:
                    hm = HttpMetod.POST;
                    break;
                default:
                    break;
            }

            SimpleRequest req = GetRequest(operation, hm, data, token, secret);
            if (req != null)
            {
                SimpleResponse response = null;
                switch (hm)
                {
                    case HttpMetod.POST:
                        // Geolocate and bank suggest take a ready JSON object from the caller, so
                        // data is sent unchanged.
                        if (operation == OperationTypes.RegionByLocation || operation == OperationTypes.BankByBik)
                        {
                            response = req.Execute(data);
                        }
                        else
                        {
                            // Cleaning endpoints take a JSON array of strings; the text is wrapped
                            // in quotes without escaping, so a quote or backslash in data yields
                            // an invalid body.
                            response = req.Execute("[\"" + data + "\"]");
                        }
                        break;
                    case HttpMetod.GET:
                        response = req.Execute(null);
                        break;
                    default:
                        break;
                }

                // A null response or missing HTTP response means the request itself failed, and
                // the reason is taken from the request object.
                if (response != null && response.Response != null)
                {
                    if (response.Response.StatusCode == HttpStatusCode.OK)
                    {
                        if (!String.IsNullOrEmpty(response.ResultHtml))
                        {
                            try
                            {
                                object json = JsonConvert.DeserializeObject(response.ResultHtml);
                                // Cleaning endpoints answer with an array, and only its first
                                // element is kept because one value was sent; an empty array
                                // counts as an unknown format.
                                if (json is JArray && (json as JArray).Count > 0)
                                {
                                    results = JsonConvert.DeserializeObject((json as JArray)[0].ToString(), resultObjectType);
                                }
                                else if (json is JObject)
                                {
                                    // Suggestion endpoints answer with one object that is mapped
                                    // whole onto the result type.
                                    results = JsonConvert.DeserializeObject(json.ToString(), resultObjectType);
                                }
                                else
                                    error = "unknown result format type";
                            }
                            catch (Exception ex)
                            {
                                // A malformed body or a type mismatch lands here; results stays
                                // null and the message goes to error.
                                error = ex.Message;
                            }
                        }
                        else
                        {
                            error = "empty result";
                        }
                    }
                    else
                        error = "invalid result state: " + response.Response.StatusCode;
                }
                else
                    error = req.OriginalError;
            }
            else
                error = "";
            // With no request built, error stays empty and null is returned, so an empty error
            // does not prove success.
            return results;
        }

        /// <summary>
        /// Returns the short location value, or "" when the service finds nothing for the IP; error
        /// is set only on transport or parse failure.
        /// </summary>
        public static string GetCityByIP(string ip, out string error, string token = null, string secret = null)
        {
            string rez = "";
            error = "";
            object resultObject = ExecuteSingleRequest(ip, OperationTypes.CityByIP, typeof(CityByIPResult), out error, token, secret);
            if (resultObject != null)
            {
                CityByIPResult cityResult = resultObject as CityByIPResult;
                if (cityResult != null && cityResult.location != null)
                    rez = cityResult.location.value;
            }
            return rez;
        }

        public static long GetRegionByLocation(decimal lat, decimal lon, out string error, string token = null, string secret = null)
        {
            long rez = 0;
            error = "";
            // Asks for one suggestion only, because only the first element is read below.
            string data = JsonConvert.SerializeObject(new { lat = lat, lon = lon, count = 1, language="ru" });
            object resultObject = ExecuteSingleRequest(data, OperationTypes.RegionByLocation, typeof(GeolocateAddressResponse), out error, token, secret);
            if (resultObject != null)
            {
                GeolocateAddressResponse resp = resultObject as GeolocateAddressResponse;
                // Each link in the chain can be absent when the coordinates fall outside any known
                // address, so all are checked before okato is used.
                if (resp != null && resp.Data != null && resp.Data.Length > 0 && resp.Data[0].AddressData != null && resp.Data[0].AddressData.okato != null)
                {
                    // The region number is the first two characters of okato, e.g. "45286590000"
                    // gives 45; an okato shorter than two characters throws
                    // ArgumentOutOfRangeException here.
                    if (!long.TryParse(resp.Data[0].AddressData.okato.Substring(0, 2), out rez))
                        error = "Не удалось преобразовать результат сервиса в число: " + resp.Data[0].AddressData.okato;
                    // On a parse failure rez is 0 and error is set, but the method still returns
                    // from this branch.
                    return rez;
                }
            }
            // Reached both when the service failed and when it returned no data, so an earlier
            // transport error is overwritten with this message.
            error = String.Format("Нет данных по заданным координатам: {0}, {1}", lat, lon);
            return rez;
        }
    }

    /// <summary>
    /// Only the location object of the IP lookup answer is mapped; other fields in the answer are
    /// ignored.
    /// </summary>
    public class CityByIPResult
    {
        public Location location { get; set; }
    }

    public class Location
    {
        /// <summary>
        /// Defaults to "" so a missing value in the JSON still gives a non-null string.
        /// </summary>
        public string value { get; set; } = "";
        public string unrestricted_value { get; set; } = "";

    }

    /// <summary>
    /// Респонз по методу Определения адреса и населенного пункта по координатам (ugc/geolocate_address)
    /// </summary>
    public class GeolocateAddressResponse
    {
        /// <summary>
        /// The service names the list "suggestions"; it is renamed Data here and may be null or
        /// empty.
        /// </summary>
        [JsonProperty("suggestions")]
        public GeolocateAddressSuggestions[] Data { get; set; }
    }

    public class GeolocateAddressSuggestions
    {
        /// <summary>
        /// Поле value содержит результат склейки тех компонентов, которые определил сервис. Формат адреса в value зависит от того, 
        /// присылаем ли мы в запросе дополнительные параметры, регулирующие формат output.
        /// </summary>
        [JsonProperty("value")]
        public string Address { get; set; }
        [JsonProperty("unrestricted_value")]
        public string UnrestrictedAddress { get; set; }
        [JsonProperty("data")]
        public GeolocateAddressResponseData AddressData { get; set; }
    }

    /// <summary>
    /// Результат запроса
    /// </summary>
    public class GeolocateAddressResponseData
    {
        [JsonProperty("postal_code")]
        public int postal_code { get; set; }
        [JsonProperty("country")]
        public string country { get; set; }
        [JsonProperty("country_iso_code")]
        public string country_iso_code { get; set; }
        [JsonProperty("federal_district")]
        public string federal_district { get; set; }
        /// <summary>
        /// ФИАС код региона.
        /// </summary>
        [JsonProperty("region_fias_id")]
        public string region_fias_id { get; set; }
        /// <summary>
        /// КЛАДР код региона.
        /// </summary>
        [JsonProperty("region_kladr_id")]
        public string region_kladr_id { get; set; }
        /// <summary>
        /// ISO код региона.
        /// </summary>
        [JsonProperty("region_iso_code")]
        public string region_iso_code { get; set; }
        /// <summary>
        /// Тип региона с названием: «Московская обл».
        /// </summary>
        [JsonProperty("region_with_type")]
        public string region_with_type { get; set; }
        /// <summary>
        /// Сокращенный тип региона: «обл».
        /// </summary>
        [JsonProperty("region_type")]
        public string region_type { get; set; }
        /// <summary>
        /// Полный тип региона: «область».
        /// </summary>
        [JsonProperty("region_type_full")]
        public string region_type_full { get; set; }
        /// <summary>
        /// Название региона.
        /// </summary>
        [JsonProperty("region")]
        public string region { get; set; }
        /// <summary>
        /// ФИАС код территории регионального мз.
        /// </summary>
        [JsonProperty("area_fias_id")]
        public string area_fias_id { get; set; }
        /// <summary>
        /// КЛАДР код территории регионального мз.
        /// </summary>
        [JsonProperty("area_kladr_id")]
        public string area_kladr_id { get; set; }
        /// <summary>
        /// Тип территории регионального мз с ее названием: «р-н Иглинский».
        /// </summary>
        [JsonProperty("area_with_type")]
        public string area_with_type { get; set; }
        /// <summary>
        /// Сокращенный тип территории регионального мз: «р-н».
        /// </summary>
        [JsonProperty("area_type")]
        public string area_type { get; set; }
        /// <summary>
        /// Полный тип территории регионального мз: «район».
        /// </summary>
        [JsonProperty("area_type_full")]
        public string area_type_full { get; set; }
        /// <summary>
        /// Название территории регионального мз.
        /// </summary>
        [JsonProperty("area")]
        public string area { get; set; }
        /// <summary>
        /// ФИАС код города.
        /// </summary>
        [JsonProperty("city_fias_id")]
        public string city_fias_id { get; set; }
        /// <summary>
        /// КЛАДР код города.
        /// </summary>
        [JsonProperty("city_kladr_id")]
        public string city_kladr_id { get; set; }
        /// <summary>
        /// Тип города с его названием: «г Уфа».
        /// </summary>
        [JsonProperty("city_with_type")]
        public string city_with_type { get; set; }
        /// <summary>
        /// Сокращенный тип города: «г».
        /// </summary>
        [JsonProperty("city_type")]
        public string city_type { get; set; }
        /// <summary>
        /// Полный тип города: «город».
        /// </summary>
        [JsonProperty("city_type_full")]
        public string city_type_full { get; set; }
        /// <summary>
        /// Название города.
        /// </summary>
        [JsonProperty("city")]
        public string city { get; set; }
        /// <summary>
        /// ФИАС код улицы.
        /// </summary>
        [JsonProperty("street_fias_id")]
        public string street_fias_id { get; set; }
        /// <summary>
        /// КЛАДР код улицы.
        /// </summary>
        [JsonProperty("street_kladr_id")]
        public string street_kladr_id { get; set; }
        /// <summary>
        /// Тип улицы с ее названием: «ул Ленина».
        /// </summary>
        [JsonProperty("street_with_type")]
        public string street_with_type { get; set; }
        /// <summary>
        /// Сокращенный тип улицы: «ул».
        /// </summary>
        [JsonProperty("street_type")]
        public string street_type { get; set; }
        /// <summary>
        /// Полный тип улицы: «улица».
        /// </summary>
        [JsonProperty("street_type_full")]
        public string street_type_full { get; set; }
        /// <summary>
        /// Название улицы.
        /// </summary>
        [JsonProperty("street")]
        public string street { get; set; }
        /// <summary>
        /// ФИАС код дома.
        /// </summary>
        [JsonProperty("house_fias_id")]
        public string house_fias_id { get; set; }
        /// <summary>
        /// КЛАДР код дома.
        /// </summary>
        [JsonProperty("house_kladr_id")]
        public string house_kladr_id { get; set; }
        /// <summary>
        /// Сокращенный тип дома: «д».
        /// </summary>
        [JsonProperty("house_type")]
        public string house_type { get; set; }
        /// <summary>
        /// Полный тип дома: «дом».
        /// </summary>
        [JsonProperty("house_type_full")]
        public string house_type_full { get; set; }
        /// <summary>
        /// Номер дома.
        /// </summary>
        [JsonProperty("house")]
        public string house { get; set; }
        /// <summary>
        /// Сокращенный тип строения: «стр».
        /// </summary>
        [JsonProperty("block_type")]
        public string block_type { get; set; }
        /// <summary>
        /// Полный тип строения: «строение».
        /// </summary>
        [JsonProperty("block_type_full")]
        public string block_type_full { get; set; }
        /// <summary>
        /// Номер строения.
        /// </summary>
        [JsonProperty("block")]
        public string block { get; set; }
        [JsonProperty("fias_id")]
        public string fias_id { get; set; }
        [JsonProperty("fias_code")]
        public string fias_code { get; set; }
        /// <summary>
        /// Коды уровня 1C: один из «0», «1», «2», «3», «4», «5». Если самый глубокий уровень адреса — регион, то код будет «1», 
        /// если поле — город, то «4».
        /// </summary>
        [JsonProperty("fias_level")]
        public string fias_level { get; set; }
        /// <summary>
        /// 0 - Текущий, 1 - Устаревший, 2 - Исторический, 3-8 - Неактуальный.
        /// </summary>
        [JsonProperty("fias_actuality_state")]
        public string fias_actuality_state { get; set; }
        [JsonProperty("kladr_id")]
        public string kladr_id { get; set; }
        [JsonProperty("geoname_id")]
        public string geoname_id { get; set; }
        /// <summary>
        /// 0 — центр района, 1 — центр региона, 2 — центр региона и района, 3 — центр округа, 4 — центр города, 10 — центр сельского поселения.
        /// </summary>
        [JsonProperty("capital_marker")]
        public string capital_marker { get; set; }
        /// <summary>
        /// Код в общероссийском классификаторе объектов административно-территориального деления.
        /// </summary>
        [JsonProperty("okato")]
        public string okato { get; set; }
        /// <summary>
        /// Код в общероссийском классификаторе территорий муниципальных образований.
        /// </summary>
        [JsonProperty("oktmo")]
        public string oktmo { get; set; }
        /// <summary>
        /// Инспекция ФНС для физических лиц.
        /// </summary>
        [JsonProperty("tax_office")]
        public string tax_office { get; set; }
        /// <summary>
        /// Инспекция ФНС для юридических лиц.
        /// </summary>
        [JsonProperty("tax_office_legal")]
        public string tax_office_legal { get; set; }
        /// <summary>
        /// Coordinates arrive as strings and are kept unparsed.
        /// </summary>
        [JsonProperty("geo_lat")]
        public string geo_lat { get; set; }
        [JsonProperty("geo_lon")]
        public string geo_lon { get; set; }
    }

    /// <summary>
    /// Респонз по методу suggest/bank
    /// </summary>
    public class BankResponse
    {
        /// <summary>
        /// Bank suggest answers use the same "suggestions" wrapper as geolocation.
        /// </summary>
        [JsonProperty("suggestions")]
        public List<BankSuggestionResponse> suggestions { get; set; }
    }

    public class BankSuggestionResponse
    {
        [JsonProperty("value")]
        public string value { get; set; }

        /// <summary>
        /// Поле unrestricted_value содержит результат без каких-либо ограничений, в том порядке, в котором компоненты идут в нашей базе: 
        /// от самых мелких к самым крупным.
        /// </summary>
        [JsonProperty("unrestricted_value")]
        public string unrestricted_value { get; set; }

        [JsonProperty("data")]
        public BankDataResponse data { get; set; }
    }

    /// <summary>
    /// Результат запроса
    /// </summary>
    public class BankDataResponse
    {
        /// <summary>
        /// БИК.
        /// </summary>
        [JsonProperty("bic")]
        public string bic { get; set; }
        [JsonProperty("swift")]
        public string swift { get; set; }
        /// <summary>
        /// ИНН.
        /// </summary>
        [JsonProperty("inn")]
        public string inn { get; set; }
        /// <summary>
        /// КПП.
        /// </summary>
        [JsonProperty("kpp")]
        public string kpp { get; set; }
        /// <summary>
        /// ОКПО.
        /// </summary>
        [JsonProperty("okpo")]
        public string okpo { get; set; }
        /// <summary>
        /// Корсчет.
        /// </summary>
        [JsonProperty("correspondent_account")]
        public string correspondent_account { get; set; }
        /// <summary>
        /// Для бюджетных организаций - расчетные счета.
        /// </summary>
        [JsonProperty("treasury_accounts")]
        public List<string> treasury_accounts { get; set; }
    }
}
