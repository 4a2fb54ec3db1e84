/*
 * Saves the outcome an operator records for a phone call. The form overload of Execute turns
 * validated fields into plain values, and the main overload loads the call, sets branch, comment
 * and subject, and stops there for a general call. For any other subject it fixes up the client or
 * contact, may merge a linked client, links or creates a request or contract, saves the call and
 * schedules a reminder, all inside one transaction callback. Failures in non-fatal steps become
 * warnings returned through the out parameter. GetFormFields declares the form fields and
 * ComplexValidation adds cross-field rules.
 */
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using LANBEREX.Fields;
using HtmlAgilityPack;
using MangoCalls;
using MangoCalls.Common;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Web;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Events;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Helpers;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Modules.Configs.Telephony;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Telephony;
using DRADELIN.Base.Notifications;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Services;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.Telephony.Extensions;
using DRADELIN.Base.Validation;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Requests;
using DRADELIN.Images;
using DRADELIN.Phone;
using DRADELIN.RabbitMq;
using DRADELIN.Spec;
using DRADELIN.Users;
using DRADELIN.Users.InterOp;
using DRADELIN.Validator.Validation;
using ClientInfo = DRADELIN.Base.Clients.ClientInfo;

namespace DRADELIN.Base.Telephony.Processor
{
	/// <summary>
	/// Processor for the call-saving form; the static Execute overloads do the work, and the
	/// overrides below supply field declarations and cross-field validation.
	/// </summary>
	public class SaveCall : ValidationProcessor
	{
		/// <summary>
		/// Main save path; ids of zero or less mean "not given", and reminders are skipped unless
		/// remindersDateTime is later than DateTime2.MinSystemDate.
		/// </summary>
		public static PhoneCall Execute(
			long callId,
			long filialId,
			string comment,
			CallSubject? callSubject,
			bool flagsChanged,
			List<FlagInfo> flagInfos,
			bool notClient,
			long clientId,
			string clientName,
			long contactId,
			string contactName,
			Phones phones,
			List<ContactPerson> persons,
			long linkedId,
			string linkedName,
			bool isProcessRequest,
			long CurrentRequestId,
			long CurrentContractId,
			bool isManualClosing,
			DateTime remindersDateTime,
			List<long> userIds,
			List<string> roleCodes,
			Tortalor.Aquilon2.Core.User user,
			DRADELIN.Base.Users.Dto.UserProfileDto profile,
			out List<string> warnings,
			IDbTransaction transaction = null)
		{
			// Declared outside the callback so the event step after the transaction can see a
			// request created in the loan branch.
			Request request = null;

			// Out parameters cannot be used inside a lambda, so warnings gather here and are
			// assigned to the out parameter at the end.
			var innerWarnings = new List<string>();

			PhoneCall item = null;
			// The caller's transaction, possibly null, is handed to TransactionHelper, and every
			// read and write below uses the t it passes to the callback.
			TransactionHelper.InTransaction(t =>
			{
				var factory = new PhoneCallsItemsFactory();
				item = factory.GetById(callId, t) ?? throw new Exception("ошибка выборки звонка");
					
				item.FilialCode = filialId;
				item.FilialName = FilialsFactory.GetFilialTitleFromBuffer(filialId);
				item.Comment = comment;
				// The form value is stored as is, and a missing subject is stored as 3.
				item.CallSubject = (CallSubject)((int?)callSubject ?? 3);
				// The display text comes from the same form value that is stored in CallSubject.
				item.CallSubjectStr = callSubject == null ? "Общий звонок" : callSubject.Value.ToBaseViewRepresentation();
				// Set before the Common check so the completing user is saved on the short path as
				// well.
				item.CallCompletionUser = user;

				// This compares the form value. When it matches Common, only the branch,
				// comment and subject are saved, and flags, client, links and reminders are left
				// untouched.
				if (callSubject == CallSubject.Common)
				{
					factory.Modify(item, false, t);
					return;
				}

				// Flags are replaced only when the form reports a change; otherwise the stored
				// flags are kept.
				if (flagsChanged)
				{
					item.Flags = flagInfos;
				}

				// The form overload sends -1 for an empty id, so this gives null, and FixClient
				// below then creates a new client.
				var client = clientId > 0 ? new ClientItemsFactory().GetById(clientId, t) : null;
				// A contact is loaded only in not-client mode; otherwise it stays null and the
				// call ends up with no contact.
				var contact = notClient && contactId > 0 ? new ClientItemsFactory().GetById(contactId, t) : null;

				// Only one record is fixed up: the contact when notClient is set, otherwise the
				// client. The same phones and persons go to whichever one it is.
				if (notClient)
				{
					contact = FixClient(contact, contactName, phones, persons, t);
				}
				else
				{
					client = FixClient(client, clientName, phones, persons, t);
				}

				var linkedClient = linkedId > 0 ? new ClientItemsFactory().GetById(linkedId, t) : null;
				// Merging runs only when a linked id resolves and its display name is empty, and
				// only when the linked record is neither the call's client nor its contact.
				if (linkedClient != null && string.IsNullOrEmpty(linkedName))
				{
					if (linkedClient.ID != client?.ID)
					{
						if (linkedClient.ID != contact?.ID)
						{
							// The merge target is the contact in not-client mode and the client
							// otherwise. An exception is caught, and its message becomes a warning
							// instead of aborting the save.
							ExceptionsEater.TryCallDefault(() => ClientsHelper.UnionClients(linkedClient, notClient ? contact : client, t), out var exc);
							if (exc != null)
							{
								innerWarnings.Add(exc.Message);
							}
							// Set after any merge attempt, whether or not it succeeded, before
							// Modify runs.
							factory.UseSameTransactionForEvents = true;
						}
					}
				}

				item.Client = client;
				item.Contact = contact;

				BaseContractModuleDto dogovorInfo = null;
				RequestModuleDto requestInfo = null;
				// At most one of requestInfo and dogovorInfo is filled: the request when
				// isProcessRequest is set, the contract otherwise, and only for a positive id.
				if (isProcessRequest && CurrentRequestId > 0)
				{
					var otherReqInfo = new RequestItemsFactory().GetById(CurrentRequestId, t);
					requestInfo = otherReqInfo.ToModuleDto();

				}
				else if (!isProcessRequest && CurrentContractId > 0)
				{
					var otherDogInfo = new ContractItemsFactory().GetById(CurrentContractId, t);
					dogovorInfo = otherDogInfo.ToModuleDtoBase();
				}

				//если выбран аванс - то добавляем заявку
				// и создаем для нее событие "создана из звонка"
				if (isManualClosing && callSubject == CallSubject.Loan)
				{
					// Manual closing with the Loan subject creates a new request in the same
					// transaction instead of linking an existing one.
					request = new RequestItemsFactory().AddRequest(t);
					request.RequestCreationMethod = ObjectCreationMethods.FromCallManual;

					//находим первый тип сделки
					var dealType = Requests.Config.DealTypesBuffer.Values.First();

					request.InitBigDataItem(t);

					// The deal type is the first value in the deal-type buffer, so First throws if
					// the buffer is empty. Its steps and id seed the new request.
					request.SetSalesSteps(dealType.SalesSteps.CloneInfo());
					request.DealTypeId = dealType.ItemID;
					request.Client = client;
					request.Contact = contact;
					// Each phone list is null when its record is null, for example a missing
					// contact outside not-client mode.
					request.Phones = client?.Phones;
					request.ContactPhones = contact?.Phones;
					request.SourcePhoneClearingNumber = item.GetExternalNumber().ToClearingNumber();
					// The reminder is set to the current UTC time. The source below is the
					// line-number alias for an incoming call and a fixed outgoing-call label
					// otherwise.
					request.ReminderTime = DateTime.UtcNow;

					//определяем источник
					request.Source = item.CallDirection == CallDirections.In ? LineNumbersManager.GetAlias(item.LineNumberStr) : "исходящий звонок";

					request.FilialId = filialId;
					request.ManagerId = user.ID;
					request.LastManagerId = user.ID;

					// UpdateBigData runs before Update.
					request.UpdateBigData(t);

					// A false result throws out of the callback, so the call is not modified.
					if (!request.Update(t))
					{
						throw new SimpleErrorMessageException("update request fail");
					}

					// The call points at the new request, any contract link is cleared, and both
					// the linked and opened types become Request.
					item.Request = request;
					item.ContractDto = null;
					item.LinkedBaseObjectType = BaseObjectTypes.Request;
					item.OpenedBaseObjectType = BaseObjectTypes.Request;
				}
				else
				{
					//установка связи с заявкой\договором
					item.RequestDto = isProcessRequest ? requestInfo : null;
					// Example: isProcessRequest false and CurrentContractId 12 give ContractDto
					// from contract 12, RequestDto null, and a linked type of Contract. With
					// neither id positive the type is None.
					item.ContractDto = !isProcessRequest ? dogovorInfo : null;
					item.LinkedBaseObjectType =
						requestInfo == null && dogovorInfo == null ? BaseObjectTypes.None : isProcessRequest ? BaseObjectTypes.Request : BaseObjectTypes.Contract;

					item.OpenedBaseObjectType = item.LinkedBaseObjectType;
				}

				//передаем транзакцию в метод для того чтобы Modify выполнялся в рамках одной транзакции
				//т.к. необходимо работать ТОЛЬКО с созданной заявкой
				factory.Modify(item, false, t);

				// The form overload passes MinSystemDate when no reminder was requested, so
				// reminders are only created for a later date.
				if (remindersDateTime > DateTime2.MinSystemDate)
				{
					// The reminder target is the client when nothing is linked, otherwise the
					// linked request or contract. The client can be null here, and then no
					// reminder is made.
					IBaseObject baseObject = null;
					if (requestInfo == null && dogovorInfo == null)
					{
						baseObject = client;
					}
					else if (isProcessRequest && requestInfo != null)
					{
						baseObject = requestInfo;
					}
					else if (!isProcessRequest && dogovorInfo != null)
					{
						baseObject = dogovorInfo;
					}

					if (baseObject != null )
					{
						// Only targets that expose a branch get a notification. The branch list
						// holds just that target's branch.
						if (baseObject is IFilialHolder fh)
						{
							// Sends the given users and role codes a FeedBack notification, with
							// the reminder time converted to UTC and the call comment as its text.
							profile.NotificationManager.UpdateEventNotification(null, baseObject, client, comment, userIds, new List<long>() { fh.BaseObjectFilialId }, roleCodes, remindersDateTime.ToUniversalTime(), NotificationEventTypes.FeedBack, t);
						}
					}
				}
			}, transaction);

			//автоматическое создание события 
			if (request?.GetSalesSteps(transaction)?.Steps?.FirstOrDefault() != null)
			{
				//вставляем событие "автоматически создана из звонка"
				if (EventsFactory.AddEvent(0,
						BaseObjectTypes.Request,
						request.ItemID,
						EventSlaveObjectType.Comment,
						"",
						null,
						null,
						"",
						"Заявка автоматически создана из звонка",
						DateTime.Now,
						out var error) == null)
				{
					// The "created automatically from call" event runs after the transaction
					// callback and only for a request whose sales steps have a first step. A
					// failed add leaves the saved data as is and only adds a warning, using a
					// default message when no error is returned.
					innerWarnings.Add(error?.Message ?? "ошибка добавления события в ленту");
				}
			}

			// The collected warnings, including merge failures, reach the caller here.
			warnings = innerWarnings;
			return item;
		}


