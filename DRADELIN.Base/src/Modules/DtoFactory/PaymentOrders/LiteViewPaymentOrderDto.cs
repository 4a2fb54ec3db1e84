using System.Web;
using DRADELIN.Base.Modules.DtoFactory.Classes;

namespace DRADELIN.Base.Modules.DtoFactory.PaymentOrders
{
    /// <summary>
    /// Обертка для просмотра в lite-view
    /// </summary>
    public class LiteViewPaymentOrderDto : BasePaymentOrderDto
    {
        /// <summary>
        /// Новый объект обертки
        /// </summary>
        /// <param name="item">Платёждка</param>
        /// <param name="userProfile">Профиль текущего юзера</param>
        public LiteViewPaymentOrderDto(DRADELIN.Base.PaymentOrders.PaymentOrderItem item, Users.Dto.UserProfileDto userProfile) 
            : base(item, DtoObjectViewType.LiteView, userProfile)
        { 
        }
    }
}
