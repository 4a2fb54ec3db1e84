/*
 * Holds one stored event record as a set of raw column properties (Int64, String, Double,
 * DateTime), each paired with a Changed flag that its setter raises. A TaskProperty attribute ties
 * each column to its flag, its default and one of five property groups. Typed wrapper properties
 * sit over the raw columns: they turn sentinel values into nulls, cast integers to enums, and look
 * up linked contract, client and vehicle objects by their stored codes. Inserts go through PreAdd
 * or PreAddAsync, which stamp the creation time before the base logic runs, while Update hands the
 * object to TpsEventItemsFactory. Derived values such as actual time, reaction time and geo text
 * are computed on each read from the raw columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using OBBELOR.Libs;
using JetBrains.Annotations;
using Newtonsoft.Json;
using DRADELIN.Base.Auto;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.Utils.Data;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Events;
using DRADELIN.Services.TpsEventsCommon;
using DRADELIN.Services.Geolink;

namespace DRADELIN.Base.TpsEvents
{
	/// <summary>
	/// Этот код был сгенерирован автоматически.
	/// </summary>
	public class TpsEvent : VerySmartTask<long>, IBaseObject, IClientHolder, IUpdateable, IEventTapeHolder
	{
		#region Константы

        /// <summary>
        /// Sentinel stored in the coordinate columns to mean "no position". It lies outside both
        /// the longitude and latitude ranges below, so the nullable wrappers read it back as null;
        /// for example, -200 &lt; -180 gives a null longitude.
        /// </summary>
        private const double NullValue = -200d;
        /// <summary>
        /// Inclusive bounds checked by the ExternalLongitude and ExternalLatitude getters; a stored
        /// value exactly on a bound, such as 180, is still returned as valid.
        /// </summary>
        private const double MinLongitude = -180d;
        private const double MaxLongitude = 180d;
        private const double MinLatitude = -90d;
        private const double MaxLatitude = 90d;

		/// <summary>
		/// Table name returned by GetTableName for storage.
		/// </summary>
		public const string TableName = "TpsEvent";

		/// <summary>
		/// Names of the five property groups. Every TaskProperty below refers to one of them, and
		/// AllPropertyGroups yields them in this order.
		/// </summary>
		private const string CorePg = "Core";
		private const string BindingPg = "Binding";
		private const string DataPg = "Data";
		private const string MetaPg = "Meta";
        private const string RedundancyPg = "Redundancy";

		#region [Логическое поле] ServiceType

		/// <summary>
		/// Zero default for the service provider column, which matches the implicit value of the
		/// backing field.
		/// </summary>
		private const Int64 ServiceTypeLnDefaultValue = default(Int64);

		#endregion

		#region [Текст] ServiceData

		private const String ServiceDataStringDefaultValue = "";

		#endregion

		#region [Идентификатор в реестре] Contract

		/// <summary>
		/// -1 marks "no contract linked"; the Contract setter writes it when null is assigned, and
		/// the backing field starts with it.
		/// </summary>
		private const Int64 ContractCodeDefaultValue = -1;

		private const string ContractNameDefaultValue = "";

		#endregion

		#region [Идентификатор в реестре] Client

		private const Int64 ClientCodeDefaultValue = -1;

		private const string ClientNameDefaultValue = "";

		#endregion

		#region [Идентификатор в реестре] Vehicle

		private const Int64 VehicleCodeDefaultValue = -1;

		private const string VehicleNameDefaultValue = "";

		#endregion

		#region [Текст с фиксированным размером поля] ExternalId

		private const String ExternalIdStringDefaultValue = "";

		#endregion

		#region [Текст с фиксированным размером поля] ExternalVehicleId

		private const String ExternalVehicleIdStringDefaultValue = "";

		#endregion

		#region [Текст с фиксированным размером поля] ExternalType

		private const String ExternalTypeStringDefaultValue = "";

		#endregion

		#region [Текст] ExternalDescription

		private const String ExternalDescriptionStringDefaultValue = "";

		#endregion

		#region [Положительное десятичное с плавающей точкой] ExternalLongitude

		/// <summary>
		/// Coordinates default to the sentinel, so a new event reads as having no position until
		/// both coordinates are set.
		/// </summary>
		private const Double ExternalLongitudeDblDefaultValue = NullValue;

		#endregion

		#region [Положительное десятичное с плавающей точкой] ExternalLatitude

		private const Double ExternalLatitudeDblDefaultValue = NullValue;

		#endregion

		#region [Идентификатор в реестре] FirstViewer

		private const Int64 FirstViewerCodeDefaultValue = -1;

		private const string FirstViewerNameDefaultValue = "";

		#endregion

		#region [Список заранее заготовленных значений] EventType

		private const Int64 EventTypeLnDefaultValue = default(Int64);

		#endregion

		#region [Список заранее заготовленных значений] ClientLoyaltyStatusType

		/// <summary>
		/// Backing value before any loyalty status is assigned; the ClientLoyaltyType getter casts
		/// it straight to the enum.
		/// </summary>
		private const Int64 ClientLoyaltyStatusTypeLongDefaultValue = -1;

		#endregion

		#region [Текст с фиксированным размером поля] Client

		private const String ClientCategoryDefaultValue = "";

		#endregion

		#region [Текст] LastEventTapeComment

		private const String LastEventTapeCommentStringDefaultValue = "";

		#endregion

		#region [Текст] NotificationName

		private const String NotificationNameDefaultValue = "";

		#endregion

		#endregion


        /// <summary>
        /// Uses the external identifier as the display name, so an event whose ExternalIdString is
        /// empty has an empty name.
        /// </summary>
        public override BaseObjectTypes BaseObjectType => BaseObjectTypes.TpsEvent;
        public override string BaseObjectName => ExternalIdString;
        /// <summary>
        /// Exposes the stored client code and name through IClientHolder without loading the client
        /// object.
        /// </summary>
        public long ClientSlaveId => (this).ClientCode;
        public string ClientSlaveName => (this).ClientName;


        /// <summary>
        /// Passes this object and the optional transaction to a new TpsEventItemsFactory and
        /// returns its TryModify result; the operationLog argument is not read here.
        /// </summary>
        public bool Update(IDbTransaction transaction = null,
            System.Text.StringBuilder operationLog = null)
        {
            return new TpsEventItemsFactory().TryModify(this, transaction);
        }

        /// <summary>
        /// Stamps the current UTC time only when no creation time is set, then calls the base
        /// insert logic, so a timestamp supplied earlier, for example from an import, is kept and
        /// the base code sees a filled value.
        /// </summary>
        protected override void PreAdd(IDbTransaction transaction)
        {
            if (!CreationDateTime.HasValue)
                CreationDateTime = DateTime.UtcNow;
            base.PreAdd(transaction);
        }

        /// <summary>
        /// Async form of PreAdd with the same rule; the two should change together so sync and
        /// async inserts stamp creation time the same way.
        /// </summary>
        protected override async Task PreAddAsync(IDbTransaction transaction, CancellationToken ct)
        {
            if (!CreationDateTime.HasValue)
                CreationDateTime = DateTime.UtcNow;
            await base.PreAddAsync(transaction, ct);
        }



		/// <summary>
		/// Полная обработка { Тип Обслуживания (Список заранее заготовленных значений) }
		/// </summary>
		public TpsEventProviders ServiceType
		{
			// Reads the stored Int64 as the provider enum; the setter narrows the enum through an
			// Int32 cast before it is widened back into the Int64 column.
			get { return (TpsEventProviders)ServiceTypeLn; }
			set { ServiceTypeLn = (Int32)value; }
		}

		#region [Идентификатор в реестре] Contract

		/// <summary>
		/// Полная обработка { Договор (Идентификатор в реестре) }
		/// </summary>
		public BaseDogovor Contract
		{
			// Every read of Contract runs a new factory lookup; nothing is cached, and the result
			// is null when no object is found.
			get { return GetContract(); }
			set
			{
				// Assigning a contract copies only its id and name into the columns; assigning
				// null resets them to -1 and an empty string.
				ContractCode = value?.BaseObjectId ?? ContractCodeDefaultValue;
				ContractName = value?.BaseObjectName ?? ContractNameDefaultValue;
			}
		}

		/// <summary>
		/// Получение ссылки на { Договор (Идентификатор в реестре) }
		/// </summary>
		/// <param name="transaction"> Транзакция </param>
		[CanBeNull]
		public BaseDogovor GetContract(IDbTransaction transaction = null)
		{
			// Resolves the contract from ContractCode, inside the given transaction when one is
			// passed.
			return new BaseObjectsFactory().GetById<BaseDogovor>(ContractCode, transaction);
		}


		#endregion


		#region [Идентификатор в реестре] Client

		/// <summary>
		/// Полная обработка { Клиент (Идентификатор в реестре) }
		/// </summary>
		public ClientInfo Client
		{
			// Each read loads the client again through GetClient.
			get { return GetClient(); }
			set
			{
				// Besides id and name, the setter copies the client's category and loyalty status
				// into this record; a null client writes -1, empty strings and
				// ClientLoyaltyStatusTypes.None.
				ClientCode = value?.BaseObjectId ?? ClientCodeDefaultValue;
				ClientName = value?.BaseObjectName ?? ClientNameDefaultValue;

                ClientCategory = value?.ClientCategory ?? ClientCategoryDefaultValue;
                ClientLoyaltyType = value?.ClientLoyaltyStatus ?? ClientLoyaltyStatusTypes.None;
			}
		}

		/// <summary>
		/// Получение ссылки на { Клиент (Идентификатор в реестре) }
		/// </summary>
		/// <param name="transaction"> Транзакция </param>
		[CanBeNull]
		public ClientInfo GetClient(IDbTransaction transaction = null)
		{
			// Resolves the client from ClientCode, optionally within the given transaction.
			return new BaseObjectsFactory().GetById<ClientInfo>(ClientCode, transaction);
		}


		#endregion


		#region [Идентификатор в реестре] Vehicle

		/// <summary>
		/// Полная обработка { Автомобиль (Идентификатор в реестре) }
		/// </summary>
		public AutoInfo Vehicle
		{
			// Each read loads the vehicle again through GetVehicle.
			get { return GetVehicle(); }
			set
			{
				// Copies the vehicle id and name; null resets them to -1 and an empty string.
				VehicleCode = value?.BaseObjectId ?? VehicleCodeDefaultValue;
				VehicleName = value?.BaseObjectName ?? VehicleNameDefaultValue;
			}
		}

		/// <summary>
		/// Получение ссылки на { Автомобиль (Идентификатор в реестре) }
		/// </summary>
		/// <param name="transaction"> Транзакция </param>
		[CanBeNull]
		public AutoInfo GetVehicle(IDbTransaction transaction = null)
		{
			// Resolves the vehicle from VehicleCode, optionally within the given transaction.
			return new BaseObjectsFactory().GetById<AutoInfo>(VehicleCode, transaction);
		}


		#endregion


		/// <summary>
		/// Полная обработка { Метка производства }
		/// </summary>
		[CanBeNull]
		public DateTime? CreationDateTime
		{
			// Any stored value at or before DateTime2.MinSystemDate reads as null, and assigning
			// null stores MinSystemDate, so null round-trips through the non-nullable column. The
			// same pattern is used by the other nullable timestamps.
			get { return CreationDateTimeDt <= DateTime2.MinSystemDate ? (DateTime?)null : CreationDateTimeDt; }
			set { CreationDateTimeDt = value ?? DateTime2.MinSystemDate; }
		}

		/// <summary>
		/// Полная обработка { Первоначальная метка производства }
		/// </summary>
		[CanBeNull]
		public DateTime? ExternalCreationDateTime
		{
			// Nullable view over ExternalCreationDateTimeDt, using the MinSystemDate sentinel;
			// ActualTime falls back to it when ExternalDateTime is null.
			get { return ExternalCreationDateTimeDt <= DateTime2.MinSystemDate ? (DateTime?)null : ExternalCreationDateTimeDt; }
			set { ExternalCreationDateTimeDt = value ?? DateTime2.MinSystemDate; }
		}

		/// <summary>
		/// Полная обработка { Метка события }
		/// </summary>
		[CanBeNull]
		public DateTime? ExternalDateTime
		{
			// Nullable view over ExternalDateTimeDt; ActualTime tries it first and ReactionTime
			// subtracts it.
			get { return ExternalDateTimeDt <= DateTime2.MinSystemDate ? (DateTime?)null : ExternalDateTimeDt; }
			set { ExternalDateTimeDt = value ?? DateTime2.MinSystemDate; }
		}

        [CanBeNull]
        public double? ExternalLongitude
        {
            get
            {
                // Returns null when the stored longitude is outside [-180, 180], which covers the
                // -200 sentinel; for example, 37.6 is returned and 181 becomes null. The setter
                // stores the sentinel for null but does not check the range of other values.
                return (ExternalLongitudeDbl > MaxLongitude ||
                    ExternalLongitudeDbl < MinLongitude)
                    ? (double?)null : ExternalLongitudeDbl;
            }
            set { ExternalLongitudeDbl = value ?? NullValue; }
        }

        [CanBeNull]
        public double? ExternalLatitude
        {
            get
            {
                // Same rule for latitude with [-90, 90]; for example, 95 and the -200 sentinel
                // both read as null.
                return (ExternalLatitudeDbl > MaxLatitude ||
                    ExternalLatitudeDbl < MinLatitude)
                    ? (double?)null : ExternalLatitudeDbl;
            }
            set { ExternalLatitudeDbl = value ?? NullValue; }
        }

		/// <summary>
		/// Полная обработка { Метка проcмотра }
		/// </summary>
		[CanBeNull]
		public DateTime? FirstViewDateTime
		{
			// Nullable view over FirstViewDateTimeDt with the MinSystemDate sentinel; ReactionTime
			// uses it as the moment the event was first seen.
			get { return FirstViewDateTimeDt <= DateTime2.MinSystemDate ? (DateTime?)null : FirstViewDateTimeDt; }
			set { FirstViewDateTimeDt = value ?? DateTime2.MinSystemDate; }
		}

		/// <summary>
		/// Полная обработка { Тип события }
		/// </summary>
		public TpsEventTypes EventType
		{
			// Casts the stored Int64 to the event type enum; the setter passes through an Int32
			// cast before storing.
			get { return (TpsEventTypes)EventTypeLn; }
			set { EventTypeLn = (Int32)value; }
		}

		/// <summary>
		/// Полная обработка { Фактическое время события }
		/// </summary>
		public DateTime ActualTime => ExternalDateTime ?? ExternalCreationDateTime ?? CreationDateTime ?? DateTime2.MinSystemDate;
        /// <summary>
        /// Полная обработка { Просмотр события пользователем }
        /// </summary>
        public bool Viewed => FirstViewerCode > 0;

        /// <summary>
        /// Returns Config.UnknownDefaultString unless both coordinates are valid; otherwise it
        /// builds "latitude, longitude". A null format falls back to "0.####", and a null provider
        /// falls back to CurrentUICulture. For example, 55.755831 and 37.617673 give "55.7558,
        /// 37.6177", and a culture with a comma decimal separator gives "55,7558, 37,6177".
        /// </summary>
        public string GetGeoStringView(string format = "0.####", IFormatProvider cultureInfo = null)
        {
            if (ExternalLatitude == null || ExternalLongitude == null)
            {
                return Config.UnknownDefaultString;
            }

            return
                ExternalLatitude.Value.ToString(format ?? "0.####", cultureInfo ?? CultureInfo.CurrentUICulture) + ", " +
                ExternalLongitude.Value.ToString(format ?? "0.####", cultureInfo ?? CultureInfo.CurrentUICulture);
        }

        [JsonIgnore]
        public string GeoLink
        {
            get
            {
                // A link is built only when both coordinates are valid and strictly positive; zero
                // or any negative value, such as a western longitude, yields an empty string. Each
                // read creates a new GeolinkService, and JsonIgnore keeps the value out of JSON
                // output.
                if (ExternalLatitude == null || ExternalLongitude == null || !(ExternalLatitude.Value > 0) || !(ExternalLongitude.Value > 0))
                {
                    return string.Empty;
                }

                return new GeolinkService().GetLink(ExternalLatitude.Value, ExternalLongitude.Value);
            }
        }
        /// <summary>
        /// Полная обработка { Время реакции }
        /// </summary>
        [CanBeNull]
        public TimeSpan? ReactionTime
        {
            get
            {
                // Each nullable timestamp is read once into a local, so the sentinel checks are
                // not repeated.
                var firstViewDateTime = FirstViewDateTime;
                var externalDateTime = ExternalDateTime;

                // Without both a first-view time and an event time there is no reaction time.
                if (firstViewDateTime == null || externalDateTime == null)
                {
                    return null;
                }

                // The result is the time of first view minus the time of the event; for example,
                // an event at 10:00 seen at 10:05 gives 00:05:00. It is negative if the view time
                // is earlier.
                return firstViewDateTime.Value - externalDateTime.Value;
            }
        }

		/// <summary>
		/// Полная обработка { Статус клиента лояльности }
		/// </summary>
		public ClientLoyaltyStatusTypes ClientLoyaltyType
		{
			// Casts the stored Int64 to the loyalty enum; the -1 default is cast as it is.
			get { return (ClientLoyaltyStatusTypes)ClientLoyaltyStatusTypeLong; }
			set { ClientLoyaltyStatusTypeLong = (Int64)value; }
		}

		/// <summary>
		/// Полная обработка { LastEventTapeComment }
		/// </summary>
		public IEventTapeItem LastEventTapeComment
		{
			// The stored JSON string is deserialized into a new EventTapeItemMock on every read,
			// so changing the returned object does not change the record until it is assigned back
			// through the setter, which serializes it into LastEventTapeCommentString.
			get { return LastEventTapeCommentString.Deserialize<EventTapeItemMock>(); }
			set { LastEventTapeCommentString = value.Serialize(); }
		}

		/// <summary>
		/// Возвращает имя таблицы на SQL-сервере сводного хранилища
		/// </summary>
		protected override string GetTableName()
		{
			// Supplies the table name constant to the base storage logic.
			return TableName;
		}

		/// <summary>
		/// Возвращает название всех групп полей
		/// </summary>
		public override IEnumerable<string> AllPropertyGroups()
		{
            // Lazily yields the five group names that the TaskProperty attributes refer to.
            yield return CorePg;
			yield return BindingPg;
			yield return DataPg;
			yield return MetaPg;
			yield return RedundancyPg;
		}


		#region [Логическое поле] ServiceType

		/// <summary>
		/// Признак внесения изменений в поле ServiceTypeLn
		/// </summary>
		public bool ServiceTypeLnChanged { get; set; }

		/// <summary>
		/// Полная обработка { ServiceTypeLn }
		/// </summary>
		[TaskProperty(IsChangedName = nameof(ServiceTypeLnChanged), DefaultValue = ServiceTypeLnDefaultValue, PropertyGroup = CorePg)]
		public Int64 ServiceTypeLn
		{
			// Every column setter stores the value and sets its Changed flag, even when the new
			// value equals the old one. This class never clears a flag, so a flag shows that a
			// value was assigned since it was last reset elsewhere.
			get { return _serviceTypeLn; }
			set
			{
				_serviceTypeLn = value; ServiceTypeLnChanged = true;
			}
		}

		/// <summary>
		/// Implicitly zero, matching ServiceTypeLnDefaultValue.
		/// </summary>
		private Int64 _serviceTypeLn;

		#endregion


		#region [Текст] ServiceData

		/// <summary>
		/// Признак внесения изменений в поле ServiceDataString
		/// </summary>
		public bool ServiceDataStringChanged { get; set; }

		/// <summary>
		/// Полная обработка { ServiceDataString }
		/// </summary>
		[TaskProperty(IsChangedName = nameof(ServiceDataStringChanged), DefaultValue = ServiceDataStringDefaultValue, PropertyGroup = CorePg)]
		public String ServiceDataString
		{
			get { return _serviceDataString; }
			set
			{
				_serviceDataString = value; ServiceDataStringChanged = true;
			}
		}

		/// <summary>
		/// Starts empty, matching ServiceDataStringDefaultValue.
		/// </summary>
		private String _serviceDataString = "";

		#endregion


		#region [Идентификатор в реестре] Contract

		/// <summary>
		/// Признак внесения изменений в поле ContractCode
		/// </summary>
		public bool ContractCodeChanged { get; set; }

		/// <summary>
		/// Полная обработка { ContractCode }
		/// </summary>
		[TaskProperty(IsChangedName = nameof(ContractCodeChanged), DefaultValue = ContractCodeDefaultValue, PropertyGroup = BindingPg)]
		public Int64 ContractCode
		{
			get { return _contractCode; }
			set
			{
				_contractCode = value; ContractCodeChanged = true;
			}
		}

		/// <summary>
		/// Starts at -1, matching ContractCodeDefaultValue, so a new event has no contract.
		/// </summary>
		private Int64 _contractCode = -1;

		/// <summary>
		/// Признак внесения изменений в поле ContractName
		/// </summary>
		public bool ContractNameChanged { get; set; }

		/// <summary>
		/// Полная обработка { ContractName }
		/// </summary>
		[TaskProperty(IsChangedName = nameof(ContractNameChanged), DefaultValue = ContractNameDefaultValue, PropertyGroup = BindingPg)]
		public String ContractName
		{
			get { return _contractName; }
			set
			{
				_contractName = value; ContractNameChanged = true;
			}
		}

		private String _contractName = "";

		#endregion


		#region [Идентификатор в реестре] Client

		/// <summary>
		/// Признак внесения изменений в поле ClientCode
		/// </summary>
		public bool ClientCodeChanged { get; set; }

		/// <summary>
		/// Полная обработка { ClientCode }
		/// </summary>
		[TaskProperty(IsChangedName = nameof(ClientCodeChanged), DefaultValue = ClientCodeDefaultValue, PropertyGroup = BindingPg)]
		public Int64 ClientCode
		{
			get { return _clientCode; }
			set
			{
				_clientCode = value; ClientCodeChanged = true;
			}
		}

		/// <summary>
		/// Starts at -1, so a new event has no client and GetClient looks up -1.
		/// </summary>
		private Int64 _clientCode = -1;

		/// <summary>
		/// Признак внесения изменений в поле ClientName
		/// </summary>
		public bool ClientNameChanged { get; set; }

		/// <summary>
		/// Полная обработка { ClientName }
		/// </summary>
		[TaskProperty(IsChangedName = nameof(ClientNameChanged), DefaultValue = ClientNameDefaultValue, PropertyGroup = BindingPg)]
		public String ClientName
		{
			get { return _clientName; }
			set
			{
				_clientName = value; ClientNameChanged = true;
			}
		}

		private String _clientName = "";

		#endregion


		#region [Идентификатор в реестре] Vehicle

		/// <summary>
		/// Признак внесения изменений в поле VehicleCode
		/// </summary>
		public bool VehicleCodeChanged { get; set; }

		/// <summary>
		/// Полная обработка { VehicleCode }
		/// </summary>
		[TaskProperty(IsChangedName = nameof(VehicleCodeChanged), DefaultValue = VehicleCodeDefaultValue, PropertyGroup = BindingPg)]
		public Int64 VehicleCode
		{
			get { return _vehicleCode; }
			set
			{
				_vehicleCode = value; VehicleCodeChanged = true;
			}
		}

		/// <summary>
		/// Starts at -1, so a new event has no vehicle.
		/// </summary>
		private Int64 _vehicleCode = -1;

		/// <summary>
		/// Признак внесения изменений в поле VehicleName
		/// </summary>
		public bool VehicleNameChanged { get; set; }

		/// <summary>
		/// Полная обработка { VehicleName }
		/// </summary>
		[TaskProperty(IsChangedName = nameof(VehicleNameChanged), DefaultValue = VehicleNameDefaultValue, PropertyGroup = BindingPg)]
		public String VehicleName
		{
			get { return _vehicleName; }
			set
			{
				_vehicleName = value; VehicleNameChanged = true;
			}
		}

		private String _vehicleName = "";

		#endregion


		#region [Интервал времени] CreationDateTime

		/// <summary>
		/// Признак внесения изменений в поле CreationDateTimeDt
		/// </summary>
		public bool CreationDateTimeDtChanged { get; set; }

		/// <summary>
		/// Полная обработка { CreationDateTimeDt }
		/// </summary>
		private static readonly DateTime CreationDateTimeDtDefaultValue = DateTime2.MinSystemDate;

		/// <summary>
		/// A DateTime cannot be an attribute argument, so this column's default is held in the
		/// static readonly field above while the attribute carries true for DefaultValue; the other
		/// timestamp columns do the same.
		/// </summary>
		[TaskProperty(IsChangedName = nameof(CreationDateTimeDtChanged), DefaultValue = true, PropertyGroup = CorePg)]
		public DateTime CreationDateTimeDt
		{
			get { return _creationDateTimeDt; }
			set
			{
				_creationDateTimeDt = value; CreationDateTimeDtChanged = true;
			}
		}

		/// <summary>
		/// Starts at MinSystemDate, so CreationDateTime reads as null until PreAdd or a caller sets
		/// it.
		/// </summary>
		private DateTime _creationDateTimeDt = CreationDateTimeDtDefaultValue;

		#endregion


		#region [Интервал времени] ExternalCreationDateTime

		/// <summary>
		/// Признак внесения изменений в поле ExternalCreationDateTimeDt
		/// </summary>
		public bool ExternalCreationDateTimeDtChanged { get; set; }

		/// <summary>
		/// Полная обработка { ExternalCreationDateTimeDt }
		/// </summary>
		private static readonly DateTime ExternalCreationDateTimeDtDefaultValue = DateTime2.MinSystemDate;

		/// <summary>
		/// External creation time is grouped under Redundancy together with the other external
		/// source fields.
		/// </summary>
		[TaskProperty(IsChangedName = nameof(ExternalCreationDateTimeDtChanged), DefaultValue = true, PropertyGroup = RedundancyPg)]
		public DateTime ExternalCreationDateTimeDt
		{
			get { return _externalCreationDateTimeDt; }
			set
			{
				_externalCreationDateTimeDt = value; ExternalCreationDateTimeDtChanged = true;
			}
		}

		/// <summary>
		/// Starts at MinSystemDate, so the external creation time reads as null until set.
		/// </summary>
		private DateTime _externalCreationDateTimeDt = ExternalCreationDateTimeDtDefaultValue;

		#endregion


		#region [Интервал времени] ExternalDateTime

		/// <summary>
		/// Признак внесения изменений в поле ExternalDateTimeDt
		/// </summary>
		public bool ExternalDateTimeDtChanged { get; set; }

		/// <summary>
		/// Полная обработка { ExternalDateTimeDt }
		/// </summary>
		private static readonly DateTime ExternalDateTimeDtDefaultValue = DateTime2.MinSystemDate;

		[TaskProperty(IsChangedName = nameof(ExternalDateTimeDtChanged), DefaultValue = true, PropertyGroup = RedundancyPg)]
		public DateTime ExternalDateTimeDt
		{
			get { return _externalDateTimeDt; }
			set
			{
				_externalDateTimeDt = value; ExternalDateTimeDtChanged = true;
			}
		}

		/// <summary>
		/// Starts at MinSystemDate, so ExternalDateTime reads as null until set.
		/// </summary>
		private DateTime _externalDateTimeDt = ExternalDateTimeDtDefaultValue;

		#endregion


		#region [Текст с фиксированным размером поля] ExternalId

		/// <summary>
		/// Признак внесения изменений в поле ExternalIdString
		/// </summary>
		public bool ExternalIdStringChanged { get; set; }

		/// <summary>
		/// Полная обработка { ExternalIdString }
		/// </summary>
		[TaskProperty(IsChangedName = nameof(ExternalIdStringChanged), DefaultValue = ExternalIdStringDefaultValue, PropertyGroup = RedundancyPg)]
		public String ExternalIdString
		{
			// This value also serves as BaseObjectName.
			get { return _externalIdString; }
			set
			{
				_externalIdString = value; ExternalIdStringChanged = true;
			}
		}

		private String _externalIdString = "";

		#endregion


		#region [Текст с фиксированным размером поля] ExternalVehicleId

		/// <summary>
		/// Признак внесения изменений в поле ExternalVehicleIdString
		/// </summary>
		public bool ExternalVehicleIdStringChanged { get; set; }

		/// <summary>
		/// Полная обработка { ExternalVehicleIdString }
		/// </summary>
		[TaskProperty(IsChangedName = nameof(ExternalVehicleIdStringChanged), DefaultValue = ExternalVehicleIdStringDefaultValue, PropertyGroup = RedundancyPg)]
		public String ExternalVehicleIdString
		{
			get { return _externalVehicleIdString; }
			set
			{
				_externalVehicleIdString = value; ExternalVehicleIdStringChanged = true;
			}
		}

		private String _externalVehicleIdString = "";

		#endregion


		#region [Текст с фиксированным размером поля] ExternalType

		/// <summary>
		/// Признак внесения изменений в поле ExternalTypeString
		/// </summary>
		public bool ExternalTypeStringChanged { get; set; }

		/// <summary>
		/// Полная обработка { ExternalTypeString }
		/// </summary>
		[TaskProperty(IsChangedName = nameof(ExternalTypeStringChanged), DefaultValue = ExternalTypeStringDefaultValue, PropertyGroup = RedundancyPg)]
		public String ExternalTypeString
		{
			get { return _externalTypeString; }
			set
			{
				_externalTypeString = value; ExternalTypeStringChanged = true;
			}
		}

		private String _externalTypeString = "";

		#endregion


		#region [Текст] ExternalDescription

		/// <summary>
		/// Признак внесения изменений в поле ExternalDescriptionString
		/// </summary>
		public bool ExternalDescriptionStringChanged { get; set; }

		/// <summary>
		/// Полная обработка { ExternalDescriptionString }
		/// </summary>
		[TaskProperty(IsChangedName = nameof(ExternalDescriptionStringChanged), DefaultValue = ExternalDescriptionStringDefaultValue, PropertyGroup = RedundancyPg)]
		public String ExternalDescriptionString
		{
			get { return _externalDescriptionString; }
			set
			{
				_externalDescriptionString = value; ExternalDescriptionStringChanged = true;
			}
		}

		private String _externalDescriptionString = "";

		#endregion


		#region [Положительное десятичное с плавающей точкой] ExternalLongitude

		/// <summary>
		/// Признак внесения изменений в поле ExternalLongitudeDbl
		/// </summary>
		public bool ExternalLongitudeDblChanged { get; set; }

		/// <summary>
		/// Полная обработка { ExternalLongitudeDbl }
		/// </summary>
		[TaskProperty(IsChangedName = nameof(ExternalLongitudeDblChanged), DefaultValue = ExternalLongitudeDblDefaultValue, PropertyGroup = RedundancyPg)]
		public Double ExternalLongitudeDbl
		{
			// Raw longitude column; any double is accepted here, and only the ExternalLongitude
			// wrapper treats out-of-range values as missing.
			get { return _externalLongitudeDbl; }
			set
			{
				_externalLongitudeDbl = value; ExternalLongitudeDblChanged = true;
			}
		}

		/// <summary>
		/// Starts at the -200 sentinel, so ExternalLongitude reads as null.
		/// </summary>
		private Double _externalLongitudeDbl = NullValue;

		#endregion


		#region [Положительное десятичное с плавающей точкой] ExternalLatitude

		/// <summary>
		/// Признак внесения изменений в поле ExternalLatitudeDbl
		/// </summary>
		public bool ExternalLatitudeDblChanged { get; set; }

		/// <summary>
		/// Полная обработка { ExternalLatitudeDbl }
		/// </summary>
		[TaskProperty(IsChangedName = nameof(ExternalLatitudeDblChanged), DefaultValue = ExternalLatitudeDblDefaultValue, PropertyGroup = RedundancyPg)]
		public Double ExternalLatitudeDbl
		{
			// Raw latitude column; range checking happens only in the ExternalLatitude wrapper.
			get { return _externalLatitudeDbl; }
			set
			{
				_externalLatitudeDbl = value; ExternalLatitudeDblChanged = true;
			}
		}

		/// <summary>
		/// Starts at the -200 sentinel, so ExternalLatitude reads as null.
		/// </summary>
		private Double _externalLatitudeDbl = NullValue;

		#endregion


		#region [Идентификатор в реестре] FirstViewer

		/// <summary>
		/// Признак внесения изменений в поле FirstViewerCode
		/// </summary>
		public bool FirstViewerCodeChanged { get; set; }

		/// <summary>
		/// Полная обработка { FirstViewerCode }
		/// </summary>
		[TaskProperty(IsChangedName = nameof(FirstViewerCodeChanged), DefaultValue = FirstViewerCodeDefaultValue, PropertyGroup = BindingPg)]
		public Int64 FirstViewerCode
		{
			// Viewed is true only when this code is greater than zero, so both -1 and 0 count as
			// not viewed.
			get { return _firstViewerCode; }
			set
			{
				_firstViewerCode = value; FirstViewerCodeChanged = true;
			}
		}

		/// <summary>
		/// Starts at -1, so a new event is not viewed.
		/// </summary>
		private Int64 _firstViewerCode = -1;

		/// <summary>
		/// Признак внесения изменений в поле FirstViewerName
		/// </summary>
		public bool FirstViewerNameChanged { get; set; }

		/// <summary>
		/// Полная обработка { FirstViewerName }
		/// </summary>
		[TaskProperty(IsChangedName = nameof(FirstViewerNameChanged), DefaultValue = FirstViewerNameDefaultValue, PropertyGroup = BindingPg)]
		public String FirstViewerName
		{
			get { return _firstViewerName; }
			set
			{
				_firstViewerName = value; FirstViewerNameChanged = true;
			}
		}

		private String _firstViewerName = "";

		#endregion


		#region [Интервал времени] FirstViewDateTime

		/// <summary>
		/// Признак внесения изменений в поле FirstViewDateTimeDt
		/// </summary>
		public bool FirstViewDateTimeDtChanged { get; set; }

		/// <summary>
		/// Полная обработка { FirstViewDateTimeDt }
		/// </summary>
		private static readonly DateTime FirstViewDateTimeDtDefaultValue = DateTime2.MinSystemDate;

		/// <summary>
		/// Raw first-view time; ReactionTime reads it through FirstViewDateTime.
		/// </summary>
		[TaskProperty(IsChangedName = nameof(FirstViewDateTimeDtChanged), DefaultValue = true, PropertyGroup = BindingPg)]
		public DateTime FirstViewDateTimeDt
		{
			get { return _firstViewDateTimeDt; }
			set
			{
				_firstViewDateTimeDt = value; FirstViewDateTimeDtChanged = true;
			}
		}

		private DateTime _firstViewDateTimeDt = FirstViewDateTimeDtDefaultValue;

		#endregion


		#region [Список заранее заготовленных значений] EventType

		/// <summary>
		/// Признак внесения изменений в поле EventTypeLn
		/// </summary>
		public bool EventTypeLnChanged { get; set; }

		/// <summary>
		/// Полная обработка { EventTypeLn }
		/// </summary>
		[TaskProperty(IsChangedName = nameof(EventTypeLnChanged), DefaultValue = EventTypeLnDefaultValue, PropertyGroup = CorePg)]
		public Int64 EventTypeLn
		{
			// Raw event type value read by the EventType enum wrapper.
			get { return _eventTypeLn; }
			set
			{
				_eventTypeLn = value; EventTypeLnChanged = true;
			}
		}

		private Int64 _eventTypeLn;

		#endregion


		#region [Список заранее заготовленных значений] ClientLoyaltyStatusType

		/// <summary>
		/// Признак внесения изменений в поле ClientLoyaltyStatusTypeLong
		/// </summary>
		public bool ClientLoyaltyStatusTypeLongChanged { get; set; }

		/// <summary>
		/// Полная обработка { ClientLoyaltyStatusTypeLong }
		/// </summary>
		[TaskProperty(IsChangedName = nameof(ClientLoyaltyStatusTypeLongChanged), DefaultValue = ClientLoyaltyStatusTypeLongDefaultValue, PropertyGroup = BindingPg)]
		public Int64 ClientLoyaltyStatusTypeLong
		{
			// Raw loyalty status; the Client setter and the ClientLoyaltyType wrapper both write
			// here.
			get { return _clientLoyaltyStatusTypeLong; }
			set
			{
				_clientLoyaltyStatusTypeLong = value; ClientLoyaltyStatusTypeLongChanged = true;
			}
		}

		private Int64 _clientLoyaltyStatusTypeLong = -1;

		#endregion


		#region [Текст с фиксированным размером поля] Client

		/// <summary>
		/// Признак внесения изменений в поле ClientCategory
		/// </summary>
		public bool ClientCategoryChanged { get; set; }

		/// <summary>
		/// Полная обработка { ClientCategory }
		/// </summary>
		[TaskProperty(IsChangedName = nameof(ClientCategoryChanged), DefaultValue = ClientCategoryDefaultValue, PropertyGroup = BindingPg)]
		public String ClientCategory
		{
			// Client category stored on the event itself; the Client setter fills it from the
			// assigned client.
			get { return _clientCategory; }
			set
			{
				_clientCategory = value; ClientCategoryChanged = true;
			}
		}

		private String _clientCategory = "";

		#endregion


		#region [Текст] LastEventTapeComment

		/// <summary>
		/// Признак внесения изменений в поле LastEventTapeCommentString
		/// </summary>
		public bool LastEventTapeCommentStringChanged { get; set; }

		/// <summary>
		/// Полная обработка { LastEventTapeCommentString }
		/// </summary>
		[TaskProperty(IsChangedName = nameof(LastEventTapeCommentStringChanged), DefaultValue = LastEventTapeCommentStringDefaultValue, PropertyGroup = MetaPg)]
		public String LastEventTapeCommentString
		{
			// JSON text behind LastEventTapeComment; an empty string is what a new event holds.
			get { return _lastEventTapeCommentString; }
			set
			{
				_lastEventTapeCommentString = value; LastEventTapeCommentStringChanged = true;
			}
		}

		private String _lastEventTapeCommentString = "";

		#endregion


		#region [Текст] NotificationName

		/// <summary>
		/// Признак внесения изменений в поле NotificationName
		/// </summary>
		public bool NotificationNameChanged { get; set; }

		/// <summary>
		/// Полная обработка { NotificationName }
		/// </summary>
		[TaskProperty(IsChangedName = nameof(NotificationNameChanged), DefaultValue = NotificationNameDefaultValue, PropertyGroup = CorePg)]
		public String NotificationName
		{
			// Notification name column in the Core group; nothing in this class derives it.
			get { return _notificationName; }
			set
			{
				_notificationName = value; NotificationNameChanged = true;
			}
		}

		private String _notificationName = "";

		#endregion

	}
}
