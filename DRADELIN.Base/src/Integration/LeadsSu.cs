/*
 * Reports a request's status to the leads.su conversion API with one GET. Nothing is sent when
 * ApiKey is empty, when the request has no SessionId, or when its state maps to no status. A
 * missing or non-OK response throws.
 */
using OBBELOR.Libs.SimpleHttp;
using System;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Integration;
using DRADELIN.Base.Requests;
using static DRADELIN.Base.Log.LogFactory;

namespace DRADELIN.Base.Integration
{
	/// <summary>
	/// Интеграция с севером лидов
	/// </summary>
	public class LeadsSu
	{
		/// <summary>
		/// API-ключ
		/// </summary>
		public static string ApiKey = "";

		/// <summary>
		/// Url отправки статусов
		/// </summary>
		public static string ApiUrl = "http://api.leads.su/advertiser/conversion/createUpdate";

		/// <summary>
		/// Установить состояние заявки
		/// </summary>
		/// <param name="request"></param>
		public static void SetRequestState(Request request)
		{
			if (string.IsNullOrEmpty(ApiKey)) {
				return;
			}
			if (string.IsNullOrEmpty(request.SessionId)) {
				return;
			}
			var transactionId = Uri.EscapeDataString(request.SessionId);
			var goalId = "0";
			var status = "";
			// adv_sub carries the request's ItemID, and goal_id is always 0.
			var adv_sub = request.ItemID.ToString();
			var comment = "";
			var parameters = "";
			// A new request is reported as pending, and this is the only case that sends
			// transaction_id; later updates send adv_sub without it.
			if (request.State == RequestState.New) {
				status = "pending";
				parameters = "?token=" + ApiKey + "&goal_id=" + goalId + "&transaction_id=" + transactionId + "&adv_sub=" + adv_sub + "&status=" + status + "&comment=";
			} else {
				// Example: WorkingState ClientLoss gives rejected, with comment set to
				// WorkingStateTitle plus ": " and RefuseState when present; a state with no case
				// leaves status empty.
				switch (request.WorkingState) {
					case RequestWorkingState.Success:
						status = "approved";
						break;
					case RequestWorkingState.InProcess:
					case RequestWorkingState.Unknown:
						status = "pending";
						break;
					case RequestWorkingState.ClientFailure:
					case RequestWorkingState.CompanyFailure:
					case RequestWorkingState.ClientLoss:
					case RequestWorkingState.ProcessingCancel:
						status = "rejected";
						comment = request.WorkingStateTitle;
						if (!string.IsNullOrEmpty(request.RefuseState)) {
							comment += ": " + request.RefuseState;
						}
						break;
				}
				parameters = "?token=" + ApiKey + "&goal_id=" + goalId + "&adv_sub=" + adv_sub + "&status=" + status + "&comment=";
			}


			if (!string.IsNullOrEmpty(status)) {
				// Only the transaction id is URL-encoded; the timeout is 3000 ms.
				var simpleRequest = new SimpleRequest(ApiUrl + parameters, HttpMetod.Get, null, 3000);
				var simpleResponse = simpleRequest.Execute();
				// A null response, or one without an HTTP Response object, counts as no answer and
				// throws with OriginalError.
				if ((simpleResponse != null) && (simpleResponse.Response != null)) {
					if (simpleResponse.Response.StatusCode != System.Net.HttpStatusCode.OK) {
						throw new Exception("некорректный статус ответа: " + simpleResponse.Response.StatusCode);
					}
				} else {
					throw new Exception("ответ от севера leads.ru не получен: " + simpleRequest.OriginalError);
				}
			}
		}
	}
}
