/*
 * Enumerates the row kinds None, Agregate, Group, Contrract, PaymentRequest and PayTask. Their
 * explicit values 0 to 5 keep the numbers fixed even if members are reordered.
 */
using OBBELOR.Libs;
using DRADELIN.Base;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.WPF.Utils;
using DRADELIN.Validator;
using System;
using System.Windows.Threading;
using static DRADELIN.Common.Utils;
using Tortalor.KORM;
using DRADELIN.Base.Common.Transactions;
using DateTime = System.DateTime;
using Type = System.Type;

namespace DRADELIN.Common.Contracts.PaymentCalendar
{
    public enum EnumDateRowType
    {
        None = 0,
        Agregate = 1,
        Group = 2,
        Contrract = 3,
        PaymentRequest = 4,
        PayTask = 5
    }
}
