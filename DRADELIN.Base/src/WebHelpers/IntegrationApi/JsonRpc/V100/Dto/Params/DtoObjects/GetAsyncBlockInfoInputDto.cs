using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using DRADELIN.Base.Common.BaseObjects;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.DtoObjects
{
	/// <summary>
	/// Входной дто для получения Dto объекта.
	/// </summary>
	public class GetAsyncBlockInfoInputDto : ICurrentUser
	{
		/// <summary>
		/// Идентификатор объекта.
		/// </summary>
		public long BaseObjectId { get; set; }

		/// <summary>
		/// Тип объекта.
		/// </summary>
		public BaseObjectTypes BaseObjectType { get; set; }

		/// <summary>
		/// Код асинхронного блока.
		/// </summary>
		public string BlockCode { get; set; }

		/// <summary>
		/// Фильтр.
		/// </summary>
		public Dictionary<string, string> Filter { get; set; }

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
