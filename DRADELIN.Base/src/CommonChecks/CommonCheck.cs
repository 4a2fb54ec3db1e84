/*
 * Stores one combined client-and-vehicle check as a row of the CommonCheck table on top of
 * SmartTask. Most of the check's data lives as JSON text in string properties. Each typed
 * companion property deserializes that text on every get and serializes on set, so a read returns
 * a fresh object, and edits to it are lost unless the object is assigned back. Linked entities
 * (personal-data company, author, client, contract) are kept as a numeric code plus a name
 * snapshot: the getter resolves the code through a factory or buffer, and the setter writes both.
 * LoadAdditionalFields, AddAdditionalFields and UpdateAdditionalFields map the same column set to
 * and from SQL after the base class handles its own fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Tortalor.Aquilon2.Core;
using OBBELOR.Libs.Services.Tasks;

using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Parsing;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Nbki;
using DRADELIN.Base.Okb;
using DRADELIN.Base.Scorista;
using DRADELIN.Base.Users;

using DRADELIN.Parser.Shared;

using DRADELIN.Services.Avtoteka.Models;

using Newtonsoft.Json;
using DRADELIN.Base.Services.AutoRu.Models;
using DriverLicence = DRADELIN.Parser.Shared.DriverLicence;
using CertInfo = DRADELIN.Base.Classes.CertInfo;

namespace DRADELIN.Base.CommonChecks
{
    /// <summary>
    /// Объект типа общая проверка (объединяет проверку клиента и проверку автомобиля)
    /// </summary>
    public class CommonCheck : SmartTask, IBaseObject, IBaseObject<long>, IClientHolder, IFilialHolder, IUpdateable
    {
        #region Свойства
        /// <summary>
        /// Returned by GetTableName, so this is the table the SmartTask persistence code reads and
        /// writes for this type.
        /// </summary>
        public const string TableName = "CommonCheck";

        /// <summary>
        /// Данные о клиенте
        /// </summary>
        private const string ClientDataStrFieldName = "ClientDataStr";
        /// <summary>
        /// Persisted JSON behind ClientData; starts as "" so a new check saves an empty string
        /// rather than null.
        /// </summary>
        public string ClientDataStr { get; set; } = "";
        public MinimalPersonData ClientData
        {
            // Newtonsoft returns null for an empty string, and the ?? supplies an empty
            // MinimalPersonData, so this getter never returns null. The ?? "" before the call
            // avoids handing null to the deserializer.
            get => JsonConvert.DeserializeObject<MinimalPersonData>(ClientDataStr ?? "") ?? new MinimalPersonData();
            // Assigning null stores "", which the getter then turns back into an empty object
            // rather than null.
            set => ClientDataStr = value == null ? "" : JsonConvert.SerializeObject(value);
        }
        
        /// <summary>
        /// Данные о залоге (автомобиле или доли)
        /// </summary>
        private const string AutoDataStrFieldName = "AutoDataStr";
        /// <summary>
        /// JSON text behind AutoData, loaded and saved under the AutoDataStr column.
        /// </summary>
        public string AutoDataStr { get; set; } = "";
        /// <summary>
        /// JSON text behind LoanData; like the other data strings it is written back as "" when
        /// null.
        /// </summary>
        private const string LoanDataStrFieldName = "LoanDataStr";
        public string LoanDataStr { get; set; } = "";
        public MinimalLoanData LoanData
        {
            // Same empty-to-new-object fallback as ClientData, so callers can read LoanData fields
            // without a null check.
            get => JsonConvert.DeserializeObject<MinimalLoanData>(LoanDataStr ?? "") ?? new MinimalLoanData();
            set => LoanDataStr = value == null ? "" : JsonConvert.SerializeObject(value);
        }

        public MinimalAutoData AutoData
        {
            // Deserialized afresh on each access; changing a property of the returned
            // MinimalAutoData does not touch AutoDataStr.
            get => JsonConvert.DeserializeObject<MinimalAutoData>(AutoDataStr ?? "") ?? new MinimalAutoData();
            set => AutoDataStr = value == null ? "" : JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Данные о вод. удост.
        /// </summary>
        public const string ClientDriverLicenceStrFieldName = "ClientDriverLicenceStr";
        /// <summary>
        /// JSON text behind ClientDriverLicence, read and written under its column constant.
        /// </summary>
        public string ClientDriverLicenceStr { get; set; } = "";
        public DriverLicence ClientDriverLicence
        {
            // DriverLicence here is the alias for the DRADELIN.Parser.Shared type declared in the
            // usings, not the DRADELIN.Base one.
            get => JsonConvert.DeserializeObject<DriverLicence>(ClientDriverLicenceStr ?? "") ?? new DriverLicence();
            set => ClientDriverLicenceStr = value == null ? "" : JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Данные о доверенности
        /// </summary>
        private const string ClientAttorneyStrFieldName = "ClientAttorneyStr";
        public string ClientAttorneyStr { get; set; } = "";
        /// <summary>
        /// Attorney-letter data, same JSON round trip and empty-object fallback as the other data
        /// properties.
        /// </summary>
        public AttorneyLetter ClientAttorney
        {
            get => JsonConvert.DeserializeObject<AttorneyLetter>(ClientAttorneyStr ?? "") ?? new AttorneyLetter();
            set => ClientAttorneyStr = value == null ? "" : JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Данные о собственнике ТС
        /// </summary>
        private const string PrincipalDataStrFieldName = "PrincipalDataStr";
        /// <summary>
        /// JSON text behind PrincipalData, the owner's person data, stored separately from
        /// ClientData.
        /// </summary>
        public string PrincipalDataStr { get; set; } = "";
        public MinimalPersonData PrincipalData
        {
            get => JsonConvert.DeserializeObject<MinimalPersonData>(PrincipalDataStr ?? "") ?? new MinimalPersonData();
            set => PrincipalDataStr = value == null ? "" : JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Компания, обрабатывающая персональные данные
        /// </summary>
        public Company PersonalDataProcessor
        {
            // Resolved from CompaniesBuffer by the stored code on each read;
            // PersonalDataProcessorName is only the name captured when the setter ran.
            get => Companies.Config.CompaniesBuffer.GetOrDefault(PersonalDataProcessorCode);
            set
            {
                // A null company resets the code to -1 and the name to "", the same unset markers
                // the fields start with.
                PersonalDataProcessorCode = value?.ItemID ?? -1;
                PersonalDataProcessorName = value?.CompanyShortName ?? "";
            }
        }
        private const string PersonalDataProcessorCodeFieldName = "PersonalDataProcessorCode";
        /// <summary>
        /// -1 means no processing company is set; the value is persisted as is and must not be NULL
        /// in the database, because loading converts it with Convert.ToInt64.
        /// </summary>
        public long PersonalDataProcessorCode { get; set; } = -1;
        private const string PersonalDataProcessorNameFieldName = "PersonalDataProcessorName";
        public string PersonalDataProcessorName { get; set; } = "";

        /// <summary>
        /// Скан согласия на обработку перс. данных
        /// </summary>
        private const string PersonalDataCollectionAggreemantStrFieldName = "PersonalDataCollectionAggreemantStr";
        /// <summary>
        /// Holds the consent scan as a string column. Its content is passed through to the database
        /// without parsing here.
        /// </summary>
        public string PersonalDataCollectionAggreemantStr { get; set; } = "";
        private const string PersonalDataCreditHistoryRequestCollectionAggreemantStrFieldName = "PersonalDataCreditHistoryRequestCollectionAggreemantStr";
        public string PersonalDataCreditHistoryRequestCollectionAggreemantStr { get; set; } = "";

        /// <summary>
        /// Пользователь, создавший проверку
        /// </summary>
        public User CheckAuthor
        {
            // Looked up through the UserItemsFactory singleton by CheckAuthorCode on every read;
            // CheckAuthorName keeps the FIO from the time of assignment.
            get => UserItemsFactory.Instance.GetUser(CheckAuthorCode);
            set
            {
                // Null resets to the -1 / "" pair, matching the field defaults.
                CheckAuthorCode = value?.ID ?? -1;
                CheckAuthorName = value?.FIO ?? "";
            }
        }
        private const string CheckAuthorCodeFieldName = "CheckAuthorCode";
        public long CheckAuthorCode { get; set; } = -1;
        private const string CheckAuthorNameFieldName = "CheckAuthorName";
        public string CheckAuthorName { get; set; } = "";

        /// <summary>
        /// Клиент, проверяемый в случае, когда проверка запрашивается напрямую из клиента
        /// (и равняется null, когда запрашивается из проекта)
        /// </summary>
        public ClientInfo Client
        {
            // A new ClientItemsFactory is created and asked for ClientCode on every read, so
            // repeated reads of Client each go through the factory.
            get => new ClientItemsFactory().GetById(ClientCode);
            set
            {
                ClientCode = value?.ID ?? -1;
                // Unlike the other setters, ClientName takes DisplayName with no "" fallback, so
                // it can become null. Saving still sends "" because the parameter code applies ??
                // "".
                ClientName = value?.DisplayName;
            }
        }
        private const string ClientCodeFieldName = "ClientCode";
        /// <summary>
        /// -1 when the check is not tied to a client; exposed to other code as ClientSlaveId.
        /// </summary>
        public long ClientCode { get; set; } = -1;
        private const string ClientNameFieldName = "ClientName";
        public string ClientName { get; set; } = "";

        /// <summary>
        /// Проект, к которому проривязана проверка (если она запрошена из проекта)
        /// </summary>
        public BaseDogovor Contract
        {
            // Resolved through a new ContractItemsFactory from ContractCode on each read;
            // ContractName holds the contract's StringNumber from assignment time.
            get => new ContractItemsFactory().GetById(ContractCode);
            set
            {
                // Null clears the link to -1 and an empty number string.
                ContractCode = value?.ID ?? -1;
                ContractName = value?.StringNumber ?? "";
            }
        }
        private const string ContractCodeFieldName = "ContractCode";
        public long ContractCode { get; set; } = -1;
        private const string ContractNameFieldName = "ContractName";
        public string ContractName { get; set; } = "";

        /// <summary>
        /// Владелец, в случае, когда Client оказался представителем
        /// </summary>
        public ClientInfo Principal { get; set; }

        /// <summary>
        /// Тип проверки
        /// </summary>
        private const string TotalReportCheckTypeShFieldName = "TotalReportCheckTypeSh";
        /// <summary>
        /// Raw persisted form of TotalReportCheckType; -1 is the initial value before a type is
        /// assigned.
        /// </summary>
        public short TotalReportCheckTypeSh { get; set; } = -1;
        public CheckTypes TotalReportCheckType
        {
            // Plain cast with no range check, so any stored short, including -1, yields a
            // CheckTypes value even if no named member has that number.
            get => (CheckTypes)TotalReportCheckTypeSh;
            set => TotalReportCheckTypeSh = (short)value;
        }

        private const string TotalReportCheckResultStrFieldName = "TotalReportCheckResultStr";
        /// <summary>
        /// JSON text behind TotalReportCheckResult.
        /// </summary>
        public string TotalReportCheckResultStr { get; set; } = "";
        /// <summary>
        /// Результат проверки
        /// </summary>
        public CertInfo TotalReportCheckResult
        {
            get
            {
                // Falls back to an empty CertInfo when the text is empty, so the next line always
                // has an object to stamp.
                var result = JsonConvert.DeserializeObject<CertInfo>(TotalReportCheckResultStr ?? "") ?? new CertInfo();
                // Each read overwrites InternalCheckId with this check's Id, so the result carries
                // the current Id whatever the stored JSON held. Assigning the object back
                // serializes that Id into the text.
                result.InternalCheckId = Id;
                return result;
            }
            set => TotalReportCheckResultStr = value == null ? "" : JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Has no field-name constant; the literal "TotalReportFieldsDataStr" in the load and both
        /// parameter methods must match this column name.
        /// </summary>
        public string TotalReportFieldsDataStr { get; set; } = "";
        /// <summary>
        /// Данные, проваливающиеся в отчет из выписки из ЕГРЮЛ/ЕГРИП
        /// </summary>
        public List<DataResult> TotalReportFieldsData
        {
            // The explicit empty check returns an empty list without calling the deserializer.
            // Non-empty text is read with Formats.GetJSONSettings(), the same settings the setter
            // writes with, so the round trip uses one configuration.
            get => string.IsNullOrEmpty(TotalReportFieldsDataStr)
                ? new List<DataResult>()
                : JsonConvert.DeserializeObject<List<DataResult>>(TotalReportFieldsDataStr ?? "",
                          Formats.GetJSONSettings()) ??
                      new List<DataResult>();
            // Written indented and with the shared settings; null becomes "", which the getter
            // turns into an empty list.
            set => TotalReportFieldsDataStr =
                value == null ? "" : JsonConvert.SerializeObject(value, Formatting.Indented, Formats.GetJSONSettings());
        }

        private const string NbkiCrediHistoryCheckResultStrFieldName = "NbkiCrediHistoryCheckResultStr";
        /// <summary>
        /// Результат проверки по кредитной истории НБКИ
        /// </summary>
        public NbkiResponse NbkiCrediHistoryCheckResult
        {
            // No empty-object fallback here: when the text is empty the getter returns null, so
            // callers must check for a missing NBKI result.
            get => JsonConvert.DeserializeObject<NbkiResponse>(NbkiCrediHistoryCheckResultStr ?? "");
            set => NbkiCrediHistoryCheckResultStr = value == null ? "" : JsonConvert.SerializeObject(value);
        }
        /// <summary>
        /// No initializer, so on a new instance this is null until set or loaded; the getter's ??
        /// "" and the parameter code's ?? "" both cover that.
        /// </summary>
        public string NbkiCrediHistoryCheckResultStr { get; set; }

        private const string NbkiQbchCheckResultStrFieldName = "NbkiQbchCheckResultStr";
        /// <summary>
        /// Результат запроса черного списка от НБКИ
        /// </summary>
        public NbkiResponse NbkiQBCHCheckResult
        {
            // Returns null when no NBKI blacklist response has been stored.
            get => JsonConvert.DeserializeObject<NbkiResponse>(NbkiQbchCheckResultStr ?? "");
            set => NbkiQbchCheckResultStr = value == null ? "" : JsonConvert.SerializeObject(value);
        }
        /// <summary>
        /// Starts as null on a new instance; persisted as "" when still null.
        /// </summary>
        public string NbkiQbchCheckResultStr { get; set; }

        /// <summary>
        /// Результат проверки по кредитной истории ОКБ
        /// </summary>
        public OkbResponse OkbCrediHistoryCheckResult
        {
            // Returns null when the text is empty, like the other provider responses.
            get => JsonConvert.DeserializeObject<OkbResponse>(OkbCrediHistoryCheckResultStr ?? "");
            set => OkbCrediHistoryCheckResultStr = value == null ? "" : JsonConvert.SerializeObject(value);
        }
        public string OkbCrediHistoryCheckResultStr { get; set; }

        private const string ScoristaCrediHistoryCheckResultStrFieldName = "ScoristaCrediHistoryCheckResultStr";
        /// <summary>
        /// Результат проверки по кредитной истории Скористы
        /// </summary>
        public ScoristaResponse ScoristaCrediHistoryCheckResult
        {
            // Returns null when the text is empty, so "no Scorista credit-history response" reads
            // as null.
            get => JsonConvert.DeserializeObject<ScoristaResponse>(ScoristaCrediHistoryCheckResultStr ?? "");
            set => ScoristaCrediHistoryCheckResultStr = value == null ? "" : JsonConvert.SerializeObject(value);
        }
        public string ScoristaCrediHistoryCheckResultStr { get; set; }

        private const string ScoristaFullHistoryCheckResultStrFieldName = "ScoristaFullHistoryCheckResultStr";
        /// <summary>
        /// Результат проверки по полной истории Скористы
        /// </summary>
        public ScoristaResponse ScoristaFullHistoryCheckResult
        {
            // Same null-when-empty behaviour for the full-history response, kept in its own column
            // separate from the credit-history one.
            get => JsonConvert.DeserializeObject<ScoristaResponse>(ScoristaFullHistoryCheckResultStr ?? "");
            set => ScoristaFullHistoryCheckResultStr = value == null ? "" : JsonConvert.SerializeObject(value);
        }
        public string ScoristaFullHistoryCheckResultStr { get; set; }

        private const string AvtotekaCheckResultStrFieldName = "AvtotekaCheckResultStr";
        /// <summary>
        /// Результат проверки по Автотеке
        /// </summary>
        public ReportResult AvtotekaCheckResult
        {
            // Deserializes the stored report into ReportResult, returning null when empty.
            get => JsonConvert.DeserializeObject<ReportResult>(AvtotekaCheckResultStr ?? "");
            set => AvtotekaCheckResultStr = value == null ? "" : JsonConvert.SerializeObject(value);
        }
        public string AvtotekaCheckResultStr { get; set; }

        private const string AutoRuCheckResultStrFieldName = "AutoRuCheckResultStr";
        /// <summary>
        /// Результат проверки по Авто.ру
        /// </summary>
        public ReportData AutoRuCheckResult
        {
            // ReportData here is the type from the AutoRu models namespace, and null is returned
            // when nothing is stored.
            get => JsonConvert.DeserializeObject<ReportData>(AutoRuCheckResultStr ?? "");
            set => AutoRuCheckResultStr = value == null ? "" : JsonConvert.SerializeObject(value);
        }
        public string AutoRuCheckResultStr { get; set; }

        /// <summary>
        /// Филиал, к которому привязана проверка
        /// </summary>
        private const string FilialCodeFieldName = "FilialCode";
        /// <summary>
        /// -1 when no branch is set; reported as BaseObjectFilialId.
        /// </summary>
        public long FilialCode { get; set; } = -1;
        private const string FilialNameFieldName = "FilialName";
        public string FilialName { get; set; } = "";

        /// <summary>
        /// Комментарий
        /// </summary>
        private const string CommentFieldName = "Comment";
        /// <summary>
        /// Free text, stored as "" when null.
        /// </summary>
        public string Comment { get; set; } = "";
        #endregion

        #region Свойства IBaseObject
        /// <summary>
        /// IBaseObject view of this check: the Id, CreationTime, client link and branch come from
        /// the stored fields.
        /// </summary>
        public long BaseObjectId => Id;
        public DateTime BaseObjectDate => CreationTime;
        public BaseObjectTypes BaseObjectType => BaseObjectTypes.CommonCheck;
        public string BaseObjectName => $"Проверка {Id}";
        public long ClientSlaveId => ClientCode;
        public string ClientSlaveName => ClientName;
        public long BaseObjectFilialId => FilialCode;
        /// <summary>
        /// Fixed at -1; no company code is kept on a check.
        /// </summary>
        public long BaseObjectCompanyId => -1;
        #endregion

        #region Конструкторы
        public CommonCheck()
        {
        }
        /// <summary>
        /// Both id-based constructors pass straight to SmartTask; any loading they trigger happens
        /// there and reaches LoadAdditionalFields below.
        /// </summary>
        public CommonCheck(long id) : base(id)
        {
        }
        public CommonCheck(long id, IDbTransaction transaction) : base(id, transaction)
        {
        }
        /// <summary>
        /// Builds the check from an existing Task by delegating to the SmartTask constructor.
        /// </summary>
        public CommonCheck(Task task) : base(task)
        {
        }
        #endregion

        #region Методы
        /// <summary>
        /// Возвращает имя таблицы, в которой хранятся элементы данного типа
        /// </summary>
        protected override string GetTableName() => TableName;
        /// <summary>
        /// Дополнительные предварительные действия, выполняющиеся при обновлении элемента
        /// </summary>
        protected override void PreUpdate()
        {
        }
        /// <summary>
        /// Дополнительные предварительные действия, выполняющиеся при добавлении элемента
        /// </summary>
        protected override void PreAdd()
        {
        }
        /// <summary>
        /// Дополняет загружаемые из базы данных значения значениями свойств данного класса
        /// </summary>
        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            // Base fields are read first from the same row, then this class's columns; every name
            // below must exist in the result set or the indexer throws.
            base.LoadAdditionalFields(reader);

            // DBNull.ToString() is "", so NULL text columns load as empty strings rather than
            // null.
            ClientDataStr = reader[ClientDataStrFieldName].ToString();
            AutoDataStr = reader[AutoDataStrFieldName].ToString();
            LoanDataStr = reader[LoanDataStrFieldName].ToString();
            ClientDriverLicenceStr = reader[ClientDriverLicenceStrFieldName].ToString();
            ClientAttorneyStr = reader[ClientAttorneyStrFieldName].ToString();
            PrincipalDataStr = reader[PrincipalDataStrFieldName].ToString();

            // Convert.ToInt64 throws on DBNull, so code columns must always hold a value (-1 for
            // unset), never NULL.
            PersonalDataProcessorCode = Convert.ToInt64(reader[PersonalDataProcessorCodeFieldName]);
            PersonalDataProcessorName = reader[PersonalDataProcessorNameFieldName].ToString();

            PersonalDataCollectionAggreemantStr = reader[PersonalDataCollectionAggreemantStrFieldName].ToString();
            PersonalDataCreditHistoryRequestCollectionAggreemantStr = reader[PersonalDataCreditHistoryRequestCollectionAggreemantStrFieldName].ToString();

            CheckAuthorCode = Convert.ToInt64(reader[CheckAuthorCodeFieldName]);
            CheckAuthorName = reader[CheckAuthorNameFieldName].ToString();

            ClientCode = Convert.ToInt64(reader[ClientCodeFieldName]);
            ClientName = reader[ClientNameFieldName].ToString();

            ContractCode = Convert.ToInt64(reader[ContractCodeFieldName]);
            ContractName = reader[ContractNameFieldName].ToString();

            // Convert.ToInt16 requires the stored type value to fit in a short and not be NULL.
            TotalReportCheckTypeSh = Convert.ToInt16(reader[TotalReportCheckTypeShFieldName]);
            TotalReportCheckResultStr = reader[TotalReportCheckResultStrFieldName].ToString();
            // Column name given as a literal because this property has no constant.
            TotalReportFieldsDataStr = reader["TotalReportFieldsDataStr"].ToString();
            NbkiCrediHistoryCheckResultStr = reader[NbkiCrediHistoryCheckResultStrFieldName].ToString();
            NbkiQbchCheckResultStr = reader[NbkiQbchCheckResultStrFieldName].ToString();
            ScoristaCrediHistoryCheckResultStr = reader[ScoristaCrediHistoryCheckResultStrFieldName].ToString();
            ScoristaFullHistoryCheckResultStr = reader[ScoristaFullHistoryCheckResultStrFieldName].ToString();
            AvtotekaCheckResultStr = reader[AvtotekaCheckResultStrFieldName].ToString();
            AutoRuCheckResultStr = reader[AutoRuCheckResultStrFieldName].ToString();

            FilialCode = Convert.ToInt64(reader[FilialCodeFieldName]);
            FilialName = reader[FilialNameFieldName].ToString();

            Comment = reader[CommentFieldName].ToString();
        }

        /// <summary>
        /// Дополняет комманду добавления параметрами для дополиительных полей
        /// </summary>
        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            // Base parameters are added first, then one parameter per column named "@" plus its
            // constant. SqlCommand matches parameters by name, so these names must stay in step
            // with the insert statement's placeholders.
            base.AddAdditionalFields(cmd);

            // Every text value is sent as "" when null, so text columns are never written as NULL
            // and later loads see "" either way.
            cmd.Parameters.AddWithValue($"@{ClientDataStrFieldName}", ClientDataStr ?? "");
            cmd.Parameters.AddWithValue($"@{AutoDataStrFieldName}", AutoDataStr ?? "");
            cmd.Parameters.AddWithValue($"@{LoanDataStrFieldName}", LoanDataStr ?? "");
            cmd.Parameters.AddWithValue($"@{ClientDriverLicenceStrFieldName}", ClientDriverLicenceStr ?? "");
            cmd.Parameters.AddWithValue($"@{ClientAttorneyStrFieldName}", ClientAttorneyStr ?? "");
            cmd.Parameters.AddWithValue($"@{PrincipalDataStrFieldName}", PrincipalDataStr ?? "");

            // Codes are longs and are sent as is, including -1 for an unset link.
            cmd.Parameters.AddWithValue($"@{PersonalDataProcessorCodeFieldName}", PersonalDataProcessorCode);
            cmd.Parameters.AddWithValue($"@{PersonalDataProcessorNameFieldName}", PersonalDataProcessorName ?? "");

            cmd.Parameters.AddWithValue($"@{PersonalDataCollectionAggreemantStrFieldName}", PersonalDataCollectionAggreemantStr ?? "");
            cmd.Parameters.AddWithValue($"@{PersonalDataCreditHistoryRequestCollectionAggreemantStrFieldName}", PersonalDataCreditHistoryRequestCollectionAggreemantStr ?? "");

            cmd.Parameters.AddWithValue($"@{CheckAuthorCodeFieldName}", CheckAuthorCode);
            cmd.Parameters.AddWithValue($"@{CheckAuthorNameFieldName}", CheckAuthorName ?? "");

            cmd.Parameters.AddWithValue($"@{ClientCodeFieldName}", ClientCode);
            cmd.Parameters.AddWithValue($"@{ClientNameFieldName}", ClientName ?? "");

            cmd.Parameters.AddWithValue($"@{ContractCodeFieldName}", ContractCode);
            cmd.Parameters.AddWithValue($"@{ContractNameFieldName}", ContractName ?? "");

            cmd.Parameters.AddWithValue($"@{TotalReportCheckTypeShFieldName}", TotalReportCheckTypeSh);
            cmd.Parameters.AddWithValue($"@{TotalReportCheckResultStrFieldName}", TotalReportCheckResultStr ?? "");
            // Literal parameter name matching the literal column name used in
            // LoadAdditionalFields.
            cmd.Parameters.AddWithValue("@TotalReportFieldsDataStr", TotalReportFieldsDataStr ?? "");
            cmd.Parameters.AddWithValue($"@{NbkiCrediHistoryCheckResultStrFieldName}", NbkiCrediHistoryCheckResultStr ?? "");
            cmd.Parameters.AddWithValue($"@{NbkiQbchCheckResultStrFieldName}", NbkiQbchCheckResultStr ?? "");
            cmd.Parameters.AddWithValue($"@{ScoristaCrediHistoryCheckResultStrFieldName}", ScoristaCrediHistoryCheckResultStr ?? "");
            cmd.Parameters.AddWithValue($"@{ScoristaFullHistoryCheckResultStrFieldName}", ScoristaFullHistoryCheckResultStr ?? "");
            cmd.Parameters.AddWithValue($"@{AvtotekaCheckResultStrFieldName}", AvtotekaCheckResultStr ?? "");
            cmd.Parameters.AddWithValue($"@{AutoRuCheckResultStrFieldName}", AutoRuCheckResultStr ?? "");

            cmd.Parameters.AddWithValue($"@{FilialCodeFieldName}", FilialCode);
            cmd.Parameters.AddWithValue($"@{FilialNameFieldName}", FilialName ?? "");

            cmd.Parameters.AddWithValue($"@{CommentFieldName}", Comment ?? "");
        }
        /// <summary>
        /// Дополняет комманду обновления параметрами для дополиительных полей
        /// </summary>
        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            // Sends exactly the same parameter set as AddAdditionalFields; adding or renaming a
            // column means changing this method, the add method and LoadAdditionalFields together.
            base.UpdateAdditionalFields(cmd);

            cmd.Parameters.AddWithValue($"@{ClientDataStrFieldName}", ClientDataStr ?? "");
            cmd.Parameters.AddWithValue($"@{AutoDataStrFieldName}", AutoDataStr ?? "");
            cmd.Parameters.AddWithValue($"@{LoanDataStrFieldName}", LoanDataStr ?? "");
            cmd.Parameters.AddWithValue($"@{ClientDriverLicenceStrFieldName}", ClientDriverLicenceStr ?? "");
            cmd.Parameters.AddWithValue($"@{ClientAttorneyStrFieldName}", ClientAttorneyStr ?? "");
            cmd.Parameters.AddWithValue($"@{PrincipalDataStrFieldName}", PrincipalDataStr ?? "");

            cmd.Parameters.AddWithValue($"@{PersonalDataProcessorCodeFieldName}", PersonalDataProcessorCode);
            cmd.Parameters.AddWithValue($"@{PersonalDataProcessorNameFieldName}", PersonalDataProcessorName ?? "");

            cmd.Parameters.AddWithValue($"@{PersonalDataCollectionAggreemantStrFieldName}", PersonalDataCollectionAggreemantStr ?? "");
            cmd.Parameters.AddWithValue($"@{PersonalDataCreditHistoryRequestCollectionAggreemantStrFieldName}", PersonalDataCreditHistoryRequestCollectionAggreemantStr ?? "");

            cmd.Parameters.AddWithValue($"@{CheckAuthorCodeFieldName}", CheckAuthorCode);
            cmd.Parameters.AddWithValue($"@{CheckAuthorNameFieldName}", CheckAuthorName ?? "");

            cmd.Parameters.AddWithValue($"@{ClientCodeFieldName}", ClientCode);
            cmd.Parameters.AddWithValue($"@{ClientNameFieldName}", ClientName ?? "");

            cmd.Parameters.AddWithValue($"@{ContractCodeFieldName}", ContractCode);
            cmd.Parameters.AddWithValue($"@{ContractNameFieldName}", ContractName ?? "");

            cmd.Parameters.AddWithValue($"@{TotalReportCheckTypeShFieldName}", TotalReportCheckTypeSh);
            cmd.Parameters.AddWithValue($"@{TotalReportCheckResultStrFieldName}", TotalReportCheckResultStr ?? "");
            // Same literal name as in the insert parameters and in the load code.
            cmd.Parameters.AddWithValue("@TotalReportFieldsDataStr", TotalReportFieldsDataStr ?? "");
            cmd.Parameters.AddWithValue($"@{NbkiCrediHistoryCheckResultStrFieldName}", NbkiCrediHistoryCheckResultStr ?? "");
            cmd.Parameters.AddWithValue($"@{NbkiQbchCheckResultStrFieldName}", NbkiQbchCheckResultStr ?? "");
            cmd.Parameters.AddWithValue($"@{ScoristaCrediHistoryCheckResultStrFieldName}", ScoristaCrediHistoryCheckResultStr ?? "");
            cmd.Parameters.AddWithValue($"@{ScoristaFullHistoryCheckResultStrFieldName}", ScoristaFullHistoryCheckResultStr ?? "");
            cmd.Parameters.AddWithValue($"@{AvtotekaCheckResultStrFieldName}", AvtotekaCheckResultStr ?? "");
            cmd.Parameters.AddWithValue($"@{AutoRuCheckResultStrFieldName}", AutoRuCheckResultStr ?? "");

            cmd.Parameters.AddWithValue($"@{FilialCodeFieldName}", FilialCode);
            cmd.Parameters.AddWithValue($"@{FilialNameFieldName}", FilialName ?? "");

            cmd.Parameters.AddWithValue($"@{CommentFieldName}", Comment ?? "");
        }
        #endregion
        
        /// <summary>
        /// IUpdateable entry point; saves through UpdateTask inside ExceptionsEater.TryCallDefault
        /// and returns the bool that call produces.
        /// </summary>
        public bool Update(IDbTransaction transaction = null)
        {
            return ExceptionsEater.TryCallDefault(delegate
            {
                // The cast needs a SqlTransaction or null; any other IDbTransaction throws
                // InvalidCastException inside the delegate.
                UpdateTask((SqlTransaction)transaction);
            }, out Exception exception);
        }
    }
}
