using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using DRADELIN.Base.Common.BaseObjects;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Notifications
{
	/// <summary>
	/// Входные праметры для запроса оповещений по определенному объекту
	/// </summary>
	public class GetNotificationsForObjectParams : ICurrentUser
	{

		/// <summary>
		/// Id объекта
		/// </summary>
		public long ObjectId { get; set; }

		/// <summary>
		/// Тип объекта
		/// </summary>
		public BaseObjectTypes ObjectType { get; set; }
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
