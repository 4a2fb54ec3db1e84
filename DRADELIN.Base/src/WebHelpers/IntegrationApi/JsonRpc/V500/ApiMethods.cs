/*
 * Implements JSON-RPC calls for money operations, the shared contracts cache and dictionary
 * lookups. Cancelling and adding payment operations run inside TransactionHelper.InTransaction, so
 * loading, changing, user logging and cache syncing all share one transaction t. After a change,
 * each affected contract is reloaded and pushed to StrategyHelper's global contracts cache.
 * GetDictionaries lists the dictionary codes that GetDictValues accepts. Six of those codes are
 * handled in code, and the rest are read from the configured dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Money;
using DRADELIN.Base.Operations;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Strategy;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V500.Dto;

using AddPaymentOperationRequest = DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V500.Requests.AddPaymentOperationRequest;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V500
{
	public class ApiMethods
	{
		public static VoidRequestParams CancelOperation(SimpleInputDto input)
		{
			if (input.CurrentUser == null)
			{
				throw new Exception("пользователь не авторизован");
			}

			if (input.LongParamValue <= 0)
			{
				throw new Exception("не указан код операции, ожидается в параметре LongParamValue");
			}

			TransactionHelper.InTransaction((IDbTransaction t) =>
			{
				Operation operation = new OperationItemsFactory().GetById(input.LongParamValue, t);
				List<PayTask> payments = null;
				List<CalculationInfo> charges = null;
				// Payments or charges are read before CancelOperation so that their sums can still
				// be listed in the log entry after the operation is cancelled.
				if (operation.IsPaymentOperation)
				{
					payments = operation.GetPayments(t);
				}
				else
				{
					charges = operation.GetCalculations(t);
				}
				operation.CancelOperation(t, false);
				// Each entry pairs a sum with its money description. Payments use Sum and charges
				// use DirectionSum, and the if/else above fills at most one of the two lists.
				List<Tuple<double, string>> sums = new List<Tuple<double, string>>();
				if (payments != null)
				{
					foreach (var p in payments)
					{
						sums.Add(new Tuple<double, string>(p.Sum, p.MoneyDescription));
					}
				}
				if (charges != null)
				{
					foreach (var ch in charges)
					{
						sums.Add(new Tuple<double, string>(ch.DirectionSum, ch.MoneyDescription));
					}
				}
				UserLogManager.Instance.AddLogAction(UserEventTypes.UserAction, UserActionType.Delete, "Отмена операции", operation, operation.GetOperationParams(Environment.NewLine, sums), "", "", t);
				Dogovors.BaseDogovor contract = null;
				// The contracts at both ends of the operation are refreshed in the cache. When the
				// begin and end contracts are the same, it is synced only once.
				if (operation.DogovorIdBegin > 0)
				{
					contract = new ContractItemsFactory().GetById(operation.DogovorIdBegin, t);
					StrategyHelper.Instance.SyncItemToGlobalContractsCache(contract);
				}
				if (operation.DogovorIdEnd > 0 && operation.DogovorIdBegin != operation.DogovorIdEnd)
				{
					contract = new ContractItemsFactory().GetById(operation.DogovorIdEnd, t);
					StrategyHelper.Instance.SyncItemToGlobalContractsCache(contract);
				}
			});

			return new VoidRequestParams();
		}

		/// <summary>
		/// Reloads one contract by id, outside any transaction, and pushes it to the global
		/// contracts cache.
		/// </summary>
		public static VoidRequestParams RefreshContractServerCash(SimpleInputDto input)
		{
			var contract = new ContractItemsFactory().GetById(input.LongParamValue);
			StrategyHelper.Instance.SyncItemToGlobalContractsCache(contract);

			return new VoidRequestParams();
		}

		/// <summary>
		/// Takes a client id rather than a contract id, and removes that client's contracts from
		/// the global cache instead of reloading them.
		/// </summary>
		public static VoidRequestParams RefreshClientContractsServerCache(SimpleInputDto input)
		{
			StrategyHelper.Instance.RemoveClientContractsFromGlobalContractsCache(input.LongParamValue);

			return new VoidRequestParams();
		}

		/// <summary>
		/// Creates a payment operation from the request and returns the new operation's id and
		/// type. When the performance log setting is "1", the duration of each step in seconds is
		/// added to a text. The transaction returns that text, and it is logged after the
		/// transaction ends together with the total time.
		/// </summary>
		public static BaseObjectProxy AddPaymentOperation(AddPaymentOperationRequest input)
		{
			bool debugLog = Security.Config.EnablePerfomanceLog == "1";
			DateTime start = DateTime.Now;
			// Set inside the transaction and read after it to build the result.
			var resultOperation = default(Operation);
			string res = TransactionHelper.InTransaction((t) =>
			{
				string debugLogMessage = "";

				DateTime stepStart = DateTime.Now;
				//договор
				BaseDogovor dog = null;
				// Ids default to -1 in the request, so only a positive id loads a contract,
				// calculation operation or client. A contract id that finds nothing throws, while
				// a missing operation or client simply stays null.
				if (input.ContractId > 0)
				{
					stepStart = DateTime.Now;
					dog = new ContractItemsFactory().GetById(input.ContractId, t);
					if (debugLog)
					{
						debugLogMessage += "GetContract: " + (DateTime.Now - stepStart).TotalSeconds + Environment.NewLine;
					}
					if (dog == null)
					{
						throw new Exception("Ошибка выборки договора");
					}
				}

				//операция начисления
				Operation calculationOperation = null;
				if (input.CalculationOperationId > 0)
				{
					stepStart = DateTime.Now;
					calculationOperation = new OperationItemsFactory().GetById(input.CalculationOperationId, t);
					if (debugLog)
					{
						debugLogMessage += "GetCalcOperation: " + (DateTime.Now - stepStart).TotalSeconds + Environment.NewLine;
					}
				}

				//клиент
				ClientInfo client = null;
				if (input.ClientId > 0)
				{
					stepStart = DateTime.Now;
					client = new ClientItemsFactory().GetById(input.ClientId, t);
					if (debugLog)
					{
						debugLogMessage += "GetClient: " + (DateTime.Now - stepStart).TotalSeconds + Environment.NewLine;
					}
				}
				DateTime paymentDate = input.PaymentDate;
				// When CreatePaymentsWithOperationDate is on and a calculation operation was
				// loaded, the payment takes that operation's AccountingDate and the request's
				// PaymentDate is ignored.
				if (Money.Config.CreatePaymentsWithOperationDate && calculationOperation != null)
				{
					paymentDate = calculationOperation.AccountingDate;
				}
				SourceObject source = null;
				// The code defaults to -1, so 0 counts as a real source code.
				if (input.PaymentSourceCode > -1)
				{
					source = SourcesManager.GetSourceByCode(input.PaymentSourceCode);
				}

				var description = "";
				// The description uses the most specific context available. It is the
				// operation-payment text, with the contract name appended when there is a
				// contract. Failing that it is the contract text, then the client text, then
				// empty. For example, a client with no contract and no operation gives the
				// client-charges text with the client's display name.
				if (calculationOperation != null)
				{
					description = "Оплата операции: " + calculationOperation.OperationTypeTitle;
					if (dog != null)
					{
						description += " по договору " + dog.BaseObjectName;
					}
				}
				else
				{
					if (dog != null)
					{
						description = "Оплата по договору " + dog.BaseObjectName;
					}
					else if (client != null)
					{
						description = "Оплата начислений клиента " + client.DisplayName;
					}
				}
				string execCMDMessage = "";

				// Each InnerSums item is passed as a clone, not as the request's own object.
				// execCMDMessage brings back the processor's own timing text for the debug log.
				resultOperation = DRADELIN.Base.Money.Processor.AddPaymentOperation.Execute(
					input.UserId,
					input.UserName,
					input.PaymentCalculations,
					input.FilialId,
					input.CompanyId,
					dog,
					client,
					description,
					input.Comment,
					source,
					input.FactPaymentSum,
					paymentDate,
					input.InnerSums.Select(x => x.Clone()).ToList(),
					false,
					input.ExternalPaymentId,
					input.PenyByCalculations,
					t,
					out execCMDMessage,
					debugLog);

				debugLogMessage += execCMDMessage;

				// The contract is read again after the payment, so the cache gets its state after
				// the payment rather than the copy loaded before it.
				if (dog != null)
				{
					stepStart = DateTime.Now;
					var refreshedDog = new ContractItemsFactory().GetById(dog.ID, t);
					StrategyHelper.Instance.SyncItemToGlobalContractsCache(refreshedDog);
					if (debugLog)
					{
						debugLogMessage += "SyncItemToGlobalContractsCache: " + (DateTime.Now - stepStart).TotalSeconds + Environment.NewLine;
					}
				}


				IBaseObject paymetContext = null;
				if (input.PaymentContext != null)
				{
					stepStart = DateTime.Now;
					paymetContext = new BaseObjectsFactory().GetById(input.PaymentContext.BaseObjectType, input.PaymentContext.BaseObjectId, t);

					if (debugLog)
					{
						debugLogMessage += "Get paymentContext: " + (DateTime.Now - stepStart).TotalSeconds + Environment.NewLine;
					}
				}
				// noDelta is true when no source was chosen or the source is the inner source. For
				// example, a code of -1 or InnerSourceCode gives true, and any other source that
				// is found gives false.
				var noDelta = source == null || source?.Code == SourcesManager.InnerSourceCode;

				stepStart = DateTime.Now;
				var createDocMessage = StrategyHelper.Instance.CreatePaymentDocumentsStrategy(input.UserId, input.UserName, resultOperation, client, paymetContext, noDelta, false, t);
				if (debugLog)
				{
					debugLogMessage += createDocMessage;
					debugLogMessage += "CreatePaymentDocumentsStrategy: " + (DateTime.Now - stepStart).TotalSeconds + Environment.NewLine;
				}

				return debugLogMessage;
			});

			var retVal = new BaseObjectProxy();
			retVal.BaseObjectId = resultOperation.Id;
			retVal.BaseObjectType = resultOperation.BaseObjectType;
			if (debugLog)
			{
				UserLogManager.Instance.AddMessageLog("производительность операций", UserActionType.Action, "AddPaymentOperation", res, "", (DateTime.Now - start).TotalSeconds.ToString());
			}
			return retVal;
		}

		/// <summary>
		/// Each configured dictionary is listed with Id 0 and its code. The six fixed entries after
		/// them name the codes that GetDictValues serves from other caches.
		/// </summary>
		public static GetDictValuesOutputDto GetDictionaries(VoidRequestParams input)
		{
			var retVal = new GetDictValuesOutputDto();
			retVal.Values = new List<DictValueDTO>();

			var dicts = DRADELIN.Base.Dictionaries.Config.Dicts;

			foreach (var dict in dicts.Values)
			{
				var dictVal = new DictValueDTO();
				dictVal.Title = dict.Title;
				dictVal.Id = 0;
				dictVal.Code = dict.Code;
				retVal.Values.Add(dictVal);
			}
			var filialsDict = new DictValueDTO();
			filialsDict.Title = "Филиалы";
			filialsDict.Code = "filials";
			retVal.Values.Add(filialsDict);

			var dealsDict = new DictValueDTO();
			dealsDict.Title = "Услуги компании";
			dealsDict.Code = "dealTypes";
			retVal.Values.Add(dealsDict);

			var sourcesDict = new DictValueDTO();
			sourcesDict.Title = "Источники оплаты";
			sourcesDict.Code = "paymentSources";
			retVal.Values.Add(sourcesDict);

			var contractSourcesDict = new DictValueDTO();
			contractSourcesDict.Title = "Источники договоров";
			contractSourcesDict.Code = "contractSources";
			retVal.Values.Add(contractSourcesDict);

			var flagsDict = new DictValueDTO();
			flagsDict.Title = "Флаги";
			flagsDict.Code = "flags";
			retVal.Values.Add(flagsDict);

			var categoriesDict = new DictValueDTO();
			categoriesDict.Title = "Категории оплаты";
			categoriesDict.Code = "paymentCategories";
			retVal.Values.Add(categoriesDict);

			return retVal;
		}

		public static GetDictValuesOutputDto GetDictValues(SimpleInputDto input)
		{
			if (input == null)
			{
				throw new Exception("входящий параметр не может быть NULL");
			}

			if (string.IsNullOrEmpty(input.StringParamValue))
			{
				throw new Exception("код справочника не задан");
			}

			var output = new GetDictValuesOutputDto();

			// Built-in codes are matched before the configured dictionaries, so a configured
			// dictionary that uses one of these codes is never reached.
			switch (input.StringParamValue)
			{
				case "filials":
					// Filials flagged NotViewFilialInLists are skipped. A filial with no
					// AdditionalSettings is kept and gets an empty latitude and longitude. Value1
					// to Value6 hold the address, phone, latitude, longitude, city and region
					// name.
					output.Values = Filials.Config.FilialsBuffer.Values.Where(x => !(x.AdditionalSettings?.NotViewFilialInLists ?? false)).Select(x => new DictValueDTO
					{
						Id = x.ID,
						Title = x.Title,
						ShortTitle = x.ShortTitle,
						Value1 = x.Address,
						Value2 = x.Phone,
						Value3 = x.AdditionalSettings?.Latitude ?? "",
						Value4 = x.AdditionalSettings?.Longitude ?? "",
						Value5 = x.City,
						Value6 = x.FilialRegionName
					}).ToList();
					break;
				case "dealTypes":
					output.Values = DRADELIN.Base.Requests.Config.DealTypesBuffer.Values.Select(x => new DictValueDTO {Id = x.ItemID, Title = x.Title}).ToList();
					break;
				case "paymentSources":
					// Blocked sources are left out, and Code carries the numeric source code as
					// text.
					output.Values = SourcesManager.SourcesBuffer.Values.Where(x => !x.IsBlocked).Select(x => new DictValueDTO { Id = x.ItemID, Code = x.Code.ToString(), Title = x.Title }).ToList();
					break;
				case "contractSources":
                    output.Values = new List<DictValueDTO>();
                    var sources = Advert.GetSourcesWithSourceType();
                    foreach (var source in sources)
                    {
                        output.Values.Add(new DictValueDTO
                        {
                            Id = source.Id,
                            Code = source.Alias,
                            Title = source.Title
                        });
                    }
					break;
				case "flags":
					output.Values = new List<DictValueDTO>();
					// Group holds the flag's base object type as its integer value in text.
					foreach (var flag in Flags.Config.FlagsCache.Values)
					{
						output.Values.Add(new DictValueDTO
						{
							Id = flag.ItemID,
							Code = flag.FlagCode,
							Title = flag.Title,
							Group = ((int)flag.BaseObjectType).ToString()
						});
					}
					break;
				case "paymentCategories":
					output.Values = new List<DictValueDTO>();
					foreach(var cat in CategoriesFactory.GetSortedCategoryList(true, false, true))
					{
						output.Values.Add(new DictValueDTO
						{
							Id = cat.ItemID,
							Title = cat.Title
						});
					}
					break;
				default:
					// Any other code must be a key of the configured dictionaries, otherwise the
					// call throws with the code in its message.
					if (!DRADELIN.Base.Dictionaries.Config.Dicts.ContainsKey(input.StringParamValue))
					{
						throw new Exception("словарь " + input.StringParamValue + " не найден");
					}
					output.Values = new List<DictValueDTO>();
					var vals = DRADELIN.Base.Dictionaries.Config.Dicts[input.StringParamValue].Items;
					foreach (var val in vals)
					{
						output.Values.Add(new DictValueDTO
						{
							Title = val.Title,
							Code = val.Code,
							Id = val.ItemID
						});
					}
					break;
			}
			return output;
		}

		/// <summary>
		/// The names match the static API methods of this class, so a method added or renamed above
		/// is not picked up here unless this list is changed too.
		/// </summary>
		public static List<string> GetVoidValidationProcessors()
		{
			return new List<string> { "GetDictValues", "GetDictionaries", "AddPaymentOperation", "RefreshContractServerCash", "RefreshClientContractsServerCache", "CancelOperation" };
		}
	}

	/// <summary>
	/// Holds only the id of a created or updated object.
	/// </summary>
	public class CreateOrUpdateResult
	{
		public long Id { get; set; }
	}
}
