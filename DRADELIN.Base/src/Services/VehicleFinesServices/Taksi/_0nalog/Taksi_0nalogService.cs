using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DRADELIN.Base.Services.VehicleFinesServices.Common;
using DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet;
using DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto;
using DRADELIN.Base.Services.VehicleFinesServices.Taksi._0nalog.Dto;

namespace DRADELIN.Base.Services.VehicleFinesServices.Taksi._0nalog
{
	/// <summary>
	/// Client of the taxi fines service: JSON over HTTP at MainUri with Basic authorization by Creditals. Fines are
	/// read page by page (FinesRequest/FinesResponse); toll-road charges (CKAD, SDKP) of the given plates are read
	/// unless DisableCkadTaxes; cars are listed, added and switched on or off (AddCarRequest, ChangeCarRequest).
	/// </summary>
	public class Taksi_0nalogService : IVehicleFinesService
	{
		/// <summary>
		/// Fines of all cars come in one (paged) request.
		/// </summary>
		public bool IsOneRequestForAllFines => true;

		/// <summary>
		/// Not used by this service (Basic authorization by Creditals).
		/// </summary>
		public string AuthToken { get; set; } = "";

		public string MainUri { get; set; }

		public KeyValuePair<string, string> Creditals { get; set; }

		public string CompanyINN { get; set; }

		public bool DisableCkadTaxes { get; set; }

		/// <summary>
		/// Only the cars and fines of the company CompanyINN
		/// </summary>
		public bool SyncOnly1CompanyCars { get; set; }

		/// <summary>
		/// Size of a page of fines
		/// </summary>
		private const long PageSize = 100;

		private const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss";

