/*
 * Feeds Roistat analytics from CRM requests and contracts. RoisstatStatuses is a lazily built
 * static list that maps RequestWorkingState values to Roistat status ids and types.
 * GetRoistatStatus looks states up in it, UploadStatuses sends it, and GetOrderInfo and the
 * contract AddOrder use it to stamp each order. Orders and clients are converted to the
 * Services.Roistat types and sent through DRADELIN.Services.Roistat.Processor. Each send logs a
 * failure to UserLogManager with the request and response text before rethrowing. Only
 * UploadStatuses and the contract overload of AddOrder check Config.Modules_Roistat_Enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Requests;
using DRADELIN.Base.UserLogs;
using DRADELIN.Services.Roistat;
using static DRADELIN.Base.Requests.View.RequestExtensions;
using DRADELIN.Base.Filials;
using System.Text.RegularExpressions;

namespace DRADELIN.Base.Integration
{
	public class Roistat
	{
		/// <summary>
		/// Перевод статуса
		/// </summary>
		private static List<DRADELIN.Services.Roistat.StatusInfo> _roisstatStatuses;

		public static List<DRADELIN.Services.Roistat.StatusInfo> RoisstatStatuses
		{
			get
			{
				// Built on first read and kept for the process lifetime. Each id is the enum's
				// integer value as a string, and each type is canceled, progress or paid. Complete
				// is added twice, first as canceled and then as paid. Lookups use FirstOrDefault
				// and so find the canceled entry, while UploadStatuses sends both. Unknown has no
				// entry.
				if (_roisstatStatuses == null) {
					//
					_roisstatStatuses = new List<DRADELIN.Services.Roistat.StatusInfo>();
					//
					StatusInfo status = new StatusInfo();
					status.id = ((int)RequestWorkingState.ClientFailure).ToString();
					status.name = RequestWorkingState.ClientFailure.ToBaseViewRepresentation();
					status.type = "canceled";
					_roisstatStatuses.Add(status);

					status = new StatusInfo();
					status.id = ((int)RequestWorkingState.CompanyFailure).ToString();
					status.name = RequestWorkingState.CompanyFailure.ToBaseViewRepresentation();
					status.type = "canceled";
					_roisstatStatuses.Add(status);

					status = new StatusInfo();
					status.id = ((int)RequestWorkingState.ClientLoss).ToString();
					status.name = RequestWorkingState.ClientLoss.ToBaseViewRepresentation();
					status.type = "canceled";
					_roisstatStatuses.Add(status);

					status = new StatusInfo();
					status.id = ((int)RequestWorkingState.InProcess).ToString();
					status.name = RequestWorkingState.InProcess.ToBaseViewRepresentation();
					status.type = "progress";
					_roisstatStatuses.Add(status);

					status = new StatusInfo();
					status.id = ((int)RequestWorkingState.ProcessingCancel).ToString();
					status.name = RequestWorkingState.ProcessingCancel.ToBaseViewRepresentation();
					status.type = "canceled";
					_roisstatStatuses.Add(status);

					status = new StatusInfo();
					status.id = ((int)RequestWorkingState.Complete).ToString();
					status.name = RequestWorkingState.Complete.ToBaseViewRepresentation();
					status.type = "canceled";
					_roisstatStatuses.Add(status);

					status = new StatusInfo();
					status.id = ((int)RequestWorkingState.Success).ToString();
					status.name = RequestWorkingState.Success.ToBaseViewRepresentation();
					status.type = "paid";
					_roisstatStatuses.Add(status);

					status = new StatusInfo();
					status.id = ((int)RequestWorkingState.New).ToString();
					status.name = RequestWorkingState.New.ToBaseViewRepresentation();
					status.type = "progress";
					_roisstatStatuses.Add(status);

					status = new StatusInfo();
					status.id = ((int)RequestWorkingState.Complete).ToString();
					status.name = RequestWorkingState.Complete.ToBaseViewRepresentation();
					status.type = "paid";
					_roisstatStatuses.Add(status);
				}

				return _roisstatStatuses;
			}
		}

		/// <summary>
		/// получить информацию о статусе заявки
		/// </summary>
		/// <param name="workingState"></param>
		/// <returns></returns>
		public static StatusInfo GetRoistatStatus(RequestWorkingState workingState)
		{
			// Returns null for a state with no entry, such as Unknown.
			return RoisstatStatuses.FirstOrDefault(x => x.id == ((int)workingState).ToString());
		}

		/// <summary>
		/// Загрузить перечень статусов
		/// </summary>
		public static void UploadStatuses()
		{
			if (Config.Modules_Roistat_Enabled != "1") {
				return;
			}
			//
			var result = "";
			// The result text from the upload is discarded.
			DRADELIN.Services.Roistat.Processor.UploadStatuses(RoisstatStatuses, out result);
		}

		/// <summary>
		/// получить заказ
		/// </summary>
		/// <param name="request"></param>
		/// <param name="state"></param>
		/// <param name="dealSum">сумма сделки. если указано 0, берется из свойств заявки</param>
		/// <returns></returns>
		public static OrderInfo GetOrderInfo(Request request, RequestWorkingState state = RequestWorkingState.Unknown, decimal dealSum = 0)
		{
			// With state left as Unknown, it comes from the request, and any request linked to a
			// contract (DogovorId above 0) is reported as Success. For example, InProcess with
			// DogovorId 12 becomes Success with status paid.
			if (state == RequestWorkingState.Unknown) {
				state = request.WorkingState;
				if ((state != RequestWorkingState.Success) && (request.DogovorId > 0)) {
					state = RequestWorkingState.Success;
				}
			}
			var status = GetRoistatStatus(state);
			// Throws when the resolved state has no Roistat entry; the message shows
			// request.WorkingState, which can differ from the state actually looked up.
			if (status == null) {
				throw new Exception("заявке " + request.ItemID + " со статусом " + request.WorkingState + " не соответсвует статус Roisstat");
			}
			var res = new OrderInfo();
			res.client_id = request.ClientId.ToString();
			res.id = request.ItemID.ToString();
			res.cost = "0";
			res.date_create_value = request.CreationDate;
			res.name = "";
			// A dealSum of 0 means request.DealSum is used. The value is printed in the current
			// culture with a decimal comma swapped for a point, e.g. 1500,50 becomes 1500.50.
			if (dealSum == decimal.Zero) {
				res.price = request.DealSum.ToString().Replace(",", ".");
			} else {
				res.price = dealSum.ToString().Replace(",", ".");
			}

			// The request's SessionId is sent as the Roistat cookie value.
			var roistatCookie = request.SessionId;

			res.roistat = roistatCookie;
			res.status = status.id;
			//
			res.fields = new Dictionary<string, string>();
			// FirstPhone is null-guarded here, as in GetClientInfo, so a request with
			// phones but no first phone gets an empty value.
			res.fields.Add("phoneClient", request?.Phones?.FirstPhone?.ClearingPhone ?? "");

			var crmSourceValue = request?.Source ?? "";
			// An empty source is sent as "без источника" rather than left out.
			if (string.IsNullOrEmpty(crmSourceValue)) {
				crmSourceValue = "без источника";
			}
			res.fields.Add("crmSource", crmSourceValue);
			//
			res.fields.Add("originalState", request?.WorkingStateTitle ?? "");
			res.fields.Add("originalRefuseState", request?.RefuseState ?? "");
			res.fields.Add("alterState", request?.AlterWorkingStateTitle ?? "");
			res.fields.Add("alterRefuseState", request?.AlterRefuseState ?? "");
			//
			var filialTitle = "";
			var filialId = request?.FilialId ?? -1;
			// The filial title comes from the cached FilialsBuffer only when the id is positive
			// and present; otherwise an empty string is sent.
			if ((filialId > 0) && (Filials.Config.FilialsBuffer.ContainsKey(filialId))) {
				filialTitle = Filials.Config.FilialsBuffer[filialId].Title;
			}
			res.fields.Add("filialTitle", filialTitle);
			//
			if (request?.SummaryFields != null) {
				foreach (var fld in request.SummaryFields) {
					// Summary field titles become keys. Characters other than Latin or Cyrillic
					// letters, digits and spaces are removed, and spaces become underscores, e.g.
					// "Дата визита!" becomes "Дата_визита". A key that is already present,
					// including the fixed keys above, keeps its first value.
					var fldTitle = Regex.Replace(fld.Title, @"[^a-zA-Zа-яА-Я0-9 ]", "");
					fldTitle = fldTitle.Replace(" ", "_");
					if (!res.fields.ContainsKey(fldTitle)) {
						res.fields.Add(fldTitle, fld.Value);
					}
				}
			}
			//
			return res;
		}

		/// <summary>
		/// получить данные о клиенте
		/// </summary>
		/// <param name="client"></param>
		/// <returns></returns>
		public static ClientInfo GetClientInfo(Clients.ClientInfo client)
		{
			// A null client gives null. Otherwise the name falls back to "неизвестно", ItemID is
			// formatted with "D", and email, company and birth date are always sent empty.
			if (client == null) {
				return null;
			}
			var clientName = client.DisplayName;
			if (string.IsNullOrEmpty(clientName)) {
				clientName = "неизвестно";
			}
			var res = new ClientInfo() {
				id = client.ItemID.ToString("D"),
				name = clientName,
				phone = client.Phones?.FirstPhone?.ClearingPhone ?? "",
				email = "",
				company = "",
				birth_date = ""
			};

			return res;
		}

		/// <summary>
		/// Передать контакты
		/// </summary>
		/// <param name="clients"></param>
		public static void AddClients(List<ClientInfo> clients)
		{
			var requestText = "";
			var responseText = "";
			// The out texts are passed by reference, so whatever the Roistat processor wrote
			// before failing appears in the log; the exception is then rethrown.
			try {
				DRADELIN.Services.Roistat.Processor.AddClients(clients, out responseText, out requestText);
			} catch (Exception ex) {
				UserLogManager.Instance.AddErrorLog("ошибка отправки данных roistat:AddClients", ex.Message, responseText + Environment.NewLine + Environment.NewLine + requestText);
				throw ex;
			}
		}

		/// <summary>
		/// Передать заказы
		/// </summary>
		/// <param name="orders"></param>
		public static void AddOrders(List<OrderInfo> orders)
		{
			var requestText = "";
			var responseText = "";
			try {
				DRADELIN.Services.Roistat.Processor.AddOrders(orders, out responseText, out requestText);
			} catch (Exception ex) {
				UserLogManager.Instance.AddErrorLog("ошибка отправки данных roistat:AddOrders", ex.Message, responseText + Environment.NewLine + Environment.NewLine + requestText);
				throw ex;
			}
		}

		/// <summary>
		/// Передать заказ о сделке
		/// </summary>
		/// <param name="request"></param>
		/// <param name="client"></param>
		public static void AddOrder(Request request, Clients.ClientInfo client, RequestWorkingState state = RequestWorkingState.Unknown, decimal dealSum = 0)
		{
			// No enabled check is made here. The order is built and sent first, and the client
			// only when given, so a failed client send follows an order that was already sent.
			var order = GetOrderInfo(request, state, dealSum);
			//
			var requestText = "";
			var responseText = "";
			try {
				DRADELIN.Services.Roistat.Processor.AddOrders(new List<OrderInfo>() { order }, out responseText, out requestText);
				if (client != null) {
					// The one-element list is projected through GetClientInfo into the Roistat
					// client type. responseText and requestText are overwritten, so a logged
					// failure shows the last call's texts.
					DRADELIN.Services.Roistat.Processor.AddClients(new List<Clients.ClientInfo>() { client }.Select(x => GetClientInfo(client)), out responseText, out requestText);
				}
			} catch (Exception ex) {
				UserLogManager.Instance.AddErrorLog("ошибка отправки данных roistat", ex.Message, responseText + Environment.NewLine + Environment.NewLine + requestText);
				throw ex;
			}
		}

		/// <summary>
		/// Передать заказ о сделке
		/// </summary>
		/// <param name="contract"></param>
		/// <param name="client"></param>
		public static void AddOrder(BaseDogovor contract, Clients.ClientInfo client, double dealSum)
		{
			if (Config.Modules_Roistat_Enabled != "1") {
				return;
			}
			//
			var status = GetRoistatStatus(RequestWorkingState.Success);
			if (status == null) {
				throw new Exception("договору " + contract.ItemID + " со статусом " + RequestWorkingState.Success + " не соответсвует статус Roisstat");
			}
			var res = new OrderInfo();

			res.client_id = contract.ClientId.ToString();
			// The c_ prefix keeps contract order ids apart from request ids, which are sent bare.
			res.id = "c_" + contract.ItemID.ToString();
			res.cost = "0";
			res.date_create_value = contract.CreationDate;
			res.name = "";
			// The sum is rounded to two places, e.g. 1234.567 becomes "1234.57" after the
			// comma-to-point swap.
			res.price = Math.Round(dealSum, 2).ToString().Replace(",", ".");
			//
			var roistatCookie = contract.SessionId;
			res.roistat = roistatCookie;
			//
			res.status = status.id;
			//
			res.fields = new Dictionary<string, string>();
			res.fields.Add("phoneClient", client?.Phones?.FirstPhone?.ClearingPhone ?? "");

			// Contract orders carry a fixed source, only the original state fields, and no
			// alternate state or summary fields.
			var crmSourceValue = "без источника";
			res.fields.Add("crmSource", crmSourceValue);
			//
			var state = RequestWorkingState.Success;
			res.fields.Add("originalState", state.ToBaseViewRepresentation());
			res.fields.Add("originalRefuseState", "");
			//
			var filialTitle = "";
			var filialId = contract.FilialId;
			if ((filialId > 0) && (Filials.Config.FilialsBuffer.ContainsKey(filialId))) {
				filialTitle = Filials.Config.FilialsBuffer[filialId].Title;
			}
			res.fields.Add("filialTitle", filialTitle);
			//
			var requestText = "";
			var responseText = "";
			try {
				DRADELIN.Services.Roistat.Processor.AddOrders(new List<OrderInfo>() { res }, out responseText, out requestText);
				if (client != null) {
					DRADELIN.Services.Roistat.Processor.AddClients(new List<Clients.ClientInfo>() { client }.Select(x => GetClientInfo(client)), out responseText, out requestText);
				}
			} catch (Exception ex) {
				UserLogManager.Instance.AddErrorLog("ошибка отправки данных roistat", ex.Message, responseText + Environment.NewLine + Environment.NewLine + requestText);
				throw ex;
			}
		}
	}
}
