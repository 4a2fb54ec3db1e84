namespace DRADELIN.Base.Metrics.Common
{
	/// <summary>Типы агрегатных функций доступных в рамках метрик</summary>
	public enum AggregatorTypes
	{
		/// <summary>Счетная функция</summary>
		Count = 0,

		/// <summary>Суммированная функция</summary>
		Sum = 1,

		/// <summary>Выборка среднего значения</summary>
		Avg = 2,

		/// <summary>Выборка минимального значения</summary>
		Min = 3,

		/// <summary>Выборка максимального значения</summary>
		Max = 4,
        
        /// <summary>SQL вычисление</summary>
        SQL = 5
    }
}
