namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Locking
{
	/// <summary>
	/// Выходной дто для попытки установить блокировку на объекте.
	/// </summary>
	public class LockObjectOutputDto
	{
		/// <summary>
		/// Признак того, что объект был заблокирован.
		/// </summary>
		public bool SelfLockingSuccessful { get; set; }

		/// <summary>
		/// Мастер-запись, блокирующая объект.
		/// </summary>
		public LockingDto LockingObject { get; set; }

		/// <summary>
		/// Имя ошибки.
		/// </summary>
		// ReSharper disable once IdentifierTypo
		public string Error { get; set; }
	}
}
