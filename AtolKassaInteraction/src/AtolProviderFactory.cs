namespace AtolKassaInteraction
{
    using System;
    using System.Threading.Tasks;

    using BaseKassaInteraction.Model;

    /// <summary>
    /// The provider factory.
    /// </summary>
    public class AtolProviderFactory
    {
        /// <summary>
        /// The instance.
        /// </summary>
        private static AtolProviderFactory _instance;

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static AtolProviderFactory Instance => _instance ?? (_instance = new AtolProviderFactory());

        /// <summary>
        /// Initializes a new instance of the <see cref="AtolProviderFactory"/> class.
        /// </summary>
        private AtolProviderFactory()
        {
        }

        /// <summary>
        /// Creates instance.
        /// </summary>
        /// <param name="onError">
        /// The on error handler.
        /// </param>
        /// <param name="onNotClosed">
        /// The on not closed handler.
        /// </param>
        /// <param name="onNotPrinted">
        /// The on not printed handler.
        /// </param>
        /// <param name="onCancellationFailed">
        /// The on cancellation failed handler.
        /// </param>
        /// <param name="onPrintFailed">
        /// The on print failed handler.
        /// </param>
        /// <returns>
        /// The <see cref="AtolKassaInteroper"/>.
        /// </returns>
        public AtolKassaInteroper CreateInstance(
            Func<DriverError, Task<OperationCommand>> onError,
            Func<DriverError, Task<OperationCommand>> onNotClosed,
            Func<DriverError, Task<OperationCommand>> onNotPrinted,
            Func<DriverError, Task<OperationCommand>> onCancellationFailed,
            Func<DriverError, Task<OperationCommand>> onPrintFailed)
        {
            // The connector is created before the try block so that it can be disposed of if
            // setting up the handlers throws.
            var instance = new AtolKassaInteroper();
            try
            {
                instance.InitHnadlers(onError, onNotClosed, onNotPrinted, onCancellationFailed, onPrintFailed);
            }
            catch
            {
                // On any failure while setting up the handlers, the connector is released here,
                // because the caller never receives it and could not dispose of it.
                instance.Dispose();

                // A bare rethrow passes on the original exception with its stack trace intact.
                throw;
            }

            // Only a connector whose handlers are all set is returned, and the caller then owns it
            // and must dispose of it.
            return instance;
        }
    }
}
