using System;
using System.Data;
using System.Data.SqlClient;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Contracts;
using DRADELIN.Images;
using DRADELIN.Base.VehicleFines;
using DRADELIN.Users.InterOp;

namespace DRADELIN.Base.Geovisor.Kenejda
{
    /// <summary>
    /// Класс описывает сервис обработки сведений по работе Кенеждаевского монитиринга автотранспорта
    /// </summary>
    public class KenejdaSrv : SmartTask, IBaseObject
    {
        /// <summary>
        /// Тело ответа в формате Json с результатом запроса к сервису Кенеждаевского моитиринга
        /// </summary>
        public string JsonBodyResponse { get; set; } = "";

        /// <summary>
        /// Наименование автомобиля, к которому относится сервис
        /// </summary>
        public string AutoTitle { get; set; } = "";

        /// <summary>
        /// Наименование договора, к которому относится сервис
        /// </summary>
        public string ContractTitle { get; set; } = "";

        /// <summary>
        /// ФИО контрагента, с которым заключен договор
        /// </summary>
        public string ContractClientFio { get; set; } = "";

        /// <summary>
        /// Время начала превышения скорости
        /// </summary>
        public DateTime BeginTime { get; set; } = DateTime2.MinSystemDate;

        /// <summary>
        /// Конструктор
        /// </summary>
        public KenejdaSrv() { }

        /// <summary>
        /// Конструктор, инициализирующий объект с указанным идентификатором
        /// </summary>
        /// <param name="id">Идентификатор объекта</param>
        public KenejdaSrv(long id) : base(id) { }

        /// <summary>
        /// Конструктор, инициализирующий объект с указанным идентификатором
        /// </summary>
        /// <param name="id">Идентификатор объекта</param>
        /// <param name="transaction">Транзакция</param>
        public KenejdaSrv(long id, IDbTransaction transaction) : base(id, transaction) { }

        /// <summary>
        /// Конструктор, инициализирующий объект с указанным идентификатором
        /// </summary>
        /// <param name="task">Задача</param>
        public KenejdaSrv(OBBELOR.Libs.Services.Tasks.Task task) : base(task) { }

        /// <summary>
        /// These four members map the service record onto IBaseObject so it can be handled like
        /// other base objects; the type is always KenejdaSrv.
        /// </summary>
        public long BaseObjectId => Id;
        public DateTime BaseObjectDate => CreationTime;
        public BaseObjectTypes BaseObjectType => BaseObjectTypes.KenejdaSrv;
        public string BaseObjectName => Title;

        /// <summary>
        /// Идентификатор авто
        /// </summary>
        public long AutoId { get; set; }

        /// <summary>
        /// Идентификатор договора
        /// </summary>
        public long ContractId { get; set; }

        /// <summary>
        /// Идентификатор контрагента
        /// </summary>
        public long ContractClientId { get; set; }

        /// <summary>
        /// Признак "Находимся в черте города"
        /// </summary>
        public bool IsInCity { get; set; }

        /// <summary>
        /// Максимальная скорость
        /// </summary>
        public int MaxSpeed { get; set; }

        /// <summary>
        /// Наименование последнего считанного MonitoringId
        /// </summary>
        public string MonitoringId { get; set; }

        /// <summary>
        /// Максимальная разрешенная скорость
        /// </summary>
        public int MaxLimitSpeed { get; set; }

        /// <summary>
        /// Сравнение текущей скорости с текущей максимально допустимой
        /// </summary>
        public int DifferenceSpeed { get; set; }

        /// <summary>
        /// Признак "Для данного авто на дату события был привязан псевдоним"
        /// </summary>
        public bool IsSetBinding { get; set; }

        /// <summary>
        /// Сумма баллов, снятых с водительского удостоверения
        /// </summary>
        public decimal ClientPoint { get; set; }

        /// <summary>
        /// Внутренний статус платежа
        /// </summary>
        public PaymentInternalStatuses PaymentInternalStatus { get; set; }

        /// <summary>
        /// Фактическая оплата
        /// </summary>
        public decimal PaymentSum { get; set; }

        /// <summary>
        /// расчетная сумма платежа
        /// </summary>
        public decimal CalculationSum { get; set; }

        /// <summary>
        /// Идентификатор расчета по клиенту
        /// </summary>
        public long CalculationId { get; set; }

        /// <summary>
        /// Name of the table the base class reads and writes; the column and parameter names below
        /// must match it.
        /// </summary>
        protected override string GetTableName() => "kenejda_service";

        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            // Base fields are read first so the additional fields below are layered on top of the
            // common record.
            base.LoadAdditionalFields(reader);

