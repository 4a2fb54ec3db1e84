/*
 * RequestBigDataItem is a task record in the request_bigData table that adds two text fields,
 * CheckInfo and SalesSteps. It reads both fields from a data reader on load and binds both as SQL
 * parameters on add and update. For transfer export, it builds a transfer item that carries both
 * columns. It also parses SalesSteps as JSON groups of steps and fields. Each collateral that a
 * field references is exported as a dependent object, unless the shared processed set already
 * holds that collateral. A nested-path dependency is recorded for every such reference.
 * PartnerRequestState holds a partner title and a state string.
 */
using OBBELOR.Libs.Services.Tasks;
using LANBEREX.Fields;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Collaterals.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.TransferData;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Base.Requests
{
    /// <summary>
    /// Элемент справочника "Заполнения требований Big Data".
    /// </summary>
    public class RequestBigDataItem : SmartTask, IBaseObject, IBaseObject<long>, IUpdateable
    {
        /// <summary>
        /// GetTransferObject also uses this name as the key when it records the item in the
        /// processed set.
        /// </summary>
        protected override string GetTableName()
        {
            return "request_bigData";
        }

        #region Свойства

        /// <summary>
        /// Чек - лист поля "Вывод по полю по результатам проверки"
        /// </summary>
        public string CheckInfo { get; set; } = "";

        /// <summary>
        /// Описание этапов прохождения сделки в Системе
        /// </summary>
        public string SalesSteps
        {
            // GetTransferObject parses this text as a JSON GroupsList to find the collateral
            // references in it.
            get; set;
        } = "";
        #endregion

        /// <summary>
        /// Создает новый объект
        /// </summary>
        public RequestBigDataItem()
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="id">Идентификатор записи</param>
        public RequestBigDataItem(long id)
        : base(id) { }

        /// <summary>
        /// Создает элемент, используя его идентификатор
        /// </summary>
        /// <param name="id">Идентификаиор элемента</param>
        /// <param name="transaction">Сессия для обращения к БД</param>
        public RequestBigDataItem(long id, IDbTransaction transaction)
            : base(id, transaction) { }

        /// <summary>
        /// Cоздает элемент <see cref="RequestBigDataItem"/> из сущности Задачи.
        /// </summary>
        public RequestBigDataItem(Task task)
            : base(task)
        { }

        #region Реализация интерфейсов
        #region IBaseObject

        /// <summary>
        /// The IBaseObject members map straight onto the task's Id, Title and CreationTime.
        /// </summary>
        public long BaseObjectId => Id;

        public BaseObjectTypes BaseObjectType => BaseObjectTypes.RequestBigDataItem;

        public string BaseObjectName => Title;

        public DateTime BaseObjectDate => CreationTime;

        #endregion
        #endregion

        /// <summary>
        /// Получение трансфер объекта для задачи.
        /// </summary>
        public override TransferItem GetTransferObject(out List<TransferItem> dependentTransferObjects, HashSet<Tuple<string, long>> processedObjects)
        {
            // The base call builds the item and assigns dependentTransferObjects, and the
            // collateral exports below add to that list.
            TransferItem item = base.GetTransferObject(out dependentTransferObjects, processedObjects);
            // The key is a (table name, id) pair, the same shape that the collateral check below
            // looks up.
            processedObjects.Add(Tuple.Create(GetTableName(), Id));
            // This assignment replaces any columns the base set. The property names are the same
            // column names that LoadAdditionalFields reads.
            item.PropertyColumns = new List<TransferColumn>
            {
                new TransferColumn
                {
                    Property = "checkInfo",
                    Value = this.CheckInfo
                },
                new TransferColumn
                {
                    Property = "salesSteps",
                    Value = this.SalesSteps
                }
            };
            // A null SalesSteps skips parsing. Otherwise the text is deserialized with the shared
            // JSON date settings.
            GroupsList groups = this.SalesSteps == null
                ? null
                : JsonExtension.Deserialize<GroupsList>(this.SalesSteps, Base.Config.JsonDateFormatSettings, null);
            if (groups != null && groups.Steps != null)
            {
                // The indices i and j are kept so they can be written into the dependency path.
                for (var i = 0; i < groups.Steps.Count; i++)
                {
                    var group = groups.Steps[i];
                    if (group != null && group.Fields != null)
                    {
                        for (var j = 0; j < group.Fields.Count; j++)
                        {
                            // Only fields whose complex value is a CollateralField with a positive
                            // CollateralId are followed. Ids of zero or below are ignored.
                            if (group.Fields[j].ComplexValue is CollateralField collateralField && collateralField.CollateralId > 0L)
                            {
                                // The collateral is loaded through a new factory with no
                                // transaction passed.
                                var collateral = new CollateralItemsFactory().GetById(collateralField.CollateralId, null);
                                // A collateral already in the processed set is not exported again,
                                // but its dependency path is still added below.
                                if (!processedObjects.Contains(Tuple.Create("Collateral", collateral.Id)))
                                {
                                    // The collateral's own dependencies are appended right after
                                    // it.
                                    dependentTransferObjects.Add(collateral.GetTransferObject(out List<TransferItem> deps, processedObjects));
                                    dependentTransferObjects.AddRange(deps);
                                }
                                // Example: a collateral in step 1, field 3 gives the path
                                // "Steps|1|Fields|3|Value|CollateralId" under the salesSteps
                                // property.
                                item.DependentProperties.Add(new DependentProperty
                                {
                                    Property = "salesSteps",
                                    NestedPath = $"Steps|{i}|Fields|{j}|Value|CollateralId",
                                    TableName = "Collateral",
                                    IsNested = true
                                });
                            }
                        }
                    }
                }
            }

            return item;
        }

        #region Переопределенные методы

        /// <summary>
        /// Загружает дополнительные поля
        /// </summary>
        /// <param name="reader">Источник данных</param>
        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            // The base task columns are loaded first, and then the two extra columns.
            base.LoadAdditionalFields(reader);
            // A database NULL turns into an empty string through ToString, so these properties are
            // not null after a load.
            this.CheckInfo = reader["checkInfo"].ToString();
            this.SalesSteps = reader["salesSteps"].ToString();
        }

        /// <summary>
        /// Пересохранение объекта
        /// </summary>
        protected override void PreUpdate()
        {
        }

        /// <summary>
        /// Добавление объекта
        /// </summary>
        protected override void PreAdd()
        {
        }

        /// <summary>
        /// Добавление дополнительные поля
        /// </summary>
        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            base.AddAdditionalFields(cmd);
            // These two parameters must match the ones bound in UpdateAdditionalFields, so that
            // add and update write the same columns.
            cmd.Parameters.AddWithValue("@checkInfo", this.CheckInfo);
            cmd.Parameters.AddWithValue("@salesSteps", this.SalesSteps);
        }

        /// <summary>
        /// Обновление дополнительные поля
        /// </summary>
        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            // This mirrors AddAdditionalFields.
            base.UpdateAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@checkInfo", this.CheckInfo);
            cmd.Parameters.AddWithValue("@salesSteps", this.SalesSteps);
        }

        #endregion
    }

    public class PartnerRequestState
    {
        /// <summary>
        /// Наименование партнера
        /// </summary>
        public string PartnerTitle { get; set; } = "";

        /// <summary>
        /// Дополнительная строка с показателями
        /// </summary>
        public string StringState { get; set; } = "";
    }
}
