/*
 * Seeds the phone-call store with fake incoming calls from one number, all tied to one contract,
 * request and client, and then moves them through state changes. Each method loads the three
 * linked items on the thread pool and creates all calls inside one transaction. Where there are
 * later stages, the created objects are kept in a list and changed in later transactions, with
 * delays between them so each stage gets its own timestamp. The stages must run in order, because
 * the later passes edit the objects that the first pass added.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;
using MangoCalls;
using MangoCalls.Common;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Modules.Configs.Telephony;
using DRADELIN.Base.Requests;

namespace DRADELIN.Base.Telephony
{
	/// <summary>
	/// Инструменты полезные при отладке и тестировании телефонии
	/// </summary>
	public static class TestTools
	{
		/// <summary>
		/// Creates count calls that are already disconnected and never connected, with an empty
		/// CallId and no extension. The first third then gets both the reconnect and callback
		/// codes, the second third only the reconnect code, and the rest stay untouched. With count
		/// 10, half is 3: calls 0–2 get both codes, 3–5 only the reconnect code, and 6–9 nothing.
		/// </summary>
		public static async Task EmulateMissedCalls( int count, long contractId, long requestId, long clientId, string number = "79990000000" )
		{
			var callsFactory = new PhoneCallsItemsFactory();
			var half = count / 3;
			var contract = await Task.Run( () => new ContractItemsFactory().GetById( contractId ) );
			var request = await Task.Run( () => new RequestItemsFactory().GetById( requestId ) );
			var client = await Task.Run( () => new ClientItemsFactory().GetById( clientId ) );
			var calls = new List<PhoneCall>();
			await TransactionHelper.InTransactionAsync
			(
				async ( t, c ) =>
				{
					for ( var i = 0; i < count; ++i )
					{
						var lineNumber = "74950000000";
						// Each call gets its own GUID, used both as EntryId and as the
						// TakenFromCallId of both number records.
						var guid = Guid.NewGuid();
						var newCall = callsFactory.Create();
						newCall.EntryId = guid.ToString( "N" );
						newCall.CallId = "";
						newCall.LineNumberStr = lineNumber;
						newCall.FromNumberRecord = new NumberRecord
						{
							OriginalNumber = number,
							LineNumber = "",
							NumberExtension = "",
							TakenFromCallId = guid.ToString( "N" )
						};
						newCall.ToNumberRecord = new NumberRecord
						{
							OriginalNumber = "sip:user2@vpbx.example",
							LineNumber = lineNumber,
							NumberExtension = "",
							TakenFromCallId = guid.ToString( "N" )
						};
						newCall.CallDirection = CallDirections.Incoming;
						newCall.UserExtensionStr = "";
						newCall.Client = client;
						newCall.Contract = contract;
						newCall.Request = request;
						if ( !string.IsNullOrEmpty( lineNumber ) )
						{
							var qline = LineNumbersManager.GetLineNumberAlias( lineNumber );
							// The filial is filled in only when the line alias exists and names a
							// main filial; a title missing from the buffer becomes an empty
							// string.
							if ( qline?.MainFilial != null )
							{
								newCall.FilialCode = qline.MainFilial.Value;
								newCall.FilialName = FilialsFactory.GetFilialTitleFromBuffer( qline.MainFilial.Value ) ?? "";
							}
						}
						newCall.CreatedDateTime = DateTime.Now;
						newCall.AppearedDateTime = DateTime.Now;
						newCall.DisconnectedDateTime = DateTime.Now;
						newCall.CallState = CallState.Disconnected;
						await callsFactory.AddAsync( newCall, t, c );
						calls.Add( newCall );
					}
				}
			);

			// The pause leaves a gap between the disconnect time and the reconnect timestamps
			// written next.
			await Task.Delay( 5000 );

			await TransactionHelper.InTransactionAsync
			(
				async ( t, c ) =>
				{
					for ( var i = 0; i < half; ++i )
					{
						var call = calls[ i ];
						call.ReconnectCode = 1;
						call.CallbackCode = 1;
						call.ReconnectDateTime = DateTime.UtcNow;
						await callsFactory.ModifyAsync( call, t, c );
					}
				}
			);

			await Task.Delay( 5000 );

			await TransactionHelper.InTransactionAsync
			(
				async ( t, c ) =>
				{
					// Starts where the first pass stopped, so no call gets both passes; when count
					// is below 3, half is 0 and both loops do nothing.
					for ( var i = half; i < 2 * half; ++i )
					{
						var call = calls[ i ];
						call.ReconnectCode = 1;
						call.ReconnectDateTime = DateTime.UtcNow;
						await callsFactory.ModifyAsync( call, t, c );
					}
				}
			);
		}

		/// <summary>
		/// Creates count calls in the Appeared state, with a CallId and the current internal
		/// extension on the answering side, then splits them: the first half connect and later
		/// disconnect, and the rest disconnect without connecting. With count 5, half is 2: calls 0
		/// and 1 connect after about 2 s and disconnect about 5 s later, while calls 2–4 disconnect
		/// at the 2 s step.
		/// </summary>
		public static async Task EmulateCalls( int count, long contractId, long requestId, long clientId, string number = "79990000000" )
		{
			var callsFactory = new PhoneCallsItemsFactory();
			var half = count / 2;
			var contract = await Task.Run( () => new ContractItemsFactory().GetById( contractId ) );
			var request = await Task.Run( () => new RequestItemsFactory().GetById( requestId ) );
			var client = await Task.Run( () => new ClientItemsFactory().GetById( clientId ) );
			var calls = new List<PhoneCall>();
			await TransactionHelper.InTransactionAsync
			(
				async ( t, c ) =>
				{
					for ( var i = 0; i < count; ++i )
					{
						var lineNumber = "74950000000";
						var guid = Guid.NewGuid();
						var newCall = callsFactory.Create();
						newCall.EntryId = guid.ToString( "N" );
						newCall.CallId = guid.ToString( "N" );
						newCall.LineNumberStr = lineNumber;
						newCall.FromNumberRecord = new NumberRecord
						{
							OriginalNumber = number,
							LineNumber = "",
							NumberExtension = "",
							TakenFromCallId = guid.ToString( "N" )
						};
						newCall.ToNumberRecord = new NumberRecord
						{
							OriginalNumber = "sip:user2@vpbx.example",
							LineNumber = lineNumber,
							NumberExtension = TelephonyConfig.Instance.CurrentInternalNumber,
							TakenFromCallId = guid.ToString( "N" )
						};
						newCall.CallDirection = CallDirections.Incoming;
						// The extension comes from the current TelephonyConfig instance, so the
						// calls belong to whatever internal number is set up where this runs.
						newCall.UserExtensionStr = TelephonyConfig.Instance.CurrentInternalNumber;
						newCall.Client = client;
						newCall.Contract = contract;
						newCall.Request = request;
						if ( !string.IsNullOrEmpty( lineNumber ) )
						{
							var qline = LineNumbersManager.GetLineNumberAlias( lineNumber );
							if ( qline?.MainFilial != null )
							{
								newCall.FilialCode = qline.MainFilial.Value;
								newCall.FilialName = FilialsFactory.GetFilialTitleFromBuffer( qline.MainFilial.Value ) ?? "";
							}
						}
						newCall.CreatedDateTime = DateTime.UtcNow;
						newCall.CallState = CallState.Appeared;
						newCall.AppearedDateTime = DateTime.UtcNow;
						await callsFactory.AddAsync( newCall, t, c );
						calls.Add( newCall );
					}
				}
			);

			await Task.Delay( 2000 );
			await TransactionHelper.InTransactionAsync
			(
				async ( t, c ) =>
				{
					for ( var i = 0; i < half; ++i )
					{
						var call = calls[ i ];
						call.ConnectedDateTime = DateTime.UtcNow;
						call.CallState = CallState.Connected;
						await callsFactory.ModifyAsync( call, t, c );
					}

					// Runs from half to count rather than to 2 * half, so with an odd count the
					// extra call lands in the disconnected group.
					for ( var i = half; i < count; ++i )
					{
						var call = calls[ i ];
						call.DisconnectedDateTime = DateTime.UtcNow;
						call.CallState = CallState.Disconnected;
						await callsFactory.ModifyAsync( call, t, c );
					}
				}
			);

			await Task.Delay( 5000 );
			await TransactionHelper.InTransactionAsync
			(
				async ( t, c ) =>
				{
					for ( var i = 0; i < half; ++i )
					{
						var call = calls[ i ];
						call.DisconnectedDateTime = DateTime.UtcNow;
						call.CallState = CallState.Disconnected;
						await callsFactory.ModifyAsync( call, t, c );
					}
				}
			);
		}

		/// <summary>
		/// Inserts count finished calls in one transaction with no later passes; all of their
		/// timestamps fall at insertion time.
		/// </summary>
		public static async Task EmulateOldCalls( int count, long contractId, long requestId, long clientId, string number = "79990000000" )
		{
			var callsFactory = new PhoneCallsItemsFactory();
			var contract = await Task.Run( () => new ContractItemsFactory().GetById( contractId ) );
			var request = await Task.Run( () => new RequestItemsFactory().GetById( requestId ) );
			var client = await Task.Run( () => new ClientItemsFactory().GetById( clientId ) );
			await TransactionHelper.InTransactionAsync
			(
				async ( t, c ) =>
				{
					for ( var i = 0; i < count; ++i )
					{
						// This line number is a plain label; the filial fields are set only if an
						// alias for it is found.
						var lineNumber = "LineNumber";
						var guid = Guid.NewGuid();
						var newCall = callsFactory.Create();
						newCall.EntryId = guid.ToString( "N" );
						newCall.CallId = guid.ToString( "N" );
						newCall.LineNumberStr = lineNumber;
						newCall.FromNumberRecord = new NumberRecord
						{
							OriginalNumber = number,
							LineNumber = "",
							NumberExtension = "",
							TakenFromCallId = guid.ToString( "N" )
						};
						newCall.ToNumberRecord = new NumberRecord
						{
							OriginalNumber = "sip:user2@vpbx.example",
							LineNumber = lineNumber,
							NumberExtension = TelephonyConfig.Instance.CurrentInternalNumber,
							TakenFromCallId = guid.ToString( "N" )
						};
						newCall.CallDirection = CallDirections.Incoming;
						newCall.UserExtensionStr = TelephonyConfig.Instance.CurrentInternalNumber;
						newCall.Client = client;
						newCall.Contract = contract;
						newCall.Request = request;
						if ( !string.IsNullOrEmpty( lineNumber ) )
						{
							var qline = LineNumbersManager.GetLineNumberAlias( lineNumber );
							if ( qline?.MainFilial != null )
							{
								newCall.FilialCode = qline.MainFilial.Value;
								newCall.FilialName = FilialsFactory.GetFilialTitleFromBuffer( qline.MainFilial.Value ) ?? "";
							}
						}
						newCall.CreatedDateTime = DateTime.UtcNow;
						newCall.AppearedDateTime = DateTime.UtcNow;
						// Even indexes get a connect time and odd ones do not, so count 5 gives
						// three connected calls (0, 2, 4) and two that never connected (1, 3).
						if ( i % 2 == 0 )
							newCall.ConnectedDateTime = DateTime.UtcNow;
						newCall.DisconnectedDateTime = DateTime.UtcNow;
						newCall.CallState = CallState.Disconnected;
						await callsFactory.AddAsync( newCall, t, c );
					}
				}
			);
		}
	}
}
