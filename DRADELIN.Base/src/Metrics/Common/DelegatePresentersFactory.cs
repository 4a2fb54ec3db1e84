/*
 * Maps a numeric type to a presenter that formats its values as text. CreatePresenter picks a
 * static formatting method by exact type and wraps it in DelegatePresenter<T>. That presenter's
 * untyped Present casts its argument to T through DefaultPresenter.
 */
using System;
using System.Globalization;
using DRADELIN.Base.Metrics.Contracts;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Metrics.Common
{
    public class DelegatePresentersFactory
    {
        /// <summary>
        /// Only exact types match, so nullable types such as double?, and every other type, reach
        /// NotSupportedException.
        /// </summary>
        public static IPresenter CreatePresenter(Type type)
        {
            if (type == typeof(double))
            {
                return new DelegatePresenter<double>(DoublePresenter);
            }

            if (type == typeof(float))
            {
                return new DelegatePresenter<float>(FloatPresenter);
            }

            if (type == typeof(decimal))
            {
                return new DelegatePresenter<decimal>(DecimalPresenter);
            }

            if (type == typeof(long))
            {
                return new DelegatePresenter<long>(LongPresenter);
            }

            if (type == typeof(int))
            {
                return new DelegatePresenter<int>(IntPresenter);
            }

            if (type == typeof(short))
            {
                return new DelegatePresenter<short>(ShortPresenter);
            }

            if (type == typeof(byte))
            {
                return new DelegatePresenter<byte>(BytePresenter);
            }

            throw new NotSupportedException();
        }

        public static IPresenter<T> CreatePresenter<T>()
        {
            // The cast holds for each supported T, because the matching branch builds a
            // DelegatePresenter<T>. An unsupported T throws NotSupportedException before the cast
            // is reached.
            return (IPresenter<T>)CreatePresenter(typeof(T));
        }

        /// <summary>
        /// Currency format in the current UI culture; under en-US, 1234.5 becomes $1,234.50.
        /// </summary>
        public static string DoublePresenter(double value)
        {
            return value.ToString("C", CultureInfo.CurrentUICulture);
        }

        public static string FloatPresenter(float value)
        {
            return value.ToString("C", CultureInfo.CurrentUICulture);
        }

        public static string DecimalPresenter(decimal value)
        {
            return value.ToString("C", CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Unlike the other integer types, long is formatted by the FormatSumm extension rather
        /// than by ToString.
        /// </summary>
        public static string LongPresenter(long value)
        {
            return value.FormatSumm();
        }

        /// <summary>
        /// int, short and byte get culture-aware digits with no currency symbol.
        /// </summary>
        public static string IntPresenter(int value)
        {
            return value.ToString(CultureInfo.CurrentUICulture);
        }

        public static string ShortPresenter(short value)
        {
            return value.ToString(CultureInfo.CurrentUICulture);
        }

        public static string BytePresenter(byte value)
        {
            return value.ToString(CultureInfo.CurrentUICulture);
        }
    }

    public class DelegatePresenter<T> : DefaultPresenter<T>
    {
        public DelegatePresenter(Func<T, string> presenterDelegate)
        {
            PresenterDelegate = presenterDelegate;
        }

        private Func<T, string> PresenterDelegate { get; }

        /// <summary>
        /// With no delegate it falls back to ToString, and it returns null for a null item.
        /// </summary>
        public override string Present(T item)
        {
            if (PresenterDelegate != null)
            {
                return PresenterDelegate(item);
            }

            return item == null ? null : item.ToString();
        }
    }
}
