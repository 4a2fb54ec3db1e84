using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using OBBELOR.Libs;
using OBBELOR.Libs.DB;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Metrics.Periods;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Calculations;
using DRADELIN.Base.Money;
using DRADELIN.Base.Operations;
using DRADELIN.Base.OperationsExchange;
using DRADELIN.Base.Payments;
using DRADELIN.Base.PaymentRequests;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Utils;
using DRADELIN.Base.WPF.Utils.Annotations;

namespace DRADELIN.Base.Calculations
{
	/// <summary>
	/// Контейнер для объектов начислений (CalculationInfo) с функциями подготовки запросов к базе и заполнения свойств начислений
	/// </summary>
	public class CalculationItemsFactory : TaskBaseObjectFactory<CalculationInfo>
	{
		#region constructor

		/// <summary>
		/// Конструктор
		/// </summary>
		public CalculationItemsFactory() : base("a2_tasks") {
		}

		#endregion

		#region override methods

		/// <summary>
		/// Выборка начислений по списку ID
		/// </summary>
		public List<CalculationInfo> GetByIdsList(List<long> ids, [NotNull]IDbTransaction tran)
		{
			// проверяем параметры
			if (tran == null) { throw new ArgumentNullException("транзакция не задана"); }

			// выбираем только ненулевые ID
			var newIds = ids.Where(x => x > 0).Distinct().ToList();

			// если не осталось начислений для выборки
			if (newIds.Count == 0) { return new List<CalculationInfo>(); }

			// Non-positive ids and duplicates were dropped above, so the IN list below holds only
			// distinct positive ids. An empty list returns early and never reaches the query.
			var filter = CreateFilter();

			// только не удаленные начисления
			filter.AdditionalFilter = " parentId = 0";

			// только заполненные начисления
			filter.AdditionalFilter += " and objectType = " + (int)BaseObjectTypes.Calculation;

			// ограничиваем по ID начислений
			filter.AdditionalFilter += " and id in (" + string.Join(",", newIds) + ")";

			filter.OrderQuery = "order by factCreationDate desc, id desc";
			filter.OrderColumnType = "datetime";

			return GetByFilter(filter, tran).ToList();
		}

		/// <summary>
		/// Формирует список объектов фабрик данных для объекта
		/// </summary>
		/// <returns></returns>
		public override BaseDtoFactory GetDtoFactory()
		{
			return new CalculationDtoFactory();
		}

		/// <summary>
		/// Выбирает список идентификаторов начислений, связанных с операцией начисления пени по договорам
		/// </summary>
		/// <param name="operationId">идентификатор операции</param>
		/// <param name="tran">транзакция</param>
		/// <returns>список идентификаторов</returns>
		public List<long> GetCalculationIdsByPenyOperation(long operationId, [NotNull]IDbTransaction tran)
		{
			// формируем запрос
			var sql = "select distinct SomeObjectId from a2_tasks "
				+ string.Format("where objectType = {0} ", (int)BaseObjectTypes.Calculation)
				+ string.Format("and calcOperationId = {0} ", operationId)
				+ string.Format("and objectid_1 = {0} ", (int)PaysStandartCategories.DogovorPeny)
				+ string.Format("and SomeObjectType = {0}", (int) BaseObjectTypes.Operation);

			// выполняем запрос
			var result = Exec.GetIdsList(sql, (SqlTransaction)tran);

			// отдаем результат
			return result;
		}

		/// <summary>
		/// Выбирает отсортированные начисления пени по договорам по идентификаторам начислений по которым идет начисление пени
		/// </summary>
		/// <param name="calculationIds">идентификаторы начислений</param>
		/// <param name="tran">транзакция</param>
		public Dictionary<long, List<CalculationInfo>> GetPenyLstByCalculationIds(List<long> calculationIds, [NotNull]IDbTransaction tran)
		{
			// проверяем параметры
			if (tran == null) { throw new ArgumentNullException("транзакция не задана"); }

			// создаем результрующий словарь
			var result = new Dictionary<long, List<CalculationInfo>>();

			// проверяем параметры
			if (calculationIds == null || calculationIds.Count <= 0) { return result; }

			// создаем фильтр
			var filter = CreateFilter();

			// формируем список идентификаторов
			var calculationIdsStr = CommonTools.JoinSeparator(calculationIds, ",", false);

			// только не удаленные начисления заполненные
			filter.AdditionalFilter = string.Format(" objectType = {0}", (int)BaseObjectTypes.Calculation);
			filter.AdditionalFilter += string.Format(" and objectid_1 = {0}", (int)PaysStandartCategories.DogovorPeny);
			filter.AdditionalFilter += string.Format(" and SomeObjectType = {0}", (int) BaseObjectTypes.Operation);
			filter.AdditionalFilter += " and SomeObjectId in (" + calculationIdsStr + ")";

			// Groups penalty charges by the id of the charge they accrue on. Each group is sorted
			// by AccountingDate ascending, so its last item is the latest accrual, which
			// UpdateAccrualPenyDateAfterCancelOperation relies on.
			result = GetByFilter(filter, tran).ToList()
				.GroupBy(item => CommonTools.GetLong(item.SomeObjectId, false))
				.ToDictionary(g => g.Key, g => g.OrderBy(item => item.AccountingDate).ToList());

			// проверяем все переданные идентификаторы начислений
			foreach (var id in calculationIds)
			{
				// если в выборке присутствует начисление - пропускаем
				if (result.ContainsKey(id)) { continue; }

				// формируем пустую коллекцию начислений для начисления
				result.Add(id, new List<CalculationInfo>());
			}

			// Every requested id has an entry, empty when no penalty charge exists. Callers can
			// then tell "no penalties left" from "not requested" and reset that charge's accrual
			// date.
			return result;
		}

		/// <summary>
		/// Выборка начислений по списку ID договоров (не поддерживается с наследниками CalculationInfo!)
		/// </summary>
		/// <param name="ids">список ID</param>
		/// <param name="tran">транзакция</param>
		/// <returns></returns>
		public List<CalculationInfo> GetCalculationsForContractsList(List<long> ids, [NotNull]IDbTransaction tran)
		{
			// проверяем параметры
			if (tran == null) { throw new ArgumentNullException("транзакция не задана"); }

			// выбираем только ненулевые ID
			var newIds = ids.Where(x => x > 0).Distinct().ToList();

			// если не осталось начислений для выборки
			if (newIds.Count == 0) { return new List<CalculationInfo>(); }

			// The ids are queried in chunks of 300 to keep each IN list bounded. Ordering holds
			// only within a chunk, so the combined list is not globally sorted by creation date.
			var result = new List<CalculationInfo>();
			var idsSplitted = CommonTools.SplitArray(newIds, 300);
			foreach (var subIds in idsSplitted)
			{
				var filter = CreateFilter();
				// только не удаленные начисления
				filter.AdditionalFilter = " parentId = 0";

				// только заполненные начисления
				filter.AdditionalFilter += " and objectType = " + (int)BaseObjectTypes.Calculation;

				// ограничиваем по ID договоров
				filter.AdditionalFilter += " and " + string.Format("dogId in ({0}) and baseObjectType = {1}", string.Join(",", subIds), (int)BaseObjectTypes.Contract);

				filter.OrderQuery = "order by factCreationDate desc, id desc";
				filter.OrderColumnType = "datetime";

				result.AddRange(GetByFilter(filter, tran).ToList());
			}

			return result;
		}

		/// <summary>
		/// Выборка начислений по списку ID операций
		/// </summary>
		/// <param name="operationIds">список ID</param>
		/// <param name="tran">транзакция</param>
		/// <returns></returns>
		public List<CalculationInfo> GetCalculationsForOperationsList(List<long> operationIds, IDbTransaction tran = null)
		{
			// проверяем параметры
			if (operationIds == null || (operationIds != null && operationIds.Count == 0)) { return new List<CalculationInfo>(); }

			var filter = CreateFilter();
			filter.Page = 1;

			// только не удаленные начисления
			filter.AdditionalFilter = " parentId = 0";

			// только заполненные начисления
			filter.AdditionalFilter += " and objectType = " + (int)BaseObjectTypes.Calculation;

			// ограничиваем операциями
			filter.AdditionalFilter += " and calcOperationId in (" + string.Join(",", operationIds) + ")";

			filter.OrderQuery = "order by factCreationDate desc, id desc";
			filter.OrderColumnType = "datetime";

			// A null result means the query failed, not that nothing was found. An empty list is
			// returned as is.
			var result = GetByFilter(filter, tran)?.ToList();
			if (result == null)
			{
				var errorMessage = filter.LastError;
				if (string.IsNullOrEmpty(errorMessage)) { errorMessage = "ошибка получения списка начислений"; }
				throw new SimpleErrorMessageException(errorMessage);
			}
			return result;
		}

