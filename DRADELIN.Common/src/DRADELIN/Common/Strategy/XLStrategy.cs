/*
 * Supplies installation-specific hooks that the common layer calls at fixed points. They keep the
 * shared contract cache in step, route incoming requests to filials by registration key, source
 * and city, and count or look up a client's contracts with raw SQL or factory filters. They also
 * build calculations after a payment against a payment graph, flag contracts whose client-account
 * balance covers full closure, register custom JSON-RPC procedures with their validators, and
 * shape read-only contract fields for the telephony popup. The methods are static and hold no
 * state of their own; the shared state they touch is GlobalContractsCashe, guarded by its Locker,
 * plus the company, filial and flag configuration buffers.
 */
using static RennoLio.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Clients;
using LANBEREX.Fields;
using OBBELOR.Libs;
using DRADELIN.Base;
using System.Data;
using DRADELIN.Base.Calculations;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Dogovors;
using RennoLio;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.WebHelpers.Requests;
using DRADELIN.Base.Services;
using DRADELIN.Base.Money;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc;
using DRADELIN.Base.UserLogs;
using DRADELIN.Common.Contracts.Processor;
using DRADELIN.Controls;
using DRADELIN.Common.Contracts;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.BaseObjects;
using static DRADELIN.Common.Reports;
using System.Windows.Forms;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using static RennoLio.Dogovor;
using DRADELIN.Services.PaymentServices.Acquirinq;
using DRADELIN.Services.PaymentServices;
using DRADELIN.Base.Flags;
using DRADELIN.Common.IntegrationApi.V100.Requests;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Core;
using DRADELIN.Base.Classes;
using System.Data.SqlClient;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Common.IntegrationApi.V100.Dto.Helpers;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0;
using DRADELIN.Common.IntegrationApi.V100.Dto;
using DRADELIN.Common.IntegrationApi.V0.Dto.Params;
using DRADELIN.Common.IntegrationApi.V100.XLContract;
using DRADELIN.Validator.Validation;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Users;
using LANBEREX.InterOp;
using DRADELIN.Base.Dictionaries;
using System.Security.Policy;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Payments;
using DRADELIN.Common.IntegrationApi.V0;
using DRADELIN.Common.IntegrationApi.V100;
using Config = DRADELIN.Base.Config;
using Companies = DRADELIN.Base.Companies;
using Filials = DRADELIN.Base.Filials;
using Flags = DRADELIN.Base.Flags;
using Field = LANBEREX.Fields.Field;
namespace DRADELIN.Common.Strategy;

/// <summary>
/// Static holder of strategy methods; every member is static and reads or writes only external
/// caches, configuration and the database.
/// </summary>
public static class XLStrategy
{
	#region SmartMoney

	/// <summary>
	/// Has an empty body, so a call leaves the operation, payments and calculations exactly as they
	/// were.
	/// </summary>
	public static void SetCustomMoneyObjectsParams(Operation operation, List<PayTask> payments, List<CalculationInfo> calculations, IDbTransaction transaction)
	{
	}

	#endregion

	/// <summary>
	/// Добавляет или обновляет контракт в глобальном кеше контрактов.
	/// Здесь же должны быть выполенена работа по расчету необходимых данных для текущего контракта.
	/// </summary>
	/// <param name="contract">добавляемый/обновляемый контракт</param>
	public static void SyncItemToGlobalContractsCache(BaseDogovor contract)
	{
		// A null contract returns before the lock is taken, so the cache is never touched.
		if (contract == null)
			return;

		// Every read and write of Items happens under Locker, so two threads syncing the same ID
		// cannot both pass the ContainsKey check and then collide on Add with a duplicate-key
		// exception.
		lock (GlobalContractsCashe.Locker)
		{
			if (!GlobalContractsCashe.Items.ContainsKey(contract.ID))
			{
				// A new entry is stamped with the current time; the contract is stored through "as
				// DogovorInfo", so a BaseDogovor of any other runtime type is stored as null in
				// Contract.
				GlobalContractsCashe.Items.Add(
					contract.ID,
					new CacheItem()
					{
						AddingTime = DateTime.Now,
						Contract = contract as DogovorInfo
					});
			}
			else
			{
				// An existing entry is updated in place, so the same CacheItem object keeps its
				// key and only its time stamp and contract reference change.
				var i = GlobalContractsCashe.Items[contract.ID];
				i.AddingTime = DateTime.Now;
				i.Contract = contract as DogovorInfo;
			}
		}
	}

	/// <summary>
	/// Удаляет все договоры с какой то дпричины связанные с клиентом из глобального кеша договоров
	/// </summary>
	/// <param name="clientId"></param>
	public static void RemoveClientContractsFromGlobalContractsCache(long clientId)
	{
		// A zero or negative client ID returns at once without taking the lock.
		if (clientId <= 0)
			return;

		lock (GlobalContractsCashe.Locker)
		{
			// Matching keys are collected first and removed in a second loop, because removing
			// from a Dictionary while enumerating it throws InvalidOperationException.
			var contractIdsForRemove = new List<long>();
			foreach (var tmp in GlobalContractsCashe.Items)
			{
				// Matches on the client ID of the cached contract, so every cached contract of
				// that client is removed, whatever its state.
				if (tmp.Value.Contract.ClientId == clientId)
				{
					contractIdsForRemove.Add(tmp.Key);
				}
			}
			foreach (var id in contractIdsForRemove)
			{
				GlobalContractsCashe.Items.Remove(id);
			}
		}
	}

