/*
 * Builds the queries behind several contract list modules and reads contracts back as DogovorInfo.
 * RestoreCollectionFilter turns a dictionary of UI control values into typed values, then calls
 * one module-specific filter method chosen by moduleId. Each of those starts from a DogovorType
 * restriction, applies the shared conditions through Dogovor.AddConditionsToQuery, and then adds
 * its own date, user, overdue, balance, investor or partner conditions. The typed readers wrap the
 * base factory and narrow its results to DogovorInfo. AppendTextFilter builds the free-text search
 * used by SearchContracts, GetIdsByFilter runs a filter as hand-built SQL returning only ids, and
 * GetOpenedContractsOnDate lists contracts open at a given moment.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RennoLio;
using static RennoLio.Dogovor;
using Tortalor.Aquilon2.Core;
using static Tortalor.Aquilon2.Core.DbItems;
using DRADELIN.Base.Auto;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Observers;
using DRADELIN.Base.Users;
using DRADELIN.Base.Utils;
using DRADELIN.Base.WPF.Utils.Annotations;
using DRADELIN.Common.Modules.Contracts;

namespace DRADELIN.Common.Contracts
{
	/// <summary>
	/// Holds no instance state beyond a constant, so one instance can serve any number of calls.
	/// Every filter method creates and returns a new Query. AppendTextFilter is the exception: it
	/// adds its conditions to the Query it is given.
	/// </summary>
	public class XLContractItemsFactory : ContractItemsFactory, IContractItemsFactory
	{
		/// <summary>
		/// Свойство договора с ценами доп. услуг (DogovorInfo.XLAddServices, JSON).
		/// </summary>
		public const string AddServicesField = "XLContractAddServices";

		/// <summary>
		/// Первоначально создает экземпляр договора.
		/// </summary>
		/// <param name="item">Экземпляр договора из БД.</param>
		/// <returns>Сформированный экземпляр договора.</returns>
		public BaseDogovor CreateContractInstance(Item item)
		{
			// Returns a DogovorInfo, which is the type the typed readers below keep when they
			// narrow base results with OfType and as.
			return new DogovorInfo(item);
		}

		#region Контроллеры

		protected override void PostAdd(BaseDogovor item, [NotNull] IDbTransaction transaction)
		{
			// The null check runs before base.PostAdd, so neither the base steps nor Modify start
			// without a transaction.
			if (transaction == null)
			{
				throw new ArgumentNullException("transaction");
			}

			base.PostAdd(item, transaction);
			// Modify runs only after the base post-add steps finish, and it receives the same
			// transaction, so its writes commit or roll back together with theirs. If base.PostAdd
			// throws, Modify is skipped.
			Modify(item, transaction);
		}

		#endregion

		#region DtoFactory

		/// <summary>
		/// Возвращает инструмент с частными операциями ItemsFactory.
		/// </summary>
		/// <returns>Инструмент с частными операциями ItemsFactory.</returns>
		public override BaseDtoFactory GetDtoFactory()
		{
			// A new AllContractsDtoFactory is created on every call; no instance is cached.
			return new AllContractsDtoFactory();
		}

		/// <summary>
		/// Восстановления значения параметров фильтра их представления в качестве данных в Dictionary.
		/// </summary>
		/// <param name="moduleId">The module id.</param>
		/// <param name="aviableUserFilials">The aviable user filials.</param>
		/// <param name="currentUserFilial">The current user filial.</param>
		/// <param name="aviableUserCompanies">Доступные пользователю компании.</param>
		/// <param name="currentUserId">The current user id.</param>
		/// <param name="currentUserRoles">The current user roles.</param>
		/// <param name="filter">The filter.</param>
		/// <param name="pageNumber">The page number.</param>
		/// <param name="pageSize">Size of the page.</param>
		/// <param name="sortProperty">The sort property.</param>
		/// <param name="orderDirection">The order direction.</param>
		/// <returns></returns>
		public override object RestoreCollectionFilter(string moduleId,
			List<long> aviableUserFilials,
			long currentUserFilial,
			List<long> aviableUserCompanies,
			long currentUserId,
			List<string> currentUserRoles,
			Dictionary<string, string> filter,
			int? pageNumber,
			int? pageSize,
			string sortProperty,
			SortModes orderDirection)
		{
			// Every value starts at a "not chosen" default, and only keys present in the
			// dictionary overwrite it. The -1 defaults for userId, userType and observerState
			// matter later. AddUserWithTypeCondition adds nothing unless userId is positive or -2,
			// and -1 matches no observerState case.
			var smartFilterPattern = string.Empty;
			// filialIds starts as an empty list while the other collections start as null. A
			// missing filial key therefore hands AddConditionsToQuery an empty list instead of
			// null.
			var filialIds = new List<long>();
			var companyIds = default(List<long>);
			var paymentBegin = default(DateTime?);
			var paymentEnd = default(DateTime?);
			var flags = default(List<string>);
			var excludingFlags = default(List<string>);
			var isOverdueContracts = false;
			var overdueDaysFrom = 0L;
			var overdueDaysTo = 0L;
			var userId = -1L;
			var userType = -1L;
			var dateOpenBegin = default(DateTime?);
			var dateOpenEnd = default(DateTime?);
			var dateClosedBegin = default(DateTime?);
			var dateClosedEnd = default(DateTime?);
			var saleBegin = default(DateTime?);
			var saleEnd = default(DateTime?);
			var circleCheckFlag = false;
			var dateCircleCheckFrom = default(DateTime?);
			var contractsTypes = default(List<string>);
			var currentContractDocType = default(string);
			var clientLegalTypes = default(List<ClientLegalStatusTypes?>);
			var clientLoyaltyTypes = default(List<ClientLoyaltyStatusTypes?>);
			var dateObserversDateFrom = default(DateTime?);
			var observerState = -1L;
			var dateObserversChangeStateOn = default(DateTime?);
			var dateObserversChangeStateOff = default(DateTime?);
			var outOfUsingTerritoryStates = default(List<ObserverLocationUsingTerritory?>);
			var isOpenAccountsReceivable = false;
			var isSecondLoan = false;
			var dogovorFamilyIDs = default(List<DogovorFamily?>);
			var contractCurrentStates = default(List<string>);
			var minBalance = default(int?);
			var maxBalance = default(int?);
			var investorIds = default(List<long>);
			var contractPartners = default(List<string>);

			// Unknown keys are ignored. Several keys write the same variable: ddlCheckedFilials
			// and ddlFilials, the three company keys, and ddlContractType and
			// ddlCurrentContractsType. When more than one of a group is present, the one
			// enumerated last wins.
			foreach (var key in filter.Keys)
			{
				var value = filter[key];

				switch (key)
				{
					case "txtSmartFilter":
						// The raw value is kept as it is. A null value here would reach
						// smartFilter.Trim() in the module filter methods and throw
						// NullReferenceException.
						smartFilterPattern = value;

						break;

					case "ddlCheckedFilials":
					case "ddlFilials":
						// Parsing is left to DtoUtils, which also receives the filials available
						// to the user and the current filial.
						filialIds = DtoUtils.RestoreFilials(value, aviableUserFilials, currentUserFilial);

						break;

					case "ddlMoneyMoveCompany":
					case "ddlCompany":
					case "ddlCompanies":
						companyIds = DtoUtils.RestoreCompanies(value, aviableUserCompanies);

						break;

					case "datePaymentBegin":
						paymentBegin = DtoUtils.RestoreDate(value);

						break;

					case "datePaymentEnd":
						paymentEnd = DtoUtils.RestoreDate(value);

						break;

					case "dateSaleBegin":
						saleBegin = DtoUtils.RestoreDate(value);

						break;

					case "dateSaleEnd":
						saleEnd = DtoUtils.RestoreDate(value);

						break;

					case "ddlFlags":
						flags = DtoUtils.RestoreFlags(value);

						break;

					case "ctrlExcludingFlags":
						excludingFlags = DtoUtils.RestoreFlags(value);

						break;

					case "chbIsOverdueContracts":
						isOverdueContracts = DtoUtils.RestoreBoolValueWithDefault(value);

						break;

					case "txtOverdueDaysFrom":
						// An unparsable bound falls back to 0, and every overdue block below skips
						// a bound of 0.
						overdueDaysFrom = CommonTools.GetLong(value, 0L);

						break;

					case "txtOverdueDaysTo":
						overdueDaysTo = CommonTools.GetLong(value, 0L);

						break;

					case "ddlUsers":
						var parsedUserId = 0L;

						// A value that does not parse as long leaves userId at -1, so no user
						// condition is added later.
						if (!long.TryParse(value, out parsedUserId))
						{
							break;
						}

						userId = parsedUserId;

						break;

					case "ddlUserType":
						var parsedUserType = 0L;

						if (!long.TryParse(value, out parsedUserType))
						{
							break;
						}

						userType = parsedUserType;

						break;

					case "dateOpenBegin":
						dateOpenBegin = DtoUtils.RestoreDate(value);

						break;

					case "dateOpenEnd":
						dateOpenEnd = DtoUtils.RestoreDate(value);

						break;

					case "dateClosedBegin":
						dateClosedBegin = DtoUtils.RestoreDate(value);

						break;

					case "dateClosedEnd":
						dateClosedEnd = DtoUtils.RestoreDate(value);

						break;

					case "chbCircleCheckFlag":
						circleCheckFlag = DtoUtils.RestoreBoolValueWithDefault(value);

						break;

					case "dateCircleCheckFrom":
						dateCircleCheckFrom = DtoUtils.RestoreDate(value);

						break;

					case "ddlContractsType":
						contractsTypes = DtoUtils.RestoreStringCollection(value);

						break;

					case "ddlContractDocType":
						// "-1" is the "no document type" choice. currentContractDocType then stays
						// null, and the filter methods turn null into an empty code string.
						if (value == "-1")
						{
							break;
						}

						currentContractDocType = value;

						break;

					case "ddlClientLegalType":
						var legalTypes = DtoUtils.RestoreLongCollection(value);

						// A null result from RestoreLongCollection leaves clientLegalTypes null.
						// Otherwise each long is narrowed to int and cast to the nullable enum: 2
						// becomes (ClientLegalStatusTypes?)2 whether or not the enum names that
						// value.
						if (legalTypes == null)
						{
							break;
						}

						clientLegalTypes = legalTypes.Select(x => (ClientLegalStatusTypes?) ((int) x)).ToList();

						break;

					case "ddlClientLoyaltyStatus":
						var clientLoyaltyTypes1 = DtoUtils.RestoreLongCollection(value);

						if (clientLoyaltyTypes1 == null)
						{
							break;
						}

						clientLoyaltyTypes = clientLoyaltyTypes1.Select(x => (ClientLoyaltyStatusTypes?) ((int) x)).ToList();

						break;

					case "dateObjserversDateFrom":
						dateObserversDateFrom = DtoUtils.RestoreDate(value);

						break;

					case "ddlObserverState":
						var parsedObserverState = 0L;

						if (!long.TryParse(value, out parsedObserverState))
						{
							break;
						}

						observerState = parsedObserverState;

						break;

					case "dateObserversChangeStateOn":
						dateObserversChangeStateOn = DtoUtils.RestoreDate(value);

						break;

					case "dateObserversChangeStateOff":
						dateObserversChangeStateOff = DtoUtils.RestoreDate(value);

						break;

					case "ddlOutOfUsingTerritory":

						var territoryObserverLocations = DtoUtils.RestoreLongCollection(value);

						if (territoryObserverLocations == null)
						{
							break;
						}
						// Unlike the other enum lists, these values are cast straight from long to
						// the nullable enum, without an int step.
						outOfUsingTerritoryStates = territoryObserverLocations.Select(x => (ObserverLocationUsingTerritory?)x).ToList();

						break;

					case "chbIsOpenAccountsReceivable":
						isOpenAccountsReceivable = DtoUtils.RestoreBoolValueWithDefault(value);

						break;

					case "chbIsSecondLoad":
						isSecondLoan = DtoUtils.RestoreBoolValueWithDefault(value);

						break;
					case "ddlContractType":
						var contractType = DtoUtils.RestoreLongCollection(value);
						if (contractType == null)
						{
							break;
						}
						// ddlContractType and ddlCurrentContractsType both fill dogovorFamilyIDs
						// in the same way, so whichever is processed last decides the family list.
						dogovorFamilyIDs = contractType.Select(x => (DogovorFamily?) ((int) x)).ToList();

						break;

					case "ddlCurrentContractsType":
						var currentsContractType = DtoUtils.RestoreLongCollection(value);
						if (currentsContractType == null)
						{
							break;
						}
						dogovorFamilyIDs = currentsContractType.Select(x => (DogovorFamily?)((int)x)).ToList();

						break;

					case "ddlCurrentContractStates":

						contractCurrentStates = DtoUtils.RestoreStringCollection(value);
						break;

					case "txtBalanceStart":
						// Int32.MaxValue marks "no value". Any result equal to it leaves
						// minBalance null, whether it came from the fallback or from typing
						// 2147483647, and no lower balance condition is added.
						var minValue = CommonTools.GetInt(value, Int32.MaxValue);
						if (minValue == Int32.MaxValue)
						{
							break;
						}
						minBalance = minValue;
						break;

          case "txtBalanceEnd":
						// The same sentinel rule applies to the upper balance bound.
						var maxValue = CommonTools.GetInt(value, Int32.MaxValue);
						if (maxValue == Int32.MaxValue)
						{
							break;
						}
						maxBalance = maxValue;
						break;
          
          case "ddlInvestor":
						var parsedInvestors = DtoUtils.RestoreLongCollection(value);
						if (parsedInvestors == null)
						{
							break;
						}
						investorIds = parsedInvestors;
						break;

					case "ddlContractPartner":

						// An empty or null value is not treated as "no filter". It becomes a
						// one-element list holding an empty string, so the partner condition then
						// requires PartnerNameForPartnerDealSt to equal "". Only a missing key
						// leaves contractPartners null.
						contractPartners =  !string.IsNullOrEmpty(value) ? DtoUtils.RestoreStringCollection(value) : new List<string>() { "" };
						break;
				}
			}
			// First throws InvalidOperationException when no user has currentUserId. The matching
			// User supplies the module access levels and its ID for the userId -2 shortcut.
			var user = UserItemsFactory.Instance.GetUsers().Where(x => x.ID == currentUserId).First();
			Query moduleFilter = null;

			// Each module receives a different subset of the parsed values; Archive, for example,
			// ignores users, payment dates and overdue settings. An unrecognized moduleId matches
			// no case, and the method returns null.
			switch (moduleId)
			{
				case "CurrentContractsModule":
					moduleFilter = GetCurrentContractsFilter(circleCheckFlag, dateCircleCheckFrom, dateObserversDateFrom,
						observerState, dateObserversChangeStateOn, dateObserversChangeStateOff,
						isOverdueContracts, overdueDaysFrom, overdueDaysTo,
						contractsTypes, user, filialIds, companyIds, smartFilterPattern,
						clientLegalTypes, clientLoyaltyTypes,
						flags, excludingFlags, dateOpenBegin, dateOpenEnd, paymentBegin, paymentEnd,
						userId, userType, outOfUsingTerritoryStates, isOpenAccountsReceivable, minBalance, maxBalance, investorIds, contractPartners);

					break;

				case "ArchiveContractsModule":
					moduleFilter = GetArchiveContractsFilter(currentContractDocType,
						companyIds, smartFilterPattern,
						user,
						dateOpenBegin, dateOpenEnd,
						flags, filialIds, dogovorFamilyIDs, clientLegalTypes, clientLoyaltyTypes);

					break;

				case "ClosedContractsModule":
					moduleFilter = GetClosedContractsFilter(
						currentContractDocType, isSecondLoan,
						filialIds,
						userId, userType,
						companyIds, smartFilterPattern,
						user,
						flags, excludingFlags,
						dateClosedBegin, dateClosedEnd,
						dogovorFamilyIDs, clientLegalTypes, clientLoyaltyTypes,
						investorIds, contractPartners);

					break;

				case "PlainLeasingContractsModule":
					moduleFilter = GetPlainLeasingContractsFilter(currentContractDocType,
						filialIds, circleCheckFlag,
						user,
						dateCircleCheckFrom, isOverdueContracts,
						overdueDaysFrom, overdueDaysTo,
						companyIds, smartFilterPattern,
						clientLegalTypes, clientLoyaltyTypes,
						userId, userType, flags, excludingFlags, dateOpenBegin,
						dateOpenEnd, paymentBegin, paymentEnd, minBalance, maxBalance);

					break;

				case "SaledContractsModule":
					moduleFilter = GetSaledContractsFilter(currentContractDocType,
						filialIds, companyIds, smartFilterPattern,
						user,
						dogovorFamilyIDs, clientLegalTypes, clientLoyaltyTypes,
						flags, excludingFlags, dateOpenBegin,
						dateOpenEnd, saleBegin, saleEnd);

					break;

				case "SalonContractsModule":
					moduleFilter = GetSalonContractsFilter(currentContractDocType, circleCheckFlag, dateCircleCheckFrom,
						user,
						filialIds, companyIds, smartFilterPattern,
						flags, dateOpenBegin,
						dateOpenEnd, dogovorFamilyIDs, clientLegalTypes, clientLoyaltyTypes);

					break;

				case "AllContractsModule":
					moduleFilter = GetAllContractsFilter(currentContractDocType, isSecondLoan, filialIds,
						smartFilterPattern, userId, userType, user,
						companyIds, flags, excludingFlags,
						contractCurrentStates, dogovorFamilyIDs,
						clientLegalTypes, clientLoyaltyTypes,
						dateOpenBegin, dateOpenEnd, dateClosedBegin, dateClosedEnd, isOverdueContracts, overdueDaysFrom,
						overdueDaysTo, investorIds, contractPartners);

					break;
			}

			return moduleFilter;
		}

		/// <summary>
		/// Builds the all-contracts query: a DogovorType group chosen from currentContractStates,
		/// the shared conditions, then optional second-loan, open-date, user, field 78 date,
		/// overdue, investor and partner conditions. Each optional part is added only when its
		/// input is set.
		/// </summary>
		public Query GetAllContractsFilter(string contractType,
			bool? isSecondLoad,
			List<long> filials,
			string smartFilter,
			long userId, long userType,
			User currentUser,
			List<long> companyIds,
			List<string> flags, List<string> excludingflags,
			List<string> currentContractStates,
			List<DogovorFamily?> dogovorFamily,
			IEnumerable<ClientLegalStatusTypes?> clientLegalStatuses, IEnumerable<ClientLoyaltyStatusTypes?> clientLoyaltyStatuses,
			DateTime? dateOpenBegin, DateTime? dateOpenEnd,
			DateTime? dateClosedBegin, DateTime? dateClosedEnd, bool isOverdueContracts, long overdueDaysFrom, long overdueDaysTo, IEnumerable<long> investorIds, IEnumerable<string> contractPartners)
		{
			// A null contract type is passed on as an empty code string.
			var dogovorCodeStatus = contractType ?? "";

			#region Create new filter

			var filter = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
			filter.And();

			// When no state list is given, the else branch builds the default group DogovorType >=
			// 8 OR DogovorType = -2.
			if (currentContractStates != null)
			{
				var logicalAndCondition = new Query().Or();

				// A single "-1" or empty entry means all states and builds the same group as the
				// null case. A "-1" mixed with other entries gets no special treatment and simply
				// matches no state name.
				if (currentContractStates.Count == 1 && currentContractStates.Count(x => x == "-1" || string.IsNullOrEmpty(x)) > 0)
				{
					logicalAndCondition = logicalAndCondition.Condition((long)WellKnownContractTableFields.DogovorType, SearchSign.GreaterOrEqual, 8L)
						.Condition((long)WellKnownContractTableFields.DogovorType, SearchSign.Equal, -2L);
				}
				else
				{
					// Each recognised state name adds its DogovorType codes to one OR group. For
					// example, ["открытые", "дефолт"] yields DogovorType = 8 OR 11 OR 18 OR 50.
					// Names are compared exactly, case included.
					List<long> status = new List<long>();

					if (currentContractStates.Contains("открытые"))
					{
						status.Add(8);
						status.Add(11);
						status.Add(18);
					}

					if (currentContractStates.Contains("закрытые"))
					{
						status.Add(20);
						status.Add(19);
						status.Add(9);
						status.Add(17);
					}

					if (currentContractStates.Contains("реализация"))
					{
						status.Add(10);
					}

					if (currentContractStates.Contains("продано"))
					{
						status.Add(13);
					}

					if (currentContractStates.Contains("дефолт"))
					{
						status.Add(50);
					}

					if (currentContractStates.Contains("отказ от сделки"))
					{
						status.Add(-2);
					}

					foreach (var stat in status)
					{
						logicalAndCondition = logicalAndCondition.Condition((long)WellKnownContractTableFields.DogovorType, stat);
					}
				}

				// The OR group is joined to the main filter with And, so the states narrow the
				// result instead of widening it.
				filter.And(logicalAndCondition);
			}
			else
			{
				var logicalAndCondition = new Query().Or();
				logicalAndCondition = logicalAndCondition.Condition((long)WellKnownContractTableFields.DogovorType, SearchSign.GreaterOrEqual, 8L)
						.Condition((long)WellKnownContractTableFields.DogovorType, SearchSign.Equal, -2L);

				filter.And(logicalAndCondition);
			}

			#endregion Create new filter

			// AddConditionsToQuery returns the query to keep using, so its result replaces filter.
			// The access level passed is the user's level for AllContractsModule. smartFilter must
			// not be null because Trim is called on it.
			filter = Dogovor.AddConditionsToQuery(filter,
				currentUser.GetModuleFunctionsAccessLevel("AllContractsModule"),
				filials,
				companyIds,
				smartFilter.Trim(),
				dogovorCodeStatus, dogovorFamily,
				-1,
				clientLoyaltyStatuses,
				clientLegalStatuses, flags, excludingflags);

			// Only an explicit true adds the second-loan condition; null and false both skip it.
			if (isSecondLoad == true)
			{
				filter.Condition("SecondLoanDate", SearchSign.Greater, OBBELOR.Libs.DateTime2.MinSystemDate);
			}

			// Open dates are compared by calendar day in a separate sub-query. The begin bound is
			// its date at midnight, and the end bound is exclusive midnight of the following day,
			// so a contract created late on the end day is still included.
			if (dateOpenEnd.HasValue || dateOpenBegin.HasValue)
			{
				var openDateQuery = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);

				if (dateOpenBegin.HasValue)
				{
					openDateQuery.Condition(DbItemField.CreationDate, SearchSign.GreaterOrEqual, dateOpenBegin.Value.Date);
				}

				if (dateOpenEnd.HasValue)
				{
					openDateQuery.Condition(DbItemField.CreationDate, SearchSign.Lower, dateOpenEnd.Value.Date.AddDays(1));
				}

				filter.And(openDateQuery);
			}

			#region Создание фильтра по дате и условию закрытых договоров

			// This call runs before the date and overdue conditions, but the order does not matter
			// because all of them are added to the same query.
			AddUserWithTypeCondition(filter, userId, userType, currentUser.ID);

			// The dateClosed bounds on field 78 follow the same whole-day rule as the open dates,
			// but here they are added directly to filter instead of through a sub-query.
			if (dateClosedBegin.HasValue)
			{
				filter.Condition(78L, SearchSign.GreaterOrEqual, dateClosedBegin.Value.Date);
			}

			if (dateClosedEnd.HasValue)
			{
				filter.Condition(78L, SearchSign.Lower, dateClosedEnd.Value.Date.AddDays(1));
			}

			#endregion Создание фильтра по дате и условию закрытых договоров

			// Overdue selection keeps rows with negative DaysToPaymentSt and turns the positive
			// day bounds into negative limits. From 5 and to 30 give DaysToPaymentSt <= -5 and >=
			// -30. From 0 and to 0 keep every negative value.
			if (isOverdueContracts)
			{
				filter.Condition("DaysToPaymentSt", SearchSign.Lower, 0);

				if (overdueDaysFrom > 0)
				{
					filter.Condition("DaysToPaymentSt", SearchSign.LowerOrEqual, -1 * overdueDaysFrom);
				}

				if (overdueDaysTo > 0)
				{
					filter.Condition("DaysToPaymentSt", SearchSign.GreaterOrEqual, -1 * overdueDaysTo);
				}
			}


			// Each investor adds an OR alternative that matches the id between pipe characters. Id
			// 42 becomes "%|42|%", which matches "|7|42|" but not "|142|". The alternatives are
			// then joined to filter with And.
			if (investorIds != null && investorIds.Count() > 0)
			{
				var investorQuery = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
				foreach (var investor in investorIds)
				{
					investorQuery.Or().Condition("InvestorIds", SearchSign.LIKE, $"%|{investor}|%");
				}
				filter.And(investorQuery);
			}

			// Partners are matched by exact equality on PartnerNameForPartnerDealSt; matching any
			// one of them is enough.
			if (contractPartners != null && contractPartners.Count() > 0)
			{
				var partnerQuery = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
				foreach (var partner in contractPartners)
				{
					partnerQuery.Or().Condition("PartnerNameForPartnerDealSt", partner);
				}
				filter.And(partnerQuery);
			}

			return filter;
		}

		/// <summary>
		/// Builds the query for DogovorType 13 only. Its open dates use field -4 instead of
		/// CreationDate. Both the open dates and the sale dates on SaledDateSt are added directly
		/// to filter, and every bound runs from midnight of the begin day to exclusive midnight
		/// after the end day.
		/// </summary>
		public Query GetSaledContractsFilter(string contractType, List<long> filials, List<long> companyIds, string smartFilter,
									  User currentUser, List<DogovorFamily?> dogovorFamily,
									  IEnumerable<ClientLegalStatusTypes?> clientLegalStatuses, IEnumerable<ClientLoyaltyStatusTypes?> clientLoyaltyStatuses,
									  List<string> flags, List<string> excludingFlags, DateTime? dateOpenBegin, DateTime? dateOpenEnd,
									  DateTime? dateSaleBegin, DateTime? dateSaleEnd)
		{
			#region Create new filter and function

			var dogovorCodeStatus = contractType ?? "";

			var filter = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);

			filter.Condition((long)WellKnownContractTableFields.DogovorType, 13L);

			filter = Dogovor.AddConditionsToQuery(filter,
				currentUser.GetModuleFunctionsAccessLevel("SaledContractsModule"),
				filials, companyIds,
				smartFilter.Trim(),
				dogovorCodeStatus,
				dogovorFamily,
				-1,
				clientLoyaltyStatuses,
				clientLegalStatuses,
				flags,
				excludingFlags);

			#endregion Create new filter and function

			#region Условия по дате

			if (dateOpenBegin.HasValue)
			{
				filter.Condition(-4L, SearchSign.GreaterOrEqual, dateOpenBegin.Value.Date);
			}

			if (dateOpenEnd.HasValue)
			{
				filter.Condition(-4L, SearchSign.Lower, dateOpenEnd.Value.Date.AddDays(1));
			}

			if (dateSaleBegin.HasValue)
			{
				filter.Condition("SaledDateSt", SearchSign.GreaterOrEqual, dateSaleBegin.Value.Date);
			}

			if (dateSaleEnd.HasValue)
			{
				filter.Condition("SaledDateSt", SearchSign.Lower, dateSaleEnd.Value.Date.AddDays(1));
			}

			#endregion Условия по дате

			return filter;
		}

		/// <summary>
		/// Builds the query for DogovorType 10, with an optional circle-check condition and open
		/// dates on field -4. Null is passed for excluding flags, so only the including flags reach
		/// AddConditionsToQuery.
		/// </summary>
		public Query GetSalonContractsFilter(string contractType, bool? circleCheckFlag, DateTime? dateCircleCheckFrom,
									  User currentUser, List<long> filials, List<long> companyIds, string smartFilter,
									  List<string> flags,
									  DateTime? dateOpenBegin, DateTime? dateOpenEnd,
									  List<DogovorFamily?> dogovorFamily,
									  IEnumerable<ClientLegalStatusTypes?> clientLegalStatuses, IEnumerable<ClientLoyaltyStatusTypes?> clientLoyaltyStatuses)
		{
			#region Create new filter and function

			var dogovorCodeStatus = contractType ?? "";

			var filter = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);

			filter.Condition((long)WellKnownContractTableFields.DogovorType, 10L);

			// dateCircleCheckFrom takes effect only when circleCheckFlag is true; a date given
			// without the flag is ignored.
			if (circleCheckFlag == true)
			{
				filter.Condition("CircleCheckFlag", true);

				if (dateCircleCheckFrom.HasValue)
				{
					filter.Condition("CircleCheckChangedDate", SearchSign.GreaterOrEqual, dateCircleCheckFrom.Value.Date);
				}
			}

			filter = Dogovor.AddConditionsToQuery(filter,
				currentUser.GetModuleFunctionsAccessLevel("SalonContractsModule"),
				filials, companyIds,
				smartFilter.Trim(),
				dogovorCodeStatus,
				dogovorFamily,
				-1,
				clientLoyaltyStatuses,
				clientLegalStatuses,
				flags,
				null);

			#endregion Create new filter and function

			#region Условия по дате

			if (dateOpenEnd.HasValue || dateOpenBegin.HasValue)
			{
				var openDateQuery = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);

				if (dateOpenBegin.HasValue)
				{
					openDateQuery.Condition(-4L, SearchSign.GreaterOrEqual, dateOpenBegin.Value.Date);
				}

				if (dateOpenEnd.HasValue)
				{
					openDateQuery.Condition(-4L, SearchSign.Lower, dateOpenEnd.Value.Date.AddDays(1));
				}

				filter.And(openDateQuery);
			}

			#endregion Условия по дате

			return filter;
		}

		/// <summary>
		/// Builds the query for DogovorType 8, 11 or 18 where field 70 equals "plainLeasing". Null
		/// is passed for the family list, so family choices have no effect here. Circle-check,
		/// overdue, open-date, payment-date, user and balance conditions are added when set.
		/// </summary>
		public Query GetPlainLeasingContractsFilter(string contractType,
															List<long> filials, bool? circleCheckFlag,
															User currentUser,
															DateTime? dateCircleCheckFrom, bool? isOverdueContracts,
															long overdueDaysFrom, long overdueDaysTo,
															List<long> companyIds, string smartFilter,
															IEnumerable<ClientLegalStatusTypes?> clientLegalStatuses, IEnumerable<ClientLoyaltyStatusTypes?> clientLoyaltyStatuses,
															long userId, long userType,
															List<string> flags, List<string> excludingFlags, DateTime? dateOpenBegin, DateTime? dateOpenEnd,
															DateTime? datePaymentBegin, DateTime? datePaymentEnd,
															int? txtBalanceStart, int? txtBalanceEnd)
		{
			#region Create new filter and function

			var dogovorCodeStatus = contractType ?? "";

			var filter = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);

			// The three type codes form one OR group joined with And. GetCurrentContractsFilter
			// uses the same group with field 70 NotEqual "plainLeasing", so a contract carrying
			// that value is listed here and not there.
			filter.And(new Query().Or().Condition((long)WellKnownContractTableFields.DogovorType, 8L).Condition((long)WellKnownContractTableFields.DogovorType, 11L).Condition((long)WellKnownContractTableFields.DogovorType, 18L));
			filter.Condition(70L, SearchSign.Equal, "plainLeasing");

			filter = Dogovor.AddConditionsToQuery(filter,
				currentUser.GetModuleFunctionsAccessLevel("PlainLeasingContractsModule"),
				filials, companyIds,
				smartFilter.Trim(),
				dogovorCodeStatus,
				null,
				-1,
				clientLoyaltyStatuses,
				clientLegalStatuses,
				flags,
				excludingFlags);

			if (circleCheckFlag == true)
			{
				filter.Condition("CircleCheckFlag", true);

				if (dateCircleCheckFrom.HasValue)
				{
					filter.Condition("CircleCheckChangedDate", SearchSign.GreaterOrEqual, dateCircleCheckFrom.Value.Date);
				}
			}

			if (isOverdueContracts == true)
			{
				filter.Condition("DaysToPaymentSt", SearchSign.Lower, 0);

				if (overdueDaysFrom > 0)
				{
					filter.Condition("DaysToPaymentSt", SearchSign.LowerOrEqual, -1 * overdueDaysFrom);
				}

				if (overdueDaysTo > 0)
				{
					filter.Condition("DaysToPaymentSt", SearchSign.GreaterOrEqual, -1 * overdueDaysTo);
				}
			}

			#endregion Create new filter and function

			#region Условия по дате

			if (dateOpenBegin.HasValue || dateOpenEnd.HasValue)
			{
				var openDateQuery = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);

				if (dateOpenBegin.HasValue)
				{
					openDateQuery.Condition(DbItemField.CreationDate, SearchSign.GreaterOrEqual, dateOpenBegin.Value.Date);
				}

				if (dateOpenEnd.HasValue)
				{
					openDateQuery.Condition(DbItemField.CreationDate, SearchSign.Lower, dateOpenEnd.Value.Date.AddDays(1));
				}

				filter.And(openDateQuery);
			}

			if (datePaymentBegin.HasValue || datePaymentEnd.HasValue)
			{
				var payDateQry = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);

				if (datePaymentBegin.HasValue)
				{
					payDateQry.Condition("PaymentDateSt", SearchSign.GreaterOrEqual, datePaymentBegin.Value.Date);
				}

				if (datePaymentEnd.HasValue)
				{
					payDateQry.Condition("PaymentDateSt", SearchSign.Lower, datePaymentEnd.Value.Date.AddDays(1));
				}

				filter.And(payDateQry);
			}

			#endregion Условия по дате

			AddUserWithTypeCondition(filter, userId, userType, currentUser.ID);

			// Balance bounds are negated before comparison. txtBalanceStart 1000 gives
			// OperationBalanceSumSt <= -1000, and txtBalanceEnd 5000 gives >= -5000, so the stored
			// sum must lie between -5000 and -1000.
			if (txtBalanceStart != null)
			{
				filter.Condition("OperationBalanceSumSt", SearchSign.LowerOrEqual, txtBalanceStart.Value * -1);
			}

			if (txtBalanceEnd != null)
			{
				filter.Condition("OperationBalanceSumSt", SearchSign.GreaterOrEqual, txtBalanceEnd.Value * -1);
			}

			return filter;
		}

		/// <summary>
		/// Builds the current-contracts query: DogovorType 8, 11 or 18 with field 70 not equal to
		/// "plainLeasing", then the shared conditions. After that come circle-check, observer,
		/// overdue, description, date, user, territory, receivable, balance, investor and partner
		/// conditions, each added only when its input is set.
		/// </summary>
		public Query GetCurrentContractsFilter(bool circleCheckFlag, DateTime? dateCircleCheckFrom, DateTime? dateObserversDateFrom, long observerState,
											DateTime? dateObserversChangeStateOn, DateTime? dateObserversChangeStateOff,
											bool isOverdueContracts, long overdueDaysFrom, long overdueDaysTo,
											List<string> contractTypes,
											User currentUser, List<long> filials, List<long> companies, string smartFilter,
											IEnumerable<ClientLegalStatusTypes?> clientLegalStatuses, IEnumerable<ClientLoyaltyStatusTypes?> clientLoyaltyStatuses,
											List<string> flagsIds, List<string> excludingFlagsIds, DateTime? dateOpenBegin, DateTime? dateOpenEnd,
											DateTime? datePaymentBegin, DateTime? datePaymentEnd,
											long userId, long userType, List<ObserverLocationUsingTerritory?> outOfUsingTerritoryStates, bool isOpenAccountsReceivable,
											int? txtBalanceStart, int? txtBalanceEnd, IEnumerable<long> investorIds, IEnumerable<string> contractPartners)
		{
			#region Create new filter and function

			var filter = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);

			filter.And(new Query().Or().Condition((long)WellKnownContractTableFields.DogovorType, 8L).Condition((long)WellKnownContractTableFields.DogovorType, 11L).Condition((long)WellKnownContractTableFields.DogovorType, 18L));
			filter.Condition(70L, SearchSign.NotEqual, "plainLeasing");

			// An empty code string and a null family list are passed, so the document type and
			// family choices never reach this module's query.
			filter = Dogovor.AddConditionsToQuery(filter,
				currentUser.GetModuleFunctionsAccessLevel("CurrentContractsModule"),
				filials, companies,
				smartFilter.Trim(),
				"",
				null,
				-1,
				clientLoyaltyStatuses,
				clientLegalStatuses,
				flagsIds,
				excludingFlagsIds);

			// This method takes a plain bool where the Salon and PlainLeasing methods take a
			// nullable one. The effect is the same: the date matters only when the flag is set.
			if (circleCheckFlag)
			{
				filter.Condition("CircleCheckFlag", true);

				if (dateCircleCheckFrom.HasValue)
				{
					filter.Condition("CircleCheckChangedDate", SearchSign.GreaterOrEqual, dateCircleCheckFrom.Value.Date);
				}
			}

			#endregion Create new filter and function

			#region Условия по дате

			if (dateObserversDateFrom.HasValue)
			{
				// Observer dates are converted to UTC before the date part is taken. The open and
				// payment dates instead use the date of the value as given.
				filter.Condition("ObserverStateLastChangeTime", SearchSign.GreaterOrEqual,
					dateObserversDateFrom.Value.ToUniversalTime().Date);
			}

			var obsStateCase = ObserverTotalStates.None;

			// observerState 1 to 4 selects an ObserverTotalState value. 5 and 6 test
			// ObserverExistsOnState for false and true. 7 and 8 require
			// ObserverOffStateLastChangeTime to be later than DateTime2.MinSystemDate and more
			// than 8 or 24 hours before now in UTC. -1 and any other value add nothing.
			switch (observerState)
			{
				case 1:
					obsStateCase = ObserverTotalStates.AllOn;
					break;

				case 2:
					obsStateCase = ObserverTotalStates.AllOff;
					break;

				case 3:
					obsStateCase = ObserverTotalStates.AllUnknown;
					break;

				case 4:
					obsStateCase = ObserverTotalStates.Different;
					break;

				case 5:
					filter.Condition("ObserverExistsOnState", false);
					break;

				case 6:
					filter.Condition("ObserverExistsOnState", true);
					break;

				case 7:
					// Worked example: at 12:00 UTC, case 7 requires an off-state change earlier
					// than 04:00 UTC the same day, and case 8 one earlier than 12:00 UTC the day
					// before.
					filter.Condition("ObserverOffStateLastChangeTime", SearchSign.Greater, OBBELOR.Libs.DateTime2.MinSystemDate);

					filter.Condition("ObserverOffStateLastChangeTime", SearchSign.Lower,
						DateTime.Now.ToUniversalTime().AddHours(-8));
					break;

				case 8:
					filter.Condition("ObserverOffStateLastChangeTime", SearchSign.Greater, OBBELOR.Libs.DateTime2.MinSystemDate);

					filter.Condition("ObserverOffStateLastChangeTime", SearchSign.Lower,
						DateTime.Now.ToUniversalTime().AddHours(-24));
					break;
			}
			// Only cases 1 to 4 change obsStateCase, so only they add the ObserverTotalState
			// condition, with the enum value compared as a long.
			if (obsStateCase != ObserverTotalStates.None)
			{
				filter.Condition("ObserverTotalState", (long)obsStateCase);
			}

			if (dateObserversChangeStateOn.HasValue)
			{
				filter.Condition("ObserverOnStateLastChangeTime", SearchSign.GreaterOrEqual,
					dateObserversChangeStateOn.Value.ToUniversalTime().Date);
			}

			if (dateObserversChangeStateOff.HasValue)
			{
				filter.Condition("ObserverOffStateLastChangeTime", SearchSign.GreaterOrEqual,
					dateObserversChangeStateOff.Value.ToUniversalTime().Date);
			}

			if (isOverdueContracts)
			{
				filter.Condition("DaysToPaymentSt", SearchSign.Lower, 0);

				if (overdueDaysFrom > 0)
				{
					filter.Condition("DaysToPaymentSt", SearchSign.LowerOrEqual, -1 * overdueDaysFrom);
				}

				if (overdueDaysTo > 0)
				{
					filter.Condition("DaysToPaymentSt", SearchSign.GreaterOrEqual, -1 * overdueDaysTo);
				}
			}
			// Contract types are matched against the item Description with In; null or an empty
			// list adds nothing.
			if (contractTypes != null && contractTypes.Count > 0)
			{
				filter.Condition(DbItemField.Description, SearchSign.In, contractTypes);
			}

			if (dateOpenBegin.HasValue || dateOpenEnd.HasValue)
			{
				var openDateQuery = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);

				if (dateOpenBegin.HasValue)
				{
					openDateQuery.Condition(DbItemField.CreationDate, SearchSign.GreaterOrEqual, dateOpenBegin.Value.Date);
				}

				if (dateOpenEnd.HasValue)
				{
					openDateQuery.Condition(DbItemField.CreationDate, SearchSign.Lower, dateOpenEnd.Value.Date.AddDays(1));
				}

				filter.And(openDateQuery);
			}

			if (datePaymentBegin.HasValue || datePaymentEnd.HasValue)
			{
				var payDateQry = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);

				if (datePaymentBegin.HasValue)
				{
					payDateQry.Condition("PaymentDateSt", SearchSign.GreaterOrEqual, datePaymentBegin.Value.Date);
				}

				if (datePaymentEnd.HasValue)
				{
					payDateQry.Condition("PaymentDateSt", SearchSign.Lower, datePaymentEnd.Value.Date.AddDays(1));
				}

				filter.And(payDateQry);
			}

			#endregion Условия по дате

			AddUserWithTypeCondition(filter, userId, userType, currentUser.ID);

			if (outOfUsingTerritoryStates != null)
			{
				// Null entries and negative values are dropped. x >= 0 is false for a null
				// nullable, so x.Value is read only for present values. If nothing remains, no
				// territory condition is added.
				if (outOfUsingTerritoryStates.Count(x => x >= 0) > 0)
				{
					var territoryIDs = outOfUsingTerritoryStates.Where(x => x >= 0).Select(x => (long)x.Value);

					filter.Condition("OutOfUsingTerritory", SearchSign.In, territoryIDs);
				}
			}

			// Receivable selection keeps rows whose AccountsReceivableId is above 0.
			if (isOpenAccountsReceivable)
			{
				filter.Condition("AccountsReceivableId", SearchSign.Greater, 0);
			}

			// Balance bounds are negated here too: start 200 and end 800 require
			// OperationBalanceSumSt to be between -800 and -200.
			if (txtBalanceStart != null)
			{
				filter.Condition("OperationBalanceSumSt", SearchSign.LowerOrEqual, txtBalanceStart.Value*-1);
			}

			if (txtBalanceEnd != null)
			{
				filter.Condition("OperationBalanceSumSt", SearchSign.GreaterOrEqual, txtBalanceEnd.Value*-1);
			}

			if (investorIds != null && investorIds.Count() > 0)
			{
				var investorQuery = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
				foreach (var investor in investorIds)
				{
					investorQuery.Or().Condition("InvestorIds", SearchSign.LIKE, $"%|{investor}|%");
				}
				filter.And(investorQuery);
			}

			if (contractPartners != null && contractPartners.Count() > 0)
			{
				var partnerQuery = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
				foreach (var partner in contractPartners)
				{
					partnerQuery.Or().Condition("PartnerNameForPartnerDealSt", partner);
				}
				filter.And(partnerQuery);
			}

			return filter;
		}

		/// <summary>
		/// Builds the archive query: DogovorType -4, 7 or 6 with field 111 at most 0, and the
		/// shared conditions with no excluding flags. Open dates on field -4 are grouped in a
		/// sub-query and follow the same midnight to exclusive next-midnight rule.
		/// </summary>
		public Query GetArchiveContractsFilter(string contractType, List<long> companyIds, string smartFilter,
											User currentUser,
											DateTime? dateOpenBegin, DateTime? dateOpenEnd,
											List<string> flags, List<long> filials,
											List<DogovorFamily?> dogovorFamily,
										  IEnumerable<ClientLegalStatusTypes?> clientLegalStatuses, IEnumerable<ClientLoyaltyStatusTypes?> clientLoyaltyStatuses)
		{
			#region Create new filter and function

			var dogovorCodeStatus = contractType ?? "";

		  var filter = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
		  // The three type codes go into a single In condition instead of an OR group.
		  filter.Condition((long)WellKnownContractTableFields.DogovorType,
		                   SearchSign.In, new List<long>() {-4, 7, 6});
		  filter.Condition(111L, SearchSign.LowerOrEqual, 0);

			filter = Dogovor.AddConditionsToQuery(filter,
				currentUser.GetModuleFunctionsAccessLevel("ArchiveContractsModule"),
				filials,
				companyIds,
				smartFilter.Trim(),
				dogovorCodeStatus,
				dogovorFamily,
				-1,
				clientLoyaltyStatuses,
				clientLegalStatuses,
				flags,
				null);

			if (dateOpenEnd.HasValue || dateOpenBegin.HasValue)
			{
				var openDateFilter = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);

				if (dateOpenBegin.HasValue)
				{
					openDateFilter.Condition(-4L, SearchSign.GreaterOrEqual, dateOpenBegin.Value.Date);
				}

				if (dateOpenEnd.HasValue)
				{
					openDateFilter.Condition(-4L, SearchSign.Lower, dateOpenEnd.Value.Date.AddDays(1));
				}

				filter.And(openDateFilter);
			}

			#endregion Create new filter and function

			return filter;
		}

		/// <summary>
		/// Builds the closed-contracts query for DogovorType 20, 19, 9 or 17, the same codes
		/// GetAllContractsFilter uses for "закрытые". Second-loan, field 78 date range, user,
		/// investor and partner conditions are added when set.
		/// </summary>
		public Query GetClosedContractsFilter(string contractType, bool isSecondLoan,
											List<long> filialIds,
											long userId, long userType,
											List<long> companyIds, string smartFilter,
											User currentUser,
											List<string> flags, List<string> excludingFlagsIds,
											DateTime? dateClosedBegin, DateTime? dateClosedEnd, List<DogovorFamily?> dogovorFamily,
										  IEnumerable<ClientLegalStatusTypes?> clientLegalStatuses, IEnumerable<ClientLoyaltyStatusTypes?> clientLoyaltyStatuses, IEnumerable<long> investorIds, IEnumerable<string> contractPartners)
		{
			#region Create new filter and function

			var dogovorCodeStatus = contractType ?? "";

			var filter = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);

			filter.And(new Query().Or().Condition((long)WellKnownContractTableFields.DogovorType,
							   20L).Condition((long)WellKnownContractTableFields.DogovorType, 19L).Condition((long)WellKnownContractTableFields.DogovorType, 9L).Condition((long)WellKnownContractTableFields.DogovorType, 17L));

			filter = Dogovor.AddConditionsToQuery(filter,
				currentUser.GetModuleFunctionsAccessLevel("ClosedContractsModule"),
				filialIds,
				companyIds,
				smartFilter.Trim(),
				dogovorCodeStatus,
				dogovorFamily,
				-1,
				clientLoyaltyStatuses,
				clientLegalStatuses,
				flags, excludingFlagsIds);

			// isSecondLoan is a plain bool here, so false skips the condition.
			if (isSecondLoan)
			{
				filter.Condition("SecondLoanDate", SearchSign.Greater, OBBELOR.Libs.DateTime2.MinSystemDate);
			}

			// The field 78 bounds are grouped in a sub-query here, whereas GetAllContractsFilter
			// adds the same bounds directly to the main filter.
			if (dateClosedEnd.HasValue || dateClosedBegin.HasValue)
			{
				var closedDateFilter = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);

				if (dateClosedBegin.HasValue)
				{
					closedDateFilter.Condition(78L, SearchSign.GreaterOrEqual, dateClosedBegin.Value.Date);
				}

				if (dateClosedEnd.HasValue)
				{
					closedDateFilter.Condition(78L, SearchSign.Lower, dateClosedEnd.Value.Date.AddDays(1));
				}

				filter.And(closedDateFilter);
			}

			#endregion Create new filter and function

			AddUserWithTypeCondition(filter, userId, userType, currentUser.ID);


			if (investorIds != null && investorIds.Count() > 0)
			{
				var investorQuery = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
				foreach (var investor in investorIds)
				{
					investorQuery.Or().Condition("InvestorIds", SearchSign.LIKE, $"%|{investor}|%");
				}
				filter.And(investorQuery);
			}

			if (contractPartners != null && contractPartners.Count() > 0)
			{
				var partnerQuery = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
				foreach (var partner in contractPartners)
				{
					partnerQuery.Or().Condition("PartnerNameForPartnerDealSt", partner);
				}
				filter.And(partnerQuery);
			}

			return filter;
		}

		/// <summary>
		/// Adds one equality condition on the field selected by userType. userId -2 stands for the
		/// calling user: with currentUserId 15 and userType 4, the result is KPIManagerId = 15. A
		/// userId of 0 or less after that substitution, or a userType outside 1 to 7, adds nothing.
		/// </summary>
		private void AddUserWithTypeCondition(Query filter, long userId, long userType, long currentUserId)
		{
			if (userId == -2)
			{
				userId = currentUserId;
			}

			if (userId > 0)
			{
				switch (userType)
				{
					case 1:
						filter.Condition(49L, userId);

						break;

					case 2:
						filter.Condition(76L, userId);

						break;

					case 3:
						filter.Condition("closedDogovorManager", userId);

						break;

					case 4:
						filter.Condition("KPIManagerId", userId);

						break;

					case 5:
						filter.Condition("KPIManagerId_2", userId);

						break;

					case 6:
						filter.Condition("KPIManagerId_3", userId);

						break;

					case 7:
						filter.Condition("RequestCreatorManagerId", userId);

						break;
				}
			}
		}

		#endregion DtoFactory

		#region GetById

		/// <summary>
		/// Gets item by identifier.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="transaction">The transaction.</param>
		/// <returns></returns>
		public new DogovorInfo GetById(long id, IDbTransaction transaction = null)
		{
			// "new" hides the base method, so calls through a base-typed reference still get the
			// base result. "as" yields null both for a missing contract and for a result that is
			// not DogovorInfo.
			return base.GetById(id, transaction) as DogovorInfo;
		}

		/// <summary>
		/// Получение договора по идентификатору в БД.
		/// </summary>
		/// <param name="id">Идентификатор договора в БД.</param>
		/// <returns>Договор из БД с данным идентификатором.</returns>
		public new async Task<DogovorInfo> GetByIdAsync(long id, IDbTransaction transaction, CancellationToken ct)
		{
			// Uses the same narrowing as GetById: a result that is not DogovorInfo comes back as
			// null once the await completes.
			return await base.GetByIdAsync(id, transaction, ct) as DogovorInfo;
		}

		#endregion GetById

		#region GetByFilter

		/// <summary>
		/// Gets the by filter.
		/// </summary>
		/// <param name="filter">The filter.</param>
		/// <param name="transaction">The transaction.</param>
		/// <returns></returns>
		public new IEnumerable<DogovorInfo> GetByFilter(Query filter, IDbTransaction transaction = null)
		{
			// OfType drops null entries and any item that is not DogovorInfo. It is deferred, so
			// nothing is filtered until the caller enumerates.
			return base.GetByFilter(filter, transaction).OfType<DogovorInfo>();
		}

    /// <summary>
    /// Получение идентификаторов договоров в соответствии с фильтром.
    /// </summary>
    /// <param name="filter">Фильтр.</param>
    /// <returns>Договоры из БД, соответствующие фильтру.</returns>
    public List<long> GetIdsByFilter(Query filter, out string outCmdText, IDbTransaction transaction = null)
    {
      // Reads the SQL fragments the Query has already built and runs them directly, so only ids
      // are loaded, not whole contracts.
      string filterStr = filter.GetFilterManager().GetFilterSqlString();
      string sortStr = filter.GetSortManager().GetSortSqlString();

      // When a sort exists, ID ascending is appended as a final key unless the sort already
      // mentions maintable.id, checked case-insensitively. Rows with equal sort keys are then
      // ordered by ID.
      if (!string.IsNullOrEmpty(sortStr) && !sortStr.ToLower().Contains("maintable.id"))
      {
        sortStr += string.Format(", {0}.ID ASC", "maintable");
      }
      outCmdText = "";
      // Only rows with status = 1 are read; the filter and sort fragments are appended as the
      // Query managers produced them.
      string commandText = "select id from items_16 " +
                           "where status = 1 " +
                           filterStr + " " +
                           sortStr;
      // The fragments refer to the alias maintable. Every occurrence, including the ID sort key
      // just added, is replaced by the table name.
      commandText = commandText.Replace("maintable", "items_16");

      // Paging needs both PageSize and PageNumber above 0. PageSize 50 with PageNumber 3 skips 50
      // * (3 - 1) = 100 rows and fetches the next 50. Otherwise all matching ids are returned.
      if (filter.PageSize > 0 && filter.PageNumber > 0)
      {
        commandText += " OFFSET " + (filter.PageSize * (filter.PageNumber - 1)) + " ROW FETCH NEXT " + filter.PageSize + " ROWS ONLY";
      }
      var result = new List<long>();
      // The command is bound to the connection and transaction that InTransaction hands the
      // callback, and the caller's transaction is passed through to it.
      TransactionHelper.InTransaction(t =>
      {
        IDbTransaction dbTransaction = t;
        var command = new System.Data.SqlClient.SqlCommand(commandText);
        command.Connection = dbTransaction.Connection as System.Data.SqlClient.SqlConnection;
        command.Transaction = dbTransaction as System.Data.SqlClient.SqlTransaction;
        // The filter's SqlParameters are attached so that the placeholders inside filterStr get
        // their values.
        foreach (System.Data.SqlClient.SqlParameter sqlParameter in filter.GetFilterManager().SqlParameters)
        {
          command.Parameters.Add(sqlParameter);
        }
        var reader = command.ExecuteReader();
        while (reader.Read())
        {
          // Only the first column, the id, is read and converted with Convert.ToInt64.
          result.Add(Convert.ToInt64(reader[0]));
        }
        reader.Close();
      }, transaction);
      // outCmdText receives the final SQL, paging included, only after the query has run.
      outCmdText = commandText;
      return result;
    }
    
 
    /// <summary>
    /// Получение договоров по фильтру из БД.
    /// </summary>
    /// <param name="filter">Фильтр.</param>
    /// <returns>Договоры из БД, соответствующие фильтру.</returns>
    public new async Task<IEnumerable<DogovorInfo>> GetByFilterAsync(Query filter, IDbTransaction transaction, CancellationToken ct)
		{
				// The await completes the base query before OfType is applied, so only the
				// narrowing stays deferred.
				var trans = await base.GetByFilterAsync(filter, transaction, ct);
				return trans.OfType<DogovorInfo>();
		}

		#endregion GetByFilter

		#region GetAll

		/// <summary>
		/// Получение всех договоров из БД.
		/// </summary>
		/// <returns>Договоры из БД.</returns>
		public new IEnumerable<DogovorInfo> GetAll(IDbTransaction transaction = null)
		{
			// Loads every contract through the base reader and keeps only DogovorInfo; as in
			// GetByFilter, the narrowing waits until enumeration.
			return base.GetAll(transaction).OfType<DogovorInfo>();
		}

		public new async Task<IEnumerable<DogovorInfo>> GetAllAsync(IDbTransaction transaction, CancellationToken ct)
		{
			var trans = await base.GetAllAsync(transaction, ct);
			return trans.OfType<DogovorInfo>();
		}

		#endregion GetAll

		#region Smart filter

		/// <summary>
		/// Поиск договора по паттерну.
		/// </summary>
		/// <param name="pattern">Искомый паттерн.</param>
		/// <returns>Список найденных объектов. Если таковых нет, то пустой список.</returns>
		public IEnumerable<BaseDogovor> SearchContracts(string pattern, IDbTransaction transaction = null)
		{
			// Создание нового фильтра для интеллектуального поиска
			Query isfl = CreateNewFilter();

			// Установка значения фильтра для интеллектуального поиска
			isfl = AppendTextFilter(isfl, pattern);

			// This call resolves to the DogovorInfo-typed GetByFilter above. An empty pattern
			// leaves the new filter without text conditions, so the search returns whatever
			// CreateNewFilter alone selects.
			return GetByFilter(isfl, transaction);
		}

		/// <summary>
		/// Интеллектуальный поиск.
		/// </summary>
		/// <param name="text">Текст для поиска.</param>
		/// <returns>Фильтр.</returns>
		public Query SearchContractsFilter(string text)
		{
			// Создание нового фильтра для интеллектуального поиска
			Query isfl = CreateNewFilter();

			return AppendTextFilter(isfl, text);
		}

		/// <summary>
		/// Builds one group of alternatives covering text fields, ID, car make aliases and contract
		/// index, then adds it to the caller's filter.
		/// </summary>
		public Query AppendTextFilter(Query filter, string text)
		{
			// Проверка переданных параметров на корректность
			if (string.IsNullOrEmpty(text))
			{
				// A null or empty text returns the caller's filter untouched. Whitespace-only text
				// is not empty: "  " trims to the pattern "%%", which LIKE matches for every
				// non-null value.
				return filter;
			}

			// Создание нового фильтра для основных условий
			Query isfl = CreateNewFilter();

			// Попытка перевести введённое значение в int для поиска в номерах
			var contractNumber = -1L;

			// TryParse sets 0 on failure, and the value is reset to -1. Together with the later
			// check for a value above 0, only positive numbers search by index, so "0" or "-5" do
			// not.
			if (!long.TryParse(text, out contractNumber))
			{
				contractNumber = -1L;
			}

			// Сразу создадим условия для "текстовой" фигни
			string s = "%" + text.Trim() + "%";

			// After Or(), the conditions are alternatives, so a contract matches when any listed
			// field contains the trimmed text; "ab" becomes "%ab%".
			isfl.Or()
				// Фио заемщика
				.Condition("fullClientFIO", SearchSign.LIKE, s)
				.Condition((long)WellKnownContractTableFields.StringNumber, SearchSign.LIKE, s)
				.Condition(97L, SearchSign.LIKE, s)
				.Condition(85L, SearchSign.LIKE, s)
				.Condition(7L, SearchSign.LIKE, s)
				.Condition(15L, SearchSign.LIKE, s)
				// Примечание
				.Condition("Annotation", SearchSign.LIKE, s)
				.Condition("CBRFUUID", SearchSign.LIKE, s)
				// Различные дополнительно поля
				.Condition("CustomAttribute1", SearchSign.LIKE, s)
				.Condition("CustomAttribute2", SearchSign.LIKE, s)
				.Condition("CustomAttribute3", SearchSign.LIKE, s)
				.Condition("CustomAttribute4", SearchSign.LIKE, s)
				.Condition("CustomAttribute5", SearchSign.LIKE, s)
				.Condition("CustomAttribute6", SearchSign.LIKE, s)
				.Condition("CustomAttribute7", SearchSign.LIKE, s)
				.Condition("CustomAttribute8", SearchSign.LIKE, s)
				.Condition("CustomAttribute9", SearchSign.LIKE, s)
				.Condition("CustomAttribute10", SearchSign.LIKE, s)
				// Паттерн для поиска по залогам
				.Condition("CollateralSearchPattern", SearchSign.LIKE, s);

			// Вычисление VIN
			long vin = CommonTools.GetLong(text, true);

			// A positive result from GetLong adds a match on the item ID.
			if (vin > 0)
			{
				// Поиск по вин
				isfl.Condition(DbItemField.ID, vin);
			}

			// Создание условия для поиска по марке авто
			List<string> markas = CarTypes.GetMarkaPatterns(null);
			// Car make patterns are pipe-separated alias lists. Every pattern containing the
			// lowercased, trimmed text contributes all its aliases as separate LIKE alternatives
			// on field 85. For pattern "abc|abcd" and text "ab", both "abc" and "abcd" are
			// searched. Contains is case-sensitive, so only lower-case pattern text can match.
			string cp = text.ToLower().Trim();
			List<string> markaAliases = new List<string>();

			foreach (string mp in markas)
			{
				if (mp.Contains(cp))
				{
					foreach (string st in mp.Split(new[]
					                                {'|'}, StringSplitOptions.RemoveEmptyEntries))
					{
						markaAliases.Add(st);
					}
				}
			}

			if (markaAliases.Count > 0)
			{
				foreach (string markaAlias in markaAliases)
				{
					// Поиск по марке авто
					isfl.Or().Condition(85L, SearchSign.LIKE, "%" + markaAlias + "%");
				}
			}


			// A parsed positive number adds an index equality as one more OR alternative.
			if (contractNumber > 0)
			{
				// Поиск по договорам
				isfl.Or().Condition(DogovorFields.INDEX, contractNumber);
			}

			// Добавление нового фильтра в основной
			filter.And(isfl);

			// The caller's filter was joined with isfl using And just above, so the search narrows
			// the conditions it already had. The same Query object the caller passed is returned,
			// now modified.
			return filter;
		}

		#endregion

		#region Misc

		/// <summary>
		/// Получает список открытых договоров на указанную дату.
		/// </summary>
		/// <param name="rightIntervalDate">Дата, на которую нужно проверить открытость договора.</param>
		/// <param name="dogovorFamily">Семейство договоров.</param>
		/// <param name="filialIds">Фильтр "филиалы".</param>
		/// <param name="companyIds">Фильтр "компании".</param>
		/// <param name="contractNumbers">Фильтр "номер договора".</param>
		/// <param name="clientId">Фильтр "ID клиента".</param>
		/// <param name="transaction">Транзакция для выполнения запроса.</param>
		/// <returns>Список найденных открытых договоров.</returns>
		public List<DogovorInfo> GetOpenedContractsOnDate(DateTime rightIntervalDate, DogovorFamily dogovorFamily,
													List<long> filialIds = null, List<long> companyIds = null,
													List<string> contractNumbers = null, long clientId = -1,
													IDbTransaction transaction = null)
		{
			// Collects contracts of one family that exist at rightIntervalDate. They must have
			// DogovorType at least 8 but not 30, be created at or before that moment, and have
			// field 78 either equal to DateTime2.MinSystemDate or later than the moment. Filial,
			// company, number and client filters apply only when given, and results are ordered by
			// CreationDate ascending.
			var retVal = new List<DogovorInfo>();

			string dogovorCode = DRADELIN.Base.Dogovors.ContractExtensions.GetDogovorFamilyCode(dogovorFamily);

			// rightIntervalDate is compared with its time of day, unlike the filter methods above,
			// which cut dates to midnight. Passing 15:00 includes contracts created up to and at
			// 15:00 that day.
			var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst)
				.Condition((long)WellKnownContractTableFields.DogovorType, SearchSign.GreaterOrEqual, 8L) // Только открытые договора
				.Condition((long)WellKnownContractTableFields.DogovorType, SearchSign.NotEqual, 30L)
				.Condition(DbItemField.CreationDate, SearchSign.LowerOrEqual, rightIntervalDate);

			// An empty family code skips the field 70 condition, so every family is included.
			if (!string.IsNullOrEmpty(dogovorCode))
			{
				query = query.Condition(70L, dogovorCode);
			}

			// The two field 78 alternatives form their own OR query joined with And, so either one
			// is enough while all the other conditions still apply. A value exactly equal to
			// rightIntervalDate satisfies neither alternative.
			var dateLogicalOrQuery = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
			dateLogicalOrQuery.Or();
			dateLogicalOrQuery.Condition(78L, SearchSign.Equal, OBBELOR.Libs.DateTime2.MinSystemDate);
			dateLogicalOrQuery.Condition(78L, SearchSign.Greater, rightIntervalDate);

			query.And(dateLogicalOrQuery);

			if (filialIds != null && filialIds.Count > 0)
			{
				query.Condition(DogovorFields.FILIAL, SearchSign.In, filialIds);
			}

			if (companyIds != null && companyIds.Count > 0)
			{
				query.Condition("companyId", SearchSign.In, companyIds);
			}

			if (contractNumbers != null && contractNumbers.Count > 0)
			{
				query.Condition((long)WellKnownContractTableFields.StringNumber, SearchSign.In, contractNumbers);
			}

			if (clientId > 0)
			{
				query.Condition((long)WellKnownContractTableFields.ClientId, clientId);
			}

			query.OrderBy(DbItemField.CreationDate, SortModes.ASC);

			// retVal is replaced inside the transaction callback with a list built by ToList, so
			// the result is complete before the transaction scope ends.
			TransactionHelper.InTransaction(t => { retVal = GetByFilter(query, t).ToList(); }, transaction);

			return retVal;
		}

		#endregion Misc
	}
}
