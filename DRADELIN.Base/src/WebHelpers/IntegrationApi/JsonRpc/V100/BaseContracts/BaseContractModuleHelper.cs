/*
 * Connects contracts to the data layer through extension methods. ToModuleDtoBase turns a loaded
 * BaseDogovor into a BaseContractModuleDto. The other methods start from the ids on a record or
 * contract, create a new factory on each call, and load payments, accruals, operations, the
 * client, money info or the full contract, passing the caller's transaction through. Payments,
 * accruals and operations share one id rule: the contract's own BaseObjectId comes first, and the
 * parent ids follow when ParentContractId is positive and withotParentContracts is false.
 */
namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts
{
    using System.Collections.Generic;
    using System.Data;

    using OBBELOR.Libs;

    using Tortalor.Aquilon2.Core;

    using DRADELIN.Base.Calculations;
    using DRADELIN.Base.Clients;
    using DRADELIN.Base.Common.BaseObjects;
    using DRADELIN.Base.Contracts;
    using DRADELIN.Base.Dogovors;
    using DRADELIN.Base.Operations;
    using DRADELIN.Base.Payments;

    public static class BaseContractModuleHelper
    {
        /// <summary>
        /// Builds the base contract record. A null input gives null, and DBItem must be loaded.
        /// </summary>
        public static BaseContractModuleDto ToModuleDtoBase(this BaseDogovor instance)
        {
            // Returning here keeps a null contract from reaching instance.DBItem in the
            // initializer below.
            if (instance == null)
            {
                return null;
            }

            // Most values are copied as they are. CompanyName falls back to "" when there is no
            // Company or its short name is null, and ClientBalance is taken from ClientBalanceSt.
            // Annotation, MainPhone, LastEventTapeCommentString_1 and the three
            // LastEventTapeCommentText properties are not assigned, so they stay null on the
            // result.
            return new BaseContractModuleDto
                       {
                           BaseObjectId = instance.ItemID,
                           BaseObjectType = instance.BaseObjectType,
                           BaseObjectName = instance.BaseObjectName,
                           
                           BaseObjectSlave1_Id = instance.BaseObjectSlave1_Id,
                           BaseObjectSlave2_Id = instance.BaseObjectSlave2_Id,

                           BaseObjectDescriptor1 = instance.BaseObjectDescriptor1,
                           BaseObjectDescriptor2 = instance.BaseObjectDescriptor2,
                           BaseObjectCode1 = instance.BaseObjectCode1,
                           BaseObjectCode2 = instance.BaseObjectCode2,

                           FilialId = instance.FilialId,
                           CompanyId = instance.CompanyId,
                           CompanyName = instance.Company?.CompanyShortName ?? "",

                           State = instance.State,

                           TasksInfo = instance.TasksInfo,
                           StringNumber = instance.StringNumber,
                           ClientId = instance.ClientId,
                           CreationDate = instance.CreationDate,
                           ClientFIO = instance.ClientFIO,
                           ClientBalance = instance.ClientBalanceSt,
                           ClientCardNumber = instance.ClientCardNumber,
                           CountClientCountracts = instance.CountClientCountracts,
                           
                           
                           FeedBackReminderTime = instance.FeedBackReminderTime,
                           LastEventTapeCommentString = instance.LastEventTapeCommentString,
                           
                           ParentContractsIds = instance.ParentContractsIds,
                           ParentContractId = instance.ParentContractId,

                           LastModification = instance.DBItem.LastModification,
                           
                           Flags = instance.Flags,
                           Family = instance.Family,
                           
                           StateString = instance.StateString,
                           TotalBalanceSumSt = instance.TotalBalanceSumSt,
                           FamilyTitle = instance.FamilyTitle,

                           CustomCode1 = instance.CustomCode1,
                           CustomCode2 = instance.CustomCode2,

                           StartContractDateTime = instance.StartContractDateTime,

                           CustomAttribute1 = instance.CustomAttribute1,
                           CustomAttribute2 = instance.CustomAttribute2,
                           CustomAttribute3 = instance.CustomAttribute3,
                           CustomAttribute4 = instance.CustomAttribute4,
                           CustomAttribute5 = instance.CustomAttribute5,
                           CustomAttribute6 = instance.CustomAttribute6,
                           CustomAttribute7 = instance.CustomAttribute7,
                           CustomAttribute8 = instance.CustomAttribute8,
                           CustomAttribute9 = instance.CustomAttribute9,
                           CustomAttribute10 = instance.CustomAttribute10,
                           AccountsReceivableId = instance.AccountsReceivableId
                   };
        }

        /// <summary>
        /// Loads payments for this contract and, unless withotParentContracts is set, for its
        /// parent contracts too. Parents are included only when ParentContractId is positive, and
        /// ParentContractsIds must then be non-null.
        /// </summary>
        public static List<PayTask> GetAllContractPayments(this BaseContractModuleDto instance,  bool withotParentContracts, IDbTransaction transaction, bool loadPaymentsAndCalculationsWithFastMethod = false)
        {
            List<long> toIds = new List<long>();
            // The own id is added first, so the list is never empty even without parents.
            toIds.Add(instance.BaseObjectId);

            // Example: BaseObjectId 10, ParentContractId 7, ParentContractsIds [7, 3], flag false
            // gives ids [10, 7, 3]. With the flag true, or with ParentContractId 0, it gives [10].
            // No duplicate removal is done.
            if (instance.ParentContractId > 0 && !withotParentContracts)
            {
                toIds.AddRange(instance.ParentContractsIds);
            }

            // The default path passes the system minimum date as both date bounds. The fast path
            // calls a separate contract-payments query.
            if (!loadPaymentsAndCalculationsWithFastMethod)
            {
                return new PaymentItemsFactory().GetPaysAll(fromIds: toIds.ToArray(), fromIdsFilter: DateTime2.MinSystemDate, tillIdsFilter: DateTime2.MinSystemDate, tran: transaction);
            }
            else
            {
                // Both branches receive the same id array and transaction, so the flag changes
                // only which factory query runs.
                return new PaymentItemsFactory().GetContractPayments(toIds.ToArray(), transaction);
            }
        }

        /// <summary>
        /// Collects contract ids the same way as GetAllContractPayments and loads the accruals for
        /// them.
        /// </summary>
        public static List<CalculationInfo> GetAllContractCalculations(this BaseContractModuleDto instance, bool withotParentContracts, IDbTransaction transaction, bool loadPaymentsAndCalculationsWithFastMethod = false)
        {
            List<long> toIds = new List<long>();
            // The id list is built exactly as for payments, so payments and accruals loaded with
            // the same flag cover the same contracts.
            toIds.Add(instance.BaseObjectId);

            if (instance.ParentContractId > 0 && !withotParentContracts)
            {
                toIds.AddRange(instance.ParentContractsIds);
            }

            if (!loadPaymentsAndCalculationsWithFastMethod)
            {
                // Only the ids and the transaction depend on the record. Every other argument is a
                // fixed value, including the same MinSystemDate pair for both dates that the
                // payment query uses.
                return new CalculationItemsFactory().GetCalculations(DRADELIN.Base.Money.MoneyDirection.Undefined, dogIds: toIds.ToArray(), dateBegin: DateTime2.MinSystemDate, dateEnd: DateTime2.MinSystemDate, ownerId: -1, paysCategories: null, filialId: -1, page: 1, filterString: "", tran: transaction);
            }
            else
            {
                // The fast path takes only the ids and the transaction, so none of the fixed
                // filter values above apply to it.
                return new CalculationItemsFactory().GetContractCalculations(toIds.ToArray(), transaction);
            }
        }
       
        /// <summary>
        /// With withotParentContracts set, only this contract is queried, through the single-id
        /// overload. Otherwise the parent ids are added when ParentContractId is positive.
        /// </summary>
        public static List<Operation> GetContractOperations(this BaseContractModuleDto instance, bool withotParentContracts, IDbTransaction tran)
        {
            // Unlike the payment and accrual methods, the flag is checked before any list is
            // built, and the single-id overload is used. The false argument is passed unchanged to
            // both overloads.
            if (withotParentContracts)
            {
                return new DRADELIN.Base.Operations.OperationItemsFactory().GetContractOperations(instance.BaseObjectId, false, tran);
            }

            List<long> ids = new List<long>();
            ids.Add(instance.BaseObjectId);
         
            // The flag is already handled above, so only ParentContractId decides whether the
            // parents are included here.
            if (instance.ParentContractId > 0)
            {
                ids.AddRange(instance.ParentContractsIds);
            }

            return new DRADELIN.Base.Operations.OperationItemsFactory().GetContractOperations(ids.ToArray(), false, tran);
        }

        /// <summary>
        /// Same id collection as the DTO overload, but for a loaded BaseDogovor.
        /// </summary>
        public static  List<Operation> GetContractOperations(this BaseDogovor instance, bool withotParentContracts, IDbTransaction tran)
        {
            // This is the same flow as the DTO overload, but the ids come straight from the loaded
            // contract, so no DTO needs to be built first.
            if (withotParentContracts)
            {
                return new DRADELIN.Base.Operations.OperationItemsFactory().GetContractOperations(instance.BaseObjectId, false, tran);
            }

            List<long> ids = new List<long>();
            ids.Add(instance.BaseObjectId);

            if (instance.ParentContractId > 0)
            {
                // As with the DTO, ParentContractsIds is read only when ParentContractId is
                // positive.
                ids.AddRange(instance.ParentContractsIds);
            }

            return new DRADELIN.Base.Operations.OperationItemsFactory().GetContractOperations(ids.ToArray(), false, tran);
        }

        public static ClientInfo GetClient(this BaseContractModuleDto instance, IDbTransaction tran = null)
        {
            // The client is looked up by ClientId through a new factory on each call, and nothing
            // is cached on the record.
            return new ClientItemsFactory().GetById(instance.ClientId, tran);
        }

        /// <summary>
        /// The client id is passed next to the record itself. The true flag is passed to
        /// ContractMoneyInfo unchanged.
        /// </summary>
        public static ContractMoneyInfo GetMoneyInfo(this BaseContractModuleDto instance, IDbTransaction transaction)
        {
            // A new ContractMoneyInfo is built on every call from the record and its ClientId.
            return new ContractMoneyInfo(instance, instance.ClientId, true, transaction, false);
        }

        /// <summary>
        /// Reloads the full contract by BaseObjectId, optionally inside the given transaction.
        /// </summary>
        public static BaseDogovor GetContract(this BaseContractModuleDto instance, IDbTransaction transaction = null)
        {
            // The record's own copied values are not refreshed by this call; only the returned
            // contract reflects the database.
            return new ContractItemsFactory().GetById(instance.BaseObjectId, transaction);
        }
    }
}
