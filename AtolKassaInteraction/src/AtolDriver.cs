/*
 * Drives an ATOL fiscal register through the Drivers10 IFptr interface: it connects, logs in the
 * cashier, opens and closes shifts, issues receipts and records cash in and out. Each operation
 * writes parameters onto the one shared Fptr instance, then calls a driver command. Any return
 * value other than AtolErrorCodes.SuccessStatus counts as failure and raises the driver's current
 * error. Receipts follow a fixed order: validate, open, register positions, payments, optional tax
 * and total, then close. Shift and receipt documents then go through CheckDocumentState, which
 * polls until the document is closed and printed and asks caller callbacks what to do whenever it
 * is not.
 */
using Atol.Drivers10.Fptr;
using System;
using System.Linq;
using System.Threading.Tasks;
using BaseKassaInteraction.Model;
using BaseKassaInteraction.Model.CashOperations;
using BaseKassaInteraction.Model.Checks;
using BaseKassaInteraction.Model.Payments;
using BaseKassaInteraction.Model.Positions;
using AtolKassaInteraction.InteractionModel;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Common.Utils.Numbers;

namespace AtolKassaInteraction
{
    /// <summary>
    /// Holds one driver instance for its whole lifetime. Driver parameters sit on that instance
    /// between SetParameter and the command that reads them, so two operations running at once on
    /// one AtolDriver would write into the same parameter set.
    /// </summary>
    public class AtolDriver : IDisposable
    {
        #region Подключение и активация
        //===================================
        #region Драйвер
        //===================================
        private IFptr Fptr { get; } = new Fptr();

        //===================================
        #endregion
        //===================================
        #region Работа с оператором
        //===================================
        /// <summary>
        /// регистрация кассира
        /// </summary>
        /// <param name="operator">кассир</param>
        public void SetOperator(Operator @operator)
        {
            // A null operator is sent as an empty name and code 0, so login still runs with blank
            // values rather than throwing.
            Fptr.SetParameter(AtolDriverParameters.OperatorName, @operator?.Name ?? "");
            Fptr.SetParameter(AtolDriverParameters.OperatorCode, @operator?.Id ?? default(int));
            Fptr.SetParameter(1209, 120);

            // operatorLogin reads the name and code set just above; on any other return code the
            // driver's stored error is raised through ThrowCurrentError.
            if (AtolErrorCodes.SuccessStatus == Fptr.operatorLogin())
                return;

            Fptr.ThrowCurrentError();
        }
        /// <summary>
        /// регистрация кассира (асинхронная)
        /// </summary>
        /// <param name="operator">кассир</param>
        public async Task SetOperatorAsync(Operator @operator)
        {
            // Same flow as SetOperator with each driver call awaited; the login itself runs on a
            // thread-pool thread via Task.Run, so the blocking driver call does not occupy the
            // caller's thread.
            await Fptr.SetParameterAsync(AtolDriverParameters.OperatorName, @operator?.Name ?? "");
            await Fptr.SetParameterAsync(AtolDriverParameters.OperatorCode, @operator?.Id ?? default(int));

            if (AtolErrorCodes.SuccessStatus == await Task.Run(() => Fptr.operatorLogin()))
                return;

            await Fptr.ThrowCurrentErrorAsync();
        }

        //===================================
        #endregion
        //===================================
        #endregion

        //############################################################################################################
        //############################################################################################################


        //############################################################################################################
        #region Обработка результата завершения чека
        //===================================
        /// <summary>
        /// задержка при проверках статуса закрытия чека
        /// </summary>
        public int CloseDocumentDelay { get; set; }

