namespace RennoLio
{
  using OBBELOR.Libs;
  using Tortalor.Aquilon2.Core;
  using Newtonsoft.Json;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using DRADELIN.Base;
  using DRADELIN.Base.Clients;
  using DRADELIN.Base.Common.CoreLink;
  using DRADELIN.Base.Common.Utils.Json;
  using DRADELIN.Base.Dogovors;
  using DRADELIN.Base.Investors;
  using DRADELIN.Base.Operations;
  using DRADELIN.Base.Utils;
  using DRADELIN.Common.Tarifs;

  /// <summary>
  /// Класс реализации функционала RennoLio
  /// </summary>
  public partial class Dogovor
  {
    public partial class CommissionContractInfo
    {
      /// <summary>
      /// Дата открытия договора
      /// </summary>
      public DateTime OpenedDate { get; set; } = DateTime2.MinSystemDate;

      /// <summary>
      /// Инициализирует новый экземпляр класса <see cref="CommissionContractInfo" />.
      /// </summary>
      public CommissionContractInfo()
      {
      }

      public string CalculationTypeTitle => this.GetCommissionCalculationTypeTitle(this.CalculationType);

      [JsonIgnore]
      public string CountMonthString
      {
        get
        {
          string ret = "";
          switch (this.PeriodType)
          {
            // дата договора
            case CommisionClosedPeriodType.CustomDate:
              // The CustomDate length is counted in whole months from OpenedDate to
              // FixedClosedDate (through BeforeDate). Other period types produce an empty string.
              ret = DRADELIN.Base.Utils.CommonTools.GetPeriodLengthString(DRADELIN.Base.Utils.CommonTools.MonthDifference(this.OpenedDate, this.BeforeDate), DRADELIN.Base.FinTech.PaymentGraph.PayPeriodType.Month, 0);
              break;

            // месяцы, указанные при редактировании договора
            case CommisionClosedPeriodType.Month:
              ret = DRADELIN.Base.Utils.CommonTools.GetPeriodLengthString(this.CountMonth, DRADELIN.Base.FinTech.PaymentGraph.PayPeriodType.Month, 0);
              break;

            case CommisionClosedPeriodType.TermLess:
              ret = "бессрочно";
              break;
          }

          return ret;
        }
      }

      /// <summary>
      /// Дата договора до
      /// </summary>
      [JsonIgnore]
      public DateTime BeforeDate
      {
        get
        {
          return this.GetBeforeDate(this.OpenedDate);
        }
      }

      /// <summary>
      /// Дата окончания договора от даты открытия
      /// </summary>
      public DateTime GetBeforeDate(DateTime openContractDate)
      {
        // MinSystemDate stands for "no end date". It is returned for TermLess, for Month with
        // CountMonth of 0 or less, and for any other type.
        DateTime ret = DateTime2.MinSystemDate;
        switch (this.PeriodType)
        {
          case CommisionClosedPeriodType.Month:
            if (this.CountMonth > 0)
            {
              ret = openContractDate.AddMonths(this.CountMonth);
            }
            break;

          case CommisionClosedPeriodType.CustomDate:
            ret = this.FixedClosedDate;
            break;
        }

        return ret;
      }

      /// <summary>
      /// Возвращает строку описания срока действия договора
      /// </summary>
      /// <param name="openContractDate"></param>
      /// <returns></returns>
      public string GetContractPeriodBefore(DateTime openContractDate)
      {
        string ret = "";
        DateTime beforeDate = GetBeforeDate(openContractDate);
      
        // Any end date not after MinSystemDate is shown as an open-ended term.
        if (beforeDate > DateTime2.MinSystemDate)
        {
          ret = beforeDate.ToString(DRADELIN.Base.Config.DefaultDateFormat);
        }
        else
        {
          ret = "бессрочный";
        }

        return ret;
      }

      /// <summary>
      /// Количество месяцев
      /// </summary>
      public int CountMonth = 1;

      /// <summary>
      /// Заранее рассчитанная на момент договора дата действия договора
      /// </summary>
      public DateTime FixedClosedDate { get; set; } = DateTime2.MinSystemDate;

      public string PeriodTypeTitle => GetPeriodTypeTitle(this.PeriodType);

      /// <summary>
      /// Получение названия метода начисления комиссии по значению
      /// </summary>
      /// <param name="val"></param>
      /// <returns></returns>
      public string GetCommissionCalculationTypeTitle(CommissionCalculationType val)
      {
        string ret = "";

        switch (val)
        {
          case CommissionCalculationType.FromFactSum:
            ret = "от фактической суммы";
            break;

          case CommissionCalculationType.FromMinimalSum:
            ret = "от минимальной суммы";
            break;

          default:
            ret = "неизвестно";
            break;
        }
        return ret;
      }

      /// <summary>
      /// Способ начисления комиссии
      /// </summary>
      public string CommissionProfitTypeString
      {
        get
        {
          string ret = "";
          switch (this.ProfitType)
          {
            case Dogovor.CommissionProfitType.Percent:
              ret = "% от суммы, " + this.ComissionValue + "%";
              break;

            case Dogovor.CommissionProfitType.FixSum:
              ret = "фикс. сумма, " + DRADELIN.Base.Utils.CommonTools.FormatSumm(this.ComissionValue) + "р.";
              break;

            case Dogovor.CommissionProfitType.DeltaSum:
              ret = "разница П и С";
              break;

            default:
              ret = "неизвестно";
              break;
          }
          return ret;
        }
      }

