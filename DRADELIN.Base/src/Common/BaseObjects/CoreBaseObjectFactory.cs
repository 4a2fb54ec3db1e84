/*
 * Adapts a table-backed core items factory to the untyped IBaseObjectFactory interfaces, which
 * BaseObjectsFactory uses. Each explicit interface member casts its object filter to Query, or its
 * IBaseObject item to TItem, and calls the typed base method. The class also builds a default
 * paged, sorted collection filter and offers an overridable DTO-factory hook.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Modules.DtoFactory;

namespace DRADELIN.Base.Common.BaseObjects
{
	public class CoreBaseObjectFactory<TItem> : DefaultCoreItemsFactory<TItem>,
		IBaseObjectFactory<TItem, Query> where TItem : CoreValues, IBaseObject
	{
		/// <summary>
		/// The table id is passed straight to the base factory, which uses it for all data access.
		/// </summary>
		public CoreBaseObjectFactory(long tableId): base(tableId) { }

		#region IBaseObjectFactory
		IBaseObject IBaseObjectFactory.GetById(long id, IDbTransaction transaction)
		{
			return GetById(id, transaction);
		}

		async Task<IBaseObject> IBaseObjectFactory.GetByIdAsync(long id, IDbTransaction transaction, CancellationToken ct)
		{
			return await GetByIdAsync(id, transaction, ct);
		}


		IEnumerable<IBaseObject> IBaseObjectFactory.GetAll(IDbTransaction transaction)
		{
			return GetAll(transaction);
		}

		async Task<IEnumerable<IBaseObject>> IBaseObjectFactory.GetAllAsync(IDbTransaction transaction, CancellationToken ct)
		{
			return await GetAllAsync(transaction, ct);
		}

		/// <summary>
		/// The cast throws InvalidCastException when callers pass any filter type other than Query.
		/// </summary>
		IEnumerable<IBaseObject> IBaseObjectFactory.GetByFilter(object filter, IDbTransaction transaction)
		{
			return GetByFilter((Query)filter, transaction);
		}

		async Task<IEnumerable<IBaseObject>> IBaseObjectFactory.GetByFilterAsync(object filter, IDbTransaction transaction, CancellationToken ct)
		{
			return await GetByFilterAsync((Query)filter, transaction, ct);
		}

		IEnumerable<TItem> IBaseObjectFactory<TItem>.GetByFilter(object filter, IDbTransaction transaction)
		{
			return GetByFilter((Query)filter, transaction);
		}

		async Task<IEnumerable<TItem>> IBaseObjectFactory<TItem>.GetByFilterAsync(object filter, IDbTransaction transaction, CancellationToken ct)
		{
			return await GetByFilterAsync((Query)filter, transaction, ct);
		}

		long IBaseObjectFactory.GetCountByFilter(object filter, IDbTransaction transaction)
		{
			return GetCountByFilter((Query)filter, transaction);
		}

		async Task<long> IBaseObjectFactory.GetCountByFilterAsync(object filter, IDbTransaction transaction, CancellationToken ct)
		{
			return await GetCountByFilterAsync((Query)filter, transaction, ct);
		}

		/// <summary>
		/// Items of another IBaseObject type fail this cast with InvalidCastException.
		/// </summary>
		void IBaseObjectFactory.Modify(IBaseObject item, IDbTransaction transaction)
		{
			Modify((TItem)item, transaction);
		}

		void IBaseObjectFactory.SimpleUpdate(IBaseObject item, IDbTransaction transaction = null)
		{
			SimpleUpdate((TItem) item, transaction);
		}


		#endregion

		/// <summary>
		/// Возвращает DTO фабрику
		/// </summary>
		public virtual BaseDtoFactory GetDtoFactory()
		{
			// Derived factories override this; the base returns no DTO factory.
			return null;
		}

		/// <summary>
		/// Возвращает объект фильтрации
		/// </summary>
		public virtual object RestoreCollectionFilter(
			string moduleId, List<long> aviableUserFilials, long currentUserFilial,
			List<long> aviableUserCompanies, long currentUserId, List<string> currentUserRoles,
			Dictionary<string, string> filter, int? pageNumber, int? pageSize, string sortProperty, SortModes orderDirection)
		{
			var newFilter = CreateNewFilter();
			// Lifted comparisons leave null unchanged: a null pageSize stays null, 0 or -5 becomes
			// 50, and 20 stays 20. Likewise a pageNumber of 0 becomes 1, while null stays null.
			newFilter.PageSize = pageSize <= 0 ? 50 : pageSize;
			newFilter.PageNumber = pageNumber < 1 ? 1 : pageNumber;

			if (!String.IsNullOrEmpty(sortProperty))
			{
				// A numeric sort key such as "17" is ordered as a field id, while "Name" is
				// ordered by property name.
				if (long.TryParse(sortProperty, out long srt))
				{
					newFilter.OrderBy(srt, orderDirection);
				}
				else
				{
					newFilter.OrderBy(sortProperty, orderDirection);
				}
			}
			else
			{
				// With no sort property given, the result is ordered by creation date ascending,
				// and orderDirection is ignored.
				newFilter.OrderBy(DbItemField.CreationDate, SortModes.ASC);
			}

			return newFilter;
		}
	}
}
