using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.BusinessTasks;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Collaterals.CollateralContractLinks;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Events;
using DRADELIN.Base.Filials;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Money;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Users;
using DRADELIN.Base.Utils;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;

namespace DRADELIN.Base.Dogovors
{
	/// <summary>
	/// A contract stored as an item of table 16. Well-known columns are read by their property ids
	/// (client 11, phone 17, state 48, filial 52, contract date 57, sum 72, closing date 78,
	/// number 133); the rest by the alias that carries the member's name. Product layers derive
	/// from it and override the money members.
	/// </summary>
	public class BaseDogovor : CoreValues, IClientHolder, IFilialHolder, IDescriptionsHolder, ICustomCodesHolder,
		IEventTapeHolder, IFlags, IBusinessTask, IBaseObjectMaster
	{
		private ClientInfo _client;
		private PaymentGraphInfo _currentPaymentGraph;
		private List<ESign> _eSigns;

		public BaseDogovor(Item item) : base(item) { }

		public override BaseObjectTypes BaseObjectType => BaseObjectTypes.Contract;

		public override string BaseObjectName => $"Договор №{StringNumber}";

		#region Identity and state

		public long ID => ItemID;

		public DateTime CreationDate => BaseObjectDate;

		public string StringNumber
		{
			get { return GetStringPropertyValue((long)WellKnownContractTableFields.StringNumber); }
			set { SetProperty((long)WellKnownContractTableFields.StringNumber, value); }
		}

		public string InternalCode
		{
			get { return GetStringPropertyValue("InternalCode"); }
			set { SetProperty("InternalCode", value); }
		}

		public string ExternalCode
		{
			get { return GetStringPropertyValue("ExternalCode"); }
			set { SetProperty("ExternalCode", value); }
		}

		public DogovorState State
		{
			get { return (DogovorState)GetLongPropertyValue((long)WellKnownContractTableFields.DogovorType); }
			set { SetProperty((long)WellKnownContractTableFields.DogovorType, (long)value); }
		}

		public long StateNumber => (long)State;

		/// <summary>
		/// The state caption; a cash-pending mark (field 102) changes it for the states that have
		/// a cash step.
		/// </summary>
		public string StateString => _item != null ? _item.GetDogovorStringState() : "";

		public long ContractCustomState
		{
			get { return GetLongPropertyValue("ContractCustomState"); }
			set { SetProperty("ContractCustomState", value); }
		}

		public DateTime UpdateContractStateDate
		{
			get { return GetDatePropertyValue(nameof(UpdateContractStateDate)); }
			set { SetProperty(nameof(UpdateContractStateDate), value); }
		}

		/// <summary>
		/// The family code stored with the tariff ("zalog", "komissia", ...), see
		/// ContractExtensions.GetDogovorFamilyCode.
		/// </summary>
		public string FamilyCode
		{
			get { return GetStringPropertyValue(DogovorFields.FAMILY); }
			set { SetProperty(DogovorFields.FAMILY, value); }
		}

		/// <summary>
		/// The family whose code equals FamilyCode; None when no family has that code.
		/// </summary>
		public virtual DogovorFamily Family
		{
			get
			{
				var code = FamilyCode;
				if (string.IsNullOrEmpty(code))
				{
					return DogovorFamily.None;
				}

				return Enum.GetValues(typeof(DogovorFamily)).Cast<DogovorFamily>()
					.FirstOrDefault(f => f.GetDogovorFamilyCode() == code);
			}
		}

		public string FamilyTitle => Family.ToBaseViewRepresentation();

		/// <summary>
		/// The document pack of the contract, kept in the item's description.
		/// </summary>
		public string ContractTypeName
		{
			get { return _item?.Description ?? ""; }
			set { if (_item != null) _item.Description = value; }
		}

		/// <summary>
		/// The title of the terms of the contract: its document pack in the base contract.
		/// </summary>
		public virtual string TarifTitle => ContractTypeName;

		public virtual bool IsOpenned
		{
			get
			{
				switch (State)
				{
					case DogovorState.Opened:
					case DogovorState.Extended:
					case DogovorState.ExtendedOpened:
						return true;
				}

				return false;
			}
		}

		public virtual long ContractSum
		{
			get { return GetLongPropertyValue(72L); }
		}

		#endregion

		#region Dates

		/// <summary>
		/// The contract date (field 57); the creation date when it is not set.
		/// </summary>
		public DateTime FactCreationDate
		{
			get
			{
				var date = GetDatePropertyValue(DogovorFields.DATE);
				return date > DateTime2.MinSystemDate ? date : CreationDate.Date;
			}
			set { SetProperty(DogovorFields.DATE, value); }
		}

		public DateTime StartContractDateTime
		{
			get { return GetDateTimePropertyValue(nameof(StartContractDateTime)); }
			set { SetProperty(nameof(StartContractDateTime), value); }
		}

		/// <summary>
		/// The actual closing date (field 78); MinSystemDate while the contract is not closed.
		/// </summary>
		public DateTime FactClosedDate
		{
			get { return GetDatePropertyValue(78L); }
			set { SetProperty(78L, value); }
		}

		public DateTime GetOpenedDate(IDbTransaction transaction = null)
		{
			return FactCreationDate;
		}

		/// <summary>
		/// The opened date of the first contract of the chain.
		/// </summary>
		public DateTime FirstOpenedDate => (FirstParentContract ?? this).GetOpenedDate();

		/// <summary>
		/// Days from the first opened date to the closing date, or to today while not closed.
		/// </summary>
		public int GetCountOpenedDays(IDbTransaction transaction)
		{
			var till = FactClosedDate > DateTime2.MinSystemDate ? FactClosedDate.Date : DateTime.Now.Date;
			return Math.Max(0, (till - FirstOpenedDate.Date).Days);
		}

		public bool IsOpenedOnDate(DateTime date)
		{
			return IsOpenedOnDateRange(date, date);
		}

		public bool IsOpenedOnDateRange(DateTime beginDate, DateTime endDate)
		{
			return GetOpenedDate().Date <= endDate.Date
				&& (FactClosedDate <= DateTime2.MinSystemDate || FactClosedDate.Date >= beginDate.Date);
		}

		/// <summary>
		/// The planned closing date: the last payment date of the current graph, MinSystemDate
		/// without a graph. Product contracts count it from their tariff.
		/// </summary>
		public virtual DateTime ClosedDate => GetClosedDate(GetOpenedDate());

		public virtual DateTime GetClosedDate(DateTime currentOpenedDate)
		{
			return CurrentPaymentGraph?.Items?.LastOrDefault()?.PaymentDate ?? DateTime2.MinSystemDate;
		}

		/// <summary>
		/// The nearest payment date of the current graph not yet passed; MinSystemDate when the
		/// contract is closed or has no graph.
		/// </summary>
		public virtual DateTime PaymentDate
		{
			get
			{
				if (FactClosedDate > DateTime2.MinSystemDate || CurrentPaymentGraph == null)
				{
					return DateTime2.MinSystemDate;
				}

				var items = CurrentPaymentGraph.Items ?? new List<PaymentGraphItem>();
				var next = items.Where(x => x.PaymentDate.Date >= DateTime.Now.Date).OrderBy(x => x.PaymentDate).FirstOrDefault()
				           ?? items.OrderBy(x => x.PaymentDate).LastOrDefault();
				return next?.PaymentDate ?? DateTime2.MinSystemDate;
			}
		}

		/// <summary>
		/// Days from the date (today by default) to the payment date; negative once it has passed.
		/// </summary>
		public int DaysToPayment(DateTime? date = null)
		{
			var paymentDate = PaymentDate;
			if (paymentDate <= DateTime2.MinSystemDate)
			{
				return 0;
			}

			return (paymentDate.Date - (date ?? DateTime.Now).Date).Days;
		}

		public long DaysToPaymentSt
		{
			get { return GetLongPropertyValue(nameof(DaysToPaymentSt)); }
			set { SetProperty(nameof(DaysToPaymentSt), value); }
		}

		public int GetOverdueDaysCountByDate(DateTime date)
		{
			return Math.Max(0, -DaysToPayment(date));
		}

		public int OverdueDaysCount => GetOverdueDaysCountByDate(DateTime.Now);

		public DateTime FeedBackReminderTime
		{
			get { return GetDateTimePropertyValue("feedBackReminderTime"); }
			set { SetProperty("feedBackReminderTime", value); }
		}

		public DateTime LastPaymentDateTime
		{
			get { return GetDateTimePropertyValue(nameof(LastPaymentDateTime)); }
			set { SetProperty(nameof(LastPaymentDateTime), value); }
		}

		#endregion

		#region Parent contracts

		/// <summary>
		/// The contract this one prolongs (alias BaseDogovorId); -1 or 0 for a first contract.
		/// </summary>
		public long ParentContractId
		{
			get { return GetLongPropertyValue("BaseDogovorId"); }
			set { SetProperty("BaseDogovorId", value); }
		}

		/// <summary>
		/// The chain of parent ids as stored, comma separated, nearest parent first ("7,5,3").
		/// </summary>
		public string ParentContractsIdsValue
		{
			get { return GetStringPropertyValue("ParentContractsIds"); }
			set { SetProperty("ParentContractsIds", value); }
		}

		public BaseDogovor GetParentContract(IDbTransaction transaction = null)
		{
			return ParentContractId > 0 ? new ContractItemsFactory().GetById(ParentContractId, transaction) : null;
		}

		/// <summary>
		/// The first contract of the chain (the last entry of ParentContractsIds); null for a first
		/// contract.
		/// </summary>
		[JsonIgnore]
		public BaseDogovor FirstParentContract
		{
			get
			{
				var firstId = ParentContractId > 0 ? ParentContractsIds.LastOrDefault() : 0;
				return firstId > 0 ? new ContractItemsFactory().GetById(firstId, null) : null;
			}
		}

		public List<long> ParentContractsIds
		{
			get
			{
				return (ParentContractsIdsValue ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
					.Select(x => long.TryParse(x.Trim(), out var id) ? id : -1)
					.Where(id => id > 0)
					.ToList();
			}
		}

		#endregion

		#region Client

		public long ClientId
		{
			get { return GetLongPropertyValue((long)WellKnownContractTableFields.ClientId); }
			set { SetProperty((long)WellKnownContractTableFields.ClientId, value); }
		}

		public string ClientFIO
		{
			get { return GetStringPropertyValue("fullClientFIO"); }
			set { SetProperty("fullClientFIO", value); }
		}

		public string MainClientPhone
		{
			get { return GetStringPropertyValue(17L); }
			set { SetProperty(17L, value); }
		}

		public string ClientCardNumber
		{
			get { return GetStringPropertyValue(nameof(ClientCardNumber)); }
			set { SetProperty(nameof(ClientCardNumber), value); }
		}

		public ClientLegalStatusTypes ClientLegalStatus
		{
			get { return (ClientLegalStatusTypes)GetLongPropertyValue(nameof(ClientLegalStatus)); }
			set { SetProperty(nameof(ClientLegalStatus), (long)value); }
		}

		public ClientLoyaltyStatusTypes ClientLoyaltyStatus
		{
			get { return (ClientLoyaltyStatusTypes)GetLongPropertyValue(nameof(ClientLoyaltyStatus)); }
			set { SetProperty(nameof(ClientLoyaltyStatus), (long)value); }
		}

		public Gender ClientGender
		{
			get { return (Gender)GetLongPropertyValue(nameof(ClientGender)); }
			set { SetProperty(nameof(ClientGender), (long)value); }
		}

		public DateTime ClientBirthday
		{
			get { return GetDatePropertyValue(nameof(ClientBirthday)); }
			set { SetProperty(nameof(ClientBirthday), value); }
		}

		public decimal ClientBalanceSt
		{
			get { return GetDecimalPropertyValue(nameof(ClientBalanceSt)); }
			set { SetProperty(nameof(ClientBalanceSt), value); }
		}

		public long CountClientCountracts
		{
			get { return GetLongPropertyValue(nameof(CountClientCountracts)); }
			set { SetProperty(nameof(CountClientCountracts), value); }
		}

		public ClientInfo GetClient(IDbTransaction transaction = null)
		{
			return ClientId > 0 ? new ClientItemsFactory().GetById(ClientId, transaction) : null;
		}

		/// <summary>
		/// The client, read once by ClientId. Setting null drops the cached one, so the next read
		/// loads it again.
		/// </summary>
		[JsonIgnore]
		public ClientInfo Client
		{
			get { return _client ?? (_client = GetClient()); }
			set { _client = value; }
		}

		public long ClientSlaveId => ClientId;

		public string ClientSlaveName => ClientFIO;

		#endregion

		#region Filial, company, partner

		public long FilialId
		{
			get { return GetLongPropertyValue(DogovorFields.FILIAL); }
			set { SetProperty(DogovorFields.FILIAL, value); }
		}

		public long FromFilialId
		{
			get { return GetLongPropertyValue(nameof(FromFilialId)); }
			set { SetProperty(nameof(FromFilialId), value); }
		}

		public long CompanyId
		{
			get { return GetLongPropertyValue(nameof(CompanyId)); }
			set { SetProperty(nameof(CompanyId), value); }
		}

		/// <summary>
		/// The company from the companies buffer; null for an unknown id.
		/// </summary>
		[JsonIgnore]
		public Company Company => CompanyId > 0 && Companies.Config.CompaniesBuffer.ContainsKey(CompanyId)
			? Companies.Config.CompaniesBuffer[CompanyId]
			: null;

		/// <summary>
		/// Null when FilialId is not positive or is not in the filials buffer.
		/// </summary>
		[JsonIgnore]
		public Filial Filial => FilialId > 0 && Filials.Config.FilialsBuffer.ContainsKey(FilialId) ? Filials.Config.FilialsBuffer[FilialId] : null;

		public long BaseObjectFilialId => FilialId;

		public long BaseObjectCompanyId => CompanyId;

		public long PartnerId
		{
			get { return GetLongPropertyValue(nameof(PartnerId)); }
			set { SetProperty(nameof(PartnerId), value); }
		}

		public PartnerShemeTypes PartnerShemeType
		{
			get { return (PartnerShemeTypes)GetLongPropertyValue(nameof(PartnerShemeType)); }
			set { SetProperty(nameof(PartnerShemeType), (long)value); }
		}

		public decimal PartnerShemeValue
		{
			get { return GetDecimalPropertyValue(nameof(PartnerShemeValue)); }
			set { SetProperty(nameof(PartnerShemeValue), value); }
		}

		public decimal PartnerShemeValue2
		{
			get { return GetDecimalPropertyValue(nameof(PartnerShemeValue2)); }
			set { SetProperty(nameof(PartnerShemeValue2), value); }
		}

		public long AccountsReceivableId
		{
			get { return GetLongPropertyValue(nameof(AccountsReceivableId)); }
			set { SetProperty(nameof(AccountsReceivableId), value); }
		}

		#endregion

		#region Users of the contract

		/// <summary>
		/// The user whose id is kept under the alias; null when none is set. With onlyCache only
		/// the users cache is asked.
		/// </summary>
		public User GetContractUser(string alias, bool onlyCache)
		{
			var userId = GetLongPropertyValue(alias);
			return userId > 0 ? UserItemsFactory.Instance.GetUser(userId, onlyCache) : null;
		}

		public long FirstPaymentManagerId => GetLongPropertyValue(ContractUserAliases[ContractUserTypes.FirstPayment].Id);

		[JsonIgnore]
		public User ContractSignUser => GetContractUser(ContractUserAliases[ContractUserTypes.Sign].Id, true);

		/// <summary>
		/// The worker acting under the power of attorney (alias dov_technik_code).
		/// </summary>
		[JsonIgnore]
		public User AttorneyWorker => GetContractUser("dov_technik_code", true);

		/// <summary>
		/// Aliases of the id and name kept on the contract for each kind of contract user.
		/// </summary>
		private static readonly Dictionary<ContractUserTypes, (string Id, string Name)> ContractUserAliases =
			new Dictionary<ContractUserTypes, (string Id, string Name)>
			{
				{ ContractUserTypes.Open, ("OpenManagerId", "OpenManagerName") },
				{ ContractUserTypes.Sign, ("SignManagerId", "SignManagerName") },
				{ ContractUserTypes.Closed, ("closedDogovorManager", "ClosedManagerName") },
				{ ContractUserTypes.Request, ("RequestCreatorManagerId", "RequestCreatorManagerName") },
				{ ContractUserTypes.FirstPayment, ("FirstPaymentManagerId", "FirstPaymentManagerName") },
				{ ContractUserTypes.KPI_1, ("KPIManagerId", "KPIManagerName") },
				{ ContractUserTypes.KPI_2, ("KPIManagerId_2", "KPIManagerName_2") },
				{ ContractUserTypes.KPI_3, ("KPIManagerId_3", "KPIManagerName_3") },
			};

		/// <summary>
		/// The users kept on the contract, one entry per kind that has a user.
		/// </summary>
		public List<ContractUserTypeInfo> GetUserTypes(IDbTransaction transaction = null)
		{
			var result = new List<ContractUserTypeInfo>();
			foreach (var pair in ContractUserAliases)
			{
				var property = GetProperty(pair.Value.Id);
				if (property == null)
				{
					continue;
				}

				var userId = (property as IntegerProperty)?.TypedValue ?? -1;
				if (userId > 0)
				{
					result.Add(new ContractUserTypeInfo
					{
						UserType = pair.Key,
						UserId = userId,
						UserName = GetProperty(pair.Value.Name)?.StringValue ?? ""
					});
				}
			}

			return result;
		}

		/// <summary>
		/// Sets (userId &gt; 0) or clears (-1) the user of the given kind (a kind the contract does
		/// not keep, such as None, sets nothing); with needUpdate the contract is saved at once.
		/// </summary>
		public void UpdateContractUser(ContractUserTypes userType, long userId, string userName, bool needUpdate, IDbTransaction transaction)
		{
			if (ContractUserAliases.TryGetValue(userType, out var aliases))
			{
				SetProperty(aliases.Id, userId > 0 ? userId : -1L);
				SetProperty(aliases.Name, userId > 0 ? userName ?? "" : "");
			}

			if (needUpdate && !Update(transaction))
			{
				throw new Exception("ошибка обновления договора");
			}
		}

		#endregion

		#region Money

		public decimal TotalBalanceSumSt
		{
			get { return GetDecimalPropertyValue(nameof(TotalBalanceSumSt)); }
			set { SetProperty(nameof(TotalBalanceSumSt), value); }
		}

		public decimal OperationBalanceSumSt
		{
			get { return GetDecimalPropertyValue(nameof(OperationBalanceSumSt)); }
			set { SetProperty(nameof(OperationBalanceSumSt), value); }
		}

		public decimal CurrentCalculationsDebitSumSt
		{
			get { return GetDecimalPropertyValue(nameof(CurrentCalculationsDebitSumSt)); }
			set { SetProperty(nameof(CurrentCalculationsDebitSumSt), value); }
		}

		public decimal TotalProfitSt
		{
			get { return GetDecimalPropertyValue(nameof(TotalProfitSt)); }
			set { SetProperty(nameof(TotalProfitSt), value); }
		}

		public decimal DiscountRateSt
		{
			get { return GetDecimalPropertyValue(nameof(DiscountRateSt)); }
			set { SetProperty(nameof(DiscountRateSt), value); }
		}

		public decimal CollateralAssessedCost
		{
			get { return GetDecimalPropertyValue(nameof(CollateralAssessedCost)); }
			set { SetProperty(nameof(CollateralAssessedCost), value); }
		}

		public decimal CurrentCalculatedBonusPercent
		{
			get { return GetDecimalPropertyValue(nameof(CurrentCalculatedBonusPercent)); }
			set { SetProperty(nameof(CurrentCalculatedBonusPercent), value); }
		}

		/// <summary>
		/// The date up to which CurrentCalculatedBonusPercent holds.
		/// </summary>
		public DateTime CurrentCalculatedBonusPercentBeforeDate
		{
			get { return GetDateTimePropertyValue(nameof(CurrentCalculatedBonusPercentBeforeDate)); }
			set { SetProperty(nameof(CurrentCalculatedBonusPercentBeforeDate), value); }
		}

		public long FirstDepositPaymentSourceCode
		{
			get { return GetLongPropertyValue(nameof(FirstDepositPaymentSourceCode)); }
			set { SetProperty(nameof(FirstDepositPaymentSourceCode), value); }
		}

		public DateTime PaymentDateSt
		{
			get { return GetDatePropertyValue(nameof(PaymentDateSt)); }
			set { SetProperty(nameof(PaymentDateSt), value); }
		}

		public long CountOpenedDaysSt
		{
			get { return GetLongPropertyValue(nameof(CountOpenedDaysSt)); }
			set { SetProperty(nameof(CountOpenedDaysSt), value); }
		}

		public DateTime RecalcBalanceTime
		{
			get { return GetDateTimePropertyValue(nameof(RecalcBalanceTime)); }
			set { SetProperty(nameof(RecalcBalanceTime), value); }
		}

		public long FirstPaymentSourceCode
		{
			get { return GetLongPropertyValue(nameof(FirstPaymentSourceCode)); }
			set { SetProperty(nameof(FirstPaymentSourceCode), value); }
		}

		/// <summary>
		/// The sum of the payments left by the current graph; the contract sum when there is no
		/// graph.
		/// </summary>
		public virtual double EndPaymentsSumm
		{
			get
			{
				if (CurrentPaymentGraph == null)
				{
					return ContractSum;
				}

				return CurrentPaymentGraph.Items.Where(x => x.PaymentDate.Date >= DateTime.Now.Date)
					.Sum(x => Convert.ToDouble(x.TotalSumm));
			}
		}

		/// <summary>
		/// The sum due now: the debit of the calculations not paid.
		/// </summary>
		public virtual decimal ActualCalculatedPaymentSum => -CurrentCalculationsDebitSumSt;

		public virtual decimal ActualCalculatedPaymentWithotPenySum => Convert.ToDecimal(EndPaymentsSumm);

		public virtual ContractMoneyInfo GetMoneyInfo(IDbTransaction transaction)
		{
			return new ContractMoneyInfo(this.ToModuleDtoBase(), ClientId, false, transaction, true);
		}

		/// <summary>
		/// Operations of the contract and, unless withotParentContracts, of its parent contracts.
		/// </summary>
		public List<Operation> GetContractOperations(bool withotParentContracts, IDbTransaction transaction = null)
		{
			return BaseContractModuleHelper.GetContractOperations(this, withotParentContracts, transaction);
		}

		public List<Payments.PayTask> GetAllContractPayments(bool withotParentContracts = false, IDbTransaction transaction = null, bool loadPaymentsAndCalculationsWithFastMethod = false)
		{
			return this.ToModuleDtoBase().GetAllContractPayments(withotParentContracts, transaction, loadPaymentsAndCalculationsWithFastMethod);
		}

		public List<Calculations.CalculationInfo> GetAllContractCalculations(bool withotParentContracts, IDbTransaction transaction, bool loadPaymentsAndCalculationsWithFastMethod = false)
		{
			return this.ToModuleDtoBase().GetAllContractCalculations(withotParentContracts, transaction, loadPaymentsAndCalculationsWithFastMethod);
		}

		/// <summary>
		/// Recounts the stored balance of the contract from its payments and calculations, saves
		/// it and, when asked, the balance of its client. Returns the time log (empty unless
		/// needTimeLog).
		/// </summary>
		public virtual string RecalcCurrentBalance(IDbTransaction tran, bool recalcClientBalance = true, bool needTimeLog = false)
		{
			var timeLog = new StringBuilder();
			TransactionHelper.InTransaction(t =>
			{
				var start = DateTime.Now;
				RecalcBalanceTime = start;
				PaymentDateSt = PaymentDate;
				DaysToPaymentSt = DaysToPayment();

				var moneyInfo = GetMoneyInfo(t);
				var payments = moneyInfo.AllPayments.OrderBy(x => x.AccountingDate).ToList();
				var firstPayment = payments.FirstOrDefault();
				FirstPaymentSourceCode = firstPayment?.SourceTypeId ?? -1;
				UpdateContractUser(ContractUserTypes.FirstPayment, firstPayment?.OwnerId ?? -1, firstPayment?.OwnerTitle ?? "", false, t);
				LastPaymentDateTime = moneyInfo.ClientPayments.Count > 0
					? moneyInfo.ClientPayments.Max(x => x.AccountingDate)
					: DateTime2.MinSystemDate;

				// A debt is kept negative; prepayments raise the total balance.
				CurrentCalculationsDebitSumSt = Convert.ToDecimal(moneyInfo.NotPaydCalculationsSumTotal * -1);
				OperationBalanceSumSt = CurrentCalculationsDebitSumSt;
				TotalBalanceSumSt = CurrentCalculationsDebitSumSt + Convert.ToDecimal(moneyInfo.ContractPrePaymentsSum);
				if (needTimeLog)
					timeLog.AppendLine("moneyInfo: " + (DateTime.Now - start).TotalSeconds);

				start = DateTime.Now;
				if (!Update(t))
				{
					throw new Exception("ошибка обновления баланса договора");
				}
				if (needTimeLog)
					timeLog.AppendLine("Update: " + (DateTime.Now - start).TotalSeconds);

				if (ClientId > 0 && recalcClientBalance)
				{
					start = DateTime.Now;
					var client = GetClient(t) ?? throw new Exception("клиент с кодом " + ClientId + " не найден");
					client.RecalcMoneyBalance(t, false);
					Client = null;
					if (needTimeLog)
						timeLog.AppendLine("RecalcClientBalance: " + (DateTime.Now - start).TotalSeconds);
				}
			}, tran);

			return timeLog.ToString();
		}

		#endregion

		#region Payment graph

		/// <summary>
		/// The graph of the contract as last saved (alias paymentGraph); null for a contract
		/// without a graph.
		/// </summary>
		[JsonIgnore]
		public PaymentGraphInfo CurrentPaymentGraph
		{
			get
			{
				if (_currentPaymentGraph == null)
				{
					var json = GetProperty("paymentGraph")?.StringValue;
					if (!string.IsNullOrEmpty(json))
					{
						_currentPaymentGraph = JsonConvert.DeserializeObject(json, typeof(PaymentGraphInfo), DRADELIN.Base.Config.JsonDateFormatSettings) as PaymentGraphInfo;
					}
				}

				return _currentPaymentGraph;
			}
			set
			{
				_currentPaymentGraph = value;
				SetProperty("paymentGraph", value == null ? "" : JsonConvert.SerializeObject(value, DRADELIN.Base.Config.JsonDateFormatSettings));
				SetProperty("IsPaymentGraphContractSt", value != null);
			}
		}

		public bool IsPaymentGraphContract => CurrentPaymentGraph != null;

		/// <summary>
		/// The payments recorded on the graph up to the operation time (all of them without a
		/// time); product contracts with their own schedules count them anew.
		/// </summary>
		public virtual List<KassaPaymentInfo> GetPaymentsForGraph(PaymentGraphInfo graph, DateTime? operationTime,
			bool withotCalculateTotalClose = false, IDbTransaction transaction = null, bool backTimeCalc = false)
		{
			if (graph == null)
			{
				return new List<KassaPaymentInfo>();
			}

			return graph.FactPayments
				.Where(x => !operationTime.HasValue || x.PaymentDate.Date <= operationTime.Value.Date)
				.ToList();
		}

		/// <summary>
		/// The days of penalty; the base contract charges none.
		/// </summary>
		public virtual List<PenyDayInfo> CalcPenyDays()
		{
			return new List<PenyDayInfo>();
		}

		#endregion

		#region Custom fields and codes

		public string CustomCode1
		{
			get { return GetStringPropertyValue(nameof(CustomCode1)); }
			set { SetProperty(nameof(CustomCode1), value); }
		}

		public string CustomCode2
		{
			get { return GetStringPropertyValue(nameof(CustomCode2)); }
			set { SetProperty(nameof(CustomCode2), value); }
		}

		public string CBRFUniqueId
		{
			get { return GetStringPropertyValue(nameof(CBRFUniqueId)); }
			set { SetProperty(nameof(CBRFUniqueId), value); }
		}

		public string RFMID
		{
			get { return GetStringPropertyValue(nameof(RFMID)); }
			set { SetProperty(nameof(RFMID), value); }
		}

		public string SessionId
		{
			get { return GetStringPropertyValue(nameof(SessionId)); }
			set { SetProperty(nameof(SessionId), value); }
		}

		public string ContractMethodOfUse
		{
			get { return GetStringPropertyValue(nameof(ContractMethodOfUse)); }
			set { SetProperty(nameof(ContractMethodOfUse), value); }
		}

		public string CustomAttribute1 { get { return GetStringPropertyValue(nameof(CustomAttribute1)); } set { SetProperty(nameof(CustomAttribute1), value); } }

		public string CustomAttribute2 { get { return GetStringPropertyValue(nameof(CustomAttribute2)); } set { SetProperty(nameof(CustomAttribute2), value); } }

		public string CustomAttribute3 { get { return GetStringPropertyValue(nameof(CustomAttribute3)); } set { SetProperty(nameof(CustomAttribute3), value); } }

		public string CustomAttribute4 { get { return GetStringPropertyValue(nameof(CustomAttribute4)); } set { SetProperty(nameof(CustomAttribute4), value); } }

		public string CustomAttribute5 { get { return GetStringPropertyValue(nameof(CustomAttribute5)); } set { SetProperty(nameof(CustomAttribute5), value); } }

		public string CustomAttribute6 { get { return GetStringPropertyValue(nameof(CustomAttribute6)); } set { SetProperty(nameof(CustomAttribute6), value); } }

		public string CustomAttribute7 { get { return GetStringPropertyValue(nameof(CustomAttribute7)); } set { SetProperty(nameof(CustomAttribute7), value); } }

		public string CustomAttribute8 { get { return GetStringPropertyValue(nameof(CustomAttribute8)); } set { SetProperty(nameof(CustomAttribute8), value); } }

		public string CustomAttribute9 { get { return GetStringPropertyValue(nameof(CustomAttribute9)); } set { SetProperty(nameof(CustomAttribute9), value); } }

		public string CustomAttribute10 { get { return GetStringPropertyValue(nameof(CustomAttribute10)); } set { SetProperty(nameof(CustomAttribute10), value); } }

		#endregion

		#region Base object descriptors

		public long BaseObjectSlave1_Id => ClientId;

		public long BaseObjectSlave2_Id => CompanyId;

		/// <summary>
		/// The client of the contract.
		/// </summary>
		[JsonIgnore]
		public IBaseObject BaseObjectSlave1 => Client;

		[JsonIgnore]
		public IBaseObject BaseObjectSlave2 => Company;

		public string BaseObjectDescriptor1 => ClientFIO;

		public string BaseObjectDescriptor2 => ContractTypeName;

		public string BaseObjectCode1 => StringNumber;

		public string BaseObjectCode2 => InternalCode;

		#endregion

		#region Flags, tasks, events

		public IEnumerable<FlagInfo> Flags
		{
			get { return GetStringPropertyValue("dogFlags").Deserialize<List<FlagInfo>>(null) ?? new List<FlagInfo>(); }
			set
			{
				SetProperty("dogFlags", value == null ? "" : JsonConvert.SerializeObject(value));
				// The template ids between "|" that the contract search reads, as the flag codes migration writes them.
				SetProperty("flagCodes", value?.Where(x => x != null).Select(x => x.TemplateId).JoinSeparator("|", true) ?? "");
			}
		}

		public IEnumerable<BusinessTaskInfo> TasksInfo
		{
			get { return GetStringPropertyValue("BusinessTasksString").Deserialize<List<BusinessTaskInfo>>(null) ?? new List<BusinessTaskInfo>(); }
			set { SetProperty("BusinessTasksString", value == null ? "" : JsonConvert.SerializeObject(value)); }
		}

		public string LastEventTapeCommentString
		{
			get { return GetStringPropertyValue(nameof(LastEventTapeCommentString)); }
			set { SetProperty(nameof(LastEventTapeCommentString), value); }
		}

		[JsonIgnore]
		public IEventTapeItem LastEventTapeComment
		{
			get { return LastEventTapeCommentString.Deserialize<EventTapeItemMock>(null); }
			set { LastEventTapeCommentString = value == null ? "" : JsonConvert.SerializeObject(value); }
		}

		#endregion

		#region Checks, e-signs, QR payment link

		/// <summary>
		/// The checks made for the contract (alias Certs); null clears them.
		/// </summary>
		public List<CertInfo> Certs
		{
			get { return GetStringPropertyValue(nameof(Certs)).Deserialize<List<CertInfo>>(null) ?? new List<CertInfo>(); }
			set { SetProperty(nameof(Certs), value == null ? "" : JsonConvert.SerializeObject(value)); }
		}

		public string ESignJson
		{
			get { return GetStringPropertyValue(nameof(ESignJson)); }
			set { SetProperty(nameof(ESignJson), value); }
		}

		/// <summary>
		/// Lazily parsed from ESignJson; edits of the list are written back by SetESign.
		/// </summary>
		public List<ESign> ESigns
		{
			get
			{
				if (_eSigns is null)
				{
					var t = ESignJson;
					_eSigns = string.IsNullOrEmpty(t) ? new List<ESign>() : t.Deserialize<List<ESign>>(DRADELIN.Base.Config.JsonDateFormatSettings);
				}
				return _eSigns;
			}
			set { ESignJson = value.Serialize(DRADELIN.Base.Config.JsonDateFormatSettings); }
		}

		public void SetESign()
		{
			ESigns = _eSigns;
		}

		/// <summary>
		/// The signer for the company in the printed contract (alias CompanySignInfo); null when
		/// none is chosen.
		/// </summary>
		public ContractSignInfo CompanySignInfo
		{
			get { return GetStringPropertyValue(nameof(CompanySignInfo)).Deserialize<ContractSignInfo>(null); }
			set { SetProperty(nameof(CompanySignInfo), value == null ? "" : JsonConvert.SerializeObject(value)); }
		}

		public string PaymentQRCodeLink
		{
			get { return GetStringPropertyValue(nameof(PaymentQRCodeLink)); }
			set { SetProperty(nameof(PaymentQRCodeLink), value); }
		}

		/// <summary>
		/// The text of the payment QR code (ST00012 of GOST R 56042-2014) to the account of the
		/// contract's company. sum is in kopecks; 0 leaves the sum to the payer.
		/// </summary>
		public string GenerateQRCodeLink(string paymentDescription, decimal sum = 0)
		{
			var company = Company;
			if (company == null)
			{
				return "";
			}

			var purpose = string.IsNullOrEmpty(paymentDescription)
				? $"Оплата по договору №{StringNumber} от {GetOpenedDate():dd.MM.yyyy}"
				: paymentDescription;

			var parts = new List<string>
			{
				"ST00012",
				"Name=" + company.CompanyName,
				"PersonalAcc=" + company.Raccount,
				"BankName=" + company.BankName,
				"BIC=" + company.Bik,
				"CorrespAcc=" + company.Kaccount,
				"PayeeINN=" + company.INN,
				"Purpose=" + purpose,
				"LastName=" + ClientFIO,
				"PersAcc=" + StringNumber
			};
			if (sum > 0)
			{
				parts.Add("Sum=" + decimal.Round(sum, 0));
			}

			return string.Join("|", parts.Select(p => p.Replace("|", " ")));
		}

		#endregion

		#region Saving

		/// <summary>
		/// Fields of product contracts filled before saving; none in the base contract.
		/// </summary>
		protected virtual void SetCustomFields(IDbTransaction tran)
		{
		}

		public override bool Update(IDbTransaction transaction = null, StringBuilder operationLog = null)
		{
			return TransactionHelper.InTransaction(t =>
			{
				SetCustomFields(t);
				return base.Update(t, operationLog);
			}, transaction);
		}

		/// <summary>
		/// Writes the previous state back after its operation is rolled back.
		/// </summary>
		public virtual void RollBackLastState(IDbTransaction transaction, DogovorState prevState, string prevData, OperationTypes operationType)
		{
			State = prevState;
			if (!Update(transaction))
			{
				throw new Exception("ошибка отката состояния договора");
			}
		}

		/// <summary>
		/// Carries the state, client and filial of the contract to its collateral.
		/// </summary>
		public virtual void UpdateCollateral(CollateralBase collateral, IDbTransaction transaction)
		{
			if (collateral == null)
				throw new ArgumentNullException(nameof(collateral));

			TransactionHelper.InTransaction(t =>
			{
				collateral.FixStateFromContract(this);
				collateral.FixClientsAndFilialFromContract(this, t);
			}, transaction);
		}

		/// <summary>
		/// Carries the contract to each collateral linked to it and saves them.
		/// </summary>
		public virtual void UpdateCollaterals(IDbTransaction transaction)
		{
			TransactionHelper.InTransaction(t =>
			{
				foreach (var collateral in new CollateralContractLinkItemsFactory().GetCollateralsForContract(ID, t))
				{
					UpdateCollateral(collateral, t);
					if (!collateral.Update(t)) throw new Exception("ошибка обновления залога договора");
				}
			}, transaction);
		}

		#endregion
	}
}
