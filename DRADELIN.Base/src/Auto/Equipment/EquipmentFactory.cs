/*
 * Creates and lists the equipment items attached to a vehicle. Add fills an EquipmentInfo from its
 * arguments, stores it and reloads it by id. Get reads active records of the equipment table whose
 * objectid_1 column equals the vehicle id. Both can run inside a caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBBELOR.Libs.Services.Tasks;
using System.Data.SqlClient;
using System.Data;

namespace DRADELIN.Base.Auto.Equipment
{
   public class EquipmentFactory
   {
      /// <summary>
      /// Добавить предмет комплектации
      /// </summary>
      /// <param name="userId"></param>
      /// <param name="userName"></param>
      /// <param name="autoId"></param>
      /// <param name="addingDate"></param>
      /// <param name="title"></param>
      /// <param name="count"></param>
      /// <param name="description"></param>
      /// <param name="viewInAct"></param>
      /// <param name="tran"></param>
      public static EquipmentInfo Add(long userId, string userName, long autoId, DateTime addingDate, string title, long count, string description, bool viewInAct, long nomenclatureId, long warehouseSourceId, long warehouseDestinationId, long warehouseDocId, IDbTransaction tran = null)
      {
         EquipmentInfo ret = new EquipmentInfo();
         ret.AddUserId = userId;
         ret.AddUserName = userName;
         ret.AddingTime = addingDate;
         ret.AutoId = autoId;
         ret.Title = title;
         ret.Description = description;
         ret.Count = count;
         ret.ViewInAct = viewInAct;
         ret.NomenclatureId = nomenclatureId;
         ret.WarehouseSourceId = warehouseSourceId;
         ret.WarehouseDestinationId = warehouseDestinationId;
         ret.WarehouseDocId = warehouseDocId;
         bool r = false;
         if (tran == null)
         {
            r = ret.Add();
         }
         else
         {
            r = ret.Add(tran);
         }
         // A failed store returns null. On success the item is read back by its new Id, through
         // the same transaction when one is given so the uncommitted row is visible, and the
         // caller gets the values as stored rather than the in-memory copy.
         if (!r)
         {
            ret = null;
         }
         else
         {
            if (tran == null)
            {
               ret = new EquipmentInfo(ret.Id);
            }
            else
            {
               ret = new EquipmentInfo(ret.Id, tran);
            }
         }
         return ret;
      }

      /// <summary>
      /// Получить список предметов комплектации
      /// </summary>
      /// <param name="autoId"></param>
      /// <param name="tran"></param>
      /// <returns></returns>
      public static List<EquipmentInfo> Get(long autoId, SqlTransaction tran)
      {
         List<EquipmentInfo> retList = new List<EquipmentInfo>();
         TaskFilter filter = new TaskFilter();
         filter.TableName = Config.TableName;
         filter.Page = 1;
         // At most 10000 rows come back, newest addingTime first. Only rows with ParentId 0 in the
         // Active state are included.
         filter.PageSize = 10000;
         filter.ParentId = 0;
         filter.States.Add(TaskStates.Active);
         filter.AdditionalFilter = filter.AdditionalFilter + " objectid_1 = " + autoId;
         filter.OrderQuery = "order by addingTime desc";
         filter.OrderColumnType = "datetime";
         List<OBBELOR.Libs.Services.Tasks.Task> retTasks = OBBELOR.Libs.Services.Tasks.TaskFactory.GetTasksByPages(filter, typeof(EquipmentInfo), tran);
         if (retTasks != null)
         {
            // Each task is cast with 'as', so an element that is not an EquipmentInfo becomes
            // null. A null result from the task service leaves the list empty.
            retList = retTasks.Select(x => x as EquipmentInfo).ToList();
         }
         return retList;
      }


   }
}
