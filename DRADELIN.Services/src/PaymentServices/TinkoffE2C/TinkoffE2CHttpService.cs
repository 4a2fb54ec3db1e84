/*
 * JSON reply models for a Tinkoff E2C HTTP service. ResultResponse carries Success, ErrorCode,
 * Message and Details, and subclasses add session, payment, customer and card-adding fields. Card
 * and client info models sit alongside. String properties start as "", so a field missing from the
 * JSON reads as empty rather than null.
 */
namespace DRADELIN.Services.PaymentServices.TinkoffE2C
{
    using System.Collections.Generic;
    using DRADELIN.Base.Common.Utils.Json;



    /// <summary>
    /// Inherits Status, PaymentStatus and the other session fields, plus the ResultResponse fields,
    /// and adds the returned-payment details.
    /// </summary>
    public class PaymentResultRespone : InitSessionResultRespone
    {
        public string Description { get; set; } = "";

        public string ReturnedDate { get; set; } = "";

        public string ReturnedUserFio { get; set; } = "";

        /// <summary>
        /// Starts as an empty list, so it is never null unless the JSON sets it to null.
        /// </summary>
        public List<long> ReturnedOperations { get; set; } = new List<long>();

        public long ReturnedUserId { get; set; }
    }

    public class InitSessionResultRespone : ResultResponse
    {
        public int Amount { get; set; }

        /// <summary>
        /// Has no setter; it is recomputed from Status on every read.
        /// </summary>
        public PaymentStatuses PaymentStatus { get { return Utils.GetPaymentSatus(Status); } }

        public string CustomerKey { get; set; } = "";

        public string TerminalKey { get; set; } = "";

        public string OrderId { get; set; } = "";

        public string PaymentId { get; set; } = "";

        public string Status { get; set; } = "";
    }

    public class AddCardResultRespone : ResultResponse
    {
        public string CustomerKey { get; set; } = "";

        public string TerminalKey { get; set; } = "";

        public string RequestKey { get; set; } = "";

        public string PaymentURL { get; set; } = "";
    }

    public class CardInfo
    {
        public string Pan { get; set; } = "";

        public string CardId { get; set; } = "";

        public string Status { get; set; } = "";

        public string RebillId { get; set; } = "";

        public string ExpDate { get; set; } = "";

        public int CardType { get; set; }

        /// <summary>
        /// Returns Pan, including "" when Pan is empty. Only a null Pan falls back to the object's
        /// default text, which is the type name.
        /// </summary>
        public override string ToString()
        {
            if (Pan == null)
            {
                return base.ToString();
            }

            return Pan;
        }
    }

    public class AddCustomerResultRespone : ResultResponse
    {
        public string CustomerKey { get; set; } = "";

        public string TerminalKey { get; set; } = "";
    }

    public class ClientInfo
    {
        public string CustomerKey { get; set; } = "";

        public string Phone { get; set; } = "";

        public string Email { get; set; } = "";

        public long XCoreId { get; set; }
    }

    public class ResultResponse
    {
        public bool Success { get; set; }

        public string ErrorCode { get; set; } = "";

        public string Message { get; set; } = "";

        public string Details { get; set; } = "";
    }
}
