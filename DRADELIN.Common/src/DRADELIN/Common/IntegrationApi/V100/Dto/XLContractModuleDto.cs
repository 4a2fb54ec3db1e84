using System;
using System.Collections.Generic;
using OBBELOR.Libs;
using DRADELIN.Base;
using DRADELIN.Base.AddServices;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Observers;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;

namespace DRADELIN.Common.IntegrationApi.V100.Dto
{
    /// <summary>
    /// Contract data sent over the integration interface; the defaults below keep strings non-null
    /// and dates at the system minimum when the source leaves them unset.
    /// </summary>
    public class XLContractModuleDto : BaseContractModuleDto
    {

        /// <summary>
        /// Ф.И.О. 
        /// </summary>
        public string PropertyOwnerFio { get; set; } = "";

        /// <summary>
        /// Value is copied as supplied; nothing in this class computes it.
        /// </summary>
        public decimal LostIncomeSt { get; set; }

        /// <summary>
        /// Дата следующего платежа
        /// </summary>
        public DateTime PaymentDateSt { get; set; }

        /// <summary>
        /// Дней до следующего платежа
        /// </summary>
        public long DaysToPaymentSt { get; set; }

        /// <summary>
        /// Количество дней просрочки
        /// </summary>
        public int OverdueDaysCountSt { get; set; }
        
        /// <summary>
        /// Пакет услуг - название
        /// </summary>
        public string PackTitle { get; set; }

        /// <summary>
        /// Дата окончательной дистанционной сделки
        /// </summary>
        public DateTime SecondLoanDate { get; set; } = DateTime2.MinSystemDate;

        /// <summary>
        /// Предыдущие Компании, где брали займы
        /// </summary>
        public string SecondLoanCompanies { get; set; } = "";

        /// <summary>
        /// Кто клиенту дал займы
        /// </summary>
        public string SecondLoanClient { get; set; } = "";

        /// <summary>
        /// Дата предварительно одобренной дистанционной сделки
        /// </summary>
        public DateTime SecondLoanDate2 { get; set; } = DateTime2.MinSystemDate;

        /// <summary>
        /// Предыдущие Компании, где брали займы
        /// </summary>
        public string SecondLoanCompanies2 { get; set; } = "";

        /// <summary>
        /// Кто клиенту дал займы
        /// </summary>
        public string SecondLoanClient2 { get; set; } = "";

        /// <summary>
        /// В период неснижения ставки
        /// </summary>
        public bool IsBanPeriod { get; set; }

        /// <summary>
        /// Тариф - название
        /// </summary>
        public string TarifTitleSt { get; set; }

        /// <summary>
        /// Тариф - срок
        /// </summary>
        public int TarifLen { get; set; }
        
        /// <summary>
        /// ПСК
        /// </summary>
        public double PSK { get; set; }

        /// <summary>
        /// Тариф - процент
        /// </summary>
        public double TarifPercent { get; set; }

        /// <summary>
        /// Продукт
        /// </summary>
        public string ProductInfo { get; set; }

        /// <summary>
        /// Дисконт
        /// </summary>
        public decimal DiscountRate { get; set; }

        /// <summary>
        /// Discount-rate figures for the current period; set by the caller.
        /// </summary>
        public decimal DRCurrentActivBeginSumSt { get; set; }

        public decimal DRCurrentActivEndSumSt { get; set; }
        
        public decimal DRCurrentPercentProfitSumSt { get; set; }

        /// <summary>
        /// Собственник залога
        /// </summary>
        public long PropertyOwnerId { get; set; }

        /// <summary>
        /// Поручители
        /// </summary>
        public List<long> GuarantorsIds { get; set; }

        /// <summary>
        /// Display strings for the guarantors; not linked by index to GuarantorsIds by anything in
        /// this class.
        /// </summary>
        public List<string> Guarantors { get; set; }

        /// <summary>
        /// Коды списка наблюдения из круговой проверки
        /// </summary>
        public string CircleCheckInfo_Codes { get; set; } = "";
        /// <summary>
        /// Заголовки списка наблюдения из круговой проверки
        /// </summary>
        public string CircleCheckInfo_Titles { get; set; } = "";

