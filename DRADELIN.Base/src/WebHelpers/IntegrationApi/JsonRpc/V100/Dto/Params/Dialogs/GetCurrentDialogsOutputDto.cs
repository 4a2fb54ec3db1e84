using System.Collections.Generic;
using DRADELIN.Base.Chat;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Dialogs
{
	/// <summary>
	/// Выходной дто для получения текущих диалогов.
	/// </summary>
	public class GetCurrentDialogsOutputDto
	{
		/// <summary>
		/// MyDialogs and OtherDialogs have no initializer, so either may be null.
		/// </summary>
		public List<ChatDialogInfoDto> MyDialogs { get; set; }

		public List<ChatDialogInfoDto> OtherDialogs { get; set; }
	}
}
