using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using DRADELIN.Base.Notifications;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Notifications
{
	/// <summary>
	/// Модель заголовка группы дашборда оповещений
	/// </summary>
	public class NotificationGroupCountDto
	{

		/// <summary>
		/// Текущее количество
		/// </summary>
		public int Count { get; set; }
		/// <summary>
		/// Количество по которому будет создано оповещение о том, что появились новые объекты
		/// </summary>
		public int NewCount { get; set; }
		/// <summary>
		/// Текущие ИДы, без учета новых
		/// </summary>
		[JsonIgnore]
		public List<long> CurrentObjectsIds { get; set; }
		/// <summary>
		/// Новые объекты, которые вошли в дашборд, после сброса(очистки)
		/// </summary>
		[JsonIgnore]
		public List<long> NewItems { get; set; }
		/// <summary>
		/// Заголовок
		/// </summary>
		public string GroupTitle { get; set; } = "";

		/// <summary>
		/// Тип
		/// </summary>
		public NotificationGroupTypes GroupType { get; set; } = NotificationGroupTypes.Unknown;

		/// <summary>
		/// newIds must not be null. The first call only records a baseline, so nothing counts as
		/// new until CurrentObjectsIds exists.
		/// </summary>
		public void SetNewObjects(List<long> newIds)
		{
			if (CurrentObjectsIds != null)
			{
				if(NewItems == null)
					NewItems = new List<long>();
				// Drop remembered new ids that have left the group. The loop walks a copy so that
				// items can be removed while iterating.
				foreach (var item in NewItems.ToList())
				{
					if (!newIds.Contains(item))
						NewItems.Remove(item);
				}
				NewCount = NewItems.Count;
				foreach (var newObjectId in newIds)
				{
					bool isChanged = false;
					// An id counts as new only if the previous snapshot lacked it. Example:
					// current {1,2}, newIds {2,3} gives NewItems {3}, NewCount 1, Count 2.
					if (!CurrentObjectsIds.Contains(newObjectId))
					{
						NewItems.Add(newObjectId);
						isChanged = true;
					}

					if (isChanged)
					{
						NewCount = NewItems.Count;
					}
				}
			}

			// Stores the caller's list itself as the next baseline.
			CurrentObjectsIds = newIds;
			Count = newIds.Count;


		}
	}
}
