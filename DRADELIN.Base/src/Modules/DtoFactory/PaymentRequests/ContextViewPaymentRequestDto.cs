using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.PaymentRequests;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.PaymentRequests
{
    /// <summary>
    /// Контекстное представление для объекта DRADELIN.Base.PaymentRequests.PaymentRequest
    /// </summary>
    class ContextViewPaymentRequestDto : BasePaymentRequestDto
    {
        /// <summary>
        /// Конструктор для контекстного представления модели объекта в виде Dto
        /// </summary>
        /// <param name="item">Заявка на финансирование</param>
        public ContextViewPaymentRequestDto(PaymentRequest item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.ContexView, userProfile)
        { }
    }
}
