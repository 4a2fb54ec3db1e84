/*
 * Creates, reads, updates and deletes promo codes stored as items of a single group in catalog
 * CATALOG_ID, located by the alias promo_code. The group is cached in a static property shared by
 * all instances. The constructor finds the group, creating it if absent, and copies its ID into
 * GroupId, which every query and new item then uses. Each data method wraps its work in
 * TransactionHelper.InTransaction with the caller's transaction. GetById and GetByCode return null
 * when nothing matches.
 */
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;

namespace DRADELIN.Base.Money.PromoCode
{
    public class PromoCodeItemFactory
    {
        private const long CATALOG_ID = 17;
        private const string GROUP_ALIAS = "promo_code";

        /// <summary>
        /// Copied from PromoCodeGroup.ID in the constructor, so it stays fixed for the life of the
        /// instance even if the static cache is later reset.
        /// </summary>
        private long GroupId;

        private static Group _PromoCodeGroup;

        /// <summary>
        /// Lazily queries the group by alias in the default language on first read. A null result
        /// is not cached, so the next read queries again. The setter lets Init store a newly
        /// created group or clear the cache after a failure.
        /// </summary>
        protected static Group PromoCodeGroup
        {
            get
            {
                if (_PromoCodeGroup == null)
                {
                    _PromoCodeGroup =
                        new Query(BaseInfo.ConfigSettings.DefaultLanguage, CATALOG_ID)
                            .Condition(DbItemField.Alias, GROUP_ALIAS)
                            .QueryGroup();
                }
                return _PromoCodeGroup;
            }
            set { _PromoCodeGroup = value; }
        }

        /// <summary>
        /// Throws with the message from Init when the group can neither be found nor created.
        /// </summary>
        public PromoCodeItemFactory()
        {
            string ex;
            if (!Init(out ex))
            {
                throw new Exception(ex);
            }

            GroupId = PromoCodeGroup.ID;
        }

        #region init