      /// <summary>
      /// Способ начисления комиссии (полное описание)
      /// </summary>
      public string CommissionProfitTypeString_Full
      {
        get
        {
          string ret = "";
          switch (this.ProfitType)
          {
            case Dogovor.CommissionProfitType.Percent:
              ret = this.ComissionValue + "% от суммы";
              break;

            case Dogovor.CommissionProfitType.FixSum:
              ret = DRADELIN.Base.Utils.CommonTools.FormatSumm(this.ComissionValue);
              break;

            case Dogovor.CommissionProfitType.DeltaSum:
              ret = "разница между ценой продажи ТС и согласованной стоимостью";
              break;

            default:
              ret = "неизвестно";
              break;
          }
          return ret;
        }
      }

      /// <summary>
      /// Название способа начисления комиссии
      /// </summary>
      /// <param name="val"></param>
      /// <returns></returns>
      public static string GetCommissionProfitTypeTitle(CommissionProfitType val)
      {
        string ret = "";

        switch (val)
        {
          case CommissionProfitType.Percent:
            ret = "процент от суммы";
            break;

          case CommissionProfitType.FixSum:
            ret = "фикс. сумма";
            break;

          case CommissionProfitType.DeltaSum:
            ret = "разница П и С";
            break;

          default:
            ret = "неизвестно";
            break;
        }
        return ret;
      }

      /// <summary>
      /// Название типа срока действия договора
      /// </summary>
      /// <param name="val"></param>
      /// <returns></returns>
      public static string GetPeriodTypeTitle(CommisionClosedPeriodType val)
      {
        string ret = "";

        // CustomDate has no case here, so it is shown as "неизвестно".
        switch (val)
        {
          case CommisionClosedPeriodType.Month:
            ret = "месяц";
            break;

          case CommisionClosedPeriodType.TermLess:
            ret = "бессрочный";
            break;

          default:
            ret = "неизвестно";
            break;
        }
        return ret;
      }
    }

    /// <summary>
    /// Информация о реализации залогового авто
    /// </summary>
    public class SaleInfo : CoreValues
    {
      /// <summary>
      /// Id клиента, который покупает авто
      /// </summary>
      private const int CLIENT_ID = 107;

      /// <summary>
      /// Кто продал
      /// </summary>
      public User PreSaleManager
      {
        get
        {
          return this._contract.GetContractUser("preSaleManagerId", true);
        }
        set
        {
          this.SetProperty("preSaleManagerId", value.ID);
        }
      }

      /// <summary>
      /// Комментарий менеджера, который продал залоговое ТС.
      /// </summary>
      public string PreSaleComment
      {
        get
        {
          return this.GetStringPropertyValue("presale_comment");
        }
        set
        {
          this.SetProperty("presale_comment", value);
        }
      }

      /// <summary>
      /// Сумма продажи
      /// </summary>
      public double SaleSumm
      {
        get
        {
          return this.GetDoublePropertyValue("sale_summ");
        }
        set
        {
          this.SetProperty("sale_summ", value);
        }
      }

      /// <summary>
      /// Сумму продажи ТС (согласованная сторонами) при закрытии договора (указывается в договоре купли-продажи)
      /// </summary>
      public long DogovorSaleSumm
      {
        get
        {
          return this.GetDogovorSaleSumm();
        }
        set
        {
          this.SetProperty("saledDogovorCost", value);
        }
      }

      private long GetDogovorSaleSumm()
      {
        long result = this.GetLongPropertyValue("saledDogovorCost");
        // When no agreed sum is stored, SaleSumm is used instead. Convert.ToInt64 rounds to the
        // nearest whole number, with halves going to even.
        if (result <= 0)
        {
          return Convert.ToInt64(this.SaleSumm);
        }
        return result;
      }

      /// <summary>
      /// Сумма первоначального взноса по кредиту
      /// </summary>
      public double FirstPaySumm
      {
        get
        {
          return this.GetDoublePropertyValue("kp_firstpay");
        }
        set
        {
          this.SetProperty("kp_firstpay", value);
        }
      }

      public string CreditBankName
      {                                                           
        get
        {                                                                                               
          return this.GetStringPropertyValue("kp_bankname");
        }
        set
        {
          this.SetProperty("kp_bankname", value);
        }
      }

      /// <summary>
      /// Это - кредит?
      /// </summary>
      public bool IsCredit
      {
        get
        {
          return this.GetBoolPropertyValue("kp_flag_bank");
        }
        set
        {
          this.SetProperty("kp_flag_bank", value);
        }
      }

      /// <summary>
      /// Комментарий менеджера, который завершил продажу
      /// </summary>
      public string SaleComment
      {
        get
        {
          return this.GetStringPropertyValue("sale_comment");
        }
        set
        {
          this.SetProperty("sale_comment", value);
        }
      }

      /// <summary>
      /// Дата продажи залогового ТС
      /// </summary>
      public DateTime SaledDate
      {
        get
        {
          return this.GetDatePropertyValue("saled_auto_date");
        }
        set
        {
          this.SetProperty("saled_auto_date", value);
        }
      }

