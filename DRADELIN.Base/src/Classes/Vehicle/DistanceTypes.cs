namespace DRADELIN.Base.Classes.Vehicle
{
	/// <summary>
	/// Типы линейных величин
	/// </summary>
	public enum DistanceTypes
	{
		/// <summary>
		/// Километры
		/// </summary>
		Kilometers = 0,
		
		/// <summary>
		/// Мили
		/// </summary>
		MIles = 1,
		
		/// <summary>
		/// Мото-часы
		/// </summary>
		MotoHour = 2		
	}
}
