/*
 * Stores a task-based record in the contract_bigData table with two extra text fields,
 * CircleCheckInfo and CircleCheckInfoDelta. The item class hooks into its SmartTask base at load,
 * insert, update and transfer time, and reads or writes those two fields next to the base columns.
 * The factory fetches items by a list of ids through the base filter machinery.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using OBBELOR.Libs.Services.Tasks;
using OBBELOR.Libs;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Utils;
using TransferData = DRADELIN.Base.Common.TransferData;


namespace DRADELIN.Base.Contracts
{
    public class ContractBigDataFactory : TaskBaseObjectFactory<ContractBigDataItem>
    {
        protected override bool OnlyCreatedDefault => true;

        public ContractBigDataFactory() : base("contract_bigData")
        {
        }

        /// <summary>
        /// Returns null for every input, so this factory provides no collection filter from saved
        /// filter settings.
        /// </summary>
        public override object RestoreCollectionFilter(string moduleId, List<long> aviableUserFilials, long currentUserFilial,
            List<long> aviableUserCompanies, long currentUserId, List<string> currentUserRoles,
            Dictionary<string, string> filter, int? pageNumber, int? pageSize, string sortProperty, SortModes orderDirection)
        {
            return null;
        }

        public List<ContractBigDataItem> GetByIds(List<long> ids, IDbTransaction transation)
        {
            // Non-positive ids are dropped and duplicates removed. For example, [3, -1, 3, 0, 7]
            // becomes [3, 7]. A null or fully filtered list returns an empty result without
            // querying.
            var positiveIds = ids?.Where(x => x > 0).Distinct().ToList() ?? new List<long>();
            if (positiveIds.Count == 0) return new List<ContractBigDataItem>();

            var filter = CreateFilter();
            // The ids are longs, so the joined text holds only digits and commas. [3, 7] gives "
            // id in (3,7)", and ordering by id keeps the result ascending.
            filter.AdditionalFilter = $" id in ({CommonTools.JoinSeparator(positiveIds, ",")})";
            filter.OrderQuery = $"order by id asc";
            filter.OrderColumnType = "long";

            // The query runs through TransactionHelper.InTransaction with the caller's transaction
            // passed along.
            return TransactionHelper.InTransaction(t => GetByFilter(filter, t).ToList(), transation);
        }

        public TaskFilter GetFilter()
        {
            return CreateFilter();
        }
    }

    public class ContractBigDataItem : SmartTask, IBaseObject
    {
        protected override string GetTableName()
        {
            return "contract_bigData";
        }

        /// <summary>
        /// Both fields start as an empty string, so a newly built item writes "" rather than null
        /// when added.
        /// </summary>
        public string CircleCheckInfo { get; set; } = "";
        public string CircleCheckInfoDelta { get; set; } = "";

        public ContractBigDataItem()
        {

        }

        public ContractBigDataItem(long id) : base(id)
        {
        }

        public ContractBigDataItem(long id, IDbTransaction transaction) : base(id, transaction)
        {
        }

        public ContractBigDataItem(Task task) : base(task)
        {
        }

        public long BaseObjectId => Id;

        public BaseObjectTypes BaseObjectType => BaseObjectTypes.ContractBigDataItem;

        public string BaseObjectName => Title;

        public DateTime BaseObjectDate => CreationTime;


        public override TransferData.TransferItem GetTransferObject(out List<TransferData.TransferItem> dependentTransferObjects, HashSet<Tuple<string, long>> processedObjects)
        {
            var transferItem = base.GetTransferObject(out dependentTransferObjects, processedObjects);
            // The pair of table name and Id is recorded after the base call. HashSet ignores a
            // repeat, so marking the same item twice is harmless.
            processedObjects.Add(Tuple.Create(GetTableName(), Id));


            // Assigning a new list replaces any property columns the base set, leaving exactly
            // these two. The property names match the reader columns used in LoadAdditionalFields.
            transferItem.PropertyColumns = new List<TransferData.TransferColumn>
            {
                new TransferData.TransferColumn{ Property = "circleCheckInfo", Value = CircleCheckInfo},
                new TransferData.TransferColumn{ Property = "circleCheckInfoDelta", Value = CircleCheckInfoDelta},
            };

            return transferItem;
        }

        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);
            // A DBNull column becomes "" through ToString, so loaded values are never null.
            CircleCheckInfo = reader["circleCheckInfo"].ToString();
            CircleCheckInfoDelta = reader["circleCheckInfoDelta"].ToString();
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
            // Insert and update add the same two parameters. Their names must stay in step with
            // each other and with the columns read at load.
            cmd.Parameters.AddWithValue("@circleCheckInfo", CircleCheckInfo);
            cmd.Parameters.AddWithValue("@circleCheckInfoDelta", CircleCheckInfoDelta);
        }

        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@circleCheckInfo", CircleCheckInfo);
            cmd.Parameters.AddWithValue("@circleCheckInfoDelta", CircleCheckInfoDelta);
        }
    }
}
