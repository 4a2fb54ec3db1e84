/*
 * Creates and reads payment records kept as task rows, limited to the payments system id and to
 * rows whose object type is PayTypes.Pay. The selection methods build a TaskFilter through
 * CreateFilter, add SQL fragments to its AdditionalFilter and values to FilterParams, and pass it
 * to Select, which throws when the query itself fails. AddPayment fills a new PayTask inside a
 * transaction, adds it and then reads it back by id. GetBalance and GetOstatokSumm skip the filter
 * and build sum queries on the same table, which run through GetSumm and are rounded to two
 * decimals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Payments;
using DRADELIN.Base.Money;
using DRADELIN.Base.OperationsExchange;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Payments
{
	/// <summary>
	/// Платежи: задачи таблицы a2_tasks системы платежей (Config.PaysTaskCategoryId) с типом объекта PayTypes.Pay
	/// </summary>
	public class PaymentItemsFactory : TaskBaseObjectFactory<PayTask>
	{
		/// <summary>
		/// Binds the factory to the a2_tasks table; GetBalance names the same table directly in its
		/// own SQL text.
		/// </summary>
		public PaymentItemsFactory() : base("a2_tasks")
		{
		}

		/// <summary>
		/// Filters built through this override carry the payments system id on top of what the base
		/// filter sets for onlyCreated and withoutParent; PaysCondition then narrows the rows
		/// further to payments only.
		/// </summary>
		protected override TaskFilter CreateFilter(bool onlyCreated, bool withoutParent)
		{
			var filter = base.CreateFilter(onlyCreated, withoutParent);
			// только задачи платежей
			filter.SystemId = Config.PaysTaskCategoryId;
			return filter;
		}

		public override BaseDtoFactory GetDtoFactory()
		{
			return new PaymentDtoFactory();
		}

		/// <summary>
		/// условие выборки только платежей (не начислений, распоряжений и заявок)
		/// </summary>
		private static string PaysCondition => "objectType = " + (int)PayTypes.Pay;

		/// <summary>
		/// A null from GetByFilter becomes a SimpleErrorMessageException holding the filter's
		/// LastError, or a generic message when LastError is empty. An empty sequence is returned
		/// as an empty list, so callers can tell no matches from a failed query.
		/// </summary>
		private List<PayTask> Select(TaskFilter filter, IDbTransaction tran)
		{
			// null - ошибка запроса, а не пустая выборка
			var result = GetByFilter(filter, tran)?.ToList();
			if (result == null)
			{
				var errorMessage = filter.LastError;
				if (string.IsNullOrEmpty(errorMessage)) { errorMessage = "ошибка получения списка платежей"; }
				throw new SimpleErrorMessageException(errorMessage);
			}
			return result;
		}

		#region Добавление платежа

		/// <summary>
		/// Создает платеж и возвращает его, перечитанным из базы. Смена операций определяется по филиалу и учетной дате
		/// (или берется переданная), кассовая смена - из переданной смены типа CashPoint.
		/// </summary>
		public PayTask AddPayment(MoneyDirection direction, string externalCode, IBaseObject baseObject = null, IBaseObject secondaryObject = null,
			ClientInfo objectClient = null, DateTime operationDate = default(DateTime), List<ContractUserTypeInfo> userTypes = null, long categoryId = -1,
			string subCategory = "", long userId = -1, string author = "", string payDescription = "", double sumNumber = 0, decimal currencyid = 1,
			string currencySymbol = "", SourceObject source = null, long filialId = -1, long companyId = -1, bool saveOperationExchange = false,
			OperationsExchangeItem operationExchange = null, bool cashOnline = false, long operationId = 0, long operationExchangeId = 0,
			IDbTransaction transaction = null)
		{
			// Both checks run before the transaction lambda starts. categoryId, userId and
			// companyId are not checked, so their -1 defaults are written to the payment as they
			// are.
			if (filialId <= 0) { throw new Exception("не указан код филиала для добавления платежа"); }
			if (source == null) { throw new Exception("не указан источник платежа"); }

			// All database work below goes through the same transaction t: the operations exchange
			// lookup, Add and the reload. t comes from TransactionHelper.InTransaction, which is
			// given the caller's transaction argument.
			return TransactionHelper.InTransaction(t =>
			{
				// угловые скобки из описания убираем
				if (!string.IsNullOrEmpty(payDescription)) { payDescription = payDescription.Replace("<", "").Replace(">", ""); }

				// When the buffer has no category for categoryId, cat is null and CategoryTitle
				// falls back to an empty string instead of failing.
				var cat = CategoriesFactory.GetCategoryByIdFromBuffer(categoryId);

				var payment = new PayTask();
				payment.SystemId = Config.PaysTaskCategoryId;
				payment.OwnerId = userId;
				payment.OwnerTitle = author ?? "";
				payment.CreationTime = DateTime.Now;
				payment.State = TaskStates.Enable;
				payment.ExternalCode = externalCode ?? "";
				// operationDate is stored as given, even when it is left at default(DateTime). The
				// same value is used in the contract bonus check and in the current operations
				// exchange lookup below.
				payment.AccountingDate = operationDate;
				// With no client, the id becomes -1, the name an empty string, and both statuses
				// None.
				payment.PaymentClientId = objectClient?.ItemID ?? -1;
				payment.PaymentClientFio = objectClient?.DisplayName ?? "";
				payment.ClientLegalStatus = objectClient?.ClientLegalStatus ?? ClientLegalStatusTypes.None;
				payment.ClientLoyaltyStatus = objectClient?.ClientLoyaltyStatus ?? ClientLoyaltyStatusTypes.None;

				// процент бонусов: больший из клиентского и действующего договорного, иначе - по умолчанию
				var contractBonusPercent = 0.0d;
				// The array holds the primary object and then the secondary object, each cast to
				// BaseDogovor; non-contracts become null and are skipped. A contract counts only
				// while its CurrentCalculatedBonusPercentBeforeDate is on or after operationDate.
				// Once a non-zero percent is found, later contracts are ignored. A valid contract
				// with a zero percent still lets the second contract set the value.
				foreach (var contract in new[] { baseObject as BaseDogovor, secondaryObject as BaseDogovor })
				{
					if (contractBonusPercent == 0 && contract != null && contract.CurrentCalculatedBonusPercentBeforeDate >= operationDate)
						contractBonusPercent = Convert.ToDouble(contract.CurrentCalculatedBonusPercent);
				}
				// Example: client percent 3 and contract percent 5 gives 5. Client 3 and no valid
				// contract gives 3. Client 0 and no valid contract gives the Money config
				// CalculatedBonusesPercent. A negative result also falls back to that default.
				var bonusPercent = objectClient?.BonusPercent ?? 0;
				if (contractBonusPercent > bonusPercent) { bonusPercent = contractBonusPercent; }
				if (bonusPercent <= 0) { bonusPercent = Money.Config.CalculatedBonusesPercent; }
				payment.ClientBonusPercentForCalculation = bonusPercent;

				// направление и категория - до суммы: по ним считаются бонусы и комиссия партнера
				payment.Direction = direction;
				payment.CategoryId = categoryId;
				payment.CategoryTitle = cat?.Title ?? "";
				payment.SubCategory = subCategory ?? "";
				// Math.Abs drops the sign of sumNumber, so -250 and 250 store the same sum.
				// Whether money comes in or goes out is carried only by Direction, set above.
				payment.SetPaymentSum(source.Code, Math.Abs(sumNumber), -1, "", 0);
				payment.Amount = currencyid;
				payment.AmountTitle = currencySymbol ?? "";
				payment.MoneyDescription = payDescription ?? "";
				payment.FilialId = filialId;
				// The reporting filial starts out equal to the payment filial.
				payment.ReportsFilialId = filialId;
				payment.CompanyId = companyId;
				payment.PaymentOperationId = operationId;
				// Either linked object may be null; both are passed exactly as received.
				payment.SetSlaveObjects(baseObject, secondaryObject);

				// пользователи договора (счета и т.п.)
				if (userTypes != null)
				{
					// Each user type sets its own pair of id and name fields. A later entry of the
					// same type overwrites an earlier one, and types not listed in the switch are
					// ignored.
					foreach (var user in userTypes)
					{
						switch (user.UserType)
						{
							case ContractUserTypes.Open:
								payment.OpenedContractManagerId = user.UserId;
								payment.OpenedContractManagerName = user.UserName;
								break;
							case ContractUserTypes.KPI_1:
								payment.KpiManagerId = user.UserId;
								payment.KpiManagerName = user.UserName;
								break;
							case ContractUserTypes.KPI_2:
								payment.KpiManagerId_2 = user.UserId;
								payment.KpiManagerName_2 = user.UserName;
								break;
							case ContractUserTypes.KPI_3:
								payment.KpiManagerId_3 = user.UserId;
								payment.KpiManagerName_3 = user.UserName;
								break;
							case ContractUserTypes.Request:
								payment.RequestCreatorManagerId = user.UserId;
								payment.RequestCreatorManagerName = user.UserName;
								break;
							case ContractUserTypes.Sign:
								payment.SignContractManagerId = user.UserId;
								payment.SignContractManagerName = user.UserName;
								break;
							case ContractUserTypes.FirstPayment:
								payment.FirstPaymentManagerId = user.UserId;
								payment.FirstPaymentManagerName = user.UserName;
								break;
						}
					}
				}

				// кассовая смена - из переданной смены кассы
				if (operationExchange != null && operationExchange.ExchangeType == OperationsExchangeTypes.CashPoint)
					payment.CashExchangeId = operationExchange.Id;

				// смена операций: переданная, иначе - текущая для филиала и учетной даты
				if (operationExchangeId > 0)
				{
					// An explicit operationExchangeId wins even when an Operations-type
					// operationExchange is also passed. A CashPoint exchange fills only
					// CashExchangeId above and then falls through to the lookup in the last
					// branch.
					payment.OperationsExchangeId = operationExchangeId;
				}
				else if (operationExchange != null && operationExchange.ExchangeType == OperationsExchangeTypes.Operations)
				{
					payment.OperationsExchangeId = operationExchange.Id;
				}
				else
				{
					// The lookup gets the filial, the accounting date, saveOperationExchange and
					// the same transaction. If it returns null, the id becomes -1. Its needRecalc
					// output is copied onto the payment either way.
					bool needRecalc;
					payment.OperationsExchangeId = new OperationsExchangeItemsFactory().GetCurrentOperationsExchange(filialId,
						OperationsExchangeTypes.Operations, operationDate, saveOperationExchange, t, out needRecalc)?.Id ?? -1;
					payment.NeedRecalcOperationsExchange = needRecalc;
				}

				// A failed Add throws with the payment's LastError, so no half-built payment is
				// read back or returned.
				if (!payment.Add(t)) { throw new Exception("ошибка создания платежа: " + payment.LastError); }

				// The payment is read again by its new id inside the same transaction, so the
				// returned object holds the values as the database has them rather than the ones
				// set above. A reload that does not load throws.
				var result = new PayTask(payment.Id, t);
				if (!result.Loaded) { throw new Exception("ошибка выборки созданного платежа"); }
				return result;
			}, transaction);
		}

		#endregion

		#region Выборки

		/// <summary>
		/// Фильтр платежей. Незаданные параметры (null, -1, минимальная дата, Undefined) не ограничивают выборку.
		/// </summary>
		public TaskFilter GetPaysFilter(MoneyDirection direction, DateTime dateBegin, DateTime dateEnd, TaskStates state, List<long> sources,
			BaseObjectTypes objectType, long ownerId, List<long> paysCategories, List<string> subCategories, List<long> filialIds,
			List<long> companyIds, List<string> contractTypes, List<DogovorFamily?> familys, string filterString, long[] dogIds,
			long clientId, long employeeId, List<long> operationsExchangeIds, IEnumerable<ClientLegalStatusTypes?> clientLegalStatuses,
			IEnumerable<ClientLoyaltyStatusTypes?> clientLoyaltyStatuses, List<ProfitTypes?> profitTypes, string additionalFilter,
			long userIdForFiltering = -1, string userFilterColumnName = "")
		{
			// Builds the filter without running it. Each parameter adds a condition only when it
			// is given: ids above zero, non-empty lists or strings, and enum values other than
			// Undefined or None.
			var filter = CreateFilter();
			if (ownerId > 0) { filter.OwnerId = ownerId; }
			if (employeeId > 0) { filter.EmployeeId = employeeId; }
			if (state != TaskStates.Undefined) { filter.States.Add(state); }

			// Assigning instead of appending makes PaysCondition the start of the text. Every
			// later condition is appended with a leading " and ".
			filter.AdditionalFilter = PaysCondition;

			if (direction != MoneyDirection.Undefined) { filter.AdditionalFilter += " and payDirection = " + (int)direction; }

			if (clientId > 0) { filter.AdditionalFilter += " and dogovorClientId = " + clientId; }

			// Conditions for filials, legal status, loyalty status and profit type are gathered by
			// AppendFilter into clientFilter and joined to AdditionalFilter only once, at the end.
			// Null entries in the nullable lists are dropped, so a list holding only nulls adds no
			// condition.
			var clientFilter = new StringBuilder();
			if (filialIds != null && filialIds.Any())
				AppendFilter(filter, clientFilter, filialIds, Conditions.Equal, "filialId", "filialId");
			var legalIds = clientLegalStatuses?.Where(s => s.HasValue).Select(s => (long)s.Value).ToList();
			if (legalIds != null && legalIds.Any())
				AppendFilter(filter, clientFilter, legalIds, Conditions.Equal, "ClientLegalStatus", "ClientLegalStatus");
			var loyaltyIds = clientLoyaltyStatuses?.Where(s => s.HasValue).Select(s => (long)s.Value).ToList();
			if (loyaltyIds != null && loyaltyIds.Any())
				AppendFilter(filter, clientFilter, loyaltyIds, Conditions.Equal, "ClientLoyaltyStatus", "ClientLoyaltyStatus");
			var profitIds = profitTypes?.Where(p => p.HasValue).Select(p => (long)p.Value).ToList();
			if (profitIds != null && profitIds.Any())
				AppendFilter(filter, clientFilter, profitIds, Conditions.Equal, "profitType", "profitType");
			if (clientFilter.Length > 0) { filter.AdditionalFilter += " and " + clientFilter; }

			// Only positive company ids are used. For example, [0, 5] gives "companyId in (5)",
			// while [0] adds nothing.
			if (companyIds != null && companyIds.Any(x => x > 0))
				filter.AdditionalFilter += " and companyId in (" + string.Join(",", companyIds.Where(x => x > 0)) + ")";

			// Unlike the company ids, source codes are used as given, without dropping
			// non-positive values.
			if (sources != null && sources.Any())
				filter.AdditionalFilter += " and objectid_3 in (" + string.Join(",", sources) + ")";

			// Subcategories are applied only when at least one positive category is present. Each
			// non-empty subcategory gets its own parameter: ["A", "", "B"] becomes @subCat0 = A
			// and @subCat1 = B.
			if (paysCategories != null && paysCategories.Any(x => x > 0))
			{
				filter.AdditionalFilter += " and (objectid_1 in (" + string.Join(",", paysCategories.Where(x => x > 0)) + "))";
				// подкатегории - только вместе с категориями, каждая своим параметром
				var subCats = subCategories?.Where(x => !string.IsNullOrEmpty(x)).ToList();
				if (subCats != null && subCats.Count > 0)
				{
					var names = subCats.Select((x, i) => "@subCat" + i).ToList();
					for (var i = 0; i < subCats.Count; i++) { filter.FilterParams.Add(new SqlParameter(names[i], subCats[i])); }
					filter.AdditionalFilter += " and (subCategory in (" + string.Join(",", names) + "))";
				}
			}

			// The ids are matched against either the primary object id or the secondary object id,
			// with no object type check. GetContractPayments adds that check.
			if (dogIds != null && dogIds.Any(x => x > 0))
			{
				var ids = string.Join(",", dogIds.Where(x => x > 0));
				filter.AdditionalFilter += " and (dogId in (" + ids + ") or SecondaryObjectId in (" + ids + "))";
			}

			if (objectType != BaseObjectTypes.None)
				filter.AdditionalFilter += string.Format(" and (baseObjectType = {0} or SecondaryObjectType = {0})", (int)objectType);

			// Text is matched with LIKE through the @osn parameter, wrapped in % on both sides.
			// For "123", GetLong gives 123, which adds the id and dogId matches, and GetDouble
			// gives 123, which adds floatSumm = @sum. The id and sum alternatives are added only
			// when parsing gives a positive long and a non-negative double.
			if (!string.IsNullOrEmpty(filterString))
			{
				long intValue = CommonTools.GetLong(filterString);
				double floatValue = CommonTools.GetDouble(filterString);
				filter.AdditionalFilter += " and (" +
					"dogovorStringNumber like @osn or dogovorClientFio like @osn or description like @osn or moneyDescription like @osn" +
					((intValue > 0) ? " or id = " + intValue : "") +
					((intValue > 0) ? " or dogId = " + intValue : "") +
					((floatValue >= 0) ? " or floatSumm = @sum" : "") +
					" or categoryTitle like @osn or externalCode like @osn or ownername like @osn or imprestUserName like @osn" +
					")";
				filter.FilterParams.Add(new SqlParameter("@osn", "%" + filterString + "%"));
				if (floatValue >= 0) { filter.FilterParams.Add(new SqlParameter("@sum", floatValue)); }
			}

			// смены, если заданы, важнее дат
			if (operationsExchangeIds != null && operationsExchangeIds.Count > 0)
			{
				filter.AdditionalFilter += " and operationsExchangeId in (" + string.Join(",", operationsExchangeIds) + ")";
			}
			else
			{
				// Dates are applied only when no exchange ids are given. With exchange ids,
				// dateBegin and dateEnd are ignored.
				AppendDates(filter, dateBegin, dateEnd);
			}

			// The extra user condition needs both a positive user id and a column name; with only
			// one of them nothing is added.
			if (userIdForFiltering > 0 && !string.IsNullOrEmpty(userFilterColumnName))
				filter.AdditionalFilter += " and " + userFilterColumnName + " = " + userIdForFiltering;

			// Each contract type gets its own @contractType parameter, and null entries become
			// empty strings. A row matches when its primary object is a contract with a matching
			// docPackTypeCode, or its secondary object is a contract with a matching
			// SecondaryObjectDescriptor2.
			if (contractTypes != null && contractTypes.Count > 0)
			{
				var names = contractTypes.Select((x, i) => "@contractType" + i).ToList();
				for (var i = 0; i < contractTypes.Count; i++) { filter.FilterParams.Add(new SqlParameter(names[i], contractTypes[i] ?? "")); }
				var list = string.Join(",", names);
				filter.AdditionalFilter += " and (" + string.Format("(docPackTypeCode in ({0}) and baseObjectType = {1}) or ", list, (int)BaseObjectTypes.Contract)
					+ string.Format("(SecondaryObjectDescriptor2 in ({0}) and SecondaryObjectType = {1})", list, (int)BaseObjectTypes.Contract) + ") ";
			}

			// Family codes are inserted as quoted literals from GetDogovorFamilyCode. They are
			// checked against familyTypeCode for a primary contract or SecondaryObjectDescriptor1
			// for a secondary contract.
			if (familys != null && familys.Any(f => f.HasValue))
			{
				var codes = string.Join(",", familys.Where(f => f.HasValue).Select(f => "'" + f.Value.GetDogovorFamilyCode() + "'"));
				filter.AdditionalFilter += " and (" + string.Format("(familyTypeCode in ({0}) and baseObjectType = {1}) or ", codes, (int)BaseObjectTypes.Contract)
					+ string.Format("(SecondaryObjectDescriptor1 in ({0}) and SecondaryObjectType = {1})", codes, (int)BaseObjectTypes.Contract) + ") ";
			}

			// The caller's text is wrapped in parentheses, so an OR inside it cannot escape the
			// chain of ANDs built above.
			if (!string.IsNullOrEmpty(additionalFilter)) { filter.AdditionalFilter += " and (" + additionalFilter + ")"; }

			// The default order is newest first by date. OrderColumnType matches the order column:
			// datetime here, bigint where id orders. GetPaysAll replaces both.
			filter.OrderQuery = "order by factCreationDate desc, id desc";
			filter.OrderColumnType = "datetime";
			return filter;
		}

		/// <summary>
		/// Даты учета: начало включительно; окончание со временем - включительно, без времени - весь день
		/// </summary>
		private static void AppendDates(TaskFilter filter, DateTime dateBegin, DateTime dateEnd)
		{
			// Each bound is added only when it is later than MinSystemDate. The start bound is
			// inclusive.
			if (dateBegin > DateTime2.MinSystemDate)
			{
				filter.AdditionalFilter += " and factCreationDate >= @dateBegin";
				filter.FilterParams.Add(new SqlParameter("@dateBegin", dateBegin));
			}
			if (dateEnd > DateTime2.MinSystemDate)
			{
				// An end value with a time part is inclusive: 18:30 on day D gives <= D 18:30. An
				// end value at exactly midnight means the whole day: midnight of D gives <
				// midnight of D+1. So an end bound of exactly midnight inclusive cannot be asked
				// for.
				if (dateEnd.TimeOfDay > TimeSpan.Zero)
				{
					filter.AdditionalFilter += " and factCreationDate <= @dateEnd";
					filter.FilterParams.Add(new SqlParameter("@dateEnd", dateEnd));
				}
				else
				{
					filter.AdditionalFilter += " and factCreationDate < @dateEnd";
					filter.FilterParams.Add(new SqlParameter("@dateEnd", dateEnd.AddDays(1).Date));
				}
			}
		}

		/// <summary>
		/// Страница платежей (по 100000) по договору, категории, источнику и т.п.; незаданные параметры (-1, null) не ограничивают выборку
		/// </summary>
		public List<PayTask> GetPaysAll(MoneyDirection direction, long dogId, DateTime dateBegin, DateTime dateEnd, TaskStates state,
			SourceObject source, long ownerId, long clientId, long categoryId, long filialId = -1, int page = 1, string filterString = "",
			List<long> operationsExchangeIds = null, long employeeId = -1, long companyId = -1, IDbTransaction tran = null)
		{
			// Single values become one-element lists, or null when not positive, so -1 imposes no
			// restriction. The single filialId is passed through for the other overload to merge.
			return GetPaysAll(direction, dogId > 0 ? new[] { dogId } : null, dateBegin, dateEnd, state, source, ownerId, clientId,
				categoryId > 0 ? new List<long> { categoryId } : null, null, page, filterString, operationsExchangeIds, employeeId, companyId,
				null, filialId, tran);
		}

		/// <summary>
		/// Страница платежей (по 100000) по спискам объектов, категорий, подкатегорий и филиалов
		/// </summary>
		public List<PayTask> GetPaysAll(MoneyDirection direction = MoneyDirection.Undefined, long[] fromIds = null,
			DateTime fromIdsFilter = default(DateTime), DateTime tillIdsFilter = default(DateTime), TaskStates state = TaskStates.Undefined,
			SourceObject source = null, long ownerId = -1, long clientId = -1, List<long> paysCategories = null, List<string> subCategories = null,
			int page = 1, string filterString = "", List<long> operationsExchangeIds = null, long employeeId = -1, long companyId = -1,
			List<long> filialIds = null, long filialId = -1, IDbTransaction tran = null)
		{
			// Page numbers start at 1; zero or a negative page is rejected before any query runs.
			if (0 >= page) { throw new ArgumentException("номер страницы должен быть >= 1"); }

			// The caller's filial list is copied, so adding filialId does not change the list
			// passed in. For example, [2, 3] with filialId 7 filters by 2, 3 and 7.
			var filials = filialIds != null ? new List<long>(filialIds) : new List<long>();
			if (filialId > 0) { filials.Add(filialId); }

			var filter = GetPaysFilter(direction, fromIdsFilter, tillIdsFilter, state, source != null ? new List<long> { source.Code } : null,
				BaseObjectTypes.None, ownerId, paysCategories, subCategories, filials, companyId > 0 ? new List<long> { companyId } : null,
				null, null, filterString, fromIds, clientId, employeeId, operationsExchangeIds, null, null, null, "");
			// Paging works on id descending with 100000 rows per page, which replaces the date
			// order set by GetPaysFilter.
			filter.Page = page;
			filter.PageSize = 100000;
			filter.OrderQuery = "order by id desc";
			filter.OrderColumnType = "bigint";

			// Each page is cut by id and then sorted again in memory by AccountingDate descending.
			// Rows within one page therefore come back in accounting date order, while page
			// borders still follow id.
			return Select(filter, tran).OrderByDescending(x => x.AccountingDate).ToList();
		}

		/// <summary>
		/// Платежи по договорам (первый или второй объект платежа)
		/// </summary>
		public List<PayTask> GetContractPayments(long[] dogIds, IDbTransaction tran = null)
		{
			// When dogIds is null or has no positive id, no contract condition is added. The query
			// is then limited only by PaysCondition and the base filter.
			var filter = CreateFilter();
			filter.AdditionalFilter = PaysCondition;
			var ids = dogIds?.Where(x => x > 0).ToList();
			if (ids != null && ids.Count > 0)
			{
				var list = string.Join(",", ids);
				// Unlike GetPaysFilter, each id matches only on the side whose object type is
				// Contract.
				filter.AdditionalFilter += string.Format(" and ((dogId in ({0}) and baseObjectType = {1}) or (SecondaryObjectId in ({0}) and SecondaryObjectType = {1}))",
					list, (int)BaseObjectTypes.Contract);
			}
			filter.OrderQuery = "order by id desc";
			filter.OrderColumnType = "bigint";
			return Select(filter, tran).OrderByDescending(x => x.AccountingDate).ToList();
		}

		public List<PayTask> GetPaymentsForOperation(long operationId, IDbTransaction tran = null)
		{
			return GetPaymentsForOperationsList(new List<long> { operationId }, tran);
		}

		/// <summary>
		/// Платежи, созданные операциями из списка
		/// </summary>
		public List<PayTask> GetPaymentsForOperationsList(List<long> operationIds, IDbTransaction tran = null)
		{
			// Zero, negative and duplicate ids are dropped, and an empty result returns at once
			// without a query. Operation ids are matched against docNumber. The ids go to
			// SplitArray with a chunk size of 300, each chunk runs as its own query, and results
			// are concatenated chunk by chunk, so ordering holds only within each chunk.
			var ids = operationIds?.Where(x => x > 0).Distinct().ToList();
			if (ids == null || ids.Count == 0) { return new List<PayTask>(); }

			var result = new List<PayTask>();
			foreach (var subIds in CommonTools.SplitArray(ids, 300))
			{
				var filter = CreateFilter();
				filter.AdditionalFilter = PaysCondition + " and docNumber in (" + string.Join(",", subIds) + ")";
				filter.OrderQuery = "order by factCreationDate desc, id desc";
				filter.OrderColumnType = "datetime";
				result.AddRange(Select(filter, tran));
			}
			return result;
		}

		public List<PayTask> GetPaymentsForCalculation(long calculationId, IDbTransaction tran = null)
		{
			return GetPaymentsForCalculationsIds(new List<long> { calculationId }, tran);
		}

		/// <summary>
		/// Платежи, которыми оплачены начисления из списка
		/// </summary>
		public List<PayTask> GetPaymentsForCalculationsIds(List<long> calculationIds, IDbTransaction tran = null)
		{
			// Works the same way as the operation lookup, but matches the calculationId column,
			// again in chunks of 300 positive distinct ids.
			var ids = calculationIds?.Where(x => x > 0).Distinct().ToList();
			if (ids == null || ids.Count == 0) { return new List<PayTask>(); }

			var result = new List<PayTask>();
			foreach (var subIds in CommonTools.SplitArray(ids, 300))
			{
				var filter = CreateFilter();
				filter.AdditionalFilter = PaysCondition + " and calculationId in (" + string.Join(",", subIds) + ")";
				filter.OrderQuery = "order by factCreationDate desc, id desc";
				filter.OrderColumnType = "datetime";
				result.AddRange(Select(filter, tran));
			}
			return result;
		}

		public List<PayTask> GetPaymentsForClient(long clientId, IDbTransaction tran = null)
		{
			var filter = CreateFilter();
			// clientId is inserted as given; a non-positive value is not treated as "no
			// restriction" here.
			filter.AdditionalFilter = PaysCondition + " and dogovorClientId = " + clientId;
			filter.OrderQuery = "order by factCreationDate desc, id desc";
			filter.OrderColumnType = "datetime";
			return Select(filter, tran);
		}

		/// <summary>
		/// Подотчетные платежи (с признаком подотчета)
		/// </summary>
		public List<PayTask> GetImprestPayments(IDbTransaction tran = null)
		{
			var filter = CreateFilter();
			// Selects every payment with a positive imprest flag. No order is set, so the order
			// comes from the base filter.
			filter.AdditionalFilter = PaysCondition + " and imprestFlag > 0";
			return Select(filter, tran);
		}

		/// <summary>
		/// Платежи с комиссией партнеров из списка; onlyFreedom - еще не вошедшие в начисление партнеру
		/// </summary>
		public List<PayTask> GetPaymentsForPartner(List<long> partnerIds, bool onlyFreedom, DateTime beginDate, DateTime endDate,
			long filteredFilialId, IDbTransaction tran = null)
		{
			// An empty or null partner list returns an empty list without a query.
			if (partnerIds == null || partnerIds.Count == 0) { return new List<PayTask>(); }

			var filter = CreateFilter();
			filter.AdditionalFilter = PaysCondition + " and PartnerId in (" + string.Join(",", partnerIds) + ")";
			// onlyFreedom keeps payments whose PartnerCalculationId is zero or below.
			if (onlyFreedom) { filter.AdditionalFilter += " and PartnerCalculationId <= 0"; }
			if (beginDate > DateTime2.MinSystemDate)
			{
				filter.AdditionalFilter += " and factCreationDate >= @beginDate";
				filter.FilterParams.Add(new SqlParameter("@beginDate", beginDate));
			}
			if (endDate > DateTime2.MinSystemDate)
			{
				// The end date always covers its whole day, whatever its time part: any time on
				// day D gives < midnight of D+1. This differs from AppendDates, which keeps a time
				// part inclusive.
				filter.AdditionalFilter += " and factCreationDate < @endDate";
				filter.FilterParams.Add(new SqlParameter("@endDate", endDate.Date.AddDays(1)));
			}
			if (filteredFilialId > 0) { filter.AdditionalFilter += " and filialId = " + filteredFilialId; }
			filter.OrderQuery = "order by factCreationDate desc, id desc";
			filter.OrderColumnType = "datetime";
			return Select(filter, tran);
		}

		/// <summary>
		/// Платежи кассовой смены
		/// </summary>
		public List<PayTask> GetPaysForCachExchange(long cachExchangeId, IDbTransaction tran)
		{
			var filter = CreateFilter();
			// The column is spelled cachExchangeId, the same name GetExchangeColumn returns for
			// cash point exchanges.
			filter.AdditionalFilter = PaysCondition + " and cachExchangeId = " + cachExchangeId;
			filter.OrderQuery = "order by factCreationDate desc, id desc";
			filter.OrderColumnType = "datetime";
			return Select(filter, tran);
		}

		/// <summary>
		/// Платежи операционной смены (или смены кассы) по ее типу; filter ограничивает юр. лицом
		/// </summary>
		public List<PayTask> GetOperationExchangePayments(OperationsExchangeItem item, OperationsExchangeFilter exchangeFilter, IDbTransaction tran)
		{
			// GetExchangeColumn picks the column from the exchange type and throws for unsupported
			// types. exchangeFilter may be null; only a positive CompanyId in it adds a condition.
			if (item == null) { throw new ArgumentNullException(nameof(item)); }

			var filter = CreateFilter();
			filter.AdditionalFilter = PaysCondition + " and " + GetExchangeColumn(item) + " = " + item.Id;
			if (exchangeFilter != null && exchangeFilter.CompanyId > 0) { filter.AdditionalFilter += " and companyId = " + exchangeFilter.CompanyId; }
			filter.OrderQuery = "order by id desc";
			filter.OrderColumnType = "bigint";
			return Select(filter, tran).OrderByDescending(x => x.AccountingDate).ToList();
		}

		/// <summary>
		/// Платежи источников из списка, не привязанные ни к одной смене типа item, проведенные после закрытия
		/// предыдущей смены; filialId &lt;= 0 - по всем филиалам
		/// </summary>
		public List<PayTask> GetFreedomPaysForExchange(OperationsExchangeItem item, long filialId, List<SourceObject> sources, IDbTransaction tran)
		{
			if (item == null) { throw new ArgumentNullException(nameof(item)); }
			// No sources returns an empty list without querying.
			if (sources == null || sources.Count == 0) { return new List<PayTask>(); }

			var filter = CreateFilter();
			// A value of zero or below in the exchange column means the payment belongs to no
			// exchange of this type.
			filter.AdditionalFilter = PaysCondition + " and " + GetExchangeColumn(item) + " <= 0";
			filter.AdditionalFilter += " and objectid_3 in (" + string.Join(",", sources.Select(x => x.Code)) + ")";
			if (filialId > 0) { filter.AdditionalFilter += " and filialId = " + filialId; }
			// The lower bound is strict, so a payment made exactly at PreviousClosedTime is not
			// returned.
			if (item.PreviousClosedTime > DateTime2.MinSystemDate)
			{
				filter.AdditionalFilter += " and factCreationDate > @previousClosedTime";
				filter.FilterParams.Add(new SqlParameter("@previousClosedTime", item.PreviousClosedTime));
			}
			return Select(filter, tran);
		}

		/// <summary>
		/// Shared by GetOperationExchangePayments and GetFreedomPaysForExchange. Any other exchange
		/// type throws, so a new type needs a case here before those methods accept it.
		/// </summary>
		private static string GetExchangeColumn(OperationsExchangeItem item)
		{
			switch (item.ExchangeType)
			{
				case OperationsExchangeTypes.Operations:
					return "operationsExchangeId";
				case OperationsExchangeTypes.CashPoint:
					return "cachExchangeId";
				default:
					throw new Exception("тип операционной смены не поддерживается");
			}
		}

		#endregion

		#region Суммы

		/// <summary>
		/// Остаток источника на дату (приход с плюсом, расход с минусом, внутренние движения не учитываются) по филиалам
		/// и юр. лицам; direction ограничивает одним направлением, categoryId и categoryIds - категориями.
		/// В sqlText - текст выполненного запроса.
		/// </summary>
		public double GetBalance(DateTime date, List<long> filialIds, List<long> companyIds, SourceObject source, MoneyDirection direction,
			long categoryId, List<long> categoryIds, IDbTransaction transaction, out string sqlText)
		{
			// In adds floatSumm and Out subtracts it; any other direction contributes 0. For
			// example, In 1000 and Out 300 give 700. parentId = 0 keeps only top-level rows. The
			// systemId and PaysCondition conditions repeat what the filters apply elsewhere,
			// because this query does not use a filter.
			var sql = new StringBuilder(string.Format(
				"select sum(case payDirection when {0} then floatSumm when {1} then floatSumm*(-1) else 0 end) from a2_tasks " +
				"where systemId = @systemId and parentId = 0 and {2}", (int)MoneyDirection.In, (int)MoneyDirection.Out, PaysCondition));
			var parameters = new List<SqlParameter> { new SqlParameter("@systemId", Config.PaysTaskCategoryId) };

			if (source != null)
			{
				sql.Append(" and objectid_3 = @sourceCode");
				parameters.Add(new SqlParameter("@sourceCode", source.Code));
			}
			if (direction != MoneyDirection.Undefined) { sql.Append(" and payDirection = " + (int)direction); }
			// Non-positive ids are dropped from the filial and company lists. A list with none
			// left adds no condition, which means all filials or all companies.
			if (filialIds != null && filialIds.Any(x => x > 0)) { sql.Append(" and filialId in (" + string.Join(",", filialIds.Where(x => x > 0)) + ")"); }
			if (companyIds != null && companyIds.Any(x => x > 0)) { sql.Append(" and companyId in (" + string.Join(",", companyIds.Where(x => x > 0)) + ")"); }
			var categories = new List<long>();
			if (categoryId > 0) { categories.Add(categoryId); }
			if (categoryIds != null) { categories.AddRange(categoryIds.Where(x => x > 0)); }
			if (categories.Count > 0) { sql.Append(" and objectid_1 in (" + string.Join(",", categories) + ")"); }
			// The date bound follows the same rule as AppendDates: a time part is inclusive, and
			// midnight covers the whole day.
			if (date > DateTime2.MinSystemDate)
			{
				if (date.TimeOfDay > TimeSpan.Zero)
				{
					sql.Append(" and factCreationDate <= @date");
					parameters.Add(new SqlParameter("@date", date));
				}
				else
				{
					sql.Append(" and factCreationDate < @date");
					parameters.Add(new SqlParameter("@date", date.AddDays(1).Date));
				}
			}

			// sqlText returns the exact text that was run, without the parameter values.
			sqlText = sql.ToString();
			return Math.Round(GetSumm(transaction, sqlText, parameters), 2);
		}

		/// <summary>
		/// Остаток всех источников на дату по филиалу и юр. лицу; в kassaOstatok - остаток источников-касс,
		/// в bankOstatok - остаток источников-расчетных счетов.
		/// </summary>
		public double GetOstatokSumm(DateTime date, long filialId, long companyId, out double kassaOstatok, out double bankOstatok)
		{
			// Runs one balance query per buffered source, with no direction or category limit and
			// no caller transaction. Cash sources add to kassaOstatok and bank sources to
			// bankOstatok; other source types count only in the total. A filialId or companyId of
			// zero or below drops that condition inside GetBalance. Each balance is already
			// rounded, and the sums are rounded again.
			kassaOstatok = 0d;
			bankOstatok = 0d;
			var total = 0d;
			foreach (var source in SourcesManager.SourcesBuffer.Values)
			{
				string sqlText;
				var balance = GetBalance(date, new List<long> { filialId }, new List<long> { companyId }, source, MoneyDirection.Undefined, -1, null, null, out sqlText);
				total += balance;
				if (source.AdditionalInfo.SourceType == MoneyTransferTypes.Cash) { kassaOstatok += balance; }
				else if (source.AdditionalInfo.SourceType == MoneyTransferTypes.Bank) { bankOstatok += balance; }
			}
			kassaOstatok = Math.Round(kassaOstatok, 2);
			bankOstatok = Math.Round(bankOstatok, 2);
			return Math.Round(total, 2);
		}

		/// <summary>
		/// Выполняет запрос суммы; пустая сумма (нет строк) - 0
		/// </summary>
		public double GetSumm(IDbTransaction transaction, string sql, List<SqlParameter> parameters)
		{
			// Each parameter is copied into a new SqlParameter, because ADO.NET lets a
			// SqlParameter belong to only one command's collection; reusing the caller's objects
			// would fail on a second call. SUM over no rows gives NULL, which arrives as DBNull
			// and is turned into 0.
			return TransactionHelper.InTransaction(t =>
			{
				using (var cmd = new SqlCommand(sql, (SqlConnection)t.Connection, (SqlTransaction)t))
				{
					if (parameters != null)
					{
						foreach (var p in parameters) { cmd.Parameters.Add(new SqlParameter(p.ParameterName, p.Value)); }
					}
					var res = cmd.ExecuteScalar();
					return res == null || res is DBNull ? 0d : Convert.ToDouble(res);
				}
			}, transaction);
		}

		#endregion

		/// <summary>
		/// Счета для кассового документа по категории: "корр. счет:счет" - для прихода (ПКО) дебет, для расхода (РКО) кредит
		/// </summary>
		public string GetAccountNumbersForCategory(long categoryId, MoneyDirection direction)
		{
			// Returns "correspondent account:account". In uses the PKO debit account and Out the
			// RKO credit account, and a missing part becomes an empty string, so a category with
			// only a correspondent account gives "X:". An unknown category or any other direction
			// returns an empty string.
			var cat = CategoriesFactory.GetCategoryByIdFromBuffer(categoryId);
			if (cat == null) { return ""; }
			switch (direction)
			{
				case MoneyDirection.In:
					return (cat.PKO_KorAccount ?? "") + ":" + (cat.PKO_Debet ?? "");
				case MoneyDirection.Out:
					return (cat.RKO_KorAccount ?? "") + ":" + (cat.RKO_Kredit ?? "");
				default:
					return "";
			}
		}
	}
}
