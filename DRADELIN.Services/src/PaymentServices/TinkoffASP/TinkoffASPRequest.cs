/*
 * Request shapes for card-payment operations, each deriving from TinkoffASPRequest: charging a
 * saved card by payment and rebill ids, reading or cancelling a payment, opening a payment
 * session, registering a customer and listing cards.
 */
using DRADELIN.Services.PaymentServices.TinkoffE2C;

namespace DRADELIN.Services.PaymentServices.TinkoffASP
{
    public class ChargeRequest : TinkoffASPRequest
    {
        public long PaymentId { get; set; }
        public long RebillId { get; set; }
    }
    public class GetStateRequest : TinkoffASPRequest
    {
        public long PaymentId { get; set; }
    }

    public class CancelPaymentRequest : TinkoffASPRequest
    {
        public long PaymentId { get; set; }
        public int Amount { get; set; }

        public ReceiptObject Receipt { get; set; }
    }
    public class InitSessionRequest : TinkoffASPRequest
    {
        public string OrderId { get; set; } = "";
        public int Amount { get; set; }
        /// <summary>
        /// Язык платежной формы: ru — форма оплаты на русском языке; en — платежная форма на английском языке
        /// </summary>
        public string Language { get; set; } = "ru";
        public string Recurrent { get; set; } = "";
        public string Description { get; set; } = "";

        public string NotificationURL { get; set; } = "";

        /// <summary>
        /// Receipt has no initializer, unlike the string fields above, so it stays null until a
        /// caller sets it.
        /// </summary>
        public ReceiptObject Receipt { get; set; }
    }
    public class AddCustomerRequest : TinkoffASPRequest
    {
        public string Phone { get; set; } = "";
        public string Email { get; set; } = "";
    }
    /// <summary>
    /// Adds no members, so it carries exactly the fields of AddCustomerRequest.
    /// </summary>
    public class AddCustomerRequestWithMail : AddCustomerRequest
    {
    }

    public class GetCardListRequest : TinkoffASPRequest
    {
    }
}
