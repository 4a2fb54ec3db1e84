using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params
{
	/// <summary>
	/// Входные параметры запроса на получения данных для автокомплита.
	/// </summary>
	public class GetAutoComliteListInputDto : ICurrentUser
	{
		/// <summary>
		/// Шаблон для поиска (подстрока, которая должна быть найдена).
		/// </summary>
		public string Pattern { get; set; } = "";

		/// <summary>
		/// Коды групп клиентов для фильтрации.
		/// </summary>
		public List<string> ClientGroupCodes { get; set; }

		/// <summary>
		/// Список ид исключаемых клиентов.
		/// </summary>
		public List<long> ExcludedClientIds { get; set; }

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
