namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Locking
{
	/// <summary>
	/// Выходной дто для проверки блокировки.
	/// </summary>
	public class VerifyLockOutputDto
	{
		/// <summary>
		/// Признак успешной проверки блокировки.
		/// </summary>
		public bool VerifySuccessful { get; set; }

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