	/// <summary>
	/// Создать операции обмена валют
	/// </summary>
	public static void CreateExchangeOperations(Operation operation, BaseDogovor contract, ClientInfo client, IDbTransaction transaction)
	{
		// A null operation ends the method before any company lookup.
		if (operation == null)
			return;

		//Проверим, что компания интегрируется с 1с по схеме обмена выручкой
		Companies.Company company = null;
		// The company is read from CompaniesBuffer by the operation's CompanyId; when no entry
		// exists, company stays null and the method ends without action.
		if (Companies.Config.CompaniesBuffer.ContainsKey(operation.CompanyId))
		{
			company = Companies.Config.CompaniesBuffer[operation.CompanyId];
		}

		if (company != null && company.Acc_1C_Enabled)
		{
			var schemeName = company.Acc_1C_Config;

			// Only one configured scheme name passes the switch; any other name returns at once.
			switch (schemeName)
			{
				case "Аскорт — 1С:Управление МФО и КПК":
					break;

				default:
					return;
			}
		}
	}

	/// <summary>
	/// Adjusts the request according to which registration key Config.RegKey holds. Each branch is
	/// a separate rule set, and a key that matches none leaves the request as it came in.
	/// </summary>
	public static void SetRequestFieldsStrategy(Request request, InputRequest inputRequest, ClientInfo client, IDbTransaction transaction)
	{
		// First key: requests from one fixed source are left alone; the rest get a filial from the
		// city answer and may then be spread across filials 56 and 54.
		if (Config.RegKey == "4e490332-2b13-4228-8df6-f0ff1f8cb524")
		{
			if (request.Source == "https://leads.example/moskva/")
				return;

			// Sales steps are read with a null argument and searched by field code below.
			var steps = request.GetSalesSteps(null);

			// Field code "gorod" is tried first and "city" only when it gives null.
			var city = steps.GetValueByFieldCode("gorod"); //статистика - Доходы - Доход - Город
			if (city == null)
				city = steps.GetValueByFieldCode("city"); //явка - Доходы - Доход - Город

			if (city != null && !string.IsNullOrEmpty(city.ToString()))
			{
				// Both sides are lower-cased and trimmed before comparison, so an answer of "
				// Москва " matches a filial whose City is "москва".
				var citystr = city.ToString().ToLower().Trim();
				// FirstOrDefault takes the first match in buffer order when several filials share
				// a city; when none matches, FilialId keeps its earlier value.
				var filial = Filials.Config.FilialsBuffer.Values.FirstOrDefault(x => x.City.ToLower().Trim() == citystr);
				if (filial != null)
				{
					UserLogManager.Instance.AddMessageLog("установлен филиал по городу", UserActionType.Action, request.SessionId + ":" + citystr + ":" + filial.Title);
					request.FilialId = filial.ID;
				}
			}

			// Runs whether or not the city lookup changed anything, so a FilialId already on the
			// request can also trigger the balancing below.
			if (Filials.Config.FilialsBuffer.ContainsKey(request.FilialId))
			{
				var filial = Filials.Config.FilialsBuffer[request.FilialId];
				// Balancing starts when the filial title contains "москва" in any case or the
				// filial ID is 100.
				if (filial.Title.ToLower().Contains("москва") || filial.ID == 100)//Все заявки с партнерских источников независимо от филиала должны иметь равномерное рапределение по Московским филиалам
				{
					UserLogManager.Instance.AddMessageLog("запущен алгоритм для города Москва", UserActionType.Action, request.SessionId.ToString());

					// Sources are compared lower-cased on both sides; a listed source always lands
					// on filial 56 and skips the random choice.
					var forceSourcesWithoutRandom = new List<string> { "Партнер Север".ToLower(), "Партнер Юг".ToLower(), "Взаимно".ToLower(), "ЕЭК".ToLower() };
					if (forceSourcesWithoutRandom.Contains(request.Source.ToLower()))
					{
						request.FilialId = 56;
						return;
					}

					// Seeded with the current millisecond (0 to 999); Next(2) yields 0 or 1, so
					// the request ends on filial 56 or 54. Two calls in the same millisecond get
					// the same seed and therefore the same filial.
					var rand = new Random(DateTime.Now.Millisecond);
					var filialsForRandom = new List<long> { 56, 54 };
					var randFilialIndex = rand.Next(filialsForRandom.Count);
					// Next(n) returns a value from 0 to n-1, so for this two-item list the check
					// always passes.
					if (randFilialIndex >= 0 && randFilialIndex < filialsForRandom.Count)
					{
						request.FilialId = filialsForRandom[randFilialIndex];
					}
				}
			}
		}
		else if (Config.RegKey == "f6b7e2a2-c0fa-4db1-a28a-0b65e77334b8")
		{
			// Second key: every request goes to filial 1, whatever its data says.
			request.FilialId = 1;
		}
		else if (Config.RegKey == "31913a04-23cf-487e-b9da-f974d8d498c1")
		{
		}
		else if (Config.RegKey == "4a7c5815-d045-457d-9116-eebcb2f67451")
		{
			// Fourth key: only requests whose Source equals this exact string are rewritten; the
			// source is renamed and partner 208 is set.
			if (request.Source == "Ellaro")
			{
				request.Source = "Партнер Образцов";
				request.PartnerId = 208;

				// Cities match by exact string; a city outside these three cases keeps the current
				// FilialId.
				switch (inputRequest.FilialCity)
				{
					case "Москва":
						request.FilialId = 1;
						break;

					case "Иркутск":
						request.FilialId = 62;
						break;

					case "Улан-Удэ":
						request.FilialId = 60;
						break;
				}


				// The desired sum is copied as a string into the "желаемая-сумма" step field, only
				// when ClientSum is non-empty and that field exists and is a Field.
				if (!string.IsNullOrEmpty(inputRequest.ClientSum))
				{
					var steps = request.GetSalesSteps(null);
					var f = steps.GetValueByFieldCode("желаемая-сумма");

					if (f != null)
					{
						if (f is Field field)
						{
							field.Value = inputRequest.ClientSum;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Packs are concatenated in Lease, Commission, Loan order, each family's packs as
	/// DocumentUtils returns them.
	/// </summary>
	public static List<DocumentsPack> GetContractTypes(bool returnOnlyActivePacks)
	{
		var result = new List<DocumentsPack>();
		result.AddRange(DocumentUtils.GetAviablePacks(DogovorFamily.Lease));
		result.AddRange(DocumentUtils.GetAviablePacks(DogovorFamily.Commission));
		result.AddRange(DocumentUtils.GetAviablePacks(DogovorFamily.Loan));
		return result;
	}

	/// <summary>
	/// Maps the contract count to a status: 3 or more is RegularClient, exactly 2 is RepeatClient,
	/// and 0 or 1 is NewClient. For example, CountContracts = 2 fails the first test and returns
	/// RepeatClient.
	/// </summary>
	public static ClientLoyaltyStatusTypes ContractsClientLoyaltyStatusStrategy(ClientInfo client)
	{
		if (client.CountContracts > 2)
			return ClientLoyaltyStatusTypes.RegularClient;
		if (client.CountContracts > 1)
			return ClientLoyaltyStatusTypes.RepeatClient;
		if (client.CountContracts > 0)
			return ClientLoyaltyStatusTypes.NewClient;

		return ClientLoyaltyStatusTypes.NewClient;
	}

	/// <summary>
	/// Gives the extra dictionary columns for three codes; any other code, including null, which a
	/// C# string switch routes to no case, yields an empty list.
	/// </summary>
	public static List<Field> GetDictionaryAdditionalFields(string dictCode)
	{
		var result = new List<Field>();

		switch (dictCode)
		{
			case "user_dicts_security_statement":
				result.Add(new Field() { Code = "LeftBorder", Title = "Код статуса" });
				break;

			case "user_dicts_client_profitability":
				result.Add(new Field() { Code = "LeftBorder", Title = "Доход клиента от" });
				result.Add(new Field() { Code = "RightBorder", Title = "Доход клиента до" });
				result.Add(new Field() { Code = "Value1", Title = "Установить скидку" });
				result.Add(new Field() { Code = "Value2", Title = "Установить бонус" });
				break;

			case "auto_usingTerritory":
				result.Add(new Field() { Code = "Value3", Title = "Коды ОКАТО" });
				break;
		}

		return result;
	}

	/// <summary>
	/// Returns the SMS text unchanged; the contract, client, test flag and transaction are not
	/// read.
	/// </summary>
	public static string RenderCustomSmsText(string smsText, BaseDogovor baseContract, ClientInfo client,
		bool applyTestValues, IDbTransaction transaction)
	{
		return smsText;
	}

	/// <summary>
	/// Counts the client's top-level contracts whose status is 8 or above and not 17, inside the
	/// given transaction through TransactionHelper.
	/// </summary>
	public static long ClientContractsCountRecalcStrategy(IDbTransaction tran, long clientId)
	{
		// The lambda casts its transaction to SqlTransaction, so any other IDbTransaction
		// implementation fails with InvalidCastException.
		return TransactionHelper.InTransaction(t =>
		{
			// The column for BaseDogovorId is resolved at run time, because its property number is
			// not fixed the way property_1_11 and property_1_48 are.
			var contractBaseObjectPropertyId =
			   CoreGroup.GetPropertyId(16, "BaseDogovorId");

			var q = new SqlCommand("select count(id) from items_16 " +
					   "where property_1_11 = " + clientId +
					   " and property_1_48 >= 8" + //статус закрыт
					   " and property_1_48 != 17" + //статус проблемный договор
					   " and property_1_" + contractBaseObjectPropertyId + " <= 0", ((SqlTransaction)t).Connection, (SqlTransaction)t); //договор не является дочерним доп. соглашением

			// A DBNull result becomes SimpleErrorMessageException with a readable message instead
			// of an InvalidCastException from Convert.ToInt64.
			var r = q.ExecuteScalar();
			if (r is DBNull)
				throw new SimpleErrorMessageException("ошибка получения текущего количества договоров");

			return Convert.ToInt64(r);
		}, tran);
	}


	/// <summary>
	/// Получить последнюю заявку и договор клиента
	/// </summary>
	/// <param name="clientId"></param>
	/// <returns></returns>
	public static Tuple<long, long> GetClientLastRequestAndContract(long clientId)
	{
		// Runs two independent top-1 queries on the configured connection string, outside any
		// caller transaction; Item1 is the request ID and Item2 the contract ID.
		var dealTypeProperty = CoreValues.GetPropertyId(14, "dealTypeId");

		// Picks the client's latest request that has a deal type set and is not Closed, ordered by
		// property_1_8 descending.
		var sql =
			$@"
                    select top 1 id
                    from items_14
                    where property_1_23 = {clientId}
	                    and property_1_{dealTypeProperty} > 0
                        and property_1_34 <> {(int)RequestState.Closed}
                    order by property_1_8 desc";

		var lastRequestId = OBBELOR.Libs.DB.Exec.ExecuteScalar(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.ConnectionString, sql);

		var baseObjPropertyId = CoreValues.GetPropertyId(16, "BaseDogovorId");

		// Получаем активные договоры клиента
		var statusesToSelect = new long[] { (int)DogovorState.Reserved, (int)DogovorState.ReadyToSign, (int)DogovorState.Opened, (int)DogovorState.ExtendedOpened, (int)DogovorState.Extended, (int)DogovorState.Realisation };
		// Picks the most recently modified top-level contract whose status is one of the six
		// active states listed above.
		var allContractsSql =
			$@"
                select top 1 id
                from items_16
                where property_1_11 = {clientId}
	                and property_1_48 in ({CommonTools.JoinSeparator(statusesToSelect)})
	                and property_1_{baseObjPropertyId} <= 0
                order by LastModification desc";

		var lastContractId = OBBELOR.Libs.DB.Exec.ExecuteScalar(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.ConnectionString, allContractsSql);

		return new Tuple<long, long>(lastRequestId, lastContractId);
	}

	#region Методы для для формирования данных для DTO

	/// <summary>
	/// Builds the client-contract filter shared by the entity and DTO paths: the client ID, the
	/// DogovorType field at or above ReadyToSign, and only top-level contracts.
	/// </summary>
	private static Query GetClientContractsFilter(long clientId, bool loadParentContracts, string orderProperty, SortModes? orderDirection)
	{
		var filter =
			new ContractItemsFactory()
				.CreateNewFilter()
				.Condition((long)WellKnownContractTableFields.ClientId, clientId)
				.Condition((long)WellKnownContractTableFields.DogovorType, SearchSign.GreaterOrEqual, (long)DogovorState.ReadyToSign);

		// When parent contracts are not requested, ExtendedClosed is also excluded.
		if (!loadParentContracts)
		{
			filter = filter
				.Condition((long)WellKnownContractTableFields.DogovorType, SearchSign.NotEqual, (long)DogovorState.ExtendedClosed);
		}

		// BaseDogovorId equal to 0 keeps contracts that are not child additional agreements.
		filter = filter.Condition("BaseDogovorId", SearchSign.Equal, 0);

		// Применяем сортировку
		if (!string.IsNullOrEmpty(orderProperty) && orderDirection != null)
		{
			// Sorting applies only when both the code and the direction are given; ASC maps to 1
			// and anything else to 0, so ("CreationDate", DESC) becomes the tuple ("CreationDate",
			// 0, -1).
			filter = BaseObjectHelper.ApplySortingCommon(filter,
					new List<Tuple<string,/* propertyCode*/ int,/* orderDirection*/ int /* sortNumber*/>>
					{
						new Tuple<string, int, int>(orderProperty, orderDirection == SortModes.ASC ? 1 : 0, -1)
					});
		}

		return filter;
	}

	#endregion

	#region Стратегии для CommonConfigurator.dll
	/// <summary>
	/// Получение актуальных договоров клиента. Выполняется до процедуры "разбивки" договоров
	/// на дефолтную и вспомогательные группы.
	/// Необходимо, чтобы в случае необновления карточки клиента и выдачи ему нового продукта, чтобы тип выдачи второго договора не пренадлежал первому.
	/// </summary>
	/// <param name="clientId">ID клиента</param>
	/// <param name="loadParentContracts">загружать ли родительские договоры (для дочерних договоров доп. соглашения)</param>
	/// <param name="orderProperty">необязательный. код свойства для сортировки договоров в корзинах.</param>
	/// <param name="orderDirection">необязательный. Направление сортировки</param>
	/// <param name="transaction">транзакция БД (не должна быть равна NULL)</param>
	/// <returns>список найденных договоров</returns>
	public static List<BaseDogovor> GetActualClientsContractsStrategy(
		long clientId,
		bool loadParentContracts,
		string orderProperty,
		SortModes? orderDirection,
		IDbTransaction transaction)
	{
		// A zero or negative client ID returns an empty list without touching the database.
		var result = new List<BaseDogovor>();
		if (clientId > 0)
		{
			result =
				new ContractItemsFactory()
					.GetByFilter(GetClientContractsFilter(clientId, loadParentContracts, orderProperty, orderDirection), transaction)
					.ToList();
		}

		return result;
	}

	/// <summary>
	/// Получение договоров клиента для отображения в корзине договоров FormControlData
	/// по умолчанию. Выполняется после процедуры "разбивки" договоров на дефолтную и вспомогательные
	/// группы.
	/// </summary>
	/// <param name="currentContracts">список текущих договоров клиента, полученных с помощью процедуры "GetActualClientsContractsStrategy"</param>
	/// <returns>список договоров клиента, используемых в корзине договоров по умолчанию FormControlData</returns>
	public static List<BaseDogovor> GetDefoltContractsContractsStrategy(List<BaseDogovor> currentContracts)
	{
		// Keeps only Lease-family contracts in Extended, ExtendedOpened or Realisation; a null or
		// empty input gives an empty list rather than null.
		var result = new List<BaseDogovor>();

		if (currentContracts != null && currentContracts.Count > 0)
		{
			result = currentContracts
					.Where(x => x.Family == DogovorFamily.Lease
						&& (x.State == DogovorState.Extended || x.State == DogovorState.ExtendedOpened || x.State == DogovorState.Realisation))
					.ToList();
		}

		return result;
	}

	/// <summary>
	/// Проверка возможности полного закрытия договора на основании суммы на ЛС и данных графика платежей.
	/// </summary>
	/// <returns>Текст-предупреждение</returns>
	public static string CheckPaymentSumStrategy(long contractId)
	{
		// Each early exit returns an empty string, which callers receive as "no warning".
		if (contractId <= 0)
			return "";

		// The check runs only when this setting is exactly "1".
		if (PaymentGraph.PaymentGraph_CheckAviableTotalCloseFromClientAccount != "1")
			return "";

		var sWarning = "";
		// sWarning is captured by the lambda, so the text set inside the transaction is what the
		// method returns.
		TransactionHelper.InTransaction(t =>
		{
			var baseObject = new XLContractItemsFactory().GetById(contractId, t);
			// All four conditions must hold: the contract is Opened, runs on a payment graph, has
			// a current graph, and a full-close flag template is configured.
			if (baseObject.State == DogovorState.Opened
				&& baseObject.IsPaymentGraphContract
				&& baseObject.CurrentPaymentGraph != null
				&& PaymentGraph.FullCloseContractAviableFlagCode > 0)
			{
				var clientInfo = new ClientItemsFactory().GetById(baseObject.ClientId, t);
				
				
				// Balance of the client account for the contract's own company; zero or less skips
				// the calculation.
				var allClientMoneyOnClientAccount = clientInfo.GetClientAccountCurrentBalance(baseObject.CompanyId, t);
						
				if (allClientMoneyOnClientAccount > 0)
				{
					// Payments are computed on the result of CloneGraph rather than on
					// CurrentPaymentGraph itself, at the current moment.
					var currentPaymentGraph = baseObject.CurrentPaymentGraph.CloneGraph();
					var payments = baseObject.GetPaymentsForGraph(currentPaymentGraph, DateTime.Now, false, t, false);
							// Only the payment titled "Полное закрытие" is used; if it is absent,
							// no flag is set and no warning is returned.
							var currentPayment = payments.FirstOrDefault(p => p.PaymentTitle == "Полное закрытие");
							if (currentPayment != null)
							{

								// The sum is TotalCalculationSum plus RecalculationSumm; penalties
								// and VAT follow the two settings, and VAT is 0 when the contract
								// has no Company.
								currentPayment.SetCurrentSum(
									currentPayment.TotalCalculationSum
									+ currentPayment.RecalculationSumm,
									currentPaymentGraph,
									PaymentGraph.PaymentGraph_ClosePeriodWithPeny == "1" /* closePeriodsWithAllPeny */,
									baseObject.Company?.NDS ?? 0,
									PaymentGraph.PaymentGraph_CalcNDSUpper == "1");

								// For example, a balance of 10000 against a TotalPaymentSumm of
								// 9500 sets the flag and the warning, while 9000 leaves both
								// untouched.
								if (allClientMoneyOnClientAccount >= currentPayment.TotalPaymentSumm)
								{
									// The flag is added only when no flag with this template
									// exists, so repeated checks do not duplicate it; the warning
									// is returned either way.
									if (baseObject.Flags.FirstOrDefault(f => f.TemplateId == PaymentGraph.FullCloseContractAviableFlagCode) == null)
									{
										// Flags is copied to a list, extended and assigned back
										// through the setter rather than modified in place.
										var baseObjFlags = baseObject.Flags.ToList();
										var newFlag = Flags.Config.FlagsCache[PaymentGraph.FullCloseContractAviableFlagCode]
												.GetFlagInfo();
										newFlag.AddingTime = DateTime.Now;
										baseObjFlags.Add(newFlag);
										baseObject.Flags = baseObjFlags;
										// A failed save throws inside the transaction lambda, so
										// the method never returns the warning in that case.
										if (!baseObject.DBItem.Update(t))
											throw new Exception("Не удалось сохранить договор с установленным флагом");
									}

									sWarning = "ВАЖНО! Сумма на лицевом счету соответствует сумме полного закрытия договора. Для договора установлен флаг 'Доступно полное закрытие договора'.";
								}

							}
				}
			}
		});

		return sWarning;
	}

	#endregion

	/// <summary>
	/// Формирование пакета документов для платежного документа
	/// </summary>
	/// <param name="operation">объект операции</param>
	/// <param name="client">объект клиента</param>
	/// <param name="paymentContext">контекст платежа</param>
	/// <param name="forceCreationCashPointDocuments">флаг запуска создания кассовых документов для точки продажи</param>
	/// <param name="updateData"></param>
	/// <param name="transaction">транзакция</param>
	/// <returns>текст проблемы</returns>
	public static string CreatePaymentDocuments(long userId, string userName, Operation operation, ClientInfo client, IBaseObject paymentContext, bool forceCreationCashPointDocuments, bool updateData, IDbTransaction transaction)
	{
		// Non-payment operations return an empty string and no processor is created.
		if (!operation.IsPaymentOperation)
			return "";

		//Обработчик, который создает пакет документов
		var processor = new CreatePaymentDocumentsProcessor();

		//Результат работы процессора
		return processor.Execute(userId, userName, operation, client, paymentContext, forceCreationCashPointDocuments, updateData, transaction);
	}

	/// <summary>
	/// Builds calculations for a payment described by the message. A transaction is required, a
	/// null message gives an empty list, and only one operation code produces calculations.
	/// </summary>
	public static List<CalculationInfo> CreateCalculationAfterPayment(CommonMetadata message, IDbTransaction transaction)
	{
		if (transaction == null)
			throw new Exception("транзакция не задана");

		var result = new List<CalculationInfo>();

		if (message == null)
			return result;

		switch (message.CreateCalculationsOperationCode)
		{
			case "createCalculationsForPaymentGraph":
				// создаем
				var filial = Filials.Config.FilialsBuffer.Values.FirstOrDefault(x => x.ID == message.FilialId);
				if (filial == null)
				{
					throw new Exception("не удалось определить филиал с кодом: " + message.FilialId);
				}

				var contract = new ContractItemsFactory().GetById(message.ContractId, transaction) as DogovorInfo;
				//установим нужную дату расчета
				var operationDate = DateTime2.MinSystemDate;
				if (!string.IsNullOrEmpty(message.CreateCalculationsOperationDate))
				{
					operationDate = CommonTools.GetDate(message.CreateCalculationsOperationDate, true, Config.DefaultTimeFormat);
				}
				if (operationDate == DateTime2.MinSystemDate)
				{
					throw new Exception("не удалось получить время создания начислений по графику платежей");
				}

				//Определим данные текущего платежа относящегося к графику платежей
				var gp = contract.GetPaymentsForGraph(contract.CurrentPaymentGraph, operationDate, false, transaction);

				// Selects the payment: 1 prefers the by-graph payment and falls back to a part
				// payment, 2 reverses that order, and any other value throws.
				var additionalInfoType = CommonTools.GetInt(message.CreateCalculationsAdditionalInfo);
				KassaPaymentInfo currentPayment = null;

				switch (additionalInfoType)
				{
					case 1:
						currentPayment = gp.FirstOrDefault(x => x.PaymentType == FactPaymentTypes.ByGraph); //больший платеж
						if (currentPayment == null)
							currentPayment = gp.FirstOrDefault(x => x.PaymentType == FactPaymentTypes.PartPay); //частичный платеж

						break;

					case 2:
						currentPayment = gp.FirstOrDefault(x => x.PaymentType == FactPaymentTypes.PartPay); //частичный платеж
						if (currentPayment == null)
						{
							currentPayment = gp.FirstOrDefault(x => x.PaymentType == FactPaymentTypes.ByGraph); //больший платеж
						}
						break;

					default:
						throw new Exception($"неизвестный тип платежа: {additionalInfoType}");
				}

				if (currentPayment == null)
				{
					throw new Exception("не удалось получить текущий платеж для создания начислений");
				}

				// The incoming PaymentSum is distributed over the current graph with the same
				// penalty and VAT settings as the full-close check.
				currentPayment.SetCurrentSum(
					message.PaymentSum,
					contract.CurrentPaymentGraph,
					PaymentGraph.PaymentGraph_ClosePeriodWithPeny == "1" /* closePeriodsWithAllPeny */,
					contract.Company?.NDS ?? 0,
					PaymentGraph.PaymentGraph_CalcNDSUpper == "1");

				// Error, None or OverPayment means the sum could not be placed on the graph, so no
				// calculations are created.
				if (currentPayment.CurrentPaymentType == FactPaymentTypes.Error ||
					currentPayment.CurrentPaymentType == FactPaymentTypes.None ||
					currentPayment.CurrentPaymentType == FactPaymentTypes.OverPayment)
				{
					throw new Exception("не удалось разнести сумму платежа в графике");
				}

				// Calculations are created under user ID -1 named "system" with source
				// PayRightNow, and then read back within the same transaction; the out value is
				// discarded.
				var calculation = CretatePaymentGraphCalculations.Execute(-1, "system", -1, filial.ID, DateTime.Now,
					ActualPaymentSourceTypes.PayRightNow, contract.ID,
					currentPayment, "", false, transaction, out _).GetCalculations(transaction);

				result = calculation;

				break;

			// This code, like any unknown code, returns the empty list.
			case "createCalculationsOther":

				break;
		}

		return result;
	}

	/// <summary>
	/// Получить фильтр для поиска договоров по активности клиента
	/// </summary>
	/// <param name="clientId">ID клиента</param>
	/// <param name="loadParentContracts">Загружать ли родительские договоры</param>
	/// <param name="orderProperty">Код свойства сортировки</param>
	/// <param name="orderDirection">На	правление сортировки.</param>
	/// <returns>Фильтр</returns>
	public static Query GetFilterForActualClientContractsDtoStrategy(
				long clientId,
				bool loadParentContracts,
				string orderProperty,
				SortModes? orderDirection)
	{
		// Delegates to the shared filter, so DTO lookups select the same contracts as
		// GetActualClientsContractsStrategy.
		return GetClientContractsFilter(clientId, loadParentContracts, orderProperty, orderDirection);
	}

	/// <summary>
	/// Возвращает sql строку для выполнения запроса.
	/// </summary>
	/// <param name="clientId">ID клиента</param>
	/// <returns>SQL запрос</returns>
	public static string GetSqlForActualClientContractsDtoStrategy(
		long clientId)
	{
		// Both property numbers are resolved at run time to build the column names for the query.
		var contractBaseObjectPropertyId =
						CoreValues.GetPropertyId(
							16,
							"BaseDogovorId");

		var contractNumberPropertyId =
		   CoreValues.GetPropertyId(
				  16,
				  "SingleContractNumber");

		// Status must be strictly above ReadyToSign, unlike the filter's greater-or-equal test,
		// and ExtendedClosed is always excluded, since there is no parent-contract switch here.
		var sql = $@"
                select id, property_1_48 status, CreationDate, property_1_{contractNumberPropertyId} baseObjectName
                from items_16
                where property_1_11 = {clientId}
	                and property_1_48 > {(int)DogovorState.ReadyToSign}
	                and property_1_48 <> {(int)DogovorState.ExtendedClosed}
	                and property_1_{contractBaseObjectPropertyId} <= 0";

		return sql;
	}

	/// <summary>
	/// Получить список актуальных договоров клиента
	/// </summary>
	/// <param name="clientId">ID клиента</param>
	/// <param name="loadParentContracts">Загружать ли родительские договоры</param>
	/// <param name="orderProperty">Код свойства сортировки</param>
	/// <param name="orderDirection">На	правление сортировки.</param>
	/// <returns>Список договоров</returns>
	public static List<BaseContractModuleDto> GetActualClientsContractsDtoStrategy(
				long clientId,
				bool loadParentContracts,
				string orderProperty,
				SortModes? orderDirection)
	{
		// Goes through the DTO factory, so contracts come back as module DTOs and not as
		// BaseDogovor entities.
		var dtoFactory = new XLContractModuleDtoItemsFactory();

		// Получаем список договоров. Не делаем фильтрацию по пакетам документов
		var filter = GetFilterForActualClientContractsDtoStrategy(clientId, loadParentContracts, orderProperty, orderDirection);
		// The empty second argument is passed unchanged to GetByFilter.
		var contracts = dtoFactory.GetByFilter(filter, "");

		// OfType drops any result that is not a BaseContractModuleDto instead of throwing.
		return contracts.OfType<BaseContractModuleDto>().ToList();
	}

	public static BaseContractModuleDto GetContractsDtoById(long contractId)
	{
		var dtoFactory = new XLContractModuleDtoItemsFactory();
		// The ID filter comes from ContractItemsFactory, while the lookup runs through the XL DTO
		// factory.
		return dtoFactory.GetById(new ContractItemsFactory().CreateFilterById(contractId), "");
	}

	/// <summary>
	/// Стратегия, запускаемая после ручного изменения клиента
	/// </summary>
	/// <param name="client">объект клиента</param>
	public static void AfterClientManualUpdateStrategy(ClientInfo client)
	{
	}

	/// <summary>
	/// Инициализация кастомных методов API
	/// </summary>
	public static void InitCustomWebApi()
	{
		//Инициализация для client
		CommonApi.RegProc<BasicClientInputDto, GetClientContractsOutputDto, XLClientApi>(0, "GetClientContracts", "GetClientContracts");
		// Each RegProc binds the public procedure name (second argument) to a method on the
		// handler class (third argument), with input and output DTO types as generic arguments;
		// the client procedures are registered under 0.
		CommonApi
			.RegProc<SimpleObjectInputDto, BaseObjectResponse, XLClientApi>(0,
				"CreateCurrentCalculationsByGraph", "CreateCurrentCalculationsByGraph");

		// инициализация для ModulesDataProcessor
		CommonApi.RegProc<GetCoreModuleObjectsDtoRequest, GetXLContractsModuleResponceDto, XLModulesApi>(100, "GetXLContractsModule", "GetXLContractsModule");
		// The module procedures are registered under 100, with the same name for the procedure and
		// the method.
		CommonApi.RegProc<CretatePaymentGraphCalculationsInputRequest, BaseObjectProxy, XLModulesApi>(100, "CretatePaymentGraphCalculations", "CretatePaymentGraphCalculations");
		CommonApi.RegProc<GetReportsInputRequest, GetReportsResponceDto, XLModulesApi>(100, "GetReports", "GetReports");

		// инициализация для xlContractApi
		CommonApi.RegProc<MoveToRealisationInputDto, VoidRequestParams, XLContractApi>(100, "XLContractApi.MoveToRealisation", "MoveToRealisation");
		CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, XLContractApi>(100, "XLContractApi.MoveToArchive", "MoveToArchive");
		CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, XLContractApi>(100, "XLContractApi.RemoveContract", "RemoveContract");
		CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, XLContractApi>(100, "XLContractApi.ChangeClientInContract", "ChangeClientInContract");
		CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, XLContractApi>(100, "XLContractApi.SetPresaleSumm", "SetPresaleSumm");
		CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, XLContractApi>(100, "XLContractApi.CleanSaledParams", "CleanSaledParams");
		CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, XLContractApi>(100, "XLContractApi.SetSaledParams", "SetSaledParams");
		CommonApi.RegProc<ValidateObjectInputParams, ValidationSummary, XLContractApi>(100, "XLContractApi.Validate", "Validate");
		CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, XLContractApi>(100, "XLContractApi.UpdatePrimaryData", "UpdatePrimaryData");
		CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, XLContractApi>(100, "XLContractApi.UpdateAdditionalData", "UpdateAdditionalData");
		CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, XLContractApi>(100, "XLContractApi.Comment.Add", "AddCommentToContract");
		CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, XLContractApi>(100, "XLContractApi.Comment.Update", "UpdateCommentToContract");
		CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, XLContractApi>(100, "XLContractApi.Comment.Remove", "RemoveCommentToContract");
		CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, XLContractApi>(100, "XLContractApi.UpdatePartnerParams", "UpdatePartnerParams");

		// для XLContractHistoryApi
		CommonApi.RegProc<ValidateObjectInputParams, ValidationSummary, XLContractHistoryApi>(100, "XLContractHistoryApi.Validate", "Validate");
		// The history API returns a day-to-count dictionary as its output type.
		CommonApi.RegProc<ValidateObjectInputParams, Dictionary<DateTime, int>, XLContractHistoryApi>(100, "XLContractHistoryApi.GetCountsByDays", "GetCountsByDays");
		CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, XLContractHistoryApi>(100, "XLContractHistoryApi.FillEmptyDays", "FillEmptyDays");
	}

	/// <summary>
	/// Инициализация кастомных методов API
	/// </summary>
	public static void InitCustomValidationProcessors()
	{
		// Validation processors are registered under exactly the procedure names used for Validate
		// in InitCustomWebApi, so the two names must stay in step.
		CommonApi.RegVals(100, "XLContractApi.Validate", XLContractApi.GetValidationProcessors());
		CommonApi.RegVals(100, "XLContractHistoryApi.Validate", XLContractHistoryApi.GetValidationProcessors());

		#region Void validation processors

		// Void validators are registered for the client API under 0 and the modules and contract
		// APIs under 100; none are registered here for XLContractHistoryApi.
		CommonApi.RegVoidVals(0, XLClientApi.GetVoidValidationProcessors());
		CommonApi.RegVoidVals(100, XLModulesApi.GetVoidValidationProcessors());
		CommonApi.RegVoidVals(100, XLContractApi.GetVoidValidationProcessors());

		#endregion
	}

	/// <summary>
	/// Получить список полей для договора, который будет отображаться во всплывающем окне телефонии
	/// </summary>
	/// <param name="baseDogovor">Договор</param>
	/// <returns>Список полей только для чтения</returns>
	public static List<FieldViewDto> GetFieldViewDtoForContractInTelephony(BaseDogovor baseDogovor)
	{
		// Status, pack and opening date are always the first three fields, whatever the contract
		// family.
		var dogovor = baseDogovor as DogovorInfo;

		var result = new List<FieldViewDto>();

		var f = new FieldViewDto { Code = "State", Title = "Статус", Value = dogovor.StateString };
		result.Add(f);

		f = new FieldViewDto { Code = "PackTitle", Title = "Пакет документов", Value = dogovor.PackTitle };
		result.Add(f);

		f = new FieldViewDto { Code = "CreationDate", Title = "Дата открытия", Value = dogovor.CreationDate.ToString(Config.DefaultDateFormat) };
		result.Add(f);

		// Lease, Installment and PlainLeasing share one layout; families with no case get only the
		// three common fields.
		switch (dogovor.Family)
		{
			//для автолизинга и автоломбарда
			case DogovorFamily.Lease:
			case DogovorFamily.Installment:
			case DogovorFamily.PlainLeasing:
				var dayValue = "";
				//добавляем периоды для активных и просроченных договоров
				if (dogovor.State == DogovorState.Opened || dogovor.State == DogovorState.Extended || dogovor.State == DogovorState.Realisation)
				{
					dayValue = dogovor.DaysToPaymentSt + " " + CommonTools.GetDaysCountString(dogovor.DaysToPayment());
				}

				// A FactClosedDate equal to MinSystemDate means the contract is not closed, so
				// payment fields are shown instead of closing fields.
				if (dogovor.FactClosedDate == DateTime2.MinSystemDate)
				{
					f = new FieldViewDto { Code = "paymentDate", Title = "Дата оплаты", Value = dogovor.PaymentDate.ToString(Config.DefaultDateFormat) };
					result.Add(f);

					// A negative DaysToPaymentSt is shown as overdue: -5 is displayed as 5 with an
					// error colour.
					if (dogovor.DaysToPaymentSt >= 0)
					{
						f = new FieldViewDto { Code = "daysToPayment", Title = "Дней до оплаты", Value = dayValue };
						result.Add(f);
					}
					else
					{
						//просроченная задолжность
						f = new FieldViewDto
						{
							Code = "overDays",
							Title = "Просрочка",
							Value = (-dogovor.DaysToPaymentSt) + " " + CommonTools.GetDaysCountString(dogovor.DaysToPaymentSt),
							SystemColor = DataValueTypes.Error,
						};
						result.Add(f);
					}
				}
				else
				{
					f = new FieldViewDto { Code = "closedDate", Title = "Дата закрытия", Value = dogovor.ClosedDate.ToString(Config.DefaultDateFormat) };
					result.Add(f);

					// Sold and ExtendedClosed are titled as a final close and show the sale date;
					// other closed states are titled as a transfer to the salon and show days in
					// the salon.
					if (dogovor.State == DogovorState.Sold || dogovor.State == DogovorState.ExtendedClosed)
					{
						f = new FieldViewDto { Code = "factClosedDate", Title = "Фактическое закрытие", Value = dogovor.FactClosedDate.ToString(Config.DefaultDateFormat) };
					}
					else
					{
						f = new FieldViewDto { Code = "factClosedDate", Title = "Перевод в салон", Value = dogovor.FactClosedDate.ToString(Config.DefaultDateFormat) };
					}
					result.Add(f);

					if (dogovor.State == DogovorState.Sold || dogovor.State == DogovorState.ExtendedClosed)
					{
						f = new FieldViewDto { Code = "saledDate", Title = "Дата продажи", Value = dogovor.CarSaleInfo.SaledDate.ToString(Config.DefaultDateFormat) };
						result.Add(f);
					}
					else
					{
						f = new FieldViewDto { Code = "daysInSalon", Title = "Дней в салоне", Value = dogovor.SalonCountDays + " " + CommonTools.GetDaysCountString(dogovor.SalonCountDays) };
						result.Add(f);
					}
				}
				break;

			case DogovorFamily.Commission:
				f = new FieldViewDto { Code = "daysInSalon", Title = "Дней в салоне", Value = dogovor.SalonCountDays + " " + CommonTools.GetDaysCountString(dogovor.SalonCountDays) };
				// The threshold comes from KomissiaDefaultDaysCount; an unparsable value gives 0,
				// so any contract with at least one day in the salon is coloured. With "30", 31
				// days gives the error colour and 30 does not.
				if (!int.TryParse(KomissiaDefaultDaysCount, out int countToSignalize))
				{
					countToSignalize = 0;
				}

				if (dogovor.SalonCountDays > countToSignalize)
				{
					f.SystemColor = DataValueTypes.Error;
				}
				result.Add(f);

				// The sale date appears only when it is later than MinSystemDate.
				if (dogovor.CarSaleInfo.SaledDate > DateTime2.MinSystemDate)
				{
					f = new FieldViewDto { Code = "saledDate", Title = "Дата продажи", Value = dogovor.CarSaleInfo.SaledDate.ToString(Config.DefaultDateFormat) };
					result.Add(f);
				}

				if (dogovor.FactClosedDate > DateTime2.MinSystemDate) //дата закрытия
				{
					f = new FieldViewDto { Code = "factClosedDate", Title = "Фактическое закрытие", Value = dogovor.FactClosedDate.ToString(Config.DefaultDateFormat) };
					result.Add(f);
				}
				break;

			// Loan contracts always show days in the salon and show the sale date only once it is
			// set.
			case DogovorFamily.Loan:
				f = new FieldViewDto { Code = "daysInSalon", Title = "Дней в салоне", Value = dogovor.SalonCountDays + " " + CommonTools.GetDaysCountString(dogovor.SalonCountDays) };
				result.Add(f);

				if (dogovor.CarSaleInfo.SaledDate > DateTime2.MinSystemDate)
				{
					f = new FieldViewDto { Code = "saledDate", Title = "Дата продажи", Value = dogovor.CarSaleInfo.SaledDate.ToString(Config.DefaultDateFormat) };
					result.Add(f);
				}
				break;
		}

		return result;
	}

	/// <summary>
	/// Получить DTO договоров для поиска
	/// </summary>
	/// <param name="contracts">Список договоров</param>
	/// <returns>Список DTO договоров</returns>
	public static IEnumerable<BaseContractModuleDto> GetContractsDtoForSearch(IEnumerable<BaseDogovor> contracts)
	{
		// Select is lazy, so each contract is cast and converted only when the sequence is
		// enumerated.
		return contracts.Select(x => (x as DogovorInfo).ToModuleDto());
	}

	public static ContractItemsFactory GetContractsItemsFactoryByModuleId(string moduleId)
	{
		// Returns a new XLContractItemsFactory for every module ID.
		return new XLContractItemsFactory();
	}
}
