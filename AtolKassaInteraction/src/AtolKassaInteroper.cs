namespace AtolKassaInteraction
{
    using AtolKassaInteraction.InteractionModel;
    using BaseKassaInteraction;
    using BaseKassaInteraction.Model;
    using BaseKassaInteraction.Model.Checks;
    using BaseKassaInteraction.Model.CashOperations;
    using System;
    using System.Threading.Tasks;
    using DRADELIN.Base.Common.Utils.Providers;
    using DRADELIN.Base.Common.Utils.Synchronisation;

    /// <summary>
    /// Atol Kassa Interaction Service.
    /// </summary>
    public class AtolKassaInteroper : IAsyncRfKassaInteroper, IDisposable, ISingleActionSupport
    {
        /// <summary>
        /// Atol driver instance.
        /// </summary>
        private AtolDriver Driver { get; } = new AtolDriver();

        /// <summary>
        /// Opeartor info.
        /// </summary>
        private Operator Operator { get; set; }

        /// <summary>
        /// Current operation name.
        /// </summary>
        public string CurrentOperation { get; private set; }

        /// <summary>
        /// Object of lock.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The constructor is internal. Instances are created inside this assembly and must get
        /// handlers and an operator before any cash register operation.
        /// </summary>
        internal AtolKassaInteroper()
        {

        }

        #region Handlers

        /// <summary>
        /// Error handler.
        /// </summary>
        private Func<DriverError, Task<OperationCommand>> OnError { get; set; }

        /// <summary>
        /// Not closed handler.
        /// </summary>
        private Func<DriverError, Task<OperationCommand>> OnNotClosed { get; set; }

        /// <summary>
        /// Not printed handler.
        /// </summary>
        private Func<DriverError, Task<OperationCommand>> OnNotPrinted { get; set; }

        /// <summary>
        /// Cancellation failed handler.
        /// </summary>
        private Func<DriverError, Task<OperationCommand>> OnCancellationFailed { get; set; }

        /// <summary>
        /// Print failed handler.
        /// </summary>
        private Func<DriverError, Task<OperationCommand>> OnPrintFailed { get; set; }

        /// <summary>
        /// Initializes handlers for driver errors.
        /// </summary>
        /// <param name="onError">Error handler.</param>
        /// <param name="onNotClosed">Not closed handler.</param>
        /// <param name="onNotPrinted">Not printed handler.</param>
        /// <param name="onCancellationFailed">Cancellation failed handler.</param>
        /// <param name="onPrintFailed">Print failed handler.</param>
        /// <exception cref="ArgumentNullException">Onne of the paramters is null.</exception>
        internal void InitHnadlers(
            Func<DriverError, Task<OperationCommand>> onError,
            Func<DriverError, Task<OperationCommand>> onNotClosed,
            Func<DriverError, Task<OperationCommand>> onNotPrinted,
            Func<DriverError, Task<OperationCommand>> onCancellationFailed,
            Func<DriverError, Task<OperationCommand>> onPrintFailed)
        {
            // Handler setup takes the same single-operation lock, so it fails with
            // OperationInProgressException while another operation is running.
            using (StartOperation(nameof(InitHnadlers)))
            {
                // OnError is assigned without a null check and is not part of the state
                // validation, so it may stay null.
                OnError = onError;
                // A null argument throws partway through, after the earlier handlers have been
                // assigned. The lock is still released by the using block.
                OnNotClosed = onNotClosed ?? throw new ArgumentNullException(nameof(onNotClosed));
                OnNotPrinted = onNotPrinted ?? throw new ArgumentNullException(nameof(onNotPrinted));
                OnCancellationFailed = onCancellationFailed ?? throw new ArgumentNullException(nameof(onCancellationFailed));
                OnPrintFailed = onPrintFailed ?? throw new ArgumentNullException(nameof(onPrintFailed));
            }
        }

        #endregion

        /// <summary>
        /// Ensures that services is ready for operation.
        /// </summary>
        /// <exception cref="InvalidOperationException">If state is not valid throws this exception.</exception>
        private void ValidateState()
        {
            // Every cash register operation requires an operator and all four non-error handlers.
            // SetOperatorAsync and InitHnadlers must both run first.
            if(Driver == null
                || Operator == null 
                || OnNotClosed == null 
                || OnNotPrinted == null 
                || OnCancellationFailed == null 
                || OnPrintFailed == null)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Opens session.
        /// </summary>
        /// <returns>Operation result.</returns>
        public async Task<OperationResult> OpenKassaSessionAsync()
        {
            // Validation runs before the lock is taken, so an invalid state throws without marking
            // an operation in progress.
            ValidateState();

            using (StartOperation(nameof(OpenKassaSessionAsync)))
            {
                // The connection is established and the operator is set on every call, before the
                // shift command, so a dropped connection or a changed operator is applied again.
                await Driver.EstablishConnectionAsync();
                await Driver.SetOperatorAsync(Operator);
                // Shift opening does not receive the cancellation-failed handler. Only check
                // creation uses it.
                var checkResult = await Driver.OpenShiftAsync(OnError, OnNotClosed, OnNotPrinted, OnPrintFailed);

                return checkResult.ToOperationResult();
            }
        }

        /// <summary>
        /// Closes session.
        /// </summary>
        /// <returns>Operation result.</returns>
        public async Task<OperationResult> CloseKassaSessionAsync()
        {
            ValidateState();

            using (StartOperation(nameof(CloseKassaSessionAsync)))
            {
                await Driver.EstablishConnectionAsync();
                await Driver.SetOperatorAsync(Operator);
                var checkResult = await Driver.CloseShiftAsync(OnError, OnNotClosed, OnNotPrinted, OnPrintFailed);

                return checkResult.ToOperationResult();
            }
        }

        /// <summary>
        /// Creates check.
        /// </summary>
        /// <param name="checkOperation">Check operation.</param>
        /// <returns>Operation Result.</returns>
        public async Task<OperationResult> CreateCheckAsync(CheckOperation checkOperation)
        {
            ValidateState();

            using (StartOperation(nameof(CreateCheckAsync)))
            {
                await Driver.EstablishConnectionAsync();
                await Driver.SetOperatorAsync(Operator);
                // Check creation is the only operation given all five handlers.
                var checkResult = await Driver.CreateCheckAsync(
                    checkOperation,
                    OnError,
                    OnNotClosed,
                    OnNotPrinted,
                    OnCancellationFailed,
                    OnPrintFailed);

                return checkResult.ToOperationResult();
            }
        }

        /// <summary>
        /// Creates Cash.
        /// </summary>
        /// <param name="cashOperation">Cash operation.</param>
        /// <returns>Operation Result.</returns>
        public async Task<OperationResult> CreateCashAsync(CashOperation cashOperation)
        {
            ValidateState();

            using (StartOperation(nameof(CreateCashAsync)))
            {
                await Driver.EstablishConnectionAsync();
                await Driver.SetOperatorAsync(Operator);
                // Cash operations get no handlers, so driver failures reach the caller as
                // exceptions. Success is returned only if no exception is thrown.
                await Driver.ProcessCashAsync(cashOperation);

                return OperationResult.Done;
            }
        }

        /// <summary>
        /// Sets operator data.
        /// </summary>
        /// <param name="operator">Operator.</param>
        /// <returns>Operation Result.</returns>
        public async Task<OperationResult> SetOperatorAsync(Operator @operator)
        {
            // Setting the operator does not call ValidateState, because it is one of the steps
            // that makes the state valid.
            using (StartOperation(nameof(SetOperatorAsync)))
            {
                // The operator is stored only. It is sent to the driver at the start of each later
                // operation.
                Operator = @operator ?? throw new ArgumentNullException(nameof(@operator));

                return OperationResult.Done;
            }
        }

        /// <summary>
        /// Starts Asyncronous operation.
        /// </summary>
        /// <param name="operationName">Name of the operation.</param>
        /// <returns>Operation lock.</returns>
        /// <exception cref="ArgumentNullException">OperatioName is null.</exception>
        /// <exception cref="OperationInProgressException">Another operation is in progress.</exception>
        private LockedAction StartOperation(string operationName)
        {
            if(operationName == null)
            {
                throw new ArgumentNullException(nameof(operationName));
            }

            // The first delegate runs when the lock is acquired and the second runs on dispose.
            // Callers must wrap this in a using block, or the operation name is never cleared.
            return new ActionLocker().AccureLock(
                () =>
                {
                    lock (_lock)
                    {
                        // A second operation is rejected instead of waiting. Only one named
                        // operation can be active at a time.
                        if (CurrentOperation != null)
                        {
                            throw new OperationInProgressException(CurrentOperation);
                        }

                        CurrentOperation = operationName;
                    }
                },
                () =>
                {
                    lock(_lock)
                    {
                        // The name is cleared only if it still belongs to this operation, so a
                        // later release cannot clear another operation's marker.
                        if (operationName != CurrentOperation)
                        {
                            return;
                        }

                        CurrentOperation = null;
                    }
                });
        }

        /// <summary>
        /// Can operate.
        /// </summary>
        public bool CanOperate => CurrentOperation == null;

        /// <summary>
        /// Disposes resources.
        /// </summary>
        public void Dispose()
        {
            // Only the driver is disposed. The stored handlers and operator are left as they are.
            Driver?.Dispose();
        }
    }
}
