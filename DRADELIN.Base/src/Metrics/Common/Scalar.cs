/*
 * Holds a metric value with an optional presenter that turns it into display text. Addition and
 * subtraction go through ObjectArithmeticProcessor, and each result is a new plain Scalar that
 * carries the left operand's presenter. Results are always the base Scalar type, even when the
 * operand is a Scalar<TValue>.
 */
using System;
using DRADELIN.Base.Common.Utils.Arithmetic;
using DRADELIN.Base.Metrics.Contracts;

namespace DRADELIN.Base.Metrics.Common
{
    /// <summary>
    /// Скаляр метрики
    /// </summary>
    public class Scalar: IScalar
    {
        /// <summary>
        /// Представитель значений
        /// </summary>
        public IPresenter Presenter { get; set; }
        /// <summary>
        /// Значение
        /// </summary>
        public object Value { get; }

        public Scalar(object value)
        {
            Value = value;
        }

        public Scalar(object value, IPresenter presenter)
        {
            Value = value;
            Presenter = presenter;
        }

        public T GetValue<T>()
        {
            if (Value is T)
            {
                return (T)Value;
            }

            // When the stored value is not already a T, Convert.ChangeType is tried; for example,
            // an int 5 read as double gives 5.0. A value that cannot be converted throws.
            return (T)Convert.ChangeType(Value, typeof(T));
        }

        /// <summary>
        /// Представление
        /// </summary>
        public virtual string Presentation => Presenter != null ? Presenter.Present(Value) : Value?.ToString();

        IScalar IScalar.Add(IScalar other)
        {
            return Add(other);
        }
        public virtual Scalar Add(IScalar other)
        {
            // A null other yields a copy with the same value and presenter instead of an error.
            return other != null ? new Scalar(new ObjectArithmeticProcessor().Sum(Value, other.Value), Presenter) : new Scalar(Value, Presenter);
        }

        IScalar IScalar.Substract(IScalar other)
        {
            return Substract(other);
        }
        public virtual Scalar Substract(IScalar other)
        {
            return other != null ? new Scalar(new ObjectArithmeticProcessor().Substraction(Value, other.Value), Presenter) : new Scalar(Value, Presenter);
        }

        public static Scalar operator +(Scalar item1, Scalar item2)
        {
            // A null left operand returns a copy of the right one, and two null operands give
            // null.
            return item1 != null ? item1.Add(item2) : item2?.Add(null);
        }

        public static Scalar operator -(Scalar item1, Scalar item2)
        {
            // Unlike +, subtraction requires a left operand, because there is nothing to negate
            // against.
            if (null == item1)
            {
                throw new ArgumentNullException(nameof(item1));
            }

            return item1.Substract(item2);
        }
    }
}
