/*
 * Decides whether two merge items count as equal, using per-type comparers registered once through
 * the shared instance and otherwise falling back to Equals. Each registered comparer is wrapped so
 * it takes objects and casts them back to its type. Every Compare overload funnels into the
 * three-argument one, which picks the comparer by the type it is given.
 */
using System;
using System.Collections.Generic;

namespace DRADELIN.Base.MergeUtils
{
    public class MergeEqualityFactory
    {
        private static MergeEqualityFactory _instance;
        /// <summary>
        /// The instance is created on first access and reused, so all comparers registered through
        /// it are visible to every later Compare call.
        /// </summary>
        public static MergeEqualityFactory Instance => _instance ?? (_instance = new MergeEqualityFactory());
        private Dictionary<Type, Func<object, object, bool>> Comparers { get; } = new Dictionary<Type, Func<object, object, bool>>();
        
        private MergeEqualityFactory()
        {
        }
        
        public void RegisterComparer<T>(Func<T, T, bool> comparer)
        {
            if (comparer == null)
            {
                throw new ArgumentNullException(nameof(comparer));
            }

            // Each type may have only one comparer, so registering a second one for the same type
            // throws instead of replacing the first.
            if (Comparers.ContainsKey(typeof(T)))
            {
                throw new InvalidOperationException();
            }

            Comparers.Add(typeof(T), (o1, o2) => comparer((T)o1, (T)o2));
        }

        public bool Compare<T>(T item1, T item2)
        {
            // The lookup uses the static type T, not the runtime type. For example,
            // Compare<object>("a", "a") ignores a comparer registered for string and falls back to
            // Equals.
            return Compare(item1, item2, typeof(T));
        }

        public bool Compare(object item1, object item2)
        {
            // When both items are null, both types are null and therefore equal, and the
            // three-argument call then returns true through its reference check.
            return item1?.GetType() == item2?.GetType() && Compare(item1, item2, item1?.GetType());
        }

        public bool Compare(object item1, object item2, Type type)
        {
            // This is reference equality on objects, so it also covers two nulls. Boxed value
            // types are distinct references and fall through to the later checks.
            if (item1 == item2)
            {
                return true;
            }

            if (item1 == null || item2 == null || null == type)
            {
                return false;
            }

            if (!Comparers.ContainsKey(type))
            {
                return item1.Equals(item2);
            }

            return Comparers[type].Invoke(item1, item2);
        }
    }
}
