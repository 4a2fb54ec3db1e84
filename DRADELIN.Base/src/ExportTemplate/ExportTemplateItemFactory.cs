/*
 * Creates, reads, updates and deletes export templates stored as items in catalog 17 under a group
 * with the alias export_template. That group is looked up once and cached in a static field shared
 * by all instances. The constructor makes sure the group exists, creating and titling it in a
 * transaction when the lookup finds nothing, then copies its id into GroupId, which scopes every
 * later insert and query. Each operation hands the caller's optional transaction to
 * TransactionHelper.InTransaction and throws when a write fails, while the lookups return null
 * when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Chbs;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;

namespace DRADELIN.Base.ExportTemplate
{
    public class ExportTemplateItemFactory
    {
        private const long CATALOG_ID = 17;
        private const string GROUP_ALIAS = "export_template";
        private long GroupId;
        private static Group _exportTemplateGroup;
        protected static Group ExportTemplateGroup
        {
            get
            {
                // A null lookup result is not cached, so the alias query runs again on every
                // access until the group exists or is assigned through the setter.
                if (_exportTemplateGroup == null)
                {
                    _exportTemplateGroup = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CATALOG_ID)
                        .Condition(DbItemField.Alias, GROUP_ALIAS)
                        .QueryGroup();
                }
                return _exportTemplateGroup;
            }
            set
            {
                // Init uses this to store a newly created group so later reads skip the query.
                _exportTemplateGroup = value;
            }
        }

        public ExportTemplateItemFactory()
        {
            string exception;
            // Init reports failure through its out message; turning that into an exception means
            // no factory exists without a group.
            if (!Init(out exception))
            {
                throw new Exception(exception);
            }
            // Captured once per instance; every insert and query below is restricted to this
            // group.
            GroupId = ExportTemplateGroup.ID;
        }

        private bool Init(out string exception)
        {
            exception = string.Empty;
            Exception ex;
            // The outcome is judged from ex afterwards: a non-null exception becomes a false
            // return that carries its message.
            ExceptionsEater.TryCallDefault(() =>
            {
                // This reads the getter, which queries by alias first, so creation happens only
                // when that lookup returns null.
                if (ExportTemplateGroup == null)
                {
                    TransactionHelper.InTransaction(t =>
                    {
                        var error = string.Empty;
                        // The group is added under parent 0, then given the alias the getter
                        // searches for and a title in a separate update within the same
                        // transaction.
                        ExportTemplateGroup = CoreGroup.AddCoreGroup(CATALOG_ID, 0, out error, t);
                        ExportTemplateGroup.Alias = GROUP_ALIAS;
                        ExportTemplateGroup.Title = "Шаблоны выгрузки";
                        if (!ExportTemplateGroup.Update(t))
                        {
                            // The error text from AddCoreGroup, if any, is reused in the failure
                            // message; otherwise a fixed placeholder is used.
                            error = !string.IsNullOrEmpty(error) ? error : "unknown error";
                            throw new Exception("ошибка обновления группы " + GROUP_ALIAS + ": " + error);
                        }
                    }); 
                }
            },
            out ex);
            if (ex != null)
            {
                exception = ex.Message;
                return false;
            }
            return true;
        }

        public ExportTemplateItem CreateItem(long companyId, ChbTypes format, string text = "", IDbTransaction transaction = null)
        {
            // companyId must be positive and format non-zero, so companyId 0 throws before
            // anything is written.
            if (companyId <= 0)
                throw new ArgumentOutOfRangeException("companyId");
            if (format == 0)
                throw new ArgumentOutOfRangeException("format");

            ExportTemplateItem result = null;
            TransactionHelper.InTransaction(t =>
            {
                // A bare item is added to the group first, then filled and updated, all inside one
                // transaction.
                var item = CoreValues.AddCoreItem(CATALOG_ID, GroupId, t);
                if (item == null)
                    throw new Exception("Ошибка создания шаблона выгрузки.");

                // The setters write onto the item, and the Update below persists those values.
                var template = new ExportTemplateItem(item)
                {
                    CompanyId = companyId,
                    TemplateFormat = format,
                    TemplateText = text
                };

                if (!template.DBItem.Update(t))
                    throw new Exception(string.Format("Ошибка обновления шаблона выгрузки: '{0}'.", template));

                // The caller gets a fresh wrapper over the same item object.
                result = new ExportTemplateItem(item);
            }, transaction);
            return result;
        }

        public void SimpleUpdate(ExportTemplateItem template, IDbTransaction transaction = null)
        {
            if (template == null)
                throw new ArgumentNullException("template");

            // Only a template backed by a stored item can be updated here.
            if (template.DBItem == null)
                throw new Exception("Переданный объект отсутствует в базе. Для создания нового объекта необходимо использовать функцию CreateItem");

            TransactionHelper.InTransaction(t =>
            {
                if (!template.DBItem.Update(t))
                    throw new Exception(string.Format("Ошибка обновления шаблона выгрузки: '{0}'.", template));
            }, transaction);
        }

        public void DeleteItem(ExportTemplateItem template, IDbTransaction transaction = null)
        {
            if (template == null)
                throw new ArgumentNullException("template");

            if (template.DBItem == null)
                throw new Exception("Переданный объект отсутствует в базе.");

            TransactionHelper.InTransaction(t =>
            {
                // The template is reloaded by id inside the transaction. Both Delete and Erase
                // must succeed, and because of the short-circuit OR, Erase is not attempted when
                // Delete fails.
                template = GetById(template.ItemID, t);
                if (!template.DBItem.Delete(t) || !template.DBItem.Erase(t))
                    throw new Exception(string.Format("Ошибка удаления шаблона выгрузки: '{0}'.", template));
            }, transaction);
        }

        public ExportTemplateItem GetById(long id, IDbTransaction transaction = null)
        {
            ExportTemplateItem result = null;
            TransactionHelper.InTransaction(t =>
            {
                Query query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CATALOG_ID)
                {
                    Transaction = t
                };
                query.Condition(DbItemField.ID, SearchSign.Equal, id);
                // The id match is also restricted to the factory's group.
                var item = query.QueryItem(GroupId);
                // Null when no item matches.
                result = item != null ? new ExportTemplateItem(item) : null;
            }, transaction);
            return result;
        }

        public IEnumerable<ExportTemplateItem> GetTemplates(long companyId, IDbTransaction transaction = null)
        {
            List<ExportTemplateItem> result = new List<ExportTemplateItem>();
            TransactionHelper.InTransaction(t =>
            {
                Query query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CATALOG_ID)
                {
                    Transaction = t
                };
                // Matches on company id only, so every template of the company is returned
                // whatever its format.
                result = query.Condition(ExportTemplateItem.COMPANY_ID_ALIAS, SearchSign.Equal, companyId)
                    .QueryItems(GroupId).Values
                    .Select(x => new ExportTemplateItem(x)).ToList();
            }, transaction);
            return result;
        }

        public ExportTemplateItem GetTemplate(long companyId, ChbTypes format, IDbTransaction transaction = null)
        {
            ExportTemplateItem result = null;
            TransactionHelper.InTransaction(t =>
            {
                Query query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CATALOG_ID)
                {
                    Transaction = t
                };
                // Both the company and the format condition must match within the group; null
                // comes back when none does.
                var item = query.Condition(ExportTemplateItem.COMPANY_ID_ALIAS, SearchSign.Equal, companyId)
                    .Condition(ExportTemplateItem.TEMPLATE_FORMAT_ALIAS, SearchSign.Equal, format)
                    .QueryItem(GroupId);
                result = item != null ? new ExportTemplateItem(item) : null;
            }, transaction);
            return result;
        }
    }
}
