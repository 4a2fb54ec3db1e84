using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;

namespace DRADELIN.Base.Modules.DtoFactory.PaymentOrders
{
    /// <summary>
    /// Common base for payment order cards; every view type also gets a link to the payment.
    /// </summary>
    public class BasePaymentOrderDto : BaseObjectViewDto
    {
        public BaseObjectProxy Payment { get; set; }

        public BasePaymentOrderDto(DRADELIN.Base.PaymentOrders.PaymentOrderItem item, DtoObjectViewType viewType, Users.Dto.UserProfileDto userProfile)
            : base(item, viewType, userProfile)
        {
            // The proxy takes the order's own Id and name, tagged with the PaymentOrder object type.
            Payment = new BaseObjectProxy(item.Id, BaseObjectTypes.PaymentOrder, item.BaseObjectName);
        }
    }
}