		/// <summary>
		/// Form overload: reads the validated fields by their codes, which must all be present in
		/// the dictionary, and forwards plain values to the main Execute.
		/// </summary>
		public static PhoneCall Execute(long callId,
			Dictionary<string, FieldValidResult> fields,
			Tortalor.Aquilon2.Core.User user,
			DRADELIN.Base.Users.Dto.UserProfileDto profile,
			out List<string> warnings,
			IDbTransaction transaction = null)
		{
			// Missing or null flag JSON yields an empty list. Flags are still applied only if
			// FlagsChanged is set.
			var flagInfos = fields["ctrlEventManager_Flags"].DeserializeValue<List<FlagDto>>()?.Select(dto => FlagInfo.FromDto(dto))?.ToList() ?? new List<FlagInfo>();
			
			//телефоны
			List<PhoneDto> phonesList = fields["ctrlPhones_ResultPhones"].DeserializeValue<List<PhoneDto>>();
			//контакты
			List<ContactPersonDto> personsList = fields["ctrlPhones_ContactPersons"].DeserializeValue<List<ContactPersonDto>>() ?? new List<ContactPersonDto>();

			//собственно сам список
			var persons = personsList?.Select(x => ContactPerson.FromDto(x))?.ToList() ?? new List<ContactPerson>();

			// The reminder date is computed here and passed on; it stays MinSystemDate when no
			// reminder is requested.
			var dt = DateTime2.MinSystemDate;
			//если пользователь отметил что нужно напомнить связаться с клиентом
			if (fields["ctrlRemindersPanel_Checked"].BoolValue.Value)
			{
				//находим необходимые перемнные для расчета даты
				if (fields["ctrlRemindersPanel_IsExactTime"].BoolValue.Value)
				{
					// Exact mode uses the picked date and time unchanged.
					dt = fields["ctrlRemindersPanel_dtExact"].DateTimeValue.Value;
				}
				else
				{
					// Relative mode takes a TimeSpan from the drop-down value and uses only its
					// Hours and Minutes parts.
					TimeSpan ddlVal = Reminder.GetReminderTime(fields["ctrlRemindersPanel_ddlTimeRemind"].StringValue);
					// With zero hours and zero minutes, for example a span of exactly one day, dt
					// stays at MinSystemDate and no reminder is made.
					if (ddlVal.Hours > 0 || ddlVal.Minutes > 0)
					{
						// Example: a span of 1 hour 30 minutes on a picked day gives 01:30 on that
						// day, because the time is added to midnight of the date.
						dt = fields["ctrlRemindersPanel_dateRemind"].DateTimeValue.Value.Date;
						dt = dt.AddHours(ddlVal.Hours);
						dt = dt.AddMinutes(ddlVal.Minutes);
					}
				}
			}

			// An invalid id field becomes -1, and an invalid CallSubject becomes null. The main
			// overload treats both as "not given".
			return SaveCall.Execute(
							callId,
							fields["FilialCode"].LongValue.Value,
							fields["txtComment"].StringValue,
							!fields["CallSubject"].IsValid ? (CallSubject?)null : DtoUtils.ParseEnum<CallSubject>(fields["CallSubject"].IntValue.Value),
							fields["FlagsChanged"].BoolValue.Value,
							flagInfos,
							fields["chbNotClient"].BoolValue.Value,
							fields["infoClient_ClientID"].IsValid ? fields["infoClient_ClientID"].LongValue.Value : -1,
							fields["infoClient_ClientName"].StringValue,
							fields["InfoContact_ClientID"].IsValid ? fields["InfoContact_ClientID"].LongValue.Value : -1,
							fields["InfoContact_ClientName"].StringValue,
							Phones.FromDto(phonesList),
							persons,
							fields["linkedClient_ID"].IsValid ? fields["linkedClient_ID"].LongValue.Value : -1,
							fields["linkedClient_DisplayName"].StringValue,
							fields["IsProcessRequest"].BoolValue.Value,
							fields["CurrentRequestId"].IsValid ? fields["CurrentRequestId"].LongValue.Value : -1,
							fields["CurrentContractId"].IsValid ? fields["CurrentContractId"].LongValue.Value : -1,
							fields["isManualClosing"].BoolValue.Value,
							dt,
							fields["ctrlRemindersPanel_UsersIds"].LstLongValue,
							fields["ctrlRemindersPanel_RolesIds"].LstStringValue,
							user, profile, 
							out warnings, transaction);
		}

