using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Images.Dom;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.EventTape
{
	/// <summary>
	/// Входной дто для добавления сообщений в ленту событий для объекта
	/// </summary>
	public class AddMesssageInputDto : ICurrentUser
	{
		/// <summary>
		/// Тип ленты событий
		/// </summary>
		public int EventTapeType { get; set; }
		/// <summary>
		/// Идентификатор объекта
		/// </summary>
		public long BaseObjectId { get; set; }
		/// <summary>
		/// Тип объекта
		/// </summary>
		public BaseObjectTypes BaseObjectType { get; set; }
		/// <summary>
		/// Признак, что сообщение является важным
		/// </summary>
		public bool IsImportant { get; set; }
		/// <summary>
		/// Текст сообщения
		/// </summary>
		public string MessageText { get; set; }
		/// <summary>
		/// Фотографии
		/// </summary>
		public List<XImage> Images { get; set; }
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