        private bool Init(out string exception)
        {
            exception = string.Empty;
            Exception ex;
            // Reading PromoCodeGroup here triggers the lookup. Only when it finds nothing is a new
            // group created under parent 0, given the alias and a title, and saved in its own
            // InTransaction call.
            ExceptionsEater.TryCallDefault(() =>
            {
                if (PromoCodeGroup == null)
                {
                    TransactionHelper.InTransaction(t =>
                    {
                        string coreError;
                        PromoCodeGroup = CoreGroup.AddCoreGroup(CATALOG_ID, 0, out coreError, t);
                        PromoCodeGroup.Alias = GROUP_ALIAS;
                        PromoCodeGroup.Title = "Промокоды";

                        if (!PromoCodeGroup.Update(t))
                        {
                            coreError = !string.IsNullOrEmpty(coreError) ? coreError : "unknown error";
                            throw new Exception($"ошибка обновления группы promo_code: {coreError}");
                        }
                    });
                }
            }, out ex);

            // On failure the static cache is cleared, so a later construction retries from scratch
            // instead of reusing a partly set-up group.
            if (ex != null)
            {
                PromoCodeGroup = null;
                exception = ex.Message;
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// An empty code string or PromoCodeType.None is rejected before any write. A missing
        /// validTo is stored as DateTime2.MinSystemDate, which PromoCodeItemProxy treats as valid
        /// indefinitely.
        /// </summary>
        public PromoCodeItem CreateItem(string promocodeString, PromoCodeType type, long target, double val,
            DateTime? validTo = null, string description = "", IDbTransaction transaction = null)
        {
            if (string.IsNullOrEmpty(promocodeString)) { throw new ArgumentNullException(nameof(promocodeString)); }
            if (type == PromoCodeType.None) { throw new ArgumentOutOfRangeException(nameof(type)); }

            PromoCodeItem result = null;

            TransactionHelper.InTransaction(t =>
            {
                var item = CoreValues.AddCoreItem(CATALOG_ID, GroupId, t);
                if (item == null)
                { throw new Exception("Ошибка создания промокода."); }

                if (!validTo.HasValue)
                { validTo = OBBELOR.Libs.DateTime2.MinSystemDate; }

                PromoCodeItem obj = new PromoCodeItem(item)
                {
                    PromoString = promocodeString,
                    PromoCodeType = type,
                    Target = target,
                    Value = val,
                    ValidTo = validTo.Value,
                    Description = description
                };
                if (!obj.DBItem.Update(t))
                { throw new Exception($"Ошибка обновления промокода: '{obj}'."); }

                // The returned object is a new wrapper over the saved item, built only after
                // Update succeeds.
                result = new PromoCodeItem(item);
            }, transaction);

            return result;
        }

        /// <summary>
        /// Only saves an object that already has a DBItem; new codes must go through CreateItem.
        /// </summary>
        public void SimpleUpdate(PromoCodeItem promo, IDbTransaction transaction = null)
        {
            if (promo == null)
            { throw new ArgumentNullException(nameof(promo)); }
            if (promo.DBItem == null)
            { throw new Exception($"Переданный объект отсутствует в базе. Для создания нового объекта необходимо использовать функцию {nameof(CreateItem)}"); }

            TransactionHelper.InTransaction(t =>
            {
                if (!promo.DBItem.Update(t))
                {
                    throw new Exception($"Ошибка обновления промокода: '{promo}'.");
                }
            }, transaction);
        }

        public void DeleteItem(PromoCodeItem promo, IDbTransaction transaction = null)
        {
            if (promo == null)
            { throw new ArgumentNullException(nameof(promo)); }
            if (promo.DBItem == null)
            { throw new Exception("Переданный объект отсутствует в базе."); }

            TransactionHelper.InTransaction(t =>
            {
                // The item is re-read by ID inside the transaction before deletion. Erase runs
                // only after Delete succeeds, and either call returning false throws.
                promo = GetById(promo.ItemID, t);
                if (!promo.DBItem.Delete(t) || !promo.DBItem.Erase(t))
                { throw new Exception($"Ошибка удаления промокода: '{promo}'."); }
            }, transaction);
        }

        public PromoCodeItem GetById(long id, IDbTransaction transaction = null)
        {
            PromoCodeItem result = null;
            TransactionHelper.InTransaction(t =>
            {
                var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CATALOG_ID)
                {
                    Transaction = t
                };

                var item = query.Condition(DbItemField.ID, SearchSign.Equal, id)
                    .QueryItem(GroupId);

                result = item != null ? new PromoCodeItem(item) : null;
            }, transaction);

            return result;
        }

        public PromoCodeItem GetByCode(string promocodeString, IDbTransaction transaction = null)
        {
            if (string.IsNullOrEmpty(promocodeString)) { throw new ArgumentNullException(nameof(promocodeString)); }

            PromoCodeItem result = null;
            TransactionHelper.InTransaction(t =>
            {
                var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CATALOG_ID)
                {
                    Transaction = t
                };

                // The code is matched against the item's Title field within GroupId.
                var item = query.Condition(DbItemField.Title, SearchSign.Equal, promocodeString)
                    .QueryItem(GroupId);

                result = item != null ? new PromoCodeItem(item) : null;
            }, transaction);

            return result;
        }

        public IEnumerable<PromoCodeItem> GetAll(IDbTransaction transaction = null)
        {
            List<PromoCodeItem> result = null;
            TransactionHelper.InTransaction(t =>
            {
                var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CATALOG_ID)
                {
                    Transaction = t
                };

                result = query.QueryItems(GroupId).Values.Select(x => new PromoCodeItem(x)).ToList();
            }, transaction);

            return result;
        }

        /// <summary>
        /// Loads every item of the group and then filters in memory. With onlyActive, items
        /// inactive as of DateTime.Today are dropped, and only items whose Target equals target are
        /// kept.
        /// </summary>
        public IEnumerable<PromoCodeItem> GetAll(bool onlyActive, int target, IDbTransaction transaction = null)
        {
            List<PromoCodeItem> result = null;
            TransactionHelper.InTransaction(t =>
            {
                var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CATALOG_ID)
                {
                    Transaction = t
                };

                result = query.QueryItems(GroupId).Values.Select(x => new PromoCodeItem(x))
                    .Where(x => !onlyActive || x.IsActive(DateTime.Today))
                    .Where(x => x.Target == target).ToList();
            }, transaction);

            return result;
        }
    }
}