		/// <summary>
		/// Выборка списка начислений по списку идентификаторов
		/// </summary>
		/// <param name="ids">список идентификаторов</param>
		/// <param name="tran">транзакция</param>
		/// <returns>выбранный список</returns>
		public List<CalculationInfo> GetCalculations(List<long> ids, IDbTransaction tran)
		{
			// проверяем параметры
			if (ids == null || (ids != null && ids.Count == 0)) { return new List<CalculationInfo>(); }

			var filter = CreateFilter();

			// выбираем только по идентификаторам начислений
			filter.AdditionalFilter = " id in (" + string.Join(",", ids) + ")";

			// только калькуляции
			filter.AdditionalFilter += string.Format(" and objectType = {0}", (int)BaseObjectTypes.Calculation);
			filter.OrderQuery = "order by factCreationDate desc, id desc";
			filter.OrderColumnType = "datetime";

			return GetByFilter(filter, tran).ToList();
		}

		/// <summary>
		/// Выборка начиселния по идентификатору распоряжения пировщику/партнеру
		/// </summary>
		/// <param name="paymentOrderId">идентификатор распоряжения</param>
		/// <param name="tran">транзакция</param>
		/// <returns>объект начисления</returns>
		public CalculationInfo GetByPaymentOrderId(long paymentOrderId, IDbTransaction tran)
		{
			TaskFilter filter = CreateFilter();
			// Returns the first match only, or null if there is none. No order is set, so if
			// several rows match, which one comes first is not defined here.
			filter.AdditionalFilter += string.Format(" paymentOrderId = {0}", paymentOrderId);
			return GetByFilter(filter, tran).FirstOrDefault();
		}

		/// <summary>
		/// Функция разделения единого начисления на несколько объектов начислений.
		/// Непосредственно начисление не добавляется в базу - только вычислаются необходимые объекты
		/// </summary>
		/// <param name="totalSum">Итоговая сумма для разделенных начислений</param>
		/// <param name="estimatedDaysCount">Оценодчное количество дней в интервале</param>
		/// <param name="splitPeriodType">тип периода для группировки интервалов</param>
		/// <param name="intervalFrom">начало интервала</param>
		/// <param name="intervalTo">конец интервала</param>
		/// <param name="categoryId">идентификатор категории для всех разделяемых начислений</param>
		/// <param name="subCategory">подкатегория</param>
		/// <param name="description">описание</param>
		/// <returns>результат раздления в виде коллекции CalculationData</returns>
		public List<CalculationData> SplitCalculations(double totalSum, decimal estimatedDaysCount, TimeSpanPeriodType splitPeriodType, DateTime intervalFrom, DateTime intervalTo, long categoryId, string subCategory, string description)
		{
			var result = new List<CalculationData>();

			var periodFee = 0.0d;
			var remidnerSum = 0.0d;

			var periodList = DateTools.GetIntervalDates(intervalFrom, intervalTo, splitPeriodType);

            var totalDaysCount = DateTools.GetWholeDaysBeetwenDates(intervalFrom, intervalTo);

            double accountedSum = 0;

			// With a single period the whole sum goes to it and no daily fee is needed. With no
			// periods at all, both loops below are skipped and an empty list is returned.
			if (periodList.Count == 1) { remidnerSum = totalSum; }
			else
			{
				// вычисляем стоимость одного дня
				periodFee = Math.Round(totalSum / Convert.ToDouble(estimatedDaysCount), 2);

				// выполняем проход по всем периодам кроме последнего
				for (int i = 0; i < periodList.Count - 1; i++)
				{
					// берем интервал
					var interval = periodList[i];

					// Interval ends are one second before the next boundary, so adding a second
					// makes the end exclusive and counts whole days. For example, 01.01 00:00 to
					// 31.01 23:59:59 counts as 31 days.
					var intervalDaysCount = DateTools.GetWholeDaysBeetwenDates(interval.BeginTime, interval.EndTime.AddSeconds(1));

					accountedSum += Math.Round(periodFee * intervalDaysCount, 2);
				}

				// The last period gets whatever is left, so the parts always add up to totalSum
				// despite rounding. Example: 1000 with 17 days at 33.33 gives 566.61 for the first
				// period, and the last takes 433.39.
				remidnerSum = totalSum - accountedSum;
			}

			CalculationData calculation;

			DateTools.DateInterval dInterval;

			for (int i = 0; i < periodList.Count - 1; i++)
			{
				// берем интервал
				dInterval = periodList[i];

			    var daysCount = DateTools.GetWholeDaysBeetwenDates(dInterval.BeginTime, dInterval.EndTime.AddSeconds(1));

                // создаем объект начисления
                calculation = new CalculationData
				{
					// всегда приходное начисление
					Direction = MoneyDirection.In,

					// категория
					CategoryId = categoryId,
					SubCategory = subCategory,
					MoneyDescription = description,

					// сумма начисления
					Sum = Math.Round(periodFee * daysCount, 2),

					// количество оказанных услуг
					Amount = (decimal)Math.Round((dInterval.EndTime.AddSeconds(1) - dInterval.BeginTime).TotalDays, 2),

					// описание количества оказанных услуг
					AmountTitle = CommonTools.GetTimeIntervalString(dInterval.EndTime.AddSeconds(1) - dInterval.BeginTime),

					// интервалы для количества услуг
					AmountIntervalBegin = dInterval.BeginTime,
					AmountIntervalEnd = dInterval.EndTime.AddSeconds(1),

					// дата начисления
					AccountingDate = dInterval.BeginTime,

                    DontChangeAccountDateWithOperation = true,
				};

				// добавляем в коллекцию для обработки
				result.Add(calculation);
			}
			// The last period takes the remainder rather than fee × days, which absorbs the
			// rounding difference.
			if (periodList.Count > 0)
			{

				// пытаемся взять последний интервал
				dInterval = periodList[periodList.Count - 1];

				// создаем объект начисления
				calculation = new CalculationData
				{
					// всегда приходное начисление
					Direction = MoneyDirection.In,

					// категория
					CategoryId = categoryId,
					SubCategory = subCategory,
					MoneyDescription = description,

					// сумма начисления
					Sum = remidnerSum,

					// количество оказанных услуг
					Amount = (decimal)Math.Round((dInterval.EndTime.AddSeconds(1) - dInterval.BeginTime).TotalDays, 2),

					// описание количества оказанных услуг
					AmountTitle = CommonTools.GetTimeIntervalString(dInterval.EndTime.AddSeconds(1) - dInterval.BeginTime),

					// интервалы для количества услуг
					AmountIntervalBegin = dInterval.BeginTime,
					AmountIntervalEnd = dInterval.EndTime.AddSeconds(1),

					// дата начисления
					AccountingDate = dInterval.BeginTime,

                    DontChangeAccountDateWithOperation = true,
				};

				// добавляем в коллекцию для обработки
				result.Add(calculation);
			}

			// отдаем результат
			return result;
		}

		/// <summary>
		/// Moves the service interval of every calculation on the contract by shiftMinutes, which
		/// may be negative. Rows whose interval begin is still at the minimal system date are
		/// excluded, so unset dates keep their sentinel value.
		/// </summary>
		public void ShiftContractCalculationsAmountIntervalDates(long contractId, int shiftMinutes, [NotNull]IDbTransaction transaction)
		{
			// проверяем парамтры
			if (transaction == null) { throw new NullReferenceException("не задана транзакция"); }

			var sqlCommand = new SqlCommand("update a2_tasks "
				+ string.Format("set amountIntervalBegin = DATEADD(MINUTE,{0},amountIntervalBegin), ", shiftMinutes)
				+ string.Format("amountIntervalEnd = DATEADD(MINUTE,{0},amountIntervalEnd) ", shiftMinutes)
				+ string.Format("where objectType = {0} and ", (int)BaseObjectTypes.Calculation)
				+ "amountIntervalBegin > @minDate and ("
				+ string.Format("dogId = {0}", contractId)
				+ ")", transaction.Connection as SqlConnection) { Transaction = transaction as SqlTransaction, };
			sqlCommand.Parameters.AddWithValue("@minDate", DateTime2.MinSystemDate);
			sqlCommand.ExecuteNonQuery();
		}


