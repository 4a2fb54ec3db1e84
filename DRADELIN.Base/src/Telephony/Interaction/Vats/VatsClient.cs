/*
 * Turns telephony events into stored phone call records. ProcessTelephonyMessageAsync checks the
 * event type, deserializes the JSON payload and sends it to a handler for call, summary or
 * recording events. Each handler does its database work inside TransactionHelper transactions
 * through PhoneCallsFactory. Call events find the stored call or call leg by call id, merge
 * numbers and state into it, or create a new call with a bound client and maybe an auto-created
 * request. Work that must not roll back the call update, such as notification cleanup and linking
 * missed calls, runs after the transaction commits. When a Cache is given, every stage writes
 * begin and end timing entries to it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Tortalor.Aquilon2.Core.BaseInfo;
using MangoCalls;
using MangoCalls.Common;
using MangoCalls.Dto;
using MangoCalls.Model;
using System.Data;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Common.Utils.Logging;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Modules.Configs.Requests;
using DRADELIN.Base.Modules.Configs.Telephony;
using DRADELIN.Base.Notifications;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Telephony.Extensions;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.WPF.Utils.Annotations;
using DRADELIN.Phone;
using DRADELIN.Base.Strategy;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Requests;

namespace DRADELIN.Base.Telephony.Interaction.Vats
{
	/// <summary>
	/// Holds no state between messages apart from the factory and the optional Cache, so one
	/// instance can process a stream of events one after another.
	/// </summary>
	public class VatsClient
	{
		/// <summary>
		/// Callback window used by PostCallProcessing. An outgoing call that connects less than 20
		/// minutes after a missed call was disconnected counts as a plain callback. For example, a
		/// missed call disconnected at 10:00 and called back at 10:15 gives 15 minutes, so
		/// CallbackCode is set without LongestRecallFlag.
		/// </summary>
		private const int MinutesForCallback = 20;

		/// <summary>
		/// One factory instance, created with the client, does every call lookup, create, modify
		/// and delete in this class.
		/// </summary>
		private PhoneCallsItemsFactory PhoneCallsFactory { get; } = new PhoneCallsItemsFactory();

		/// <summary>
		/// With this constructor Cache stays null, and every Cache?. call below then does nothing,
		/// so no timing log is kept.
		/// </summary>
		public VatsClient()
		{
		}

		public VatsClient(CallsServeCache cache)
		{
			Cache = cache;
		}

		/// <summary>
		/// Every use is null-conditional, so a missing cache only turns off the begin/end message
		/// log and never changes how calls are processed.
		/// </summary>
		private CallsServeCache Cache { get; set; }

		/// <summary>
		/// Applies one call event's state and timestamp to a stored call. For Mirerel the incoming
		/// state always replaces the stored one. For other providers the state only moves forward
		/// in enum order, so a late or repeated event cannot move a call back. For example,
		/// Connected arriving after Disconnected leaves the state at Disconnected.
		/// </summary>
		private static void StateSetter(PhoneCall phoneCall, CallRecord record, CallState state)
		{
			if (phoneCall == null)
				throw new ArgumentNullException(nameof(phoneCall));
			if (record == null)
				throw new ArgumentNullException(nameof(record));

			if (record.ProviderType == ProviderType.Mirerel)
				phoneCall.CallState = state;
			else if (phoneCall.CallStateSh < (short)state)
				phoneCall.CallState = state;
			
			// The timestamps below are written whatever the outcome of the state check above. A
			// Connected event that arrives after Disconnected keeps the state at Disconnected but
			// still updates ConnectedDateTime.
			switch (state)
			{
				case CallState.Appeared:
					// A new Appeared event clears ConnectedDateTime, so a call that rings again
					// shows no connection until a later Connected event sets one.
					phoneCall.AppearedDateTime = record.CallDateTime;
					phoneCall.ConnectedDateTime = null;
					break;

				case CallState.Connected:
					phoneCall.ConnectedDateTime = record.CallDateTime;
					break;

				case CallState.Disconnected:
					phoneCall.DisconnectedDateTime = record.CallDateTime;
					phoneCall.DisconnectReasonCode = record.DisconnectReasonInt;
					break;
			}
		}

		/// <summary>
		/// Finds a filial code from line-number aliases. The extension is tried first and the line
		/// number is used only if the extension gives no MainFilial. The method returns -1 when
		/// neither resolves. Example: extension empty and the line alias has MainFilial 5, so the
		/// result is 5.
		/// </summary>
		private static long GetDefaultFilialForCall(string extentionNumber, string lineNumber)
		{
			long? filialCode = null;

			if (!string.IsNullOrEmpty(extentionNumber))
				filialCode = LineNumbersManager.GetLineNumberAlias(extentionNumber)?.MainFilial;

			if (!filialCode.HasValue && !String.IsNullOrEmpty(lineNumber))
				filialCode = LineNumbersManager.GetLineNumberAlias(lineNumber)?.MainFilial;

			if (!filialCode.HasValue)
				return -1;

			return filialCode.Value;
		}

		/// <summary>
		/// Uses the same lookup order as GetDefaultFilialForCall, but writes the result into the
		/// call. When no alias resolves, the call's filial code and name stay as they were. A
		/// filial with no buffered title gets an empty name.
		/// </summary>
		public static void FilialSetter(PhoneCall call,string extentionNumber,string lineNumber,string callingMethod)
		{
			long? filialCode = null;

			if (!string.IsNullOrEmpty(extentionNumber))
				filialCode = LineNumbersManager.GetLineNumberAlias(extentionNumber)?.MainFilial;

			if (!filialCode.HasValue && !String.IsNullOrEmpty(lineNumber))
				filialCode = LineNumbersManager.GetLineNumberAlias(lineNumber)?.MainFilial;

			if(filialCode.HasValue)
			{
				call.FilialCode = filialCode.Value;
				call.FilialName = FilialsFactory.GetFilialTitleFromBuffer(filialCode.Value)??"";
			}
		}

		/// <summary>
		/// Entry point for one telephony event. A null message has a null type and falls into the
		/// default branch, so it throws NotSupportedException, the same as any unknown type. The
		/// returned value is the handler's result; call events return false when processing failed.
		/// </summary>
		public async Task<bool?> ProcessTelephonyMessageAsync(MangoEvent message, CancellationToken ct)
		{
			bool? result = null;

			Cache?.AddMessageToLog(nameof(ProcessTelephonyMessageAsync) + "-begin", message);

			var beginTime = DateTime.Now;

			Logger.Instance.Info($"{nameof(VatsClient)} {nameof(ProcessTelephonyMessageAsync)} messageType = {message?.Type}, messageJson = {message?.JsonValue}");

			try
			{
				// Runs before the event is stored and catches its own exceptions, so a redirect
				// problem never stops the event from being processed.
				ForceRedirect(message);

				switch (message?.Type)
				{
					case MangoEventType.Call:
						result = await ProcessCallAsync(message.JsonValue.Deserialize<CallRecord>(), ct);
						break;

					case MangoEventType.Summary:
						result = await ProcessSummaryAsync(message.JsonValue.Deserialize<MangoCalls.Model.CallSummary>(), ct);
						break;

					case MangoEventType.Recording:
						result = await ProcessRecordingAsync(message.JsonValue.Deserialize<TalkRecording>(), ct);
						break;

					default:
						throw new NotSupportedException();
				}
			}
			catch (SqlException e)
			{
				Logger.Instance.Warning("VatsClient ProcessTelephonyMessageAsync SqlException occurs in message " + message?.JsonValue, e);

				if (e.Number == -2)
					result = null;
				throw;
			}

			Cache?.AddMessageToLog(nameof(ProcessTelephonyMessageAsync) + "-end", message, (DateTime.Now - beginTime).TotalSeconds, result);

			return result;
		}

		/// <summary>
		/// Only acts when Config.RegKey equals the configured key in the condition, and only for
		/// Call events. An incoming, non-inner call in state "Appeared" whose caller has a clearing
		/// number is sorted into a client category. It is then redirected to the group that
		/// GetGroupNumber gives for the line it came in on. All failures are written to the user
		/// log and never thrown.
		/// </summary>
		protected void ForceRedirect(MangoEvent message)
		{
			if (Config.RegKey == "<REGISTRATION_KEY>")
			{
				if (message != null && message.Type == MangoEventType.Call)
				{
					UserLogManager.Instance.AddMessageLog("проверка телефонии", UserActionType.Action, message.JsonValue, "");
					try
					{
						
						var callRecord = message.JsonValue.Deserialize<CallRecord>();
						
						if (
							callRecord.Direction == CallDirections.Input
							&& !callRecord.IsInner
							&& callRecord.CallState == "Appeared")
						{
							if (!String.IsNullOrEmpty(callRecord.PhoneFrom?.ClearingNumber?.Item1.Number))
							{
								UserLogManager.Instance.AddMessageLog("проверка телефонии: callRecord", UserActionType.Action, Newtonsoft.Json.JsonConvert.SerializeObject(callRecord), callRecord.PhoneFrom?.ClearingNumber?.Item1.Number,"","");
								

								string grp;
								string CID = "new";
								// Looks up the most recent client with this primary phone number.
								// If none is found, the category stays "new".
								ClientInfo cl = ClientItemsFactory.GetLastClientByClearingPrimaryPhoneNumber(callRecord.PhoneFrom.ClearingNumber.Item1.Number, "", "");

								if (cl != null)
								{
									long PropItemID = 0;

									// Reads the first column of the client's newest row in
									// items_16; only that first row is used.
									string str = "select property_1_48 from items_16 where property_1_11 = @clientId order by CreationDate desc";
									SqlConnection conn = new SqlConnection(ConfigSettings.ConnectionString);

									conn.Open();
									SqlCommand cmd = new SqlCommand(str, conn);
									cmd.Parameters.AddWithValue("@clientId", cl.ID);
									var reader = cmd.ExecuteReader();


									if (reader.HasRows)
									{
										reader.Read();
										PropItemID = Convert.ToInt64(reader[0]);
									}
									else PropItemID = long.MinValue;

									reader.Close();
									conn.Close();

									// Maps the stored value to a category: no row gives "new",
									// values below 8 give "inprogress", 8, 11 or 18 give
									// "dogovor", and anything else gives "old". For example, 5
									// gives "inprogress", 11 gives "dogovor" and 9 gives "old".
									if(PropItemID==long.MinValue) CID = "new";
									else if (PropItemID < 8) CID = "inprogress";
									else if ((PropItemID == 8) || (PropItemID == 11) || (PropItemID == 18)) CID = "dogovor";
									else CID = "old";

								}
								
								grp = GetGroupNumber(callRecord.LineNumberOrigin, CID);
								
								// An empty group means the line or category has no mapping, so the
								// call is left where it is.
								if (!String.IsNullOrEmpty(grp))
								{
									// No redirect is made when the call is already on the target
									// extension, so a repeated Appeared event does not redirect a
									// call that is already in place.
									if (grp != callRecord.UserExtension)
									{
										string errMessage = "";

										UserLogManager.Instance.AddMessageLog("проверка телефонии: редирект", UserActionType.Action, Newtonsoft.Json.JsonConvert.SerializeObject(callRecord), callRecord.LineNumberOrigin + ":" + callRecord.PhoneFrom?.ClearingNumber?.Item1.Number + ":" + CID + ":" + grp,"","");
										// RedirectCallMango reports failure through its return
										// value and errMessage instead of throwing, so the failure
										// is logged here.
										if (!MangoCalls.IPClient.RedirectCallMango(callRecord, grp, out errMessage))
											UserLogManager.Instance.AddErrorLog("проверка телефонии: ошибка редиректа", errMessage, Newtonsoft.Json.JsonConvert.SerializeObject(callRecord));
									}
								}
							}
						}
					}
					catch (Exception ex)
					{
						UserLogManager.Instance.AddErrorLog("проверка телефонии", ex, message.JsonValue);
					}
				}
			}
		}

		/// <summary>
		/// Picks a target group from the line number the call came in on and the client category
		/// set in ForceRedirect. Several line keys share a mapping table. It returns an empty
		/// string when the line is not listed or the category matches no case, and the caller then
		/// does not redirect.
		/// </summary>
		protected string GetGroupNumber(string companyPhone, string clientGroupId)
		{
			string grp = "";
			switch (companyPhone)
			{
				case "70000000001":
				case "user2@pbx.example":
				case "70000000002":
				case "user5@pbx.example":
					switch (clientGroupId)
					{
						case "new":
							grp = "202"; break;
						case "inprogress":
							grp = "202"; break;
						case "dogovor":
							grp = "203"; break;
						case "old":
							grp = "202"; break;
					}
					break;

				case "70000000003":
				case "sip:user6@pbx.example":

					switch (clientGroupId)
					{
						case "new":
							grp = "202"; break;
						case "inprogress":
							grp = "202"; break;
						case "dogovor":
							grp = "203"; break;
						case "old":
							grp = "202"; break;
					}
					break;

				case "70000000004":
				case "user10@pbx.example":
					switch (clientGroupId)
					{
						case "new":
							grp = "202"; break;
						case "inprogress":
							grp = "401"; break;
						case "dogovor":
							grp = "402"; break;
						case "old":
							grp = "401"; break;
					}
					break;

				case "70000000005":
				case "user7@pbx.example":
				case "70000000006":

					switch (clientGroupId)
					{
						case "new":
							grp = "202"; break;
						case "inprogress":
							grp = "401"; break;
						case "dogovor":
							grp = "402"; break;
						case "old":
							grp = "401"; break;
					}
					break;

				case "70000000007":
				case "70000000008":
				case "user13@pbx.example":
					switch (clientGroupId)
					{
						case "new":
							grp = "202"; break;
						case "inprogress":
							grp = "301"; break;
						case "dogovor":
							grp = "301"; break;
						case "old":
							grp = "301"; break;
					}
					break;

				case "70000000009":
				case "user9@pbx.example":
				case "70000000010":

					switch (clientGroupId)
					{
						case "new":
							grp = "202"; break;
						case "inprogress":
							grp = "501"; break;
						case "dogovor":
							grp = "501"; break;
						case "old":
							grp = "501"; break;
					}
					break;

				case "70000000011":
				case "70000000012":
				case "user19@pbx.example":
					switch (clientGroupId)
					{
						case "new":
							grp = "701"; break;
						case "inprogress":
							grp = "701"; break;
						case "dogovor":
							grp = "701"; break;
						case "old":
							grp = "701"; break;
					}
					break;

				case "70000000013":
					switch (clientGroupId)
					{
						case "new":
							grp = "701"; break;
						case "inprogress":
							grp = "701"; break;
						case "dogovor":
							grp = "701"; break;
						case "old":
							grp = "701"; break;
					}
					break;

				case "70000000014":
				case "user8@pbx.example":

					switch (clientGroupId)
					{
						case "new":
							grp = "601"; break;
						case "inprogress":
							grp = "601"; break;
						case "dogovor":
							grp = "601"; break;
						case "old":
							grp = "601"; break;
					}
					break;
			}
			return grp;

		}

		/// <summary>
		/// Attaches a talk recording to its stored call. How the call is found depends on the
		/// provider: Mirerel matches by call id only, MangoOffice by call id with a null extension,
		/// and Uis and any other provider by call id plus extension.
		/// </summary>
		private async Task<bool?> ProcessRecordingAsync(TalkRecording recording, CancellationToken ct)
		{
			// A null recording is logged and thrown before any transaction is opened.
			if (recording == null)
			{
				Logger.Instance.Warning("VatsClient ProcessRecordingAsync null == recording");
				throw new ArgumentNullException(nameof(recording));
			}

			Cache?.AddMessageToLog(nameof(ProcessRecordingAsync) + "-begin", recording);

			var beginTime = DateTime.Now;

			bool result = await TransactionHelper.InTransactionAsync(async (t, c) =>
			{
				PhoneCall call = null;

				switch (recording.ProviderType)
				{
					case ProviderType.Mirerel:
						call = await PhoneCallsFactory.GetItemForCallAsync(recording.Callid, t, c);
						break;

					case ProviderType.MangoOffice:
						call = await PhoneCallsFactory.GetItemForCallAndExtensionAsync(recording.Callid, null, t, c);
						break;

					case ProviderType.Uis:
					default:
						call = await PhoneCallsFactory.GetItemForCallAndExtensionAsync(recording.Callid, recording.Extension, t, c);
						break;
				}

				// An unknown call is logged and reported as handled (true), so a recording for a
				// call that was never stored does not make the event fail.
				if (call == null)
				{
					Logger.Instance.Warning("VatsClient ProcessRecordingAsync null == call (callId = " + recording.Callid + ", Ext = " + recording.Extension + ")");

					return true;
				}

				// The recording object is changed and then written back through call.Recording
				// before saving, so the updated values reach the stored call.
				var cd = call.Recording;

				cd.RecordingId = recording.RecordingId;
				// When the event has no recording data, ExternalReference is set to null, clearing
				// any link stored earlier.
				cd.ExternalReference = recording.RecordingData == null ? null : new RecordingLink
				{
					Link = recording.RecordingData.Link
						,
					Hash = recording.RecordingData.Hash
						,
					Duration = recording.RecordingData.Duration
						,
					Size = recording.RecordingData.Size
				};

				// Provider values other than these three throw inside the transaction, which makes
				// the whole recording update fail.
				switch (recording.ProviderType)
				{
					case ProviderType.MangoOffice:
						cd.ProviderType = TelephonyProvider.Mango;
						break;

					case ProviderType.Uis:
						cd.ProviderType = TelephonyProvider.Uis;
						break;

					case ProviderType.Mirerel:
						cd.ProviderType = TelephonyProvider.Mirerel;
						break;

					default:
						throw new NotSupportedException();
				}

				// A start event fills StartTime and a completed event fills EndTime. Each event
				// changes only its own side, so the two events can arrive in either order.
				if (recording.Completed)
					cd.EndTime = recording.DateTime;
				else
					cd.StartTime = recording.DateTime;

				call.Recording = cd;

				await PhoneCallsFactory.ModifyAsync(call, t, c);

				return true;
			}, ct: ct);

			Cache?.AddMessageToLog(nameof(ProcessRecordingAsync) + "-end", recording, (DateTime.Now - beginTime).TotalSeconds, result);

			return result;
		}
		

		private async Task<bool?> ProcessSummaryAsync(MangoCalls.Model.CallSummary summary, CancellationToken ct)
		{
			// A null summary is logged and thrown before any transaction is opened.
			if (summary == null)
			{
				Logger.Instance.Warning("VatsClient ProcessSummaryAsync null == summary");
				throw new ArgumentNullException(nameof(summary));
			}

			Cache?.AddMessageToLog(nameof(ProcessSummaryAsync) + "-begin", summary);

			var beginTime = DateTime.Now;

			// Filled only when the transaction stores the summary. A null value here skips the
			// cleanup transaction after the commit.
			string entryId = null;

			bool result = await TransactionHelper.InTransactionAsync(async (t, c) =>
			{
				// A missed-call record that already exists for this entry id means the summary was
				// already handled. Returning true here keeps a duplicate summary from creating a
				// second record.
				var en = await PhoneCallsFactory.GetMissedItemForEntryAsync(summary.EntryId, t, c);

				PhoneCall phoneCall = null;

				if (en != null)
					return true;

					Logger.Instance.Debug($"VatsClient ProcessSummaryAsync processing call summary {Environment.NewLine}" + summary.Serialize());

					// For this provider type the entry id is also looked up as a call id. An
					// existing call that reached Connected and has an extension was answered, so
					// the summary is dropped. Otherwise the call is reused and its line number is
					// given to the summary.
					if (summary.ProviderTypeLong == 2)
					{
						phoneCall = await PhoneCallsFactory.GetItemForCallAsync(summary.EntryId, t, c);

						if (phoneCall != null)
						{
							if (phoneCall.CallState >= CallState.Connected && !string.IsNullOrEmpty(phoneCall.UserExtensionStr))
								return true;

							summary.LineNumber = phoneCall.LineNumberStr;
						}
					}

					// No reusable call, so a new incoming call is built: filial from the aliases,
					// client from the caller's clearing number (created if needed), then links to
					// the client's objects and possibly an auto-created request.
					if (phoneCall == null)
				{
					phoneCall = PhoneCallsFactory.Create();
					phoneCall.CallDirection = CallDirections.Input;

					Logger.Instance.Debug("VatsClient ProcessSummaryAsync new call created");

					FilialSetter(phoneCall, summary.UserExtension, summary.LineNumber, "ProcessSummaryAsync");

					ClientInfo client = await Task.Run(
					() => ClientItemsFactory.GetOrCreateClientByClearingPhoneNumberSafe(summary.From?.ClearingNumber?.ToClearingNumber(), "", "", t));

					if (client == null)
						Logger.Instance.Warning("VatsClient ProcessSummaryAsync null == client");

					phoneCall.LineNumberStr = summary.LineNumberForMnemonic;

					phoneCall.Client = client;

					if (client != null)
					{
						var callLinkObjects = await System.Threading.Tasks.Task.Run(() => StrategyHelper.Instance.GetClientsObjectsForCallLink(client.ID, t));

						phoneCall.ContractDto = callLinkObjects.Item3;
						phoneCall.RequestDto = callLinkObjects.Item2;
						phoneCall.LinkedBaseObjectType = callLinkObjects.Item1;

						var filial = phoneCall.FilialCode;

						// The call has no filial yet when FilialSetter found no alias, so the
						// request gets the default lookup's result, which may be -1.
						if (filial <= 0)
							filial = GetDefaultFilialForCall(summary.UserExtension,
																summary.LineNumber);

						CreateRequestToCall(MethodName: @"ProcessSummaryAsync", call: phoneCall, client: client, filialId: filial, transaction: t);
					}
					else
					{
						// With no client, the -1 codes and the None type mark the call as having
						// no linked contract or request.
						phoneCall.ContractCode = -1;
						phoneCall.ContractName = "";
						phoneCall.RequestCode = -1;
						phoneCall.RequestName = "";
						phoneCall.LinkedBaseObjectType = BaseObjectTypes.None;
					}

					phoneCall.CreatedDateTime = DateTime.Now;
				}
				else
				{
					// A reused call is given a filial only when it has none, so a filial set
					// earlier is kept.
					if (phoneCall.FilialCode <= 0)
						FilialSetter(phoneCall, summary.UserExtension, summary.LineNumber, "ProcessSummaryAsync:not null");

				}

				// New or reused, the record is rewritten as a missed incoming call: no call id, no
				// extension, no callee number, and state Disconnected. The times come from the
				// summary.
				phoneCall.EntryId = summary.EntryId;
				phoneCall.CallId = "";
				phoneCall.FromNumberRecord = summary.From;
				phoneCall.ToNumberRecord = null;
				phoneCall.UserExtensionStr = "";
				phoneCall.CallDirection = CallDirections.Input;
				phoneCall.CallStateProcessed = CallState.Disconnected;
				phoneCall.CallState = CallState.Disconnected;
				phoneCall.AppearedDateTime = summary.AppearedDateTime;
				phoneCall.DisconnectedDateTime = summary.DisconnectedDateTime;
				phoneCall.DisconnectReasonCode = summary.DisconnectReasonLong;

					// ModifyOrAddAsync both inserts the new call and updates the reused one.
					await PhoneCallsFactory.ModifyOrAddAsync(phoneCall, t, c);

					Logger.Instance.Debug($"{nameof(VatsClient)} {nameof(ProcessSummaryAsync)} modify call id = {phoneCall?.Id ?? -1}");

					entryId = phoneCall.EntryId;

					// The missed-call notification goes to the call's filial and the configured
					// manager roles. It is skipped when the filial is unknown. Errors are caught
					// and logged, so they do not roll back the stored call.
					if (phoneCall.FilialCode > 0)
					{
						Exception notificationException = await ExceptionsEater.TryCallDefaultAsync(async cc =>
						{
							await System.Threading.Tasks.Task.Run(() =>
							{
								ClientSession.Instance.NotificationManager.UpdateEventNotification(notification: null, baseObject: phoneCall,
										client: null,
										comment: "Пропущенный звонок",
										users: null,
										branches: new List<long> { phoneCall.FilialCode },
										customRoles: DRADELIN.Base.Modules.Configs.Telephony.TelephonyConfig.Instance.ManagerUserRoleIds.ToList(),
										notificationTime: DateTime.UtcNow,
										type: NotificationEventTypes.MissedCall,
										transaction: t);
							}, cc);
						}, ct);

						if (notificationException != null)
							Logger.Instance.Warning("VatsClient ProcessSummaryAsync null != ex", notificationException);
					}

				return true;
			}, ct: ct);

			// After the commit, a second transaction marks every call of this entry that is still
			// not disconnected as Disconnected, with reason code int.MaxValue. It runs separately,
			// so a failure here is logged and does not undo the stored summary.
			if (!string.IsNullOrEmpty(entryId))
			{
				Exception e = await ExceptionsEater.TryCallDefaultAsync(async (cc) =>
				{
					await TransactionHelper.InTransactionAsync(async (t, c) =>
					{
						var calls = (await PhoneCallsFactory.GetNonDisconnectedItemsForEntryAsync(entryId, t, c));

						foreach (var call in calls)
						{
							call.CallState = CallState.Disconnected;
							call.DisconnectReasonCode = int.MaxValue;

							await PhoneCallsFactory.ModifyAsync(call, t, c);
						}
					}, ct: cc);
				}, ct);

				if (e != null)
					Logger.Instance.Warning("VatsClient ProcessSummaryAsync null != ex", e);
			}
			 
			Cache?.AddMessageToLog(nameof(ProcessSummaryAsync) + "-end", summary, (DateTime.Now - beginTime).TotalSeconds, result);

			return result;
		}

		

		/// <summary>
		/// May create a request for an incoming call and link the call to it. It runs only when the
		/// call has no request and no contract (both codes &lt;= 0), has a line number, and the
		/// configuration allows it. Any exception, for example DealTypesBuffer being empty when
		/// First() is called, is written to the user log, and the call is left unlinked.
		/// </summary>
		private void CreateRequestToCall(string MethodName, PhoneCall call, ClientInfo client, long filialId, IDbTransaction transaction)
		{
			var beginTime = DateTime.Now;

			Cache?.AddMessageToLog(nameof(CreateRequestToCall) + "-begin", call);

			bool requestByCallCreated = false;

			try
			{
				if (call.RequestCode <= 0 && call.ContractCode <= 0 &&
					call.CallDirection == CallDirections.Input &&
					!String.IsNullOrEmpty(call.LineNumberStr) &&
					RequestsConfig.Instance.CreateRequestByInputCall)
				{
					// With the "only first request" option set, a client who already has requests
					// gets none from the call. This return also skips the end timing entry.
					if (RequestsConfig.Instance.CreateOnlyFirstRequestByInputCall && client.CountRequest > 0)
						return;

					// An empty setting allows every line. Otherwise the call's line must equal one
					// of the trimmed comma-separated entries: with " 100, 200", line "200"
					// matches. A setting made only of commas gives no entries, so no request is
					// created.
					var linesArray = RequestsConfig.Instance.CreateRequestByInputCall_Text.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);

					if (string.IsNullOrEmpty(RequestsConfig.Instance.CreateRequestByInputCall_Text)
						|| (linesArray.Length != 0
						&& linesArray.Select(x => x.Trim()).Count(x => x == call.LineNumberStr) > 0)
					)
					{
						#region

						// Runs inside the caller's transaction, so the request and the counter
						// update commit or roll back with the call itself.
						var request = TransactionHelper.InTransaction(((t) =>
						{
							var reqFactory = new RequestItemsFactory();

							var req = reqFactory.AddRequest(t);

							req.RequestCreationMethod = ObjectCreationMethods.FromCallAuto;

							// The first deal type in the buffer is the default; its sales steps
							// are cloned so the request does not share them with the buffer.
							var defaultType = DRADELIN.Base.Requests.Config.DealTypesBuffer.Values.First();

							req.InitBigDataItem(t);
							req.SetSalesSteps(defaultType.SalesSteps.CloneInfo());
							req.DealTypeId = defaultType.ItemID;

							req.Client = client;
							req.Phones = client?.Phones;
							req.SourcePhoneClearingNumber = call.GetExternalNumber().ToClearingNumber();

							req.ReminderTime = DateTime.UtcNow;

							// The request source is the line alias, then the raw line number, then
							// fixed placeholder text when both are empty.
							var alias = LineNumbersManager.GetAlias(call.LineNumberStr);

							if (string.IsNullOrEmpty(alias))
								alias = call.LineNumberStr;

							if (string.IsNullOrEmpty(alias))
								alias = "Неизвестный источник";

							req.Source = alias;

							req.FilialId = filialId;

							// With no usable filial, the first buffered filial is used, or -1 when
							// the buffer is empty.
							if (req.FilialId <= 0)
								req.FilialId = DRADELIN.Base.Filials.Config.FilialsBuffer.Values.FirstOrDefault()?.ID ?? -1;

							req.ManagerId = -1;
							req.LastManagerId = -1;

							req.UpdateBigData(t);
							if (!req.DBItem.Update(t))
								throw new SimpleErrorMessageException("update request fail");

							// The client's CountRequest column is found by property id and
							// incremented in SQL, so a later CreateOnlyFirstRequestByInputCall
							// check sees this request.
							long CountRequestID = CoreValues.GetPropertyId(ClientItemsFactory.ClientsTableId, "CountRequest");

							string updateCountSql = @"update items_15 set " + $@"property_1_{CountRequestID} = property_1_{CountRequestID} + 1 " + $@"where id = {client.ID}";

							OBBELOR.Libs.DB.Exec.ExecuteNoQuery(updateCountSql, (SqlTransaction)t);
							return req;
						}), transaction);

						#endregion

						// The new request replaces any contract link and becomes both the linked
						// and the opened object of the call.
						call.Request = request;
						call.ContractDto = null;
						call.LinkedBaseObjectType = BaseObjectTypes.Request;
						call.OpenedBaseObjectType = BaseObjectTypes.Request;

						requestByCallCreated = true;

					}

				}
			}
			catch (Exception e)
			{
				UserLogManager.Instance.AddErrorLog("телефония: ошибка автоматического добавления заявки из звонка", e, call.Id.ToString());
			}

			Cache?.AddMessageToLog(nameof(CreateRequestToCall) + "-end", call, (DateTime.Now - beginTime).TotalSeconds, requestByCallCreated);
		}

		/// <summary>
		/// Catches every exception from call handling, logs it and returns false, so one bad call
		/// event does not throw out of ProcessTelephonyMessageAsync.
		/// </summary>
		private async Task<bool?> ProcessCallAsync(CallRecord record, CancellationToken ct)
		{
			bool? result = null;

			Cache?.AddMessageToLog(nameof(ProcessCallAsync) + "-begin", record);

			var beginTime = DateTime.Now;

			try
			{
				if (record == null)
					throw new ArgumentNullException(nameof(record));

				if (CallDirections.Input == record.Direction)
				{
					if (string.IsNullOrEmpty(record.PhoneFrom?.TakenFromCallId))
						result = true;
				}

				// A transfer record goes through ProcessTransferAsync first and then through
				// ProcessCallRecordAsync too. Only the second result is returned.
				if (record.IsTransfer)
				{
					Logger.Instance.Debug($"VatsClient ProcessCallAsync record.IsTransfer");
					result = await ProcessTransferAsync(record, ct);
				}

				result = await ProcessCallRecordAsync(record, ct);
				
			}
			catch (Exception e)
			{
				UserLogManager.Instance.AddErrorLog("телефония: ProcessCallAsync", e, "");
				result = false;
			}

			Cache?.AddMessageToLog(nameof(ProcessCallAsync) + "-end", record, (DateTime.Now - beginTime).TotalSeconds, result);

			return result;
		}

		/// <summary>
		/// Handles a transferred call. Appeared does nothing. Connected closes the earlier leg
		/// found by call id and throws when none exists. Connected and Disconnected both store a
		/// new leg for the transfer. Any other state throws NotSupportedException.
		/// </summary>
		private async Task<bool?> ProcessTransferAsync(CallRecord record, CancellationToken ct)
		{
			if (record == null)
			{
				Logger.Instance.Warning("VatsClient ProcessTransferAsync null == record"); throw new ArgumentNullException(nameof(record));
			}

			Cache?.AddMessageToLog(nameof(ProcessTransferAsync) + "-begin", record);

			var beginTime = DateTime.Now;

			var state = record.GetCallState();

			bool result = await TransactionHelper.InTransactionAsync(async (t, c) =>
			{
				switch (state)
				{
					case CallState.Appeared:
						return true;

					case CallState.Connected:
						var call = await PhoneCallsFactory.GetItemForCallAsync(record.CallIdString, t, c);

						if (call == null)
							throw new InvalidOperationException();

						// The earlier leg is closed only if it is still open, so a repeated
						// transfer event keeps its first disconnect time and reason.
						if (CallState.Disconnected != call.CallState)
						{
							call.CallState = CallState.Disconnected;
							call.DisconnectedDateTime = record.CallDateTime;
							call.DisconnectReasonCode = record.DisconnectReasonInt;
							await PhoneCallsFactory.ModifyAsync(call, t, c);
						}

						// Copies the original callee number into NumberExtension on the shared
						// record object. ProcessCallRecordAsync later gets this same record and
						// sees the changed value.
						if (record.PhoneTo != null)
							record.PhoneTo.NumberExtension = record.PhoneTo.OriginalNumber ?? "";
						break;

					case CallState.Disconnected:
						if (record.PhoneTo != null)
							record.PhoneTo.NumberExtension = record.PhoneTo?.OriginalNumber ?? "";
						break;

					default:
						throw new NotSupportedException();
				}

				var newCall = PhoneCallsFactory.Create();

				newCall.EntryId = record.EntryIdString;
				newCall.CallId = record.CallIdString;
				string lineNumber = record.LineNumberForMnemonic;
				newCall.LineNumberStr = lineNumber;
				newCall.FromNumberRecord = record.PhoneFrom;
				newCall.ToNumberRecord = record.PhoneTo;
				newCall.CallDirection = record.Direction;
				newCall.UserExtensionStr = record.UserExtension ?? "";

				// A client is only looked up or created when the call has an external number;
				// otherwise the new leg has no client or links.
				string number = record.ExternalNumber.ToClearingNumber();

				if (!string.IsNullOrEmpty(number))
				{
					ClientInfo client = ClientItemsFactory.GetOrCreateClientByClearingPhoneNumberSafe(number, "", "", t);

					if (client == null)
						Logger.Instance.Warning("VatsClient ProcessTransferAsync null == client");

					newCall.Client = client;

					if (client != null)
					{
						var callLinkObjects = await System.Threading.Tasks.Task.Run(() => StrategyHelper.Instance.GetClientsObjectsForCallLink(client.ID, t));
						newCall.ContractDto = callLinkObjects.Item3;
						newCall.RequestDto = callLinkObjects.Item2;

						newCall.LinkedBaseObjectType = callLinkObjects.Item1;
						long filialId = newCall.FilialCode;
						// Request creation runs before FilialSetter below, so the filial comes
						// from the default alias lookup when the new leg has none yet.
						if (filialId<=0)
							filialId = GetDefaultFilialForCall(record.UserExtension,
														lineNumber);

						CreateRequestToCall(MethodName: @"ProcessTransferAsync", call: newCall, client: client, filialId: filialId, transaction: t);
					}
					else
					{
						newCall.ContractCode = -1;
						newCall.ContractName = "";
						newCall.RequestCode = -1;
						newCall.RequestName = "";
						newCall.LinkedBaseObjectType = BaseObjectTypes.None;
					}
				}

				FilialSetter(newCall, record.UserExtension, lineNumber, "ProcessTransferAsync");

				newCall.CreatedDateTime = DateTime.Now;

				// Sets the state and timestamps from the event before the new leg is inserted.
				StateSetter(newCall, record, state);

				await PhoneCallsFactory.AddAsync(newCall, t, c);

				return true;

			}, ct: ct);

			Cache?.AddMessageToLog(nameof(ProcessTransferAsync) + "-end", record, (DateTime.Now - beginTime).TotalSeconds, result);

			return result;
		}

		/// <summary>
		/// Runs after the call's transaction has committed. Each step is wrapped in
		/// ExceptionsEater, so one failing notification or missed-call update does not stop the
		/// rest. bindedClient is non-null only for Connected events, which is when the client's
		/// expired recall notifications are removed.
		/// </summary>
		private async Task PostCallProcessing([NotNull]PhoneCall call, IBaseObject bindedClient,
											  IEnumerable<PhoneCall> missedCalls,
											  IEnumerable<PhoneCall> missedCallsForUpdate,
											  CancellationToken ct)
		{
			if (call == null)
				throw new ArgumentNullException(nameof(call));

			if (bindedClient != null)
			{
				Exception e = await ExceptionsEater.TryCallDefaultAsync(async c =>
				{
					await System.Threading.Tasks.Task.Run(() =>
					{
						ClientSession.Instance.NotificationManager.RemoveAllExpiredObjectAndEventTypeNotifications(
							bindedClient, true, 
							NotificationEventTypes.ClientRecall);
					}, c);
				}, ct);

				if (e != null)
					Logger.Instance.Warning("VatsClient ProcessCallRecordAsync notification creation failed", e);
			}


			// Missed calls from the last seven days: their expired missed-call notifications are
			// removed, and any that lack a filial get one from their own extension or line.
			foreach (var missedCall in missedCalls)
			{
				Exception e = await ExceptionsEater.TryCallDefaultAsync(async c =>
				{
					await System.Threading.Tasks.Task.Run(() =>
					{
						ClientSession.Instance.NotificationManager.RemoveAllExpiredObjectAndEventTypeNotifications(
							missedCall, true, NotificationEventTypes.MissedCall);
					}, c);
				}, ct);

				if (e != null)
					Logger.Instance.Warning("VatsClient ProcessCallRecordAsync notification creation failed", e);

				e = await ExceptionsEater.TryCallDefaultAsync(async cc =>
				{
					if (missedCall.FilialCode <= 0)
					{
					FilialSetter(missedCall, missedCall.UserExtensionStr, missedCall.LineNumberStr, "PostCallProcessing:missedCalls");

						await PhoneCallsFactory.ModifyAsync(missedCall,  ct: cc);
					}

				}, ct);

				
			}

			// Missed calls from the last day that are not yet linked (ReconnectCode <= 0) are
			// linked to this call. For outgoing calls the gap is measured from the missed call's
			// disconnect, in UTC. Under 20 minutes sets CallbackCode. From 20 minutes up to 23
			// hours also sets LongestRecallFlag. For example, a call missed at 09:00 and returned
			// at 13:00 gets both. Longer gaps only record the reconnect.
			foreach (var missedCall in missedCallsForUpdate)
			{
				if (0 >= missedCall.ReconnectCode)
				{
					Exception e = await ExceptionsEater.TryCallDefaultAsync(async c =>
					{
						// Uses the call's connect time when it has one, otherwise the current UTC
						// time.
						DateTime timestamp = call.ConnectedDateTime?.ToUniversalTime() ?? DateTime.UtcNow;

						missedCall.ReconnectCode = call.Id;
						missedCall.ReconnectDateTime = timestamp;

						if (CallDirections.Output == call.CallDirection && missedCall.DisconnectedDateTime != null)
						{
							if (TimeSpan.FromMinutes(MinutesForCallback) > (timestamp - missedCall.DisconnectedDateTime.Value.ToUniversalTime()))
							{
								missedCall.CallbackCode = call.Id;
							}
							else
							{
								if ((timestamp - missedCall.DisconnectedDateTime.Value.ToUniversalTime()).TotalHours <= 23)
								{
									missedCall.CallbackCode = call.Id;
									missedCall.LongestRecallFlag = true;
								}
							}
						}

						if (missedCall.FilialCode <= 0)
							FilialSetter(missedCall, missedCall.UserExtensionStr, missedCall.LineNumberStr, "PostCallProcessing:missedCallsForUpdate");

						await PhoneCallsFactory.ModifyAsync(missedCall, ct: c);

					}, ct);

					if (e != null)
						Logger.Instance.Warning("VatsClient ProcessCallRecordAsync reconnectCall set failed", e);
				}
			}
		}
		/// <summary>
		/// Handles a call event for Uis, Mirerel and MangoOffice; other providers throw
		/// NotSupportedException. Inside one transaction it finds the existing call or leg, merges
		/// numbers and state into it, or creates a call; the four outer variables carry what
		/// PostCallProcessing needs until after the commit.
		/// </summary>
		private async Task<bool?> ProcessCallRecordAsync(CallRecord record, CancellationToken ct)
		{
			if (record == null)
			{
				Logger.Instance.Warning("VatsClient ProcessCallRecordAsync null == record");
				throw new ArgumentNullException(nameof(record));
			}

			Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin", record);

			var beginTime = DateTime.Now;

			DateTime innerBeginTime;

			Logger.Instance.Debug($"VatsClient ProcessCallRecordAsync processing call record{Environment.NewLine}" + record.Serialize());

			ClientInfo bindedClient = null;

			var state = record.GetCallState();

			var lineNumber = record.LineNumberForMnemonic;

			// Set by the branch that stores a call. If it stays null, PostCallProcessing does not
			// run.
			PhoneCall callForPostProcessing = null;
			IBaseObject bindedClientForPostProcessing = null;

			List<PhoneCall> missedCallsForPostProcessing = null;
			List<PhoneCall> missedCallsForUpdateForPostProcessing = null;

			bool? result = await TransactionHelper.InTransactionAsync(async (t, c) =>
			{
				PhoneCall entryCall = null;

				Logger.Instance.Debug($"{nameof(VatsClient)} {nameof(ProcessCallRecordAsync)} processing call record");

				switch (record.ProviderType)
				{
					case ProviderType.Uis:
						{
							{
								Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-0", record);
								innerBeginTime = DateTime.Now;
								entryCall = await PhoneCallsFactory.GetItemForCallAsync(record.CallIdString, t, c);			
								Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-end-0", record, (DateTime.Now - innerBeginTime).TotalSeconds);
							}

							break;
						}

					case ProviderType.Mirerel:
						{
							{
								Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-0", record);
								innerBeginTime = DateTime.Now;
								entryCall = await PhoneCallsFactory.GetItemForCallAsync(record.CallIdString, t, c);
								Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-end-0", record, (DateTime.Now - innerBeginTime).TotalSeconds);
							}

							Logger.Instance.Debug($"{nameof(VatsClient)} {nameof(ProcessCallRecordAsync)} entryCall id = {entryCall?.Id ?? -1}");

							// A Mirerel disconnect also ends a recording that is still open.
							if (!String.IsNullOrEmpty(entryCall?.Recording?.RecordingId)
								&& !entryCall.Recording.Finished
								&& state == CallState.Disconnected)
							{
								var rd = entryCall.Recording;
								rd.EndTime = record.CallDateTime;

								entryCall.Recording = rd;
							}

							// When a Mirerel incoming call is answered, any missed-call record
							// under the same call id is deleted.
							if (CallDirections.Input == record.Direction
								&& state == CallState.Connected)
							{
								{
									Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-1", record);
									innerBeginTime = DateTime.Now;

									var missedCall = await PhoneCallsFactory.GetMissedItemForEntryAsync(record.CallIdString, t, c);

									if (missedCall != null)
									{
										Logger.Instance.Debug($"{nameof(VatsClient)} {nameof(ProcessCallRecordAsync)} missed call id = {missedCall.Id}");
										await PhoneCallsFactory.DeleteAsync(missedCall, t: t,ct: c);
									}
								}
							}

							break;
						}

					case ProviderType.MangoOffice:
						{
							// For incoming calls each ringing extension has its own stored leg
							// under the same call id. Appeared selects no leg, so a new leg is
							// created for each extension. On Connected the other extensions' open
							// legs get reason -1 and the matching leg is updated. For example,
							// with legs for 101 and 102, a Connected event from 102 closes 101.
							if (CallDirections.Input == record.Direction)
							{
								{
									Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-0", record);
									innerBeginTime = DateTime.Now;

									var calls = (await PhoneCallsFactory.GetItemsForCallAsync(record.CallIdString, callType: null, t: t, ct: c)).ToList();

									Logger.Instance.Debug($"{nameof(VatsClient)} {nameof(ProcessCallRecordAsync)} calls with CallId {record.CallIdString} found: "
										+ string.Join(",", calls.Select(cl => cl.Id + ":" + cl.UserExtensionStr)));

									Logger.Instance.Debug($"{nameof(VatsClient)} {nameof(ProcessCallRecordAsync)} call state {state}");

									switch (state)
									{
										case CallState.Appeared:

											break;

										case CallState.Connected:
											foreach (var call in calls)
											{
												if (call.UserExtensionStr != record.UserExtension)
												{
													Logger.Instance.Debug($"{nameof(VatsClient)} {nameof(ProcessCallRecordAsync)} call to disconnect id = {call?.Id ?? -1} state = {call.CallState}");

													if (CallState.Disconnected != call.CallState)
													{
														call.CallState = CallState.Disconnected;
														call.DisconnectReasonCode = -1;
														PhoneCallsFactory.Modify(call, t);
													}
												}
												else
												{
													entryCall = call;
													Logger.Instance.Debug($"{nameof(VatsClient)} {nameof(ProcessCallRecordAsync)} entryCall id = {entryCall?.Id ?? -1}");
												}
											}

											break;

										case CallState.Disconnected:
											// On Disconnected only the leg of the reporting
											// extension is updated; the other legs are not changed
											// here.
											entryCall = calls.FirstOrDefault(call => call.UserExtensionStr == record.UserExtension);
											Logger.Instance.Debug($"{nameof(VatsClient)} {nameof(ProcessCallRecordAsync)} entryCall id = {entryCall?.Id ?? -1}");
											break;

										// Any other state throws, which rolls back the transaction
										// and makes ProcessCallAsync return false.
										default:
											throw new InvalidOperationException();
									}
								}
							}
							else
							{
								entryCall = PhoneCallsFactory.GetItemForCall(record.CallIdString, t);
								Logger.Instance.Debug($"{nameof(VatsClient)} {nameof(ProcessCallRecordAsync)} entryCall id = {entryCall?.Id ?? -1}");
							}

							break;
						}

					default:
						throw new NotSupportedException();
				}

				List<PhoneCall> missedCalls = new List<PhoneCall>();
				List<PhoneCall> missedCallsForUpdate = new List<PhoneCall>();

				string number = record.ExternalNumber.ToClearingNumber();

				// Missed calls are only gathered when a call connects with an external number on
				// an extension without "ivr" in it, so calls answered by an IVR do not link or
				// clear missed calls.
				if (CallState.Connected == state
					&& !String.IsNullOrEmpty(number)
					&& !(record.UserExtension ?? "").Contains("ivr"))
				{
					{
						Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-1", record);
						innerBeginTime = DateTime.Now;
						// The seven-day list drives notification cleanup; the one-day list,
						// fetched with the extra false argument, drives reconnect and callback
						// linking.
						missedCalls = (await PhoneCallsFactory.GetMissedCallsForNumberAsync(number, DateTime.Now - TimeSpan.FromDays(7), ct: c, t: t)).ToList(); ;
						Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-end-1", record, (DateTime.Now - innerBeginTime).TotalSeconds);
					}

					{
						missedCallsForUpdate = (await PhoneCallsFactory.GetMissedCallsForNumberAsync(number, DateTime.Now - TimeSpan.FromDays(1), false, ct: c, t: t)).ToList(); ;
					}
				}

				if (entryCall != null)
				{
					// Before Disconnected, Mirerel may send more complete numbers, so they replace
					// numbers that are empty or that equal the line number.
					if (
							  record.ProviderType == ProviderType.Mirerel
						   && state <= CallState.Connected
						 )
					{
						if (!String.IsNullOrEmpty(record.PhoneFrom.OriginalNumber))
						{
							if (String.IsNullOrEmpty(entryCall.FromNumberStr) || (entryCall.FromNumberRecord.NumberExtension == entryCall.FromNumberRecord.LineNumber))
							{
								entryCall.FromNumberRecord = record.PhoneFrom;
							}
							else
							{
								// The stored number record is changed in place and written back
								// through the property, so fields the new record lacks, such as
								// LineNumber, keep their old values.
								var nr = entryCall.FromNumberRecord;
								nr.OriginalNumber = record.PhoneFrom.OriginalNumber;
								nr.NumberExtension = record.PhoneFrom.NumberExtension;

								entryCall.FromNumberRecord = nr;
							}
						}

						if (!String.IsNullOrEmpty(record.PhoneTo.OriginalNumber))
						{
							if (String.IsNullOrEmpty(entryCall.ToNumberStr) || (entryCall.ToNumberRecord.NumberExtension == entryCall.ToNumberRecord.LineNumber))
							{
								entryCall.ToNumberRecord = record.PhoneTo;
							}
							else
							{
								var nr = entryCall.ToNumberRecord;
								nr.OriginalNumber = record.PhoneTo.OriginalNumber;
								nr.NumberExtension = record.PhoneTo.NumberExtension;

								entryCall.ToNumberRecord = nr;
							}
						}

						if (!String.IsNullOrEmpty(record.UserExtension))
						{
							entryCall.UserExtensionStr = record.UserExtension;
						}
					}
					else
					{
						// For other providers, and for Mirerel once disconnected, stored values
						// win: numbers and extension are filled only where still empty.
						if (String.IsNullOrEmpty(entryCall.FromNumberRecord?.OriginalNumber))
						{
							entryCall.FromNumberRecord = record.PhoneFrom;
						}

						if (String.IsNullOrEmpty(entryCall.ToNumberRecord?.OriginalNumber))
						{
							entryCall.ToNumberRecord = record.PhoneTo;
						}

						if (String.IsNullOrEmpty(entryCall.UserExtensionStr))
						{
							entryCall.UserExtensionStr = record.UserExtension;
						}
					}

					{
						Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-2", record);
						innerBeginTime = DateTime.Now;
						bindedClient = await Task.Run(() => entryCall.GetClientSafe(t));
						Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-end-2", record, (DateTime.Now - innerBeginTime).TotalSeconds);
					}

					if (bindedClient == null)
						Logger.Instance.Debug($"VatsClient ProcessCallRecordAsync null == bindedClient");

					{
						Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-3", record);
						innerBeginTime = DateTime.Now;
						StateSetter(entryCall, record, state);
						Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-end-3", record, (DateTime.Now - innerBeginTime).TotalSeconds);
					}

					{
						Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-4", record);
						innerBeginTime = DateTime.Now;
						await PhoneCallsFactory.ModifyAsync(entryCall, t, c);
						Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-end-4", record, (DateTime.Now - innerBeginTime).TotalSeconds);
					}

					callForPostProcessing = entryCall;
					// The client goes to post-processing only for Connected events, so recall
					// notifications are cleared only when a call is answered.
					bindedClientForPostProcessing = CallState.Connected == state ? bindedClient : null;

					missedCallsForPostProcessing = missedCalls;
					missedCallsForUpdateForPostProcessing = missedCallsForUpdate;

					return true;
				}
				else
				{
					PhoneCall preCreatedCall = null;

					string preNumber = record.ExternalNumber.ToClearingNumber();

					// An unknown outgoing call may match a call stored earlier for the same
					// extension and external number. That call is reused instead of creating a new
					// one.
					if (CallDirections.Output == record.Direction)
					{
						Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-5", record);
						innerBeginTime = DateTime.Now;

						preCreatedCall = PhoneCallsFactory.GetPreCreatedOutLastItemForExtensionAndNumber(record.UserExtension ?? "", preNumber, t);
						
						Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-end-5", record, (DateTime.Now - innerBeginTime).TotalSeconds);

						bool preCreated = preCreatedCall != null;


						if(preCreated)
						{
							{
								Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-6", record);
								innerBeginTime = DateTime.Now;
								bindedClient = await Task.Run(() => preCreatedCall.GetClientSafe(t));
								Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-end-6", record, (DateTime.Now - innerBeginTime).TotalSeconds);
							}

							if (bindedClient == null)
								Logger.Instance.Debug($"VatsClient ProcessCallRecordAsync null == bindedClient");

							{
								Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-7", record);
								innerBeginTime = DateTime.Now;
								StateSetter(preCreatedCall, record, state);
								Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-end-7", record, (DateTime.Now - innerBeginTime).TotalSeconds);
							}


							// The reused call gets this event's ids, line and numbers, so later
							// events with the same call id find it by call id.
							preCreatedCall.EntryId = record.EntryIdString;

							preCreatedCall.CallId = record.CallIdString;

							preCreatedCall.LineNumberStr = record.LineNumberForMnemonic;

							preCreatedCall.FromNumberRecord = record.PhoneFrom;
							preCreatedCall.ToNumberRecord = record.PhoneTo;


							if (!string.IsNullOrEmpty(preNumber))
							{
								IBaseObject clientDto;

								Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-8", record);
								innerBeginTime = DateTime.Now;


								clientDto = bindedClient ?? await System.Threading.Tasks.Task.Run(() => preCreatedCall.GetClientSafe(t));

								if (clientDto == null)
									Logger.Instance.Warning("VatsClient ProcessCallRecordAsync null == bindedClient") ;

								bindedClient = (ClientInfo)clientDto;

								Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-end-8", record, (DateTime.Now - innerBeginTime).TotalSeconds);


								bool notCreateRequestContract = true;

								if (bindedClient != null)
									notCreateRequestContract = 0 < preCreatedCall.ContractCode ||
											0 < preCreatedCall.RequestCode;

								preCreatedCall.Client = bindedClient;

								// Client objects are linked only when the call has nothing opened
								// yet (OpenedBaseObjectType at or below None), so a link set when
								// the call was stored is kept.
								if (BaseObjectTypes.None >= preCreatedCall.OpenedBaseObjectType)
								{
									if (bindedClient != null)
									{

										Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-9", record);
										innerBeginTime = DateTime.Now;

										var resul = await System.Threading.Tasks.Task.Run(() => StrategyHelper.Instance.GetClientsObjectsForCallLink(bindedClient.ID, t));

										Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-end-9", record, (DateTime.Now - innerBeginTime).TotalSeconds);

										preCreatedCall.ContractDto = resul.Item3;
										preCreatedCall.RequestDto = resul.Item2;

										preCreatedCall.LinkedBaseObjectType = resul.Item1;
									}
									else
									{
										preCreatedCall.ContractCode = -1;
										preCreatedCall.ContractName = "";
										preCreatedCall.RequestCode = -1;
										preCreatedCall.RequestName = "";
										preCreatedCall.LinkedBaseObjectType = BaseObjectTypes.None;
									}
								}

								

								{
									Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-10", record);
									innerBeginTime = DateTime.Now;
									await PhoneCallsFactory.ModifyAsync(preCreatedCall, t, c);
									Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-end-10", record, (DateTime.Now - innerBeginTime).TotalSeconds);
								}
							}

							callForPostProcessing = preCreatedCall;
							bindedClientForPostProcessing = CallState.Connected == state ? bindedClient : null;
							missedCallsForPostProcessing = missedCalls;
							missedCallsForUpdateForPostProcessing = missedCallsForUpdate;
							return true;
						}
					}

					{
						Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-11", record);
						innerBeginTime = DateTime.Now;
						// Neither an existing call nor a reusable stored one was found, so a new
						// call is built from the event.
						entryCall = PhoneCallsFactory.Create();
						Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-end-11", record, (DateTime.Now - innerBeginTime).TotalSeconds);
					}

					entryCall.EntryId = record.EntryIdString;

					entryCall.CallId = record.CallIdString;

					entryCall.LineNumberStr = lineNumber;

					entryCall.FromNumberRecord = record.PhoneFrom;
					entryCall.ToNumberRecord = record.PhoneTo;
					entryCall.CallDirection = record.Direction;

					entryCall.UserExtensionStr = record.UserExtension;

					if (!string.IsNullOrEmpty(number))
					{
						ClientInfo client;

						{
							Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-12", record);
							innerBeginTime = DateTime.Now;
							client = await Task.Run(() => ClientItemsFactory.GetOrCreateClientByClearingPhoneNumberSafe(number, "", "", t));
							Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-end-12", record, (DateTime.Now - innerBeginTime).TotalSeconds);
						}

						if (client == null)
							Logger.Instance.Warning("VatsClient ProcessCallRecordAsync null == client");

						bindedClient = client;

						entryCall.Client = client;

						if (client != null)
						{
							{
								Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-13", record);
								innerBeginTime = DateTime.Now;
								var callLinkObjects = await System.Threading.Tasks.Task.Run(() => StrategyHelper.Instance.GetClientsObjectsForCallLink(client.ID, t));
								Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-end-13", record, (DateTime.Now - innerBeginTime).TotalSeconds);
								
								entryCall.ContractDto = callLinkObjects.Item3;
								entryCall.RequestDto = callLinkObjects.Item2;

								entryCall.LinkedBaseObjectType = callLinkObjects.Item1;
							}

							// The request's filial uses the call's own code when positive,
							// otherwise the alias lookup, which may give -1.
							long filialId = entryCall.FilialCode;
							if (filialId <= 0)
							{
								Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-14", record);
								innerBeginTime = DateTime.Now;
								filialId = GetDefaultFilialForCall(record.UserExtension,
												 							lineNumber);
								Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-end-14", record, (DateTime.Now - innerBeginTime).TotalSeconds);
							}

							{
								Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-15", record);
								innerBeginTime = DateTime.Now;	
								CreateRequestToCall(MethodName: "ProcessCallRecordAsync", call: entryCall, client: client, filialId: filialId, transaction: t);
								Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-end-15", record, (DateTime.Now - innerBeginTime).TotalSeconds);
							}

						}

						else
						{


							entryCall.ContractCode = -1;
							entryCall.ContractName = "";
							entryCall.RequestCode = -1;
							entryCall.RequestName = "";
							entryCall.LinkedBaseObjectType = BaseObjectTypes.None;
						}
					}

					{
						Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-16", record);
						innerBeginTime = DateTime.Now;
						// FilialSetter runs after request creation and sets the call's filial from
						// the same aliases, without touching the request.
						FilialSetter(entryCall, record.UserExtension, lineNumber, "ProcessCallRecordAsync");
						Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-end-16", record, (DateTime.Now - innerBeginTime).TotalSeconds);
					}

					entryCall.CreatedDateTime = DateTime.Now;
					{
						Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-17", record);
						innerBeginTime = DateTime.Now;
						// Sets the state and timestamps from the event before the new call is
						// inserted.
						StateSetter(entryCall, record, state);
						Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-end-17", record, (DateTime.Now - innerBeginTime).TotalSeconds);
					}

					{
						Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-18", record);
						innerBeginTime = DateTime.Now;
						await PhoneCallsFactory.AddAsync(entryCall, t, c);
						Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-end-18", record, (DateTime.Now - innerBeginTime).TotalSeconds);
					}

					callForPostProcessing = entryCall;
					bindedClientForPostProcessing = CallState.Connected == state ? bindedClient : null;
					missedCallsForPostProcessing = missedCalls;
					missedCallsForUpdateForPostProcessing = missedCallsForUpdate;

					Logger.Instance.Debug($"{nameof(VatsClient)} {nameof(ProcessCallRecordAsync)} new call created id = {entryCall?.Id ?? -1}");

					return true;
				}

			}, ct: ct);

			// Post-processing runs after the transaction and only when a call was stored or
			// reused; its errors are logged inside and never change result.
			if (callForPostProcessing != null)
			{
				Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-begin-19", record);
				innerBeginTime = DateTime.Now;
				await PostCallProcessing(callForPostProcessing, bindedClientForPostProcessing,
										 missedCallsForPostProcessing,
										 missedCallsForUpdateForPostProcessing,
										 ct);
				Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-end-19", record, (DateTime.Now - innerBeginTime).TotalSeconds);
			}

			Cache?.AddMessageToLog(nameof(ProcessCallRecordAsync) + "-end", record, (DateTime.Now - beginTime).TotalSeconds, result);

			return result;
		}
	}
}
