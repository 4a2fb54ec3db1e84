using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.PaymentRequests;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.PaymentRequests
{
    /// <summary>
    /// Краткое представление для объекта DRADELIN.Base.PaymentRequests.PaymentRequest
    /// </summary>
    class LiteViewPaymentRequestDto : BasePaymentRequestDto
    {
        /// <summary>
        /// Дефолтный конструктор
        /// </summary>
        /// <param name="item">Заявка на финансирование</param>
        public LiteViewPaymentRequestDto(PaymentRequest item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.LiteView, userProfile)
        { }
    }
}
