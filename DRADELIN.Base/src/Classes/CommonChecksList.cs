/*
 * Holds the common checks loaded for a client, a contract or both, and keeps the two ids that
 * select them. SetData and ForceRebind only store the ids; ReloadList then queries the checks
 * inside a transaction and replaces the list, which raises ListChanged. BindContract writes a
 * contract code and name onto every check in the list and saves each one. Clear and Remove reset
 * only the two ids, so the list keeps its items until the next ReloadList.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using LANBEREX.Fields;
using Newtonsoft.Json;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.CommonChecks;
using DRADELIN.Base.Common.Utils.Delegates;

namespace DRADELIN.Base.Classes
{
    public class CommonChecksList : JsonObject
    {
        /// <summary>
        /// ReloadList treats null and -1 alike as "no id" for both fields.
        /// </summary>
        private long? _clientId;
        private long? _contractId;
        public override ObjectWarningState WarningState => ObjectWarningState.Normal;

        [JsonIgnore]
        public bool DataNotLoaded
        {
            get
            {
                var result = false;
                // True when no checks are held although an id is positive, e.g. ClientId 5 with an
                // empty list; this also stays true after a reload that found no checks.
                if (List.Count == 0 && (ClientId > 0 || ContractId > 0))
                    result = true;
                return result;
            }
        }

        [JsonIgnore]
        public List<CommonCheck> List
        {
            get => _list;
            set
            {
                // Refills the same readonly list instance, so references already handed out see
                // the new items; a null value leaves the list empty.
                _list.Clear();
                if (value != null)
                    _list.AddRange(value);
                // Raised on every assignment, including when the new list is empty.
                ActionUtils.SafeInvoke(ListChanged);
            }
        }

        [JsonIgnore] private readonly List<CommonCheck> _list = new List<CommonCheck>();

        public event Action ListChanged;

        public const string ClassDescriptionConst = "Проверки";
        private const string Delimiter = "_";
        public const string ListFC = "ContactPersons_List";

        public long? ClientId
        {
            get => _clientId;
            set => _clientId = value;
        }

        public long? ContractId
        {
            get => _contractId;
            set => _contractId = value;
        }

        public void SetData(long? clientId, long? contractId)
        {
            _clientId = clientId;
            _contractId = contractId;
        }

        public override void Clear()
        {
            _clientId = null;
            _contractId = null;
        }

        public void ReloadList()
        {
            // Only when neither id is usable is the database skipped; an id of 0 or another
            // negative value other than -1 still goes to the query.
            if ((ContractId == null || ContractId == -1) && (ClientId == null || ClientId == -1))
            {
                List = new List<CommonCheck>();
                return;
            }

            // The contract id is passed before the client id, and the result is materialized
            // before it is copied into the list.
            List = TransactionHelper.InTransaction(t => new CommonCheckItemsFactory().GetClientAndContractChecks(ContractId, ClientId, t)).ToList();

        }

        public override string ClassDescription => ClassDescriptionConst;

        public override string ShortValue => string.Format("{0}", List.Count);

        public override bool IsEmpty => 0 >= List.Count;

        public override bool IsValid => true;

        public override bool Remove(SqlTransaction tran = null)
        {
            Clear();
            return true;
        }

        public override bool IsFullyCompleted => false;

        public override void SetFieldsValues(FieldGroup group)
        {
        }

        public override FieldGroup GetFieldsValues()
        {
            return null;
        }

        /// <summary>
        /// With an empty list nothing is saved; the ContractId property is not changed here, only
        /// the checks themselves.
        /// </summary>
        public void BindContract(long contractId, string contractName, System.Data.IDbTransaction transaction = null)
        {
            var factory = new CommonCheckItemsFactory();
            // Runs in the caller's transaction when one is given, otherwise in one opened by the
            // helper.
            TransactionHelper.InTransaction(
                t =>
                    {
                        foreach (var check in List)
                        {
                            check.ContractCode = contractId;
                            // A null name is stored as an empty string.
                            check.ContractName = contractName ?? "";
                            factory.ModifyOrAdd(check, t);
                        }
                    }, transaction);
        }

        /// <summary>
        /// Like SetData, this neither reloads the list nor raises ListChanged.
        /// </summary>
        public void ForceRebind(long? clientId, long? contractId)
        {
            _clientId = clientId;
            _contractId = contractId;
        }

    }

}
