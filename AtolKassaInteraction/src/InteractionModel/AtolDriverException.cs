/*
 * Raised by ThrowCurrentError and ThrowCurrentErrorAsync, carrying the driver's current error code
 * and description.
 */
namespace AtolKassaInteraction.InteractionModel
{
    using BaseKassaInteraction.Model;

    public class AtolDriverException : DriverException
    {
        public AtolDriverException(DriverError error) : base(error.Code, error.Description)
        {
        }
    }
}
