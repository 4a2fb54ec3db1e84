/*
 * Base row type for warehouse_nomenclature, used for both nomenclature items and groups, with
 * IsGroup telling them apart. It adds six free-text extra values and six matching required flags
 * to the SmartTask fields. It also adds IsGroup, IsUniquePosition and IsPossibleReuse.
 * LoadAdditionalFields reads these fifteen columns after the base fields. AddAdditionalFields and
 * UpdateAdditionalFields send the same fifteen parameters after the base ones, so all three lists
 * must stay aligned with the table.
 */
using OBBELOR.Libs.Services.Tasks;
using System;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.OldTasks;
using Task = OBBELOR.Libs.Services.Tasks.Task;

namespace DRADELIN.Base.WarehouseNomenclature
{
    /// <summary>
    /// Базовый класс для работы с записями номенклатуры и группы номенклатуры склада
    /// </summary>
    public class WarehouseNomenclatureHolder : SmartTask, IBaseObject
    {
        private bool _isGroup;
        /// <summary>
        /// The extra values start as empty strings, so a new object writes "" rather than null.
        /// </summary>
        public string AddValue1 { get; set; } = "";
        public string AddValue2 { get; set; } = "";
        public string AddValue3 { get; set; } = "";
        public string AddValue4 { get; set; } = "";
        public string AddValue5 { get; set; } = "";
        public string AddValue6 { get; set; } = "";

        public WarehouseNomenclatureHolder() { }

        public WarehouseNomenclatureHolder(long id) : base(id) { }

        public WarehouseNomenclatureHolder(long id, IDbTransaction transaction) : base(id, transaction) { }

        public WarehouseNomenclatureHolder(Task task) : base(task) { }

        /// <summary>
        /// Whether the matching AddValue is required; on item rows these columns are also
        /// overwritten from the parent group's settings when the group factory updates that group.
        /// </summary>
        public bool IsRequiredAddValue1 { get; set; }
        public bool IsRequiredAddValue2 { get; set; }
        public bool IsRequiredAddValue3 { get; set; }
        public bool IsRequiredAddValue4 { get; set; }
        public bool IsRequiredAddValue5 { get; set; }
        public bool IsRequiredAddValue6 { get; set; }

        public long BaseObjectId => Id;
        public DateTime BaseObjectDate => CreationTime;

        /// <summary>
        /// Virtual so subclasses can override them; here the type is None and the name is the task
        /// Title.
        /// </summary>
        public virtual BaseObjectTypes BaseObjectType => BaseObjectTypes.None;
        public virtual string BaseObjectName => Title;

        public bool IsGroup
        {
            get => _isGroup;
            set => _isGroup = value;
        }

        public bool IsUniquePosition { get; set; }
        /// <summary>
        /// Stored per row; on item rows it is also copied from the parent group when the group
        /// factory updates that group.
        /// </summary>
        public bool IsPossibleReuse { get; set; }

        protected override string GetTableName()
        {
            return "warehouse_nomenclature";
        }

        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);

            // String columns turn DBNull into an empty string through ToString. The bool columns
            // go through Convert.ToBoolean, which throws on DBNull, so those columns must hold
            // values.
            _isGroup = Convert.ToBoolean(reader["IsGroup"]);
            AddValue1 = reader["AddValue1"].ToString();
            AddValue2 = reader["AddValue2"].ToString();
            AddValue3 = reader["AddValue3"].ToString();
            AddValue4 = reader["AddValue4"].ToString();
            AddValue5 = reader["AddValue5"].ToString();
            AddValue6 = reader["AddValue6"].ToString();
            IsRequiredAddValue1 = Convert.ToBoolean(reader["IsRequiredAddValue1"]);
            IsRequiredAddValue2 = Convert.ToBoolean(reader["IsRequiredAddValue2"]);
            IsRequiredAddValue3 = Convert.ToBoolean(reader["IsRequiredAddValue3"]);
            IsRequiredAddValue4 = Convert.ToBoolean(reader["IsRequiredAddValue4"]);
            IsRequiredAddValue5 = Convert.ToBoolean(reader["IsRequiredAddValue5"]);
            IsRequiredAddValue6 = Convert.ToBoolean(reader["IsRequiredAddValue6"]);
            IsUniquePosition = Convert.ToBoolean(reader["IsUniquePosition"]);
            IsPossibleReuse = Convert.ToBoolean(reader["IsPossibleReuse"]);
        }

        protected override void PreUpdate()
        {
        }

        protected override void PreAdd()
        {
        }

        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            base.AddAdditionalFields(cmd);

            // IsGroup is written from the field on every insert, so it must be set before the row
            // is added; left at false, the row becomes an item.
            cmd.Parameters.AddWithValue("@IsGroup", _isGroup);
            cmd.Parameters.AddWithValue("@AddValue1", AddValue1);
            cmd.Parameters.AddWithValue("@AddValue2", AddValue2);
            cmd.Parameters.AddWithValue("@AddValue3", AddValue3);
            cmd.Parameters.AddWithValue("@AddValue4", AddValue4);
            cmd.Parameters.AddWithValue("@AddValue5", AddValue5);
            cmd.Parameters.AddWithValue("@AddValue6", AddValue6);

            cmd.Parameters.AddWithValue("@IsRequiredAddValue1", IsRequiredAddValue1);
            cmd.Parameters.AddWithValue("@IsRequiredAddValue2", IsRequiredAddValue2);
            cmd.Parameters.AddWithValue("@IsRequiredAddValue3", IsRequiredAddValue3);
            cmd.Parameters.AddWithValue("@IsRequiredAddValue4", IsRequiredAddValue4);
            cmd.Parameters.AddWithValue("@IsRequiredAddValue5", IsRequiredAddValue5);
            cmd.Parameters.AddWithValue("@IsRequiredAddValue6", IsRequiredAddValue6);

            cmd.Parameters.AddWithValue("@IsUniquePosition", IsUniquePosition);
            cmd.Parameters.AddWithValue("@IsPossibleReuse", IsPossibleReuse);
        }

        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);

            // Update also resends IsGroup, so a modify call can switch a row between item and
            // group.
            cmd.Parameters.AddWithValue("@IsGroup", _isGroup);
            cmd.Parameters.AddWithValue("@AddValue1", AddValue1);
            cmd.Parameters.AddWithValue("@AddValue2", AddValue2);
            cmd.Parameters.AddWithValue("@AddValue3", AddValue3);
            cmd.Parameters.AddWithValue("@AddValue4", AddValue4);
            cmd.Parameters.AddWithValue("@AddValue5", AddValue5);
            cmd.Parameters.AddWithValue("@AddValue6", AddValue6);

            cmd.Parameters.AddWithValue("@IsRequiredAddValue1", IsRequiredAddValue1);
            cmd.Parameters.AddWithValue("@IsRequiredAddValue2", IsRequiredAddValue2);
            cmd.Parameters.AddWithValue("@IsRequiredAddValue3", IsRequiredAddValue3);
            cmd.Parameters.AddWithValue("@IsRequiredAddValue4", IsRequiredAddValue4);
            cmd.Parameters.AddWithValue("@IsRequiredAddValue5", IsRequiredAddValue5);
            cmd.Parameters.AddWithValue("@IsRequiredAddValue6", IsRequiredAddValue6);

            cmd.Parameters.AddWithValue("@IsUniquePosition", IsUniquePosition);
            cmd.Parameters.AddWithValue("@IsPossibleReuse", IsPossibleReuse);
        }
    }
}
