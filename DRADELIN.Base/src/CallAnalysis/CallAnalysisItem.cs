/*
 * Stores one analysed phone call as a row of the call_analysis table. The row holds call and party
 * identifiers, the provider's task id and status, transcript, facts and summary, scored
 * probabilities with their reasons, 25 text answers, 20 numeric answers, 20 per-question points,
 * and the manager's and supervisor's ratings. The class plugs into SmartTask through overrides.
 * GetTableName names the table, LoadAdditionalFields fills properties from a reader after the base
 * fields, and AddAdditionalFields and UpdateAdditionalFields bind the same values as parameters
 * after the base ones. These three column lists must be kept in step by hand.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Services.RechkaAI;
using DRADELIN.Base.Services.Interaction.CallAnalysis;
using OBBELOR.Libs;
using DRADELIN.Base.Services.XReCall;
using DRADELIN.Base.Common.OldTasks;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Base.CallAnalysis
{
    /// <summary>
    /// Модель хранения анализа разговоров
    /// </summary>
    public class CallAnalysisItem : SmartTask, IBaseObject, IBaseObject<long>
    {
        /// <summary>
        /// ID разговора
        /// </summary>
        public long? CallId { get; set; } = 0;
        /// <summary>
        /// Дата разговора
        /// </summary>
        public DateTime CallDate { get; set; } = DateTime2.MinSystemDate;
        /// <summary>
        /// ID разговора из внешней системы
        /// </summary>
        public long? ExternalSourceCallId { get; set; } = 0;
        /// <summary>
        /// Флаг отправлен ли разговор во внешнюю систему
        /// </summary>
        public short? SendedToExternalSourceSh = 0;
        /// <summary>
        /// Тип поставщика анализа разговоров
        /// </summary>
        public int? ProviderType { get; set; } = -1;
        /// <summary>
        /// Длительность звонка в миллисекундах
        /// </summary>
        public long? TalkDurationRedundancy { get; set; } = 0;
        /// <summary>
        /// ID запроса передачи аудиозаписи
        /// </summary>
        public int? TaskId { get; set; } = 0;
        /// <summary>
        /// Строковый ID запроса передачи аудиозаписи
        /// </summary>
        public string TaskIdString { get; set; } = "";
        /// <summary>
        /// Статус запроса передачи аудиозаписи
        /// </summary>
        public int? TaskStatus { get; set; } = -1;
        /// <summary>
        /// Cтроковое представление статуса запроса передачи аудиозаписи
        /// </summary>
        /// <returns></returns>
        public string GetStringStatus()
        {
            // The result starts empty and is returned unchanged when ProviderType names neither of
            // the two providers handled below, so callers can get an empty string rather than an
            // exception for an unknown provider.
            var result = "";
            // ProviderType.Value throws InvalidOperationException when ProviderType is null, so a
            // provider type must be set before this is called. The enum cast does no range check,
            // so any integer reaches the switch, including the class default of -1.
            switch ((CallAnalysisProviderTypes)ProviderType.Value)
            {
                // The same TaskStatus integer is read through a different ReportStatuses enum for
                // each provider. The text for a status therefore depends on ProviderType, and the
                // two fields have to be kept consistent with each other.
                case CallAnalysisProviderTypes.RechkaAI:
                    // TaskStatus.Value throws InvalidOperationException if TaskStatus is null. The
                    // cast accepts any integer, including the default of -1, and the wording comes
                    // from ToStringRepresentation on the RechkaAI status enum.
                    result = ((Services.RechkaAI.Models.ReportStatuses)TaskStatus.Value).ToStringRepresentation();
                    // Without this break the case would not compile, because C# forbids falling
                    // through into the XReCall case.
                    break;
                // XReCall statuses are kept in the same TaskStatus column as RechkaAI statuses;
                // only ProviderType tells them apart.
                case CallAnalysisProviderTypes.XReCall:
                    // This uses the same steps as the RechkaAI branch, but the number is read
                    // through the XReCall ReportStatuses enum. A null TaskStatus throws here as
                    // well.
                    result = ((Services.XReCall.Models.ReportStatuses)TaskStatus.Value).ToStringRepresentation();
                    // No default case exists, so any other provider value leaves result as the
                    // empty string set at the start.
                    break;
            }
            // Trace: with ProviderType set to RechkaAI and TaskStatus holding some value, the text
            // comes from the RechkaAI enum. If ProviderType holds a number that matches neither
            // case, the empty string is returned.
            return result;
        }
        /// <summary>
        /// ID Пользователя, который создал запрос передачи аудиозаписи
        /// </summary>
        public long? CallManagerId { get; set; } = 0;
        /// <summary>
        /// ФИО Пользователя, который создал запрос передачи аудиозаписи
        /// </summary>
        public string CallManagerFIO { get; set; } = "";
        /// <summary>
        /// ID Контрагента по звонку
        /// </summary>
        public long? CallClientId { get; set; } = 0;
        /// <summary>
        /// ФИО Контрагента по звонку
        /// </summary>
        public string CallClientFIO { get; set; } = "";
        /// <summary>
        /// ID Контрагента по звонку
        /// </summary>
        public long? CallContractId { get; set; } = 0;
        /// <summary>
        /// ID внешней системы, которая отправляла запрос анализа звонка
        /// </summary>
        public long? ExternalCallId { get; set; } = 0;
        /// <summary>
        /// Адрес файла разговора
        /// </summary>
        public string FileUrl { get; set; } = "";
        /// <summary>
        /// Номер линии
        /// </summary>
        public string CallLine { get; set; } = "";
        /// <summary>
        /// Имя контрагента по разговору
        /// </summary>
        public string CallContractName { get; set; } = "";
        /// <summary>
        /// ID промпта по которому проверялся разговор
        /// </summary>
        public string PromptId { get; set; } = "";
        /// <summary>
        /// Транскрипт разговора
        /// </summary>
        public string Transcipt { get; set; } = "";
        /// <summary>
        /// Факты разговора
        /// </summary>
        public string Facts { get; set; } = "";
        /// <summary>
        /// Resume for summary section
        /// </summary>
        public string Summary { get; set; } = "";
        /// <summary>
        /// Вероятность успешного закрытия сделки в %
        /// </summary>
        public int SellProbability { get; set; } = -1;
        /// <summary>
        /// Обоснование вероятности успешного закрытия сделки в %
        /// </summary>
        public string SellProbabilityDesc { get; set; } = "";
        /// <summary>
        /// Был ли в разговоре конфликт
        /// </summary>
        public int HasConflict { get; set; } = -1;
        /// <summary>
        /// Вероятность конфликта
        /// </summary>
        public int ConflictProbability { get; set; } = -1;
        /// <summary>
        /// Обоснование вероятности конфликта
        /// </summary>
        public string ConflictProbabilityDesc { get; set; } = "";
        /// <summary>
        /// Кто ведущий в разговоре
        /// </summary>
        public int WhoIsLeader { get; set; } = -1;
        /// <summary>
        /// Обоснование для ВвоРаз
        /// </summary>
        public string WhoIsLeaderDesc { get; set; } = "";
        /// <summary>
        /// Был ли достигнут целевой результат
        /// </summary>
        public int TargetCall { get; set; } = -1;
        /// <summary>
        /// Ответ на вопрос 1
        /// </summary>
        public string Question1 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 2
        /// </summary>
        public string Question2 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 3
        /// </summary>
        public string Question3 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 4
        /// </summary>
        public string Question4 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 5
        /// </summary>
        public string Question5 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 6
        /// </summary>
        public string Question6 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 7
        /// </summary>
        public string Question7 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 8
        /// </summary>
        public string Question8 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 9
        /// </summary>
        public string Question9 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 10
        /// </summary>
        public string Question10 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 11
        /// </summary>
        public string Question11 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 12
        /// </summary>
        public string Question12 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 13
        /// </summary>
        public string Question13 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 14
        /// </summary>
        public string Question14 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 15
        /// </summary>
        public string Question15 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 16
        /// </summary>
        public string Question16 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 17
        /// </summary>
        public string Question17 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 18
        /// </summary>
        public string Question18 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 19
        /// </summary>
        public string Question19 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 20
        /// </summary>
        public string Question20 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 21
        /// </summary>
        public string Question21 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 22
        /// </summary>
        public string Question22 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 23
        /// </summary>
        public string Question23 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 24
        /// </summary>
        public string Question24 { get; set; } = "";
        /// <summary>
        /// Ответ на вопрос 25
        /// </summary>
        public string Question25 { get; set; } = "";
        /// <summary>
        /// Числовой ответ на вопрос 1
        /// </summary>
        public int QuestionNumeric1 { get; set; } = -1;
        /// <summary>
        /// Числовой ответ на вопрос 2
        /// </summary>
        public int QuestionNumeric2 { get; set; } = -1;
        /// <summary>
        /// Числовой ответ на вопрос 3
        /// </summary>
        public int QuestionNumeric3 { get; set; } = -1;
        /// <summary>
        /// Числовой ответ на вопрос 4
        /// </summary>
        public int QuestionNumeric4 { get; set; } = -1;
        /// <summary>
        /// Числовой ответ на вопрос 5
        /// </summary>
        public int QuestionNumeric5 { get; set; } = -1;
        /// <summary>
        /// Числовой ответ на вопрос 6
        /// </summary>
        public int QuestionNumeric6 { get; set; } = -1;
        /// <summary>
        /// Числовой ответ на вопрос 7
        /// </summary>
        public int QuestionNumeric7 { get; set; } = -1;
        /// <summary>
        /// Числовой ответ на вопрос 8
        /// </summary>
        public int QuestionNumeric8 { get; set; } = -1;
        /// <summary>
        /// Числовой ответ на вопрос 9
        /// </summary>
        public int QuestionNumeric9 { get; set; } = -1;
        /// <summary>
        /// Числовой ответ на вопрос 10
        /// </summary>
        public int QuestionNumeric10 { get; set; } = -1;
        /// <summary>
        /// Числовой ответ на вопрос 11
        /// </summary>
        public int QuestionNumeric11 { get; set; } = -1;
        /// <summary>
        /// Числовой ответ на вопрос 12
        /// </summary>
        public int QuestionNumeric12 { get; set; } = -1;
        /// <summary>
        /// Числовой ответ на вопрос 13
        /// </summary>
        public int QuestionNumeric13 { get; set; } = -1;
        /// <summary>
        /// Числовой ответ на вопрос 14
        /// </summary>
        public int QuestionNumeric14 { get; set; } = -1;
        /// <summary>
        /// Числовой ответ на вопрос 15
        /// </summary>
        public int QuestionNumeric15 { get; set; } = -1;
        /// <summary>
        /// Числовой ответ на вопрос 16
        /// </summary>
        public int QuestionNumeric16 { get; set; } = -1;
        /// <summary>
        /// Числовой ответ на вопрос 17
        /// </summary>
        public int QuestionNumeric17 { get; set; } = -1;
        /// <summary>
        /// Числовой ответ на вопрос 18
        /// </summary>
        public int QuestionNumeric18 { get; set; } = -1;
        /// <summary>
        /// Числовой ответ на вопрос 19
        /// </summary>
        public int QuestionNumeric19 { get; set; } = -1;
        /// <summary>
        /// Числовой ответ на вопрос 20
        /// </summary>
        public int QuestionNumeric20 { get; set; } = -1;
        /// <summary>
        /// Балл за вопрос 1, макс 100
        /// </summary>
        public int QuestionPoints1 { get; set; } = -1;
        /// <summary>
        /// Балл за вопрос 2 , макс 100
        /// </summary>
        public int QuestionPoints2 { get; set; } = -1;
        /// <summary>
        /// Балл за вопрос 3 , макс 100
        /// </summary>
        public int QuestionPoints3 { get; set; } = -1;
        /// <summary>
        /// Балл за вопрос 4 , макс 100
        /// </summary>
        public int QuestionPoints4 { get; set; } = -1;
        /// <summary>
        /// Балл за вопрос 5 , макс 100
        /// </summary>
        public int QuestionPoints5 { get; set; } = -1;
        /// <summary>
        /// Балл за вопрос 6 , макс 100
        /// </summary>
        public int QuestionPoints6 { get; set; } = -1;
        /// <summary>
        /// Балл за вопрос 7 , макс 100
        /// </summary>
        public int QuestionPoints7 { get; set; } = -1;
        /// <summary>
        /// Балл за вопрос 8 , макс 100
        /// </summary>
        public int QuestionPoints8 { get; set; } = -1;
        /// <summary>
        /// Балл за вопрос 9 , макс 100
        /// </summary>
        public int QuestionPoints9 { get; set; } = -1;
        /// <summary>
        /// Балл за вопрос 10 , макс 100
        /// </summary>
        public int QuestionPoints10 { get; set; } = -1;
        /// <summary>
        /// Балл за вопрос 11 , макс 100
        /// </summary>
        public int QuestionPoints11 { get; set; } = -1;
        /// <summary>
        /// Балл за вопрос 12 , макс 100
        /// </summary>
        public int QuestionPoints12 { get; set; } = -1;
        /// <summary>
        /// Балл за вопрос 13 , макс 100
        /// </summary>
        public int QuestionPoints13 { get; set; } = -1;
        /// <summary>
        /// Балл за вопрос 14 , макс 100
        /// </summary>
        public int QuestionPoints14 { get; set; } = -1;
        /// <summary>
        /// Балл за вопрос 15 , макс 100
        /// </summary>
        public int QuestionPoints15 { get; set; } = -1;
        /// <summary>
        /// Балл за вопрос 16 , макс 100
        /// </summary>
        public int QuestionPoints16 { get; set; } = -1;
        /// <summary>
        /// Балл за вопрос 17 , макс 100
        /// </summary>
        public int QuestionPoints17 { get; set; } = -1;
        /// <summary>
        /// Балл за вопрос 18 , макс 100
        /// </summary>
        public int QuestionPoints18 { get; set; } = -1;
        /// <summary>
        /// Балл за вопрос 19 , макс 100
        /// </summary>
        public int QuestionPoints19 { get; set; } = -1;
        /// <summary>
        /// Балл за вопрос 20 , макс 100
        /// </summary>
        public int QuestionPoints20 { get; set; } = -1;
        /// <summary>
        /// Оценка звонка менеджером
        /// </summary>
        public int EstimationManager { get; set; } = -1;
        /// <summary>
        /// Комментарий менеджера к оценке звонка
        /// </summary>
        public string EstimationManagerComment { get; set; } = "";
        /// <summary>
        /// Дата оценки звонка менеджером
        /// </summary>
        public DateTime EstimationManagerDate { get; set; } = DateTime2.MinSystemDate;
        /// <summary>
        /// Оценка звонка руководителем
        /// </summary>
        public int EstimationRop { get; set; } = -1;
        /// <summary>
        /// Коментарий к оценке звонка руководителем
        /// </summary>
        public string EstimationRopComment { get; set; } = "";
        /// <summary>
        /// Дата оценки звонка руководителем
        /// </summary>
        public DateTime EstimationRopDate { get; set; } = DateTime2.MinSystemDate;
        /// <summary>
        /// ID Руководителя, оценившего звонок
        /// </summary>
        public long EstimationRopId { get; set; } = -1;
        /// <summary>
        /// ФИО Руководителя, оценившего звонок
        /// </summary>
        public string EstimationRopFIO { get; set; } = "";

        /// <summary>
        /// This leaves every property at its initializer: 0 for most ids, -1 for ProviderType,
        /// TaskStatus, EstimationRopId and the score-like ints, the empty string for text, and
        /// DateTime2.MinSystemDate for dates. TotalPoints and MaxPoints have no initializer, so
        /// they start at 0.
        /// </summary>
        public CallAnalysisItem() { }

        /// <summary>
        /// The id is handed straight to the SmartTask constructor. C# runs this class's property
        /// initializers before the base constructor body, so anything the base constructor sets
        /// through the overrides below is not reset to the defaults afterward.
        /// </summary>
        public CallAnalysisItem(long id) : base(id) { }
        /// <summary>
        /// This is the same as the id constructor, except that the transaction is passed on to the
        /// base unchanged, so any database work the base constructor does can share the caller's
        /// transaction.
        /// </summary>
        public CallAnalysisItem(long id, IDbTransaction transaction) : base(id, transaction) { }

        /// <summary>
        /// Конструктор по задаче
        /// </summary>
        /// <param name="task">Задача</param>
        public CallAnalysisItem(Task task) : base(task) { }

        #region ISmartTask implementation

        /// <summary>
        /// The SmartTask base gets its table name from this override. Renaming the table in the
        /// database means changing this string, and the column names used in the three field
        /// methods below must exist in that table.
        /// </summary>
        protected override string GetTableName() => "call_analysis";

        #endregion

        #region IBaseObject implementation

        /// <summary>
        /// ID объекта
        /// </summary>
        public new long BaseObjectId => Id;
        /// <summary>
        /// Тип объекта
        /// </summary>
        public BaseObjectTypes BaseObjectType => BaseObjectTypes.CallAnalysis;
        /// <summary>
        /// Наименование объекта
        /// </summary>
        public new string BaseObjectName => Title;
        /// <summary>
        /// Дата объекта
        /// </summary>
        public new DateTime BaseObjectDate => CreationTime;

        #endregion

        /// <summary>
        /// Длительность звонка
        /// </summary>
        public TimeSpan TalkDuration => TimeSpan.FromMilliseconds(TalkDurationRedundancy.Value);

        /// <summary>
        /// Итоговый балл
        /// </summary>
        public int TotalPoints {get; set; }
        /// <summary>
        /// Максимальный балл
        /// </summary>
        public int MaxPoints { get; set; }

        /// <summary>
        /// This fills the class's own fields from the current reader row. Each column is looked up
        /// by name, so the order of the lines does not matter. Every name must exist in the result
        /// set, or the SqlDataReader indexer throws IndexOutOfRangeException. Three styles of
        /// reading are used, and they differ on NULL: Convert.ToXxx, ToString and
        /// ToString().GetInt().
        /// </summary>
        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            // The base fields are loaded first, so the shared SmartTask properties are set before
            // the call-analysis columns are read.
            base.LoadAdditionalFields(reader);
            // Convert.ToInt64 on a DBNull value throws InvalidCastException. The numeric and date
            // columns read through Convert in this method must therefore be non-NULL in the row;
            // the string columns are not subject to this.
            CallId = Convert.ToInt64(reader["CallId"]);
            // Like the Int64 conversions, Convert.ToDateTime throws on a NULL CallDate. A row
            // written by AddAdditionalFields always carries a date, at least
            // DateTime2.MinSystemDate.
            CallDate = Convert.ToDateTime(reader["CallDate"]);
            ExternalSourceCallId = Convert.ToInt64(reader["ExternalSourceCallId"]);
            // SendedToExternalSourceSh is a public field, not a property, but it is read and
            // written the same way. Convert.ToInt16 throws OverflowException for values outside
            // -32768..32767.
            SendedToExternalSourceSh = Convert.ToInt16(reader["SendedToExternalSourceSh"]);
            // ProviderType is read as a 16-bit value and widened into int?. A stored value such as
            // 40000 would throw OverflowException here even though the property itself could hold
            // it.
            ProviderType = Convert.ToInt16(reader["ProviderType"]);
            // The value is in milliseconds and feeds TalkDuration. For example, 90500 becomes
            // TimeSpan.FromMilliseconds(90500), which is 1 minute 30.5 seconds.
            TalkDurationRedundancy = Convert.ToInt64(reader["TalkDurationRedundancy"]);
            // TaskId is read as 32-bit, so a stored value above 2147483647 throws
            // OverflowException. TaskIdString is kept separately for ids that are text.
            TaskId = Convert.ToInt32(reader["TaskId"]);
            // ToString on a DBNull column yields the empty string, so a NULL in any text column
            // reads back as the same empty string the property starts with.
            TaskIdString = reader["TaskIdString"].ToString();
            Transcipt = reader["Transcipt"].ToString();
            Facts = reader["Facts"].ToString();
            // This is the raw provider status number that GetStringStatus turns into text. Its
            // meaning depends on the ProviderType read above.
            TaskStatus = Convert.ToInt32(reader["TaskStatus"]);
            // The manager, client and contract ids below use Convert.ToInt64 as well, so a NULL in
            // any of them throws InvalidCastException, as described for CallId.
            CallManagerId = Convert.ToInt64(reader["CallManagerId"]);
            CallManagerFIO = reader["CallManagerFIO"].ToString();
            CallClientId = Convert.ToInt64(reader["CallClientId"]);
            CallClientFIO = reader["CallClientFIO"].ToString();
            CallContractId = Convert.ToInt64(reader["CallContractId"]);
            ExternalCallId = Convert.ToInt64(reader["ExternalCallId"]);
            CallContractName = reader["CallContractName"].ToString();
            FileUrl = reader["FileUrl"].ToString();
            CallLine = reader["CallLine"].ToString();
            // PromptId is text, so a NULL reads back as the empty string rather than failing.
            PromptId = reader["PromptId"].ToString();

            // From here the numeric analysis columns go through their string form and GetInt, so
            // their handling of NULL or non-numeric text is whatever GetInt does with that string.
            // TotalPoints and MaxPoints are only copied from the row; this class does not compute
            // them from the per-question points.
            TotalPoints = reader["TotalPoints"].ToString().GetInt();
            MaxPoints = reader["MaxPoints"].ToString().GetInt();
            Summary = reader["Summary"].ToString();
            // By its documentation this is a percentage, but no range is checked here. Whatever
            // integer GetInt produces is stored as it is.
            SellProbability = reader["SellProbability"].ToString().GetInt();
            SellProbabilityDesc = reader["SellProbabilityDesc"].ToString();
            // HasConflict and WhoIsLeader are plain ints that default to -1 in the class. Their
            // meaning comes from whatever wrote the row, not from this code.
            HasConflict = reader["HasConflict"].ToString().GetInt();
            ConflictProbability = reader["ConflictProbability"].ToString().GetInt();
            ConflictProbabilityDesc = reader["ConflictProbabilityDesc"].ToString();
            WhoIsLeader = reader["WhoIsLeader"].ToString().GetInt();
            WhoIsLeaderDesc = reader["WhoIsLeaderDesc"].ToString();
            // This is the last of the summary-level scores. Below come the per-question blocks,
            // which are not all the same size.
            TargetCall = reader["TargetCall"].ToString().GetInt();
            // There are 25 text answers, while there are only 20 numeric answers and 20 points.
            // Question21 to Question25 therefore have no numeric or points counterpart.
            Question1 = reader["Question1"].ToString();
            Question2 = reader["Question2"].ToString();
            Question3 = reader["Question3"].ToString();
            Question4 = reader["Question4"].ToString();
            Question5 = reader["Question5"].ToString();
            Question6 = reader["Question6"].ToString();
            Question7 = reader["Question7"].ToString();
            Question8 = reader["Question8"].ToString();
            Question9 = reader["Question9"].ToString();
            Question10 = reader["Question10"].ToString();
            Question11 = reader["Question11"].ToString();
            Question12 = reader["Question12"].ToString();
            Question13 = reader["Question13"].ToString();
            Question14 = reader["Question14"].ToString();
            Question15 = reader["Question15"].ToString();
            Question16 = reader["Question16"].ToString();
            Question17 = reader["Question17"].ToString();
            Question18 = reader["Question18"].ToString();
            Question19 = reader["Question19"].ToString();
            Question20 = reader["Question20"].ToString();
            Question21 = reader["Question21"].ToString();
            Question22 = reader["Question22"].ToString();
            Question23 = reader["Question23"].ToString();
            Question24 = reader["Question24"].ToString();
            Question25 = reader["Question25"].ToString();
            // QuestionNumeric1..20 go through the same ToString().GetInt() path as the summary
            // scores, so a NULL column does not throw the way the Convert-based reads do.
            QuestionNumeric1 = reader["QuestionNumeric1"].ToString().GetInt();
            QuestionNumeric2 = reader["QuestionNumeric2"].ToString().GetInt();
            QuestionNumeric3 = reader["QuestionNumeric3"].ToString().GetInt();
            QuestionNumeric4 = reader["QuestionNumeric4"].ToString().GetInt();
            QuestionNumeric5 = reader["QuestionNumeric5"].ToString().GetInt();
            QuestionNumeric6 = reader["QuestionNumeric6"].ToString().GetInt();
            QuestionNumeric7 = reader["QuestionNumeric7"].ToString().GetInt();
            QuestionNumeric8 = reader["QuestionNumeric8"].ToString().GetInt();
            QuestionNumeric9 = reader["QuestionNumeric9"].ToString().GetInt();
            QuestionNumeric10 = reader["QuestionNumeric10"].ToString().GetInt();
            QuestionNumeric11 = reader["QuestionNumeric11"].ToString().GetInt();
            QuestionNumeric12 = reader["QuestionNumeric12"].ToString().GetInt();
            QuestionNumeric13 = reader["QuestionNumeric13"].ToString().GetInt();
            QuestionNumeric14 = reader["QuestionNumeric14"].ToString().GetInt();
            QuestionNumeric15 = reader["QuestionNumeric15"].ToString().GetInt();
            QuestionNumeric16 = reader["QuestionNumeric16"].ToString().GetInt();
            QuestionNumeric17 = reader["QuestionNumeric17"].ToString().GetInt();
            QuestionNumeric18 = reader["QuestionNumeric18"].ToString().GetInt();
            QuestionNumeric19 = reader["QuestionNumeric19"].ToString().GetInt();
            QuestionNumeric20 = reader["QuestionNumeric20"].ToString().GetInt();
            // The documentation gives a maximum of 100 per question. Nothing here clamps or checks
            // the value, so out-of-range numbers pass straight through.
            QuestionPoints1 = reader["QuestionPoints1"].ToString().GetInt();
            QuestionPoints2 = reader["QuestionPoints2"].ToString().GetInt();
            QuestionPoints3 = reader["QuestionPoints3"].ToString().GetInt();
            QuestionPoints4 = reader["QuestionPoints4"].ToString().GetInt();
            QuestionPoints5 = reader["QuestionPoints5"].ToString().GetInt();
            QuestionPoints6 = reader["QuestionPoints6"].ToString().GetInt();
            QuestionPoints7 = reader["QuestionPoints7"].ToString().GetInt();
            QuestionPoints8 = reader["QuestionPoints8"].ToString().GetInt();
            QuestionPoints9 = reader["QuestionPoints9"].ToString().GetInt();
            QuestionPoints10 = reader["QuestionPoints10"].ToString().GetInt();
            QuestionPoints11 = reader["QuestionPoints11"].ToString().GetInt();
            QuestionPoints12 = reader["QuestionPoints12"].ToString().GetInt();
            QuestionPoints13 = reader["QuestionPoints13"].ToString().GetInt();
            QuestionPoints14 = reader["QuestionPoints14"].ToString().GetInt();
            QuestionPoints15 = reader["QuestionPoints15"].ToString().GetInt();
            QuestionPoints16 = reader["QuestionPoints16"].ToString().GetInt();
            QuestionPoints17 = reader["QuestionPoints17"].ToString().GetInt();
            QuestionPoints18 = reader["QuestionPoints18"].ToString().GetInt();
            QuestionPoints19 = reader["QuestionPoints19"].ToString().GetInt();
            QuestionPoints20 = reader["QuestionPoints20"].ToString().GetInt();
            // Unlike the other scores, the two ratings are read with Convert.ToInt16. A NULL
            // throws InvalidCastException, and a value outside the 16-bit range throws
            // OverflowException, before being widened to int.
            EstimationManager = Convert.ToInt16(reader["EstimationManager"]);
            EstimationManagerComment = reader["EstimationManagerComment"].ToString();
            // A NULL rating date throws here. A row saved while the property still held
            // DateTime2.MinSystemDate reads back that same value, so the default round-trips
            // through the add and update methods.
            EstimationManagerDate = Convert.ToDateTime(reader["EstimationManagerDate"]);
            // The supervisor's rating follows the same Int16 path as the manager's rating, and has
            // the same NULL and range limits.
            EstimationRop = Convert.ToInt16(reader["EstimationRop"]);
            EstimationRopComment = reader["EstimationRopComment"].ToString();
            // This is read like EstimationManagerDate: it must be non-NULL, and an unset date
            // round-trips as DateTime2.MinSystemDate.
            EstimationRopDate = Convert.ToDateTime(reader["EstimationRopDate"]);
            // This is a 64-bit read that defaults to -1 in the class. A NULL column throws
            // InvalidCastException.
            EstimationRopId = Convert.ToInt64(reader["EstimationRopId"]);
            // This is the last column read. A column added to the table needs a matching line here
            // and in both parameter methods below.
            EstimationRopFIO = reader["EstimationRopFIO"].ToString();
        }

        /// <summary>
        /// These empty overrides do not call the base, so whatever SmartTask does in its PreUpdate
        /// hook does not run for call-analysis items.
        /// </summary>
        protected override void PreUpdate() { }
        /// <summary>
        /// Likewise, the base PreAdd hook is replaced with nothing, so inserting adds no extra
        /// preparation beyond what the base insert path does outside this hook.
        /// </summary>
        protected override void PreAdd() { }

        /// <summary>
        /// This binds every call-analysis value as a named parameter for insertion, using the same
        /// column set that LoadAdditionalFields reads. AddWithValue infers each parameter's SQL
        /// type from the CLR type of the value: long to bigint, int to int, short to smallint,
        /// string to nvarchar, DateTime to datetime. Each name must match a placeholder in the
        /// command text.
        /// </summary>
        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            // The base parameters are added first, so the SmartTask columns are bound before this
            // class's columns. A name added twice would create a duplicate parameter.
            base.AddAdditionalFields(cmd);
            // For the nullable properties, a null boxes to a plain null. ADO.NET treats that as a
            // parameter with no value rather than as SQL NULL, so these properties are expected to
            // hold a value when the item is saved.
            cmd.Parameters.AddWithValue("@CallId", CallId);
            cmd.Parameters.AddWithValue("@CallDate", CallDate);
            cmd.Parameters.AddWithValue("@ExternalSourceCallId", ExternalSourceCallId);
            // The short? field boxes as Int16, so the parameter is inferred as smallint, which
            // matches the Int16 read in LoadAdditionalFields.
            cmd.Parameters.AddWithValue("@SendedToExternalSourceSh", SendedToExternalSourceSh);
            // ProviderType is bound as int, although LoadAdditionalFields reads it back through
            // Convert.ToInt16. Values written here must fit in 16 bits to load again.
            cmd.Parameters.AddWithValue("@ProviderType", ProviderType);
            cmd.Parameters.AddWithValue("@TalkDurationRedundancy", TalkDurationRedundancy);
            cmd.Parameters.AddWithValue("@TaskId", TaskId);
            cmd.Parameters.AddWithValue("@TaskIdString", TaskIdString);
            // String values keep their empty-string defaults, so an unset transcript is written as
            // an empty string, not NULL. Reading it back gives the same empty string.
            cmd.Parameters.AddWithValue("@Transcipt", Transcipt);
            cmd.Parameters.AddWithValue("@Facts", Facts);
            cmd.Parameters.AddWithValue("@TaskStatus", TaskStatus);
            cmd.Parameters.AddWithValue("@CallManagerId", CallManagerId);
            cmd.Parameters.AddWithValue("@CallManagerFIO", CallManagerFIO);
            cmd.Parameters.AddWithValue("@CallClientId", CallClientId);
            cmd.Parameters.AddWithValue("@CallClientFIO", CallClientFIO);
            cmd.Parameters.AddWithValue("@CallContractId", CallContractId);
            cmd.Parameters.AddWithValue("@ExternalCallId", ExternalCallId);
            cmd.Parameters.AddWithValue("@CallContractName", CallContractName);
            cmd.Parameters.AddWithValue("@FileUrl", FileUrl);
            cmd.Parameters.AddWithValue("@CallLine", CallLine);
            cmd.Parameters.AddWithValue("@PromptId", PromptId);
            // TotalPoints and MaxPoints are written exactly as set. If no caller assigned them,
            // both go in as 0.
            cmd.Parameters.AddWithValue("@TotalPoints", TotalPoints);
            cmd.Parameters.AddWithValue("@MaxPoints", MaxPoints);
            // The summary and explanation texts are nvarchar parameters whose size is inferred
            // from the current string length.
            cmd.Parameters.AddWithValue("@Summary", Summary);
            cmd.Parameters.AddWithValue("@SellProbability", SellProbability);
            cmd.Parameters.AddWithValue("@SellProbabilityDesc", SellProbabilityDesc);
            cmd.Parameters.AddWithValue("@HasConflict", HasConflict);
            cmd.Parameters.AddWithValue("@ConflictProbability", ConflictProbability);
            cmd.Parameters.AddWithValue("@ConflictProbabilityDesc", ConflictProbabilityDesc);
            cmd.Parameters.AddWithValue("@WhoIsLeader", WhoIsLeader);
            cmd.Parameters.AddWithValue("@WhoIsLeaderDesc", WhoIsLeaderDesc);
            cmd.Parameters.AddWithValue("@TargetCall", TargetCall);
            // All 25 text answers are bound, matching the 25 read in LoadAdditionalFields.
            cmd.Parameters.AddWithValue("@Question1", Question1);
            cmd.Parameters.AddWithValue("@Question2", Question2);
            cmd.Parameters.AddWithValue("@Question3", Question3);
            cmd.Parameters.AddWithValue("@Question4", Question4);
            cmd.Parameters.AddWithValue("@Question5", Question5);
            cmd.Parameters.AddWithValue("@Question6", Question6);
            cmd.Parameters.AddWithValue("@Question7", Question7);
            cmd.Parameters.AddWithValue("@Question8", Question8);
            cmd.Parameters.AddWithValue("@Question9", Question9);
            cmd.Parameters.AddWithValue("@Question10", Question10);
            cmd.Parameters.AddWithValue("@Question11", Question11);
            cmd.Parameters.AddWithValue("@Question12", Question12);
            cmd.Parameters.AddWithValue("@Question13", Question13);
            cmd.Parameters.AddWithValue("@Question14", Question14);
            cmd.Parameters.AddWithValue("@Question15", Question15);
            cmd.Parameters.AddWithValue("@Question16", Question16);
            cmd.Parameters.AddWithValue("@Question17", Question17);
            cmd.Parameters.AddWithValue("@Question18", Question18);
            cmd.Parameters.AddWithValue("@Question19", Question19);
            cmd.Parameters.AddWithValue("@Question20", Question20);
            cmd.Parameters.AddWithValue("@Question21", Question21);
            cmd.Parameters.AddWithValue("@Question22", Question22);
            cmd.Parameters.AddWithValue("@Question23", Question23);
            cmd.Parameters.AddWithValue("@Question24", Question24);
            cmd.Parameters.AddWithValue("@Question25", Question25);
            // Only 20 numeric answers exist. Unset ones are written as -1, the class default.
            cmd.Parameters.AddWithValue("@QuestionNumeric1", QuestionNumeric1);
            cmd.Parameters.AddWithValue("@QuestionNumeric2", QuestionNumeric2);
            cmd.Parameters.AddWithValue("@QuestionNumeric3", QuestionNumeric3);
            cmd.Parameters.AddWithValue("@QuestionNumeric4", QuestionNumeric4);
            cmd.Parameters.AddWithValue("@QuestionNumeric5", QuestionNumeric5);
            cmd.Parameters.AddWithValue("@QuestionNumeric6", QuestionNumeric6);
            cmd.Parameters.AddWithValue("@QuestionNumeric7", QuestionNumeric7);
            cmd.Parameters.AddWithValue("@QuestionNumeric8", QuestionNumeric8);
            cmd.Parameters.AddWithValue("@QuestionNumeric9", QuestionNumeric9);
            cmd.Parameters.AddWithValue("@QuestionNumeric10", QuestionNumeric10);
            cmd.Parameters.AddWithValue("@QuestionNumeric11", QuestionNumeric11);
            cmd.Parameters.AddWithValue("@QuestionNumeric12", QuestionNumeric12);
            cmd.Parameters.AddWithValue("@QuestionNumeric13", QuestionNumeric13);
            cmd.Parameters.AddWithValue("@QuestionNumeric14", QuestionNumeric14);
            cmd.Parameters.AddWithValue("@QuestionNumeric15", QuestionNumeric15);
            cmd.Parameters.AddWithValue("@QuestionNumeric16", QuestionNumeric16);
            cmd.Parameters.AddWithValue("@QuestionNumeric17", QuestionNumeric17);
            cmd.Parameters.AddWithValue("@QuestionNumeric18", QuestionNumeric18);
            cmd.Parameters.AddWithValue("@QuestionNumeric19", QuestionNumeric19);
            cmd.Parameters.AddWithValue("@QuestionNumeric20", QuestionNumeric20);
            // The 20 per-question points follow, again written as -1 when never assigned, with no
            // check against the documented maximum of 100.
            cmd.Parameters.AddWithValue("@QuestionPoints1", QuestionPoints1);
            cmd.Parameters.AddWithValue("@QuestionPoints2", QuestionPoints2);
            cmd.Parameters.AddWithValue("@QuestionPoints3", QuestionPoints3);
            cmd.Parameters.AddWithValue("@QuestionPoints4", QuestionPoints4);
            cmd.Parameters.AddWithValue("@QuestionPoints5", QuestionPoints5);
            cmd.Parameters.AddWithValue("@QuestionPoints6", QuestionPoints6);
            cmd.Parameters.AddWithValue("@QuestionPoints7", QuestionPoints7);
            cmd.Parameters.AddWithValue("@QuestionPoints8", QuestionPoints8);
            cmd.Parameters.AddWithValue("@QuestionPoints9", QuestionPoints9);
            cmd.Parameters.AddWithValue("@QuestionPoints10", QuestionPoints10);
            cmd.Parameters.AddWithValue("@QuestionPoints11", QuestionPoints11);
            cmd.Parameters.AddWithValue("@QuestionPoints12", QuestionPoints12);
            cmd.Parameters.AddWithValue("@QuestionPoints13", QuestionPoints13);
            cmd.Parameters.AddWithValue("@QuestionPoints14", QuestionPoints14);
            cmd.Parameters.AddWithValue("@QuestionPoints15", QuestionPoints15);
            cmd.Parameters.AddWithValue("@QuestionPoints16", QuestionPoints16);
            cmd.Parameters.AddWithValue("@QuestionPoints17", QuestionPoints17);
            cmd.Parameters.AddWithValue("@QuestionPoints18", QuestionPoints18);
            cmd.Parameters.AddWithValue("@QuestionPoints19", QuestionPoints19);
            cmd.Parameters.AddWithValue("@QuestionPoints20", QuestionPoints20);
            // The ratings are bound as int here, but LoadAdditionalFields reads them through
            // Convert.ToInt16. Only values within -32768..32767 load back without
            // OverflowException.
            cmd.Parameters.AddWithValue("@EstimationManager", EstimationManager);
            cmd.Parameters.AddWithValue("@EstimationManagerComment", EstimationManagerComment);
            // An unset date is sent as DateTime2.MinSystemDate. Whether the column accepts that
            // value depends on the column type in the database.
            cmd.Parameters.AddWithValue("@EstimationManagerDate", EstimationManagerDate);
            cmd.Parameters.AddWithValue("@EstimationRop", EstimationRop);
            cmd.Parameters.AddWithValue("@EstimationRopComment", EstimationRopComment);
            cmd.Parameters.AddWithValue("@EstimationRopDate", EstimationRopDate);
            // The supervisor id is sent as bigint, -1 when no supervisor has rated the call.
            cmd.Parameters.AddWithValue("@EstimationRopId", EstimationRopId);
            // This is the last parameter. Any column added to the table must appear here, in
            // UpdateAdditionalFields, and in LoadAdditionalFields.
            cmd.Parameters.AddWithValue("@EstimationRopFIO", EstimationRopFIO);
        }

        /// <summary>
        /// This binds the same parameter names and values as AddAdditionalFields, in the same
        /// order, for the update command. The two lists are copies, so a change to one must be
        /// repeated in the other or the insert and update statements will drift apart.
        /// </summary>
        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            // The base update parameters come first, as in the insert path. This includes whatever
            // the base needs to find the row being updated.
            base.UpdateAdditionalFields(cmd);
            // Because every column is sent, an update overwrites each stored value with the
            // in-memory one. An item not loaded first would write back the defaults: 0, -1, empty
            // strings and DateTime2.MinSystemDate.
            cmd.Parameters.AddWithValue("@CallId", CallId);
            cmd.Parameters.AddWithValue("@CallDate", CallDate);
            cmd.Parameters.AddWithValue("@ExternalSourceCallId", ExternalSourceCallId);
            // The short? field is inferred as smallint here, just as on insert.
            cmd.Parameters.AddWithValue("@SendedToExternalSourceSh", SendedToExternalSourceSh);
            cmd.Parameters.AddWithValue("@ProviderType", ProviderType);
            cmd.Parameters.AddWithValue("@TalkDurationRedundancy", TalkDurationRedundancy);
            cmd.Parameters.AddWithValue("@TaskId", TaskId);
            cmd.Parameters.AddWithValue("@TaskIdString", TaskIdString);
            // Text columns, including the transcript and facts, are resent in full on each update,
            // even when only a rating has changed.
            cmd.Parameters.AddWithValue("@Transcipt", Transcipt);
            cmd.Parameters.AddWithValue("@Facts", Facts);
            cmd.Parameters.AddWithValue("@TaskStatus", TaskStatus);
            cmd.Parameters.AddWithValue("@CallManagerId", CallManagerId);
            cmd.Parameters.AddWithValue("@CallManagerFIO", CallManagerFIO);
            cmd.Parameters.AddWithValue("@CallClientId", CallClientId);
            cmd.Parameters.AddWithValue("@CallClientFIO", CallClientFIO);
            cmd.Parameters.AddWithValue("@CallContractId", CallContractId);
            cmd.Parameters.AddWithValue("@ExternalCallId", ExternalCallId);
            cmd.Parameters.AddWithValue("@CallContractName", CallContractName);
            cmd.Parameters.AddWithValue("@FileUrl", FileUrl);
            cmd.Parameters.AddWithValue("@CallLine", CallLine);
            cmd.Parameters.AddWithValue("@PromptId", PromptId);
            // As on insert, TotalPoints and MaxPoints are written as they stand in memory and are
            // not recomputed from the per-question points.
            cmd.Parameters.AddWithValue("@TotalPoints", TotalPoints);
            cmd.Parameters.AddWithValue("@MaxPoints", MaxPoints);
            cmd.Parameters.AddWithValue("@Summary", Summary);
            cmd.Parameters.AddWithValue("@SellProbability", SellProbability);
            cmd.Parameters.AddWithValue("@SellProbabilityDesc", SellProbabilityDesc);
            cmd.Parameters.AddWithValue("@HasConflict", HasConflict);
            cmd.Parameters.AddWithValue("@ConflictProbability", ConflictProbability);
            cmd.Parameters.AddWithValue("@ConflictProbabilityDesc", ConflictProbabilityDesc);
            cmd.Parameters.AddWithValue("@WhoIsLeader", WhoIsLeader);
            cmd.Parameters.AddWithValue("@WhoIsLeaderDesc", WhoIsLeaderDesc);
            cmd.Parameters.AddWithValue("@TargetCall", TargetCall);
            // Question1..25 are rewritten together, matching the 25 text columns read on load.
            cmd.Parameters.AddWithValue("@Question1", Question1);
            cmd.Parameters.AddWithValue("@Question2", Question2);
            cmd.Parameters.AddWithValue("@Question3", Question3);
            cmd.Parameters.AddWithValue("@Question4", Question4);
            cmd.Parameters.AddWithValue("@Question5", Question5);
            cmd.Parameters.AddWithValue("@Question6", Question6);
            cmd.Parameters.AddWithValue("@Question7", Question7);
            cmd.Parameters.AddWithValue("@Question8", Question8);
            cmd.Parameters.AddWithValue("@Question9", Question9);
            cmd.Parameters.AddWithValue("@Question10", Question10);
            cmd.Parameters.AddWithValue("@Question11", Question11);
            cmd.Parameters.AddWithValue("@Question12", Question12);
            cmd.Parameters.AddWithValue("@Question13", Question13);
            cmd.Parameters.AddWithValue("@Question14", Question14);
            cmd.Parameters.AddWithValue("@Question15", Question15);
            cmd.Parameters.AddWithValue("@Question16", Question16);
            cmd.Parameters.AddWithValue("@Question17", Question17);
            cmd.Parameters.AddWithValue("@Question18", Question18);
            cmd.Parameters.AddWithValue("@Question19", Question19);
            cmd.Parameters.AddWithValue("@Question20", Question20);
            cmd.Parameters.AddWithValue("@Question21", Question21);
            cmd.Parameters.AddWithValue("@Question22", Question22);
            cmd.Parameters.AddWithValue("@Question23", Question23);
            cmd.Parameters.AddWithValue("@Question24", Question24);
            cmd.Parameters.AddWithValue("@Question25", Question25);
            // The 20 numeric answers are rewritten, with -1 for any never set.
            cmd.Parameters.AddWithValue("@QuestionNumeric1", QuestionNumeric1);
            cmd.Parameters.AddWithValue("@QuestionNumeric2", QuestionNumeric2);
            cmd.Parameters.AddWithValue("@QuestionNumeric3", QuestionNumeric3);
            cmd.Parameters.AddWithValue("@QuestionNumeric4", QuestionNumeric4);
            cmd.Parameters.AddWithValue("@QuestionNumeric5", QuestionNumeric5);
            cmd.Parameters.AddWithValue("@QuestionNumeric6", QuestionNumeric6);
            cmd.Parameters.AddWithValue("@QuestionNumeric7", QuestionNumeric7);
            cmd.Parameters.AddWithValue("@QuestionNumeric8", QuestionNumeric8);
            cmd.Parameters.AddWithValue("@QuestionNumeric9", QuestionNumeric9);
            cmd.Parameters.AddWithValue("@QuestionNumeric10", QuestionNumeric10);
            cmd.Parameters.AddWithValue("@QuestionNumeric11", QuestionNumeric11);
            cmd.Parameters.AddWithValue("@QuestionNumeric12", QuestionNumeric12);
            cmd.Parameters.AddWithValue("@QuestionNumeric13", QuestionNumeric13);
            cmd.Parameters.AddWithValue("@QuestionNumeric14", QuestionNumeric14);
            cmd.Parameters.AddWithValue("@QuestionNumeric15", QuestionNumeric15);
            cmd.Parameters.AddWithValue("@QuestionNumeric16", QuestionNumeric16);
            cmd.Parameters.AddWithValue("@QuestionNumeric17", QuestionNumeric17);
            cmd.Parameters.AddWithValue("@QuestionNumeric18", QuestionNumeric18);
            cmd.Parameters.AddWithValue("@QuestionNumeric19", QuestionNumeric19);
            cmd.Parameters.AddWithValue("@QuestionNumeric20", QuestionNumeric20);
            // The 20 per-question points follow, with no range check here.
            cmd.Parameters.AddWithValue("@QuestionPoints1", QuestionPoints1);
            cmd.Parameters.AddWithValue("@QuestionPoints2", QuestionPoints2);
            cmd.Parameters.AddWithValue("@QuestionPoints3", QuestionPoints3);
            cmd.Parameters.AddWithValue("@QuestionPoints4", QuestionPoints4);
            cmd.Parameters.AddWithValue("@QuestionPoints5", QuestionPoints5);
            cmd.Parameters.AddWithValue("@QuestionPoints6", QuestionPoints6);
            cmd.Parameters.AddWithValue("@QuestionPoints7", QuestionPoints7);
            cmd.Parameters.AddWithValue("@QuestionPoints8", QuestionPoints8);
            cmd.Parameters.AddWithValue("@QuestionPoints9", QuestionPoints9);
            cmd.Parameters.AddWithValue("@QuestionPoints10", QuestionPoints10);
            cmd.Parameters.AddWithValue("@QuestionPoints11", QuestionPoints11);
            cmd.Parameters.AddWithValue("@QuestionPoints12", QuestionPoints12);
            cmd.Parameters.AddWithValue("@QuestionPoints13", QuestionPoints13);
            cmd.Parameters.AddWithValue("@QuestionPoints14", QuestionPoints14);
            cmd.Parameters.AddWithValue("@QuestionPoints15", QuestionPoints15);
            cmd.Parameters.AddWithValue("@QuestionPoints16", QuestionPoints16);
            cmd.Parameters.AddWithValue("@QuestionPoints17", QuestionPoints17);
            cmd.Parameters.AddWithValue("@QuestionPoints18", QuestionPoints18);
            cmd.Parameters.AddWithValue("@QuestionPoints19", QuestionPoints19);
            cmd.Parameters.AddWithValue("@QuestionPoints20", QuestionPoints20);
            // The manager rating is written as int and read back through Int16, so the same 16-bit
            // limit applies after an update.
            cmd.Parameters.AddWithValue("@EstimationManager", EstimationManager);
            cmd.Parameters.AddWithValue("@EstimationManagerComment", EstimationManagerComment);
            cmd.Parameters.AddWithValue("@EstimationManagerDate", EstimationManagerDate);
            cmd.Parameters.AddWithValue("@EstimationRop", EstimationRop);
            cmd.Parameters.AddWithValue("@EstimationRopComment", EstimationRopComment);
            // The supervisor rating date goes out as DateTime2.MinSystemDate when the call has not
            // been rated.
            cmd.Parameters.AddWithValue("@EstimationRopDate", EstimationRopDate);
            cmd.Parameters.AddWithValue("@EstimationRopId", EstimationRopId);
            // This list ends with the same parameter as AddAdditionalFields, which keeps the
            // insert and update parameter sets identical.
            cmd.Parameters.AddWithValue("@EstimationRopFIO", EstimationRopFIO);
        }
    }
}
