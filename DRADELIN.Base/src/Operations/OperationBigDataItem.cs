/*
 * Holds one big-data operation record as a SmartTask that carries two text columns, current and
 * previous data, beside the base task fields. The overridden hooks extend the base steps.
 * LoadAdditionalFields fills both strings after the base fields are read. AddAdditionalFields and
 * UpdateAdditionalFields add the same two SQL parameters after the base parameters.
 */
using OBBELOR.Libs.Services.Tasks;
using System;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Transactions;
using System.Data.SqlClient;
using System.Data;
using DRADELIN.Base.Common.BaseObjects.Contracts;

namespace DRADELIN.Base.Operations
{
    public class OperationBigDataItem : SmartTask, IBaseObject, IBaseObject<long>, IUpdateable
    {
        protected override string GetTableName()
        {
            return "dog_operation_bigData";
        }

        /// <summary>
        /// Starts as an empty string, so an item built without loading still writes a non-null
        /// value.
        /// </summary>
        public string CurrentData { get; set; } = "";
        public string PrevData { get; set; } = "";
        public OperationBigDataItem()
        {
        }

        public OperationBigDataItem(long id)
            : base(id)
        {
        }
        public OperationBigDataItem(long id, IDbTransaction transaction)
            : base(id, transaction)
        {
        }
        public OperationBigDataItem(Task task)
            : base(task) { }

        #region IObject
        /// <summary>
        /// Maps the shared base-object identity onto task fields: the id, Title as the name and
        /// CreationTime as the date.
        /// </summary>
        public long BaseObjectId => Id;
        public BaseObjectTypes BaseObjectType => BaseObjectTypes.OperationBigDataItem;
        public string BaseObjectName => Title;
        public DateTime BaseObjectDate => CreationTime;
        #endregion
        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);
            // ToString turns a DBNull column into an empty string, so a NULL in the row loads as
            // "".
            CurrentData = reader["currentData"].ToString();
            PrevData = reader["prevData"].ToString();
        }
        #region Добавление/обновление
        protected override void PreUpdate()
        {
        }
        protected override void PreAdd()
        {
        }
        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            // Base parameters go in first, and then this pair, the same pair the update hook
            // writes.
            base.AddAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@currentData", CurrentData);
            cmd.Parameters.AddWithValue("@prevData", PrevData);
        }
        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@currentData", CurrentData);
            cmd.Parameters.AddWithValue("@prevData", PrevData);
        }

    }
    #endregion


}
