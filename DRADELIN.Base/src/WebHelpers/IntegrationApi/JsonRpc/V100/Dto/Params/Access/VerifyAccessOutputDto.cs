namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Access
{
	/// <summary>
	/// Выходной дто для проверки прав доступа на действие с объектом
	/// </summary>
	public class VerifyAccessOutputDto
	{
		/// <summary>
		/// Статус верификации
		/// </summary>
		public bool SuccessVerify { get; set; }
		/// <summary>
		/// Сообщение об ошибке
		/// </summary>
		public string ErrorMessage { get; set; } = "";
	}
}
