namespace AtolKassaInteraction.InteractionModel
{
    /// <summary>
    /// Driver error codes.
    /// </summary>
    public static class AtolErrorCodes
    {
        /// <summary>
        /// Shift opened status code.
        /// </summary>
        public static int ShiftOpened { get; } = 83;

        /// <summary>
        /// Success code.
        /// </summary>
        public static int SuccessStatus { get; } = 0;
    }
}
