using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DRADELIN.Base.Services.VehicleFinesServices.Common;
using DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto;

namespace DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet
{
    /// <summary>
    /// Client of the shtrafovnet fines service: JSON over HTTP at MainUri with a Bearer token. The token (AuthToken) is
    /// got by the login and password of Creditals when there is none or the service answers 401. Cars are listed
    /// (Car), added and archived or made active again; fines (VehicleFinesV3Response) are read by creation or update
    /// date, toll-road charges (CKAD, SDKP) left out when DisableCkadTaxes.
    /// </summary>
    public class ShtrafovnetService : IVehicleFinesService
    {
        public string AuthToken { get; set; } = "";

        public string MainUri { get; set; }

        public KeyValuePair<string, string> Creditals { get; set; }

        /// <summary>
        /// Подразделение (ИНН компании), к которому относятся Т.С.; пусто - все
        /// </summary>
        public string UnitId { get; set; } = "";

        public bool DisableCkadTaxes { get; set; }

        /// <summary>
        /// New and updated fines are asked for separately.
        /// </summary>
        public bool IsOneRequestForAllFines => false;

        private string Url(string method)
        {
            return (MainUri ?? "").TrimEnd('/') + "/" + method;
        }

        private void Login()
        {
            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                var response = client.UploadString(Url("auth/login"), "POST", JsonConvert.SerializeObject(new { email = Creditals.Key, password = Creditals.Value }));
                var token = (string)JObject.Parse(response)["token"];
                if (string.IsNullOrEmpty(token))
                {
                    throw new Exception("ShtrafovnetService: не удалось получить токен: " + response);
                }
                AuthToken = token;
            }
        }

