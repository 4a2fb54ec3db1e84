using DRADELIN.Base.Modules.Configs.CallAnalysis;
using DRADELIN.Base.Services.Interaction.CallAnalysis;
using System;
using System.Collections.Generic;

namespace DRADELIN.Base.CallAnalysis
{
    /// <summary>
    /// Settings of the call analysis module; the highlight flags and quality role ids are read from
    /// the config instance elsewhere in this module.
    /// </summary>
    public class Config: ICallAnalysisConfig
    {
        public const string CallAnalysisTableName = "call_analysis";

        /// <summary>
        /// Вкл/выкл анализа
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// дата, начиная с которой отправлять данные звонка на анализ
        /// </summary>
        public DateTime EnabledFromDate { get; set; }

        /// <summary>
        /// тип сервиса анализа звонков
        /// </summary>
        public CallAnalysisProviderTypes ProviderType { get; set; }

        /// <summary>
        /// Вкл/выкл интеграции (только для сервиса xre.call)
        /// </summary>
        public bool EnableIntegration { get; set; }

        /// <summary>
        /// длина звонка, начиная с которой выполнять анализ
        /// </summary>
        public string MinimalCallDurationSeconds { get; set; }

        /// <summary>
        /// тематика звонка, для которой выполнять анализ
        /// </summary>
        public string CallSubjects { get; set; }

        /// <summary>
        /// Подсвечивать низкие показатели (0-29) красным
        /// </summary>
        public bool Module_HighlightLow { get; set; }

        /// <summary>
        /// Подсвечивать средние показатели (30-69) желтым
        /// </summary>
        public bool Module_HighlightMid { get; set; }

        /// <summary>
        /// Подсвечивать высокие показатели (70-100) зеленым
        /// </summary>
        public bool Module_HighlightHigh { get; set; }

        /// <summary>
        /// Писать лог работы сервиса
        /// </summary>
        public bool Module_EnableLog { get; set; }

        /// <summary>
        /// сопоставление ключей полей для обратной кросс-ссылки
        /// </summary>
        public List<FieldsMapping> FieldsMapping { get; set; }

        /// <summary>
        /// сопоставление линии и промпта в системе, отправляющей данные
        /// </summary>
        public List<KeyValuePair<string, string>> LinePromptBinding { get; set; }

        /// <summary>
        /// конфиг внешнего источника данных (amo) 1
        /// </summary>
        public ExternalSourceConfig ExternalSourceConfig1 { get; set; }

        /// <summary>
        /// конфиг внешнего источника данных (amo) 2
        /// </summary>
        public ExternalSourceConfig ExternalSourceConfig2 { get; set; }
 
        /// <summary>
        /// конфиг внешнего источника данных (amo)3
        /// </summary>
        public ExternalSourceConfig ExternalSourceConfig3 { get; set; }

        /// <summary>
        /// дата/время последней синхронизации с AmoCRM
        /// </summary>
        public DateTime DateLastExternalDataSync { get; set; }
        /// <summary>
        /// Id ролей, которые редактируют поле "Оценка РОП" и "Комментарий РОП"
        /// </summary>
        public IEnumerable<string> QualityRoleIds { get; set; }        

    }
}
