/*
 * Converts a Query to and from the flat request object used by the JSON-RPC API, so that a filter
 * built on one side can be sent as text and rebuilt on the other. Filter and sort conditions are
 * sent as JSON strings. Both directions use the same Config.JsonDateFormatSettings, so dates keep
 * one format through the round trip.
 */
using System;
using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Core;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc
{
    public static class QueryExtention
    {
        public static GetCoreModuleObjectsDtoRequest ToDtoRequest(this Query filter)
        {
            // TopSize is read from the sort manager, and RestoreQuery applies it back through Top.
            return new GetCoreModuleObjectsDtoRequest
            {
                FMConditionsStr = JsonExtension.Serialize(filter.GetFilterManager().Conditions, Config.JsonDateFormatSettings),
                SMConditionsStr = JsonExtension.Serialize(filter.GetSortManager().Conditions, Config.JsonDateFormatSettings),
                PageSize = filter.PageSize,
                PageNumber = filter.PageNumber,
                TopSize = filter.GetSortManager().Top
            };
        }

        public static Query RestoreQuery<T>(this GetCoreModuleObjectsDtoRequest parameters, DefaultCoreItemsFactory<T> factory) where T : CoreValues
        {
            var query = factory.CreateNewFilter();
            // A null or empty string leaves the conditions that the factory put on the new filter
            // unchanged.
            if (!String.IsNullOrEmpty(parameters.FMConditionsStr))
            {
                query.GetFilterManager().Conditions = JsonExtension.Deserialize<List<SearchCondition>>(parameters.FMConditionsStr, Config.JsonDateFormatSettings);
            }
            if (!String.IsNullOrEmpty(parameters.SMConditionsStr))
            {
                query.GetSortManager().Conditions = JsonExtension.Deserialize<List<SortCondition>>(parameters.SMConditionsStr, Config.JsonDateFormatSettings);
            }      
            query.PageNumber = parameters.PageNumber;
            query.PageSize = parameters.PageSize;
            // Top is applied last and returns the query to use, so its result replaces the local
            // variable.
            if (parameters.TopSize.HasValue)
            {
                query = query.Top(parameters.TopSize.Value);
            }
            return query;
        }
    }
}
