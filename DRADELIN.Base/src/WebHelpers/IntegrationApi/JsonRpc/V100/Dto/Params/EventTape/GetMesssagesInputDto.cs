using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Events;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.EventTape
{
	/// <summary>
	/// Входной дто для получения сообщений ленты событий для объекта
	/// </summary>
	public class GetMesssagesInputDto : ICurrentUser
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
		/// Типы событий для фильтра
		/// </summary>
		public List<AggregatedEventType> EventTypesFilter { get; set; }
		/// <summary>
		/// Идентификатор разделителя последнего сообщения в списке
		/// </summary>
		public long LastEventId { get; set; }
		/// <summary>
		/// Направление поиска. Если направление поиска вниз, то будут получены следующие за разделителем (те, что ниже - более поздние), иначе предыдущие согласно размеру страницы
		/// </summary>
		public int SeekDirection { get; set; }
		/// <summary>
		/// Размер страницы
		/// </summary>
		public int? PageSize { get; set; }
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
