/*
 * Implements IVehicleFinesService over a REST API under BaseURL, sending AuthToken as a bearer
 * header on every call, so AuthToken must be set first. Each method opens its own WebClient,
 * records a request line, sends, records the reply, rejects error bodies through
 * HandleActionResponse, deserializes into the V3 DTOs and maps them to CarCommonInfo or
 * VehicleFineData. Failures are rethrown as a new Exception whose message holds the request and
 * response text, with the cause as InnerException. Fines come from one POST, optionally followed
 * by the unpaid and then the paid Ckad travel lists, all merged into one list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Services.VehicleFinesServices.Common;
using DRADELIN.Base.Services.VehicleFinesServices.Onlinegibdd.Dto;
using DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto;

namespace DRADELIN.Base.Services.VehicleFinesServices.Onlinegibdd
{
	public class OnlinegibddServiceV3 : IVehicleFinesService
	{
		/// <summary>
		/// Tells callers that one GetNewFinesAsync call returns fines for every car rather than one
		/// car at a time.
		/// </summary>
		public bool IsOneRequestForAllFines => true;
		public string AuthToken { get; set; }
		public bool DisableCkadTaxes { get; set; }
		/// <summary>
		/// Endpoint paths begin with a slash and are appended directly, so a BaseURL ending in a
		/// slash yields a double slash.
		/// </summary>
		public string BaseURL { get; set; } = "https://api.onlinegibdd.ru";

		public async Task<List<CarCommonInfo>> GetAllCarsAsync(CancellationToken ct)
		{
			// Both strings start empty so the catch block can build its message even when the
			// failure comes before sending; responseString stays empty if the download itself
			// fails.
			var requestString = "";
			var responseString = "";

			var result = new List<CarCommonInfo>();
			try
			{
				using (var client = new WebClient())
				{
					client.Encoding = Encoding.UTF8;
					client.Headers[HttpRequestHeader.Authorization] = "Bearer " + AuthToken;
					
					var url = $"{BaseURL}/v3/partner_auto/";

					requestString = "REQUEST OnlinegibddServiceV3.GetAllCarsAsync, " + url;
					// DownloadStringTaskAsync sends a GET with no body. The token only
					// cancels the Task.Run start, not the HTTP request already in flight.
					var response = await Task.Run(async () => await client.DownloadStringTaskAsync(url), ct);
					responseString = "RESPONSE OnlinegibddServiceV3.GetAllCarsAsync\r\n" + response;

					// Runs before deserialization so an error body reaches the caller as an
					// exception carrying the raw text, not as a half-filled object.
					this.HandleActionResponse(response);
					var carsResponse = response.Deserialize<AutoResponseV3>();

					// Cars without a CDI value are left out of the result.
					foreach (var item in carsResponse.Data.Where(auto => !string.IsNullOrEmpty(auto.AutoCdi)))
					{
						result.Add(item.ToCommonCarInfoV3());
					}
				}

				return result;
			}
			catch (Exception e)
			{
				throw new Exception(requestString + "\r\n" + responseString, e);
			}
		}

		public void AddNewCar(string title, string stsNumber, string regnumber)
		{
			string requestString = "";
			string responseString = "";

			try
			{
				using (var client = new WebClient())
				{
					client.Encoding = Encoding.UTF8;
					client.Headers[HttpRequestHeader.Authorization] = "Bearer " + AuthToken;
					
					var url = $"{BaseURL}/v3/partner_auto/save/";
					// regnumber is split at a fixed offset: "A123BC77" gives auto_number "A123BC"
					// and auto_region "77", and a value shorter than six characters makes
					// Substring throw. A null title concatenates as an empty auto_name, which is
					// what MoveToActive sends.
					var carParams = "&auto_name=" + title +	// not MUST-have param
						"&auto_number=" + regnumber.Substring(0, 6) +
						"&auto_region=" + regnumber.Substring(6) +
						"&auto_cdi=" + stsNumber;
					// The token goes in the form body as well as the header; carParams starts with
					// '&', so it joins directly after the token field.
					var postData = "token=" + AuthToken + carParams;

					requestString = "REQUEST OnlinegibddServiceV3.AddNewCar, " + url + "/token=***" + carParams;
					var response = client.UploadString(url, "POST", postData);
					responseString = "RESPONSE OnlinegibddServiceV3.AddNewCar\r\n" + response;

					HandleActionResponse(response);
				}
			}
			catch (Exception e)
			{
				throw new Exception(requestString + "\r\n" + responseString, e);
			}
		}

		private void HandleActionResponse(string resp)
        {
			// Only a body that begins exactly with {"errors":{ counts as a failure; leading
			// whitespace, or errors placed after another key, passes through to deserialization.
			if (resp.IndexOf("{\"errors\":{") == 0) {
				throw new Exception(resp);
			}
        }

		/// <summary>
		/// Sends one delete per car with a fresh client; the first failure stops the loop,
		/// deletions already sent stay done, and the wrapped message names only the failing car.
		/// </summary>
		public void MoveToArchive(IEnumerable<CarCommonInfo> cars)
		{
			string requestString = "";
			string responseString = "";
			
			try
			{
				foreach (var car in cars)
				{
					using (var client = new WebClient())
					{
						client.Encoding = Encoding.UTF8;
						client.Headers[HttpRequestHeader.Authorization] = "Bearer " + AuthToken;

						var postData = JsonConvert.SerializeObject(new
						{
							auto_id = car.ExternalId
						});

						var url = $"{BaseURL}/v3/partner_auto/delete/";
						requestString = $"REQUEST OnlinegibddServiceV3.MoveToArchive, {url}, postData={postData}";
						
						var response = client.UploadString($"{BaseURL}/v3/partner_auto/delete/", "POST", postData);
						responseString = "RESPONSE OnlinegibddServiceV3.MoveToArchive\r\n" + response;

						HandleActionResponse(response);
					}
				}
			}
			catch (Exception e)
			{
				throw new Exception(requestString + "\r\n" + responseString, e);
			}
		}

		public void MoveToActive(IEnumerable<CarCommonInfo> cars)
		{
			//restore
			foreach (var car in cars)
			{
				// Restoring means saving the car again from its STS and registration number with
				// no title; each car is its own request, and a failure stops the rest.
				AddNewCar(null, car.StsNumber, car.RegNumber);
			}
		}

		public List<string> GetPhotos(string billId)
		{
			throw new NotSupportedException();
		}

        /// <summary>
        /// Fills the photos of the given fine in place; with an empty BillId no request is made and
        /// the fine is left as it was.
        /// </summary>
        public void GetPhotosForFineData(VehicleFineData fine)
        {
			var requestString = "";
			var responseString = "";
			var responsePictures = new List<string>();
			try
			{
				using (var client = new WebClient())
				{
					client.Encoding = Encoding.UTF8;
					client.Headers[HttpRequestHeader.Authorization] = "Bearer " + AuthToken;
					if (!string.IsNullOrEmpty(fine.BillId))
					{
						var postData = JsonConvert.SerializeObject(new
						{
							bill_id = fine.BillId
						});

						var url = $"{BaseURL}/v3/partner_fines/get_photos";
						requestString = $"REQUEST OnlinegibddServiceV3.GetPhotosForFineData, {url}, postData={postData}";
						
						var resp = client.UploadString($"{BaseURL}/v3/partner_fines/get_photos", "POST", postData);
						// Unlike HandleActionResponse, this looks for the error marker anywhere in
						// the body and does not throw, so an error reply just leaves the fine
						// unchanged.
						if (!resp.Contains(@"{""errors"":{"))
						{
							responseString = "RESPONSE OnlinegibddServiceV3.GetPhotosForFineData\r\n" + resp;
							
							var response = resp.Deserialize<PhotosResponseV3>();

							responsePictures.AddRange(response.Photos.Values);
							if (responsePictures.Count > 0)
							{
								fine.HasPictures = true;
								fine.Pictures = new List<Picture>();
								foreach (var responsePicture in responsePictures)
								{
									fine.Pictures.Add(new Picture()
									{
										Url = responsePicture
									});

									// Set inside the loop, so the final value reflects only the
									// last URL: photos ["u1", ""] end with state 0.
									fine.PicturesLoadingState = string.IsNullOrEmpty(responsePicture) ? 0 : 1;
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				throw new Exception(requestString + "\r\n" + responseString, e);
			}
		}

        public async Task<List<VehicleFineData>> GetNewFinesAsync(DateTime lastDateTime, bool creation, CancellationToken ct, List<string> regNumbers = null)
		{
			var requestString = "";
			var responseString = "";

			var result = new List<VehicleFineData>();
			try
			{
				using (var client = new WebClient())
				{
					client.Encoding = Encoding.UTF8;
					client.Headers[HttpRequestHeader.Authorization] = "Bearer " + AuthToken;
					
					// last_update keeps only the date, so any time of day in lastDateTime is
					// dropped.
					var postData = JsonConvert.SerializeObject(new
					{
						filter_sts = "all",
						last_update = lastDateTime.ToString("yyyy-MM-dd")
					});

					var url = $"{BaseURL}/v3/partner_fines";
					requestString = "REQUEST OnlinegibddServiceV3.GetNewFinesAsync, " + url + ", postData=" + postData;
					var resp = await Task.Run(async () => await client.UploadStringTaskAsync(BaseURL + "/v3/partner_fines", "POST", postData), ct);
					responseString = "RESPONSE OnlinegibddServiceV3.GetNewFinesAsync\r\n" + resp;

					HandleActionResponse(resp);
					var response = resp.Deserialize<FinesResponseV3>();
					foreach (var autoData in response.Data.AutoList.Values)
					{
						// Fines of cars with no number are skipped, and the number is upper-cased
						// before mapping.
						if (!string.IsNullOrEmpty(autoData.AutoNumber))
						{
							result.AddRange(autoData.OffenseList.Values
							.Select(fine => fine.ToShtrafovnetVehicleFineData(autoData.AutoNumber.ToUpper(), autoData.AutoCdi)));
						};
					}
					// Unpaid travels are fetched before paid ones, one after the other; a failure
					// in either is wrapped by GetCkadTravels and then wrapped again here with the
					// fines request and response.
					if (!DisableCkadTaxes)
					{
						result.AddRange(await Task.Run(() => GetCkadTravels(false, lastDateTime)));
						result.AddRange(await Task.Run(() => GetCkadTravels(true, lastDateTime)));
					}

				}

				return result;
			}
			catch (Exception e)
			{
				throw new Exception(requestString + "\r\n" + responseString, e);
			}
		}

		private CarV3 GetCarInfo(long id)
		{
			var requestString = "";
			var responseString = "";

			CarResponseV3 response = null;
			try
			{
				using (var client = new WebClient())
				{
					client.Encoding = Encoding.UTF8;
					client.Headers[HttpRequestHeader.Authorization] = "Bearer " + AuthToken;
					
					var postData = JsonConvert.SerializeObject(new
					{
						auto_id = id
					});

					var url = $"{BaseURL}/v3/partner_auto/get_auto/";
					requestString = "REQUEST OnlinegibddServiceV3.GetCarInfo, " + url + ", postData=" + postData;
					var resp = client.UploadString(BaseURL + "/v3/partner_auto/get_auto/", "POST", postData);
					responseString = "RESPONSE OnlinegibddServiceV3.GetCarInfo\r\n" + resp;

					HandleActionResponse(resp);
					response = resp.Deserialize<CarResponseV3>();
				}

				return response.Car;
			}
			catch (Exception e)
			{
				throw new Exception(requestString + "\r\n" + responseString, e);
			}
		}

		private List<VehicleFineData> GetCkadTravels(bool isPaid, DateTime dateFrom)
		{
			var requestString = "";
			var responseString = "";
			var url = isPaid ? $"{BaseURL}/v3/partner_ckad/paid_travels/" : $"{BaseURL}/v3/partner_ckad/travels/";
			var result = new List<VehicleFineData>();
			try
			{
				using (var client = new WebClient())
				{
					client.Encoding = Encoding.UTF8;
					client.Headers[HttpRequestHeader.Authorization] = "Bearer " + AuthToken;
					requestString = "REQUEST OnlinegibddServiceV3.GetCkadTravels, " + url;
					// dateFrom is not sent, so the server returns all travels and the filtering
					// happens locally below.
					var resp = client.DownloadString(url);
					responseString = "RESPONSE OnlinegibddServiceV3.GetCkadTravels\r\n" + resp;

					HandleActionResponse(resp);
					var response = resp.Deserialize<CkadTravelResponse>();
					foreach (var autoList in response.Travel.AutoList)
					{
						foreach (var travelItem in autoList.Value.Travels)
						{
							// Written as a negated comparison so travels with no date are kept
							// (null < dateFrom is false); a travel dated exactly dateFrom is kept
							// too.
							if (!(travelItem.Value.DateTravel < dateFrom))
							{
								result.Add(ExtractFineDataFromTravels(autoList.Value.Car, travelItem.Value, isPaid));
							}
						}
					}
				}
				return result;
			}
			catch (Exception e)
			{
				throw new Exception(requestString + "\r\n" + responseString, e);
			}
		}

		/// <summary>
		/// Builds one VehicleFineData per travel: TravelId fills both ids (empty when null),
		/// GosNumber joins number and region, the amount is rounded by Convert.ToInt64, and the
		/// travel date fills all three date strings.
		/// </summary>
		private VehicleFineData ExtractFineDataFromTravels(CarV3 car, Travel travel, bool isPaid)
		{
			var result = new VehicleFineData
			{
				FineType = FineType.Ckad,
				ExternalIdString = travel.TravelId.ToString(),
				UniqueFineId = travel.TravelId.ToString(),
				ExternalVehicleId = car.Id,
				BillId = travel.BillId,
				Sts = car.AutoCdi,
				GosNumber = car.AutoNumber + car.AutoRegion,
				FineAmount = Convert.ToInt64(travel.Amount),
				IsPaid = isPaid,
				PaidStatusString = isPaid ? "paid" : "nopaid",
				ViolationDateTimeString = travel.DateTravel?.ToString("yyyy-MM-dd HH:mm:ss"),
				KoapText = travel.Route ?? "",
				ExternalCreationDateTimeString = travel.DateTravel?.ToString("yyyy-MM-dd HH:mm:ss"),
				ExternalUpdationDateTimeString = travel.DateTravel?.ToString("yyyy-MM-dd HH:mm:ss"),
				DocumentType = "sts"
			};

			// Only paid travels set IsExpired; unpaid ones keep the VehicleFineData default.
			if (isPaid)
			{
				result.IsExpired = false;
			}

			return result;
		}
	}
}
