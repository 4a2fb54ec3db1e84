using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using System.Collections.Generic;
using DRADELIN.Base.Users;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.UserProfile
{
	/// <summary>
	/// Параметры для сохранения положения пунктов меню.
	/// </summary>
	public class UpdateLayoutItemsInput : ICurrentUser
	{
		/// <summary>
		/// Список элементов пользовательского меню со слоями.
		/// </summary>
		public List<LayoutItem> LayoutItems { get; set; }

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
