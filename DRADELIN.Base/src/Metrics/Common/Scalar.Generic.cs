/*
 * Typed scalar that rejects, at construction, any value that is not a TValue, so the Value cast
 * below cannot fail.
 */
using System;
using DRADELIN.Base.Metrics.Contracts;

namespace DRADELIN.Base.Metrics.Common
{
    public class Scalar<TValue>: Scalar, IScalar<TValue>
    {
        public Scalar(object value): base(value)
        {
            // The base constructor has already stored the value. A null value also fails the "is"
            // test and throws.
            if (!(value is TValue))
            {
                throw new InvalidCastException();
            }
        }

        public Scalar(object value, IPresenter presenter) : base(value, presenter)
        {
            if (!(value is TValue))
            {
                throw new InvalidCastException();
            }
        }

        /// <summary>
        /// Forwards to the untyped-presenter constructor, so the type check still applies.
        /// </summary>
        public Scalar(object value, IPresenter<TValue> presenter): this(value, (IPresenter)presenter)
        {
        }

        public new TValue Value => (TValue)base.Value;
    }
}
