namespace DRADELIN.Base.RecordingAction
{
	public enum ActionTypes
	{
		/// <summary>
		/// None is -1, so the default value is CircleCheck.
		/// </summary>
		None = -1,
		/// <summary>
		/// Проверка кругов
		/// </summary>
		CircleCheck = 0,
		/// <summary>
		/// Проверка заявок
		/// <remarks>
		/// Выполняется при следующих событиях: <br />
		/// Изменение состояния заявки<br />
		/// Добавление комментария к заявке<br />
		/// Изменение типа заявки<br />
		/// </remarks>
		/// </summary>
		RequestCheck = 1,
		/// <summary>
		/// Проверка итогов за день
		/// </summary>
		TotalReport = 2,
		/// <summary>
		/// Проверки по клиенту
		/// </summary>
		ChecksByClient = 3,
		/// <summary>
		/// Запросы информации по VIN
		/// </summary>
		GetVinInfo = 4,
		/// <summary>
		/// Авторизация
		/// </summary>
		Authorisation = 5,
		/// <summary>
		/// Баланс операторов API
		/// </summary>
		ApiOperatorBalance = 6
	}
}
