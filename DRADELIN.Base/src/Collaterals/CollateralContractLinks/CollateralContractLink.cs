/*
 * Stores links between contracts and collateral items as CollateralContractLink rows and answers
 * lookups in both directions. The link entity has four Binding-group columns whose setters raise a
 * changed flag, and it resolves Contract and Collateral through their factories on every read. The
 * factory builds equality filters from optional contract, collateral and type criteria. Contract
 * lookups order by id ascending, so the first link is the main one; collateral lookups order by
 * SequenceLn descending, so the first is the latest. Link assigns the next sequence number, and
 * composite lookups pass one transaction to every query.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using DRADELIN.Base.Collaterals.Common;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Utils;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace DRADELIN.Base.Collaterals.CollateralContractLinks
{
    public class CollateralContractLink : VerySmartTask<long>
    {
        #region Constants

        public const string TableName = "CollateralContractLink";

        private const string CorePg = "Core";
        private const string BindingPg = "Binding";
        private const string DataPg = "Data";
        private const string MetaPg = "Meta";
        private const string RedundancyPg = "Redundancy";
        private const long ContractIdDefaultValue = -1;
        private const long CollateralIdDefaultValue = -1;
        private const long LinkTypeLnDefaultValue = -1;
        private const long SequenceLnDefaultValue = -1;

        #endregion

        #region Additional properties

        /// <summary>
        /// LinkTypeLn is stored as a long with default -1, so this enum view is a plain cast both
        /// ways; an unset link reads as (CollateralContractLinkTypes)(-1).
        /// </summary>
        public CollateralContractLinkTypes LinkType
        {
            get
            {
                return (CollateralContractLinkTypes)LinkTypeLn;
            }
            set
            {
                LinkTypeLn = (int)value;
            }
        }

        /// <summary>
        /// Each read runs a fresh GetById through a new ContractItemsFactory with no transaction;
        /// inside a transaction, call GetContract with it instead. Assigning null stores -1 in
        /// ContractId.
        /// </summary>
        public BaseDogovor Contract
        {
            get
            {
                return GetContract();
            }
            set
            {
                ContractId = value?.ID ?? ContractIdDefaultValue;
            }
        }

        public BaseDogovor GetContract(IDbTransaction transaction = null)
        {
            return new ContractItemsFactory().GetById(ContractId, transaction);
        }

        /// <summary>
        /// Like Contract, each read is a new lookup without a transaction, and null stores -1 in
        /// CollateralId.
        /// </summary>
        public CollateralBase Collateral
        {
            get
            {
                return GetCollateral();
            }
            set
            {
                CollateralId = value?.Id ?? CollateralIdDefaultValue;
            }
        }

        public CollateralBase GetCollateral(IDbTransaction transaction = null)
        {
            return new CollateralItemsFactory().GetById(CollateralId, transaction);
        }

        #endregion

        #region VerySmartTask methods

        protected override string GetTableName()
        {
            return TableName;
        }

        /// <summary>
        /// Yields the five group names in a fixed order; every TaskProperty in this class uses the
        /// Binding group.
        /// </summary>
        public override IEnumerable<string> AllPropertyGroups()
        {
            yield return CorePg;
            yield return BindingPg;
            yield return DataPg;
            yield return MetaPg;
            yield return RedundancyPg;
        }

        #endregion

        #region Properties

        #region Binding

        /// <summary>
        /// Each setter below sets its Changed flag on every assignment, even when the value is the
        /// same. The attribute names that flag and the group, and gives a DefaultValue equal to the
        /// field initializer.
        /// </summary>
        public bool ContractIdChanged { get; set; }
        [TaskProperty(IsChangedName = "ContractIdChanged", PropertyGroup = BindingPg, DefaultValue = ContractIdDefaultValue)]
        public long ContractId { get { return _contractId; } set { _contractId = value; ContractIdChanged = true; } }
        private long _contractId = ContractIdDefaultValue;

        public bool CollateralIdChanged { get; set; }
        [TaskProperty(IsChangedName = "CollateralIdChanged", PropertyGroup = BindingPg, DefaultValue = CollateralIdDefaultValue)]
        public long CollateralId { get { return _collateralId; } set { _collateralId = value; CollateralIdChanged = true; } }
        private long _collateralId = CollateralIdDefaultValue;

        public bool LinkTypeLnChanged { get; set; }
        [TaskProperty(IsChangedName = "LinkTypeLnChanged", PropertyGroup = BindingPg, DefaultValue = LinkTypeLnDefaultValue)]
        public long LinkTypeLn { get { return _linkTypeLn; } set { _linkTypeLn = value; LinkTypeLnChanged = true; } }
        private long _linkTypeLn = LinkTypeLnDefaultValue;

        public bool SequenceLnChanged { get; set; }
        [TaskProperty(IsChangedName = "SequenceLnChanged", PropertyGroup = BindingPg, DefaultValue = SequenceLnDefaultValue)]
        public long SequenceLn { get { return _sequenceLn; } set { _sequenceLn = value; SequenceLnChanged = true; } }
        private long _sequenceLn = SequenceLnDefaultValue;

        #endregion

        #endregion
    }

    public class CollateralContractLinkItemsFactory : DefaultMyVerySmartTaskItemsFactory<CollateralContractLink, long>
    {
        /// <summary>
        /// Only an identifier-like name, optionally with dots and brackets, is accepted as the sort
        /// column, because that column is pasted into the order by text. Anything else leaves the
        /// query unsorted.
        /// </summary>
        private static readonly Regex SortColumnRegex = new Regex(@"^[A-Za-z_][A-Za-z0-9_\.\[\]]*$");

        protected override string TableName => CollateralContractLink.TableName;

        /// <summary>
        /// Формирует фильтр выборки данных по условиям.
        /// </summary>
        /// <param name="contractId">Идентификатор договора.</param>
        /// <param name="collateralId">Идентификатор предмета залога.</param>
        /// <param name="linkType">Тип связи.</param>
        /// <returns>Фильтр выборки данных по условиям.</returns>
        public virtual MyTaskFilter GetFilter(long? contractId, long? collateralId, CollateralContractLinkTypes? linkType)
        {
            // Each of the three optional criteria goes to AppendFilter with an Equal condition and
            // its column name. The accumulated text is then appended to whatever AdditionalFilter
            // NewFilter already holds.
            var filter = NewFilter;
            var filterSb = new StringBuilder();

            AppendFilter(filter, filterSb, contractId, null, Conditions.Equal, nameof(CollateralContractLink.ContractId), nameof(CollateralContractLink.ContractId));
            AppendFilter(filter, filterSb, collateralId, null, Conditions.Equal, nameof(CollateralContractLink.CollateralId), nameof(CollateralContractLink.CollateralId));
            AppendFilter(filter, filterSb, linkType, null, Conditions.Equal, nameof(CollateralContractLink.LinkTypeLn), nameof(CollateralContractLink.LinkTypeLn));

            filter.AdditionalFilter += filterSb.ToString();

            return filter;
        }

        /// <summary>
        /// Возвращает коллекцию данных по условиям.
        /// </summary>
        /// <param name="sortColumn">Колонка сортировки.</param>
        /// <param name="sortOrder">Порядок сортировки.</param>
        /// <param name="skip">Кол-во элементов, которые нужно пропустить.</param>
        /// <param name="take">Кол-во элементов, которые нужно выбрать.</param>
        /// <param name="contractId">Идентификатор договора.</param>
        /// <param name="collateralId">Идентификатор предмета залога.</param>
        /// <param name="linkType">Тип связи.</param>
        /// <param name="transaction">Транзакция.</param>
        /// <returns>Коллекция данных по условиям.</returns>
        public virtual IEnumerable<CollateralContractLink> GetItems(string sortColumn, SortOrder sortOrder, int? skip, int? take, long? contractId, long? collateralId, CollateralContractLinkTypes? linkType, IDbTransaction transaction = null)
        {
            var filter = GetFilter(contractId, collateralId, linkType);

            // Sorting applies only when there is an order, a non-empty column and a regex match;
            // e.g. "SequenceLn" with Descending gives " order by SequenceLn desc". Skip and Take
            // are set only when supplied.
            if ((sortOrder != SortOrder.Unspecified) && !string.IsNullOrEmpty(sortColumn) && SortColumnRegex.IsMatch(sortColumn))
            {
                var sortOrderSql = sortOrder == SortOrder.Ascending ? "asc" : "desc";
                filter.OrderQuery = $" order by {sortColumn} {sortOrderSql}";
            }
            if (skip != null)
            {
                filter.Skip = skip;
            }
            if (take != null)
            {
                filter.Take = take;
            }

            return GetByFilter(filter, transaction);
        }

        /// <summary>
        /// When forContract is true, rows sort by id ascending, so the first is the lowest-id link
        /// of a contract. When it is false, they sort by SequenceLn descending, so the first is the
        /// newest link of a collateral. Skip is always 0 and take limits the rows.
        /// </summary>
        private IEnumerable<CollateralContractLink> GetItems(bool forContract, int? take, long? contractId, long? collateralId, CollateralContractLinkTypes? linkType, IDbTransaction transaction = null)
        {
            return GetItems(forContract ? "id" : nameof(CollateralContractLink.SequenceLn), forContract ? SortOrder.Ascending : SortOrder.Descending, 0, take, contractId, collateralId, linkType, transaction);
        }

        public IEnumerable<CollateralContractLink> GetForContract(long contractId, IDbTransaction transaction = null)
        {
            return GetItems(true, null, contractId, null, null, transaction);
        }

        public IEnumerable<CollateralBase> GetCollateralsForContract(long contractId, IDbTransaction transaction = null)
        {
            var collateralsFactory = new CollateralItemsFactory();
            // Runs through TransactionHelper with the caller's transaction, doing one collateral
            // GetById per link, in link id order.
            return TransactionHelper.InTransaction(t =>
            {
                // The collateral queries run here, inside the transaction, before it ends.
                return GetForContract(contractId, t).Select(l => collateralsFactory.GetById(l.CollateralId, t)).ToList();
            }, transaction);
        }

        public CollateralContractLink GetMainForContract(long contractId, IDbTransaction transaction = null)
        {
            // Take 1 with id ascending returns the link with the lowest id, or null when the
            // contract has no links.
            return GetItems(true, 1, contractId, null, null, transaction).FirstOrDefault();
        }

        public IEnumerable<CollateralBase> GetMainForContractsIds(List<long> contractIds, out List<CollateralContractLink> links, IDbTransaction transaction = null)
        {
            // links is filled across all batches and returned through the out parameter. The
            // collaterals are then fetched in one GetByIds call from the collected CollateralId
            // values.
            links = new List<CollateralContractLink>();
            // Ids go through SplitArray(500), and each batch produces one in-list query.
            foreach (var ids in contractIds.SplitArray(500))
            {
                var filter = NewFilter;
                // Only the main link of each contract is kept: the earliest one, the lowest id.
                filter.AdditionalFilter = filter.AdditionalFilter + " ContractId in (" + string.Join(",", ids) + ")";
                filter.OrderQuery = " order by id asc";
                // GroupBy keeps the source order inside each group, so the id ascending order of
                // the query is what lets First pick the right row.
                links.AddRange(GetByFilter(filter, transaction).GroupBy(x => x.ContractId).Select(g => g.First()));
            }
            return new CollateralItemsFactory().GetByIds(links.Select(x => x.CollateralId).ToList(), transaction);
        }

        public CollateralBase GetMainCollateralForContract(long contractId, IDbTransaction transaction = null)
        {
            return TransactionHelper.InTransaction(t =>
            {
                // The link lookup and the collateral lookup share transaction t. With no link, the
                // result is null rather than a lookup by a missing id.
                var link = GetMainForContract(contractId, t);
                if(link != null)
                {
                    return new CollateralItemsFactory().GetById(link.CollateralId, t);
                }
                return null;
            }, transaction);
        }

        /// <summary>
        /// Results come newest first by SequenceLn; a null take leaves Take unset, so every
        /// matching row is returned.
        /// </summary>
        public IEnumerable<CollateralContractLink> GetForCollateral(long collateralId, int? take, CollateralContractLinkTypes? linkType, IDbTransaction transaction = null)
        {
            return GetItems(false, take, null, collateralId, linkType, transaction);
        }

        /// <summary>
        /// Take 1 on the descending SequenceLn order returns the link with the highest sequence,
        /// optionally of one link type, or null if there is none.
        /// </summary>
        public CollateralContractLink GetLastForCollateral(long collateralId, CollateralContractLinkTypes? linkType, IDbTransaction transaction = null)
        {
            return GetItems(false, 1, null, collateralId, linkType, transaction).FirstOrDefault();
        }

        public CollateralContractLink GetLastInForCollateral(long collateralId, IDbTransaction transaction = null)
        {
            return GetLastForCollateral(collateralId, CollateralContractLinkTypes.In, transaction);
        }

        /// <summary>
        /// Finds the latest In link and loads its contract in the same transaction; returns null
        /// when the collateral has no such link.
        /// </summary>
        public BaseDogovor GetLastInContractForCollateral(long collateralId, IDbTransaction transaction = null)
        {
            return TransactionHelper.InTransaction(t =>
            {
                var link = GetLastInForCollateral(collateralId, t);
                if (link != null)
                {
                    return new ContractItemsFactory().GetById(link.ContractId, t);
                }
                return null;
            }, transaction);
        }

        public CollateralContractLink GetLastOutForCollateral(long collateralId, IDbTransaction transaction = null)
        {
            return GetLastForCollateral(collateralId, CollateralContractLinkTypes.Out, transaction);
        }

        /// <summary>
        /// Same as the In variant, but for the latest Out link.
        /// </summary>
        public BaseDogovor GetLastOutContractForCollateral(long collateralId, IDbTransaction transaction = null)
        {
            return TransactionHelper.InTransaction(t =>
            {
                var link = GetLastOutForCollateral(collateralId, t);
                if (link != null)
                {
                    return new ContractItemsFactory().GetById(link.ContractId, t);
                }
                return null;
            }, transaction);
        }

        /// <summary>
        /// This overload without a type passes null as linkType to the typed version.
        /// </summary>
        public CollateralContractLink GetLastForCollateral(long collateralId, IDbTransaction transaction = null)
        {
            return GetLastForCollateral(collateralId, null, transaction);
        }

        public BaseDogovor GetLastContractForCollateral(long collateralId, IDbTransaction transaction = null)
        {
            return TransactionHelper.InTransaction(t =>
            {
                var link = GetLastForCollateral(collateralId, t);
                if (link != null)
                {
                    return new ContractItemsFactory().GetById(link.ContractId, t);
                }
                return null;
            }, transaction);
        }

        /// <summary>
        /// Returns false without writing when the collateral already has a link to this contract,
        /// of any type; otherwise it adds one and returns true.
        /// </summary>
        public bool Link(long contractId, long collateralId, CollateralContractLinkTypes linkType, IDbTransaction transaction = null)
        {
            return TransactionHelper.InTransaction(t =>
            {
                // All of the collateral's links load newest first, so the first one carries the
                // highest SequenceLn.
                var links = GetForCollateral(collateralId, null, null, t).ToList();
                if (links.Any(l => l.ContractId == contractId))
                {
                    return false;
                }
                var link = Create();
                link.ContractId = contractId;
                link.CollateralId = collateralId;
                link.LinkType = linkType;
                // The next sequence is the highest one plus 1: existing 0, 1 and 2 give 3. With no
                // links, ?. yields null, the sum stays null and ?? gives 0.
                link.SequenceLn = links.FirstOrDefault()?.SequenceLn + 1 ?? 0;
                Add(link, t);
                return true;
            }, transaction);
        }

        /// <summary>
        /// Deletes the links that match contract, collateral and type, unsorted and unpaged, inside
        /// one transaction. ToList loads the rows before any Delete runs.
        /// </summary>
        public void Unlink(long contractId, long collateralId, CollateralContractLinkTypes linkType, IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                foreach (var item in GetItems(null, SortOrder.Unspecified, null, null, contractId, collateralId, linkType, t).ToList())
                {
                    Delete(item, t);
                }
            }, transaction);
        }

        /// <summary>
        /// Like the typed Unlink, but it passes null for the link type when selecting the rows to
        /// delete.
        /// </summary>
        public void Unlink(long contractId, long collateralId, IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                foreach (var item in GetItems(null, SortOrder.Unspecified, null, null, contractId, collateralId, null, t).ToList())
                {
                    Delete(item, t);
                }
            }, transaction);
        }
    }
}
