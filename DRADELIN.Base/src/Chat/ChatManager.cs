using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.UI;
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Events;
using DRADELIN.Base.Integration.Teletype;
using DRADELIN.Base.Integration.Teletype.Models;
using DRADELIN.Base.Integration.Umnico;
using DRADELIN.Base.Integration.Umnico.Classes;
using DRADELIN.Base.Integration.Wazzup24;
using DRADELIN.Base.Integration.Wazzup24.Classes;
using DRADELIN.Base.Integration.Wazzup24.Classes.v3;
using DRADELIN.Base.Invoices;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Modules.Configs.Requests;
using DRADELIN.Base.Requests;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Utils;
using DRADELIN.Base.WPF.Utils.Annotations;
using DRADELIN.Phone;
using DRADELIN.Validator;
using Settings = DRADELIN.Base.Integration.Teletype.Settings;

namespace DRADELIN.Base.Chat
{
	public class ChatManager
	{
		protected Thread _worker = null;

		protected object _hookLocker = new object();

		public long CurrentUserId { get; set; }

		public string CurrentUserName { get; set; }

		public List<long> AviableFilials { get; set; }

		private string _clientUsername = "";

		private object _locker = new object();

		public ChatManager(long userId, string userName, List<long> aviableFilials)
		{
			this.CurrentUserId = userId;
			this.CurrentUserName = userName;
			this.AviableFilials = aviableFilials;
		}

		public List<ChatDialogInfo> GetNonFinishedDialogsForUser(IDbTransaction transaction)
		{
			return new ChatDialogsFactory().GetDialogsForUser(this.CurrentUserId, false, transaction);
		}

		public List<ChatDialogInfo> GetNonFinishedDialogsForOtherUsers(IDbTransaction transaction)
		{
			return new ChatDialogsFactory().GetNonFinishedDialogsForOtherUsers(this.CurrentUserId, transaction);
		}

		public List<ChatDialogInfo> GetNonFinishedDialogs(IDbTransaction transaction)
		{
			return new ChatDialogsFactory().GetNonFinishedDialogs(transaction);
		}

		/// <summary>
		/// Creates a sales request linked to the dialog in one transaction. It uses the first
		/// configured deal type and no manager (-1). Failures are written to the error log and not
		/// rethrown, so callers carry on with message processing.
		/// </summary>
		public void CreateRequestFromDialogSafe(ChatDialogInfo dialog, PhoneInfo phoneInfo, string source, ClientInfo client, string roistatId = "")
		{
			try
			{
				TransactionHelper.InTransaction(delegate(IDbTransaction t)
				{
					Request request = new RequestItemsFactory().AddRequest(t);
					request.RequestCreationMethod = DRADELIN.Base.Common.BaseObjects.ObjectCreationMethods.FromDialogs;
					// First() throws when no deal types are configured. That is caught below and
					// logged.
					DealType dealType = Requests.Config.DealTypesBuffer.Values.First();
					request.InitBigDataItem(t);
					request.SetSalesSteps(dealType.SalesSteps.CloneInfo());
					request.DealTypeId = dealType.ItemID;
					request.Client = client;
					request.Phones = client?.Phones;
					request.SourcePhoneClearingNumber = phoneInfo?.ClearingPhone ?? "";
					request.ReminderTime = DateTime.UtcNow;
					request.Source = source;
					request.FilialId = dialog.FilialId;
					// A dialog without a filial (0 or less) takes the first configured filial. If
					// none is configured, it gets -1.
					if (request.FilialId <= 0L)
					{
						request.FilialId = Filials.Config.FilialsBuffer.Values.FirstOrDefault()?.ID ?? (-1L);
					}
					request.ManagerId = -1L;
					request.LastManagerId = -1L;
					if (Integration.Config.Modules_Roistat_Enabled == "1" && !string.IsNullOrEmpty(roistatId))
					{
						request.SessionId = roistatId;
					}
					request.UpdateBigData(t);
					if (!request.Update(t))
					{
						throw new SimpleErrorMessageException("update request fail");
					}
					// The dialog is updated in the same transaction, so a failed dialog save rolls
					// back the new request too.
					dialog.RequestId = request.ItemID;
					if (!dialog.Update(t))
					{
						throw new SimpleErrorMessageException("не удалось сохранить диалог после создания заявки");
					}
				});
			}
			catch (Exception ex)
			{
				UserLogManager.Instance.AddErrorLog("ошибка автоматического добавления заявки из диалога", ex, "код диалога: " + dialog.Id, "");
			}
		}

		/// <summary>
		/// Only the assigned employee can finish a dialog. A dialog with messages is closed and its
		/// messages are marked read. A dialog with no messages at all is deleted instead.
		/// ChangedReason tells the caller which of these happened.
		/// </summary>
		public ChatDialogInfo FinishDialog(long dialogId, IDbTransaction transaction)
		{
			return TransactionHelper.InTransaction(delegate(IDbTransaction t)
			{
				ChatDialogInfo chatDialogInfo = new ChatDialogsFactory().GetById(dialogId, t);
				// Another user's dialog is left untouched and reported as
				// NonFinishedByCurrentUser.
				if (chatDialogInfo.EmployeeId == this.CurrentUserId)
				{
					// DateTime2.MinSystemDate as the lower bound counts every message in the
					// dialog.
					if (new ChatMessagesFactory().GetCountMessagesForDialog(dialogId, DateTime2.MinSystemDate, t) > 0)
					{
						// Unread messages are attributed to the finishing user before being marked
						// read. The order matters, because after marking they no longer count as
						// unread.
						new ChatMessagesFactory().SetUserToUnreadMessages(dialogId, this.CurrentUserId, this.CurrentUserName, t);
						new ChatMessagesFactory().MarkAllMessagesAsRead(dialogId, t);
						chatDialogInfo.EndTime = DateTime.Now;
						chatDialogInfo.IsFinihed = true;
						if (!chatDialogInfo.Update(t))
						{
							throw new Exception("Ошибка сохранения объекта диалога");
						}
						// ChangedReason is set only after a successful save. It describes the
						// outcome to the caller and is not what gets persisted here.
						chatDialogInfo.ChangedReason = ChangedDialogReasonTypes.Finished;
					}
					else
					{
						if (!chatDialogInfo.DeleteTask(t as SqlTransaction))
						{
							throw new Exception("Ошибка удаления пустого диалога");
						}
						chatDialogInfo.ChangedReason = ChangedDialogReasonTypes.RemoveAsEmpty;
					}
				}
				else
				{
					chatDialogInfo.ChangedReason = ChangedDialogReasonTypes.NonFinishedByCurrentUser;
				}
				return chatDialogInfo;
			}, transaction);
		}

		/// <summary>
		/// Looks the channel up in the first enabled provider, in the order Wazzup24, Teletype,
		/// Umnico. Umnico matches on id, the others on channelId. The result is empty when nothing
		/// matches or no provider is enabled.
		/// </summary>
		public string GetChannelName(string channelId)
		{
			ChannelInfo channelInfo = null;
			if (Integration.Config.Wazzap24_Enabled == "1")
			{
				channelInfo = DRADELIN.Base.Integration.Wazzup24.Manager.Chanells.FirstOrDefault((ChannelInfo x) => x.channelId == channelId);
			}
			else if (Integration.Config.Teletype_Enabled == "1")
			{
				channelInfo = DRADELIN.Base.Integration.Teletype.Manager.Chanells.FirstOrDefault((ChannelInfo x) => x.channelId == channelId);
			}
			else if (Integration.Config.Umnico_Enabled == "1")
			{
				channelInfo = DRADELIN.Base.Integration.Umnico.Manager.Chanells.FirstOrDefault((ChannelInfo x) => x.id == channelId);
			}
			if (channelInfo != null)
			{
				return channelInfo.ChannelName;
			}
			return string.Empty;
		}

		/// <summary>
		/// Assigns the dialog to the current user only when it is unassigned (EmployeeId -1) or
		/// finished. A finished dialog is reopened. An active dialog of the current user or another
		/// user is left as is.
		/// </summary>
		public ChatDialogInfo StartDialog(long dialogId, IDbTransaction transaction)
		{
			return TransactionHelper.InTransaction(delegate(IDbTransaction t)
			{
				ChatDialogInfo chatDialogInfo = new ChatDialogsFactory().GetById(dialogId, t);
				if (chatDialogInfo.EmployeeId == -1 || chatDialogInfo.IsFinihed)
				{
					string channelName = this.GetChannelName(chatDialogInfo.ChannelId);
					if (!string.IsNullOrEmpty(channelName))
					{
						chatDialogInfo.Channel = channelName;
					}
					chatDialogInfo.EmployeeId = this.CurrentUserId;
					chatDialogInfo.EmployeeTitle = this.CurrentUserName;
					// EndTime doubles as the time of the last dialog event, so starting counts as
					// activity.
					chatDialogInfo.EndTime = DateTime.Now;
					// The dialog moves to the filial currently selected in the client session.
					chatDialogInfo.FilialId = ClientSession.Instance.CurrentFilial;
					chatDialogInfo.IsFinihed = false;
					if (!chatDialogInfo.Update(t))
					{
						throw new Exception("Ошибка сохранения объекта диалога");
					}
					new ChatMessagesFactory().SetUserToUnreadMessages(dialogId, this.CurrentUserId, this.CurrentUserName, t);
					chatDialogInfo.ChangedReason = ChangedDialogReasonTypes.Started;
				}
				else if (chatDialogInfo.EmployeeId == this.CurrentUserId)
				{
					chatDialogInfo.ChangedReason = ChangedDialogReasonTypes.NonStartedCurrentUser;
				}
				else
				{
					chatDialogInfo.ChangedReason = ChangedDialogReasonTypes.NonStartedOtherUser;
				}
				return chatDialogInfo;
			}, transaction);
		}

		/// <summary>
		/// Unlike StartDialog, this takes any unfinished dialog, including one held by another
		/// employee. Finished dialogs are refused.
		/// </summary>
		public ChatDialogInfo TakeDialog(long dialogId, IDbTransaction transaction)
		{
			return TransactionHelper.InTransaction(delegate(IDbTransaction t)
			{
				ChatDialogInfo chatDialogInfo = new ChatDialogsFactory().GetById(dialogId, t);
				if (!chatDialogInfo.IsFinihed)
				{
					string channelName = this.GetChannelName(chatDialogInfo.ChannelId);
					if (!string.IsNullOrEmpty(channelName))
					{
						chatDialogInfo.Channel = channelName;
					}
					chatDialogInfo.EmployeeId = this.CurrentUserId;
					chatDialogInfo.EmployeeTitle = this.CurrentUserName;
					chatDialogInfo.EndTime = DateTime.Now;
					chatDialogInfo.FilialId = ClientSession.Instance.CurrentFilial;
					if (!chatDialogInfo.Update(t))
					{
						throw new Exception("Ошибка сохранения объекта диалога");
					}
					new ChatMessagesFactory().SetUserToUnreadMessages(dialogId, this.CurrentUserId, this.CurrentUserName, t);
					chatDialogInfo.ChangedReason = ChangedDialogReasonTypes.Taken;
				}
				else
				{
					chatDialogInfo.ChangedReason = ChangedDialogReasonTypes.NonTakeButFinished;
				}
				return chatDialogInfo;
			}, transaction);
		}

		/// <summary>
		/// Sends through the first enabled provider and returns the provider's message id. A
		/// provider exception is rethrown as is. An empty id with no exception is treated as
		/// failure, and resultString becomes the exception message. With no provider enabled, this
		/// always throws with an empty message.
		/// </summary>
		public string SendMessageInternal(string receiver, long dialogId, string username, string channelId, long employeeId, string messageText, out string resultString, out string postedData)
		{
			resultString = "";
			postedData = "";
			Exception ex = null;
			string text = "";
			if (Integration.Config.Wazzap24_Enabled == "1")
			{
				text = DRADELIN.Base.Integration.Wazzup24.Manager.SendMessage(receiver, username, channelId, employeeId, messageText, out resultString, out ex, out postedData);
			}
			else if (Integration.Config.Teletype_Enabled == "1")
			{
				text = DRADELIN.Base.Integration.Teletype.Manager.SendMessage(receiver, messageText, out resultString, out ex, out postedData);
			}
			else if (Integration.Config.Umnico_Enabled == "1")
			{
				text = DRADELIN.Base.Integration.Umnico.Manager.SendMessage(receiver, username, channelId, messageText, out resultString, out ex);
			}
			if (ex != null)
			{
				throw ex;
			}
			if (string.IsNullOrEmpty(text))
			{
				throw new Exception(resultString);
			}
			return text;
		}

