namespace AtolKassaInteraction.InteractionModel
{
    using BaseKassaInteraction.Model;

    /// <summary>
    /// Atol driver error extensions.
    /// </summary>
    public static class AtolErrorExtensions
    {
        /// <summary>
        /// Checks that shift is opened.
        /// </summary>
        /// <param name="instance">Error instance.</param>
        /// <returns>TRUE if shift opened. FALSE otherwise.</returns>
        public static bool IsShiftOpened(this DriverError instance) => AtolErrorCodes.ShiftOpened == instance.Code;
    }
}
