namespace DRADELIN.Base.Metrics.Periods
{
	/// <summary>Широта временного интервала</summary>
	public enum TimeSpanPeriodType
	{
		/// <summary>Час</summary>
		Hour = 7,

		/// <summary>День</summary>
		Day = 10,

		/// <summary>Полная неделя</summary>
		Week = 20,

		/// <summary>Неделей считается период протяженностью в 7 дней</summary>
		SmoothWeek = 25, // Неделей считается период протяженностью в 7 дней

		/// <summary>Месяц</summary>
		Month = 30,

		/// <summary>Месяцем считается период протяженностью в 30 дней</summary>
		SmoothMonth = 35,

		/// <summary>Квартал</summary>
		Quarter = 40,   // Квартал

		/// <summary>Полгода</summary>
		HalfYear = 45,

		/// <summary>Год</summary>
		Year = 50,   // Год

		 /// <summary>До наших дней (диапазон может указываться пользователем)</summary>
		TillNow = 80,    // До наших дней (Диапазон может указываться пользователем)

		/// <summary>Всё время</summary>
		AllTime= 100     // Всё время
	}
}