        /// <summary>
        /// проверка статуса закрытия чека (с возможностью отмены по условию, задержкой и дополнительной обработкой)
        /// </summary>
        /// <param name="delay">задержка между проверками состояния закрытия чека</param>
        /// <param name="cancelOperation">операция для отмены?</param>
        /// <param name="onError">на функцию сообщения об ошибке при проверки статуса</param>
        /// <param name="onNotClosed">на функцию сообщения о том, что чек не закрыт</param>
        /// <param name="onCancellationFailed">на функцию сообщения о неудачной попытке отмены</param>
        /// <param name="onNotPrinted">на функцию сообщения о том, что чек не распечатан</param>
        /// <param name="onPrintFailed">на функцию сообщения о неудачной попытке печати</param>
        /// <returns>результат проверки</returns>
        private async Task<CheckDocumentStatuses> CheckDocumentState(int delay, Func<IFptr, Task<bool>> cancelOperation, Func<DriverError, Task<OperationCommand>> onError, Func<DriverError, Task<OperationCommand>> onNotClosed, Func<DriverError, Task<OperationCommand>> onCancellationFailed, Func<DriverError, Task<OperationCommand>> onNotPrinted, Func<DriverError, Task<OperationCommand>> onPrintFailed)
        {
            // onError is the only optional callback here: when it is null, a failed status query
            // just counts as a retry. cancelOperation may also be null, which turns a Cancel
            // answer into an immediate Cancelled result.
            if (onNotClosed == null)
                throw new ArgumentNullException(nameof(onNotClosed));
            if (onCancellationFailed == null)
                throw new ArgumentNullException(nameof(onCancellationFailed));
            if (onNotPrinted == null)
                throw new ArgumentNullException(nameof(onNotPrinted));
            if (onPrintFailed == null)
                throw new ArgumentNullException(nameof(onPrintFailed));

            // Polling interval in milliseconds with a floor of 20: a CloseDocumentDelay of 0 gives
            // 20 ms, and 500 stays 500 ms.
            delay = Math.Max(delay, 20);

            // None and Retried both mean keep polling. The loop ends only on Completed,
            // PrintAborted, Aborted or Cancelled, so it keeps polling for as long as the callbacks
            // answer with non-terminal commands.
            CheckDocumentStatuses checkStatus = CheckDocumentStatuses.None;
            while (CheckDocumentStatuses.None == checkStatus || CheckDocumentStatuses.Retried == checkStatus)
            {
                // The delay comes before every query, including the first, so the first check
                // happens at least delay ms after the command that produced the document.
                await Task.Delay(delay);

                // A success code here only means the query itself ran; the closed and printed
                // flags it fills are read separately below.
                if (AtolErrorCodes.SuccessStatus == await Task.Run(() => Fptr.checkDocumentClosed()))
                {   //чек закрыт
                    if (await Fptr.GetParameterAsync<bool>(AtolDriverParameters.DocumentCLosed))
                    {   //чек закрыт
                        // Closed and printed is the only path to Completed.
                        if (await Fptr.GetParameterAsync<bool>(AtolDriverParameters.DocumentPrinted))
                        {   //чек закрыт и напечатан -- можно выходить
                            checkStatus = CheckDocumentStatuses.Completed;
                            continue;
                        }
                        else
                        {   //чек закрыт, но не напечатан
                            // Abort stops with PrintAborted. Retry drops into the continuePrint
                            // loop below. Any other answer re-polls after the next delay without
                            // reprinting.
                            switch (await onNotPrinted(await Fptr.GetCurrentErrorAsync()))
                            {
                                case OperationCommand.Abort:
                                    checkStatus = CheckDocumentStatuses.PrintAborted;
                                    continue;
                                case OperationCommand.Retry:
                                    checkStatus = CheckDocumentStatuses.None;
                                    break;
                                default:
                                    checkStatus = CheckDocumentStatuses.Retried;
                                    continue;
                            }
                            // Repeats continuePrint with no delay while onPrintFailed answers
                            // Retry. Success returns to polling with Retried, so the printed flag
                            // is checked again rather than assumed. Abort ends with PrintAborted,
                            // and any other answer goes back to polling.
                            while (CheckDocumentStatuses.None == checkStatus)
                            {
                                if (AtolErrorCodes.SuccessStatus == await Task.Run(() => Fptr.continuePrint()))
                                {   //печать завершена
                                    checkStatus = CheckDocumentStatuses.Retried;
                                    break;
                                }
                                else
                                {   //попытка завершения печати чека не удалась
                                    switch (await onPrintFailed(await Fptr.GetCurrentErrorAsync()))
                                    {
                                        case OperationCommand.Abort:
                                            checkStatus = CheckDocumentStatuses.PrintAborted;
                                            break;
                                        case OperationCommand.Retry:
                                            checkStatus = CheckDocumentStatuses.None;
                                            break;
                                        default:
                                            checkStatus = CheckDocumentStatuses.Retried;
                                            break;
                                    }
                                }
                            }
                            continue;
                        }
                    }
                    else
                    {   //чек не закрыт
                        // Abort ends with Aborted. Cancel ends at once with Cancelled when no
                        // cancelOperation was given, as in the shift methods; otherwise it enters
                        // the cancel loop. Retry and everything else re-poll after the delay.
                        switch (await onNotClosed(await Fptr.GetCurrentErrorAsync()))
                        {
                            case OperationCommand.Abort:
                                checkStatus = CheckDocumentStatuses.Aborted;
                                continue;
                            case OperationCommand.Cancel:
                                if (null == cancelOperation)
                                {
                                    checkStatus = CheckDocumentStatuses.Cancelled;
                                    continue;
                                }
                                checkStatus = CheckDocumentStatuses.None;
                                break;
                            default:
                                checkStatus = CheckDocumentStatuses.Retried;
                                continue;
                        }
                        // Calls cancelOperation until it reports success or onCancellationFailed
                        // stops asking for Retry: Abort ends with Aborted, and any other non-Retry
                        // answer returns to polling. cancelOperation is non-null here because a
                        // null one already left the switch with Cancelled.
                        while (CheckDocumentStatuses.None == checkStatus)
                        {
                            if (await cancelOperation(Fptr))
                            {   //чек отменен
                                checkStatus = CheckDocumentStatuses.Cancelled;
                                break;
                            }
                            else
                            {   //попытка отмены чека не удалась
                                switch (await onCancellationFailed(await Fptr.GetCurrentErrorAsync()))
                                {
                                    case OperationCommand.Abort:
                                        checkStatus = CheckDocumentStatuses.Aborted;
                                        break;
                                    case OperationCommand.Retry:
                                        checkStatus = CheckDocumentStatuses.None;
                                        break;
                                    default:
                                        checkStatus = CheckDocumentStatuses.Retried;
                                        break;
                                }
                            }
                        }
                        continue;
                    }
                }
                else
                {   //ошибка проверки статуса закрытия чека
                    // A failed status query is fatal only when onError exists and answers Abort; a
                    // null onError or any other answer re-polls.
                    checkStatus = null == onError
                        ? CheckDocumentStatuses.Retried
                        : (await onError(await Fptr.GetCurrentErrorAsync())) == OperationCommand.Abort
                            ? CheckDocumentStatuses.Aborted
                            : CheckDocumentStatuses.Retried;
                    continue;
                }
            }

            // Always one of the four terminal statuses, since the loop cannot exit while the
            // status is None or Retried.
            return checkStatus;
        }

