/*
 * Adds a typed Format overload to the framework's custom formatter contract.
 */
using System;

namespace DRADELIN.Base.Common.Utils.Formatting
{
    public interface ICustomFormatter<in T> : ICustomFormatter
    {
        string Format(string format, T arg, IFormatProvider formatProvider);
    }

}
