namespace DRADELIN.Base.Strategy
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Tortalor.Aquilon2.Core;
    using LANBEREX.Fields;
    using DRADELIN.Base.Analytics;
    using DRADELIN.Base.BusinessTasks;
    using DRADELIN.Base.Calculations;
    using DRADELIN.Base.Clients;
    using DRADELIN.Base.Common.BaseObjects;
    using DRADELIN.Base.Common.BaseObjects.Contracts;
    using DRADELIN.Base.Contacts;
    using DRADELIN.Base.Documents;
    using DRADELIN.Base.Dogovors;
    using DRADELIN.Base.Modules.DtoFactory.Classes;
    using DRADELIN.Base.Operations;
    using DRADELIN.Base.Payments;
    using DRADELIN.Base.Requests;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Requests;
    using DRADELIN.Base.WebHelpers.Requests;
    using DRADELIN.Services.PaymentServices.Acquirinq;
    using Field = LANBEREX.Fields.Field;

    /// <summary>
    /// Класс-хелпер для переопределения различных стретегий.
    /// </summary>
    public sealed class StrategyHelper
    {
        /// <summary>
        /// Ссылка на единственный объект класса.
        /// </summary>
        private static StrategyHelper _instance;

        /// <summary>
        /// Стратегия для получения обращений и договоров, привязываемых к входящему звонку.
        /// </summary>
        public Func<List<RequestModuleDto>, List<BaseContractModuleDto>, Tuple<BaseObjectTypes, RequestModuleDto, BaseContractModuleDto>>
                PhoneCallBindingStrategyByCollections;

        /// <summary>
        /// Стратегия получения последнего запроса и последнего контракта клиента
        /// </summary>
        public Func<long, Tuple<long, long>> ClientStrategyLastRequestAndContract;

        /// <summary>
        /// Стратегия для определения статуса лояльности клиента при расчете контрактов в результатах поиска.
        /// </summary>
        public Func<ClientInfo, ClientLoyaltyStatusTypes> ContractsClientLoyaltyStatusStrategy;

        /// <summary>
        /// Стратегия для получения доступных типов посуточных договоров.
        /// Если метод возвращает null, то берем все, которые есть в биллинге
        /// </summary>
        public Func<bool, List<DocumentsPack>> GetContractTypes;

        /// <summary>
        ///   Стратегия для пересчета количества договоров клиента.
        /// </summary>
        public Func<IDbTransaction, long, long> ClientContractsCountRecalcStrategy;

        /// <summary>
        /// Стратегия для возможности переопределения текста смс сообщения из шаблона
        /// без дополнительной подгрузки серверных данных
        /// </summary>
        public Func<string, BaseDogovor, ClientInfo, bool, IDbTransaction, string> RenderCustomSmsText;

        /// <summary>
        /// Проверяем что на объект можно проводить оплату, в плане остатков денег
        /// </summary>
        public Func<string, long, IDbTransaction, bool> IsAviableSecondaryObjectForPayment;

        /// <summary>
        /// Получаем договоры клиента в DTO модуль контракта с allowCreate == true
        /// </summary>
        public Func<long, bool, string, SortModes?, List<BaseContractModuleDto>> GetActualClientsContractsDtoStrategy;

        /// <summary>
        /// Получаем фильтр для получения договоров клиента в DTO модуль контракта с allowCreate == true
        /// </summary>
        public Func<long, bool, string, SortModes?, Query> GetFilterForActualClientContractsDtoStrategy;

        /// <summary>
        /// Получаем текст SQL для получения договоров клиента в DTO модуль контракта с allowCreate == true
        /// </summary>
        public Func<long, string> GetSqlForActualClientContractsDtoStrategy;

        /// <summary>
        /// Стратегия построения условия выборки для получения действующих договоров клиента
        /// </summary>
        public Func<long, bool, string, SortModes?, IDbTransaction, List<BaseDogovor>> GetActualClientsContractsStrategy;

        /// <summary>
        /// Стратегия определения считается ли договор основным, при выборке договоров для формирования поля ActualClientsContracts
        /// </summary>
        public Func<List<BaseDogovor>, List<BaseDogovor>> GetDefoltContractsContractsStrategy;

        /// <summary>
        /// Стратегия построения условия выборки для получения всех действующих договоров клиента. Постоярный остаток в этой выборке не учитываеться.
        /// </summary>
        public Func<long, bool, string, SortModes?, IDbTransaction, List<BaseDogovor>> GetActualClientsContractsForRecalcBalanceStrategy;

        /// <summary>
        ///   Стратегия для заполнения словаря дополнительных полей клиента после update'а через апи.
        /// </summary>
        public Func<string, List<Field>> GetDictionaryAdditionalFields;

        /// <summary>
        ///   Имплемент глобальных переменных для скриптов
        /// </summary>
        public Func<IGlobalVars> GetNewGlobalVarsObject;

        /// <summary>
        /// Стратегия получения DTO-модуля контракта по id
        /// </summary>
        public Func<long, BaseContractModuleDto> GetContractsDtoById;

        /// <summary>
        /// Стратегия получения модификаторов отображения контракта в телефонии 
        /// </summary>
        public Func<BaseDogovor, List<FieldViewDto>> GetFieldViewDtoForContractInTelephony;

        #region Проекция. Этапы транзакции в апи запросах (клиенты).

        /// <summary>
        /// Действия, которые необходимо выполнить после обновления данных клиента "в ручную".
        /// </summary>
        public Action<ClientInfo> AfterClientManualUpdateStrategy;

        #endregion Проекция. Этапы транзакции в апи запросах (клиенты).
        #region менеджер задач

        /// <summary>
        /// Метод для реакции на обновления объектов тарефного плана
        /// </summary>
        public Action<BusinessTask, IBaseObject, IBaseObject, IDbTransaction> BusinessTaskUpdateReaction;

        /// <summary>
        /// Стратегия получения набора параметров для задач, используемая при создании новой задачи в диалоге менеджера задач
        /// </summary>
        public Func<BusinessTask, IBusinessTask, IBusinessTask, string> InitCustomStringFromTask;

        #endregion

        #region webApi

        /// <summary>
        /// при инициализации нашлем кастомные сервисы
        /// </summary>
        public Action InitCustomWebApi;

        /// <summary>
        /// при инициализации, после установки параметров
        /// в валидаторе, установливаются процессоры
        /// мы можем установить кастомный процессор
        /// </summary>
        public Action InitCustomValidationProcessors;

        /// <summary>
        /// Имплемент обновления запроса
        /// </summary>
        public Action<Request, List<Field>, IDbTransaction> RequestUpdateStrategy;

        #endregion

        #region Заполнение СТОРИСТИКА

        /// <summary>
        /// Получение контрактов клиента по id договоров, группировка договоров объединённых профилей
        /// </summary>
        public Func<string, long, ClientInfo, string> AppendUnionClientCmdText;

        #endregion

        #region Проекция. Панель поиска

        /// <summary>
        /// Получаем список DTO-модуля контракта клиентов/лидов на основании списка договоров
        /// </summary>
        public Func<IEnumerable<BaseDogovor>, IEnumerable<BaseContractModuleDto>> GetContractsDtoForSearch;

        #endregion


        #region Платежи

        /// <summary>
        /// Получить инфу по ОＲ из массива всех передач
        /// </summary>
        public Func<List<CalculationInfo>, CalculationInfo> GetOverPaymentCalculationInfo;

        /// <summary>
        /// Стратегия для проведения при регистрации платежа в платежном модуле.
        /// </summary>
        public Func<long, string, Operation, ClientInfo, IBaseObject, bool, bool, IDbTransaction, string>
                CreatePaymentDocumentsStrategy;

        /// <summary>
        /// Стратегия для проведения проверки положительной оплаты на заблокированных для оплаты договорах.
        /// </summary>
        public Func<long, string> CheckPaymentSumStrategy;

        /// <summary>
        /// Регистрация без платежного поручения
        /// </summary>
        public Func<CommonMetadata, IDbTransaction, List<CalculationInfo>> CreateCalculationAfterPayment;

        /// <summary>
        /// Стратегия для расчете баланса(пересчете).
        /// </summary>
        public Action<long, decimal, decimal, IDbTransaction> RecalcClientBalanceStrategy;

        /// <summary>
        /// Стратегия для проведения документов при внутреннем перезачете.
        /// </summary>
        public Action<Operation, BaseDogovor, ClientInfo, IDbTransaction> CreateExchangeOperations;

        /// <summary>
        /// Синхронизация договора с Singleton-кешем по пополнениям
        /// </summary>
        public Action<BaseDogovor> SyncItemToGlobalContractsCache;

        /// <summary>
        /// Стратегия удаления клиентских пополнений из Singleton-кеша по пополнениям
        /// </summary>
        public Action<long> RemoveClientContractsFromGlobalContractsCache;

        /// <summary>
        /// Действия выполняемые в конце регистрации обращения.
        /// </summary>
        public Action<Request, InputRequest, ClientInfo, IDbTransaction> SetRequestFieldsStrategy;

        /// <summary>
        /// Заполнение внутренних параметров (из 1 поля Parameters) для платежных объектов
        /// </summary>
        public Action<Operation, List<PayTask>, List<CalculationInfo>, IDbTransaction> SetCustomMoneyObjectsParams;

        #endregion

        #region Статистика платежей

        /// <summary>
        /// Обновить статистику / платежу в  процессе регистрации объекта
        /// </summary>
        public Action<IBaseObject, List<IBaseObject>, DateTime, IDbTransaction> UpdatePaymentStatisticStrategy;

        #endregion

        /// <summary>
        /// The constructor is private, so the only instance comes from Instance. Every delegate
        /// field starts as null and stays null until something assigns it. Calling one that was
        /// never assigned throws NullReferenceException, so callers rely on each strategy being set
        /// up before use.
        /// </summary>
        private StrategyHelper()
        {
        }

        /// <summary>
        /// Получить экземпляр класса.
        /// </summary>
        public static StrategyHelper Instance => _instance ?? (_instance = new StrategyHelper());

        /// <summary>
        /// This factory lookup is keyed by a module id string. Like the other strategies, it is
        /// null until it is assigned.
        /// </summary>
        public Func<string, ContractItemsFactory> GetContractsItemsFactoryByModuleId;

        #region Public Methods
        /// <summary>
        /// Получить связанные с входящим звонком обращения и договоры.
        /// </summary>
        /// <param name="clientId">
        /// Идентификатор клиента.
        /// </param>
        /// <param name="tran">
        /// Транзакция.
        /// </param>
        /// <returns>
        /// Список обращений и договоров.
        /// </returns>
        public Tuple<BaseObjectTypes, RequestModuleDto, BaseContractModuleDto> GetClientsObjectsForCallLink(
                long clientId,
                IDbTransaction tran)
        {
            // Only requests in state New or Process count as open for call linking. Requests in
            // any other state are never offered to the binding strategy.
            var active = new List<RequestState> { RequestState.New, RequestState.Process };
            // Requests are sorted by last action date, newest first, so the most recently worked
            // request heads the list. Each one is turned into a module DTO here because the
            // binding strategy works only with DTO collections.
            var requests = new RequestItemsFactory()
                .GetClientRequests(clientId, null, active, null, RequestsOrderColumns.LastActionDate, SortModes.DESC)
                .Select(r => r.ToModuleDto())
                .ToList();
            // Because the constructor is private, Instance and this are the same object, so this
            // reads the same delegate field either way. The ordering mode goes in as the enum's
            // numeric value turned into a string, because the strategy takes its order type as a
            // string. The false flag and the null transaction are passed to the strategy
            // unchanged. The tran argument of this method is not handed on here.
            var clientsActualContracts = Instance
                .GetActualClientsContractsStrategy(
                    clientId, 
                    false, 
                    ((long)ContractSqlOrderTypes.AllActualForTelephony).ToString(), 
                    SortModes.DESC, 
                    null)
                .Select(r => r.ToModuleDtoBase()).ToList();
            // The final choice is left to the binding strategy. It gets both lists already ordered
            // newest first, and either list may be empty. The BaseObjectTypes item of the tuple
            // says which kind of object was picked. If no binding strategy is assigned, this call
            // throws NullReferenceException.
            var result = this.PhoneCallBindingStrategyByCollections(requests, clientsActualContracts);
            // The tuple comes back exactly as the strategy built it. If the strategy returns null,
            // this method returns null too.
            return result;
        }
        #endregion

    }
}
