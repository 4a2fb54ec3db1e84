/*
 * Reads the investors module switch from configuration, then finds or creates the group that holds
 * investor items and loads its items into a static cache keyed by item id. Init has to run before
 * anything reads the static fields, which stay null until it does. Problems are gathered into the
 * error text, and Init returns true only when that text is empty.
 */
using System;
using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using static Tortalor.Aquilon2.Core.BaseInfo;
using DRADELIN.Base.Common;

namespace DRADELIN.Base.Investors
{
    public class Config
    {

        #region Cached values

        /// <summary>
        /// Set by Init to the group whose alias is "investorsbasegroup", or left null when that
        /// group can be neither found nor created.
        /// </summary>
        public static Group InvestorsBaseGroup = null;

        /// <summary>
        /// Each Init that gets past the config read replaces this with a new empty dictionary, so
        /// earlier entries are dropped.
        /// </summary>
        public static Dictionary<long, Investor> InvestorsCache = null;

        #endregion


        #region Config values

        /// <summary>
        /// Holds "" until Init runs; Init passes "0" as the default when the setting is absent.
        /// </summary>
        public static string Modules_Investors_Enable = "";

        #endregion


        #region Methods

        public static bool Init(out string error)
        {
            error = "";
            string err = "";
            // A failed read appends its message with CRLF, and the whole group lookup below is
            // then skipped.
            if (!DRADELIN.Base.Config.InitConfigurationValue("modules_Investors_Enable", out Modules_Investors_Enable, "0", out err))
            {
                error += err + "\r\n";
            }

            // init values
            if (String.IsNullOrEmpty(error))
            {
                InvestorsBaseGroup = null;
                InvestorsCache = new Dictionary<long, Investor>();
                string investorsGroupAlias = "investorsbasegroup";
                // Looks up the group by alias in the default language, among items of the
                // InvestorsFactory type.
                InvestorsBaseGroup = new Query(ConfigSettings.DefaultLanguage, (long)ItemTypes.InvestorsFactory).Condition(DbItemField.Alias, investorsGroupAlias).QueryGroup();
                if (InvestorsBaseGroup == null)
                {
                    InvestorsBaseGroup = new Group(ConfigSettings.DefaultLanguage, (long)ItemTypes.InvestorsFactory);
                    InvestorsBaseGroup.ParentId = 0;
                    InvestorsBaseGroup.Title = "Инвесторы";
                    InvestorsBaseGroup.Alias = investorsGroupAlias;
                    // A null result from InsertIdentity counts as a failed insert: the group is
                    // reset to null and the error is set further down.
                    if (InvestorsBaseGroup.InsertIdentity() == null)
                    {
                        InvestorsBaseGroup = null;
                    }
                    else
                    {
                        // Reloads the inserted group with LoadingType.Full before its Items are
                        // read below.
                        InvestorsBaseGroup.Select(LoadingType.Full);
                    }
                }

                if (InvestorsBaseGroup != null)
                {
                    // Each item is wrapped in an Investor; if two items share an id, only the
                    // first is kept.
                    foreach (Item item in InvestorsBaseGroup.Items.Values)
                    {
                        Investor investor = new Investor(item);
                        if (!InvestorsCache.ContainsKey(item.ID))
                            InvestorsCache.Add(investor.ItemID, investor);
                    }
                }
                else
                {
                    // Assigned rather than appended, though error is known to be empty at this
                    // point.
                    error = "Investors: base group is null";
                }
            }

            return String.IsNullOrEmpty(error);
        }

        #endregion
    }
}