        //===================================
        #endregion
        //===================================
        #region Открытие смены
        //===================================
        /// <summary>
        /// Открытие смены (асинхронное)
        /// </summary>
        /// <param name="onError">ошибка подключения</param>
        /// <param name="onNotClosed">смена не закрыта</param>
        /// <param name="onNotPrinted">чек не распечатан</param>
        /// <param name="onPrintFailed">печать прервалась</param>
        /// <returns></returns>
        public async Task<CheckDocumentStatuses> OpenShiftAsync(Func<DriverError, Task<OperationCommand>> onError, Func<DriverError, Task<OperationCommand>> onNotClosed, Func<DriverError, Task<OperationCommand>> onNotPrinted, Func<DriverError, Task<OperationCommand>> onPrintFailed)
        {
            // onError is passed through unchecked and may be null; CheckDocumentState then treats
            // status-query failures as retries.
            if (onNotClosed == null)
                throw new ArgumentNullException(nameof(onNotClosed));
            if (onNotPrinted == null)
                throw new ArgumentNullException(nameof(onNotPrinted));
            if (onPrintFailed == null)
                throw new ArgumentNullException(nameof(onPrintFailed));

            // On success the shift document is tracked with no cancel operation, so a Cancel
            // answer from onNotClosed yields Cancelled without touching the device. The d => null
            // lambda passed for onCancellationFailed only passes the null check and is never
            // invoked, because the cancel loop needs a cancelOperation.
            if (AtolErrorCodes.SuccessStatus == await Task.Run(() => Fptr.openShift()))
                return await CheckDocumentState(CloseDocumentDelay, null, onError, onNotClosed, d => null, onNotPrinted, onPrintFailed);

            // An already open shift is not treated as an error: the call reports NoAction instead
            // of throwing.
            if ((await Fptr.GetCurrentErrorAsync()).IsShiftOpened())
                return CheckDocumentStatuses.NoAction;

            // Any other failure raises the driver error; the InvalidOperationException keeps the
            // method from reaching its end without a result if ThrowCurrentErrorAsync returns
            // normally.
            await Fptr.ThrowCurrentErrorAsync();
            throw new InvalidOperationException();
        }

