namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Dialogs
{
	/// <summary>
	/// Модель выходных значений при проверке активности чата.
	/// </summary>
	public class CheckChatActiveOutputDto
	{
		/// <summary>
		/// Признак доступности.
		/// </summary>
		public bool IsChatAccessible { get; set; }
		/// <summary>
		/// Количество активных чатов.
		/// </summary>
		public int ActiveCount { get; set; }
		/// <summary>
		/// Количество неактивных чатов;
		/// </summary>
		public int InActiveCount { get; set; }
	}
}
