namespace DRADELIN.RabbitMq
{
    public enum RabbitMessageProcessingResult
    {
        /// <summary>
        /// Message is processed, acknowledges the message.
        /// </summary>
        Ack = 0,
        /// <summary>
        /// Re and ReSimple are both retry outcomes; CallDelay returns ReSimple while attempts
        /// remain.
        /// </summary>
        Re = 1,
        ReSimple = 2,
        Fail = 3,
    }
}
