using Tortalor.KORM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Dogovors
{
	/// <summary>
	/// Встроенный фабрика, отдающая договоры
	/// </summary>
	public class ContractItemsFactory : CoreBaseObjectFactory<BaseDogovor>
	{
		/// <summary>
		/// TableId таблицы, содержащей договоры (в базе N16).
		/// </summary>
		public static long TableIdConst = 16;

		/// <summary>Поле состояния договора</summary>
		public const long ContractCurrentState = DogovorFields.STATES;

		/// <summary>Поле кода семейства договора</summary>
		public const string ProductFamily = DogovorFields.FAMILY;

		/// <summary>Поле признака "ожидает операции в кассе"</summary>
		public const long ShowInKassaField = DogovorFields.CASH_STATUS;

		/// <summary>Поле даты последнего обновления состояния</summary>
		public const string UpdateContractStateDateField = nameof(BaseDogovor.UpdateContractStateDate);

		/// <summary>Поля результатов круговой проверки</summary>
		public const string CircleCheckInfoField = "CircleCheckInfo";

		public const string CircleCheckDeltaInfoField = "CircleCheckDeltaInfo";

		/// <summary>
		/// Binds the base factory to table 16, which holds the contracts.
		/// </summary>
		public ContractItemsFactory() : base(TableIdConst)
		{
		}

		public override BaseDogovor Create(Item item)
		{
			// Creation goes through the configured contract factory, so another BaseDogovor
			// subclass can be supplied without changing this class.
			return Config.ContractFactory.CreateContractInstance(item);
		}


		/// <summary>
		/// Поиск договора по полю Номер договора (строковый)
		/// </summary>
		public IEnumerable<BaseDogovor> GetByStringNumber(string stringNumber, IDbTransaction transaction)
		{
			// Paging caps the result at 1000 rows, so any further contracts with the same number
			// are not returned.
			var filter = CreateNewFilter().AppendFilter((long)WellKnownContractTableFields.StringNumber, SearchSign.Equal, stringNumber).ApplyPaging(0, 1000);
			return GetByFilter(filter, transaction);
		}

		// Методя, оставшийся от прежнего класса ContractItemsFactory
		#region 

		public bool ContractExists(long contractId, IDbTransaction transaction)
		{
			// Ids of zero or below return false without querying the database.
			if (contractId <= 0)
			{
				return false;
			}
			var query = CreateFilterById(contractId);
			query.Transaction = transaction;
			var itemById = query.QueryItem();
			return (itemById != null);
		}


		/// <summary>
		/// Получить брони с которыми связан клиент по идентификатору
		/// </summary>
		public IEnumerable<BaseDogovor> GetReservationsByClientId(long clientId, IDbTransaction transaction)
		{
			// Contract type -3 selects reservations. GetCommonContractssByClientId takes every
			// type above -3, so the two methods split a client's records without overlap. Both are
			// capped at 1000 rows.
			var filter = CreateNewFilter()
			   .Condition((long)WellKnownContractTableFields.DogovorType, SearchSign.Equal, -3L)
			   .Condition((long)WellKnownContractTableFields.ClientId, clientId).ApplyPaging(0, 1000);

			return GetByFilter(filter, transaction);
		}


		/// <summary>
		/// Получить договоры с которыми связан клиент по идентификатору
		/// </summary>
		public IEnumerable<BaseDogovor> GetCommonContractssByClientId(long clientId, IDbTransaction transaction)
		{
			var filter = CreateNewFilter()
			   .Condition((long)WellKnownContractTableFields.DogovorType, SearchSign.Greater, -3L)
			   .Condition((long)WellKnownContractTableFields.ClientId, clientId).ApplyPaging(0, 1000);

			return GetByFilter(filter, transaction);
		}





		/// <summary>
		/// Получить договоры по идентификаторам
		/// </summary>
		/// <param name="ids">Идентификаторы</param>
		/// <param name="transaction">Транзакция</param>
		public IEnumerable<BaseDogovor> GetByIds(IEnumerable<long> ids, IDbTransaction transaction)
		{
			// Drops ids of zero or below and repeated ids. Null or empty input returns an empty
			// sequence and runs no query.
			var tmp = ids?.Where(id => id > 0)?.Distinct()?.ToList();
			if (tmp == null || tmp.Count <= 0)
			{
				return Enumerable.Empty<BaseDogovor>();
			}

			var list = new List<BaseDogovor>();

			// Each query gets at most 250 ids in its IN list; for example, 600 ids run three
			// queries of 250, 250 and 100.
			foreach (var chunk in CommonTools.SplitArray(tmp, 250))
			{
				var q = CreateNewFilter();
				q.Condition(DbItemField.ID, SearchSign.In, chunk);
				var result = GetByFilter(q, transaction);
				list.AddRange(result);
			}
			return list;
		}

		public BaseDogovor GetByStringKey(string internalCode, bool onlyNotArhive, IDbTransaction transaction = null)
		{
			// A null or empty code returns null and runs no query.
			if (string.IsNullOrEmpty(internalCode))
			{
				return null;
			}
			var filter = CreateNewFilter().Condition("InternalCode", internalCode);
			if (onlyNotArhive)
			{
				// Excludes contracts whose type field equals DogovorState.ArchivedDogovor.
				filter.Condition((long) WellKnownContractTableFields.DogovorType, SearchSign.NotEqual, (long) DogovorState.ArchivedDogovor);
			}

			return GetItemByFilter(filter, transaction);
		}

		#endregion
	}
}