        /// <summary>
        /// Коды списка наблюдения из круговой проверки (из бюро 3 или 6 месяца)
        /// </summary>
        public string CircleCheckInfoDelta_Codes { get; set; } = "";
        /// <summary>
        /// Заголовки списка наблюдения из круговой проверки (из бюро 3 или 6 месяца)
        /// </summary>
        public string CircleCheckInfoDelta_Titles { get; set; } = "";

        /// <summary>
        /// Метод без доверенности
        /// </summary>
        public bool IsEmptyAttorney { get; set; }

        /// <summary>
        /// Change time taken before the contract was actualized; left at default(DateTime) when
        /// unset.
        /// </summary>
        public DateTime LastChangeTimeBeforeActualizationContract { get; set; }

        /// <summary>
        /// Внутренний код
        /// </summary>
        public string InternalCode { get; set; } = "";
        
        /// <summary>
        /// Уникальный ID в АИС ЦБРФ
        /// </summary>
        public string CBRFUniqueId { get; set; }

        /// <summary>
        /// Дата аннулирования заявки
        /// </summary>
        public DateTime ContractRejectDate { get; set; }

        /// <summary>
        /// Дата обращения взыскания на предмет залога
        /// </summary>
        public DateTime ContractCourtBeginDate { get; set; }

        /// <summary>
        /// Дата исключения из акта приема-передачи (выехала)
        /// </summary>
        public DateTime ContractCarExludeDate { get; set; }

        /// <summary>
        /// Процент скидки
        /// </summary>
        public double PercentDiscount { get; set; }

        #region Поля из документов договора

        /// <summary>
        /// Поле 1
        /// </summary>
        public string CollateralField1 { get; set; } = "";

        /// <summary>
        /// Поле 2
        /// </summary>
        public string CollateralField2 { get; set; } = "";
        
        /// <summary>
        /// Поле 3
        /// </summary>
        public string CollateralField3 { get; set; } = "";

        /// <summary>
        /// Поле 6
        /// </summary>
        public string CollateralField6 { get; set; } = "";

        /// <summary>
        /// Поле 7
        /// </summary>
        public string CollateralField7 { get; set; } = "";

        /// <summary>
        /// Поле 8
        /// </summary>
        public string CollateralField8 { get; set; } = "";

        #endregion Поля из документов договора

        #region Доп. поля

        /// <summary>
        /// Доп. поле 1
        /// </summary>
        public string SubAttr1 { get; set; } = "";

        /// <summary>
        /// Доп. поле 2
        /// </summary>
        public string SubAttr2 { get; set; } = "";

        /// <summary>
        /// Доп. поле 3
        /// </summary>
        public string SubAttr3 { get; set; } = "";

        #endregion Доп. поля

        #region Дополнительные значения из договора

        /// <summary>
        /// В залоге сумма
        /// </summary>
        public decimal OriginalContractSumSt { get; set; }

        /// <summary>
        /// В залоге проценты
        /// </summary>
        public decimal OriginalPercentSumSt { get; set; }

        /// <summary>
        /// Остаток базы
        /// </summary>
        public decimal BalanceBaseSumSt { get; set; }
        
        /// <summary>
        /// На депозите сумма
        /// </summary>
        public double DepositSummSt { get; set; }

        /// <summary>
        /// На депозите остаток
        /// </summary>
        public double DepositBalanceSt { get; set; }

        /// <summary>
        /// В Спецбоксе сумма
        /// </summary>
        public decimal BaseSumReserved { get; set; }

        /// <summary>
        /// Остаток счёта договора
        /// </summary>
        public decimal OperationBalanceSumSt { get; set; }

        /// <summary>
        /// Начислено сумма
        /// </summary>
        public decimal CurrentCalculationsDebitSumSt { get; set; }

        /// <summary>
        /// Итого обязательств сумма
        /// </summary>
        public decimal DebitTotalSumSt { get; set; }

        /// <summary>
        /// Основной долг сумма
        /// </summary>
        public decimal DebitBaseSumSt { get; set; }

        /// <summary>
        /// Проценты сумма
        /// </summary>
        public decimal DebitPercentSumSt { get; set; }
        
        /// <summary>
        /// Пени сумма
        /// </summary>
        public decimal DebitPenySumSt { get; set; }