		/// <summary>
		/// Sends a message from the current user and records it. Teletype setup failures are
		/// returned in exception rather than thrown. Send failures from SendMessageInternal are
		/// thrown.
		/// </summary>
		public void SendMessage(ChatDialogInfo dialog, string messageText, IDbTransaction transaction, out Exception exception)
		{
			exception = null;
			string account = "";
			string messageId = "";
			if (Integration.Config.Wazzap24_Enabled == "1")
			{
				account = dialog.ClientAccount;
				// Wazzup needs a recipient account. When the dialog has none, the client's first
				// phone is used if it validates for country code "7"; otherwise the Telegram
				// account is used. The choice is saved on the dialog for later sends.
				if (string.IsNullOrEmpty(account))
				{
					TransactionHelper.InTransaction(delegate(IDbTransaction t)
					{
						ClientInfo clientInfo = new ClientItemsFactory().GetById(dialog.DialogClientId, t);
						if (clientInfo != null)
						{
							if (DRADELIN.Validator.Phone.IsValid(clientInfo.Phones.FirstPhone.ClearingPhone, "7"))
							{
								account = clientInfo.Phones.FirstPhone.ClearingPhone;
							}
							else
							{
								if (string.IsNullOrEmpty(clientInfo.TelegramAccount))
								{
									throw new Exception("у клиента не указан номер телефона или TelegramAccount");
								}
								account = clientInfo.TelegramAccount;
							}
							dialog.ClientAccount = account;
							dialog.Update(t);
						}
					});
				}
				messageId = this.SendMessageInternal(account, dialog.Id, dialog.ClientUsername, dialog.ChannelId, dialog.EmployeeId, messageText, out var _, out var _);
			}
			else if (Integration.Config.Teletype_Enabled == "1")
			{
				// A Teletype dialog without an external code is first opened with the provider.
				// The returned id is stored on the dialog before the send, because the send is
				// addressed by that id.
				if (string.IsNullOrEmpty(dialog.ExternalCode))
				{
					string text = DRADELIN.Base.Integration.Teletype.Manager.InitDialog(dialog.ChannelId, dialog.ClientAccount, out var resultString, out exception, out var postedData);
					if (exception != null)
					{
						return;
					}
					Exception e = null;
					TransactionHelper.InTransaction(delegate(IDbTransaction t)
					{
						dialog.ExternalCode = text;
						if (!dialog.Update(t))
						{
							e = new Exception("не удалось присвоить идентификатор teletype диалогу");
						}
					});
					if (e != null)
					{
						exception = e;
						return;
					}
					messageId = this.SendMessageInternal(dialog.ExternalCode, dialog.Id, dialog.ClientUsername, dialog.ChannelId, dialog.EmployeeId, messageText, out var _, out var _);
				}
				else
				{
					messageId = this.SendMessageInternal(dialog.ExternalCode, dialog.Id, dialog.ClientUsername, dialog.ChannelId, dialog.EmployeeId, messageText, out var _, out var _);
				}
			}
			// The sent message is recorded even when no provider branch ran, and in that case
			// messageId is empty.
			TransactionHelper.InTransaction(delegate(IDbTransaction t)
			{
				new ChatMessagesFactory().AddMessageForUser(this.CurrentUserId, this.CurrentUserName, dialog.Id, dialog.FilialId, dialog.ChannelId, dialog.DialogClientId, dialog.DialogClientFio, messageId, EventSlaveObjectType.Message, messageText, ReadStatusTypes.None, t);
				// The send counts as the latest event of the dialog.
				dialog.EndTime = DateTime.Now;
				if (!dialog.Update(t))
				{
					throw new Exception("не удалось обновить время последнего события диалога");
				}
			}, transaction);
		}

		protected ClientInfo GetClientByDialogExternalId(string externalId)
		{
			ClientInfo result = null;
			TransactionHelper.InTransaction(delegate(IDbTransaction t)
			{
				ChatDialogInfo dialogByExternalId = new ChatDialogsFactory().GetDialogByExternalId(externalId, t);
				if (dialogByExternalId != null)
				{
					result = new ClientItemsFactory().GetById(dialogByExternalId.DialogClientId, t);
				}
			});
			return result;
		}

		/// <summary>
		/// Finds the client for a sender. The batch cache is tried first, matching on cleared
		/// phone. Then, inside a transaction, the lookup depends on the sender: by Telegram or
		/// Avito id when the author label names that channel and there is no phone, by Teletype
		/// external code when Teletype is on, and by last primary phone otherwise. A client is
		/// created when none is found.
		/// </summary>
		protected ClientInfo GetClient(Dictionary<long, ClientInfo> clients, PhoneInfo phoneInfo, string authorName, string username)
		{
			ClientInfo clientInfo = null;
			foreach (ClientInfo value in clients.Values)
			{
				// Null Phones or List on a cached client is skipped through the null-conditional
				// chain; the comparison with null is false.
				if (value.Phones?.List?.Count((PhoneInfo x) => x.ClearingPhone == phoneInfo.ClearingPhone) > 0)
				{
					clientInfo = value;
					break;
				}
			}
			if (clientInfo == null)
			{
				Phones phones = new Phones();
				phones.Add(phoneInfo);
				TransactionHelper.InTransaction(delegate(IDbTransaction t)
				{
					string messenger = "";
					if (authorName.Contains("Avito"))
					{
						messenger = "Avito";
					}
					else if (authorName.Contains("Telegram"))
					{
						messenger = "Telegram";
					}
					// The Telegram and Avito lookups apply only when the phone is empty. A phone,
					// when present, takes precedence through the branches below.
					if (!string.IsNullOrEmpty(messenger) && string.IsNullOrEmpty(phoneInfo.ClearingPhone) && messenger == "Telegram")
					{
						Query telegramQuery = ClientItemsFactory.GetByTelegramId(username);
						clientInfo = telegramQuery.QueryItems().Values.Select((Item x) => new ClientInfo(x)).ToList().FirstOrDefault();
					}
					else if (!string.IsNullOrEmpty(messenger) && string.IsNullOrEmpty(phoneInfo.ClearingPhone) && messenger == "Avito")
					{
						Query avitoQuery = ClientItemsFactory.GetByAvitoId(username);
						clientInfo = avitoQuery.QueryItems().Values.Select((Item x) => new ClientInfo(x)).ToList().FirstOrDefault();
					}
					else if (Integration.Config.Teletype_Enabled == "1" && !string.IsNullOrEmpty(username))
					{
						clientInfo = new ClientItemsFactory().GetByExternalCode(username, t);
					}
					else
					{
						clientInfo = ClientItemsFactory.GetLastClientByClearingPrimaryPhoneNumber(phoneInfo.ClearingPhone, "", "", t);
					}
					if (clientInfo == null)
					{
						if (!string.IsNullOrEmpty(messenger) && string.IsNullOrEmpty(phoneInfo.ClearingPhone))
						{
							// The username goes into a different parameter slot of
							// CreateClientInfo depending on the channel: Telegram, Avito or the
							// Teletype external code.
							if (!(messenger == "Telegram"))
							{
								if (!(messenger == "Avito"))
								{
									return;
								}
								clientInfo = ClientItemsFactory.CreateClientInfo(authorName, phones, "", "", username, "", isActionCreation: true, t);
							}
							else
							{
								clientInfo = ClientItemsFactory.CreateClientInfo(authorName, phones, "", username, "", "", isActionCreation: true, t);
							}
						}
						else if (Integration.Config.Teletype_Enabled == "1")
						{
							clientInfo = ClientItemsFactory.CreateClientInfo(authorName, phones, "", "", "", username, isActionCreation: true, t);
						}
						else
						{
							clientInfo = ClientItemsFactory.CreateClientInfo(authorName, phones, "", "", "", "", isActionCreation: true, t);
						}
					}
				});
				if (clientInfo != null && clients.ContainsKey(clientInfo.ItemID))
				{
					clients.Add(clientInfo.ID, clientInfo);
				}
			}
			return clientInfo;
		}

