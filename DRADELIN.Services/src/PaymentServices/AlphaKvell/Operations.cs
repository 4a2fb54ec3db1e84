/*
 * String values for the operation field; ProcessPayment sends Terminal.
 */
namespace DRADELIN.Services.PaymentServices.AlphaKvell
{
    public class Operations
    {
        
        public static string Acquiring { get; } = "acquiring";
        public static string Terminal { get; } = "terminal";
    }
}