        //===================================
        #endregion
        //===================================
        #region Закрытие смены
        //===================================
        /// <summary>
        /// Закрытие смены (асинхронное)
        /// </summary>
        /// <param name="onError">ошибка подключения</param>
        /// <param name="onNotClosed">смена не закрыта</param>
        /// <param name="onNotPrinted">чек не распечатан</param>
        /// <param name="onPrintFailed">печать прервалась</param>
        /// <returns></returns>
        public async Task<CheckDocumentStatuses> CloseShiftAsync(Func<DriverError, Task<OperationCommand>> onError, Func<DriverError, Task<OperationCommand>> onNotClosed, Func<DriverError, Task<OperationCommand>> onNotPrinted, Func<DriverError, Task<OperationCommand>> onPrintFailed)
        {
            if (onNotClosed == null)
                throw new ArgumentNullException(nameof(onNotClosed));
            if (onNotPrinted == null)
                throw new ArgumentNullException(nameof(onNotPrinted));
            if (onPrintFailed == null)
                throw new ArgumentNullException(nameof(onPrintFailed));

            // Set just before report(), which this method relies on to produce the shift-closing
            // report rather than another kind.
            await Fptr.SetParameterAsync(AtolDriverParameters.ReportType, AtolConstantValues.CloseShiftReportCode); //Отчет о закрытии смены с гашением

            // Tracked the same way as opening a shift: there is no cancel operation, and
            // onCancellationFailed is never called.
            if (AtolErrorCodes.SuccessStatus == await Task.Run(() => Fptr.report()))
                return await CheckDocumentState(CloseDocumentDelay, null, onError, onNotClosed, d => null, onNotPrinted, onPrintFailed);
            
            // Unlike OpenShiftAsync, no failure code is treated as harmless here; every failure
            // throws.
            await Fptr.ThrowCurrentErrorAsync();
            throw new InvalidOperationException();
        }

        //===================================
        #endregion
        //===================================
        //############################################################################################################

