// Stand-in for the ATOL fiscal register driver v10 (Atol.Drivers10.Fptr: IFptr, Fptr, Constants), a device driver
// that can't be had here. It prints nothing and talks to no device: each Fptr object is one simulated register that
// keeps its state (connection, operator, shift open or closed, receipt open with its registered positions, payments,
// tax and total, cash in the drawer) and answers every call from that state, as the device would: 0 on success,
// -1 on failure with the reason in errorCode()/errorDescription(). Input parameters (setParam) hold until the next
// method call; output parameters (getParam*) are those of the last call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Atol.Drivers10.Fptr
{
    /// <summary>
    /// Codes and parameter numbers the stand-in register uses.
    /// </summary>
    public static class Constants
    {
        public const int LIBFPTR_OK = 0;
        public const int LIBFPTR_ERROR_CONNECTION_DISABLED = 2;
        public const int LIBFPTR_ERROR_NOT_LOGGED_IN = 10;
        public const int LIBFPTR_ERROR_INVALID_PARAM = 11;
        public const int LIBFPTR_ERROR_SHIFT_CLOSED = 68;
        public const int LIBFPTR_ERROR_SHIFT_OPENED = 83;
        public const int LIBFPTR_ERROR_RECEIPT_OPENED = 84;
        public const int LIBFPTR_ERROR_RECEIPT_CLOSED = 85;
        public const int LIBFPTR_ERROR_NOT_ENOUGH_MONEY = 86;
        public const int LIBFPTR_ERROR_NOT_ENOUGH_CASH = 87;

        public const int LIBFPTR_PARAM_REPORT_TYPE = 65546;
        public const int LIBFPTR_PARAM_RECEIPT_TYPE = 65545;
        public const int LIBFPTR_PARAM_SUM = 65613;
        public const int LIBFPTR_PARAM_TAX_TYPE = 65569;
        public const int LIBFPTR_PARAM_TAX_SUM = 65570;
        public const int LIBFPTR_PARAM_PAYMENT_TYPE = 65564;
        public const int LIBFPTR_PARAM_PAYMENT_SUM = 65565;
        public const int LIBFPTR_PARAM_COMMODITY_NAME = 65631;
        public const int LIBFPTR_PARAM_PRICE = 65632;
        public const int LIBFPTR_PARAM_QUANTITY = 65633;
        public const int LIBFPTR_PARAM_POSITION_SUM = 65634;
        public const int LIBFPTR_PARAM_DOCUMENT_CLOSED = 65644;
        public const int LIBFPTR_PARAM_DOCUMENT_PRINTED = 65709;
        public const int LIBFPTR_PARAM_SHIFT_STATE = 65559;
        public const int LIBFPTR_PARAM_CASH_SUM = 65614;
        public const int LIBFPTR_PARAM_DOCUMENT_NUMBER = 65590;
        public const int LIBFPTR_TAG_OPERATOR_NAME = 1021;

        public const int LIBFPTR_RT_CLOSE_SHIFT = 0;
        public const int LIBFPTR_PT_CASH = 0;
    }

    /// <summary>
    /// The driver's calls.
    /// </summary>
    public interface IFptr
    {
        int open();
        int close();
        bool isOpened();
        int errorCode();
        string errorDescription();

        void setParam(int paramId, uint value);
        void setParam(int paramId, double value);
        void setParam(int paramId, bool value);
        void setParam(int paramId, DateTime value);
        void setParam(int paramId, string value);
        void setParam(int paramId, byte[] value);
        uint getParamInt(int paramId);
        double getParamDouble(int paramId);
        bool getParamBool(int paramId);
        DateTime getParamDateTime(int paramId);
        string getParamString(int paramId);
        byte[] getParamByteArray(int paramId);

        int operatorLogin();
        int openShift();
        int report();
        int openReceipt();
        int registration();
        int payment();
        int receiptTax();
        int receiptTotal();
        int closeReceipt();
        int cancelReceipt();
        int checkDocumentClosed();
        int continuePrint();
        int cashIncome();
        int cashOutcome();
    }

    /// <summary>
    /// One simulated register.
    /// </summary>
    public class Fptr : IFptr
    {
        private readonly object _sync = new object();
        private Dictionary<int, object> _input = new Dictionary<int, object>();
        private Dictionary<int, object> _output = new Dictionary<int, object>();
        private int _errorCode;
        private string _errorDescription = "Ошибок нет";

        private bool _connected;
        private string _operatorName;
        private bool _shiftOpened;
        private int _shiftNumber;
        private int _documentNumber;
        private decimal _cashInDrawer;

        private int? _receiptType;
        private readonly List<KeyValuePair<string, decimal>> _positions = new List<KeyValuePair<string, decimal>>();
        private readonly List<KeyValuePair<int, decimal>> _payments = new List<KeyValuePair<int, decimal>>();
        private decimal? _receiptTotal;

        // Receipt types (1 sell, 2 sell return, 4 buy, 5 buy return, 7-10 their corrections) by the way cash moves.
        private static readonly int[] CashInReceipts = { 1, 5, 7, 10 };
        private static readonly int[] CashOutReceipts = { 2, 4, 8, 9 };

        /// <summary>
        /// Always succeeds here and touches no device, while the real driver connects to the
        /// register according to its settings and can fail.
        /// </summary>
        public int open() => Run(false, () => { _connected = true; });

        public int close() => Run(false, () => { _connected = false; });

        public bool isOpened()
        {
            lock (_sync) return _connected;
        }

        public int errorCode()
        {
            lock (_sync) return _errorCode;
        }

        public string errorDescription()
        {
            lock (_sync) return _errorDescription;
        }

        public void setParam(int paramId, uint value) => Set(paramId, value);
        public void setParam(int paramId, double value) => Set(paramId, value);
        public void setParam(int paramId, bool value) => Set(paramId, value);
        public void setParam(int paramId, DateTime value) => Set(paramId, value);
        public void setParam(int paramId, string value) => Set(paramId, value);
        public void setParam(int paramId, byte[] value) => Set(paramId, value);

        public uint getParamInt(int paramId) => Convert.ToUInt32(Get(paramId) ?? 0u);
        public double getParamDouble(int paramId) => Convert.ToDouble(Get(paramId) ?? 0d);
        public bool getParamBool(int paramId) => Convert.ToBoolean(Get(paramId) ?? false);
        public DateTime getParamDateTime(int paramId) => (DateTime)(Get(paramId) ?? DateTime.MinValue);
        public string getParamString(int paramId) => Get(paramId)?.ToString() ?? "";
        public byte[] getParamByteArray(int paramId) => Get(paramId) as byte[] ?? new byte[0];

        public int operatorLogin() => Run(true, () =>
        {
            _operatorName = InputString(Constants.LIBFPTR_TAG_OPERATOR_NAME);
        });

        public int openShift() => Run(true, () =>
        {
            RequireOperator();
            if (_shiftOpened)
                throw Fail(Constants.LIBFPTR_ERROR_SHIFT_OPENED, "Смена открыта - операция невозможна");
            _shiftOpened = true;
            _shiftNumber++;
            DocumentDone();
        });

        /// <summary>
        /// Only the close-shift report changes state here; any other report type just takes a
        /// document number and prints nothing, whereas the real driver prints the requested report.
        /// </summary>
        public int report() => Run(true, () =>
        {
            RequireOperator();
            if (InputInt(Constants.LIBFPTR_PARAM_REPORT_TYPE) == Constants.LIBFPTR_RT_CLOSE_SHIFT)
            {
                RequireShift();
                RequireNoReceipt();
                _shiftOpened = false;
            }
            DocumentDone();
        });

        public int openReceipt() => Run(true, () =>
        {
            RequireOperator();
            RequireShift();
            RequireNoReceipt();
            var type = InputInt(Constants.LIBFPTR_PARAM_RECEIPT_TYPE);
            if (!CashInReceipts.Contains(type) && !CashOutReceipts.Contains(type))
                throw Fail(Constants.LIBFPTR_ERROR_INVALID_PARAM, "Неверный тип чека");
            _receiptType = type;
            _positions.Clear();
            _payments.Clear();
            _receiptTotal = null;
        });

        public int registration() => Run(true, () =>
        {
            RequireReceipt();
            var name = InputString(Constants.LIBFPTR_PARAM_COMMODITY_NAME);
            var price = InputDecimal(Constants.LIBFPTR_PARAM_PRICE);
            var quantity = InputDecimal(Constants.LIBFPTR_PARAM_QUANTITY);
            if (string.IsNullOrEmpty(name) || price < 0 || quantity <= 0)
                throw Fail(Constants.LIBFPTR_ERROR_INVALID_PARAM, "Неверные параметры позиции");
            var sum = _input.ContainsKey(Constants.LIBFPTR_PARAM_POSITION_SUM)
                ? InputDecimal(Constants.LIBFPTR_PARAM_POSITION_SUM)
                : Math.Round(price * quantity, 2);
            _positions.Add(new KeyValuePair<string, decimal>(name, sum));
        });

        public int payment() => Run(true, () =>
        {
            RequireReceipt();
            var sum = InputDecimal(Constants.LIBFPTR_PARAM_PAYMENT_SUM);
            if (sum <= 0)
                throw Fail(Constants.LIBFPTR_ERROR_INVALID_PARAM, "Неверная сумма оплаты");
            _payments.Add(new KeyValuePair<int, decimal>(InputInt(Constants.LIBFPTR_PARAM_PAYMENT_TYPE), sum));
        });

        /// <summary>
        /// Only checks that the tax sum is not negative: the tax type is ignored and nothing is
        /// recorded on the receipt, whereas the real driver registers the tax for the receipt.
        /// </summary>
        public int receiptTax() => Run(true, () =>
        {
            RequireReceipt();
            if (InputDecimal(Constants.LIBFPTR_PARAM_TAX_SUM) < 0)
                throw Fail(Constants.LIBFPTR_ERROR_INVALID_PARAM, "Неверная сумма налога");
        });

        public int receiptTotal() => Run(true, () =>
        {
            RequireReceipt();
            _receiptTotal = InputDecimal(Constants.LIBFPTR_PARAM_SUM);
        });

        public int closeReceipt() => Run(true, () =>
        {
            RequireReceipt();
            var total = _receiptTotal ?? _positions.Sum(p => p.Value);
            var paid = _payments.Sum(p => p.Value);
            if (paid < total)
                throw Fail(Constants.LIBFPTR_ERROR_NOT_ENOUGH_MONEY, $"Недостаточно средств для закрытия чека: итог {total}, оплачено {paid}");
            // Cash taken in a receipt is what stays after the change; only cash moves the drawer.
            var cash = Math.Max(0, _payments.Where(p => p.Key == Constants.LIBFPTR_PT_CASH).Sum(p => p.Value) - (paid - total));
            if (CashOutReceipts.Contains(_receiptType.Value))
            {
                if (cash > _cashInDrawer)
                    throw Fail(Constants.LIBFPTR_ERROR_NOT_ENOUGH_CASH, "Недостаточно наличности в денежном ящике");
                cash = -cash;
            }
            _cashInDrawer += cash;
            _receiptType = null;
            DocumentDone();
        });

        public int cancelReceipt() => Run(true, () =>
        {
            RequireReceipt();
            _receiptType = null;
            _positions.Clear();
            _payments.Clear();
            _receiptTotal = null;
        });

        public int checkDocumentClosed() => Run(true, () =>
        {
            _output[Constants.LIBFPTR_PARAM_DOCUMENT_CLOSED] = _receiptType == null;
            // Always true in this stub, while the real driver reports whether the document was
            // actually printed.
            _output[Constants.LIBFPTR_PARAM_DOCUMENT_PRINTED] = true;
            _output[Constants.LIBFPTR_PARAM_DOCUMENT_NUMBER] = (uint)_documentNumber;
            _output[Constants.LIBFPTR_PARAM_SHIFT_STATE] = _shiftOpened;
            _output[Constants.LIBFPTR_PARAM_CASH_SUM] = (double)_cashInDrawer;
        });

        /// <summary>
        /// Does nothing but the connection check, whereas the real driver resumes printing of an
        /// interrupted document.
        /// </summary>
        public int continuePrint() => Run(true, () => { });

        public int cashIncome() => Run(true, () =>
        {
            var sum = CashSum();
            _cashInDrawer += sum;
            DocumentDone();
        });

        public int cashOutcome() => Run(true, () =>
        {
            var sum = CashSum();
            if (sum > _cashInDrawer)
                throw Fail(Constants.LIBFPTR_ERROR_NOT_ENOUGH_CASH, "Недостаточно наличности в денежном ящике");
            _cashInDrawer -= sum;
            DocumentDone();
        });

        private decimal CashSum()
        {
            RequireOperator();
            RequireShift();
            RequireNoReceipt();
            var sum = InputDecimal(Constants.LIBFPTR_PARAM_SUM);
            if (sum <= 0)
                throw Fail(Constants.LIBFPTR_ERROR_INVALID_PARAM, "Неверная сумма");
            return sum;
        }

        private void DocumentDone()
        {
            _documentNumber++;
            _output[Constants.LIBFPTR_PARAM_DOCUMENT_NUMBER] = (uint)_documentNumber;
        }

        private void RequireOperator()
        {
            if (_operatorName == null)
                throw Fail(Constants.LIBFPTR_ERROR_NOT_LOGGED_IN, "Кассир не зарегистрирован");
        }

        private void RequireShift()
        {
            if (!_shiftOpened)
                throw Fail(Constants.LIBFPTR_ERROR_SHIFT_CLOSED, "Смена закрыта - операция невозможна");
        }

        private void RequireReceipt()
        {
            if (_receiptType == null)
                throw Fail(Constants.LIBFPTR_ERROR_RECEIPT_CLOSED, "Чек закрыт - операция невозможна");
        }

        private void RequireNoReceipt()
        {
            if (_receiptType != null)
                throw Fail(Constants.LIBFPTR_ERROR_RECEIPT_OPENED, "Чек открыт - операция невозможна");
        }

        private void Set(int paramId, object value)
        {
            lock (_sync) _input[paramId] = value;
        }

        private object Get(int paramId)
        {
            lock (_sync) return _output.TryGetValue(paramId, out var value) ? value : null;
        }

        private string InputString(int paramId) => _input.TryGetValue(paramId, out var value) ? value?.ToString() : null;

        private int InputInt(int paramId) => _input.TryGetValue(paramId, out var value) ? Convert.ToInt32(value) : 0;

        private decimal InputDecimal(int paramId) => _input.TryGetValue(paramId, out var value) ? Convert.ToDecimal(value) : 0m;

        private static DeviceError Fail(int code, string description) => new DeviceError(code, description);

        /// <summary>
        /// Runs one driver call: checks the connection, applies the call to the device state, records its error,
        /// and drops the input parameters.
        /// </summary>
        private int Run(bool needsConnection, Action action)
        {
            lock (_sync)
            {
                _output = new Dictionary<int, object>();
                try
                {
                    if (needsConnection && !_connected)
                        throw Fail(Constants.LIBFPTR_ERROR_CONNECTION_DISABLED, "Соединение с ККТ не установлено");
                    action();
                    _errorCode = Constants.LIBFPTR_OK;
                    _errorDescription = "Ошибок нет";
                    return 0;
                }
                catch (DeviceError e)
                {
                    _errorCode = e.Code;
                    _errorDescription = e.Description;
                    return -1;
                }
                finally
                {
                    _input = new Dictionary<int, object>();
                }
            }
        }

        private sealed class DeviceError : Exception
        {
            public DeviceError(int code, string description)
            {
                Code = code;
                Description = description;
            }

            public int Code { get; }
            public string Description { get; }
        }
    }
}
