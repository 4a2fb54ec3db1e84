namespace SmsService
{
    using System;      
    using System.Runtime.Serialization;

    /// <summary>
    /// Thrown when the exception is due to failing to received the short code when texting the delivery URL
    /// </summary>
    /// <remarks>This exception is different from a regular SmsFailrueException because it can be resolved by waiting and or sending the initial http request in the normal flow.</remarks>
    [Serializable()]
    public class SmsDeliveryFailedException : Exception
    {
        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        public SmsDeliveryFailedCode ErrorCode { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmsDeliveryFailedException"/> class.
        /// </summary>
        public SmsDeliveryFailedException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmsDeliveryFailedException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public SmsDeliveryFailedException(String message)
            : base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmsDeliveryFailedException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public SmsDeliveryFailedException(String message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmsDeliveryFailedException"/> class.
        /// </summary>
        /// <param name="info">The information.</param>
        /// <param name="context">The context.</param>
        protected SmsDeliveryFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Creates and returns a string representation of the current exception.
        /// </summary>
        /// <returns>
        /// A string representation of the current exception.
        /// </returns>
        public override String ToString()
        {
            // The code is placed ahead of the base text, so it is shown even where only the first
            // line of a logged exception is read. No constructor here sets ErrorCode, so unless a
            // caller assigns it, the default value of its type is printed. The base text still
            // carries the message, inner exception and stack trace.
            return string.Format("Code: {0}, {1}", this.ErrorCode, base.ToString());
        }
    }
}
