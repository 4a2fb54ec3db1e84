/*
 * Models an accounts-receivable case as a SmartTask row. Plain columns map onto properties. The
 * steps list, summary fields, current step, images, flags and linked-task info are kept as JSON
 * text in private string fields. LoadAdditionalFields copies every column from the reader, and
 * each JSON-backed property parses its text on first read and caches the result. Each setter
 * writes the text again, so AddAdditionalFields and UpdateAdditionalFields save the text as of the
 * last setter call, not edits made in place to a cached object. UpdateFlags and
 * UpdateBaseObjectNotifications change state, write feed events or reminder times, then call
 * Update within the caller's transaction.
 */
namespace DRADELIN.Base.AccountsReceivable
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using LANBEREX.Fields;
    using Tortalor.Aquilon2.Core;
    using Filials;
    using Common.BaseObjects;
    using Common.BaseObjects.Contracts;
    using Common.OldTasks;
    using Common.Utils.Enums;
    using Common.Utils.Exceptions;
    using Common.Utils.Json;
    using Events;
    using Flags;
    using Images.Dom;
    using Images.Utils;
    using Newtonsoft.Json;
    using Notifications;
    using BusinessTasks;
    using Security;
    using Users;
    using Utils;
    using Field = LANBEREX.Fields.Field;

    /// <summary>
    /// Дебиторская задолженность
    /// </summary>
    public class AccountsReceivable : SmartTask, IBaseObject, IStepsHolder, ISecurityStatement, IImagesHolder, IFlags, IBusinessTask, INotificationsHolder
    {
        /// <summary>
        /// ФИО учетного клиента.
        /// </summary>
        public string AccountClientFIO { get; set; } = "";

        /// <summary>
        /// Номер договора дебиторской задолженности.
        /// </summary>
        public string AccountContractStringNumber { get; set; } = "";

        /// <summary>
        /// Агрегированный статус безопасности лида. Определяет, какие действия может выполнять пользователь с лидом.
        /// </summary>
        public string AggregatedSecurityStatusString { get; set; } = "";

        /// <summary>
        /// Код шага продажи, в котором сформирован отрицательный статус безопасности.
        /// </summary>
        public string LastSecurityStepCode { get; set; } = "";

        /// <summary>
        /// Имя сотрудника, выполнившего действие с лида.
        /// </summary>
        public string LastSecurityStepAuthorName { get; set; } = "";

        /// <summary>
        /// Имя пользователя-исполнителя, который выполняет работу с дебиторской задолженностью.
        /// </summary>
        public string ExecutorUserName { get; set; } = "";

        /// <summary>
        /// Внутреннее свойство. Шаги продажи.
        /// </summary>
        private string _deal_steps = "";

        /// <summary>
        /// Внутреннее свойство. Поля сводки по продаже.
        /// </summary>
        private string _summaryFieldsVar = "";

        /// <summary>
        /// Внутреннее свойство. Поля текущего шага продажи.
        /// </summary>
        private string _currentSalesStepVal = "";

        /// <summary>
        /// Внутреннее свойство. Изображения.
        /// </summary>
        private string _photos = "";

        /// <summary>
        /// Внутреннее свойство. Флаги.
        /// </summary>
        private string _flagsStrVal = "";

        /// <summary>
        /// Информация о привязанных задачах. Строковое значение.
        /// </summary>
        private string _taskInfoStrVal = "";

        /// <summary>
        /// Имя пользователя, сделавшего последнюю запись в истории изменений.
        /// </summary>
        public string LastChangeUserName { get; set; } = "";

        /// <summary>
        /// Дата и время последнего изменения свойств дебиторской задолженности.
        /// </summary>
        public DateTime LastChangedDate { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;

        /// <summary>
        /// Дата закрытия дебиторской задолженности.
        /// </summary>
        public DateTime CloseDate { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;
        /// <summary>
        /// Raw stored reminder time. The ReminderTime getter passes it through GetReminderTime, but
        /// the load and save methods read and write this field directly, so the database holds the
        /// value without that normalization.
        /// </summary>
        private DateTime _reminderTime { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;
        /// <summary>
        /// Raw stored feedback reminder time, handled the same way as _reminderTime: normalized
        /// only by the FeedBackReminderTime getter and persisted unnormalized.
        /// </summary>
        private DateTime _feedBackReminderTime { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;

        /// <summary>
        /// Класс, описывающий дебиторскую задолженность
        /// </summary>
        public AccountsReceivable()
        {
        }

        /// <summary>
        /// Класс, описывающий дебиторскую задолженность
        /// </summary>
        /// <param name="id">ID дебиторской задолженности</param>
        public AccountsReceivable(long id)
            : base(id)
        {
        }

        /// <summary>
        ///  Класс, описывающий дебиторскую задолженность
        /// </summary>
        /// <param name="id">ID дебиторской задолженности</param>
        /// <param name="transaction">Данные транзакции</param>
        public AccountsReceivable(long id, System.Data.IDbTransaction transaction)
            : base(id, transaction)
        {
        }

        /// <summary>
        /// Класс, описывающий задачу
        /// </summary>
        /// <param name="task">Данные задачи</param>
        public AccountsReceivable(OBBELOR.Libs.Services.Tasks.Task task)
            : base(task)
        {
        }

        /// <summary>
        /// Задает имя таблицы для обращения за данными
        /// </summary>
        /// <returns> Имя таблицы </returns>
        protected override string GetTableName()
        {
            // The table name is fixed per type and is handed to the SmartTask base through this
            // override.
            return "AccountsReceivable";
        }

        /// <summary>
        /// Id базового объекта.
        /// </summary>
        public long BaseObjectId
        {
            // AccountsReceivableId also reads this property, so the task Id, BaseObjectId and
            // AccountsReceivableId all return the same value.
            get { return this.Id; }
        }

        /// <summary>
        /// Дата создания базового объекта.
        /// </summary>
        public DateTime BaseObjectDate
        {
            // Comes from the task's CreationTime, which can differ from AccountingDate, the date
            // WorkingTime and the parameter text are measured from.
            get { return this.CreationTime; }
        }

        /// <summary>
        /// Тип базового объекта.
        /// </summary>
        public BaseObjectTypes BaseObjectType
        {
            // Constant type tag used wherever this object is handled through IBaseObject,
            // including the event calls in UpdateFlags.
            get { return BaseObjectTypes.AccountsReceivable; }
        }

        /// <summary>
        /// Наименование базового объекта.
        /// </summary>
        public string BaseObjectName
        {
            // The number part comes from CreateStringNumber applied to the Id, the same text
            // AccountsReceivableStringNumber and GetContext expose.
            get { return "Делопроизводство №" + this.AccountsReceivableStringNumber; }
        }

        /// <summary>
        /// Идентификатор филиала дебиторской задолженности.
        /// </summary>
        public long FilialId { get { return this._filialId; } set { this._filialId = value; } }
        /// <summary>
        /// LoadAdditionalFields writes this backing field directly rather than through the FilialId
        /// setter.
        /// </summary>
        private long _filialId;        

        /// <summary>
        /// Дата принятия к учету.
        /// </summary>
        public DateTime AccountingDate { get { return this._accountingDate; } set { this._accountingDate = value; } }
        /// <summary>
        /// Starts at the system minimum date until the row is loaded; WorkingTime subtracts it from
        /// the current or close time.
        /// </summary>
        private DateTime _accountingDate = OBBELOR.Libs.DateTime2.MinSystemDate;

        /// <summary>
        /// Сумма дебиторской задолженности. начальная цена.
        /// </summary>
        public decimal SumN{ get; set; }

        /// <summary>
        /// Сумма дебиторской задолженности.актуальная.
        /// </summary>
        public decimal SumT { get; set; }

        /// <summary>
        /// Код учетного клиента.
        /// </summary>
        public long AccountClientId { get { return _accountClientId; } set { if (_accountClientId != value) { PrevClientId = _accountClientId; } _accountClientId = value; } }
        /// <summary>
        /// The AccountClientId setter copies the old value into PrevClientId only when the value
        /// actually changes. For example, 0 → 15 sets PrevClientId to 0, while assigning 15 again
        /// leaves it alone. LoadAdditionalFields writes this field directly, so loading a row does
        /// not count as a change.
        /// </summary>
        private long _accountClientId;

        /// <summary>
        /// Код учетного договора.
        /// </summary>
        public long AccountContractId { get { return _accountContractId; } set { if (_accountContractId != value) { PrevContractId = _accountContractId; } _accountContractId = value; } }
        /// <summary>
        /// Same rule as the client: a real change of AccountContractId moves the old id into
        /// PrevContractId, and loading bypasses the setter so PrevContractId stays at its prior
        /// value.
        /// </summary>
        private long _accountContractId;

        /// <summary>
        /// ID предыдущего договора.
        /// </summary>
        public long PrevContractId { get; private set; }

        /// <summary>
        /// ID предыдущего клиента.
        /// </summary>
        public long PrevClientId { get; private set; }

        /// <summary>
        ///  ID дебиторской задолженности.
        /// </summary>
        public long AccountsReceivableId { get { return this.BaseObjectId; } }

        /// <summary>
        ///  Номер дебиторской задолженности в строковом исчмслении.
        /// </summary>
        public string AccountsReceivableStringNumber { get { return CreateStringNumber(this.AccountsReceivableId); } }

        /// <summary>
        /// Агрегированный статус безопасности исполнительного листа. Определяет, какие действия может выполнять пользователь с исполнительным листом.
        /// </summary>
        public string AggregatedSecurityBaseObjectStatus
        {
            // Alias onto AggregatedSecurityStatusString, so both names read and write one stored
            // column.
            get { return this.AggregatedSecurityStatusString; }
            // Writing through this alias changes the same string that Add and Update send as
            // @AggregatedSecurityStatusString.
            set { this.AggregatedSecurityStatusString = value; }
        }

        /// <summary>
        /// Получить последний успешный шаг продажи.
        /// </summary>
        [JsonIgnore]
        public FieldGroup LastSecurityBaseObjectSalesStep
        {
            get
            {
                // Reading SalesSteps may trigger the lazy JSON parse of _deal_steps on first use.
                GroupsList processSteps = this.SalesSteps;
                // SalesSteps can be null here: the stored JSON text "null" deserializes to null
                // and is cached as such.
                if (processSteps == null)
                {
                    return null;
                }

                // Steps inside a parsed GroupsList may still be null if the JSON lacked them, so
                // it is checked separately.
                List<FieldGroup> steps = processSteps.Steps;
                if (steps == null)
                {
                    return null;
                }

                // Matches by exact Code equality with LastSecurityStepCode. No match returns null,
                // and an empty code matches only a step whose Code is also empty.
                return steps.FirstOrDefault(s => s.Code == this.LastSecurityStepCode);
            }
        }

        /// <summary>
        /// Получить объект последнего действия автора
        /// </summary>
        [JsonIgnore]
        public User LastSecurityBaseObjectSalesStepAuthor
        {
            get { return this.GetLastSecurityBaseObjectSalesStepAuthor(); }
        }

        /// <summary>
        /// Получить последнего автора действия
        /// </summary>
        /// <param name="transaction">Транзакция</param>
        /// <returns>пользователь автор действия</returns>
        public User GetLastSecurityBaseObjectSalesStepAuthor(System.Data.IDbTransaction transaction = null)
        {
            // The author is stored on the step as text in LastUserCode and must parse as a long
            // user id.
            long u;
            // A missing step, a null code (turned into "" by ??) or non-numeric text all fail
            // TryParse, and the method returns null without any user lookup.
            if (!long.TryParse(this.LastSecurityBaseObjectSalesStep?.LastUserCode ?? "", out u))
            {
                return null;
            }

            // The numeric code from the matched step is looked up through the shared user factory.
            return UserItemsFactory.Instance.GetUser(u, false, null);
        }

        /// <summary>
        /// Id вида сделки.
        /// </summary>
        public long DealTypeId { get; set; }

        /// <summary>
        /// Агрегированный статус безопасности. Определяет, какие действия может выполнять пользователь с контрагентом.
        /// </summary>
        public long AggregatedSecurityStatusCode { get; set; }

        /// <summary>
        /// Шаги базового объекта.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<FieldGroup> BaseObjectSteps
        {
            // Null when SalesSteps or its Steps is null. Otherwise the steps are ordered by Order
            // lazily, each time the result is enumerated.
            get { return this.SalesSteps?.Steps?.OrderBy(s => s.Order); }            
        }

        /// <summary>
        /// Шаги продажи.
        /// </summary>
        public GroupsList SalesSteps
        {
            get
            {
                // The cache is built once and later reads reuse it. Assigning _deal_steps
                // elsewhere does not rebuild it, so the parse reflects whatever text the field
                // held at first read.
                if (this._salesSteps == null)
                {
                    // The stored JSON text, filled from the deal_steps column or by the setter
                    // below.
                    string json = this._deal_steps;
                    // Pre-assigning an empty list means an empty string yields an empty, non-null
                    // GroupsList.
                    this._salesSteps = new GroupsList();
                    // Only non-empty text is parsed. An empty column leaves the empty list from
                    // the line above in the cache.
                    if (!string.IsNullOrEmpty(json))
                    {
                        try
                        {
                            // Uses the shared date settings so step dates round-trip in the same
                            // format the setter writes. The `as` cast leaves null when the text is
                            // "null".
                            this._salesSteps = JsonConvert.DeserializeObject(json, typeof(GroupsList), Base.Config.JsonDateFormatSettings) as GroupsList;
                        }
                        catch
                        {
                            // Malformed JSON is swallowed and replaced by an empty list, so a bad
                            // column shows up as "no steps" rather than an error.
                            this._salesSteps = new GroupsList();
                        }
                    }
                }

                // Returns the cached instance. Edits made to it in place reach the database only
                // after the list is assigned back through the setter.
                return this._salesSteps;
            }

            set
            {
                // Assigning the steps also rewrites the two derived columns below, so steps,
                // summary fields and current step are stored consistently from one source.
                this._salesSteps = value;
                string json = "";
                if (this._salesSteps != null)
                {
                    // Serialized with the same date settings the getter uses to parse, keeping the
                    // stored form readable by that getter.
                    json = JsonConvert.SerializeObject(this._salesSteps, Base.Config.JsonDateFormatSettings);
                }

                // The text written here is what Add and Update send as @deal_steps.
                this._deal_steps = json;

                // The summary fields are taken from the new steps list and stored through the
                // SummaryFields setter, which also rewrites _summaryFieldsVar.
                this.SummaryFields = this._salesSteps.SummaryFields;
                // A small snapshot of the list's current step (order, title, state) is stored
                // separately through the CurrentSalesStep setter, which fills
                // _currentSalesStepVal.
                this.CurrentSalesStep = new SimpleOrderedField()
                {
                    Order = this._salesSteps.CurrentStep.Order,
                    Title = this._salesSteps.CurrentStep.Title,
                    State = this._salesSteps.CurrentStep.FieldGroupState
                };
            }
        }
        /// <summary>
        /// Parsed steps cache; null means not yet built from _deal_steps.
        /// </summary>
        [JsonIgnore]
        private GroupsList _salesSteps;


        /// <summary>
        /// Поля сводки.
        /// </summary>
        [JsonIgnore]
        public List<Field> SummaryFields
        {
            get
            {
                // Built on first read from the stored text. If GetSummaryFields returns null
                // (stored text "null"), the cache stays null and the parse runs again on the next
                // read.
                if (this._summaryFields == null)
                {
                    this._summaryFields = this.GetSummaryFields();
                }

                return this._summaryFields;
            }

            set
            {
                // Sets the cache and writes the JSON in one step, so the stored text matches the
                // last assigned list.
                this._summaryFields = value;
                string json = "";
                if (this._summaryFields != null)
                {
                    // A null list is stored as an empty string, which reads back as an empty list
                    // through GetSummaryFields.
                    json = JsonConvert.SerializeObject(this._summaryFields, Base.Config.JsonDateFormatSettings);
                }

                this._summaryFieldsVar = json;
            }
        }
        /// <summary>
        /// Summary fields cache; null means not yet parsed from _summaryFieldsVar.
        /// </summary>
        [JsonIgnore]
        private List<Field> _summaryFields;

        /// <summary>
        /// Получить поля сводки продажи.
        /// </summary>
        /// <returns>Поля сводки продажи.</returns>
        public List<Field> GetSummaryFields()
        {
            // Always parses from the stored text and ignores the cache, so each call returns a new
            // list and does not see in-place edits to SummaryFields.
            string json = this._summaryFieldsVar;
            List<Field> summaryFields = new List<Field>();
            // Empty text skips parsing and returns the empty list created above.
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // The `as` cast gives null for the text "null"; other parse failures fall into
                    // the catch below.
                    summaryFields = JsonConvert.DeserializeObject(json, typeof(List<Field>), Base.Config.JsonDateFormatSettings) as List<Field>;
                }
                catch
                {
                    // Malformed JSON yields an empty list instead of an exception.
                    summaryFields = new List<Field>();
                }
            }

            return summaryFields;
        }

        /// <summary>
        /// Текущий шаг продажи.
        /// </summary>
        [JsonIgnore]
        public SimpleOrderedField CurrentSalesStep
        {
            get
            {
                // Unlike the other JSON-backed properties, this one has no empty fallback. Empty
                // or malformed text leaves the result null, and the parse is retried on each read
                // while it stays null.
                if (this._currentSalesStep == null)
                {
                    string json = this._currentSalesStepVal;
                    if (!string.IsNullOrEmpty(json))
                    {
                        try
                        {
                            // Parsed with the shared date settings, matching how the setter
                            // serializes.
                            this._currentSalesStep = JsonConvert.DeserializeObject(json, typeof(SimpleOrderedField), Base.Config.JsonDateFormatSettings) as SimpleOrderedField;
                        }
                        catch
                        {
                            // A parse failure leaves null, so callers such as
                            // GetAccountReceivableParams check for null before reading Title.
                            this._currentSalesStep = null;
                        }
                    }
                }

                return this._currentSalesStep;
            }

            set
            {
                // Called by the SalesSteps setter with a fresh snapshot, or directly.
                this._currentSalesStep = value;
                string json = "";
                if (this._currentSalesStep != null)
                {
                    // A null value stores an empty string, which reads back as null through the
                    // getter.
                    json = JsonConvert.SerializeObject(this._currentSalesStep, Base.Config.JsonDateFormatSettings);
                }

                this._currentSalesStepVal = json;
            }
        }

        /// <summary>
        /// Current step cache; null means unset or not yet parsed.
        /// </summary>
        [JsonIgnore]
        private SimpleOrderedField _currentSalesStep;


        /// <summary>
        /// Создать номер исполнительного листа в строковом исчислении
        /// </summary>
        public static string CreateStringNumber(long id)
        {
            // Shared by AccountsReceivableStringNumber and BaseObjectName. The library formats the
            // id with a width argument of 4.
            return OBBELOR.Libs.Text.Format.AppendZeroToNumber(id, 4);
        }

        /// <summary>
        /// Получить контекст объекта.
        /// </summary>
        /// <returns>Контекст объекта.</returns>
        public ContextObject GetContext()
        {
            // Needs ClientSession.Instance.User to be set, because the current user's id and name
            // are read from it. The name is first and last name joined by one space.
            return new ContextObject()
            {
                ObjectId = this.AccountsReceivableId.ToString(),
                ObjectNumber = this.AccountsReceivableStringNumber,
                ObjectType = this.GetType().FullName,
                ObjectValue = this,
                CurrentUserFio = ClientSession.Instance.User.FistName + " " + ClientSession.Instance.User.LastName,
                CurrentUserId = ClientSession.Instance.User.ID.ToString(),
                Groups = this.SalesSteps != null ? this.SalesSteps.Steps : new List<FieldGroup>()
            };
        }

        /// <summary>
        /// Получить объект лида
        /// </summary>
        [JsonIgnore]
        public Requests.DealType DealTypeObject
        {
            get
            {
                // Both a filled buffer and the DealTypeId key are required. Otherwise the result
                // is null, for example before the deal-type buffer is loaded.
                if (Requests.Config.DealTypesBuffer != null && Requests.Config.DealTypesBuffer.ContainsKey(this.DealTypeId))
                {
                    // Returns the shared buffered DealType instance for this deal type id.
                    return Requests.Config.DealTypesBuffer[this.DealTypeId];
                }

                return null;
            }
        }

        /// <summary>
        /// Внутреннее свойство. Изображения.
        /// </summary>
        [JsonIgnore]
        private XImagesContainer _images = null;


        /// <summary>
        /// Изображения дебиторской задолженности.
        /// </summary>
        [JsonIgnore]
        public XImagesContainer Images
        {
            get
            {
                // Built once from _photos and cached. Each branch below ends with a non-null
                // container.
                if (this._images == null)
                {
                    string strPhotos = this._photos;
                    // An empty string skips parsing and goes to the fresh-container branch.
                    if (!string.IsNullOrEmpty(strPhotos))
                    {
                        // The call is wrapped by ExceptionsEater.TryCallDefault. When it reports
                        // failure, the fallback below builds a fresh container.
                        if (!Common.Utils.Exceptions.ExceptionsEater.TryCallDefault(() =>
                        {
                            // Parsed with default serializer settings, unlike the step fields. The
                            // text "null" gives null, which ?? replaces with a new container.
                            this._images = JsonConvert.DeserializeObject<XImagesContainer>(strPhotos) ?? new XImagesContainer()
                            {
                                ObjectType = BaseObjectTypes.Request.ToStringEx(),
                                ObjectId = System.Guid.NewGuid().ToString()
                            };
                        }, out _))
                        {
                            // Fallback after a failed parse. The container is tagged with the
                            // Request object type and a new random GUID.
                            this._images = new XImagesContainer()
                            {
                                ObjectType = BaseObjectTypes.Request.ToStringEx(),
                                ObjectId = System.Guid.NewGuid().ToString()
                            };
                        }
                    }
                    else
                    {
                        // No stored photos: a fresh container with a new GUID is created. The
                        // getter does not write it back to _photos, so the GUID persists only
                        // after the container is assigned through the setter and saved.
                        this._images = new XImagesContainer()
                        {
                            ObjectType = BaseObjectTypes.Request.ToStringEx(),
                            ObjectId = System.Guid.NewGuid().ToString()
                        };
                    }
                }

                return this._images;
            }

            set
            {
                // Storing the container also stores its JSON, so the next Add or Update saves it
                // as @photos.
                this._images = value;
                // Null is stored as an empty string, which the getter turns back into a fresh
                // container.
                this._photos = this._images == null ? "" : JsonConvert.SerializeObject(this._images);
            }
        }

        /// <summary>
        /// Внутреннее свойство. Флаги.
        /// </summary>
        protected List<FlagInfo> _flags;

        /// <summary>
        /// Флаги
        /// </summary>
        public IEnumerable<FlagInfo> Flags
        {
            get
            {
                // Parsed from _flagsStrVal on first read. A null parse result becomes an empty
                // list, so the getter returns a non-null list once it has run.
                return this._flags ?? (this._flags = _flagsStrVal.Deserialize<List<FlagInfo>>(null) ?? new List<FlagInfo>());
            }
            set
            {
                // ToList copies the incoming sequence into a new list, so later changes to the
                // caller's collection do not reach the stored flags.
                this._flags = value.ToList();
                if (this._flags != null)
                {
                    // The saved text is the serialized copy, written as @flags by Add and Update.
                    this._flagsStrVal = JsonConvert.SerializeObject(this._flags);
                }
                else
                {
                    this._flagsStrVal = "";
                }
            }
        }
        /// <summary>
        /// Обновить флаги актива
        /// </summary>
        /// <param name="userId">ID пользователя</param>
        /// <param name="userName">имя пользователя</param>
        /// <param name="newFlags">новые флаги</param>
        /// <param name="transaction">транзакция</param>
        public void UpdateFlags(long userId, string userName, List<FlagInfo> newFlags, System.Data.IDbTransaction transaction)
        {
            // Null is treated as an empty set, which makes every current flag count as deleted.
            if (newFlags == null)
            {
                newFlags = new List<FlagInfo>();
            }

            //запишем в лог
            List<FlagInfo> addedFlags = new List<FlagInfo>();
            // Flags present on both sides whose comments differ after normalization.
            List<FlagInfo> changedFlags = new List<FlagInfo>();
            // Current flags whose TemplateId is absent from newFlags.
            List<FlagInfo> deletedFlags = new List<FlagInfo>();

            if (this.Flags != null)
            {//если раньше были флаги
             //добавленные
                if (newFlags.Count > 0)
                {
                    // Flags are matched by TemplateId, not by reference or title.
                    foreach (FlagInfo flag in newFlags)
                    {
                        // Looks up the current flag with the same template as the incoming one.
                        FlagInfo xFlag = this.Flags.FirstOrDefault(x => x.TemplateId == flag.TemplateId);
                        // No current flag has this template, so the incoming flag is new.
                        if (xFlag == null)
                        {
                            // An added flag is logged later as one history event, plus a separate
                            // event for its comment if it has one.
                            addedFlags.Add(flag);
                        }
                        else
                        {
                            //проверяем чтобы изменения учитывались без учета пробелов добавленных случайно пользователем
                            if (xFlag.Comment.ToLower().Replace(" ", "").Trim() != flag.Comment.ToLower().Replace(" ", "").Trim())
                            {
                                // Writes the previous comment onto the caller's incoming FlagInfo.
                                // The flag saved at the end therefore carries OldComment. Example:
                                // "Call back" vs "call  back" both become "callback" and are not
                                // changes, while "Call back" vs "Call later" is a change.
                                flag.OldComment = xFlag.Comment;
                                // Recorded as changed; the second pass below will not add it
                                // again.
                                changedFlags.Add(flag);
                            }
                        }
                    }
                }
                //удаленные
                if (this.Flags.Count() > 0)
                {
                    // Second pass over the current flags finds deletions and any comment change
                    // the first pass did not record.
                    foreach (FlagInfo flag in this.Flags)
                    {
                        {
                            // Looks for the same template in the incoming list.
                            FlagInfo xFlag = newFlags.FirstOrDefault(x => x.TemplateId == flag.TemplateId);
                            // The template is absent from the incoming list, so the current flag
                            // was removed.
                            if (xFlag == null)
                            {
                                // Deleted flags get a history event but no comment event.
                                deletedFlags.Add(flag);
                            }
                            else
                            {
                                //проверяем чтобы изменения учитывались без учета пробелов добавленных случайно пользователем
                                if (xFlag.Comment.ToLower().Replace(" ", "").Trim() != flag.Comment.ToLower().Replace(" ", "").Trim() &&
                                    changedFlags.Count(x => x.TemplateId == xFlag.TemplateId) == 0)
                                {
                                    // OldComment is set on the incoming flag again, the one that
                                    // will be saved.
                                    xFlag.OldComment = flag.Comment;
                                    // The Count check two lines above stops a flag already added
                                    // to changedFlags in the first pass from being logged twice.
                                    changedFlags.Add(xFlag);
                                }
                            }
                        }
                    }
                }
            }
            else
            {//раньше флагов не было
                if (newFlags.Count > 0)
                {
                    addedFlags.AddRange(newFlags);
                }
            }

            //сделаем лог историю о флагах в ленту
            List<FieldChange> fieldChanges = new List<FieldChange>();
            //сделаем лог историю о добавленных флагах в ленту
            foreach (FlagInfo f in addedFlags)
            {
                // Each flag gets its own list, so every event carries exactly one field change.
                fieldChanges = new List<FieldChange>();
                fieldChanges.Add(new FieldChange()
                {
                    FiledGroupName = "Параметры дебиторской задолженности",
                    FiledName = "Флаги",
                    NewValue = f.Title,
                    OldValue = "",
                    NewShortValue = f.Title,
                    OldShortValue = "",
                });
                // The message wraps that single change for the history feed.
                ChangesHistoryItemMessage mess = new ChangesHistoryItemMessage()
                {
                    Changes = fieldChanges
                };

                // The event is posted only when mess.IsActive is true; when false, the flag is
                // still saved but no event is written. A null return from AddEvent throws, which
                // stops the method before the flags are stored.
                if (mess.IsActive && EventsFactory.AddEvent(0, BaseObjectTypes.AccountsReceivable, Id, EventSlaveObjectType.JSonChangesHistoryItem, "", userId, userName, "добавлен флаг", JsonConvert.SerializeObject(mess), DateTime.Now, out Exception ex, false, transaction, false) == null)
                {
                    // Throwing here leaves the flags unsaved, since the assignment and Update come
                    // after all event writes.
                    throw new SimpleErrorMessageException("ошибка добавления события в ленту");
                }

                // A non-blank comment on a newly added flag is posted as a separate images-message
                // event.
                if (f.Comment.Trim() != "")
                {
                    // Only the trimmed comment text goes into the message.
                    string desc = f.Comment.Trim();
                    ImagesMessage imMes = new ImagesMessage()
                    {
                        MessageText = desc
                    };
                    // This event is written with null user id and name, unlike the history event
                    // above. A null result again aborts before the flags are saved.
                    if (EventsFactory.AddEvent(0, BaseObjectTypes.AccountsReceivable, Id, EventSlaveObjectType.JSonImagesMessage, "", null, null, "", JsonConvert.SerializeObject(imMes), DateTime.Now, out Exception ex2, false, transaction, false) == null)
                    {
                        // Same failure handling as the history event: the exception stops
                        // UpdateFlags before the flags are written.
                        throw new SimpleErrorMessageException("ошибка добавления события в ленту");
                    }
                }
            }

            //сделаем лог историю о удаленных флагах в ленту
            foreach (FlagInfo f in deletedFlags)
            {
                // One history event per removed flag, with the flag's title as the value.
                fieldChanges = new List<FieldChange>();
                fieldChanges.Add(new FieldChange()
                {
                    FiledGroupName = "Параметры дебиторской задолженности",
                    FiledName = "Флаги",
                    NewValue = f.Title,
                    OldValue = "",
                    NewShortValue = f.Title,
                    OldShortValue = "",
                });
                // Same single-change message shape as for added flags.
                ChangesHistoryItemMessage mess = new ChangesHistoryItemMessage()
                {
                    Changes = fieldChanges
                };

                // Uses the AddEvent overload without user id and name, with the event text "удален
                // флаг"; a null result throws.
                if (mess.IsActive && EventsFactory.AddEvent(0, BaseObjectTypes.AccountsReceivable, Id, EventSlaveObjectType.JSonChangesHistoryItem, "", "удален флаг", JsonConvert.SerializeObject(mess), DateTime.Now, out Exception ex, transaction, false) == null)
                {
                    // Aborts before the flags are written, like the other event failures.
                    throw new SimpleErrorMessageException("ошибка добавления события в ленту");
                }
            }

            //сделаем лог историю о измененных флагах в ленту
            foreach (FlagInfo f in changedFlags)
            {
                // For a changed flag the logged value is the new comment, and the title goes into
                // the event text instead.
                fieldChanges = new List<FieldChange>();
                fieldChanges.Add(new FieldChange()
                {
                    FiledGroupName = "Параметры дебиторской задолженности",
                    FiledName = "Флаги",
                    NewValue = f.Comment,
                    OldValue = "",
                    NewShortValue = f.Comment,
                    OldShortValue = "",
                });
                // One message per changed flag, as with the other kinds.
                ChangesHistoryItemMessage mess = new ChangesHistoryItemMessage()
                {
                    Changes = fieldChanges
                };

                // The event text combines a fixed prefix with the flag title. A null return
                // throws, and an inactive message skips the event.
                if (mess.IsActive && EventsFactory.AddEvent(0, BaseObjectTypes.AccountsReceivable, Id, EventSlaveObjectType.JSonChangesHistoryItem, "", "изменен флаг " + f.Title, JsonConvert.SerializeObject(mess), DateTime.Now, out Exception ex, transaction, false) == null)
                {
                    // Same abort behavior: the flag update is not reached.
                    throw new SimpleErrorMessageException("ошибка добавления события в ленту");
                }
            }

            //запишем сами флаги
            this.Flags = newFlags;
            // The Flags assignment just above rewrites _flagsStrVal, which this Update sends as
            // @flags. A false result throws a plain Exception rather than the message type used
            // for event failures.
            if (!this.Update(transaction))
            {
                // At this point the feed events have already been written; whether they are undone
                // depends on the caller's transaction.
                throw new Exception("ошибка обновления дебиторской задолженности");
            }
        }

        /// <summary>
        /// Внутреннее свойство. Информация о привязанных задачах.
        /// </summary>
        protected List<BusinessTaskInfo> _tasksInfo;

        /// <summary>
        /// Информация о привязанных задачах
        /// </summary>
        public IEnumerable<BusinessTaskInfo> TasksInfo
        {
            get
            {
                // Same lazy pattern as Flags: parsed from _taskInfoStrVal on first read, with a
                // null result replaced by an empty list.
                return this._tasksInfo ?? (this._tasksInfo = this._taskInfoStrVal.Deserialize<List<BusinessTaskInfo>>(null) ?? new List<BusinessTaskInfo>());
            }
            set
            {
                // Copies the incoming sequence with ToList, so the stored list is independent of
                // the caller's collection.
                this._tasksInfo = value.ToList();
                if (this._tasksInfo != null)
                {
                    // The serialized text is saved by Add and Update as @taskInfo.
                    this._taskInfoStrVal = JsonConvert.SerializeObject(this._tasksInfo);
                }
                else
                {
                    this._taskInfoStrVal = "";
                }
            }
        }

        /// <summary>
        /// Предыдущий статус.
        /// </summary>        
        public AccountReceivableStates PrevState { get; private set; }

        /// <summary>
        /// Статус.
        /// </summary>        
        public AccountReceivableStates Status
        {
            // The status is kept as a long in _status and cast to the enum on every read.
            get { return (AccountReceivableStates)this._status; }
            set
            {
                // PrevState is updated only on a real change. Assigning the current status again
                // keeps the older PrevState.
                if (this._status != (long)value)
                {
                    // LoadAdditionalFields assigns Status through this setter, so after a load
                    // PrevState holds whatever _status was before the load.
                    this.PrevState = (AccountReceivableStates)this._status;
                }

                // Stored as a long so Add and Update can pass it straight through as
                // @AccountReceivableStatus.
                this._status = (long)value;
                // Every assignment, including loading, also adjusts CloseDate from the new status.
                switch (value)
                {
                    // None, New and InWork all reset CloseDate to the system minimum, marking the
                    // case as open.
                    case AccountReceivableStates.None:
                    case AccountReceivableStates.New:
                    case AccountReceivableStates.InWork:
                        // The minimum date is also the value WorkingTime treats as "no close
                        // date".
                        this.CloseDate = OBBELOR.Libs.DateTime2.MinSystemDate;
                        break;
                    // Finish stamps CloseDate with the current local time on each assignment, even
                    // if the status was already Finish.
                    case AccountReceivableStates.Finish:
                        // Any status not listed in this switch leaves CloseDate unchanged.
                        this.CloseDate = DateTime.Now;
                        break;
                }

            }
        }
        /// <summary>
        /// Raw status value; LoadAdditionalFields reaches it only through the Status setter.
        /// </summary>
        private long _status;

        /// <summary>
        /// Статус завершения заявки.
        /// </summary>        
        public AccountsReceivableCompletionStatuses StatusCompletion { get; set; }

        /// <summary>
        /// Код пользователя, который сделал последнюю запись в истории изменений.
        /// </summary>        
        public long LastChangeUserId { get; set; }

        /// <summary>
        /// Код пользователя-исполнителя, который выполняет работу с дебиторской задолженностью.
        /// </summary>        
        public long ExecutorUserId { get; set; }

        /// <summary>
        /// Синхронизировать сумму договора с суммой задолженности.
        /// </summary>        
        public bool IsSyncSumDebit { get; set; }

        /// <summary>
        /// Завершать дело когда у договора задолженность = 0
        /// </summary>        
        public bool IsFinishedWhenDebitComplete { get; set; }

        /// <summary>
        /// Время работы c дебиторской задолженностью строкой
        /// </summary>
        public string WorkingTimeString
        {
            get
            {
                // Formats WorkingTime with CommonTools, passing true as the second argument.
                return CommonTools.GetTimeIntervalString(this.WorkingTime, true);
            }
        }

        /// <summary>
        /// Время работы c дебиторской задолженностью строкой, без минут, для kanban
        /// </summary>
        public string WorkingTimeStringWithoutMinutes
        {
            get
            {
                // The Kanban variant formats the same WorkingTime with a different CommonTools
                // helper.
                return CommonTools.GetTimeIntervalStringForKanban(this.WorkingTime);
            }
        }

        /// <summary>
        /// Время работы c дебиторской задолженностью
        /// </summary>
        public TimeSpan WorkingTime
        {
            get
            {
                // Statuses other than InWork and Finish report zero.
                TimeSpan result = TimeSpan.Zero;
                switch (this.Status)
                {
                    // An open case is measured live from AccountingDate to now, so the value grows
                    // on each read.
                    case AccountReceivableStates.InWork:
                        // Uses local DateTime.Now, matching the local time the Status setter
                        // writes into CloseDate.
                        result = DateTime.Now - this.AccountingDate;
                        break;
                    case AccountReceivableStates.Finish:
                        // A finished case counts only when CloseDate is set and later than
                        // AccountingDate. Example: accounted 1 Mar 10:00 and closed 3 Mar 12:00
                        // gives 2 days 2 hours; otherwise the result is zero.
                        if (this.CloseDate > OBBELOR.Libs.DateTime2.MinSystemDate && this.CloseDate > this.AccountingDate)
                        {
                            result = this.CloseDate - this.AccountingDate;
                        }

                        break;
                    default:
                        break;
                }
                return result;
            }
        }

        /// <summary>
        /// Время напоминания о завершении задачи.
        /// </summary>
        public DateTime ReminderTime
        {
            get
            {
                // Returns the normalized form of the stored value. Setting it stores the value
                // unchanged.
                return this.GetReminderTime(this._reminderTime);
            }
            set
            {
                this._reminderTime = value;
            }
        }

        /// <summary>
        /// Время обратной связи.
        /// </summary>
        public DateTime FeedBackReminderTime
        {
            get
            {
                // Same normalization as ReminderTime, applied to the feedback time.
                return this.GetReminderTime(this._feedBackReminderTime);
            }
            set
            {
                this._feedBackReminderTime = value;
            }
        }

        /// <summary>
        /// Получить время напоминания.
        /// </summary>
        /// <param name="time">Запрашиваемое время напоминания.</param>
        /// <returns>Время напоминания.</returns>
        protected DateTime GetReminderTime(DateTime time)
        {
            // Three cases: the system maximum passes through untouched, anything at or before the
            // system minimum becomes the minimum, and every other value keeps its ticks.
            DateTime res = time;


            // The maximum is returned as is, keeping its original DateTimeKind;
            // UpdateBaseObjectNotifications uses it to mean no pending reminder.
            if (res == OBBELOR.Libs.DateTime2.MaxSystemDate)
            {
                return res;
            }

            // Only the Kind is relabeled to Utc and the clock is not converted. A local 14:00
            // becomes 14:00 UTC, and any earlier-than-minimum value collapses to the minimum.
            return (OBBELOR.Libs.DateTime2.MinSystemDate >= res) ? new DateTime(OBBELOR.Libs.DateTime2.MinSystemDate.Ticks, DateTimeKind.Utc) : new DateTime(res.Ticks, DateTimeKind.Utc);
        }

        /// <summary>
        /// Время напоминания.
        /// </summary>
        public DateTime BaseObjectReminderTime
        {
            // Alias so the IBaseObject reminder maps onto ReminderTime and its normalization.
            get { return this.ReminderTime; }
            // Writes the raw _reminderTime through the ReminderTime setter.
            set { this.ReminderTime = value; }
        }

        /// <summary>
        /// Обновить информацию об базового объекта в базе промежуточных вычислений.
        /// </summary>
        /// <param name="transaction">Информация о текущей транзакции.</param>                
        /// <returns>Результат выполнения.</returns>
        public bool UpdateBaseObjectNotifications(System.Data.IDbTransaction transaction = null)
        {
            // Any exception inside, including a failed Update, is caught by ExceptionsEater and
            // turned into a false result instead of propagating.
            return Common.Utils.Exceptions.ExceptionsEater.TryCallDefault(() =>
            {
                // The caller's transaction, possibly null, is handed to
                // TransactionHelper.InTransaction, and the work runs with the transaction t it
                // supplies.
                Common.Transactions.TransactionHelper.InTransaction(t =>
                {
                    // Fetches the latest notification of any type for this object within the same
                    // transaction.
                    Notification notification = ClientSession.Instance.NotificationManager.GetLastNotificationForObject(this, t);

                    // With no notification at all, the general reminder is set to the maximum
                    // date, meaning none.
                    if (notification == null)
                    {
                        this.ReminderTime = OBBELOR.Libs.DateTime2.MaxSystemDate;
                        // A case still in New gets the minimum feedback date; other statuses get
                        // the maximum.
                        this.FeedBackReminderTime = (this.Status == AccountReceivableStates.New) ? OBBELOR.Libs.DateTime2.MinSystemDate : OBBELOR.Libs.DateTime2.MaxSystemDate;
                    }
                    else
                    {
                        // The null test comes first because NotificationEventType is compared only
                        // when present.
                        if (notification.NotificationEventType != null && notification.NotificationEventType == NotificationEventTypes.FeedBack)
                        {
                            // When the latest notification is a feedback one, both reminder times
                            // take its time.
                            this.FeedBackReminderTime = notification.NotificationTime ?? DateTime.UtcNow;
                            // A missing NotificationTime falls back to the current UTC time for
                            // both fields.
                            this.ReminderTime = notification.NotificationTime ?? DateTime.UtcNow;
                        }
                        else
                        {
                            // Any other type sets only the general reminder, with the same UTC
                            // fallback.
                            this.ReminderTime = notification.NotificationTime ?? DateTime.UtcNow;

                            // A second lookup, filtered to feedback notifications, finds the
                            // feedback time separately.
                            notification = ClientSession.Instance.NotificationManager.GetLastNotificationForObject(this, NotificationEventTypes.FeedBack, t);
                            if (notification == null)
                            {
                                // No feedback notification: same New-or-not rule as when nothing
                                // exists at all.
                                this.FeedBackReminderTime = (this.Status == AccountReceivableStates.New) ? OBBELOR.Libs.DateTime2.MinSystemDate : OBBELOR.Libs.DateTime2.MaxSystemDate;
                            }
                            else
                            {
                                // The feedback reminder takes the feedback notification's time,
                                // falling back to the current UTC time.
                                this.FeedBackReminderTime = notification.NotificationTime ?? DateTime.UtcNow;
                            }
                        }
                    }

                    // The reminder times are written to the row by Update within the same
                    // transaction. A false result throws, which the outer wrapper turns into
                    // false.
                    if (!this.Update(t))
                    {
                        // The exception only serves to end the call with a false result through
                        // the wrapper.
                        throw new SimpleErrorMessageException("Не удалось сохранить базовый объект напоминания");
                    }
                }, transaction);
            }, out _);
        }

        /// <summary>
        /// Получить строковое представление параметров дебиторской задолженности, разделенное указанным разделителем.
        /// </summary>
        /// <param name="lineSeparator">Разделитель.</param>
        /// <returns>Строковое представление параметров.</returns>
        public string GetAccountReceivableParams(string lineSeparator)
        {
            // Builds plain text with lineSeparator after every entry. Passing "\n" gives one
            // "label: value" pair per line, and each blank line marks a section break.
            string result = "";

            // Code, dates and sums come straight from the loaded properties, formatted with
            // Config.DefaultTimeFormat and CommonTools.
            result += "Код: " + this.Id + lineSeparator;
            // The "created" entry shows AccountingDate, not the task's CreationTime.
            result += "Создано: " + this.AccountingDate.ToString(Base.Config.DefaultTimeFormat) + lineSeparator;
            // Uses WorkingTimeString, so an open case shows time elapsed up to the moment of the
            // call.
            result += "В работе: " + this.WorkingTimeString + lineSeparator;
            // Sums are formatted by CommonTools.FormatSumm with a null second argument.
            result += "Сумма начальной задолженности: " + CommonTools.FormatSumm(this.SumN, null) + lineSeparator;
            result += "Сумма текущей задолженности: " + CommonTools.FormatSumm(this.SumT, null) + lineSeparator;
            // CurrentSalesStep can be null, so an empty stage title is printed in that case.
            string salesStep = this.CurrentSalesStep != null ? this.CurrentSalesStep.Title : "";
            result += "Этап: " + salesStep + lineSeparator;
            // Shows who changed the case last, and when, through CommonTools.GetSmartTimeString.
            result += "Изменен: " + this.LastChangeUserName + ", " + CommonTools.GetSmartTimeString(this.LastChangedDate) + lineSeparator;
            // The branch title comes from FilialsFactory's buffer by FilialId.
            result += "Филиал: " + FilialsFactory.GetFilialTitleFromBuffer(this.FilialId) + lineSeparator;
            result += "Клиент: " + this.AccountClientFIO + lineSeparator;
            result += "Договор: " + this.AccountContractStringNumber + lineSeparator;
            // Looked up without a transaction, unlike the lookups in
            // UpdateBaseObjectNotifications.
            var target = ClientSession.Instance.NotificationManager.GetLastNotificationForObject(this, NotificationEventTypes.FeedBack);
            // The feedback section is added only for a feedback notification that has a time set.
            if (target != null && target.NotificationTime != null)
            {
                result += lineSeparator;
                result += "Связаться с клиентом " + lineSeparator;
                // The notification time is printed with the same default time format as the other
                // dates.
                result += "Время: " + target.NotificationTime.Value.ToString(Base.Config.DefaultTimeFormat) + lineSeparator;
                string usersList = "";
                // User codes are joined after looking each one up, so the printed text is each
                // User object's ToString.
                if (target.TargetUserCodesList.Count > 0)
                {
                    usersList = string.Join(",", target.TargetUserCodesList.Select(code => UserItemsFactory.Instance.GetUser(code, true)));
                }

                // When roles are present, the role names replace the user list built above instead
                // of being appended.
                if (target.TargetCustomRoles.Count > 0)
                {
                    // Roles not found in the cache give null names and are dropped from the list.
                    usersList = string.Join(",", target.TargetCustomRoles.Select(code => UserRoles.UserRolesCacheManager.Instance.GetById(code)?.RoleName).Where(x => x != null));
                }

                // Prints whichever list was built last, or an empty value if neither had entries.
                result += "Кто: " + usersList + lineSeparator;
                result += "Комментарий: " + target.Comment + lineSeparator;
                result += lineSeparator;
            }

            // Executor and status entries follow the feedback section.
            result += "Исполнитель: " + this.ExecutorUserName + lineSeparator;
            // The enum values are shown through AccountsReceivableUtils, not their raw names.
            result += "Статус: " + AccountsReceivableUtils.ToBaseViewRepresentation(this.Status) + lineSeparator;
            // The completion status is shown through the same AccountsReceivableUtils helper.
            result += "Статус завершения: " + AccountsReceivableUtils.ToBaseViewRepresentation(this.StatusCompletion) + lineSeparator;
            result += "Комментарий: " + this.ResultComment + lineSeparator;
            // Booleans are shown as "Да" or "Нет".
            string isSyncSumDebit = this.IsSyncSumDebit ? "Да" : "Нет";
            result += "Синхронизация суммы задолженности: " + isSyncSumDebit + lineSeparator;
            // Same yes/no rendering for the finish-on-zero-debt option.
            string isFinishedWhenDebitComplete = this.IsFinishedWhenDebitComplete ? "Да" : "Нет";
            result += "Завершать дело, если долг по договору погашен: " + isFinishedWhenDebitComplete + lineSeparator;
            result += lineSeparator;
            // The steps are appended as raw JSON with default serializer settings. Reading
            // SalesSteps may first trigger its lazy parse.
            result += "Этапы процесса: " + JsonConvert.SerializeObject(this.SalesSteps) + lineSeparator;
            return result;
        }


        /// <summary>
        /// Выполняется, прежде чем данные об задаче будут обновлены
        /// </summary>
        protected override void PreUpdate()
        {
        }

        /// <summary>
        /// Загружает дополнительные поля, не указанные в списке основных полей
        /// </summary>
        /// <param name="reader">Поток данных, идущий из БД</param>
        protected override void LoadAdditionalFields(System.Data.SqlClient.SqlDataReader reader)
        {
            // The base fields load first, then this type's columns. Every column named below must
            // be present, and Convert throws on DBNull for the numeric, date and boolean ones.
            base.LoadAdditionalFields(reader);
            // Backing fields are written directly here, so setters that track earlier values, such
            // as the client and contract ones, are bypassed.
            this._filialId = Convert.ToInt64(reader["FilialId"]);
            this.AccountingDate = Convert.ToDateTime(reader["AccountingDate"]);
            // The column Sum holds the initial amount SumN; the current amount comes from SumT at
            // the end.
            this.SumN = Convert.ToDecimal(reader["Sum"]);
            // Writing the field directly keeps PrevClientId from recording the load as a change.
            this._accountClientId = Convert.ToInt64(reader["AccountClientId"]);
            this.AccountClientFIO = reader["AccountClientFIO"].ToString();
            // Same for the contract: PrevContractId is left untouched by loading.
            this._accountContractId = Convert.ToInt64(reader["AccountContractId"]);
            this.AccountContractStringNumber = reader["AccountContractStringNumber"].ToString();
            this.AggregatedSecurityStatusString = reader["AggregatedSecurityStatusString"].ToString();
            this.LastSecurityStepCode = reader["LastSecurityStepCode"].ToString();
            // Only the JSON text is loaded. The parsed caches are not cleared, so they reflect
            // this text only if they had not been read before.
            this._deal_steps = reader["deal_steps"].ToString();
            this._summaryFieldsVar = reader["summaryFieldsVar"].ToString();
            this._currentSalesStepVal = reader["currentSalesStepVal"].ToString();
            this.AggregatedSecurityStatusCode = Convert.ToInt64(reader["AggregatedSecurityStatusCode"]);
            this.LastSecurityStepAuthorName = reader["LastSecurityStepAuthorName"].ToString();
            this.DealTypeId = Convert.ToInt64(reader["DealTypeId"]);
            // The images JSON is kept as text until Images is first read.
            this._photos = reader["photos"].ToString();
            this._flagsStrVal = reader["flags"].ToString();
            this._taskInfoStrVal = reader["taskInfo"].ToString();
            // Goes through the Status setter, which updates PrevState and overwrites CloseDate
            // from the status.
            this.Status = (AccountReceivableStates)Convert.ToInt64(reader["AccountReceivableStatus"]);
            this.StatusCompletion = (AccountsReceivableCompletionStatuses)Convert.ToInt64(reader["AccountsReceivableCompletionStatus"]);
            this.LastChangeUserId = Convert.ToInt64(reader["LastChangeUserId"]);
            this.LastChangeUserName = reader["LastChangeUserName"].ToString();
            this.LastChangedDate = Convert.ToDateTime(reader["LastChangedDate"]);
            this.ExecutorUserId = Convert.ToInt64(reader["ExecutorUserId"]);
            this.ExecutorUserName = reader["ExecutorUserName"].ToString();
            // Must stay after the Status line. The status setter would otherwise replace the
            // stored close date with the current time or the minimum date.
            this.CloseDate = Convert.ToDateTime(reader["CloseDate"]);
            // Raw stored values are loaded here; normalization happens only in the reminder
            // getters.
            this._feedBackReminderTime = Convert.ToDateTime(reader["FeedBackReminderTime"]);
            // The general reminder is loaded raw in the same way.
            this._reminderTime = Convert.ToDateTime(reader["ReminderTime"]);
            this.IsSyncSumDebit = Convert.ToBoolean(reader["IsSyncSumDebit"]);
            this.IsFinishedWhenDebitComplete = Convert.ToBoolean(reader["IsFinishedWhenDebitComplete"]);
            // SumT is read last and holds the current amount, separate from SumN.
            this.SumT = Convert.ToDecimal(reader["SumT"]);
        }


        /// <summary>
        /// Вызывается, когда об задаче добавляется в БД. Добавляет дополнительные параметры execCommand, указанные в функции LoadAdditionalFields()
        /// </summary>
        /// <param name="cmd">Команда, в которую будут добавлены данные</param>
        protected override void AddAdditionalFields(System.Data.SqlClient.SqlCommand cmd)
        {
            // Parameter names match the column names read in LoadAdditionalFields. A new column
            // needs the same change in the load, add and update methods.
            base.AddAdditionalFields(cmd);

            cmd.Parameters.AddWithValue("@FilialId", this.FilialId);
            cmd.Parameters.AddWithValue("@AccountingDate", this.AccountingDate);
            // SumN is sent under the name @Sum, matching the column read into it.
            cmd.Parameters.AddWithValue("@Sum", this.SumN);
            cmd.Parameters.AddWithValue("@AccountClientId", this._accountClientId);
            cmd.Parameters.AddWithValue("@AccountClientFIO", this.AccountClientFIO);
            cmd.Parameters.AddWithValue("@AccountContractId", this._accountContractId);
            cmd.Parameters.AddWithValue("@AccountContractStringNumber", this.AccountContractStringNumber);
            cmd.Parameters.AddWithValue("@AggregatedSecurityStatusString", this.AggregatedSecurityStatusString);
            cmd.Parameters.AddWithValue("@LastSecurityStepCode", this.LastSecurityStepCode);
            // The JSON fields are sent as last written by their setters. Objects changed in place
            // after that are not reflected.
            cmd.Parameters.AddWithValue("@deal_steps", this._deal_steps);
            cmd.Parameters.AddWithValue("@summaryFieldsVar", this._summaryFieldsVar);
            cmd.Parameters.AddWithValue("@currentSalesStepVal", this._currentSalesStepVal);
            cmd.Parameters.AddWithValue("@AggregatedSecurityStatusCode", this.AggregatedSecurityStatusCode);
            cmd.Parameters.AddWithValue("@LastSecurityStepAuthorName", this.LastSecurityStepAuthorName);
            cmd.Parameters.AddWithValue("@DealTypeId", this.DealTypeId);
            cmd.Parameters.AddWithValue("@photos", this._photos);
            cmd.Parameters.AddWithValue("@flags", this._flagsStrVal);
            cmd.Parameters.AddWithValue("@taskInfo", this._taskInfoStrVal);
            // Enums are cast to long to match how LoadAdditionalFields reads them back.
            cmd.Parameters.AddWithValue("@AccountReceivableStatus", (long)this.Status);
            cmd.Parameters.AddWithValue("@AccountsReceivableCompletionStatus", (long)this.StatusCompletion);
            cmd.Parameters.AddWithValue("@LastChangeUserId", this.LastChangeUserId);
            cmd.Parameters.AddWithValue("@LastChangeUserName", this.LastChangeUserName);
            cmd.Parameters.AddWithValue("@LastChangedDate", this.LastChangedDate);
            cmd.Parameters.AddWithValue("@ExecutorUserId", this.ExecutorUserId);
            cmd.Parameters.AddWithValue("@ExecutorUserName", this.ExecutorUserName);
            cmd.Parameters.AddWithValue("@CloseDate", this.CloseDate);
            // The raw reminder fields are saved, not the normalized getter values.
            cmd.Parameters.AddWithValue("@FeedBackReminderTime", this._feedBackReminderTime);
            cmd.Parameters.AddWithValue("@ReminderTime", this._reminderTime);
            cmd.Parameters.AddWithValue("@IsSyncSumDebit", this.IsSyncSumDebit);
            cmd.Parameters.AddWithValue("@IsFinishedWhenDebitComplete", this.IsFinishedWhenDebitComplete);
            cmd.Parameters.AddWithValue("@SumT", this.SumT);
        }

        /// <summary>
        /// Вызывается, когда об задаче обновляет информацию в БД. Добавляет дополнительные параметры execCommand, указанные в функции LoadAdditionalFields()
        /// </summary>
        /// <param name="cmd">Команда, в которую будут добавлены данные</param>
        protected override void UpdateAdditionalFields(System.Data.SqlClient.SqlCommand cmd)
        {
            // Same parameter set as AddAdditionalFields, so an insert and an update store
            // identical columns.
            base.UpdateAdditionalFields(cmd);

            cmd.Parameters.AddWithValue("@FilialId", this.FilialId);
            cmd.Parameters.AddWithValue("@AccountingDate", this.AccountingDate);
            // As in the add path, SumN goes to @Sum and SumT to @SumT.
            cmd.Parameters.AddWithValue("@Sum", this.SumN);
            cmd.Parameters.AddWithValue("@AccountClientId", this._accountClientId);
            cmd.Parameters.AddWithValue("@AccountClientFIO", this.AccountClientFIO);
            cmd.Parameters.AddWithValue("@AccountContractId", this._accountContractId);
            cmd.Parameters.AddWithValue("@AccountContractStringNumber", this.AccountContractStringNumber);
            cmd.Parameters.AddWithValue("@AggregatedSecurityStatusString", this.AggregatedSecurityStatusString);
            cmd.Parameters.AddWithValue("@LastSecurityStepCode", this.LastSecurityStepCode);
            cmd.Parameters.AddWithValue("@deal_steps", this._deal_steps);
            cmd.Parameters.AddWithValue("@summaryFieldsVar", this._summaryFieldsVar);
            cmd.Parameters.AddWithValue("@currentSalesStepVal", this._currentSalesStepVal);
            cmd.Parameters.AddWithValue("@AggregatedSecurityStatusCode", this.AggregatedSecurityStatusCode);
            cmd.Parameters.AddWithValue("@LastSecurityStepAuthorName", this.LastSecurityStepAuthorName);
            cmd.Parameters.AddWithValue("@DealTypeId", this.DealTypeId);
            cmd.Parameters.AddWithValue("@photos", this._photos);
            cmd.Parameters.AddWithValue("@flags", this._flagsStrVal);
            cmd.Parameters.AddWithValue("@taskInfo", this._taskInfoStrVal);
            // Status is stored as its long value, matching how LoadAdditionalFields reads it back.
            cmd.Parameters.AddWithValue("@AccountReceivableStatus", (long)this.Status);
            cmd.Parameters.AddWithValue("@AccountsReceivableCompletionStatus", (long)this.StatusCompletion);
            cmd.Parameters.AddWithValue("@LastChangeUserId", this.LastChangeUserId);
            cmd.Parameters.AddWithValue("@LastChangeUserName", this.LastChangeUserName);
            cmd.Parameters.AddWithValue("@LastChangedDate", this.LastChangedDate);
            cmd.Parameters.AddWithValue("@ExecutorUserId", this.ExecutorUserId);
            cmd.Parameters.AddWithValue("@ExecutorUserName", this.ExecutorUserName);
            cmd.Parameters.AddWithValue("@CloseDate", this.CloseDate);
            // The raw reminder fields are saved, as in the insert path.
            cmd.Parameters.AddWithValue("@FeedBackReminderTime", this._feedBackReminderTime);
            cmd.Parameters.AddWithValue("@ReminderTime", this._reminderTime);
            cmd.Parameters.AddWithValue("@IsSyncSumDebit", this.IsSyncSumDebit);
            cmd.Parameters.AddWithValue("@IsFinishedWhenDebitComplete", this.IsFinishedWhenDebitComplete);
            cmd.Parameters.AddWithValue("@SumT", this.SumT);
        }

        /// <summary>
        /// Вызывается, прежде чем об задаче будет добавлена в БД.
        /// </summary>
        protected override void PreAdd()
        {
        }
    }
}
