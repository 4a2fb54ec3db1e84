/*
 * A PayTask wrapper built for the primary view. All of its content comes from BasePaymentDto.
 */
using DRADELIN.Base.Modules.DtoFactory.Classes;

namespace DRADELIN.Base.Modules.DtoFactory.Payments
{
    public class PrimaryPaymentDto : BasePaymentDto
    {
        public PrimaryPaymentDto(DRADELIN.Base.Payments.PayTask item, Users.Dto.UserProfileDto userProfile) : base(item, DtoObjectViewType.PrimaryView, userProfile)
        {
        }
    }
}