      /// <summary>
      /// Менеджер, который реализовал залоговый автомобиль
      /// </summary>
      public User SaledManager
      {
        get
        {
          return this._contract.GetContractUser("dov_technik_code", true);
        }
        set
        {
          // Null is stored as -1, so clearing the manager never throws. PreSaleManager's setter,
          // by contrast, reads value.ID without a null check.
          this.SetProperty("dov_technik_code", (value == null) ? -1 : value.ID);
        }
      }

      /// <summary>
      /// Менеджер, который реализовал залоговый автомобиль (для ДКП)
      /// </summary>
      public long DKPManagerId
      {
        get
        {
          return this.GetDKPManagerId();
        }
        set
        {
          this.SetProperty("dkpManagerId", value);
        }
      }

      private long GetDKPManagerId()
      {
        long ret = this.GetLongPropertyValue("dkpManagerId");
        // Falls back to the SaledManager ID when no DKP manager was set. This returns 0 or less
        // when neither is set.
        if (ret <= 0 && this.SaledManager != null)
        {
          ret = this.SaledManager.ID;
        }

        return ret;
      }

      /// <summary>
      /// Менеджер, который реализовал залоговый автомобиль (для ДКП)
      /// </summary>
      public User DKPManager
      {
        get
        {
          return DRADELIN.Base.Users.UserItemsFactory.Instance.GetUser(this.DKPManagerId);
        }
      }

      /// <summary>
      /// Id клиента, который покупает авто
      /// </summary>
      public long ClientId
      {
        get
        {
          return this.GetLongPropertyValue(SaleInfo.CLIENT_ID);
        }
        set
        {
          this.SetProperty(SaleInfo.CLIENT_ID, value);
        }
      }

      /// <summary>
      /// Получатель средств по договору реализации (выбранный в ДОГОВОР)
      /// Клиент, которому переходит право собственности
      /// </summary>
      public long RealisationCompanyId
      {
        get
        {
          return this.GetLongPropertyValue("RealisationCompanyId");
        }
        set
        {
          this.SetProperty("RealisationCompanyId", value);
        }
      }

      /// <summary>
      /// Получатель средств по договору реализации (текст)
      /// Новый собственник - человек
      /// </summary>
      public string RealisationClientFio
      {
        get
        {
          return this.GetStringPropertyValue("RealisationClientFio");
        }
        set
        {
          this.SetProperty("RealisationClientFio", value);
        }
      }

      protected ClientInfo _client;

      public ClientInfo Client
      {
        get
        {
          // The client is loaded once, on first access. The cache is not cleared when ClientId
          // changes.
          if (_client == null && ClientId > 0)
          {
            _client = new ClientItemsFactory().GetById(ClientId);
          }
          return _client;
        }
        set
        {
          _client = value;
        }
      }

      /// <summary>
      /// Номер договора реализации
      /// </summary>
      public string SaleDogNumber
      {
        get
        {
          return this.GetStringPropertyValue("RealisationContractNumber");
        }
        set
        {
          this.SetProperty("RealisationContractNumber", value);
        }
      }

      /// <summary>
      /// Сумма процентов по договору реализации
      /// </summary>
      public decimal RealisationAvanses
      {
        get
        {
          return this.GetDecimalPropertyValue("RealisationAvansesSumSt");
        }
        set
        {
          this.SetProperty("RealisationAvansesSumSt", value);
        }
      }

      /// <summary>
      /// Перволачальная цена из ТИС.Торги
      /// </summary>
      public long TorgiFirstCost
      {
        get
        {
          return this.GetTorgiFirstCost();
        }
        set
        {
          this.SetProperty("torgiFirstCost", value);
        }
      }

      private long GetTorgiFirstCost()
      {
        long firstCost = this.GetLongPropertyValue("torgiFirstCost");
        // Falls back to the collateral assessed cost when no first price from the trading side is
        // stored.
        if (firstCost <= 0)
        {
          return Convert.ToInt64(this.GetDecimalPropertyValue("CollateralAssessedCost"));
        }
        return firstCost;
      }

      /// <summary>
      /// Ответсвенный менеджер со стороны ТИС.Торги
      /// </summary>
      public string TorgiUser2
      {
        get
        {
          return this.GetStringPropertyValue("torgiUser2");
        }
        set
        {
          this.SetProperty("torgiUser2", value);
        }
      }

      /// <summary>
      /// Доп. информация об ответсвенном менеджере со стороны ТИС.Торги
      /// </summary>
      public string TorgiUser3
      {
        get
        {
          return this.GetStringPropertyValue("torgiUser3");
        }
        set
        {
          this.SetProperty("torgiUser3", value);
        }
      }

      /// <summary>
      /// Минимальная цена продажи - из формы "Выставление в ТИС"
      /// </summary>
      public long MinSaleSumm
      {
        get
        {
          return this.GetLongPropertyValue("minSalePrice");
        }
        set
        {
          this.SetProperty("minSalePrice", value);
        }
      }

