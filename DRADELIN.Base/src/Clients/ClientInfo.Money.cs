using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using OBBELOR.Libs;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Strategy;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Clients
{
	public partial class ClientInfo
	{
		#region Скидки и бонусы

		public double Discount
		{
			get => (double)GetNumber("Discount");
			set => SetProperty("Discount", value);
		}

		public double BonusPercent
		{
			get => (double)GetNumber("BonusPercent");
			set => SetProperty("BonusPercent", value);
		}

		public bool DontAddBonuses
		{
			get => GetBool("DontAddBonuses");
			set => SetProperty("DontAddBonuses", value);
		}

		public BonusCard BonusCard
		{
			get => GetJson<BonusCard>("BonusCard");
			set => SetJson("BonusCard", value);
		}

		public long BonusCardCode
		{
			get => GetLong("BonusCardCode");
			set => SetProperty("BonusCardCode", value);
		}

		public string BonusCardStringNumber
		{
			get => GetString("BonusCardStringNumber");
			set => SetString("BonusCardStringNumber", value);
		}

		public DateTime BonusCardDate
		{
			get => GetDate("BonusCardDate");
			set => SetProperty("BonusCardDate", value);
		}

		#endregion

		#region Промокоды

		/// <summary>
		/// История промокодов клиента: когда предложен, когда применен
		/// </summary>
		public List<ClientPromoCodeHistoryItem> PromoCodesHistory
		{
			get => GetJson<List<ClientPromoCodeHistoryItem>>("PromoCodesHistory") ?? new List<ClientPromoCodeHistoryItem>();
			set => SetJson("PromoCodesHistory", value);
		}

		public bool PromocodeWasApplied(string promoCode)
		{
			if (string.IsNullOrWhiteSpace(promoCode))
				return false;
			return PromoCodesHistory.Any(x => x.Applied && string.Equals(x.PromoCode, promoCode.Trim(), StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Дата, когда промокод был предложен клиенту; если не предлагался - текущая дата
		/// </summary>
		public DateTime GetPromoCodeProposeDate(string promoCode)
		{
			var item = string.IsNullOrWhiteSpace(promoCode) ? null :
				PromoCodesHistory.Where(x => string.Equals(x.PromoCode, promoCode.Trim(), StringComparison.OrdinalIgnoreCase))
					.OrderBy(x => x.ProposeDate).FirstOrDefault();
			return item?.ProposeDate ?? DateTime.Now;
		}

		/// <summary>
		/// Отмечает в истории, что промокод предложен (proposed = true, по заявке/договору) или применен
		/// (proposed = false). Изменение сохраняется вызывающим кодом вместе с клиентом.
		/// </summary>
		public void PromocodeUpdateHistory(string promoCode, bool proposed, long contractId = -1, long requestId = -1)
		{
			if (string.IsNullOrWhiteSpace(promoCode))
				return;
			var history = PromoCodesHistory;
			var code = promoCode.Trim();
			var item = history.FirstOrDefault(x => string.Equals(x.PromoCode, code, StringComparison.OrdinalIgnoreCase));
			if (item == null)
			{
				item = new ClientPromoCodeHistoryItem { PromoCode = code, ProposeDate = DateTime.Now };
				history.Add(item);
			}
			if (proposed)
			{
				if (requestId > 0) item.RequestId = requestId;
				if (contractId > 0) item.ContractId = contractId;
			}
			else
			{
				item.Applied = true;
				item.ApplyDate = DateTime.Now;
				if (contractId > 0) item.ContractId = contractId;
			}
			PromoCodesHistory = history;
		}

		#endregion

		#region Договоры и заявки

		public long CountContracts
		{
			get => GetLong("CountContracts");
			set => SetProperty("CountContracts", value);
		}

		public long CountRequest
		{
			get => GetLong("CountRequest");
			set => SetProperty("CountRequest", value);
		}

		/// <summary>
		/// У клиента нет открытых договоров
		/// </summary>
		public bool NonOpenedContracts
		{
			get => GetBool("NonOpenedContracts");
			set => SetProperty("NonOpenedContracts", value);
		}

		/// <summary>
		/// Дата закрытия последней заявки клиента: минимальная - заявок нет, максимальная - есть
		/// незакрытая заявка
		/// </summary>
		public DateTime LastRequestClosedDateTime
		{
			get => GetDate("LastRequestClosedDateTime");
			set => SetProperty("LastRequestClosedDateTime", value);
		}

		/// <summary>
		/// У клиента нет открытых заявок
		/// </summary>
		public bool NonOpenedRequests => LastRequestClosedDateTime != DateTime2.MaxSystemDate;

		public long LastContractCompanyId
		{
			get => GetLong("LastContractCompanyId");
			set => SetProperty("LastContractCompanyId", value);
		}

		public long LastContractFilialId
		{
			get => GetLong("LastContractFilialId");
			set => SetProperty("LastContractFilialId", value);
		}

		public long AccountsReceivableId
		{
			get => GetLong("AccountsReceivableId");
			set => SetProperty("AccountsReceivableId", value);
		}

		/// <summary>
		/// Действующие договоры клиента (по стратегии проекта)
		/// </summary>
		public List<BaseDogovor> GetActualClientContracts(IDbTransaction transaction = null, bool loadParentContracts = false)
		{
			return StrategyHelper.Instance.GetActualClientsContractsStrategy(ID, loadParentContracts, null, null, transaction)
				?? new List<BaseDogovor>();
		}

		#endregion

		#region Баланс

		public long DefaultPaymentCategoryId
		{
			get => GetLong("DefaultPaymentCategoryId");
			set => SetProperty("DefaultPaymentCategoryId", value);
		}

		public string DefaultPaymentSubCategory
		{
			get => GetString("DefaultPaymentSubCategory");
			set => SetString("DefaultPaymentSubCategory", value);
		}

		public decimal InitialClientAccountBalance
		{
			get => GetNumber("InitialClientAccountBalance");
			set => SetProperty("InitialClientAccountBalance", value);
		}

		public decimal InitialClientProfit
		{
			get => GetNumber("InitialClientProfit");
			set => SetProperty("InitialClientProfit", value);
		}

		public decimal InitialClientBonuses
		{
			get => GetNumber("InitialClientBonuses");
			set => SetProperty("InitialClientBonuses", value);
		}

		/// <summary>
		/// Остаток на лицевом счете клиента (сохраненный при последнем пересчете)
		/// </summary>
		public decimal ClientAccountBalanceSumSt
		{
			get => GetNumber("ClientAccountBalanceSumSt");
			set => SetProperty("ClientAccountBalanceSumSt", value);
		}

		public decimal ClientBonusesBalanceSumSt
		{
			get => GetNumber("ClientBonusesBalanceSumSt");
			set => SetProperty("ClientBonusesBalanceSumSt", value);
		}

		/// <summary>
		/// Сумма операционных остатков действующих договоров
		/// </summary>
		public decimal OperationBalanceSumSt
		{
			get => GetNumber("OperationBalanceSumSt");
			set => SetProperty("OperationBalanceSumSt", value);
		}

		/// <summary>
		/// Лицевой счет плюс полные остатки действующих договоров
		/// </summary>
		public decimal TotalBalanceSumSt
		{
			get => GetNumber("TotalBalanceSumSt");
			set => SetProperty("TotalBalanceSumSt", value);
		}

		public DateTime CheckClientAccountDate
		{
			get => GetDate("CheckClientAccountDate");
			set => SetProperty("CheckClientAccountDate", value);
		}

		/// <summary>
		/// Строка задолженности клиента: "долг N" или пусто
		/// </summary>
		public string DebitorString => TotalBalanceSumSt < 0 ? "долг " + CommonTools.FormatSumm(Math.Abs(TotalBalanceSumSt)) : "";

		/// <summary>
		/// Сумма платежей клиента указанной категории (приход с плюсом, расход с минусом) по таблице
		/// задач-платежей. companyId &lt;= 0 - по всем юр. лицам; даты, равные минимальной, не ограничивают.
		/// </summary>
		private decimal GetPaymentsBalance(long categoryId, long companyId, DateTime beginDate, DateTime endDate, IDbTransaction transaction)
		{
			return TransactionHelper.InTransaction(t =>
			{
				var sql = "select sum(case payDirection when 1 then floatSumm else floatSumm*(-1) end) from a2_tasks " +
					"where objectType = 0 and systemId = @systemId and objectid_1 = @categoryId and dogovorClientId = @clientId";
				using (var cmd = new SqlCommand { Connection = (SqlConnection)t.Connection, Transaction = (SqlTransaction)t })
				{
					cmd.Parameters.AddWithValue("@systemId", Payments.Config.PaysTaskCategoryId);
					cmd.Parameters.AddWithValue("@categoryId", categoryId);
					cmd.Parameters.AddWithValue("@clientId", ID);
					if (companyId > 0)
					{
						sql += " and companyId = @companyId";
						cmd.Parameters.AddWithValue("@companyId", companyId);
					}
					if (beginDate > DateTime2.MinSystemDate)
					{
						sql += " and factCreationDate >= @beginDate";
						cmd.Parameters.AddWithValue("@beginDate", beginDate);
					}
					if (endDate > DateTime2.MinSystemDate)
					{
						sql += " and factCreationDate < @endDate";
						cmd.Parameters.AddWithValue("@endDate", endDate);
					}
					cmd.CommandText = sql;
					var res = cmd.ExecuteScalar();
					return res == null || res is DBNull ? 0m : Convert.ToDecimal(res);
				}
			}, transaction);
		}

		/// <summary>
		/// Остаток лицевого счета клиента по юр. лицу за период (вместе с начальным остатком)
		/// </summary>
		public decimal GetClientAccountBalance(long companyId, DateTime beginDate, DateTime endDate, IDbTransaction transaction = null)
		{
			var sum = GetPaymentsBalance(PaymentCategories.Config.PaysCategoryClientsDeposit, companyId, beginDate, endDate, transaction);
			return beginDate > DateTime2.MinSystemDate ? sum : sum + InitialClientAccountBalance;
		}

		/// <summary>
		/// Текущий остаток лицевого счета клиента по юр. лицу (companyId &lt;= 0 - по всем)
		/// </summary>
		public decimal GetClientAccountCurrentBalance(long companyId, IDbTransaction transaction = null)
		{
			return GetClientAccountBalance(companyId, DateTime2.MinSystemDate, DateTime2.MinSystemDate, transaction);
		}

		/// <summary>
		/// Текущий остаток бонусов клиента (вместе с начальными бонусами), как его считает RecalcBonusesBalanse
		/// </summary>
		public decimal GetClientBonusesBalance(IDbTransaction transaction = null)
		{
			return InitialClientBonuses +
				GetPaymentsBalance(PaymentCategories.Config.PaysCategoryClientBonus, -1, DateTime2.MinSystemDate, DateTime2.MinSystemDate, transaction);
		}

		/// <summary>
		/// Платежи клиента, по которым начислены бонусы, и списания бонусов (категория бонусов клиента)
		/// </summary>
		public List<Payments.PayTask> GetClientBonusPayments(IDbTransaction transaction = null)
		{
			return new Payments.PaymentItemsFactory().GetPaymentsForClient(ID, transaction)
				.Where(x => x.CalculatedBonuses != 0 || x.CategoryId == PaymentCategories.Config.PaysCategoryClientBonus).ToList();
		}

		/// <summary>
		/// Пересчитывает остаток бонусов и сохраняет его
		/// </summary>
		public void RecalcBonusesBalanse(IDbTransaction transaction = null)
		{
			TransactionHelper.InTransaction(t =>
			{
				ClientBonusesBalanceSumSt = InitialClientBonuses +
					GetPaymentsBalance(PaymentCategories.Config.PaysCategoryClientBonus, -1, DateTime2.MinSystemDate, DateTime2.MinSystemDate, t);
				if (!_item.Update(t))
					throw new Exception("ошибка сохранения баланса бонусов клиента");
			}, transaction);
		}

		/// <summary>
		/// Пересчитывает и сохраняет остатки клиента: лицевой счет, бонусы, операционный и полный
		/// остатки действующих договоров. recalcContracts - сначала пересчитать остатки самих договоров.
		/// </summary>
		public void RecalcMoneyBalance(IDbTransaction transaction, bool recalcContracts = false)
		{
			TransactionHelper.InTransaction(t =>
			{
				var contracts = (StrategyHelper.Instance.GetActualClientsContractsForRecalcBalanceStrategy ?? StrategyHelper.Instance.GetActualClientsContractsStrategy)
					(ID, false, null, null, t) ?? new List<BaseDogovor>();
				if (recalcContracts)
				{
					foreach (var contract in contracts)
						contract.RecalcCurrentBalance(t);
				}

				var account = GetClientAccountCurrentBalance(-1, t);
				ClientAccountBalanceSumSt = account;
				ClientBonusesBalanceSumSt = InitialClientBonuses +
					GetPaymentsBalance(PaymentCategories.Config.PaysCategoryClientBonus, -1, DateTime2.MinSystemDate, DateTime2.MinSystemDate, t);
				OperationBalanceSumSt = contracts.Sum(c => c.OperationBalanceSumSt);
				TotalBalanceSumSt = account + contracts.Sum(c => c.TotalBalanceSumSt);

				if (!_item.Update(t))
					throw new Exception("ошибка сохранения баланса клиента");

				StrategyHelper.Instance.RecalcClientBalanceStrategy?.Invoke(ID, TotalBalanceSumSt, ClientAccountBalanceSumSt, t);
			}, transaction);
		}

		/// <summary>
		/// Пересчет остатков после изменения начальных значений клиента
		/// </summary>
		public void SetMoneyBalance(IDbTransaction transaction = null)
		{
			RecalcMoneyBalance(transaction, false);
		}

		#endregion

		#region Пересчет вычисляемых полей

		/// <summary>
		/// Состояния договора, при которых договор считается открытым
		/// </summary>
		private static readonly DogovorState[] OpenedContractStates =
		{
			DogovorState.Reserved, DogovorState.ReadyToSign, DogovorState.Opened,
			DogovorState.Realisation, DogovorState.Extended, DogovorState.ExtendedOpened
		};

		/// <summary>
		/// Пересчитывает поля, хранимые для поиска и отбора: по договорам клиента (число, лояльность,
		/// последний договор, филиалы и юр. лица договоров, список договоров, наличие открытых), имя,
		/// день рождения без года, города и очищенные телефоны. save - сохранить клиента.
		/// </summary>
		public void SetDependentFields(IDbTransaction transaction, bool save)
		{
			TransactionHelper.InTransaction(t =>
			{
				var strategy = StrategyHelper.Instance;
				CountContracts = strategy.ClientContractsCountRecalcStrategy != null
					? strategy.ClientContractsCountRecalcStrategy(t, ID)
					: DefaultStrategy.ClientContractsCountRecalcStrategy(t, ID);
				ClientLoyaltyStatus = strategy.ContractsClientLoyaltyStatusStrategy != null
					? strategy.ContractsClientLoyaltyStatusStrategy(this)
					: DefaultStrategy.ContractsClientLoyaltyStatusStrategy(this);

				var contracts = GetActualClientContracts(t);
				var last = contracts.OrderByDescending(c => c.ID).FirstOrDefault();
				if (last != null)
				{
					LastContractCompanyId = last.CompanyId;
					LastContractFilialId = last.FilialId;
				}
				NonOpenedContracts = !contracts.Any(c => OpenedContractStates.Contains(c.State));
				SetString(ClientPropertyCodes.contractsListJson, contracts.Count == 0 ? "" : ToJson(contracts.Select(c => c.ID).ToList()));
				SetString("FilialIds", JoinIds(contracts.Select(c => c.FilialId)));
				SetString("CompanyIds", JoinIds(contracts.Select(c => c.CompanyId)));

				DisplayNameSt = DisplayName;
				if (Birthday > DateTime2.MinSystemDate)
					BirthdayWithoutYear = new DateTime(DateTime2.MaxSystemDate.Year - 2, Birthday.Month, Birthday.Day);
				CityOfLeaving = LeavingPlaceValue?.City ?? "";
				CityOfRegistration = AddressValue?.City ?? "";
				SetPhonesToCoreItem(_item, Phones);

				if (save && !_item.Update(t))
					throw new Exception("ошибка сохранения клиента");
			}, transaction);
		}

		/// <summary>
		/// ":1:2:" - строка кодов для отбора по like '%:N:%'; пустая, если кодов нет
		/// </summary>
		private static string JoinIds(IEnumerable<long> ids)
		{
			var list = ids.Where(x => x > 0).Distinct().ToList();
			return list.Count == 0 ? "" : ":" + string.Join(":", list) + ":";
		}

		/// <summary>
		/// Пересчет значений клиента после изменения его договоров; save - сохранить клиента
		/// </summary>
		public void SetClientValues(IDbTransaction transaction, bool save)
		{
			SetDependentFields(transaction, save);
		}

		/// <summary>
		/// Пересчет и сохранение вычисляемых полей клиента
		/// </summary>
		public void RecalcDependentFields(IDbTransaction transaction = null)
		{
			SetDependentFields(transaction, true);
		}

		/// <summary>
		/// Полный пересчет клиента: вычисляемые поля и остатки, с сохранением. При needTimeLog
		/// возвращает время шагов пересчета, иначе пустую строку.
		/// </summary>
		public string RecalcClientValues(IDbTransaction transaction = null, bool needTimeLog = false)
		{
			var log = new System.Text.StringBuilder();
			var watch = System.Diagnostics.Stopwatch.StartNew();
			TransactionHelper.InTransaction(t =>
			{
				SetDependentFields(t, false);
				if (needTimeLog)
					log.Append("values: " + watch.ElapsedMilliseconds + " ms; ");
				watch.Restart();
				RecalcMoneyBalance(t, false);
				if (needTimeLog)
					log.Append("balance: " + watch.ElapsedMilliseconds + " ms");
			}, transaction);
			return log.ToString();
		}

		/// <summary>
		/// Сохраняет клиента (новый - добавляет в каталог)
		/// </summary>
		public void SaveClient(IDbTransaction transaction = null)
		{
			TransactionHelper.InTransaction(t =>
			{
				if (_item == null)
				{
					_item = AddCoreItem(ClientItemsFactory.ClientsTableId, 0, t);
				}
				SetDependentFields(t, true);
			}, transaction);
		}

		#endregion
	}

	/// <summary>
	/// Запись истории промокодов клиента
	/// </summary>
	public class ClientPromoCodeHistoryItem
	{
		public string PromoCode { get; set; } = "";

		public DateTime ProposeDate { get; set; } = DateTime2.MinSystemDate;

		public bool Applied { get; set; }

		public DateTime ApplyDate { get; set; } = DateTime2.MinSystemDate;

		public long RequestId { get; set; } = -1;

		public long ContractId { get; set; } = -1;
	}
}
