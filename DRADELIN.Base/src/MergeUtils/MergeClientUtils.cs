/*
 * Builds blank merge-field tables for client merges and records merged field values in a client's
 * event feed. CreateEmptyMergeProperties returns a dictionary keyed by field code. Each item is
 * made by MergeHelper.CreateItem with the same readOnly, notExists and source flags plus a Russian
 * display caption, and only the name and contact persons carry values. SendPropertiesChangedEvent
 * is an extension on ClientInfo. It turns merge items into a ChangesHistoryItemMessage, serializes
 * it to JSON and adds it through EventsFactory.AddEvent under the current ClientSession user,
 * inside the caller's transaction. The two methods share no state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Events;
using DRADELIN.Base.WPF.Utils.Annotations;

namespace DRADELIN.Base.MergeUtils
{
    /// <summary>
    /// Holds no fields; each method depends only on its arguments and on the ClientSession,
    /// EventsFactory and presenter-factory singletons it calls.
    /// </summary>
    public static class MergeClientUtils
    {
        /// <summary>
        /// Builds one side of the merge table with every field empty except the name. Each key must
        /// be added only once, since Dictionary.Add throws on a duplicate key.
        /// </summary>
        public static Dictionary<string, IMergeItem> CreateEmptyMergeProperties(string mergeTypeCode, bool source, Fio fio,
            bool readOnly, bool notExists, IEnumerable<ContactPerson> contactPersons)
        {
            // Keys are field codes, and the last argument of each CreateItem is the caption shown
            // for that field.
            Dictionary<string, IMergeItem> mergeProperties = new Dictionary<string, IMergeItem>();

            // Only client-to-client and request-to-client merges are supported; any other code
            // throws NotSupportedException.
            if (mergeTypeCode == "RequestClient" || mergeTypeCode == "ClientClient")
            {
                // The name is the only field filled from the arguments here, and its item type is
                // inferred from fio. Every other field gets a null value, so each call below must
                // give its type argument explicitly, since a bare null carries no type.
                mergeProperties.Add("Fio", MergeHelper.CreateItem(fio, readOnly, notExists, source, "Имя"));
                mergeProperties.Add("Birthday", MergeHelper.CreateItem<string>(null, readOnly, notExists, source, "Дата рождения"));
                mergeProperties.Add("LivingPlace", MergeHelper.CreateItem<Address>(null, readOnly, notExists, source, "Место проживания"));
                mergeProperties.Add("RegistryAddress", MergeHelper.CreateItem<Address>(null, readOnly, notExists, source, "Адрес регистрации"));
                mergeProperties.Add("PassportType", MergeHelper.CreateItem<string>(null, readOnly, notExists, source, "Тип паспорта"));
                mergeProperties.Add("PassportSeries", MergeHelper.CreateItem<string>(null, readOnly, notExists, source, "Серия паспорта"));
                mergeProperties.Add("PassportNumber", MergeHelper.CreateItem<string>(null, readOnly, notExists, source, "Номер паспорта"));
                mergeProperties.Add("PassportIssueDate", MergeHelper.CreateItem<string>(null, readOnly, notExists, source, "Дата выдачи паспорта"));
                mergeProperties.Add("PassportIssuePlace", MergeHelper.CreateItem<string>(null, readOnly, notExists, source, "Место выдачи паспорта"));
                mergeProperties.Add("PassportIssuePlaceNo", MergeHelper.CreateItem<string>(null, readOnly, notExists, source, "Код подразделения паспорта"));
                mergeProperties.Add("PassportBirthPlace", MergeHelper.CreateItem<string>(null, readOnly, notExists, source, "Место рождения"));
                mergeProperties.Add("PassportExpirationDate", MergeHelper.CreateItem<string>(null, readOnly, notExists, source, "Дата окончания паспорта"));
                mergeProperties.Add("PassportCitizenship", MergeHelper.CreateItem<string>(null, readOnly, notExists, source, "Гражданство"));
                mergeProperties.Add("Email", MergeHelper.CreateItem<string>(null, readOnly, notExists, source, "Электронная почта"));
                mergeProperties.Add("DriverLicence", MergeHelper.CreateItem<DriverLicence>(null, readOnly, notExists, source, "Водительское удостоверение"));
                mergeProperties.Add("JobPlace", MergeHelper.CreateItem<JobPlace>(null, readOnly, notExists, source, "Место работы"));

                // Null and empty contact lists both become a null value, so "no contacts" has a
                // single form when sides are compared.
                List<ContactPerson> contactPersonsLst = contactPersons?.ToList();
                // The wrapper is created only for a non-empty list, and it holds the materialized
                // list rather than the original enumerable.
                ContactPersons contactPersonsInput = contactPersonsLst != null && contactPersonsLst.Count > 0
                    ? new ContactPersons
                    {
                        List = contactPersonsLst
                    }
                    : null;

                // Unlike the fields above, this item's type is inferred from contactPersonsInput,
                // so it stays ContactPersons even when the value is null.
                mergeProperties.Add("ContactPersons", MergeHelper.CreateItem(contactPersonsInput, readOnly,
                    notExists, source, "Контактные лица"));
            }
            else
            {
                // Thrown before anything is returned, so an unknown code never yields a partly
                // filled dictionary.
                throw new NotSupportedException();
            }

            return mergeProperties;
        }

        /// <summary>
        /// Writes the given merge fields to the client's event feed as one JSON change-history
        /// entry within the caller's transaction.
        /// </summary>
        public static void SendPropertiesChangedEvent(this ClientInfo instance,
            IEnumerable<KeyValuePair<string, IMergeItem>> mergeData, [NotNull] IDbTransaction transaction)
        {
            // Used as an extension method, so a null receiver would otherwise fail later, at
            // ItemID, with a less clear error.
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }
            // The NotNull attribute is only an annotation, so this runtime check is still needed
            // before the event is written.
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }

            // Null merge entries are dropped; if nothing remains, no event is written.
            List<IMergeItem> changedData = mergeData?.Select(p => p.Value)?.NotNull()?.ToList();
            if (changedData == null || changedData.Count <= 0)
            {
                return;
            }

            // формируем данные события
            ChangesHistoryItemMessage messageObject = new ChangesHistoryItemMessage
            {
                Message = "",
                Changes = changedData.Select(mi => new FieldChange
                {
                    FiledGroupName = "",
                    FiledName = mi.Name,
                    OldValue = mi.Source?.Serialize() ?? "",
                    NewValue = mi.Target?.Serialize() ?? "",
                    OldShortValue = MergeItemStringPresentersFactory.Instance.GetStringRepresentation(mi.Source),
                    NewShortValue = MergeItemStringPresentersFactory.Instance.GetStringRepresentation(mi.Target),
                }).ToList()
            };

            // Each item's Source becomes the old value and its Target the new value. A null side
            // serializes to an empty string, while its short text still comes from the presenter
            // factory. The whole change list travels as this single JSON string.
            string messageText = messageObject.Serialize();

            // Set through the out parameter of AddEvent and read only when AddEvent returns null.
            Exception extWEx = null;
            // AddEvent returning null is failure; its own exception is rethrown when given,
            // otherwise a generic message is used.
            if (EventsFactory.AddEvent(0, BaseObjectTypes.Client, instance.ItemID,
                    EventSlaveObjectType.JSonChangesHistoryItem, "",
                    ClientSession.Instance.CurrentUserId, ClientSession.Instance.CurrentUserName ?? "",
                    "изменение полей формы", messageText, DateTime.Now, out extWEx, false, transaction) == null)
            {
                throw extWEx ?? new SimpleErrorMessageException("ошибка добавления события в ленту");
            }
        }

    }
}
