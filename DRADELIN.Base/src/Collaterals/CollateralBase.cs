/*
 * Models one collateral record stored in the Collateral table and keeps its copied contract fields
 * in step with the contracts it is linked to. Every persisted value is a property whose setter
 * also raises a matching Changed flag, and TaskProperty attributes file each one under one of five
 * property groups. The link and unlink methods write a link row through
 * CollateralContractLinkItemsFactory, refresh the cached contract name, state, clients and filial,
 * and save the object with Update. Each of them runs these steps in one
 * TransactionHelper.InTransaction call that is given the caller's transaction. Images and the last
 * event comment are kept as serialized strings and turned into objects when read, and
 * GetTransferObject exports every persisted column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.TransferData;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Common.Utils.Enums;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.WPF.Utils.Annotations;
using DRADELIN.Images.Dom;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Collaterals.CollateralContractLinks;
using DRADELIN.Base.Collaterals.Common;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Logging;
using DRADELIN.Base.Events;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Flags;
using DRADELIN.Base.UtilsContainer;
using OBBELOR.Libs;
using DRADELIN.Base.Clients;
using Tortalor.Aquilon2.Core;



namespace DRADELIN.Base.Collaterals
{
    /// <summary>
    /// Collateral entity whose Id is a long. The typed properties CollateralType, CollateralState,
    /// CreatedDateTime, Client, Owner and Images are views over the raw persisted properties in the
    /// Properties region, so writing any of them sets the Changed flag of the raw property
    /// underneath.
    /// </summary>
    public class CollateralBase : VerySmartTask<long>, IBaseObject, ICollateral, IImagesHolder, IFlags
    {
        #region Images

        /// <summary>
        /// Cache for the deserialized images. Null means ImagesStr has not been read yet, or the
        /// setter was given null.
        /// </summary>
        private XImagesContainer _images;
        public XImagesContainer Images
        {
            [NotNull]
            get
            {
                // Once the cache is filled, later reads return it, so a value assigned straight to
                // ImagesStr after the first read is not seen here until Images itself is set
                // again.
                if (_images != null) return _images;

                // When Deserialize yields null, a fresh container is built with the collateral
                // object type and a new random GUID as ObjectId. That container lives only in the
                // cache, and ImagesStr keeps its old value until the setter is used.
                _images = ImagesStr.Deserialize<XImagesContainer>() ?? new XImagesContainer
                {
                    ObjectType = BaseObjectTypes.Collateral.ToStringEx(),
                    ObjectId = Guid.NewGuid().ToString()
                };
                return _images;
            }
            set
            {
                // Setting null clears the cache and stores an empty string, so the next read
                // deserializes ImagesStr again instead of reusing a stale container.
                _images = value;
                ImagesStr = _images?.Serialize() ?? "";
            }
        }

        #endregion

        #region propertys

        /// <summary>
        /// Table name returned by GetTableName. It is also the table part of the key that
        /// GetTransferObject registers.
        /// </summary>
        public const string TableName = "Collateral";

        /// <summary>
        /// Backing field for CreatedDateTimeDt. It starts at DateTime2.MinSystemDate, which
        /// CreatedDateTime reads as null, but the constructor overwrites it with the current time.
        /// </summary>
        private System.DateTime _createdDateTimeDt = CreatedDateTimeDtDefaultValue;

        /// <summary>
        /// The enum is cast to and from the stored long, so assigning CollateralType also sets
        /// CollateralTypeLnChanged.
        /// </summary>
        public CollateralTypes CollateralType
        {
            get { return (CollateralTypes)CollateralTypeLn; }
            set { CollateralTypeLn = (long)value; }
        }

        /// <summary>
        /// Same casting scheme over CollateralStateLn; FixStateFromContract writes through this
        /// property.
        /// </summary>
        public CollateralStates CollateralState
        {
            get { return (CollateralStates)CollateralStateLn; }
            set { CollateralStateLn = (long)value;}
        }

        /// <summary>
        /// Nullable view over CreatedDateTimeDt in which DateTime2.MinSystemDate, or any earlier
        /// value, stands for no date.
        /// </summary>
        public DateTime? CreatedDateTime
        {
            get
            {
                var dt = CreatedDateTimeDt;
                // Example: a stored value equal to DateTime2.MinSystemDate gives null, while any
                // later moment comes back wrapped as a DateTime?.
                return dt <= DateTime2.MinSystemDate ? null : new DateTime?(dt);
            }
            set
            {
#pragma warning disable 1591
                // Null is stored as DateTime2.MinSystemDate, so assigning null and reading again
                // gives null back.
                CreatedDateTimeDt = value ?? DateTime2.MinSystemDate;
#pragma warning restore 1591
            }
        }
        /// <summary>
        /// Each read queries the client again through GetClient with no transaction. A write only
        /// copies the id and display name into ClientCode and ClientName and loads nothing.
        /// </summary>
        public ClientInfo Client
        {
            get
            {
                return GetClient();
            }
            set
            {
                // A null client stores -1 as ClientCode and null as ClientName.
                ClientCode = value?.ID ?? -1;
                ClientName = value?.DisplayName;
            }
        }
        /// <summary>
        /// Loads the client whose id is ClientCode, optionally inside the caller's transaction.
        /// </summary>
        public ClientInfo GetClient(IDbTransaction transaction = null)
        {
            return new ClientItemsFactory().GetById(ClientCode, transaction);
        }

        /// <summary>
        /// Works like Client but over OwnerCode and OwnerName: a read queries again, a write copies
        /// the id and name.
        /// </summary>
        public ClientInfo Owner
        {
            get
            {
                return GetOwner();
            }
            set
            {
                // A null owner stores -1 as OwnerCode and null as OwnerName.
                OwnerCode = value?.ID ?? -1;
                OwnerName = value?.DisplayName;
            }
        }
        /// <summary>
        /// Loads the owner by OwnerCode through ClientItemsFactory, optionally inside the given
        /// transaction.
        /// </summary>
        public ClientInfo GetOwner(IDbTransaction transaction = null)
        {
            return new ClientItemsFactory().GetById(OwnerCode, transaction);
        }

        /// <summary>
        /// Links this collateral to a contract with the In link type, updates the cached In
        /// contract name and saves.
        /// </summary>
        public void LinkToContractAsIn(BaseDogovor contract, IDbTransaction transaction = null)
        {
            if (contract == null) throw new ArgumentNullException(nameof(contract));
            // The object must already be loaded, because the link row is keyed on its Id.
            if (!Loaded) throw new InvalidOperationException();

            TransactionHelper.InTransaction(t =>
            {
                // The result of Link is not checked here, unlike in LinkToContractAsOut. The name
                // update, the contract call and the save run whatever Link returns.
                new CollateralContractLinkItemsFactory().Link(contract.ID, Id, CollateralContractLinkTypes.In, t);
                InContractName = contract.BaseObjectName ?? "";
                // UpdateCollateral is called with this object and the same transaction before the
                // save, so anything it changes on this object goes into the Update that follows.
                contract.UpdateCollateral(this, t);
                // Update reports failure as false rather than throwing, so a false result is
                // turned into an exception here and the failure leaves the lambda instead of going
                // unnoticed.
                if (!Update(t)) throw new Exception("ошибка обновления связи");
            }, transaction);
        }

        /// <summary>
        /// Removes the In link to the given contract, then recomputes the cached fields from the
        /// links that remain.
        /// </summary>
        public void UnlinkFromContractAsIn(BaseDogovor contract, IDbTransaction transaction = null)
        {
            if (contract == null) throw new ArgumentNullException(nameof(contract));
            if (!Loaded) throw new InvalidOperationException();

            TransactionHelper.InTransaction(t =>
            {
                new CollateralContractLinkItemsFactory().Unlink(contract.ID, Id, CollateralContractLinkTypes.In, t);
                // The link is removed first, so this lookup sees only the remaining In contracts.
                // The name is taken from the latest of them, or becomes empty when none is left.
                InContractName = GetInContract(t)?.BaseObjectName ?? "";
                // FixState follows the latest contract of any link type, so after this call state,
                // clients and filial may come from an Out contract.
                FixState(t);
                if (!Update(t)) throw new Exception("ошибка обновления связи");
            }, transaction);
        }

        /// <summary>
        /// Mirror of UnlinkFromContractAsIn for the Out link type. It refreshes OutContractName and
        /// leaves InContractName as it was.
        /// </summary>
        public void UnlinkFromContractAsOut(BaseDogovor contract, IDbTransaction transaction = null)
        {
            if (contract == null) throw new ArgumentNullException(nameof(contract));
            if (!Loaded) throw new InvalidOperationException();
            TransactionHelper.InTransaction(t =>
            {
                new CollateralContractLinkItemsFactory().Unlink(contract.ID, Id, CollateralContractLinkTypes.Out, t);
                OutContractName = GetOutContract(t)?.BaseObjectName ?? "";
                FixState(t);
                if (!Update(t)) throw new Exception("ошибка обновления связи");
            }, transaction);
        }


        /// <summary>
        /// Recomputes state, clients and filial from the latest linked contract but does not save.
        /// The unlink methods call Update right after it. A transaction is required because the
        /// contract and client lookups run inside it.
        /// </summary>
        public void FixState([NotNull] IDbTransaction transaction)
        {
            if(transaction == null) throw new ArgumentNullException(nameof(transaction));
            var contract = GetContract(transaction);
            FixStateFromContract(contract);
            FixClientsAndFilialFromContract(contract, transaction);
        }

        /// <summary>
        /// Writes only the In link row. Unlike LinkToContractAsIn, it changes no cached field,
        /// calls nothing on the contract and does not save this object.
        /// </summary>
        public void LinkToContractAsInLight(BaseDogovor contract, IDbTransaction transaction = null)
        {
            if (contract == null) throw new ArgumentNullException(nameof(contract));
            if (!Loaded) throw new InvalidOperationException();

            TransactionHelper.InTransaction(t =>
                new CollateralContractLinkItemsFactory().Link(contract.ID, Id, CollateralContractLinkTypes.In, t), transaction);
        }

        /// <summary>
        /// Links this collateral as Out. Only when the link factory reports success does it store
        /// the contract name, let the contract update this collateral, and save.
        /// </summary>
        public void LinkToContractAsOut(BaseDogovor contract, IDbTransaction transaction = null)
        {
            if (contract == null) throw new ArgumentNullException(nameof(contract));
            if (!Loaded) throw new InvalidOperationException();
            TransactionHelper.InTransaction(t =>
            {
                var relr = new CollateralContractLinkItemsFactory().Link(contract.ID, Id, CollateralContractLinkTypes.Out, t);
                // When Link returns false, nothing else happens: no name change, no contract call,
                // no save and no exception.
                if (!relr) return;
                OutContractName = contract.BaseObjectName ?? "";
                contract.UpdateCollateral(this, t);
                if (!Update(t)) throw new Exception("ошибка обновления связи");
            }, transaction);
        }

        /// <summary>
        ///     получаем связи обеспечения с договорами
        /// </summary>
        /// <param name="take"></param>
        /// <param name="linkType"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public IEnumerable<CollateralContractLink> GetContractLinks(int? take, CollateralContractLinkTypes? linkType,
            IDbTransaction transaction)
        {
            // take and linkType are passed through to the factory unchanged; take limits how many
            // links come back and linkType filters by link direction.
            return new CollateralContractLinkItemsFactory().GetForCollateral(Id, take, linkType, transaction);
        }

        /// <summary>
        ///     получаем последний связанный договор
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public BaseDogovor GetContract(IDbTransaction transaction)
        {
            // Unlike GetInContract and GetOutContract, this lookup does not filter by link type.
            // FixState and UpdateCollateralsState therefore follow whichever contract the factory
            // returns as last.
            return new CollateralContractLinkItemsFactory().GetLastContractForCollateral(Id, transaction);
        }

        /// <summary>
        ///     получаем последний связанный с обеспечением договор in
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public BaseDogovor GetInContract(IDbTransaction transaction = null)
        {
            return new CollateralContractLinkItemsFactory().GetLastInContractForCollateral(Id, transaction);
        }

        /// <summary>
        ///     получаем последний связанный с обеспечением договор out
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public BaseDogovor GetOutContract(IDbTransaction transaction = null)
        {
            return new CollateralContractLinkItemsFactory().GetLastOutContractForCollateral(Id, transaction);
        }

        /// <summary>
        /// Resets Name and MainField1 to MainField8 to empty values, with zero for the numeric
        /// MainField5. ExternalCode is in the same property group but is left alone. Each
        /// assignment raises its Changed flag, and a subclass may override this method.
        /// </summary>
        public virtual void FixRedundancy()
        {
            Name = "";
            MainField1 = "";
            MainField2 = "";
            MainField3 = "";
            MainField4 = "";
            MainField5 = 0;
            MainField6 = "";
            MainField7 = "";
            MainField8 = "";
        }

        /// <summary>
        /// Maps the contract's family and state to a collateral state and assigns it, without
        /// saving.
        /// </summary>
        public void FixStateFromContract(BaseDogovor contract)
        {
            // The state stays Undefeined when the contract is null or its family is neither Loan
            // nor Purchase.
            CollateralStates collateralState = CollateralStates.Undefeined;
            // Example: a Loan in state Closed gives Returned, and a Loan in state Extended gives
            // Pawned. A Purchase in state Opened matches no case and stays Undefeined.
            switch (contract?.Family)
            {
                case DogovorFamily.Loan:
                    switch (contract.State)
                    {
                        case DogovorState.Opened:
                        case DogovorState.Extended:
                        case DogovorState.ExtendedOpened:
                            collateralState = CollateralStates.Pawned;
                            break;
                        case DogovorState.Closed:
                            collateralState = CollateralStates.Returned;
                            break;
                        case DogovorState.Realisation:
                            collateralState = CollateralStates.Selling;
                            break;
                        case DogovorState.Sold:
                            collateralState = CollateralStates.Sold;
                            break;
                    }
                    // Relies on the numeric order of DogovorState: any state below Opened
                    // overrides the switch above and gives None.
                    if (contract.State < DogovorState.Opened)
                    {
                        collateralState = CollateralStates.None;
                    }
                    break;
                case DogovorFamily.Purchase:
                    switch (contract.State)
                    {
                        // For purchases only Realisation and Sold map to a state. Any other state
                        // at or above Opened leaves Undefeined.
                        case DogovorState.Realisation:
                            collateralState = CollateralStates.Selling;
                            break;
                        case DogovorState.Sold:
                            collateralState = CollateralStates.Sold;
                            break;
                    }
                    if (contract.State < DogovorState.Opened)
                    {
                        collateralState = CollateralStates.None;
                    }
                    break;
            }
            // Assigning through CollateralState sets CollateralStateLnChanged even when the value
            // is the same as before.
            CollateralState = collateralState;
        }


        /// <summary>
        /// обновляет статус залога по договорам
        /// </summary>
        /// <param name="transaction"></param>
        public void UpdateCollateralsState(IDbTransaction transaction)
        {
            // Only the state is refreshed and saved here. Clients and filial are left as they are,
            // unlike in FixState.
            TransactionHelper.InTransaction(t =>
            {
                var contract = GetContract(t);
                FixStateFromContract(contract);
                // A failed save is raised as an exception, as in the link methods.
                if (!Update(t)) throw new Exception("ошибка обновления UpdateCollateralsState");
            }, transaction);
        }


        /// <summary>
        /// устанавливаем клиентов залога по данным договора
        /// </summary>
        /// <param name="contract"></param>
        /// <param name="transaction"></param>
        public void FixClientsAndFilialFromContract(BaseDogovor contract, IDbTransaction transaction)
        {
            // The contract's DBItem supplies the owner id. When it has no client property, the id
            // falls back to -1.
            Item dogovorItem = contract?.DBItem;
            ClientInfo client = null;
            ClientInfo owner = null;
            // An id that is not above zero means the owner is taken from the contract's client
            // further down.
            long ownerId = dogovorItem.GetItemPropertyLong(DogovorItemProperties.Client) ?? -1;
            TransactionHelper.InTransaction(t =>
            {
                // The contract's own client is loaded first; it is the fallback for the owner.
                client = contract?.GetClient(t);
                // Example: an ownerId of 57 loads client 57 as owner, or falls back to the
                // contract's client when that lookup returns null. An ownerId of -1 gives the
                // contract's client directly.
                owner = dogovorItem == null ? null : (ownerId > 0 ? new ClientItemsFactory().GetById(ownerId,transaction) : null) ?? client;
            }, transaction);
            // Without a contract, FilialCode is -1 and FilialName is empty. Otherwise the filial
            // name comes from the filial buffer, looked up by the contract's filial id.
            FilialCode = contract?.FilialId ?? -1;
            FilialName = (contract != null ? DRADELIN.Base.Filials.FilialsFactory.GetFilialTitleFromBuffer(contract.FilialId) : null) ?? "";
            // Setting Client copies only the id and display name. A null client leaves ClientCode
            // at -1 and ClientName null.
            Client = client;
            // Owner falls back to the client once more, so when both lookups give null the owner
            // fields match the empty client fields.
            Owner = owner ?? client;

        }


        /// <summary>
        /// обновляет клиентов и филиал залога по данным договоров
        /// </summary>
        /// <param name="contract"></param>
        /// <param name="transaction"></param>
        public void UpdateCollateralsClientsAndFilialFromContract(BaseDogovor contract,IDbTransaction transaction)
        {
            // Does the same as FixClientsAndFilialFromContract and then saves. The state is not
            // touched.
            TransactionHelper.InTransaction(t =>
            {
                FixClientsAndFilialFromContract(contract, t);
                if (!Update(t)) throw new Exception("ошибка обновления связи");
            }, transaction);
        }

        #endregion


        /// <summary>
        /// Identity used by the shared base object interfaces. The name falls back to empty, the
        /// filial comes from FilialCode and the company id is fixed at -1.
        /// </summary>
        public override BaseObjectTypes BaseObjectType => BaseObjectTypes.Collateral;

        public override string BaseObjectName => Name ?? "";
        public long BaseObjectFilialId => FilialCode;
        public long BaseObjectCompanyId => -1;

        /// <summary>
        /// Client identity seen through the client interface, read straight from the stored code
        /// and name.
        /// </summary>
        public long ClientSlaveId => ClientCode;
        public string ClientSlaveName => ClientName;

        /// <summary>
        ///     обновляет БД
        /// </summary>
        /// <param name="operationLog"></param>
        public bool Update(IDbTransaction transaction = null, StringBuilder operationLog = null)
        {
            // CollateralItemsFactory.Modify does the write. The result is whatever TryCallDefault
            // returns for that call, with any exception handed out through the local. The link
            // methods treat a false result as failure and throw.
            var factory = new CollateralItemsFactory();
            Exception exception;
            return ExceptionsEater.TryCallDefault(() => { factory.Modify(this, transaction); }, out exception);
        }

        /// <summary>
        /// A new EventTapeItemMock is deserialized on every read, so changing the returned object
        /// stores nothing until it is assigned back.
        /// </summary>
        public IEventTapeItem LastEventTapeComment
        {
            get { return LastEventTapeCommentString.Deserialize<EventTapeItemMock>(); }
            set { LastEventTapeCommentString = value.Serialize(); }
        }

        /// <summary>
        /// Empty in this class; a subclass can override it to return its own value.
        /// </summary>
        public virtual string ContractNumberProperty { get; } = "";

        /// <summary>Создание коллатераля</summary>
        public CollateralBase()
        {
            // Assigning through CreatedDateTime stores the local time and raises
            // CreatedDateTimeDtChanged. A newly built object therefore carries a creation time
            // instead of the minimum date.
            CreatedDateTime = DateTime.Now;
        }

        protected override string GetTableName()
        {
            return TableName;
        }

        /// <summary>
        /// Builds the transfer description of this row: one column per persisted property, keyed by
        /// property name, and no dependent objects.
        /// </summary>
        public virtual TransferItem GetTransferObject(
            out List<TransferItem> dependentTransferObjects,
            HashSet<Tuple<string, long>> processedObjects)
        {
            dependentTransferObjects = new List<TransferItem>();

            // The table name and Id pair is added to processedObjects before the item is built.
            // Adding a pair that is already present leaves the set unchanged, and a null set
            // throws here.
            processedObjects.Add(Tuple.Create(GetTableName(), Id));

            // IsCoreTable is false. The column list mirrors the Properties region in the same
            // order, so a new persisted property is transferred only if it also gets an entry
            // here.
            return new TransferItem
            {
                ItemId = Id,
                TableName = GetTableName(),
                IsCoreTable = false,
                BaseColumns = new List<TransferColumn>
                                          {
                                              new TransferColumn
                                              {
                                                  // The raw long values are sent, not the typed enum
                                                  // views.
                                                  Property = nameof(CollateralTypeLn),
                                                  Value = CollateralTypeLn
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(CollateralStateLn),
                                                  Value = CollateralStateLn
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(CreatedDateTimeDt),
                                                  Value = CreatedDateTimeDt
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(ClientCode),
                                                  Value = ClientCode
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(ClientName),
                                                  Value = ClientName
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(OwnerCode),
                                                  Value = OwnerCode
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(OwnerName),
                                                  Value = OwnerName
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(FilialCode),
                                                  Value = FilialCode
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(FilialName),
                                                  Value = FilialName
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(InContractName),
                                                  Value = InContractName
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(OutContractName),
                                                  Value = OutContractName
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(EvaluationValue),
                                                  Value = EvaluationValue
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(IsManualEvaluationValue),
                                                  Value = IsManualEvaluationValue
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(BuyoutCostValue),
                                                  Value = BuyoutCostValue
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(CommonDescription),
                                                  Value = CommonDescription
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(ImagesStr),
                                                  Value = ImagesStr
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(ConcreteDataStr),
                                                  Value = ConcreteDataStr
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(Name),
                                                  Value = Name
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(MainField1),
                                                  Value = MainField1
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(MainField2),
                                                  Value = MainField2
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(MainField3),
                                                  Value = MainField3
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(MainField4),
                                                  Value = MainField4
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(MainField5),
                                                  Value = MainField5
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(MainField6),
                                                  Value = MainField6
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(MainField7),
                                                  Value = MainField7
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(MainField8),
                                                  Value = MainField8
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(ExternalCode),
                                                  Value = ExternalCode
                                              }
,
                                              new TransferColumn
                                              {
                                                  Property = nameof(LastEventTapeCommentString),
                                                  Value = LastEventTapeCommentString
                                              }

                                          }
            };
           
        }

        #region IFlags

        /// <summary>
        /// Starts as an empty list, so readers do not see null unless a caller assigns it.
        /// </summary>
        public IEnumerable<FlagInfo> Flags { get; set; } = new List<FlagInfo>();

        #endregion

        #region AllPropertyGroups

         /// <summary>
         /// Names of the five property groups used by the TaskProperty attributes below.
         /// </summary>
         const string CorePg = "Core";
         const string BindingPg = "Binding";
         const string DataPg = "Data";
         const string MetaPg = "Meta";
         const string RedundancyPg = "Redundancy";

        /// <summary>
        /// Yields the group names in a fixed order: Core, Binding, Data, Meta, Redundancy.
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
		/// <summary>
		/// Every property below follows one pattern. A private backing field starts at a named
		/// default. The setter raises a public Changed flag on every assignment, even when the
		/// value is equal. A TaskProperty attribute names that flag, the default and the group.
		/// </summary>
		public bool CollateralTypeLnChanged { get; set; }
        private const long CollateralTypeLnDefaultValue = 0l;
        private long _collateralTypeLn = CollateralTypeLnDefaultValue;
        [TaskProperty(IsChangedName = "CollateralTypeLnChanged", DefaultValue = CollateralTypeLnDefaultValue,PropertyGroup = CorePg)]
        public long CollateralTypeLn
        {
            get{ return _collateralTypeLn;}
            set
            {
                _collateralTypeLn = value;
                CollateralTypeLnChanged = true;
            }
        }
		public bool CollateralStateLnChanged { get; set; }
        private const long CollateralStateLnDefaultValue = 0l;
        private long _collateralStateLn = CollateralStateLnDefaultValue;
        [TaskProperty(IsChangedName = "CollateralStateLnChanged", DefaultValue = CollateralStateLnDefaultValue,PropertyGroup = CorePg)]
        public long CollateralStateLn
        {
            get{ return _collateralStateLn;}
            set
            {
                _collateralStateLn = value;
                CollateralStateLnChanged = true;
            }
        }
		/// <summary>
		/// The default is DateTime2.MinSystemDate, which CreatedDateTime reads as null.
		/// </summary>
		public bool CreatedDateTimeDtChanged { get; set; }
        private static readonly DateTime CreatedDateTimeDtDefaultValue = DateTime2.MinSystemDate;
        [TaskProperty(IsChangedName = "CreatedDateTimeDtChanged", DefaultValue = true,PropertyGroup = CorePg)]
        public DateTime CreatedDateTimeDt
        {
            get{ return _createdDateTimeDt;}
            set
            {
                _createdDateTimeDt = value;
                CreatedDateTimeDtChanged = true;
            }
        }
		public bool ClientCodeChanged { get; set; }
        /// <summary>
        /// -1 is the no-client value, the same value the Client setter stores for null.
        /// </summary>
        private const long ClientCodeDefaultValue = -1l;
        private long _clientCode = ClientCodeDefaultValue;
        [TaskProperty(IsChangedName = "ClientCodeChanged", DefaultValue = ClientCodeDefaultValue,PropertyGroup = BindingPg)]
        public long ClientCode
        {
            get{ return _clientCode;}
            set
            {
                _clientCode = value;
                ClientCodeChanged = true;
            }
        }
		public bool ClientNameChanged { get; set; }
        private const string ClientNameDefaultValue = "";
        private string _clientName = ClientNameDefaultValue;
        [TaskProperty(IsChangedName = "ClientNameChanged", DefaultValue = ClientNameDefaultValue,PropertyGroup = BindingPg)]
        public string ClientName
        {
            get{ return _clientName;}
            set
            {
                _clientName = value;
                ClientNameChanged = true;
            }
        }
		public bool OwnerCodeChanged { get; set; }
        /// <summary>
        /// -1 is the no-owner value, the same value the Owner setter stores for null.
        /// </summary>
        private const long OwnerCodeDefaultValue = -1l;
        private long _ownerCode = OwnerCodeDefaultValue;
        [TaskProperty(IsChangedName = "OwnerCodeChanged", DefaultValue = OwnerCodeDefaultValue,PropertyGroup = BindingPg)]
        public long OwnerCode
        {
            get{ return _ownerCode;}
            set
            {
                _ownerCode = value;
                OwnerCodeChanged = true;
            }
        }
		public bool OwnerNameChanged { get; set; }
        private const string OwnerNameDefaultValue = "";
        private string _ownerName = OwnerNameDefaultValue;
        [TaskProperty(IsChangedName = "OwnerNameChanged", DefaultValue = OwnerNameDefaultValue,PropertyGroup = BindingPg)]
        public string OwnerName
        {
            get{ return _ownerName;}
            set
            {
                _ownerName = value;
                OwnerNameChanged = true;
            }
        }
		public bool FilialCodeChanged { get; set; }
        /// <summary>
        /// -1 marks no filial, the value FixClientsAndFilialFromContract sets when there is no
        /// contract.
        /// </summary>
        private const long FilialCodeDefaultValue = -1l;
        private long _filialCode = FilialCodeDefaultValue;
        [TaskProperty(IsChangedName = "FilialCodeChanged", DefaultValue = FilialCodeDefaultValue,PropertyGroup = BindingPg)]
        public long FilialCode
        {
            get{ return _filialCode;}
            set
            {
                _filialCode = value;
                FilialCodeChanged = true;
            }
        }
		public bool FilialNameChanged { get; set; }
        private const string FilialNameDefaultValue = "";
        private string _filialName = FilialNameDefaultValue;
        [TaskProperty(IsChangedName = "FilialNameChanged", DefaultValue = FilialNameDefaultValue,PropertyGroup = BindingPg)]
        public string FilialName
        {
            get{ return _filialName;}
            set
            {
                _filialName = value;
                FilialNameChanged = true;
            }
        }
		public bool InContractNameChanged { get; set; }
        private const string InContractNameDefaultValue = "";
        private string _inContractName = InContractNameDefaultValue;
        /// <summary>
        /// Cached display name of the latest In contract, set by LinkToContractAsIn and
        /// UnlinkFromContractAsIn.
        /// </summary>
        [TaskProperty(IsChangedName = "InContractNameChanged", DefaultValue = InContractNameDefaultValue,PropertyGroup = BindingPg)]
        public string InContractName
        {
            get{ return _inContractName;}
            set
            {
                _inContractName = value;
                InContractNameChanged = true;
            }
        }
		public bool OutContractNameChanged { get; set; }
        private const string OutContractNameDefaultValue = "";
        private string _outContractName = OutContractNameDefaultValue;
        /// <summary>
        /// Cached display name of the latest Out contract, set by LinkToContractAsOut and
        /// UnlinkFromContractAsOut.
        /// </summary>
        [TaskProperty(IsChangedName = "OutContractNameChanged", DefaultValue = OutContractNameDefaultValue,PropertyGroup = BindingPg)]
        public string OutContractName
        {
            get{ return _outContractName;}
            set
            {
                _outContractName = value;
                OutContractNameChanged = true;
            }
        }
		public bool EvaluationValueChanged { get; set; }
        private const double EvaluationValueDefaultValue = 0d;
        private double _evaluationValue = EvaluationValueDefaultValue;
        [TaskProperty(IsChangedName = "EvaluationValueChanged", DefaultValue = EvaluationValueDefaultValue,PropertyGroup = DataPg)]
        public double EvaluationValue
        {
            get{ return _evaluationValue;}
            set
            {
                _evaluationValue = value;
                EvaluationValueChanged = true;
            }
        }
		public bool IsManualEvaluationValueChanged { get; set; }
        private const bool IsManualEvaluationValueDefaultValue = false;
        private bool _isManualEvaluationValue = IsManualEvaluationValueDefaultValue;
        [TaskProperty(IsChangedName = "IsManualEvaluationValueChanged", DefaultValue = IsManualEvaluationValueDefaultValue,PropertyGroup = DataPg)]
        public bool IsManualEvaluationValue
        {
            get{ return _isManualEvaluationValue;}
            set
            {
                _isManualEvaluationValue = value;
                IsManualEvaluationValueChanged = true;
            }
        }
		public bool BuyoutCostValueChanged { get; set; }
        private const double BuyoutCostValueDefaultValue = 0d;
        private double _BuyoutCostValue = BuyoutCostValueDefaultValue;
        [TaskProperty(IsChangedName = "BuyoutCostValueChanged", DefaultValue = BuyoutCostValueDefaultValue,PropertyGroup = DataPg)]
        public double BuyoutCostValue
        {
            get{ return _BuyoutCostValue;}
            set
            {
                _BuyoutCostValue = value;
                BuyoutCostValueChanged = true;
            }
        }
		public bool CommonDescriptionChanged { get; set; }
        private const string CommonDescriptionDefaultValue = "";
        private string _commonDescription = CommonDescriptionDefaultValue;
        [TaskProperty(IsChangedName = "CommonDescriptionChanged", DefaultValue = CommonDescriptionDefaultValue,PropertyGroup = DataPg)]
        public string CommonDescription
        {
            get{ return _commonDescription;}
            set
            {
                _commonDescription = value;
                CommonDescriptionChanged = true;
            }
        }
		public bool ImagesStrChanged { get; set; }
        private const string ImagesStrDefaultValue = "";
        private string _imagesStr = ImagesStrDefaultValue;
        /// <summary>
        /// Serialized images container behind the Images property. Assigning it directly does not
        /// clear the Images cache.
        /// </summary>
        [TaskProperty(IsChangedName = "ImagesStrChanged", DefaultValue = ImagesStrDefaultValue,PropertyGroup = DataPg)]
        public string ImagesStr
        {
            get{ return _imagesStr;}
            set
            {
                _imagesStr = value;
                ImagesStrChanged = true;
            }
        }
		public bool ConcreteDataStrChanged { get; set; }
        private const string ConcreteDataStrDefaultValue = "";
        private string _concreteDataStr = ConcreteDataStrDefaultValue;
        /// <summary>
        /// Serialized data kept in the Meta group and exported as-is by GetTransferObject.
        /// </summary>
        [TaskProperty(IsChangedName = "ConcreteDataStrChanged", DefaultValue = ConcreteDataStrDefaultValue,PropertyGroup = MetaPg)]
        public string ConcreteDataStr
        {
            get{ return _concreteDataStr;}
            set
            {
                _concreteDataStr = value;
                ConcreteDataStrChanged = true;
            }
        }
		public bool NameChanged { get; set; }
        private const string NameDefaultValue = "";
        private string _name = NameDefaultValue;
        /// <summary>
        /// Name and the MainField entries make up the part of the Redundancy group that
        /// FixRedundancy clears. BaseObjectName returns Name, or empty when it is null.
        /// </summary>
        [TaskProperty(IsChangedName = "NameChanged", DefaultValue = NameDefaultValue,PropertyGroup = RedundancyPg)]
        public string Name
        {
            get{ return _name;}
            set
            {
                _name = value;
                NameChanged = true;
            }
        }
		public bool MainField1Changed { get; set; }
        private const string MainField1DefaultValue = "";
        private string _mainField1 = MainField1DefaultValue;
        [TaskProperty(IsChangedName = "MainField1Changed", DefaultValue = MainField1DefaultValue,PropertyGroup = RedundancyPg)]
        public string MainField1
        {
            get{ return _mainField1;}
            set
            {
                _mainField1 = value;
                MainField1Changed = true;
            }
        }
		public bool MainField2Changed { get; set; }
        private const string MainField2DefaultValue = "";
        private string _mainField2 = MainField2DefaultValue;
        [TaskProperty(IsChangedName = "MainField2Changed", DefaultValue = MainField2DefaultValue,PropertyGroup = RedundancyPg)]
        public string MainField2
        {
            get{ return _mainField2;}
            set
            {
                _mainField2 = value;
                MainField2Changed = true;
            }
        }
		public bool MainField3Changed { get; set; }
        private const string MainField3DefaultValue = "";
        private string _mainField3 = MainField3DefaultValue;
        [TaskProperty(IsChangedName = "MainField3Changed", DefaultValue = MainField3DefaultValue,PropertyGroup = RedundancyPg)]
        public string MainField3
        {
            get{ return _mainField3;}
            set
            {
                _mainField3 = value;
                MainField3Changed = true;
            }
        }
		public bool MainField4Changed { get; set; }
        private const string MainField4DefaultValue = "";
        private string _mainField4 = MainField4DefaultValue;
        [TaskProperty(IsChangedName = "MainField4Changed", DefaultValue = MainField4DefaultValue,PropertyGroup = RedundancyPg)]
        public string MainField4
        {
            get{ return _mainField4;}
            set
            {
                _mainField4 = value;
                MainField4Changed = true;
            }
        }
		public bool MainField5Changed { get; set; }
        /// <summary>
        /// MainField5 is the only numeric field in the Redundancy group; FixRedundancy resets it to
        /// 0.
        /// </summary>
        private const long MainField5DefaultValue = 0l;
        private long _mainField5 = MainField5DefaultValue;
        [TaskProperty(IsChangedName = "MainField5Changed", DefaultValue = MainField5DefaultValue,PropertyGroup = RedundancyPg)]
        public long MainField5
        {
            get{ return _mainField5;}
            set
            {
                _mainField5 = value;
                MainField5Changed = true;
            }
        }
		public bool MainField6Changed { get; set; }
        private const string MainField6DefaultValue = "";
        private string _mainField6 = MainField6DefaultValue;
        [TaskProperty(IsChangedName = "MainField6Changed", DefaultValue = MainField6DefaultValue,PropertyGroup = RedundancyPg)]
        public string MainField6
        {
            get{ return _mainField6;}
            set
            {
                _mainField6 = value;
                MainField6Changed = true;
            }
        }
		public bool MainField7Changed { get; set; }
        private const string MainField7DefaultValue = "";
        private string _mainField7 = MainField7DefaultValue;
        [TaskProperty(IsChangedName = "MainField7Changed", DefaultValue = MainField7DefaultValue,PropertyGroup = RedundancyPg)]
        public string MainField7
        {
            get{ return _mainField7;}
            set
            {
                _mainField7 = value;
                MainField7Changed = true;
            }
        }
		public bool MainField8Changed { get; set; }
        private const string MainField8DefaultValue = "";
        private string _mainField8 = MainField8DefaultValue;
        [TaskProperty(IsChangedName = "MainField8Changed", DefaultValue = MainField8DefaultValue,PropertyGroup = RedundancyPg)]
        public string MainField8
        {
            get{ return _mainField8;}
            set
            {
                _mainField8 = value;
                MainField8Changed = true;
            }
        }
		public bool ExternalCodeChanged { get; set; }
        private const string ExternalCodeDefaultValue = "";
        private string _externalCode = ExternalCodeDefaultValue;
        /// <summary>
        /// ExternalCode belongs to the Redundancy group, but FixRedundancy does not clear it.
        /// </summary>
        [TaskProperty(IsChangedName = "ExternalCodeChanged", DefaultValue = ExternalCodeDefaultValue,PropertyGroup = RedundancyPg)]
        public string ExternalCode
        {
            get{ return _externalCode;}
            set
            {
                _externalCode = value;
                ExternalCodeChanged = true;
            }
        }
		public bool LastEventTapeCommentStringChanged { get; set; }
        private const string LastEventTapeCommentStringDefaultValue = "";
        private string _lastEventTapeCommentString = LastEventTapeCommentStringDefaultValue;
        /// <summary>
        /// Serialized form behind LastEventTapeComment, filed in the Meta group.
        /// </summary>
        [TaskProperty(IsChangedName = "LastEventTapeCommentStringChanged", DefaultValue = LastEventTapeCommentStringDefaultValue,PropertyGroup = MetaPg)]
        public string LastEventTapeCommentString
        {
            get{ return _lastEventTapeCommentString;}
            set
            {
                _lastEventTapeCommentString = value;
                LastEventTapeCommentStringChanged = true;
            }
        }
		#endregion
    }
}
