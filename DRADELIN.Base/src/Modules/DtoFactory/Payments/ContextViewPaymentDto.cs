using DRADELIN.Base.Modules.DtoFactory.Classes;

namespace DRADELIN.Base.Modules.DtoFactory.Payments
{
    /// <summary>
    /// Обертка для просмотра в GlobalSearch
    /// </summary>
    public class ContextViewPaymentDto : BasePaymentDto
    {
        /// <summary>
        /// Новый объект обертки
        /// </summary>
        /// <param name="item">Платёж</param>
        /// <param name="userProfile">Профиль текущего юзера</param>
        public ContextViewPaymentDto(DRADELIN.Base.Payments.PayTask item, Users.Dto.UserProfileDto userProfile) : base(item, DtoObjectViewType.ContexView, userProfile)
        {
        }
    }
}
