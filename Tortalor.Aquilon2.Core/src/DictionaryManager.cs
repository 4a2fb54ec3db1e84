/*
 * Wraps one dictionary, which is stored as a Group in the dictionaries catalog, together with its
 * values, which are stored as items of that group. Title, Description, Alias, CurrentLanguage and
 * ID read and write the wrapped group. The insert, update, delete and select methods pass straight
 * through to that group. Values are loaded the first time DictionaryValues is read, using the
 * current ID and language, and are kept per instance. AddValue and RemoveValue update both that
 * cache and the database, while both GetValues methods query the database on each call.
 */
using System;
using System.Collections.Generic;
using static Tortalor.KORM.ORM;
using System.Data;
using Tortalor.Aquilon2.Core;

namespace Tortalor.Aquilon2.Core
{
    public class DictionaryManager
    {
        /// <summary>
        /// Keyed by display value. It stays null until DictionaryValues is first read or is set.
        /// </summary>
        private Dictionary<string, DictionaryValue> _dictionaryValues;

        public Group Group
        {
            get
            {
                return _group;
            }
        }

        /// <summary>
        /// This initializer runs before every constructor body, so each instance reads
        /// Dictionaries.DictCatId, loading it from DbInfo if needed. This happens even when the
        /// internal constructor then replaces the group.
        /// </summary>
        private Group _group = new Group(BaseInfo.ConfigSettings.DefaultLanguage, Dictionaries.DictCatId);

        public DictionaryManager()
        {

        }
        public DictionaryManager(ContentLanguage currentLanguage)
        {
            this.CurrentLanguage = currentLanguage;
            _group.CatalogId = Dictionaries.DictCatId;
        }
        public DictionaryManager(ContentLanguage currentLanguage,long id)
        {
            this.CurrentLanguage = currentLanguage;
            ID = id;
        }
        public DictionaryManager(ContentLanguage currentLanguage, string alias)
        {
            this.CurrentLanguage = currentLanguage;
            _group.Alias = alias;
        }

        /// <summary>
        /// Used by Dictionaries.GetDictionaries; the language is whatever the loaded group carries.
        /// </summary>
        internal DictionaryManager(Group gp)
        {
            _group = gp;
        }

        public Dictionary<string, DictionaryValue> DictionaryValues
        {
            get
            {
                // The values are loaded once, with the ID and language current at that moment.
                // Changing ID or CurrentLanguage later does not reload them.
                if (_dictionaryValues == null)
                {
                    _dictionaryValues = Dictionaries.GetValues(CurrentLanguage, ID);
                }
                return _dictionaryValues;

            }
            set
            {
                _dictionaryValues = value;
            }
        }

        public string Title
        {
            get
            {
                return _group.Title;
            }
            set
            {
                _group.Title = value;
            }
        }

        public string Description
        {
            get
            {
                return _group.Description;
            }
            set
            {
                _group.Description = value;
            }
        }

        public string Alias
        {
            get
            {
                return _group.Alias;
            }
            set
            {
                _group.Alias = value;
            }
        }

        public ContentLanguage CurrentLanguage
        {
            get
            {
                return _group.CurrentLanguage;
            }
            set
            {
                _group.CurrentLanguage = value;
            }
        }

        public long ID
        {
            get
            {
                return _group.ID;
            }
            set
            {
                _group.ID = value;
            }
        }