		/// <summary>
		/// Every filter built by this factory is tied to the payments task category. Base defaults
		/// stay as they are, and only SystemId is added.
		/// </summary>
		protected override TaskFilter CreateFilter(bool onlyCreated, bool withoutParent)
		{
			var filter = base.CreateFilter(onlyCreated, withoutParent);

			// добавляем категорию платежей
			filter.SystemId = Payments.Config.PaysTaskCategoryId;

			return filter;
		}

		// override RestoreCollectionFilter
		public override object RestoreCollectionFilter(string moduleId, List<long> aviableUserFilials
			, long currentUserFilial, List<long> aviableUserCompanies, long currentUserId, List<string> currentUserRoles
			, Dictionary<string, string> filter, int? pageNumber, int? pageSize, string sortProperty, Tortalor.Aquilon2.Core.SortModes orderDirection)
		{
			var filialIds = new List<long>();
			List<long> companyIds = null;
			List<long> paysCategories = null;
			List<string> subCategories = null;
			var direction = MoneyDirection.Undefined;
			var objectType = BaseObjectTypes.None;
			List<PaymentResultStates> calculationStates = null;
			DateTime? dateBegin = null;
			DateTime? dateEnd = null;
			DateTime? dateContractBegin = null;
			DateTime? dateContractEnd = null;
			IEnumerable<ClientLegalStatusTypes?> clientLegalStatuses = null;
			IEnumerable<ClientLoyaltyStatusTypes?> clientLoyaltyStatuses = null;
			var currentOperationExchange = false;
			var fieldParseResult = false;
			var containsPartnerCalculation = false;
			long? partnerPaydStatus = null;
			long longTempValue = -1;
			List<string> contractTypes = null;
			List<DogovorFamily?> contractsFamilys = null;
			List<OperationTypes?> operationTypes = null;

			List<long> longTempColl;
			// Unknown keys are ignored. For repeated parse failures the earlier value, or the
			// default, remains in effect.
			foreach (var key in filter.Keys)
			{
				string filterString = filter[key];
				switch (key)
				{
					case "ddlMoneyMoveFilials":
						filialIds = DtoUtils.RestoreFilials(filterString, aviableUserFilials, currentUserFilial);
						break;

					case "ddlMoneyMoveCompany":
						companyIds = DtoUtils.RestoreCompanies(filterString, aviableUserCompanies);
						break;

					case "dateMoneyMoveBegin":
						dateBegin = DtoUtils.RestoreDate(filterString);
						break;

					case "dateMoneyMoveEnd":
						// The restored date has no time part; GetCalculationsFilter already includes
						// that whole day.
						dateEnd = DtoUtils.RestoreDate(filterString);
						break;

					case "dateContractBegin":
						dateContractBegin = DtoUtils.RestoreDate(filterString);
						break;

					case "dateContractEnd":
						dateContractEnd = DtoUtils.RestoreDate(filterString);
						break;

					case "ddlCategories":
						paysCategories = DtoUtils.RestoreLongCollection(filterString);
						break;

					case "ctrlSubCat":
						subCategories = DtoUtils.RestoreStringCollection(filterString);
						break;

					case "ddlPayDirection":
						fieldParseResult = long.TryParse(filterString, out longTempValue);
						if (!fieldParseResult) { break; }
						direction = (MoneyDirection)longTempValue;
						break;

					case "ddlObjectType":
						fieldParseResult = long.TryParse(filterString, out longTempValue);
						if (!fieldParseResult) { break; }
						// Negative values keep BaseObjectTypes.None, which means no object type
						// filter.
						objectType = ((longTempValue >= 0) ? (BaseObjectTypes)longTempValue : objectType);
						break;

					case "ddlPaymentResultStates":
						longTempColl = DtoUtils.RestoreLongCollection(filterString);
						if (longTempColl == null) { break; }
						calculationStates = longTempColl.Select(x => (PaymentResultStates)x).ToList();
						break;

					case "ddlClientLegalType":
						longTempColl = DtoUtils.RestoreLongCollection(filterString);
						if (longTempColl == null) { break; }
						clientLegalStatuses = longTempColl.Select(x => (ClientLegalStatusTypes?)x).ToList();
						break;

					case "ddlContractsCountType":
						longTempColl = DtoUtils.RestoreLongCollection(filterString);
						if (longTempColl == null) { break; }
						clientLoyaltyStatuses = longTempColl.Select(x => (ClientLoyaltyStatusTypes?)x).ToList();
						break;

					case "chbCurrentOperationExchange":
						currentOperationExchange = DtoUtils.RestoreBoolValueWithDefault(filterString);
						break;

					case "chbContainsPartnerCalculation":
						containsPartnerCalculation = DtoUtils.RestoreBoolValueWithDefault(filterString);
						break;

					case "ddlPartnerPaydStatus":
						fieldParseResult = long.TryParse(filterString, out longTempValue);
						if (!fieldParseResult) { break; }
						// Negative values leave the status null, so no paid or unpaid restriction
						// is applied.
						partnerPaydStatus = longTempValue >= 0 ? longTempValue : partnerPaydStatus;
						break;

					case "ddlContractsType":
						contractTypes = DtoUtils.RestoreStringCollection(filterString);
						break;

					case "ddlContractFamilyTypes":
						longTempColl = DtoUtils.RestoreLongCollection(filterString);
						if (longTempColl == null) { break; }
						contractsFamilys = longTempColl.Select(x => (DogovorFamily?)x).ToList();
						break;

					case "ddlOperationTypes":
						longTempColl = DtoUtils.RestoreLongCollection(filterString);
						if (longTempColl != null) { operationTypes = longTempColl.Select(x => (OperationTypes?)x).ToList(); }
						break;

					case "txtSmartFilter":
						// Умный фильтр обработан ранее в LoadCalculationsOperations
						break;
				}
			}

			List<long> operationsExchangeIds = null;
			// Only the latest operation shift of the selected filials is used, and
			// GetCalculationsFilter then ignores the date range.
			if (currentOperationExchange) { operationsExchangeIds = new OperationsExchangeItemsFactory().GetLastOperationsExchangeItems(filialIds, OperationsExchangeTypes.Operations, null).Select(x => x.Id).ToList(); }

			var result = GetCalculationsFilter(direction, null
				, dateBegin ?? DateTime2.MinSystemDate, dateEnd ?? DateTime2.MinSystemDate
				, dateContractBegin ?? DateTime2.MinSystemDate, dateContractEnd ?? DateTime2.MinSystemDate
				, objectType, -1, paysCategories, subCategories, filialIds, companyIds
				, contractTypes, contractsFamilys, null, operationsExchangeIds, calculationStates
				, clientLegalStatuses, clientLoyaltyStatuses, operationTypes
			);

			if (containsPartnerCalculation)
			{
				// The paid status is only considered together with the partner flag. Status 1
				// selects partner charges not yet settled (PartnerCalculationId <= 0), status 2
				// selects settled ones, and any other value adds no restriction.
				result.AdditionalFilter += " and PartnerId > 0";

				switch (partnerPaydStatus)
				{
					case 1:
						result.AdditionalFilter += " and PartnerCalculationId <= 0";
						break;

					case 2:
						result.AdditionalFilter += " and PartnerCalculationId > 0";
						break;

					default:
						break;
				}
			}

			return result;
		}


