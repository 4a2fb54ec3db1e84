/*
 * Turns phone call records into everything the telephony screens display: view and edit DTOs, the
 * list filter, table columns and rows, and side blocks that load later. GetColumns declares column
 * ids that RenderTableRow reuses cell by cell, and DefaultSortColumn points at the time column
 * among them. GetAsyncBlockInfo routes a block code to a loaded builder. That builder first builds
 * an empty skeleton of groups, then finds each group by its code and fills it through
 * FillContractGroup and FillRequestGroup, which apply read and add permissions.
 * GetModuleTableDtoForTableId and GetFilterForTableId together serve the nearby-calls table.
 */
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Command;
using DRADELIN.Base.Modules.DtoFactory.Classes.FieldsView;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Strategy;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.Telephony.Extensions;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.Utils;
using DRADELIN.Phone;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DRADELIN.Base.CallAnalysis;
using DRADELIN.Base.Filials;
using DRADELIN.Controls;
using DRADELIN.Base.Classes;

namespace DRADELIN.Base.Modules.DtoFactory.Telephony
{
    /// <summary>
    /// Telephony overrides of BaseDtoFactory. It holds no fields, so each call builds its DTOs only
    /// from its arguments and from item factories it creates on the spot.
    /// </summary>
    public class TelephonyDtoFactory: BaseDtoFactory
    {
        /// <summary>
        /// Picks the DTO class from the requested view type and hands it the call together with the
        /// user profile. A null item returns null before any other work. Otherwise the item is cast
        /// to PhoneCall with as, and that result goes to the constructor.
        /// </summary>
        public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName, Dictionary<string, string> filter, IBaseObject item
            , Users.Dto.UserProfileDto userProfile)
        {
            if (item == null)
                return null;

            BaseObjectViewDto result = null;
            var typedObject = item as PhoneCall;
            switch (dtoViewType)
            {
                case DtoObjectViewType.ContexView:

                    result = new ContextViewTelephonyDto(typedObject, userProfile);
                    break;

                case DtoObjectViewType.PrimaryView:

                    result = new PrimaryTelephonyDto(typedObject, userProfile);
                    break;

                case DtoObjectViewType.LiteView:
                    result = new LiteViewTelephonyDto(typedObject, userProfile);
                    break;

                case DtoObjectViewType.PrimaryEdit:

                    result = new EditTelephonyDto(typedObject, userProfile);
                    break;
                default:
                    // A view type without a case here throws, and the message names both the view
                    // type and the item's object type.
                    throw new NotImplementedException($"В фабрике не реализовано получение {dtoViewType} для {item.BaseObjectType}");
            }
            return result;
        }

