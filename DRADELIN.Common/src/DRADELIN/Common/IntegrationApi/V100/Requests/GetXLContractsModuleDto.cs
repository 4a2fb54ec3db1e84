/*
 * Binds the GetXLContractsModule API method to its DTO types: the factory requests contracts under
 * that method name and exposes them through IBaseContractDtoItemsFactory, and the response carries
 * the contract items plus a total count.
 */
namespace DRADELIN.Common.IntegrationApi.V100.Requests
{
    using System.Collections.Generic;
    using System.Linq;
    using Tortalor.Aquilon2.Core;
    using Newtonsoft.Json;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Core;
    using DRADELIN.Base.Contracts;
    using DRADELIN.Common.Contracts;
    using DRADELIN.Common.IntegrationApi.V100.Dto;

    /// <summary>
    /// Фабрика для получения списка договоров X-Leasing
    /// </summary>
    public class XLContractModuleDtoItemsFactory : CoreDtoItemDefaultFactory<XLContractModuleDto, GetXLContractsModuleResponceDto>, IBaseContractDtoItemsFactory
    {
        /// <summary>
        /// Имя api-метода
        /// </summary>
        protected override string ApiMethodName { get; } = "GetXLContractsModule";

        /// <summary>
        /// Explicit interface implementation that forwards to the base factory's typed GetByFilter,
        /// so callers holding only IBaseContractDtoItemsFactory receive the contracts as
        /// BaseContractModuleDto items.
        /// </summary>
        IEnumerable<BaseContractModuleDto> IBaseContractDtoItemsFactory.GetByFilter(Query filter, string moduleId)
        {
            return GetByFilter(filter, moduleId);
        }

        /// <summary>
        /// Same forwarding for a single contract; filter and moduleId pass through unchanged.
        /// </summary>
        BaseContractModuleDto IBaseContractDtoItemsFactory.GetById(Query filter, string moduleId)
        {
            return GetById(filter, moduleId);
        }
    }

    /// <summary>
    /// Выходные параметры для запроса списка договоров
    /// </summary>
    public class GetXLContractsModuleResponceDto : IBaseObjectsApiResponce<XLContractModuleDto>
    {
        /// <summary>
        /// Список договоров
        /// </summary>
        [JsonProperty("Contracts")]
        public List<XLContractModuleDto> Items
        {
            // Returns the backing list itself, not a copy, so changes made through it change the
            // response.
            get { return _contracts; }
            set
            {
                // Assigning copies the items into the one backing list instead of replacing it; a
                // null value leaves the list empty rather than null.
                _contracts.Clear();
                _contracts.AddRange(value ?? Enumerable.Empty<XLContractModuleDto>());
            }
        }

        /// <summary>
        /// Общее количество договоров
        /// </summary>
        public long TotalCount { get; set; }

        /// <summary>
        /// Хранилище договоров для предотвращения переопределения свойства
        /// </summary>
        [JsonIgnore]
        private readonly List<XLContractModuleDto> _contracts = new List<XLContractModuleDto>();
    }
}
