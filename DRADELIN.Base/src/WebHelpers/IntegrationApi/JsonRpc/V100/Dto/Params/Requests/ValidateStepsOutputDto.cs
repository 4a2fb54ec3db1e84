using System.Collections.Generic;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Requests
{
	/// <summary>
	/// Выходной дто для валидации шагов.
	/// </summary>
	public class ValidateStepsOutputDto
	{
		/// <summary>
		/// Признак, что все данные корректны.
		/// </summary>
		public bool FullValid { get; set; }

		/// <summary>
		/// Описание ошибки.
		/// </summary>
		// ReSharper disable once IdentifierTypo
		public string ErrorMessage { get; set; } = "";

		/// <summary>
		/// Список полей с ошибками.
		/// </summary>
		public List<string> ErrorFieldCodes { get; set; } = new List<string>();
	}
}
