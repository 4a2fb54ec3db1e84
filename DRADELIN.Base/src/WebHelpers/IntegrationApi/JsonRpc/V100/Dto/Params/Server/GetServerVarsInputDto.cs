using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Server
{
	/// <summary>
	/// Входной дто для получения переменных на сервере.
	/// </summary>
	public class GetServerVarsInputDto : ICurrentUser
	{
		/// <summary>
		/// Ключи переменных.
		/// </summary>
		public List<string> Keys { get; set; } = new List<string>();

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
