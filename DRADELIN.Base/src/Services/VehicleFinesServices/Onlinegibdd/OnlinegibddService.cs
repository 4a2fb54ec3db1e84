/*
 * Reads and changes a partner's car list and fetches traffic fines and photos over a remote HTTP
 * API. Every operation sends a form-urlencoded POST whose body starts with AuthToken, using a new
 * WebClient each time. The raw response text goes through HandleActionResponse before it is
 * deserialized. Car list, add and delete calls use ApiUrl, while fines and photos use ApiV2Url.
 * AuthToken has to be set before any call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Services.VehicleFinesServices.Common;
using DRADELIN.Base.Services.VehicleFinesServices.Onlinegibdd.Dto;
using DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto;

namespace DRADELIN.Base.Services.VehicleFinesServices.Onlinegibdd
{
    public class OnlinegibddService : IVehicleFinesService
    {
        /// <summary>
        /// Адреса API сервиса (машины партнера и штрафы v2)
        /// </summary>
        public static string ApiUrl = "https://onlinegibdd.ru/api";
        public static string ApiV2Url = "https://api.onlinegibdd.ru/v2";

        /// <summary>
        /// True because GetNewFinesAsync gets the fines of every car in one request; its regNumbers
        /// argument is never read.
        /// </summary>
        public bool IsOneRequestForAllFines => true;
        public string AuthToken { get; set; }

        public async Task<List<CarCommonInfo>> GetAllCarsAsync(CancellationToken ct)
        {
            var carsResult = new List<CarCommonInfo>();
            string stringResult;

            using (var webClient = new WebClient())
            {
                webClient.Encoding = Encoding.UTF8;
                webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                
                // The token is passed to Task.Run, so it can only stop the task before it starts;
                // an upload that is already running still finishes.
                stringResult = await Task.Run(async () => await webClient.UploadStringTaskAsync(ApiUrl + "/partner_auto/get", "POST", "token=" + AuthToken), ct);
                HandleActionResponse(stringResult);
            
                var autosResposnse = stringResult.Deserialize<AutoResponse>();
            
                // Cars with an empty AutoCdi are left out of the result.
                foreach (var auto in autosResposnse.Data.Autos.Values.Where(auto=> !String.IsNullOrEmpty(auto.AutoCdi)))
                    carsResult.Add(auto.ToCommonCarInfo());
            }

            return carsResult;
        }

        public void AddNewCar(string title, string stsNumber, string regnumber)
        {
            using (var webClient = new WebClient())
            {
                webClient.Encoding = Encoding.UTF8;
                webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                // The registration number is split at a fixed position: "A123BC77" sends "A123BC"
                // as auto_number and "77" as auto_region. A value shorter than six characters
                // makes Substring throw ArgumentOutOfRangeException.
                var stringResult = webClient.UploadString(ApiUrl + "/partner_auto/save", "POST",
                    "token=" + AuthToken + "&auto_type=" + title + "&auto_number=" + regnumber.Substring(0, 6) + "&auto_region=" + regnumber.Substring(6) + "&auto_cdi=" + stsNumber);
                HandleActionResponse(stringResult);
            }
        }

        private void HandleActionResponse(string resp)
        {
            // A response counts as failed only when it begins exactly with {"errors":{. The whole
            // response text becomes the exception message.
            if (resp.IndexOf("{\"errors\":{") == 0)
            {
                throw new Exception(resp);
            }
        }

        /// <summary>
        /// Sends one delete request per car. If one request fails, the exception stops the loop,
        /// and the cars already deleted stay deleted.
        /// </summary>
        public void MoveToArchive(IEnumerable<CarCommonInfo> cars)
        {
            foreach (var car in cars)
            {
                using (var webClient = new WebClient())
                {
                    webClient.Encoding = Encoding.UTF8;
                    webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    var stringResult = webClient.UploadString(ApiUrl + "/partner_auto/delete", "POST",
                        "token=" + AuthToken + "&id=" + car.ExternalId);
                    HandleActionResponse(stringResult);
                }
            }
        }

        public void MoveToActive(IEnumerable<CarCommonInfo> cars)
        {
            foreach (var car in cars)
            {
                // Re-adding a car passes a null title, and string concatenation turns it into an
                // empty auto_type.
                AddNewCar(null, car.StsNumber, car.RegNumber);
            }
        }
        
        public List<string> GetPhotos(string billId)
        {
            var result = new List<string>();

            using (var webClient = new WebClient())
            {
                webClient.Encoding = Encoding.UTF8;
                webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                
                var stringResult = webClient.UploadString(ApiV2Url + "/partner_fines/get_photos", "POST", "token=" + AuthToken + "&bill_id=" + billId);
                HandleActionResponse(stringResult);

                var finesResposnse = stringResult.Deserialize<PhotosResponse>();

                // Only the dictionary's values are kept, in the order the dictionary gives them.
                result.AddRange(finesResposnse.Photos.Values);
            }

            return result;
        }

        public void GetPhotosForFineData(VehicleFineData fine)
        {
        }

        public async Task<List<VehicleFineData>> GetNewFinesAsync(DateTime lastDateTime, bool creation, CancellationToken ct, List<string> regNumbers = null)
        {
            var carsResult = new List<VehicleFineData>();
            string stringResult;

            using (var webClient = new WebClient())
            {
                webClient.Encoding = Encoding.UTF8;
                webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                
                // Only the date part is sent, in year-month-day form, so the time of lastDateTime
                // is dropped. Fines of every status added from that day on are requested.
                var dateStringValue = lastDateTime.ToString("yyyy-MM-dd");
                stringResult = await Task.Run(async () => await webClient.UploadStringTaskAsync(ApiV2Url + "/partner_fines", "POST", "token=" + AuthToken + "&status=all&date_added_start=" + dateStringValue), ct);
                HandleActionResponse(stringResult);

                var finesResposnse = stringResult.Deserialize<FinesResponse>();

                foreach(var autoData in finesResposnse.AutoList.Values)
                {
                    // Cars without a registration number are skipped. For the rest, each offense
                    // becomes a fine that carries the upper-cased number and the car's AutoCdi.
                    if (!String.IsNullOrEmpty(autoData.AutoGosNumber))
                    {
                        carsResult.AddRange(autoData.OffenseList.Values.Select(fine => fine.ToShtrafovnetVehicleFineData(autoData.AutoGosNumber.ToUpper(), autoData.AutoCdi)));
                    }
                }
            }

            return carsResult;
        }
    }
}