        /// <summary>
        /// Sets the value's dictionary to this ID, then adds the value unless its title already
        /// exists in its own language. Returns true when the value is inserted and false when a
        /// duplicate is logged; in ThrowOut mode a duplicate throws instead. Reading
        /// DictionaryValues here loads the cache if it is not loaded yet.
        /// </summary>
        public bool AddValue(DictionaryValue value)
        {
            value.DictionaryId = ID;
            // A new title in the cached language is added here; a value in another language, or a
            // title already cached, is checked against the database in the other branch.
            if (!DictionaryValues.ContainsKey(value.DisplayValue) && value.CurrentLanguage.ID == CurrentLanguage.ID)
            {
                value.InsertIdentity();
                DictionaryValues.Add(value.DisplayValue, value);
                return true;
            }
            else
            {
                System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[]
                    {
                        new System.Data.SqlClient.SqlParameter("@title", value.DisplayValue ?? string.Empty)
                    };
                // Counts the items of this group whose title column for the value's language
                // equals the display value. The table and column names are built from the catalog
                // and language IDs, while the title goes in as a parameter, with null sent as
                // empty. For example, catalog 5, language 2 and group 7 read Items_5.Title_2 where
                // GroupId = 7.
                if (Convert.ToInt64(DataQueries.GetScalar(string.Format(@"select count(*) from 
                Items_{0} where Title_{1} = @title and GroupId = {2}", Dictionaries.DictCatId, value.CurrentLanguage.ID, ID), parameters))==0)
                {
                    value.InsertIdentity();
                }
                else
                {
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut)
                    {
                        throw new Exception("Cannot add new value to dictionary, value alredy exist");
                    }
                    else
                    {
                        new Logs(1, "Cannot add new value to dictionary, value alredy exist").InsertIdentity();
                        return false;
                    }
                }
                // Only a value in the cached language is kept in the cache; its title may already
                // be a key, so the entry is replaced.
                if (value.CurrentLanguage.ID == CurrentLanguage.ID)
                {
                    DictionaryValues[value.DisplayValue] = value;
                }
                return true;
            }
        }

        /// <summary>
        /// Removes the title from the cache before deleting, so the cache entry is gone even when
        /// Delete returns false. A title that is not in the cache is simply ignored by Remove.
        /// </summary>
        public bool RemoveValue(DictionaryValue value)
        {
            DictionaryValues.Remove(value.DisplayValue);
            return value.Delete();
        }

        /// <summary>
        /// Each non-empty argument adds an exact-match condition, and all conditions are joined
        /// with AND. With all four arguments empty, every value of the dictionary is returned.
        /// Results pass through Dictionaries.GetValues, so values that share a title appear only
        /// once.
        /// </summary>
        public List<DictionaryValue> GetValues(string displayValue, string value_1, string value_2, string value_3)
        {
            FilterManager fm =  new FilterManager(CurrentLanguage,Dictionaries.DictCatId);
            if (!string.IsNullOrEmpty(displayValue))
            {
                fm.Conditions.Add(new SearchCondition(DbItemField.Title, SearchSign.Equal, LogicOperators.AND, displayValue));
            }
            if (!string.IsNullOrEmpty(value_1))
            {
                fm.Conditions.Add(new SearchCondition("DataValue1", Dictionaries.DictCatId, SearchSign.Equal, LogicOperators.AND, value_1));
            }
            if (!string.IsNullOrEmpty(value_2))
            {
                fm.Conditions.Add(new SearchCondition("DataValue2", Dictionaries.DictCatId, SearchSign.Equal, LogicOperators.AND, value_2));
            }
            if (!string.IsNullOrEmpty(value_3))
            {
                fm.Conditions.Add(new SearchCondition("DataValue3", Dictionaries.DictCatId, SearchSign.Equal, LogicOperators.AND, value_3));
            }
            List<DictionaryValue> dvs = new List<DictionaryValue>();
            foreach (DictionaryValue dv in Dictionaries.GetValues(CurrentLanguage, ID, fm).Values)
            {                
                dvs.Add(dv);
            }
            return dvs;
        }

        /// <summary>
        /// Overwrites the catalog, group and filter in the caller's LoadingArguments; the other
        /// settings in la are passed on unchanged. The display value is matched anywhere in the
        /// title, so "ed" becomes the pattern %ed%, while the three data values need exact matches.
        /// pages receives the page count from Item.GetItems, and items are not merged by title
        /// here.
        /// </summary>
        public List<DictionaryValue> GetValues(LoadingArguments la, string displayValue, string value_1, string value_2, string value_3, out long pages)
        {
            pages = 0;
            la.catalogId = Dictionaries.DictCatId;
            la.groupId = ID;
            FilterManager fm = new FilterManager(CurrentLanguage, Dictionaries.DictCatId);
            if (!string.IsNullOrEmpty(displayValue))
            {
                fm.Conditions.Add(new SearchCondition(DbItemField.Title, SearchSign.LIKE, LogicOperators.AND, "%" + displayValue + "%"));
            }
            if (!string.IsNullOrEmpty(value_1))
            {
                fm.Conditions.Add(new SearchCondition("DataValue1", Dictionaries.DictCatId, SearchSign.Equal, LogicOperators.AND, value_1));
            }
            if (!string.IsNullOrEmpty(value_2))
            {
                fm.Conditions.Add(new SearchCondition("DataValue2", Dictionaries.DictCatId, SearchSign.Equal, LogicOperators.AND, value_2));
            }
            if (!string.IsNullOrEmpty(value_3))
            {
                fm.Conditions.Add(new SearchCondition("DataValue3", Dictionaries.DictCatId, SearchSign.Equal, LogicOperators.AND, value_3));
            }
            la.filterManager = fm;

            List<DictionaryValue> dvs = new List<DictionaryValue>();
            foreach (Item item in Item.GetItems(la,out pages).Values)
            {
                dvs.Add(new DictionaryValue(item));
            }
            return dvs;
        }

        /// <summary>
        /// Reports success as the group ID being different from -1 after the insert.
        /// </summary>
        public bool InsertIdentity()
        {
            _group.InsertIdentity();
            return _group.ID != -1;
        }

        public bool InsertIdentity(IDbTransaction tran)
        {
            _group.InsertIdentity(tran);
            return _group.ID != -1;
        }

        /// <summary>
        /// Runs Delete and then Erase on the group, and returns only the result of Erase.
        /// </summary>
        public bool Delete()
        {
            _group.Delete();
            return _group.Erase();
        }

        /// <summary>
        /// Same order as Delete(), with both steps run inside the given transaction.
        /// </summary>
        public bool Delete(IDbTransaction tran)
        {
            _group.Delete(tran);
            return _group.Erase(tran);
        }

        public bool Update()
        {
            return _group.Update();
        }

        public bool Update(IDbTransaction tran)
        {
            return _group.Update(tran);
        }

        public void Select()
        {
            _group.Select();
        }

        public void Select(IDbTransaction tran)
        {
            _group.Select(tran);
        }
    }
}
