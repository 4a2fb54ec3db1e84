/*
 * Looks up a payment order's state by id as a nullable value, and sends a vehicle fine's payment
 * order for a user id.
 */
using DRADELIN.Base.PaymentOrders;
using DRADELIN.Base.VehicleFines;

namespace DRADELIN.Base.Integration.PaymentOrders
{
    //интерфейс на проверку/отправку ПП (произвольные специфичные реализации)
    public interface IPaymentOrderService
    {
        PaymentOrderStates? GetPaymentState(string paymentId);

        void SendForPayment(VehicleFine fine, PaymentOrderItem payOrder, long userId);
    }
}