      /// <summary>
      /// Дополнительные услуги в договоре реализации договоре при реализации заложенного ТС
      /// </summary>
      public List<DRADELIN.Base.AddServices.ServicePriceItem> SaleAdditionalServices
      {
        get
        {
          // A missing or empty JSON value yields an empty list. Edits made to the returned list
          // are not saved until the list is assigned back through the setter.
          if (_saleAdditionalServices == null)
          {
            _saleAdditionalServices = SaleAdditionalServicesJson?.Deserialize<List<DRADELIN.Base.AddServices.ServicePriceItem>>(DRADELIN.Base.Config.JsonDateFormatSettings) ?? new List<DRADELIN.Base.AddServices.ServicePriceItem>();
          }
          return _saleAdditionalServices;
        }
        set
        {
          _saleAdditionalServices = value;
          SaleAdditionalServicesJson = this._saleAdditionalServices.Serialize<List<DRADELIN.Base.AddServices.ServicePriceItem>>(DRADELIN.Base.Config.JsonDateFormatSettings);
        }
      }

      /// <summary>
      /// Информация о дополнительных услугах в договоре реализации в формате JSON. Получение/добавление
      /// </summary>
      private string SaleAdditionalServicesJson
      {
        get
        {
          return this.GetStringPropertyValue(nameof(SaleAdditionalServicesJson));
        }
        set
        {
          this.SetProperty(nameof(SaleAdditionalServicesJson), value);
        }
      }

      #region Характеристики предварительной покупки

      /// <summary>
      /// Сумма предварительной продажи ТС
      /// </summary>
      public double PreSaleSumm
      {
        get
        {
          return this.GetDoublePropertyValue("presale_summ");
        }
        set
        {
          this.SetProperty("presale_summ", value);
        }
      }

      #endregion

      private DRADELIN.Base.Dogovors.BaseDogovor _contract;
      private List<DRADELIN.Base.AddServices.ServicePriceItem> _saleAdditionalServices;

      public SaleInfo(Item contractItem) : base(contractItem)
      {
        this._contract = new BaseDogovor(contractItem);
      }
      public bool SaleParamsValid
      {
        get
        {
          // A sale sum of zero is accepted; only a negative sum fails.
          return this.ClientId > 0 && this.SaledDate > DateTime2.MinSystemDate && this.SaleSumm >= 0;
        }
      }
    }

    /// <summary>
    /// Класс, аккуратно храняющий информацию о таблице списка договоров
    /// </summary>
    public class DogovorListInfo
    {
      public long Id;

      public bool IsBanPeriod;
      public bool IsPreferentialPeriod;
      public int DaysToPayment;
      public string StringNumber = "";
      public DateTime CreationDate = DateTime2.MinSystemDate;
      public DateTime ClosedDate = DateTime2.MinSystemDate;
      public DateTime PaymentDate = DateTime2.MinSystemDate;
      public DateTime BanPeriodDate = DateTime2.MinSystemDate;
      public int Tarif_CountPeriods;
      public string Tarif_Title = "";
      public double Tarif_PeriodPercent;
      public long EndDogovorSumm;
      public double EndPaymentsSumm;
      public long ClientId = -1;
      public string ClientFIO = "";
      public string Auto_PtsMarkaString = "";
      public string Auto_GosNumber = "";
      public long StateNumber;
      public string StateString = "";
      public DogovorFamily Family;
      public string FamilyName = "";
      public DogovorState State;
      public double KassaSumm = 0;
      public DateTime FactClosedDate = DateTime2.MinSystemDate;
      public DateTime FactCreationDate = DateTime2.MinSystemDate;
      public double CarSaleInfo_PreSaleSumm = 0;
      public double CarSaleInfo_SaleSumm = 0;
      public DateTime CarSaleInfo_SaledDate = DateTime2.MinSystemDate;
      public string DogovorWorker_LastName = "";
      public long SalonCountDays = 0;
      /// <summary>
      /// Флаг наличия свойства 132
      /// </summary>
      public bool Properties_132;

      public long FactSaleProfit = 0;
      public long KomissiaProfit = 0;
      public List<DRADELIN.Base.Flags.FlagInfo> DogovorFlags;
      public List<DRADELIN.Base.Actions.ActionInfo> DogovorActions;
    }

    public class RequestedDogs
    {
      public int state;
      public List<DogovorListInfo> data;
      public string error = "";
    }


    public class XLContractAddServicePrices
    {
      /// <summary>
      /// Доставка договора ИП (723)
      /// </summary>
      public decimal Service1 { get; set; }

      /// <summary>
      /// Доставка ТС
      /// </summary>
      public decimal Service2 { get; set; }

      /// <summary>
      /// Прочие услуги
      /// </summary>
      public decimal Service3 { get; set; }

      /// <summary>
      /// Смена замков
      /// </summary>
      public decimal Service4 { get; set; }

      /// <summary>
      /// Снятие агрегата
      /// </summary>
      public decimal Service5 { get; set; }

      /// <summary>
      /// Транспортировка на стоянку/сервис
      /// </summary>
      public decimal Service6 { get; set; }

      /// <summary>
      /// Привоз полиса автомобиля
      /// </summary>
      public decimal Service7 { get; set; }

      /// <summary>
      /// Информационное обслуживание по договору ГРН
      /// </summary>
      public decimal Service8 { get; set; }

