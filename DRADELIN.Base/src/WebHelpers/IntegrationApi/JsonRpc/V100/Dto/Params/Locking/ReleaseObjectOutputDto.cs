namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Locking
{
	/// <summary>
	/// Выходной дто для снятие блокировки.
	/// </summary>
	public class ReleaseObjectOutputDto
	{
		/// <summary>
		/// Признак успешного снятия.
		/// </summary>
		public bool ReleaseSuccessful { get; set; }

		/// <summary>
		/// Имя ошибки.
		/// </summary>
		// ReSharper disable once IdentifierTypo
		public string Error { get; set; }
	}
}
