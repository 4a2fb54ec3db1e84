using OBBELOR.Libs.Services.Tasks;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Observers;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Warehouse;
using DRADELIN.Base.WarehouseBalance;
using DRADELIN.Base.WarehouseDocument;

namespace DRADELIN.Base.WarehouseNomenclature
{
    /// <summary>
    /// Номенклатура
    /// </summary>
    public class WarehouseNomenclature : WarehouseNomenclatureHolder
    {
        #region Variables

        private string _measurementUnit;
        private string _vendorCode;

        #endregion

        #region Constructors
        /// <summary>
        /// Номенклатура
        /// </summary>
        public WarehouseNomenclature()
        {
        }

        /// <summary>
        /// Номенклатура
        /// </summary>
        public WarehouseNomenclature(long id)
            : base(id)
        {
        }

        /// <summary> 
        /// Construct object from database 
        /// </summary> 
        /// <param name="id">Object ID</param> 
        public WarehouseNomenclature(long id, IDbTransaction transaction)
            : base(id, transaction)
        {
        }

        /// <summary>
        /// Номенклатура
        /// </summary>
        public WarehouseNomenclature(Task task)
            : base(task)
        {
        }

        #endregion

        #region Properties
        public override BaseObjectTypes BaseObjectType
        {
            get { return BaseObjectTypes.WarehouseNomenclature; }
        }

        public string MeasurementUnit
        {
            get { return _measurementUnit; }
            set { _measurementUnit = value; }
        }

        /// <summary>
        /// The group is stored as the holder's parent ID, so regrouping is a change of ParentId.
        /// </summary>
        public long GroupId
        {
            get { return ParentId; }
            set { ParentId = value; }
        }
        
        /// <summary>
        /// Артикул или внутренний номер
        /// </summary>
        public string VendorCode
        {
            get { return _vendorCode; }
            set { _vendorCode = value; }
        }

        /// <summary>
        /// Флаг Запрещено перемещение
        /// </summary>
        public bool IsMoveLocked { get; set; }

        /// <summary>
        /// Отображаемое значение в компонентах автозаполнения
        /// </summary>
        public string AutoCompleteDisplayName
        {
            get
            {
                // A null name is treated as empty so the concatenation below never starts from
                // null.
                var result = BaseObjectName ?? "";
                if (!string.IsNullOrEmpty(VendorCode))
                {
                    // The article part is only added when the code is non-empty, so an item
                    // without a code shows just name and ID.
                    result += ", Артикул:" + VendorCode;
                }

                // The ID is always appended, even when the name and article code are empty; for a
                // name "Beacon", code "B12" and ID 7 this gives "Beacon, Артикул:B12, ID:7".
                result += string.Format(", {0}{1}", "ID:", BaseObjectId);

                return result;
            }
        }

        #region Доп свойства с расширенным функционалом - группы
        /// <summary>
        /// Значение для поля доп. значение номенклатуры
        /// </summary>
        public string NomenclatureAddValue1 { get { return AddValue1; } set { AddValue1 = value; } }

        /// <summary>
        /// Значение для поля доп. значение номенклатуры
        /// </summary>
        public string NomenclatureAddValue2 { get { return AddValue2; } set { AddValue2 = value; } }

        /// <summary>
        /// Значение для поля доп. значение номенклатуры
        /// </summary>
        public string NomenclatureAddValue3 { get { return AddValue3;} set { AddValue3 = value; } }

        /// <summary>
        /// Значение для поля доп. значение номенклатуры
        /// </summary>
        public string NomenclatureAddValue4 { get { return AddValue4; } set { AddValue4 = value; } }

        /// <summary>
        /// Значение для поля доп. значение номенклатуры
        /// </summary>
        public string NomenclatureAddValue5 { get { return AddValue5; } set { AddValue5 = value; } }

        /// <summary>
        /// Значение для поля доп. значение номенклатуры
        /// </summary>
        public string NomenclatureAddValue6 { get { return AddValue6; } set { AddValue6 = value; } }

        /// <summary>
        /// При сохранении будет проверяться на заполненность, если не заполнено, то будет выдана ошибка
        /// </summary>
        public bool NomenclatureIsRequiredAddValue1 { get { return IsRequiredAddValue1; } set { IsRequiredAddValue1 = value; } }

        /// <summary>
        /// При сохранении будет проверяться на заполненность, если не заполнено, то будет выдана ошибка
        /// </summary>
        public bool NomenclatureIsRequiredAddValue2 { get { return IsRequiredAddValue2; } set { IsRequiredAddValue2 = value; } }

        /// <summary>
        /// При сохранении будет проверяться на заполненность, если не заполнено, то будет выдана ошибка
        /// </summary>
        public bool NomenclatureIsRequiredAddValue3 { get { return IsRequiredAddValue3; } set { IsRequiredAddValue3 = value; } }

        /// <summary>
        /// При сохранении будет проверяться на заполненность, если не заполнено, то будет выдана ошибка
        /// </summary>
        public bool NomenclatureIsRequiredAddValue4 { get { return IsRequiredAddValue4; } set { IsRequiredAddValue4 = value; } }

        /// <summary>
        /// При сохранении будет проверяться на заполненность, если не заполнено, то будет выдана ошибка
        /// </summary>
        public bool NomenclatureIsRequiredAddValue5 { get { return IsRequiredAddValue5; } set { IsRequiredAddValue5 = value; } }

        /// <summary>
        /// При сохранении будет проверяться на заполненность, если не заполнено, то будет выдана ошибка
        /// </summary>
        public bool NomenclatureIsRequiredAddValue6 { get { return IsRequiredAddValue6; } set { IsRequiredAddValue6 = value; } }
        #endregion
        #endregion

        #region DataBaseUtilities
        protected override void LoadAdditionalFields(System.Data.SqlClient.SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);
            // ToString on a DBNull column yields an empty string, so unit and code are never null
            // after a load.
            _measurementUnit = reader["MeasurementUnit"].ToString();
            _vendorCode = reader["VendorCode"].ToString();

            // Convert.ToBoolean throws on DBNull, so the IsMoveLocked column must be non-null in
            // every row read here.
            IsMoveLocked = Convert.ToBoolean(reader["IsMoveLocked"]);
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
            // AddWithValue with a null string sends no value instead of DBNull, so a null unit or
            // code is passed as DBNull explicitly.
            cmd.Parameters.AddWithValue("@MeasurementUnit", (object)_measurementUnit ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@VendorCode", (object)_vendorCode ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@IsMoveLocked", IsMoveLocked);
        }

        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);
            // The update binds the same three parameters as the insert; both lists must stay in
            // step with the stored columns.
            cmd.Parameters.AddWithValue("@MeasurementUnit", (object)_measurementUnit ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@VendorCode", (object)_vendorCode ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@IsMoveLocked", IsMoveLocked);
        }
        #endregion
    }
}
