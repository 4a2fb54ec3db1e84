/*
 * Manages chat message templates stored as items of catalog 17 inside a config group found by its
 * alias, and keeps an in-memory dictionary of them keyed by ItemID. Init creates the group if it
 * is missing, then rebuilds that dictionary from the database. The factory's create, update and
 * delete calls write to the database first and then mirror the change into the dictionary under
 * ChatTemplatesBufferLock. The cache readers return data only after Init has filled the
 * dictionary. Template names are kept unique: Create skips a name that already exists, and Update
 * rejects a name held by another item.
 */
using System;
using System.Linq;
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.CoreLink;
using System.Data;
using System.Collections.Generic;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Transactions;

namespace DRADELIN.Base.Chat.ChatTemplates
{
    public class Config
    {

        /// <summary>
        /// This alias is both the lookup key for the group and the value written onto a newly
        /// created group.
        /// </summary>
        private const string GroupAlias = "chatTemplates_config";
		private static Group _chatTemplatesConfigGroup;
		public static Group ChatTemplatesConfigGroup
		{
			get
			{
				// The group is loaded lazily. If no group has this alias, the field stays null and
				// the query runs again on every access until a group exists or is assigned.
				if (_chatTemplatesConfigGroup == null)
				{
					_chatTemplatesConfigGroup = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17)
						.Condition(DbItemField.Alias, GroupAlias).QueryGroup();
				}
				return _chatTemplatesConfigGroup;
			}
			set{_chatTemplatesConfigGroup = value;}
		}


		/// <summary>
		/// Never throws. Any failure is caught, its message goes into the out parameter, and the
		/// method returns false.
		/// </summary>
		public static bool Init(out String exception)
		{
			exception = string.Empty;
			System.Exception exept;
			ExceptionsEater.TryCallDefault(() =>
			{
				// The group is created only when none exists. It is added, given its alias and
				// title, and updated in one transaction. A failed update throws with the
				// underlying message, or "unknown error" when there is none.
				if (ChatTemplatesConfigGroup == null)
				{
					TransactionHelper.InTransaction(t =>
					{
						String exceptionString;
						ChatTemplatesConfigGroup = CoreGroup.AddCoreGroup(17, 0, out exceptionString, t);
						ChatTemplatesConfigGroup.Alias = GroupAlias;
						ChatTemplatesConfigGroup.Title = "Шаблоны сообщений модуля Диалоги";

						if (!ChatTemplatesConfigGroup.Update(t))
						{
							exceptionString = string.IsNullOrEmpty(exceptionString) ? "unknown error" : exceptionString;
							throw new Exception("ошибка обновления группы chatTemplates_config: " + exceptionString);
						}
					});
				}

                // A fresh dictionary replaces the old one and is filled while the lock is held, so
                // other locked readers never see it half filled. A duplicate ItemID makes Add
                // throw, which ends Init with false.
                lock (ChatTemplatesBufferLock)
                {
                ChatTemplatesBuffer = new Dictionary<long, ChatTemplateItem>();
                var factory = new ChatTemplateItemFactory();
                
                foreach (ChatTemplateItem item in factory.GetAll())
                {
                    ChatTemplatesBuffer.Add(item.ItemID, item);
                }
                }

            }, out exept);
            if (exept != null)
			{
				exception = exept.Message;
				return false;
			}
			return true;
		}

        /// <summary>
        /// Shared by every factory instance. Every read and write here takes
        /// ChatTemplatesBufferLock first.
        /// </summary>
        public static Dictionary<long, ChatTemplateItem> ChatTemplatesBuffer = new Dictionary<long, ChatTemplateItem>();

