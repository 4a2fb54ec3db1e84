namespace DRADELIN.Base.Money.PromoCode
{
	/// <summary>
	/// Тип промокода
	/// </summary>
	public enum PromoCodeType
	{
		/// <summary>
		/// Не определенный
		/// </summary>
		None = 0,

		/// <summary>
		/// Добавление скидки
		/// </summary>
		DiscountPlus = 1,

		/// <summary>
		/// Установка скидки
		/// </summary>
		DiscountSet = 2,

		/// <summary>
		/// Начисление бонусов
		/// </summary>
		ClientBonus = 3
	}
}
