/*
 * Sum and Substraction both hand off to Calculate, which only flips the sign by a flag. Calculate
 * folds DBNull into null, then takes the first case that matches, in a fixed order: time spans,
 * date subtraction, a number check that throws, then long, decimal and double arithmetic. Time
 * spans are tested first because null counts as a number, so null plus a time span would otherwise
 * reach the numeric branches.
 */
using System;

namespace DRADELIN.Base.Common.Utils.Arithmetic
{
    /// <summary>
    /// Adds and subtracts boxed numbers (as metric values arrive): integral numbers give a long,
    /// a decimal operand gives a decimal, other numbers a double; time spans give a time span and
    /// two dates a time span. A null operand counts as zero. Other values are not supported.
    /// </summary>
    public class ObjectArithmeticProcessor : IArithmeticProcessor<object, object, object>
    {
        public object Sum(object item1, object item2)
        {
            return Calculate(item1, item2, false);
        }

        public object Substraction(object item1, object item2)
        {
            return Calculate(item1, item2, true);
        }

        private static object Calculate(object item1, object item2, bool substract)
        {
            // Database nulls become null so they take the zero paths below.
            if (item1 is DBNull)
                item1 = null;
            if (item2 is DBNull)
                item2 = null;

            // One time span is enough here; a null other operand counts as zero, so null minus
            // 00:05 gives -00:05.
            if (item1 is TimeSpan || item2 is TimeSpan)
            {
                var span1 = item1 == null ? TimeSpan.Zero : (TimeSpan)item1;
                var span2 = item2 == null ? TimeSpan.Zero : (TimeSpan)item2;
                return substract ? span1 - span2 : span1 + span2;
            }

            // Only subtraction is defined for two dates; a sum of two dates reaches the number
            // check and throws.
            if (substract && item1 is DateTime date1 && item2 is DateTime date2)
                return date1 - date2;

            if (!IsNumber(item1) || !IsNumber(item2))
                throw new NotSupportedException("Нет арифметики для значений " + item1?.GetType() + " и " + item2?.GetType());

            // Two nulls give long 0. A ulong above long.MaxValue makes Convert.ToInt64 throw
            // OverflowException.
            if (IsIntegral(item1) && IsIntegral(item2))
            {
                var long1 = Convert.ToInt64(item1 ?? 0L);
                var long2 = Convert.ToInt64(item2 ?? 0L);
                return substract ? long1 - long2 : long1 + long2;
            }

            // Decimal is chosen before double, so int 5 minus decimal 1.2 gives decimal 3.8.
            if (item1 is decimal || item2 is decimal)
            {
                var decimal1 = Convert.ToDecimal(item1 ?? 0m);
                var decimal2 = Convert.ToDecimal(item2 ?? 0m);
                return substract ? decimal1 - decimal2 : decimal1 + decimal2;
            }

            // Any other mix ends here; int 2 plus double 1.5 gives double 3.5.
            var double1 = Convert.ToDouble(item1 ?? 0d);
            var double2 = Convert.ToDouble(item2 ?? 0d);
            return substract ? double1 - double2 : double1 + double2;
        }

        private static bool IsIntegral(object value)
        {
            // Null counts as integral so that a missing operand takes the type of the other one.
            return value == null || value is long || value is int || value is short || value is byte
                   || value is ulong || value is uint || value is ushort || value is sbyte;
        }

        private static bool IsNumber(object value)
        {
            return IsIntegral(value) || value is double || value is float || value is decimal;
        }
    }
}