        /// <summary>
        /// Доп. услуги сумма
        /// </summary>
        public decimal DebitAdditionalServicesSumSt { get; set; }

        /// <summary>
        /// Уплачено Основного долга
        /// </summary>
        public decimal PaydBaseSumSt { get; set; }

        /// <summary>
        /// Уплачено Процентов
        /// </summary>
        public decimal PaydPercentSumSt { get; set; }

        /// <summary>
        /// Уплачено Пени
        /// </summary>
        public decimal PaydPenySumSt { get; set; }
        
        /// <summary>
        /// Уплачено Штрафов
        /// </summary>
        public decimal PaydFineSumSt { get; set; }

        /// <summary>
        /// Уплачено Доп. услуг
        /// </summary>
        public decimal PaydAddServicesSumSt { get; set; }

        /// <summary>
        /// Уплачено Итого
        /// </summary>
        public decimal PaydTotalSumSt { get; set; }

        #endregion Дополнительные значения из договора

        #region Дополнительные значения из финсводки

        /// <summary>
        /// Financial summary figures, filled from outside this class.
        /// </summary>
        public decimal ProfitInSt { get; set; }

        public decimal ProfitOutSt { get; set; }

        public decimal TotalProfitSt { get; set; }

        /// <summary>
        /// Filled from outside this class like the other summary figures, not derived from the
        /// debit fields.
        /// </summary>
        public decimal TotalCloseSumSt { get; set; }

        #endregion Дополнительные значения из финсводки

        #region Лизинг
        
        /// <summary>
        /// Leasing amounts are whole numbers (long) while the appraised cost is decimal, so
        /// fractional parts are not carried in the long fields.
        /// </summary>
        public decimal CollateralAssessedCost { get; set; }        

        /// <summary>
        /// Amount of the purchase contract under leasing, kept as long.
        /// </summary>
        public long LeasingDKPSum { get; set; }

        /// <summary>
        /// Аванс копит
        /// </summary>
        public long LeasingAvansesSum { get; set; }

        /// <summary>
        /// Аванс был
        /// </summary>
        public long LeasingAvansesFirstPay { get; set; }

        /// <summary>
        /// ДКП сформированы
        /// </summary>
        public long LeasingDkpFormedSum { get; set; }

        /// <summary>
        /// Market amount for leasing, as a long; no rounding happens here.
        /// </summary>
        public long LeasingMarketSum { get; set; }

        /// <summary>
        /// Count of months over which the advance is built up.
        /// </summary>
        public long LeasingAvansesCountMonth { get; set; }

        /// <summary>
        /// Date of the leasing act; default(DateTime) when not set.
        /// </summary>
        public DateTime LeasingActDate { get; set; }

        /// <summary>
        /// Nullable, so a missing financing amount can be told apart from zero.
        /// </summary>
        public long? LeasingAmountOfFinancing { get; set; }
        #endregion Лизинг

        #region Платежный график

        /// <summary>
        /// Общая сумма по графику
        /// </summary>
        public decimal TotalSumByGraphSt { get; set; }

        /// <summary>
        /// База сумма по графику
        /// </summary>
        public decimal BaseSumByGraphSt { get; set; }

        /// <summary>
        /// Проценты сумма по графику
        /// </summary>
        public decimal PercentSumByGraphSt { get; set; }

        /// <summary>
        /// Последняя дата платежа
        /// </summary>
        public DateTime LastPaymentDateTime { get; set; }

        /// <summary>
        /// Amounts currently due under the schedule, split by component; this class does not check
        /// that the parts add up to the total.
        /// </summary>
        public decimal CurrentToPaymentBaseSumSt { get; set; }

        public decimal CurrentToPaymentPercentSumSt { get; set; }

        public decimal CurrentToPaymentPenySumSt { get; set; }

        public decimal CurrentToPaymentAdditionalServicesSumSt { get; set; }

        public decimal CurrentToPaymentTotalSumSt { get; set; }

        /// <summary>
        /// Principal plus interest currently due, supplied by the caller.
        /// </summary>
        public decimal CurrentToPaymentBaseAndPercentSumSt { get; set; }

        #endregion Платежный график

        #region Наблюдение за договором

