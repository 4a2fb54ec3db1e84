/*
 * Turns either a BaseObjectTypes value or a CLR type into a concrete item factory, then sends
 * loading, counting, modifying and reloading through that factory. Generic methods first map their
 * type argument to a BaseObjectTypes value through an ordered chain of IsAssignableFrom checks.
 * They then call the non-generic overloads, which call CreateFactory and pass the work to the
 * returned IBaseObjectFactory. Several branches read static configuration (Dogovors.Config,
 * Auto.Config, Acts.Config) so a configured factory can replace the default one. Loads that get
 * null back raise SimpleErrorMessageException, except GetByIdTypeSafe, which returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Collaterals.Common;
using DRADELIN.Base.Auto;
using DRADELIN.Base.VehicleFines;
using DRADELIN.Base.BusinessTasks;
using DRADELIN.Base.CommonChecks;
using DRADELIN.Base.OperationsExchange;
using DRADELIN.Base.Smses;
using DRADELIN.Base.PaymentRequests;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Acts;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.TpsEvents;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Chat;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.Strategy;
using DRADELIN.Base.WarehouseBalance;
using DRADELIN.Base.WarehouseDocument;
using DRADELIN.Base.Geovisor;
using DRADELIN.Base.Geovisor.Kenejda;
using DRADELIN.Base.CallAnalysis;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.PaymentOrders;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Requests;
using DRADELIN.Base.AccountsReceivable;

namespace DRADELIN.Base.Common.BaseObjects
{
	public class BaseObjectsFactory
	{

		#region Определение типа элемента

		private BaseObjectTypes GetCorrectItemType<T>()
		{
			return GetCorrectItemType(typeof(T));
		}

		/// <summary>
		/// The checks run top to bottom and the first match wins, so if one checked type derives
		/// from another, the one placed earlier decides the result. New checks must be placed with
		/// that in mind. A type that matches nothing yields None, which CreateFactory turns into
		/// NotSupportedException by default.
		/// </summary>
		private BaseObjectTypes GetCorrectItemType(Type type)
		{
			if (typeof(PhoneCall).IsAssignableFrom(type))
			{
				return BaseObjectTypes.Call;
			}
			if (typeof(ClientInfo).IsAssignableFrom(type))
			{
				return BaseObjectTypes.Client;
			}
			// Both the domain contract class and the module DTO map to Contract, so generic calls
			// typed with either one reach the same factory.
			if (typeof(BaseDogovor).IsAssignableFrom(type) ||
				typeof(BaseContractModuleDto).IsAssignableFrom(type))
			{
				return BaseObjectTypes.Contract;
			}
			if (typeof(Operation).IsAssignableFrom(type))
			{
				return BaseObjectTypes.Operation;
			}
			if (typeof(PayTask).IsAssignableFrom(type))
			{
				return BaseObjectTypes.Payment;
			}
			// As with contracts, both the request class and its module DTO resolve to Request.
			if (typeof(Request).IsAssignableFrom(type) ||
				typeof(RequestModuleDto).IsAssignableFrom(type))
			{
				return BaseObjectTypes.Request;
			}
			if (typeof(CollateralBase).IsAssignableFrom(type))
			{
				return BaseObjectTypes.Collateral;
			}
			if (typeof(AutoInfo).IsAssignableFrom(type))
			{
				return BaseObjectTypes.Auto;
			}
			if (typeof(VehicleFine).IsAssignableFrom(type))
			{
				return BaseObjectTypes.VehicleFine;
			}
			if (typeof(BusinessTask).IsAssignableFrom(type))
			{
				return BaseObjectTypes.BusinessTask;
			}
			if (typeof(OperationsExchangeItem).IsAssignableFrom(type))
			{
				return BaseObjectTypes.OperationsExchange;
			}
			if (typeof(SmsTask).IsAssignableFrom(type))
			{
				return BaseObjectTypes.SMS;
			}
			if (typeof(CommonCheck).IsAssignableFrom(type))
			{
				return BaseObjectTypes.CommonCheck;
			}
			if (typeof(PaymentRequest).IsAssignableFrom(type))
			{
				return BaseObjectTypes.PaymentRequest;
			}
			if (typeof(CalculationInfo).IsAssignableFrom(type))
			{
				return BaseObjectTypes.Calculation;
			}
			if (typeof(ActInfo).IsAssignableFrom(type))
			{
				return BaseObjectTypes.Act;
			}
			if (typeof(TpsEvent).IsAssignableFrom(type))
			{
				return BaseObjectTypes.TpsEvent;
			}
			if (typeof(UserLog).IsAssignableFrom(type))
			{
				return BaseObjectTypes.UserLog;
			}
			if (typeof(ChatDialogInfo).IsAssignableFrom(type))
			{
				return BaseObjectTypes.ChatDialog;
			}
			if (typeof(ChatMessageInfo).IsAssignableFrom(type))
			{
				return BaseObjectTypes.ChatMessage;
			}
			if (typeof(WarehouseBalance.WarehouseBalance).IsAssignableFrom(type))
			{
				return BaseObjectTypes.WarehouseBalance;
			}
			if (typeof(WarehouseDocument.WarehouseDocument).IsAssignableFrom(type))
			{
				return BaseObjectTypes.WarehouseDocument;
			}
			if (typeof(WarehouseDocument.WarehouseDocumentTablePart).IsAssignableFrom(type))
			{
				return BaseObjectTypes.WarehouseDocumentTablePart;
			}
			if (typeof(KenejdaSrv).IsAssignableFrom(type))
			{
				return BaseObjectTypes.KenejdaSrv;
			}
			if (typeof(CallAnalysisItem).IsAssignableFrom(type))
			{
				return BaseObjectTypes.CallAnalysis;
			}
			if (typeof(PaymentOrderItem).IsAssignableFrom(type))
			{
				return BaseObjectTypes.PaymentOrder;
			}
			// HistoryItemType is set at runtime and may be null, so it is tested before
			// IsAssignableFrom is called on it. Because it comes after the fixed types, a
			// configured type that derives from one of them is classified by that earlier check
			// instead.
			if (Dogovors.Config.HistoryItemType != null && Dogovors.Config.HistoryItemType.IsAssignableFrom(type))
			{
				return BaseObjectTypes.ContractHistoryItem;
			}
			if (typeof(AccountsReceivable.AccountsReceivable).IsAssignableFrom(type))
			{
				return BaseObjectTypes.AccountsReceivable;
			}
			return BaseObjectTypes.None;
		}

		#endregion

		/// <summary>
		/// Параметр moduleId нужно указывать только для типа contract
		/// </summary>
		public IBaseObjectFactory CreateFactory(BaseObjectTypes baseObjectType, string moduleId, bool throwNotSupported = true)
		{
			// Most branches build a new factory on every call. Configured instances, such as the
			// contract and auto factories, are returned as they are and so are shared between
			// callers.
			switch (baseObjectType)
			{
				case BaseObjectTypes.Call:
					return new PhoneCallsItemsFactory();
				case BaseObjectTypes.Client:
					return new ClientItemsFactory();
				case BaseObjectTypes.Contract:
					// IsNullOrEmpty treats null and "" alike, so GetByIdTypeSafe (null) and the
					// data methods ("") both take this branch. A configured contract factory then
					// takes precedence over a new default one.
					if (String.IsNullOrEmpty(moduleId))
					{
						if (Dogovors.Config.ContractFactory != null)
						{
							return Dogovors.Config.ContractFactory as ContractItemsFactory;
						}

						return new ContractItemsFactory();
					}
					// A non-empty moduleId selects a per-module factory from StrategyHelper. If
					// none is found and throwNotSupported is false, null is returned to the
					// caller.
					var result = StrategyHelper.Instance.GetContractsItemsFactoryByModuleId(moduleId);
					if (result == null)
					{
						if (throwNotSupported)
						{
							throw new NotSupportedException();
						}
					}
					return result;
				case BaseObjectTypes.Operation:
					return new OperationItemsFactory();
				case BaseObjectTypes.Payment:
					return new PaymentItemsFactory();
				case BaseObjectTypes.Request:
					return new RequestItemsFactory();
				case BaseObjectTypes.Collateral:
					return new CollateralItemsFactory();
				case BaseObjectTypes.Auto:
					// The configured auto factory is a single instance reused across calls. A new
					// VehicleItemsFactory is created only when none is configured.
					if (Auto.Config.AutoItemsFactory != null)
					{
						return Auto.Config.AutoItemsFactory;
					}

					return new VehicleItemsFactory();
				case BaseObjectTypes.VehicleFine:
					return new VehicleFineItemsFactory();
				case BaseObjectTypes.BusinessTask:
					return new BusinessTaskItemsFactory();
				case BaseObjectTypes.OperationsExchange:
					return new OperationsExchangeItemsFactory();
				case BaseObjectTypes.SMS:
					return new SmsTaskItemsFactory();
				case BaseObjectTypes.CommonCheck:
					return new CommonCheckItemsFactory();
				case BaseObjectTypes.PaymentRequest:
					return new PaymentRequestItemsFactory();
				case BaseObjectTypes.Calculation:
					return new CalculationItemsFactory();
				case BaseObjectTypes.Act:
					// The configured acts factory type is created through Activator, which needs a
					// public parameterless constructor. A new instance is made on each call.
					if (Acts.Config.ActsFactoryType != null)
					{
						return (IBaseObjectFactory)Activator.CreateInstance(Acts.Config.ActsFactoryType);
					}

					return new ActItemsFactory();
				case BaseObjectTypes.TpsEvent:
					return new TpsEventItemsFactory();
				case BaseObjectTypes.UserLog:
					return new UserLogItemsFactory();
				case BaseObjectTypes.ChatDialog:
					return new ChatDialogsFactory();
				case BaseObjectTypes.ChatMessage:
					return new ChatMessagesFactory();
				case BaseObjectTypes.WarehouseBalance:
					return new WarehouseBalanceFactory();
				case BaseObjectTypes.WarehouseDocument:
					return new WarehouseDocumentFactory();
				case BaseObjectTypes.WarehouseDocumentTablePart:
					return new WarehouseDocumentTablePartFactory();
				case BaseObjectTypes.KenejdaSrv:
					return new GeovisorFactory();
				case BaseObjectTypes.CallAnalysis:
					return new CallAnalysisFactory();
				case BaseObjectTypes.PaymentOrder:
					return new PaymentOrderItemsFactory();
				case BaseObjectTypes.ContractHistoryItem:
					// With no configured history factory type this returns null, whatever the
					// value of throwNotSupported.
					if (Dogovors.Config.HistoryItemsFactoryType != null)
					{
						return (IBaseObjectFactory)Activator.CreateInstance(Dogovors.Config.HistoryItemsFactoryType);
					}
					return null;
				case BaseObjectTypes.AccountsReceivable:
					return new AccountsReceivableFactory();
				// None and any value not listed above share this path. It throws by default, or
				// returns null when throwNotSupported is false.
				case BaseObjectTypes.None:
				default:
					{
						if (throwNotSupported)
						{
							throw new NotSupportedException();
						}
						return null;
					}
			}
		}

		#region Generic

		/// <summary>
		/// The generic lookup always passes an empty moduleId, so contracts get the default or
		/// configured factory, never a per-module one. The cast throws InvalidCastException if the
		/// factory does not implement the generic interface.
		/// </summary>
		public IBaseObjectFactory<TBaseObject> CreateFactory<TBaseObject>(bool throwNotSupported = true)
		where TBaseObject : IBaseObject
		{
			var itemType = GetCorrectItemType<TBaseObject>();
			return (IBaseObjectFactory<TBaseObject>)CreateFactory(itemType, "", throwNotSupported);
		}

		public IBaseObjectFactory<TBaseObject, TFilter> CreateFactory<TBaseObject, TFilter>(bool throwNotSupported = true)
		where TBaseObject : IBaseObject
		{
			var itemType = GetCorrectItemType<TBaseObject>();
			return (IBaseObjectFactory<TBaseObject, TFilter>)CreateFactory(itemType, "", throwNotSupported);
		}
		#endregion

		#region Работа с данными

		/// <summary>
		/// CreateFactory throws for unsupported types before any query runs. A null result from the
		/// factory is then turned into SimpleErrorMessageException.
		/// </summary>
		public IEnumerable<IBaseObject> GetByFilter(BaseObjectTypes baseObjectType, object filter, IDbTransaction transaction = null)
		{
			return CreateFactory(baseObjectType, "").GetByFilter(filter, transaction) ?? throw new SimpleErrorMessageException("Loading failed");
		}

		public async Task<IEnumerable<IBaseObject>> GetByFilterAsync(BaseObjectTypes baseObjectType, object filter,
			IDbTransaction transaction, CancellationToken ct)
		{
			var list = await CreateFactory(baseObjectType, "").GetByFilterAsync(filter, transaction, ct);
			return list ?? throw new SimpleErrorMessageException("Loading failed");
		}

		/// <summary>
		/// TFilter only types the argument; the filter is passed on as object and the concrete
		/// factory casts it. Cast is lazy, so a wrong element type surfaces only when the result is
		/// enumerated.
		/// </summary>
		public IEnumerable<TBaseObject> GetByFilter<TBaseObject, TFilter>(TFilter filter, IDbTransaction transaction = null) where TBaseObject: IBaseObject
		{
			var itemType = GetCorrectItemType<TBaseObject>();
			return GetByFilter(itemType, filter, transaction).Cast<TBaseObject>();
		}


		public async Task<IEnumerable<TBaseObject>> GetByFilterAsync<TBaseObject, TFilter>(TFilter filter,
			IDbTransaction transaction, CancellationToken ct) where TBaseObject : IBaseObject
		{
			var itemType = GetCorrectItemType<TBaseObject>();
			return (await GetByFilterAsync(itemType, filter, transaction, ct)).Cast<TBaseObject>();
		}

		/// <summary>
		/// No null check is needed here because the count is a value type.
		/// </summary>
		public long GetCountByFilter(BaseObjectTypes baseObjectType, object filter, IDbTransaction transaction = null)
		{
			return CreateFactory(baseObjectType, "").GetCountByFilter(filter, transaction);
		}

		public async Task<long> GetCountByFilterAsync(BaseObjectTypes baseObjectType, object filter,
			IDbTransaction transaction,
			CancellationToken ct)
		{
			return await CreateFactory(baseObjectType, "").GetCountByFilterAsync(filter, transaction, ct);
		}

		public long GetCountByFilter<TBaseObject, TFilter>(TFilter filter, IDbTransaction transaction = null)
			where TBaseObject : IBaseObject
		{
			var itemType = GetCorrectItemType<TBaseObject>();
			return GetCountByFilter(itemType, filter, transaction);
		}

		public async Task<long>  GetCountByFilterAsync<TBaseObject, TFilter>(TFilter filter,
			IDbTransaction transaction, CancellationToken ct)
			where TBaseObject : IBaseObject
		{
			var itemType = GetCorrectItemType<TBaseObject>();
			return await  GetCountByFilterAsync(itemType, filter, transaction, ct);
		}

		/// <summary>
		/// The factory is chosen from the item's own BaseObjectType, so item must not be null.
		/// </summary>
		public void Modify(IBaseObject item, IDbTransaction transaction = null)
		{
			CreateFactory(item.BaseObjectType, "").Modify(item, transaction);
		}

		#endregion

		public IBaseObject GetById(BaseObjectTypes baseObjectType, long id, IDbTransaction transaction = null)
		{
			return CreateFactory(baseObjectType, "").GetById(id, transaction) ?? throw new SimpleErrorMessageException("Loading failed");
		}

		/// <summary>
		/// Unlike GetById, this returns null instead of throwing, both when no factory exists for
		/// the type and when the factory finds nothing.
		/// </summary>
		public IBaseObject GetByIdTypeSafe(BaseObjectTypes baseObjectType, long id, IDbTransaction transaction = null)
		{
			return CreateFactory(baseObjectType, null, false)?.GetById(id, transaction);
		}

		public async Task<IBaseObject> GetByIdAsync(BaseObjectTypes baseObjectType, long id,
			IDbTransaction transaction, CancellationToken ct)
		{
			var baseObject = await CreateFactory(baseObjectType, "").GetByIdAsync(id, transaction, ct);
			return baseObject ?? throw new SimpleErrorMessageException("Loading failed");
		}

		/// <summary>
		/// The loaded object is cast to TBaseObject, so a factory that returns a different type
		/// causes InvalidCastException.
		/// </summary>
		public TBaseObject GetById<TBaseObject>(long id, IDbTransaction transaction = null) where TBaseObject: IBaseObject
		{
			var baseType = GetCorrectItemType<TBaseObject>();
			return (TBaseObject)GetById(baseType,id, transaction);
		}

		public async Task<TBaseObject> GetByIdAsync<TBaseObject>(long id, IDbTransaction transaction, CancellationToken ct) where TBaseObject : IBaseObject
		{
			var baseType = GetCorrectItemType<TBaseObject>();
			return (TBaseObject) await GetByIdAsync(baseType, id, transaction, ct);
		}

		/// <summary>
		/// A null input gives default(TBaseObject). Otherwise the item is fetched again by id with
		/// the factory resolved from TBaseObject, and a missing row raises
		/// SimpleErrorMessageException through GetById.
		/// </summary>
		public TBaseObject ReLoadItem<TBaseObject>(TBaseObject baseObject, IDbTransaction transaction = null) where TBaseObject: IBaseObject
		{
			if (baseObject == null)
			{
				return default(TBaseObject);
			}

			return GetById<TBaseObject>(baseObject.BaseObjectId, transaction);
		}

		public async Task<TBaseObject> ReLoadItemAsync<TBaseObject>(TBaseObject baseObject,
			IDbTransaction transaction, CancellationToken ct) where TBaseObject : IBaseObject
		{
			if (baseObject == null)
			{
				return default(TBaseObject);
			}

			return await GetByIdAsync<TBaseObject>(baseObject.BaseObjectId, transaction, ct);
		}

		/// <summary>
		/// The non-generic form picks the factory from the instance's BaseObjectType rather than
		/// from a type argument.
		/// </summary>
		public IBaseObject ReLoadItem(IBaseObject baseObject, IDbTransaction transaction = null)
		{
			if (baseObject == null)
			{
				return null;
			}
			return GetById(baseObject.BaseObjectType, baseObject.BaseObjectId, transaction);
		}

		public async Task<IBaseObject> ReLoadItemAsync(IBaseObject baseObject, IDbTransaction transaction,
			CancellationToken ct)
		{
			if (baseObject == null)
			{
				return null;
			}
			return await GetByIdAsync(baseObject.BaseObjectType, baseObject.BaseObjectId, transaction, ct);
		}

		/// <summary>
		/// Routes to the IBaseObject overload, so the proxy's own type and id decide what is
		/// reloaded.
		/// </summary>
		public IBaseObject ReLoadItem(BaseObjectProxy baseObject, IDbTransaction transaction = null)
		{
			return ReLoadItem((IBaseObject)baseObject, transaction);
		}

		public async Task<IBaseObject> ReLoadItemAsync(BaseObjectProxy baseObject, IDbTransaction transaction,
			CancellationToken ct)
		{
			return await ReLoadItemAsync((IBaseObject)baseObject, transaction, ct);
		}

		
	}
}