		/// <summary>
		/// Handles one Umnico webhook message. Inbound messages are inserted and may raise a
		/// request. Outgoing ones update a delivery status, or are inserted when unknown. Errors in
		/// the message body are logged, not thrown. Parse failures before that are thrown.
		/// </summary>
		public void ProcessMessagesUmnico(string postContent, out List<Pair> logs)
		{
			logs = new List<Pair>();
			if (Integration.Config.Umnico_EnableDebug == "1")
			{
				logs.Add(new Pair("input data", postContent));
			}
			Exception ex = null;
			bool result = false;
			WebhookMessage webhookMessage = DRADELIN.Base.Integration.Umnico.Manager.ProcessMessages(postContent, out result, out ex);
			ChatDialogsFactory dFactory = new ChatDialogsFactory();
			ChatMessagesFactory mFactory = new ChatMessagesFactory();
			// _hookLocker serialises hook processing on this instance. Besides the inserts, it guards
			// _clientUsername, an instance field that each message overwrites and that GetClient
			// and InsertNewMessage read later.
			lock (this._hookLocker)
			{
				// When the parser reports no result, the method does nothing and returns silently.
				if (result)
				{
					if (webhookMessage == null)
					{
						if (ex != null)
						{
							throw ex;
						}
						throw new Exception("неизвестная ошибка парсинга списка сообщений");
					}
					if (Integration.Config.Umnico_EnableDebug == "1")
					{
						logs.Add(new Pair("process messages", "hookResult.message: " + Newtonsoft.Json.JsonConvert.SerializeObject(webhookMessage.message)));
					}
					Dictionary<long, ChatDialogInfo> dLogs = new Dictionary<long, ChatDialogInfo>();
					List<ChatMessageInfo> insertedMessages = new List<ChatMessageInfo>();
					List<ChatDialogInfo> dialogsToMarkRead = new List<ChatDialogInfo>();
					UserLogItemsFactory userLogItemsFactory = new UserLogItemsFactory();
					TaskFilter taskFilter = userLogItemsFactory.CreateFilter();
					// Finds the lead JSON earlier logged under the result comment
					// 'UmnicoWebHookLead'. The leadId is matched inside StackTrace, and single
					// quotes are doubled so the value stays inside the SQL string literal.
					taskFilter.AdditionalFilter = "resultcomment = 'UmnicoWebHookLead' AND StackTrace LIKE '%:" + Convert.ToString(webhookMessage.leadId)?.Replace("'", "''") + "%'";
					// When several log entries match, the last one returned is used.
					UserLog userLog = userLogItemsFactory.GetByFilter(taskFilter).LastOrDefault();
					WebhookLeadInfo webhookLeadInfo = null;
					if (userLog != null)
					{
						// The logged StackTrace must deserialise to WebhookLead; otherwise the
						// hook fails for this message.
						if (!(JsonConvert.DeserializeObject(userLog.StackTrace, typeof(WebhookLead)) is WebhookLead { lead: var lead }))
						{
							throw new Exception("Не удалось преобразовать JSON к типу WebhookLead");
						}
						webhookLeadInfo = lead;
					}
					else
					{
						Exception leadsError;
						// No logged lead was found, so it is fetched from Umnico. An empty result
						// is reported before any fetch error.
						webhookLeadInfo = DRADELIN.Base.Integration.Umnico.Manager.GetLeads(webhookMessage.leadId, out leadsError).FirstOrDefault();
						if (webhookLeadInfo == null)
						{
							throw new Exception("Не удалось получить созданное обращение Umnico из журнала действий, LeadID " + webhookMessage.leadId);
						}
						if (leadsError != null)
						{
							throw leadsError;
						}
					}
					WebhookMessageInfo message = webhookMessage.message;
					// The message time is parsed, then converted to local time, and both sides are
					// normalised with GetUTCTime before the 3-day comparison.
					DateTime dateTimeMessage = Convert.ToDateTime(message.datetime).ToLocalTime();
					// Messages more than 3 days old are ignored entirely, with no dialog, client
					// or request created.
					if (message != null && DateTools.GetUTCTime(dateTimeMessage) < DateTools.GetUTCTime(DateTime.Now.AddDays(-3.0)))
					{
						if (Integration.Config.Umnico_EnableDebug == "1")
						{
							logs.Add(new Pair("return with if", "message != null && DRADELIN.Base.Utils.DateTools.GetUTCTime(dateTimeMessage) < DRADELIN.Base.Utils.DateTools.GetUTCTime(DateTime.Now.AddDays(-3))"));
						}
						return;
					}
					Dictionary<long, ClientInfo> clients = new Dictionary<long, ClientInfo>();
					try
					{
						ChatDialogInfo currentDialog = null;
						logs.Add(new Pair("process current message", Newtonsoft.Json.JsonConvert.SerializeObject(message)));
						// Only WhatsApp (whatsapp2) and Telegram Umnico channels are processed.
						// Other channel types are only noted in the debug log.
						if (!string.IsNullOrEmpty(message.sa.id) && (message.sa.ChannelType == ChannelType.whatsapp2 || message.sa.ChannelType == ChannelType.telegram))
						{
							string phoneComment = "Сообщение";
							PhoneInfo phoneInfo = null;
							string authorName = "Не задано";
							if (message.sa.ChannelType == ChannelType.whatsapp2)
							{
								phoneComment += " WhatsApp";
								phoneInfo = new PhoneInfo
								{
									Title = "Основной",
									OriginalPhone = webhookLeadInfo.customer.login,
									International = (PhoneNumberUtils.ParseNumber(webhookLeadInfo.customer.login)?.Item2 ?? false),
									Comment = phoneComment
								};
								// The label uses the last 4 characters of the login, so
								// "79001234567" gives "WhatsApp-4567". A login of 4 characters or
								// fewer keeps "Не задано".
								if (!string.IsNullOrEmpty(webhookLeadInfo.customer.login) && webhookLeadInfo.customer.login.Length > 4)
								{
									authorName = "WhatsApp-" + webhookLeadInfo.customer.login.Substring(webhookLeadInfo.customer.login.Length - 4, 4);
								}
							}
							else if (message.sa.ChannelType == ChannelType.telegram)
							{
								phoneComment += " Telegram";
								phoneInfo = new PhoneInfo
								{
									Title = "Основной",
									OriginalPhone = (webhookLeadInfo.customer.phone ?? "").Replace("+", ""),
									International = (PhoneNumberUtils.ParseNumber((webhookLeadInfo.customer.phone ?? "").Replace("+", ""))?.Item2 ?? false),
									Comment = phoneComment
								};
								// The Telegram username is kept only when the customer has no
								// usable phone and the sender login is used for the label instead.
								this._clientUsername = "";
								if (!string.IsNullOrEmpty(webhookLeadInfo.customer.phone) && webhookLeadInfo.customer.phone.Length > 4)
								{
									authorName = "Telegram-" + webhookLeadInfo.customer.phone.Substring(webhookLeadInfo.customer.phone.Length - 4, 4);
								}
								else if (!string.IsNullOrEmpty(message.sender.login) && message.sender.login.Length > 4)
								{
									authorName = "Telegram-" + message.sender.login.Substring(message.sender.login.Length - 4, 4);
									this._clientUsername = message.sender.login;
								}
							}
							if (phoneInfo == null)
							{
								throw new Exception("Не удалось получить номер телефона из тела сообщения Umnico");
							}
							message.PhoneInfo = phoneInfo;
							if (message.incoming)
							{
								if (Integration.Config.Umnico_EnableDebug == "1")
								{
									logs.Add(new Pair("message.incoming process", ""));
								}
								if (Integration.Config.Umnico_EnableDebug == "1")
								{
									logs.Add(new Pair("ready insert message", ""));
								}
								message.Client = this.GetClient(clients, phoneInfo, authorName, this._clientUsername);
								bool dialogAdded;
								ChatMessageInfo chatMessageInfo = this.InsertNewMessage(message, dFactory, mFactory, out currentDialog, out dialogAdded);
								if (currentDialog != null)
								{
									// dLogs is keyed by dialog id, and Dictionary.Add throws on a
									// repeated key.
									dLogs.Add(currentDialog.Id, currentDialog);
									if (RequestsConfig.Instance.CreateRequestByInputDialogs && dialogAdded && message.Client != null && message.PhoneInfo != null)
									{
										bool createRequest = true;
										// With the "only new clients" option on, a client with any
										// contracts gets no automatic request.
										if (RequestsConfig.Instance.CreateRequestByInputDialogsOnlyNewClients && message.Client.CountContracts > 0)
										{
											createRequest = false;
										}
										// A request is skipped when the client still has open
										// contracts or open requests, so duplicates are avoided.
										if (createRequest && message.Client.NonOpenedContracts && message.Client.NonOpenedRequests)
										{
											ChannelInfo channelInfo = DRADELIN.Base.Integration.Umnico.Manager.Chanells.FirstOrDefault((ChannelInfo x) => x.id == message.sa.id);
											// The request source falls back to "Диалоги: " plus
											// the channel id when the channel list has no matching
											// entry.
											this.CreateRequestFromDialogSafe(currentDialog, message.PhoneInfo, channelInfo?.ChannelName ?? ("Диалоги: " + message.sa.id), message.Client);
										}
									}
								}
								if (chatMessageInfo != null)
								{
									insertedMessages.Add(chatMessageInfo);
								}
								if (Integration.Config.Umnico_EnableDebug == "1")
								{
									logs.Add(new Pair("insert result", "current Dialog: " + ((currentDialog != null) ? currentDialog.Id.ToString() : "is null")));
								}
								if (Integration.Config.Umnico_EnableDebug == "1")
								{
									logs.Add(new Pair("insert result 2", "current Message: " + ((chatMessageInfo != null) ? chatMessageInfo.Id.ToString() : "is null")));
								}
							}
							else
							{
								if (Integration.Config.Umnico_EnableDebug == "1")
								{
									logs.Add(new Pair("ReadStatusTypes.Sent Delivered Read process", ""));
								}
								bool statusUpdated = false;
								try
								{
									statusUpdated = TransactionHelper.InTransaction((IDbTransaction t) => mFactory.UpdateReadStatusByMessageId(message.messageId, ReadStatusTypes.Sent, t));
									if (Integration.Config.Umnico_EnableDebug == "1")
									{
										logs.Add(new Pair("try first UpdateReadStatusByMessageId affected", statusUpdated.ToString()));
									}
								}
								catch (SqlException sqlError)
								{
									// SQL Server error 1205 means this transaction was chosen as a
									// deadlock victim, and -2 is a client timeout. Both get
									// exactly one more attempt. Any other SqlException, or a
									// second failure, propagates to the per-message catch.
									if (sqlError.Number == 1205 || sqlError.Number == -2)
									{
										statusUpdated = TransactionHelper.InTransaction((IDbTransaction t) => mFactory.UpdateReadStatusByMessageId(message.messageId, ReadStatusTypes.Sent, t));
										if (Integration.Config.Umnico_EnableDebug == "1")
										{
											logs.Add(new Pair("try second UpdateReadStatusByMessageId affected", statusUpdated.ToString()));
										}
									}
									else
									{
										throw;
									}
								}
								// No row was updated, so this message id is not in the chat tables
								// yet. It was sent from outside this system and is inserted here
								// as an outgoing message. When sa.type is empty, the status is
								// dropped.
								if (!statusUpdated && !string.IsNullOrEmpty(message.sa.type))
								{
									if (Integration.Config.Umnico_EnableDebug == "1")
									{
										logs.Add(new Pair("no affected ready to process InsertNewMessage ready", ""));
									}
									message.Client = this.GetClient(clients, phoneInfo, authorName, this._clientUsername);
									bool dialogAdded2;
									ChatMessageInfo chatMessageInfo2 = this.InsertNewMessage(message, dFactory, mFactory, out currentDialog, out dialogAdded2);
									if (currentDialog != null)
									{
										dLogs.Add(currentDialog.Id, currentDialog);
										dialogsToMarkRead.Add(currentDialog);
									}
									if (chatMessageInfo2 != null)
									{
										insertedMessages.Add(chatMessageInfo2);
									}
									if (Integration.Config.Umnico_EnableDebug == "1")
									{
										logs.Add(new Pair("insert result 3", "current Dialog: " + ((currentDialog != null) ? currentDialog.Id.ToString() : "is null")));
									}
									if (Integration.Config.Umnico_EnableDebug == "1")
									{
										logs.Add(new Pair("insert result 4", "current Message: " + ((chatMessageInfo2 != null) ? chatMessageInfo2.Id.ToString() : "is null")));
									}
								}
								else if (Integration.Config.Umnico_EnableDebug == "1")
								{
									logs.Add(new Pair("try first UpdateReadStatusByMessageId affected", statusUpdated.ToString()));
								}
							}
							if (Integration.Config.Umnico_EnableDebug == "1")
							{
								logs.Add(new Pair("UpdateReadStatusByMessageId finished", ""));
							}
						}
						else if (Integration.Config.Umnico_EnableDebug == "1")
						{
							logs.Add(new Pair("return with if #1", ""));
						}
					}
					catch (Exception messageError)
					{
						UserLogManager.Instance.AddErrorLog("Umnico hook proccess message error", messageError, (message != null) ? Newtonsoft.Json.JsonConvert.SerializeObject(message) : "object is null");
					}
					// Dialogs where an outgoing message was inserted get all their messages marked
					// read, since a reply was sent from outside. A failure is logged per dialog so
					// the others still run.
					foreach (ChatDialogInfo dialog in dialogsToMarkRead)
					{
						Exception markReadError = null;
						ExceptionsEater.TryCallDefault(delegate
						{
							TransactionHelper.InTransaction(delegate(IDbTransaction t)
							{
								mFactory.MarkAllMessagesAsRead(dialog.Id, t);
							});
						}, out markReadError);
						if (markReadError != null)
						{
							UserLogManager.Instance.AddErrorLog("Umnico hook", markReadError, dialog.Id + ":" + dialog.Channel);
						}
					}
					// Each touched dialog's EndTime becomes the newest CreationTime among the
					// messages inserted for it in this batch. A failed save is only logged.
					foreach (IGrouping<long, ChatMessageInfo> item in from x in insertedMessages
					group x by x.DialogId)
					{
						if (dLogs.ContainsKey(item.Key))
						{
							ChatDialogInfo dialogForDateUpdate = dLogs[item.Key];
							dialogForDateUpdate.EndTime = item.Max((ChatMessageInfo x) => x.CreationTime);
							TransactionHelper.InTransaction(delegate(IDbTransaction t)
							{
								if (!dialogForDateUpdate.Update(t))
								{
									UserLogManager.Instance.AddErrorLog("Umnico hook", "ошибка обновления даты последнего сообщения диалога", dialogForDateUpdate.Id + ":" + dialogForDateUpdate.Channel + ":" + dialogForDateUpdate.LastError);
								}
							});
						}
					}
					return;
				}
			}
		}