        #region Операции над чеком
        //===================================
        /// <summary>
        /// Открывает чек на регистрацию
        /// </summary>
        /// <param name="checkOperation">тип операции</param>
        private async Task<bool> OpenCheckOperationAsync(CheckOperation checkOperation)
        {
            // Every receipt-level attribute is written to the driver before openReceipt, which
            // reads them together. Most fields missing from the model are sent as empty strings or
            // false rather than skipped.
            await Fptr.SetParameterAsync(AtolDriverParameters.TextWrapType, AtolConstantValues.TextWrapTypeCharacters);
            await Fptr.SetParameterAsync(AtolDriverParameters.CheckType, checkOperation.OperationType.ToValue());
            // A null IsElectronic is sent as false.
            await Fptr.SetParameterAsync(AtolDriverParameters.IsCheckElectronically, checkOperation.IsElectronic ?? false);

            await Fptr.SetParameterAsync(AtolDriverParameters.RecipientName, checkOperation.Recepient?.Name ?? "");
            // The contact is the recipient's email when present, else the first entry of Phones1,
            // else an empty string. For example, a null Email with Phones1 holding one number
            // sends that number.
            await Fptr.SetParameterAsync(AtolDriverParameters.RecipientContact, checkOperation.Recepient?.Email ?? checkOperation.Recepient?.Phones1?.FirstOrDefault() ?? "");
            await Fptr.SetParameterAsync(AtolDriverParameters.RecipientInn, checkOperation.Recepient?.Inn ?? "");
            await Fptr.SetParameterAsync(AtolDriverParameters.SenderEmail, checkOperation.Sender?.Name ?? "");

            await Fptr.SetParameterAsync(AtolDriverParameters.TaxSystem, checkOperation.TaxModel.ToValue());
            await Fptr.SetParameterAsync(AtolDriverParameters.CalculationPlace, checkOperation.CalculationPlace ?? "");

            await Fptr.SetParameterAsync(AtolDriverParameters.AgentType, checkOperation.AgentType.ToValue());

            await Fptr.SetParameterAsync(AtolDriverParameters.AgentOperation, checkOperation.AgentOperation ?? "");
            // More than one agent phone is rejected with NotSupportedException before openReceipt
            // is called, so no receipt is open yet when it throws; with one phone or none, the
            // first or an empty string is sent.
            if (null != checkOperation.AgentPhones && checkOperation.AgentPhones.Count > 1)
                throw new NotSupportedException();
            await Fptr.SetParameterAsync(AtolDriverParameters.AgentPhone, checkOperation.AgentPhones?.FirstOrDefault() ?? "");

            // Manager address, INN and name are skipped entirely when null or empty, unlike the
            // fields above, which send an empty string.
            if (!string.IsNullOrEmpty(checkOperation.Manager?.Address))
                await Fptr.SetParameterAsync(AtolDriverParameters.ManagerAddress, checkOperation.Manager?.Address);
            if (!string.IsNullOrEmpty(checkOperation.Manager?.Inn))
                await Fptr.SetParameterAsync(AtolDriverParameters.ManagerInn, checkOperation.Manager?.Inn);
            if (!string.IsNullOrEmpty(checkOperation.Manager?.Name))
                await Fptr.SetParameterAsync(AtolDriverParameters.ManagerName, checkOperation.Manager?.Name);
            // The manager's Phones1 and Phones2 may each hold at most one number; more than one
            // throws NotSupportedException, and an empty or missing list sends an empty string.
            if (null != checkOperation.Manager?.Phones1 && checkOperation.Manager.Phones1.Count > 1)
                throw new NotSupportedException();
            await Fptr.SetParameterAsync(AtolDriverParameters.ManagerPhone, checkOperation.Manager?.Phones1?.FirstOrDefault() ?? "");
            if (null != checkOperation.Manager?.Phones2 && checkOperation.Manager.Phones2.Count > 1)
                throw new NotSupportedException();
            await Fptr.SetParameterAsync(AtolDriverParameters.SpecialManagerPhone, checkOperation.Manager?.Phones2?.FirstOrDefault() ?? "");

            // A non-null AdditionalData is rejected with NotSupportedException.
            if (null != checkOperation.AdditionalData)
                throw new NotSupportedException();
            await Fptr.SetParameterAsync(AtolDriverParameters.AdditionalBso, checkOperation.AdditionalBso ?? "");

            int appAnswer = AtolErrorCodes.SuccessStatus;
            // True only when openReceipt returns the success code; the caller raises the driver
            // error on false.
            return (appAnswer == await Task.Run(() => Fptr.openReceipt()));
        }
        /// <summary>
        /// Регистрирует позицию в чеке
        /// </summary>
        /// <param name="position">позиция, которую требуется зарегистрировать (не перекрываемые элементы позиции заменяются значениями из справочника)</param>
        private async Task<bool> RegisterPositionAsync(Position position)
        {
            // Name, price and quantity are always sent; the optional fields below go out only when
            // the model has a value.
            await Fptr.SetParameterAsync(AtolDriverParameters.PositionName, position.Name);
            await Fptr.SetParameterAsync(AtolDriverParameters.PositionPrice, position.Price);
            await Fptr.SetParameterAsync(AtolDriverParameters.PositionQuantity, position.Quantity);

            await Fptr.SetParameterAsync(AtolDriverParameters.MeasurementUnit, 255);

            await Fptr.SetParameterAsync(AtolDriverParameters.VatType, position.VatType.ToValue());

            // Each nullable field is written only when set, so a null leaves it out of the
            // command.
            if (position.FullSumm != null)
                await Fptr.SetParameterAsync(AtolDriverParameters.PositionSumm, position.FullSumm.Value);
            if (null != position.DepartmentName)
                await Fptr.SetParameterAsync(AtolDriverParameters.PositionDepartment, position.DepartmentName);
            if (position.VatSumm != null)
                await Fptr.SetParameterAsync(AtolDriverParameters.VatSumm, position.VatSumm.Value);
            if (position.OnlyTaxType != null)
                await Fptr.SetParameterAsync(AtolDriverParameters.PositionUseOnlyTaxType, position.OnlyTaxType.Value);
            if (position.VatMode != null)
                await Fptr.SetParameterAsync(AtolDriverParameters.PositionTaxMode, position.VatMode.Value.ToValue());
            if (position.DiscountSumm != null)
                await Fptr.SetParameterAsync(AtolDriverParameters.PositionDiscountSumm, position.DiscountSumm.Value);
            if (position.CountingPosition != null)
                await Fptr.SetParameterAsync(AtolDriverParameters.PositionCountingFlag, position.CountingPosition.Value);
            if (position.CheckCashFlag != null)
                await Fptr.SetParameterAsync(AtolDriverParameters.PositionCheckSummFlag, position.CheckCashFlag.Value);

            // Catalog attributes are added last; any NotSupportedException they raise propagates
            // out before registration() runs.
            await SetCatalogPositionParametersAsync(position.CatalogItem);

            int appAnswer = AtolErrorCodes.SuccessStatus;
            // registration() consumes the parameters set above; true means the position was
            // accepted.
            return (appAnswer == await Task.Run(() => Fptr.registration()));
        }
        /// <summary>
        /// Передает параметры элемента из справочника
        /// </summary>
        /// <param name="catalogItem">параметры позиции из справочника</param>
        private async Task SetCatalogPositionParametersAsync(PositionsCatalogEntity catalogItem)
        {
            // A position without a catalog item adds no catalog parameters.
            if (null == catalogItem) return;

            if (null != catalogItem.Code)
                await Fptr.SetParameterAsync(AtolDriverParameters.CatalogPositionCode, catalogItem.Code);
            if (null != catalogItem.AgentType)
                await Fptr.SetParameterAsync(AtolDriverParameters.CatalogPositionAgentType, catalogItem.AgentType.Value);

            // A catalog item with a manager or a supplier is rejected with NotSupportedException;
            // inside CreateCheckAsync that exception cancels the receipt that is already open.
            if (null != catalogItem.Manager)
                throw new NotSupportedException();
            var agentData = catalogItem.Manager?.GetData();
            if (null != agentData) await Fptr.SetParameterAsync(AtolDriverParameters.CatalogPositionAgentData, agentData);
            
            if (null != catalogItem.Supplier)
                throw new NotSupportedException();
            var supplierData = catalogItem.Supplier?.GetData();
            if (null != supplierData) await Fptr.SetParameterAsync(AtolDriverParameters.CatalogPositionSupplierData, supplierData);
            
            if (catalogItem.Supplier?.Inn != null)
                await Fptr.SetParameterAsync(AtolDriverParameters.CatalogPositionSupplierInn, catalogItem.Supplier?.Inn);

            // The remaining catalog fields are each sent only when present.
            if (null != catalogItem.MoneyUnit)
                await Fptr.SetParameterAsync(AtolDriverParameters.CatalogPositionMoneyUnit, catalogItem.MoneyUnit);
            if (null != catalogItem.PaymentObjectType)
                await Fptr.SetParameterAsync(AtolDriverParameters.CatalogPositionPaymentObjectType, catalogItem.PaymentObjectType.Value);
            if (null != catalogItem.MoneyType)
                await Fptr.SetParameterAsync(AtolDriverParameters.CatalogPositionMoneyType, catalogItem.MoneyType.Value);
            if (null != catalogItem.Country)
                await Fptr.SetParameterAsync(AtolDriverParameters.CatalogPositionCountryCode, catalogItem.Country);
            if (null != catalogItem.BillOfEntryNumber)
                await Fptr.SetParameterAsync(AtolDriverParameters.CatalogPositionBillOfEntryNumber, catalogItem.BillOfEntryNumber);
            if (null != catalogItem.Excise)
                await Fptr.SetParameterAsync(AtolDriverParameters.CatalogPositionExcise, catalogItem.Excise);
        }
        /// <summary>
        /// регистрация платежа в чеке
        /// </summary>
        /// <param name="payment">платеж</param>
        private async Task<bool> RegisterPaymentAsync(Payment payment)
        {
            // Sends one payment's type and amount; payment() applies them to the open receipt, and
            // true means success.
            await Fptr.SetParameterAsync(AtolDriverParameters.PaymentType, payment.PaymentType.ToValue());
            await Fptr.SetParameterAsync(AtolDriverParameters.PaymentSumm, payment.Summ);

            int appAnswer = AtolErrorCodes.SuccessStatus;
            return (appAnswer == await Task.Run(() => Fptr.payment()));
        }
        /// <summary>
        /// Регистрация налога
        /// </summary>
        /// <param name="vatType">тип НДС (тег 1199)</param>
        /// <param name="vatSumm">сумма НДС в чеке (коп)</param>
        private async Task<bool> RegisterVatTypeAsync(VatTypes vatType, decimal vatSumm)
        {
            // Receipt-wide tax: the type and sum are set together and applied by receiptTax();
            // true on success.
            await Fptr.SetParameterAsync(AtolDriverParameters.VatType, vatType.ToValue());
            await Fptr.SetParameterAsync(AtolDriverParameters.VatSumm, vatSumm);

            int appAnswer = AtolErrorCodes.SuccessStatus;
            return (appAnswer == await Task.Run(() => Fptr.receiptTax()));
        }
        /// <summary>
        /// Регистрация суммы по чеку
        /// </summary>
        /// <param name="summ">сумма по чеку</param>
        private async Task<bool> RegisterSummAsync(decimal summ)
        {
            // Sets the receipt total applied by receiptTotal(); true on success.
            await Fptr.SetParameterAsync(AtolDriverParameters.Summ, summ);

            int appAnswer = AtolErrorCodes.SuccessStatus;
            return (appAnswer == await Task.Run(() => Fptr.receiptTotal()));
        }

