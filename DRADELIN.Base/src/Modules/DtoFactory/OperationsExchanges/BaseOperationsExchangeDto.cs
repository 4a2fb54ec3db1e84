/*
 * Wraps an operations exchange item in the base view DTO and exposes it as a proxy holding its id,
 * type and name.
 */
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.OperationsExchange;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.OperationsExchanges
{
    class BaseOperationsExchangeDto : BaseObjectViewDto
    {
        public BaseObjectProxy OperationsExchange { get; set; }

        public BaseOperationsExchangeDto(OperationsExchangeItem item, DtoObjectViewType viewType, UserProfileDto userProfile)
            : base(item, viewType, userProfile)
        {
            // The proxy takes the item's Id and BaseObjectName, with the type fixed to
            // OperationsExchange.
            OperationsExchange = new BaseObjectProxy(item.Id, BaseObjectTypes.OperationsExchange, item.BaseObjectName);
        }

    }
}
