using System;
using System.Collections.Generic;
using System.Data;
using static Tortalor.KORM.ORM;

namespace Tortalor.Aquilon2.Core
{
	/// <summary>
	/// The base sus5tem class
	/// </summary>
	[Serializable]
	public abstract class DataElement
	{
		/// <summary>
		/// The holder for current holder
		/// </summary>
		protected IHolder _item;

		public bool IsFromCache;

		public bool DontCache;

		/// <summary>
		/// A cache using
		/// </summary>
		public static ICoreCacher DefaultCacher = null;

		/// <summary>
		/// Гets or sets holder
		/// </summary>
		protected IHolder Item
		{
			get { return _item; }
			set { _item = value; }
		}

		/// <summary>
		/// Gets or sets Id on the current holder
		/// </summary>
		public long ID
		{
			// -1 stands for "no holder" and is the value CacheGet checks against.
			get { return Item != null ? Item.ID : -1; }
			set { if (Item != null) Item.ID = value; }
		}

		/// <summary>
		/// Gets or sets Id of owning user for the current holder
		/// </summary>
		public long UserId
		{
			get { return Item.OwnerId; }
			set { Item.OwnerId = value; }
		}

		/// <summary>
		/// Gets or sets title of the current holder
		/// </summary>
		public virtual string Title
		{
			get { return Item.Title; }
			set { Item.Title = value; }
		}

		/// <summary>
		/// Gets or sets description of the current holder
		/// </summary>
		public string Description
		{
			get { return Item.Description; }
			set { Item.Description = value; }
		}

		/// <summary>
		/// Gets or sets creation date of the current holder
		/// </summary>
		public DateTime CreationDate
		{
			get { return Item.CreationDate; }
			set { Item.CreationDate = value; }
		}

		public virtual long GroupId
		{
			// Item holders map to GroupId, and any other holder is cast to Group for ParentId. A
			// holder that is neither makes the cast null, so access throws NullReferenceException.
			get { return Item is Item ? (Item as Item).GroupId : (Item as Group).ParentId; }
			set { if (Item is Item) (Item as Item).GroupId = value; else (Item as Group).ParentId = value; }
		}

		/// <summary>
		/// Gets or sets content of the current holder
		/// </summary>
		public string Buffer
		{
			get { return Item.Buffer; }
			set { Item.Buffer = value; }
		}

		private IDbTransaction _transaction = null;

		public IDbTransaction Transaction
		{
			// Yields null when no transaction was set, or its connection is gone or not open, so
			// every operation then takes the non-transactional path.
			get { return _transaction!=null && _transaction.Connection!=null && _transaction.Connection.State == ConnectionState.Open ? _transaction : null; }
			set { _transaction = value; }
		}

		private bool _isUseId = false;

		public bool IsUseId
		{
			get { return _isUseId; }
			set { _isUseId = value; }
		}

		/// <summary>
		/// Insert current holder into a database
		/// </summary>
		/// <returns>Last insert id</returns>
		public virtual long Insert()
		{
			if (Transaction == null)
			{
				if (IsUseId)
					Item.InsertIdentity(IsUseId);
				else
					Item.InsertIdentity();
				// Reloads right after the insert so the global properties and the ID are current
				// before the element is cached under its id and alias keys.
				Item.Select(LoadingType.GlobalProperties);
			}
			else
			{
				if (IsUseId)
					Item.InsertIdentity(Transaction, IsUseId);
				else
					Item.InsertIdentity(Transaction);
				Item.Select(LoadingType.GlobalProperties, Transaction);
			}

			CacheAdd();

			return Item.ID;
		}

