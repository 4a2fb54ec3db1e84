namespace DRADELIN.Base.Acts
{
	/// <summary>
	/// Типы актов
	/// </summary>
	public enum ActTypes
	{
		/// <summary>
		/// Default value for an act whose type has not been set.
		/// </summary>
		None = 0,
		
		/// <summary>
		/// Выполненные работы выданные (исходящие в программе возвраты ТС)
		/// </summary>
		Out = 1,
		
		/// <summary>
		/// Выполненные работы/услуги полученые (входящие приёмы ТС)
		/// </summary>
		In = 2,
		
		/// <summary>
		/// На выполненные работы за период
		/// </summary>
		Period = 3,
		
		/// <summary>
		/// На принятое ТС
		/// </summary>
		Prepare = 4		
	}
}
