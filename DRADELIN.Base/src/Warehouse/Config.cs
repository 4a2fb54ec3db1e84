/*
 * Ensures the warehouse configuration group exists in catalog 17 and loads each warehouse item of
 * that group into a static cache keyed by item id. WarehouseConfigGroup looks the group up by its
 * alias on first read. Init creates the group in a transaction when that lookup finds nothing,
 * then rebuilds WarehouseBuffer from WarehouseConfigFactory.GetAll. GetAll reads the group id
 * itself, so the group must resolve first.
 */
using System;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.CoreLink;
using System.Collections.Generic;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;

namespace DRADELIN.Base.Warehouse
{
    public class Config
    {
        #region Fields

        private const string GroupAlias = "warehouse_config";

        private static Group _warehouseConfigGroup;

        public static Group WarehouseConfigGroup
        {
            get
            {
                // A null lookup result is not stored in the field, so every read re-runs the alias
                // query until a group exists.
                return _warehouseConfigGroup ??
                       (WarehouseConfigGroup = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17L).Condition(DbItemField.Name, GroupAlias).QueryGroup());
            }
            set { _warehouseConfigGroup = value; }
        }

        #endregion

        /// <summary>
        /// WarehouseConfigFactory reads and updates this dictionary in its Create, Update, Delete
        /// and FromCache methods.
        /// </summary>
        public static Dictionary<long, WarehouseConfigItem> WarehouseBuffer = new Dictionary<long, WarehouseConfigItem>();
        #region Methods

        /// <summary>
        /// On success returns true with exception left empty; on failure returns false with the
        /// caught exception's message.
        /// </summary>
        public static bool Init(out string exception)
        {
            exception = string.Empty;
            Exception ex;
            ExceptionsEater.TryCallDefault(
                () =>
                {
                    // Reading the property runs the alias lookup, so a group is created only when
                    // none with that alias is stored.
                    if (WarehouseConfigGroup == null)
                    {
                        WarehouseConfigGroup = TransactionHelper.InTransaction(t =>
                                                        {
                                                            var err = string.Empty;
                                                            var group = CoreGroup.AddCoreGroup(17L, 0L, out err, t);
                                                            group.Alias = GroupAlias;
                                                            group.Title = "Склады";
                                                            var updateResult = group.Update(t);
                                                            if (!updateResult)
                                                            {
                                                                err = !string.IsNullOrEmpty(err) ? err : "unknown error";
                                                                throw new Exception("ошибка обновления группы warehouse_config: " + err);
                                                            }
                                                            return group;
                                                        });
                    }

                    //Выборка конфигурации складов в буффер для кэширования
                    WarehouseBuffer = new Dictionary<long, WarehouseConfigItem>();
                    // The buffer was just replaced by an empty dictionary, so it now holds only
                    // what GetAll returns.
                    var factory = new WarehouseConfigFactory();
                    var list = factory.GetAll();

                    // Add throws if two items share an ItemID, which stops the load before the
                    // remaining items are cached.
                    foreach (var item in list)
                    {
                        WarehouseBuffer.Add(item.ItemID, item);
                    }
                }, out ex);

            if (ex != null)
            {
                exception = ex.Message;
                return false;
            }
            return true;
        }

        #endregion
    }
}