		/// <summary>
		/// Unlike the V3, Umnico and Teletype handlers, this one takes no lock and does not reset
		/// _clientUsername between messages, so it passes on whatever value the field already
		/// holds.
		/// </summary>
		public void ProcessMessages(string postContent)
		{
			Exception ex = null;
			// Handles the older Wazzup hook format. Status 99 is an inbound message, and statuses
			// 1–3 are delivery updates for outgoing ones. Each message is wrapped in its own try,
			// so one bad message does not stop the rest.
			HookMessagesResult hookMessagesResult = DRADELIN.Base.Integration.Wazzup24.Manager.ProcessMessages(postContent, out ex);
			if (hookMessagesResult == null)
			{
				if (ex != null)
				{
					throw ex;
				}
				throw new Exception("неизвестная ошибка парсинга списка сообщений");
			}
			InputMessage inputMessage = null;
			ChatDialogsFactory dFactory = new ChatDialogsFactory();
			ChatMessagesFactory mFactory = new ChatMessagesFactory();
			if (hookMessagesResult.statuses != null)
			{
				inputMessage = hookMessagesResult.statuses.FirstOrDefault();
				// Only the first status in the batch is checked against the 3-day cutoff. If it is
				// older, the whole batch is skipped, including newer statuses and all messages.
				if (inputMessage != null && DRADELIN.Base.Common.Utils.DateTimes.DateTimeUtils.UnixToUniversalTime(TimeSpan.FromMilliseconds(inputMessage.dateTime)) < DateTools.GetUTCTime(DateTime.Now.AddDays(-3.0)))
				{
					return;
				}
				foreach (InputMessage status in hookMessagesResult.statuses)
				{
					// Each status is applied in its own transaction, so a failure stops the loop
					// with earlier updates already committed.
					TransactionHelper.InTransaction(delegate(IDbTransaction t)
					{
						mFactory.UpdateReadStatusByMessageId(status.messageId, (ReadStatusTypes)status.status, t);
					});
				}
			}
			if (hookMessagesResult.messages == null)
			{
				return;
			}
			Dictionary<long, ChatDialogInfo> dLogs = new Dictionary<long, ChatDialogInfo>();
			List<ChatMessageInfo> insertedMessages = new List<ChatMessageInfo>();
			List<ChatDialogInfo> dialogsToMarkRead = new List<ChatDialogInfo>();
			inputMessage = hookMessagesResult.messages.FirstOrDefault();
			// The age check uses only the first message. A stale first message drops the entire
			// batch; later stale messages are still processed.
			if (inputMessage != null && DRADELIN.Base.Common.Utils.DateTimes.DateTimeUtils.UnixToUniversalTime(TimeSpan.FromMilliseconds(inputMessage.dateTime)) < DateTools.GetUTCTime(DateTime.Now.AddDays(-3.0)))
			{
				return;
			}
			Dictionary<long, ClientInfo> clients = new Dictionary<long, ClientInfo>();
			foreach (InputMessage message in hookMessagesResult.messages)
			{
				try
				{
					ChatDialogInfo currentDialog = null;
					string authorName = "Не задано";
					// Only WhatsApp chats are handled in this format. Other chat types are skipped
					// without a log.
					if (!string.IsNullOrEmpty(message.chatId) && message.chatType == WazzupSettings.MessageChatTypeWhatsApp)
					{
						PhoneInfo phoneInfo = new PhoneInfo
						{
							Title = "Основной",
							OriginalPhone = message.chatId,
							International = (PhoneNumberUtils.ParseNumber(message.chatId)?.Item2 ?? false),
							Comment = "Сообщение  WhatsApp"
						};
						if (phoneInfo == null)
						{
							throw new Exception("Не удалось получить номер телефона из тела сообщения Wazzup");
						}
						if (!string.IsNullOrEmpty(message.chatId) && message.chatId.Length > 4)
						{
							// The start index is Length - 5.
							authorName = "WhatsApp-" + message.chatId.Substring(message.chatId.Length - 5, 4);
						}
						message.PhoneInfo = phoneInfo;
						if (message.status == 99)
						{
							// type 0 or less has no mapped content and is not stored.
							if (message.type > 0)
							{
								message.Client = GetClient(clients, phoneInfo, authorName, this._clientUsername);
								ChatMessageInfo chatMessageInfo = this.InsertNewMessage(message, dFactory, mFactory, out currentDialog);
								if (currentDialog != null)
								{
									dLogs[currentDialog.Id] = currentDialog;
								}
								if (chatMessageInfo != null)
								{
									insertedMessages.Add(chatMessageInfo);
								}
							}
						}
						else if (message.status == 1 || message.status == 2 || message.status == 3)
						{
							bool statusUpdated = false;
							try
							{
								statusUpdated = TransactionHelper.InTransaction((IDbTransaction t) => mFactory.UpdateReadStatusByMessageId(message.messageId, (ReadStatusTypes)message.status, t));
							}
							catch (SqlException sqlError)
							{
								// This path retries only on deadlock (1205). A timeout (-2) is
								// rethrown here, unlike in the V3, Umnico and Teletype handlers.
								if (sqlError.Number != 1205)
								{
									throw;
								}
								statusUpdated = TransactionHelper.InTransaction((IDbTransaction t) => mFactory.UpdateReadStatusByMessageId(message.messageId, (ReadStatusTypes)message.status, t));
							}
							// If the status touched no stored message and the hook has a type
							// above 0, the message was sent elsewhere and is inserted as outgoing.
							if (!statusUpdated && message.type > 0)
							{
								message.Client = GetClient(clients, phoneInfo, authorName, this._clientUsername);
								ChatMessageInfo chatMessageInfo2 = this.InsertNewMessage(message, dFactory, mFactory, out currentDialog);
								if (currentDialog != null)
								{
									dLogs[currentDialog.Id] = currentDialog;
									dialogsToMarkRead.Add(currentDialog);
								}
								if (chatMessageInfo2 != null)
								{
									insertedMessages.Add(chatMessageInfo2);
								}
							}
						}
					}
				}
				catch (Exception messageError)
				{
					UserLogManager.Instance.AddErrorLog("wazzup proccess message error", messageError, (message != null) ? Newtonsoft.Json.JsonConvert.SerializeObject(message) : "objcet is null");
				}
			}
			foreach (ChatDialogInfo dialog in dialogsToMarkRead)
			{
				Exception markReadError = null;
				ExceptionsEater.TryCallDefault(delegate
				{
					TransactionHelper.InTransaction(delegate(IDbTransaction t)
					{
						mFactory.MarkAllMessagesAsRead(dialog.Id, t);
					});
				}, out markReadError);
				if (markReadError != null)
				{
					UserLogManager.Instance.AddErrorLog("Wazzup hook", markReadError, dialog.Id + ":" + dialog.Channel);
				}
			}
			foreach (IGrouping<long, ChatMessageInfo> item in from x in insertedMessages
			group x by x.DialogId)
			{
				if (dLogs.ContainsKey(item.Key))
				{
					ChatDialogInfo dialogForDateUpdate = dLogs[item.Key];
					dialogForDateUpdate.EndTime = item.Max((ChatMessageInfo x) => x.CreationTime);
					TransactionHelper.InTransaction(delegate(IDbTransaction t)
					{
						if (!dialogForDateUpdate.Update(t))
						{
							UserLogManager.Instance.AddErrorLog("Wazzup hook", "ошибка обновления даты последнего сообщения диалога", dialogForDateUpdate.Id + ":" + dialogForDateUpdate.Channel + ":" + dialogForDateUpdate.LastError);
						}
					});
				}
			}
		}

		/// <summary>
		/// Handles one Teletype hook. The body is form-encoded, with the event name first and the
		/// JSON payload after it.
		/// </summary>
		public void ProcessTeletypeMessage(string postContent, out List<Pair> logs)
		{
			Exception ex = null;
			bool debugEnabled = Integration.Config.Teletype_EnabledDebug == "1";
			logs = new List<Pair>();
			if (debugEnabled)
			{
				logs.Add(new Pair("input data", postContent));
			}
			postContent = HttpUtility.UrlDecode(postContent);
			// After URL decoding, the value of the first key=value pair is taken as the event
			// name. With "name=new message&payload={...}" this gives "new message". A body without
			// '=' in its first pair throws IndexOutOfRangeException.
			string eventName = postContent.Split('&')[0].Split('=')[1];
			// The payload is everything from the first '{' to the end. A body with no '{' makes
			// IndexOf return -1, and Substring then throws.
			string data = postContent.Substring(postContent.IndexOf('{'));
			HookResult hookResult = DRADELIN.Base.Integration.Teletype.Manager.ProcessMessage(eventName, data, out ex);
			if (hookResult == null)
			{
				if (ex != null)
				{
					throw ex;
				}
				throw new Exception("неизвестная ошибка парсинга списка сообщений");
			}
			ChatDialogsFactory dFactory = new ChatDialogsFactory();
			ChatMessagesFactory mFactory = new ChatMessagesFactory();
			// Held for the whole payload, because _clientUsername is shared instance state used by
			// GetClient and InsertNewTeletypeMessage.
			lock (this._hookLocker)
			{
				if (hookResult.Payload != null)
				{
					Dictionary<long, ChatDialogInfo> dLogs = new Dictionary<long, ChatDialogInfo>();
					List<ChatMessageInfo> insertedMessages = new List<ChatMessageInfo>();
					List<ChatDialogInfo> dialogsToMarkRead = new List<ChatDialogInfo>();
					Dictionary<long, ClientInfo> clients = new Dictionary<long, ClientInfo>();
					ChatDialogInfo currentDialog = null;
					this._clientUsername = "";
					PhoneInfo phoneInfo = null;
					string authorName = "Не задано";
					DRADELIN.Base.Integration.Teletype.Models.Message message = hookResult.Payload.Message;
					ReadStatusTypes msgStatus = DRADELIN.Base.Integration.Teletype.Manager.GetStatus(message.Status);
					logs.Add(new Pair("process current message", Newtonsoft.Json.JsonConvert.SerializeObject(message)));
					// Only Telegram, WhatsApp, WhatsApp Business and Avito channels are processed.
					if (!string.IsNullOrEmpty(message.Id) && (message.Channel.Type == Settings.ChannelTypeTelegram || message.Channel.Type == Settings.ChannelTypeWhatsApp || message.Channel.Type == Settings.ChannelTypeWhatsAppBusiness || message.Channel.Type == Settings.ChannelTypeAvito))
					{
						string phoneComment = "Сообщение";
						string channelName = "";
						if (message.Channel.Type == Settings.ChannelTypeWhatsApp || message.Channel.Type == Settings.ChannelTypeWhatsAppBusiness)
						{
							channelName = " WhatsApp";
						}
						else if (message.Channel.Type == Settings.ChannelTypeAvito)
						{
							channelName = " Avito";
						}
						else if (message.Channel.Type == Settings.ChannelTypeTelegram)
						{
							channelName = " Telegram";
						}
						if (string.IsNullOrEmpty(channelName))
						{
							throw new Exception($"ProcessTeletypeMessage: {message.Channel.Type} - неизвестный тип канала сообщения");
						}
						phoneComment = phoneComment + " " + channelName;
						if (message.User != null)
						{
							// The label is built from the first 4 characters of the user id. An id
							// shorter than 4 characters throws here, and because nothing in this
							// method catches it, the call fails.
							authorName = channelName + "-" + message.User.Id.Substring(0, 4) + "-" + message.User.Name;
							this._clientUsername = message.User.Id;
						}
						// Teletype senders are identified by user id, not phone, so the phone
						// entry is empty and dialogs are matched by account or external id.
						phoneInfo = new PhoneInfo
						{
							Title = "Основной",
							OriginalPhone = "",
							International = false,
							Comment = phoneComment
						};
						message.PhoneInfo = phoneInfo;
						if (debugEnabled)
						{
							logs.Add(new Pair("ReadStatusTypes.Inbound process", ""));
						}
						if (debugEnabled)
						{
							logs.Add(new Pair("ready insert message", ""));
						}
						// "new message" is the inbound event. "success send" and "message status
						// change" go to the status branch, and other event names are only logged.
						if (hookResult.Name == "new message")
						{
							// Teletype dialogs carry an external id, so the client already tied to
							// that dialog is preferred over matching by phone or username.
							ClientInfo clientInfo = GetClientByDialogExternalId(message.DialogId);
							if (clientInfo == null)
							{
								clientInfo = GetClient(clients, phoneInfo, authorName, this._clientUsername);
							}
							message.Client = clientInfo;
							bool dialogAdded;
							ChatMessageInfo chatMessageInfo = this.InsertNewTeletypeMessage(message, dFactory, mFactory, out currentDialog, out dialogAdded);
							if (currentDialog != null)
							{
								dLogs.Add(currentDialog.Id, currentDialog);
								if (RequestsConfig.Instance.CreateRequestByInputDialogs && dialogAdded && message.Client != null && message.PhoneInfo != null)
								{
									bool createRequest = true;
									if (RequestsConfig.Instance.CreateRequestByInputDialogsOnlyNewClients && message.Client.CountContracts > 0)
									{
										createRequest = false;
									}
									if (createRequest && message.Client.NonOpenedContracts && message.Client.NonOpenedRequests)
									{
										ChannelInfo channelInfo = DRADELIN.Base.Integration.Teletype.Manager.Chanells.FirstOrDefault((ChannelInfo x) => x.channelId == currentDialog.ChannelId);
										string roistatId = "";
										if (Integration.Config.Modules_Roistat_Enabled == "1")
										{
											int roistatNumber = 0;
											// Roistat visit number. The text is lower-cased and
											// split at the first ':' after the marker, and spaces
											// are removed. "Ваш номер: 123 456" gives "123456",
											// which parses whole. "Ваш номер: 123456abc" fails to
											// parse, so the first 6 characters "123456" are tried
											// instead.
											if (message.Text.ToLower().Contains("ваш номер:"))
											{
												try
												{
													string input = message.Text.ToLower().Substring(message.Text.ToLower().IndexOf("ваш номер:"));
													input = input.Split(':')[1];
													if (input.Length > 0)
													{
														input = input.Replace(" ", "");
														if (int.TryParse(input, out roistatNumber) && roistatNumber > 0)
														{
															roistatId = roistatNumber.ToString();
														}
														else if (input.Length >= 6)
														{
															string firstSixChars = "";
															for (int i = 0; i < 6; i++)
															{
																firstSixChars += input[i];
															}
															// Only a positive int is accepted. Anything else, or
															// an exception while cutting the text, leaves
															// roistatId empty.
															if (int.TryParse(firstSixChars, out roistatNumber) && roistatNumber > 0)
															{
																roistatId = roistatNumber.ToString();
															}
														}
													}
												}
												catch
												{
													roistatId = "";
												}
											}
										}
										this.CreateRequestFromDialogSafe(currentDialog, message.PhoneInfo, channelInfo?.ChannelName ?? ("Диалоги: " + currentDialog.ChannelId), message.Client, roistatId);
									}
								}
							}
							if (chatMessageInfo != null)
							{
								insertedMessages.Add(chatMessageInfo);
							}
							if (debugEnabled)
							{
								logs.Add(new Pair("insert result", "current Dialog: " + ((currentDialog != null) ? currentDialog.Id.ToString() : "is null")));
							}
							if (debugEnabled)
							{
								logs.Add(new Pair("insert result 2", "current Message: " + ((chatMessageInfo != null) ? chatMessageInfo.Id.ToString() : "is null")));
							}
						}
						else
						{
							if (hookResult.Name == "success send" || hookResult.Name == "message status change")
							{
								if (debugEnabled)
								{
									logs.Add(new Pair("ReadStatusTypes.Sent Delivered Read process", ""));
								}
								bool statusUpdated = false;
								try
								{
									statusUpdated = TransactionHelper.InTransaction((IDbTransaction t) => mFactory.UpdateReadStatusByMessageId(message.Id, msgStatus, t));
									if (debugEnabled)
									{
										logs.Add(new Pair("try first UpdateReadStatusByMessageId affected", statusUpdated.ToString()));
									}
								}
								catch (SqlException sqlError)
								{
									// Retries once on deadlock (1205) or timeout (-2). There is no
									// per-message catch in this method, so any other SQL error
									// leaves ProcessTeletypeMessage.
									if (sqlError.Number != 1205 && sqlError.Number != -2)
									{
										throw;
									}
									statusUpdated = TransactionHelper.InTransaction((IDbTransaction t) => mFactory.UpdateReadStatusByMessageId(message.Id, msgStatus, t));
									if (debugEnabled)
									{
										logs.Add(new Pair("try second UpdateReadStatusByMessageId affected", statusUpdated.ToString()));
									}
								}
								// Same fallback as for the other providers. A status for an
								// unknown message id is turned into a new outgoing message in the
								// dialog.
								if (!statusUpdated)
								{
									if (debugEnabled)
									{
										logs.Add(new Pair("no affected ready to process InsertNewMessage ready", ""));
									}
									ClientInfo clientInfo2 = GetClientByDialogExternalId(message.DialogId);
									if (clientInfo2 == null)
									{
										clientInfo2 = GetClient(clients, phoneInfo, authorName, this._clientUsername);
									}
									message.Client = clientInfo2;
									bool dialogAdded2;
									ChatMessageInfo chatMessageInfo2 = this.InsertNewTeletypeMessage(message, dFactory, mFactory, out currentDialog, out dialogAdded2);
									if (currentDialog != null)
									{
										dLogs.Add(currentDialog.Id, currentDialog);
										dialogsToMarkRead.Add(currentDialog);
									}
									if (chatMessageInfo2 != null)
									{
										insertedMessages.Add(chatMessageInfo2);
									}
									if (debugEnabled)
									{
										logs.Add(new Pair("insert result 3", "current Dialog: " + ((currentDialog != null) ? currentDialog.Id.ToString() : "is null")));
									}
									if (debugEnabled)
									{
										logs.Add(new Pair("insert result 4", "current Message: " + ((chatMessageInfo2 != null) ? chatMessageInfo2.Id.ToString() : "is null")));
									}
								}
								else if (debugEnabled)
								{
									logs.Add(new Pair("try first UpdateReadStatusByMessageId affected", statusUpdated.ToString()));
								}
							}
							if (debugEnabled)
							{
								logs.Add(new Pair("return with if #1", ""));
							}
						}
					}
					foreach (ChatDialogInfo dialog in dialogsToMarkRead)
					{
						Exception markReadError = null;
						ExceptionsEater.TryCallDefault(delegate
						{
							TransactionHelper.InTransaction(delegate(IDbTransaction t)
							{
								mFactory.MarkAllMessagesAsRead(dialog.Id, t);
							});
						}, out markReadError);
						if (markReadError != null)
						{
							UserLogManager.Instance.AddErrorLog("Teletype hook", markReadError, dialog.Id + ":" + dialog.Channel);
						}
					}
					foreach (IGrouping<long, ChatMessageInfo> item in from x in insertedMessages
					group x by x.DialogId)
					{
						if (dLogs.ContainsKey(item.Key))
						{
							ChatDialogInfo dialogForDateUpdate = dLogs[item.Key];
							dialogForDateUpdate.EndTime = item.Max((ChatMessageInfo x) => x.CreationTime);
							TransactionHelper.InTransaction(delegate(IDbTransaction t)
							{
								if (!dialogForDateUpdate.Update(t))
								{
									UserLogManager.Instance.AddErrorLog("Teletype hook", "ошибка обновления даты последнего сообщения диалога", dialogForDateUpdate.Id + ":" + dialogForDateUpdate.Channel + ":" + dialogForDateUpdate.LastError);
								}
							});
						}
					}
				}
			}
		}

