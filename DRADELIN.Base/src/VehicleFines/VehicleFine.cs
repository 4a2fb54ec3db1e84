/*
 * Stores one vehicle fine as a database row whose columns are declared by TaskProperty attributes
 * in property groups, with the external service's raw payload kept as JSON in ServiceDataString.
 * Assigning FineData re-serializes that payload and runs FixRedundancy, which copies selected
 * fields into flat Redundancy columns so they can be queried without parsing JSON. The Client,
 * Contract and Calculation setters copy ids and display values from those objects into Binding
 * columns, and their getters load the object again through item factories. Dates are stored as
 * non-nullable columns and exposed through nullable wrappers that treat DateTime2.MinSystemDate as
 * no date. FineData, Flags and TasksInfo parse their JSON once and cache the result, so writing
 * the backing string directly after a read leaves the cache unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using OBBELOR.Libs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DRADELIN.Base.BusinessTasks;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.Utils.DateTimes;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Events;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto;

namespace DRADELIN.Base.VehicleFines
{
    /// <summary>
    /// A fine record. The raw service payload is kept in ServiceDataString, and selected fields are
    /// copied into queryable columns. Each persisted property sets its Changed flag on every
    /// assignment, even when the value is equal.
    /// </summary>
    public class VehicleFine : VerySmartTask<long>, IBaseObject, IBaseObject<long>, IClientHolder, IEventTapeHolder, IUpdateable, IFlags, IBusinessTask
    {
        /// <summary>
        /// Cache for FineData. Only the FineData getter and setter write it, and FixRedundancy
        /// reads it directly.
        /// </summary>
        private VehicleFineData _fineData;
        /// <summary>
        /// Cache for Flags, built from FlagsString on first read and replaced only by the Flags
        /// setter.
        /// </summary>
        protected List<FlagInfo> _flags;
        /// <summary>
        /// Cache for TasksInfo, built from BusinessTasksString on first read and replaced only by
        /// the TasksInfo setter.
        /// </summary>
        protected List<BusinessTaskInfo> _tasksInfo;

        /// <summary>
        /// GetTableName returns this name, so every row of this class is read from and written to
        /// this table.
        /// </summary>
        public const string TableName = "VehicleFine";

        /// <summary>
        /// Group names for the TaskProperty attributes. AllPropertyGroups yields each of these
        /// names in this order.
        /// </summary>
        private const string CorePg = "Core";
        private const string BindingPg = "Binding";
        private const string DataPg = "Data";
        private const string MetaPg = "Meta";
        private const string RedundancyPg = "Redundancy";

        #region ServiceDataString

        /// <summary>
        /// Holds the JSON of VehicleFineData and is the source for FineData and for all
        /// Redundancy-group columns.
        /// </summary>
        private const string ServiceDataStringDefaultValue = "";

        /// <summary>
        /// The TaskProperty attribute names this flag through IsChangedName. The setter below sets
        /// it to true on every write, and no code in this class clears it.
        /// </summary>
        public bool ServiceDataStringChanged { get; set; }

        [TaskProperty(PropertyGroup = CorePg, DefaultValue = ServiceDataStringDefaultValue, IsChangedName = nameof(ServiceDataStringChanged))]
        public string ServiceDataString
        {
            // Returns the raw JSON. Assigning this property does not reset the FineData cache, so
            // a FineData that was already read keeps its old contents.
            get => _serviceDataString;
            set
            {
                // The field is written before the flag, and the flag is set whether or not the
                // value changed.
                _serviceDataString = value;
                ServiceDataStringChanged = true;
            }
        }

        /// <summary>
        /// Starts empty, which makes the first FineData read fall back to a new VehicleFineData.
        /// </summary>
        private string _serviceDataString = "";

        #endregion /ServiceDataString

        #region fine-fields

        #region documentType

        private const string DocumentTypeStringDefaultValue = "";

        /// <summary>
        /// Filled by FixRedundancy from DocumentType in the payload, and parsed into an enum by the
        /// DocumentType property.
        /// </summary>
        public bool DocumentTypeStringChanged { get; set; }

        [TaskProperty(PropertyGroup = RedundancyPg, DefaultValue = DocumentTypeStringDefaultValue, IsChangedName = nameof(DocumentTypeStringChanged))]
        public string DocumentTypeString
        {
            get => _documentTypeString;
            set
            {
                _documentTypeString = value;
                DocumentTypeStringChanged = true;
            }
        }

        private string _documentTypeString = "";

        #endregion /documentType

        #region uniqueFineId

        private const string UniqueFineIdStringDefaultValue = "";

        /// <summary>
        /// Filled from UniqueFineId in the payload, and used as the number query value in all three
        /// link properties.
        /// </summary>
        public bool UniqueFineIdStringChanged { get; set; }

        [TaskProperty(PropertyGroup = RedundancyPg, DefaultValue = UniqueFineIdStringDefaultValue, IsChangedName = nameof(UniqueFineIdStringChanged))]
        public string UniqueFineIdString
        {
            get => _uniqueFineIdString;
            set
            {
                _uniqueFineIdString = value;
                UniqueFineIdStringChanged = true;
            }
        }

        private string _uniqueFineIdString = "";

        #endregion /uniqueFineId

        #region fineDate

        /// <summary>
        /// The minimum system date is what the FineAccuringDate wrapper reads back as null, so a
        /// new fine has no accrual date until one is set.
        /// </summary>
        private static readonly DateTime FineAccuringDateDtDefaultValue = DateTime2.MinSystemDate;

        public bool FineAccuringDateDtChanged { get; set; }

        [TaskProperty(PropertyGroup = RedundancyPg, DefaultValue = true, IsChangedName = nameof(FineAccuringDateDtChanged))]
        public DateTime FineAccuringDateDt
        {
            get => _fineAccuringDateDt;
            set
            {
                _fineAccuringDateDt = value;
                FineAccuringDateDtChanged = true;
            }
        }

        private DateTime _fineAccuringDateDt = FineAccuringDateDtDefaultValue;

        #endregion /fineDate

        #region documentNumber

        private const string DocumentNumberStringDefaultValue = "";

        /// <summary>
        /// Filled from DocumentNumber in the payload, and sent as the doc query value in
        /// LinkToServerUrl and LinkToPhotosUrl.
        /// </summary>
        public bool DocumentNumberStringChanged { get; set; }

        [TaskProperty(PropertyGroup = RedundancyPg, DefaultValue = DocumentNumberStringDefaultValue, IsChangedName = nameof(DocumentNumberStringChanged))]
        public string DocumentNumberString
        {
            get => _documentNumberString;
            set
            {
                _documentNumberString = value;
                DocumentNumberStringChanged = true;
            }
        }

        private string _documentNumberString = "";

        #endregion /documentNumber

        #region fineTotalAmount

        private const long FineTotalAmountDefaultValue = 0;

        /// <summary>
        /// Filled by FixRedundancy from FineAmount, falling back to 0 when the payload has none.
        /// FineDiscountSum uses it as the base amount.
        /// </summary>
        public bool FineTotalAmountChanged { get; set; }

        [TaskProperty(PropertyGroup = RedundancyPg, DefaultValue = FineTotalAmountDefaultValue, IsChangedName = nameof(FineTotalAmountChanged))]
        public long FineTotalAmount
        {
            get => _fineTotalAmount;
            set
            {
                _fineTotalAmount = value;
                FineTotalAmountChanged = true;
            }
        }

        private long _fineTotalAmount;

        #endregion /fineTotalAmount

        #region fineDiscountSum

        /// <summary>
        /// Returns a discounted amount, rounded up, only when the payload marks the fine as
        /// discounted, the discount due date is still in the future and the discount size is
        /// positive. Otherwise it returns 0. This property is computed on each read and has no
        /// column.
        /// </summary>
        public double FineDiscountSum
        {
            get
            {
                // IsDiscount is nullable, so a missing flag counts as false. The due date is
                // compared with the local time, including the time of day.
                if (FineData?.IsDiscount != null && FineData.IsDiscount.Value)
                    if (ExternalDiscountDueDateTime != null && ExternalDiscountDueDateTime > DateTime.Now)
                        if (FineData.DiscountSize > 0)
                            return Math.Ceiling(FineTotalAmount * (1 - FineData.DiscountSize.Value / 100));
                // A value of 0 means either that no discount applies or that the discount due date
                // has passed.
                return 0;
            }
        }

        #endregion /fineDiscountSum

        #region finePaidStatusString

        private const string FinePaidStatusStringDefaultValue = "";

        /// <summary>
        /// Holds one of four strings that PaidStatus and PaidStatusToString map, or an empty string
        /// for no status.
        /// </summary>
        public bool FinePaidStatusStringChanged { get; set; }

        [TaskProperty(PropertyGroup = RedundancyPg, DefaultValue = FinePaidStatusStringDefaultValue, IsChangedName = nameof(FinePaidStatusStringChanged))]
        public string FinePaidStatusString
        {
            get => _finePaidStatusString;
            set
            {
                _finePaidStatusString = value;
                FinePaidStatusStringChanged = true;
            }
        }

        private string _finePaidStatusString = "";

        #endregion /finePaidStatusString

        #region contractId

        /// <summary>
        /// -1 marks no bound contract. The lookups treat any value of 0 or less as unbound.
        /// </summary>
        private const long ContractCodeDefaultValue = -1;

        public bool ContractCodeChanged { get; set; }

        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = ContractCodeDefaultValue, IsChangedName = nameof(ContractCodeChanged))]
        public long ContractCode
        {
            get => _contractCode;
            set
            {
                _contractCode = value;
                ContractCodeChanged = true;
            }
        }

        /// <summary>
        /// The initializer matches ContractCodeDefaultValue, so a fresh fine is unbound and
        /// GetContract returns null without a lookup.
        /// </summary>
        private long _contractCode = -1;

        #endregion /contractId

        #region filialId

        private const long FilialIdDefaultValue = -1;

        /// <summary>
        /// Copied from the contract's FromFilialId by the Contract setter. It is reset to -1 when
        /// the contract is cleared.
        /// </summary>
        public bool FilialIdChanged { get; set; }

        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = FilialIdDefaultValue, IsChangedName = nameof(FilialIdChanged))]
        public long FilialId
        {
            get => _filialId;
            set
            {
                _filialId = value;
                FilialIdChanged = true;
            }
        }

        private long _filialId = -1;

        #endregion /filialId

        #region paymentOrderId

        private const long PaymentOrderIdDefaultValue = -1;

        /// <summary>
        /// Starts at -1, and no member of this class assigns it.
        /// </summary>
        public bool PaymentOrderIdChanged { get; set; }

        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = PaymentOrderIdDefaultValue, IsChangedName = nameof(PaymentOrderIdChanged))]
        public long PaymentOrderId
        {
            get => _paymentOrderId;
            set
            {
                _paymentOrderId = value;
                PaymentOrderIdChanged = true;
            }
        }

        private long _paymentOrderId = -1;

        #endregion /paymentOrderId

        #region paymentOrderStatusCodeId

        private const int PaymentOrderStatusCodeDefaultValue = -1; 

        /// <summary>
        /// Declared as int, unlike the long id columns around it, and starts at -1.
        /// </summary>
        public bool PaymentOrderStatusCodeChanged { get; set; }

        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = PaymentOrderStatusCodeDefaultValue, IsChangedName = nameof(PaymentOrderStatusCodeChanged))]
        public int PaymentOrderStatusCode
        {
            get => _paymentOrderStatusCodeId;
            set
            {
                _paymentOrderStatusCodeId = value;
                PaymentOrderStatusCodeChanged = true;
            }
        }

        private int _paymentOrderStatusCodeId = -1;

        #endregion

        #region contractIsClosed

        private const bool ContractIsClosedDefaultValue = false;

        /// <summary>
        /// No member of this class sets it, and the Contract setter leaves it unchanged.
        /// </summary>
        public bool ContractIsClosedChanged { get; set; }

        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = ContractIsClosedDefaultValue, IsChangedName = nameof(ContractIsClosedChanged))]
        public bool ContractIsClosed
        {
            get => _contractIsClosed;
            set
            {
                _contractIsClosed = value;
                ContractIsClosedChanged = true;
            }
        }

        private bool _contractIsClosed = false;

        #endregion /contractIsClosed

        #region contractName

        private const string ContractNameDefaultValue = "";

        /// <summary>
        /// Holds the contract's StringNumber, copied by the Contract setter. It becomes an empty
        /// string when the contract is cleared.
        /// </summary>
        public bool ContractNameChanged { get; set; }

        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = ContractNameDefaultValue, IsChangedName = nameof(ContractNameChanged))]
        public string ContractName
        {
            get => _contractName;
            set
            {
                _contractName = value;
                ContractNameChanged = true;
            }
        }

        private string _contractName = "";

        #endregion /contractName

        #region calculationSum

        private const double CalculationSumDefaultValue = 0;

        /// <summary>
        /// Holds the calculation's Sum, copied by the Calculation setter. It becomes 0 when the
        /// calculation is cleared.
        /// </summary>
        public bool CalculationSumChanged { get; set; }

        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = CalculationSumDefaultValue, IsChangedName = nameof(CalculationSumChanged))]
        public double CalculationSum
        {
            get => _calculationSum;
            set
            {
                _calculationSum = value;
                CalculationSumChanged = true;
            }
        }

        private double _calculationSum;

        #endregion /calculationSum

        #region clientId

        private const long ClientCodeDefaultValue = -1;

        /// <summary>
        /// GetClient passes this id to the client factory, and ClientSlaveId returns it.
        /// </summary>
        public bool ClientCodeChanged { get; set; }

        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = ClientCodeDefaultValue, IsChangedName = nameof(ClientCodeChanged))]
        public long ClientCode
        {
            get => _clientCode;
            set
            {
                _clientCode = value;
                ClientCodeChanged = true;
            }
        }

        private long _clientCode = -1;

        #endregion /clientId

        #region clientLegalTypeLong

        private const long ClientLegalStatusTypeLongDefaultValue = -1;

        /// <summary>
        /// Holds the client's legal status as a number. ClientLegalType casts it to and from the
        /// enum, and a null client stores None.
        /// </summary>
        public bool ClientLegalStatusTypeLongChanged { get; set; }

        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = ClientLegalStatusTypeLongDefaultValue, IsChangedName = nameof(ClientLegalStatusTypeLongChanged))]
        public long ClientLegalStatusTypeLong
        {
            get => _clientLegalStatusTypeLong;
            set
            {
                _clientLegalStatusTypeLong = value;
                ClientLegalStatusTypeLongChanged = true;
            }
        }

        private long _clientLegalStatusTypeLong = -1;

        #endregion /clientLegalTypeLong

        #region clientLoyaltyTypeLong

        private const long ClientLoyaltyStatusTypeLongDefaultValue = -1;

        /// <summary>
        /// Holds the client's loyalty status as a number through ClientLoyaltyType. A null client
        /// stores None.
        /// </summary>
        public bool ClientLoyaltyStatusTypeLongChanged { get; set; }

        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = ClientLoyaltyStatusTypeLongDefaultValue, IsChangedName = nameof(ClientLoyaltyStatusTypeLongChanged))]
        public long ClientLoyaltyStatusTypeLong
        {
            get => _clientLoyaltyStatusTypeLong;
            set
            {
                _clientLoyaltyStatusTypeLong = value;
                ClientLoyaltyStatusTypeLongChanged = true;
            }
        }

        private long _clientLoyaltyStatusTypeLong = -1;

        #endregion /clientLoyaltyTypeLong

        #region clientName

        private const string ClientNameDefaultValue = "";

        public bool ClientNameChanged { get; set; }

        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = ClientNameDefaultValue, IsChangedName = nameof(ClientNameChanged))]
        public string ClientName
        {
            get => _clientName;
            set
            {
                _clientName = value;
                ClientNameChanged = true;
            }
        }

        private string _clientName = "";

        #endregion /clientName

        #region clientCardNumber

        private const string ClientCardNumberDefaultValue = "";

        /// <summary>
        /// Holds the formatted number of the client's default bank card. It is empty when the
        /// client is null or has no default card.
        /// </summary>
        public bool ClientCardNumberChanged { get; set; }

        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = ClientCardNumberDefaultValue, IsChangedName = nameof(ClientCardNumberChanged))]
        public string ClientCardNumber
        {
            get => _clientCardNumber;
            set
            {
                _clientCardNumber = value;
                ClientCardNumberChanged = true;
            }
        }

        private string _clientCardNumber = "";

        #endregion /clientCardNumber

        #region vehicleId

        private const long VehicleCodeDefaultValue = -1;

        /// <summary>
        /// Starts at -1, and no member of this class assigns it.
        /// </summary>
        public bool VehicleCodeChanged { get; set; }

        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = VehicleCodeDefaultValue, IsChangedName = nameof(VehicleCodeChanged))]
        public long VehicleCode
        {
            get => _vehicleCode;
            set
            {
                _vehicleCode = value;
                VehicleCodeChanged = true;
            }
        }

        private long _vehicleCode = -1;

        #endregion /vehicleId

        #region vehicleName

        private const string VehicleNameDefaultValue = "";

        public bool VehicleNameChanged { get; set; }

        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = VehicleNameDefaultValue, IsChangedName = nameof(VehicleNameChanged))]
        public string VehicleName
        {
            get => _vehicleName;
            set
            {
                _vehicleName = value;
                VehicleNameChanged = true;
            }
        }

        private string _vehicleName = "";

        #endregion /vehicleName

        #region paymentId

        private const long PaymentCodeDefaultValue = -1;

        /// <summary>
        /// Holds the bound calculation's id. GetCalculation only loads a calculation when this is
        /// positive.
        /// </summary>
        public bool PaymentCodeChanged { get; set; }

        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = PaymentCodeDefaultValue, IsChangedName = nameof(PaymentCodeChanged))]
        public long PaymentCode
        {
            get => _paymentCode;
            set
            {
                _paymentCode = value;
                PaymentCodeChanged = true;
            }
        }

        private long _paymentCode = -1;

        #endregion /paymentId

        #region paymentDate

        private static readonly DateTime PaymentDateDtDefaultValue = DateTime2.MinSystemDate;

        /// <summary>
        /// Holds the calculation's accounting date through PaymentDateTime. A null date is stored
        /// as the minimum system date.
        /// </summary>
        public bool PaymentDateDtChanged { get; set; }

        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = true, IsChangedName = nameof(PaymentDateDtChanged))]
        public DateTime PaymentDateDt
        {
            get => _paymentDateDt;
            set
            {
                _paymentDateDt = value;
                PaymentDateDtChanged = true;
            }
        }

        private DateTime _paymentDateDt = PaymentDateDtDefaultValue;

        #endregion /paymentDate

        #region paymentInternalStatusLong

        private const long PaymentStatusLongDefaultValue = 0;

        /// <summary>
        /// The default is 0, so a new fine reads as whichever PaymentInternalStatuses member has
        /// the value 0.
        /// </summary>
        public bool PaymentStatusLongChanged { get; set; }

        [TaskProperty(PropertyGroup = MetaPg, DefaultValue = PaymentStatusLongDefaultValue, IsChangedName = nameof(PaymentStatusLongChanged))]
        public long PaymentStatusLong
        {
            get => _paymentStatusLong;
            set
            {
                _paymentStatusLong = value;
                PaymentStatusLongChanged = true;
            }
        }

        private long _paymentStatusLong = PaymentStatusLongDefaultValue;

        #endregion /paymentInternalStatusLong

        #region fineTypeLong

        private const long FineTypeLongDefaultValue = 0;

        /// <summary>
        /// The default is 0, but FixRedundancy writes FineType.Fine whenever the payload has no
        /// fine type.
        /// </summary>
        public bool FineTypeLongChanged { get; set; }

        [TaskProperty(PropertyGroup = MetaPg, DefaultValue = FineTypeLongDefaultValue, IsChangedName = nameof(FineTypeLongChanged))]
        public long FineTypeLong
        {
            get => _fineTypeLong;
            set
            {
                _fineTypeLong = value;
                FineTypeLongChanged = true;
            }
        }

        private long _fineTypeLong = FineTypeLongDefaultValue;

        #endregion /fineTypeLong

        #region externalCreationDate

        private static readonly DateTime ExternalCreationDateTimeDtDefaultValue = DateTime2.MinSystemDate;

        /// <summary>
        /// FixRedundancy writes this through the nullable ExternalCreationDateTime wrapper, so a
        /// missing payload value becomes the minimum system date.
        /// </summary>
        public bool ExternalCreationDateTimeDtChanged { get; set; }

        [TaskProperty(PropertyGroup = RedundancyPg, DefaultValue = true, IsChangedName = nameof(ExternalCreationDateTimeDtChanged))]
        public DateTime ExternalCreationDateTimeDt
        {
            get => _externalCreationDateTimeDt;
            set
            {
                _externalCreationDateTimeDt = value;
                ExternalCreationDateTimeDtChanged = true;
            }
        }

        private DateTime _externalCreationDateTimeDt = ExternalCreationDateTimeDtDefaultValue;

        #endregion /externalCreationDate

        #region externalUpdationDate

        private static readonly DateTime ExternalUpdationDateTimeDtDefaultValue = DateTime2.MinSystemDate;

        public bool ExternalUpdationDateTimeDtChanged { get; set; }

        [TaskProperty(PropertyGroup = RedundancyPg, DefaultValue = true, IsChangedName = nameof(ExternalUpdationDateTimeDtChanged))]
        public DateTime ExternalUpdationDateTimeDt
        {
            get => _externalUpdationDateTimeDt;
            set
            {
                _externalUpdationDateTimeDt = value;
                ExternalUpdationDateTimeDtChanged = true;
            }
        }

        private DateTime _externalUpdationDateTimeDt = ExternalUpdationDateTimeDtDefaultValue;

        #endregion /externalUpdationDate

        #region externalIdString

        private const string ExternalIdStringDefaultValue = "";

        /// <summary>
        /// FixRedundancy assigns CommonExteranlId without an empty-string fallback, so this column
        /// can hold null.
        /// </summary>
        public bool ExternalIdStringChanged { get; set; }

        [TaskProperty(PropertyGroup = RedundancyPg, DefaultValue = ExternalIdStringDefaultValue, IsChangedName = nameof(ExternalIdStringChanged))]
        public string ExternalIdString
        {
            get => _externalIdString;
            set
            {
                _externalIdString = value;
                ExternalIdStringChanged = true;
            }
        }

        private string _externalIdString = "";

        #endregion /externalIdString

        #region externalVehicleIdString

        private const string ExternalVehicleIdStringDefaultValue = "";

        /// <summary>
        /// Holds the payload's external vehicle id as text. The ExternalVehicleId property parses
        /// it back.
        /// </summary>
        public bool ExternalVehicleIdStringChanged { get; set; }

        [TaskProperty(PropertyGroup = RedundancyPg, DefaultValue = ExternalVehicleIdStringDefaultValue, IsChangedName = nameof(ExternalVehicleIdStringChanged))]
        public string ExternalVehicleIdString
        {
            get => _externalVehicleIdString;
            set
            {
                _externalVehicleIdString = value;
                ExternalVehicleIdStringChanged = true;
            }
        }

        private string _externalVehicleIdString = "";

        #endregion /externalVehicleIdString

        #region externalFoundationDate

        private static readonly DateTime ExternalFoundationDateTimeDtDefaultValue = DateTime2.MinSystemDate;

        public bool ExternalFoundationDateTimeDtChanged { get; set; }

        [TaskProperty(PropertyGroup = RedundancyPg, DefaultValue = true, IsChangedName = nameof(ExternalFoundationDateTimeDtChanged))]
        public DateTime ExternalFoundationDateTimeDt
        {
            get => _externalFoundationDateTimeDt;
            set
            {
                _externalFoundationDateTimeDt = value;
                ExternalFoundationDateTimeDtChanged = true;
            }
        }

        private DateTime _externalFoundationDateTimeDt = ExternalFoundationDateTimeDtDefaultValue;

        #endregion /externalFoundationDate

        #region externalDiscountDueDate

        private static readonly DateTime ExternalDiscountDueDateTimeDtDefaultValue = DateTime2.MinSystemDate;

        /// <summary>
        /// Read by FineDiscountSum and IsExternalDiscountDueDateTimeWarning through the nullable
        /// wrapper.
        /// </summary>
        public bool ExternalDiscountDueDateTimeDtChanged { get; set; }

        [TaskProperty(PropertyGroup = RedundancyPg, DefaultValue = true, IsChangedName = nameof(ExternalDiscountDueDateTimeDtChanged))]
        public DateTime ExternalDiscountDueDateTimeDt
        {
            get => _externalDiscountDueDateTimeDt;
            set
            {
                _externalDiscountDueDateTimeDt = value;
                ExternalDiscountDueDateTimeDtChanged = true;
            }
        }

        private DateTime _externalDiscountDueDateTimeDt = ExternalDiscountDueDateTimeDtDefaultValue;

        #endregion /externalDiscountDueDate

        #region externalPaymentDueDate

        private static readonly DateTime ExternalPaymentDueDateTimeDtDefaultValue = DateTime2.MinSystemDate;

        /// <summary>
        /// Read directly by IsExternalPaymentDueDateTimeWarning. FixRedundancy fills it from the
        /// penalty date or from the accrual date plus 70 days.
        /// </summary>
        public bool ExternalPaymentDueDateTimeDtChanged { get; set; }

        [TaskProperty(PropertyGroup = RedundancyPg, DefaultValue = true, IsChangedName = nameof(ExternalPaymentDueDateTimeDtChanged))]
        public DateTime ExternalPaymentDueDateTimeDt
        {
            get => _externalPaymentDueDateTimeDt;
            set
            {
                _externalPaymentDueDateTimeDt = value;
                ExternalPaymentDueDateTimeDtChanged = true;
            }
        }

        private DateTime _externalPaymentDueDateTimeDt = ExternalPaymentDueDateTimeDtDefaultValue;

        #endregion /externalPaymentDueDate

        #region externalGosNumberString

        private const string ExternalGosNumberStringDefaultValue = "";

        /// <summary>
        /// Filled from GosNumber in the payload, falling back to an empty string. It is also
        /// returned as BaseObjectName.
        /// </summary>
        public bool ExternalGosNumberStringChanged { get; set; }

        [TaskProperty(PropertyGroup = RedundancyPg, DefaultValue = ExternalGosNumberStringDefaultValue, IsChangedName = nameof(ExternalGosNumberStringChanged))]
        public string ExternalGosNumberString
        {
            get => _externalGosNumberString;
            set
            {
                _externalGosNumberString = value;
                ExternalGosNumberStringChanged = true;
            }
        }

        private string _externalGosNumberString = "";

        #endregion /externalGosNumberString

        #region lastEventTapeComment

        private const string LastEventTapeCommentStringDefaultValue = "";

        /// <summary>
        /// Holds the JSON written by the LastEventTapeComment setter.
        /// </summary>
        public bool LastEventTapeCommentStringChanged { get; set; }

        [TaskProperty(PropertyGroup = MetaPg, DefaultValue = LastEventTapeCommentStringDefaultValue, IsChangedName = nameof(LastEventTapeCommentStringChanged))]
        public string LastEventTapeCommentString
        {
            get => _lastEventTapeCommentString;
            set
            {
                _lastEventTapeCommentString = value;
                LastEventTapeCommentStringChanged = true;
            }
        }

        private string _lastEventTapeCommentString = "";

        #endregion /lastEventTapeComment

        #region vehicleOwnerName

        private const string VehicleOwnerNameDefaultValue = "";

        /// <summary>
        /// No member of this class assigns it, and the Client and Contract setters leave it
        /// unchanged.
        /// </summary>
        public bool VehicleOwnerNameChanged { get; set; }

        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = VehicleOwnerNameDefaultValue, IsChangedName = nameof(VehicleOwnerNameChanged))]
        public string VehicleOwnerName
        {
            get => _vehicleOwnerName;
            set
            {
                _vehicleOwnerName = value;
                VehicleOwnerNameChanged = true;
            }
        }

        private string _vehicleOwnerName = "";

        #endregion /vehicleOwnerName

        #region flagsString

        private const string FlagsStringDefaultValue = "";

        /// <summary>
        /// Holds the JSON of the Flags list. Writing it directly does not refresh a Flags cache
        /// that was already built.
        /// </summary>
        public bool FlagsStringChanged { get; set; }

        [TaskProperty(PropertyGroup = MetaPg, DefaultValue = FlagsStringDefaultValue, IsChangedName = nameof(FlagsStringChanged))]
        public string FlagsString
        {
            get => _flagsString;
            set
            {
                _flagsString = value;
                FlagsStringChanged = true;
            }
        }

        private string _flagsString = "";

        #endregion /flagsString

        #region businessTasksString

        private const string BusinessTasksStringDefaultValue = "";

        /// <summary>
        /// Holds the JSON of the TasksInfo list. Writing it directly does not refresh a TasksInfo
        /// cache that was already built.
        /// </summary>
        public bool BusinessTasksStringChanged { get; set; }

        [TaskProperty(PropertyGroup = MetaPg, DefaultValue = BusinessTasksStringDefaultValue, IsChangedName = nameof(BusinessTasksStringChanged))]
        public string BusinessTasksString
        {
            get => _businessTasksString;
            set
            {
                _businessTasksString = value;
                BusinessTasksStringChanged = true;
            }
        }

        private string _businessTasksString = "";

        #endregion /businessTasksString

        #region dontAutoBind

        private const bool DontAutoBindDefaultValue = false;

        /// <summary>
        /// Stored as a Meta flag. Nothing in this class reads it.
        /// </summary>
        public bool DontAutoBindChanged { get; set; }

        [TaskProperty(PropertyGroup = MetaPg, DefaultValue = DontAutoBindDefaultValue, IsChangedName = nameof(DontAutoBindChanged))]
        public bool DontAutoBind
        {
            get => _dontAutoBind;
            set
            {
                _dontAutoBind = value;
                DontAutoBindChanged = true;
            }
        }

        private bool _dontAutoBind;

        #endregion /dontAutoBind

        #region companyPaymentCode

        private const long CompanyPaymentCodeDefaultValue = -1;

        /// <summary>
        /// A -1 default like the other id columns. No member of this class assigns it.
        /// </summary>
        public bool CompanyPaymentCodeChanged { get; set; }

        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = CompanyPaymentCodeDefaultValue, IsChangedName = nameof(CompanyPaymentCodeChanged))]
        public long CompanyPaymentCode
        {
            get => _companyPaymentCode;
            set
            {
                _companyPaymentCode = value;
                CompanyPaymentCodeChanged = true;
            }
        }

        private long _companyPaymentCode = -1;

        #endregion /companyPaymentCode

        #region isCompanyPaid

        private const bool IsCompanyPaidDefaultValue = false;

        public bool IsCompanyPaidChanged { get; set; }

        [TaskProperty(PropertyGroup = MetaPg, DefaultValue = IsCompanyPaidDefaultValue, IsChangedName = nameof(IsCompanyPaidChanged))]
        public bool IsCompanyPaid
        {
            get => _isCompanyPaid;
            set
            {
                _isCompanyPaid = value;
                IsCompanyPaidChanged = true;
            }
        }

        private bool _isCompanyPaid;

        #endregion /isCompanyPaid

        #region isSmsToClientSended

        private const bool IsSmsToClientSendedDefaultValue = false;

        /// <summary>
        /// A plain stored flag. No member of this class sets it.
        /// </summary>
        public bool IsSmsToClientSendedChanged { get; set; }

        [TaskProperty(PropertyGroup = MetaPg, DefaultValue = IsSmsToClientSendedDefaultValue, IsChangedName = nameof(IsSmsToClientSendedChanged))]
        public bool IsSmsToClientSended
        {
            get => _isSmsToClientSended;
            set
            {
                _isSmsToClientSended = value;
                IsSmsToClientSendedChanged = true;
            }
        }

        private bool _isSmsToClientSended;

        #endregion /isSmsToClientSended

        #region smsTaskId

        private const long SmsTaskIdDefaultValue = -1;

        /// <summary>
        /// Starts at -1, and no member of this class assigns it.
        /// </summary>
        public bool SmsTaskIdChanged { get; set; }

        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = SmsTaskIdDefaultValue, IsChangedName = nameof(SmsTaskIdChanged))]
        public long SmsTaskId
        {
            get => _smsTaskId;
            set
            {
                _smsTaskId = value;
                SmsTaskIdChanged = true;
            }
        }

        private long _smsTaskId = -1;

        #endregion /smsTaskId

        #region creationDate

        private static readonly DateTime CreationDateTimeDtDefaultValue = DateTime2.MinSystemDate;

        /// <summary>
        /// PreAdd and PreAddAsync set this through CreationDateTime when it still reads as null.
        /// </summary>
        public bool CreationDateTimeDtChanged { get; set; }

        [TaskProperty(PropertyGroup = RedundancyPg, DefaultValue = true, IsChangedName = nameof(CreationDateTimeDtChanged))]
        public DateTime CreationDateTimeDt
        {
            get => _creationDateTimeDt;
            set
            {
                _creationDateTimeDt = value;
                CreationDateTimeDtChanged = true;
            }
        }

        private DateTime _creationDateTimeDt = CreationDateTimeDtDefaultValue;

        #endregion /creationDate

        #region sourceString

        private const string SourceStringDefaultValue = "";

        /// <summary>
        /// A free-text Meta column that starts empty. No member of this class writes it.
        /// </summary>
        public bool SourceStringChanged { get; set; }

        [TaskProperty(PropertyGroup = MetaPg, DefaultValue = SourceStringDefaultValue, IsChangedName = nameof(SourceStringChanged))]
        public string SourceString
        {
            get => _sourceString;
            set
            {
                _sourceString = value;
                SourceStringChanged = true;
            }
        }

        private string _sourceString = "";

        #endregion /sourceString

        #region isClientPaysHimself

        private const bool IsClientPaysHimselfDefaultValue = false;

        public bool IsClientPaysHimselfChanged { get; set; }

        [TaskProperty(PropertyGroup = MetaPg, DefaultValue = IsCompanyPaidDefaultValue, IsChangedName = nameof(IsClientPaysHimselfChanged))]
        public bool IsClientPaysHimself
        {
            get => _isClientPaysHimself;
            set
            {
                _isClientPaysHimself = value;
                IsClientPaysHimselfChanged = true;
            }
        }

        private bool _isClientPaysHimself;

        #endregion /isClientPaysHimself

        #region isHidden

        private const bool IsHiddenDefaultValue = false;

        /// <summary>
        /// The Contract setter sets this to false whenever a contract with a positive id is bound.
        /// Nothing in this class sets it to true.
        /// </summary>
        public bool IsHiddenChanged { get; set; }

        [TaskProperty(PropertyGroup = MetaPg, DefaultValue = IsHiddenDefaultValue, IsChangedName = nameof(IsHiddenChanged))]
        public bool IsHidden
        {
            get => _isHidden;
            set
            {
                _isHidden = value;
                IsHiddenChanged = true;
            }
        }

        private bool _isHidden;

        #endregion /isHidden

        #region vehicleMethodOfUse

        /// <summary>
        /// Holds a code that VehicleMethodOfUseObject looks up in the method-of-use dictionary, and
        /// it is filled from the contract.
        /// </summary>
        private const string VehicleMethodOfUseDefaultValue = "";

        public bool VehicleMethodOfUseChanged { get; set; }

        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = VehicleMethodOfUseDefaultValue, IsChangedName = nameof(VehicleMethodOfUseChanged))]
        public string VehicleMethodOfUse
        {
            get => _vehicleMethodOfUse;
            set
            {
                _vehicleMethodOfUse = value;
                VehicleMethodOfUseChanged = true;
            }
        }

        private string _vehicleMethodOfUse = "";

        #endregion /vehicleMethodOfUse

        #endregion /fine-fields


        /// <summary>
        /// Stamps the creation time in UTC only on first insert, and only if no time was set. A
        /// value that was already set is kept.
        /// </summary>
        protected override void PreAdd(IDbTransaction transaction)
        {
            // CreationDateTime reads as null while the Dt column is at or below the minimum system
            // date. A default-constructed fine is therefore stamped here.
            if (CreationDateTime == null)
                CreationDateTime = DateTime.UtcNow;
            base.PreAdd(transaction);
        }

        /// <summary>
        /// Async counterpart of PreAdd. The creation stamp must be set before the base call so that
        /// it is part of the insert.
        /// </summary>
        protected override async System.Threading.Tasks.Task PreAddAsync(IDbTransaction transaction, System.Threading.CancellationToken ct)
        {
            // This is the same check as in PreAdd, so the sync and async insert paths stamp the
            // creation time the same way.
            if (CreationDateTime == null)
                CreationDateTime = DateTime.UtcNow;

            await base.PreAddAsync(transaction, ct);
        }

        #region prop vehicleFineData

        /// <summary>
        /// Lazily built from ServiceDataString on first read. If the string is empty or does not
        /// deserialize, a new empty VehicleFineData is returned and cached, so this getter never
        /// returns null.
        /// </summary>
        public VehicleFineData FineData
        {
            get
            {
                // After the first read the cache is returned even if ServiceDataString was
                // reassigned since then. Only the setter below replaces it.
                if (_fineData != null) return _fineData;
                return _fineData = ServiceDataString.Deserialize((VehicleFineData) null) ?? new VehicleFineData();
            }

            // Assigning the payload both re-serializes it and rewrites every redundant column
            // through FixRedundancy. Editing the returned object in place does neither.
            set
            {
                // FixRedundancy reads the _fineData field rather than the property, so the field
                // must hold the new value before that call.
                _fineData = value;
                // The setter dereferences the value, so assigning null throws before the redundant
                // columns are updated.
                ServiceDataString = _fineData.Serialize();
                // Without this call the JSON would change but the queryable columns would keep the
                // old payload's values.
                FixRedundancy();
            }
        }

        #endregion

        #region prop fineType

        /// <summary>
        /// Stored as a long, so values outside the enum round-trip unchanged. FixRedundancy
        /// defaults this to FineType.Fine.
        /// </summary>
        public FineType FineType
        {
            // The getter casts the stored long straight to the enum, so a value that is not a
            // defined member still comes back as that number.
            get => (FineType) FineTypeLong;
            // The value goes through int before it is widened to long and stored.
            set => FineTypeLong = (int) value;
        }

        #endregion

        /// <summary>
        /// Copies values out of the service payload into the flat columns so they can be stored and
        /// queried without deserializing ServiceDataString. Every assignment goes through a setter,
        /// so each copied column is marked changed even when its value is the same as before.
        /// </summary>
        void FixRedundancy()
        {
            // Reference fields fall back to an empty string, so the string columns hold "" rather
            // than null when the payload lacks them.
            DocumentTypeString = _fineData?.DocumentType ?? "";
            DocumentNumberString = _fineData?.DocumentNumber ?? "";
            UniqueFineIdString = _fineData?.UniqueFineId ?? "";
            // FineAmount falls back to 0 through the default constant when the payload has no
            // amount.
            FineTotalAmount = _fineData?.FineAmount ?? FineTotalAmountDefaultValue;
            FinePaidStatusString = _fineData?.PaidStatusString ?? "";


            // These wrappers map a null date to the minimum system date, so a missing creation or
            // update time is stored that way.
            ExternalCreationDateTime = _fineData?.ExternalCreationDateTime;
            ExternalUpdationDateTime = _fineData?.ExternalUpdationDateTime;
            // This assignment has no empty-string fallback, unlike the other string columns.
            ExternalIdString = _fineData?.CommonExteranlId;
            ExternalVehicleId = _fineData?.ExternalVehicleId;
            // Every call overwrites FineTypeLong, so a fine type set by hand is replaced by the
            // payload's value or by Fine.
            FineType = _fineData?.FineType ?? FineType.Fine;

            // Dates outside the DateTime2 range are dropped to null instead of being stored. Null
            // is then kept as DateTime2.MinSystemDate by the nullable wrapper.
            DateTime? dt = _fineData?.FineAccuringDate; 
            if (dt.HasValue)
                dt = dt.Value.InA2LibsDateTime2Range() ? dt : null; 
            // The accrual date must be stored before the payment due date is worked out, because
            // the fallback below reads FineAccuringDate back.
            FineAccuringDate = dt; 
            
            dt = _fineData?.DiscountDateTime; 
            if (dt.HasValue)
                dt = dt.Value.InA2LibsDateTime2Range() ? dt : null; 
            ExternalDiscountDueDateTime = dt;
            

            // A penalty date that is missing or outside the DateTime2 range is replaced by the
            // accrual date plus 70 days. For example, an accrual on 1 March gives a payment due
            // date of 10 May. If there is no usable accrual date either, the due date stays null.
            dt = _fineData?.PenaltyDateTime;
            // The fallback applies when the penalty date is missing or outside the DateTime2
            // range. A valid penalty date is stored unchanged.
            if (!dt.HasValue ||
                (dt.HasValue && dt.HasValue &&  !dt.Value.InA2LibsDateTime2Range()))
                dt = FineAccuringDate != null && 
                     FineAccuringDate != null && 
                     FineAccuringDate.Value > DateTime2.MinSystemDate ?
                         FineAccuringDate?.AddDays(70) : 
                         null;
            // When neither the penalty date nor the accrual date can be used, the wrapper stores
            // the minimum system date, which later reads as null.
            ExternalPaymentDueDateTime = dt;

            dt = _fineData?.ViolationDateTime;
            if (dt.HasValue)
                dt = dt.Value.InA2LibsDateTime2Range() ? dt : null; 
            ExternalFoundationDateTime = dt;
            
            // This column also serves as the object's display name through BaseObjectName.
            ExternalGosNumberString = _fineData?.GosNumber ?? "";
        }

        #region prop PaidStatus

        /// <summary>
        /// Maps the stored status string from the external service. Any string not in this list,
        /// including an empty one, reads as null.
        /// </summary>
        public PaidStatuses? PaidStatus
        {
            get
            {
                // Matching is exact and case-sensitive, so "Paid" or "paid " reads as null.
                switch (FinePaidStatusString)
                {
                    case "nopaid": return PaidStatuses.Unpaid;
                    case "paid": return PaidStatuses.Paid;
                    case "partpaid": return PaidStatuses.PartionallyPaid;
                    case "canceled": return PaidStatuses.Canceled;
                    default: return null;
                }
            }
            // Setting null stores an empty string, and that empty string reads back as null.
            set => FinePaidStatusString = PaidStatusToString(value) ?? "";
        }

        /// <summary>
        /// This is the inverse of the PaidStatus getter. The two switches must keep the same set of
        /// strings.
        /// </summary>
        public static string PaidStatusToString(PaidStatuses? value)
        {
            // An enum value outside the four cases, such as one made by a cast, falls through to
            // null. The PaidStatus setter then stores "".
            if (value != null)
                switch (value)
                {
                    case PaidStatuses.Unpaid: return "nopaid";
                    case PaidStatuses.Paid: return "paid";
                    case PaidStatuses.PartionallyPaid: return "partpaid";
                    case PaidStatuses.Canceled: return "canceled";
                }

            return null;
        }

        #endregion /prop

        #region prop ClientLegalType

        public ClientLegalStatusTypes ClientLegalType
        {
            // The value round-trips through int on write and is cast straight back on read.
            // ClientLoyaltyType below uses the same pattern.
            get => (ClientLegalStatusTypes) ClientLegalStatusTypeLong;
            set => ClientLegalStatusTypeLong = (int) value;
        }

        #endregion /prop

        #region prop ClientLoyaltyType

        public ClientLoyaltyStatusTypes ClientLoyaltyType
        {
            get => (ClientLoyaltyStatusTypes) ClientLoyaltyStatusTypeLong;
            set => ClientLoyaltyStatusTypeLong = (int) value;
        }


        #endregion /prop

        #region prop Client

        /// <summary>
        /// Reading loads the client from the database each time. Writing copies the id, name,
        /// default card and status types, and null resets each of them to its "none" default.
        /// </summary>
        public ClientInfo Client
        {
            // Each read calls GetClient, which goes to the factory, so repeated reads load the
            // client again rather than reuse a cached object.
            get => GetClient();
            set
            {
                // All five client columns are written on every assignment, so each of their
                // Changed flags is set even for a null client.
                ClientCode = value?.ID ?? -1;
                ClientName = value?.DisplayName ?? "";
                // A client without a default bank card gives an empty card number instead of
                // throwing.
                ClientCardNumber = value?.GetDefaultBankCard()?.FormattedNumber ?? "";
                ClientLegalType = value?.ClientLegalStatus ?? ClientLegalStatusTypes.None;
                ClientLoyaltyType = value?.ClientLoyaltyStatus ?? ClientLoyaltyStatusTypes.None;
            }
        }

        /// <summary>
        /// ClientCode is passed to the factory as it is, including -1. There is no local check like
        /// the one in GetContract.
        /// </summary>
        public ClientInfo GetClient(IDbTransaction transaction = null)
            => new ClientItemsFactory().GetById(ClientCode, transaction);

        #endregion

        #region prop VehicleMethodOfUseObject

        /// <summary>
        /// Null when either the stored code or the configured dictionary code is empty.
        /// </summary>
        public DictValue VehicleMethodOfUseObject
        {
            get
            {
                // Both codes must be non-empty. The dictionary code comes from VehicleConfig, and
                // the value code comes from the contract through the Contract setter.
                if (!string.IsNullOrEmpty(VehicleMethodOfUse) && !string.IsNullOrEmpty(VehicleConfig.MethodOfUseDictionaryCode))
                {
                    // The dictionary code selects the dictionary, and VehicleMethodOfUse selects
                    // the value within it.
                    return Dictionaries.Config.GetValue(VehicleConfig.MethodOfUseDictionaryCode, VehicleMethodOfUse);
                }
                return null;
            }
        }
        #endregion /prop Client
        
        #region prop Contract

        /// <summary>
        /// Reading loads the contract each time. Writing caches the number, branch and method of
        /// use. Binding to a real contract (a positive id) also un-hides the fine, but clearing the
        /// contract does not hide it again.
        /// </summary>
        public BaseDogovor Contract
        {
            get => GetContract();
            set
            {
                // The four cached columns are written before the id check, so clearing the
                // contract resets each of them to its default.
                ContractCode = value?.ID ?? -1;
                ContractName = value?.StringNumber ?? "";
                FilialId = value?.FromFilialId ?? -1;
                VehicleMethodOfUse = value?.ContractMethodOfUse ?? "";

                // ContractCode has just been set from value, so this check tells a real contract
                // apart from null or a non-positive id.
                if (ContractCode > 0)
                {
                    IsHidden = false;
                }
            }
        }

        /// <summary>
        /// Returns null without a database call when no contract is bound; unbound is -1 and any id
        /// of 0 or less counts as unbound.
        /// </summary>
        public BaseDogovor GetContract(IDbTransaction transaction = null)
            => ContractCode <= 0
                ? null
                : new ContractItemsFactory().GetById(ContractCode, transaction);

        #endregion /prop Contract
        
        #region prop PaymentDate

        /// <summary>
        /// DateTime2.MinSystemDate, or anything earlier, stands for "no date" in the stored column.
        /// The same mapping is used by every nullable date wrapper in this class.
        /// </summary>
        public DateTime? PaymentDateTime
        {
            get
            {
                var dt = PaymentDateDt;
                // For example, storing exactly the minimum system date reads back as null, so that
                // date cannot be kept as a real date.
                return DateTime2.MinSystemDate >= dt ? (DateTime?) null : dt;
            }
            // A null assignment stores the minimum system date, which the getter above maps back
            // to null.
            set => PaymentDateDt = value ?? DateTime2.MinSystemDate;
        }

        #endregion /prop PaymentDate

        #region prop Calculation

        /// <summary>
        /// Writing caches the payment id, accounting date and sum from the calculation. Assigning
        /// null resets them to -1, no date and 0.
        /// </summary>
        public CalculationInfo Calculation
        {
            get => GetCalculation();
            set
            {
                // The id decides whether GetCalculation makes a database call, so a calculation
                // with an id of 0 or less is stored but cannot be loaded back.
                PaymentCode = value?.Id ?? -1;
                // This goes through the nullable wrapper, so a missing accounting date is stored
                // as the minimum system date.
                PaymentDateTime = value?.AccountingDate;
                CalculationSum = value?.Sum ?? 0;
            }
        }

        /// <summary>
        /// Returns null without a database call when no calculation is bound; unbound is -1 and any
        /// id of 0 or less counts as unbound.
        /// </summary>
        public CalculationInfo GetCalculation(IDbTransaction transaction = null)
            => PaymentCode > 0 ? new CalculationItemsFactory().GetById(PaymentCode, transaction) : null;

        #endregion /prop Calculation

        #region prop PaymentInternalStatus

        public PaymentInternalStatuses PaymentInternalStatus
        {
            // The value is cast through int and stored as a long, like the other enum wrappers.
            get => (PaymentInternalStatuses) PaymentStatusLong;
            set => PaymentStatusLong = (int) value;
        }

        #endregion /prop PaymentInternalStatus

        #region prop ExternalCreationDateTime

        public DateTime? ExternalCreationDateTime
        {
            get
            {
                var dt = ExternalCreationDateTimeDt;
                // FixRedundancy sets this wrapper, and it reads back null for any date at or below
                // the minimum system date.
                return DateTime2.MinSystemDate >= dt ? (DateTime?) null : dt;
            }
            set => ExternalCreationDateTimeDt = value ?? DateTime2.MinSystemDate;
        }

        #endregion /prop ExternalCreationDateTime

        #region prop ExternalUpdationDateTime

        public DateTime? ExternalUpdationDateTime
        {
            get
            {
                var dt = ExternalUpdationDateTimeDt;
                // A missing update time in the payload is stored as the minimum system date and
                // reads back as null here.
                return DateTime2.MinSystemDate >= dt ? (DateTime?) null : dt;
            }
            set => ExternalUpdationDateTimeDt = value ?? DateTime2.MinSystemDate;
        }

        #endregion /prop ExternalUpdationDateTime

        #region prop ExternalVehicleId

        /// <summary>
        /// The value is kept as text. Anything that does not parse as a long, including an empty
        /// string, reads as null.
        /// </summary>
        public long? ExternalVehicleId
        {
            // long.TryParse with the default style accepts surrounding whitespace and a leading
            // sign. Text such as "12a", or a number outside the long range, reads as null.
            get => long.TryParse(ExternalVehicleIdString ?? "", out var v) ? v : (long?) null;
            // Writing null stores an empty string, which the getter reads back as null, so null
            // round-trips.
            set => ExternalVehicleIdString = value?.ToString() ?? "";
        }

        #endregion /prop ExternalVehicleId

        #region prop ExternalFoundationDateTime

        public DateTime? ExternalFoundationDateTime
        {
            get
            {
                var dt = ExternalFoundationDateTimeDt;
                // FixRedundancy fills this from the violation date, after dropping a value outside
                // the DateTime2 range to null.
                return DateTime2.MinSystemDate >= dt ? (DateTime?) null : dt;
            }
            set => ExternalFoundationDateTimeDt = value ?? DateTime2.MinSystemDate;
        }

        #endregion /prop ExternalFoundationDateTime

        #region prop FineAccuringDate

        public DateTime? FineAccuringDate
        {
            get
            {
                var dt = FineAccuringDateDt;
                // FixRedundancy reads this getter back right after writing it, to build the
                // fallback payment due date.
                return DateTime2.MinSystemDate >= dt ? (DateTime?) null : dt;
            }
            set => FineAccuringDateDt = value ?? DateTime2.MinSystemDate;
        }

        #endregion /prop FineAccuringDate

        #region prop IsExternalDiscountDueDateTimeWarning

        /// <summary>
        /// True when the fine is not paid and the discount due date is three days or fewer from
        /// today's local date. Dates already in the past also count, because the difference is then
        /// negative.
        /// </summary>
        public bool IsExternalDiscountDueDateTimeWarning
        {
            get
            {
                var r = false;
                // A null PaidStatus is not Paid, so an unknown or empty status string can also
                // raise the warning.
                if (PaidStatus != PaidStatuses.Paid)
                    if (ExternalDiscountDueDateTime != null &&
                        ExternalDiscountDueDateTime != null &&
                        ExternalDiscountDueDateTime.Value > DateTime2.MinSystemDate)
                        if ((ExternalDiscountDueDateTime.Value - DateTime.Now.Date).TotalDays <= 3)
                            r = true;
                return r;
            }
        }

        #endregion /prop IsExternalDiscountDueDateTimeWarning

        #region prop ExternalDiscountDueDateTime

        public DateTime? ExternalDiscountDueDateTime
        {
            get
            {
                var dt = ExternalDiscountDueDateTimeDt;
                // FineDiscountSum reads this wrapper and treats null as no discount.
                return DateTime2.MinSystemDate >= dt ? (DateTime?) null : dt;
            }
            set => ExternalDiscountDueDateTimeDt = value ?? DateTime2.MinSystemDate;
        }

        #endregion /prop ExternalDiscountDueDateTime

        #region prop ExternalPaymentDueDateTime

        public DateTime? ExternalPaymentDueDateTime
        {
            get
            {
                var dt = ExternalPaymentDueDateTimeDt;
                // FixRedundancy writes this wrapper, while the payment warning reads the raw Dt
                // column behind it.
                return DateTime2.MinSystemDate >= dt ? (DateTime?) null : dt;
            }
            set => ExternalPaymentDueDateTimeDt = value ?? DateTime2.MinSystemDate;
        }

        #endregion /prop ExternalPaymentDueDateTime

        #region prop IsExternalPaymentDueDateTimeWarning

        /// <summary>
        /// This works like the discount warning but uses a seven-day window. It reads the raw Dt
        /// column, where the minimum system date means no date is set.
        /// </summary>
        public bool IsExternalPaymentDueDateTimeWarning
        {
            get
            {
                var r = false;
                // The stored date keeps its time of day, while the current date is cut to
                // midnight. For example, a due date seven days ahead at midnight gives 7.0 and
                // warns, but one seven days ahead at noon gives 7.5 and does not.
                if (PaidStatus != PaidStatuses.Paid)
                    if (ExternalPaymentDueDateTimeDt > DateTime2.MinSystemDate)
                        if ((ExternalPaymentDueDateTimeDt - DateTime.Now.Date).TotalDays <= 7)
                            r = true;
                return r;
            }
        }

        #endregion /prop IsExternalPaymentDueDateTimeWarning

        #region prop DocumentType

        /// <summary>
        /// An empty or unrecognised DocumentTypeString reads as FinesDocumentType.none. Parsing is
        /// case-sensitive.
        /// </summary>
        public FinesDocumentType DocumentType
        {
            get
            {
                // Enum.TryParse also accepts numeric text, so a string such as "7" parses even
                // when no member has that value.
                var result = FinesDocumentType.none;
                if (!string.IsNullOrEmpty(_documentTypeString))
                    Enum.TryParse(_documentTypeString, out result);
                return result;
            }
            // ToString writes the member name, or the number for an undefined value. The getter
            // parses either form back.
            set => DocumentTypeString = value.ToString();
        }

        #endregion

        #region prop BaseObjectType

        /// <summary>
        /// BaseObjectName is the plate number, and ClientSlaveId and ClientSlaveName expose the
        /// cached client columns below.
        /// </summary>
        public override BaseObjectTypes BaseObjectType => BaseObjectTypes.VehicleFine;

        #endregion /prop BaseObjectType

        #region prop BaseObjectName

        /// <summary>
        /// The display name of the object is the plate number taken from the fine data.
        /// </summary>
        public override string BaseObjectName => ExternalGosNumberString;

        #endregion /BaseObjectName

        #region prop BaseobjectClassSlaveId (property unique for certain class types)

        /// <summary>
        /// These return the cached client columns without loading the client from the database.
        /// </summary>
        public long ClientSlaveId => ClientCode;
        public string ClientSlaveName => ClientName;

        #endregion /prop BaseobjectClassSlaveId

        /// <summary>
        /// The call goes to the fine factory's TryModify with the transaction and returns that
        /// call's result. The operationLog argument is not passed on.
        /// </summary>
        public bool Update(IDbTransaction transaction = null, StringBuilder operationLog = null)
            => new VehicleFineItemsFactory().TryModify(this, transaction: transaction);

        #region prop LastEventTapeComment

        /// <summary>
        /// Stored as JSON and read back as EventTapeItemMock, whatever concrete type was assigned.
        /// </summary>
        public IEventTapeItem LastEventTapeComment
        {
            // Each read deserializes the string again into a new object, so changes made to the
            // returned item are not stored.
            get => LastEventTapeCommentString.Deserialize((EventTapeItemMock) null);
            set => LastEventTapeCommentString = value.Serialize();
        }

        #endregion /prop LastEventTapeComment

        #region prop Flags

        /// <summary>
        /// Lazily deserialized from FlagsString and cached. Writing replaces the cache and
        /// re-serializes it, but items changed in place are not written back until the property is
        /// set again.
        /// </summary>
        public IEnumerable<FlagInfo> Flags
        {
            // On the first read, an empty or unreadable string gives an empty list, and that list
            // is cached. Later reads return the same list instance.
            get => _flags ?? (_flags = FlagsString.Deserialize((List<FlagInfo>) null) ?? new List<FlagInfo>());
            set
            {
                // ToList throws on a null value, so the empty-string branch below is only reached
                // with a list.
                _flags = value.ToList();
                if (_flags != null)
                    FlagsString = JsonConvert.SerializeObject(_flags);
                else
                    FlagsString = "";
            }
        }

        #endregion /prop Flags

        #region TasksInfo
        /// <summary>
        /// Same lazy cache and write-back rule as Flags, backed by BusinessTasksString.
        /// </summary>
        public IEnumerable<BusinessTaskInfo> TasksInfo
        {
            // The cache is filled only once, so assigning BusinessTasksString after a read does
            // not change what this getter returns.
            get => _tasksInfo ?? (_tasksInfo = BusinessTasksString.Deserialize((List<BusinessTaskInfo>) null) ?? new List<BusinessTaskInfo>());
            set
            {
                // ToList copies the incoming sequence, so later changes to the caller's collection
                // do not reach the cache or the stored JSON.
                _tasksInfo = value.ToList();
                if (_tasksInfo != null)
                    BusinessTasksString = JsonConvert.SerializeObject(_tasksInfo);
                else
                    BusinessTasksString = "";
            }
        }

        #endregion

        #region prop CreationDateTime

        public DateTime? CreationDateTime
        {
            get
            {
                var dt = CreationDateTimeDt;
                return DateTime2.MinSystemDate >= dt ? (DateTime?) null : dt;
            }
            set => CreationDateTimeDt = value ?? DateTime2.MinSystemDate;
        }

        #endregion /prop CreationDateTime

        #region prop Links

        /// <summary>
        /// Returns an empty string when no global server URL is configured. The query values are
        /// inserted without URL encoding.
        /// </summary>
        public string LinkToServerUrl
        {
            get
            {
                // Both query values are empty strings on a fine whose payload has not filled them,
                // and the link is still built.
                if (!string.IsNullOrEmpty(Config.GlobalUrlToServer))
                {
                    return Config.GlobalUrlToServer + "/fineInfo.aspx?" +
                                $"number={UniqueFineIdString}" +
                                $"&doc={DocumentNumberString}";
                }
                return "";
            }
        }

        /// <summary>
        /// Unlike LinkToServerUrl, this link is built even when ServiceUrl is empty.
        /// </summary>
        public string LinkToPhotosUrl
        {
            // Reading this link does not touch the payload, and it uses only the two cached string
            // columns.
            get => Config.ServiceUrl + "/finePhotos.aspx?" +
                   $"number={UniqueFineIdString}" +
                   $"&doc={DocumentNumberString}";
        }

        /// <summary>
        /// Empty when the fine has no pictures. Otherwise the picture URLs are joined with commas
        /// into one unencoded query value.
        /// </summary>
        public string LinkToCkadPhotosUrl
        {
            get
            {
                var r = "";
                // This read of FineData triggers the lazy parse of ServiceDataString. A null
                // Pictures list makes the comparison false, so the empty string is returned.
                if (FineData.Pictures?.Count > 0)
                {
                    r = Config.ServiceUrl + "/ckadPhotos.aspx?" +
                        $"number={UniqueFineIdString}" +
                        $"&ids={string.Join(",", FineData.Pictures.Select(x => x.Url))}";
                }
                return r;
            }
        }

        #endregion

        /// <summary>
        /// The name returned here is the TableName constant.
        /// </summary>
        protected override string GetTableName() => TableName;

        /// <summary>
        /// Lists every property group used by the TaskProperty attributes above. A new group
        /// constant must be added here too.
        /// </summary>
        public override IEnumerable<string> AllPropertyGroups()
        {
            // All five group constants are yielded, including DataPg, which none of the properties
            // above names.
            yield return CorePg;
            yield return BindingPg;
            yield return DataPg;
            yield return MetaPg;
            yield return RedundancyPg;
        }
    }
}
