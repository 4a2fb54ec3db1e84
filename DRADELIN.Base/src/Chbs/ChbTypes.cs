using Tortalor.Aquilon2.Core;

namespace DRADELIN.Base.Chbs
{
	/// <summary>
	/// Типы ЧБС
	/// </summary>
	public enum ChbTypes
	{
		/// <summary>
		/// Не определено
		/// </summary>
		None = 0,
		
		/// <summary>
		/// Эквифакс
		/// </summary>
    	Equifax = 1,
    	
    	/// <summary>
    	/// Федресурс
    	/// </summary>
    	FedResurs = 2,
    	
    	/// <summary>
    	/// Реестр залогов (регистрация движимого имущества)
    	/// </summary>
    	ReestrZalogovReg = 3,
    	
    	/// <summary>
    	/// Реестр залогов (сведения о регистрации уведомлений об учете залога движимого имущества)
    	/// </summary>
    	ReestrZalogovUnReg = 4,
    	
    	/// <summary>
    	/// ФинМониторинг из выписки 1.4
    	/// </summary>
    	FinMonitoring_1_4 = 5,
    	
    	/// <summary>
    	/// ФинМониторинг из выписки 1.1
    	/// </summary>
    	FinMonitoring_1_1 = 6,
    	
    	/// <summary>
    	/// ФинМониторинг из выписки 1.2
    	/// </summary>
    	FinMonitoring_1_2 = 7,
    	
    	/// <summary>
    	/// ФинМониторинг из выписки 2.0
    	/// </summary>
    	FinMonitoring_2_0 = 8,
    	
    	/// <summary>
    	/// Федресурс Stop - прекращение сообщений
    	/// </summary>
    	FedResursStop = 9,
    	
    	/// <summary>
    	/// Федресурс Change - внесение изменений
    	/// </summary>
    	FedResursChange = 10,
    	
    	/// <summary>
    	/// НБКИ Добавление
    	/// </summary>
		NBKI_Export = 11,
		
		/// <summary>
		/// Асскорт Запуск задачи
		/// </summary>
		Asscort = 12,

        /// <summary>
        /// НБКИ Добавление (копия NBKI_Export)
        /// </summary>
		NBKI_Export2 = 13,
		
		/// <summary>
    	/// НБКИ Удаление
    	/// </summary>
		NBKI_Delete = 14,

	    /// <summary>
	    /// Отдельная кредитная история
	    /// </summary>
	    OKB = 15,
	    
	    /// <summary>
	    /// Проверка ссылочные связи по графусу
	    /// </summary>
	    AsscortByGraph = 16,
	    
	    /// <summary>
	    /// Выгрузка в ЦККИ версии формата 3
	    /// </summary>
	    NBKI_Export3 = 17,
	    
	    /// <summary>
	    /// Информация о деятельности Заемщиков Кредитора (ОКБ)
	    /// </summary>
	    OKB_Export2 = 18,
	    
	    /// <summary>
	    /// Выгрузка удаления из ЦККИ версии формата 3
	    /// </summary>
	    NBKI_Delete_3 = 19
	}
}
