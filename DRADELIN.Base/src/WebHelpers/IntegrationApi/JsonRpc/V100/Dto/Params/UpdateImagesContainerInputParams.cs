using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Images.Dom;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params
{
	/// <summary>
	/// Входные параметры запроса на обновление изображений
	/// </summary>
	public class UpdateImagesContainerInputParams : ICurrentUser
	{
		/// <summary>
		/// Идентификатор объекта
		/// </summary>
		public long ObjectId { get; set; }

		/// <summary>
		/// Тип базового объекта
		/// </summary>
		public BaseObjectTypes BaseObjectType { get; set; }

		/// <summary>
		/// Контейнер изображений
		/// </summary>
		public XImagesContainer Images { get; set; }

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