      /// <summary>
      /// Расширенная ТИСЬ (724)
      /// </summary>
      public decimal Service9 { get; set; }

      /// <summary>
      /// Прямые расходы по договору ГРН
      /// </summary>
      public decimal Service10 { get; set; }

      /// <summary>
      /// Вызов ГИБДД без ДТП
      /// </summary>
      public decimal Service11 { get; set; }
    }

    public class XLContractOtherFields
    {
      public string RfmOperationType { get; set; } = "";
      public string RfmOperationQualification { get; set; } = "";
    }

    /// <summary>
    /// Информация по продлению договора
    /// </summary>
    public class ContractPreviousSimpleData
    {
      /// <summary>
      /// Сумма договора
      /// </summary>
      public long ContractSum { get; set; }

      /// <summary>
      /// Сумма платежа
      /// </summary>
      public double PaymentSum { get; set; }

      /// <summary>
      /// Минимальный устраивающий удовлетворяющий платеж
      /// </summary>
      public double MinPay { get; set; }
    }

    /// <summary>
    /// Инфо орпродлении за день
    /// </summary>
    public class SimpleOperationInfo
    {
      /// <summary>
      /// Дата
      /// </summary>
      public DateTime Date { get; set; } = DateTime2.MinSystemDate;

      /// <summary>
      /// Тип операции
      /// </summary>
      public OperationTypes OperationType { get; set; }

      /// <summary>
      /// Cумма на начало дня
      /// </summary>
      public double DaylySum { get; set; }

      /// <summary>
      /// Данные по продлению на этот день с прописанными суммами за день
      /// </summary>
      public List<ExtendWithOperationInfo> ExtendInfo { get; set; } = new List<ExtendWithOperationInfo>();

      /// <summary>
      /// Cумма, вносимая в период пролонгации
      /// </summary>
      public double OperationSum { get; set; }

      /// <summary>
      /// Cумма, вносимая в период пролонгации
      /// </summary>
      public double AvanceSum { get; set; }

      /// <summary>
      /// Дата начала периода
      /// </summary>
      public DateTime ExtendFromDate { get; set; } = DateTime2.MinSystemDate;

      /// <summary>
      /// Дата окончания периода
      /// </summary>
      public DateTime ExtendToDate { get; set; } = DateTime2.MinSystemDate;
    }

    public class ExtendWithOperationInfo
    {
      /// <summary>
      /// Операция
      /// </summary>
      public Operation Operation { get; set; }

      /// <summary>
      /// Пролонгация
      /// </summary>
      public ProlongationInfo Extend { get; set; }

      /// <summary>
      /// Процентная сумма
      /// </summary>
      public double Sum { get; set; }

    }

    /// <summary>
    /// Основной класс реализации
    /// закладок
    /// загруженных договоров
    /// </summary>
    public partial class DogovorInfo : BaseDogovor
    {
      /// <summary>
      /// Способ оплаты комиссии
      /// </summary>
      private CommissionContractInfo _commisionContractValues;

      /// <summary>
      /// Дополнительная информация по договору
      /// </summary>
      private XLContractOtherFields _contractOtherFields;

      private List<DRADELIN.Base.Observers.ObserverState> _observerStates;

      protected List<DRADELIN.Base.Actions.Action> _dogovorActions;

      protected Comments _dogComments;

      protected SaleInfo _carSaleInfo;

      protected List<InvestorSumm> _investorSummList;

      protected Prolongations _prolongationsInfo;

      protected Prolongations _avanses;

      protected ClientInfo _propertyOwner;

      protected Tarif _tarif;


      #region Свойства договора реализации и комиссии

      /// <summary>
      /// Код группы, к которой относится заём
      /// </summary>
      public string ContractProductCode
      {
        get
        {
          return this.GetStringPropertyValue("ContractProductCode");
        }
        set
        {
          this.SetProperty("ContractProductCode", value);
        }
      }

      /// <summary>
      /// Дата отказа клиента
      /// </summary>
      public DateTime ContractRejectDate
      {
        get
        {
          return this.GetDateTimePropertyValue("ContractRejectDate");
        }
        set
        {
          this.SetProperty("ContractRejectDate", value);
        }
      }

      /// <summary>
      /// Начало судебного процесса
      /// </summary>
      public DateTime ContractCourtBeginDate
      {
        get
        {
          return this.GetDateTimePropertyValue("ContractCourtBeginDate");
        }
        set
        {
          this.SetProperty("ContractCourtBeginDate", value);
        }
      }

      /// <summary>
      /// Дата исключения ТС
      /// </summary>
      public DateTime ContractCarExludeDate
      {
        get
        {
          return this.GetDateTimePropertyValue("ContractCarExludeDate");
        }
        set
        {
          this.SetProperty("ContractCarExludeDate", value);
        }
      }

      /// <summary>
      /// Размер транзитной комиссии. Действует для "Договора партнера"
      /// </summary>
      public decimal TransitComissionForPartnerDealSt
      {
        get
        {
          return this.GetDecimalPropertyValue("TransitComissionForPartnerDealSt");
        }
        set
        {
          this.SetProperty("TransitComissionForPartnerDealSt", value);
        }
      }

