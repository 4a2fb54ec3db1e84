using Tortalor.Aquilon2.Core;

namespace DRADELIN.Base.Common.Core
{
    /// <summary>
    /// расширение для Query
    /// </summary>
    public static class QueryExtensions
    {
        /// <summary>
        /// вставить фильтр, если value не null
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance"></param>
        /// <param name="alias"></param>
        /// <param name="sign"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Query AppendFilter<T>(this Query instance, string alias, SearchSign sign, T value)
        {
            // For a non-nullable value type this test is always true, so the condition is always
            // added.
            if ( null != value )
            {
                // A null value skips the condition instead of matching NULL; the same rule holds
                // for the two overloads below.
                return instance.Condition(alias, sign, value);
            }

            return instance;
        }

        /// <summary>
        /// вставить фильтр, если value не null
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance"></param>
        /// <param name="id"></param>
        /// <param name="sign"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Query AppendFilter<T>(this Query instance, long id, SearchSign sign, T value)
        {
            if ( null != value )
            {
                return instance.Condition(id, sign, value);
            }

            return instance;
        }

        /// <summary>
        /// вставить фильтр, если value не null
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance"></param>
        /// <param name="itemField"></param>
        /// <param name="sign"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Query AppendFilter<T>(this Query instance, DbItemField itemField, SearchSign sign, T value)
        {
            if ( null != value )
            {
                return instance.Condition(itemField, sign, value);
            }

            return instance;
        }
    }
}
