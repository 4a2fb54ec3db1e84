/*
 * Sends phone call recordings to an external analysis API and stores the results as call analysis
 * records. ProcessCall posts a call through SendCall, looks up the created task right away with
 * GetTask, and creates or updates a CallAnalysisItem. ProcessTask later polls tasks that are not
 * yet finished. When a task reports done, ProcessQuestions copies the report answers into the item
 * and the linked phone call is marked complete. Every request carries the account id, client
 * secret and telegram id held in this instance's fields.
 */
using System;
using System.Data;
using OBBELOR.Libs.SimpleHttp;

using Newtonsoft.Json;

using DRADELIN.Base.Common;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.String;
using DRADELIN.Base.Modules.Configs.CallAnalysis;
using DRADELIN.Base.Services.RechkaAI.Models;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Base.Services.RechkaAI
{
	/// <summary>
	/// InProgress and Done get their own text; any other value, including undefined enum values,
	/// falls through to the third text.
	/// </summary>
	public static class RechkaExtensions
	{
		/// <summary>
		/// Текстовое представление статуса отчета
		/// </summary>
		/// <param name="instance"></param>
		/// <returns></returns>
		public static string ToStringRepresentation(this ReportStatuses instance) => instance switch
		{
			ReportStatuses.InProgress => "В процессе",
			ReportStatuses.Done => "Готово",
			_ => "Не известно",
		};
	}


	/// <summary>
	/// Класс сервис для проверки качества звонков. В рамках этого добавлены автоматическая проверка качества звонков,
	/// </summary>
	public class Service: CallAnalysis.ICallAnalysisService
	{
		#region [ Constructors ]

		#endregion

		#region [ Member data ]

		/// <summary>
		/// Used only to name the server in error messages.
		/// </summary>
		private string _name = "Phones AI Server";

		/// <summary>
		/// Адрес сервера AI
		/// </summary>
		public static string _baseUrl = "https://api.rechka.ai";

		/// <summary>
		/// Client ID
		/// </summary>
		private string _accountId = "YOUR_ACCOUNT_ID";

		/// <summary>
		/// Токен авторизации
		/// </summary>
		private string _clientSecret = "YOUR_CLIENT_SECRET";

		/// <summary>
		/// _accountId, _clientSecret and _telegramId are copied into the body of every request this
		/// class sends.
		/// </summary>
		private int _telegramId = 0;

		#endregion

		#region [ Member functions ]

		#region [ Implementation ]


		/// <summary>
		/// Метод отправляет в аи запрос на обработку звонка
		/// </summary>
		/// <param name="callId"></param>
		/// <param name="callURL"></param>
		/// <returns></returns>
		/// <exception cref="Exception"></exception>
		public SendCallResponse SendCall(string callId, string callURL)
		{
			// The endpoint name is split across two literals, but they join into one path segment
			// under _baseUrl.
			var url = UriUtils.UriCombine(_baseUrl, "custom_web" +
			                                        "hook");

			var requestBody = new SendCallRequest
			{
				AccountId = _accountId,
				ClientSecret = _clientSecret,
				TelegramId = _telegramId,
				CallId = callId,
				CallUrl = callURL
			};

			// Empty settings mean Newtonsoft defaults apply, so null properties are still written
			// as JSON null.
			var jsonSettings = new JsonSerializerSettings
			{
			};
			var req = JsonConvert.SerializeObject(requestBody, jsonSettings);
			var request = new SimpleRequest(url, HttpMetod.POST, null, -1, "application/json", null, "");

			var result = request.Execute(req);

			// A null result is treated as a failed send and reported with the request's
			// OriginalError.
			if (result == null)
			{
				throw new Exception(
					$"Ошибка отправки звонка в {this._name}, оригинальная ошибка:{request.OriginalError}");
			}

			var responseBody = JsonConvert.DeserializeObject<SendCallResponse>(result.ResultHtml);


			// A missing status also fails here, since null != 200 is true for a nullable int; the
			// service's Message becomes the exception text.
			if(responseBody.Status != 200) throw new Exception(responseBody.Message);

			return responseBody;
		}

		/// <summary>
		/// Метод получает задачу в AI по ее id
		/// </summary>
		/// <param name="taskId"></param>
		/// <returns></returns>
		/// <exception cref="Exception"></exception>
		public GetTaskResponse GetTask(int taskId)
		{
			var url = UriUtils.UriCombine(_baseUrl, "custom_task");

			var requestBody = new GetTaskRequest
			{
				AccountId = _accountId,
				TelegramId = _telegramId,
				ClientSecret = _clientSecret,
				TaskId = taskId,
			};


			var jsonSettings = new JsonSerializerSettings
			{
			};
			var req = JsonConvert.SerializeObject(requestBody, jsonSettings);
			var request = new SimpleRequest(url, HttpMetod.POST, null, -1, "application/json", null, "");

			var result = request.Execute(req);

			if (result == null)
			{
				throw new Exception(
					$"Ошибка получения обработки звонка {this._name}, оригинальная ошибка:{request.OriginalError}");
			}

			// Unlike SendCall, no status check happens here, so callers such as ProcessTask
			// inspect Status themselves.
			return JsonConvert.DeserializeObject<GetTaskResponse>(result.ResultHtml);
		}

		/// <summary>
		/// Resetting CallAnalysisId to -1 lets ProcessCall's negative check pass, and passing the
		/// existing item makes it update that item instead of adding a new one; CallId must have a
		/// value.
		/// </summary>
		public void ReSendCall(CallAnalysis.CallAnalysisItem ca)
		{
			var call = new PhoneCallsItemsFactory().GetById(ca.CallId.Value);

			if (call == null) throw new Exception("Не найден звонок с ID: " + ca.CallId.Value);


			call.CallAnalysisId = -1;

			ProcessCall(call, ca);
		}

		/// <summary>
		/// Метод отправляет звонка
		/// </summary>
		/// <param name="call"></param>
		/// <param name="transaction"></param>
		public void ProcessCall(PhoneCall call, CallAnalysis.CallAnalysisItem item = null, string link = null,
			IDbTransaction transaction = null)
		{
			// Decides at the end whether the item is added or updated.
			var isNew = item == null;

			ReportStatuses? status = null;

			GetTaskResponse taskResponse = null;

			// A null call or null CallAnalysisId makes this lifted comparison false, so nothing is
			// sent; only a negative id proceeds.
			if (call?.CallAnalysisId < 0)
			{
				// An explicit link wins over the call's own download link; with neither, the
				// method ends without sending or saving anything.
				var url = (string.IsNullOrEmpty(link) ? call.GetLinkForDownload() : link);

				if (!string.IsNullOrEmpty(url))
				{
					var sendCallResponse = SendCall(call.Id + "", url);
					// The send response must contain a TaskId; the status is taken right at
					// submission, and later polling goes through ProcessTask.
					taskResponse = GetTask(sendCallResponse.TaskId.Value);

					// GetStatus returns null for any text other than in_progress and done, which
					// is then stored as a null TaskStatus.
					status = GetStatus(taskResponse.TaskData.ReportStatus);

					if (isNew)
					{
						item = new CallAnalysis.CallAnalysisItem
						{
							CallId = call.Id,
							CallDate = call.CreatedDateTime.Value,
							ExternalSourceCallId = call.ExternalCallId,
							ProviderType = (int?)CallAnalysisConfig.Instance.ProviderType,
							TalkDurationRedundancy = call.TalkDurationRedundancy,
							TaskId = taskResponse.TaskData.TaskId,
							TaskStatus = (int?)status,
							CallManagerId = call.UserCode,
							CallManagerFIO = call.UserName,
							CallClientId = call.ClientCode,
							CallClientFIO = call.ClientName,
							CallContractId = call.ContractCode,
							CallContractName = call.ContractName,
							ExternalCallId = call.ExternalCallId,
							FileUrl = url
						};
					}
					else
					{
						// An existing item keeps its other fields; only the task id and status are
						// refreshed.
						item.TaskId = taskResponse.TaskData.TaskId;
						item.TaskStatus = (int?)status;
					}


					// Transcript and answers are copied only when done; otherwise the item is
					// stored with its task id and status for ProcessTask to finish.
					if (status == ReportStatuses.Done)
					{
						item.Transcipt = taskResponse.TaskData.Transcript;
						this.ProcessQuestions(item, taskResponse);

						call.AnalysisComplete = true;
					}

					// The item is written before the call because the call's CallAnalysisId is set
					// from item.Id, which for a new item is read after Add; the caller's
					// transaction is passed through.
					TransactionHelper.InTransaction(t =>
					{
						// A false from Add or Update throws before call.Update is reached, so the
						// call is never linked to an unsaved item.
						if ((isNew ? item.Add(t) : item.Update(t)) == false)
							throw new Exception("В процессе записи данных анализа звонка в базу данных произошла ошибка.");

						//Сохраняем данные в звонке
						call.CallAnalysisId = item.Id;
						call.Update(t);
					}, transaction);
				}
			}
		}

		public void ProcessTask(CallAnalysis.CallAnalysisItem item)
		{
			// A null TaskStatus compares false here, so such items are not polled; otherwise
			// TaskId must have a value.
			if (item.TaskStatus < 1)
			{
				var taskResponse = GetTask(item.TaskId.Value);

				// Status arrives as a string, so access denial is matched on the exact text "403".
				if (taskResponse.Status == "403") throw new Exception("В доступе отказано");

				var status = GetStatus(taskResponse.TaskData.ReportStatus);

				item.TaskStatus = (int?)status;

				// When the task is not done, only the in-memory TaskStatus changes and nothing is
				// saved.
				if (status == ReportStatuses.Done)
				{
					item.Transcipt = taskResponse.TaskData.Transcript;

					this.ProcessQuestions(item, taskResponse);

					TransactionHelper.InTransaction(t =>
					{
						if (item.Update(t) == false)
							throw new Exception("В процессе обновления данных анализа звонка произошла ошибка.");

						// The call is looked up inside the same transaction; if none is found,
						// only the item update is kept.
						var call = new PhoneCallsItemsFactory().GetByCallAnalysisId(item.Id, t);

						if (call != null)
						{
							call.AnalysisComplete = true;
							if (call.Update(t) == false)
								throw new Exception("В процессе обновления статуса звонка произошла ошибка.");
						}
					});
				}
			}
		}


		/// <summary>
		/// Метод обрабатывает ответы на вопросы
		/// </summary>
		/// <param name="ca"></param>
		/// <param name="data"></param>
		/// <exception cref="Exception"></exception>
		public void ProcessQuestions(CallAnalysis.CallAnalysisItem ca, GetTaskResponse data)
		{
			// Every key is read with the dictionary indexer, so a report missing any label throws
			// KeyNotFoundException, and fields assigned before it stay set on the item.
			ca.Summary = data.TaskData.CallReport["Итог разговора"];
			ca.Question2 = data.TaskData.CallReport["Подробное резюме разговора"];
			ca.Question3 = data.TaskData.CallReport["Следующий шаг"];
			// Percentage answers drop the % sign before GetInt, so "75%" becomes "75".
			ca.SellProbability = data.TaskData.CallReport["Вероятность продажи"].Replace("%", "").GetInt();
			ca.SellProbabilityDesc = data.TaskData.CallReport["Объяснение оценки"];
			ca.Question5 = data.TaskData.CallReport["Как продать?"];
			ca.Question6 = data.TaskData.CallReport["ЛПР?"];
			ca.Question7 = data.TaskData.CallReport["Факты"];
			ca.Question8 = data.TaskData.CallReport["Потребности"];
			ca.Question9 = data.TaskData.CallReport["Боли"];
			ca.Question10 = data.TaskData.CallReport["Возражения"];
			ca.Question11 = data.TaskData.CallReport["Предложение соответствует потребностям"];
			ca.Question12 = data.TaskData.CallReport["Потребности закрыли"];
			ca.Question13 = data.TaskData.CallReport["Потребности НЕ закрыли"];
			ca.QuestionNumeric2 = data.TaskData.CallReport["Установление контакта"].Replace("%", "").GetInt();
			ca.Question14 = data.TaskData.CallReport["Объяснение (Установление контакта)"];
			ca.QuestionNumeric3 = data.TaskData.CallReport["Выявление потребностей"].Replace("%", "").GetInt();
			ca.Question15 = data.TaskData.CallReport["Объяснение (Выявление потребностей)"];
			ca.QuestionNumeric4 = data.TaskData.CallReport["Усиление боли"].Replace("%", "").GetInt();
			ca.Question16 = data.TaskData.CallReport["Объяснение (Усиление болей)"];
			ca.Question17 = data.TaskData.CallReport["Как улучшить"];
			ca.QuestionNumeric5 = data.TaskData.CallReport["Презентация %"].Replace("%", "").GetInt();
			ca.Question21 = data.TaskData.CallReport["Объяснение оценки (Презентация)"];
			ca.QuestionNumeric6 = data.TaskData.CallReport["Отработка возражений"].Replace("%", "").GetInt();
			ca.Question18 = data.TaskData.CallReport["Объяснение (Отработка возраежений)"];

			// Any answer other than exactly "Клиент" gives 1, including an empty one.
			ca.WhoIsLeader = (data.TaskData.CallReport["Кто лидер?"] == "Клиент" ? 0 : 1);
			ca.WhoIsLeaderDesc = data.TaskData.CallReport["Лидер, почему"];
			// Only the exact answer "Нет" gives 0; any other text counts as a conflict and gives
			// 1.
			ca.HasConflict = (data.TaskData.CallReport["Наличие конфликта"] == "Нет" ? 0 : 1);
			ca.ConflictProbability = data.TaskData.CallReport["Вероятность конфликта"].Replace("%", "").GetInt();
			ca.ConflictProbabilityDesc = data.TaskData.CallReport["Объяснение вероятности конфликта"];
		}

		/// <summary>
		/// Matching is exact and case-sensitive; unknown or null text returns null.
		/// </summary>
		public ReportStatuses? GetStatus(string status)
		{
			ReportStatuses? returnStatus = null;

			switch (status)
			{
				case "in_progress":
					returnStatus = ReportStatuses.InProgress;
					break;

				case "done":
					returnStatus = ReportStatuses.Done;
					break;
			}

			return returnStatus;
		}
		#endregion

		#endregion
	}
}
