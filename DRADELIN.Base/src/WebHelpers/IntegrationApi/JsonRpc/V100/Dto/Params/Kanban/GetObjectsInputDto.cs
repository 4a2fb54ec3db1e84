using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Kanban
{
	/// <summary>
	/// Входной дто для получения канбан карточек согласно параметрам для фильтрации.
	/// </summary>
	public class GetObjectsInputDto : ICurrentUser
	{
		/// <summary>
		/// Канбан представление.
		/// </summary>
		public string KanbanViewCode { get; set; } = "";

		/// <summary>
		/// Параметры для фильтрации результатов.
		/// </summary>
		public Dictionary<string, string> Filter { get; set; }

		#region ICurrentUser
		/// <inheritdoc cref="ICurrentUser"/>
		[JsonIgnore]
		public string ModuleId { get; set; }

		/// <inheritdoc cref="ICurrentUser"/>
		[JsonIgnore]
		public User CurrentUser { get; set; }
		#endregion
	}
}
