/*
 * Holds the sms templates in a lazily filled, process-wide cache behind a single instance, filters
 * them by template type for each kind of recipient, and fills %tag% placeholders from client,
 * contract, filial and payment data. One lock object guards both instance creation and the first
 * template load. Every read hands out a copy of the cached list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Payments;

namespace DRADELIN.Base.Smses.Templates
{
    /// <summary>
    /// Шаблоны текстов sms: чтение из группы шаблонов и заполнение тегов данными клиента, договора,
    /// филиала и платежа
    /// </summary>
    public class SmsTemplatesManager
    {
        /// <summary>
        /// Каталог и группа, где хранятся шаблоны (как шаблоны модуля Диалоги)
        /// </summary>
        private const long CatalogId = 17;
        /// <summary>
        /// The template group is found by this alias in catalog CatalogId, and its items are the
        /// templates.
        /// </summary>
        private const string GroupAlias = "smsTemplates_config";

        /// <summary>
        /// One lock serves both the instance and the template list.
        /// </summary>
        private static readonly object _sync = new object();
        private static SmsTemplatesManager _instance;

        public static SmsTemplatesManager Instance
        {
            get
            {
                lock (_sync)
                {
                    return _instance ?? (_instance = new SmsTemplatesManager());
                }
            }
        }

        /// <summary>
        /// Null until the first read; nothing in this class resets it, so templates are read from
        /// the database once per process.
        /// </summary>
        private List<SmsTemplate> _templates;

        private SmsTemplatesManager()
        {
        }

        /// <summary>
        /// Все шаблоны; читаются из БД при первом обращении. Нет группы шаблонов - нет шаблонов.
        /// </summary>
        public IEnumerable<SmsTemplate> GetAllTemplatesFromCache()
        {
            lock (_sync)
            {
                if (_templates == null)
                {
                    // An absent group gives an empty list, which is cached too, so the group is
                    // not looked up again.
                    var group = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId)
                        .Condition(DbItemField.Alias, GroupAlias).QueryGroup();
                    _templates = group == null
                        ? new List<SmsTemplate>()
                        : new Query(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId)
                            .OrderBy(DbItemField.SortIndex, SortModes.ASC)
                            .QueryItems(group.ID)
                            .Values
                            .Select(x => new SmsTemplate(x)).ToList();
                }
                // A copy is returned so callers cannot change the cached list.
                return _templates.ToList();
            }
        }

        /// <summary>
        /// Уведомления сотрудникам
        /// </summary>
        public IEnumerable<SmsTemplate> GetTemplatesForUser()
        {
            return GetAllTemplatesFromCache().Where(x => x.TemplateType == SmsTemplateTypes.UserEvent).ToList();
        }

        /// <summary>
        /// Уведомления клиентам
        /// </summary>
        public IEnumerable<SmsTemplate> GetTemplatesForClient()
        {
            return GetAllTemplatesFromCache().Where(x => x.TemplateType == SmsTemplateTypes.ClientEvent).ToList();
        }

        /// <summary>
        /// Шаблоны персональной рассылки и общие шаблоны
        /// </summary>
        public IEnumerable<SmsTemplate> GetTemplatesForPersonal()
        {
            // Templates with no type (None) are offered for personal sending too.
            return GetAllTemplatesFromCache().Where(x => x.TemplateType == SmsTemplateTypes.Personal
                || x.TemplateType == SmsTemplateTypes.None).ToList();
        }

        /// <summary>
        /// Заполнить теги шаблона. Тег, для которого нет данных (не передан его объект), остаётся в
        /// тексте как есть, если clearUnknownTags = false, и удаляется, если true.
        /// </summary>
        /// <param name="client">Клиент; если не передан, берётся клиент договора</param>
        /// <param name="useTransaction">Читать клиента договора в переданной транзакции</param>
        public string RenderSmsText(ClientInfo client, string firstName, string middleName, Gender gender, Filial filial, BaseDogovor contract, PayTask pay, double totalKassaSumm, string templateText, bool clearUnknownTags, bool useTransaction = false, IDbTransaction transaction = null)
        {
            // A null template gives an empty string; an empty one is returned unchanged.
            if (string.IsNullOrEmpty(templateText))
                return templateText ?? "";

            // The client is read only when none was passed, the contract has a client and the text
            // holds a client tag, so other texts cause no database read. The transaction is used
            // only when useTransaction is true.
            if (client == null && contract != null && contract.ClientId > 0 && templateText.Contains("%клиент."))
                client = new ClientItemsFactory().GetById(contract.ClientId, useTransaction ? transaction : null);

            string respect = null;
            // The greeting is produced only when firstName is given; a gender other than male or
            // female gets the combined form.
            if (firstName != null)
                respect = gender == Gender.Male ? "Уважаемый" : gender == Gender.Female ? "Уважаемая" : "Уважаемый(ая)";

            var ru = CultureInfo.GetCultureInfo("ru-RU");
            // A null value marks a tag without data, as when its object is not passed: no filial
            // leaves all filial tags null. %сегодня% and %касса.сумма% always have a value.
            var tags = new Dictionary<string, string>
            {
                { "%сегодня%", DateTime.Now.ToString("dd.MM.yyyy") },
                { "%имя%", firstName },
                { "%отчество%", middleName },
                { "%уважаемый%", respect },
                { "%клиент.фио%", client?.FIO?.Result ?? contract?.ClientFIO },
                { "%клиент.телефон%", client?.Phones?.NotificationClearingNumber },
                { "%филиал.название%", filial?.Title },
                { "%филиал.адрес%", filial?.Address },
                { "%филиал.телефон%", filial?.Phone },
                { "%договор.номер%", contract?.StringNumber },
                { "%договор.сумма%", contract?.ContractSum.ToString(ru) },
                { "%договор.дата_платежа%", contract == null ? null : contract.PaymentDate.ToString("dd.MM.yyyy") },
                { "%договор.дней_просрочки%", contract?.OverdueDaysCount.ToString(ru) },
                { "%платеж.сумма%", pay?.Amount.ToString("0.00", ru) },
                { "%касса.сумма%", totalKassaSumm.ToString("0.00", ru) },
            };

            string result = templateText;
            // Tags are replaced by exact text match everywhere they occur. Placeholders not in
            // this dictionary are never touched, even when clearUnknownTags is true.
            foreach (var tag in tags)
            {
                if (tag.Value != null)
                    result = result.Replace(tag.Key, tag.Value);
                else if (clearUnknownTags)
                    result = result.Replace(tag.Key, "");
            }
            return result;
        }
    }
}
