/*
 * Keeps a register of numbered blanks as items of type 17L under one root group whose alias is
 * "bso". Init must run before anything else, because every lookup, search and insert here reads
 * the static _baseGroup's ID. Each blank stores its number in the item title, its filial in the
 * property aliased "intValue0" and its state in "intValue1". AddBlanks creates a numbered range in
 * one transaction through AddBlank, which calls BSOExists to skip numbers already registered.
 * GetBso, GetNextBso and SearchBSO read blanks back as BSOItem wrappers, and ChangeState moves a
 * blank to another state.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Common.CoreLink;

namespace DRADELIN.Common
{
    public class BSO
    {
        /// <summary>
        /// Alias used to find or create the root group; with a different value Init would create a
        /// new empty root instead of finding the existing blanks.
        /// </summary>
        protected static string _bsoGroupAlias = "bso";
        protected static Group _baseGroup = null;
        public static Group BaseGroup
        {
            get
            {
                return _baseGroup;
            }
        }

        /// <summary>
        /// Looks up the root group by alias. If there is none, it creates one at the top level
        /// (ParentId 0) and reloads it in full so its ID and fields are filled. Returns false when
        /// neither the lookup nor the insert yields a group, leaving _baseGroup null.
        /// </summary>
        public static bool Init()
        {
            bool retVal = false;

            _baseGroup = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17L).Condition(DbItemField.Alias, _bsoGroupAlias).QueryGroup(0);
            if(_baseGroup == null)
            {
                _baseGroup = new Group(BaseInfo.ConfigSettings.DefaultLanguage, 17L);
                _baseGroup.Alias = _bsoGroupAlias;
                _baseGroup.ParentId = 0;
                _baseGroup.Title = "Бланки БСО";
                if(_baseGroup.InsertIdentity() == null)
                {
                    _baseGroup = null;
                }
                else
                {
                    _baseGroup.Select(LoadingType.Full);
                }
            }

            if(_baseGroup != null)
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// True when a blank with exactly this number already exists for this filial under the root
        /// group. The query runs on the given transaction, which is the one AddBlanks uses for its
        /// inserts.
        /// </summary>
        public static bool BSOExists(string number, long filialId, IDbTransaction transaction)
        {
            bool retVal = false;

            Query query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17L);
            query.Condition(DbItemField.Title, number);
            query.Condition("intValue0", filialId);
            query.Transaction = transaction;
            if(query.QueryItem(_baseGroup.ID) != null)
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Stored as a long in "intValue1"; SearchBSO treats None as "any state".
        /// </summary>
        public enum BSOStates
        {
            None = 0,
            Free = 1,
            Use = 2,
            Drop = 3
        }

        /// <summary>
        /// Wraps one stored blank item; the getters read the wrapped item and its alias properties.
        /// </summary>
        public class BSOItem : CoreValues
        {
            public BSOItem(Item item) : base(item)
            {
            }

            public string Number
            {
                get
                {
                    return _item.Title;
                }
            }

            public DateTime RegisterDate
            {
                get
                {
                    return _item.CreationDate.Date;
                }
            }

            public long FilialId
            {
                get
                {
                    return GetLongPropertyValue("intValue0");
                }
            }

            /// <summary>
            /// Casts the stored long without checking it, so a value outside 0..3 gives an unnamed
            /// enum value, and StateTitle then returns an empty string.
            /// </summary>
            public BSOStates State
            {
                get
                {
                    return (BSOStates)GetLongPropertyValue("intValue1");
                }
            }

            public string StateTitle
            {
                get
                {
                    string retVal = "";

                    switch(State)
                    {
                        case BSOStates.None:
                            retVal = "неизвестно";
                            break;

                        case BSOStates.Free:
                            retVal = "чистый бланк";
                            break;

                        case BSOStates.Use:
                            retVal = "использован";
                            break;

                        case BSOStates.Drop:
                            retVal = "испорчен";
                            break;
                    }

                    return retVal;
                }
            }

            /// <summary>
            /// Writes the new state into the item and saves it, inside tran when one is given and
            /// as a standalone update otherwise. Any exception is caught and reported as false.
            /// </summary>
            public bool ChangeState(BSOStates newState, IDbTransaction tran)
            {
                bool retVal = false;
                try
                {
                    _item.AliasProperties["intValue1"].ObjectValue = (long)newState;

                    if (tran != null)
                    {
                        retVal = _item.Update(tran);
                    }
                    else
                    {
                        retVal = _item.Update();
                    }
                    
                }
                catch
                {
                    retVal = false;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Returns the blank with this number, limited to one filial when filialId is positive. If
        /// several match, the one with the highest ID wins; null when nothing matches.
        /// </summary>
        public static BSOItem GetBso(long filialId, string number, SqlTransaction tran = null)
        {
            BSOItem retVal = null;

            Query query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17L);
            if (tran != null)
            {
                query.Transaction = tran;
            }
            if (filialId > 0)
            {
                query.Condition("intValue0", filialId);
            }
            query.Condition(DbItemField.Title, number);
            query.OrderBy(DbItemField.ID, SortModes.DESC);
            query.Top(1);
            Item bsoItem = query.QueryItem(_baseGroup.ID);
            if(bsoItem != null)
            {
                retVal = new BSOItem(bsoItem);
            }

            return retVal;
        }

        /// <summary>
        /// Picks a Free blank for the filial, or from any filial when filialId is 0 or less, taking
        /// the highest ID. Returns null when no free blank is left. The state is not changed here;
        /// ChangeState is what marks a blank as used.
        /// </summary>
        public static BSOItem GetNextBso(long filialId, IDbTransaction transaction)
        {
            BSOItem retVal = null;

            Query query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17L);
            query.Transaction = transaction;
            if (filialId > 0)
            {
                query.Condition("intValue0", filialId);
            }
            query.Condition("intValue1", (long)BSOStates.Free);
            query.OrderBy(DbItemField.ID, SortModes.DESC);
            query.Top(1);
            Item bsoItem = query.QueryItem(_baseGroup.ID);
            if (bsoItem != null)
            {
                retVal = new BSOItem(bsoItem);
            }

            return retVal;
        }

        /// <summary>
        /// Each filter is optional: a filialId of 0 or less, state None and an empty number each
        /// drop their condition, so with all three the search returns every blank. The number
        /// matches as a substring through LIKE, e.g. "12" matches any title that contains 12.
        /// </summary>
        public static List<BSOItem> SearchBSO(long filialId, BSOStates state, string number)
        {
            List<BSOItem> retVal = new List<BSOItem>();

            Query query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17L);
            if (filialId > 0)
            {
                query.Condition("intValue0", filialId);
            }
            if(state != BSOStates.None)
            {
                query.Condition("intValue1", (long)state);
            }
            if(!string.IsNullOrEmpty(number))
            {
                query.Condition(DbItemField.Title, SearchSign.LIKE, "%" + number + "%");
            }
            query.OrderBy(DbItemField.ID, SortModes.ASC);
            Dictionary<long, Item> items = query.QueryItems(_baseGroup.ID);
            foreach(Item item in items.Values)
            {
                retVal.Add(new BSOItem(item));
            }

            return retVal;
        }

        /// <summary>
        /// Registers a blank for every index from beginIndex to endIndex inclusive, on a new
        /// connection and a single transaction: either the whole range is committed or all of it is
        /// rolled back. Numbers that already exist count as success, so running an overlapping
        /// range again only adds the missing ones. An empty range (beginIndex greater than
        /// endIndex) writes nothing and still returns true.
        /// </summary>
        public static bool AddBlanks(string series, int beginIndex, int endIndex, long filialId)
        {
            bool retVal = false;

            using (IDbConnection conn = Tortalor.KORM.ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();

                    bool error = false;
                    for (int i = beginIndex; i <= endIndex; i++)
                    {
                        // The number is the series, a space and "№", followed by the index as
                        // formatted by AppendZeroToNumber with argument 6.
                        string number = series + " №" + OBBELOR.Libs.Text.Format.AppendZeroToNumber(i, 6);
                        if (!AddBlank(number, filialId, tran))
                        {
                            error = true;
                            break;
                        }
                    }

                    if (!error)
                    {
                        tran.Commit();
                        retVal = true;
                    }
                    else
                    {
                        tran.Rollback();
                    }
                }
                catch
                {
                    // tran is still null when Open or BeginTransaction threw, and then there is
                    // nothing to roll back.
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                    retVal = false;
                }
                finally
                {
                    conn.Close();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Adds one Free blank for the filial unless that number already exists for it; in that
        /// case it reports success without writing anything. The item is created through
        /// CoreValues.AddCoreItem, then filled and saved on the same transaction. Any failure or
        /// exception returns false, and AddBlanks then rolls back the whole range.
        /// </summary>
        protected static bool AddBlank(string number, long filialId, IDbTransaction tran)
        {
            bool retVal = false;

            try
            {
                if(!BSOExists(number, filialId, tran))
                {
                    Item bsoItem = CoreValues.AddCoreItem(17L, BSO.BaseGroup.ID, tran);
                    bsoItem.GroupId = BSO.BaseGroup.ID;
                    bsoItem.Title = number;
                    bsoItem.AliasProperties["intValue0"].ObjectValue = filialId;
                    bsoItem.AliasProperties["intValue1"].ObjectValue = (long)BSOStates.Free;
                    if (bsoItem.Update(tran))
                    {
                        retVal = true;
                    }
                }
                else
                {
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

            return retVal;
        }
    }
}
