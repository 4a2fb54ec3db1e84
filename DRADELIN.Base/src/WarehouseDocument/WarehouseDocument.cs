/*
 * Represents one warehouse document row in the warehouse_documents table as a SmartTask, and
 * exposes it through the IBaseObject and IClientHolder contracts. The overrides plug into
 * SmartTask: GetTableName supplies the table name, and LoadAdditionalFields reads the document
 * columns after the base fields. AddAdditionalFields and UpdateAdditionalFields add the matching
 * SQL parameters after the base ones. Each document column is read under one name and written
 * under a parameter of the same name. Adding a field therefore means changing all three overrides
 * and the table.
 */
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using System;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.OldTasks;
using Task = OBBELOR.Libs.Services.Tasks.Task;

namespace DRADELIN.Base.WarehouseDocument
{
    /// <summary>
    /// Базовый модуль для работы с документом склада
    /// </summary>
    public class WarehouseDocument : SmartTask, IBaseObject, IClientHolder
    {
        /// <summary>
        /// Every constructor passes its arguments straight to the matching SmartTask constructor,
        /// with no document-specific setup.
        /// </summary>
        public WarehouseDocument() { }

        public WarehouseDocument(long id) : base(id) { }

        public WarehouseDocument(long id, IDbTransaction transaction) : base(id, transaction) { }

        public WarehouseDocument(Task task) : base(task) { }

        /// <summary>
        /// Display name of the linked object, saved and loaded together with RelativeObjectId and
        /// RelativeObjectType; it defaults to empty, so a new document writes an empty string.
        /// </summary>
        public string RelativeObjectName { get; set; } = "";

        /// <summary>
        /// IBaseObject view: the id and date come straight from the task, and the name is built
        /// from the id, so id 42 gives "Складской документ 42".
        /// </summary>
        public long BaseObjectId => Id;
        public DateTime BaseObjectDate => CreationTime;
        public BaseObjectTypes BaseObjectType => BaseObjectTypes.WarehouseDocument;
        public string BaseObjectName => $"Складской документ {Id}";

        public WarehouseDocumentType DocumentType { get; set; }

        /// <summary>
        /// Computed from DocumentType on every read and never stored.
        /// </summary>
        public string DocumentTypeTitle => DocumentType.ToBaseViewRepresentation();

        /// <summary>
        /// Kept in the operationDate column; holds DateTime2.MinSystemDate until it is set or
        /// loaded.
        /// </summary>
        private DateTime _accountingDate = DateTime2.MinSystemDate;
        /// <summary>
        /// Дата проведения документа
        /// </summary>
        public DateTime AccountingDate
        {
            get => _accountingDate;
            set => _accountingDate = value;
        }

        /// <summary>
        /// Kept in the SumDoc column as a double.
        /// </summary>
        private double _sum;
        /// <summary>
        /// Сумма документа
        /// </summary>
        public double Sum
        {
            get => _sum;
            set => _sum = value;
        }

        /// <summary>
        /// Together with _dogovorClientFio this backs the IClientHolder members ClientSlaveId and
        /// ClientSlaveName.
        /// </summary>
        private long _dogovorClientId;
        /// <summary>
        /// Контрагент фактуры
        /// </summary>
        public long DogovorClientId
        {
            get => _dogovorClientId;
            set => _dogovorClientId = value;
        }

        private string _dogovorClientFio = "";
        /// <summary>
        /// ФИО контрагента фактуры 
        /// </summary>
        public string DogovorClientFio
        {
            get => _dogovorClientFio;
            set => _dogovorClientFio = value;
        }

        /// <summary>
        /// These IClientHolder members mirror the contract client fields, so changing
        /// DogovorClientId also changes ClientSlaveId.
        /// </summary>
        public long ClientSlaveId => DogovorClientId;
        public string ClientSlaveName => DogovorClientFio;

        /// <summary>
        /// Starts at -1, unlike the other ids, which start at 0; if never set, it is written as -1.
        /// </summary>
        private long _dogovorAuthorId = -1;
        /// <summary>
        /// Подпись документа:
        ///  автор договора (фактуры), выступает в качестве подписанта 
        /// </summary>
        public long DogovorAuthorId
        {
            get => _dogovorAuthorId;
            set => _dogovorAuthorId = value;
        }

        public string _dogovorAuthorFio = "";
        public string DogovorAuthorFio
        {
            get => _dogovorAuthorFio;
            set => _dogovorAuthorFio = value;
        }

        private string _number = "";
        /// <summary>
        /// Номер документа
        /// </summary>
        public string Number
        {
            get => _number;
            set => _number = value;
        }

        /// <summary>
        /// Saved and loaded through the contractId column; ContractNumber is a separate free-text
        /// column and is not derived from this id.
        /// </summary>
        private long _contractId;
        /// <summary>
        /// ID по внешнему договору (Выбираем договор по которому оказывается услуга)
        /// </summary>
        public long ContractId
        {
            get => _contractId;
            set => _contractId = value;
        }

        private string _contractNumber = "";
        /// <summary>
        /// номер договора (универсальный с буквами и спец символами)
        /// </summary>
        public string ContractNumber
        {
            get => _contractNumber;
            set => _contractNumber = value;
        }

        /// <summary>
        /// Переопределенный метод получения имени таблицы в БД
        /// </summary>
        protected override string GetTableName()
        {
            return Config.WarehouseDocumentsTableName;
        }

