/*
 * Stores per-company, per-filial attribute sets as items of catalog CATALOG_ID. The company id,
 * filial id and a JSON string of attributes sit in the item fields intValue0, intValue1 and
 * strValue0. LinkAttribute wraps one such item and lazily caches the Company, Filial and parsed
 * attribute dictionary it reads through those fields. LinkAttributeFactory finds or creates the
 * group with alias GROUP_ALIAS when it is constructed, then uses that group id to insert, query
 * and delete items. Each factory method runs its work through TransactionHelper.InTransaction and
 * passes the caller's transaction on, so calls can be nested inside one outer transaction.
 */
using Tortalor.Aquilon2.Core;
using static Tortalor.Aquilon2.Core.BaseInfo;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Filials;

namespace DRADELIN.Base.LinkAttribute
{
    /// <summary>
    /// Связи атрибутов компании и филиала
    /// </summary>
    public class LinkAttribute : CoreValues
    {
        /// <summary>
        /// Cache filled on the first read of Company; setting CompanyId directly does not reset it,
        /// so Company keeps returning the object loaded before.
        /// </summary>
        private Company _company = null;
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="linkAttribute"></param>
        public LinkAttribute(Item linkAttribute) : base(linkAttribute) { }

        /// <summary>
        /// ID компании
        /// </summary>
        public long CompanyId
        {
            // GetForCompany filters on this same field name, so the two must stay in step.
            get { return GetLongPropertyValue("intValue0"); }
            set { SetProperty("intValue0", value); }
        }

        /// <summary>
        /// Компания
        /// </summary>
        public Company Company
        {
            get 
            {
                // If the buffer lookup gives null, the field stays null and the lookup is repeated
                // on the next read.
                if (_company == null)
                {
                    _company = CompaniesFactory.GetCompanyByIdFromBuffer(CompanyId);
                }
                return _company;
            }
            set 
            { 
                _company = value;
                // Assigning null clears the cache but leaves CompanyId as it was, so the next read
                // loads the company for the old id again.
                if (value != null)
                {
                    CompanyId = _company.ItemID;
                }
            }
        }

        /// <summary>
        /// Cache for Filial, filled and reset the same way as the company cache.
        /// </summary>
        private Filial _filial = null;
        /// <summary>
        /// ID филиала
        /// </summary>
        public long FilialId
        {
            // GetForFilial filters on this field name.
            get { return GetLongPropertyValue("intValue1"); }
            set { SetProperty("intValue1", value); }
        }

        /// <summary>
        /// Филиал
        /// </summary>
        public Filial Filial
        {
            get 
            {
                if (_filial == null)
                {
                    _filial = FilialsFactory.GetFilialByIdFromBuffer(FilialId);
                }
                return _filial;
            }
            set 
            { 
                _filial = value;
                if (value != null)
                {
                    // The filial id is taken from ID, while the company setter uses ItemID.
                    FilialId = _filial.ID;
                }
            }
        }

        /// <summary>
        /// Строка JSON с атрибутами
        /// </summary>
        public string AttributesJson
        {
            // Raw JSON behind Attributes; writing it directly does not refresh an already parsed
            // dictionary.
            get { return GetStringPropertyValue("strValue0"); }
            set { SetProperty("strValue0", value); }
        }

        private Dictionary<string, string> _attributes = null;
        /// <summary>
        /// Атрибуты и их значения
        /// </summary>
        public Dictionary<string, string> Attributes
        {
            get
            {
                if (_attributes == null)
                {
                    // Parsed once with Config.JsonDateFormatSettings; if the JSON yields null, the
                    // cache stays null and parsing is repeated on each read.
                    _attributes = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(AttributesJson, Config.JsonDateFormatSettings);
                }
                return _attributes;
            }
            set 
            { 
                _attributes = value;
                // The setter serializes at once, so AttributesJson always reflects the last
                // assigned dictionary.
                AttributesJson = Newtonsoft.Json.JsonConvert.SerializeObject(_attributes, Config.JsonDateFormatSettings);
            }
        }

        /// <summary>
        /// Нужно ли удалить
        /// </summary>
        public bool NeedRemove { get; set; }
    }

    /// <summary>
    /// Фабрика связи атрибутов компании и филиала
    /// </summary>
    public class LinkAttributeFactory : CoreBaseObjectFactory<LinkAttribute>
    {
        #region Основные константы

        /// <summary>
        /// Id справочника
        /// </summary>
        private const long CATALOG_ID = 17;

