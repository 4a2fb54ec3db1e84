/*
 * Represents one telephone call as a stored task record. Each stored column is a backing field
 * behind a property whose setter raises that column's own Changed flag. A TaskProperty attribute
 * gives each column its default and one of three property groups: Binding, Core or Meta. Typed
 * views sit on top of these columns and turn shorts and longs into enums, sentinel dates into
 * nullable DateTime, and JSON strings into number, recording, flag and event-tape objects. Linked
 * users, clients, contracts, requests and related calls are requested from their factories on each
 * read, and setting one copies its code and display name into the row. The SetXFrom methods copy
 * values from another PhoneCall group by group through the inherited SetValuesFrom, Update writes
 * through PhoneCallsItemsFactory, and GetLinkForDownload resolves a recording URL by provider.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using Tortalor.Aquilon2.Core;

using OBBELOR.Libs;

using MangoCalls;
using MangoCalls.Common;

using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.Utils.Cloning;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Events;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Telephony.Extensions;
using DRADELIN.Base.Users;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Requests;

using DRADELIN.Phone;

namespace DRADELIN.Base.Telephony
{
    /// <summary>
    /// Звонок.
    /// </summary>
    [Serializable]
    public class PhoneCall : VerySmartTask<long>, ICloneable<PhoneCall>, IBaseObject, IBaseObject<long>, IFilialHolder, IUpdateable, IEventTapeHolder, IClientHolder, IFlags
    {
        #region статические константы для каждого поля, чтобы избежать дублирования их имён

        /// <summary>
        /// Returned by GetTableName, so this is the table name the inherited base class receives
        /// for these rows.
        /// </summary>
        public const string TableName = "PhoneCall";

        #region группы

        /// <summary>
        /// These three names are used by every TaskProperty attribute below, by AllPropertyGroups
        /// and by the SetXFrom methods. A property's group decides which of those copy methods
        /// carries it.
        /// </summary>
        private const string BindingPg = "Binding";
        private const string CorePg = "Core";
        private const string MetaPg = "Meta";

        #endregion группы

        #region имена и значения по умолчанию

        #region Абонент

        /// <summary>
        /// Link codes default to -1, meaning no linked object. The typed setters further down fall
        /// back to these constants when they are given null.
        /// </summary>
        private const long UserCodeDefaultValue = -1L;
        private const string UserNameDefaultValue = "";
        private const string UserExtensionStrDefaultValue = "";

        #endregion Абонент

        #region Антиабонент
        /// <summary>
        /// Uses the same -1 and empty-string pair as the subscriber user, so an unset counterpart
        /// reads the same way as an unset subscriber.
        /// </summary>
        private const long CallCompletionUserCodeDefaultValue = -1L;
        private const string CallCompletionUserNameDefaultValue = "";
        #endregion Антиабонент

        #region Контакт

        private const long ContactCodeDefaultValue = -1L;
        private const string ContactNameDefaultValue = "";

        #endregion Контакт

        #region Клиент

        private const long ClientCodeDefaultValue = -1L;
        private const string ClientNameDefaultValue = "";
        /// <summary>
        /// The two status defaults are -1 rather than an enum member. Until a client is assigned,
        /// ClientLegalStatus and ClientLoyaltyStatus therefore return the raw cast of -1, which is
        /// not necessarily the None member.
        /// </summary>
        private const int ClientLegalStatusIntDefaultValue = -1;
        private const int ClientLoyaltyStatusIntDefaultValue = -1;

        #endregion Клиент

        #region Договор

        private const long ContractCodeDefaultValue = -1L;
        private const string ContractNameDefaultValue = "";

        #endregion Договор

        #region Заявка

        private const long RequestCodeDefaultValue = -1L;
        private const string RequestNameDefaultValue = "";

        #endregion Заявка

        #region Телефонные данные

        private const string EntryIdDefaultValue = "";
        private const string CallIdDefaultValue = "";
        /// <summary>
        /// Direction, analysis flag and call state start at 0, but CallSubjectSh starts at -1. A
        /// fresh call therefore reads AnalysisComplete as false and CallSubject as the cast of -1.
        /// </summary>
        private const short CallDirectionShDefaultValue = 0;
        private const short AnalysisCompleteShDefaultValue = 0;
        private const long CallAnalysisIdDefaultValue = -1L;
        private const short CallSubjectShDefaultValue = -1;

        #endregion Телефонные данные

        #region Данные о звонке

        private const string FromNumberStrDefaultValue = "";
        private const string FromNumberClearingDefaultValue = "";
        private const string ToNumberStrDefaultValue = "";
        private const string ToNumberClearingDefaultValue = "";
        private const string LineNumberStrDefaultValue = "";
        private const long DisconnectReasonCodeDefaultValue = -1L;
        private const string CallRecordStrDefaultValue = "";
        private const short CallStateShDefaultValue = 0;
        private const short CallStateProcessedShDefaultValue = 0;
        private const string CallSubjectStrDefaultValue = "";

        #endregion Данные о звонке

        #region Служебные поля редактирования

        private const string CommentDefaultValue = "";

        private const long FilialCodeDefaultValue = -1L;
        private const string FilialNameDefaultValue = "";

        private const long ModeratorCodeDefaultValue = -1L;
        private const string ModeratorNameDefaultValue = "";

        private const string ModeratorCommentDefaultValue = "";
        private const bool ModeratorFlagDefaultValue = false;

        #endregion

        #region Редундантные данные

        /// <summary>
        /// -1 marks a duration that was never computed. FixRedundancy overwrites it with 0 or a
        /// real millisecond count as soon as a connect, disconnect or reconnect date is set through
        /// its property.
        /// </summary>
        private const long TalkDurationRedundancyDefaultValue = -1L;

        private const string LastEventTapeCommentStringDefaultValue = "";
        private const string FlagsStringDefaultValue = "";

        #endregion Редундантные данные

        #region Извлечение связей с базовыми объектами

        /// <summary>
        /// Both back enum properties stored as long. Before anything is assigned,
        /// LinkedBaseObjectType and OpenedBaseObjectType report the cast of -1.
        /// </summary>
        private const long LinkedBaseObjectTypeLongDefaultValue = -1L;
        private const long OpenedBaseObjectTypeLongDefaultValue = -1L;

        #endregion

        #region Реконнект звонка
        /// <summary>
        /// Unlike the other link codes these default to 0. GetCallbackCall and GetReconnectCall
        /// only query when the code is above zero, so 0 and any negative value both read as no
        /// linked call.
        /// </summary>
        private const long CallbackCodeDefaultValue = 0;
        private const bool LongestRecallFlagDefaultValue = false;
        private const long ReconnectCodeDefaultValue = 0;

        #endregion

        #region ReconnectDateTime
        private const string LinkToFileStrDefaultValue = "";
        #endregion

        #region MirerelShared 
        /// <summary>
        /// ExternalCallId also defaults to 0 rather than -1, and ExternalCallData to an empty
        /// string.
        /// </summary>
        private const long ExternalCallIdDefaultValue = 0;
        private const string ExternalCallDataDefaultValue = "";
        #endregion
        #endregion имена и значения по умолчанию

        #endregion статические константы для каждого поля

        #region Абстракции

        /// <summary>
        /// Fixed to Call for every instance; it does not depend on any stored field.
        /// </summary>
        public override BaseObjectTypes BaseObjectType
        {
            get
            {
                return BaseObjectTypes.Call;
            }
        }
        public override string BaseObjectName
        {
            get
            {
                // The external number is taken from the extension method and used twice: once
                // cleared into OriginalPhone, and once through its Item2 flag to mark the number
                // as international. A null result gives International false.
                var phone = this.GetExternalNumber();
                var phoneInfo = new PhoneInfo()
                {
                    OriginalPhone = phone.ToClearingNumber(),
                    International = phone?.Item2 == true
                };
                // Joins three parts with semicolons: the formatted phone, TalkDuration in the
                // custom h:mm:ss pattern, and ClientName. With TalkDuration at 3,725,000 ms the
                // middle part is 1:02:05. The h specifier shows only the hours component, so days
                // are not shown.
                return String.Concat(phoneInfo.FormattedPhone, ";", String.Format("{0:h\\:mm\\:ss}", TalkDuration), ";", ClientName);
            }
        }

        /// <summary>
        /// Exposes FilialCode directly, so an unset filial reports -1.
        /// </summary>
        public long BaseObjectFilialId
        {
            get
            {
                return FilialCode;
            }
        }

        /// <summary>
        /// Constant -1 for every call, whatever the linked client or filial.
        /// </summary>
        public long BaseObjectCompanyId
        {
            get
            {
                return -1L;
            }
        }

        /// <summary>
        /// Each call creates a new PhoneCallsItemsFactory and returns whatever TryModify reports
        /// for this instance within the given transaction. The operationLog argument is not passed
        /// on.
        /// </summary>
        public bool Update(IDbTransaction transaction = null, StringBuilder operationLog = null)
        {
            var phoneFactory = new PhoneCallsItemsFactory();
            return phoneFactory.TryModify(this, transaction);
        }
        #endregion Абстракции

        #region Интерфейсы

        #region IClientHolder
        /// <summary>
        /// ID клиента.
        /// </summary>        
        public long ClientSlaveId
        {
            // Returns the stored ClientCode without a lookup, so it stays -1 until a client code
            // has been set.
            get
            {
                return ClientCode;
            }
        }

        public string ClientSlaveName
        {
            get
            {
                // Returns the copied display name from the row, not a freshly loaded client name.
                return ClientName;
            }
        }
        #endregion IClientHolder

        #region IEventTapeHolder

        /// <summary>
        /// Последняя информация для ленты событий.
        /// </summary>        
        public IEventTapeItem LastEventTapeComment
        {
            get
            {
                // The stored string is deserialized as the concrete EventTapeItemMock type, so
                // readers get that type whatever implementation was assigned.
                return LastEventTapeCommentString.Deserialize<EventTapeItemMock>(null);
            }
            set
            {
                // Only the serialized form is kept. Reading the property back builds a new object
                // from LastEventTapeCommentString rather than returning the assigned instance.
                LastEventTapeCommentString = value.Serialize();
            }
        }
        #endregion IEventTapeHolder

        #region IIdentifiable

        //определен в базовом классе

        #endregion IIdentifiable

        #endregion Интерфейсы

        #region Свойства готовых объектов

        #region Пользователь (Абонент)

        public User User
        {
            get
            {
                // Each read asks the shared UserItemsFactory instance for UserCode. With the
                // default code of -1, what comes back depends on that factory.
                return UserItemsFactory.Instance.GetUser(UserCode);
            }
            set
            {
                // Copies the user's ID and FIO into the stored columns. Null resets them to -1 and
                // an empty string.
                UserCode = value?.ID ?? UserCodeDefaultValue;
                UserName = value?.FIO ?? UserNameDefaultValue;
            }
        }

        #endregion

        #region Пользователь (Антиабонент)

        public User CallCompletionUser
        {
            get
            {
                return UserItemsFactory.Instance.GetUser(CallCompletionUserCode);
            }
            set
            {
                // Same pattern as User, using the User default constants, which hold the same -1
                // and empty values as the counterpart constants.
                CallCompletionUserCode = value?.ID ?? UserCodeDefaultValue;
                CallCompletionUserName = value?.FIO ?? UserNameDefaultValue;
            }
        }

        #endregion

        #region Клиент

        /// <summary>
        /// Creates a new ClientItemsFactory per call and looks up ClientCode within the optional
        /// transaction. The Client property calls this without a transaction.
        /// </summary>
        public ClientInfo GetClient(IDbTransaction transaction = null)
        {
            var clientFactory = new ClientItemsFactory();
            return clientFactory.GetById(ClientCode, transaction);
        }

        /// <summary>
        /// Получает Клиента по коду ClientCode и всегда возвращает какой-то объект, даже если его(КЛиента) нет.
        /// Если в базе не найден клиент, то будет возвращён объект ClientInfo и Id будет -1. Полезен для не вываливания в случае некорректной ссылки на Клиента.
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public ClientInfo GetClientSafe(IDbTransaction transaction = null)
        {
            // Delegates to the static ClientItemsFactory.GetClientSafe with the stored ClientCode.
            return ClientItemsFactory.GetClientSafe(ClientCode, transaction);
        }
        
        /// <summary>
        /// Клиент
        /// </summary>
        public ClientInfo Client
        {
            get
            {
                // Performs a factory lookup on every read. Callers that need the client several
                // times should keep the result rather than read the property repeatedly.
                return GetClient();
            }
            set
            {
                // Copies ID, display name and both statuses, so the row can show the client
                // without a lookup. With null the code becomes -1 and the statuses None, but
                // ClientName is set to null rather than the empty default.
                ClientCode = value?.ID ?? ClientCodeDefaultValue;
                ClientName = value?.DisplayName;
                ClientLegalStatus = value?.ClientLegalStatus ?? ClientLegalStatusTypes.None;
                ClientLoyaltyStatus = value?.ClientLoyaltyStatus ?? ClientLoyaltyStatusTypes.None;
            }
        }

        #endregion

        #region Контакт

        public ClientInfo GetContact(IDbTransaction transaction = null)
        {
            var clientFactory = new ClientItemsFactory();
            // Contacts are loaded with the same client factory as clients, only keyed by
            // ContactCode, so GetContact returns a ClientInfo.
            return clientFactory.GetById(ContactCode, transaction);
        }

        /// <summary>
        /// Контакт
        /// </summary>
        public ClientInfo Contact
        {
            get
            {
                return GetContact();
            }
            set
            {
                // With null, ContactCode returns to -1 while ContactName becomes null rather than
                // the empty default.
                ContactCode = value?.ID ?? ContactCodeDefaultValue;
                ContactName = value?.DisplayName;
            }
        }

        #endregion

        #endregion

        #region Свойства объектов, конвертируемые из своих данных

        /// <summary>
        /// Клиент лояльности.
        /// </summary>
        public ClientLoyaltyStatusTypes ClientLoyaltyStatus
        {
            get
            {
                // A plain cast of the stored int with no range check, so any stored number,
                // including the -1 default, comes through unchanged.
                return (ClientLoyaltyStatusTypes)ClientLoyaltyStatusInt;
            }
            set
            {
                ClientLoyaltyStatusInt = (int)value;
            }
        }

        /// <summary>
        /// Юридический статус клиента.
        /// </summary>
        public ClientLegalStatusTypes ClientLegalStatus
        {
            get
            {
                return (ClientLegalStatusTypes)ClientLegalStatusInt;
            }
            set
            {
                // Stores the enum's underlying int, which is what the row keeps and what group
                // copies move.
                ClientLegalStatusInt = (int)value;
            }
        }

        #region Договор

        public BaseDogovor Contract
        {
            get
            {
                // Creates a new ContractItemsFactory for each read and passes no transaction.
                var factory = new ContractItemsFactory();
                return factory.GetById(ContractCode);
            }
            set
            {
                ContractCode = value?.ID ?? ContractCodeDefaultValue;
                // The contract's StringNumber is what is kept as ContractName. Null restores -1
                // and an empty string.
                ContractName = value?.StringNumber ?? ContractNameDefaultValue;
            }
        }

        /// <summary>
        /// Сет для взаимодействия с модулем.
        /// </summary>
        public BaseContractModuleDto ContractDto
        {
            set
            {
                // Write-only path that fills the same two columns from a module DTO, taking its
                // BaseObjectId as the code. Whichever of Contract or ContractDto is set last wins.
                ContractCode = value?.BaseObjectId ?? ContractCodeDefaultValue;
                ContractName = value?.StringNumber ?? ContractNameDefaultValue;
            }
        }
        #endregion

        ///<summary>
        /// Заявка
        /// </summary>
        public Request Request
        {
            get
            {
                var factory = new RequestItemsFactory();
                // Looked up by RequestCode with an explicit null transaction on every read.
                return factory.GetById(RequestCode, null);
            }
            set
            {
                // The request's ItemID becomes RequestCode and its Source becomes RequestName.
                // Null restores the defaults.
                RequestCode = value?.ItemID ?? RequestCodeDefaultValue;
                RequestName = value?.Source ?? RequestNameDefaultValue;
            }
        }

        public RequestModuleDto RequestDto
        {
            set
            {
                // Write-only counterpart of Request for module DTOs. It fills the same two
                // columns, taking BaseObjectId as the code.
                RequestCode = value?.BaseObjectId ?? RequestCodeDefaultValue;
                RequestName = value?.Source ?? RequestNameDefaultValue;
            }
        }
        public bool AnalysisComplete
        {
            get
            {
                // Any positive stored short counts as true, so 0 and negative values both read as
                // false. The setter only ever writes 0 or 1.
                return AnalysisCompleteSh > 0;
            }
            set
            {
                AnalysisCompleteSh = (short)(value ? 1 : 0);
            }
        }

        public CallDirections CallDirection
        {
            get
            {
                // Cast without validation. The default 0 becomes whichever CallDirections member
                // has value 0.
                return (CallDirections)CallDirectionSh;
            }
            set
            {
                CallDirectionSh = (short)value;
            }
        }

        /// <summary>
        /// Узнаёт тип тематики как ReformatType.
        /// </summary>
        public CallSubject CallSubject
        {
            get
            {
                // Cast from the stored short. With the -1 default, the result is the CallSubject
                // value -1.
                return (CallSubject)CallSubjectSh;
            }
            set
            {
                CallSubjectSh = (short)value;
            }
        }

        /// <summary>
        /// Дата и время создания звонка.
        /// </summary>
        public DateTime? CreatedDateTime
        {
            get
            {
                // Dates at or before DateTime2.MinSystemDate are treated as absent. The default
                // field value therefore reads as null, and setting null stores MinSystemDate back,
                // so null round-trips.
                return DateTime2.MinSystemDate >= CreatedDateTimeDt
                    ? (DateTime?)null
                    : CreatedDateTimeDt;
            }
            set
            {
                // Null is stored as the MinSystemDate sentinel, because the backing column is a
                // non-nullable DateTime.
                CreatedDateTimeDt = value ?? DateTime2.MinSystemDate;
            }
        }

        /// <summary>
        /// Дата и время появления звонка. Может появиться даже если абонент не поднял трубку.
        /// </summary>
        public DateTime? AppearedDateTime
        {
            get
            {
                return DateTime2.MinSystemDate >= AppearedDateTimeDt
                    ? (DateTime?)null
                    : AppearedDateTimeDt;
            }
            set
            {
                // The same sentinel round-trip as CreatedDateTime applies to the appeared date.
                AppearedDateTimeDt = value ?? DateTime2.MinSystemDate;
            }
        }

        /// <summary>
        /// Дата и время подключения к разговору. Если dt_connected не null, звонок успешный.
        /// </summary>
        public DateTime? ConnectedDateTime
        {
            get
            {
                return DateTime2.MinSystemDate >= ConnectedDateTimeDt
                    ? (DateTime?)null
                    : ConnectedDateTimeDt;
            }
            set
            {
                // Goes through ConnectedDateTimeDt's setter, so assigning here also recomputes
                // TalkDurationRedundancy.
                ConnectedDateTimeDt = value ?? DateTime2.MinSystemDate;
            }
        }

        /// <summary>
        /// Дата и время окончания разговора.
        /// </summary>
        public DateTime? DisconnectedDateTime
        {
            get
            {
                return DateTime2.MinSystemDate >= DisconnectedDateTimeDt
                    ? (DateTime?)null
                    : DisconnectedDateTimeDt;
            }
            set
            {
                // Goes through DisconnectedDateTimeDt's setter, so assigning here also recomputes
                // TalkDurationRedundancy.
                DisconnectedDateTimeDt = value ?? DateTime2.MinSystemDate;
            }
        }

        /// <summary>
        /// Дата и время появления вызова или его создания (в случае, если появления не было и дата появления не отображалась).
        /// </summary>
        public DateTime? AppearedOrCreatedDateTime
        {
            get
            {
                // Prefers the appeared time and falls back to the created time. For a call with no
                // appeared date but created at 09:15, the result is 09:15. When neither is set,
                // the result is null.
                return AppearedDateTime ?? CreatedDateTime;
            }
        }

        /// <summary>
        /// Текущее состояние вызова. Для одного и того же вызова это состояние может (и будет) меняться в течение его жизненного цикла.
        /// </summary>
        public CallState CallState
        {
            get
            {
                // Cast of CallStateSh. IsMissed relies on the numeric order of CallState members
                // through its >= comparison.
                return (CallState)CallStateSh;
            }
            set
            {
                CallStateSh = (short)value;
            }
        }

        /// <summary>
        /// Тип полученного результата после обработки звонка.
        /// </summary>
        public CallState CallStateProcessed
        {
            get
            {
                return (CallState)CallStateProcessedSh;
            }
            set
            {
                CallStateProcessedSh = (short)value;
            }
        }

        /// <summary>
        /// Данные о номере А.
        /// </summary>
        public NumberRecord FromNumberRecord
        {
            get
            {
                // Deserializes FromNumberStr on every read. A null string or a null result gives a
                // new, empty NumberRecord instead of null.
                return FromNumberStr?.Deserialize<NumberRecord>() ?? new NumberRecord();
            }
            set
            {
                // Writes both the JSON and the cleared number in one step, which keeps
                // FromNumberStr and FromNumberClearing in step. Assigning FromNumberStr directly
                // does not update FromNumberClearing.
                string serializedValue = value?.Serialize();
                FromNumberStr = serializedValue ?? FromNumberStrDefaultValue;
                FromNumberClearing = (value?.ClearingNumber).ToClearingNumber();
            }
        }

        /// <summary>
        /// Данные о номере B.
        /// </summary>
        public NumberRecord ToNumberRecord
        {
            get
            {
                return ToNumberStr?.Deserialize<NumberRecord>() ?? new NumberRecord();
            }
            set
            {
                string serializedValue = value?.Serialize();
                ToNumberStr = serializedValue ?? ToNumberStrDefaultValue;
                // Same pairing for number B: ToNumberClearing is derived from the record's
                // ClearingNumber each time the record is set.
                ToNumberClearing = (value?.ClearingNumber).ToClearingNumber();
            }
        }

        /// <summary>
        /// Длительность разговора.
        /// </summary>
        public TimeSpan TalkDuration
        {
            get
            {
                // Converts the stored milliseconds: 150,000 gives 00:02:30. Before any date setter
                // has run, the stored -1 gives minus one millisecond.
                return TimeSpan.FromMilliseconds(TalkDurationRedundancy);
            }
        }

        /// <summary>
        /// Обновляет данные из зависимых полей
        /// </summary>
        public void FixRedundancy()
        {
            // Yields 0 unless both connect and disconnect dates are present, otherwise the
            // whole-millisecond difference. For example, connected 10:00:00 and disconnected
            // 10:02:30 give 150,000. The date setters call this, so either order of assignment
            // ends with the right value once both are set.
            TalkDurationRedundancy = ConnectedDateTime == null || DisconnectedDateTime == null
                ? 0L
                : (long)(DisconnectedDateTime.Value - ConnectedDateTime.Value).TotalMilliseconds;
        }

        /// <summary>
        /// Данные о записи разговора.
        /// </summary>
        public TalkRecordingData Recording
        {
            get
            {
                // A null deserialization result is replaced with a new TalkRecordingData, so
                // callers always get an object, though possibly one without a ProviderType.
                return CallRecordStr.Deserialize<TalkRecordingData>(null) ?? new TalkRecordingData();
            }

            set
            {
                // Serializes with JsonConvert directly. Null is stored as the empty default rather
                // than as the JSON literal null.
                CallRecordStr = value == null ? CallRecordStrDefaultValue : JsonConvert.SerializeObject(value);
            }
        }

        /// <summary>
        /// Был ли звонок пропущен. Это факт того, что соединение не было успешным и не было исходящим звонком.
        /// Альтернативный вариант определения – звонок пропущен, если он сопровождался последующим звонком с того же номера.
        /// </summary>
        public bool IsMissed
        {
            get
            {
                // True when there is no connect date and the state has reached Appeared or any
                // later member of CallState. A call that never appeared is therefore not counted
                // as missed.
                return ConnectedDateTime == null &&
                    CallState >= CallState.Appeared;
            }
        }

        /// <summary>
        /// Заполнялась ли по данному номеру обработка звонка.
        /// </summary>
        public bool IsUserHandled
        {
            get
            {
                // Any non-empty CallSubjectStr counts as handled, whatever CallSubjectSh holds.
                return !String.IsNullOrEmpty(CallSubjectStr);
            }
        }

        /// <summary>
        /// Выдаёт клон этого объекта.
        /// </summary>
        public PhoneCall Clone
        {
            get
            {
                // Casts the result of the inherited Clone() to PhoneCall. If that method returned
                // another type, the cast would throw InvalidCastException.
                return (PhoneCall)Clone();
            }
        }

        /// <summary>
        /// Является ли этот разговор успешным или нет.
        /// </summary>
        public CallConnectionStatus ConnectionStatus
        {
            get
            {
                // A missed incoming call gives MissedCall, and a missed outgoing call gives
                // ClientUnavailable. A missed call with any other direction stays Undefined. Every
                // call that is not missed, including one whose state never reached Appeared, gives
                // SuccessfulConnection.
                CallConnectionStatus result = CallConnectionStatus.Undefined;
                if (IsMissed)
                {
                    switch (CallDirection)
                    {
                        case CallDirections.In:
                            result = CallConnectionStatus.MissedCall;
                            break;
                        case CallDirections.Out:
                            result = CallConnectionStatus.ClientUnavailable;
                            break;
                    }
                }
                else
                {
                    result = CallConnectionStatus.SuccessfulConnection;
                }
                return result;
            }
        }

        /// <summary>
        /// Статус обработки звонка.
        /// </summary>
        public CallProcessingStatus ProcessingStatus
        {
            get
            {
                CallProcessingStatus result = CallProcessingStatus.Undefined;
                // A filled subject wins even for missed calls. Otherwise only successful
                // connections become NotProcessed, and missed or undefined ones stay Undefined.
                if (!String.IsNullOrEmpty(CallSubjectStr))
                {
                    result = CallProcessingStatus.Processed;
                }
                else if (ConnectionStatus == CallConnectionStatus.SuccessfulConnection)
                {
                    result = CallProcessingStatus.NotProcessed;
                }
                return result;
            }
        }

        /// <returns>Пользователь, который вёл или сопровождал разговор.</returns>
        public User Moderator
        {
            get
            {
                // Looked up from ModeratorCode on each read. The setter mirrors User, copying ID
                // and FIO, with -1 and an empty string for null.
                return UserItemsFactory.Instance.GetUser(ModeratorCode);
            }
            set
            {
                ModeratorCode = value?.ID ?? ModeratorCodeDefaultValue;
                ModeratorName = value?.FIO ?? ModeratorNameDefaultValue;
            }
        }

        #region IFlags members

        /// <summary>
        /// Список флагов
        /// </summary>
        public IEnumerable<FlagInfo> Flags
        {
            get
            {
                // Deserializes FlagsString only on the first read and caches the list in _flags.
                // Assigning FlagsString directly afterwards does not reset the cache, so later
                // reads keep returning the earlier list.
                return _flags ?? (
                    _flags = (FlagsString.Deserialize<List<FlagInfo>>(null) ?? new List<FlagInfo>())
                );
            }
            set
            {
                // The list is copied with ToList and serialized into FlagsString. Changes made
                // later to the enumerable that was passed in do not reach either copy.
                _flags = value.ToList();
                if (_flags != null)
                {
                    FlagsString = JsonConvert.SerializeObject(_flags);
                }
                else
                {
                    FlagsString = FlagsStringDefaultValue;
                }
            }
        }

        /// <summary>
        /// Lazy cache behind Flags. It is filled by the first read or by the setter, and otherwise
        /// stays null.
        /// </summary>
        protected List<FlagInfo> _flags = null;
        #endregion IFlags members

        /// <summary>
        /// BaseObjectType, который требуется выгрузить. Для выгрузки используется bo.Extract.
        /// </summary>
        public BaseObjectTypes LinkedBaseObjectType
        {
            get
            {
                // Stored as long. The default -1 is cast back without checking that
                // BaseObjectTypes defines it.
                return (BaseObjectTypes)LinkedBaseObjectTypeLong;
            }
            set
            {
                LinkedBaseObjectTypeLong = (long)value;
            }
        }

        /// <summary>
        /// BaseObjectType, который был открыт.
        /// </summary>
        public BaseObjectTypes OpenedBaseObjectType
        {
            get
            {
                // Same long-backed cast as LinkedBaseObjectType, with the same -1 default.
                return (BaseObjectTypes)OpenedBaseObjectTypeLong;
            }
            set
            {
                OpenedBaseObjectTypeLong = (long)value;
            }
        }
        #endregion

        #region Свойства для получения и обработки объектов

        #region Callback
        public PhoneCall CallbackCall
        {
            get
            {
                // Goes through the private helper with a null transaction, so it queries only when
                // CallbackCode is positive.
                return GetCallbackCall(null);
            }
            set
            {
                // Only the linked call's Id is kept. Null stores 0, which the getter treats as no
                // callback.
                CallbackCode = value?.Id ?? CallbackCodeDefaultValue;
            }
        }

        private PhoneCall GetCallbackCall(IDbTransaction transaction)
        {
            // The positive check turns both the default 0 and any negative code into null without
            // touching the factory.
            if (0 < CallbackCode)
            {
                var factory = new PhoneCallsItemsFactory();
                return factory.GetById(CallbackCode, transaction);
            }
            return null;
        }
        #endregion Callback

        #region Reconnect
        public PhoneCall ReconnectCall
        {
            get
            {
                // Works like CallbackCall, but keyed by ReconnectCode.
                return GetReconnectCall(null);
            }
            set
            {
                // Null stores 0, which GetReconnectCall reads as no reconnect call.
                ReconnectCode = value?.Id ?? ReconnectCodeDefaultValue;
            }
        }

        private PhoneCall GetReconnectCall(IDbTransaction transaction)
        {
            if (0 < ReconnectCode)
            {
                // A new PhoneCallsItemsFactory is created for each lookup, and the optional
                // transaction is passed through.
                var factory = new PhoneCallsItemsFactory();
                return factory.GetById(ReconnectCode, transaction);
            }
            return null;
        }


        public DateTime? ReconnectDateTime
        {
            get
            {
                // Uses the same MinSystemDate sentinel as the other nullable date views.
                return DateTime2.MinSystemDate >= ReconnectDateTimeDt
                    ? (DateTime?)null
                    : ReconnectDateTimeDt;
            }
            set
            {
                // Goes through ReconnectDateTimeDt's setter, which also runs FixRedundancy.
                ReconnectDateTimeDt = value ?? DateTime2.MinSystemDate;
            }
        }
        #endregion Reconnect

        #region Доступ к записям звонка
        public string GetLinkForDownload()
        {
            string result = "";
            // A stored direct link takes precedence and is returned as is. Provider settings and
            // the recording JSON are then not consulted.
            if (!String.IsNullOrEmpty(LinkToFileStr))
            {
                result = LinkToFileStr;
            }
            else if (MangoCalls.IPClient.Settings != null)
            {
                // Reached only when no direct link exists and IPClient.Settings is present.
                // Without settings the method throws instead of returning an empty string.
                Exception ex;
                // The whole provider lookup runs inside TryCallDefault. When it reports failure,
                // the captured exception's message and stack trace are wrapped into a new
                // exception thrown below.
                if (!ExceptionsEater.TryCallDefault(() =>
                {
                    // Recording deserializes CallRecordStr on each access. Here it is read into a
                    // local, and ProviderType decides the branch.
                    var callRecordStr = Recording;
                    var providerType = callRecordStr?.ProviderType;
                    if (providerType != null)
                    {
                        switch (providerType.Value)
                        {
                            case TelephonyProvider.Mango:
                                {
                                    // The Mango branch asks IPClient for a URL built from the
                                    // stored RecordingId.
                                    result = IPClient.GetUrlForDownload(Recording?.RecordingId);
                                    return;
                                }
                            case TelephonyProvider.Uis:
                                {
                                    // The Uis branch returns the stored external link as is. If
                                    // that link is missing the result is null, and no exception is
                                    // raised.
                                    result = callRecordStr?.ExternalReference?.Link;
                                    return;
                                }
                            case TelephonyProvider.Mirerel:
                                {
                                    // The Mirerel branch needs a non-empty link part. Without one
                                    // it throws, and the outer handler wraps that exception.
                                    string linkPart = callRecordStr?.ExternalReference?.Link;
                                    if (String.IsNullOrEmpty(linkPart))
                                    {
                                        throw new Exception("Не найдена ссылка на запись звонка");
                                    }
                                    Exception mirerelException;
                                    // The global link is requested under its own TryCallDefault.
                                    // On failure the inner exception is dropped and replaced with
                                    // a fixed message, which the outer handler then wraps.
                                    if (ExceptionsEater.TryCallDefault(() =>
                                    {
                                        result = MangoCalls.IPClient.GetMirerelRecordGlobalLink(linkPart);
                                        return;
                                    }, out mirerelException))
                                    {
                                        return;
                                    }
                                    else
                                    {
                                        throw new Exception("Ошибка получения ссылки на скачивание записи разговора Mirerel");
                                    }
                                }
                        }
                    }
                    // Reached when ProviderType is null or not one of the three handled providers.
                    throw new Exception("Непонятен тип провайдера звонка");
                }, out ex))
                {
                    // The message combines the fixed prefix with the inner message and stack
                    // trace, so the original cause stays visible.
                    throw new Exception("Ошибка получения ссылки на скачивание записи разговора: " + ex.Message + ", stack: " + ex.StackTrace);
                }
            }
            else
            {
                // Thrown when neither a direct link nor telephony settings are available.
                throw new Exception("Не удалось получить настройки телефонии");
            }
            return result;
        }

        #endregion
        #endregion

        #region Служебные методы

        /// <summary>
        /// Supplies the TableName constant to the base class.
        /// </summary>
        protected override string GetTableName()
        {
            return TableName;
        }

        #region группы свойств


        /// <summary>
        /// Yields the groups in a fixed order: Binding, Core, Meta.
        /// </summary>
        public override IEnumerable<string> AllPropertyGroups()
        {
            yield return BindingPg;
            yield return CorePg;
            yield return MetaPg;
        }

        public bool SetCoreAndBindingsFrom(PhoneCall copy)
        {
            // Copies the Core and Binding groups from another call with onlyChanged,
            // forceSetDefaults and reset all false. Meta values such as the comment, subject and
            // flags are not part of the copy.
            bool changed = SetValuesFrom(
                copy,
                onlyChanged: false,
                forceSetDefaults: false,
                reset: false,
                groups: new string[] { CorePg, BindingPg });
            return changed;
        }

        public bool SetCoreFrom(PhoneCall copy)
        {
            // Takes the same groups as SetCoreAndBindingsFrom. It differs only in passing
            // forceSetDefaults and reset as true.
            return SetValuesFrom(
                copy,
                onlyChanged: false,
                forceSetDefaults: true,
                reset: true,
                groups: new string[] { CorePg, BindingPg });
        }

        public bool SetMetaAndBindingsFrom(PhoneCall copy, bool onlyChanged = true)
        {
            // Copies the Meta and Binding groups with forceSetDefaults true and reset false.
            // onlyChanged is left to the caller and defaults to true.
            bool changed = SetValuesFrom(
                copy,
                onlyChanged: onlyChanged,
                forceSetDefaults: true,
                reset: false,
                groups: new string[] { MetaPg, BindingPg });
            return changed;
        }


        #endregion группы свойств

        #endregion

        #region Поля и свойства из таблицы

        #region Пользователь (Абонент)

        /// <summary>
        /// Each stored column has such a flag. Its setter raises the flag on every assignment, even
        /// one that repeats the current value, and nothing in this class clears it.
        /// </summary>
        public bool UserCodeChanged { get; set; }

        /// <summary>
        /// The attribute ties the column to its Changed flag by nameof, to its default constant and
        /// to its group. Renaming the flag property keeps the link because of nameof.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(UserCodeChanged), DefaultValue = UserCodeDefaultValue, PropertyGroup = BindingPg)]
        public long UserCode
        {
            get
            {
                return _userCode;
            }
            set
            {
                // The value is written first and the flag raised after it. No comparison with the
                // old value is made.
                _userCode = value;
                UserCodeChanged = true;
            }
        }

        public bool UserNameChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(UserNameChanged), DefaultValue = UserNameDefaultValue, PropertyGroup = BindingPg)]
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
                UserNameChanged = true;
            }
        }

        public bool UserExtensionStrChanged { get; set; }

        /// <summary>
        /// Unlike the other subscriber fields, the extension string belongs to CorePg, so it
        /// travels with the Core copies rather than the Meta and Binding ones.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(UserExtensionStrChanged), DefaultValue = UserExtensionStrDefaultValue, PropertyGroup = CorePg)]
        public string UserExtensionStr
        {
            get
            {
                return _userExtensionStr;
            }
            set
            {
                _userExtensionStr = value;
                UserExtensionStrChanged = true;
            }
        }

        #endregion

        #region Пользователь (Антиабонент)

        /// <summary>
        /// Пользователь, является заполнителем антиабонента.
        /// </summary>
        public bool CallCompletionUserCodeChanged { get; set; }

        /// <summary>
        /// Binding group, like the subscriber code. The typed CallCompletionUser property fills it
        /// together with the name.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(CallCompletionUserCodeChanged), DefaultValue = CallCompletionUserCodeDefaultValue, PropertyGroup = BindingPg)]
        public long CallCompletionUserCode
        {
            get
            {
                return _callCompletionUserCode;
            }
            set
            {
                _callCompletionUserCode = value;
                CallCompletionUserCodeChanged = true;
            }
        }

        public bool CallCompletionUserNameChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(CallCompletionUserNameChanged), DefaultValue = CallCompletionUserNameDefaultValue, PropertyGroup = BindingPg)]
        public string CallCompletionUserName
        {
            get
            {
                return _callCompletionUserName;
            }
            set
            {
                _callCompletionUserName = value;
                CallCompletionUserNameChanged = true;
            }
        }

        #endregion

        #region Контакт

        public bool ContactCodeChanged { get; set; }

        /// <summary>
        /// Binding group. The typed Contact setter writes it together with ContactName.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(ContactCodeChanged), DefaultValue = ContactCodeDefaultValue, PropertyGroup = BindingPg)]
        public long ContactCode
        {
            get
            {
                return _contactCode;
            }
            set
            {
                _contactCode = value;
                ContactCodeChanged = true;
            }
        }

        public bool ContactNameChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(ContactNameChanged), DefaultValue = ContactNameDefaultValue, PropertyGroup = BindingPg)]
        public string ContactName
        {
            get
            {
                return _contactName;
            }
            set
            {
                _contactName = value;
                ContactNameChanged = true;
            }
        }

        #endregion

        #region Клиент

        public bool ClientCodeChanged { get; set; }

        /// <summary>
        /// Read by ClientSlaveId, GetClient and GetClientSafe. Binding group, so it is carried by
        /// all three SetXFrom methods.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(ClientCodeChanged), DefaultValue = ClientCodeDefaultValue, PropertyGroup = BindingPg)]
        public long ClientCode
        {
            get
            {
                return _clientCode;
            }
            set
            {
                _clientCode = value;
                ClientCodeChanged = true;
            }
        }

        public bool ClientNameChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(ClientNameChanged), DefaultValue = ClientNameDefaultValue, PropertyGroup = BindingPg)]
        public string ClientName
        {
            get
            {
                return _clientName;
            }
            set
            {
                _clientName = value;
                ClientNameChanged = true;
            }
        }

        public bool ClientLegalStatusIntChanged { get; set; }

        /// <summary>
        /// Raw storage behind ClientLegalStatus. The -1 default is not a value written by the
        /// Client setter, which uses None for null.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(ClientLegalStatusIntChanged), DefaultValue = ClientLegalStatusIntDefaultValue, PropertyGroup = BindingPg)]
        public int ClientLegalStatusInt
        {
            get
            {
                return _clientLegalStatusInt;
            }
            set
            {
                _clientLegalStatusInt = value;
                ClientLegalStatusIntChanged = true;
            }
        }

        public bool ClientLoyaltyStatusIntChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(ClientLoyaltyStatusIntChanged), DefaultValue = ClientLoyaltyStatusIntDefaultValue, PropertyGroup = BindingPg)]
        public int ClientLoyaltyStatusInt
        {
            get
            {
                return _clientLoyaltyStatusInt;
            }
            set
            {
                _clientLoyaltyStatusInt = value;
                ClientLoyaltyStatusIntChanged = true;
            }
        }

        #endregion

        #region Договор

        public bool ContractCodeChanged { get; set; }

        /// <summary>
        /// Binding group. Written by both the Contract and ContractDto setters.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(ContractCodeChanged), DefaultValue = ContractCodeDefaultValue, PropertyGroup = BindingPg)]
        public long ContractCode
        {
            get
            {
                return _contractCode;
            }
            set
            {
                _contractCode = value;
                ContractCodeChanged = true;
            }
        }

        public bool ContractNameChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(ContractNameChanged), DefaultValue = ContractNameDefaultValue, PropertyGroup = BindingPg)]
        public string ContractName
        {
            get
            {
                return _contractName;
            }
            set
            {
                _contractName = value;
                ContractNameChanged = true;
            }
        }

        #endregion

        #region Заявка

        public bool RequestCodeChanged { get; set; }

        /// <summary>
        /// Binding group. Written by both the Request and RequestDto setters.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(RequestCodeChanged), DefaultValue = RequestCodeDefaultValue, PropertyGroup = BindingPg)]
        public long RequestCode
        {
            get
            {
                return _requestCode;
            }
            set
            {
                _requestCode = value;
                RequestCodeChanged = true;
            }
        }

        public bool RequestNameChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(RequestNameChanged), DefaultValue = RequestNameDefaultValue, PropertyGroup = BindingPg)]
        public string RequestName
        {
            get
            {
                return _requestName;
            }
            set
            {
                _requestName = value;
                RequestNameChanged = true;
            }
        }

        #endregion

        #region Телефонные данные

        public bool EntryIdChanged { get; set; }

        /// <summary>
        /// EntryId and CallId are Core columns kept as plain strings with empty defaults.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(EntryIdChanged), DefaultValue = EntryIdDefaultValue, PropertyGroup = CorePg)]
        public string EntryId
        {
            get
            {
                return _entryId;
            }
            set
            {
                _entryId = value;
                EntryIdChanged = true;
            }
        }

        public bool CallIdChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(CallIdChanged), DefaultValue = CallIdDefaultValue, PropertyGroup = CorePg)]
        public string CallId
        {
            get
            {
                return _callId;
            }
            set
            {
                _callId = value;
                CallIdChanged = true;
            }
        }

        public bool CallDirectionShChanged { get; set; }

        /// <summary>
        /// Raw storage behind CallDirection, which ConnectionStatus uses to tell incoming from
        /// outgoing missed calls.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(CallDirectionShChanged), DefaultValue = CallDirectionShDefaultValue, PropertyGroup = CorePg)]
        public short CallDirectionSh
        {
            get
            {
                return _callDirectionSh;
            }
            set
            {
                _callDirectionSh = value;
                CallDirectionShChanged = true;
            }
        }

        public bool AnalysisCompleteShChanged { get; set; }

        /// <summary>
        /// Raw storage behind AnalysisComplete. It belongs to MetaPg, so SetCoreFrom and
        /// SetCoreAndBindingsFrom do not copy it.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(AnalysisCompleteShChanged), DefaultValue = AnalysisCompleteShDefaultValue, PropertyGroup = MetaPg)]
        public short AnalysisCompleteSh
        {
            get
            {
                return _analysisCompleteSh;
            }
            set
            {
                _analysisCompleteSh = value;
                AnalysisCompleteShChanged = true;
            }
        }

        public bool CallAnalysisIdChanged { get; set; }

        /// <summary>
        /// A link code in the Binding group, defaulting to -1 like the other link codes.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(CallAnalysisIdChanged), DefaultValue = CallAnalysisIdDefaultValue, PropertyGroup = BindingPg)]
        public long CallAnalysisId
        {
            get
            {
                return _callAnalysisId;
            }
            set
            {
                _callAnalysisId = value;
                CallAnalysisIdChanged = true;
            }
        }

        public bool CallSubjectShChanged { get; set; }

        /// <summary>
        /// Отвечает за номер подшивки из справочника и, как следствие, за тематику.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(CallSubjectShChanged), DefaultValue = CallSubjectShDefaultValue, PropertyGroup = MetaPg)]
        public short CallSubjectSh
        {
            get
            {
                return _callSubjectSh;
            }
            set
            {
                _callSubjectSh = value;
                CallSubjectShChanged = true;
            }
        }

        /// <summary>
        /// The DateTime columns declare a DefaultValue of true in their attribute, while the fields
        /// themselves start at MinSystemDate.
        /// </summary>
        public bool CreatedDateTimeDtChanged { get; set; }

        /// <summary>
        /// Дата и время создания звонка.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(CreatedDateTimeDtChanged), DefaultValue = true, PropertyGroup = CorePg)]
        public DateTime CreatedDateTimeDt
        {
            get
            {
                return _createdDateTimeDt;
            }
            set
            {
                _createdDateTimeDt = value;
                CreatedDateTimeDtChanged = true;
            }
        }

        public bool AppearedDateTimeDtChanged { get; set; }

        /// <summary>
        /// Дата и время появления звонка. Может появиться даже если абонент не поднял трубку.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(AppearedDateTimeDtChanged), DefaultValue = true, PropertyGroup = CorePg)]
        public DateTime AppearedDateTimeDt
        {
            get
            {
                return _appearedDateTimeDt;
            }
            set
            {
                _appearedDateTimeDt = value;
                AppearedDateTimeDtChanged = true;
            }
        }

        public bool ConnectedDateTimeDtChanged { get; set; }

        /// <summary>
        /// Дата и время подключения к разговору. Если dt_connected не null, звонок успешный.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(ConnectedDateTimeDtChanged), DefaultValue = true, PropertyGroup = CorePg)]
        public DateTime ConnectedDateTimeDt
        {
            get
            {
                return _connectedDateTimeDt;
            }
            set
            {
                // The field has to be written before FixRedundancy runs, because that method reads
                // the date back through ConnectedDateTime.
                _connectedDateTimeDt = value;
                ConnectedDateTimeDtChanged = true;
                //грязный трюк
                FixRedundancy();
            }
        }

        public bool DisconnectedDateTimeDtChanged { get; set; }

        /// <summary>
        /// Дата и время окончания разговора.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(DisconnectedDateTimeDtChanged), DefaultValue = true, PropertyGroup = CorePg)]
        public DateTime DisconnectedDateTimeDt
        {
            get
            {
                return _disconnectedDateTimeDt;
            }
            set
            {
                // Same order as in the connect setter: the field is written first, so
                // FixRedundancy sees the new disconnect time.
                _disconnectedDateTimeDt = value;
                DisconnectedDateTimeDtChanged = true;
                //грязный трюк
                FixRedundancy();
            }
        }

        #endregion

        #region Данные о звонке

        public bool FromNumberStrChanged { get; set; }

        /// <summary>
        /// Raw JSON behind FromNumberRecord. Assigning it here leaves FromNumberClearing unchanged.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(FromNumberStrChanged), DefaultValue = FromNumberStrDefaultValue, PropertyGroup = CorePg)]
        public string FromNumberStr
        {
            get
            {
                return _fromNumberStr;
            }
            set
            {
                _fromNumberStr = value;
                FromNumberStrChanged = true;
            }
        }

        public bool FromNumberClearingChanged { get; set; }

        /// <summary>
        /// Cleared number A. It is derived only when FromNumberRecord is set and is kept as a
        /// separate column.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(FromNumberClearingChanged), DefaultValue = FromNumberClearingDefaultValue, PropertyGroup = CorePg)]
        public string FromNumberClearing
        {
            get
            {
                return _fromNumberClearing;
            }
            set
            {
                _fromNumberClearing = value;
                FromNumberClearingChanged = true;
            }
        }

        public bool ToNumberStrChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(ToNumberStrChanged), DefaultValue = ToNumberStrDefaultValue, PropertyGroup = CorePg)]
        public string ToNumberStr
        {
            get
            {
                return _toNumberStr;
            }
            set
            {
                _toNumberStr = value;
                ToNumberStrChanged = true;
            }
        }

        public bool ToNumberClearingChanged { get; set; }

        /// <summary>
        /// Cleared number B, kept in step only by the ToNumberRecord setter.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(ToNumberClearingChanged), DefaultValue = ToNumberClearingDefaultValue, PropertyGroup = CorePg)]
        public string ToNumberClearing
        {
            get
            {
                return _toNumberClearing;
            }
            set
            {
                _toNumberClearing = value;
                ToNumberClearingChanged = true;
            }
        }

        public bool LineNumberStrChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(LineNumberStrChanged), DefaultValue = LineNumberStrDefaultValue, PropertyGroup = CorePg)]
        public string LineNumberStr
        {
            get
            {
                return _lineNumberStr;
            }
            set
            {
                _lineNumberStr = value;
                LineNumberStrChanged = true;
            }
        }

        public bool DisconnectReasonCodeChanged { get; set; }

        /// <summary>
        /// Defaults to -1. Nothing in this class interprets the stored value.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(DisconnectReasonCodeChanged), DefaultValue = DisconnectReasonCodeDefaultValue, PropertyGroup = CorePg)]
        public long DisconnectReasonCode
        {
            get
            {
                return _disconnectReasonCode;
            }
            set
            {
                _disconnectReasonCode = value;
                DisconnectReasonCodeChanged = true;
            }
        }

        public bool CallRecordStrChanged { get; set; }

        /// <summary>
        /// JSON behind Recording. GetLinkForDownload reads the provider type and references from it
        /// when no direct link is stored.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(CallRecordStrChanged), DefaultValue = CallRecordStrDefaultValue, PropertyGroup = CorePg)]
        public string CallRecordStr
        {
            get
            {
                return _callRecordStr;
            }
            set
            {
                _callRecordStr = value;
                CallRecordStrChanged = true;
            }
        }

        public bool CallStateShChanged { get; set; }

        /// <summary>
        /// Raw state behind CallState. IsMissed compares it by numeric order against Appeared.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(CallStateShChanged), DefaultValue = CallStateShDefaultValue, PropertyGroup = CorePg)]
        public short CallStateSh
        {
            get
            {
                return _callStateSh;
            }
            set
            {
                _callStateSh = value;
                CallStateShChanged = true;
            }
        }

        public bool CallStateProcessedShChanged { get; set; }

        /// <summary>
        /// Raw storage behind CallStateProcessed, cast to the same CallState enum.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(CallStateProcessedShChanged), DefaultValue = CallStateProcessedShDefaultValue, PropertyGroup = CorePg)]
        public short CallStateProcessedSh
        {
            get
            {
                return _callStateProcessedSh;
            }
            set
            {
                _callStateProcessedSh = value;
                CallStateProcessedShChanged = true;
            }
        }

        public bool CallSubjectStrChanged { get; set; }

        /// <summary>
        /// Non-empty text marks the call as handled for IsUserHandled and as Processed for
        /// ProcessingStatus.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(CallSubjectStrChanged), DefaultValue = CallSubjectStrDefaultValue, PropertyGroup = MetaPg)]
        public string CallSubjectStr
        {
            get
            {
                return _callSubjectStr;
            }
            set
            {
                _callSubjectStr = value;
                CallSubjectStrChanged = true;
            }
        }

        #endregion

        #region Служебные поля редактирования

        /// <summary>
        /// Meta group, so it is carried by SetMetaAndBindingsFrom but not by the Core copy methods.
        /// </summary>
        public bool CommentChanged { get; set; }

        /// <summary>
        /// Комментарий, который написал пользователь на вкладке "Заметка".
        /// </summary>
        [TaskProperty(IsChangedName = nameof(CommentChanged), DefaultValue = CommentDefaultValue, PropertyGroup = MetaPg)]
        public string Comment
        {
            get
            {
                return _comment;
            }
            set
            {
                _comment = value;
                CommentChanged = true;
            }
        }

        public bool FilialCodeChanged { get; set; }

        /// <summary>
        /// Exposed as BaseObjectFilialId. Binding group, with a -1 default.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(FilialCodeChanged), DefaultValue = FilialCodeDefaultValue, PropertyGroup = BindingPg)]
        public long FilialCode
        {
            get
            {
                return _filialCode;
            }
            set
            {
                _filialCode = value;
                FilialCodeChanged = true;
            }
        }

        public bool FilialNameChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(FilialNameChanged), DefaultValue = FilialNameDefaultValue, PropertyGroup = BindingPg)]
        public string FilialName
        {
            get
            {
                return _filialName;
            }
            set
            {
                _filialName = value;
                FilialNameChanged = true;
            }
        }

        /// <summary>
        /// Backs the Moderator property. Binding group, so it moves with the Core copy methods as
        /// well as the Meta one.
        /// </summary>
        public bool ModeratorCodeChanged { get; set; }

        /// <returns>Код пользователя, который вёл или сопровождал разговор на вкладке "Заметка".</summary>        
        [TaskProperty(IsChangedName = nameof(ModeratorCodeChanged), DefaultValue = ModeratorCodeDefaultValue, PropertyGroup = BindingPg)]
        public long ModeratorCode
        {
            get
            {
                return _moderatorCode;
            }
            set
            {
                _moderatorCode = value;
                ModeratorCodeChanged = true;
            }
        }

        public bool ModeratorNameChanged { get; set; }

        [TaskProperty(IsChangedName = nameof(ModeratorNameChanged), DefaultValue = ModeratorNameDefaultValue, PropertyGroup = BindingPg)]
        public string ModeratorName
        {
            get
            {
                return _moderatorName;
            }
            set
            {
                _moderatorName = value;
                ModeratorNameChanged = true;
            }
        }

        /// <summary>
        /// The flag is named ModeratorDateChanged, while the property is ModeratorDateUtc. The
        /// attribute links them by nameof of this flag.
        /// </summary>
        public bool ModeratorDateChanged { get; set; }

        /// <summary>
        /// Дата, когда пользователь написал комментарий.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(ModeratorDateChanged), DefaultValue = true, PropertyGroup = BindingPg)]
        public DateTime ModeratorDateUtc
        {
            get
            {
                return _ModeratorDateUtc;
            }
            set
            {
                _ModeratorDateUtc = value;
                ModeratorDateChanged = true;
            }
        }

        public bool SessionIdChanged { get; set; }

        /// <summary>
        /// The only column whose default is an inline empty-string literal rather than a named
        /// constant. The _sessionId field starts with the same literal.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(SessionIdChanged), DefaultValue = "", PropertyGroup = BindingPg)]
        public string SessionId
        {
            get
            {
                return _sessionId;
            }
            set
            {
                _sessionId = value;
                SessionIdChanged = true;
            }
        }


        public bool ModeratorCommentChanged { get; set; }

        /// <summary>
        /// Комментарий, который написал пользователь.
        /// </summary>        
        [TaskProperty(IsChangedName = nameof(ModeratorCommentChanged), DefaultValue = ModeratorCommentDefaultValue, PropertyGroup = MetaPg)]
        public string ModeratorComment
        {
            get
            {
                return _moderatorComment;
            }
            set
            {
                _moderatorComment = value;
                ModeratorCommentChanged = true;
            }
        }

        public bool ModeratorFlagChanged { get; set; }

        /// <summary>
        /// Признак, что звонок вёл или сопровождал определённый сотрудник на вкладке "Заметка". Отсутствие признака означает, что данные взяты по умолчанию от абонента.
        /// </summary>        
        [TaskProperty(IsChangedName = nameof(ModeratorFlagChanged), DefaultValue = ModeratorFlagDefaultValue, PropertyGroup = MetaPg)]
        public bool ModeratorFlag
        {
            get
            {
                return _moderatorFlag;
            }
            set
            {
                _moderatorFlag = value;
                ModeratorFlagChanged = true;
            }
        }

        #endregion

        #region Редундантные данные    

        /// <summary>
        /// Although derived from the Core date columns, the stored duration sits in MetaPg.
        /// Group-filtered copies therefore handle it together with the Meta data, not with the
        /// dates it comes from.
        /// </summary>
        public bool TalkDurationRedundancyChanged { get; set; }

        /// <summary>
        /// Длительность разговора в миллисекундах.
        /// </summary>
        [TaskProperty( IsChangedName = nameof( TalkDurationRedundancyChanged ),  DefaultValue = TalkDurationRedundancyDefaultValue, PropertyGroup = MetaPg )] 
        public long TalkDurationRedundancy
        {
            get
            {
                return _talkDurationRedundancy;
            }
            set
            {
                _talkDurationRedundancy = value;
                TalkDurationRedundancyChanged = true;
            }
        }

        /// <summary>
        /// JSON behind LastEventTapeComment. It is read back as EventTapeItemMock.
        /// </summary>
        public bool LastEventTapeCommentStringChanged { get; set; }

        /// <summary>
        /// Информация, которую необходимо отобразить в ленте событий.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(LastEventTapeCommentStringChanged), DefaultValue = LastEventTapeCommentStringDefaultValue, PropertyGroup = MetaPg)]
        public string LastEventTapeCommentString
        {
            get
            {
                return _lastEventTapeCommentString;
            }
            set
            {
                _lastEventTapeCommentString = value;
                LastEventTapeCommentStringChanged = true;
            }
        }

        /// <summary>
        /// JSON behind Flags. Assigning it directly marks it changed but does not reset the cached
        /// _flags list.
        /// </summary>
        public bool FlagsStringChanged { get; set; }

        /// <summary>
        /// Список флагов объекта.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(FlagsStringChanged), DefaultValue = FlagsStringDefaultValue, PropertyGroup = MetaPg)]
        public string FlagsString
        {
            get
            {
                return _flagsString;
            }
            set
            {
                _flagsString = value;
                FlagsStringChanged = true;
            }
        }

        #endregion Редундантные данные

        #region Извлечение связей с базовыми объектами

        /// <summary>
        /// Raw storage for LinkedBaseObjectType, defaulting to -1.
        /// </summary>
        public bool LinkedBaseObjectTypeLongChanged { get; set; }

        /// <summary>
        /// BaseObjectType, который требуется выгрузить. Для выгрузки используется bo.Extract.
        /// </summary>
        [TaskProperty( IsChangedName = nameof( LinkedBaseObjectTypeLongChanged ),  DefaultValue = LinkedBaseObjectTypeLongDefaultValue, PropertyGroup = BindingPg )] 
        public long LinkedBaseObjectTypeLong
        {
            get
            {
                return _linkedBaseObjectTypeLong;
            }
            set
            {
                _linkedBaseObjectTypeLong = value;
                LinkedBaseObjectTypeLongChanged = true;
            }
        }

        public bool OpenedBaseObjectTypeLongChanged { get; set; }

        /// <summary>
        /// BaseObjectType, который был открыт.
        /// </summary>
        [TaskProperty( IsChangedName = nameof( OpenedBaseObjectTypeLongChanged ),  DefaultValue = OpenedBaseObjectTypeLongDefaultValue, PropertyGroup = BindingPg )] 
        public long OpenedBaseObjectTypeLong
        {
            get
            {
                return _openedBaseObjectTypeLong;
            }
            set
            {
                _openedBaseObjectTypeLong = value;
                OpenedBaseObjectTypeLongChanged = true;
            }
        }

        #endregion

        #region Свойства для реконнекта

        /// <summary>
        /// Positive values make CallbackCall query the factory. 0 and negative values mean no
        /// callback.
        /// </summary>
        public bool CallbackCodeChanged { get; set; }

        /// <summary>
        /// Код звонка, который соотвествует данному запросу.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(CallbackCodeChanged), DefaultValue = CallbackCodeDefaultValue, PropertyGroup = BindingPg)]
        public long CallbackCode
        {
            get
            {
                return _callbackCode;
            }
            set
            {
                _callbackCode = value;
                CallbackCodeChanged = true;
            }
        }

        public bool LongestRecallFlagChanged { get; set; }

        /// <summary>
        /// Binding group, default false. Nothing in this class reads it.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(LongestRecallFlagChanged), DefaultValue = LongestRecallFlagDefaultValue, PropertyGroup = BindingPg)]
        public bool LongestRecallFlag
        {
            get
            {
                return _longestRecallFlag;
            }
            set
            {
                _longestRecallFlag = value;
                LongestRecallFlagChanged = true;
            }
        }
        /// <summary>
        /// Positive values make ReconnectCall query the factory. 0 and negative values mean no
        /// reconnect call.
        /// </summary>
        public bool ReconnectCodeChanged { get; set; }

        /// <summary>
        /// Код звонка, который соотвествует данному запросу.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(ReconnectCodeChanged), DefaultValue = ReconnectCodeDefaultValue, PropertyGroup = BindingPg)]
        public long ReconnectCode
        {
            get
            {
                return _reconnectCode;
            }
            set
            {
                _reconnectCode = value;
                ReconnectCodeChanged = true;
            }
        }

        public bool ReconnectDateTimeDtChanged { get; set; }

        /// <summary>
        /// Дата и время reconnect. 
        /// </summary>
        [TaskProperty(IsChangedName = nameof(ReconnectDateTimeDtChanged), DefaultValue = true, PropertyGroup = CorePg)]
        public DateTime ReconnectDateTimeDt
        {
            get
            {
                return _reconnectDateTimeDt;
            }
            set
            {
                // The setter runs FixRedundancy, which recomputes the duration from the connect
                // and disconnect dates only; the reconnect date does not enter the result.
                _reconnectDateTimeDt = value;
                ReconnectDateTimeDtChanged = true;
                //грязный трюк
                FixRedundancy();
            }
        }

        #endregion Reconnect

        /// <summary>
        /// When non-empty, GetLinkForDownload returns this string directly and skips the provider
        /// lookup.
        /// </summary>
        public bool LinkToFileStrChanged { get; set; }

        /// <summary>
        /// Прямая ссылка на запись звонка.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(LinkToFileStrChanged), DefaultValue = LinkToFileStrDefaultValue, PropertyGroup = CorePg)]
        public string LinkToFileStr
        {
            get
            {
                return _linkToFileStr;
            }
            set
            {
                _linkToFileStr = value;
                LinkToFileStrChanged = true;
            }
        }
        #region MirerelShared
        /// <summary>
        /// Binding group, default 0.
        /// </summary>
        public bool ExternalCallIdChanged { get; set; }

        /// <summary>
        /// Id события для шаренной линии телефонии. Например, это id звонка Беелайн.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(ExternalCallIdChanged), DefaultValue = ExternalCallIdDefaultValue, PropertyGroup = BindingPg)]
        public long ExternalCallId
        {
            get
            {
                return _externalCallId;
            }
            set
            {
                _externalCallId = value;
                ExternalCallIdChanged = true;
            }
        }

        public bool ExternalCallDataChanged { get; set; }

        /// <summary>
        /// Дополнительная информацио к событию для шаренной линии телефонии.
        /// </summary>
        [TaskProperty(IsChangedName = nameof(ExternalCallDataChanged), DefaultValue = ExternalCallDataDefaultValue, PropertyGroup = BindingPg)]
        public string ExternalCallData
        {
            get
            {
                return _externalCallData;
            }
            set
            {
                _externalCallData = value;
                ExternalCallDataChanged = true;
            }
        }
        #endregion


        #region поля для хранения значений с запасом на будущее

        #region Пользователь (Абонент)
        /// <summary>
        /// The backing fields start from the same constants named in the TaskProperty attributes,
        /// so a new instance already holds the declared defaults.
        /// </summary>
        private long _userCode = UserCodeDefaultValue;
        private string _userName = UserNameDefaultValue;
        private string _userExtensionStr = UserExtensionStrDefaultValue;
        #endregion

        #region Пользователь (Антиабонент)
        private long _callCompletionUserCode = CallCompletionUserCodeDefaultValue;
        private string _callCompletionUserName = CallCompletionUserNameDefaultValue;
        #endregion

        #region Контакт
        private long _contactCode = ContactCodeDefaultValue;
        private string _contactName = ContactNameDefaultValue;
        #endregion

        #region Клиент
        private long _clientCode = ClientCodeDefaultValue;
        private string _clientName = ClientNameDefaultValue;
        private int _clientLegalStatusInt = ClientLegalStatusIntDefaultValue;
        private int _clientLoyaltyStatusInt = ClientLoyaltyStatusIntDefaultValue;
        #endregion

        #region Договор
        private long _contractCode = ContractCodeDefaultValue;
        private string _contractName = ContractNameDefaultValue;
        #endregion

        #region Заявка
        private long _requestCode = RequestCodeDefaultValue;
        private string _requestName = RequestNameDefaultValue;
        #endregion

        #region Телефонные данные
        private string _entryId = EntryIdDefaultValue;
        private string _callId = CallIdDefaultValue;
        private short _callDirectionSh = CallDirectionShDefaultValue;
        private short _analysisCompleteSh = AnalysisCompleteShDefaultValue;
        private long _callAnalysisId = CallAnalysisIdDefaultValue;
        private short _callSubjectSh = CallSubjectShDefaultValue;

        #region датавремя
        /// <summary>
        /// The date defaults are static readonly rather than const because DateTime values cannot
        /// be const. All of them equal the MinSystemDate sentinel that the nullable views read as
        /// null.
        /// </summary>
        private static readonly DateTime CreatedDateTimeDtDefaultValue = DateTime2.MinSystemDate;
        private DateTime _createdDateTimeDt = CreatedDateTimeDtDefaultValue;

        private static readonly DateTime AppearedDateTimeDtDefaultValue = DateTime2.MinSystemDate;
        private DateTime _appearedDateTimeDt = AppearedDateTimeDtDefaultValue;

        private static readonly DateTime ConnectedDateTimeDtDefaultValue = DateTime2.MinSystemDate;
        private DateTime _connectedDateTimeDt = ConnectedDateTimeDtDefaultValue;

        private static readonly DateTime DisconnectedDateTimeDtDefaultValue = DateTime2.MinSystemDate;
        private DateTime _disconnectedDateTimeDt = DisconnectedDateTimeDtDefaultValue;

        #endregion
        #endregion

        #region Данные о звонке
        private string _fromNumberStr = FromNumberStrDefaultValue;
        private string _fromNumberClearing = FromNumberClearingDefaultValue;
        private string _toNumberStr = ToNumberStrDefaultValue;
        private string _toNumberClearing = ToNumberClearingDefaultValue;
        private string _lineNumberStr = LineNumberStrDefaultValue;
        private long _disconnectReasonCode = DisconnectReasonCodeDefaultValue;
        private string _callRecordStr = CallRecordStrDefaultValue;
        private short _callStateSh = CallStateShDefaultValue;
        private short _callStateProcessedSh = CallStateProcessedShDefaultValue;
        private string _callSubjectStr = CallSubjectStrDefaultValue;
        #endregion

        #region Служебные поля редактирования
        private string _comment = CommentDefaultValue;

        private long _filialCode = FilialCodeDefaultValue;
        private string _filialName = FilialNameDefaultValue;

        private long _moderatorCode = ModeratorCodeDefaultValue;
        private string _moderatorName = ModeratorNameDefaultValue;
        /// <summary>
        /// The moderator date starts at the same sentinel as the call dates.
        /// </summary>
        private static readonly DateTime ModeratorDateDefaultValue = DateTime2.MinSystemDate;
        private DateTime _ModeratorDateUtc = ModeratorDateDefaultValue;
        private string _sessionId = "";
        private string _moderatorComment = ModeratorCommentDefaultValue;
        private bool _moderatorFlag = ModeratorFlagDefaultValue;
        #endregion

        #region Редундантные данные

        /// <summary>
        /// Starts at -1 until a date setter triggers FixRedundancy.
        /// </summary>
        private long _talkDurationRedundancy = TalkDurationRedundancyDefaultValue;
        private string _lastEventTapeCommentString = LastEventTapeCommentStringDefaultValue;
        private string _flagsString = FlagsStringDefaultValue;
        #endregion Редундантные данные

        #region Извлечение связей с базовыми объектами
        private long _linkedBaseObjectTypeLong = LinkedBaseObjectTypeLongDefaultValue;
        private long _openedBaseObjectTypeLong = OpenedBaseObjectTypeLongDefaultValue;
        #endregion

        #region Реконнект звонка
        /// <summary>
        /// The callback and reconnect codes start at 0, the value their lookups treat as no linked
        /// call.
        /// </summary>
        private long _callbackCode = CallbackCodeDefaultValue;
        private bool _longestRecallFlag = LongestRecallFlagDefaultValue;
        private long _reconnectCode = ReconnectCodeDefaultValue;
        #endregion

        #region ReconnectDateTime
        private static readonly DateTime ReconnectDateTimeDtDefaultValue = DateTime2.MinSystemDate;
        /// <summary>
        /// Starts at the sentinel, so ReconnectDateTime reads null until a later date is set.
        /// </summary>
        private DateTime _reconnectDateTimeDt = ReconnectDateTimeDtDefaultValue;
        #endregion

        #region LinkToFileStr
        private string _linkToFileStr = LinkToFileStrDefaultValue;
        #endregion

        #region MirerelShared
        /// <summary>
        /// Initialised from the constants above: 0 for the ID and an empty string for the data.
        /// </summary>
        private long _externalCallId = ExternalCallIdDefaultValue;
        private string _externalCallData = ExternalCallDataDefaultValue;
        #endregion

        #endregion поля для хранения значений с запасом на будущее

        #endregion Поля и свойства из таблицы
    }
}
