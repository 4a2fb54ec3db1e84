namespace DRADELIN.Base.Metrics.Periods
{
	/// <summary>Направление сдвига временного диапазона</summary>
	public enum TimeSpanShiftDirection
	{
		/// <summary>В прошлое</summary>
		Last = 2,

		/// <summary>В настоящем, например, текущий месяц</summary>
		Present = 1, 

		/// <summary>В будущее</summary>
		Future = 3   
	}
}
