using System.Collections.Generic;
using DRADELIN.Base.Services.Interaction.CallAnalysis;

namespace DRADELIN.Base.Modules.Configs.CallAnalysis
{
	/// <summary>
	/// Интерфейс общих настроек системы обработки звонков CallAnalysis
	/// </summary>
	public interface ICallAnalysisConfig
	{
		/// <summary>
		/// Включена ли обработка звонков и тем самым, будут работать все остальные параметры
		/// </summary>
		bool Enabled { get; set; }

		/// <summary>
		/// Дата записей с которой идет отслеживание обработки
		/// </summary>
		System.DateTime EnabledFromDate { get; set; }

		/// <summary>
		/// Провайдер обработки звонков
		/// </summary>
		CallAnalysisProviderTypes ProviderType { get; set; }

		/// <summary>
		/// Обмен с обработчиком по API
		/// </summary>
		bool EnableIntegration { get; set; }

		/// <summary>
		/// Для обработки должна быть указана длительность звонка
		/// Разговоры менее этого времени считают неинтересными для обработки из-за отсутствия полезных данных
		/// </summary>
		string MinimalCallDurationSeconds { get; set; }

		/// <summary>
		/// Темы звонков
		/// </summary>
		string CallSubjects { get; set; }

        /// <summary>
        /// Подсвечивать низкий уровень звонков
        /// </summary>
        bool Module_HighlightLow { get; set; }

        /// <summary>
        /// Подсвечивать средний уровень звонков
        /// </summary>
        bool Module_HighlightMid { get; set; }

        /// <summary>
        /// Подсвечивать высший уровень звонков
        /// </summary>
        bool Module_HighlightHigh { get; set; }

        /// <summary>
		/// Внешние источники данных
		/// </summary>
		List<FieldsMapping> FieldsMapping { get; set; }

        /// <summary>
        /// Привязка линий
        /// </summary>
        List<System.Collections.Generic.KeyValuePair<string, string>> LinePromptBinding { get; set; }

        /// <summary>
        /// Конфигурация внешнего источника данных 
        /// </summary>
        ExternalSourceConfig ExternalSourceConfig1 { get; set; }
        
        /// <summary>
        /// Конфигурация внешнего источника данных
        /// </summary>
        ExternalSourceConfig ExternalSourceConfig2 { get; set; }
        
        /// <summary>
        /// Конфигурация внешнего источника данных
        /// </summary>
        ExternalSourceConfig ExternalSourceConfig3 { get; set; }

        /// <summary>
		/// Дата последней синхронизации данных
		/// </summary>
		System.DateTime DateLastExternalDataSync { get; set; }

		/// <summary>
		/// Включить сбор отладочного лога исполнения обработки звонков
		/// </summary>
		bool Module_EnableLog { get; set; }

        /// <summary>
        /// Сотрудники, которые исполняют процессы контроля качества
        /// </summary>
        System.Collections.Generic.IEnumerable<string> QualityRoleIds { get; set; }
	}
}
