/*
 * Sets up and reads the dictionaries subsystem, which stores each dictionary as a group and each
 * entry as an item inside one system catalog. The catalog ID is kept in the DbInfo setting
 * SystemSettings/DictionariesCatalogId and cached in a static field. InitDictionaries creates the
 * catalog, its property group and three lingual string properties in one transaction and records
 * the ID. GetDictionaries wraps each group in a DictionaryManager, and GetValues loads a
 * dictionary's items keyed by title, which DictionaryManager uses for its cached values.
 */
using System;
using System.Collections.Generic;
using static Tortalor.KORM.ORM;
using System.Data;
using Tortalor.Aquilon2.Core;

namespace Tortalor.Aquilon2.Core
{
    [Serializable]
    public class Dictionaries
    {
        /// <summary>
        /// Zero means the ID is not loaded yet. The cache is static, so every caller in the process
        /// shares it.
        /// </summary>
        private static long _dictsCatalogId = 0;
        public static long DictCatId
        {
            get
            {
                // The first read after start-up, or after a failed InitDictionaries, loads the
                // setting through DbInfo and parses it as a long. Later reads return the cached
                // field.
                if (_dictsCatalogId == 0)
                {
                    _dictsCatalogId = long.Parse(DbInfo.GetValue("SystemSettings", "DictionariesCatalogId"));
                }
                return _dictsCatalogId;
            }
            private set
            {
                // The setting is written before the field, so if the update throws, the cached ID
                // keeps its old value.
                DbInfo.SetValue("SystemSettings", "DictionariesCatalogId", value.ToString());
                _dictsCatalogId = value;
            }
        }

        public static bool InitDictionaries(User owner)
        {
            bool result = false;
            // Catalog caching is switched off for the whole setup and switched back on at the end.
            CatalogsCache.IsUseCache = false;
            ContentLanguage cl = BaseInfo.ConfigSettings.DefaultLanguage;
            using (IDbConnection conn = DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();


                    Catalog cat = new Catalog(cl, "Dictionaries subsystem", "Dictionaries", owner);
                    cat.IsSystem = true;
                    cat.InsertIdentity(tran);

                    // The row is inserted in the transaction, so a rollback takes it away with the
                    // catalog; running setup twice inserts a duplicate setting.
                    DbInfo.AddValue("SystemSettings", "DictionariesCatalogId", cat.ID.ToString(), tran);
                    // Setting the field directly lets the DictCatId reads below return the new ID
                    // without calling DbInfo.GetValue outside the transaction.
                    _dictsCatalogId = cat.ID;

                    PropertiesGroup pg = new PropertiesGroup(cl, DictCatId);
                    pg.Title = "Dictionary value properties";
                    pg.IsGroup = false;
                    pg.IsGlobal = true;
                    pg.InsertIdentity(tran);

                    // DataValue1 to DataValue3 are the property names that
                    // DictionaryManager.GetValues filters on.
                    new StringProperty(cl, DictCatId) { Title = "DataValue1", PropertiesGroupId = pg.ID, IsGlobal = true, IsGroup = false, IsLingual = true }.InsertIdentity(tran);
                    new StringProperty(cl, DictCatId) { Title = "DataValue2", PropertiesGroupId = pg.ID, IsGlobal = true, IsGroup = false, IsLingual = true }.InsertIdentity(tran);
                    new StringProperty(cl, DictCatId) { Title = "DataValue3", PropertiesGroupId = pg.ID, IsGlobal = true, IsGroup = false, IsLingual = true }.InsertIdentity(tran);

                    tran.Commit();
                    result = true;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    // Clearing the field after the rollback makes the next DictCatId read go back
                    // to DbInfo instead of returning the ID of a catalog that was rolled back.
                    _dictsCatalogId = 0;
                    // In ThrowOut mode the exception propagates; otherwise it is logged and the
                    // method returns false.
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut)
                    {
                        throw ex;
                    }
                    new Logs(1, "Cannot init dictionaries subsystem, Error: " + ex.Message, ex.StackTrace).InsertIdentity();
                    result = false;
                }
                finally
                {
                    conn.Close();
                }
            }
            CatalogsCache.IsUseCache = true;
            return result;
        }

        public static Dictionary<long, DictionaryManager> GetDictionaries(ContentLanguage language, IDbTransaction tran)
        {
            Dictionary<long, DictionaryManager> groups = new Dictionary<long, DictionaryManager>();
            // Every group of the dictionaries catalog, in any status, becomes a manager keyed by
            // the group ID.
            foreach (Group gp in Group.GetGroups(language, DictCatId,0,HolderStatus.All,tran).Values)
            {
                groups.Add(gp.ID, new DictionaryManager(gp));
            }
            return groups;
        }

        public static Dictionary<string, DictionaryValue> GetValues(ContentLanguage language, long dictionary)
        {
            // The filter has no conditions added, so every item of the dictionary is loaded.
            FilterManager fm = new FilterManager(language, DictCatId);
            return GetValues(language, dictionary, fm);
        }

        public static Dictionary<string, DictionaryValue> GetValues(ContentLanguage language, long dictionary, FilterManager fm)
        {
            Dictionary<string, DictionaryValue> groups = new Dictionary<string, DictionaryValue>();
            SortManager psm = new SortManager();
            // Items come sorted by SortIndex ascending, and the first item with a given title
            // wins. For example, titles A, B and A at sort indexes 1, 2 and 3 give two entries: A
            // from index 1, and B. The later A is dropped.
            psm.Conditions.Add(new SortCondition(DbItemField.SortIndex, SortModes.ASC));
            foreach (Item item in Item.GetItems(language, DictCatId, dictionary, HolderStatus.All, LoadingType.GlobalProperties, psm, fm).Values)
            {
                if (!groups.ContainsKey(item.Title))
                {
                    groups.Add(item.Title, new DictionaryValue(item));
                }
            }
            return groups;
        }

    }
}