        /// <summary>
        /// Starts from the base filter and appends the telephony fields to its PrimaryFields in the
        /// order written below, so moving a block of statements moves the field in the list. Each
        /// combobox and the subject list offer "-1" as the "doesn't matter" choice and default to
        /// it.
        /// </summary>
        public override FilterDto GetFilter(Dictionary<string, string> currentValues, List<FilialSimpleDTO> currentFilials
            , List<CompanySimpleDTO> currentCompanies)
        {
            var result = base.GetFilter(currentValues, currentFilials, currentCompanies);
            FilterFieldDto filterField = null;
            FilterFieldDto filterOddField = null;
            filterField = GetUserFilialsField("ddlFilial", currentFilials, currentValues, true, false, false);
            result.PrimaryFields.Add(filterField);

            filterField = new FilterFieldDto { FieldTitle = "Дата", FieldId = "subField-dateCallsBegin-dateCallsEnd" };
            filterField.SubItems = new List<FilterFieldDto>();
            // The container goes into PrimaryFields before its children exist. Because the same
            // SubItems list object is shared, the begin and end sub-fields added below still
            // appear in the result.
            result.PrimaryFields.Add(filterField);

            // The start and end date sub-fields both begin disabled. The start defaults to an
            // empty string and the end to "-1".
            filterOddField = new FilterFieldDto { FieldTitle = "начала", FieldId = "dateCallsBegin", Disabled = true , FieldType = FilterFieldTypes.Date, DefaultValue = ""};
            filterField.SubItems.Add(filterOddField);

            filterOddField = new FilterFieldDto { FieldTitle = "окончания", FieldId = "dateCallsEnd", Disabled = true, FieldType = FilterFieldTypes.Date, DefaultValue = "-1" };
            filterField.SubItems.Add(filterOddField);


            // Call direction: 1 selects incoming calls, 2 selects outgoing calls, and "-1" leaves
            // direction open.
            filterField = new FilterFieldDto { FieldTitle = "Направление вызова", FieldType = FilterFieldTypes.Combobox
                , FieldId = "ddlCallsDirection", Values = new List<FilterFieldValueDto>()};
            filterField.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });
            filterField.Values.Add(new FilterFieldValueDto { Value = "1", Title = "Входящий вызов" });
            filterField.Values.Add(new FilterFieldValueDto { Value = "2", Title = "Исходящий вызов" });
            filterField.DefaultValue = "-1";
            result.PrimaryFields.Add(filterField);

            // Connection status offers six codes: successful connection (1), short, standard and
            // long calls (2 to 4), missed (5) and failed to reach (6).
            filterField = new FilterFieldDto { FieldTitle = "Статус соединения", FieldType = FilterFieldTypes.Combobox
                , FieldId = "ddlConnectionStatus", Values = new List<FilterFieldValueDto>()};
            filterField.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });
            filterField.Values.Add(new FilterFieldValueDto { Value = "1", Title = "Успешное соединение" });
            filterField.Values.Add(new FilterFieldValueDto { Value = "2", Title = "Короткий звонок" });
            filterField.Values.Add(new FilterFieldValueDto { Value = "3", Title = "Стандартный звонок" });
            filterField.Values.Add(new FilterFieldValueDto { Value = "4", Title = "Длительный звонок" });
            filterField.Values.Add(new FilterFieldValueDto { Value = "5", Title = "Пропущенный звонок" });
            filterField.Values.Add(new FilterFieldValueDto { Value = "6", Title = "Недозвон" });
            filterField.DefaultValue = "-1";
            result.PrimaryFields.Add(filterField);

            // Missed-call follow-up: nobody called back (1), the client called back (2), an
            // employee called back within 20 minutes (3), or an employee called back after a
            // longer delay (4).
            filterField = new FilterFieldDto { FieldTitle = "Статус пропущенных", FieldType = FilterFieldTypes.Combobox
                , FieldId = "ddlMissedCallStatus", Values = new List<FilterFieldValueDto>()};
            filterField.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });
            filterField.Values.Add(new FilterFieldValueDto { Value = "1", Title = "Никто не перезвонил" });
            filterField.Values.Add(new FilterFieldValueDto { Value = "2", Title = "Клиент перезвонил" });
            filterField.Values.Add(new FilterFieldValueDto { Value = "3", Title = "Сотрудник перезвон 20 мин" });
            filterField.Values.Add(new FilterFieldValueDto { Value = "4", Title = "Сотрудник долгий перезвон" });
            filterField.DefaultValue = "-1";
            result.PrimaryFields.Add(filterField);

            // Processing status: 1 keeps the calls that were handled, 2 keeps the ones that were
            // not.
            filterField = new FilterFieldDto { FieldTitle = "Статус обработки", FieldType = FilterFieldTypes.Combobox
                , FieldId = "dllProcessingStatus", Values = new List<FilterFieldValueDto>() };
            filterField.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });
            filterField.Values.Add(new FilterFieldValueDto { Value = "1", Title = "Обработанные вызовы" });
            filterField.Values.Add(new FilterFieldValueDto { Value = "2", Title = "Не обработанные вызовы" });
            filterField.DefaultValue = "-1";
            result.PrimaryFields.Add(filterField);

            // Moderation check: 1 keeps unchecked calls, 2 keeps checked ones. Each row shows the
            // same ModeratorFlag as Да/Нет.
            filterField = new FilterFieldDto { FieldTitle = "Статус проверки", FieldType = FilterFieldTypes.Combobox
                , FieldId = "ddlModeratorFlag", Values = new List<FilterFieldValueDto>() };
            filterField.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });
            filterField.Values.Add(new FilterFieldValueDto { Value = "1", Title = "Не проверено" });
            filterField.Values.Add(new FilterFieldValueDto { Value = "2", Title = "Проверено" });
            filterField.DefaultValue = "-1";
            result.PrimaryFields.Add(filterField);

            // Call subject is a checked list, so several subjects can be ticked. Each value is the
            // CallSubject member cast to long and written as a decimal string, and its title comes
            // from ToBaseViewRepresentation, so codes and labels follow the enum. A new subject
            // still has to be added here by hand.
            filterField = new FilterFieldDto { FieldTitle = "Предмет разговора", FieldType = FilterFieldTypes.CheckedList
                , FieldId = "callSubjectCombo", Values = new List<FilterFieldValueDto>() };
            filterField.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });
            filterField.Values.Add(new FilterFieldValueDto { Value = $"{(long)CallSubject.AgentsCall}"
                , Title = CallSubject.AgentsCall.ToBaseViewRepresentation() });
            filterField.Values.Add(new FilterFieldValueDto { Value = $"{(long)CallSubject.Buyout}"
                , Title = CallSubject.Buyout.ToBaseViewRepresentation() });
            filterField.Values.Add(new FilterFieldValueDto { Value = $"{(long)CallSubject.Buy}"
                , Title = CallSubject.Buy.ToBaseViewRepresentation() });
            filterField.Values.Add(new FilterFieldValueDto { Value = $"{(long)CallSubject.CallingDebtors}"
                , Title = CallSubject.CallingDebtors.ToBaseViewRepresentation() });
            filterField.Values.Add(new FilterFieldValueDto { Value = $"{(long)CallSubject.Commission}"
                , Title = CallSubject.Commission.ToBaseViewRepresentation() });
            filterField.Values.Add(new FilterFieldValueDto { Value = $"{(long)CallSubject.Common}"
                , Title = CallSubject.Common.ToBaseViewRepresentation() });
            filterField.Values.Add(new FilterFieldValueDto { Value = $"{(long)CallSubject.Consultation}"
                , Title = CallSubject.Consultation.ToBaseViewRepresentation() });
            filterField.Values.Add(new FilterFieldValueDto { Value = $"{(long)CallSubject.EmployeesCall}"
                , Title = CallSubject.EmployeesCall.ToBaseViewRepresentation() });
            filterField.Values.Add(new FilterFieldValueDto { Value = $"{(long)CallSubject.Loan}"
                , Title = CallSubject.Loan.ToBaseViewRepresentation() });
            filterField.Values.Add(new FilterFieldValueDto { Value = $"{(long)CallSubject.Rectification}"
                , Title = CallSubject.Rectification.ToBaseViewRepresentation() });
            filterField.DefaultValue = "-1";
            result.PrimaryFields.Add(filterField);

            // Two user pickers come from the same helper: the employee on the call and the
            // employee who handled it. They differ only in field id and title.
            filterField = GetUserMultySelect("ddlUsers", "Сотрудник", BaseObjectTypes.Request, currentValues);
            result.PrimaryFields.Add(filterField);


            filterField = GetUserMultySelect("ddlUsersHandlers", "Звонок обработал", BaseObjectTypes.Request, currentValues);
            result.PrimaryFields.Add(filterField);

            // The AI-processed checkbox starts unchecked, with default "0".
            filterField = new FilterFieldDto { FieldTitle = "Обработано ИИ", FieldType = FilterFieldTypes.CheckBox, FieldId = "chbAIProcessed" };
            filterField.DefaultValue = "0";
            result.PrimaryFields.Add(filterField);

            // The flags, legal status and loyalty level pickers come from base helpers and are
            // keyed to BaseObjectTypes.Request as passed here.
            filterField = GetFlagsMultySelect("ddlFlags", "Флаги", BaseObjectTypes.Request, currentValues, false);
            result.PrimaryFields.Add(filterField);

            filterField = GetClientLegalTypeMultySelect("ddlClientLegalType", "Юридический статус", BaseObjectTypes.Request, currentValues);
            result.PrimaryFields.Add(filterField);

            filterField = GetClientLoyaltyStatusMultySelect("ddlClientLoyaltyStatus", "Уровень лояльности", BaseObjectTypes.Request, currentValues);
            result.PrimaryFields.Add(filterField);

            return result;
        }

        /// <summary>
        /// Default sort is the time column, newest first. The id is the one the time column carries
        /// in GetColumns.
        /// </summary>
        public override string DefaultSortColumn => "875D1CCC-F7A6-4388-BAC6-1714C5D526CA";
        public override Tortalor.Aquilon2.Core.SortModes DefaultSortDirection => Tortalor.Aquilon2.Core.SortModes.DESC;

        /// <summary>
        /// Declares each column by fixed id, title, width, a flag and a data field name. Every id
        /// here reappears as a ColumnId in RenderTableRow, so adding or changing a column means
        /// editing both places. Entries with an empty field name are cells that RenderTableRow
        /// composes itself, such as the play, direction icon, phone and flags cells. Two columns
        /// share the title Номер: the first holds the record id, the second the external phone
        /// number.
        /// </summary>
        public override List<ColumnSettings> GetColumns()
        {
            return new List<ColumnSettings>
            {
                new ColumnSettings("0347AB88-B5F0-44CB-8250-BF4E43810823", "Play", 40, true, ""),
                new ColumnSettings("4ea83e02-7562-4b3f-8464-ec48913b3bdd", "Номер", 80, false, "Id") { IsUsage = false },
                new ColumnSettings("30A0C75B-76A0-4B71-9ED6-B39F62C44EA2", "Направление", 40, true, ""),
                new ColumnSettings("5D403CD4-04DF-473E-9C9B-5E6131BA32F7", "Номер линии", 180, false, "") { IsUsage = false },
                new ColumnSettings("36d0737a-9765-4666-b139-73646a854646", "Название линии", 180, false, "") { IsUsage = false },
                new ColumnSettings("363C612B-4DA2-4264-B679-63973299535F", "Филиал", 180, false, "FilialName"),
                new ColumnSettings("875D1CCC-F7A6-4388-BAC6-1714C5D526CA", "Время", 143, true, "CreatedDateTimeDt"),
                new ColumnSettings("70760D67-3689-4189-A6E4-B1539BCD923E", "Длительность", 121, true, "TalkDurationRedundancy"),
                new ColumnSettings("3E3E7170-40DC-46C1-95DD-B83B2CCB15D8", "Сотрудник", 150, false, "UserName"),
                new ColumnSettings("E2E60460-0932-480C-B29E-16A593F5591C", "Контакт", 240, true, "ClientName"),
                new ColumnSettings("B67B3AA5-EF9F-49EA-8481-2248F5B20C02", "Номер", 110, true, ""),
                new ColumnSettings("693072F1-31C7-4B28-B84C-411E806F28BC", "Звонок обработал", 150, false, "CallCompletionUserName") { IsUsage = false },
                new ColumnSettings("F1932740-1821-41E3-B135-F2D80526B677", "Предмет разговора", 240, true, "CallSubjectStr"),
                new ColumnSettings("1775a5ce-54d7-4b7d-853e-5a1cac72c348", "Результат разговора", 240, true, ""),
                new ColumnSettings("1F56C2F5-0784-41F3-82FE-9F40172E9378", "Проверено", 110, false, "ModeratorFlag"),
                new ColumnSettings("CDBDDD24-E432-4555-A5E6-C7E3666411EE", "Комментарий модератора", 240, false, "ModeratorComment"),
                new ColumnSettings("BE7D1890-7123-4A14-AABF-198193553A9B", "Флаги", 70, false, ""),
                new ColumnSettings("D38C02E5-18CE-4040-B55F-169D2DE28637", "Юридический статус", 150, false, "ClientLegalStatusInt") { IsUsage = false },
                new ColumnSettings("9933929D-EE53-4926-839F-8C8622DCB4EE", "Уровень лояльности", 180, false, "ClientLoyaltyStatusInt") { IsUsage = false },
            };
        }

        /// <summary>
        /// Builds one table row for a call. It emits cells in the same order and with the same ids
        /// as GetColumns, and it gives the play cell an empty string. The out parameter is filled
        /// by RenderFlags with the flags it rendered for the current user.
        /// </summary>
        public override TableRowDto RenderTableRow(Tortalor.Aquilon2.Core.User currentUser, UserRoles.RoleModuleSettings.CommonPermitionLevels personalDataAccessLevel
            , IBaseObject obj, out IEnumerable<Flags.FlagInfo> userFlags)
        {
            var typedObj = obj as PhoneCall;

            var result = new TableRowDto();
            result.Id = typedObj.Id;
            result.Title = typedObj.BaseObjectName;
            result.Cells = new List<TableCellDto>();
            TableCellDto cell = null;
            cell = new TableCellDto { ColumnId = "0347AB88-B5F0-44CB-8250-BF4E43810823", CellType = TableCellTypes.Text, Value = "" };
            result.Cells.Add(cell);

            cell = new TableCellDto { ColumnId = "4ea83e02-7562-4b3f-8464-ec48913b3bdd", CellType = TableCellTypes.Id, Value = typedObj.Id.ToString() };
            result.Cells.Add(cell);

            // The icon name is "arrow_" followed by the call's combined direction-and-status code.
            cell = new TableCellDto { ColumnId = "30A0C75B-76A0-4B71-9ED6-B39F62C44EA2", CellType = TableCellTypes.Icon
                , Value = $"arrow_{typedObj.GetDirectionAndStatusCode()}" };
            // Missed calls are tinted by what happened afterwards. If CallbackCode is above zero,
            // the tint is magenta when LongestRecallFlag is set and aqua otherwise. If
            // CallbackCode is not above zero, the tint is chartreuse when ReconnectCode is above
            // zero and pink otherwise. Example: CallbackCode 0 with ReconnectCode 7 gives
            // chartreuse. Unreachable clients get black, and every other status keeps the default
            // background.
            if (typedObj?.ConnectionStatus == CallConnectionStatus.MissedCall)
            {
                cell.BackColor = ColorUtils.ConvertColorToHex(typedObj.CallbackCode > 0 ? typedObj.LongestRecallFlag ? Color.Magenta : Color.Aqua
                    : typedObj.ReconnectCode > 0 ? Color.Chartreuse : Color.Pink);
            }
            else if (typedObj?.ConnectionStatus == CallConnectionStatus.ClientUnavailable)
            {
                cell.BackColor = ColorUtils.ConvertColorToHex(Color.Black);
            }
            result.Cells.Add(cell);

            cell = new TableCellDto
            {
                ColumnId = "5D403CD4-04DF-473E-9C9B-5E6131BA32F7",
                CellType = TableCellTypes.Text,
                Value = typedObj.LineNumberStr
            };
            result.Cells.Add(cell);

            cell = new TableCellDto
            {
                ColumnId = "36d0737a-9765-4666-b139-73646a854646",
                CellType = TableCellTypes.Text,
                Value = typedObj.LineNumberStr
            };
            result.Cells.Add(cell);

            cell = new TableCellDto { ColumnId = "363C612B-4DA2-4264-B679-63973299535F", CellType = TableCellTypes.Text, Value = typedObj.FilialName };
            result.Cells.Add(cell);

            // A null creation time renders as an empty string. Otherwise the time shows as
            // day.month.year with a 24-hour clock and seconds.
            cell = new TableCellDto { ColumnId = "875D1CCC-F7A6-4388-BAC6-1714C5D526CA", CellType = TableCellTypes.Text
                , Value = typedObj.CreatedDateTime?.ToString("dd.MM.yyyy HH:mm:ss") ?? "" };
            result.Cells.Add(cell);

            // The verbatim interpolated string with escaped colons prints the talk duration as
            // hours:minutes:seconds. For example, one hour, five minutes and three seconds prints
            // as 1:05:03.
            cell = new TableCellDto { ColumnId = "70760D67-3689-4189-A6E4-B1539BCD923E", CellType = TableCellTypes.Text
                , Value = $@"{typedObj.TalkDuration:h\:mm\:ss}" };
            result.Cells.Add(cell);

            cell = new TableCellDto { ColumnId = "3E3E7170-40DC-46C1-95DD-B83B2CCB15D8", CellType = TableCellTypes.Text, Value = typedObj.UserName };
            result.Cells.Add(cell);

            // ClientName falls back to an empty string. UserName above is passed through as it is.
            cell = new TableCellDto { ColumnId = "E2E60460-0932-480C-B29E-16A593F5591C", CellType = TableCellTypes.Text, Value = typedObj.ClientName??"" };
            result.Cells.Add(cell);

            cell = new TableCellDto { ColumnId = "B67B3AA5-EF9F-49EA-8481-2248F5B20C02", CellType = TableCellTypes.Text };
            // The external number comes back as a tuple whose second item marks an international
            // number. A null tuple gives International false, because ?. yields null and null ==
            // true is false. The first part is passed through ToClearingNumber, and RenderPhone
            // then renders the result according to the personal-data access level.
            var externalNumber = typedObj.GetExternalNumber();
            var phoneInfo = new PhoneInfo
            {
                OriginalPhone = externalNumber.ToClearingNumber(""),
                International = externalNumber?.Item2 == true
            };
            cell.Value = RenderPhone(personalDataAccessLevel, phoneInfo);
            result.Cells.Add(cell);

            cell = new TableCellDto { ColumnId = "693072F1-31C7-4B28-B84C-411E806F28BC", CellType = TableCellTypes.Text, Value = typedObj.CallCompletionUserName };
            result.Cells.Add(cell);

            cell = new TableCellDto { ColumnId = "F1932740-1821-41E3-B135-F2D80526B677", CellType = TableCellTypes.Text
                , Value = typedObj.CallSubjectStr };
            result.Cells.Add(cell);

            cell = new TableCellDto { ColumnId = "1775a5ce-54d7-4b7d-853e-5a1cac72c348", CellType = TableCellTypes.Text, Value = typedObj.Comment };
            result.Cells.Add(cell);

            // The moderation state shows as Да or Нет, which mean yes and no.
            cell = new TableCellDto { ColumnId = "1F56C2F5-0784-41F3-82FE-9F40172E9378", CellType = TableCellTypes.Text, Value = typedObj.ModeratorFlag ? "Да" : "Нет" };
            result.Cells.Add(cell);

            cell = new TableCellDto { ColumnId = "CDBDDD24-E432-4555-A5E6-C7E3666411EE", CellType = TableCellTypes.Text, Value = typedObj.ModeratorComment };
            result.Cells.Add(cell);

            // Flags render through the shared helper, which also fills this method's out
            // parameter.
            cell = new TableCellDto { CellType = TableCellTypes.Flags, ColumnId = "BE7D1890-7123-4A14-AABF-198193553A9B" };
            cell.Value = RenderFlags(currentUser, "BusinessTasksModule", typedObj.Flags, out userFlags);
            result.Cells.Add(cell);

            // The legal status and loyalty cells show the readable form from
            // ToBaseViewRepresentation. Their columns in GetColumns name the integer fields
            // ClientLegalStatusInt and ClientLoyaltyStatusInt.
            cell = new TableCellDto
            {
                ColumnId = "D38C02E5-18CE-4040-B55F-169D2DE28637",
                CellType = TableCellTypes.Text,
                Value = typedObj.ClientLegalStatus.ToBaseViewRepresentation()
            };
            result.Cells.Add(cell);

            cell = new TableCellDto
            {
                ColumnId = "9933929D-EE53-4926-839F-8C8622DCB4EE",
                CellType = TableCellTypes.Text,
                Value = typedObj.ClientLoyaltyStatus.ToBaseViewRepresentation()
            };
            result.Cells.Add(cell);

            return result;
        }

        #region Блоки асинхронной подгрузки

        /// <summary>
        /// Entry point for blocks loaded later. The block code picks the loaded builder, and the
        /// object's BaseObjectId is used as the call id. An unknown code throws, and the message
        /// includes the code.
        /// </summary>
        public override AsyncBlockDto GetAsyncBlockInfo(IBaseObject primaryObject, string blockCode, Users.Dto.UserProfileDto userProfile
            , Dictionary<string, string> filter)
        {
            switch (blockCode)
            {
                case "AdditionalInfo":
                    return GetLoadedCallAdditionalInfoBlock(primaryObject.BaseObjectId, userProfile);
                case "AdditionalInfoAtEdit":
                    return GetLoadedCallAdditionalInfoAtEditBlock(primaryObject.BaseObjectId, userProfile);
                default:
                    throw new NotImplementedException("Не реализовано получение блока " + blockCode);
            }
        }

        /// <summary>
        /// Builds the unloaded skeleton of the view block: DataLoaded is false and the three groups
        /// are empty. GetLoadedCallAdditionalInfoBlock finds these groups again by the codes
        /// CallAnalysis, Contract and Request, so those codes must match in both methods.
        /// </summary>
        public AsyncBlockDto GetCallAdditionalInfoBlock(long callId)
        {
            var result = new AsyncBlockDto
            {
                Code = "AdditionalInfo",
                DataLoaded = false,
                LinkedObjectId = callId,
                LinkedObjectType = BaseObjectTypes.Call,
                Groups = new List<GroupViewDto>()
            };

            var group = new GroupViewDto
            {
                Title = "Анализ звонка с помощью ИИ",
                Code = "CallAnalysis"
            };
            result.Groups.Add(group);

            group = new GroupViewDto
            {
                Title = "Связанный договор",
                Code = "Contract"
            };
            result.Groups.Add(group);

            group = new GroupViewDto
            {
                Title = "Заявка",
                Code = "Request"
            };
            result.Groups.Add(group);

            return result;
        }

        /// <summary>
        /// Reloads the call by id, rebuilds the skeleton from the loaded call's Id and fills each
        /// group in place. The block is marked loaded even when a group ends up with only an
        /// empty-reason text.
        /// </summary>
        public AsyncBlockDto GetLoadedCallAdditionalInfoBlock(long callId, UserProfileDto userProfile)
        {
            var loadedPhoneCall = new PhoneCallsItemsFactory().GetById(callId, null);
            var result = GetCallAdditionalInfoBlock(loadedPhoneCall.Id);
            result.DataLoaded = true;

            // The analysis group gets three fields only when an analysis exists for this call.
            // Otherwise it carries the text "Анализ не проводился", meaning no analysis was made.
            var group = result.Groups.FirstOrDefault(x => x.Code == "CallAnalysis");
            var callAnalysis = new CallAnalysisFactory().GetByCallId(loadedPhoneCall.Id);
            if (callAnalysis != null)
            {
                group.LinkedBaseObject = new BaseObjectProxy(callAnalysis);
                // Sale and conflict probability use the same percent and colour helpers, each with
                // its own numeric answer and text detail. The colour helper receives false for
                // sale and true for conflict.
                var field = new FieldViewDto { Code = "SellProbability", Title = "Вероятность продаж", Value = DRADELIN.Base.CallAnalysis.Utils.GetPositivePercent(callAnalysis.QuestionNumeric1), Detailing = callAnalysis.Question4, FieldType = ViewFieldTypes.SimpleWithTextDetail, SystemColor = DRADELIN.Base.CallAnalysis.Utils.GetHighlightColorForGui3(callAnalysis.QuestionNumeric1, false) };
                group.Fields.Add(field);
                field = new FieldViewDto { Code = "ConflictProbability", Title = "Вероятность конфликта", Value = DRADELIN.Base.CallAnalysis.Utils.GetPositivePercent(callAnalysis.QuestionNumeric9), Detailing = callAnalysis.Question20, FieldType = ViewFieldTypes.SimpleWithTextDetail, SystemColor = DRADELIN.Base.CallAnalysis.Utils.GetHighlightColorForGui3(callAnalysis.QuestionNumeric9, true) };
                group.Fields.Add(field);
                // The conversation leader depends only on QuestionNumeric7. Zero means the client
                // led, shown in red. Any other value means the operator led, shown as info.
                field = new FieldViewDto { Code = "Leader", Title = "Лидер разговора", Value = callAnalysis.QuestionNumeric7 == 0 ? "Клиент" : "Оператор", Detailing = callAnalysis.Question19, FieldType = ViewFieldTypes.SimpleWithTextDetail, SystemColor = callAnalysis.QuestionNumeric7 == 0 ? DataValueTypes.Red : DataValueTypes.Info };
                group.Fields.Add(field);
            }
            else
            {
                group.FieldsEmptyReason = "Анализ не проводился";
            }

            // In the view block, addCommand is false, so no add-link command is offered. The
            // contract and request come straight from the call's own properties.
            group = result.Groups.FirstOrDefault(x => x.Code == "Contract");
            FillContractGroup(ref group, loadedPhoneCall.Contract, userProfile, false);

            group = result.Groups.FirstOrDefault(x => x.Code == "Request");
            FillRequestGroup(ref group, loadedPhoneCall.Request, userProfile, false);

            return result;
        }

        /// <summary>
        /// Edit-mode skeleton. It has the same shape as the view block but no AI analysis group.
        /// </summary>
        public AsyncBlockDto GetCallAdditionalInfoAtEditBlock(long callId)
        {
            var result = new AsyncBlockDto
            {
                Code = "AdditionalInfoAtEdit",
                DataLoaded = false,
                LinkedObjectId = callId,
                LinkedObjectType = BaseObjectTypes.Call,
                Groups = new List<GroupViewDto>()
            };

            var group = new GroupViewDto
            {
                Title = "Связанный договор",
                Code = "Contract"
            };
            result.Groups.Add(group);

            group = new GroupViewDto
            {
                Title = "Заявка",
                Code = "Request"
            };
            result.Groups.Add(group);

            return result;
        }

        /// <summary>
        /// Edit-mode filler. If the call has a request or contract code above zero, only its own
        /// linked objects are used, each one only when its own code is positive. If both codes are
        /// zero, it falls back to the client's last request and contract from StrategyHelper and
        /// loads each by id when that id is positive. Example: RequestCode 12 with ContractCode 0
        /// yields the call's request, no contract, and no fallback.
        /// </summary>
        public AsyncBlockDto GetLoadedCallAdditionalInfoAtEditBlock(long callId, UserProfileDto userProfile)
        {
            var loadedPhoneCall = new PhoneCallsItemsFactory().GetById(callId, null);
            var result = GetCallAdditionalInfoAtEditBlock(loadedPhoneCall.Id);
            result.DataLoaded = true;

            var group = result.Groups.FirstOrDefault(x => x.Code == "Contract");
            DRADELIN.Base.Requests.Request request = null;
            BaseDogovor contract = null;
            if (loadedPhoneCall.RequestCode > 0 || loadedPhoneCall.ContractCode > 0)
            {
                request = loadedPhoneCall.RequestCode > 0 ? loadedPhoneCall.Request : null;
                contract = loadedPhoneCall.ContractCode > 0 ? loadedPhoneCall.Contract : null;
            }
            else
            {
                var lastRequestAndContract = StrategyHelper.Instance.ClientStrategyLastRequestAndContract(loadedPhoneCall.ClientCode);
                request = lastRequestAndContract.Item1 > 0 ? new RequestItemsFactory().GetById(lastRequestAndContract.Item1, null) : null;
                contract = lastRequestAndContract.Item2 > 0 ? new ContractItemsFactory().GetById(lastRequestAndContract.Item2, null) : null;
            }
            
            // Here addCommand is true, so users allowed to add contracts or requests also get an
            // add-link command on the matching group.
            FillContractGroup(ref group, contract, userProfile, true);

            group = result.Groups.FirstOrDefault(x => x.Code == "Request");
            FillRequestGroup(ref group, request, userProfile, true);

            return result;
        }

        /// <summary>
        /// Fills a contract group. A readable contract sets the title with the contract number, a
        /// link to the contract and fields from StrategyHelper. An unreadable one marks the group
        /// access-denied, and a null one leaves a "not found" reason. The add command is decided
        /// separately, so it can appear on an empty or denied group whenever addCommand is set and
        /// the user may add contracts.
        /// </summary>
        private void FillContractGroup(ref GroupViewDto group, BaseDogovor contract, UserProfileDto userProfile, bool addCommand)
        {
            string addDenialReason;
            if (contract != null)
            {
                string readDenialReason;
                if (AccessFactory.ReadyToRead(userProfile.UserModuleManager, contract, null, DateTime.Now, out readDenialReason))
                {
                    group.Title = $"Договор {contract.StringNumber}";
                    group.LinkedBaseObject = new BaseObjectProxy(contract);
                    group.Fields = StrategyHelper.Instance.GetFieldViewDtoForContractInTelephony(contract);
                }
                else
                {
                    group.AccessDenied = true;
                    group.FieldsEmptyReason = "Доступ ограничен";
                }
            }
            else
            {
                group.FieldsEmptyReason = "Договор не найден";
            }

            if (addCommand && AccessFactory.ReadyToAdd(userProfile.UserModuleManager, BaseObjectTypes.Contract, null, DateTime.Now, out addDenialReason))
            {
                var command = new FieldViewCommand
                {
                    BaseObjectType = BaseObjectTypes.Contract,
                    CommandType = CommandTypes.AddLinkToObject,
                    Title = "Добавить договор"
                };
                group.Command = command;
            }
        }

        /// <summary>
        /// Works like FillContractGroup, but for requests. A readable request gets four fields:
        /// current stage, time in work with its start time, deal sum, and responsible managers.
        /// </summary>
        private void FillRequestGroup(ref GroupViewDto group, DRADELIN.Base.Requests.Request request, UserProfileDto userProfile, bool addCommand)
        {
            FieldViewDto field;
            string addDenialReason;
            if (request != null)
            {
                string readDenialReason;
                if (AccessFactory.ReadyToRead(userProfile.UserModuleManager, request, null, DateTime.Now, out readDenialReason))
                {
                    group.Title = $"Заявка {request.ItemID}";
                    group.LinkedBaseObject = new BaseObjectProxy(request);
                    // The stage text starts as "неизвестно", meaning unknown. It is replaced only
                    // when the aggregated security status string is not null or empty.
                    field = new FieldViewDto { Code = "SecurityStatus", Title = "Текущий этап", Value = "неизвестно" };
                    if (!String.IsNullOrEmpty(request.AggregatedSecurityStatusString))
                    {
                        field.Value = request.AggregatedSecurityStatusString;
                    }
                    group.Fields.Add(field);
                    field = new FieldViewDto { Code = "WorkingTime", Title = "Время в работе", Value = request.WorkingTimeString };
                    // The detailing shows the first manager activity time, in
                    // Config.DefaultDateFormat and in parentheses, after the working time.
                    field.Detailing = $@"(c {request.FirstManagerActivityTime.ToString(Config.DefaultDateFormat)})";
                    group.Fields.Add(field);
                    field = new FieldViewDto { Code = "DealSum", Title = "Сумма сделки", Value = CommonTools.FormatSumm(request.DealSum, null) };
                    group.Fields.Add(field);
                    field = new FieldViewDto { Code = "ResponsibleManager", Title = "Ответственный", Value = request.GetResponsibleManagersFio() };
                    group.Fields.Add(field);
                }
                else
                {
                    group.AccessDenied = true;
                    group.FieldsEmptyReason = "Доступ ограничен";
                }
            }
            else
            {
                group.FieldsEmptyReason = "Заявка не найдена";
            }

            if (addCommand && AccessFactory.ReadyToAdd(userProfile.UserModuleManager, BaseObjectTypes.Request, null, DateTime.Now, out addDenialReason))
            {
                var command = new FieldViewCommand
                {
                    BaseObjectType = BaseObjectTypes.Request,
                    CommandType = CommandTypes.AddLinkToObject,
                    Title = "Добавить заявку"
                };
                group.Command = command;
            }
        }

        #endregion
        #region Получение DTO для таблицы

        /// <summary>
        /// Only the nearby-calls table id is recognised. That table shows five of the GetColumns
        /// columns (direction, time, duration, employee, subject), sorted by time with the newest
        /// first. Any other id returns null.
        /// </summary>
        public override ModuleTableDto GetModuleTableDtoForTableId(string tableId)
        {
            if (tableId == "closeCalls_TelephonyModule")
            {
                return InitTableForModuleId("TelephonyModule"
                    , new List<string>()
                    {
                        "30A0C75B-76A0-4B71-9ED6-B39F62C44EA2",
                        "875D1CCC-F7A6-4388-BAC6-1714C5D526CA",
                        "70760D67-3689-4189-A6E4-B1539BCD923E",
                        "3E3E7170-40DC-46C1-95DD-B83B2CCB15D8",
                        "F1932740-1821-41E3-B135-F2D80526B677"
                    }, tableId, "Ближайшие звонки"
                    , "875D1CCC-F7A6-4388-BAC6-1714C5D526CA", Tortalor.Aquilon2.Core.SortModes.DESC);
            }
            return null;
        }

        /// <summary>
        /// Works together with GetModuleTableDtoForTableId. For the nearby-calls table it loads the
        /// call by baseObjectId and returns a filter for calls with the same external number,
        /// sorted by time descending. It also hands back through getItemsfactory the factory that
        /// built the filter. Any other id returns null and leaves the factory null.
        /// </summary>
        public override object GetFilterForTableId(string tableId, long baseObjectId, List<long> aviableUserFilials, long currentUserFilial
            , List<long> aviableUserCompanies, long currentUserId, List<string> currentUserRoles, Dictionary<string, string> filter
            , out IBaseObjectFactory getItemsfactory)
        {
            getItemsfactory = null;
            if (tableId == "closeCalls_TelephonyModule")
            {
                getItemsfactory = new PhoneCallsItemsFactory();
                var call = ((PhoneCallsItemsFactory)getItemsfactory).GetById(baseObjectId, null);
                // The window runs from seven days before to seven days after the call's day, both
                // counted from midnight. For example, a call at 15:30 on the 10th covers the 3rd
                // at 00:00 to the 17th at 00:00. A call with no creation time is centred on the
                // current day.
                var viewDate = call.CreatedDateTime ?? DateTime.Now;
                return ((PhoneCallsItemsFactory)getItemsfactory).GetFilterForItemsForClientOrNumber(null, call.GetExternalNumber().ToClearingNumber(""), "CreatedDateTimeDt", Tortalor.Aquilon2.Core.SortModes.DESC, viewDate.Date.AddDays(-7), viewDate.Date.AddDays(7), true, 50, null);
            }
            return null;
        }
        #endregion

    }
}