        /// <summary>
        /// Создание чека
        /// </summary>
        /// <param name="checkOperation">производимая операция</param>
        /// <param name="onError">при ошибке подключения</param>
        /// <param name="onNotClosed">при не закрытии чека</param>
        /// <param name="onNotPrinted">при не завершении печати</param>
        /// <param name="onCancellationFailed">при неудаче отмены чека</param>
        /// <param name="onPrintFailed">при неудаче продолжения печати</param>
        /// <returns>результат создания чека</returns>
        public async Task<CheckDocumentStatuses> CreateCheckAsync(CheckOperation checkOperation, Func<DriverError, Task<OperationCommand>> onError, Func<DriverError, Task<OperationCommand>> onNotClosed, Func<DriverError, Task<OperationCommand>> onNotPrinted, Func<DriverError, Task<OperationCommand>> onCancellationFailed, Func<DriverError, Task<OperationCommand>> onPrintFailed)
        {
            // onError alone may be null; the other four callbacks are required by
            // CheckDocumentState.
            if (onNotClosed == null)
                throw new ArgumentNullException(nameof(onNotClosed));
            if (onCancellationFailed == null)
                throw new ArgumentNullException(nameof(onCancellationFailed));
            if (onNotPrinted == null)
                throw new ArgumentNullException(nameof(onNotPrinted));
            if (onPrintFailed == null)
                throw new ArgumentNullException(nameof(onPrintFailed));

            // Validation runs before anything reaches the device, so a null operation or an
            // unsupported type throws without opening a receipt.
            await ValidateCheckOperationAsync(checkOperation);

            // A failure to open the receipt throws outside the try block, so no cancelReceipt is
            // sent for a receipt that never opened.
            if (!await OpenCheckOperationAsync(checkOperation))
                await Fptr.ThrowCurrentErrorAsync();

            // Everything between openReceipt and closeReceipt sits in one try block. Any
            // exception, whether from the driver or from the NotSupportedException checks, cancels
            // the open receipt and is rethrown unchanged.
            try
            {
                // Positions go first, in list order, then payments; the first rejected item raises
                // the driver error and stops the receipt.
                if (null != checkOperation.Positions.NotNull())
                    foreach (Position position in checkOperation.Positions.NotNull())
                        if (!await RegisterPositionAsync(position))
                            await Fptr.ThrowCurrentErrorAsync();
                if (null != checkOperation.Payments.NotNull())
                    foreach (Payment payment in checkOperation.Payments.NotNull())
                        if (!await RegisterPaymentAsync(payment))
                            await Fptr.ThrowCurrentErrorAsync();
                // Receipt tax is registered only when both VatType and VatSumm have values; if
                // either is missing, the step is skipped.
                if (checkOperation.VatType.HasValue && checkOperation.VatSumm.HasValue && !await RegisterVatTypeAsync(checkOperation.VatType.Value, checkOperation.VatSumm.Value))
                    await Fptr.ThrowCurrentErrorAsync();
                // The total is optional; without Summ the receipt closes with no explicit total.
                if (checkOperation.Summ.HasValue && !await RegisterSummAsync(checkOperation.Summ.Value))
                    await Fptr.ThrowCurrentErrorAsync();

                // If closeReceipt fails, the catch cancels the receipt. On success,
                // CheckDocumentState takes over to confirm the closed and printed state.
                if (AtolErrorCodes.SuccessStatus != await Task.Run(() => Fptr.closeReceipt()))
                    await Fptr.ThrowCurrentErrorAsync();
            }
            catch (Exception)
            {
                // cancelReceipt's return code is not checked; the original exception is rethrown
                // either way.
                await Task.Run(() => Fptr.cancelReceipt());

                throw;
            }

            // Unlike the shift methods, a cancel operation is supplied. If the caller answers
            // Cancel to onNotClosed, cancelReceipt is tried, and on failure onCancellationFailed
            // decides what happens next.
            return await CheckDocumentState(CloseDocumentDelay, async (f) => AtolErrorCodes.SuccessStatus == await Task.Run(() => f.cancelReceipt()), onError, onNotClosed, onCancellationFailed, onNotPrinted, onPrintFailed);
        }