        /// <summary>
        /// Алиас группы связей атрибутов
        /// </summary>
        private const string GROUP_ALIAS = "LinkAttribute";

        #endregion

        #region Общие свойства класса

        /// <summary>
        /// Id группы связей атрибутов
        /// </summary>
        private long GroupId;

        /// <summary>
        /// Группа связей атрибутов
        /// </summary>
        private static Group _linkAttributeGroup = null;
        /// <summary>
        /// Группа связей атрибутов
        /// </summary>
        protected static Group LinkAttributeeGroup
        {
            // The group is static and shared by every factory instance; it is looked up by alias
            // only until a non-null result is found.
            get
            {
                if (_linkAttributeGroup == null)
                {
                    _linkAttributeGroup = new Query(ConfigSettings.DefaultLanguage, CATALOG_ID).Condition(DbItemField.Alias, GROUP_ALIAS).QueryGroup();
                }
                return _linkAttributeGroup;
            }
            // Init uses this setter to store a newly created group, so the constructor can read
            // its ID right after.
            set { _linkAttributeGroup = value; }
        }

        #endregion

        #region Обязательные методы класса

        /// <summary>
        /// Конструктор
        /// </summary>
        public LinkAttributeFactory() : base(CATALOG_ID)
        {
            string exception;
            // Init reports failure only through its message, which the constructor turns into an
            // exception.
            if (!Init(out exception))
            {
                throw new Exception(exception);
            }

            // GroupId scopes every insert and query of this factory to the link group.
            GroupId = LinkAttributeeGroup.ID;
        }
        /// <summary>
        /// Инициализация группы связей атрибутов
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        private bool Init(out string exception)
        {
            exception = string.Empty;
            
            Exception currentException;
            // ExceptionsEater.TryCallDefault hands any exception thrown inside the lambda back in
            // currentException, which becomes the returned message.
            ExceptionsEater.TryCallDefault
            (
                () => 
                {
                    // Only when the alias lookup found nothing is a new group added and given
                    // GROUP_ALIAS, so later lookups find it.
                    if (LinkAttributeeGroup == null)
                    {
                        TransactionHelper.InTransaction
                        (
                            t =>
                            {
                                string coreGroupException;
                                LinkAttributeeGroup = CoreGroup.AddCoreGroup(CATALOG_ID, 0, out coreGroupException, t);
                                LinkAttributeeGroup.Alias = GROUP_ALIAS;
                                LinkAttributeeGroup.Title = "Связь атрибутов компании и филиала";
                                if (!LinkAttributeeGroup.Update(t))
                                {
                                    // An empty message from AddCoreGroup is replaced so the thrown
                                    // text never ends with nothing.
                                    coreGroupException = string.IsNullOrEmpty(coreGroupException) ? "unknown error" : coreGroupException;
                                    throw new Exception("Ошибка обновления группы LinkAttribute: " + coreGroupException);
                                }
                            }
                        );
                    }
                },
                out currentException
            );
            if (currentException != null)
            {
                exception = currentException.Message;
                return false;
            }
            return true;
        }
        #endregion

        #region Методы создания/удаления/обновления обьектов

        /// <summary>
        /// Добавить связь атрибутов
        /// </summary>
        /// <param name="linkAttribute"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public LinkAttribute Create(LinkAttribute linkAttribute, IDbTransaction transaction = null)
        {
            LinkAttribute localLinkAttribute = null;
            TransactionHelper.InTransaction
            (
                t =>
                {
                    // The new item is placed in the link group, so GetForCompany and GetForFilial
                    // can find it later.
                    Item localItem = new Item(ConfigSettings.DefaultLanguage, CATALOG_ID);
                    localItem.GroupId = GroupId;
                    if (localItem.InsertIdentity(t) != null)
                    {
                        // Reloads the inserted item in full before wrapping it, so the setters
                        // below write into loaded fields.
                        localItem.Select(LoadingType.Full, t);
                        // Values are copied through the property getters of the argument, so an
                        // argument holding only CompanyId, FilialId or AttributesJson is filled by
                        // lazy loading. Through the setters they are written back into intValue0,
                        // intValue1 and strValue0.
                        localLinkAttribute = new LinkAttribute(localItem)
                        {
                            Company = linkAttribute.Company,
                            Filial = linkAttribute.Filial,
                            Attributes = linkAttribute.Attributes,
                        };
                        // On a failed update the inserted item is deleted so no empty link is
                        // left; the method throws in both outcomes.
                        if (!localLinkAttribute.Update(t))
                        {
                            localLinkAttribute = null;
                            if (!CoreValues.DeleteCoreItem(localItem, t))
                            {
                                throw new SimpleErrorMessageException("ошибка удаления поврежденного элемента");
                            }
                            throw new SimpleErrorMessageException("ошибка добавления элемента");
                        }
                    }
                    else
                    {
                        throw new SimpleErrorMessageException("ошибка добавления элемента");
                    }
                },
                transaction
            );
            return localLinkAttribute;
        }