        internal static readonly object ChatTemplatesBufferLock = new object();
	}


	public class ChatTemplateItemFactory
	{
		/// <summary>
		/// Must stay the same catalog number that Config uses to find and create the group.
		/// </summary>
		private const long CatalogId = 17;

		/// <summary>
		/// Получить список записей чатов-шаблонов
		/// </summary>
		/// <param name="transaction">Транзакция</param>
		/// <returns>Список записей чатов-шаблонов</returns>
        public IEnumerable<ChatTemplateItem> GetAll(IDbTransaction transaction = null)
        {
            // Returns the group's items sorted by SortIndex ascending. The query reads the group's
            // ID, so the group must already exist.
            List<ChatTemplateItem> result = new List<ChatTemplateItem>();
			TransactionHelper.InTransaction(t =>
			{
                result = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId)
					{
						Transaction = t
					}
					.OrderBy(DbItemField.SortIndex, SortModes.ASC)
					.QueryItems(Config.ChatTemplatesConfigGroup.ID)
					.Values
					.Select(x => new ChatTemplateItem(x)).ToList();
			}, transaction);
			return result;
        }


		/// <summary>
		/// Получить запись шаблона по её ID
		/// </summary>
		/// <param name="id">ID записи</param>
		/// <param name="transaction">Объект транзакции</param>
		/// <returns>Объект со всеми свойствами записи шаблона</returns>
        public ChatTemplateItem GetById(long id, IDbTransaction transaction = null)
        {
            ChatTemplateItem result = null;
			// Returns null when no item with this id exists in the group.
			TransactionHelper.InTransaction(t =>
			{
                var item = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId)
					{
						Transaction = t
					}
					.Condition(DbItemField.ID, SearchSign.Equal, id)
					.QueryItem(Config.ChatTemplatesConfigGroup.ID);

				if (item != null)
				{
                    result = new ChatTemplateItem(item);
				}
			}, transaction);
			return result;
        }


		/// <summary>
		/// Получить запись шаблона по его названию
		/// </summary>
		/// <param name="name">Название</param>
		/// <param name="transaction">Объект транзакции</param>
		/// <returns>Объект со всеми свойствами записи шаблона</returns>
        public ChatTemplateItem GetByName(string name, IDbTransaction transaction = null)
        {
            ChatTemplateItem result = null;
			// An empty or null name returns null without querying. Otherwise the name is matched
			// exactly against strValue0, the field that backs Name.
			if (!string.IsNullOrEmpty(name))
			{
				TransactionHelper.InTransaction(t =>
				{
                    var item = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId)
						{
							Transaction = t
						}
						.Condition("strValue0", SearchSign.Equal, name)
						.QueryItem(Config.ChatTemplatesConfigGroup.ID);

					if (item != null)
					{
                        result = new ChatTemplateItem(item);
					}
				}, transaction);
			}
			return result;
        }

        /// <summary>
        /// Создать запись чат-шаблона
        /// </summary>
		public ChatTemplateItem Create(string name, string messageContent = "", IDbTransaction transaction = null)
		{
			// An empty name throws. An existing name returns null without an error.
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}
            ChatTemplateItem result = null;
			TransactionHelper.InTransaction(t =>
			{
				if (GetByName(name, t) == null)
				{
					var item = CoreValues.AddCoreItem(CatalogId, Config.ChatTemplatesConfigGroup.ID, t);
					if (item != null)
					{
                        var newChatTemplate = new ChatTemplateItem(item)
						{
							Name = name,
                            MessageContent = messageContent
						};
                        if (!newChatTemplate.DBItem.Update(t))
						{
							throw new Exception("Ошибка обновления шаблона сообщений: '" + newChatTemplate.Name + "'.");
						}

                        // The new template is cached under the lock. Add throws if the ItemID is
                        // already cached, which aborts the creation.
                        lock (Config.ChatTemplatesBufferLock)
                        {
                            Config.ChatTemplatesBuffer.Add(newChatTemplate.ItemID, newChatTemplate);
                        }


                        // The returned object is a new wrapper over the same item, not the
                        // instance stored in the cache.
                        result = new ChatTemplateItem(item);
					}
					else
					{
						throw new Exception("Ошибка создания конфигурации поля Личного кабинета.");
					}
				}
			}, transaction);
			return result;
		}

        /// <summary>
        /// Обновить запись шаблона в БД
        /// </summary>
        /// <param name="chatTemplate">Объект шаблона для обновления</param>
        /// <param name="transaction">Объект транзакции</param>
		public void Update(ChatTemplateItem chatTemplate, IDbTransaction transaction = null)
        {
            if (chatTemplate == null)
            {
                throw new ArgumentNullException("chatTemplate");
            }
            if (string.IsNullOrEmpty(chatTemplate.Name))
            {
                throw new Exception("Название шаблона не может быть пустым");
            }

			TransactionHelper.InTransaction(t =>
			{
                var test = GetByName(chatTemplate.Name, t);
                // A name match counts as a duplicate only when it belongs to another item, so
                // saving a template under its own name passes.
                if (test != null && test.ItemID != chatTemplate.ItemID)
                {
                    throw new Exception("Такое название уже есть в таблице. Название шаблона должно быть уникальным");
                }

                
                if (!chatTemplate.Update(transaction))
                {
                    throw new Exception("Ошибка обновления шаблона сообщений: '" + chatTemplate.Name + "'.");
                }

                lock (Config.ChatTemplatesBufferLock)
                {
                // Only a template that is already cached is replaced. An uncached one is not
                // added.
                if (Config.ChatTemplatesBuffer.Count > 0
                    && Config.ChatTemplatesBuffer.ContainsKey(chatTemplate.ItemID))
                {
                    Config.ChatTemplatesBuffer[chatTemplate.ItemID] = chatTemplate;
                }
                }

            }, transaction);
        }

        /// <summary>
        /// Удалить запись шаблона из БД
        /// </summary>
        /// <param name="chatTemplate">Удаляемый объект записи шаблона</param>
        /// <param name="transaction">Объект транзакции</param>
        public void Delete(ChatTemplateItem chatTemplate, IDbTransaction transaction = null)
        {
            if (chatTemplate == null)
            {
                throw new ArgumentNullException("chatTemplate");
            }
            // The database row is deleted first. The cache entry is removed only after that
            // succeeds.
            if (!chatTemplate.Delete(transaction))
            {
                throw new Exception("Не удалось удалить шаблон сообщений: '" + chatTemplate.Name + "'.");
            }

            lock (Config.ChatTemplatesBufferLock)
            {
            if (Config.ChatTemplatesBuffer.Count > 0
                && Config.ChatTemplatesBuffer.ContainsKey(chatTemplate.ItemID))
            {
                Config.ChatTemplatesBuffer.Remove(chatTemplate.ItemID);
            }
            }

        }


        public IEnumerable<ChatTemplateItem> GetAllFromCache()
        {
            List<ChatTemplateItem> result = new List<ChatTemplateItem>();
            lock (Config.ChatTemplatesBufferLock)
            {
            if (Config.ChatTemplatesBuffer.Count > 0)
            {
                // Copies the values into a new list so the caller can enumerate them outside the
                // lock. The template objects themselves are still shared with the cache.
                result = Config.ChatTemplatesBuffer.Values.ToList();
            }
            }
            return result;
        }

        public ChatTemplateItem GetByIdFromCache(long id)
        {
            ChatTemplateItem result = null;
            lock (Config.ChatTemplatesBufferLock)
            {
            // Returns null when the id is not cached, including before Init has run.
            if (Config.ChatTemplatesBuffer.Count > 0
                && Config.ChatTemplatesBuffer.ContainsKey(id))
            {
                result = Config.ChatTemplatesBuffer[id];
            }
            }
            return result;
        }

    }


    /// <summary>
	/// Запись, описывающая шаблоны сообщений, для работы мест работы в модуле Диалоги
    /// </summary>
    public class ChatTemplateItem : CoreValues
    {
        public ChatTemplateItem(Item item)
            : base(item)
        {
        }



        public string Name
        {
            get { return _item.AliasProperties["strValue0"].StringValue; }
            // Assigning null stores an empty string. MessageContent below works the same way with
            // strValue6.
            set { _item.AliasProperties["strValue0"].StringValue = value ?? string.Empty; }
        }

        public string MessageContent
        {
            get { return _item.AliasProperties["strValue6"].StringValue; }
            set { _item.AliasProperties["strValue6"].StringValue = value ?? string.Empty; }
        }


        public string SearchPattern
        {
            // Joins both lowercased values with no separator. For example, Name "Hi" and content
            // "Bye" give "hibye".
            get { return Name.ToLower() + MessageContent.ToLower(); }
        }

        public string SearchPatternTemplate 
        {
            get { return Name.ToLower(); }
        }



        public override string ToString()
        {
            return Name;
        }

        public string AutoCompleteDisplayName
        {
            // For example, Name "Hi" with BaseObjectId 42 gives "Hi, ID: 42".
            get { return (Name ?? "") + string.Format(", {0} {1}", "ID:", BaseObjectId); }
        }
    }
}
