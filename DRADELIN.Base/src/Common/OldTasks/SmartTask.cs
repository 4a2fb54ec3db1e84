/*
 * Extends the library Task class with an Update that reports failure as false, constructors that
 * either forward to the base class or set the id and loaded flag directly, and a method that
 * packages the record's base columns for transfer. DefaultTaskItemsFactory relies on Update and on
 * the (long) and (long, IDbTransaction) constructors, which it finds by reflection.
 * GetTransferObject lists each base field under its database column name and is virtual, so
 * derived types can extend the exported data.
 */
namespace DRADELIN.Base.Common.OldTasks
{
    using System;
    using Base.Common.Utils.Exceptions;

    public class SmartTask : OBBELOR.Libs.Services.Tasks.Task
    {
        public bool Update(System.Data.IDbTransaction transaction = null, System.Text.StringBuilder operationLog = null)
        {
            // The cast to SqlTransaction and the call to UpdateTask both run inside the lambda
            // given to ExceptionsEater.CallDefault, with false as its default result.
            // DefaultTaskItemsFactory.Modify turns a false result into an exception.
            return ExceptionsEater.CallDefault(() => UpdateTask((System.Data.SqlClient.SqlTransaction)transaction), false);
        }

        public SmartTask(long id)
            : base(id)
        { }
        public SmartTask(long id, System.Data.IDbConnection connection)
            : base(id, connection)
        { }
        public SmartTask(long id, System.Data.IDbTransaction transaction)
            : base(id, transaction)
        { }

        public SmartTask(long? id)
        {
            // Sets the fields directly instead of calling a base loading constructor, so no
            // database read happens. A null id stores -1 and leaves _loaded false; a given id is
            // stored and marked as loaded.
            _id = id ?? -1;
            _loaded = id.HasValue;
        }

        public SmartTask(System.Data.SqlClient.SqlDataReader reader)
            : base(reader)
        { }

        public SmartTask()
        { }

        public SmartTask(OBBELOR.Libs.Services.Tasks.Task task)
            : base(task)
        { }

        /// <summary>
        /// Returns a TransferItem with this record's Id, the table from GetTableName and
        /// IsCoreTable set to false. Its BaseColumns hold one TransferColumn for each base task
        /// field, named by its lower-case database column.
        /// </summary>
        public virtual DRADELIN.Base.Common.TransferData.TransferItem GetTransferObject(out System.Collections.Generic.List<DRADELIN.Base.Common.TransferData.TransferItem> dependentTransferObjects, System.Collections.Generic.HashSet<System.Tuple<string, long>> processedObjects)
        {
            // The out list must be assigned before returning; the base version always returns it
            // empty, meaning no dependent objects.
            dependentTransferObjects = new System.Collections.Generic.List<DRADELIN.Base.Common.TransferData.TransferItem>();
            // Column names do not always match property names: ownername takes OwnerTitle,
            // employeename takes EmployeeTitle, and objectid_1 to objectid_3 take Object1 to
            // Object3.
            return new DRADELIN.Base.Common.TransferData.TransferItem
            {
                ItemId = Id,
                TableName = GetTableName(),
                IsCoreTable = false,
                BaseColumns = new System.Collections.Generic.List<DRADELIN.Base.Common.TransferData.TransferColumn>
                {
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "clientid", Value = ClientId },
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "systemid", Value = SystemId },
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "objectid_1", Value = Object1 },
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "objectid_2", Value = Object2 },
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "objectid_3", Value = Object3 },
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "title", Value = Title },
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "parentid", Value = ParentId },
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "creationtime", Value = CreationTime },
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "state", Value = State },
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "starttime", Value = StartTime },
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "endtime", Value = EndTime },
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "timertime", Value = TimerTime },
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "currentseconds", Value = CurrentSeconds },
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "aproximateseconds", Value = AproximateSeconds },
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "factseconds", Value = FactSeconds },
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "ownerid", Value = OwnerId },
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "ownername", Value = OwnerTitle },
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "employeeid", Value = EmployeeId },
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "employeename", Value = EmployeeTitle },
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "description", Value = Description },
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "resultcomment", Value = ResultComment },
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "resultstate", Value = ResultState },
                    new DRADELIN.Base.Common.TransferData.TransferColumn { Property = "lastmodification", Value = LastModification }
                }
            };
        }
    }
}
