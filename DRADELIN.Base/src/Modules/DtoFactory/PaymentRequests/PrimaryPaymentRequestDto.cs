using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.PaymentRequests;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.PaymentRequests
{
    /// <summary>
    /// Первичное представление для объекта DRADELIN.Base.PaymentRequests.PaymentRequest
    /// </summary>
    class PrimaryPaymentRequestDto : BasePaymentRequestDto
    {
        /// <summary>
        /// Дефолтный конструктор
        /// </summary>
        /// <param name="item">Заявка на финансирование</param>
        public PrimaryPaymentRequestDto(PaymentRequest item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.PrimaryView, userProfile)
        { }
    }
}