        /// <summary>
        /// Полностью удаляет связь
        /// </summary>
        /// <param name="transaction"></param>
        public void Remove(LinkAttribute linkAttribute, IDbTransaction transaction = null)
        {
            if (linkAttribute == null)
            {
                throw new ArgumentNullException(nameof(linkAttribute));
            }
            // Only an object backed by a database item can be removed.
            if (linkAttribute.DBItem == null)
            {
                throw new Exception("Переданный объект отсутствует в базе");
            }
            TransactionHelper.InTransaction
            (
                t =>
                {
                    // The item is read again by ItemID inside the transaction. Erase runs only if
                    // Delete succeeded, and both must succeed.
                    linkAttribute = GetById(linkAttribute.ItemID, t);
                    if (!linkAttribute.DBItem.Delete(t) || !linkAttribute.DBItem.Erase(t))
                    {
                        throw new Exception("Ошибка удаления связи");
                    }
                },
                transaction
            );
        }

        #endregion

        #region Получение информации

        /// <summary>
        /// Перенос связи
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="linkedCompanyId"></param>
        /// <param name="transaction"></param>
        public void TransferLinkForCompany(long companyId, long linkedCompanyId, IDbTransaction transaction = null)
        {
            // Moves the links of companyId to linkedCompanyId, except where the target already has
            // a link for the same filial. Example: company A has links for filials 1 and 2 and
            // company B has one for filial 2. The link for filial 1 gets CompanyId B, and A's link
            // for filial 2 is removed.
            TransactionHelper.InTransaction
            (
                t =>
                {
                    var originalLinks = GetForCompany(companyId, t);
                    // The target's links are read once before the loop. If A holds two links for
                    // filial 3 and B has none, both are moved.
                    var allLinks = GetForCompany(linkedCompanyId, t);
                    foreach (var link in originalLinks)
                    {
                        if (allLinks.Count(x => x.FilialId == link.FilialId) == 0)
                        {
                            link.CompanyId = linkedCompanyId;
                            // Only the changed company field needs saving, so the database item is
                            // updated directly.
                            if (!link.DBItem.Update(t))
                            {
                                throw new Exception("Ошибка обновления связи атрибутов");
                            }
                        }
                        else
                        {
                            // Removal reuses the same transaction, so the move and the deletions
                            // run together.
                            Remove(link, t);
                        }
                    }
                },
                transaction
            );
        }

        /// <summary>
        /// Получить все связи с компанией
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public List<LinkAttribute> GetForCompany(long companyId, IDbTransaction transaction = null)
        {
            // Stays empty when nothing matches.
            List<LinkAttribute> linkAttributeList = new List<LinkAttribute>();
            TransactionHelper.InTransaction
            (
                t =>
                {
                    Query q = new Query(ConfigSettings.DefaultLanguage, CATALOG_ID);
                    q.Transaction = t;
                    // Filters on intValue0 within GroupId and wraps each returned item in a new
                    // LinkAttribute.
                    linkAttributeList = q.Condition("intValue0", companyId).QueryItems(GroupId).Values.Select(x => new LinkAttribute(x)).ToList();
                },
                transaction
            );
            return linkAttributeList;
        }

        /// <summary>
        /// Получить все связи филиала
        /// </summary>
        /// <param name="filialId"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public List<LinkAttribute> GetForFilial(long filialId, IDbTransaction transaction = null)
        {
            List<LinkAttribute> linkAttributeList = new List<LinkAttribute>();
            TransactionHelper.InTransaction
            (
                t =>
                {
                    Query q = new Query(ConfigSettings.DefaultLanguage, CATALOG_ID);
                    q.Transaction = t;
                    // Same query as GetForCompany but on the filial field intValue1.
                    linkAttributeList = q.Condition("intValue1", filialId).QueryItems(GroupId).Values.Select(x => new LinkAttribute(x)).ToList();
                },
                transaction
            );
            return linkAttributeList;
        }

        #endregion
    }
}
