/*
 * Exposes the vehicle-fines module's settings as typed properties over a string key-value store
 * reached through the static Config methods. Each property pairs a private constant key with a
 * getter that reads and converts the stored text, and a setter that formats the value and writes
 * it back. Nothing is cached in this class, so every read and write goes straight to Config. Init
 * passes a default for every one of the 47 keys and gathers whatever error text the store returns.
 * Flags are kept as "1" or "0", only an exact "1" reads as true, and one shared instance is
 * reached through Instance.
 */
using System;
using System.Linq;
using System.Text;

using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Services.Interaction.VehicleFines;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Base.Modules.Configs.VehicleFines
{
	/// <summary>
	/// Serves both as the fines service's configuration, through IVehicleFinesConfig, and as a
	/// module configuration with an Init step. The only state the instance holds is the key
	/// constants; every value lives in Config.
	/// </summary>
	public class VehicleFinesConfig : IVehicleFinesConfig, IModuleConfig
    {
        /// <summary>
        /// Holds the single instance after the first read of Instance; it stays null until then.
        /// </summary>
        private static VehicleFinesConfig _instance;
        public static VehicleFinesConfig Instance
        {
            get
            {
                // The null-coalescing assignment builds the object only while _instance is still
                // null, so the first call creates it and every later call returns that same
                // object.
                return _instance ?? (_instance = new VehicleFinesConfig());
            }
        }
		/// <summary>
		/// Private, so Instance is the only way to obtain an object of this class.
		/// </summary>
		private VehicleFinesConfig() {}

	    /// <summary>
	    /// Returns true only when every InitConfigurationValue call returned null or empty text.
	    /// Otherwise error holds all the returned texts joined in call order, with no separator
	    /// between them. The third argument of each call is that key's default text. Several
	    /// defaults match the fallbacks the getters use: "20" for BackCountDays, "1" for
	    /// ProviderType and "-1" for the payment-order days and sum.
	    /// </summary>
	    public bool Init(out string error)
	    {
	        // Collects the text returned by each call. StringBuilder.Append with a null string
	        // appends nothing, so calls that return null add no error text.
	        var sb = new StringBuilder();
	        string err;


            // The err out value is overwritten by each call; only the returned strings reach the
            // builder and decide the result.
            sb.Append(Config.InitConfigurationValue(ModulesShtrafovnetEnabled, out err, "0"));
	        sb.Append(Config.InitConfigurationValue(ModulesShtrafovnetBaseUri, out err, ""));
	        sb.Append(Config.InitConfigurationValue(ModulesShtrafovnetLogin, out err, ""));
	        sb.Append(Config.InitConfigurationValue(ModulesShtrafovnetPassword, out err, ""));
	        sb.Append(Config.InitConfigurationValue(ModulesShtrafovnetToken, out err, ""));
	        sb.Append(Config.InitConfigurationValue(ModulesShtrafovnetRequestInterval, out err, ""));
            sb.Append(Config.InitConfigurationValue(ModulesShtrafovnetBackCountDays, out err, "20"));

	        // A default of 0 for the category id is the case in which the CalculationCategoryId
	        // getter falls back to searching categories by title.
	        sb.Append(Config.InitConfigurationValue(CalculationCategoryIdName, out err, "0"));
	        sb.Append(Config.InitConfigurationValue(ModulesShtrafovnetCalculationType, out err, "0"));
	        sb.Append(Config.InitConfigurationValue(ModulesShtrafovnetProcessTypeStringName, out err, "0"));
	        sb.Append(Config.InitConfigurationValue(ModulesShtrafovnetDiscountCountDaysName, out err, "0"));
	        sb.Append(Config.InitConfigurationValue(ModulesShtrafovnetComissionName, out err, "0"));
	        sb.Append(Config.InitConfigurationValue(ModulesShtrafovnetRoundFineSumName, out err, "0"));
	        sb.Append(Config.InitConfigurationValue(ModulesShtrafovnetMinComissionName, out err, "0"));

	        // The paid-travel keys mirror the vehicle calculation keys above, one for one, plus
	        // the CreatePaidTravelCalc flag and a category id.
	        sb.Append(Config.InitConfigurationValue(ModulesShtrafovnetCreatePaidTravelCalcName, out err, "0"));
	        sb.Append(Config.InitConfigurationValue(ModulesShtrafovnetPaidTravelsCalculationTypeName, out err, "0"));
	        sb.Append(Config.InitConfigurationValue(ModulesShtrafovnetPaidTravelsCalculationCategoryIdName, out err, "0"));
	        sb.Append(Config.InitConfigurationValue(ModulesShtrafovnetPaidTravelsCalculationProcessTypeName, out err, "0"));
	        sb.Append(Config.InitConfigurationValue(ModulesShtrafovnetPaidTravelsDiscountCountDaysName, out err, "0"));
	        sb.Append(Config.InitConfigurationValue(ModulesShtrafovnetPaidTravelsComissionName, out err, "0"));
	        sb.Append(Config.InitConfigurationValue(ModulesShtrafovnetPaidTravelsRoundFineSumName, out err, "0"));
	        sb.Append(Config.InitConfigurationValue(ModulesShtrafovnetPaidTravelsMinComissionName, out err, "0"));

	        sb.Append(Config.InitConfigurationValue(SendNotificationName, out err, "0"));
            sb.Append(Config.InitConfigurationValue(SendNotificationToWhatsAppName, out err, "0"));
            sb.Append(Config.InitConfigurationValue(SendForPaidTravelName, out err, "0"));
            sb.Append(Config.InitConfigurationValue(NotificationTextName, out err, ""));

	        sb.Append(Config.InitConfigurationValue(NeedSyncName, out err, "0"));
	        sb.Append(Config.InitConfigurationValue(DisableCkadTaxesName, out err, "0"));
            sb.Append(Config.InitConfigurationValue(UnitIdName, out err, ""));

	        // The default "1" here agrees with the fallback 1 that the ProviderType getter passes
	        // to CommonTools.GetLong.
	        sb.Append(Config.InitConfigurationValue(ProviderTypeName, out err, "1"));
	        // This key is one of the few text keys given a non-empty default; the other text keys
	        // start as "".
	        sb.Append(Config.InitConfigurationValue(EProkatProviderBaseURLName, out err, "https://eprokat.example:1710/eprokat/hs"));
	        sb.Append(Config.InitConfigurationValue(EProkatProviderLoginName, out err, ""));
	        sb.Append(Config.InitConfigurationValue(EProkatProviderPasswordName, out err, ""));
	        sb.Append(Config.InitConfigurationValue(EProkatProviderCompanyINNName, out err, ""));

	        sb.Append(Config.InitConfigurationValue(AutoPaymentEnabledName, out err, "0"));
			sb.Append(Config.InitConfigurationValue(AutoPaymentOpenedState_FromDepositName, out err, "0"));
			sb.Append(Config.InitConfigurationValue(AutoPaymentOpenedState_FromClientAccountName, out err, "0"));
		    sb.Append(Config.InitConfigurationValue(AutoPaymentClosedState_FromDepositName, out err, "0"));
		    sb.Append(Config.InitConfigurationValue(AutoPaymentClosedState_FromClientAccountName, out err, "0"));

		    sb.Append(Config.InitConfigurationValue(PaymentOrdersEnableName, out err, "0"));
		    sb.Append(Config.InitConfigurationValue(PaymentOrdersAutoName, out err, "0"));
		    // "-1" here agrees with the -1 fallbacks in PaymentOrdersAutoDays and
		    // PaymentOrdersAutoSum, so an untouched setting reads as -1.
		    sb.Append(Config.InitConfigurationValue(PaymentOrdersAutoDaysName, out err, "-1"));
		    sb.Append(Config.InitConfigurationValue(PaymentOrdersAutoSumName, out err, "-1"));
		    sb.Append(Config.InitConfigurationValue(PaymentOrdersAutoOverdueName, out err, "0"));
		    sb.Append(Config.InitConfigurationValue(PaymentOrdersCategoryCodeName, out err, "0"));
		    sb.Append(Config.InitConfigurationValue(PaymentOrdersCompanyIdName, out err, "0"));
		    sb.Append(Config.InitConfigurationValue(PaymentOrdersCreateExpensesBasedOnPaymentsName, out err, "0"));

	        // Empty text means success; the boolean result is derived from the joined text rather
	        // than tracked separately.
	        error = sb.ToString();
	        return string.IsNullOrEmpty(error);
	    }

        #region Main settings
        /// <summary>
        /// Raw stored text behind Enabled. Writing null stores "", which Enabled then reads as
        /// false.
        /// </summary>
        public string EnabledString
        {
            get
            {
                return Config.GetConfigurationValue(ModulesShtrafovnetEnabled);
            }
            set
            {
                Config.SetConfigurationValue(ModulesShtrafovnetEnabled, value ?? "");
            }
        }

		/// <summary>
		/// Only the exact text "1" is true. "0", "", null, " 1" and "true" all read as false.
		/// Setting the property writes "1" or "0".
		/// </summary>
		public bool Enabled
		{
			get
			{
				return "1" == EnabledString;
			}
			set
			{
				EnabledString = value ? "1" : "0";
			}
		}

		/// <summary>
		/// Raw text of the provider type, read and written only through ProviderType.
		/// </summary>
		private string ProviderTypeString
		{
			get
			{
				return Config.GetConfigurationValue(ProviderTypeName);
			}
			set
			{
				Config.SetConfigurationValue(ProviderTypeName, value ?? "");
			}
		}

		/// <summary>
		/// Reads the stored text as a long with fallback 1, narrows it to int and casts it to
		/// FinesProviderTypes. The setter stores the enum's integer value as decimal text, so a
		/// member whose value is 2 is written as "2". The cast does not check that the number names
		/// a defined member, so any stored integer comes back as an enum value.
		/// </summary>
		public FinesProviderTypes ProviderType
		{
			get
			{ 
				return (FinesProviderTypes)(int)CommonTools.GetLong(ProviderTypeString, 1);
			}
			set
			{ 
				ProviderTypeString = ((int)value).ToString();
			}
		}

		/// <summary>
		/// BaseUri, Login, Password and Token are plain text pass-throughs. A missing value reads
		/// as "" and a null write is stored as "", so callers never get null from them.
		/// </summary>
		public string BaseUri
		{
			get
			{
				return Config.GetConfigurationValue(ModulesShtrafovnetBaseUri) ?? "";
			}
			set
			{
				Config.SetConfigurationValue(ModulesShtrafovnetBaseUri, value ?? "");
			}
		}

		public string Login
		{
			get
			{
				return Config.GetConfigurationValue(ModulesShtrafovnetLogin) ?? "";
			}
			set
			{
				Config.SetConfigurationValue(ModulesShtrafovnetLogin, value ?? "");
			}
		}

		public string Password
		{
			get
			{
				return Config.GetConfigurationValue(ModulesShtrafovnetPassword) ?? "";
			}
			set
			{
				Config.SetConfigurationValue(ModulesShtrafovnetPassword, value ?? "");
			}
		}

		public string Token
		{
			get
			{
				return Config.GetConfigurationValue(ModulesShtrafovnetToken) ?? "";
			}
			set
			{
				Config.SetConfigurationValue(ModulesShtrafovnetToken, value ?? "");
			}
		}

		/// <summary>
		/// Holds the request interval as a number of hours in text form; RequestInterval parses it.
		/// </summary>
		public string RequestIntervalString
		{
			get
			{
				return Config.GetConfigurationValue(ModulesShtrafovnetRequestInterval) ?? "";
			}
			set
			{
				Config.SetConfigurationValue(ModulesShtrafovnetRequestInterval, value ?? "");
			}
		}

		/// <summary>
		/// The getter passes 20 to CommonTools.GetInt as its fallback. The setter replaces any
		/// value of zero or less with 20: writing 0 or -5 stores "20", while 30 stores "30".
		/// </summary>
		public int BackCountDays
		{
			get
			{
                return Utils.CommonTools.GetInt(Config.GetConfigurationValue(ModulesShtrafovnetBackCountDays), 20); 
			}
            set
            {
                Config.SetConfigurationValue(ModulesShtrafovnetBackCountDays, ((value > 0 ? value : 20)).ToString());
            }
		}

		/// <summary>
		/// Returns null when the stored text is blank, fails double.TryParse, or parses to zero or
		/// less. Otherwise it converts hours to a span, so "1.5" becomes 1 hour 30 minutes under a
		/// culture that uses "." as the decimal separator. Parsing and the setter's ToString both
		/// follow the current culture, so text written on one machine reads back the same there.
		/// </summary>
		public TimeSpan? RequestInterval
		{
			get
			{
				var val = RequestIntervalString;
				if (string.IsNullOrWhiteSpace(val))
					return null;
				double hrs;
				if (!double.TryParse(val, out hrs))
					return null;
				if (hrs <= 0)
					return null;
				return TimeSpan.FromHours(hrs);
			}
			set
			{
				// Null clears the setting to "", which the getter turns back into null. A
				// 30-minute span is stored as its TotalHours, "0.5".
				RequestIntervalString = value?.TotalHours.ToString() ?? "";
			}
		}

        /// <summary>
        /// Id категории, которая будет проставлена созданным начислениям.
        /// Если задана 0, то берется категория Штрафы ГИБДД
        /// </summary>
        public long CalculationCategoryId
        {
            // First reads the stored id, passing 0 as the fallback to CommonTools.GetLong.
            get { var val = CommonTools.GetLong(Config.GetConfigurationValue(CalculationCategoryIdName), 0);
                // When the id is zero or less, the first entry in the sorted category list whose
                // Title equals the literal supplies the id through its ItemID. The result is 0
                // only when there is neither a positive stored id nor a matching category. Nothing
                // is cached, so this search runs again on every such read.
                if (val <= 0)
                    val = CategoriesFactory.GetSortedCategoryList(true, false, false).Where(x => x.Title == "Штрафы ГИБДД")
                                           .FirstOrDefault()?.ItemID ?? 0;

                return val;
            }
            // Stores the value as given, so writing 0 or a negative id brings back the title-based
            // search in the getter.
            set { Config.SetConfigurationValue(CalculationCategoryIdName, value.ToString()); }
        }

        /// <summary>
        /// Each protected ...String property holds the raw stored text for the typed property that
        /// follows it. A missing value reads as "" and a null write stores "".
        /// </summary>
        protected string CalculationTypeString
        {
            get { return Config.GetConfigurationValue(ModulesShtrafovnetCalculationType) ?? ""; }
            set
            {
                Config.SetConfigurationValue(ModulesShtrafovnetCalculationType, value ?? "");
            }
        }
        /// <summary>
        /// Тип расчета начислений согласно данным с сервиса штрафов.
        /// </summary>
        public int CalculationType
        {
            // The GetInt extension is given 0 as its fallback; the setter writes the integer as
            // plain decimal text.
            get { return CalculationTypeString.GetInt(0); }
            set { CalculationTypeString = value.ToString(); }
        }

        protected string CalculationProcessTypeString
        {
            get { return Config.GetConfigurationValue(ModulesShtrafovnetProcessTypeStringName) ?? ""; }
            set
            {
                Config.SetConfigurationValue(ModulesShtrafovnetProcessTypeStringName, value ?? "");
            }
        }
        /// <summary>
        /// Тип расчета начислений согласно данным из настроек оплаты штрафов.
        /// 0- списание в день оплаты
        /// 1- списание в день штрафа
        /// 2- списание через несколько дней
        /// </summary>
        public int CalculationProcessType
        {
            // Any stored integer passes through unchanged. The getter does not limit the result to
            // the three values listed in the summary.
            get { return CalculationProcessTypeString.GetInt(0);}
            set { CalculationProcessTypeString = value.ToString();}
        }

        protected string DiscountCountDaysString
        {
            get { return Config.GetConfigurationValue(ModulesShtrafovnetDiscountCountDaysName) ?? ""; }
            set
            {
                Config.SetConfigurationValue(ModulesShtrafovnetDiscountCountDaysName, value ?? "");
            }
        }
        /// <summary>
        /// При CalculationProcessType = 2 - количество дней, через которое будут списаны начисления
        /// </summary>
        public int DiscountCountDays
        {
            // Read with fallback 0. Nothing in this getter checks CalculationProcessType, so
            // callers decide when the day count applies.
            get { return DiscountCountDaysString.GetInt(0); }
            set { DiscountCountDaysString = value.ToString(); }
        }

        protected string ComissionString
        {
            get { return Config.GetConfigurationValue(ModulesShtrafovnetComissionName) ?? ""; }
            set
            {
                Config.SetConfigurationValue(ModulesShtrafovnetComissionName, value ?? "");
            }
        }
        /// <summary>
        /// Комиссия на оплату штрафа. Какую вы берете с клиента
        /// </summary>
        public decimal Comission
        {
            // Parsed by CommonTools.GetDecimal with fallback 0. The setter uses value.ToString(),
            // so the decimal separator it writes follows the current culture.
            get { return CommonTools.GetDecimal(ComissionString, 0); }
            set { ComissionString = value.ToString(); }
        }

        protected string RoundFineSumString
        {
            get { return Config.GetConfigurationValue(ModulesShtrafovnetRoundFineSumName) ?? ""; }
            set
            {
                Config.SetConfigurationValue(ModulesShtrafovnetRoundFineSumName, value ?? "");
            }
        }
        /// <summary>
        /// Округляет сумму начисления до целого числа рублей
        /// </summary>
        public bool RoundFineSum
        {
            // True only for the exact stored text "1"; the setter writes "1" or "0".
            get { return RoundFineSumString == "1" ? true : false; }
            set { RoundFineSumString = value ? "1" : "0"; }
        }

        protected string MinComissionString
        {
            get { return Config.GetConfigurationValue(ModulesShtrafovnetMinComissionName) ?? ""; }
            set
            {
                Config.SetConfigurationValue(ModulesShtrafovnetMinComissionName, value ?? "");
            }
        }
        /// <summary>
        /// Минимальная сумма комиссии за начисление штрафа
        /// </summary>
        public decimal MinComission
        {
            // Same decimal handling as Comission: fallback 0, written with the current culture's
            // formatting.
            get { return CommonTools.GetDecimal(MinComissionString, 0); }
            set { MinComissionString = value.ToString(); }
        }

        protected string CreatePaidTravelCalcString
        {
            get { return Config.GetConfigurationValue(ModulesShtrafovnetCreatePaidTravelCalcName) ?? ""; }
            set
            {
                Config.SetConfigurationValue(ModulesShtrafovnetCreatePaidTravelCalcName, value ?? "");
            }
        }
        /// <summary>
        /// Создавать начисление для платных проездов
        /// </summary>
        public bool CreatePaidTravelCalc
        {
            // Same flag rule: only "1" reads as true, and writes are "1" or "0".
            get { return CreatePaidTravelCalcString == "1" ? true : false; }
            set { CreatePaidTravelCalcString = value ? "1" : "0"; }
        }

        protected string PaidTravelsCalculationTypeString
        {
            get { return Config.GetConfigurationValue(ModulesShtrafovnetPaidTravelsCalculationTypeName) ?? ""; }
            set
            {
                Config.SetConfigurationValue(ModulesShtrafovnetPaidTravelsCalculationTypeName, value ?? "");
            }
        }
        /// <summary>
        /// Тип расчета для платных проездов
        /// </summary>
        public int PaidTravelsCalculationType
        {
            // Read with fallback 0, independent of CalculationType for vehicle fines.
            get { return PaidTravelsCalculationTypeString.GetInt(0); }
            set { PaidTravelsCalculationTypeString = value.ToString(); }
        }

        public long PaidTravelsCalculationCategoryId
        {
            // Unlike CalculationCategoryId, this has no search by title. A zero or missing value
            // stays as CommonTools.GetLong returns it, with 0 as the fallback.
            get { return CommonTools.GetLong(Config.GetConfigurationValue(ModulesShtrafovnetPaidTravelsCalculationCategoryIdName), 0); }
            set { Config.SetConfigurationValue(ModulesShtrafovnetPaidTravelsCalculationCategoryIdName, value.ToString()); }
        }

        protected string PaidTravelsCalculationProcessTypeString
        {
            get { return Config.GetConfigurationValue(ModulesShtrafovnetPaidTravelsCalculationProcessTypeName) ?? ""; }
            set
            {
                Config.SetConfigurationValue(ModulesShtrafovnetPaidTravelsCalculationProcessTypeName, value ?? "");
            }
        }
        /// <summary>
        /// Тип списания начислений для платных проездов
        /// </summary>
        public int PaidTravelsCalculationProcessType
        {
            // Paid-travel counterpart of CalculationProcessType: fallback 0, and any integer
            // passes through unchecked.
            get { return PaidTravelsCalculationProcessTypeString.GetInt(0); }
            set { PaidTravelsCalculationProcessTypeString = value.ToString(); }
        }

        protected string PaidTravelsDiscountCountDaysString
        {
            get { return Config.GetConfigurationValue(ModulesShtrafovnetPaidTravelsDiscountCountDaysName) ?? ""; }
            set
            {
                Config.SetConfigurationValue(ModulesShtrafovnetPaidTravelsDiscountCountDaysName, value ?? "");
            }
        }
        /// <summary>
        /// При PaidTravelsCalculationProcessType = 2 - количество дней, через которое будут списаны начисления
        /// </summary>
        public int PaidTravelsDiscountCountDays
        {
            // Read with fallback 0. As with DiscountCountDays, nothing here checks the process
            // type.
            get { return PaidTravelsDiscountCountDaysString.GetInt(0); }
            set { PaidTravelsDiscountCountDaysString = value.ToString(); }
        }

        protected string PaidTravelsComissionString
        {
            get { return Config.GetConfigurationValue(ModulesShtrafovnetPaidTravelsComissionName) ?? ""; }
            set
            {
                Config.SetConfigurationValue(ModulesShtrafovnetPaidTravelsComissionName, value ?? "");
            }
        }
        /// <summary>
        /// Комиссия на оплату штрафа по платному проезду. Какую вы берете с клиента
        /// </summary>
        public decimal PaidTravelsComission
        {
            // Decimal with fallback 0; the setter formats the value with the current culture.
            get { return CommonTools.GetDecimal(PaidTravelsComissionString, 0); }
            set { PaidTravelsComissionString = value.ToString(); }
        }

        protected string PaidTravelsMinComissionString
        {
            get { return Config.GetConfigurationValue(ModulesShtrafovnetPaidTravelsMinComissionName) ?? ""; }
            set
            {
                Config.SetConfigurationValue(ModulesShtrafovnetPaidTravelsMinComissionName, value ?? "");
            }
        }
        /// <summary>
        /// Минимальная сумма комиссии за начисление штрафа по платным проездам
        /// </summary>
        public decimal PaidTravelsMinComission
        {
            // Decimal with fallback 0, read and written like PaidTravelsComission.
            get { return CommonTools.GetDecimal(PaidTravelsMinComissionString, 0); }
            set { PaidTravelsMinComissionString = value.ToString(); }
        }

        protected string PaidTravelsRoundFineSumString
        {
            get { return Config.GetConfigurationValue(ModulesShtrafovnetPaidTravelsRoundFineSumName) ?? ""; }
            set
            {
                Config.SetConfigurationValue(ModulesShtrafovnetPaidTravelsRoundFineSumName, value ?? "");
            }
        }
        /// <summary>
        /// Округляет сумму начисления до целого числа рублей
        /// </summary>
        public bool PaidTravelsRoundFineSum
        {
            // Flag for the paid-travel sums: only "1" reads as true.
            get { return PaidTravelsRoundFineSumString == "1" ? true : false; }
            set { PaidTravelsRoundFineSumString = value ? "1" : "0"; }
        }

        /// <summary>
        /// The three notification raw-text properties fall back to "0" rather than "" for a missing
        /// value, and store "0" for a null write. Their bool wrappers behave the same either way,
        /// since only "1" is true.
        /// </summary>
        protected string SendNotificationToWhatsAppString
        {
            get { return Config.GetConfigurationValue(SendNotificationToWhatsAppName) ?? "0"; }
            set
            {
                Config.SetConfigurationValue(SendNotificationToWhatsAppName, value ?? "0");
            }
        }

        public bool SendNotificationToWhatsApp
        {
            // True only when the stored text is exactly "1".
            get { return SendNotificationToWhatsAppString == "1" ? true : false; }
            set { SendNotificationToWhatsAppString = value ? "1" : "0"; }
        }

        protected string SendForPaidTravelString
        {
            get { return Config.GetConfigurationValue(SendForPaidTravelName) ?? "0"; }
            set
            {
                Config.SetConfigurationValue(SendForPaidTravelName, value ?? "0");
            }
        }

        public bool SendForPaidTravel
        {
            // True only when the stored text is exactly "1".
            get { return SendForPaidTravelString == "1" ? true : false; }
            set { SendForPaidTravelString = value ? "1" : "0"; }
        }

        protected string SendNotificationString
        {
            get { return Config.GetConfigurationValue(SendNotificationName) ?? "0"; }
            set
            {
                Config.SetConfigurationValue(SendNotificationName, value ?? "0");
            }
        }

        public bool SendNotification
        {
            // True only when the stored text is exactly "1".
            get { return SendNotificationString == "1" ? true : false; }
            set { SendNotificationString = value ? "1" : "0"; }
        }

        protected string NotificationTextString
        {
            get { return Config.GetConfigurationValue(NotificationTextName) ?? ""; }
            set
            {
                Config.SetConfigurationValue(NotificationTextName, value ?? "");
            }
        }

        /// <summary>
        /// Passes through to NotificationTextString, so a null write is stored as "" and a missing
        /// value reads as "".
        /// </summary>
        public string NotificationText
        {
            get { return NotificationTextString; }
            set { NotificationTextString = value; }
        }

        /// <summary>
        /// Reads and writes the key held in UnitIdName. Init gives that key an empty default, and
        /// null is stored as "".
        /// </summary>
        public string OnalogINN
        {
            get { return Config.GetConfigurationValue(UnitIdName) ?? ""; }
            set
            {
                Config.SetConfigurationValue(UnitIdName, value ?? "");
            }
        }

		/// <summary>
		/// Compares the raw stored value directly with "1". A missing value, null, is not equal to
		/// "1" and reads as false.
		/// </summary>
		public bool NeedSynchWithShtrafovnet
		{
			get { return Config.GetConfigurationValue(NeedSyncName) == "1"; }
			set
			{
				Config.SetConfigurationValue(NeedSyncName, value ? "1" : "0");
			}
		}

        public bool DisableCkadTaxes
        {
            // Same direct comparison: anything but the exact text "1", including a missing value,
            // reads as false.
            get { return Config.GetConfigurationValue(DisableCkadTaxesName) == "1"; }
            set
            {
                Config.SetConfigurationValue(DisableCkadTaxesName, value ? "1" : "0");
            }
        }
		#endregion

		#region Настройки автоначислений
		/// <summary>
		/// Each of the five auto-payment flags is an independent switch stored as "1" or "0".
		/// Nothing here makes the four source flags depend on AutoPaymentEnabled; callers combine
		/// them.
		/// </summary>
		public bool AutoPaymentEnabled
		{
			get { return Config.GetConfigurationValue(AutoPaymentEnabledName) == "1"; }
			set
			{
				Config.SetConfigurationValue(AutoPaymentEnabledName, value ? "1" : "0");
			}
		}

		public bool AutoPaymentOpenedState_FromDeposit
		{
			get
			{
				// True only when the stored text is exactly "1".
				return Config.GetConfigurationValue(AutoPaymentOpenedState_FromDepositName) == "1";
			}
			set
			{
				Config.SetConfigurationValue(AutoPaymentOpenedState_FromDepositName, value ? "1" : "0");
			}
		}

		public bool AutoPaymentOpenedState_FromClientAccount
		{
			get
			{
				return Config.GetConfigurationValue(AutoPaymentOpenedState_FromClientAccountName) == "1";
			}
			set
			{
				Config.SetConfigurationValue(AutoPaymentOpenedState_FromClientAccountName, value ? "1" : "0");
			}
		}

	    public bool AutoPaymentClosedState_FromDeposit
	    {
	        get
	        {
	            // True only when the stored text is exactly "1".
	            return Config.GetConfigurationValue(AutoPaymentClosedState_FromDepositName) == "1";
	        }
	        set
	        {
	            Config.SetConfigurationValue(AutoPaymentClosedState_FromDepositName, value ? "1" : "0");
	        }
	    }

	    public bool AutoPaymentClosedState_FromClientAccount
	    {
	        get
	        {
	            return Config.GetConfigurationValue(AutoPaymentClosedState_FromClientAccountName) == "1";
	        }
	        set
	        {
	            Config.SetConfigurationValue(AutoPaymentClosedState_FromClientAccountName, value ? "1" : "0");
	        }
	    }
		#endregion

		#region Заявки на оплату штрафов

		/// <summary>
		/// True only for "1"; the payment-order settings below are separate keys that are read
		/// whatever this flag holds.
		/// </summary>
		public bool PaymentOrdersEnable
	    {
	        get
	        {
	            return Config.GetConfigurationValue(PaymentOrdersEnableName) == "1";
	        }
	        set
	        {
	            Config.SetConfigurationValue(PaymentOrdersEnableName, value ? "1" : "0");
	        }
	    }

	    public bool PaymentOrdersAuto
	    {
	        get
	        {
	            return Config.GetConfigurationValue(PaymentOrdersAutoName) == "1";
	        }
	        set
	        {
	            Config.SetConfigurationValue(PaymentOrdersAutoName, value ? "1" : "0");
	        }
	    }

	    /// <summary>
	    /// Falls back to -1, which matches the Init default. The setter stores any integer,
	    /// negatives included, with no clamping, unlike BackCountDays.
	    /// </summary>
	    public int PaymentOrdersAutoDays
	    {
	        get
	        {
	            var rv = Config.GetConfigurationValue(PaymentOrdersAutoDaysName);
                return CommonTools.GetInt(rv, -1);
	        }
	        set
	        {
	            Config.SetConfigurationValue(PaymentOrdersAutoDaysName, value.ToString());
	        }
	    }

	    /// <summary>
	    /// Decimal with fallback -1. The setter writes value.ToString(), so the separator follows
	    /// the current culture.
	    /// </summary>
	    public decimal PaymentOrdersAutoSum
	    {
	        get
	        {
                var rv = Config.GetConfigurationValue(PaymentOrdersAutoSumName);
	            return CommonTools.GetDecimal(rv, -1);
	        }
	        set
	        {
                Config.SetConfigurationValue(PaymentOrdersAutoSumName, value.ToString());
	        }
	    }

	    public bool PaymentOrdersAutoOverdue
	    {
	        get
	        {
	            return Config.GetConfigurationValue(PaymentOrdersAutoOverdueName) == "1";
	        }
	        set
	        {
	            Config.SetConfigurationValue(PaymentOrdersAutoOverdueName, value ? "1" : "0");
	        }
	    }

	    /// <summary>
	    /// Parsed as a long with fallback 0, which is also its Init default.
	    /// </summary>
	    public long PaymentOrdersCategoryCode
        {
	        get
	        {
                var rv = Config.GetConfigurationValue(PaymentOrdersCategoryCodeName);
                return CommonTools.GetLong(rv, 0);
	        }
	        set
	        {
                Config.SetConfigurationValue(PaymentOrdersCategoryCodeName, value.ToString());
	        }
	    }

	    /// <summary>
	    /// Parsed as a long with fallback 0, which is also its Init default.
	    /// </summary>
	    public long PaymentOrdersCompanyId
	    {
	        get
	        {
	            var rv = Config.GetConfigurationValue(PaymentOrdersCompanyIdName);
                return CommonTools.GetLong(rv, 0);
	        }
	        set
	        {
                Config.SetConfigurationValue(PaymentOrdersCompanyIdName, value.ToString());
	        }
	    }

	    /// <summary>
	    /// Its key text, unlike its neighbours, has no ModulesVehicleFines prefix. The store is
	    /// searched by that exact text.
	    /// </summary>
	    public bool PaymentOrdersCreateExpensesBasedOnPayments
	    {
            get
            {
                return Config.GetConfigurationValue(PaymentOrdersCreateExpensesBasedOnPaymentsName) == "1";
            }
            set
            {
                Config.SetConfigurationValue(PaymentOrdersCreateExpensesBasedOnPaymentsName, value ? "1" : "0");
            }
        }

		#endregion

		#region Настройки интеграции с сервисом Е-Прокат

		/// <summary>
		/// EProkatProviderBaseURL and EProkatProviderCompanyINN are text pass-throughs: missing
		/// reads as "", and null is stored as "".
		/// </summary>
		public string EProkatProviderBaseURL
		{
			get { return Config.GetConfigurationValue(EProkatProviderBaseURLName) ?? ""; }
			set
			{
				Config.SetConfigurationValue(EProkatProviderBaseURLName, value ?? "");
			}
		}
		public string EProkatProviderCompanyINN
		{
			get { return Config.GetConfigurationValue(EProkatProviderCompanyINNName) ?? ""; }
			set
			{
				Config.SetConfigurationValue(EProkatProviderCompanyINNName, value ?? "");
			}
		}
		/// <summary>
		/// Has no setter, so this class never writes the key. Null or empty stored text is replaced
		/// with a fixed literal, so the getter never returns null or empty, even when Init's empty
		/// default is in place.
		/// </summary>
		public string EProkatProviderLogin
		{
			get
			{
				var val = Config.GetConfigurationValue(EProkatProviderLoginName);
				if (string.IsNullOrEmpty(val))
					val = "Пользователь";

				return val;
			}
		}
		/// <summary>
		/// Has no setter. As with the login, null or empty stored text is replaced with a fixed
		/// literal, so the result is never null or empty.
		/// </summary>
		public string EProkatProviderPassword
		{
			get
			{
				var val = Config.GetConfigurationValue(EProkatProviderPasswordName);
				if (string.IsNullOrEmpty(val))
					val = "PASSWORD_PLACEHOLDER";

				return val;
			}
		}

		#endregion

		#region Constant config-names

        /// <summary>
        /// These constants are the key strings passed to Config. Renaming a constant changes
        /// nothing stored, but editing its text makes the property read and write a different
        /// setting. Some constant names differ from their text; for example,
        /// ModulesShtrafovnetProcessTypeStringName holds "ModulesShtrafovnetProcessType".
        /// </summary>
        private const string ModulesShtrafovnetEnabled = "ModulesShtrafovnetEnabled";
        private const string ModulesShtrafovnetBaseUri = "ModulesShtrafovnetBaseUri";
        private const string ModulesShtrafovnetLogin = "ModulesShtrafovnetLogin";
        private const string ModulesShtrafovnetPassword = "ModulesShtrafovnetPassword";
        private const string ModulesShtrafovnetToken = "ModulesShtrafovnetToken";
        private const string ModulesShtrafovnetRequestInterval = "ModulesShtrafovnetRequestInterval";
        private const string ModulesShtrafovnetBackCountDays = "ModulesShtrafovnetBackCountDays";


        /// <summary>
        /// The key text carries the ModulesShtrafovnet prefix even though the constant's name does
        /// not.
        /// </summary>
        private const string CalculationCategoryIdName = "ModulesShtrafovnetCalculationCategoryId";

        #region Настройки автомобиля

        private const string ModulesShtrafovnetCalculationType = "ModulesShtrafovnetCalculationType";
        private const string ModulesShtrafovnetProcessTypeStringName = "ModulesShtrafovnetProcessType";
        private const string ModulesShtrafovnetDiscountCountDaysName = "ModulesShtrafovnetDiscountCountDays";
        private const string ModulesShtrafovnetComissionName = "ModulesShtrafovnetComission";
        private const string ModulesShtrafovnetRoundFineSumName = "ModulesShtrafovnetRoundFineSum";
        private const string ModulesShtrafovnetMinComissionName = "ModulesShtrafovnetMinComission";
        #endregion

        #region Настройки платного проезда
        /// <summary>
        /// The paid-travel keys follow the vehicle keys' pattern with a PaidTravels segment added.
        /// </summary>
        private const string ModulesShtrafovnetCreatePaidTravelCalcName = "ModulesShtrafovnetCreatePaidTravelCalc";
        
        private const string ModulesShtrafovnetPaidTravelsCalculationTypeName = "ModulesShtrafovnetPaidTravelsCalculationType";
        private const string ModulesShtrafovnetPaidTravelsCalculationCategoryIdName = "ModulesShtrafovnetPaidTravelsCalculationCategoryId";
        private const string ModulesShtrafovnetPaidTravelsCalculationProcessTypeName = "ModulesShtrafovnetPaidTravelsCalculationProcessType";
        private const string ModulesShtrafovnetPaidTravelsDiscountCountDaysName = "ModulesShtrafovnetPaidTravelsDiscountCountDays";
        private const string ModulesShtrafovnetPaidTravelsComissionName = "ModulesShtrafovnetPaidTravelsComission";
        private const string ModulesShtrafovnetPaidTravelsMinComissionName = "ModulesShtrafovnetPaidTravelsMinComission";
        private const string ModulesShtrafovnetPaidTravelsRoundFineSumName = "ModulesShtrafovnetPaidTravelsRoundFineSum";
        #endregion

        private const string SendNotificationName = "ModulesShtrafovnetSendNotification";
        private const string SendNotificationToWhatsAppName = "ModulesShtrafovnetSendNotificationToWhatsApp";
        private const string SendForPaidTravelName = "ModulesShtrafovnetSendForPaidTravel";
        private const string NotificationTextName = "ModulesShtrafovnetNotificationText";
		
        private const string UnitIdName = "ModulesShtrafovnetUnitId";
		
        private const string NeedSyncName = "ModulesShtrafovnetNeedSync";
        private const string DisableCkadTaxesName = "ModulesShtrafovnetDisableCkadTaxes";
		
        /// <summary>
        /// This key and the payment keys below use the ModulesVehicleFines prefix rather than
        /// ModulesShtrafovnet.
        /// </summary>
        private const string ProviderTypeName = "ModulesVehicleFinesProvider";

		#region Настройки оплаты начислений штрафов
		private const string AutoPaymentClosedState_FromClientAccountName = "ModulesVehicleFinesAutoPaymentClosedState_FromClientAccount";
		/// <summary>
		/// This key's text ends in "Name", unlike its three siblings. The store matches the text
		/// literally, so that suffix is part of the key.
		/// </summary>
		private const string AutoPaymentClosedState_FromDepositName = "ModulesVehicleFinesAutoPaymentClosedState_FromDepositName";
		private const string AutoPaymentOpenedState_FromClientAccountName = "ModulesVehicleFinesAutoPaymentOpenedState_FromClientAccount";
		private const string AutoPaymentOpenedState_FromDepositName = "ModulesVehicleFinesAutoPaymentOpenedState_FromDeposit";
		private const string AutoPaymentEnabledName = "ModulesVehicleFinesAutoPaymentEnabled";
		#endregion

		#region Настройки заявок на оплату штрафов
		private const string PaymentOrdersEnableName = "ModulesVehicleFinesEnablePaymentOrders";
	    private const string PaymentOrdersAutoName = "ModulesVehicleFinesAutoPaymentOrders";
	    private const string PaymentOrdersAutoDaysName = "ModulesVehicleFinesAutoPaymentOrdersDays";
	    private const string PaymentOrdersAutoSumName = "ModulesVehicleFinesAutoPaymentOrdersSum";
	    private const string PaymentOrdersAutoOverdueName = "ModulesVehicleFinesAutoPaymentOrdersOverdue";
	    private const string PaymentOrdersCategoryCodeName = "ModulesVehicleFinesPaymentOrdersCategoryCode";
	    private const string PaymentOrdersCompanyIdName = "ModulesVehicleFinesPaymentOrdersCompanyId";
	    private const string PaymentOrdersCreateExpensesBasedOnPaymentsName = "PaymentOrdersCreateExpensesBasedOnPayments";

		#endregion

		#region Настройки интеграции с сервисом Е-Прокат
		/// <summary>
		/// The EProkat keys carry no module prefix in their text.
		/// </summary>
		private const string EProkatProviderBaseURLName = "EProkatProviderBaseURL";
		private const string EProkatProviderLoginName = "EProkatProviderLogin";
		private const string EProkatProviderPasswordName = "EProkatProviderPassword";
		private const string EProkatProviderCompanyINNName = "EProkatProviderCompanyINN";
		#endregion

		#endregion
    }

	/// <summary>
	/// Declares no members of its own, so its contract is exactly the IConfig from
	/// Services.Interaction.VehicleFines, which VehicleFinesConfig satisfies through this
	/// interface.
	/// </summary>
	public interface IVehicleFinesConfig : Services.Interaction.VehicleFines.IConfig
	{}
}
