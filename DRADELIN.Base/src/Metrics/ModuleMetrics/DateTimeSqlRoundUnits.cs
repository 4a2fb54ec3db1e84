namespace DRADELIN.Base.Metrics.ModuleMetrics
{
	/// <summary>Типы единиц округлений для среза в рамках метрик</summary>
	public enum DateTimeSqlRoundUnits
	{
		/// <summary>Секунда</summary>
		Second = 0,

		/// <summary>Минута</summary>
		Minute = 1,

		/// <summary>Час</summary>
		Hour = 2,

		/// <summary>День</summary>
		Day = 3,

		/// <summary>Месяц</summary>
		Month = 4,

		/// <summary>Год</summary>
		Year = 5
	}
}
