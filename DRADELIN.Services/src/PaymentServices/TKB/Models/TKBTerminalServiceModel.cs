/*
 * JSON request and response shapes for the TKB endpoints that TKBTerminalService calls: a credit
 * request carrying an amount and a card number, and a state query by ExtID whose reply carries
 * OrderInfo and ErrorInfo.
 */
namespace DRADELIN.Services.PaymentServices.TKB.Models
{
    using System;

    public class CardInfo
    {
        public string CardNumber { get; set; }
    }

    public class ErrorInfo
    {
        public long ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class OrderInfo
    {
        public string ExtId { get; set; }       
        public long OrderID { get; set; }
        /// <summary>
        /// TKBTerminalService casts this to PaymentState to decide whether to keep polling, fail or
        /// finish.
        /// </summary>
        public int State { get; set; }        
        public string StateDescription { get; set; }
        public string Type { get; set; }
        public long Amount { get; set; }
        public DateTime DateTime { get; set; }
        public DateTime StateUpdateDateTime { get; set; }
        public string ARN { get; set; }
    }

    public class PaymentRequest
    {        
        public string ExtId { get; set; }
        /// <summary>
        /// Filled unchanged from the service's amounInKop argument.
        /// </summary>
        public long Amount { get; set; }
        public string Description { get; set; }
        public CardInfo CardInfo { get; set; }
    }

    public class PaymentResponse
    {
        public string ExtId { get; set; }
        public long OrderId { get; set; }
    }

    public class PaymentStatusRequest
    {
        public string ExtID { get; set; }
    }

    public class PaymentStatusResponse
    {
        public OrderInfo OrderInfo { get; set; }
        public ErrorInfo ErrorInfo { get; set; }
    }
}