		/// <summary>
		/// Handles one Wazzup v3 hook. Statuses are applied first, then messages. Inbound messages
		/// may create a dialog and a request. Sent, Delivered and Read messages update a status or,
		/// if unknown, are inserted.
		/// </summary>
		public void ProcessMessagesV3(string postContent, out List<Pair> logs)
		{
			Exception ex = null;
			logs = new List<Pair>();
			if (Integration.Config.Wazzup24_EnabledDebug == "1")
			{
				logs.Add(new Pair("input data", postContent));
			}
			HookMessagesResultV3 hookResult = DRADELIN.Base.Integration.Wazzup24.Manager.ProcessMessagesV3(postContent, out ex);
			if (hookResult == null)
			{
				if (ex != null)
				{
					throw ex;
				}
				throw new Exception("неизвестная ошибка парсинга списка сообщений");
			}
			ChatDialogsFactory dFactory = new ChatDialogsFactory();
			ChatMessagesFactory mFactory = new ChatMessagesFactory();
			// Serialises V3 hook batches on this instance. _clientUsername is reset and reused per
			// message inside this lock.
			lock (this._hookLocker)
			{
				if (hookResult.statuses != null)
				{
					InputStatusV3 firstStatus = hookResult.statuses.FirstOrDefault();
					// Only the first status decides. If it is more than 3 days old, the method
					// returns before any message in this hook is looked at.
					if (firstStatus != null && DateTools.GetUTCTime(firstStatus.timestamp) < DateTools.GetUTCTime(DateTime.Now.AddDays(-3.0)))
					{
						if (Integration.Config.Wazzup24_EnabledDebug == "1")
						{
							logs.Add(new Pair("return with if", "firstStatus != null && DRADELIN.Base.Utils.DateTools.GetUTCTime(firstStatus.timestamp) < DRADELIN.Base.Utils.DateTools.GetUTCTime(DateTime.Now.AddDays(-3))"));
						}
						return;
					}
					if (Integration.Config.Wazzup24_EnabledDebug == "1")
					{
						logs.Add(new Pair("process statusses", "hookResult.statuses: " + hookResult.statuses.Count));
					}
					foreach (InputStatusV3 status in hookResult.statuses)
					{
						if (Integration.Config.Wazzup24_EnabledDebug == "1")
						{
							logs.Add(new Pair("UpdateReadStatusByMessageId", "status.messageId: " + status.messageId + ", status.StatusType: " + status.StatusType));
						}
						// Each status runs in its own transaction, and a failure ends the method,
						// leaving the messages in this hook unprocessed.
						TransactionHelper.InTransaction(delegate(IDbTransaction t)
						{
							mFactory.UpdateReadStatusByMessageId(status.messageId, status.StatusType, t);
						});
					}
				}
				if (hookResult.messages == null)
				{
					return;
				}
				if (Integration.Config.Wazzup24_EnabledDebug == "1")
				{
					logs.Add(new Pair("process messages", "hookResult.messages: " + hookResult.messages.Count));
				}
				Dictionary<long, ChatDialogInfo> dLogs = new Dictionary<long, ChatDialogInfo>();
				List<ChatMessageInfo> insertedMessages = new List<ChatMessageInfo>();
				List<ChatDialogInfo> dialogsToMarkRead = new List<ChatDialogInfo>();
				InputMessageV3 firstMessage = hookResult.messages.FirstOrDefault();
				// The 3-day cutoff is checked on the first message only. All messages are then
				// processed regardless of their own dates.
				if (firstMessage != null && DateTools.GetUTCTime(firstMessage.dateTime) < DateTools.GetUTCTime(DateTime.Now.AddDays(-3.0)))
				{
					if (Integration.Config.Wazzup24_EnabledDebug == "1")
					{
						logs.Add(new Pair("return with if", "firstMessage != null && DRADELIN.Base.Utils.DateTools.GetUTCTime(firstMessage.dateTime) < DRADELIN.Base.Utils.DateTools.GetUTCTime(DateTime.Now.AddDays(-3))"));
					}
					return;
				}
				Dictionary<long, ClientInfo> clients = new Dictionary<long, ClientInfo>();
				foreach (InputMessageV3 message in hookResult.messages)
				{
					try
					{
						ChatDialogInfo currentDialog = null;
						this._clientUsername = "";
						logs.Add(new Pair("process current message", Newtonsoft.Json.JsonConvert.SerializeObject(message)));
						// WhatsApp, WhatsApp Business, Telegram and Avito chats are processed.
						// Anything else is only logged in debug mode.
						if (!string.IsNullOrEmpty(message.chatId) && (message.chatType == WazzupSettings.MessageChatTypeWhatsApp || message.chatType == WazzupSettings.MessageChatTypeWhatsAppBusiness || message.chatType == WazzupSettings.MessageChatTypeTelegram || message.chatType == WazzupSettings.MessageChatTypeAvito))
						{
							string phoneComment = "Сообщение";
							PhoneInfo phoneInfo = null;
							string authorName = "Не задано";
							if (message.chatType == WazzupSettings.MessageChatTypeWhatsApp || message.chatType == WazzupSettings.MessageChatTypeWhatsAppBusiness)
							{
								phoneComment += " WhatsApp";
								phoneInfo = new PhoneInfo
								{
									Title = "Основной",
									OriginalPhone = message.chatId,
									International = (PhoneNumberUtils.ParseNumber(message.chatId)?.Item2 ?? false),
									Comment = phoneComment
								};
								if (!string.IsNullOrEmpty(message.chatId) && message.chatId.Length > 4)
								{
									authorName = "WhatsApp-" + message.chatId.Substring(message.chatId.Length - 4, 4);
								}
							}
							else if (message.chatType == WazzupSettings.MessageChatTypeAvito)
							{
								phoneComment += " Avito";
								phoneInfo = new PhoneInfo
								{
									Title = "Основной",
									OriginalPhone = "",
									International = false,
									Comment = phoneComment
								};
								if (!string.IsNullOrEmpty(message.contact?.name))
								{
									authorName = "Avito-" + message.contact.name;
									// For Avito the chat id is the client's account, used for both
									// client lookup and dialog matching, because there is no
									// phone.
									this._clientUsername = message.chatId;
								}
								// An Avito system message with no text, such as a missed call,
								// gets readable text built from the advert title and URL, so it
								// can be stored as a text message.
								if (string.IsNullOrEmpty(message.text) && message.advert != null)
								{
									message.text = "Получено системное сообщение от Avito по объявлению (пропущеный звонок или просьба перезвонить): " + message.advert.title + " (" + message.advert.url + ")\r\nTEST: " + Newtonsoft.Json.JsonConvert.SerializeObject(message);
								}
							}
							else if (message.chatType == WazzupSettings.MessageChatTypeTelegram)
							{
								phoneComment += " Telegram";
								// The contact name is used when there is no phone. A contact
								// without a contact object throws and is logged by the per-message
								// catch.
								string contactPhone = string.IsNullOrEmpty(message.contact.phone) ? message.contact.name : message.contact.phone;
								// A value starting with 12 digits and longer than 11 characters is
								// kept as is. Otherwise it is kept only if it validates as a phone
								// for country code "7", and is emptied if not.
								if (contactPhone.Length <= 11 || !Regex.Match(contactPhone, "^\\d{12}").Success)
								{
									contactPhone = (DRADELIN.Validator.Phone.IsValid(contactPhone, "7") ? contactPhone : "");
								}
								phoneInfo = new PhoneInfo
								{
									Title = "Основной",
									OriginalPhone = contactPhone,
									International = (PhoneNumberUtils.ParseNumber(contactPhone)?.Item2 ?? false),
									Comment = phoneComment
								};
								this._clientUsername = "";
								if (!string.IsNullOrEmpty(message.contact.phone) && message.contact.phone.Length > 4)
								{
									authorName = "Telegram-" + message.contact.phone.Substring(message.contact.phone.Length - 4, 4);
								}
								else if (!string.IsNullOrEmpty(message.contact.username) && message.contact.username.Length > 4)
								{
									authorName = "Telegram-" + message.contact.username.Substring(message.contact.username.Length - 4, 4);
									this._clientUsername = message.contact.username;
								}
								else if (!string.IsNullOrEmpty(message.contact.name) && message.contact.name.Length > 10)
								{
									authorName = "Telegram-" + message.contact.name.Substring(message.contact.name.Length - 4, 4);
									this._clientUsername = message.contact.name;
								}
							}
							if (phoneInfo == null)
							{
								throw new Exception("Не удалось получить номер телефона из тела сообщения Wazzup");
							}
							message.PhoneInfo = phoneInfo;
							if (message.StatusType == ReadStatusTypes.Inbound)
							{
								if (Integration.Config.Wazzup24_EnabledDebug == "1")
								{
									logs.Add(new Pair("ReadStatusTypes.Inbound process", ""));
								}
								// An inbound message without a type is not stored.
								if (!string.IsNullOrEmpty(message.type))
								{
									if (Integration.Config.Wazzup24_EnabledDebug == "1")
									{
										logs.Add(new Pair("ready insert message", ""));
									}
									message.Client = GetClient(clients, phoneInfo, authorName, this._clientUsername);
									bool dialogAdded;
									ChatMessageInfo chatMessageInfo = this.InsertNewMessage(message, dFactory, mFactory, out currentDialog, out dialogAdded);
									if (currentDialog != null)
									{
										dLogs[currentDialog.Id] = currentDialog;
										if (RequestsConfig.Instance.CreateRequestByInputDialogs && dialogAdded && message.Client != null && message.PhoneInfo != null)
										{
											bool createRequest = true;
											if (RequestsConfig.Instance.CreateRequestByInputDialogsOnlyNewClients && message.Client.CountContracts > 0)
											{
												createRequest = false;
											}
											if (createRequest && message.Client.NonOpenedContracts && message.Client.NonOpenedRequests)
											{
												ChannelInfo channelInfo = DRADELIN.Base.Integration.Wazzup24.Manager.Chanells.FirstOrDefault((ChannelInfo x) => x.channelId == currentDialog.ChannelId);
												string roistatId = "";
												if (Integration.Config.Modules_Roistat_Enabled == "1")
												{
													int roistatNumber = 0;
													// Same Roistat extraction as for Teletype. The
													// digits after "ваш номер:" are taken whole, or
													// failing that their first 6 characters are used,
													// and only a positive int is kept. message.text must
													// not be null here.
													if (message.text.ToLower().Contains("ваш номер:"))
													{
														try
														{
															string input = message.text.ToLower().Substring(message.text.ToLower().IndexOf("ваш номер:"));
															input = input.Split(':')[1];
															if (input.Length > 0)
															{
																input = input.Replace(" ", "");
																if (int.TryParse(input, out roistatNumber) && roistatNumber > 0)
																{
																	roistatId = roistatNumber.ToString();
																}
																else if (input.Length >= 6)
																{
																	string firstSixChars = "";
																	for (int i = 0; i < 6; i++)
																	{
																		firstSixChars += input[i];
																	}
																	if (int.TryParse(firstSixChars, out roistatNumber) && roistatNumber > 0)
																	{
																		roistatId = roistatNumber.ToString();
																	}
																}
															}
														}
														catch
														{
															roistatId = "";
														}
													}
												}
												this.CreateRequestFromDialogSafe(currentDialog, message.PhoneInfo, channelInfo?.ChannelName ?? ("Диалоги: " + currentDialog.ChannelId), message.Client, roistatId);
											}
										}
									}
									if (chatMessageInfo != null)
									{
										insertedMessages.Add(chatMessageInfo);
									}
									if (Integration.Config.Wazzup24_EnabledDebug == "1")
									{
										logs.Add(new Pair("insert result", "current Dialog: " + ((currentDialog != null) ? currentDialog.Id.ToString() : "is null")));
									}
									if (Integration.Config.Wazzup24_EnabledDebug == "1")
									{
										logs.Add(new Pair("insert result 2", "current Message: " + ((chatMessageInfo != null) ? chatMessageInfo.Id.ToString() : "is null")));
									}
									// continue skips the final debug entry for this message,
									// whether or not it was inserted.
									continue;
								}
								if (Integration.Config.Wazzup24_EnabledDebug == "1")
								{
									logs.Add(new Pair("message.type is empty", ""));
								}
								continue;
							}
							if (message.StatusType == ReadStatusTypes.Sent || message.StatusType == ReadStatusTypes.Delivered || message.StatusType == ReadStatusTypes.Read)
							{
								if (Integration.Config.Wazzup24_EnabledDebug == "1")
								{
									logs.Add(new Pair("ReadStatusTypes.Sent Delivered Read process", ""));
								}
								bool statusUpdated = false;
								try
								{
									statusUpdated = TransactionHelper.InTransaction((IDbTransaction t) => mFactory.UpdateReadStatusByMessageId(message.messageId, message.StatusType, t));
									if (Integration.Config.Wazzup24_EnabledDebug == "1")
									{
										logs.Add(new Pair("try first UpdateReadStatusByMessageId affected", statusUpdated.ToString()));
									}
								}
								catch (SqlException sqlError)
								{
									if (sqlError.Number != 1205 && sqlError.Number != -2)
									{
										throw;
									}
									statusUpdated = TransactionHelper.InTransaction((IDbTransaction t) => mFactory.UpdateReadStatusByMessageId(message.messageId, message.StatusType, t));
									if (Integration.Config.Wazzup24_EnabledDebug == "1")
									{
										logs.Add(new Pair("try second UpdateReadStatusByMessageId affected", statusUpdated.ToString()));
									}
								}
								// A status whose message id is unknown means the message was
								// written outside this system. When the hook gives a message type,
								// the message is inserted instead of being lost.
								if (!statusUpdated && !string.IsNullOrEmpty(message.type))
								{
									if (Integration.Config.Wazzup24_EnabledDebug == "1")
									{
										logs.Add(new Pair("no affected ready to process InsertNewMessage ready", ""));
									}
									message.Client = GetClient(clients, phoneInfo, authorName, this._clientUsername);
									bool dialogAdded2;
									ChatMessageInfo chatMessageInfo2 = this.InsertNewMessage(message, dFactory, mFactory, out currentDialog, out dialogAdded2);
									if (currentDialog != null)
									{
										dLogs[currentDialog.Id] = currentDialog;
										dialogsToMarkRead.Add(currentDialog);
									}
									if (chatMessageInfo2 != null)
									{
										insertedMessages.Add(chatMessageInfo2);
									}
									if (Integration.Config.Wazzup24_EnabledDebug == "1")
									{
										logs.Add(new Pair("insert result 3", "current Dialog: " + ((currentDialog != null) ? currentDialog.Id.ToString() : "is null")));
									}
									if (Integration.Config.Wazzup24_EnabledDebug == "1")
									{
										logs.Add(new Pair("insert result 4", "current Message: " + ((chatMessageInfo2 != null) ? chatMessageInfo2.Id.ToString() : "is null")));
									}
								}
								else if (Integration.Config.Wazzup24_EnabledDebug == "1")
								{
									logs.Add(new Pair("try first UpdateReadStatusByMessageId affected", statusUpdated.ToString()));
								}
							}
							else if (Integration.Config.Wazzup24_EnabledDebug == "1")
							{
								logs.Add(new Pair("UpdateReadStatusByMessageId finished", ""));
							}
						}
						else if (Integration.Config.Wazzup24_EnabledDebug == "1")
						{
							logs.Add(new Pair("return with if #1", ""));
						}
					}
					catch (Exception messageError)
					{
						UserLogManager.Instance.AddErrorLog("Wazzup hook proccess message error", messageError, (message != null) ? Newtonsoft.Json.JsonConvert.SerializeObject(message) : "object is null");
					}
				}
				foreach (ChatDialogInfo dialog in dialogsToMarkRead)
				{
					Exception markReadError = null;
					ExceptionsEater.TryCallDefault(delegate
					{
						TransactionHelper.InTransaction(delegate(IDbTransaction t)
						{
							mFactory.MarkAllMessagesAsRead(dialog.Id, t);
						});
					}, out markReadError);
					if (markReadError != null)
					{
						UserLogManager.Instance.AddErrorLog("Wazzup hook", markReadError, dialog.Id + ":" + dialog.Channel);
					}
				}
				foreach (IGrouping<long, ChatMessageInfo> item in from x in insertedMessages
				group x by x.DialogId)
				{
					if (dLogs.ContainsKey(item.Key))
					{
						ChatDialogInfo dialogForDateUpdate = dLogs[item.Key];
						dialogForDateUpdate.EndTime = item.Max((ChatMessageInfo x) => x.CreationTime);
						TransactionHelper.InTransaction(delegate(IDbTransaction t)
						{
							if (!dialogForDateUpdate.Update(t))
							{
								UserLogManager.Instance.AddErrorLog("Wazzup hook", "ошибка обновления даты последнего сообщения диалога", dialogForDateUpdate.Id + ":" + dialogForDateUpdate.Channel + ":" + dialogForDateUpdate.LastError);
							}
						});
					}
				}
			}
		}