        /// <summary>
        /// Sends the request with the token, logging in first when there is none and once more on 401.
        /// </summary>
        private string Send(string method, string httpMethod, object data)
        {
            if (string.IsNullOrEmpty(AuthToken))
            {
                Login();
            }
            for (var attempt = 0; ; attempt++)
            {
                var requestString = "REQUEST ShtrafovnetService " + httpMethod + " " + Url(method);
                try
                {
                    using (var client = new WebClient())
                    {
                        client.Encoding = Encoding.UTF8;
                        client.Headers[HttpRequestHeader.ContentType] = "application/json";
                        client.Headers[HttpRequestHeader.Authorization] = "Bearer " + AuthToken;
                        return httpMethod == "GET" ? client.DownloadString(Url(method)) : client.UploadString(Url(method), httpMethod, data == null ? "" : JsonConvert.SerializeObject(data));
                    }
                }
                catch (WebException e) when (attempt == 0 && (e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    Login();
                }
                catch (Exception e)
                {
                    throw new Exception(requestString, e);
                }
            }
        }

        public async Task<List<CarCommonInfo>> GetAllCarsAsync(CancellationToken ct)
        {
            var method = "cars" + (string.IsNullOrEmpty(UnitId) ? "" : "?unit_id=" + Uri.EscapeDataString(UnitId));
            var response = await Task.Run(() => Send(method, "GET", null), ct);
            var cars = JObject.Parse(response)["cars"]?.ToObject<List<Car>>() ?? new List<Car>();
            return cars.Select(x => x.ToCommonCarInfo()).ToList();
        }

        public void AddNewCar(string title, string stsNumber, string regnumber)
        {
            Send("cars", "POST", new { reg = regnumber, cert = stsNumber, name = title, unit_id = UnitId });
        }

        public void MoveToActive(IEnumerable<CarCommonInfo> cars)
        {
            foreach (var car in cars)
            {
                Send("cars/" + car.ExternalId + "/activate", "POST", null);
            }
        }

        public void MoveToArchive(IEnumerable<CarCommonInfo> cars)
        {
            foreach (var car in cars)
            {
                Send("cars/" + car.ExternalId + "/archive", "POST", null);
            }
        }

        /// <summary>
        /// Fines created (creation) or updated since lastDateTime; regNumbers is not used (the service keeps the car list).
        /// </summary>
        public async Task<List<VehicleFineData>> GetNewFinesAsync(DateTime lastDateTime, bool creation, CancellationToken ct, List<string> regNumbers = null)
        {
            var method = "fines?" + (creation ? "created_from=" : "updated_from=") + Uri.EscapeDataString(lastDateTime.ToString("yyyy-MM-ddTHH:mm:ss"))
                         + (string.IsNullOrEmpty(UnitId) ? "" : "&unit_id=" + Uri.EscapeDataString(UnitId));
            var response = JsonConvert.DeserializeObject<VehicleFinesV3Response>(await Task.Run(() => Send(method, "GET", null), ct));
            return (response?.fines ?? new List<VehicleFineDataV3>())
                .Select(ToVehicleFineData)
                .Where(x => !DisableCkadTaxes || (x.FineType != FineType.Ckad && x.FineType != FineType.Sdkp))
                .ToList();
        }

        /// <summary>
        /// A fine of the service in the common shape: amounts in kopecks, dates in the common text formats, the car
        /// from best_match_car and the document from the main doc; a payee named like a toll road makes it a toll-road
        /// charge.
        /// </summary>
        private static VehicleFineData ToVehicleFineData(VehicleFineDataV3 fine)
        {
            Func<DateTime?, string> dateTime = x => (x ?? OBBELOR.Libs.DateTime2.MinSystemDate).ToString("yyyy-MM-dd HH:mm:ss");
            var doc = fine.DocsV3?.FirstOrDefault(x => x.IsMain == true) ?? fine.DocsV3?.FirstOrDefault();
            var payee = (fine.PayeeUsername ?? "") + " " + (fine.Name ?? "");
            var type = payee.IndexOf("ЦКАД", StringComparison.OrdinalIgnoreCase) >= 0 ? FineType.Ckad
                : payee.IndexOf("СДКП", StringComparison.OrdinalIgnoreCase) >= 0 ? FineType.Sdkp
                : FineType.Fine;
            return new VehicleFineData
            {
                FineType = type,
                UniqueFineId = fine.Number ?? "",
                ExternalIdString = fine.Number ?? "",
                GosNumber = fine.BestMatchCar?.Reg ?? "",
                Sts = fine.BestMatchCar?.Cert ?? "",
                DocumentType = doc?.Type ?? "",
                DocumentNumber = doc?.Number ?? "",
                FineAmount = fine.Amount,
                IsPaid = fine.PaymentStatus == "0",
                PaidStatusString = fine.PaymentStatus == "0" ? "paid" : fine.PaymentStatus == "4" ? "partpaid" : "nopaid",
                IsDiscount = fine.DiscountDate != null && fine.DiscountSize > 0,
                DiscountSize = fine.DiscountSize,
                KoapCode = fine.KoapCode ?? "",
                KoapText = fine.KoapText ?? "",
                LocationDescription = fine.Location ?? "",
                DivisionName = fine.DivisionName ?? "",
                WireInn = fine.PayeeInn ?? "",
                WireKpp = fine.PayeeKpp ?? "",
                WireBankAccount = fine.PayeeBankAccount ?? "",
                WireBankBik = fine.PayeeBankBik ?? "",
                WireKbk = fine.PayeeKbk ?? "",
                WireBankName = fine.PayeeBankName ?? "",
                WireOktmo = fine.PayeeOktmo ?? "",
                WireUsername = fine.PayeeUsername ?? "",
                FineAccuringDateString = (fine.BillDate ?? OBBELOR.Libs.DateTime2.MinSystemDate).ToString("yyyy-MM-dd"),
                ViolationDateTimeString = dateTime(fine.ViolationDate),
                DiscountDateTimeString = dateTime(fine.DiscountDate),
                ExternalCreationDateTimeString = dateTime(fine.CreatedAt),
                ExternalUpdationDateTimeString = dateTime(fine.UpdatedAt),
                HasPictures = fine.Pics != null && fine.Pics.Count > 0,
                Pictures = (fine.Pics ?? new List<string>()).Select(x => new Picture { Url = x }).ToList()
            };
        }

        /// <summary>
        /// The photos come with the fines, so there is nothing to fetch by id.
        /// </summary>
        public List<string> GetPhotos(string id)
        {
            return new List<string>();
        }

        public void GetPhotosForFineData(VehicleFineData fine)
        {
        }
    }
}
