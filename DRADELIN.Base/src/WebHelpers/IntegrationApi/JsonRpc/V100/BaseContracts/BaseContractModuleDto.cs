/*
 * Holds a flat snapshot of a contract for the integration API, filled from a loaded BaseDogovor by
 * BaseContractModuleHelper.ToModuleDtoBase. Most members are plain settable properties. Two
 * properties are computed and marked JsonIgnore: LastEventTapeComment is rebuilt from
 * LastEventTapeCommentString, and Filial is resolved from FilialId through the shared filial
 * buffer. The helper's extension methods read BaseObjectId, ClientId, ParentContractId and
 * ParentContractsIds to load payments, accruals, operations and the client.
 */
namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts
{
    using System;
    using System.Collections.Generic;

    using OBBELOR.Libs;

    using Tortalor.Aquilon2.Core;

    using Newtonsoft.Json;

    using DRADELIN.Base.BusinessTasks;
    using DRADELIN.Base.Calculations;
    using DRADELIN.Base.Common.BaseObjects.Contracts;
    using DRADELIN.Base.Common.Utils.Json;
    using DRADELIN.Base.Contracts;
    using DRADELIN.Base.Dogovors;
    using DRADELIN.Base.Events;
    using DRADELIN.Base.Filials;
    using DRADELIN.Base.Flags;
    using DRADELIN.Base.Operations;
    using DRADELIN.Base.Payments;

    /// <summary>
    /// Flat record of a contract for the integration API. Payments, accruals and operations are
    /// loaded through BaseContractModuleHelper.
    /// </summary>
    public class BaseContractModuleDto : BaseObjectDto, IFlags, IBusinessTask, IAnnotationHolder, IDescriptionsHolder
    {
        #region Properties

        public IEnumerable<BusinessTaskInfo> TasksInfo { get; set; }

        public string CustomAttribute1 { get; set; }

        public string CustomAttribute2 { get; set; }

        public string CustomAttribute3 { get; set; }

        public string CustomAttribute4 { get; set; }

        public string CustomAttribute5 { get; set; }

        public string CustomAttribute6 { get; set; }

        public string CustomAttribute7 { get; set; }

        public string CustomAttribute8 { get; set; }

        public string CustomAttribute9 { get; set; }

        public string CustomAttribute10 { get; set; }

        /// <summary>
        /// The descriptors and codes default to "" so that unset values serialize as empty strings.
        /// </summary>
        public string BaseObjectDescriptor1 { get; set; } = "";

        public string BaseObjectDescriptor2 { get; set; } = "";

        public string BaseObjectCode1 { get; set; } = "";

        public string BaseObjectCode2 { get; set; } = "";

        public decimal ClientBalance { get; set; }

        public string ClientFIO { get; set; }

        public string ClientCardNumber { get; set; }
        
        public long CountClientCountracts { get; set; }

        public string StringNumber { get; set; }

        public long ClientId { get; set; }

        public long FilialId { get; set; }
        
        public string CompanyName { get; set; }
        
        public long CompanyId { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime FeedBackReminderTime { get; set; }
        
        public DogovorState State { get; set; }

        public IEnumerable<FlagInfo> Flags { get; set; }

        public string LastEventTapeCommentString { get; set; }

        public string LastEventTapeCommentString_1 { get; set; }

        public string LastEventTapeCommentText { get; set; }
        
        public string LastEventTapeCommentText_1 { get; set; }
        
        public string LastEventTapeCommentText_2 { get; set; }

        public DogovorFamily Family { get; set; }

        public string FamilyTitle { get; set; }

        /// <summary>
        /// The helper methods read this list only when ParentContractId is positive, and then add
        /// all of its ids after BaseObjectId. When ParentContractId is 0 or negative, a null list
        /// is never touched.
        /// </summary>
        public List<long> ParentContractsIds { get; set; }

        public long ParentContractId { get; set; }

        /// <summary>
        /// ToModuleDtoBase takes this from the contract's DBItem rather than from the contract
        /// itself.
        /// </summary>
        public DateTime LastModification { get; set; }

        public string StateString { get; set; }
        
        public decimal TotalBalanceSumSt { get; set; }

        public long BaseObjectSlave1_Id { get; set; }

        public long BaseObjectSlave2_Id { get; set; }

        public string CustomCode1 { get; set; }

        public string CustomCode2 { get; set; }

        public string Annotation { get; set; }
        
        public string MainPhone { get; set; }

        /// <summary>
        /// This is get-only with no initializer, so in this class it always reads null; only a
        /// subclass override can give it a value.
        /// </summary>
        public virtual string AutoComplitString { get; }

        public DateTime StartContractDateTime { get; set; }

        /// <summary>
        /// Not serialized. Only LastEventTapeCommentString goes over the wire, and the item is
        /// built from it on the receiving side.
        /// </summary>
        [JsonIgnore]
        public IEventTapeItem LastEventTapeComment
        {
            get {
                        // The string is deserialized again on every read, so a caller that needs
                        // the item several times should keep the result in a local variable.
                        return LastEventTapeCommentString.Deserialize<EventTapeItemMock>(null);
                }
        }

        /// <summary>
        /// Not serialized. It looks the filial up in the shared buffer and gives null for a
        /// non-positive id or an unknown id.
        /// </summary>
        [JsonIgnore]
        public Filial Filial
        {
            get {
                    // The positive check runs first, so the default FilialId of 0 returns null
                    // without touching the buffer. The ContainsKey check keeps the indexer below
                    // from being reached for an id the buffer does not hold.
                    if (FilialId <= 0 || !Filials.Config.FilialsBuffer.ContainsKey(FilialId))
                    {
                        return null;
                    }

                    return Filials.Config.FilialsBuffer[FilialId];
                }
        }

        public long AccountsReceivableId { get; set; }
        #endregion
    }

}