      /// <summary>
      /// Размер клиентской комиссии. Действует для "Договора партнера"
      /// </summary>
      public decimal ClientComissionSumForPartnerDealSt
      {
        get
        {
          return this.GetDecimalPropertyValue("ClientComissionSumForPartnerDealSt");
        }
        set
        {
          this.SetProperty("ClientComissionSumForPartnerDealSt", value);
        }
      }

      /// <summary>
      /// Процент вознаграждения для партнера. Действует для Агентского договора (поручения, комиссии) и договора партнера ГРН
      /// </summary>
      public decimal PartnerComissionPercentForPartnerDealSt
      {
        get
        {
          return this.GetDecimalPropertyValue("PartnerComissionPercentForPartnerDealSt");
        }
        set
        {
          this.SetProperty("PartnerComissionPercentForPartnerDealSt", value);
        }
      }

      /// <summary>
      /// Сумма вознаграждения для партнера. Действует для "Договора партнера"
      /// </summary>
      public decimal PartnerComissionSumForPartnerDealSt
      {
        get
        {
          return this.GetDecimalPropertyValue("PartnerComissionSumForPartnerDealSt");
        }
        set
        {
          this.SetProperty("PartnerComissionSumForPartnerDealSt", value);
        }
      }

      /// <summary>
      /// Процент вознаграждения для брокера
      /// </summary>
      public decimal BrokerComissionPercentForPartnerDealSt
      {
        get
        {
          return this.GetDecimalPropertyValue("BrokerComissionPercentForPartnerDealSt");
        }
        set
        {
          this.SetProperty("BrokerComissionPercentForPartnerDealSt", value);
        }
      }

      /// <summary>
      /// Сумма вознаграждения для брокера. Действует для "Договор ДКП"
      /// </summary>
      public decimal BrokerComissionSumForPartnerDealSt
      {
        get
        {
          return this.GetDecimalPropertyValue("BrokerComissionSumForPartnerDealSt");
        }
        set
        {
          this.SetProperty("BrokerComissionSumForPartnerDealSt", value);
        }
      }

      /// <summary>
      /// Сумма прибыли по сделке
      /// Для Агентского договора (поручения, комиссии) и договора партнера ГРН
      /// </summary>
      public decimal DealProfitForPartnerDealSt
      {
        get
        {
          return this.GetDecimalPropertyValue("DealProfitForPartnerDealSt");
        }
        set
        {
          this.SetProperty("DealProfitForPartnerDealSt", value);
        }
      }

      /// <summary>
      /// ФИО Брокера
      /// </summary>
      public string BrokerNameForPartnerDealSt
      {
        get
        {
          return this.GetStringPropertyValue("BrokerNameForPartnerDealSt");
        }
        set
        {
          this.SetProperty("BrokerNameForPartnerDealSt", value);
        }
      }

      /// <summary>
      /// Название компании партнера
      /// </summary>
      public string PartnerNameForPartnerDealSt
      {
        get
        {
          return this.GetStringPropertyValue("PartnerNameForPartnerDealSt");
        }
        set
        {
          this.SetProperty("PartnerNameForPartnerDealSt", value);
        }
      }

      /// <summary>
      /// Сумма текущего актива на начало периода
      /// </summary>
      public decimal DRCurrentActivBeginSumSt
      {
        get
        {
          return this.GetDecimalPropertyValue("DRCurrentActivBeginSumSt");
        }
        set
        {
          this.SetProperty("DRCurrentActivBeginSumSt", value);
        }
      }

      /// <summary>
      /// Сумма текущего актива на конец периода
      /// </summary>
      public decimal DRCurrentActivEndSumSt
      {
        get
        {
          return this.GetDecimalPropertyValue("DRCurrentActivEndSumSt");
        }
        set
        {
          this.SetProperty("DRCurrentActivEndSumSt", value);
        }
      }

      /// <summary>
      /// Сумма текущего процентного дохода
      /// </summary>
      public decimal DRCurrentPercentProfitSumSt
      {
        get
        {
          return this.GetDecimalPropertyValue("DRCurrentPercentProfitSumSt");
        }
        set
        {
          this.SetProperty("DRCurrentPercentProfitSumSt", value);
        }
      }

      #endregion

      #region Прочие информационные характеристики

      /// <summary>
      /// Дата ожидания оплаты от банка клиента
      /// </summary>
      public DateTime ClientBankPaymentAwaitDate
      {
        get
        {
          return this.GetDateTimePropertyValue("ClientBankPaymentAwaitDate");
        }
        set
        {
          this.SetProperty("ClientBankPaymentAwaitDate", value);
        }
      }

      #endregion

      /// <summary>
      /// Комиссия "до договора"
      /// </summary>
      public CommissionContractInfo CommisionContractValues
      {
        get
        {
          if (this._commisionContractValues == null)
          {
            string commissionValuesStr = this.GetStringPropertyValue("CommisionValues");
            if (String.IsNullOrEmpty(commissionValuesStr))
            {
              this._commisionContractValues = new CommissionContractInfo();
            }
            else
            {
              // The cache is filled only once, so later changes to the stored JSON are not seen by
              // this instance. Assigning through the setter stores the JSON but leaves the cached
              // object as it was.
              this._commisionContractValues = JsonConvert.DeserializeObject(commissionValuesStr, typeof(CommissionContractInfo), DRADELIN.Base.Config.JsonDateFormatSettings) as CommissionContractInfo;
            }
          }

          return this._commisionContractValues;
        }
        set
        {
          // Null is stored as an empty string. The getter then reads that back as a new
          // CommissionContractInfo with default values.
          if (value == null)
          {
            SetProperty("CommisionValues", "");
            return;
          }
          SetProperty("CommisionValues", JsonConvert.SerializeObject(value, DRADELIN.Base.Config.JsonDateFormatSettings));
        }
      }

