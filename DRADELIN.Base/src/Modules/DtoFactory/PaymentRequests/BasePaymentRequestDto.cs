/*
 * Base DTO for payment requests: after the common base setup, it stores a proxy reference built
 * from the request's id, its name and the PaymentRequest object type.
 */
using DRADELIN.Base.PaymentRequests;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Common.BaseObjects;

namespace DRADELIN.Base.Modules.DtoFactory.PaymentRequests
{
    class BasePaymentRequestDto : BaseObjectViewDto
    {
        public BaseObjectProxy PaymentRequest { get; set; }

        public BasePaymentRequestDto(PaymentRequest item, DtoObjectViewType viewType, UserProfileDto userProfile) : base(item, viewType, userProfile)
        {
            PaymentRequest = new BaseObjectProxy(item.Id, BaseObjectTypes.PaymentRequest, item.BaseObjectName);
        }
    }
}