		/// <summary>
		/// обработка клиента
		/// </summary>
		private static ClientInfo FixClient(ClientInfo client, string name, Phones phones, List<ContactPerson> persons, IDbTransaction transaction)
		{
			// Both the create and the update below must run in the caller's transaction, so a null
			// transaction is rejected at once.
			if (transaction == null)
			{
				throw new ArgumentNullException(nameof(transaction));
			}

			// For an existing client the phones are replaced; a new or existing client gets the
			// merged contact persons.
			if (client == null)
			{
				// A new client is created from the form name and phones. A null result throws the
				// same error as a failed update.
				client = ClientItemsFactory.CreateClientInfo(name, phones, transaction: transaction) ?? throw new SimpleErrorMessageException("Не удалось сохранить клиента");
			}
			else
			{
				// An existing client's phones are overwritten with the form list.
				client.Phones = phones;
			}
			client.MergeContactPersons(persons);

			// A failed update throws, which aborts the surrounding callback and the save.
			if (!client.Update(transaction))
			{
				throw new SimpleErrorMessageException("Не удалось сохранить клиента");
			}

			return client;
		}

		#region FormValidation
		/// <summary>
		/// Declares every form field with its type, optionality and validator. The field codes are
		/// the keys that both Execute and ComplexValidation index directly, so renaming one means
		/// changing those lookups too.
		/// </summary>
		public override List<FieldValidResult> GetFormFields(string functionName)
		{
			var fields = new List<FieldValidResult>
			{
				//филиал
				new FieldValidResult
				{
					FieldCode = "FilialCode",
					FieldTitle = "Филиал",
					FieldType = FieldType.Number,
					ValidationValueType = ValidationValueType.Null,
					Validator = x => CommonValidator.ValidateFilial(x)
				},

				//комментарий
				new FieldValidResult
				{
					FieldCode = "txtComment",
					FieldTitle = "Комментарий",
					FieldType = FieldType.String,
					IsRequired = false
				},

				//предмет
				new FieldValidResult
				{
					FieldCode = "CallSubject",
					FieldTitle = "Предмет разговора",
					FieldType = FieldType.Number,
					ValidationValueType = ValidationValueType.Null,
					Validator = DtoUtils.ValidateEnum<CallSubject>,
					IsRequired = false
				},

				//флаги
				new FieldValidResult
				{
					FieldCode = "FlagsChanged",
					FieldTitle = "Были изменения в флагах",
					FieldType = FieldType.Check
				},
				new FieldValidResult
				{
					FieldCode = "ctrlEventManager_Flags",
					FieldTitle = "Флаги",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.Null,
					Validator = x => DtoUtils.ValidateDeserializeObject<List<FlagDto>>(x),
					IsRequired = false
				},

				//дублирование для всех связанных звонков
				new FieldValidResult
				{
					FieldCode = "chbProcessAllLinkedCalls",
					FieldTitle = "Продублировать для всех предыдущих незавершенных звонков",
					FieldType = FieldType.Check
				},
				
				//информация о клиенте
				new FieldValidResult
				{
					FieldCode = "infoClient_ClientID",
					FieldTitle = "Код клиента",
					FieldType = FieldType.Number,
					IsRequired = false
				},
				
				new FieldValidResult
				{
					FieldCode = "infoClient_ClientName",
					FieldTitle = "Имя клиента",
					FieldType = FieldType.String,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "infoClient_ClientType",
					FieldTitle = "Тип клиента",
					FieldType = FieldType.Number,
					IsRequired = false
				},

				//информация о контакте
				new FieldValidResult
				{
					FieldCode = "chbNotClient",
					FieldTitle = "Контакт не является клиентом",
					FieldType = FieldType.Check
				},
				new FieldValidResult
				{
					FieldCode = "InfoContact_ClientID",
					FieldTitle = "Код контакта",
					FieldType = FieldType.Number,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "InfoContact_ClientName",
					FieldTitle = "Имя контакта",
					FieldType = FieldType.String,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "InfoContact_ClientType",
					FieldTitle = "Тип клиента указанного в контакте",
					FieldType = FieldType.Number,
					IsRequired = false
				},

				//информация о связанном клиенте
				new FieldValidResult
				{
					FieldCode = "linkedClient_ID",
					FieldTitle = "Код связанного клиента",
					FieldType = FieldType.Number,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "linkedClient_DisplayName",
					FieldTitle = "Имя связанного клиента",
					FieldType = FieldType.String,
					IsRequired = false
				},

				//дополнительная информация
				new FieldValidResult
				{
					FieldCode = "isManualClosing",
					FieldTitle = "Ручное завершение",
					FieldType = FieldType.Check
				},
				new FieldValidResult
				{
					FieldCode = "IsProcessRequest",
					FieldTitle = "Обработка заявки или договора",
					FieldType = FieldType.Check
				},
				new FieldValidResult
				{
					FieldCode = "CurrentRequestId",
					FieldTitle = "Код текущей заявки",
					FieldType = FieldType.Number,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "CurrentContractId",
					FieldTitle = "Код текущего договора",
					FieldType = FieldType.Number,
					IsRequired = false
				},

				//контроллер телефонов
				new FieldValidResult
				{
					FieldCode = "ctrlPhones_ResultPhones",
					FieldTitle = "Телефоны",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.Null,
					Validator = x => DtoUtils.ValidateDeserializeObject<List<PhoneDto>>(x),
					IsRequired = false					
				},
				new FieldValidResult
				{
					FieldCode = "ctrlPhones_ContactPersons",
					FieldTitle = "Контакты",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.Null,
					Validator = x => DtoUtils.ValidateDeserializeObject<List<ContactPersonDto>>(x),
					IsRequired = false
				},

				//контроллер напоминаний
				new FieldValidResult
				{
					FieldCode = "ctrlRemindersPanel_Checked",
					FieldTitle = "Связаться с клиентом",
					FieldType = FieldType.Check
				},
				new FieldValidResult
				{
					FieldCode = "ctrlRemindersPanel_IsExactTime",
					FieldTitle = "Флаг точного время связи",
					FieldType = FieldType.Check
				},
				new FieldValidResult
				{
					FieldCode = "ctrlRemindersPanel_dtExact",
					FieldTitle = "Точное время связи с клиентом",
					FieldType = FieldType.Date,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlRemindersPanel_dateRemind",
					FieldTitle = "Дата связи с клиентом",
					FieldType = FieldType.Date,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlRemindersPanel_ddlTimeRemind",
					FieldTitle = "Через сколько связаться",
					FieldType = FieldType.String,
					ValidationValueType = ValidationValueType.Null,
					Validator = CommonValidator.ValidateDdlTimeRemindAtCtrlRemindersPanel,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlRemindersPanel_UsersIds",
					FieldTitle = "Получатели уведомления",
					FieldType = FieldType.Number,
					IsArray = true,
					ValidationValueType = ValidationValueType.LongValue,
					IsRequired = false
				},
				new FieldValidResult
				{
					FieldCode = "ctrlRemindersPanel_RolesIds",
					FieldTitle = "Роли получателей уведомления",
					FieldType = FieldType.String,
					IsArray = true,
					ValidationValueType = ValidationValueType.StringValue,
					IsRequired = false
				}
			};

			// The list is rebuilt on each call. FilialCode, CallSubject, the JSON fields and the
			// relative reminder time carry per-field validators.
			return fields;
		}

