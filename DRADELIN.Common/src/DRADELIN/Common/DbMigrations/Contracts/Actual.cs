/*
 * Runs one-off data migrations over stored contracts, clients, operations and collaterals, each as
 * an independent public static method that takes an optional caller transaction. Some methods
 * issue raw SQL against items_* and dog_operations tables, with column names built from property
 * ids that CoreValues.GetPropertyId resolves. Most others load contracts through
 * ContractItemsFactory with a Query filter, change derived fields in memory and save each item.
 * Some hand the caller's transaction to TransactionHelper.InTransaction; others wrap each contract
 * in ExceptionsEater so that one failing contract does not stop the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using LANBEREX.Fields;
using Newtonsoft.Json;
using OBBELOR.Libs;
using OBBELOR.Libs.DB;
using Tortalor.KORM;
using Tortalor.Aquilon2.Core;
using static Tortalor.Aquilon2.Core.BaseInfo;
using OBBELOR.Libs.Services;
using DRADELIN.Base;
using OBBELOR.Libs.Services.Tasks;

using System.Data;
using System.Data.SqlClient;

using RennoLio;
using static RennoLio.Config;
using static RennoLio.Dogovor;
using DRADELIN.Common.Contracts;
using DRADELIN.Common.IntegrationApi.V100.Dto.Helpers;


using DRADELIN.Base.Common;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.AddServices;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Collaterals.Common;
using DRADELIN.Base.Collaterals.CollateralContractLinks;
using DRADELIN.Base.Collaterals.Vehicle;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.FinTech;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Payments;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Utils;
using DRADELIN.Common.CircleCheck;
using DRADELIN.Base.Observers;
using DRADELIN.Base.Common.Utils.Exceptions;

using DRADELIN.ARP.InterOp;

namespace DRADELIN.Common.DbMigrations.Contracts
{
	/// <summary>
	/// Миграции
	/// </summary>
	public class Actual
	{
		/// <summary>
		/// заполнить поле "контракт заключен" в договорах
		/// </summary>
		public static void FixSaledContractNumberNew(IDbTransaction transaction = null)
		{
			// The resolved id becomes part of a column name, so an id of 250 gives
			// "property_1_250".
			long saledContractNumberPropId = CoreValues.GetPropertyId(ContractItemsFactory.TableIdConst, "RealisationContractNumber");
			// The SQL update runs on the connection of the transaction that InTransaction
			// supplies, with the caller's transaction handed on to it.
			TransactionHelper.InTransaction((t) =>
				{
					// Copies property_1_36 into the RealisationContractNumber column for rows
					// whose property_1_48 holds the integer value of DogovorState.Sold. If both
					// FixSaledContractNumber methods run, property_1_36 is the column that
					// FixSaledContractNumber fills.
					SqlCommand cmd = new SqlCommand("update items_16 set "
						+ "property_1_" + saledContractNumberPropId + " = property_1_36 "
						+ "where property_1_48 in (" + (int)DogovorState.Sold + ", " + (int)DogovorState.Sold + ")", t.Connection as SqlConnection);
					// A SqlCommand needs its Transaction set explicitly when its connection has an
					// open transaction, otherwise ExecuteNonQuery throws.
					cmd.Transaction = t as SqlTransaction;
					cmd.ExecuteNonQuery();
				}, transaction);
		}

		/// <summary>
		/// заполнить поле "контракт заключен" в договорах
		/// </summary>
		public static void FixSaledContractNumber(IDbTransaction transaction = null)
		{
			TransactionHelper.InTransaction((t) =>
				{
					// Same row filter as FixSaledContractNumberNew, but the copy goes from
					// property_1_118 into property_1_36.
					SqlCommand cmd = new SqlCommand("update items_16 set "
						+ "property_1_36 = property_1_118 "
						+ "where property_1_48 in (" + (int)DogovorState.Sold + ", " + (int)DogovorState.Sold + ")", t.Connection as SqlConnection);
					cmd.Transaction = t as SqlTransaction;
					cmd.ExecuteNonQuery();
				}, transaction);
		}

		/// <summary>
		/// Turns the fixed Service1..Service11 values of XL contracts into registered system add-on
		/// services and per-contract opened service lists. It runs in three phases inside one
		/// transaction: collect positive values, register one system service per slot used, then
		/// rewrite each contract's list.
		/// </summary>
		public static void FixAddServices(IDbTransaction transaction = null)
		{
			TransactionHelper.InTransaction((t) =>
				{
					XLContractItemsFactory fac = new XLContractItemsFactory();
					var q = fac.CreateNewEmptyFilter();
					// Only contracts whose add-services field is not an empty string are loaded.
					q.Condition(XLContractItemsFactory.AddServicesField, SearchSign.NotEqual, "");
					var contracts = fac.GetByFilter(q, null);
					// Slot number to service name, filled once per slot, so each slot is
					// registered only once however many contracts use it.
					Dictionary<int, string> systemServicesToCreate = new Dictionary<int, string>();
					// Contract id to its (code, name, value) triplets. Dictionary.Add throws if
					// the same ItemID comes back twice from the filter.
					Dictionary<long, List<Triplet>> contractChanches = new Dictionary<long, List<Triplet>>();
					foreach (DogovorInfo contract in contracts)
					{
						// Every loaded contract gets an entry, even one with no positive values,
						// so its opened service list is later saved as empty.
						contractChanches.Add(contract.ItemID, new List<Triplet>());
						if (contract.XLAddServices != null)
						{
							// The loop runs i = 1 to 11, one pass per fixed service slot; the
							// switch maps slot i to a display name and to the matching ServiceN
							// value.
							for (int i = 1; i < 12; i++)
							{
								string serviceName = "";
								decimal serviceValue = 0;
								switch (i)
								{
									case 1:
										serviceName = "Стоимость транспортировки";
										serviceValue = contract.XLAddServices.Service1;
										break;
									case 2:
										serviceName = "ОСАГО";
										serviceValue = contract.XLAddServices.Service2;
										break;
									case 3:
										serviceName = "КАСКО";
										serviceValue = contract.XLAddServices.Service3;
										break;
									case 4:
										serviceName = "Расходы на регистрацию в органах ГИБДД";
										serviceValue = contract.XLAddServices.Service4;
										break;
									case 5:
										serviceName = "Комиссия за оформление Договора";
										serviceValue = contract.XLAddServices.Service5;
										break;
									case 6:
										serviceName = "Стоимость установки защитного комлекса";
										serviceValue = contract.XLAddServices.Service6;
										break;
									case 7:
										serviceName = "Стоимость обслуживания защитного комлекса";
										serviceValue = contract.XLAddServices.Service7;
										break;
									case 8:
										serviceName = "Гланосс";
										serviceValue = contract.XLAddServices.Service8;
										break;
									case 9:
										serviceName = "Эваак";
										serviceValue = contract.XLAddServices.Service9;
										break;
									case 10:
										serviceName = "Аво";
										serviceValue = contract.XLAddServices.Service10;
										break;
									case 11:
										serviceName = "Консультант";
										serviceValue = contract.XLAddServices.Service11;
										break;
								}
								// Zero and negative values are skipped, so a slot appears only if
								// at least one contract has a positive amount in it.
								if (serviceValue > 0)
								{
									// The code "settings_CustomServices_" + i is the key that
									// later matches the registered service, for example
									// "settings_CustomServices_3" for the third slot.
									contractChanches[contract.ItemID].Add(new Triplet("settings_CustomServices_" + i, serviceName, serviceValue));
									if (!systemServicesToCreate.ContainsKey(i))
									{
										systemServicesToCreate.Add(i, serviceName);
									}
								}
							}
						}
					}

					foreach (var item in systemServicesToCreate)
					{
						string description;
						// Registration failure for any slot throws, which ends the whole migration
						// inside the transaction.
						if (!RennoLio.Config.AddServices.AddSystemService(item.Value, "settings_CustomServices_" + item.Key, false, 0, AddCalculationEventTypes.Prolong, false, "", out description))
						{
							throw new Exception("не удалось добавить доп. услугу settings_CustomServices_" + item.Key);
						}
					}

					// Re-initialised after the registrations and before the sorted service list is
					// read below, so that list is built once the new services exist.
					DRADELIN.Base.AddServices.Config.Init();


					foreach (var item in contractChanches)
					{
						DogovorInfo di = fac.GetById(item.Key, t);
						// The sorted price list is fetched again for every contract, and its items
						// are matched to the collected triplets by Code.
						var sortedAddSevices = DRADELIN.Base.AddServices.Config.GetSortedAddSeviceList(false, null).Select(s => s.GetPriceItem()).ToList();
						di.OpenedServicesList = new List<ServicePriceItem>();
						foreach (var service in item.Value)
						{
							var svc = sortedAddSevices.FirstOrDefault(x => x.Code == service.First.ToString());
							if (svc != null)
							{
								// Convert.ToInt64 on a decimal rounds half to even, so 1500.5
								// becomes 1500 and 1501.5 becomes 1502.
								svc.BasePrice = Convert.ToInt64(service.Third);
								svc.Count = 1;
								di.OpenedServicesList.Add(svc);
							}
						}
						// The filled list is assigned back through the OpenedServicesList setter
						// before the item is saved.
						di.OpenedServicesList = di.OpenedServicesList;
						di.DBItem.Update(t);
					}

				}, transaction);
		}

		/// <summary>
		/// Fills property_1_17 and property_1_18 from MetaTitle_1 and Description_1 for items in
		/// the BSO base group, but only for rows where either target is still 0, so a rerun leaves
		/// filled rows alone.
		/// </summary>
		public static void FixBsoProperties(IDbTransaction transaction = null)
		{
			if (BSO.BaseGroup!=null && BSO.BaseGroup.ID>0)
			{
				TransactionHelper.InTransaction((t) =>
				{
					// If MetaTitle_1 or Description_1 holds text that cannot convert to bigint,
					// SQL Server fails the whole statement and no row is changed.
					SqlCommand cmd = new SqlCommand("update items_17 set property_1_17 = cast(MetaTitle_1 as bigint), property_1_18 = convert(bigint, cast(Description_1 as nvarchar(100))) "
													+ "where GroupId = " + BSO.BaseGroup.ID + " "
													+ "and (property_1_17 = 0 or property_1_18 = 0)", t.Connection as SqlConnection);
					cmd.Transaction = t as SqlTransaction;
					cmd.ExecuteNonQuery();
				}, transaction);
			}
			else
			{
				// Reached when BSO.BaseGroup is null or its ID is zero or negative; nothing is
				// written.
				throw new Exception("код группы залоговых билетов не задан");
			}
		}

		/// <summary>
		/// конверация данных операций в БД
		/// </summary>
		public static void InitBigDataInOperations(IDbTransaction transaction = null)
		{
			TransactionHelper.InTransaction((t) =>
				{
					// Step 1 of 3: copies inline prevData/currentData of unlinked operations
					// (BigDataId <= 0) with any non-empty data into dog_operation_bigData, keyed
					// by the operation id in objectid_1. Rows already linked are not copied again
					// on a rerun.
					SqlCommand cmd = new SqlCommand("insert into dog_operation_bigData (clientid, objectid_1, prevData, currentData) "
													+ "select clientid, id, prevData, currentData "
													+ "from dog_operations where BigDataId <= 0 and (datalength(prevData) > 0 or datalength(currentData) > 0)", t.Connection as SqlConnection);

					cmd.Transaction = t as SqlTransaction;
					cmd.ExecuteNonQuery();

					// Step 2 links each unlinked operation to its new row through objectid_1. It
					// must follow the insert and come before the clearing, or the data would be
					// lost.
					cmd = new SqlCommand("update dog_operations set BigDataId = b.id "
											+ "from dog_operations o "
											+ "left join dog_operation_bigData b on (o.id = b.objectid_1) "
											+ "where o.BigDataId <= 0 and b.id is not null", t.Connection as SqlConnection);

					cmd.Transaction = t as SqlTransaction;
					cmd.ExecuteNonQuery();

					// Step 3 empties inline data only on rows that now have BigDataId > 0, so an
					// operation that failed to link keeps its data.
					cmd = new SqlCommand("update dog_operations set prevData = '', currentData = '' where BigDataId > 0 and (datalength(prevData) > 0 or datalength(currentData) > 0)", t.Connection as SqlConnection);
					cmd.Transaction = t as SqlTransaction;
					cmd.ExecuteNonQuery();

				}, transaction);
		}



		public static void InitIsPaymentGraphContractSt(IDbTransaction transaction = null)
		{
			// Resolves both property ids so the column names can be built, e.g. ids 300 and 301
			// give "update items_16 set property_1_300 = 1 where property_1_301 <> ''".
			long propId = CoreValues.GetPropertyId(ContractItemsFactory.TableIdConst, "IsPaymentGraphContractSt");
			long paymentGraphPropIp = CoreValues.GetPropertyId(ContractItemsFactory.TableIdConst, "paymentGraph");
			if (propId <= 0) throw new Exception("не удалось получить код свойства IsPaymentGraphContractSt");
			string sql = string.Format("update items_16 set property_1_{0} = 1 where property_1_{1} <> ''", propId, paymentGraphPropIp);
			// Executes on ConfigSettings.ConnectionString directly, so this statement is not part
			// of any transaction passed in.
			Exec.ExecuteNoQuery(ConfigSettings.ConnectionString, sql);
		}

		public static void InitClientDefoltFlag(IDbTransaction transaction = null)
		{
			Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
			q.Condition(ContractItemsFactory.ContractCurrentState, SearchSign.In, new List<long> { (long)DogovorState.None, (long)DogovorState.Sold, (long)DogovorState.Sold });
			// Keeps only contracts of the Loan family from the state filter; a client with several
			// such contracts appears several times in the id list.
			List<long> clientIds = new ContractItemsFactory().GetByFilter(q, transaction).Select(x => x as DogovorInfo).ToList().Where(x => x.Family == DogovorFamily.Loan).Select(x => x.ClientId).ToList();
			foreach (var c in new ClientItemsFactory().GetByIds(clientIds, transaction))
			{
				// SetDependentFields recomputes the client's derived fields before the save; a
				// failed save throws and stops the loop.
				c.SetDependentFields(transaction, false);
				if (!c.DBItem.Update(transaction)) throw new Exception("не удалось обновить клиента: " + c.ID);
			}
		}

		/// <summary>
		/// инициация поля "время последнего изменения договора перед актуализацией"
		/// </summary>
		public static void InitLastChangeTimeBeforeActualizationContract(IDbTransaction transaction = null)
		{
			long propId = CoreValues.GetPropertyId(ContractItemsFactory.TableIdConst, "LastChangeTimeBeforeActualizationContract");
			if (propId <= 0) throw new Exception("не удалось получить код свойства LastChangeTimeBeforeActualizationContract");
			// Joins each contract row to dog_operations on objectid_2 with systemid = 1; when
			// several operations match one contract, SQL Server's UPDATE FROM applies any one of
			// them. Like the method above, it runs outside the caller's transaction.
			string sql = string.Format("update items_16 set property_1_{0} = o.creationtime from items_16 c left join dog_operations o on (c.Id = o.objectid_2) where o.systemid = 1", propId);
			Exec.ExecuteNoQuery(ConfigSettings.ConnectionString, sql);
		}

		/// <summary>
		/// инициация LastClosedPeriodPaymentDateByGraphSt
		/// </summary>
		public static void InitLastPeriodDateByGraphSt(IDbTransaction transaction = null)
		{
			Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
			q.Condition(ContractItemsFactory.ContractCurrentState, SearchSign.Equal, (long)DogovorState.Opened);
			List<DogovorInfo> contracts = new ContractItemsFactory().GetByFilter(q, null).Cast<DogovorInfo>().ToList();
			// Operations for all opened contracts are loaded in one call and then filtered in
			// memory per contract.
			List<Operation> operations = new OperationItemsFactory().GetByContractsIdsList(contracts.Select(x => x.ID).ToList(), null, transaction);
			foreach (var contract in contracts)
			{
				// Only graph contracts whose stored date is still DateTime2.MinSystemDate are
				// handled, so a rerun skips contracts already filled.
				if (contract.IsPaymentGraphContract && contract.LastClosedPeriodPaymentDateByGraphSt == DateTime2.MinSystemDate)
				{
					// The last graph item with a positive OperationId is taken as the last closed
					// period.
					var lastClosedPeriod = contract.CurrentPaymentGraph.Items.LastOrDefault(x => x.OperationId>0);
					if (lastClosedPeriod == null) //если нет данных из графика, берем из json-данных операции
					{
						// Fallback: scans ExtendContract and PeriodPay operations of this
						// contract, deserialises each stored graph snapshot and stops at the first
						// one that has a closed period.
						foreach (var op in operations.Where(x => x.DogovorIdBegin == contract.ID && (x.OperationType == OperationTypes.ExtendContract || x.OperationType == OperationTypes.PeriodPay)))
						{
							if (!string.IsNullOrEmpty(op.CurrentData))
							{
								PaymentGraphInfo pg = JsonConvert.DeserializeObject(op.CurrentData, typeof(PaymentGraphInfo), DRADELIN.Base.Config.JsonDateFormatSettings) as PaymentGraphInfo;
								if (pg != null)
								{
									lastClosedPeriod = pg.Items.LastOrDefault(x => x.OperationId > 0);
									if (lastClosedPeriod != null) break;
								}
							}
						}
					}

					if (lastClosedPeriod != null)
					{
						// The date comes from the operation the closed period points to; if that
						// operation is not among the loaded ones, the contract is left unchanged.
						Operation closedPeriodOperation = operations.FirstOrDefault(x => x.Id == lastClosedPeriod.OperationId);
						if (closedPeriodOperation != null)
						{
							contract.LastClosedPeriodPaymentDateByGraphSt = closedPeriodOperation.AccountingDate;
							if (!contract.DBItem.Update(transaction)) throw new Exception("ошибка сохранения договора");
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Непосредственное заполнение адреса "место жительства" для клиентов с открытыми договорами
		/// </summary>
		public static void FixRegAddressForOpenedContracts(IDbTransaction transaction = null)
		{
			int succesCount = 0;
			List<long> ids = new List<long>();
			Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
			// Client ids are gathered from contracts in the Opened, Extended and ExtendedOpened
			// states; a client with several such contracts is listed once per contract.
			q.Condition(ContractItemsFactory.ContractCurrentState, SearchSign.In, new List<long> { (long)DogovorState.Opened, (long)DogovorState.Extended, (long)DogovorState.ExtendedOpened });

			foreach (var contract in (new ContractItemsFactory().GetByFilter(q, null).Cast<DogovorInfo>().ToList()))
			{
				ids.Add(contract.ClientId);
			}
			
			List<ClientInfo> clients = null;
			// Only the client load runs inside this transaction; the saves below go through
			// Update() with no transaction argument.
			TransactionHelper.InTransaction((t) =>
			{
				clients = new ClientItemsFactory().GetByIds(ids, t).ToList();
			});

			foreach (var client in clients)
			{
				if (client.Passpost != null && client.Passpost.RegisterAddress != null && !string.IsNullOrEmpty(client.Passpost.RegisterAddress.DisplayAddress))
				{
					string error = "";
					// Sends the registered display address to the DaData Clean operation, asking
					// for the result as an Address.
					var resultAddress = DRADELIN.Services.DaData.Api.ExecuteSingleRequest(client.Passpost.RegisterAddress.DisplayAddress, DRADELIN.Services.DaData.Api.OperationTypes.Clean, typeof(DRADELIN.Base.Classes.Address), out error, null, null);
					if (resultAddress == null || !string.IsNullOrEmpty(error))
					{
						// A failed or erroring lookup is logged and the client is left unchanged.
						UserLogManager.Instance.AddErrorLog("FixRegAddress", "ошибка распознавания адреса клиента: " + client.ID, "ошибка: " + error, "", false);
					}
					else
					{
						//заполняем регион
						var addr = resultAddress as DRADELIN.Base.Classes.Address;
						// An address whose qc is an empty string is not written.
						if (addr != null && addr.qc != "")
						{
							succesCount++;
							// The passport is read, given the cleaned address and assigned back,
							// so the change goes through the Passpost setter before the save.
							var passport = client.Passpost;
							passport.RegisterAddress = addr;
							client.Passpost = passport;
							// A failed save throws, which skips the remaining clients and the
							// final count log.
							if (!client.DBItem.Update()) throw new Exception("ошибка обновления клиента: " + client.ID);
						}
					}
				}
			}

			UserLogManager.Instance.AddMessageLog("FixRegAddressForOpenedContracts", UserActionType.Change, "обновлено адресов: " + succesCount);
		}

		/// <summary>
		/// Регенерация жизни для всех договоров
		/// </summary>
		public static void FixContractHistory(IDbTransaction transaction = null)
		{
			Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
			q.Condition(ContractItemsFactory.ContractCurrentState, SearchSign.In, new List<long> { (long)DogovorState.Opened, (long)DogovorState.Extended, (long)DogovorState.ExtendedOpened });
			List<DogovorInfo> contracts = new ContractItemsFactory().GetByFilter(q, null).Cast<DogovorInfo>().ToList();


			int count = 0;
			foreach (var contract in contracts)
			{
				count++;
				// Each contract's balance is recalculated in its own InTransaction call before the
				// history pass below.
				TransactionHelper.InTransaction((t) =>
					{
						contract.RecalcCurrentBalance(t, false, false);
					});
			}


			count = 0;
			var hisFac = new DRADELIN.Common.Contracts.ContractsHistory.HistoryItemsFactory();
			foreach (var item in hisFac.GetAll())
			{
				count++;
				// Only history items with a negative DaysToPaymentSt are changed; the day count is
				// negated to get how many days late the payment is.
				if (item.DaysToPaymentSt < 0)
				{
					decimal percentBase = 0;
					var dayDiff = (item.DaysToPaymentSt * -1);
					// Bands: under 35 days 0.03, 35 to 89 days 0.27, 90 to 179 days 0.515, 180 to
					// 369 days 0.82, 370 or more 1.
					if (dayDiff < 35)
					{
						percentBase = 0.03M;
					}
					else if (dayDiff < 90)
					{
						percentBase = 0.27M;
					}
					else if (dayDiff < 180)
					{
						percentBase = 0.515M;
					}
					else if (dayDiff < 370)
					{
						percentBase = 0.82M;
					}
					else
					{
						percentBase = 1M;
					}

					// For example, DaysToPaymentSt = -40 gives 0.27, and a balance of 10000 gives
					// 2700.00. Math.Round rounds half to even, so 0.515 × 1001 = 515.515 becomes
					// 515.52.
					item.BaseSumReserved = Math.Round(percentBase * item.BalanceBaseSumSt, 2);
					hisFac.Modify(item);
				}
			}
		}

		/// <summary>
		/// Заполнение данных текущего графика в операциях по открытым договорам
		/// </summary>
		public static void FixCurrentGraphInOperaions(IDbTransaction transaction = null)
		{
			Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
			q.Condition(ContractItemsFactory.ContractCurrentState, SearchSign.Equal, (long)DogovorState.Opened);
			List<DogovorInfo> contracts = new ContractItemsFactory().GetByFilter(q, null).Cast<DogovorInfo>().ToList();

			int count = 0;
			foreach (var contract in contracts)
			{
				count++;
				if (contract.IsPaymentGraphContract)
				{
					// Only ExtendContract and PeriodPay operations are kept, then ordered by
					// AccountingDate so the last one is the most recent.
					var operations = contract.GetContractOperations(true, transaction).Where(x => x.OperationType == OperationTypes.ExtendContract || x.OperationType == OperationTypes.ExtendContract || x.OperationType == OperationTypes.PeriodPay).ToList();
					operations = operations.OrderBy(x => x.AccountingDate).ToList();
					if (operations.Count > 0)
					{
						var opNext = operations.Last();
						if (opNext.OperationType == OperationTypes.ExtendContract || opNext.OperationType == OperationTypes.PeriodPay)
						{
							// The most recent operation with empty CurrentData gets the contract's
							// current graph JSON.
							if (opNext.CurrentData == "")
							{
								opNext.CurrentData = contract.CurrentPaymentGraph.Json;
								if (!opNext.Update(transaction)) throw new Exception("ошибка сохранения операции");
							}
						}
						// Walks backwards: each earlier operation with empty CurrentData takes the
						// PreviousData of the operation after it. With A, B, C in date order, C
						// gets the current graph, B gets C's PreviousData and A gets B's.
						for (int i = operations.Count - 2; i >= 0; i--)
						{
							var opPrev = operations[i];
							if (opPrev.OperationType == OperationTypes.ExtendContract || opPrev.OperationType == OperationTypes.PeriodPay || opPrev.OperationType == OperationTypes.ExtendContract)
							{
								if (opPrev.CurrentData == "")
								{
									opPrev.CurrentData = opNext.PreviousData;
									if (!opPrev.Update(transaction)) throw new Exception("ошибка сохранения операции 2");
								}
							}

							// opNext moves back one step even when nothing was written, so each
							// operation is paired with its direct successor.
							opNext = opPrev;
						}
					}
				}
			}
		}

		public static void InitContractField6AndField7(IDbTransaction transaction = null)
		{
			Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
			q.Condition(ContractItemsFactory.ContractCurrentState, SearchSign.Equal, (long)DogovorState.Opened);
			List<DogovorInfo> contracts = new ContractItemsFactory().GetByFilter(q, null).Cast<DogovorInfo>().ToList();

			// All links and all collaterals are loaded once and searched in memory for each
			// contract.
			var links = new CollateralContractLinkItemsFactory().GetAll();
			var collaterals = new CollateralItemsFactory().GetAll();
			int success = 0;
			int fail = 0;
			int manyCount = 0;
			string manyNumbers = "";
			foreach (var contract in contracts)
			{
				Exception ex = null;
				// ExceptionsEater catches any exception from the body into ex, so one failing
				// contract is counted and the loop goes on.
				ExceptionsEater.TryCallDefault(() =>
					{
						var contractLinks = links.Where(x => x.ContractId == contract.ID);
						// Contracts linked to more than one collateral are skipped; their numbers
						// are collected in manyNumbers.
						if (contractLinks.Count() > 1)
						{
							manyNumbers += contract.StateNumber + ",";
							manyCount++;
							return;
						}

						if (contractLinks.Count() == 1)
						{
							var coll = collaterals.FirstOrDefault(x => x.Id == contractLinks.First().CollateralId);

							if (coll != null)
							{
								// The collateral's derived fields are recomputed and saved first;
								// the contract is changed only if that save succeeds.
								coll.FixRedundancy();
								if (coll.Update(null))
								{
									contract.CollateralField6 = coll.MainField6;
									contract.CollateralField7 = coll.MainField7;
									// The contract is saved only when at least one of the two
									// copied fields is non-empty.
									if (!string.IsNullOrEmpty(contract.CollateralField6) || !string.IsNullOrEmpty(contract.CollateralField7)) contract.DBItem.Update();
								}
							}
						}
					}, out ex);

				if (ex != null) fail++;
				else success++;
			}
		}

		public static void InitContractField8AndGraphParams(IDbTransaction transaction = null)
		{
			Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
			// Selects contracts in a state below Opened whose graph values are both 0 and
			// CollateralField8 is empty, so a contract filled by an earlier run drops out of the
			// filter.
			q.Condition(ContractItemsFactory.ContractCurrentState, SearchSign.Lower, (long)DogovorState.Opened);
			q.Condition("PaymentGraphVal1St", 0);
			q.Condition("PaymentGraphVal2St", 0);
			q.Condition("CollateralField8", "");
			List<DogovorInfo> contracts = new ContractItemsFactory().GetByFilter(q, null).Cast<DogovorInfo>().ToList();

			var links = new CollateralContractLinkItemsFactory().GetAll();
			var collaterals = new CollateralItemsFactory().GetAll();
			int success = 0;
			int fail = 0;
			int manyCount = 0;
			string manyNumbers = "";
			foreach (var contract in contracts)
			{
				Exception ex = null;
				ExceptionsEater.TryCallDefault(() =>
				{
					// Same single-link rule and collateral save as InitContractField6AndField7.
					var contractLinks = links.Where(x => x.ContractId == contract.ID);
					if (contractLinks.Count() > 1)
					{
						manyNumbers += contract.StateNumber + ",";
						manyCount++;
						return;
					}

					if (contractLinks.Count() == 1)
					{
						var coll = collaterals.FirstOrDefault(x => x.Id == contractLinks.First().CollateralId);

						if (coll != null)
						{
							coll.FixRedundancy();
							if (coll.Update(null))
							{
								contract.CollateralField8 = coll.MainField8;
								bool needUpdate = false;
								if (contract.CurrentPaymentGraph != null)
								{
									// Graph values are copied only when XValue1 or XValue2 is
									// positive, and that alone is enough to save the contract.
									if (contract.CurrentPaymentGraph.GraphSettings.XValue1 > 0 || contract.CurrentPaymentGraph.GraphSettings.XValue2 > 0)
									{
										needUpdate = true;
										contract.PaymentGraphVal1St = contract.CurrentPaymentGraph.GraphSettings.XValue1;
										contract.PaymentGraphVal2St = contract.CurrentPaymentGraph.GraphSettings.XValue2;
									}
								}
								if (!string.IsNullOrEmpty(contract.CollateralField8) || needUpdate) contract.DBItem.Update();
							}
						}
					}
				}, out ex);

				if (ex != null) fail++;
				else success++;
			}
		}

		public static void InitLastPaymentDate(IDbTransaction transaction = null)
		{
			Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
			q.Condition(ContractItemsFactory.ContractCurrentState, SearchSign.In, new List<long> { (long)DogovorState.Opened, (long)DogovorState.Extended, (long)DogovorState.ExtendedOpened });
			List<DogovorInfo> contracts = new ContractItemsFactory().GetByFilter(q, null).Cast<DogovorInfo>().ToList();

			int fail = 0;
			int success = 0;

			foreach (var contract in contracts)
			{
				Exception ex = null;
				ExceptionsEater.TryCallDefault(() =>
				{
					TransactionHelper.InTransaction((t) =>
					{
						// LombardMoneyInfo is built from the contract's module DTO inside the
						// transaction to get the client's payments.
						LombardMoneyInfo lombardMoneyInfo = new LombardMoneyInfo(XLContractModuleHelper.ToModuleDto(contract), contract.ClientId, true, t, false);
						if (lombardMoneyInfo.ClientPayments.Count > 0)
						{
							// The latest AccountingDate among the payments becomes
							// LastPaymentDateTime; contracts with no payments are left unchanged.
							contract.LastPaymentDateTime = lombardMoneyInfo.ClientPayments.Max(x => x.AccountingDate);
							contract.Update(t, null);
						}
					});
				}, out ex);

				if (ex == null) success++;
				else fail++;
			}
		}

		public static void InitCollateralSearchPattern(IDbTransaction transaction = null)
		{
			Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
			q.Condition(ContractItemsFactory.ProductFamily, "zalog");
			q.Condition(ContractItemsFactory.ContractCurrentState, SearchSign.In, new List<long> { (long)DogovorState.Opened, (long)DogovorState.ExtendedOpened, (long)DogovorState.Extended, (long)DogovorState.Sold });
			List<DogovorInfo> contracts = new ContractItemsFactory().GetByFilter(q, null).Cast<DogovorInfo>().ToList();

			int success = 0;
			int fail = 0;

			foreach (var contract in contracts)
			{
				Exception ex = null;
				ExceptionsEater.TryCallDefault(() =>
					{
						TransactionHelper.InTransaction((t) =>
							{
								// Only the main collateral is used; contracts without one are left
								// unchanged.
								var collateral = contract.GetMainCollateral(t);
								if (collateral != null)
								{
									collateral.FixRedundancy();
									// The collateral's derived fields are recomputed first, then
									// copied onto the contract, so this order matters.
									contract.FixCollateralRedundancy(collateral);
									if (!contract.Update(t, null)) throw new Exception("ошибка обновления договора");
								}
							}, transaction);

					}, out ex);

				if (ex != null) fail++;
				else success++;
			}
		}

		public static void SetPaymentGraphType(IDbTransaction transaction = null)
		{
			Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
			q.Condition("paymentGraph", SearchSign.NotEqual, "");
			q.Condition(ContractItemsFactory.ContractCurrentState, SearchSign.Equal, (long)DogovorState.Opened);
			List<DogovorInfo> contracts = new ContractItemsFactory().GetByFilter(q, null).Cast<DogovorInfo>().ToList();

			int success = 0;
			int fail = 0;

			foreach (var contract in contracts)
			{
				Exception ex = null;
				ExceptionsEater.TryCallDefault(() =>
				{
					// A contract whose current graph is null gets PaymentGraphTypes.Unknown.
					contract.PaymentGraphType = (contract.CurrentPaymentGraph != null ? contract.CurrentPaymentGraph.GraphSettings.GraphType : PaymentGraphTypes.Unknown);
					contract.Update(transaction, null);

				}, out ex);

				if (ex != null) fail++;
				else success++;
			}
		}

		/// <summary>
		/// Установка актуального признака физлица/юрлица в договорах
		/// </summary>
		public static void FixLegalStatus(IDbTransaction transaction = null)
		{
			long contractClientLegalStatusPropertyId = CoreValues.GetPropertyId(ContractItemsFactory.TableIdConst, "ClientLegalStatus");
			long contractClientLoyaltyStatusPropertyId = CoreValues.GetPropertyId(ContractItemsFactory.TableIdConst, "ClientLoyaltyStatus");
			long clientClietntLegalTypePropertyId = CoreValues.GetPropertyId(ClientItemsFactory.ClientsTableId, "ClietntLegalType");
			long clientContractsCountClientTypePropertyId = CoreValues.GetPropertyId(ClientItemsFactory.ClientsTableId, "ContractsCountClientType");

			TransactionHelper.InTransaction((t) =>
			{
				// Copies the client's legal-type and contracts-count-type columns onto each
				// contract, joining on d.property_1_11 = c.id; contracts with no matching client
				// row are left out by the null check.
				SqlCommand cmd = new SqlCommand("update items_16 set " +
												"items_16.property_1_" + contractClientLegalStatusPropertyId + " = c.property_1_" + clientClietntLegalTypePropertyId + ", " +
												"items_16.property_1_" + contractClientLoyaltyStatusPropertyId + " = c.property_1_" + clientContractsCountClientTypePropertyId + " " +
												"from items_16 d " +
												"left join items_15 c on (d.property_1_11 = c.id) " +
												"where c.id is not null", t.Connection as SqlConnection);
				cmd.Transaction = t as SqlTransaction;
				cmd.ExecuteNonQuery();
			}, transaction);
		}

		/// <summary>
		/// Инициация полей "оригинальный процент" в договорах залога
		/// </summary>
		public static void InitOriginalPercent(IDbTransaction transaction = null)
		{
			Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
			q.Condition(ContractItemsFactory.ProductFamily, "zalog");
			// No state filter: every contract with ProductFamily "zalog" is covered, whatever its
			// state.
			List<DogovorInfo> contracts = new ContractItemsFactory().GetByFilter(q, null).Cast<DogovorInfo>().ToList();

			int success = 0;
			int fail = 0;

			foreach (var contract in contracts)
			{
				Exception ex = null;
				ExceptionsEater.TryCallDefault(() =>
				{
					// The current period and day percents are stored as the original ones.
					contract.OriginalPercent = contract.PeriodPercent;
					contract.OriginalDayPercent = contract.DayPercent;
					contract.Update(transaction, null);
				}, out ex);

				if (ex != null) fail++;
				else success++;
			}
		}

		/// <summary>
		/// Пересчет количества открытых дней
		/// </summary>
		public static void InitCountOpenedDays(IDbTransaction transaction = null)
		{
			Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
			q.Condition(ContractItemsFactory.ProductFamily, "zalog");
			q.Condition(ContractItemsFactory.ContractCurrentState, SearchSign.Equal, (long)DogovorState.Opened);
			List<DogovorInfo> contracts = new ContractItemsFactory().GetByFilter(q, null).Cast<DogovorInfo>().ToList();

			int success = 0;
			int fail = 0;

			foreach (var contract in contracts)
			{
				Exception ex = null;
				ExceptionsEater.TryCallDefault(() =>
				{
					// The open-day count comes from GetCountOpenedDays and is stored in the
					// CountOpenedDaysSt field.
					contract.CountOpenedDaysSt = contract.GetCountOpenedDays(transaction);
					contract.Update(transaction, null);
				}, out ex);

				if (ex != null) fail++;
				else success++;
			}
		}

		/// <summary>
		/// Пересчет типа предмета залога
		/// </summary>
		public static void InitCollateralType(IDbTransaction transaction = null)
		{
			Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
			q.Condition(ContractItemsFactory.ProductFamily, "zalog");
			q.Condition(ContractItemsFactory.ContractCurrentState, SearchSign.Equal, (long)DogovorState.Opened);
			List<DogovorInfo> contracts = new ContractItemsFactory().GetByFilter(q, null).Cast<DogovorInfo>().ToList();

			int success = 0;
			int fail = 0;

			foreach (var contract in contracts)
			{
				Exception ex = null;
				ExceptionsEater.TryCallDefault(() =>
				{
					TransactionHelper.InTransaction((t) =>
					{
						var collateral = contract.GetMainCollateral(t);
						// Without a main collateral the contract gets CollateralTypes.None and an
						// assessed cost of 0.
						contract.CollateralType = (collateral == null ? CollateralTypes.None : collateral.CollateralType);
						contract.CollateralAssessedCost = Convert.ToDecimal(collateral == null ? 0 : collateral.EvaluationValue);
						if (!contract.Update(t, null)) throw new Exception("ошибка обновления договора");
					}, transaction);
				}, out ex);

				if (ex != null) fail++;
				else success++;
			}
		}
		
		public static void FixSummaryPaymentGraphFieldSize(IDbTransaction transaction = null)
		{
			CoreValues.ExecFixSizeCommand(16, "SummaryPaymentGraph", 0, transaction);
		}
		public static void InitCurrentToPaymentSum(IDbTransaction transaction = null)
		{
			Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
			// Selects contracts whose state-update date is before today, ordered by id ascending.
			q.Condition(ContractItemsFactory.UpdateContractStateDateField, SearchSign.Lower, DateTime.Now.Date);
			q = q.OrderBy(DbItemField.ID, SortModes.ASC);
			var list = new ContractItemsFactory().GetByFilter(q, null).ToList();
			if (list.Count > 0)
			{
				int count = 0;
				foreach (var contract in list)
				{
					Exception ex = null;
					ExceptionsEater.TryCallDefault(() =>
						{
							TransactionHelper.InTransaction((t) =>
								{
									// The date is stamped with today before the recalculation, so
									// once saved, a rerun on the same day does not pick the
									// contract up again.
									contract.UpdateContractStateDate = DateTime.Now.Date;
									contract.RecalcCurrentBalance(t, true, false);
								}, transaction);
						}, out ex);
					if (ex == null)
					{
						// Only contracts whose recalculation raised no exception are counted.
						count++;
					}
				}
			}
		}
		/// <summary>
		/// Пересчет Общей суммы начислений по графику
		/// </summary>
		public static void FixOriginalPercentSum(IDbTransaction transaction = null)
		{
			// All contracts run in one transaction here, so the first failed save throws and ends
			// the migration.
			TransactionHelper.InTransaction((t) =>
			{
				Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
				q.Condition(ContractItemsFactory.ProductFamily, "zalog");
				q.Condition(ContractItemsFactory.ContractCurrentState, SearchSign.Equal, (long)DogovorState.Opened);
				var contracts = new ContractItemsFactory().GetByFilter(q, t).Cast<DogovorInfo>().ToList();
				foreach (var contract in contracts)
				{
					if (contract.IsPaymentGraphContract)
					{
						// OriginalPercentSumSt takes the graph's BeginTotalPercentSumm.
						contract.OriginalPercentSumSt = contract.CurrentPaymentGraph.BeginTotalPercentSumm;
						if (!contract.Update(t, null)) throw new Exception("ошибка обновления контракта: FixOriginalPercentSum");
					}
				}
			}, transaction);
		}

		public static void SetEndContractDate(IDbTransaction transaction = null)
		{
			TransactionHelper.InTransaction((t) =>
			{
				Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
				// The nested Query with Or() gives an OR group of the three states, which is
				// combined with the base query by And.
				q.And(new Query()
					.Or().Condition(ContractItemsFactory.ContractCurrentState, (long)DogovorState.Opened)
					.Condition(ContractItemsFactory.ContractCurrentState, (long)DogovorState.Extended)
					.Condition(ContractItemsFactory.ContractCurrentState, (long)DogovorState.ExtendedOpened));
				var contracts = new ContractItemsFactory().GetByFilter(q, t).Cast<DogovorInfo>().ToList();
				foreach (var contract in contracts)
				{
					if (contract.CurrentPaymentGraph != null)
					{
						// With a graph, the last item's PaymentDate is used, or
						// DateTime2.MinSystemDate when the graph has no items; without a graph,
						// ClosedDate is used.
						contract.EndContractDateSt = contract.CurrentPaymentGraph.Items.LastOrDefault()?.PaymentDate ?? DateTime2.MinSystemDate;
					}
					else
					{
						contract.EndContractDateSt = contract.ClosedDate;
					}
					contract.Update(transaction, null);
				}
			}, transaction);
		}

		public static void FixDayPercent(IDbTransaction transaction = null)
		{
			TransactionHelper.InTransaction((t) =>
			{
				Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
				q.And(new Query()
					.Or().Condition(ContractItemsFactory.ContractCurrentState, (long)DogovorState.Opened)
					.Condition(ContractItemsFactory.ContractCurrentState, (long)DogovorState.Extended)
					.Condition(ContractItemsFactory.ContractCurrentState, (long)DogovorState.ExtendedOpened));
				var contracts = new ContractItemsFactory().GetByFilter(q, t).Cast<DogovorInfo>().ToList();
				foreach (var contract in contracts)
				{
					// Only contracts whose type has UseDayPercent set to "1", that have no graph
					// and whose stored dayPercent is 0 or less are changed.
					if (RennoLio.Dogovor.Settings.UseDayPercent(contract.ContractTypeName) == "1" && contract.CurrentPaymentGraph == null && (contract.DBItem.AliasProperties["dayPercent"] as DoubleProperty).TypedValue <= 0)
					{
						double periodPercent = contract.Tarif.PeriodPercent;
						int countDay = contract.Tarif.CountPeriods;
						int accuracy = 0;
						// The accuracy setting must parse as a positive integer, otherwise the
						// contract is skipped.
						if (int.TryParse(RennoLio.Dogovor.Settings.DayPercentAutoCalcAccuracy(contract.ContractTypeName), out accuracy) && accuracy > 0)
						{
							// For example, 10 / 3 with accuracy 3 gives 3.333. The division is in
							// double, so a CountPeriods of 0 gives infinity or NaN and does not
							// throw.
							double newDayPercent = Math.Round(periodPercent / countDay, accuracy);
							contract.DBItem.AliasProperties["dayPercent"].ObjectValue = newDayPercent;
							if (!contract.DBItem.Update(t)) throw new Exception("ошибка обновления договора: " + contract.ID + "," + contract.StringNumber);
						}
					}
				}
			}, transaction);
		}

		public static void MigrateCollateralDocList(IDbTransaction transaction = null)
		{
			TransactionHelper.InTransaction((t) =>
			{
				Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
				// Only contracts with BaseDogovorId greater than 0 are handled.
				q.Condition("BaseDogovorId", SearchSign.Greater, 0);
				var contracts = new ContractItemsFactory().GetByFilter(q, t).Cast<DogovorInfo>().ToList();
				foreach (var contract in contracts)
				{
					var collateralItem = contract.GetMainCollateral(t);
					if (collateralItem != null && collateralItem.CollateralType == CollateralTypes.Auto)
					{
						CollateralAuto collateral = collateralItem as CollateralAuto;
						List<string> docListItems = new List<string>();
						// The comma-separated string in property 131 is split and empty parts are
						// dropped, so "A,,B" gives ["A", "B"].
						string[] docList = contract.DBItem.Properties[131].StringValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
						docListItems.AddRange(docList);
						// Writes only when the list is non-empty and the vehicle data exists,
						// replacing any existing DocumentsList.
						if (docListItems.Count > 0 && collateral != null && collateral.ConcreteData != null && collateral.ConcreteData.ConcreteVehicleData != null)
						{
							collateral.ConcreteData.ConcreteVehicleData.DocumentsList = docListItems;
							// ConcreteData is assigned back through its setter before the
							// collateral is saved.
							collateral.ConcreteData = collateral.ConcreteData;
							if (!collateral.Update(t)) throw new Exception("ошибка обновления предмета залога");
						}
					}
				}
			}, transaction);
		}

		public static void MigrateInSalonSum(IDbTransaction transaction = null)
		{
			TransactionHelper.InTransaction((t) =>
			{
				Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
				q.And(new Query()
					.Or().Condition(ContractItemsFactory.ContractCurrentState, (long)DogovorState.Sold)
					.Condition(ContractItemsFactory.ContractCurrentState, (long)DogovorState.Sold));
				var contracts = new ContractItemsFactory().GetByFilter(q, t).Cast<DogovorInfo>().ToList();
				foreach (var contract in contracts)
				{
					// The migration consists of recalculating the balance of each selected
					// contract inside the one transaction.
					contract.RecalcCurrentBalance(t, true, false);
				}
			}, transaction);
		}

		public static void FixSalonOperation(IDbTransaction transaction = null)
		{
			TransactionHelper.InTransaction((t) =>
			{
				Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
				q.Condition(ContractItemsFactory.ProductFamily, "zalog");
				q.And(new Query()
					.Or().Condition(ContractItemsFactory.ContractCurrentState, (long)DogovorState.Sold)
					.Condition(ContractItemsFactory.ContractCurrentState, (long)DogovorState.Sold));
				var contracts = new ContractItemsFactory().GetByFilter(q, t).Cast<DogovorInfo>().ToList();
				foreach (var contract in contracts)
				{
					var op = contract.GetContractOperations(true, t).FirstOrDefault(x => x.OperationType == OperationTypes.SaleProperty);
					if (op != null)
					{
						// The stored previous state of the first SaleProperty operation is
						// compared with the one derived below.
						int prevState = op.DogovorPreviousState;
						DogovorState newPrevState = DogovorState.Opened;
						// Graph contracts always expect Opened. Without a graph, ParentContractId
						// > 0 gives ExtendedOpened; otherwise at least one non-banned prolongation
						// gives Extended, and none gives Opened.
						if (contract.CurrentPaymentGraph == null)
						{
							if(contract.ParentContractId > 0)
							{
								newPrevState = DogovorState.ExtendedOpened;
							} else if (contract.ProlongationsInfo != null)
							{
								if (contract.ProlongationsInfo.PList.Count(x => x.IsBan == false) > 0)
								{
									newPrevState = DogovorState.Extended;
								}
							}
						}

						// The operation is saved only when the stored state differs, so a rerun
						// writes nothing new.
						if (prevState != (int)newPrevState)
						{
							op.DogovorPreviousState = (int)newPrevState;
							if (!op.Update(t)) throw new Exception("ошибка сохранения операции");
						}
					}
				}
			}, transaction);
		}

		public static void InitSaleProfit(IDbTransaction transaction = null)
		{
			TransactionHelper.InTransaction((t) =>
				{
					Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
					q.Condition(ContractItemsFactory.ContractCurrentState, SearchSign.In, new List<long> { (long)DogovorState.Sold, (long)DogovorState.Sold });
					var contracts = new ContractItemsFactory().GetByFilter(q, t).Cast<DogovorInfo>().ToList();
					foreach (var contract in contracts)
					{
						contract.RecalcCurrentBalance(t, true, false);
					}

				}, transaction);
		}

		public static void InitPreSaleInfo(IDbTransaction transaction = null)
		{
			TransactionHelper.InTransaction((t) =>
				{
					Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
					q.Condition(ContractItemsFactory.ContractCurrentState, SearchSign.Equal, (long)DogovorState.Sold);
					q.Condition(ContractItemsFactory.ProductFamily, SearchSign.Equal, "zalog");
					var contracts = new ContractItemsFactory().GetByFilter(q, t).Cast<DogovorInfo>().ToList();
					foreach (var contract in contracts)
					{
						DogovorInfo di = contract;
						di.PreSaleSummSt = di.CarSaleInfo == null ? 0 : di.CarSaleInfo.PreSaleSumm;
						if (!di.DBItem.Update(transaction)) throw new Exception("не удалось сохранить договор");
					}

				}, transaction);
		}

		/// <summary>
		/// миграция к новой сумме продажи
		/// </summary>
		public static void MigrateSaleInfo(IDbTransaction transaction = null)
		{
			TransactionHelper.InTransaction((t) =>
			{
				Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
				q.Condition(ContractItemsFactory.ContractCurrentState, SearchSign.In, new List<long> { (long)DogovorState.Sold, (long)DogovorState.Sold, (long)DogovorState.None });
				var contracts = new ContractItemsFactory().GetByFilter(q, t).Cast<DogovorInfo>().ToList();
				foreach (var contract in contracts)
				{
					contract.RecalcCurrentBalance(t, true, false);
				}
			}, transaction);
		}

		/// <summary>
		/// миграция к новому полю "id договоров, с которых перенесли на текущий"
		/// </summary>
		public static void MigrateParentContractsIds(IDbTransaction transaction = null)
		{
			TransactionHelper.InTransaction((t) =>
				{
					// All contracts are loaded once so the parent chain can be followed in memory.
					var contractsAll = new ContractItemsFactory().GetAll(t).ToList();
					foreach (var di in contractsAll)
					{
						// Only contracts in Opened or a later state that have a parent are
						// handled.
						if (di.State >= DogovorState.Opened && di.ParentContractId > 0)
						{
							List<long> parentContracts = new List<long>();
							DRADELIN.Base.Dogovors.BaseDogovor parent = contractsAll.FirstOrDefault(x => x.ID == di.ParentContractId);
							// Follows ParentContractId upwards until a contract has no parent or
							// the parent is not in the loaded list. For C with parent B and
							// grandparent A, the stored value is "B,A" (their ids), nearest first.
							while (parent != null)
							{
								parentContracts.Add(parent.ID);
								if (parent.ParentContractId > 0)
								{
									parent = contractsAll.FirstOrDefault(x => x.ID == parent.ParentContractId);
								}
								else
								{
									parent = null;
								}
							}
							
							if (parentContracts.Count > 0)
							{
								di.ParentContractsIdsValue = string.Join(",", parentContracts);
								if (!di.Update(t)) throw new Exception("ошибка сохранения контракта");
							}
						}
					}
				}, transaction);
		}
		
		/// <summary>
		/// пересчет сумм по договорам (35-60кг, Процесс, DEV-6891)
		/// </summary>
		public static void MigrateContractSums(IDbTransaction transaction = null)
		{
			TransactionHelper.InTransaction((t) =>
				{
					var contracts = new ContractItemsFactory().GetAll(t).Cast<DogovorInfo>().ToList();
					foreach (var contract in contracts)
					{
						// With a graph, the original sum comes from the graph settings; otherwise
						// from integer property 72.
						if (contract.CurrentPaymentGraph != null)
						{
							contract.OriginalContractSumSt = contract.CurrentPaymentGraph.GraphSettings.Summ;
						}
						else
						{
							contract.OriginalContractSumSt = (decimal)((contract.DBItem.Properties[72]) as IntegerProperty).TypedValue;
						}
						if (contract.Family == DogovorFamily.Loan)
						{
							// For Loan contracts, OriginalPercentSumSt is set to EndPaymentsSumm
							// rounded to two places.
							contract.OriginalPercentSumSt = Math.Round((decimal)contract.EndPaymentsSumm, 2); //Примечание: Пишет итоговую сумму процентов по договору.
						}
						// The original sum is assigned again here from integer property 72,
						// rounded to two places, before the recalculation.
						contract.OriginalContractSumSt = Math.Round((decimal)((contract.DBItem.Properties[72]) as IntegerProperty).TypedValue, 2);
						contract.RecalcCurrentBalance(t, true, false);
					}
				}, transaction);
		}

		/// <summary>
		/// пересчет FullCloseMinMonth по договорам с графиками (66кг)
		/// </summary>
		public static void MigrateFullCloseMinMonth(IDbTransaction transaction = null)
		{
			TransactionHelper.InTransaction((t) =>
			{
				var contracts = new ContractItemsFactory().GetAll(t).Cast<DogovorInfo>().ToList();
				foreach (var contract in contracts)
				{
					// FullCloseMinMonth is copied only when the graph and its settings exist, but
					// every contract is saved, and a failed save ends the migration.
					if (contract.IsPaymentGraphContract && contract.CurrentPaymentGraph != null && contract.CurrentPaymentGraph.GraphSettings != null)
					{
						contract.FullCloseMinMonth = contract.CurrentPaymentGraph.GraphSettings.FullCloseMinMonth;
					}
					if (!contract.Update(t, null)) throw new Exception("ошибка сохранения договора");
				}
			}, transaction);
		}

		/// <summary>
		/// DEV-7380, 93кг
		/// </summary>
		public static void MigrateClientPdnValue(IDbTransaction transaction = null)
		{
			TransactionHelper.InTransaction((t) =>
				{
					Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
					q.Condition(ContractItemsFactory.ContractCurrentState, SearchSign.In, new List<long> { (long)DogovorState.Opened, (long)DogovorState.Extended, (long)DogovorState.ExtendedOpened });
					var contracts = new ContractItemsFactory().GetByFilter(q, t).Cast<DogovorInfo>().ToList();
					foreach (var contract in contracts)
					{
						if (contract.IsPaymentGraphContract && contract.CurrentPaymentGraph != null && contract.CurrentPaymentGraph.Pdn != null)
						{
							// ResultPdn is converted to decimal; contracts without a graph or Pdn
							// data are still saved unchanged.
							contract.ClientPdnValue = Convert.ToDecimal(contract.CurrentPaymentGraph.Pdn.ResultPdn);
						}
						if (!contract.DBItem.Update(t)) throw new Exception("ошибка сохранения договора");
					}
				}, transaction);
		}

		/// <summary>
		/// Учитывать учредителей с договорами
		/// </summary>
		public static void UploadIdentifiersFromObservers(IDbTransaction transaction = null)
		{
			TransactionHelper.InTransaction((t) =>
				{
					Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
					var contractStates = new List<long> { (long)DogovorState.Opened, (long)DogovorState.Extended, (long)DogovorState.ExtendedOpened };
					q.Condition(ContractItemsFactory.ContractCurrentState, SearchSign.In, contractStates);

					// Unless ViewDogInKassaAndCurrentState is "1", only contracts with the
					// show-in-kassa flag false are selected.
					if (RennoLio.Config.InterafaceSettings.ViewDogInKassaAndCurrentState != "1")
					{
						q.Condition(ContractItemsFactory.ShowInKassaField, false);
					}

					var collateralIds = new ContractItemsFactory().GetByFilter(q, t).Select(x => x as DogovorInfo).ToList();

					foreach (var contract in collateralIds)
					{
						var collateralItem = contract.GetMainCollateral(t);
						if (collateralItem != null)
						{
							CollateralAuto collateral = collateralItem as CollateralAuto;
							if (collateral != null && collateral.ConcreteData != null)
							{
								CollateralAutoData data = collateral.ConcreteData;
								if (data.Observers != null && data.Observers.Count > 0)
								{
									// Identifiers of all observers on the vehicle collateral are
									// joined with ", " into one field.
									contract.ObserverListIdentifiers = String.Join(", ", data.Observers.Select(x => x.Identifier));
									if (!contract.DBItem.Update(t)) throw new Exception("ошибка сохранения договора: " + contract.StringNumber);
								}
							}
						}
					}
				}, transaction);
		}

		public static void UpdateContractsWithEmptyCBRFUniqueId(IDbTransaction transaction = null)
		{
			TransactionHelper.InTransaction((t) =>
				{
					Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
					q.Condition(ContractItemsFactory.ContractCurrentState, SearchSign.Equal, (long)DogovorState.Opened);
					q.Condition("CBRFUUID", SearchSign.Lower, string.Empty);
					var contracts = new ContractItemsFactory().GetByFilter(q, t).Select(x => x as DogovorInfo).ToList();
					foreach (var contract in contracts)
					{
						// Each selected contract gets a freshly generated UUID.
						contract.CBRFUniqueId = new UuidGenerator().NewUuid(true);
						if (!contract.DBItem.Update(t)) throw new Exception("ошибка обновления договора: " + contract.StringNumber);
					}
				}, transaction);
		}

		/// <summary>
		/// Генерация ссылкок для qr кодов в договоров
		/// </summary>
		public static void UpdateQRCodeInContracts(IDbTransaction transaction = null)
		{
			TransactionHelper.InTransaction((t) =>
				{
					Query q = new Query(ConfigSettings.DefaultLanguage, ContractItemsFactory.TableIdConst);
					var contractStates = new List<long> { (long)DogovorState.Opened, (long)DogovorState.Extended, (long)DogovorState.ExtendedOpened };
					q.Condition(ContractItemsFactory.ContractCurrentState, SearchSign.In, contractStates);
					var contracts = new ContractItemsFactory().GetByFilter(q, t).Select(x => x as DogovorInfo).ToList();
					foreach (var contract in contracts)
					{
						// The link is generated from the LK payment-description setting with 0 as
						// the second argument and saved without checking the update result.
						var source = contract.GenerateQRCodeLink(RennoLio.Config.LK.LK_QrCodePaymentDescription, 0);
						contract.PaymentQRCodeLink = source;
						contract.DBItem.Update(t);
					}
				}, transaction);
		}
		
		/// <summary>
		/// заполнение полей для избыточной выборки при круговой проверке
		/// </summary>
		public static void SetCircleCheckRedundancyFields(IDbTransaction transaction = null)
		{
			TransactionHelper.InTransaction((t) =>
				{
					ContractItemsFactory fac = new ContractItemsFactory();
					// Picks contracts where either circle-check field is non-empty.
					var q = fac.CreateNewFilter().Or().Condition(ContractItemsFactory.CircleCheckInfoField, SearchSign.NotEqual, "").Or().Condition(ContractItemsFactory.CircleCheckDeltaInfoField, SearchSign.NotEqual, "");
					var contracts = fac.GetByFilter(q, t).Select(x => x as DogovorInfo).ToList();
					foreach (var contract in contracts)
					{
						var item = contract.GetCircleCheckInfo(t);
						var itemd = contract.GetCircleCheckInfoDelta(t);
						// Only sections with a positive OverDateResult are kept: codes are joined
						// with "|" and titles with ",". Sections A(1), B(0), C(2) give "A|C".
						contract.CircleCheckInfo_Codes = item.Sections.Where(x => x.OverDateResult > 0).Select(x => x.Code).JoinSeparator("|");
						contract.CircleCheckInfo_Titles = item.Sections.Where(x => x.OverDateResult > 0).Select(x => x.Title).JoinSeparator(",");
						contract.CircleCheckInfo_StopFlag = item.RegStopFlag;
						contract.CircleCheckInfoDelta_Codes = itemd.Sections.Where(x => x.OverDateResult > 0).Select(x => x.Code).JoinSeparator("|");
						contract.CircleCheckInfoDelta_Titles = itemd.Sections.Where(x => x.OverDateResult > 0).Select(x => x.Title).JoinSeparator(",");
						contract.CircleCheckInfoDelta_StopFlag = itemd.RegStopFlag;
						// Saved with SimpleUpdate in the same transaction after both the main and
						// delta fields are set.
						fac.SimpleUpdate(contract, t);
					}
				}, transaction);
		}
	}
}