            // Each Convert call throws on a DBNull value, so every column read here must be
            // non-null in the row.
            JsonBodyResponse = reader["JsonBodyResponse"].ToString();
            AutoId = Convert.ToInt64(reader["AutoId"]);
            AutoTitle = reader["AutoTitle"].ToString();
            ContractId = Convert.ToInt64(reader["ContractId"]);
            ContractTitle = reader["ContractTitle"].ToString();
            // Read as a 32-bit value although the property is long, so a stored id above
            // Int32.MaxValue throws an OverflowException here.
            ContractClientId = Convert.ToInt32(reader["ContractClientId"]);
            ContractClientFio = reader["ContractClientFio"].ToString();
            IsInCity = Convert.ToBoolean(reader["IsInCity"]);
            MaxSpeed = Convert.ToInt32(reader["MaxSpeed"]);
            // The column is MonitoringIdStr while the property is MonitoringId; the parameter name
            // in both save methods uses the column name.
            MonitoringId = reader["MonitoringIdStr"].ToString();
            // The DateEvent column feeds BeginTime, so the start time of the speeding is the event
            // date.
            BeginTime = Convert.ToDateTime(reader["DateEvent"]);
            MaxLimitSpeed = Convert.ToInt32(reader["MaxLimitSpeed"]);
            DifferenceSpeed = Convert.ToInt32(reader["DifferenceSpeed"]);
            IsSetBinding = Convert.ToBoolean(reader["IsSetBinding"]);
            ClientPoint = Convert.ToDecimal(reader["ClientPoint"]);
            // The status is stored as a long and cast back to the enum; an unknown number still
            // casts without error.
            PaymentInternalStatus = (PaymentInternalStatuses)Convert.ToInt64(reader["PaymentInternalStatus"]);
            CalculationId = Convert.ToInt64(reader["CalculationId"]);
            PaymentSum = Convert.ToDecimal(reader["PaymentSum"]);
            CalculationSum = Convert.ToDecimal(reader["CalculationSum"]);
        }

        /// <summary>
        /// Both hooks are left empty, so no validation runs before a record is added or updated.
        /// </summary>
        protected override void PreUpdate() { }

        protected override void PreAdd() { }

        /// <summary>
        /// Parameters for insert; the list must be kept identical to the one in
        /// UpdateAdditionalFields or the two paths store different columns.
        /// </summary>
        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            base.AddAdditionalFields(cmd);

            // AddWithValue passes a null string as a missing parameter, so JsonBodyResponse,
            // titles and MonitoringId must not be null on save.
            cmd.Parameters.AddWithValue("@JsonBodyResponse", JsonBodyResponse);
            cmd.Parameters.AddWithValue("@AutoId", AutoId);
            cmd.Parameters.AddWithValue("@AutoTitle", AutoTitle);
            cmd.Parameters.AddWithValue("@ContractId", ContractId);
            cmd.Parameters.AddWithValue("@ContractTitle", ContractTitle);
            cmd.Parameters.AddWithValue("@ContractClientId", ContractClientId);
            cmd.Parameters.AddWithValue("@ContractClientFio", ContractClientFio);
            cmd.Parameters.AddWithValue("@IsInCity", IsInCity);
            cmd.Parameters.AddWithValue("@MaxSpeed", MaxSpeed);
            cmd.Parameters.AddWithValue("@MonitoringIdStr", MonitoringId);
            cmd.Parameters.AddWithValue("@DateEvent", BeginTime);
            cmd.Parameters.AddWithValue("@MaxLimitSpeed", MaxLimitSpeed);
            cmd.Parameters.AddWithValue("@DifferenceSpeed", DifferenceSpeed);
            cmd.Parameters.AddWithValue("@IsSetBinding", IsSetBinding);
            cmd.Parameters.AddWithValue("@ClientPoint", ClientPoint);
            // Stored as a long to match the Convert.ToInt64 read in LoadAdditionalFields.
            cmd.Parameters.AddWithValue("@PaymentInternalStatus", (long)PaymentInternalStatus);
            cmd.Parameters.AddWithValue("@CalculationId", CalculationId);
            cmd.Parameters.AddWithValue("@PaymentSum", PaymentSum);
            cmd.Parameters.AddWithValue("@CalculationSum", CalculationSum);
        }

        /// <summary>
        /// Parameters for update; same names and order of meaning as in AddAdditionalFields.
        /// </summary>
        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);

            cmd.Parameters.AddWithValue("@JsonBodyResponse", JsonBodyResponse);
            cmd.Parameters.AddWithValue("@AutoId", AutoId);
            cmd.Parameters.AddWithValue("@AutoTitle", AutoTitle);
            cmd.Parameters.AddWithValue("@ContractId", ContractId);
            cmd.Parameters.AddWithValue("@ContractTitle", ContractTitle);
            cmd.Parameters.AddWithValue("@ContractClientId", ContractClientId);
            cmd.Parameters.AddWithValue("@ContractClientFio", ContractClientFio);
            cmd.Parameters.AddWithValue("@IsInCity", IsInCity);
            cmd.Parameters.AddWithValue("@MaxSpeed", MaxSpeed);
            cmd.Parameters.AddWithValue("@MonitoringIdStr", MonitoringId);
            cmd.Parameters.AddWithValue("@DateEvent", BeginTime);
            cmd.Parameters.AddWithValue("@MaxLimitSpeed", MaxLimitSpeed);
            cmd.Parameters.AddWithValue("@DifferenceSpeed", DifferenceSpeed);
            cmd.Parameters.AddWithValue("@IsSetBinding", IsSetBinding);
            cmd.Parameters.AddWithValue("@ClientPoint", ClientPoint);
            cmd.Parameters.AddWithValue("@PaymentInternalStatus", (long)PaymentInternalStatus);
            cmd.Parameters.AddWithValue("@CalculationId", CalculationId);
            cmd.Parameters.AddWithValue("@PaymentSum", PaymentSum);
            cmd.Parameters.AddWithValue("@CalculationSum", CalculationSum);
        }
    }
}