		protected ChatMessageInfo InsertNewTeletypeMessageInternal(DRADELIN.Base.Integration.Teletype.Models.Message message, ChatDialogInfo innerDialog, ChatMessagesFactory mFactory, EventSlaveObjectType messageType, List<FileLinkContainer> container, IDbTransaction t)
		{
			ChatMessageInfo result = null;
			ClientInfo client = message.Client;
			if (client != null && innerDialog != null)
			{
				string text = message.Text;
				if (container != null)
				{
					text = JsonConvert.SerializeObject(container);
				}
				// A Teletype status of Inbound or the enum's zero value is stored as a client
				// message. Any other status is stored as an outgoing "system" message carrying
				// that status.
				result = ((message.StatusType == ReadStatusTypes.Inbound || message.StatusType == ReadStatusTypes.None) ? mFactory.AddMessageForClient(innerDialog.Id, innerDialog.FilialId, innerDialog.ChannelId, client.ID, client.DisplayName, null, message.Id, messageType, text, innerDialog.EmployeeId, innerDialog.EmployeeTitle, t) : mFactory.AddMessageForUser(int.MaxValue, "system", innerDialog.Id, innerDialog.FilialId, innerDialog.ChannelId, client.ID, client.DisplayName, message.Id, messageType, text, message.StatusType, t, ""));
			}
			return result;
		}

		/// <summary>
		/// This overload is not called in the shown code. It keeps every message as Message type
		/// and matches dialogs by phone only.
		/// </summary>
		protected ChatMessageInfo InsertNewTeletypeMessage(DRADELIN.Base.Integration.Teletype.Models.Message message, ChatDialogsFactory dFactory, ChatMessagesFactory mFactory, out ChatDialogInfo currentDialog)
		{
			currentDialog = null;
			EventSlaveObjectType eventSlaveObjectType = EventSlaveObjectType.Message;
			List<FileLinkContainer> container = null;
			if (message.Attachments != null && message.Attachments.Count > 0)
			{
				container = new List<FileLinkContainer>();
				foreach (Attachments attachment in message.Attachments)
				{
					container.Add(new FileLinkContainer
					{
						Comment = message.Text,
						ContentType = eventSlaveObjectType,
						OrinalName = "",
						Url = attachment.Url
					});
				}
			}
			if (eventSlaveObjectType == EventSlaveObjectType.None)
			{
				return null;
			}
			// The phone is built empty for Teletype, so a validity check here rejects messages
			// whose phone has no valid number.
			if (!message.PhoneInfo.IsValid)
			{
				return null;
			}
			ChatDialogInfo innerDialog = null;
			ChatMessageInfo result = null;
			if (message.Client != null)
			{
				TransactionHelper.InTransaction(delegate(IDbTransaction tt)
				{
					innerDialog = dFactory.GetOpenedDialogByPhone(message.PhoneInfo.ClearingPhone, message.Channel.Id, tt);
					if (innerDialog == null)
					{
						innerDialog = new ChatDialogsFactory().AddDialog(-1L, "", message.Channel.Type, message.Channel.Id, message.DialogId, message.Client.ID, message.Client.DisplayName, message.PhoneInfo.ClearingPhone, this._clientUsername, message.Channel.Type, tt);
					}
				});
				if (innerDialog != null)
				{
					result = TransactionHelper.InTransaction((IDbTransaction t) => this.InsertNewTeletypeMessageInternal(message, innerDialog, mFactory, eventSlaveObjectType, container, t));
				}
			}
			if (innerDialog != null)
			{
				currentDialog = innerDialog;
			}
			return result;
		}

		/// <summary>
		/// Finds or opens the dialog for a Teletype message, then stores the message. Attachments
		/// turn the message into a document-link list in which each URL carries the message text. A
		/// message with neither text nor attachments is dropped.
		/// </summary>
		protected ChatMessageInfo InsertNewTeletypeMessage(DRADELIN.Base.Integration.Teletype.Models.Message message, ChatDialogsFactory dFactory, ChatMessagesFactory mFactory, out ChatDialogInfo currentDialog, out bool dialogAdded)
		{
			currentDialog = null;
			dialogAdded = false;
			EventSlaveObjectType eventSlaveObjectType = EventSlaveObjectType.Message;
			List<FileLinkContainer> container = null;
			if (message.Attachments != null && message.Attachments.Count > 0)
			{
				eventSlaveObjectType = EventSlaveObjectType.DocumentFileLink;
				container = new List<FileLinkContainer>();
				foreach (Attachments attachment in message.Attachments)
				{
					container.Add(new FileLinkContainer
					{
						Comment = message.Text,
						ContentType = eventSlaveObjectType,
						OrinalName = "",
						Url = attachment.Url
					});
				}
			}
			else if (string.IsNullOrEmpty(message.Text))
			{
				eventSlaveObjectType = EventSlaveObjectType.None;
			}
			if (eventSlaveObjectType == EventSlaveObjectType.None)
			{
				return null;
			}
			ChatDialogInfo innerDialog = null;
			ChatMessageInfo result = null;
			bool innerDialogAdded = false;
			// The Teletype user id is the dialog account. Without a user, no dialog or message is
			// created.
			string clientAccount = message.User?.Id;
			if (message.Client != null && clientAccount != null)
			{
				TransactionHelper.InTransaction(delegate(IDbTransaction tt)
				{
					// The dialog is matched by Teletype external id first, then by account and
					// channel, and only then created. The find and the create share one
					// transaction.
					innerDialog = dFactory.GetOpenedDialogByExternalId(message.DialogId, tt);
					if (innerDialog == null)
					{
						innerDialog = dFactory.GetOpenedDialogByPhone(clientAccount, message.Channel.Id, tt);
					}
					if (innerDialog == null)
					{
						innerDialog = new ChatDialogsFactory().AddDialog(-1L, "", message.Channel.Type, message.Channel.Id, message.DialogId, message.Client.ID, message.Client.DisplayName, clientAccount, this._clientUsername, message.Channel.Type, tt);
						innerDialogAdded = true;
					}
				});
				if (innerDialog != null)
				{
					// The message is inserted in a separate transaction, so a new dialog can stay
					// even if the insert fails.
					result = TransactionHelper.InTransaction((IDbTransaction t) => this.InsertNewTeletypeMessageInternal(message, innerDialog, mFactory, eventSlaveObjectType, container, t));
				}
			}
			if (innerDialog != null)
			{
				currentDialog = innerDialog;
				dialogAdded = innerDialogAdded;
			}
			return result;
		}

