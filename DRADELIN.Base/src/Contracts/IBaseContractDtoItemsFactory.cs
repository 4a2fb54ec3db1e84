/*
 * Reads contract DTOs for a module id, either as a filtered sequence or as a single item.
 */
using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;

namespace DRADELIN.Base.Contracts
{
    public interface IBaseContractDtoItemsFactory
    {
        IEnumerable<BaseContractModuleDto> GetByFilter(Query filter, string moduleId);

        BaseContractModuleDto GetById(Query filter, string moduleId);
    }
}
