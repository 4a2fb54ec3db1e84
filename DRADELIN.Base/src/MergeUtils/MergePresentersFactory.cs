/*
 * Keeps a registry of merge presenter factories, each stored under a unique key together with a
 * unique localized name. Callers create a presenter either by key or for a merge type. For a merge
 * type, an optional strategy turns the merge type into a key; without a strategy, the first
 * registered key is used. Unknown or null keys produce null instead of an exception. The key and
 * name pairs can be listed for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Common.Utils.Delegates;

namespace DRADELIN.Base.MergeUtils
{
    public class MergePresentersFactory
    {
        private static MergePresentersFactory _instance;
        public static MergePresentersFactory Instance => _instance ?? (_instance = new MergePresentersFactory());
        /// <summary>
        /// Maps each key to a tuple of the localized name (Item1) and the factory that builds the
        /// presenter (Item2).
        /// </summary>
        private Dictionary<string, Tuple<string, Func<IMergePresenter>>> Presenters { get; } = new Dictionary<string, Tuple<string, Func<IMergePresenter>>>();
        private Func<string, string> _currentPresenterStrategy = null;

        private MergePresentersFactory()
        {
        }

        /// <summary>
        /// Passing null clears the strategy, so CreateCurrentPresenter goes back to using the first
        /// key in the dictionary.
        /// </summary>
        public void SetCurrentPresenterStrategy(Func<string, string> strategy)
        {
            _currentPresenterStrategy = strategy;
        }

        public void RegisterPresenter(string key, string localizedName, Func<IMergePresenter> factory)
        {
            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (localizedName == null)
            {
                throw new ArgumentNullException(nameof(localizedName));
            }

            if (Presenters.ContainsKey(key))
            {
                throw new InvalidOperationException();
            }

            // Localized names must also be unique, which keeps entries in RegisteredPresenters
            // distinguishable by name.
            if (Presenters.Any(p => p.Value?.Item1 == localizedName))
            {
                throw new InvalidOperationException();
            }
            
            Presenters.Add(key, new Tuple<string, Func<IMergePresenter>>(localizedName, factory));
        }

        public IMergePresenter CreatePresenter(string key)
        {
            // A key the strategy does not know, or a null key, gives null here, so callers of both
            // create methods must handle a null presenter.
            if (key == null || !Presenters.ContainsKey(key))
            {
                return null;
            }

            return Presenters[key].Item2.SafeInvoke();
        }

        private string GetCurrentPresenterKey(string mergeType)
        {
            if (_currentPresenterStrategy != null)
            {
                return _currentPresenterStrategy.SafeInvoke(mergeType);
            }
            // With nothing registered, this returns null, and CreatePresenter then returns null as
            // well.
            return Presenters.Keys.FirstOrDefault();
        }

        public IMergePresenter CreateCurrentPresenter(string mergeType)
        {
            return CreatePresenter(GetCurrentPresenterKey(mergeType));
        }

        /// <summary>
        /// This is recomputed on each enumeration and pairs each key with its localized name.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> RegisteredPresenters =>
            Presenters.Select(p => new KeyValuePair<string, string>(p.Key, p.Value.Item1));
    }
}
