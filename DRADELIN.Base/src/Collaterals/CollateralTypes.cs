namespace DRADELIN.Base.Collaterals
{
	/// <summary>
	/// Типы ТС
	/// </summary>
	public enum CollateralTypes
	{
		/// <summary>
		/// Не определено
		/// </summary>
		None = 0,
		
		/// <summary>
		/// Автотранспорт
		/// </summary>
		Auto = 1,

        /// <summary>
		/// Недвижимость
		/// </summary>
        Realty = 20,

        /// <summary>
		/// Электроника
		/// </summary>
        Electronics = 30,

        /// <summary>
		/// Ювелирка
		/// </summary>
        Jewelery = 40,

        /// <summary>
		/// Часы
		/// </summary>
        Watch = 50,

        /// <summary>
		/// Прочее
        /// </summary>
        Other = 100
	}

}
