/*
 * Calls the Atol-Online v4 REST API over HTTP. GetToken obtains the token that PrintDocument and
 * GetPrintResultRequestResult put in the query string. PrintDocument posts a receipt and returns
 * its uuid, and GetPrintResultRequestResult reads a report by group code and document id. Each
 * public method builds a SimpleRequest with a 10000 timeout and passes it to GetResult. GetResult
 * runs the request and hands the body to GetObject for JSON parsing. The public method then checks
 * the parsed object's error and type.
 */
using OBBELOR.Libs.SimpleHttp;
using Newtonsoft.Json;
using System;
using DRADELIN.Base.Dogovors;

namespace DRADELIN.Base.Integration.AtolOnline
{
	/// <summary>
	/// Интеграция с АТОЛ Онлайн
	/// </summary>
	public class Processor
	{
		/// <summary>
		/// Адрес API АТОЛ Онлайн
		/// </summary>
		public static string ApiUrl = "https://online.atol.ru/possystem/v4/";

		/// <summary>
		/// Получить объект из результата запроса
		/// </summary>
		/// <param name="operation"></param>
		/// <param name="html"></param>
		/// <param name="resultType"></param>
		/// <returns></returns>
		private static RequestResult GetObject(string operation, string html, Type resultType)
		{
			RequestResult requestResult = null;
			//
			try {
				// The requested subtype is built with the shared JSON date settings; if the body
				// fails to parse, the original exception is dropped and one naming the operation
				// is thrown instead.
				requestResult = JsonConvert.DeserializeObject(html, resultType, DRADELIN.Base.Config.JsonDateFormatSettings) as RequestResult;
			} catch {
				throw new Exception(operation + " - ошибка преобразования результата в JSON формат");
			}
			//
			return requestResult;
		}

		/// <summary>
		/// Получить результат запроса
		/// </summary>
		/// <param name="operation"></param>
		/// <param name="request"></param>
		/// <param name="postData"></param>
		/// <param name="resultType"></param>
		/// <param name="resultHtml"></param>
		/// <returns></returns>
		private static RequestResult GetResult(string operation, SimpleRequest request, string postData, Type resultType, out string resultHtml)
		{
			resultHtml = "";
			RequestResult requestResult = new RequestResult();
			//
			var response = request.Execute(postData);
			// There are two paths. A response with a non-empty body is parsed as the requested
			// type. With no response object, the raw OriginalResponse, if there is one, is parsed
			// as the base RequestResult, so only its error and timestamp are read.
			if (response != null) {
				if (!string.IsNullOrEmpty(response.ResultHtml)) {
					resultHtml = response.ResultHtml;
					requestResult = GetObject(operation, response.ResultHtml, resultType);
				} else {
					throw new Exception(operation + " - ответ сервиса не содержит результата: " + request.OriginalError + ":" + request.OriginalResponse);
				}
			} else {
				if (!string.IsNullOrEmpty(request.OriginalResponse)) {
					resultHtml = request.OriginalResponse;
					// Callers see the base type here and throw, using error.text when the body
					// carried one.
					requestResult = GetObject(operation, request.OriginalResponse, typeof(RequestResult));
				} else {
					throw new Exception(operation + " - ответ сервиса null: " + request.OriginalError);
				}
			}
			//
			return requestResult;
		}

		/// <summary>
		/// Получить результат запроса PrintDocument
		/// </summary>
		/// <param name="token"></param>
		/// <param name="codeGroup"></param>
		/// <param name="documentId"></param>
		/// <returns></returns>
		public static GetPrintResultRequestResult GetPrintResultRequestResult(string token, string codeGroup, string documentId, out RequestResult requestResult, out string resultHtml)
		{
			GetPrintResultRequestResult result = null;
			//
			var request = new SimpleRequest(ApiUrl + codeGroup + "/report/" + documentId + "?token=" + token, HttpMetod.Get, null, 10000, "application/json; charset=utf-8");
			//
			requestResult = GetResult(nameof(GetPrintResultRequestResult), request, "", typeof(GetPrintResultRequestResult), out resultHtml);
			// The type is checked before the error, so a typed result is returned even if its
			// error field is set; the caller must inspect result.error.
			if (requestResult is GetPrintResultRequestResult) {
				result = requestResult as GetPrintResultRequestResult;
			} else {
				// Only a base RequestResult reaches this point, normally from the no-response path
				// in GetResult.
				if ((requestResult.error != null) && (requestResult.error.HasError)) {
					throw new Exception(nameof(GetPrintResultRequestResult) + " - " + requestResult.error.text);
				} else {
					throw new Exception(nameof(GetPrintResultRequestResult) + " - неизвестный тип объекта результата результата");
				}
			}
			//
			return result;
		}

