/*
 * Keeps process-wide settings for the personal cabinet fields: a lazily loaded group found by its
 * alias, and a dictionary of field items keyed by ItemID. Init must run before LkFieldsBuffer
 * holds any items. It creates the group when the lookup finds none, then reloads the buffer from
 * LkFieldItemFactory. Failures inside its body come back as false plus the message, through the
 * out parameter.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Common.CoreLink;

namespace DRADELIN.Common.LK
{
    /// <summary>
    /// Конфиг системных настроек для Личного ксабинета
    /// </summary>
    public class LkConfig
    {
        /// <summary>
        /// Alias is used both to look the group up and to name a newly created one, so the two uses
        /// must stay equal.
        /// </summary>
        private const string GroupAlias = "lk_fields_config";
        public static Group LkFieldsConfigGroup
        {
            get
            {
                // Only a non-null result is cached. While no group exists, the query runs again on
                // every read until Init or the setter stores one.
                if (_lkFieldsConfigGroup == null)
                {
                    _lkFieldsConfigGroup = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17)
                        .Condition(DbItemField.Alias, GroupAlias)
                        .QueryGroup();
                }
                return _lkFieldsConfigGroup;
            }
            set { _lkFieldsConfigGroup = value; }
        }
        private static Group _lkFieldsConfigGroup;

        /// <summary>
        /// Static and shared by all callers. Init swaps in a new instance instead of clearing this
        /// one, so code that kept the old reference still sees the previous items.
        /// </summary>
        public static Dictionary<long, LkFieldItem> LkFieldsBuffer = new Dictionary<long, LkFieldItem>();

        public static bool Init(out string exception)
        {
            exception = string.Empty;
            Exception ex;
            ExceptionsEater.TryCallDefault(() =>
            {
                // Reading the property here runs the lazy lookup, so a group is created only when
                // that lookup returns null.
                if (LkFieldsConfigGroup == null)
                {
                    Group group = null;
                    TransactionHelper.InTransaction((t) =>
                    {
                        string exceptionString;
                        group = CoreGroup.AddCoreGroup(17, 0, out exceptionString, t);
                        group.Alias = GroupAlias;
                        group.Title = "Поля личного кабинета";
                        if (!group.Update(t))
                        {
                            exceptionString = (!string.IsNullOrEmpty(exceptionString)) ? exceptionString : "unknown error";
                            throw new Exception("ошибка обновления группы lk_fields_config: " + exceptionString);
                        }
                    });
                    // Stored only after InTransaction returns. If the body throws, the cached
                    // group stays null and the next Init runs the lookup again.
                    LkFieldsConfigGroup = group;
                }
                LkFieldsBuffer = new Dictionary<long, LkFieldItem>();
                var factory = new LkFieldItemFactory();
                foreach (var item in factory.GetAll(null))
                {
                    // Dictionary.Add throws on a repeated ItemID, which ends Init with false and
                    // leaves the buffer holding only the items added before it.
                    LkFieldsBuffer.Add(item.ItemID, item);
                }
            }, out ex);

            // ex is set only when the body failed, and only its Message is passed out to the
            // caller.
            if (ex != null)
            {
                exception = ex.Message;
                return false;
            }

            return true;
        }
    }
}
