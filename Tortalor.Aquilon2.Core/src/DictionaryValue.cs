/*
 * Wraps an Item of the dictionaries catalogue as one dictionary entry: the item's title is the
 * display text, the group ID is the dictionary ID, and properties found by the aliases DataValue1
 * to DataValue3 hold extra data. Constructors either build a new Item, optionally loading the
 * catalogue's global properties and indexing them by alias, or wrap an Item already loaded. Update
 * reads the stored title first, rewrites every stored copy of it in properties across all
 * catalogues that point at this dictionary, and only then saves the item, all within one
 * transaction.
 */
using System;
using System.Collections.Generic;
using Tortalor.KORM;
using static Tortalor.KORM.ORM;
using System.Data;
using System.Text;
using Tortalor.Aquilon2.Core;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// DictionaryManager keys its cached entries by DisplayValue, so a change of title through
    /// Update leaves any such cache holding the old key.
    /// </summary>
    [Serializable]
    public class DictionaryValue : DataElement
    {
        /// <summary>
        /// Neither this constructor nor the language-only one loads properties, so the DataValue
        /// accessors depend on the aliases already being in the Item's AliasProperties.
        /// </summary>
        public DictionaryValue()
        {
            Item = new Item(BaseInfo.ConfigSettings.DefaultLanguage, Dictionaries.DictCatId);
        }

        public DictionaryValue(ContentLanguage currentLanguage)
        {
            Item = new Item(currentLanguage, Dictionaries.DictCatId);
            CurrentLanguage = currentLanguage;
        }

        public DictionaryValue(ContentLanguage currentLanguage, string displayValue, string dataValue1, string dataValue2, string dataValue3)
        {
            Item = new Item(currentLanguage, Dictionaries.DictCatId);
            // The false argument is the same one Update uses when collecting the properties whose
            // values live in the Items tables.
            Item.Properties = Property.GetGlobalProperties(Dictionaries.DictCatId, currentLanguage, false);
            foreach (Property p in Item.Properties.Values)
            {
                Item.AliasProperties.Add(p.Alias, p);
            }
            this.CurrentLanguage = currentLanguage;
            this.DisplayValue = displayValue;
            this.DataValue1 = dataValue1;
            this.DataValue2 = dataValue2;
            this.DataValue3 = dataValue3;
        }
        public DictionaryValue(long dictionaryId, ContentLanguage currentLanguage, string displayValue, string dataValue1, string dataValue2, string dataValue3)
        {
            Item = new Item(currentLanguage, Dictionaries.DictCatId);
            Item.Properties = Property.GetGlobalProperties(Dictionaries.DictCatId, currentLanguage, false);
            foreach (Property p in Item.Properties.Values)
            {
                Item.AliasProperties.Add(p.Alias, p);
            }
            // The dictionary is set before the texts; DictionaryManager.AddValue sets the same
            // value again from its own group ID.
            this.DictionaryId = dictionaryId;
            this.CurrentLanguage = currentLanguage;
            this.DisplayValue = displayValue;
            this.DataValue1 = dataValue1;
            this.DataValue2 = dataValue2;
            this.DataValue3 = dataValue3;
        }

        /// <summary>
        /// Wraps the given item as is; nothing is loaded or checked, so the DataValue accessors
        /// work only if the item carries the alias properties.
        /// </summary>
        public DictionaryValue(Item item)
        {
            Item = item;
        }

        public ContentLanguage CurrentLanguage
        {
            get
            {
                return Item.CurrentLanguage;
            }
            set
            {
                Item.CurrentLanguage = value;
            }
        }
        /// <summary>
        /// The dictionary is the group holding the entry, which is why Dictionaries.GetValues and
        /// DictionaryManager filter entries by group ID.
        /// </summary>
        public long DictionaryId
        {
            get
            {
                return GroupId;
            }
            set
            {
                GroupId = value;
            }
        }
        /// <summary>
        /// The title is also the key in the dictionaries returned by Dictionaries.GetValues, where
        /// repeated titles keep only the first entry.
        /// </summary>
        public string DisplayValue
        {
            get
            {
                return Item.Title;
            }
            set
            {
                Item.Title = value;
            }
        }
        /// <summary>
        /// Each DataValue accessor goes through AliasProperties to the property's StringValue, so a
        /// missing alias entry fails on both read and write.
        /// </summary>
        public string DataValue1
        {
            get
            {
                return Item.AliasProperties["DataValue1"].StringValue;
            }
            set
            {
                Item.AliasProperties["DataValue1"].StringValue = value;
            }
        }
        public string DataValue2
        {
            get
            {
                return Item.AliasProperties["DataValue2"].StringValue;
            }
            set
            {
                Item.AliasProperties["DataValue2"].StringValue = value;
            }
        }
        public string DataValue3
        {
            get
            {
                return Item.AliasProperties["DataValue3"].StringValue;
            }
            set
            {
                Item.AliasProperties["DataValue3"].StringValue = value;
            }
        }

        /// <summary>
        /// Inserted first to get an ID, then updated, presumably so the property values are written
        /// against that ID; the two calls do not share a transaction.
        /// </summary>
        public bool InsertIdentity()
        {
            Item.InsertIdentity();
            Item.Update();
            // -1 means no ID was assigned; the result of the Update call is not checked.
            return Item.ID != -1;
        }

        /// <summary>
        /// Both calls share the caller's transaction, so a rollback removes the insert and the
        /// update together.
        /// </summary>
        public bool InsertIdentity(IDbTransaction tran)
        {
            Item.InsertIdentity(tran);
            Item.Update(tran);
            return Item.ID != -1;
        }

        /// <summary>
        /// Runs the rename and its propagation in one new transaction so a failure rolls back every
        /// table.
        /// </summary>
        public override bool Update()
        {
            bool result = false;
            using (IDbConnection _conn = DataProvider.GetNewDbConnection())
            {
                IDbTransaction _tran = null;
                try
                {
                    _conn.Open();
                    _tran = _conn.BeginTransaction();

                    // The overload it calls returns true whenever it finishes, so only an
                    // exception leads to the catch block.
                    this.Update(_tran);

                    _tran.Commit();
                    result = true;
                }
                catch (Exception ex)
                {
                    // If opening the connection fails, _tran is still null and Rollback throws.
                    _tran.Rollback();
                    // Rethrow or log follows Logs.LoggingType, the same policy as the other
                    // transactional wrappers here.
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut)
                    {
                        throw ex;
                    }
                    new Logs(1, "Cannot update DictionaryValue, Error: " + ex.Message, ex.StackTrace).InsertIdentity();
                    result = false;
                }
                finally
                {
                    _conn.Close();
                }
            }
            return result;
        }

        public bool Update(IDbTransaction UpdateDictTran)
        {
            // Reads the stored title before the item is saved, so the old value is known for the
            // rename.
            Item _old_item = new Item(CurrentLanguage, Dictionaries.DictCatId, Item.ID);
            _old_item.Select(UpdateDictTran);
            string _old_value = _old_item.Title;
            // For example, with catalogues 3 and 7 and one matching item property in catalogue 3,
            // the batch holds an Items_3 update, an ItemData_3 update and an ItemData_7 update.
            Dictionary<long, Catalog> cats = Catalog.GetAllCatalogs(CurrentLanguage, UpdateDictTran);
            StringBuilder qb = new StringBuilder();
            foreach (long catId in cats.Keys)
            {
                // false fetches the properties stored as Items_N columns; the call with true below
                // fetches those stored as Groups_N columns.
                Dictionary<long, Property> props = Property.GetGlobalProperties(catId, CurrentLanguage, false, UpdateDictTran);
                foreach (Property prop in props.Values)
                {
                    // Dictionary properties without a numeric dict: entry are skipped.
                    if (RefersToThisDictionary(prop))
                    {
                        // Lingual properties use the current language's column and others the
                        // default language's, e.g. Property_1_42.
                        qb.AppendFormat(" update Items_{0} set Property_{1}_{2} = @newValue where Property_{1}_{2} = @oldValue ",
                            catId,
                            prop.IsLingual ? CurrentLanguage.ID : BaseInfo.ConfigSettings.DefaultLanguage.ID,
                            prop.ID);
                    }
                }
                props = Property.GetGlobalProperties(catId, CurrentLanguage, true, UpdateDictTran);
                foreach (Property prop in props.Values)
                {
                    if (RefersToThisDictionary(prop))
                    {
                        qb.AppendFormat(" update Groups_{0} set Property_{1}_{2} = @newValue where Property_{1}_{2} = @oldValue ", catId,
                            prop.IsLingual ? CurrentLanguage.ID : BaseInfo.ConfigSettings.DefaultLanguage.ID,
                            prop.ID);
                    }
                }
                // Non-global properties keep their values in ItemData; their AdditionalInfo holds
                // "dict:id" as the DictionaryId setter writes it, with a leading space when it was
                // empty before.
                qb.AppendFormat(" update ItemData_{0} set StringData = @newValue where StringData = @oldValue and PropertyId in (select id from Properties_{0} where IsGlobal = 0 and Ptype = {1} and ltrim(AdditionalInfo) = 'dict:{2}') ", catId, (long)PropertyType.DictionaryProperty, DictionaryId);
            }
            // A null title on either side is sent as "", so it matches stored empty strings.
            System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[]
                {
                    new System.Data.SqlClient.SqlParameter("@newValue", DisplayValue ?? string.Empty),
                    new System.Data.SqlClient.SqlParameter("@oldValue", _old_value ?? string.Empty)
                };
            // All statements run as one batch; when no catalogue exists, qb is empty.
            DataQueries.Command(qb.ToString(), parameters, UpdateDictTran);
            // The item is saved only after the references are rewritten, so if the rewrite fails
            // the old title stays.
            Item.Update(UpdateDictTran);
            // Returns true whenever no exception was raised.
            return true;
        }

        /// <summary>
        /// True only for a dictionary-type property whose dict: pair parses to this entry's
        /// DictionaryId; "dict:12" matches DictionaryId 12, while a missing or non-numeric pair
        /// fails TryParse and gives false.
        /// </summary>
        private bool RefersToThisDictionary(Property prop)
        {
            long dictId;
            return prop.Ptype == PropertyType.DictionaryProperty
                && long.TryParse((prop as DictionaryProperty).GetAddInfoValue(DictionaryProperty.DictionaryKeyString), out dictId)
                && dictId == DictionaryId;
        }

        /// <summary>
        /// Forwards to Item.Delete; unlike Update, this rewrites no stored copies of the title.
        /// </summary>
        public bool Delete()
        {
            return Item.Delete();
        }

        public bool Delete(IDbTransaction tran)
        {
            return Item.Delete(tran);
        }
    }
}