        /// <summary>
        /// Dates of the circle check; default(DateTime) when no check has run.
        /// </summary>
        public DateTime CircleCheckChangedDate { get; set; }
        
        public DateTime CircleCheckLastDate { get; set; }
        
        /// <summary>
        /// Stop flags from the circle check watch lists and their delta.
        /// </summary>
        public bool CircleCheckInfo_StopFlag { get; set; }

        public bool CircleCheckInfoDelta_StopFlag { get; set; }

        /// <summary>
        /// Тип залога
        /// </summary>
        public CollateralTypes CollateralType { get; set; }

        /// <summary>
        /// Lazily evaluated sequences are serialized as they are enumerated; may be null.
        /// </summary>
        public IEnumerable<ActionInfo> DogovorActions { get; set; }

        #endregion Наблюдение за договором
        
        #region Интеграция Омега
        
        /// <summary>
        /// Обозначение момента, когда договор закрывается в учёте: ставится в МФО в 00:00
        /// </summary>
        public DateTime EndContractDateSt { get; set; }

        /// <summary>
        /// factClosedDate = max дата закрывающей операции
        /// Обозначение момента, когда договор закрывается для пользователей
        /// при полном погашении
        /// </summary>
        public DateTime FactClosedDate { get; set; }

        /// <summary>
        /// Marks a contract repaid by a payment schedule.
        /// </summary>
        public bool IsPaymentGraphContract { get; set; }

        /// <summary>
        /// Date the collateral was moved to sale.
        /// </summary>
        public DateTime MoveToRealisationDateSt { get; set; }
        
        #region Шоурумы

        /// <summary>
        /// Showroom sale figures; the sale sums are double while profit and expenses are decimal,
        /// so mixing them needs an explicit cast.
        /// </summary>
        public DateTime SaledDateSt { get; set; }

        public decimal InSalonSumSt { get; set; }

        public double SaleSummSt { get; set; }

        /// <summary>
        /// Sale income is a long, unlike the other sale amounts.
        /// </summary>
        public long SaleIncomeSt { get; set; }

        public decimal SaleProfitSt { get; set; }

        public decimal AutoExpensesSt { get; set; }

        public decimal OtherExpensesSt { get; set; }

        public double PreSaleSummSt { get; set; }

        #endregion
        
        /// <summary>
        /// Тип платежного графика
        /// </summary>
        public PaymentGraphTypes PaymentGraphType { get; set; }

        /// <summary>
        /// Значение 1
        /// </summary>
        public decimal PaymentGraphVal1St { get; set; }

        /// <summary>
        /// Значение 2
        /// </summary>
        public decimal PaymentGraphVal2St { get; set; }

        /// <summary>
        /// Если null - то означает что платежного графика пока нет
        /// </summary>
        public bool IsPaymentGraphNull { get; set; }

        /// <summary>
        /// Когда полностью погасим договор — сколько в этом месяце дней, добьём до `FullCloseMinMonth`
        /// </summary>
        public long FullCloseMinMonth { get; set; }

        /// <summary>
        /// ПДН клиента
        /// </summary>
        public decimal ClientPdnValue { get; set; }

        /// <summary>
        /// Юридический статус клиента
        /// </summary>
        public ClientLegalStatusTypes ClientLegalStatus { get; set; }

        /// <summary>
        /// Тип клиента
        /// </summary>
        public ClientLoyaltyStatusTypes ClientLoyaltyStatus { get; set; }

        /// <summary>
        /// Пол клиента
        /// </summary>
        public Gender ClientGender { get; set; }

        /// <summary>
        /// Дата рождения
        /// </summary>
        public DateTime ClientBirthday { get; set; }

        /// <summary>
        /// Names of managers who opened, signed and earn KPI on the contract.
        /// </summary>
        public string OpenedContractManagerName { get; set; }

        public string SignOpenContractManagerName { get; set; }

        public string KPIManagerName_1 { get; set; }

        public string KPIManagerName_2 { get; set; }

        public string KPIManagerName_3 { get; set; }

        #endregion Интеграция Омега

        #region Статусы документов

        /// <summary>
        /// Обращение, канал по которому пришло обращение
        /// </summary>
        public string ContractSource { get; set; }

        /// <summary>
        /// Состояние заявки: Рабочие/Отказные
        /// </summary>
        public string RequestWorkingState { get; set; }