		private string Send(string method, string httpMethod, object data)
		{
			using (var client = new WebClient())
			{
				client.Encoding = Encoding.UTF8;
				client.Headers[HttpRequestHeader.ContentType] = "application/json";
				client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Creditals.Key + ":" + Creditals.Value));
				var url = (MainUri ?? "").TrimEnd('/') + "/" + method;
				var requestString = "REQUEST Taksi_0nalogService." + method + ", " + url;
				var responseString = "";
				try
				{
					var response = httpMethod == "GET" ? client.DownloadString(url) : client.UploadString(url, httpMethod, JsonConvert.SerializeObject(data));
					responseString = "RESPONSE Taksi_0nalogService." + method + "\r\n" + response;
					return response;
				}
				catch (Exception e)
				{
					throw new Exception(requestString + "\r\n" + responseString, e);
				}
			}
		}

		/// <summary>
		/// An add or change answered with "error": true throws with the service's message.
		/// </summary>
		private void SendAction(string method, object data)
		{
			var response = JsonConvert.DeserializeObject<BaseActionResponse>(Send(method, "POST", data));
			if (response != null && response.IsError)
			{
				throw new Exception("Taksi_0nalogService." + method + ": " + response.ErrorMessage);
			}
		}

		public async Task<List<CarCommonInfo>> GetAllCarsAsync(CancellationToken ct)
		{
			var cars = await Task.Run(() => JsonConvert.DeserializeObject<List<GetCarInfo>>(Send("cars", "GET", null)), ct) ?? new List<GetCarInfo>();
			return cars.Where(x => !SyncOnly1CompanyCars || x.INN == CompanyINN).Select(x => x.ToCommonCarInfo()).ToList();
		}

		/// <summary>
		/// The STS is sent as its series (the first 4 characters) and number (the rest), as ToCommonCarInfo joins them.
		/// </summary>
		public void AddNewCar(string title, string stsNumber, string regnumber)
		{
			SendAction("cars/add", new AddCarRequest
			{
				Number = regnumber,
				STSSeries = StsSeries(stsNumber),
				STSNumber = StsNumber(stsNumber),
				CompanyINN = CompanyINN,
				Model = title
			});
		}

		public void MoveToActive(IEnumerable<CarCommonInfo> cars)
		{
			foreach (var car in cars)
			{
				SendAction("cars/change", new ChangeCarRequest { Number = car.RegNumber, STSSeries = StsSeries(car.StsNumber), STSNumber = StsNumber(car.StsNumber), Activity = true });
			}
		}

		public void MoveToArchive(IEnumerable<CarCommonInfo> cars)
		{
			foreach (var car in cars)
			{
				SendAction("cars/change", new ChangeCarRequest { Number = car.RegNumber, STSSeries = StsSeries(car.StsNumber), STSNumber = StsNumber(car.StsNumber), Activity = false });
			}
		}

		private static string StsSeries(string sts)
		{
			sts = sts ?? "";
			return sts.Length > 4 ? sts.Substring(0, 4) : sts;
		}

		private static string StsNumber(string sts)
		{
			sts = sts ?? "";
			return sts.Length > 4 ? sts.Substring(4) : "";
		}

		/// <summary>
		/// Fines changed since lastDateTime, page by page until count is reached (photo URLs included), then the
		/// toll-road charges of regNumbers unless DisableCkadTaxes. The creation flag is not used: the service filters
		/// by the last renewal date only.
		/// </summary>
		public async Task<List<VehicleFineData>> GetNewFinesAsync(DateTime lastDateTime, bool creation, CancellationToken ct, List<string> regNumbers = null)
		{
			var result = new List<VehicleFineData>();
			var lastRenewalDate = lastDateTime.ToString(DateTimeFormat);
			long offset = 0;
			while (true)
			{
				ct.ThrowIfCancellationRequested();
				var request = new FinesRequest
				{
					Offset = offset,
					Limit = PageSize,
					LastRenewalDate = lastRenewalDate,
					CompanyINN = SyncOnly1CompanyCars ? CompanyINN : "",
					LoadPhotosURL = true,
					LoadPhotos = false
				};
				var response = await Task.Run(() => JsonConvert.DeserializeObject<FinesResponse>(Send("fines", "POST", request)), ct);
				var fines = response?.Fines ?? new List<FineData>();
				result.AddRange(fines.Select(x => x.ToShtrafovnetVehicleFineData()));
				offset += fines.Count;
				if (fines.Count == 0 || offset >= response.Count)
				{
					break;
				}
			}

			if (!DisableCkadTaxes && regNumbers != null && regNumbers.Count > 0)
			{
				var request = new CkadRequest { NumCars = regNumbers, LastRenewalDate = lastRenewalDate };
				foreach (var road in new[] { FineType.Ckad, FineType.Sdkp })
				{
					var method = road == FineType.Ckad ? "ckad" : "sdkp";
					var charges = await Task.Run(() => JsonConvert.DeserializeObject<List<CkadSdkpResponse>>(Send(method, "POST", request)), ct) ?? new List<CkadSdkpResponse>();
					result.AddRange(charges.Where(x => !x.Cancelled).Select(x => ToVehicleFineData(x, road)));
				}
			}

			return result;
		}

		/// <summary>
		/// A toll-road charge in the common fine shape; the charge id is its external id.
		/// </summary>
		private static VehicleFineData ToVehicleFineData(CkadSdkpResponse charge, FineType road)
		{
			var date = (charge.OffenseDate ?? OBBELOR.Libs.DateTime2.MinSystemDate).ToString("yyyy-MM-dd HH:mm:ss");
			return new VehicleFineData
			{
				FineType = road,
				GosNumber = charge.CarNumber,
				UniqueFineId = charge.ID,
				ExternalIdString = charge.ID,
				FineAmount = charge.Sum,
				IsPaid = charge.Paid,
				PaidStatusString = charge.Paid ? "paid" : "nopaid",
				KoapText = road.ToBaseStringViewRepresentation(),
				LocationDescription = charge.Plaza,
				FineAccuringDateString = (charge.OffenseDate ?? OBBELOR.Libs.DateTime2.MinSystemDate).ToString("yyyy-MM-dd"),
				ViolationDateTimeString = date,
				ExternalCreationDateTimeString = date,
				ExternalUpdationDateTimeString = date,
				WireUsername = charge.PaymentName,
				WireInn = charge.INN,
				WireKpp = charge.KPP,
				WireBankName = charge.Bank,
				WireBankBik = charge.BIK,
				WireBankAccount = charge.AccountNumber,
				DocumentType = "sts",
				Pictures = string.IsNullOrEmpty(charge.PhotoID) ? new List<Picture>() : new List<Picture> { new Picture { Url = charge.PhotoID } }
			};
		}

		/// <summary>
		/// The photo URLs come with the fines (LoadPhotosURL), so there is nothing to fetch by id.
		/// </summary>
		public List<string> GetPhotos(string id)
		{
			return new List<string>();
		}

		/// <summary>
		/// The fine already holds its photo URLs.
		/// </summary>
		public void GetPhotosForFineData(VehicleFineData fine)
		{
		}
	}
}