		/// <summary>
		/// Провести документ через Атол-Онлайн
		/// </summary>
		/// <param name="token"></param>
		/// <param name="codeGroup"></param>
		/// <param name="operation"></param>
		/// <param name="printObject"></param>
		/// <returns></returns>
		public static string PrintDocument(string token, string codeGroup, OperationTypes operation, Classes.AtolPrintObject printObject, out RequestResult requestResult, out string resultHtml)
		{
			string uuid = "";
			//
			if (string.IsNullOrEmpty(token)) {
				throw new Exception("не указан токен доступа");
			}
			//
			var operationString = "";
			// The operation picks the URL segment, e.g. SellRefund posts to ApiUrl + codeGroup +
			// "/sell_refund?token=..."; any other value throws before a request is sent.
			switch (operation) {
				case OperationTypes.Sell:
					operationString = "sell";
					break;
				case OperationTypes.SellRefund:
					operationString = "sell_refund";
					break;
				case OperationTypes.SellCorrection:
					operationString = "sell_correction";
					break;
				case OperationTypes.Buy:
					operationString = "buy";
					break;
				case OperationTypes.BuyRefund:
					operationString = "buy_refund";
					break;
				case OperationTypes.BuyCorrection:
					operationString = "buy_correction";
					break;
				default:
					throw new Exception(nameof(PrintDocument) + " - неизвестный тип операции");
			}
			//
			var requestUrl = ApiUrl + codeGroup + "/" + operationString + "?token=" + token;
			// The print object is sent as JSON with Newtonsoft's default settings, so property
			// names go out as declared, e.g. external_id.
			var postData = JsonConvert.SerializeObject(printObject);
			//
			var request = new SimpleRequest(requestUrl, HttpMetod.Post, null, 10000, "application/json; charset=utf-8");
			requestResult = GetResult(nameof(PrintDocument), request, postData, typeof(PrintDocumentRequestResult), out resultHtml);
			// Here the error is checked first, so a service error surfaces as its own text; a
			// success must also carry a non-empty uuid.
			if ((requestResult.error != null) && (requestResult.error.HasError)) {
				throw new Exception(requestResult.error.text);
			} else {
				if (requestResult is PrintDocumentRequestResult) {
					if (!string.IsNullOrEmpty((requestResult as PrintDocumentRequestResult).uuid)) {
						uuid = (requestResult as PrintDocumentRequestResult).uuid;
					} else {
						throw new Exception(nameof(PrintDocument) + " - возвращенный объект не содержит поля uuid");
					}
				} else {
					throw new Exception(nameof(PrintDocument) + " - неизвестный тип объекта результата результата");
				}
			}
			//
			return uuid;
		}

		/// <summary>
		/// Получить токен юзера
		/// </summary>
		/// <param name="login"></param>
		/// <param name="passowrd"></param>
		/// <returns></returns>
		public static string GetToken(string login, string passowrd, out RequestResult requestResult, out string resultHtml)
		{
			resultHtml = "";
			string token = "";
			//
			var request = new SimpleRequest(ApiUrl + "getToken?login=" + login + "&pass=" + passowrd, HttpMetod.Get, null, 10000, "application/json; charset=utf-8");
			// An error body throws with its text; otherwise the token is returned as parsed, and
			// it may be empty because it is not checked.
			requestResult = GetResult(nameof(GetToken), request, "", typeof(GetTokenRequestResult), out resultHtml);
			if ((requestResult.error != null) && (requestResult.error.HasError)) {
				throw new Exception(nameof(GetToken) + " - " + requestResult.error.text);
			} else {
				if (requestResult is GetTokenRequestResult) {
					token = (requestResult as GetTokenRequestResult).token;
				} else {
					throw new Exception(nameof(GetToken) + " - неизвестный тип объекта результата результата");
				}
			}
			//
			return token;
		}
	}
}