        //===================================
        #endregion
        #region Регистрационные операции
        //===================================
        /// <summary>
        /// Внесение/выплата наличных
        /// </summary>
        /// <param name="cashOperation">операция с наличными</param>
        public async Task ProcessCashAsync(CashOperation cashOperation)
        {
            // Null and zero amounts are rejected before any driver call.
            await ValidateCashOperationAsync(cashOperation);

            // The sign selects the command and the amount is sent without its sign: -150.00
            // becomes cashOutcome with 150.00, while 200.00 becomes cashIncome with 200.00.
            if (0 > cashOperation.CashValue)
            {   //расходная операция (выплата наличных)
                await Fptr.SetParameterAsync(AtolDriverParameters.CashValue, -cashOperation.CashValue);
                if (AtolErrorCodes.SuccessStatus != await Task.Run(() => Fptr.cashOutcome()))
                    await Fptr.ThrowCurrentErrorAsync();
            }
            else
            {   //приходная операция (внесение наличных)
                await Fptr.SetParameterAsync(AtolDriverParameters.CashValue, cashOperation.CashValue);
                if (AtolErrorCodes.SuccessStatus != await Task.Run(() => Fptr.cashIncome()))
                    await Fptr.ThrowCurrentErrorAsync();
            }
        }

        //===================================
        #endregion
        #region Валидация
        //===================================
        /// <summary>
        /// Валидация операции по чеку
        /// </summary>
        /// <param name="checkOperation">операция по чеку</param>
        private async Task ValidateCheckOperationAsync(CheckOperation checkOperation)
        {
            // Errors are thrown inside an async method, so they surface when the returned task is
            // awaited.
            if (null == checkOperation)
                throw new ArgumentNullException(nameof(checkOperation));

            // Six operation types pass; any other value throws AggregateException with a message
            // saying the type is not supported.
            switch (checkOperation.OperationType)
            {
                case CheckOperationTypes.Sell:
                case CheckOperationTypes.SellReturn:
                case CheckOperationTypes.Buy:
                case CheckOperationTypes.SellCorrection:
                case CheckOperationTypes.SellCorrectionReturn:
                case CheckOperationTypes.BuyCorrection:
                    break;

                default:
                    throw new AggregateException("указанный тип операции не поддерживается");
            }
        }
        /// <summary>
        /// Валидация операции с наличными
        /// </summary>
        /// <param name="cashOperation">операция с наличными</param>
        private async Task ValidateCashOperationAsync(CashOperation cashOperation)
        {
            if (null == cashOperation)
                throw new ArgumentNullException(nameof(cashOperation));

            // Compares with zero through EqualsWithPresition, using 0.01m as the tolerance
            // argument; when it reports equality, the operation is refused with
            // AggregateException.
            if (cashOperation.CashValue.EqualsWithPresition(0, 0.01m))
                throw new AggregateException("zero value");
        }
        //===================================
        #endregion
        //===================================