		/// <summary>
		/// Old-format message types: 1 text, 2 image, 3 audio, 4 video, 5 document. Other values
		/// are dropped. Only images get a link container.
		/// </summary>
		protected ChatMessageInfo InsertNewMessage(InputMessage message, ChatDialogsFactory dFactory, ChatMessagesFactory mFactory, out ChatDialogInfo currentDialog)
		{
			currentDialog = null;
			EventSlaveObjectType messageType = EventSlaveObjectType.None;
			List<FileLinkContainer> container = null;
			switch (message.type)
			{
			case 1:
				messageType = EventSlaveObjectType.Message;
				break;
			case 2:
				container = new List<FileLinkContainer>();
				messageType = EventSlaveObjectType.ImageFileLink;
				break;
			case 3:
				messageType = EventSlaveObjectType.AudioFileLink;
				break;
			case 4:
				messageType = EventSlaveObjectType.VideoFileLink;
				break;
			case 5:
				messageType = EventSlaveObjectType.DocumentFileLink;
				break;
			}
			if (messageType == EventSlaveObjectType.None)
			{
				return null;
			}
			// Messages without a valid phone are not stored, and no dialog is created.
			if (!message.PhoneInfo.IsValid)
			{
				return null;
			}
			ChatDialogInfo innerDialog = null;
			ChatMessageInfo result = null;
			if (message.Client != null)
			{
				TransactionHelper.InTransaction(delegate(IDbTransaction tt)
				{
					innerDialog = dFactory.GetOpenedDialogByPhone(message.PhoneInfo.ClearingPhone, message.channelId, tt);
					if (innerDialog == null)
					{
						innerDialog = new ChatDialogsFactory().AddDialog(-1L, "", message.chatType, message.channelId, "", message.Client.ID, message.Client.DisplayName, message.PhoneInfo.ClearingPhone, this._clientUsername, message.chatType, tt);
					}
				});
				if (innerDialog != null)
				{
					result = TransactionHelper.InTransaction((IDbTransaction t) => this.InsertNewMessageInternal(message, innerDialog, mFactory, messageType, container, t));
				}
			}
			if (innerDialog != null)
			{
				currentDialog = innerDialog;
			}
			return result;
		}

		protected ChatMessageInfo InsertNewMessage(InputMessageV3 message, ChatDialogsFactory dFactory, ChatMessagesFactory mFactory, out ChatDialogInfo currentDialog, out bool dialogAdded)
		{
			currentDialog = null;
			dialogAdded = false;
			// A missed call is rewritten as a text message with a fixed notice, so it is stored
			// and can open a dialog like any text.
			if (message.type == "missing_call")
			{
				message.type = "text";
				message.text = "Клиент совершил входящий звонок на канал WhatsApp, в данном диалоге можно продолжить общение или перезвонить клиенту. С уважением, ваша CRM";
			}
			EventSlaveObjectType eventSlaveObjectType = EventSlaveObjectType.None;
			List<FileLinkContainer> container = null;
			switch (message.type)
			{
			case "text":
				eventSlaveObjectType = EventSlaveObjectType.Message;
				break;
			case "image":
				container = new List<FileLinkContainer>();
				eventSlaveObjectType = EventSlaveObjectType.ImageFileLink;
				break;
			case "audio":
				eventSlaveObjectType = EventSlaveObjectType.AudioFileLink;
				break;
			case "video":
				eventSlaveObjectType = EventSlaveObjectType.VideoFileLink;
				break;
			case "document":
				eventSlaveObjectType = EventSlaveObjectType.DocumentFileLink;
				break;
			}
			if (eventSlaveObjectType == EventSlaveObjectType.None)
			{
				return null;
			}
			ChatDialogInfo innerDialog = null;
			ChatMessageInfo result = null;
			bool innerDialogAdded = false;
			string clientAccount = "";
			if (message.Client != null)
			{
				// The dialog account is chosen by channel. Telegram uses its phone when it has
				// one. Avito, and Telegram without a phone, use _clientUsername. All other chats
				// need a valid phone and are dropped without one.
				if (message.chatType == "telegram" && !string.IsNullOrEmpty(message.PhoneInfo.ClearingPhone))
				{
					clientAccount = message.PhoneInfo.ClearingPhone;
				}
				else if (!(message.chatType == "avito") && !(message.chatType == "telegram"))
				{
					if (!message.PhoneInfo.IsValid)
					{
						return null;
					}
					clientAccount = message.PhoneInfo.ClearingPhone;
				}
				else
				{
					clientAccount = this._clientUsername;
				}
				TransactionHelper.InTransaction(delegate(IDbTransaction tt)
				{
					innerDialog = dFactory.GetOpenedDialogByPhone(clientAccount, message.channelId, tt);
					if (innerDialog == null)
					{
						// The dialog is created only when no open dialog exists for this account
						// and channel. dialogAdded then reports it, so a request is raised at most
						// once per new dialog.
						innerDialog = new ChatDialogsFactory().AddDialog(-1L, "", message.chatType, message.channelId, "", message.Client.ID, message.Client.DisplayName, clientAccount, this._clientUsername, message.chatType, tt);
						innerDialogAdded = true;
					}
				});
				if (innerDialog != null)
				{
					result = TransactionHelper.InTransaction((IDbTransaction t) => this.InsertNewMessageInternal(message, innerDialog, mFactory, eventSlaveObjectType, container, t));
				}
			}
			if (innerDialog != null)
			{
				currentDialog = innerDialog;
				dialogAdded = innerDialogAdded;
			}
			return result;
		}

		/// <summary>
		/// Umnico messages default to text. When attachments exist, the type is taken from the
		/// first distinct attachment type only.
		/// </summary>
		protected ChatMessageInfo InsertNewMessage(WebhookMessageInfo message, ChatDialogsFactory dFactory, ChatMessagesFactory mFactory, out ChatDialogInfo currentDialog, out bool dialogAdded)
		{
			currentDialog = null;
			dialogAdded = false;
			EventSlaveObjectType messageType = EventSlaveObjectType.Message;
			List<FileLinkContainer> container = null;
			if (message.message.attachments != null && message.message.attachments.Count > 0)
			{
				switch (message.message.attachments.Select((MessageAttachmentsInfo x) => x.Type).Distinct().First())
				{
				case MessageAttachmentsType.photo:
					container = new List<FileLinkContainer>();
					messageType = EventSlaveObjectType.ImageFileLink;
					break;
				case MessageAttachmentsType.doc:
					messageType = EventSlaveObjectType.DocumentFileLink;
					break;
				case MessageAttachmentsType.video:
					messageType = EventSlaveObjectType.VideoFileLink;
					break;
				case MessageAttachmentsType.audio:
					messageType = EventSlaveObjectType.AudioFileLink;
					break;
				}
			}
			if (messageType == EventSlaveObjectType.None)
			{
				return null;
			}
			ChatDialogInfo innerDialog = null;
			ChatMessageInfo result = null;
			bool innerDialogAdded = false;
			if (message.Client != null)
			{
				// A phone is not required for clients whose display name contains "Telegram".
				// Others need a valid phone.
				if (!message.Client.DisplayName.Contains("Telegram") && !message.PhoneInfo.IsValid)
				{
					return null;
				}
				TransactionHelper.InTransaction(delegate(IDbTransaction tt)
				{
					string clientAccount = string.IsNullOrEmpty(message.PhoneInfo.ClearingPhone) ? this._clientUsername : message.PhoneInfo.ClearingPhone;
					innerDialog = dFactory.GetOpenedDialogByPhone(clientAccount, message.sa.id, tt);
					if (innerDialog == null)
					{
						innerDialog = new ChatDialogsFactory().AddDialog(-1L, "", message.sa.ChannelName, message.sa.id, "", message.Client.ID, message.Client.DisplayName, clientAccount, this._clientUsername, message.sa.type, tt);
						innerDialogAdded = true;
					}
				});
				if (innerDialog != null)
				{
					result = TransactionHelper.InTransaction((IDbTransaction t) => this.InsertNewMessageInternal(message, innerDialog, mFactory, messageType, container, t));
				}
			}
			if (innerDialog != null)
			{
				currentDialog = innerDialog;
				dialogAdded = innerDialogAdded;
			}
			return result;
		}

		/// <summary>
		/// Images are stored as a JSON list of file links. Audio, video and documents are stored as
		/// a plain text message holding the content URL. Status 99 is an inbound client message,
		/// statuses 1–3 are outgoing system messages, and other statuses store nothing.
		/// </summary>
		protected ChatMessageInfo InsertNewMessageInternal(InputMessage message, ChatDialogInfo innerDialog, ChatMessagesFactory mFactory, EventSlaveObjectType messageType, List<FileLinkContainer> container, IDbTransaction t)
		{
			ChatMessageInfo result = null;
			ClientInfo client = message.Client;
			if (client != null && innerDialog != null)
			{
				string text = message.text;
				if (container != null)
				{
					container.Add(new FileLinkContainer
					{
						Comment = message.text,
						ContentType = messageType,
						OrinalName = "",
						Url = message.content
					});
					text = JsonConvert.SerializeObject(container);
				}
				else if (messageType == EventSlaveObjectType.AudioFileLink || messageType == EventSlaveObjectType.VideoFileLink || messageType == EventSlaveObjectType.DocumentFileLink)
				{
					messageType = EventSlaveObjectType.Message;
					text = message.content;
				}
				if (message.status == 99)
				{
					result = mFactory.AddMessageForClient(innerDialog.Id, innerDialog.FilialId, innerDialog.ChannelId, client.ID, client.DisplayName, null, message.messageId, messageType, text, innerDialog.EmployeeId, innerDialog.EmployeeTitle, t);
				}
				else if (message.status == 1 || message.status == 2 || message.status == 3)
				{
					// Outgoing messages that arrive through a hook were not typed in this system,
					// so they are stored under user id int.MaxValue with the name "system" rather
					// than under any real employee.
					result = mFactory.AddMessageForUser(int.MaxValue, "system", innerDialog.Id, innerDialog.FilialId, innerDialog.ChannelId, client.ID, client.DisplayName, message.messageId, messageType, text, (ReadStatusTypes)message.status, t, "");
				}
				else
				{
					innerDialog = null;
				}
			}
			return result;
		}

		/// <summary>
		/// In v3 every media type is stored as a JSON list with a single file link. Inbound
		/// messages keep the provider's dateTime, while other kinds pass no time.
		/// </summary>
		protected ChatMessageInfo InsertNewMessageInternal(InputMessageV3 message, ChatDialogInfo innerDialog, ChatMessagesFactory mFactory, EventSlaveObjectType messageType, List<FileLinkContainer> container, IDbTransaction t)
		{
			ChatMessageInfo result = null;
			ClientInfo client = message.Client;
			if (client != null && innerDialog != null)
			{
				string text = message.text;
				if (container != null)
				{
					container.Add(new FileLinkContainer
					{
						Comment = message.text,
						ContentType = messageType,
						OrinalName = "",
						Url = message.contentUri
					});
					text = JsonConvert.SerializeObject(container);
				}
				else if (messageType == EventSlaveObjectType.AudioFileLink || messageType == EventSlaveObjectType.VideoFileLink || messageType == EventSlaveObjectType.DocumentFileLink)
				{
					text = JsonConvert.SerializeObject(new List<FileLinkContainer>
					{
						new FileLinkContainer
						{
							Comment = message.text,
							ContentType = messageType,
							OrinalName = "",
							Url = message.contentUri
						}
					});
				}
				if (message.StatusType == ReadStatusTypes.Inbound)
				{
					result = mFactory.AddMessageForClient(innerDialog.Id, innerDialog.FilialId, innerDialog.ChannelId, client.ID, client.DisplayName, message.dateTime, message.messageId, messageType, text, innerDialog.EmployeeId, innerDialog.EmployeeTitle, t);
				}
				else if (message.StatusType == ReadStatusTypes.Sent || message.StatusType == ReadStatusTypes.Delivered || message.StatusType == ReadStatusTypes.Read)
				{
					result = mFactory.AddMessageForUser(int.MaxValue, "system", innerDialog.Id, innerDialog.FilialId, innerDialog.ChannelId, client.ID, client.DisplayName, message.messageId, messageType, text, message.StatusType, t, "");
				}
				else
				{
					innerDialog = null;
				}
			}
			return result;
		}

