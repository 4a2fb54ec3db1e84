using System.Web;
using DRADELIN.Base.Modules.DtoFactory.Classes;

namespace DRADELIN.Base.Modules.DtoFactory.PaymentOrders
{
    /// <summary>
    /// Обертка для просмотра в GlobalSearch
    /// </summary>
    public class ContextViewPaymentOrderDto : BasePaymentOrderDto
    {
        /// <summary>
        /// Новый объект обертки
        /// </summary>
        /// <param name="item">Платёж</param>
        /// <param name="userProfile">Профиль текущего юзера</param>
        public ContextViewPaymentOrderDto(DRADELIN.Base.PaymentOrders.PaymentOrderItem item, Users.Dto.UserProfileDto userProfile) 
            : base(item, DtoObjectViewType.ContexView, userProfile)
        { 
        }
    }
}
