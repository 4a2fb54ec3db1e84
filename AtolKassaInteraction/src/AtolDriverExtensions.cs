namespace AtolKassaInteraction
{
    using Atol.Drivers10.Fptr;
    using AtolKassaInteraction.InteractionModel;
    using BaseKassaInteraction.Model;
    using System;
    using System.Threading.Tasks;
    using DRADELIN.Base.Common.Utils.Json;
    /// <summary>
    /// Driver extensions.
    /// </summary>
    public static class AtolDriverExtensions
    {
        /// <summary>
        /// Gets current driver error.
        /// </summary>
        /// <param name="instance">Driver instance.</param>
        /// <returns>Driver error object.</returns>
        /// <exception cref="ArgumentNullException">Instance is null.</exception>
        public static DriverError GetCurrentError(this IFptr instance)
        {
            // Both null checks run before any driver call, so a null instance fails here and never
            // inside the driver.
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // The code is read before the description, and both come from whatever driver call ran
            // last. Call this straight after the failing driver call, before any other call on the
            // same instance.
            var code = instance.errorCode();
            var description = instance.errorDescription();

            return new DriverError
            {
                Code = code,
                Description = description
            };
        }

        /// <summary>
        /// Gets current driver error asynchronously.
        /// </summary>
        /// <param name="instance">Driver instance.</param>
        /// <returns>Driver error object.</returns>
        /// <exception cref="ArgumentNullException">Instance is null.</exception>
        public static async Task<DriverError> GetCurrentErrorAsync(this IFptr instance)
        {
            // This check runs synchronously, before the first await, so the caller gets the
            // exception as soon as the task is awaited.
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // Each read runs on a thread-pool thread, one after the other. The code and the
            // description are read in the same order as the synchronous version.
            var code = await Task.Run(() => instance.errorCode());
            var description = await Task.Run(() => instance.errorDescription());

            return new DriverError
            {
                Code = code,
                Description = description
            };
        }

        /// <summary>
        /// Throws exception with current driver error.
        /// </summary>
        /// <param name="instance">Driver instance.</param>
        /// <exception cref="ArgumentNullException">Instance is null.</exception>
        /// <exception cref="AtolDriverException">Driver error.</exception>
        public static void ThrowCurrentError(this IFptr instance)
        {
            // The instance check comes first, so a null instance gives ArgumentNullException and
            // not a driver exception.
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // This method never returns normally. A success code still produces an exception, so
            // call it only after a driver call has failed.
            throw new AtolDriverException(instance.GetCurrentError());
        }

        /// <summary>
        /// Throws exception with current driver error.
        /// </summary>
        /// <param name="instance">Driver instance.</param>
        /// <returns>Task.</returns>
        /// <exception cref="ArgumentNullException">Instance is null.</exception>
        /// <exception cref="AtolDriverException">Driver error.</exception>
        public static async Task ThrowCurrentErrorAsync(this IFptr instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // The error is read asynchronously before the exception is built, so the awaited task
            // faults with AtolDriverException.
            throw new AtolDriverException(await GetCurrentErrorAsync(instance));
        }

        /// <summary>
        /// Sets driver parameter with typed value.
        /// </summary>
        /// <typeparam name="T">Type of value.</typeparam>
        /// <param name="instance">Driver instance.</param>
        /// <param name="parameter">Parameter to set.</param>
        /// <param name="value">Value to set.</param>
        /// <exception cref="ArgumentNullException">Instance is null.</exception>
        public static void SetParameter<T>(this IFptr instance, int parameter, T value)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // Boxing to object sends the call to the non-generic overload. Without the cast, the
            // generic method would call itself.
            instance.SetParameter(parameter, (object)value);
        }

        /// <summary>
        /// Sets driver parameter with typed value as asynchronus task.
        /// </summary>
        /// <typeparam name="T">Type of value.</typeparam>
        /// <param name="instance">Driver instance.</param>
        /// <param name="parameter">Parameter to set.</param>
        /// <param name="value">Value to set.</param>
        /// <returns>Asynchronous task.</returns>
        /// <exception cref="ArgumentNullException">Instance is null.</exception>
        public static async Task SetParameterAsync<T>(this IFptr instance, int parameter, T value)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // The cast to object selects the non-generic asynchronous overload. Without it, the
            // generic method would recurse.
            await instance.SetParameterAsync(parameter, (object)value);
        }

        /// <summary>
        /// Sets value of parameter.
        /// </summary>
        /// <param name="instance">Driver instance.</param>
        /// <param name="parameter">Parameter to set.</param>
        /// <param name="value">Value to set.</param>
        /// <exception cref="ArgumentNullException">Instance is null.</exception>
        public static void SetParameter(this IFptr instance, int parameter, object value)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // Pattern order matters only for types that do not overlap. A null value matches no
            // type pattern and falls through to the default branch.
            switch (value)
            {
                // The cast is unchecked, so negative values wrap. For example, -1 is sent as
                // 4294967295.
                case int intValue:
                    instance.setParam(parameter, (uint)intValue);
                    return;
                // A negative short sign-extends before the wrap. For example, -2 becomes
                // 4294967294.
                case short shortValue:
                    instance.setParam(parameter, (uint)shortValue);
                    return;
                case ushort ushortValue:
                    instance.setParam(parameter, (uint)ushortValue);
                    return;
                case byte byteValue:
                    instance.setParam(parameter, (uint)byteValue);
                    return;
                case uint uintValue:
                    instance.setParam(parameter, uintValue);
                    return;
                case double doubleValue:
                    instance.setParam(parameter, doubleValue);
                    return;
                case float floatValue:
                    instance.setParam(parameter, (double)floatValue);
                    return;
                // Decimal is narrowed to double, so values beyond double precision are rounded.
                // For example, 0.1m becomes the nearest double to 0.1.
                case decimal decimalValue:
                    instance.setParam(parameter, (double)decimalValue);
                    return;
                case bool boolValue:
                    instance.setParam(parameter, boolValue);
                    return;
                case DateTime datetimeValue:
                    instance.setParam(parameter, datetimeValue);
                    return;
                case string stringValue:
                    instance.setParam(parameter, stringValue);
                    return;
                case byte[] binaryValue:
                    instance.setParam(parameter, binaryValue);
                    return;
                default:
                    // Any other type is sent as its serialized text. A null value becomes an empty
                    // string, so the driver always receives a string here.
                    instance.setParam(parameter, value?.Serialize() ?? string.Empty);
                    return;
            }
        }

        /// <summary>
        /// Sets value of parameter as asynchronus task.
        /// </summary>
        /// <param name="instance">Driver instance.</param>
        /// <param name="parameter">Parameter to set.</param>
        /// <param name="value">Value to set.</param>
        /// <returns>Asynchronous task.</returns>
        /// <exception cref="ArgumentNullException">Instance is null.</exception>
        public static async Task SetParameterAsync(this IFptr instance, int parameter, object value)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // The whole type switch runs on a thread-pool thread, so a serializer exception
            // surfaces when the task is awaited.
            await Task.Run(() => instance.SetParameter(parameter, value));
        }

        /// <summary>
        /// Gets driver parameter typed values.
        /// </summary>
        /// <typeparam name="T">Type of parameter value.</typeparam>
        /// <param name="instance">Driver instance.</param>
        /// <param name="parameter">Parameter to get value.</param>
        /// <returns>Value of the parameter.</returns>
        /// <exception cref="ArgumentNullException">Instance is null.</exception>
        public static T GetParameter<T>(this IFptr instance, int parameter)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // Each supported type compares T exactly. Nullable types such as int? are not matched
            // and go to the deserializing fallback.
            if (typeof(T) == typeof(int))
            {
                // The driver returns an unsigned value. Values above int.MaxValue wrap to negative
                // numbers, for example 4294967295 becomes -1.
                return (T)(object)(int)instance.getParamInt(parameter);
            }

            if (typeof(T) == typeof(uint))
            {
                return (T)(object)instance.getParamInt(parameter);
            }

            if (typeof(T) == typeof(short))
            {
                // The narrowing cast keeps only the low 16 bits. For example, 65537 becomes 1.
                return (T)(object)(short)instance.getParamInt(parameter);
            }

            if (typeof(T) == typeof(ushort))
            {
                return (T)(object)(ushort)instance.getParamInt(parameter);
            }

            if (typeof(T) == typeof(byte))
            {
                // Only the low 8 bits are kept. For example, 257 becomes 1.
                return (T)(object)(byte)instance.getParamInt(parameter);
            }

            if (typeof(T) == typeof(double))
            {
                return (T)(object)instance.getParamDouble(parameter);
            }

            if (typeof(T) == typeof(float))
            {
                return (T)(object)(float)instance.getParamDouble(parameter);
            }

            if (typeof(T) == typeof(decimal))
            {
                // The cast from double to decimal throws OverflowException for NaN, infinity, or
                // values outside the decimal range.
                return (T)(object)(decimal)instance.getParamDouble(parameter);
            }

            if (typeof(T) == typeof(bool))
            {
                return (T)(object)instance.getParamBool(parameter);
            }

            if (typeof(T) == typeof(DateTime))
            {
                return (T)(object)instance.getParamDateTime(parameter);
            }

            if (typeof(T) == typeof(string))
            {
                return (T)(object)instance.getParamString(parameter);
            }

            if (typeof(T) == typeof(byte[]))
            {
                return (T)(object)instance.getParamByteArray(parameter);
            }

            // Any other type is read as a string and deserialized. default(T) is passed as the
            // fallback value when deserialization does not produce one.
            return instance.getParamString(parameter).Deserialize<T>(default(T));
        }

        /// <summary>
        /// Gets driver parameter typed values  as asynchronus task.
        /// </summary>
        /// <typeparam name="T">Type of parameter value.</typeparam>
        /// <param name="instance">Driver instance.</param>
        /// <param name="parameter">Parameter to set value.</param>
        /// <returns>Value of the parameter.</returns>
        /// <exception cref="ArgumentNullException">Instance is null.</exception>
        public static async Task<T> GetParameterAsync<T>(this IFptr instance, int parameter)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // The whole typed read, including the fallback deserialization, runs on a thread-pool
            // thread.
            return await Task.Run(() => instance.GetParameter<T>(parameter));
        }
    }
}
