using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using DRADELIN.Base.Common.BaseObjects;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Locking
{
	/// <summary>
	/// Входной дто для попытки снять блокировку с объекта.
	/// </summary>
	public class ReleaseObjectInputDto : ICurrentUser
	{
		/// <summary>
		/// Тип блокируемого объекта.
		/// </summary>
		public BaseObjectTypes LockedObjectType { get; set; }

		/// <summary>
		/// Идентификатор блокируемого объекта.
		/// </summary>
		public long LockedObjectId { get; set; }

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
