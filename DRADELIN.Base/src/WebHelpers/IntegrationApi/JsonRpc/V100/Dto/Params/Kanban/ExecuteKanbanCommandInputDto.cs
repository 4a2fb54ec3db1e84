using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Kanban
{
	/// <summary>
	/// Входной дто для выполнения команды с канбан карточкой.
	/// </summary>
	public class ExecuteKanbanCommandInputDto : ICurrentUser
	{
		/// <summary>
		/// Канбан представление.
		/// </summary>
		public string KanbanViewCode { get; set; } = "";

		/// <summary>
		/// Код команды для выполнения.
		/// </summary>
		public string CommandCode { get; set; } = "";

		/// <summary>
		/// Идентификатор объекта.
		/// </summary>
		public long ObjectId { get; set; } = -1;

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
