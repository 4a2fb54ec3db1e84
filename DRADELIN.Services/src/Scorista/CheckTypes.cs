namespace DRADELIN.Services.Scorista
{
	/// <summary>
	/// Коды проверки Скористы
	/// </summary>
	public enum CheckTypes
	{
		/// <summary>
		/// No explicit values are given, so Delo = 0 and FullHistory = 1; reordering the members
		/// changes these numbers.
		/// </summary>
		Delo,
		FullHistory
	}
}
