/*
 * Wraps a raw value, such as a database field, in an IScalar that carries its presenter.
 * CreateScalar converts the value to the requested type. It then picks a typed Scalar<T> for the
 * types it knows and falls back to the untyped Scalar for everything else.
 */
using System;
using DRADELIN.Base.Common.Utils.Reflection;
using DRADELIN.Base.Metrics.Contracts;

namespace DRADELIN.Base.Metrics.Common
{
    /// <summary>
    /// Класс, предоставляющий общие методы Metric-сервисов для работы со скалярами (IScalar).
    /// </summary>
    public class ScalarFactory
    {
        /// <summary>
        /// Создает скаляр на основе переданных значении с определенным типом.
        /// Неподдержтваемые типы оборачываются в Scalar.
        /// </summary>
        /// <param name="scalar">Значение для оборачивания.</param>
        /// <param name="type">Тип значения.</param>
        /// <param name="presenter">Представитель значения.</param>
        /// <returns>Возвращает скаляр, который оборачивает значение.</returns>
        public IScalar CreateScalar(object scalar, Type type, IPresenter presenter)
        {
            // A missing type is treated as object.
            if (type == null)
            {
                type = typeof(object);
            }

            // Null and DBNull become an untyped Scalar holding what ReflectionUtils.GetDefault
            // gives for the type, not a typed Scalar<T>.
            if (scalar == null || scalar is DBNull)
            {
                return new Scalar(ReflectionUtils.GetDefault(type), presenter);
            }

            try
            {
                scalar = ReflectionUtils.GetValueOfType(scalar, type);

                // Matches on the converted value's runtime type. Float, byte and other types match
                // no case and become an untyped Scalar below.
                switch (scalar)
                {
                    case long typedScalar:
                        return new Scalar<long>(typedScalar, presenter);

                    case double typedScalar:
                        return new Scalar<double>(typedScalar, presenter);

                    case decimal typedScalar:
                        return new Scalar<decimal>(typedScalar, presenter);

                    case bool typedScalar:
                        return new Scalar<bool>(typedScalar, presenter);

                    case int typedScalar:
                        return new Scalar<int>(typedScalar, presenter);

                    case short typedScalar:
                        return new Scalar<short>(typedScalar, presenter);

                    case DateTime typedScalar:
                        return new Scalar<DateTime>(typedScalar, presenter);

                    case string typedScalar:
                        return new Scalar<string>(typedScalar, presenter);

                    case byte[] typedScalar:
                        return new Scalar<byte[]>(typedScalar, presenter);
                }
            }
            catch (NotSupportedException) { }

            // If GetValueOfType throws NotSupportedException, scalar still holds the unconverted
            // input, and that input is wrapped here. Other exceptions propagate to the caller.
            return new Scalar(scalar, presenter);
        }
    }
}
