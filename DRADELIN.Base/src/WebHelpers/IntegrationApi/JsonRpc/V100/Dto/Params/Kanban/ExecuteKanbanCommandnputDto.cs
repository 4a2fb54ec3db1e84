using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Kanban
{
	/// <summary>
	/// Входной дто для выполнения команд с канбан карточками.
	/// </summary>
	public class ExecuteKanbanCommandnputDto : ICurrentUser
	{
		/// <summary>
		/// Канбан представление.
		/// </summary>
		public string KanbanViewCode { get; set; } = "";

		/// <summary>
		/// Команда для выполнения.
		/// </summary>
		public string KanbanCommandCode { get; set; } = "";

		/// <summary>
		/// Идентификатор объекта.
		/// </summary>
		public long ObjectId { get; set; }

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