		/// <summary>
		/// Only the first attachment is stored, whatever the count. Audio, video and documents
		/// become a text message holding its URL.
		/// </summary>
		protected ChatMessageInfo InsertNewMessageInternal(WebhookMessageInfo message, ChatDialogInfo innerDialog, ChatMessagesFactory mFactory, EventSlaveObjectType messageType, List<FileLinkContainer> container, IDbTransaction t)
		{
			ChatMessageInfo result = null;
			ClientInfo client = message.Client;
			if (client != null && innerDialog != null)
			{
				string text = message.message.text;
				if (container != null)
				{
					container.Add(new FileLinkContainer
					{
						Comment = message.message.attachments.FirstOrDefault()?.text,
						ContentType = messageType,
						OrinalName = "",
						Url = message.message.attachments.FirstOrDefault()?.url
					});
					text = JsonConvert.SerializeObject(container);
				}
				else if (messageType == EventSlaveObjectType.AudioFileLink || messageType == EventSlaveObjectType.VideoFileLink || messageType == EventSlaveObjectType.DocumentFileLink)
				{
					messageType = EventSlaveObjectType.Message;
					text = message.message.attachments.FirstOrDefault()?.url;
				}
				if (message.incoming)
				{
					result = mFactory.AddMessageForClient(innerDialog.Id, innerDialog.FilialId, innerDialog.ChannelId, client.ID, client.DisplayName, null, message.messageId, messageType, text, innerDialog.EmployeeId, innerDialog.EmployeeTitle, t);
				}
				else
				{
					// Outgoing Umnico messages are always recorded as Sent. Later delivery states
					// arrive as status updates.
					result = mFactory.AddMessageForUser(int.MaxValue, "system", innerDialog.Id, innerDialog.FilialId, innerDialog.ChannelId, client.ID, client.DisplayName, message.messageId, messageType, text, ReadStatusTypes.Sent, t, "");
				}
			}
			return result;
		}

		public List<UnreadShortInfo> GetUnreadInfoWithMaxTime(IDbTransaction transaction = null)
		{
			return TransactionHelper.InTransaction((IDbTransaction t) => new ChatMessagesFactory().GetUnreadInfoWithMaxTime(t), transaction);
		}

		public List<UnreadShortInfo> GetUnreadMessagesShortInfo(IDbTransaction transaction = null)
		{
			return TransactionHelper.InTransaction((IDbTransaction t) => new ChatMessagesFactory().GetUnreadMessagesShortInfo(t), transaction);
		}

		public List<ChatMessageInfo> GetUnreadMessagesForUser(SelectionUnreadMessagesTypes selectionType, IDbTransaction transaction)
		{
			return new ChatMessagesFactory().GetUnreadMessagesForUser(this.CurrentUserId, this.AviableFilials, selectionType, transaction);
		}

		public List<ChatMessageInfo> GetUnreadMessagesForDialogs(IEnumerable<long> dialogIds, IDbTransaction transaction)
		{
			return new ChatMessagesFactory().GetUnreadMessagesForDialogs(dialogIds, transaction);
		}

		public List<ChatMessageInfo> GetMessagesForDialog(long dialogId, DateTime afterTime, IDbTransaction transaction)
		{
			return TransactionHelper.InTransaction((IDbTransaction t) => new ChatMessagesFactory().GetMessagesForDialog(dialogId, afterTime, t), transaction);
		}

		public List<ChatMessageInfo> GetMessagesForDialog(long dialogId, long afterId, IDbTransaction transaction)
		{
			return TransactionHelper.InTransaction((IDbTransaction t) => new ChatMessagesFactory().GetMessagesForDialog(dialogId, afterId, t), transaction);
		}

		public List<ChatMessageInfo> GetMessagesForClient(long clientId, string channelId, DateTime beginTime, DateTime endTime, IDbTransaction transaction)
		{
			return TransactionHelper.InTransaction((IDbTransaction t) => new ChatMessagesFactory().GetMessagesForClient(clientId, channelId, beginTime, endTime, t), transaction);
		}

		public void MarkMessagesAsRead(List<long> ids, IDbTransaction transaction)
		{
			TransactionHelper.InTransaction(delegate(IDbTransaction t)
			{
				new ChatMessagesFactory().MarkMessagesAsRead(ids, t);
			}, transaction);
		}

		public List<ChatDialogInfo> GetDialogsByIds(List<long> ids, IDbTransaction transaction)
		{
			return new ChatDialogsFactory().GetDialogsByIds(ids, transaction);
		}

		public long GetCountUnreadMessagesForUser(SelectionUnreadMessagesTypes selectionType, IDbTransaction transaction)
		{
			return new ChatMessagesFactory().GetCountUnreadMessagesForUser(this.CurrentUserId, this.AviableFilials, selectionType, transaction);
		}

		/// <summary>
		/// The client name is copied into both dialogs and messages, so both are rewritten in one
		/// transaction to keep them in step.
		/// </summary>
		public void ChangeClientFio(long clientId, string newName, IDbTransaction transaction)
		{
			TransactionHelper.InTransaction(delegate(IDbTransaction t)
			{
				SqlCommand dialogsCommand = new SqlCommand("update ChatDialogs set DialogClientFio = @newName where DialogClientId = @clientId", t.Connection as SqlConnection)
				{
					Transaction = (t as SqlTransaction)
				};
				dialogsCommand.Parameters.AddWithValue("@newName", newName);
				dialogsCommand.Parameters.AddWithValue("@clientId", clientId);
				dialogsCommand.ExecuteNonQuery();
				SqlCommand messagesCommand = new SqlCommand("update ChatMessages set DialogClientFio = @newName where DialogClientId = @clientId", t.Connection as SqlConnection)
				{
					Transaction = (t as SqlTransaction)
				};
				messagesCommand.Parameters.AddWithValue("@newName", newName);
				messagesCommand.Parameters.AddWithValue("@clientId", clientId);
				messagesCommand.ExecuteNonQuery();
			}, transaction);
		}

		/// <summary>
		/// Returns the new dialog only when none is open for this account and channel. Otherwise it
		/// returns null and hands back the existing dialog through currentDialog.
		/// </summary>
		public static ChatDialogInfo AddDialog(long userId, string userName, string channel, string channelId, long clientId, string clientName, string clientAccount, string clientUserName, [NotNull] IDbTransaction transaction, out ChatDialogInfo currentDialog)
		{
			ChatDialogInfo result = null;
			currentDialog = null;
			ChatDialogInfo innerCurrentDialog = null;
			TransactionHelper.InTransaction(delegate(IDbTransaction t)
			{
				innerCurrentDialog = new ChatDialogsFactory().GetOpenedDialogByPhone(clientAccount, channelId, t);
				if (innerCurrentDialog == null)
				{
					result = new ChatDialogsFactory().AddDialog(userId, userName, channel, channelId, "", clientId, clientName, clientAccount, clientUserName, "-1", t);
				}
			}, transaction);
			if (innerCurrentDialog != null)
			{
				currentDialog = innerCurrentDialog;
			}
			return result;
		}

		public ChatDialogInfo AddDialog(string channel, string channelId, long clientId, string clientName, string clientAccount, [NotNull] IDbTransaction transaction, out ChatDialogInfo currentDialog)
		{
			return ChatManager.AddDialog(this.CurrentUserId, this.CurrentUserName, channel, channelId, clientId, clientName, clientAccount, this._clientUsername, transaction, out currentDialog);
		}

		public static ChatManager Instance { get; private set; }

		public bool ChatActive { get; private set; }

		public bool ChatEnabled { get; private set; }

		public long CurrentUserUnreadCount { get; private set; }

		/// <summary>
		/// Background loop that refreshes the current user's unread count every 3 seconds. It never
		/// ends on its own and stops only when the thread is aborted.
		/// </summary>
		protected void LoadMessages()
		{
			while (true)
			{
				long currentUserUnreadCount = 0L;
				Exception ex = null;
				ExceptionsEater.TryCallDefault(delegate
				{
					TransactionHelper.InTransaction(delegate(IDbTransaction t)
					{
						// On failure the count stays 0, so a database error shows as "no unread
						// messages" until the next successful poll.
						currentUserUnreadCount = this.GetCountUnreadMessagesForUser(SelectionUnreadMessagesTypes.CurrentUserOrFreedomMessages, t);
					});
				}, out ex);
				// _locker guards the published count that other threads read.
				lock (this._locker)
				{
					this.CurrentUserUnreadCount = currentUserUnreadCount;
				}
				Thread.Sleep(3000);
			}
		}

		/// <summary>
		/// The worker starts only for a real user (id above 0) with the chat active. Each call
		/// creates a new thread without stopping a previous one.
		/// </summary>
		public void StartWorker()
		{
			if (this.CurrentUserId > 0 && this.ChatActive)
			{
				this._worker = new Thread(LoadMessages);
				this._worker.Start();
			}
		}

		/// <summary>
		/// Initialises the default channel of the first enabled provider, in the order Wazzup24,
		/// Teletype, Umnico. Errors come back as errorText, not exceptions. ChatActive is the
		/// return value.
		/// </summary>
		public bool CheckChatActive(out List<ChannelInfo> channels, out string errorText)
		{
			channels = null;
			errorText = "";
			this.ChatActive = false;
			Exception ex = null;
			List<ChannelInfo> localResult = null;
			ExceptionsEater.TryCallDefault(delegate
			{
				if (Integration.Config.Wazzap24_Enabled == "1")
				{
					if (!DRADELIN.Base.Integration.Wazzup24.Manager.InitDefaultChannel(out localResult, out ex))
					{
						if (ex == null)
						{
							ex = new Exception("неизвестная ошибка инициализации канала WhatsApp по умолчанию");
						}
						throw ex;
					}
					this.ChatActive = true;
				}
				else if (Integration.Config.Teletype_Enabled == "1")
				{
					if (!DRADELIN.Base.Integration.Teletype.Manager.InitDefaultChannel(out localResult, out ex))
					{
						if (ex == null)
						{
							ex = new Exception("неизвестная ошибка инициализации канала Teletype по умолчанию");
						}
						throw ex;
					}
					this.ChatActive = true;
				}
				else if (Integration.Config.Umnico_Enabled == "1")
				{
					this.ChatActive = true;
					if (!DRADELIN.Base.Integration.Umnico.Manager.InitDefaultWhatsappChannel(out localResult, out ex))
					{
						if (ex == null)
						{
							ex = new Exception("неизвестная ошибка инициализации канала Umnico по умолчанию");
						}
						throw ex;
					}
					this.ChatActive = true;
				}
			}, out ex);
			if (ex != null)
			{
				errorText = ex.Message;
			}
			channels = localResult;
			return this.ChatActive;
		}

		/// <summary>
		/// Replaces the singleton. The previous instance's worker is stopped first. Chat is enabled
		/// only when a provider is on, the user id is positive, and the adding access level for
		/// chat dialogs is at least 10000. Errors are returned in error.
		/// </summary>
		public static ChatManager InitSession(long userId, string userName, List<long> aviableFilials, bool startWorker, out string error)
		{
			ChatManager.Instance?.Dispose();
			ChatManager.Instance = null;
			error = "";
			try
			{
				ChatManager.Instance = new ChatManager(userId, userName, aviableFilials);
				if (Integration.Config.Wazzap24_Enabled == "1" || Integration.Config.Teletype_Enabled == "1" || Integration.Config.Umnico_Enabled == "1")
				{
					if (ChatManager.Instance?.CurrentUserId > 0 && ModuleManager.Instance != null && (int)ModuleManager.Instance.GetDataAddingAccessLevel(BaseObjectTypes.ChatDialog) >= 10000)
					{
						ChatManager.Instance.ChatEnabled = true;
					}
				}
				if (ChatManager.Instance.ChatEnabled)
				{
					// Channel initialisation errors go into error, but the worker is still started
					// if requested. StartWorker itself checks ChatActive.
					ChatManager.Instance.CheckChatActive(out var _, out error);
					if (startWorker)
					{
						ChatManager.Instance.StartWorker();
					}
				}
			}
			catch (Exception ex)
			{
				error = ex.Message;
			}
			return ChatManager.Instance;
		}

		/// <summary>
		/// Stops the polling thread with Thread.Abort. Any exception from stopping it is swallowed.
		/// </summary>
		public void Dispose()
		{
			try
			{
				if (this._worker != null)
				{
					this._worker.Abort();
					this._worker = null;
				}
			}
			catch
			{
			}
		}
	}
}
