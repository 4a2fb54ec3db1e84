namespace DRADELIN.Base.Requests
{
	/// <summary>
	/// Идентификаторы свойств заявки (каталог заявок) для условий выборки
	/// </summary>
	public enum RequestFields
	{
		/// <summary>
		/// состояние заявки (RequestState)
		/// </summary>
		State = 34
	}
}
