/*
 * Keeps all content languages and, per language, all catalogs in memory, loaded from the database
 * on demand. Reading IsActual is the trigger: with caching on and no actual cache, the thread
 * holding the lock marks loading, calls LoadCache and only then marks the cache actual. LoadCache
 * uses the shared Transaction if its connection is open, and otherwise opens its own. ClearCache
 * resets the actual flag so the next read reloads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Cache manager for Catalogs and Properties
    /// </summary>
    public static class CatalogsCache
    {
        static IDbTransaction _transaction = null;
        /// <summary>
        /// Transaction for catalogs cache
        /// </summary>
        public static IDbTransaction Transaction { get { return _transaction; } set { _transaction = value; } }
        /// <summary>
        /// Is cache actual
        /// </summary>
        public static bool IsActual
        {
            get
            {
                // With caching off this always returns false and never loads.
                if (!IsUseCache)
                    return false;
                
                if (!_isActual)
                {
                    // gg serializes loading. The lock is re-entrant, so when code run by LoadCache
                    // on the loader thread reads IsActual, it gets back in and lands in the else
                    // branch.
                    lock (gg)
                    {
                        if (!IsLoading && !_isActual)
                        {
                            IsLoading = true;
                            //LoadCache will call IsActual reset

                            IsActual = false;
                            if (Thread.CurrentThread.Name == null)
                            {
                                Thread.CurrentThread.Name = "CacheLoader";
                            }
                            _loaderThread = Thread.CurrentThread;

                            try
                            {
                                LoadCache();
                                // Only this getter sets the flag to true. A direct call to
                                // LoadCache leaves it false through ClearCache, so the next read
                                // loads again.
                                IsActual = true;
                            }
                            finally
                            {
                                IsLoading = false;
                                _loaderThread = null;
                            }
                        }
                        else
                        {
                            // The loader thread, threads named CacheLoader and background threads
                            // return at once with the current flag, which is false while loading.
                            // Other threads poll every 100 ms until IsLoading clears.
                            if (Thread.CurrentThread != _loaderThread && Thread.CurrentThread.Name != "CacheLoader" && !Thread.CurrentThread.IsBackground)
                            {
                                //Wait if cache is loading in some other thread
                                while (IsLoading)
                                {
                                    Thread.Sleep(100);
                                }
                            }
                        }
                    }
                }

                return _isActual;
            }
            set { _isActual = value; }
        }

        /// <summary>
        /// Flag to use cache
        /// </summary>
        public static bool IsUseCache {
            get
            {
                return _isUseCache;
            }
            set
            {
                _isUseCache = value;
            }
        }

        static bool _isActual = false;

        static object gg = new object();

        static Thread _loaderThread = null;

        static bool _isUseCache = true;

        static bool _isLoading = false;
        internal static bool IsLoading { get { return _isLoading; } set { _isLoading = value; } }

        static Dictionary<long, Dictionary<long, Catalog>> _catalogs = new Dictionary<long, Dictionary<long, Catalog>>();
        /// <summary>
        /// Cached catalogs for all languages
        /// </summary>
        public static Dictionary<long, Dictionary<long, Catalog>> Catalogs { get { return _catalogs; } set { _catalogs = value; } }

        /// <summary>
        /// Load Catalogs cache
        /// </summary>
        public static void LoadCache()
        {
            // The shared transaction is used only when it, its connection and an open state all
            // exist. Otherwise a fresh connection and transaction are created, committed on
            // success, or rolled back on failure before the exception is rethrown.
            if (_transaction == null || _transaction.Connection ==null || _transaction.Connection.State != ConnectionState.Open)
            {
                using (IDbConnection conn = KORM.ORM.DataProvider.GetNewDbConnection())
                {
                    try
                    {
                        _transaction = null;
                        conn.Open();
                        _transaction = conn.BeginTransaction();
                        LoadCache(_transaction);
                        _transaction.Commit();
                    }
                    catch (Exception e)
                    {
                        e.ToString();
                        if (_transaction != null)
                            _transaction.Rollback();
                        throw;
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                            conn.Close();
                    }
                }
            }
            else
            {
                LoadCache(_transaction);
            }

            // Transaction is one-shot: after a successful load it is cleared, so a caller must set
            // it again before each load.
            _transaction = null;
        }

        /// <summary>
        /// Load Catalogs cache
        /// </summary>
        /// <param name="tran">Transaction</param>
        public static void LoadCache(IDbTransaction tran)
        {
            // Clearing first supplies an empty dictionary, so the Add below can't meet a language
            // ID left from a previous load.
            ClearCache();

            BaseInfo.ContentLanguages = ContentLanguage.GetAllFromDB(tran);
            foreach (ContentLanguage lang in BaseInfo.ContentLanguages.Values)
            {
                // Loading order is languages into BaseInfo.ContentLanguages, then each language's
                // catalogs, then each catalog's own cache, all on the same transaction.
                Catalogs.Add(lang.ID, Catalog.GetAllCatalogs(lang, tran));

                foreach (Catalog cat in Catalogs[lang.ID].Values)
                {
                    cat.LoadCache(lang, tran);
                }
            }
        }

        /// <summary>
        /// Clear cache
        /// </summary>
        public static void ClearCache()
        {
            // Replaces the dictionary rather than emptying it, so a reference taken earlier from
            // Catalogs keeps the old contents.
            _catalogs = new Dictionary<long, Dictionary<long, Catalog>>();

            IsActual = false;
        }

    }
}
