namespace DRADELIN.Base.Metrics.Common
{
	/// <summary>Типы метрик, на которые мы можем сделать расширение</summary>
	public enum MetricTypes
	{
		/// <summary>Моментальная метрика</summary>
		Instant = 0,

		/// <summary>Регулярная метрика</summary>
		Regular = 1
	}
}
