/*
 * Runs as a periodic background job that walks the system's requests, contracts, client accounts
 * and vehicle trackers and brings their stored state up to date. NeedRun throttles the job by the
 * time of the last launch, and Run calls the passes one after another on a worker thread, in a
 * fixed order. Each pass selects its records with a query, handles each record in its own
 * transaction, logs per-record failures and moves on. CheckObserversLocation reads the tracker
 * states that ProcessObservers has just saved, so the two must keep that order. The nested
 * ContractObservers and ObserverData types only carry a contract together with its vehicle
 * collateral and trackers between the stages of those two passes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using RennoLio;
using static RennoLio.Dogovor;
using DRADELIN.Base;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Collaterals.Common;
using DRADELIN.Base.Collaterals.Vehicle;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.TaskManagment;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Flags;
using DRADELIN.Base.FinTech;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Modules.Configs.TpsEvents;
using DRADELIN.Base.Notifications;
using DRADELIN.Base.Observers;
using DRADELIN.Base.Requests;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Strategy;
using DRADELIN.Base.Utils;
using LANBEREX.Fields;
using DRADELIN.Common.CircleCheck;
using DRADELIN.Common.Contracts;
using DRADELIN.Common.Contracts.Processor;
using DRADELIN.Base.Money.Processor;
using DRADELIN.Services.DaData;
using DRADELIN.Validator;
using Config = RennoLio.Config;
using DRADELIN.Base.Money.Peny;
using DRADELIN.Base.Money;
using DRADELIN.Base.Sources;
using DRADELIN.Finmonitoring;
using DRADELIN.Finmonitoring.Classes;
using Task = System.Threading.Tasks.Task;
namespace DRADELIN.Common
{
	/// <summary>
	/// Scheduled job that the hosting task service polls through CanRun, NeedRun and Run. Its only
	/// state between runs is LastLaunchTime; every other value is read from configuration or the
	/// database on each pass.
	/// </summary>
	public class XLCustomTasks : ITask
	{
		/// <summary>
		/// Minimum number of hours between two launches; NeedRun compares the elapsed time since
		/// LastLaunchTime against it. Subclasses can change it because it is protected.
		/// </summary>
		protected int HourCountDelay = 3;

		/// <summary>
		/// Id of the contract table field that holds the contract state, used as the field in every
		/// state condition built by the queries below.
		/// </summary>
		private const long DogovorStateFieldId = (long)WellKnownContractTableFields.DogovorType;

		/// <summary>
		/// Stays null until the first Run, so a fresh instance always reports NeedRun as true.
		/// </summary>
		protected DateTime? LastLaunchTime { get; set; }

		public bool CanRun => true;

		/// <summary>
		/// True before the first launch, otherwise only once more than HourCountDelay hours have
		/// passed. Example with the default of 3: last launch at 10:00 UTC gives true at 13:30 (3.5
		/// hours), but false at exactly 13:00, because the comparison is strict.
		/// </summary>
		public bool NeedRun
		{
			get
			{
				if (CanRun)
				{
					if (LastLaunchTime.HasValue)
					{
						return DateTime.UtcNow - LastLaunchTime.Value > TimeSpan.FromHours(HourCountDelay);
					}

					return true;
				}

				return false;
			}
		}

		public async Task Run(CancellationToken ct)
		{
			// The launch time is stored before the hour check, so a run that starts during the
			// early-hours window still counts as a launch and the next attempt waits another
			// HourCountDelay hours.
			LastLaunchTime = DateTime.UtcNow;

			// Uses local time, unlike LastLaunchTime: any local hour from 0 through 4 ends the run
			// without doing any work.
			if (DateTime.Now.Hour <= 4) return;

			// The passes run one after another on a pool thread. Each one wraps its body in
			// ExceptionsEater and logs failures, so a failing pass does not stop the ones after
			// it. The token is not passed into the work.
			await Task.Run(() =>
			{
				CheckRequests();

				MoveToRealisation();

				MoveToRejectionFromArchive();

				RemoveFromArchive();

				CreateAutoPaymentFromClientAccount();

				ProcessContracts();

				CustomProcess();

				// Saves fresh tracker states into the collateral and contract records;
				// CheckObserversLocation below reads them back, so it must stay after this call.
				ProcessObservers();

				CheckObserversLocation();

				CheckRosFinReestr();
			});
		}

		/// <summary>
		/// Picks every request marked NeedCheckState and runs the request check for those whose VIN
		/// passes the format tests. Requests with a missing or malformed VIN get the mark cleared,
		/// so later runs stop selecting them.
		/// </summary>
		public void CheckRequests()
		{
			Exception exception = null;
			ExceptionsEater.TryCallDefault(() =>
			{
				var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, (long)ItemTypes.Request);
				query.Condition("NeedCheckState", true);

				// Sales-step data for all selected requests is loaded in one batch by BigDataId
				// and handed to GetSalesSteps, which avoids loading it again for each request.
				var requestsItems = new RequestItemsFactory().GetByFilter(query, null);
				var reqCount = requestsItems.Count();

				if (reqCount > 0)
				{
					var processor = new RequestCheckProcessor();

					UserLogManager.Instance.AddMessageLog("XLCustomTasks:CheckRequests", UserActionType.Action, $"выбрано заявок: {reqCount}");

					var bigDatas = new RequestBigDataFactory().GetByIds(requestsItems.Select(x => x.BigDataId).ToList(), null);

					foreach (var requestsItem in requestsItems)
					{
						var groupsList = requestsItem.GetSalesSteps(null, bigDatas);
						var vin = processor.GetVin(groupsList.Steps);
						// Matches any Cyrillic letter, including both cases of the letter yo,
						// which the а-я and А-Я ranges do not cover.
						string pattern = @"[а-яА-ЯёЁ]";
						var isRequirementsNotMet = false;
						if (!string.IsNullOrEmpty(vin))
						{
							Regex rg = new Regex(pattern);
							isRequirementsNotMet = rg.IsMatch(vin);
						}
						// A VIN is checked only when it is non-empty, has no hyphen, passes
						// VIN.SimpleValidate and contains no Cyrillic letters; failing any one of
						// these sends the request to the else branch.
						if (!string.IsNullOrEmpty(vin) && !vin.Contains("-") && VIN.SimpleValidate(vin) && !isRequirementsNotMet)
						{
							try
							{
								// The request's creation date, with the time cut off, is passed to
								// the check. A failure is only logged and this loop leaves
								// NeedCheckState as it is, so the request is selected again next
								// run.
								processor.CheckRequest(requestsItem.BaseObjectId, vin, requestsItem.CreationDate.Date, true);
							}
							catch (Exception ex)
							{
								UserLogManager.Instance.AddErrorLog("XLCustomTasks:CheckRequests", $"ошибка проверки: {requestsItem.ItemID}, {ex.Message}");
							}
						}
						else
						{
							// Clearing the mark and saving it removes the request from the
							// NeedCheckState query; if the save fails the request comes back next
							// run.
							requestsItem.NeedCheckState = false;

							if (!requestsItem.DBItem.Update())
							{
								UserLogManager.Instance.AddErrorLog("XLCustomTasks:CheckRequests", $"ошибка обновления заявки: {requestsItem.ItemID}");
							}
						}
					}
				}
			}, out exception);

			if (exception != null)
				UserLogManager.Instance.AddErrorLog("XLCustomTasks:CheckRequests", exception);
		}

		/// <summary>
		/// For each company that has a login configured, opens a session with Check.Logon, fetches
		/// three catalog types and stores each catalog number through the finance-monitoring
		/// config. Failures are handled per company.
		/// </summary>
		public void CheckRosFinReestr()
		{
			Exception exception = null;

			ExceptionsEater.TryCallDefault(() =>
			{
				// Only an empty-string login is excluded; a company whose login is null still
				// passes this filter.
				var companies = DRADELIN.Base.Companies.Config.CompaniesBuffer.Values.Where(x => x.RfmLogin != "");

				foreach (var companyInfo in companies)
				{
					try
					{
						var error = "";

						// The error text from Logon is not used; a null session simply skips the
						// company.
						var checkSession = Check.Logon(companyInfo.RfmLogin, companyInfo.RfmPassword, DRADELIN.Base.Config.ServiceBufferFolder, out error);

						if (checkSession != null)
						{
							var catalogTypes = new List<RosFinCatalogType>();
							catalogTypes.Add(RosFinCatalogType.Terror);
							catalogTypes.Add(RosFinCatalogType.MoneyBlock);
							catalogTypes.Add(RosFinCatalogType.Weapon);

							foreach (var catalog in catalogTypes)
							{
								CatalogRecord record = null;

								// A catalog record without a number leaves the stored value for
								// that catalog type unchanged.
								checkSession.GetList(catalog, DRADELIN.Base.Config.ServiceBufferFolder, out record);

								if (record != null && !string.IsNullOrEmpty(record.TerroristCatalogNumber))
								{
									DRADELIN.Base.FinMonitoring.Config.Set_Modules_Fin_LastReestrDate(record.TerroristCatalogNumber, catalog);
								}
							}
						}
					}
					catch (Exception ex)
					{
						UserLogManager.Instance.AddErrorLog("XLCustomTasks:CheckRosFinReestr", ex);
					}
				}
			}, out exception);

			if (exception != null)
				UserLogManager.Instance.AddErrorLog("XLCustomTasks:CheckRosFinReestr", exception);
		}

		/// <summary>
		/// When enabled in config, removes each contract whose state code is below Opened (other
		/// than the archived and rejected codes) and whose state date is older than the configured
		/// number of days.
		/// </summary>
		public void RemoveFromArchive()
		{
			Exception exception = null;

			ExceptionsEater.TryCallDefault(() =>
			{
				if (Config.AutomaticRemoveFromArchive == "1")
				{
					// A missing, zero or negative day count becomes 1. Example: 7 on a run date of
					// the 20th selects contracts whose state date is before the 13th.
					var daysCount = CommonTools.GetInt(Config.AutomaticRemoveFromArchiveDaysCount, 1);

					if (daysCount <= 0) daysCount = 1;

					var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, (long)ItemTypes.Contract)
						.Condition(DogovorStateFieldId, SearchSign.Lower, (long)DogovorState.Opened)
						.Condition(DogovorStateFieldId, SearchSign.NotEqual, (long)DogovorState.ArchivedDogovor)
						.Condition(DogovorStateFieldId, SearchSign.NotEqual, (long)DogovorState.Rejected);
					query = query.Condition(ContractItemsFactory.UpdateContractStateDateField, SearchSign.Lower, DateTime.Now.Date.AddDays(-1 * daysCount));

					// Only the ids are loaded; each removal goes through RemoveContract in its own
					// transaction, so one failure neither rolls back nor stops the others.
					var items = new XLContractItemsFactory().GetIdsByFilter(query, out _);

					foreach (var contractId in items)
					{
						if (!ExceptionsEater.TryCallDefault(() =>
						{
							TransactionHelper.InTransaction((t =>
							{

								// -1 and "system" are the user id and name that the automatic
								// passes in this class pass to operations.
								RemoveContract.Execute(-1, "system", contractId, t);

							}));
						}, out exception))
						{
							UserLogManager.Instance.AddErrorLog("XLCustomTasks:RemoveFromArchive", exception, $"Ошибка удаления договора из архива: {contractId}");
						}
					}
				}
			}, out exception);

			if (exception != null)
				UserLogManager.Instance.AddErrorLog("XLCustomTasks:RemoveFromArchive", exception);
		}

		/// <summary>
		/// When enabled in config, switches old contracts, selected by the same state and age rules
		/// as RemoveFromArchive, to the Rejected state, each in its own transaction.
		/// </summary>
		public void MoveToRejectionFromArchive()
		{
			Exception exception = null;

			ExceptionsEater.TryCallDefault(() =>
			{
				if (Config.AutomaticMoveToRejectedFromArchive == "1")
				{
					var daysCount = CommonTools.GetInt(Config.AutomaticMoveToRejectedFromArchiveDaysCount, 1);
					if (daysCount <= 0)
						daysCount = 1;

					// When this option is on, auto-collateral contracts with an empty
					// CollateralField1 are left alone.
					var onlyWithVin = Config.AutomaticMoveToRejectedOnlyWithVINFromArchive == "1" ? true : false;

					var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, (long)ItemTypes.Contract)
						.Condition(DogovorStateFieldId, SearchSign.Lower, (long)DogovorState.Opened)
						.Condition(DogovorStateFieldId, SearchSign.NotEqual, (long)DogovorState.ArchivedDogovor)
						.Condition(DogovorStateFieldId, SearchSign.NotEqual, (long)DogovorState.Rejected)
						.Condition(ContractItemsFactory.UpdateContractStateDateField, SearchSign.Lower, DateTime.Now.Date.AddDays(-1 * daysCount));

					// Loads whole items, not just ids, because each one is wrapped in DogovorInfo
					// to read its collateral data before deciding.
					var items = query.QueryItems();
					string logText = "";
					foreach (Item item in items.Values)
					{
						var contract = new DogovorInfo(item);

						if (!ExceptionsEater.TryCallDefault(() =>
						{
							TransactionHelper.InTransaction((t =>
							{
								var b = true;
								// Contracts without collateral are never rejected; with the option
								// on, auto contracts with an empty first collateral field are
								// skipped as well.
								if (onlyWithVin && contract.CollateralType == CollateralTypes.Auto && string.IsNullOrEmpty(contract.CollateralField1))
								{
									b = false;
								}
								if (contract.CollateralType == CollateralTypes.None)
								{
									b = false;
								}
								if (b)
								{
									contract.State = DogovorState.Rejected;

									// Throwing inside the transaction lambda makes the surrounding
									// TryCallDefault report failure, and the contract's number and
									// id are then logged.
									if (!contract.Update(t))
										throw new Exception("Ошибка обновления статуса договора");

									logText += $"{contract.ItemID};{contract.StringNumber};{contract.ClientFIO};";
								}

							}));
						}, out exception))
						{
							UserLogManager.Instance.AddErrorLog("XLCustomTasks:MoveToRejectionFromArchive", exception, $"Ошибка перемещения договора в отказ от сделки: {contract.StringNumber} ({contract.ID})");
						}
					}
				}
			}, out exception);

			if (exception != null)
				UserLogManager.Instance.AddErrorLog("XLCustomTasks:MoveToRejectionFromArchive", exception);
		}

		/// <summary>
		/// When enabled in config, moves open or extended contracts whose CASH_STATUS field is
		/// false into the Realisation state once they are overdue by more than the configured
		/// number of days.
		/// </summary>
		public void MoveToRealisation()
		{
			Exception exception = null;

			ExceptionsEater.TryCallDefault(() =>
			{
				if (Config.AutomaticMoveToSalon == "1")
				{
					var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, (long)ItemTypes.Contract);
					query = query.And(
						new Query()
							.Or().Condition(DogovorStateFieldId, (long)DogovorState.Opened)
							.Or().Condition(DogovorStateFieldId, (long)DogovorState.Extended)
							.Condition(DogovorStateFieldId, (long)DogovorState.ExtendedOpened)
					);
					// Only contracts whose CASH_STATUS field is false are considered.
					query = query.Condition(DogovorFields.CASH_STATUS, false);

					var items = query.QueryItems();

					foreach (KeyValuePair<long, Item> keyValuePair in items)
					{
						var item = keyValuePair.Value;
						var contract = new DogovorInfo(item);


						// A negative DaysToPayment means the payment date has passed; contracts in
						// a ban period or a preferential period are skipped even when overdue.
						if (contract.DaysToPayment(null) < 0 && !contract.IsBanPeriod && !contract.IsPreferentialPeriod)
						{
							// Example with MoveToSalonCountDays = 5: DaysToPayment of -6 gives 6
							// >= 6 and the contract moves; -5 gives 5 >= 6 and it stays.
							if (contract.DaysToPayment(null) * -1 >= Config.MoveToSalonCountDays + 1)
							{
								if (!ExceptionsEater.TryCallDefault(() =>
								{
									TransactionHelper.InTransaction((t =>
									{
										DRADELIN.Common.Contracts.Processor.MoveToRealisation.Execute(-1, "system", contract.ItemID, DateTime.Now, DogovorState.Realisation, t);
									}));
								}, out exception))
								{
									UserLogManager.Instance.AddErrorLog("XLCustomTasks:MoveToRealisation", exception, $"Ошибка перевода договора в реализацию: {contract.StringNumber}");
								}
							}
						}
					}

				}
			}, out exception);

			if (exception != null)
				UserLogManager.Instance.AddErrorLog("XLCustomTasks:MoveToRealisation", exception);
		}

		/// <summary>
		/// Reads RegKey inside the exception wrapper; any exception from that read is logged.
		/// </summary>
		public void CustomProcess()
		{
			Exception exception = null;

			ExceptionsEater.TryCallDefault(() =>
			{
				var key = DRADELIN.Base.Config.RegKey;
			}, out exception);

			if (exception != null)
				UserLogManager.Instance.AddErrorLog("XLCustomTasks:CustomProcess", exception);
		}

		/// <summary>
		/// Checks open and extended contracts, oldest first, with the per-contract check data from
		/// GetCircleCheckInfo. When that data shows a registration stop or changed owner records,
		/// the method adds the automatic flag with a comment listing the findings. Nothing in this
		/// method catches exceptions, so a failed save ends the whole loop.
		/// </summary>
		public void CustomProcessC0fa()
		{
			var factory = new ContractItemsFactory();
			var dogovorFilter = factory.CreateNewFilter();
			dogovorFilter = dogovorFilter.Condition(DogovorStateFieldId, SearchSign.In, new List<long> { (long)DogovorState.Opened, (long)DogovorState.Extended, (long)DogovorState.ExtendedOpened });
			dogovorFilter = dogovorFilter.OrderBy(DbItemField.CreationDate);

			var dogovors = factory.GetByFilter(dogovorFilter, null)?.ToList();

			// Big data for all selected contracts is fetched in one call and keyed by Id, so
			// GetCircleCheckInfo can look up each contract's data without another query.
			var bigDatas = new ContractBigDataFactory().GetByIds(dogovors.Select(x => ((DogovorInfo)x).BigDataId).ToList(), null)?.ToDictionary(x => x.Id);

			foreach (var dogovor in dogovors)
			{
				//договоры с этим флагом не попадают в эту задачу
				if (dogovor.Flags.Count(x => x.Title == "Не уведомлять события Циклотрона") > 0)
					continue;

				//уже проверенные договоры повторно не проверяются
				if (dogovor.Flags.Count(x => x.Title == "Циклотрон АвтоФлаг") > 0)
					continue;

				//по договорам в проблемной работе не проверять
				if (dogovor.Flags.Count(x => x.Title == "Передать на изъятие" ||
				x.Title == "Передано на изъятие" ||
				x.Title == "Передать юристам" ||
				x.Title == "Машина изъята" ||
				x.Title == "Уголовное дело и Гражданское производство" ||
				x.Title == "Гражданское производство" ||
				x.Title == "Снять ограничения" ||
				x.Title == "На взыскание" ||
				x.Title == "Списание") > 0)
					continue;

				var contract = dogovor as DogovorInfo;
				var circleCheckInfo = contract.GetCircleCheckInfo(null, bigDatas);

				if (circleCheckInfo != null)
				{
					var changes = "";

					// Each finding adds one line to changes; an empty string afterwards means
					// there is nothing to flag and the contract is left unchanged.
					if (circleCheckInfo.RegStopFlag)
						changes += "Обнаружен стоп-учет" + Environment.NewLine;
					if (circleCheckInfo.AutoOwnersSection?.ChangedValue > 0)
						changes += "Смена регистрационных действий" + Environment.NewLine;

					if (!string.IsNullOrEmpty(changes))
					{
						// The flag template is looked up by title in the flag cache; if no
						// template has that title, no flag is added and nothing is saved.
						var flag = DRADELIN.Base.Flags.Config.FlagsCache.Values.FirstOrDefault(x => x.Title == "Циклотрон АвтоФлаг");

						if (flag != null)
						{
							var flagInfo = flag.GetFlagInfo();
							flagInfo.Comment = changes;
							flagInfo.AddingTime = DateTime.Now;
							flagInfo.UserId = -1;
							flagInfo.UserName = "system";

							// Flags are copied to a list, extended and assigned back as a whole,
							// so the contract's Flags setter receives the new set.
							var flags = dogovor.Flags.ToList();
							flags.Add(flagInfo);

							dogovor.Flags = flags;

							if (!dogovor.DBItem.Update(null))
								throw new Exception($"ошибка сохранения договора: {dogovor.ID}");
						}
					}
				}
			}
		}

		/// <summary>
		/// Updates, for each active contract with vehicle trackers, where each tracker is relative
		/// to the contract's allowed territory. Coordinates are resolved to a region code through
		/// the DaData service, and the result is rolled up into the contract's OutOfUsingTerritory.
		/// Changed contracts are saved, and a notification is sent when a contract newly goes
		/// outside. Does nothing unless both DaData credentials are set.
		/// </summary>
		public void CheckObserversLocation()
		{
			Exception exception;

			ExceptionsEater.TryCallDefault(() =>
			{
				if (string.IsNullOrEmpty(DRADELIN.Base.Observers.Config.DadataToken) || string.IsNullOrEmpty(DRADELIN.Base.Observers.Config.DadataSecret))
				{
					return;
				}
				var factory = new ContractItemsFactory();
				var query = factory.CreateNewEmptyFilter();
				query = query.Condition(DogovorStateFieldId, SearchSign.In, new List<long>
				{
					(long)DogovorState.Opened,
					(long)DogovorState.Extended,
					(long)DogovorState.ExtendedOpened,
					(long)DogovorState.Realisation
				});

				// First stage: gather contracts whose main collateral is a vehicle with at least
				// one tracker; all later stages work on these in-memory objects.
				var result = new List<ContractObservers>();
				// Both dictionaries are keyed by contract ItemID, so each contract is saved and
				// notified at most once per run.
				Dictionary<long, ContractObservers> listContractForUpdate = new Dictionary<long, ContractObservers>();
				Dictionary<long, ContractObservers> listContractForNotification = new Dictionary<long, ContractObservers>();
				foreach (var contract in factory.GetByFilter(query, null)?.Select(x => x as DogovorInfo).ToList())
				{
					var mainCollateral = contract.GetMainCollateral(null);
					if (mainCollateral != null)
					{
						if (mainCollateral is CollateralAuto ownerCollateral)
						{
							var concreteData = ownerCollateral.ConcreteData;
							if (concreteData != null && concreteData.Observers != null && concreteData.Observers.Any())
							{
								var contractObserver = new ContractObservers
								{
									Contract = contract,
									ObserverItems = concreteData.Observers,
									CollateralAuto = ownerCollateral
								};
								result.Add(contractObserver);
							}
						}
					}
				}

				foreach (ContractObservers contractObservers in result)
				{
					foreach (ObserverItem observerAuto in contractObservers.ObserverItems)
					{
						// Trackers with no state are marked Inappropriate. Trackers whose state is
						// not Enable keep their last known side, turned into its LastTime form; a
						// tracker already in a LastTime state or Inappropriate keeps that value.
						if (observerAuto.ObserverLocation == null)
							observerAuto.ObserverLocation = new ObserverLocation();
						if (observerAuto.OState == null)
						{
							observerAuto.ObserverLocation.ObserverLocationUsingTerritory = ObserverLocationUsingTerritory.Inappropriate;
						}
						else if (observerAuto.OState != null && observerAuto.OState.State != ObserverHealthStates.Enable)
						{
							if (observerAuto.ObserverLocation.ObserverLocationUsingTerritory == ObserverLocationUsingTerritory.Inside)
							{
								observerAuto.ObserverLocation.ObserverLocationUsingTerritory = ObserverLocationUsingTerritory.LastTimeInside;
							}
							else if (observerAuto.ObserverLocation.ObserverLocationUsingTerritory == ObserverLocationUsingTerritory.Outside)
							{
								observerAuto.ObserverLocation.ObserverLocationUsingTerritory = ObserverLocationUsingTerritory.LastTimeOutside;
							}
						}
						else
						{
							// A call to the region service is skipped when the tracker has moved
							// less than 10000 metres from its last resolved position and that
							// position was resolved less than 3 hours ago. Example: a 2 km move
							// one hour after the last check is skipped, a 12 km move is not.
							if (GetDistanceForObserver(observerAuto) < 10000.0 &&
								(DateTime.Now.ToUniversalTime() - observerAuto.ObserverLocation.LastTimeCheckLocation).TotalHours < 3.0)
							{
								continue;
							}

							var currentDistrictId = Api.GetRegionByLocation(observerAuto.OState.Latitude,
								observerAuto.OState.Longitude, out var errorText, DRADELIN.Base.Observers.Config.DadataToken,
								DRADELIN.Base.Observers.Config.DadataSecret);
							// On a service error the tracker keeps its last known side in LastTime
							// form (or becomes Inappropriate), and the check time is still
							// stamped, so the 3-hour skip above applies again next run.
							if (!string.IsNullOrEmpty(errorText))
							{
								UserLogManager.Instance.AddErrorLog(
									"XLCustomTasks:CheckObserversLocation", new Exception(errorText));
								if (observerAuto.ObserverLocation.ObserverLocationUsingTerritory ==
									ObserverLocationUsingTerritory.Inside)
								{
									observerAuto.ObserverLocation.ObserverLocationUsingTerritory =
										ObserverLocationUsingTerritory.LastTimeInside;
								}
								else if (observerAuto.ObserverLocation.ObserverLocationUsingTerritory ==
										 ObserverLocationUsingTerritory.Outside)
								{
									observerAuto.ObserverLocation.ObserverLocationUsingTerritory =
										ObserverLocationUsingTerritory.LastTimeOutside;
								}
								else
								{
									observerAuto.ObserverLocation.ObserverLocationUsingTerritory =
										ObserverLocationUsingTerritory.Inappropriate;
								}

								observerAuto.ObserverLocation.LastTimeCheckLocation =
									DateTime.Now.ToUniversalTime();
							}
							else
							{
								// On success the current coordinates become the reference point
								// for the next distance check, and the region code is compared
								// with the contract's list of allowed territory codes.
								observerAuto.ObserverLocation.PreviousLatitude = observerAuto.OState.Latitude;
								observerAuto.ObserverLocation.PreviousLongitude = observerAuto.OState.Longitude;
								observerAuto.ObserverLocation.LastTimeCheckLocation = DateTime.Now.ToUniversalTime();
								observerAuto.ObserverLocation.CurrentCodeOkato = currentDistrictId;
								if (contractObservers.Contract.UsingTerritoryOkato.Contains(
									observerAuto.ObserverLocation.CurrentCodeOkato))
								{
									observerAuto.ObserverLocation.ObserverLocationUsingTerritory =
										ObserverLocationUsingTerritory.Inside;
								}
								else
								{
									observerAuto.ObserverLocation.ObserverLocationUsingTerritory =
										ObserverLocationUsingTerritory.Outside;
								}
							}
						}
					}

					// The contract status takes the first of these that any tracker has: Outside,
					// Inside, LastTimeOutside, LastTimeInside, Inappropriate. Example: one Inside
					// and one Outside tracker give Outside. With none of them, the status stays as
					// it was.
					var observerStatusUsingTerritories = contractObservers.ObserverItems.Select(x => x.ObserverLocation.ObserverLocationUsingTerritory).GroupBy(x => x).ToList();
					bool isContractChange = false;
					if (observerStatusUsingTerritories.Count(x => x.Key == ObserverLocationUsingTerritory.Outside) > 0)
					{
						// A notification is queued only when the contract moves to Outside from
						// Inside, LastTimeInside or Inappropriate; a contract already Outside or
						// LastTimeOutside is not notified again.
						if (contractObservers.Contract.OutOfUsingTerritory == ObserverLocationUsingTerritory.Inside
							|| contractObservers.Contract.OutOfUsingTerritory == ObserverLocationUsingTerritory.LastTimeInside
							|| contractObservers.Contract.OutOfUsingTerritory == ObserverLocationUsingTerritory.Inappropriate)
						{
							AddAuoToDictionaryForOperation(ref listContractForNotification, contractObservers);
						}

						contractObservers.Contract.OutOfUsingTerritory = ObserverLocationUsingTerritory.Outside;
						isContractChange = true;
					}

					if (observerStatusUsingTerritories.Count(x =>
						x.Key == ObserverLocationUsingTerritory.Inside) > 0 && !isContractChange)
					{
						contractObservers.Contract.OutOfUsingTerritory = ObserverLocationUsingTerritory.Inside;
						isContractChange = true;
					}

					if (observerStatusUsingTerritories.Count(x => x.Key == ObserverLocationUsingTerritory.LastTimeOutside) > 0 && !isContractChange)
					{
						contractObservers.Contract.OutOfUsingTerritory = ObserverLocationUsingTerritory.LastTimeOutside;
						isContractChange = true;
					}

					if (observerStatusUsingTerritories.Count(x =>
						x.Key == ObserverLocationUsingTerritory.LastTimeInside) > 0 && !isContractChange)
					{
						contractObservers.Contract.OutOfUsingTerritory = ObserverLocationUsingTerritory.LastTimeInside;
						isContractChange = true;
					}

					if (observerStatusUsingTerritories.Count(x =>
						x.Key == ObserverLocationUsingTerritory.Inappropriate) > 0 && !isContractChange)
					{
						contractObservers.Contract.OutOfUsingTerritory = ObserverLocationUsingTerritory.Inappropriate;
					}

					// Every gathered contract is queued for saving, whether or not its status
					// changed.
					AddAuoToDictionaryForOperation(ref listContractForUpdate, contractObservers);
				}

				foreach (var contractForUpdate in listContractForUpdate.Values)
				{
					ExceptionsEater.TryCallDefault(() =>
					{
						TransactionHelper.InTransaction((t =>
						{
							// The contract and collateral are reloaded inside the transaction, and
							// only the tracker list and territory status computed above are copied
							// onto them. A failed save is logged but does not throw, so the
							// transaction's other save is not undone by this code.
							if (factory.GetById(contractForUpdate.Contract.ItemID, t) is DogovorInfo currentContractToUpdate)
							{
								var auto = currentContractToUpdate.GetMainCollateral(t);
								if (auto != null)
								{
									if (auto is CollateralAuto collateralAuto && collateralAuto.ConcreteData != null)
									{
										collateralAuto.ConcreteData.Observers = contractForUpdate.ObserverItems;
										if (!collateralAuto.Update(t))
										{
											UserLogManager.Instance.AddErrorLog("XLCustomTasks:CheckObserversLocation", new Exception($"Не удалось обновить маяки у предмета залога(0): {collateralAuto.Id}"));
										}
									}
								}

								currentContractToUpdate.OutOfUsingTerritory = contractForUpdate.Contract.OutOfUsingTerritory;
								if (!currentContractToUpdate.Update(t))
								{
									UserLogManager.Instance.AddErrorLog("XLCustomTasks:CheckObserversLocation", new Exception($"Не удалось обновить договор(0): {currentContractToUpdate.ItemID}"));
								}
							}
						}));
					}, out var te);
					if (te != null)
					{
						UserLogManager.Instance.AddErrorLog("XLCustomTasks:CheckObserversLocation", new Exception($"Не удалось обновить договор(1): {contractForUpdate.Contract.ItemID}"));
					}
				}

				foreach (var contractForNotification in listContractForNotification.Values)
				{
					ExceptionsEater.TryCallDefault(() =>
					{
						// The message names the vehicle and, when concrete data exists, its plate
						// number; the notification is addressed to the role ids from
						// TpsEventsConfig.
						var clientInfo = new ClientItemsFactory().GetById(contractForNotification.Contract.ClientId);

						var messageForNotification = "Автомобиль " + contractForNotification.CollateralAuto.BaseObjectName;

						if (contractForNotification.CollateralAuto.ConcreteData != null)
						{
							messageForNotification += " номер " + contractForNotification.CollateralAuto.ConcreteData.GosNumber;
						}

						messageForNotification += " выехал за пределы территории эксплуатации.";

						ClientSession.Instance.NotificationManager.UpdateEventNotification(
							null,
							contractForNotification.Contract,
							clientInfo,
							messageForNotification,
							null,
							null,
							TpsEventsConfig.Instance.ProcessorRoleIds.ToList(),
							DateTime.UtcNow,
							NotificationEventTypes.Common
							);
					}, out var te);

					if (te != null)
					{
						UserLogManager.Instance.AddErrorLog("XLCustomTasks:CheckObserversLocation", new Exception($"Не удалось отправить уведомление о нарушении границ территории эксплуатации для договора: {contractForNotification.Contract.ItemID}"));
					}

				}

			}, out exception);

			if (exception != null)
				UserLogManager.Instance.AddErrorLog("XLCustomTasks:CheckObserversLocation", exception);
		}

		/// <summary>
		/// Returns the distance in metres between the tracker's last resolved position and its
		/// current one, using GeoCoordinate.GetDistanceTo. A missing previous position counts as
		/// 0,0, so on the first check the distance is large and the region lookup is not skipped.
		/// Returns 0 when there is no current state.
		/// </summary>
		private double GetDistanceForObserver(ObserverItem observerAuto)
		{
			if (observerAuto != null && observerAuto.OState != null)
			{
				var lon1 = Convert.ToDouble(observerAuto.ObserverLocation?.PreviousLongitude ?? 0);
				var lat1 = Convert.ToDouble(observerAuto.ObserverLocation?.PreviousLatitude ?? 0);

				var lon2 = Convert.ToDouble(observerAuto.OState.Longitude);
				var lat2 = Convert.ToDouble(observerAuto.OState.Latitude);
				var sCoord = new System.Device.Location.GeoCoordinate(lat1, lon1);
				var eCoord = new System.Device.Location.GeoCoordinate(lat2, lon2);
				return sCoord.GetDistanceTo(eCoord);
			}
			return 0;
		}

		/// <summary>
		/// Adds the entry under its contract ItemID unless that key is already present, so the
		/// first entry for a contract wins; null arguments are ignored.
		/// </summary>
		private void AddAuoToDictionaryForOperation(ref Dictionary<long, ContractObservers> listContracts, ContractObservers contract)
		{
			if (listContracts != null &&
				contract != null && contract.Contract != null && !listContracts.ContainsKey(contract.Contract.ItemID))
			{
				listContracts.Add(contract.Contract.ItemID, contract);
			}
		}

		/// <summary>
		/// Refreshes tracker states from the configured providers and saves the result into each
		/// affected collateral and contract, together with summary fields for the contract. Does
		/// nothing when no provider configuration is loaded.
		/// </summary>
		public void ProcessObservers()
		{
			Exception exception = null;

			ExceptionsEater.TryCallDefault(() =>
			{
				if (DRADELIN.Base.Observers.Config.CurrentProviderConfigs == null)
					return;
				if (DRADELIN.Base.Observers.Config.CurrentProviderConfigs.Count == 0)
					return;

				var contractFactory = new ContractItemsFactory();

				Query getObserversQuery = contractFactory.CreateNewEmptyFilter();
				getObserversQuery = getObserversQuery.Condition(DogovorStateFieldId, SearchSign.In, new List<long>
				{
					(long)DogovorState.Opened,
					(long)DogovorState.Extended,
					(long)DogovorState.ExtendedOpened,
					(long)DogovorState.Realisation
				});

				// One ObserverData entry per tracker, so a contract with three trackers appears
				// three times; UpdateStateObservers fills in each entry's state.
				var allObserversData = new List<ObserverData>();

				foreach (var contract in contractFactory.GetByFilter(getObserversQuery, null)?.Select(x => x as DogovorInfo).ToList())
				{
					var mainCollateral = contract.GetMainCollateral(null);

					if (mainCollateral != null)
					{
						if (mainCollateral is CollateralAuto ownerCollateral)
						{
							var concreteData = ownerCollateral.ConcreteData;
							if (concreteData != null)
							{
								var observers = concreteData.Observers;
								if (observers != null && observers.Count > 0)
								{
									foreach (var observer in observers)
									{
										var contractDataUpdate = new ObserverData
										{
											Observer = observer,
											Contract = contract,
											Auto = ownerCollateral
										};
										allObserversData.Add(contractDataUpdate);
									}
								}
							}
						}
					}
				}

				new ObserverStateFactory().UpdateStateObservers(DRADELIN.Base.Observers.Config.CurrentProviderConfigs, allObserversData);

				// Holds the ids of contracts already saved in this run, so later entries for the
				// same contract are skipped. A contract is added only after a successful save, so
				// a failed one is tried again for its next tracker entry.
				var listUpdatedContractsAuto = new Dictionary<long, long>();

				foreach (var toUpdateItem in allObserversData)
				{
					if (!listUpdatedContractsAuto.ContainsKey(toUpdateItem.Contract.ItemID))
					{
						DogovorInfo currentContractToUpdate = null;

						// A save is needed when any tracker reports changed values, or when the
						// comma-joined list of current state ids differs from the one stored on
						// the contract. Example: stored "5,7" and current "5,7,9" differ.
						var hasDifferents = toUpdateItem.Auto.ConcreteData?.Observers?.Count(x => x.OState != null && x.OState.ValuesChanged) > 0;
						var differentIds = string.Join(",", toUpdateItem.Auto.ConcreteData?.Observers?.Where(x => x.OState != null).Select(x => x.OState.Id));
						var oldIds = string.Join(",", (toUpdateItem.Contract as DogovorInfo).ObserverStates.Select(x => x.Id));

						if (hasDifferents || differentIds != oldIds)
						{
							Exception te = null;
							ExceptionsEater.TryCallDefault(() =>
							{
								TransactionHelper.InTransaction((t =>
								{
									// The collateral is reloaded inside the transaction and given
									// the refreshed tracker list; a failed save throws, which
									// undoes the contract update as well.
									var collateralAuto = new DRADELIN.Base.Collaterals.Common.CollateralItemsFactory().GetById(toUpdateItem.Auto.Id, t) as CollateralAuto;
									if (collateralAuto.ConcreteData != null)
									{
										collateralAuto.ConcreteData.Observers = toUpdateItem.Auto.ConcreteData.Observers;
										collateralAuto.ConcreteData = collateralAuto.ConcreteData;
										if (!collateralAuto.Update(t))
										{
											throw new Exception($"ошибка сохранения предмета залога: {toUpdateItem.Auto.Id}");
										}
									}

									var contractToUpdate =
										new ContractItemsFactory().GetById(toUpdateItem.Contract.ID, t) as DogovorInfo;

									contractToUpdate.SetObserverStates(toUpdateItem.Auto.ConcreteData.Observers.Where(x =>
										x.OState != null).Select(x => x.OState).ToList());

									// With no tracker states, the summary is reset to None and all
									// three change times to the minimum system date.
									if (contractToUpdate.ObserverStates.Count == 0)
									{
										contractToUpdate.ObserverTotalState = ObserverTotalStates.None;
										contractToUpdate.ObserverStateLastChangeTime =
											DateTime2.MinSystemDate;
										contractToUpdate.ObserverOnStateLastChangeTime =
											DateTime2.MinSystemDate;
										contractToUpdate.ObserverOffStateLastChangeTime =
											DateTime2.MinSystemDate;

									}

									else
									{
										// Change times are stamped with the current UTC time when
										// any state changed; the on and off times are otherwise
										// reset to the minimum date, not kept from earlier.
										if (contractToUpdate.ObserverStates.Count(x => x.StateChanged) > 0)
										{
											contractToUpdate.ObserverStateLastChangeTime = DateTime.Now.ToUniversalTime();
										}

										if (contractToUpdate.ObserverStates.Count(x =>
												x.StateChanged && x.State == ObserverHealthStates.Enable) > 0)
										{
											contractToUpdate.ObserverOnStateLastChangeTime =
												DateTime.Now.ToUniversalTime();
										}
										else
										{
											contractToUpdate.ObserverOnStateLastChangeTime =
												DateTime2.MinSystemDate;
										}

										if (contractToUpdate.ObserverStates.Count(x =>
												x.StateChanged && x.State == ObserverHealthStates.Disable) > 0)
										{
											contractToUpdate.ObserverOffStateLastChangeTime =
												DateTime.Now.ToUniversalTime();
										}
										else
										{
											contractToUpdate.ObserverOffStateLastChangeTime =
												DateTime2.MinSystemDate;
										}

										var onCount = contractToUpdate.ObserverStates.Count(x =>
											x.State == ObserverHealthStates.Enable);
										var offCount = contractToUpdate.ObserverStates.Count(x =>
											x.State == ObserverHealthStates.Disable);
										var noSupportCount = contractToUpdate.ObserverStates.Count(x =>
											x.State == ObserverHealthStates.Unknown);

										// Example with three states: three Enable gives AllOn,
										// three Unknown gives AllUnknown, two Enable and one
										// Disable gives Different with ObserverExistsOnState true.
										if (onCount == contractToUpdate.ObserverStates.Count)
										{
											contractToUpdate.ObserverTotalState = ObserverTotalStates.AllOn;
										}

										else if (offCount == contractToUpdate.ObserverStates.Count)
										{
											contractToUpdate.ObserverTotalState = ObserverTotalStates.AllOff;
										}
										else if (noSupportCount == contractToUpdate.ObserverStates.Count)
										{
											contractToUpdate.ObserverTotalState = ObserverTotalStates.AllUnknown;
										}
										else
										{
											contractToUpdate.ObserverTotalState = ObserverTotalStates.Different;
										}

										contractToUpdate.ObserverExistsOnState = onCount > 0;
									}

									// Kept outside the lambda so the error log below can show the
									// contract number; it is still null when the failure happens
									// before this line.
									currentContractToUpdate = contractToUpdate;

									if (!contractToUpdate.DBItem.Update(t))
									{
										throw new Exception($"ошибка сохранения договора: {contractToUpdate.StringNumber}");
									}
								}));

							}, out te);

							if (te == null)
							{
								listUpdatedContractsAuto.Add(toUpdateItem.Contract.ItemID, toUpdateItem.Contract.ItemID);
							}
							else
							{
								UserLogManager.Instance.AddErrorLog("XLCustomTasks:ProcessObservers", $"ошибка финального сохранения: {currentContractToUpdate?.StringNumber}", te.Message);
							}
						}
					}
				}

			}, out exception);

			if (exception != null)
				UserLogManager.Instance.AddErrorLog("XLCustomTasks:ProcessObservers", exception);
		}

		/// <summary>
		/// Carries one contract, its tracker list and its vehicle collateral between the stages of
		/// CheckObserversLocation.
		/// </summary>
		public class ContractObservers
		{
			public DogovorInfo Contract { get; set; }
			public List<ObserverItem> ObserverItems { get; set; }
			public CollateralAuto CollateralAuto { get; set; }
		}
		
		/// <summary>
		/// Ties one tracker to its contract and vehicle collateral for the state refresh in
		/// ProcessObservers; the tracker itself comes from the base type.
		/// </summary>
		private class ObserverData : BaseObserverData
		{
			public BaseDogovor Contract { get; set; }
			public CollateralAuto Auto { get; set; }
		}

		/// <summary>
		/// Создание ПП из лицевого счета
		/// </summary>
		public void CreateAutoPaymentFromClientAccount()
		{
			// This config check runs outside the exception wrapper, unlike the rest of the method.
			if (RennoLio.Config.PaymentGraph.PaymentGraph_CreateAutoPaymentFromClientAccount != "1")
				return;

			Exception exception = null;

			ExceptionsEater.TryCallDefault(() =>
			{
				UserLogManager.Instance.AddMessageLog("XLCustomTasks:CreateAutoPaymentFromClientAccount", UserActionType.Start);
				
				var factory = new ClientItemsFactory();

				var filter = factory.CreateNewFilter();
				// Selects clients with a positive account balance who have not yet been checked
				// today.
				filter.Condition("ClientAccountBalanceSumSt", SearchSign.Greater, 0);
				filter.Condition("CheckClientAccountDate", SearchSign.Lower, DateTime.Now.Date);
				
				var allCount = 0;
				var processCount = 0;
				var successCount = 0;
				
				// Each client is handled in its own try block. Any exception skips the
				// CheckClientAccountDate update, so that client is selected again on the next run.
				foreach (var client in factory.GetByFilter(filter))
				{
					try
					{
						allCount++;

						foreach (var contract in client.GetActualClientContracts().Select(x => x as DogovorInfo))
						{
							if (contract.IsPaymentGraphContract)
							{
								// Only payment-graph contracts whose payment date is today get an
								// automatic payment.
								if (contract.PaymentDateSt == DateTime.Now.Date)
								{
									TransactionHelper.InTransaction((t =>
									{
										//получим сумму ЛС по компании договора

										var clientAccountSum = client.GetClientAccountBalance(contract.CompanyId, DateTime2.MinSystemDate, DateTime2.MinSystemDate);
										
										// The balance is read for the contract's company only,
										// with the minimum system date passed for both dates.
										if (clientAccountSum > 0)
										{
											processCount++;

											//получим платеж
											var kassaPayment = contract.GetPaymentsForGraph(
												contract.CurrentPaymentGraph, DateTime.Now,
												false, t).FirstOrDefault(x => x.PaymentType == FactPaymentTypes.ByGraph);
											
											if (kassaPayment == null)
												throw new Exception("не удалось найти платеж для разнесения бОльшей суммы");

											// The amount is capped at the payment's total.
											// Example: balance 1500 against a payment of 1000
											// applies 1000; a balance of 600 applies 600.
											if (clientAccountSum > kassaPayment.TotalPaymentSumm)
												clientAccountSum = kassaPayment.TotalPaymentSumm;

											//установим текущую сумму
											kassaPayment.SetCurrentSum(clientAccountSum, contract.CurrentPaymentGraph,
												RennoLio.Config.PaymentGraph.PaymentGraph_ClosePeriodWithPeny == "1",
												contract.Company?.NDS ?? 0,
												RennoLio.Config.PaymentGraph.PaymentGraph_CalcNDSUpper == "1");
											
											// If spreading the amount over the graph gives
											// NotEnough, Error or OverPayment, the exception
											// undoes the whole transaction for this contract.
											if (kassaPayment.CurrentPaymentType == FactPaymentTypes.NotEnough 
											|| kassaPayment.CurrentPaymentType == FactPaymentTypes.Error
											|| kassaPayment.CurrentPaymentType == FactPaymentTypes.OverPayment)
												throw new Exception("не удалось разнести сумму платежа в графике");

											var protection = "";

											var operation = CretatePaymentGraphCalculations.Execute(-1, "system",
												contract.FilialId, -1, DateTime.Now, ActualPaymentSourceTypes.AutomatedPaymentFromClientAccounts, contract.ID, kassaPayment,
												"автоматическое разнесение суммы ЛС на текущий платеж", 
												false, t, out protection);

											// Records the client account as the inner source of
											// the full applied amount for the payment operation
											// below.
											var innerSumms = new List<InnerSumInfo>();
											innerSumms.Add(
												new InnerSumInfo()
												{
													SourceType = InnerSourceTypes.ClientAccount,
													FlowSum = (double) clientAccountSum
												});


											// The payment operation is built from the ids of the
											// calculations created just above, with a time one
											// second later than now.
											var calculations = operation.GetCalculations(t);

											//создадим операцию маневра
											AddPaymentOperation.Execute(-1, "system", calculations.Select(x => x.Id).ToList(),
												contract.FilialId, contract.CompanyId, contract, client,
												"автоматическое разнесение суммы ЛС на текущий платеж","", SourcesManager.InnerSource, 0, DateTime.Now.AddSeconds(1), innerSumms, true, -1, null, t, out protection);

											successCount++;
										}
									}));
								}
							}
						}

						// Stamping today's date takes the client out of the filter until tomorrow;
						// it happens only after every contract was processed without an exception.
						client.CheckClientAccountDate = DateTime.Now.Date;

						if (!client.DBItem.Update())
						{
							throw new Exception($"ошибка обновления даты CheckClientAccountDate, клиент: {client.ID}");
						}
					}
					catch (Exception e)
					{
						UserLogManager.Instance.AddErrorLog("XLCustomTasks:CreateAutoPaymentFromClientAccount", e);
					}
				}

				// The three counters go into one log line; processCount counts contracts where a
				// positive balance was found, successCount those whose payment was created.
				UserLogManager.Instance.AddMessageLog("XLCustomTasks:CreateAutoPaymentFromClientAccount", UserActionType.Stop, $"всего: {allCount}" + $"обработано: {processCount}" + $", успешно: {successCount}");
				
			}, out exception);

			if (exception != null)
				UserLogManager.Instance.AddErrorLog("XLCustomTasks:CreateAutoPaymentFromClientAccount", exception);
		}
		
		/// <summary>
		/// Runs the daily update of every open, extended or in-realisation contract whose state
		/// date is before today. Each contract runs in its own transaction, which adds the expired
		/// flag, extends percent graphs, updates discount-rate fields, recalculates the balance,
		/// sets day flags, saves and syncs the global cache. Summary payment graphs are built
		/// afterwards for the contracts that lack one.
		/// </summary>
		public void ProcessContracts()
		{
			Exception exception = null;

			ExceptionsEater.TryCallDefault(() =>
			{
				var contractFactory = new XLContractItemsFactory();
				var contractsFilter = contractFactory.CreateNewEmptyFilter();
				// The conditions after Or() make the contract state any one of the four listed
				// values.
				contractsFilter = contractsFilter.Or();
				contractsFilter = contractsFilter.Condition(DogovorStateFieldId, (long)DogovorState.Opened);
				contractsFilter = contractsFilter.Condition(DogovorStateFieldId, (long)DogovorState.Extended);
				contractsFilter = contractsFilter.Condition(DogovorStateFieldId, (long)DogovorState.ExtendedOpened);
				contractsFilter = contractsFilter.Condition(DogovorStateFieldId, (long)DogovorState.Realisation);

				var query = contractFactory.CreateNewFilter();
				// UpdateContractStateDate is set to today for each contract processed, so a
				// contract is handled at most once a day; oldest contracts come first.
				query = query.Condition("UpdateContractStateDate", SearchSign.Lower, DateTime.Now.Date);
				query = query.And(contractsFilter);
				query = query.OrderBy(DbItemField.CreationDate);

				string sql;
				var contractsIds = contractFactory.GetIdsByFilter(query, out sql).ToList();

				if (contractsIds.Count > 0)
				{
					var contractIndex = 0;

					UserLogManager.Instance.AddMessageLog("XLCustomTasks:ProcessContracts", UserActionType.Start, contractsIds.Count.ToString());

					//используется для обработки общего графика

					List<long> contractsForBuildSummaryContracts = new List<long>();
					
					foreach (var contractId in contractsIds)
					{
						Exception e2 = null;

						ExceptionsEater.TryCallDefault(() =>
						{
							TransactionHelper.InTransaction((t =>
							{
								var contract = new ContractItemsFactory().GetById(contractId, t) as DogovorInfo;

								// Setting this date is what takes the contract out of the query
								// for the rest of the day.
								contract.UpdateContractStateDate = DateTime.Now.Date;

								//флаг просроченного договора, если прошла последняя дата графика
								if (RennoLio.Config.PaymentGraph.PaymentGraph_NeedSetExpiredFlagForContract == "1" && contract.IsPaymentGraphContract)
								{
									// With an empty graph the date falls back to the minimum
									// system date, and the check below then never adds the flag.
									var lastGraphDate = contract.CurrentPaymentGraph.Items.LastOrDefault()?.PaymentDate ?? DateTime2.MinSystemDate;

									if (lastGraphDate != DateTime2.MinSystemDate && lastGraphDate < DateTime.Now.Date)
									{
										// The expired flag is added only if no flag with the same
										// template id is present; the template is read straight
										// from the flag cache by its code.
										if (contract.Flags.FirstOrDefault(f => f.TemplateId == RennoLio.Config.PaymentGraph.SetExpiredFlagForContractFlagCode) == null)
										{
											var expiredFlags = contract.Flags.ToList();

											var expiredFlag = DRADELIN.Base.Flags.Config.FlagsCache[RennoLio.Config.PaymentGraph.SetExpiredFlagForContractFlagCode].GetFlagInfo();
											expiredFlag.AddingTime = DateTime.Now;

											expiredFlags.Add(expiredFlag);
											contract.Flags = expiredFlags;
										}
									}
								}
								
								#region Продление графика по процентам

								// When set to "1", auto-prolonged graphs whose last payment date
								// has passed are extended from that date, keeping the last saldo.
								var switchParameter =
									RennoLio.Config.PaymentGraph.PaymentGraph_AutoExtendOnlyPercentGraph;

								//если включено продление только процентных графиков
								//то делаем это, только если договор - процентный график
								if (switchParameter == "1" && contract.IsPaymentGraphContract &&
								    contract.CurrentPaymentGraph.GraphSettings.IsAutoProlongationGraph &&
								    contract.CurrentPaymentGraph.LastPayment != null)
								{
									//если последняя дата графика прошла, продлим график от этой даты
									if (contract.CurrentPaymentGraph.LastPayment.PaymentDate < DateTime.Now.Date)
									{
										// The last payment's date and saldo are the starting point
										// of the extension.
										var lastDate = contract.CurrentPaymentGraph.LastPayment.PaymentDate;
										var saldo = contract.CurrentPaymentGraph.LastPayment.Saldo;

										//клонируем график, для записи атомарной операции на расширение/сжатие
										var oldPaymentGrapg = contract.CurrentPaymentGraph.CloneGraph();
										// This is the same object as CurrentPaymentGraph, not a
										// copy; only oldPaymentGrapg is a snapshot of the graph
										// before the extension.
										var newPaymentGraph = contract.CurrentPaymentGraph;

										var error = "";

										// A non-empty error text throws, which undoes this
										// contract's whole transaction.
										contract.CurrentPaymentGraph.ExtendConstantSaldoGraph(newPaymentGraph, lastDate, saldo, out error);

										if (!string.IsNullOrEmpty(error))
											throw new Exception("ошибка автоматического продления договора: " + error);

										//создадим запись об операции
										var bigDataFactory = new OperationBigDataFactory();

										// The operation's big-data record keeps the graph JSON
										// from before and after the extension.
										var bigData = new OperationBigDataItem();
										bigData.PrevData = oldPaymentGrapg.Json;
										bigData.CurrentData = newPaymentGraph.Json;

										bigDataFactory.Add(bigData, t);

										var client = new ClientItemsFactory().GetById(contract.ClientId, t);
										
										var opFactory = new OperationItemsFactory();
										// Records a no-cash contract change operation for the
										// client that points to the big-data record; NotNeedPay is
										// then set and saved.
										var operation = opFactory.AddOperation(-1, "system", DateTime.Now, MoneyDirection.Internal, null, OperationTypes.ChangeContract, contract.FilialId,
											contract.Filial.Title, contract.CompanyId, -1, contract.ID, contract.ID, contract.StringNumber, contract.FamilyCode, contract.ContractTypeName,
											client, 0, "Изменение графика платежей " + contract.StringNumber, "автоматическое продление договора", 8, "", "", bigData.Id, false, null, false, "", t);
										
										operation.NotNeedPay = true;
										
										if (!operation.Update(t))
											throw new Exception("ошибка сохранения операции автоматического продления");

										//обновим график и его реквизиты
										contract.CurrentPaymentGraph = newPaymentGraph;
										// A FullCloseMinMonth of zero or less in the new graph's
										// settings becomes 1.
										contract.FullCloseMinMonth = newPaymentGraph.GraphSettings.FullCloseMinMonth > 0 ? newPaymentGraph.GraphSettings.FullCloseMinMonth : 1;
									}
								}
							#endregion


								//проверим, нужно ли установить плановость суммарного графика платежей
								if (RennoLio.Config.EnableSaveSummaryPaymentGraph == "1" && contract.IsPaymentGraphContract && contract.SummaryPaymentGraph == null )
								{
									// Contracts without a summary graph are collected here and
									// built after the loop, once all contracts have been
									// processed.
									contractsForBuildSummaryContracts.Add(contract.ID);
								}

								#region Расчет ставки дисконтирования

								// расчитывается ежедневно только для договоров, подчиняющихся этому датчику
								if (contract.IsPaymentGraphContract && contract.SummaryPaymentGraph != null && RennoLio.Config.CalculateDiscountRate == "1")
								{
									// Discount-rate fields are updated only for contracts that
									// already have a summary graph.
									var dicountFlowItems = contract.SummaryPaymentGraph.GetDicountFlow(null, contract.CollateralAssessedCost);

									if (contract.DiscountRateSt <= 0)
									{
										try
										{
											// A failure here is logged and the contract's
											// processing continues.
											DRADELIN.Base.FinTech.Processor.CalculateDiscountRate.Execute(contract, null, false, t);
										}
										catch (Exception ex)
										{
											UserLogManager.Instance.AddErrorLog("ProcessContracts:CalculateDiscountRate", ex);
                                    	}
									}

									//ставка за сегодня, если нет периода на сегодня, то берем последний
									DiscountFlowItem currentItem = null;

									if (dicountFlowItems != null && dicountFlowItems.Count > 0)
									{
										// Uses the period containing today, or the last period
										// when none does. With no periods all three fields become
										// 0.
										currentItem =
											dicountFlowItems.FirstOrDefault(x => DateTime.Now.Date >= x.BeginPeriodDate && DateTime.Now.Date <= x.PaymentDate);

										if (currentItem == null)
											currentItem = dicountFlowItems.Last();
									}

									contract.DRCurrentActivBeginSumSt = (decimal)(currentItem?.BeginPeriodActiveSum ?? 0);
									contract.DRCurrentActivEndSumSt = (decimal)(currentItem?.EndPeriodActiveSum ?? 0);
									contract.DRCurrentPercentProfitSumSt = (decimal)(currentItem?.PercentProfit ?? 0);
								}
								#endregion

								// Balance is recalculated after the graph and flag changes above,
								// inside the same transaction.
								contract.RecalcCurrentBalance(t);
								
								var dt = DateTime.Today;
								// Flag notifications are timed for 9:00 local time: a run at 07:00
								// targets today at 9:00, a run at 10:00 targets 9:00 tomorrow; the
								// value is kept in UTC.
								dt = dt.AddHours(9);
								
								var flagExpireTime = dt.ToUniversalTime();
								if (DateTime.Now.Hour >= 9)
									flagExpireTime = flagExpireTime.AddDays(1);

								var userId = -1;
								var userName = "system";

								// Templates are picked by the stored days-to-payment value; each
								// one is added only if no flag with its title exists yet.
								var days = contract.DaysToPaymentSt;

								foreach (FlagTemplate flagDescription in RennoLio.Config.InterafaceSettings.GetDayFlagTemplates(days))
								{
									var flagsCopy = contract.Flags.ToList();
									// The flag is set on a copy; the copy is assigned back and the
									// notification sent only when a flag was actually added.
									if (FlagsFactory.SetFlagIfNotExistsByFlagTitle(flagsCopy, flagDescription.Title, "", userId, userName, DateTime.Now))
									{
										contract.Flags = flagsCopy;

										var flagObject = flagDescription.GetFlagInfo();

										flagObject.NewFlag = true;
										flagObject.UserId = userId;
										flagObject.UserName = userName;
										flagObject.SendNotificationTime = flagExpireTime;

										flagObject.SendAddFlagNotification(userId, userName, contract, t);
									}
								}

								contract.DBItem.Update(t);
								
								// The global contracts cache is synced after the save.
								StrategyHelper.Instance.SyncItemToGlobalContractsCache(contract);
							}));
						}, out e2);

						if (e2 != null)
						{
							UserLogManager.Instance.AddErrorLog($"XLCustomTasks:ProcessContracts:{contractId}", e2);
						}
						else
						{
							// Counts contracts processed without error; the count goes into the
							// Stop log entry.
							contractIndex++;
						}
					}

					// Operations for all collected contracts are loaded in one query and then
					// split per contract by DogovorIdBegin.
					var operationsForAll = new OperationItemsFactory().GetByContractsIdsList(contractsForBuildSummaryContracts);

					foreach (var id in contractsForBuildSummaryContracts)
					{
						Exception eee = null;

						ExceptionsEater.TryCallDefault(() =>
						{
							TransactionHelper.InTransaction((t =>
							{
								var contract = new ContractItemsFactory().GetById(id, t) as DogovorInfo;
								
								//взять операции для договора
								var operationForContract = operationsForAll.Where(x => x.DogovorIdBegin == contract.ID).ToList();

								//построить график
								var resultPaymentGraph = PaymentGraphInfo.BuildCurrentPaymentGraph(contract, DateTime.Now.AddSeconds(1), operationForContract, t);
								if (resultPaymentGraph == null)
									throw new Exception($"не удалось получить объект суммарного графика платежей");

								contract.SummaryPaymentGraph = resultPaymentGraph;

								if (!contract.DBItem.Update(t))
									throw new Exception($"не удалось сохранить договор после инициализации суммарного графика");
							}));
						}, out eee);

						if (eee != null)
						{
							UserLogManager.Instance.AddErrorLog($"ошибка построения SummaryPaymentGraph", eee, $"код договора: {id}", "");
						}
					}

					UserLogManager.Instance.AddMessageLog("XLCustomTasks:ProcessContracts", UserActionType.Stop, contractIndex.ToString());
				}

			}, out exception);

			if (exception != null)
				UserLogManager.Instance.AddErrorLog("XLCustomTasks:ProcessContracts", exception);
		}
	}
}