		/// <summary>
		/// Update current holder in a database
		/// </summary>
		/// <returns>State of operation</returns>
		public virtual bool Update()
		{
			if (Transaction == null)
			{
				if (Item.Update())
				{
					CacheAdd();
					return true;
				}
			}
			else
			{
				if (Item.Update(Transaction))
				{
					CacheAdd();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Delete current holder from a database
		/// </summary>
		/// <returns>State of operation</returns>
		public virtual bool Delete()
		{
			if (Transaction == null)
			{
				// The cache entry is removed only when both Delete and Erase report success;
				// otherwise false is returned and the cache stays as it was.
				if (Item.Delete())
				{
					if (Item.Erase())
					{
						CacheDel();
						return true;
					}

					return false;
				}
			}
			else
			{
				if (Item.Delete(Transaction))
				{
					if (Item.Erase(Transaction))
					{
						CacheDel();
						return true;
					}

					return false;
				}
			}

			return false;
		}

		/// <summary>
		/// Select current holder from a database
		/// </summary>
		/// <returns>State of operation</returns>
		public virtual DataElement Select()
		{
			var obj = CacheGet();
			if (obj != null)
			{
				IsFromCache = true;
				// The cached element's holder replaces this one. IsFromCache tells callers the
				// data did not come from the database.
				Item = obj.Item; return this;
			}

			if (Transaction == null)
			{
				// Null means no record was found. Nothing is cached in that case.
				if (Item.Select(LoadingType.GlobalProperties) == null) return null;
				CacheAdd();
				return this;
			}
			else
			{
				if (Item.Select(LoadingType.GlobalProperties, Transaction) == null) return null;
				CacheAdd();
				return this;
			}
		}

		public DataElement SelectByTitle()
		{
			object bt = null;
			if (Transaction == null)
			{

				if (Item.SelectBy("Title") != null)
					bt = this;
			}
			else
			{
				if (Item.SelectBy("Title", Transaction) != null)
					bt = this;
			}
			// Null when no record matched on Title, otherwise this same instance.
			return (DataElement)bt;
		}

		/// <summary>
		/// Get holder of a current instance
		/// </summary>
		/// <returns>The holder</returns>
		public IHolder GetItem()
		{
			return Item;
		}

		public static List<T> ItemsToElements<T>(IEnumerable<Item> items) where T : DataElement, new()
		{
			var res = new List<T>();

			foreach (Item i in items)
			{
				// Every converted element is also put into the shared cache.
				var ns = new T { Item = i };
				ns.CacheAdd();
				res.Add(ns);
			}
			return res;
		}

		/// <summary>
		/// Create a new DataElement`s list from a group of IHolders
		/// </summary>
		/// <typeparam name="T">Type of DataElement, example: Structure</typeparam>
		/// <param name="groups">collection for converting</param>
		/// <returns>The list with instances of class T </returns>
		public static List<T> ItemsToElements<T>(IEnumerable<Group> groups) where T : DataElement, new()
		{
			var res = new List<T>();

			foreach (Group i in groups)
			{
				var ns = new T { Item = i };
				ns.CacheAdd();
				res.Add(ns);
			}
			return res;
		}

		/// <summary>
		/// Create a new DataElement`s list from a group of IHolders
		/// </summary>
		/// <typeparam name="T">Type of DataElement, example: Structure</typeparam>
		/// <param name="holders">collection for converting</param>
		/// <returns>The list with instances of class T </returns>
		public static List<T> ItemsToElements<T>(IEnumerable<IHolder> holders) where T : DataElement, new()
		{
			var res = new List<T>();

			foreach (IHolder i in holders)
			{
				var ns = new T { Item = i };
				ns.CacheAdd();
				res.Add(ns);
			}
			return res;
		}

		public virtual string KeyID
		{
			// Cache key for lookup by id, for example "Article:CatId:3:id:42".
			get { return string.Format("{0}:CatId:{1}:id:{2}", GetType().Name, Item.CatalogId, ID); }
		}

		public virtual string KeyAlias(string alias)
		{
			return string.Format("{0}:CatId:{1}:alias:{2}", GetType().Name, Item.CatalogId, alias);
		}

		public virtual void CacheAdd()
		{
			if (DefaultCacher == null || DontCache) return;

			// Each element is stored under two keys, id and alias, and both expire 15 minutes from
			// now. For example, type Article in catalog 3 with ID 42 gives
			// "Article:CatId:3:id:42".
			DefaultCacher.CacheObject<DataElement>(KeyID, this, DateTime.Now.AddMinutes(15));
			DefaultCacher.CacheObject<DataElement>(KeyAlias(Item.Alias), this, DateTime.Now.AddMinutes(15));
		}

		public virtual DataElement CacheGet()
		{
			// With no cacher or with DontCache set, lookups always miss and the database is read.
			if (DefaultCacher == null || DontCache) return null;

			// A known ID looks up the id key; an ID of -1 falls back to the alias key.
			if (ID != -1)
				return DefaultCacher.GetObject<DataElement>(KeyID);

			return DefaultCacher.GetObject<DataElement>(KeyAlias(Item.Alias));
		}

		public virtual void CacheDel()
		{
			// Removes both keys written by CacheAdd, so the alias must not have changed since the
			// element was cached.
			if (DefaultCacher == null || DontCache) return;

			DefaultCacher.RemoveObject<DataElement>(KeyID);
			DefaultCacher.RemoveObject<DataElement>(KeyAlias(Item.Alias));
		}
	}
}
