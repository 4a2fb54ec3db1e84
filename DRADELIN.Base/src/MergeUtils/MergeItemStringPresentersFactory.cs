/*
 * Turns merge items into display strings, using a per-type presenter registered once through the
 * shared instance and otherwise using ToString. All the overloads funnel into the one that takes
 * an explicit type, which picks the presenter by that type.
 */
using System;
using System.Collections.Generic;

namespace DRADELIN.Base.MergeUtils
{
    public class MergeItemStringPresentersFactory
    {
        private static MergeItemStringPresentersFactory _instance;
        public static MergeItemStringPresentersFactory Instance => _instance ?? (_instance = new MergeItemStringPresentersFactory());
        private Dictionary<Type, Func<object, string>> StringPresenters { get; } = new Dictionary<Type, Func<object, string>>();
        
        private MergeItemStringPresentersFactory()
        {
        }

        public void RegisterStringPresenter<T>(Func<T, string> stringPresenter)
        {
            if (stringPresenter == null)
            {
                throw new ArgumentNullException(nameof(stringPresenter));
            }

            // Each type takes one presenter; a second registration for the same type throws rather
            // than overwriting the first.
            if (StringPresenters.ContainsKey(typeof(T)))
            {
                throw new InvalidOperationException();
            }

            StringPresenters.Add(typeof(T), (o1) => stringPresenter((T)o1));
        }

        public string GetStringRepresentation<T>(T item)
        {
            // The presenter is looked up by the static type T, so an item passed as object uses
            // ToString even if its runtime type has a presenter.
            return GetStringRepresentation(item, typeof(T));
        }

        public string GetStringRepresentation(object item)
        {
            return GetStringRepresentation(item, item?.GetType());
        }

        public string GetStringRepresentation(object item, Type type)
        {
            // A null item or a null type yields an empty string, so callers never receive null
            // from this path.
            if (null == type || item == null)
            {
                return "";
            }

            if (!StringPresenters.ContainsKey(type))
            {
                return item.ToString();
            }

            return StringPresenters[type].Invoke(item);
        }
    }
}