		/// <summary>
		/// Формирует фильтр для списка начислений
		/// </summary>
		/// <param name="direction">направление операции</param>
		/// <param name="dogIds">массив ID договоров</param>
		/// <param name="dateBegin">дата начала выборки</param>
		/// <param name="dateEnd">дата окончания выборки</param>
		/// <param name="dateContractBegin">дата начала выборки начислений, где они привязаны к договорам</param>
		/// <param name="dateContractEnd">дата окончания выборки начислений, где они привязаны к договорам</param>
		/// <param name="objectType">тип объекта начисления</param>
		/// <param name="ownerId">владелец</param>
		/// <param name="paysCategories">список категорий</param>
		/// <param name="subCategories">список подкатегорий</param>
		/// <param name="filialIds">список ID филиалов</param>
		/// <param name="companyIds">список ID компаний</param>
		/// <param name="contractTypes">строковые обозначения типов договоров</param>
		/// <param name="familys">семейства договоров</param>
		/// <param name="filterString">строка фильтра</param>
		/// <param name="operationsExchangeIds">список ID операционных смен операций выборки</param>
		/// <param name="calculationStates">список статусов начислений</param>
		/// <param name="clientLegalStatuses">Legal-статуса клиентов</param>
		/// <param name="clientLoyaltyStatuses">Статусы лояльности клиентов</param>
		public TaskFilter GetCalculationsFilter(MoneyDirection direction, long[] dogIds, DateTime dateBegin,
			DateTime dateEnd, DateTime dateContractBegin, DateTime dateContractEnd, BaseObjectTypes objectType, long ownerId, List<long> paysCategories,
			List<string> subCategories, List<long> filialIds, List<long> companyIds, List<string> contractTypes,
			List<DogovorFamily?> familys, string filterString, List<long> operationsExchangeIds = null, List<PaymentResultStates> calculationStates = null,
			IEnumerable<ClientLegalStatusTypes?> clientLegalStatuses = null, IEnumerable<ClientLoyaltyStatusTypes?> clientLoyaltyStatuses = null,
			List<OperationTypes?> operationTypes = null, long userIdForFiltering = -1, string userFilterColumnName = "")
		{
			// получаем фильтр
			var filter = CreateFilter();

			// проверяем задан ли владелец
			if (ownerId > 0) { filter.OwnerId = ownerId; }

			// только не удаленные операции
			filter.AdditionalFilter = " parentId = 0";

			// только заполненные начисления
			filter.AdditionalFilter += " and objectType = " + (int)BaseObjectTypes.Calculation;

			// обрабатываем фильтрацию по клиентским полям
			var clientFilter = new StringBuilder();

			// фильтруем по филиалам
			if (filialIds != null && filialIds.Any())
			{
				// Filial, legal-status and loyalty conditions are gathered in clientFilter and
				// attached to the main filter once, joined with "and".
				DefaultTaskItemsFactory<CalculationInfo>.AppendFilter(filter, clientFilter, filialIds, Conditions.Equal, "filialId", new[] { "filialId" });
			}

			// фильтруем по Legal-статусам
			var clientLegalStatusIds = clientLegalStatuses?.NotNull().Select(s => (long)s).ToList();
			if (clientLegalStatusIds != null && clientLegalStatusIds.Any())
			{
				DefaultTaskItemsFactory<CalculationInfo>.AppendFilter(filter, clientFilter, clientLegalStatusIds, Conditions.Equal, "ClientLegalStatus", new[] { "ClientLegalStatus" });
			}

			// фильтруем по статусам лояльности
			var clientLoyaltyStatusIds = clientLoyaltyStatuses?.NotNull().Select(s => (long)s).ToList();
			if (clientLoyaltyStatusIds != null && clientLoyaltyStatusIds.Any())
			{
				DefaultTaskItemsFactory<CalculationInfo>.AppendFilter(filter, clientFilter, clientLoyaltyStatusIds, Conditions.Equal, "ClientLoyaltyStatus", new[] { "ClientLoyaltyStatus" });
			}

			// если отобрали хотябы по одному клиентскому фильтру, накладываем его на выборку
			if (!string.IsNullOrEmpty(clientFilter.ToString())) { filter.AdditionalFilter += " and " + clientFilter.ToString(); }

			// проверяем задан ли фильтр по компаниям
			if (companyIds != null)
			{
				// проверяем выбрано ли в фильтре все доступное
				if (companyIds.Count(x => x > 0) != Companies.Config.CompaniesBuffer.Values.Count) { filter.AdditionalFilter += " and companyId in ( " + string.Join(",", companyIds) + ")"; }
			}

			if (paysCategories != null)
			{
				string payLstStr = "";
				foreach (long item in paysCategories)
				{
					// Non-positive category ids are skipped. If none remain, no category condition
					// is added at all.
					if (item <= 0) { continue; }
					payLstStr += item + ",";
				}
				if (payLstStr.Length > 0)
				{
					payLstStr = payLstStr.Substring(0, payLstStr.Length - 1);
					filter.AdditionalFilter += " and (objectid_1 in (" + payLstStr + "))";
				}

				// если передали и фильтр подкатегорий
				if (subCategories != null)
				{
					// Subcategories are only applied when a category list was given, and each
					// value goes in as its own parameter (@subCat0, @subCat1, ...).
					string subCatLstStr = "";
					var subCatIndex = 0;
					foreach (var item in subCategories)
					{
						if (string.IsNullOrEmpty(item)) { continue; }
						var subCatParamName = "@subCat" + subCatIndex++;
						subCatLstStr += subCatParamName + ",";
						filter.FilterParams.Add(new SqlParameter(subCatParamName, item));
					}
					if (subCatLstStr.Length > 0)
					{
						subCatLstStr = subCatLstStr.Substring(0, subCatLstStr.Length - 1);
						filter.AdditionalFilter += " and (subCategory in (" + subCatLstStr + "))";
					}
				}
			}

			// обрабатываем фильтрацию по строковому значению
			if (!string.IsNullOrEmpty(filterString))
			{
				// The search text is also tried as a number. A positive integer also matches id or
				// contract id, and a value of zero or more also matches the exact sum.
				long intValue = CommonTools.GetLong(filterString);
				double floatValue = CommonTools.GetDouble(filterString);

				// фильтр по подобию
				filter.AdditionalFilter += " and (" +
					"dogovorStringNumber like @osn or dogovorClientFio like @osn or description like @osn or moneyDescription like @osn" +
					((intValue > 0) ? " or id = " + intValue : "") +
					((intValue > 0) ? " or dogId = " + intValue : "") +
					((floatValue >= 0) ? " or floatSumm = @sum" : "") +
					" or categoryTitle like @osn  or externalCode like @osn or ownername like @osn or imprestUserName like @osn" +
					")";

				// параметр для подобия
				filter.FilterParams.Add(new SqlParameter("@osn", "%" + filterString + "%"));

				// параметр для суммы
				if (floatValue >= 0) { filter.FilterParams.Add(new SqlParameter("@sum", floatValue)); }
			}

			// проверяем передан ли direction
			if (direction != MoneyDirection.Undefined) { filter.AdditionalFilter += " and payDirection = " + (int)direction; }

			// проверяем очередь ли это
			if (dogIds != null)
			{
				string lstStr = "";
				foreach (long item in dogIds)
				{
					if (item <= 0) { continue; }
					lstStr += item + ",";
				}
				if (lstStr.Length > 0) { lstStr = lstStr.Substring(0, lstStr.Length - 1); }
				if (!string.IsNullOrEmpty(lstStr))
				{
					filter.AdditionalFilter += " and dogId in (" + lstStr + ")";
				}
			}

			// если передали тип объекта - фильтруем по нему
			if (objectType != BaseObjectTypes.None) { filter.AdditionalFilter += string.Format(" and baseObjectType = {0}", (long)objectType); }

			// проверяем указаны ди идентификаторы смен - если указаны то они более приоритетны
			if (operationsExchangeIds != null && operationsExchangeIds.Count > 0)
			{
				// обрабатывает случай когда всего одна смена
				if (operationsExchangeIds.Count == 0) { filter.AdditionalFilter += " and operationsExchangeId = " + operationsExchangeIds[0]; }
				else
				{
					// случай если смен нескольк - в этом случае пренебрегаем датами
					filter.AdditionalFilter += " and operationsExchangeId in (" + string.Join(",", operationsExchangeIds) + ")";
				}
			}
			else
			{
				// фильтруем по датам начала и окончания выборки начислений
				if (dateBegin > DateTime2.MinSystemDate)
				{
					filter.AdditionalFilter += " and factCreationDate >= @dateBegin";
					filter.FilterParams.Add(new SqlParameter("@dateBegin", dateBegin));
				}
				if (dateEnd > DateTime2.MinSystemDate)
				{
					// An end value with a time part is inclusive as given. A bare date includes
					// that whole day: for example, 05.03 becomes "< 06.03 00:00".
					if (dateEnd.Second > 0 || dateEnd.Minute > 0 || dateEnd.Hour > 0)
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

			// фильтруем по датам начала и окончания выборки начислений, где они привязаны к договорам
			if (dateContractBegin > DateTime2.MinSystemDate)
			{
				filter.AdditionalFilter += " and FirstSlaveObjectDate >= @DateContractBegin";
				filter.FilterParams.Add(new SqlParameter("@DateContractBegin", dateContractBegin));
			}
			// The contract end date is inclusive: everything before midnight of the following day.
			if (dateContractEnd > DateTime2.MinSystemDate)
			{
				filter.AdditionalFilter += " and FirstSlaveObjectDate < @DateContractEnd";
				filter.FilterParams.Add(new SqlParameter("@DateContractEnd", dateContractEnd.AddDays(1).Date));
			}

			// фильтруем по списку выбранных статусов начислений
			if (calculationStates != null && calculationStates.Count > 0)
			{
				if (calculationStates.Count == 1)
				{
					filter.AdditionalFilter += " and calculationState = " + (int)calculationStates[0];
				}
				else
				{
					filter.AdditionalFilter += " and calculationState in ("
						+ string.Join(",", calculationStates.Select(x => (int)x)) + ")";
				}
			}

			// обрабатываем фильтрацию по пользователю - возможно передан непустой идентификатор, который нужно учесть для фильтрации
			if (userIdForFiltering > 0 && !string.IsNullOrEmpty(userFilterColumnName))
			{
				// The column name is inserted as given, so it has to be an existing column of
				// a2_tasks.
				filter.AdditionalFilter += " and " + userFilterColumnName + " = " + userIdForFiltering;
			}

			// фильтруем по типу договора
			if (contractTypes != null && contractTypes.Count > 0)
			{
				var contractTypeParamNames = contractTypes.Select((x, i) => "@contractType" + i).ToList();
				for (var i = 0; i < contractTypes.Count; i++)
				{
					filter.FilterParams.Add(new SqlParameter(contractTypeParamNames[i], contractTypes[i] ?? ""));
				}
				var contractTypesList = string.Join(",", contractTypeParamNames);
				// A contract type matches either a charge whose base object is a contract with
				// that doc pack code, or one whose secondary object is a contract with that
				// descriptor. Null types are compared as an empty string.
				filter.AdditionalFilter += " and (" + string.Format("(docPackTypeCode in ({0}) and baseObjectType = {1}) or ", contractTypesList, (long)BaseObjectTypes.Contract)
					+ string.Format("(SecondaryObjectDescriptor2 in ({0}) and SecondaryObjectType = {1})", contractTypesList, (long)BaseObjectTypes.Contract) + ") ";
			}

			// фильтруем по семейству договора
			if (familys != null && familys.Count(f => f.HasValue && f != null) > 0)
			{
				// Families are converted to their codes and quoted. Null entries are ignored, and
				// if nothing remains no family condition is added.
				var contractFamilys = string.Join(",", familys.Where(f => f.HasValue && f != null).Select(f => "'" + f.Value.GetDogovorFamilyCode() + "'"));
				filter.AdditionalFilter += " and (" + string.Format("(familyTypeCode in ({0}) and baseObjectType = {1}) or ", contractFamilys, (long)BaseObjectTypes.Contract) +
					 string.Format("(SecondaryObjectDescriptor1 in ({0}) and SecondaryObjectType = {1})", contractFamilys, (long)BaseObjectTypes.Contract) + ") ";
			}

			// фильтруем по типу начисления
			if (operationTypes != null && operationTypes.Where(f => f.HasValue).Count() > 0)
			{
				var operTypes = operationTypes.Where(f => f.HasValue).Select(f => (int)f.Value);
				filter.AdditionalFilter += " and CalculationOperationType in (" + string.Join(",", operTypes) + ") ";
			}

			// отдаем описатель фильтра
			return filter;
		}

		public List<CalculationInfo> GetCalculationsForPartner(List<long> partnerIds, bool onlyFreedom,
			DateTime beginDate, DateTime endDate, long filteredFilialId, IDbTransaction tran = null)
		{
			// проверяем парамтры
			if (partnerIds == null) { return new List<CalculationInfo>(); }

			// проверяем длину списка партнеров
			if (partnerIds.Count == 0) { return new List<CalculationInfo>(); }

			var filter = CreateFilter();

			// только заполненные операции
			filter.AdditionalFilter = string.Format("objectType = {0}", (int)BaseObjectTypes.Calculation);

			// не выбираем откзанные
			filter.AdditionalFilter += string.Format(" and calculationState <> {0}", (int)PaymentResultStates.NotNeedPay);

			// устанавливаем список партнеров
			filter.AdditionalFilter += " and PartnerId in (" + string.Join(",", partnerIds) + ")";

			// если просят свободные
			if (onlyFreedom) { filter.AdditionalFilter += " and PartnerCalculationId <= 0"; }

			// если начало периода верное
			if (beginDate > DateTime2.MinSystemDate)
			{
				filter.AdditionalFilter += " and factCreationDate >= @beginDate";
				filter.FilterParams.Add(new SqlParameter("@beginDate", beginDate));
			}

			// если окончание периода верно
			if (endDate > DateTime2.MinSystemDate)
			{
				filter.AdditionalFilter += " and factCreationDate < @endDate";
				// The end date is inclusive for the whole day: the bound is the next midnight, and
				// any time part is dropped.
				filter.FilterParams.Add(new SqlParameter("@endDate", endDate.Date.AddDays(1)));
			}

			// если передали идентификатор фильтра филиалов
			if (filteredFilialId > 0) { filter.AdditionalFilter += string.Format(" and filialId = {0}", filteredFilialId); }

			// сортируем по дате
			filter.OrderQuery = "order by factCreationDate desc, id desc";
			filter.OrderColumnType = "datetime";

			// выполняем запрос
			return GetByFilter(filter, tran).ToList();
		}

		/// <summary>
		/// Выбирает список начислений для коллекции идентификаторов клиентов для заданного списка категорий и списка статусов начислений - пока используется в отчете маркетинга
		/// </summary>
		/// <param name="clientIds">коллекция идентификаторов</param>
		/// <param name="paysCategories">коллекция идентификаторов категорий, может быть null</param>
		/// <param name="calculationStates">коллекция статусов</param>
		/// <param name="tran">транзакция</param>
		/// <returns>экземпляр выбранных начислений</returns>
		public List<CalculationInfo> GetCalculationsForClients(List<long> clientIds, long[] paysCategories,
			List<PaymentResultStates> calculationStates, DateTime beginDate, DateTime endDate,
			bool onlyEmptyBaseObjectCalculations, IDbTransaction tran = null)
		{
			// проверяем парамтры
			if (clientIds == null) { return new List<CalculationInfo>(); }

			// проверяем длину списка клиентов
			if (clientIds.Count == 0) { return new List<CalculationInfo>(); }

			var filter = CreateFilter();

			// только заполненные операции
			filter.AdditionalFilter = string.Format("objectType = {0} and parentid = 0", (int)BaseObjectTypes.Calculation);

			// формируем список клиентов
			filter.AdditionalFilter += " and dogovorClientId in (" + string.Join(",", clientIds) + ")";

			// если задан список категорий - накладываем фильтр
			if (paysCategories != null && paysCategories.Length > 0) { filter.AdditionalFilter += " and (objectid_1 in (" + string.Join(",", paysCategories.Select(x => x.ToString()).ToArray()) + "))"; }

			// если начало периода верное
			if (beginDate > DateTime2.MinSystemDate)
			{
				filter.AdditionalFilter += " and factCreationDate >= @beginDate";
				filter.FilterParams.Add(new SqlParameter("@beginDate", beginDate));
			}

			// если окончание периода верно
			if (endDate > DateTime2.MinSystemDate)
			{
				filter.AdditionalFilter += " and factCreationDate < @endDate";
				// Unlike the partner query, this end date is used as an exclusive bound exactly as
				// passed.
				filter.FilterParams.Add(new SqlParameter("@endDate", endDate));
			}

			// только начисления не привязанные к договору/начислению
			if (onlyEmptyBaseObjectCalculations)
			{
				// Keeps charges that reference a contract neither as the base object nor as the
				// secondary object.
				filter.AdditionalFilter += string.Format(" and ((dogId <= 0 or (dogId > 0 and baseObjectType <> {0})) and (SecondaryObjectId <= 0 or (SecondaryObjectId > 0 and SecondaryObjectType <> {1}) ))", (int)BaseObjectTypes.Contract, (int)BaseObjectTypes.Contract);
			}

			// фильтруем по списку выбранных статусов операций
			if (calculationStates != null && calculationStates.Count > 0)
			{
				if (calculationStates.Count == 1)
				{
					filter.AdditionalFilter += " and calculationState = " + (int)calculationStates[0];
				}
				else
				{
					filter.AdditionalFilter += " and calculationState in ("
						+ string.Join(",", calculationStates.Select(x => (int)x)) + ")";
				}
			}

			// сортируем по дате
			filter.OrderQuery = "order by factCreationDate desc, id desc";
			filter.OrderColumnType = "datetime";

			// выполняем запрос
			return GetByFilter(filter, tran).ToList();
		}

		/// <summary>
		/// Выбирает список начислений для заданного ИД клиента для заданного списка категорий и списка статусов начислений
		/// </summary>
		/// <param name="clientId">идентификатор</param>
		/// <param name="paysCategories">коллекция идентификаторов категорий, может быть null</param>
		/// <param name="calculationStates">коллекция статусов</param>
		/// <param name="tran">транзакция</param>
		/// <returns>экземпляр выбранных начислений</returns>
		public List<CalculationInfo> GetCalculationsForClient(long clientId, long[] paysCategories,
			List<PaymentResultStates> calculationStates, DateTime beginDate, DateTime endDate,
			bool onlyCalculationsWithotContracts, IDbTransaction tran = null)
		{
			// проверяем параметры
			if (0L >= clientId) { return new List<CalculationInfo>(); }

			var filter = GetCalculationsFilerForClient(clientId, paysCategories, calculationStates, beginDate,
				endDate, onlyCalculationsWithotContracts);

			// выполняем запрос
			return GetByFilter(filter, tran).ToList();
		}

		/// <summary>
		/// Формирует фильтр для списка начислений выбранного клиента
		/// </summary>
		public TaskFilter GetCalculationsFilerForClient(long clientId, long[] paysCategories, List<PaymentResultStates> calculationStates,
			DateTime beginDate, DateTime endDate, bool onlyCalculationsWithotContracts)
		{
			// получаем фильтр
			var filter = CreateFilter();

			// валидные начисления
			filter.AdditionalFilter = string.Format("objectType = {0} and parentid = 0", (int)BaseObjectTypes.Calculation);

			// фильтруем по списку выбранных статусов начислений
			if (calculationStates != null && calculationStates.Count > 0)
			{
				if (calculationStates.Count == 1)
				{
					filter.AdditionalFilter += " and calculationState = " + (int)calculationStates[0];
				}
				else
				{
					filter.AdditionalFilter += " and calculationState in ("
						+ string.Join(",", calculationStates.Select(x => (int)x)) + ")";
				}
			}

			// фильтруем по клиенту
			filter.AdditionalFilter += " and dogovorClientId = @clientId";
			filter.FilterParams.Add(new SqlParameter("@clientId", clientId));

			// если задан список категорий - накладываем фильтр
			if (paysCategories != null && paysCategories.Length > 0) { filter.AdditionalFilter += " and (objectid_1 in (" + string.Join(",", paysCategories.Select(x => x.ToString()).ToArray()) + "))"; }

			// если начало периода верное
			if (beginDate > DateTime2.MinSystemDate)
			{
				filter.AdditionalFilter += " and factCreationDate >= @beginDate";
				filter.FilterParams.Add(new SqlParameter("@beginDate", beginDate));
			}

			// если окончание периода верно
			if (endDate > DateTime2.MinSystemDate)
			{
				filter.AdditionalFilter += " and factCreationDate < @endDate";
				filter.FilterParams.Add(new SqlParameter("@endDate", endDate));
			}

			// только начисления не привязанные к договору
			if (onlyCalculationsWithotContracts)
			{
				filter.AdditionalFilter += string.Format(" and ((dogId <= 0 or (dogId > 0 and baseObjectType <> {0})) and (SecondaryObjectId <= 0 or (SecondaryObjectId > 0 and SecondaryObjectType <> {1}) ))", (int)BaseObjectTypes.Contract, (int)BaseObjectTypes.Contract);
			}

			// сортируем по дате
			filter.OrderQuery = "order by factCreationDate desc, id desc";
			filter.OrderColumnType = "datetime";
			return filter;
		}

		/// <summary>
		/// Добавляет начисление в базу
		/// </summary>
		/// <param name="filialId">код филиала</param>
		/// <param name="companyId">компания, где сгенерировано начисление</param>
		///	<param name="direction">направление операции</param>
		/// <param name="externalCode">внешний код</param>
		/// <param name="primaryObject">договор к которому привязаны начисления/операции</param>
		/// <param name="secondaryObject">2-й объект БО</param>
		///	<param name="client">экземпляр клиента, к которому привязано начисление/операции</param>
		/// <param name="accountingDate">дата начисления/операции</param>
		/// <param name="dontChangeAccountDateWithOperation">true - при изменении даты операции дата начисления не меняется</param>
		/// <param name="contractUsers">коллекция ограниченного состава данных от пользователе по договорам</param>
		/// <param name="payCategory">идентификатор категории начисления</param>
		/// <param name="subCategory">подкатегория начисления</param>
		/// <param name="ownerId">владелец</param>
		/// <param name="ownerTitle">название владельца</param>
		///	<param name="description">наименование начисления</param>
		/// <param name="comment">примечание к операции</param>
		/// <param name="sum">сумма начисления</param>
		/// <param name="amount">Количество оказанных услуг</param>
		/// <param name="amountTitle">Описание количество оказанных услуг</param>
		/// <param name="amounIntervalBegin">Начало интервала оказания услуг</param>
		/// <param name="amountIntervalEnd">Окончание интервала оказания услуг</param>
		/// <param name="partnerid">идентификатор партнера</param>
		/// <param name="partnerName">название контрагента</param>
		/// <param name="partnerPercent">процент контрагента</param>
		/// <param name="calculationOperationId">идентификатор операции, к которой привязано начисление</param>
		/// <param name="operationType">тип операции, по которой создан начисление</param>
		/// <param name="tran">транзакция</param>
		/// <returns>экземпляр начисления CalculationInfo</returns>
		public CalculationInfo AddCalculation(long filialId, long companyId, MoneyDirection direction, string externalCode,
			IBaseObject primaryObject, IBaseObject secondaryObject, ClientInfo client, DateTime accountingDate, bool dontChangeAccountDateWithOperation,
			List<ContractUserTypeInfo> contractUsers, long payCategory, string subCategory, long ownerId, string ownerTitle, string description,
			string comment, double sum, decimal amount, string amountTitle,
			DateTime amounIntervalBegin, DateTime amountIntervalEnd, long partnerid, string partnerName,
			double partnerPercent, long calculationOperationId = 0, OperationTypes operationType = OperationTypes.None, IDbTransaction tran = null)
		{
			// возвращаемый объект
			CalculationInfo calculation = null;

			// сообщение об ошибке
			string errorMessage = "";

			// The filial is required. Without it an exception is thrown and nothing is written.
			if (filialId > 0)
			{
				if (string.IsNullOrEmpty(errorMessage))
				{
					// Angle brackets are stripped from the description before it is stored.
					if (!string.IsNullOrEmpty(description)) { description = description.Replace("<", "").Replace(">", ""); }

					// получаем категорию
					FinCategory cat = CategoriesFactory.GetCategoryByIdFromBuffer(payCategory);

					// создаем объект начисления
					calculation = new CalculationInfo();
					// A zero sum is always recorded as an internal movement, whatever direction
					// was passed.
					if (sum == 0)
					{
						direction = MoneyDirection.Internal;
					}
					calculation.Direction = direction;
					calculation.AccountingDate = accountingDate;
					calculation.CalculationClientId = client?.ItemID ?? -1;
					calculation.CalculationClientFio = client?.DisplayName ?? "";
					calculation.ClientLegalStatus = client?.ClientLegalStatus ?? ClientLegalStatusTypes.None;
					calculation.ClientLoyaltyStatus = client?.ClientLoyaltyStatus ?? ClientLoyaltyStatusTypes.None;

					var contractBonusPercent = 0.0d;
					if (primaryObject != null)
					{
						var contract1 = primaryObject as BaseDogovor;
						// A contract's bonus percent only counts while its validity date is not
						// earlier than the accounting date.
						if (contract1 != null && contract1.CurrentCalculatedBonusPercentBeforeDate >= accountingDate)
						{
							contractBonusPercent = Convert.ToDouble(contract1.CurrentCalculatedBonusPercent);
						}
					}
					// The secondary object is consulted only when the primary one gave no bonus
					// percent.
					if (contractBonusPercent == 0 && secondaryObject != null)
					{
						var contract2 = secondaryObject as BaseDogovor;
						if (contract2 != null && contract2.CurrentCalculatedBonusPercentBeforeDate >= accountingDate)
						{
							contractBonusPercent = Convert.ToDouble(contract2.CurrentCalculatedBonusPercent);
						}
					}
					var calculatedBonusPercent = client?.BonusPercent ?? 0;
					// The larger of the client and contract percents wins, and the configured
					// default applies when both are zero or less. Example: client 3 and contract 5
					// gives 5, while 0 and 0 gives the default.
					if (contractBonusPercent > calculatedBonusPercent) { calculatedBonusPercent = contractBonusPercent; }
					if (calculatedBonusPercent <= 0) { calculatedBonusPercent = Money.Config.CalculatedBonusesPercent; }
					calculation.ClientBonusPercentForCalculation = calculatedBonusPercent;

					calculation.ExternalCode = externalCode;
					calculation.OwnerId = ownerId;
					calculation.OwnerTitle = ownerTitle;
					calculation.SystemId = Payments.Config.PaysTaskCategoryId;
					calculation.CategoryId = payCategory;
					calculation.CategoryTitle = cat.Title;
					calculation.SubCategory = subCategory;
					calculation.SetCalculationSum(sum, partnerid, partnerName, partnerPercent);
					calculation.Amount = amount;
					calculation.AmountTitle = amountTitle;
					calculation.AmountIntervalBegin = amounIntervalBegin;
					calculation.AmountIntervalEnd = amountIntervalEnd;
					calculation.MoneyDescription = description;
					calculation.Annotation = comment;
					calculation.FilialId = Convert.ToInt32(filialId);
					calculation.DontChangeAccountDateWithOperation = dontChangeAccountDateWithOperation;
					calculation.CalculationOperationId = calculationOperationId;
					calculation.CalculationOperationType = operationType;

					// пытаемся сформировать информацию о компании
					calculation.CompanyId = companyId;
					// Slave objects are set after the sum and partner data, immediately before the
					// insert.
					calculation.SetSlaveObjects(primaryObject, secondaryObject);

					// обрабатываем коллекцию с данными пользователей из договора(счета и т.п.)
					if (contractUsers != null)
					{
						// For a repeated user type, the last entry in the list wins. Closed
						// entries are ignored.
						foreach (var user in contractUsers)
						{
							switch (user.UserType)
							{
								case ContractUserTypes.Open:
									calculation.OpenedContractManagerId = user.UserId;
									calculation.OpenedContractManagerName = user.UserName;
									break;
								case ContractUserTypes.KPI_1:
									calculation.KpiManagerId = user.UserId;
									calculation.KpiManagerName = user.UserName;
									break;
								case ContractUserTypes.KPI_2:
									calculation.KpiManagerId_2 = user.UserId;
									calculation.KpiManagerName_2 = user.UserName;
									break;
								case ContractUserTypes.KPI_3:
									calculation.KpiManagerId_3 = user.UserId;
									calculation.KpiManagerName_3 = user.UserName;
									break;
								case ContractUserTypes.Request:
									calculation.RequestCreatorManagerId = user.UserId;
									calculation.RequestCreatorManagerName = user.UserName;
									break;
								case ContractUserTypes.Sign:
									calculation.SignContractManagerId = user.UserId;
									calculation.SignContractManagerName = user.UserName;
									break;
								case ContractUserTypes.FirstPayment:
									calculation.FirstPaymentManagerId = user.UserId;
									calculation.FirstPaymentManagerName = user.UserName;
									break;
								case ContractUserTypes.Closed:
									break;
							}
						}
					}

					// объявляем переменную результата
					bool result = false;
					// The insert runs inside the caller's transaction when one is given, and
					// otherwise on its own.
					if (tran == null) { result = calculation.Add(); }
					else { result = calculation.Add(tran); }

					// если объект не смогли добавить - формируем сообщение об ошибке
					if (!result)
					{
						throw new Exception("ошибка создания начисления: " + calculation.LastError);
					}

					// получаем свежесозданное начисление непосредественно из базы
					if (tran == null) { calculation = new CalculationInfo(calculation.Id); }
					else { calculation = new CalculationInfo(calculation.Id, tran); }

					if (!calculation.Loaded) { throw new Exception("ошибка выборки созданного начисления"); }
				}
			}
			else { throw new Exception("не указан код филиала для добавления начисления"); }

			return calculation;
		}

		/// <summary>
		/// Пересчет параметров начислений
		/// </summary>
		public void RecalcCalculations(List<long> ids, IDbTransaction tran)
		{
			// Duplicate ids are removed so that each charge is recalculated only once.
			var idsDict = new Dictionary<long, long>();
			foreach (var id in ids)
			{
				if (idsDict.ContainsKey(id)) { continue; }
				idsDict.Add(id, id);
			}
			RecalcCalculations(idsDict, tran);
		}

		public void RecalcCalculations(List<CalculationInfo> calculations, IDbTransaction tran)
		{
			foreach (var calculation in calculations)
			{
				calculation.RecalcCalculation(tran);
			}
		}

		/// <summary>
		/// Пересчет параметров начислений
		/// </summary>
		public List<CalculationInfo> RecalcCalculations(Dictionary<long, long> ids, IDbTransaction tran)
		{
			List<CalculationInfo> calculationLst = new List<CalculationInfo>();
			foreach (var id in ids.Values)
			{
				var calcInfo = new CalculationInfo(id, tran);
				if (calcInfo != null && calcInfo.Loaded)
				{
					// Payment requests are reloaded as PaymentRequest so that their own
					// recalculation runs instead of the base one.
					if (calcInfo.RealObjectPaymentType == PayTypes.PaymentRequest)
					{
						var paymentrequest = new PaymentRequest(id, tran);
						calculationLst.Add(paymentrequest);
					}
					else
					{
						calculationLst.Add(calcInfo);
					}
				}
				else { throw new Exception("ошибка загрузки начисления"); }
			}
			// Recalculation starts only after all charges have loaded. One load failure throws
			// before anything has been recalculated.
			RecalcCalculations(calculationLst, tran);
			return calculationLst;
		}

		/// <summary>
		/// Обновляет даты начисления пени, которые зависят от операций
		/// </summary>
		/// <param name="calculationIds">список начислений, которые необходимо пересчитать</param>
		/// <param name="tran">транзакция</param>
		public void UpdateAccrualPenyDateAfterCancelOperation(List<long> calculationIds, IDbTransaction tran)
		{
			// проверяем параметры
			if (calculationIds == null) { return; }

			if (calculationIds.Count > 0)
			{
				var calculationItemsFactory = new CalculationItemsFactory();

				// проходим по все переданным начислениям
				foreach (var penyLstItem in calculationItemsFactory.GetPenyLstByCalculationIds(calculationIds, tran))
				{
					// собираем объекты начислений пени, которые относятся к начислению
					var calculation = new CalculationInfo(penyLstItem.Key, tran);
					var calculationPenyLst = penyLstItem.Value;

					// если коллекция на проверку не пустая
					if (calculationPenyLst != null)
					{
						// When no penalty charges remain, the last accrual date goes back to the
						// minimal system date.
						if (calculationPenyLst.Count == 0)
						{
							calculation.LastAccrualPenyDate = DateTime2.MinSystemDate;
						}
						else
						{
							// The list is sorted by AccountingDate ascending, so the last item is
							// the latest accrual.
							calculation.LastAccrualPenyDate = calculationPenyLst.Last().AccountingDate;
						}

						// обновляем объект
						if (!calculation.UpdateTask((SqlTransaction)tran)) { throw new Exception("ошибка обновления даты начисления пени"); }
					}
				}
			}
		}

		/// <summary>
		/// Функция обновляет дату начисления пени
		/// </summary>
		/// <param name="calculationIds">список идентификаторов обновляемых начислений</param>
		/// <param name="paymentDate">дата начисления пени</param>
		public void SetAccrualPenyDate(List<long> calculationIds, DateTime paymentDate, IDbTransaction tran)
		{
			// All listed charges receive the same date in one UPDATE. A transaction with a
			// connection is required, because the command takes both from it.
			var calculationIdsStr = CommonTools.JoinSeparator(calculationIds, ",", false);

			var sqlCommand = new SqlCommand("update a2_tasks"
				+ " set LastAccrualPenyDate = @LastAccrualPenyDate where id in (" + calculationIdsStr + ")")
			{
				Connection = (SqlConnection)tran.Connection,
				Transaction = (SqlTransaction)tran
			};
			sqlCommand.Parameters.AddWithValue("@LastAccrualPenyDate", paymentDate);
			sqlCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// Выбирает коллекцию начислений, относящихся к заданной операционной смене
		/// </summary>
		public List<CalculationInfo> GetCalculationsOperationExchange(OperationsExchangeItem item, IDbTransaction transaction)
		{
			// проверяем параметры
			if (item == null) { throw new ArgumentNullException("item"); }

			var filter = CreateFilter();
			filter.AdditionalFilter += " objectType = " + (int)BaseObjectTypes.Calculation;
			// Only operation shifts and cash point shifts are supported; any other type throws.
			switch (item.ExchangeType)
			{
				case OperationsExchangeTypes.Operations:
					filter.AdditionalFilter += " and operationsExchangeId = " + item.Id;
					break;
				case OperationsExchangeTypes.CashPoint:
					filter.AdditionalFilter += " and cachExchangeId = " + item.Id;
					break;
				default:
					throw new Exception("тип операционной смены не поддерживается");
			}

			filter.OrderQuery = "order by id desc";
			filter.OrderColumnType = "bigint";
			// The SQL sorts by id, and the result is re-sorted in memory by AccountingDate
			// descending. A null result becomes an empty list.
			return GetByFilter(filter, transaction)?.OrderByDescending(x => x.AccountingDate).ToList() ?? new List<CalculationInfo>();
		}

		/// <summary>
		/// Выбирает список начислений по параметрам фильтрации
		/// </summary>
		/// <param name="direction">направление начисления</param>
		/// <param name="dogIds">массив идентификаторов договоров</param>
		/// <param name="dateBegin">начало периода выборки</param>
		/// <param name="dateEnd">окончание периода выборки</param>
		/// <param name="ownerId">владелец начисления</param>
		/// <param name="paysCategories">типы начислений</param>
		/// <param name="filialId">код филиала</param>
		/// <param name="page">номер страницы</param>
		/// <param name="filterString">строка фильтра</param>
		/// <param name="operationsExchangeIds">идентификаторы смен операций</param>
		/// <param name="operationId">идентификатор операции начисления</param>
		/// <param name="companyId">идентификатор компании, к которой относится начисление</param>
		/// <param name="tran">транзакция</param>
		/// <returns>список выбранных начислений</returns>
		public List<CalculationInfo> GetCalculations(MoneyDirection direction, long[] dogIds, DateTime dateBegin,
			DateTime dateEnd, long ownerId, List<long> paysCategories, long filialId, int page, string filterString,
			List<long> operationsExchangeIds = null, long operationId = -1, long companyId = -1, IDbTransaction tran = null)
		{
			// получаем пустой описатель фильтра
			var filter = CreateFilter();

			// проверки парамтеров
			if (0 >= page) { throw new ArgumentException("номер страницы должен быть >= 1"); }

			filter.Page = page;
			// A large page size effectively returns all rows on one page.
			filter.PageSize = 100000;

			// проверяем задан ли владелец
			if (ownerId > 0) { filter.OwnerId = ownerId; }

			filter.AdditionalFilter = filter.AdditionalFilter + " objectType = " + (int)BaseObjectTypes.Calculation;

			// обрабатываем фильтрацию по клиенту
			if (filialId > 0) { filter.AdditionalFilter += " and filialId = " + filialId; }

			// проверяем задан ли фильтр по компаниям
			if (companyId > 0) { filter.AdditionalFilter += " and companyId = " + companyId; }

			// The operation restriction is added only for a positive id.
			if (operationId > 0) { filter.AdditionalFilter += " and calcOperationId = " + operationId; }

			if (paysCategories != null)
			{
				string payLstStr = "";
				foreach (long item in paysCategories)
				{
					if (item <= 0) { continue; }
					payLstStr += item + ",";
				}
				if (payLstStr.Length > 0)
				{
					payLstStr = payLstStr.Substring(0, payLstStr.Length - 1);
					filter.AdditionalFilter += " and (objectid_1 in (" + payLstStr + "))";
				}
			}

			// обрабатываем фильтрацию по строковому значению
			if (!string.IsNullOrEmpty(filterString)) {

				long intValue = CommonTools.GetLong(filterString);
				double floatValue = CommonTools.GetDouble(filterString);

				// фильтр по подобию
				filter.AdditionalFilter += " and (" +
					"dogovorStringNumber like @osn or dogovorClientFio like @osn or description like @osn " +
					((intValue > 0) ? " or id = " + intValue : "") +
					((floatValue >= 0) ? " or floatSumm = @sum" : "") +
					" or imprestUserName like @osn" +
					")";

				// параметр для подобия
				filter.FilterParams.Add(new SqlParameter("@osn", "%" + filterString + "%"));

				// параметр для суммы
				if (floatValue >= 0) { filter.FilterParams.Add(new SqlParameter("@sum", floatValue)); }
			}

			// проверяем передан ли direction
			if (direction != MoneyDirection.Undefined) { filter.AdditionalFilter += " and payDirection = " + (int)direction; }

			// проверяем очередь ли это
			if (dogIds != null)
			{
				if (dogIds.Length == 1)
				{
					// A single contract id is used only if it is positive. In a longer list,
					// non-positive ids are dropped.
					if (dogIds[0] > 0) { filter.AdditionalFilter += " and (" + string.Format("dogId = {0}", dogIds[0]) + ")"; }
				}
				else if (dogIds.Count(x => x > 0) > 0) { filter.AdditionalFilter += " and (dogId in (" + string.Join(",", dogIds.Where(x => x > 0)) + "))"; }
			}

			// проверяем указаны ди идентификаторы смен - если указаны то они более приоритетны
			if (operationsExchangeIds != null && operationsExchangeIds.Count > 0)
			{
				// обрабатывает случай когда всего одна смена
				if (operationsExchangeIds.Count == 0) { filter.AdditionalFilter += " and operationsExchangeId = " + operationsExchangeIds[0]; }
				else
				{
					// случай если смен нескольк - в этом случае пренебрегаем датами
					filter.AdditionalFilter += " and operationsExchangeId in (" + string.Join(",", operationsExchangeIds) + ")";
				}
			}
			else
			{
				// фильтруем по датам начала и окончания выборки операций
				if (dateBegin > DateTime2.MinSystemDate)
				{
					filter.AdditionalFilter += " and factCreationDate >= @dateBegin";
					filter.FilterParams.Add(new SqlParameter("@dateBegin", dateBegin));
				}
				if (dateEnd > DateTime2.MinSystemDate)
				{
					if (dateEnd.Second > 0 || dateEnd.Minute > 0 || dateEnd.Hour > 0)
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

			// The database sorts by id for paging, and the final order is by AccountingDate
			// descending in memory.
			filter.OrderQuery = "order by id desc";
			filter.OrderColumnType = "bigint";

			var calculations = GetByFilter(filter, tran)?.ToList();
			if (calculations == null)
			{
				var errorMessage = filter.LastError;
				if (string.IsNullOrEmpty(errorMessage)) { errorMessage = "ошибка получения списка начислений"; }
				throw new SimpleErrorMessageException(errorMessage);
			}
			return calculations.OrderByDescending(x => x.AccountingDate).ToList();
		}

		/// <summary>
		/// Выбирает список начислений по договору
		/// </summary>
		/// <param name="dogIds">массив ID договоров</param>
		/// <param name="tran">транзакция</param>
		/// <returns></returns>
		public List<CalculationInfo> GetContractCalculations(long[] dogIds, IDbTransaction tran = null)
		{
			// получаем пустой описатель фильтра
			var filter = CreateFilter();
			// With a null or all non-positive id array, the contract condition is omitted and
			// every calculation is selected.
			filter.AdditionalFilter = "objectType = " + (int)BaseObjectTypes.Calculation;

			// проверяем очередь ли это
			if (dogIds != null)
			{
				if (dogIds.Length == 1)
				{
					if (dogIds[0] > 0) { filter.AdditionalFilter += string.Format(" and dogId = {0}", dogIds[0]); }
				}
				else if (dogIds.Count(x => x > 0) > 0) { filter.AdditionalFilter += " and dogId in (" + string.Join(",", dogIds.Where(x => x > 0)) + ")"; }
			}

			filter.OrderQuery = "order by id desc";
			filter.OrderColumnType = "bigint";

			// A null from GetByFilter means the query failed. The filter's error text is raised,
			// or a generic message when that text is empty.
			var calculations = GetByFilter(filter, tran)?.ToList();
			if (calculations == null)
			{
				var errorMessage = filter.LastError;
				if (string.IsNullOrEmpty(errorMessage)) { errorMessage = "ошибка получения списка начислений"; }
				throw new SimpleErrorMessageException(errorMessage);
			}
			return calculations.OrderByDescending(x => x.AccountingDate).ToList();
		}

		#endregion
	}
}