		/// <summary>
		/// Cross-field rules applied to already parsed fields. Each rule marks a field InvalidValue
		/// with a message instead of throwing.
		/// </summary>
		public override void ComplexValidation(string functionName, Dictionary<string, FieldValidResult> fields)
		{
			var chbNotClient = fields["chbNotClient"];
			var clientId = fields["infoClient_ClientID"];
			var clientName = fields["infoClient_ClientName"];
			var clientType = fields["infoClient_ClientType"];
			var contactId = fields["InfoContact_ClientID"];
			var contactName = fields["InfoContact_ClientName"];
			var contactType = fields["InfoContact_ClientType"];

			// This branch runs when the not-a-client field is valid and checked.
			if (chbNotClient.IsValid && chbNotClient.BoolValue.Value)
			{
				//если включен "Контакт не является клиентом"
				//то контактное лицо или имя контакта должно быть заполнено
				if (!TelephonyConfig.Instance.NotRequiredClientName)
				{
					if (
					  (contactId.IsValid && contactId.LongValue < 0) ||
					  (contactType.IsValid && contactType.LongValue == -1))
					{
						if (contactName.IsValid && string.IsNullOrEmpty(contactName.StringValue))
						{
							contactId.IsRequired = true;
							contactId.State = FieldValidStates.InvalidValue;
							contactId.ErrorDesription = "необходимо указать контактное лицо или имя контакта";
						}
					}
				}

				// Even in not-client mode, a negative client id marks the client field as required
				// and invalid.
				if (clientId.IsValid && clientId.LongValue < 0)
				{
					clientId.IsRequired = true;
					clientId.State = FieldValidStates.InvalidValue;
					clientId.ErrorDesription = "необходимо указать клиента";
				}
			}
			else
			{
				//тоже, только для клиента
				//если клиент не заполнен - заполняем имя контакта
				//никаких условий больше нет
				//иначе валидация не возможна, т.к. поле с клиентом пустое
				if (!TelephonyConfig.Instance.NotRequiredClientName)
				{
					// Client mode follows the same rule as the contact branch: a missing client
					// needs a non-empty client name.
					if (
					  (clientId.IsValid && clientId.LongValue < 0) ||
					  (clientType.IsValid && clientType.LongValue == -1))
					{
						if (clientName.IsValid && string.IsNullOrEmpty(clientName.StringValue))
						{
							clientId.IsRequired = true;
							clientId.State = FieldValidStates.InvalidValue;
							clientId.ErrorDesription = "необходимо указать клиента или имя контакта";
						}
					}
				}
			}

			//если сохраняем клиента - проверка на указания телефона
			//имя проверить вызывающий код не сможет (имя затирается, если юр.лицо)
			if (clientId.IsValid && clientId.LongValue > 0)
			{
				// An existing client, one with a positive id, must have at least one non-empty
				// phone in a valid format.
				var phones = fields["ctrlPhones_ResultPhones"];
				var persons = fields["ctrlPhones_ContactPersons"];

				phones.IsRequired = true;
				persons.IsRequired = true;

				if (phones.IsValid)
				{
					var p = Phones.FromDto(phones.DeserializeValue<List<PhoneDto>>());
					// Example: a list with a single empty entry fails here with the fill-in
					// message, while a non-empty number that fails the format check gets the
					// format message below. Both use ClientHasNotPhone.
					if (p.IsEmpty || p.List.All(pi => pi.IsEmpty))
					{
						phones.State = FieldValidStates.InvalidValue;
						phones.ErrorCode = ValidErrorCodes.ClientHasNotPhone;
						phones.ErrorDesription = "для сохранения информации о клиенте необходимо заполнить телефон";
					}
					else if (!p.IsValid)
					{
						phones.State = FieldValidStates.InvalidValue;
						phones.ErrorCode = ValidErrorCodes.ClientHasNotPhone;
						phones.ErrorDesription = "указанный номер телефона имеет неверный формат, проверьте введенные данные и повторите попытку сохранения";
					}
				}
			}

			// Reminder panel fields are checked by the shared routine.
			CommonComplexValidation.CtrlRemindersPanel(fields);

			//флаги
			if(fields["FlagsChanged"].IsValid)
			{
				if(fields["FlagsChanged"].BoolValue.Value)
				{
					// When the form reports changed flags, the flags JSON becomes required.
					fields["ctrlEventManager_Flags"].IsRequired = true;
				}
			}
		}
		#endregion
	}
}
