using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params
{
	/// <summary>
	/// Входные параметры запроса на валидацию
	/// </summary>
	public class ValidateObjectInputParams : ICurrentUser
	{
		/// <summary>
		/// ID проверяемого объекта
		/// </summary>
		public long ObjectId { get; set; }

		/// <summary>
		/// Передаваемые значения
		/// </summary>
		public Dictionary<string, string> Vals { get; set; } = new Dictionary<string, string>();

		/// <summary>
		/// Код операции
		/// </summary>
		public string OperationCode { get; set; }

		#region ICurrentUser

		/// <inheritdoc cref="ICurrentUser"/>
		[JsonIgnore]
		public string ModuleId { get; set; }

		/// <inheritdoc cref="ICurrentUser"/>
		[JsonIgnore]
		public User CurrentUser { get; set; }

		#endregion ICurrentUser
	}
}
