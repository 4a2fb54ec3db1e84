namespace DRADELIN.Base.Money.Peny
{
	/// <summary>
	/// Варианты создания начислений пени
	/// </summary>
	public enum TypeCreatePeny
	{
		/// <summary>
		/// Undefined is -1, so the default value is Сommon. Its first letter is Cyrillic, so code
		/// that looks it up by name must use the same character.
		/// </summary>
		Undefined = -1,

		/// <summary>
		/// Без создания начислений
		/// </summary>
		Сommon = 0,

		/// <summary>
		/// Создавать сразу после создания платежа и привязывать к платежу
		/// </summary>
		Separately = 1
	}
}