        /// <summary>
        /// Состояние заявки: Рабочие/Отказные
        /// </summary>
        public string RequestRefuseState { get; set; }
        #endregion

        #region для отделов контроля
        /// <summary>
        /// Number of days the contract has been open.
        /// </summary>
        public long CountOpenedDaysSt { get; set; }
        #endregion

        #region для отдела контроля состояний

        /// <summary>
        /// States from the contract observer; may be null.
        /// </summary>
        public List<ObserverState> ObserverStates { get; set; }

        /// <summary>
        /// Last change times of observer states; default(DateTime) when unset.
        /// </summary>
        public DateTime ObserverStateLastChangeTime { get; set; }

        public DateTime ObserverOnStateLastChangeTime { get; set; }

        public DateTime ObserverOffStateLastChangeTime { get; set; }

        public DateTime ObserverLastActiveTime { get; set; }

        #endregion для отдела контроля состояний

        /// <summary>
        /// + Кол-во мес
        /// 
        /// Число
        /// </summary>
        public int TotalMonths { get; set; }

        #region Доп. услуги

        /// <summary>
        /// Маркетинговые услуги
        /// </summary>
        public List<ServicePriceItemDto> AddServices { get; set; }

        #endregion Доп. услуги

        /// <summary>
        /// Autocomplete text built as number and state, e.g. "A-15, Open"; a null part simply
        /// contributes nothing to the string.
        /// </summary>
        public override string AutoComplitString
        {
            get { return StringNumber + ", " + StateString; }
        }

        /// <summary>
        /// Client data flattened by XLClientHelper.ToDto; null when there is no client.
        /// </summary>
        public XLClientDto ClientDto { get; set; }

        /// <summary>
        /// Whether the observed object left the allowed territory.
        /// </summary>
        public ObserverLocationUsingTerritory OutOfUsingTerritory { get; set; }

        /// <summary>
        /// Identifier of the linked receivables record.
        /// </summary>
        public long AccountsReceivableId { get; set; }

        /// <summary>
        /// Сумма вознаграждения с продукта Сумма комиссии клиента.
        /// </summary>
        public decimal ClientComissionSumForPartnerDealSt { get; set; }

        /// <summary>
        /// Без НДС. Комиссия прочая.
        /// </summary>
        public decimal TransitComissionForPartnerDealSt { get; set; }

        /// <summary>
        /// Партнер Процент комиссии с продукта.
        /// </summary>
        public decimal PartnerComissionPercentForPartnerDealSt { get; set; }
        
        /// <summary>
        /// Партнер Сумма комиссии с продукта
        /// </summary>
        public decimal PartnerComissionSumForPartnerDealSt { get; set; }

        /// <summary>
        /// Брокер Процент комиссии с продукта.
        /// </summary>
        public decimal BrokerComissionPercentForPartnerDealSt { get; set; }

        /// <summary>
        /// Брокер Сумма комиссии с продукта
        /// </summary>
        public decimal BrokerComissionSumForPartnerDealSt { get; set; }

        /// <summary>
        /// Прибыль от сделки
        /// </summary>
        public decimal DealProfitForPartnerDealSt { get; set; }

        /// <summary>
        /// Names start as "" so the serialized value is never null unless set so.
        /// </summary>
        public string BrokerNameForPartnerDealSt { get; set; } = "";

        public string PartnerNameForPartnerDealSt { get; set; } = "";

        /// <summary>
        /// Текущий платеж
        /// </summary>
        public decimal ContractCurrentPaymentSt { get; set; }

        /// <summary>
        /// Корректное количество инвестиций по договору
        /// </summary>
        public long InvestedSumm { get; set; }

        /// <summary>
        /// Observer list identifiers as one string, "" by default.
        /// </summary>
        public string ObserverListIdentifiers { get; set; } = "";

        /// <summary>
        /// Приблизительная сумма реализации - Клиент ФИО
        /// </summary>
        public string RealisationClientFio { get; set; } = "";

        /// <summary>
        /// Defaults to the system minimum date when the state has not been updated.
        /// </summary>
        public DateTime UpdateContractStateDate { get; set; } = DateTime2.MinSystemDate;

    }
}
