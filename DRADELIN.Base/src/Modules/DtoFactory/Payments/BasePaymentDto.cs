/*
 * Wraps a payment task in a view DTO: the base receives the task, view type and profile, and
 * Payment exposes it as a proxy.
 */
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Modules.DtoFactory.Classes;

namespace DRADELIN.Base.Modules.DtoFactory.Payments
{
    public class BasePaymentDto : BaseObjectViewDto
    {
        public BaseObjectProxy Payment { get; set; }


        public BasePaymentDto(DRADELIN.Base.Payments.PayTask item, DtoObjectViewType viewType, DRADELIN.Base.Users.Dto.UserProfileDto userProfile) :
            base(item, viewType, userProfile)
        {
            // Built from the task's own Id and name, tagged as the Payment type.
            Payment = new BaseObjectProxy(item.Id, BaseObjectTypes.Payment, item.BaseObjectName);
        }
    }
}
