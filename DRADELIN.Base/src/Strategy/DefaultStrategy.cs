/*
 * Supplies the default behaviour for a set of named hook points. Most hooks either do nothing,
 * return an empty result, or return their input unchanged. A few contain real logic: choosing the
 * request or contract tied to a phone call, grading client loyalty by contract count, counting a
 * client's contracts with direct SQL, and building the contract query used by the contract-listing
 * hooks. Those hooks share a single set of state rules.
 */
namespace DRADELIN.Base.Strategy
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using Tortalor.Aquilon2.Core;
    using static Tortalor.Aquilon2.Core.BaseInfo;
    using DRADELIN.Base.Analytics;
    using DRADELIN.Base.BusinessTasks;
    using DRADELIN.Base.Calculations;
    using DRADELIN.Base.Clients;
    using DRADELIN.Base.Common.BaseObjects;
    using DRADELIN.Base.Common.BaseObjects.Contracts;
    using DRADELIN.Base.Common.CoreLink;
    using DRADELIN.Base.Common.Transactions;
    using DRADELIN.Base.Common.Utils.Exceptions;
    using DRADELIN.Base.Contacts;
    using DRADELIN.Base.Documents;
    using DRADELIN.Base.Dogovors;
    using DRADELIN.Base.Operations;
    using DRADELIN.Base.Payments;
    using DRADELIN.Base.Requests;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Requests;
    using DRADELIN.Base.WebHelpers.Requests;
    using DRADELIN.Base.WPF.Utils.Annotations;
    using LANBEREX.Fields;
    using DRADELIN.Services.PaymentServices.Acquirinq;
    using Field = LANBEREX.Fields.Field;

    public static class DefaultStrategy
    {
        public static IGlobalVars GetNewGlobalVarsObject()
        {
            // A new GlobalVarsBase is built on each call, so no state is shared between callers.
            return new GlobalVarsBase();
        }

        public static List<Field> GetDictionaryAdditionalFields(string dictCode)
        {
            return new List<Field>();
        }

        /// <summary>
        /// No-op: by default, recalculating a client's balance triggers no extra action.
        /// </summary>
        public static void RecalcClientBalanceStrategy(long clientId, decimal totalClientBalance, decimal clientAccountBalance, IDbTransaction transaction)
        {
        }

        public static void CreateExchangeOperations(Operation operation, BaseDogovor contract, ClientInfo client, IDbTransaction transaction)
        {
        }

        public static void SyncItemToGlobalContractsCache(BaseDogovor contract)
        {
        }

        public static void RemoveClientContractsFromGlobalContractsCache(long clientId)
        {
        }

        public static void SetRequestFieldsStrategy(Request request, InputRequest inputRequest, ClientInfo client, IDbTransaction transaction)
        {
        }

        public static void SetCustomMoneyObjectsParams(Operation operation, List<PayTask> payments, List<CalculationInfo> calculations, IDbTransaction transaction)
        {
        }

        public static Tuple<BaseObjectTypes, RequestModuleDto, BaseContractModuleDto> PhoneCallBindingStrategy(List<RequestModuleDto> requests, List<BaseContractModuleDto> contracts)
        {
            // The most recently modified request that is not closed is preferred; when every
            // request is closed, the newest request of any state is used as a fallback.
            var activeRequest = requests
                    .Where(r => r.State != RequestState.Closed)
                    .OrderByDescending(r => r.LastModification)
                    .FirstOrDefault();

            // True means the call binds to a request; finding an active contract, or falling back
            // to a closed request, turns it off.
            var lastValuesIsReq = true;
            if (activeRequest == null)
            {
                // не нашли заявок с таким клиентом, но могли синхронизировать что-то с ведущей системы
                activeRequest = requests.OrderByDescending(r => r.LastModification).FirstOrDefault();
                lastValuesIsReq = false;
            }

            // Contracts in any of these six states count as active; the newest of them wins, and
            // otherwise the newest contract in any state is returned.
            var activeContractStates = new[] { DogovorState.Reserved, DogovorState.ReadyToSign, DogovorState.Opened, DogovorState.Realisation, DogovorState.Extended, DogovorState.ExtendedOpened };
            var activeContract = contracts.Where(c => activeContractStates.Contains(c.State))
                    .OrderByDescending(r => r.LastModification)
                    .FirstOrDefault();

            if (activeContract == null)
            {
                // не нашли договоров с таким клиентом, но могли синхронизировать что-то с ведущей системы
                activeContract = contracts.OrderByDescending(r => r.LastModification).FirstOrDefault();
            }
            else
            {
                // An active contract takes priority over an open request.
                lastValuesIsReq = false;
            }

            var type = BaseObjectTypes.None;
            if (activeContract != null || activeRequest != null)
            {
                // For example, one open request plus one closed contract gives Request with both
                // objects returned, while any active contract gives Contract. With no requests and
                // no contracts the result is None with two nulls.
                type = lastValuesIsReq ? BaseObjectTypes.Request : BaseObjectTypes.Contract;
            }

            return new Tuple<BaseObjectTypes, RequestModuleDto, BaseContractModuleDto>(type, activeRequest, activeContract);
        }

        public static List<DocumentsPack> GetContractTypes(bool returnOnlyActivePacks)
        {
            return new List<DocumentsPack>();
        }

        public static ClientLoyaltyStatusTypes ContractsClientLoyaltyStatusStrategy(ClientInfo client)
        {
            // With 3 or more contracts the client is Regular, with 2 Repeat, with 1 New, and with
            // 0 or fewer Contact.
            if (client.CountContracts > 2)
            {
                return ClientLoyaltyStatusTypes.RegularClient;
            }
            if (client.CountContracts > 1)
            {
                return ClientLoyaltyStatusTypes.RepeatClient;
            }
            if (client.CountContracts > 0)
            {
                return ClientLoyaltyStatusTypes.NewClient;
            }
            return ClientLoyaltyStatusTypes.Contact;
        }

        public static string RenderCustomSmsText(string smsText, BaseDogovor baseContract, ClientInfo client, bool applyTestValues, IDbTransaction transaction)
        {
            return smsText;
        }

        public static long ClientContractsCountRecalcStrategy(IDbTransaction tran, long clientId)
        {
            return TransactionHelper.InTransaction(t =>
            {
                var state = 8L; // Регистрация
                var cancelState = 17L;  // Регистрация отменена
                // The column for BaseDogovorId is found at runtime. The query applies the same
                // rules as GetClientContractsFilter with loadParentContracts false: state at least
                // 8, not 17, and BaseDogovorId at most 0.
                var baseDogovorIdPropertyId = CoreGroup.GetPropertyId(16L, "BaseDogovorId");

                var sqlCmd = "select count(id) from items_16 where " +
                @"property_1_11 = " + clientId + " and " +
                @"property_1_48 >= " + state + " and " +
                @"property_1_48 != " + cancelState + " and " +
                @"property_1_" + baseDogovorIdPropertyId + " <= " + 0;


                // Casting the transaction means the hook works only with an SqlTransaction; any
                // other IDbTransaction throws InvalidCastException.
                using (var cmd = new SqlCommand(
                    sqlCmd,
                    ((SqlTransaction)t).Connection,
                    (SqlTransaction)t))
                {
                    var res = cmd.ExecuteScalar();
                    // A DBNull result is turned into a user-facing error instead of being
                    // converted.
                    if (res is DBNull)
                    {
                        throw new SimpleErrorMessageException("ошибка получения текущего количества договоров");
                    }

                    return Convert.ToInt64(res);
                }
            }, tran);
        }

        public static List<BaseDogovor> GetMoneyBalanceClientsContractsStrategy(long clientId, bool loadParentContracts, string orderProperty, SortModes? orderDirection, IDbTransaction transaction) => GetActualClientsContractsStrategy(clientId, loadParentContracts, orderProperty, orderDirection, transaction);

        /// <summary>
        /// Builds the shared contract query: the given client, state 8 or above, and BaseDogovorId
        /// of 0 or less.
        /// </summary>
        private static Query GetClientContractsFilter(long clientId, bool loadParentContracts, string orderProperty, SortModes? orderDirection)
        {
            // 8 статус - регистрация, 17 статус - регистрация отменена
            long state = 8L;
            long cancelState = 17L;

            var query = new Query(ConfigSettings.DefaultLanguage, 16L)
                .Condition((long)WellKnownContractTableFields.ClientId, SearchSign.Equal, clientId)
                .Condition((long)WellKnownContractTableFields.DogovorType, SearchSign.GreaterOrEqual, state)
                .Condition("BaseDogovorId", SearchSign.LowerOrEqual, 0);
            // State 17 is excluded only when loadParentContracts is false; with true, cancelled
            // registrations stay in the result.
            if (!loadParentContracts)
            {
                query.Condition((long)WellKnownContractTableFields.DogovorType, SearchSign.NotEqual, cancelState);
            }

            // Sorting is added only when both a property name and a direction are given; ASC maps
            // to 1 and any other direction to 0.
            if (!string.IsNullOrEmpty(orderProperty) && orderDirection != null)
            {
                query = BaseObjectHelper.ApplySortingCommon(query, new List<Tuple<string, int, int>> { new Tuple<string, int, int>(orderProperty, orderDirection == SortModes.ASC ? 1 : 0, -1) });
            }

            return query;
        }

        /// <summary>
        /// Runs the shared filter through ContractItemsFactory in the caller's transaction and
        /// returns the results as a list.
        /// </summary>
        public static List<BaseDogovor> GetActualClientsContractsStrategy(long clientId, bool loadParentContracts, string orderProperty, SortModes? orderDirection, IDbTransaction transaction) => new ContractItemsFactory()
            .GetByFilter(
                GetClientContractsFilter(
                    clientId,
                    loadParentContracts,
                    orderProperty,
                    orderDirection),
                transaction)
            .ToList();

        public static List<BaseDogovor> GetDefoltContractsContractsStrategy(List<BaseDogovor> currentContracts)
        {
            return new List<BaseDogovor>();
        }

        public static List<BaseContractModuleDto> GetActualClientsContractsDtoStrategy(long clientId, bool loadParentContracts, string orderProperty, SortModes? orderDirection)
        {
            // Runs with a null transaction and converts each contract with ToModuleDtoBase.
            return new ContractItemsFactory()
                .GetByFilter(GetFilterForActualClientContractsDtoStrategy(
                    clientId,
                    loadParentContracts,
                    orderProperty,
                    orderDirection), null)
                .Select(c => c.ToModuleDtoBase())
                .ToList();
        }

        public static Query GetFilterForActualClientContractsDtoStrategy(long clientId, bool loadParentContracts, string orderProperty, SortModes? orderDirection)
        {
            return GetClientContractsFilter(clientId, loadParentContracts, orderProperty, orderDirection);
        }

        public static CalculationInfo GetOverPaymentCalculationInfo(List<CalculationInfo> paydCalculations)
        {
            // Null or empty input gives null; otherwise the first calculation is returned,
            // whatever the others hold.
            if (paydCalculations == null || paydCalculations.Count <= 0)
            {
                return null;
            }

            return paydCalculations[0];
        }

        public static void BusinessTaskUpdateReaction(BusinessTask task, IBaseObject primaryObject, IBaseObject secondaryObject, IDbTransaction transaction)
        {
        }

        public static bool IsAviableSecondaryObjectForPayment(string categoryTitle, long categoryId, IDbTransaction transaction)
        {
            return true;
        }

        public static void AfterClientManualUpdateStrategy(ClientInfo client)
        {
        }

        public static string CreatePaymentDocumentsStrategy(long userId, string userName, Operation operation, ClientInfo client, IBaseObject paymentContext, bool forceCreateCashPointDocument, bool updateData, IDbTransaction transaction)
        {
            // An empty string is the default result for the document, sum-check and task-text
            // hooks.
            return "";
        }

        public static string CheckPaymentSumStrategy(long contractId)
        {
            return "";
        }

        public static List<CalculationInfo> CreateCalculationAfterPayment(CommonMetadata message)
        {
            return new List<CalculationInfo>();
        }

        public static void UpdatePaymentStatisticStrategy(IBaseObject primaryObject, List<IBaseObject> slaveObjects, DateTime date, IDbTransaction transaction)
        {
        }

        public static void InitCustomWebApi()
        {

        }

        public static void InitCustomValidationProcessors()
        {

        }

        public static string InitCustomStringFromTask(BusinessTask task, IBusinessTask primaryObject, IBusinessTask secondaryObject)
        {
            return "";
        }

        public static void RequestUpdateStrategy(Request request, List<Field> changedFields, [NotNull] IDbTransaction tran)
        {

        }

        public static string AppendUnionClientCmdText(string cmdText, long oldClientId, ClientInfo newClient)
        {
            return cmdText;
        }

        public static IEnumerable<BaseContractModuleDto> GetContractsDtoForSearch(IEnumerable<BaseDogovor> contracts)
        {
            // The projection is deferred, so each enumeration converts the contracts again.
            return contracts.Select(x => x.ToModuleDtoBase());
        }

        public static ContractItemsFactory GetContractsItemsFactoryByModuleId(string moduleId)
        {
            // The module id is ignored; every module gets a plain ContractItemsFactory.
            return new ContractItemsFactory();
        }
    }
}