      /// <summary>
      /// Валидирует расчет процентов для Билета (на дату)
      /// </summary>
      /// <param name="calcThirdPercentPeriod">Учитывать начисленные процентные периоды? (Ставка итого)</param>
      /// <param name="endDate">Конец периода расчета</param>
      /// <param name="countUsingDays">Количество дней использования жд</param>
      /// <param name="countDaysInOverdue">Количество дней в просрочке</param>
      /// <param name="inPeriodPercentSum">Количество процентов займа</param>
      /// <param name="inPeriodPercentLegalSum">Количество процентов в исковом периоде</param>
      /// <param name="inPeriodPercentAfterLegalSum">Количество процентов после иска</param>
      public void CalculatePercentForBiletByDate(
        bool calcThirdPercentPeriod,
        DateTime endDate,
        out int countUsingDays,
        out int countDaysInOverdue,
        out double inPeriodPercentSum,
        out double inPeriodPercentLegalSum,
        out double inPeriodPercentAfterLegalSum)
      {
        endDate = endDate.Date;

        inPeriodPercentSum = 0;
        inPeriodPercentLegalSum = 0;
        inPeriodPercentAfterLegalSum = 0;
        countUsingDays = 0;
        countDaysInOverdue = 0;

        var thirdPercent = 0.01;
        // Interest-bearing days end at CreationDate plus Tarif.CountPeriods days; later days count
        // as overdue. Example: created on the 1st with 30 periods gives a limit of the 31st, so
        // the 32nd is the first overdue day.
        var countUsingDaysLimit = this.CreationDate.AddDays(Tarif.CountPeriods);

        // UseStrongZaymPeriod "1" pulls the limit back one day, while OneDayPlusToPaymentDate
        // pushes it forward one day. When both apply, they cancel out.
        if (UseStrongZaymPeriod == "1")
        {
          countUsingDaysLimit = countUsingDaysLimit.AddDays(-1);
        }

        if (this.OneDayPlusToPaymentDate)
        {
          countUsingDaysLimit = countUsingDaysLimit.AddDays(1);
        }

        // The day loop runs to FactClosedDate when the contract has a fact closing date and is
        // not PARTLY_RETURN; otherwise it runs to endDate. It still stops at endDate either way,
        // so the count never passes the requested date.
        var managerDate = endDate;
        if (this.FactClosedDate > DateTime2.MinSystemDate && this.State != DogovorState.PARTLY_RETURN)
        {
          managerDate = this.FactClosedDate;
        }
        DateTime curDate;

        // Both CreationDate and the last date count as days of use. Example: from the 1st to the
        // 10th gives countUsingDays = 10.
        for (curDate = this.CreationDate.Date; curDate <= managerDate; curDate = curDate.AddDays(1))
        {
          if (curDate > endDate)
          {
            break;
          }


          countUsingDays++;

          if (curDate > countUsingDaysLimit)
          {
            countDaysInOverdue++;
          }
        }


        // A daily rate of zero or less would give zero interest without any sign of it, so the
        // method throws instead. The counters have already been set by this point, but the out
        // sums are still 0.
        if (this.Tarif.NotRoundFloatDogovorDaylyPay <= 0)
        {
          throw (new Exception("для договора не указана ставка в день: id:" + this.ID + ", number: " + this.StringNumber));
        }

        // Only days up to the limit earn the normal daily rate; overdue days are left out of
        // inPeriodPercentSum. Example: 40 days used, 8 overdue, rate 100 gives 32 * 100 = 3200.
        var countDaysPercent = countUsingDays - countDaysInOverdue;
        inPeriodPercentSum = Math.Round((countDaysPercent * this.Tarif.NotRoundFloatDogovorDaylyPay), 0);
        // Overdue days beyond the first 30 move into the third period. That period uses
        // thirdPercent percent of DogovorSumm per day instead of the legal daily rate. Example: 45
        // overdue days, sum 100000 gives 15 * 100000 * 0.01 / 100 = 150.
        if (countDaysInOverdue > 30)
        {
          inPeriodPercentLegalSum = Math.Round((30 * this.Tarif.NotRoundFloatDogovorLegalPeriodDaylyPay), 0);

          if (thirdPercent > 0 && calcThirdPercentPeriod)
          {
            // Процент третьего периода
            inPeriodPercentAfterLegalSum = Math.Round(((countDaysInOverdue - 30) * this.Tarif.DogovorSumm * thirdPercent / 100), 0);
          }
        }
        else
        {
          inPeriodPercentLegalSum = Math.Round((countDaysInOverdue * this.Tarif.NotRoundFloatDogovorLegalPeriodDaylyPay), 0);
        }

        // Both legal-period sums are set to 0 here, whatever the branches above computed, so
        // callers only ever receive 0 for them.
        inPeriodPercentLegalSum = 0;
        inPeriodPercentAfterLegalSum = 0;
      }

