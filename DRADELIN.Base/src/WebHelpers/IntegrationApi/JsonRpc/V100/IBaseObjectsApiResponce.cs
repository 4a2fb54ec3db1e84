/*
 * Returns a list of T items together with a separate long TotalCount, which is not derived from
 * the items list.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    public interface IBaseObjectsApiResponce<T>
    {
        /// <summary>
        /// Полученные объекты
        /// </summary>
        List<T> Items { get; }

        long TotalCount { get; }
    }
}
