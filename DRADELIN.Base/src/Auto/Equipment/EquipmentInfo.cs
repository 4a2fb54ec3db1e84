/*
 * Maps one equipment item of a vehicle onto the generic task record. The vehicle id, count and
 * adding user's id and name reuse base task fields. Adding time, act visibility and the
 * nomenclature and warehouse ids are extra columns. LoadAdditionalFields reads those columns, and
 * AddAdditionalFields and UpdateAdditionalFields bind them as parameters. The table comes from
 * Equipment.Config.TableName.
 */
using System;
using System.Threading.Tasks;
using System.Data.SqlClient;
using OBBELOR.Libs;
using DRADELIN.Base.Users;

namespace DRADELIN.Base.Auto.Equipment
{
   public class EquipmentInfo : OBBELOR.Libs.Services.Tasks.Task
   {
      public EquipmentInfo()
         : base()
      { }

      public EquipmentInfo(long id)
         : base(id)
      { }

      public EquipmentInfo(long id, System.Data.IDbTransaction transaction)
         : base(id, transaction)
      { }

      public EquipmentInfo(OBBELOR.Libs.Services.Tasks.Task task)
         : base(task)
      { }

      #region Поля 
      /// <summary>
      /// Владелец ТС
      /// </summary>
      public long AutoId
      {
         get
         {
            // The vehicle id is kept in the base field _object1. EquipmentFactory.Get selects a
            // vehicle's items through the objectid_1 column.
            return _object1;
         }
         set
         {
            _object1 = value;
         }
      }

      /// <summary>
      /// Идентификатор владельца документа
      /// </summary>
      public long AddUserId
      {
         get
         {
            return _ownerId;
         }
         set
         {
            _ownerId = value;
         }
      }

      /// <summary>
      /// Имя владельца документа
      /// </summary>
      public string AddUserName
      {
         get
         {
            return _ownerTitle;
         }
         set
         {
            _ownerTitle = value;
         }
      }
      /// <summary>
      /// количество элементов
      /// </summary>
      public long Count
      {
         get
         {
            // Count has no column of its own; it reuses the base field _object2.
            return _object2;
         }
         set
         {
            _object2 = value;
         }
      }
      /// <summary>
      /// дата добавления
      /// </summary>
      public DateTime AddingTime
      {
         get
         {
            return _addingTime;
         }
         set
         {

            _addingTime = value;
         }
      }

      /// <summary>
      /// Stays at DateTime2.MinSystemDate until it is set or loaded from the addingTime column.
      /// </summary>
      protected DateTime _addingTime = DateTime2.MinSystemDate;

      public bool ViewInAct
      {
         get
         {
            return _viewInAct;
         }
         set
         {

            _viewInAct = value;
         }
      }

      protected bool _viewInAct;

      public long NomenclatureId { get; set; }

      public long WarehouseSourceId { get; set; }

      public long WarehouseDestinationId { get; set; }

      public long WarehouseDocId { get; set; }

      #endregion

      protected override void LoadAdditionalFields(SqlDataReader reader)
      {
         base.LoadAdditionalFields(reader);
         // Each column is converted directly, so a NULL in any of these six columns makes Convert
         // throw instead of giving a default.
         _addingTime = Convert.ToDateTime(reader["addingTime"]);
         _viewInAct = Convert.ToBoolean(reader["viewInAct"]);
         this.NomenclatureId = Convert.ToInt64(reader["NomenclatureId"]);
         this.WarehouseSourceId = Convert.ToInt64(reader["WarehouseSourceId"]);
         this.WarehouseDestinationId = Convert.ToInt64(reader["WarehouseDestinationId"]);
         this.WarehouseDocId = Convert.ToInt64(reader["WarehouseDocId"]);
      }
      protected override void PreUpdate()
      {
      }

      protected override void PreAdd()
      {

      }

      /// <summary>
      /// Points the base class's load and save at the equipment table.
      /// </summary>
      protected override string GetTableName()
      {
         return Config.TableName;
      }

      protected override void AddAdditionalFields(SqlCommand cmd)
      {
         // The same six parameters are bound for insert and update and read back in
         // LoadAdditionalFields. Adding a column therefore means changing all three overrides
         // together.
         base.AddAdditionalFields(cmd);
         cmd.Parameters.AddWithValue("@addingTime", _addingTime);
         cmd.Parameters.AddWithValue("@viewInAct", _viewInAct);
         cmd.Parameters.AddWithValue("@NomenclatureId", this.NomenclatureId);
         cmd.Parameters.AddWithValue("@WarehouseSourceId", this.WarehouseSourceId);
         cmd.Parameters.AddWithValue("@WarehouseDestinationId", this.WarehouseDestinationId);
         cmd.Parameters.AddWithValue("@WarehouseDocId", this.WarehouseDocId);
      }

      protected override void UpdateAdditionalFields(SqlCommand cmd)
      {
         base.UpdateAdditionalFields(cmd);
         cmd.Parameters.AddWithValue("@addingTime", _addingTime);
         cmd.Parameters.AddWithValue("@viewInAct", _viewInAct);
         cmd.Parameters.AddWithValue("@NomenclatureId", this.NomenclatureId);
         cmd.Parameters.AddWithValue("@WarehouseSourceId", this.WarehouseSourceId);
         cmd.Parameters.AddWithValue("@WarehouseDestinationId", this.WarehouseDestinationId);
         cmd.Parameters.AddWithValue("@WarehouseDocId", this.WarehouseDocId);
      }
   }
}