      public DogovorInfo(Item dogovor) : base(dogovor)
      {
      }

      /// <summary>
      /// Получить список расчетов по процентам для договора. <br/>
      /// Cписок расчетов используется для экспорта в эксель.
      /// </summary>
      /// <returns></returns>
      public List<SimpleOperationInfo> GetPercentCalculationsForExport(DateTime endDate, List<DRADELIN.Base.Operations.Operation> contractOperations)
      {
        // Operations are sorted by AccountingDate so that FirstOrDefault below matches the
        // earliest unprocessed prolongation operation on each day.
        contractOperations = contractOperations.OrderBy(x => x.AccountingDate).ToList();
        List<SimpleOperationInfo> ret = new List<SimpleOperationInfo>();
        SimpleOperationInfo info = null;
        // Rows are built only when RegKey equals this exact value; for any other key the method
        // returns an empty list.
        if (DRADELIN.Base.Config.RegKey == "00000000-0000-0000-0000-000000000000")
        {
          // The IsProcessed flags are reset so that repeated calls on the same ProlongationsInfo
          // list can match prolongations again. Operation flags are not reset, so an operations
          // list reused across calls stays marked.
          this.ProlongationsInfo.PList.ForEach(x => x.IsProcessed = false);
          info = new SimpleOperationInfo();
          info.OperationType = OperationTypes.OpenContract;
          info.DaylySum = 0;
          info.Date = this.CreationDate;

          ret.Add(info);

          // A closing date before endDate cuts the export short at FactClosedDate.
          if (this.FactClosedDate > DateTime2.MinSystemDate && this.FactClosedDate < endDate)
          {
            endDate = this.FactClosedDate;
          }

          double dayToDayPercent = this.Tarif.NotRoundFloatDogovorDaylyPay;

          // The GIVING row covers CreationDate with a sum of 0. Daily interest rows start on the
          // next day, and every day adds the unrounded daily rate to the running sum.
          DateTime current = this.CreationDate.AddDays(1);
          double sum = 0;
          // The loop compares full DateTime values. A time part on endDate or on the prolongation
          // and closing dates would change which days match.
          while (current <= endDate)
          {
            info = new SimpleOperationInfo();
            info.Date = current;
            info.OperationType = OperationTypes.PeriodPay;
            info.DaylySum = dayToDayPercent;
            sum += dayToDayPercent;

            // Several prolongations may fall on the same day. Each one found is marked processed,
            // so the loop moves on to the next and ends when none are left.
            var prolongation = this.ProlongationsInfo.PList.FirstOrDefault(x => !x.IsProcessed && x.ActionDate == current);
            while (prolongation != null)
            {
              prolongation.IsProcessed = true;
              info.OperationType = OperationTypes.ExtendContract;
              // A prolongation row takes all interest accrued since the last prolongation or
              // return, and the running sum is then reset to 0. When there are several
              // prolongations on one day, the later ones get a sum of 0.
              info.OperationSum = sum;
              info.ExtendFromDate = prolongation.ProngationDate;
              info.ExtendToDate = prolongation.ProlongationToDate;
              sum = 0;

              // AvanceSum holds interest for the gap between the action date and the prolongation
              // date, excluding both end days. It is positive when the action came late and
              // negative when it came early. Example: for a gap of 5 days by
              // GetCountDaysBeetwenDates, with rate 100, the value is (5 - 1) * 100 = 400.
              if (prolongation.ActionDate != prolongation.ProngationDate)
              {
                int days = 0;
                if (prolongation.ActionDate > prolongation.ProngationDate)
                {
                  days = DateTools.GetCountDaysBeetwenDates(prolongation.ProngationDate, prolongation.ActionDate) - 1;
                  info.AvanceSum = days * dayToDayPercent;
                }
                else if (prolongation.ActionDate < prolongation.ProngationDate)
                {
                  days = DateTools.GetCountDaysBeetwenDates(prolongation.ActionDate, prolongation.ProngationDate) - 1;
                  info.AvanceSum = -1 * days * dayToDayPercent;
                }
                else
                {
                  info.AvanceSum = 0;
                }
              }
              else
              {
                info.AvanceSum = 0;
              }

              // Загружаем операцию
              var operation = contractOperations.FirstOrDefault(x => x.AccountingDate.Date == current && x.OperationType == OperationTypes.ExtendContract && !x.IsProcessed);
              if (operation != null)
              {
                operation.IsProcessed = true;
              }

              info.ExtendInfo.Add(new ExtendWithOperationInfo() { Extend = prolongation, Operation = operation });

              prolongation = this.ProlongationsInfo.PList.FirstOrDefault(x => !x.IsProcessed && x.ActionDate == current);
            }

            // On the fact closing date the row becomes RETURN_FINAL and takes the remaining
            // accrued sum. This overrides a PROLONGATION type set on the same day.
            if (current == this.FactClosedDate)
            {
              info.OperationType = OperationTypes.CloseContract;
              info.OperationSum = sum;
              sum = 0;
            }

            ret.Add(info);

            current = current.AddDays(1);
          }
        }
        return ret;
      }
    }
  }
}