        /// <summary>
        /// Переопределенный метод загрузки дополнительных параметров из объекта чтения из БД
        /// </summary>
        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            // Base fields load first, then each column is read by name. A missing column makes the
            // reader's indexer throw IndexOutOfRangeException. A DBNull in a numeric, date or bool
            // column makes the Convert call throw, while the string columns turn DBNull into an
            // empty string through ToString.
            base.LoadAdditionalFields(reader);

            // Enums are stored as integers: DocumentType and RelativeObjectType pass through long
            // in both directions, so their numeric values must not change once rows exist.
            DocumentType = (WarehouseDocumentType)Convert.ToInt64(reader["DocumentType"]);
            _accountingDate = Convert.ToDateTime(reader["operationDate"]);
            _dogovorClientId = Convert.ToInt64(reader["dogovorClientId"]);
            _dogovorClientFio = reader["dogovorClientFio"].ToString();
            _dogovorAuthorId = Convert.ToInt64(reader["dogovorAuthorId"]);
            _dogovorAuthorFio = reader["dogovorAuthorFio"].ToString();
            _number = reader["number"].ToString();
            _sum = Convert.ToDouble(reader["SumDoc"]);
            _contractId = Convert.ToInt32(reader["contractId"]);
            _contractNumber = reader["contractNumber"].ToString();
            IsAutoGen = Convert.ToBoolean(reader["IsAutoGen"]);
            RelativeObjectId = Convert.ToInt32(reader["RelativeObjectId"]);
            RelativeObjectName = reader["RelativeObjectName"].ToString();
            RelativeObjectType = (BaseObjectTypes)Convert.ToInt64(reader["RelativeObjectType"]);
        }

        /// <summary>
        /// Переопределенный метод, выполняемый перед изменением записи в БД
        /// </summary>
        protected override void PreUpdate()
        {
        }

        /// <summary>
        /// Переопределенный метод, выполняемый перед вставкой записи в БД
        /// </summary>
        protected override void PreAdd()
        {
        }

        /// <summary>
        /// Переопределенный метод, добавляющий дополнительные параметры при добавлении записи в БД
        /// </summary>
        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            // Insert parameters: the base ones first, then the same fourteen names that
            // LoadAdditionalFields reads, with operationDate and SumDoc backing AccountingDate and
            // Sum.
            base.AddAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@DocumentType", (long)DocumentType);
            cmd.Parameters.AddWithValue("@operationDate", _accountingDate);
            cmd.Parameters.AddWithValue("@dogovorClientId", _dogovorClientId);
            cmd.Parameters.AddWithValue("@dogovorClientFio", _dogovorClientFio);
            cmd.Parameters.AddWithValue("@dogovorAuthorId", _dogovorAuthorId);
            cmd.Parameters.AddWithValue("@dogovorAuthorFio", _dogovorAuthorFio);
            cmd.Parameters.AddWithValue("@number", _number);
            cmd.Parameters.AddWithValue("@SumDoc", _sum);
            cmd.Parameters.AddWithValue("@contractId", _contractId);
            cmd.Parameters.AddWithValue("@contractNumber", _contractNumber);
            cmd.Parameters.AddWithValue("@IsAutoGen", IsAutoGen);
            cmd.Parameters.AddWithValue("@RelativeObjectId", RelativeObjectId);
            cmd.Parameters.AddWithValue("@RelativeObjectName", RelativeObjectName);
            cmd.Parameters.AddWithValue("@RelativeObjectType", (long)RelativeObjectType);
        }

        /// <summary>
        /// Переопределенный метод, добавляющий дополнительные параметры при обновлении записи в БД
        /// </summary>
        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            // Update sends exactly the same parameter set as insert, so a column added to one must
            // also be added to the other and to LoadAdditionalFields.
            base.UpdateAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@DocumentType", (long)DocumentType);
            cmd.Parameters.AddWithValue("@operationDate", _accountingDate);
            cmd.Parameters.AddWithValue("@dogovorClientId", _dogovorClientId);
            cmd.Parameters.AddWithValue("@dogovorClientFio", _dogovorClientFio);
            cmd.Parameters.AddWithValue("@dogovorAuthorId", _dogovorAuthorId);
            cmd.Parameters.AddWithValue("@dogovorAuthorFio", _dogovorAuthorFio);
            cmd.Parameters.AddWithValue("@number", _number);
            cmd.Parameters.AddWithValue("@SumDoc", _sum);
            cmd.Parameters.AddWithValue("@contractId", _contractId);
            cmd.Parameters.AddWithValue("@contractNumber", _contractNumber);
            cmd.Parameters.AddWithValue("@IsAutoGen", IsAutoGen);
            cmd.Parameters.AddWithValue("@RelativeObjectId", RelativeObjectId);
            cmd.Parameters.AddWithValue("@RelativeObjectName", RelativeObjectName);
            cmd.Parameters.AddWithValue("@RelativeObjectType", (long)RelativeObjectType);
        }


        /// <summary>
        /// Link to another base object by id and type; both are saved, the type as a long.
        /// </summary>
        public long RelativeObjectId { get; set; }
        public BaseObjectTypes RelativeObjectType { get; set; }
        /// <summary>
        /// Saved in the IsAutoGen column; nothing in this class sets it.
        /// </summary>
        public bool IsAutoGen { get; set; }
    }
}