        //############################################################################################################
        #region Операции с ККТ
        //===================================
        /// <summary>
        /// проверяет подключение к ККТ
        /// </summary>
        private bool IsConnected()
        {
            // isOpened reports whether the driver's connection is open.
            return Fptr.isOpened();
        }
        /// <summary>
        /// устанавливает подключение к ККТ
        /// </summary>
        public void EstablishConnection()
        {
            // An already open connection is left as is, so repeated calls do not reopen it.
            if (IsConnected())
                return;

            //если подключение не занято, можно открывать подключение
            if (AtolErrorCodes.SuccessStatus == Fptr.open())
                return;

            // Any open() failure raises the driver's current error.
            Fptr.ThrowCurrentError();
        }

        /// <summary>
        /// проверяет подключение к ККТ
        /// </summary>
        private async Task<bool> IsConnectedAsync()
        {
            // Runs the blocking isOpened query on a thread-pool thread.
            return await Task.Run(() => Fptr.isOpened());
        }
        /// <summary>
        /// устанавливает подключение к ККТ
        /// </summary>
        public async Task EstablishConnectionAsync()
        {
            // Async counterpart of EstablishConnection with the same rule: return if already open,
            // otherwise open, and raise the driver error on failure.
            if (await IsConnectedAsync())
                return;

            //если подключение не занято, можно открывать подключение
            if (AtolErrorCodes.SuccessStatus == await Task.Run(() => Fptr.open()))
                return;

            await Fptr.ThrowCurrentErrorAsync();
        }
        //===================================
        #endregion
        //############################################################################################################

        public void Dispose()
        {
            // Closes the device connection; no other cleanup of Fptr runs here.
            Fptr.close();
        }
    }
}
