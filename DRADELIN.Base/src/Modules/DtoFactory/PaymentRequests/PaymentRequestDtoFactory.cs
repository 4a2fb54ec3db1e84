/*
 * Supplies the payment-request list and its views. GetDtoObject maps a requested view type to one
 * of three PaymentRequest DTO classes. GetFilter extends the base filter set with filial, company,
 * flag, approval, payment-state, category, transfer-type, request-type, planned-date and
 * own-request fields. GetColumns and RenderTableRow describe the grid. Each cell in RenderTableRow
 * carries the same column id string that GetColumns declares, and cells are added in column order.
 * A column that is added, removed or renamed must therefore change in both methods, and also in
 * DefaultSortColumn if it is the planned-date column.
 */
using System;
using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.PaymentRequests;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Money;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.Utils;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.Security;

namespace DRADELIN.Base.Modules.DtoFactory.PaymentRequests
{
    /// <summary>
    /// Payment-request variant of BaseDtoFactory. It declares no fields, so every call builds its
    /// result anew from its arguments and from lookups on other factories.
    /// </summary>
    class PaymentRequestDtoFactory : BaseDtoFactory
    {
        /// <summary>
        /// Метод возвращает Dto-объект представления модели BaseObject для объекта
        /// DRADELIN.Base.PaymentRequests.PaymentRequest
        /// </summary>
        /// <param name="dtoViewType">Тип Dto-объекта</param>
        public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName,
            Dictionary<string, string> filter, IBaseObject item, Users.Dto.UserProfileDto userProfile)
        {
            // A null item yields null without building any view, so callers must handle a null
            // result.
            if (item == null)
                return null;

            BaseObjectViewDto result = null;
            // The as cast gives null for an item that is not a PaymentRequest, and that null is
            // then passed to whichever DTO constructor the switch chooses.
            PaymentRequest paymentRequest = item as PaymentRequest;
            
            // Only the context, primary and lite view types are handled. Any other view type
            // leaves result null, and the method returns null.
            switch (dtoViewType)
            {
                case DtoObjectViewType.ContexView:
                    result = new ContextViewPaymentRequestDto(paymentRequest, userProfile);
                    break;
                case DtoObjectViewType.PrimaryView:
                    result = new PrimaryPaymentRequestDto(paymentRequest, userProfile);
                    break;
                case DtoObjectViewType.LiteView:
                    result = new LiteViewPaymentRequestDto(paymentRequest, userProfile);
                    break;
            }
            return result;
        }
        /// <summary>
        /// Возвращает перечень фильтров для таблицы
        /// </summary>
        public override FilterDto GetFilter(Dictionary<string, string> currentValues, List<Filials.FilialSimpleDTO> currentFilials, List<Companies.CompanySimpleDTO> currentCompanies)
        {

            // Starts from the base factory's filter and appends this module's fields to its
            // PrimaryFields, in the order they are added here.
            FilterDto result = base.GetFilter(currentValues, currentFilials, currentCompanies);

            FilterFieldDto userFilialField = null;
            FilterFieldDto fieldComposite = null;

            #region Основные фильтры

            // The single variable userFilialField is reused for every field. Each block assigns a
            // field and adds it to PrimaryFields before the variable is reassigned.
            userFilialField = GetUserFilialsField("ddlMoneyMoveFilials", currentFilials, currentValues, true, 
                false, false);
            result.PrimaryFields.Add(userFilialField);

            // The company choices come only from the currentCompanies list passed in by the
            // caller; unlike the filial field, currentValues is not passed here.
            userFilialField = GetCompanyComboBox("ddlMoneyMoveCompany", "Компания", currentCompanies);
            result.PrimaryFields.Add(userFilialField);

            //  Флаги
            userFilialField = GetFlagsMultySelect("ddlFlags", "Флаги", BaseObjectTypes.PaymentRequest, currentValues, false);
            result.PrimaryFields.Add(userFilialField);

            //  Статус утверждения
            userFilialField = new FilterFieldDto();
            userFilialField.FieldTitle = "Статус утверждения";
            userFilialField.FieldType = FilterFieldTypes.CheckedList;
            userFilialField.FieldId = "ddlSecurityStatement";
            userFilialField.Values = new List<FilterFieldValueDto>();
            // Each list field starts with a "-1" entry titled as not important, and its
            // DefaultValue is also "-1", so that entry is the initial choice; the real options
            // follow it.
            userFilialField.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });

            // Approval options come from the system-wide security statements, one option per
            // statement, in the order the collection yields them.
            IEnumerable<SecurityStatementDTO> securityStatements = DRADELIN.Base.Security.Config.SystemSecurityStatements;
            foreach (SecurityStatementDTO item in securityStatements)
            {
                // A null Code is replaced with an empty string, so Value is never null.
                userFilialField.Values.Add(new FilterFieldValueDto { Value = item.Code ?? "", Title = item.Title });
            }
            userFilialField.DefaultValue = "-1";
            result.PrimaryFields.Add(userFilialField);

            //  Статус оплаты
            userFilialField = new FilterFieldDto();
            userFilialField.FieldTitle = "Статус оплаты";
            userFilialField.FieldType = FilterFieldTypes.CheckedList;
            userFilialField.FieldId = "ddlCalulationState";
            userFilialField.Values = new List<FilterFieldValueDto>();
            userFilialField.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });
            // The payment-state options are four PaymentResultStates values, each sent as its
            // integer formatted as a string. Each is titled with the same
            // PaymentResultToBaseViewRepresentation(false) text that RenderTableRow shows in the
            // status cell, so filter labels match the grid text.
            userFilialField.Values.Add(new FilterFieldValueDto
            {
                Value = String.Format("{0}", (int)PaymentResultStates.NotPayd),
                Title = PaymentResultStates.NotPayd.PaymentResultToBaseViewRepresentation(false)
            });
            userFilialField.Values.Add(new FilterFieldValueDto
            {
                Value = String.Format("{0}", (int)PaymentResultStates.PartPayd),
                Title = PaymentResultStates.PartPayd.PaymentResultToBaseViewRepresentation(false)
            });
            userFilialField.Values.Add(new FilterFieldValueDto
            {
                Value = String.Format("{0}", (int)PaymentResultStates.Payd),
                Title = PaymentResultStates.Payd.PaymentResultToBaseViewRepresentation(false)
            });
            userFilialField.Values.Add(new FilterFieldValueDto
            {
                Value = String.Format("{0}", (int)PaymentResultStates.Over),
                Title = PaymentResultStates.Over.PaymentResultToBaseViewRepresentation(false)
            });
            userFilialField.DefaultValue = "-1";
            result.PrimaryFields.Add(userFilialField);

            //  Категория оплаты
            userFilialField = new FilterFieldDto();
            userFilialField.FieldTitle = "Категория оплаты";
            userFilialField.FieldType = FilterFieldTypes.CheckedList;
            userFilialField.FieldId = "ddlCategories";
            userFilialField.Values = new List<FilterFieldValueDto>();
            userFilialField.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });
            
            // Categories are taken from CategoriesFactory as a sorted list. Each ItemID becomes an
            // option value; for example, an ItemID of 12 becomes "12".
            IEnumerable<FinCategory> categories = CategoriesFactory.GetSortedCategoryList(true, false, true);
            foreach (FinCategory item in categories)
            {
                userFilialField.Values.Add(new FilterFieldValueDto
                {
                    Value = String.Format("{0}", item.ItemID),
                    Title = item.Title
                });
            }
            userFilialField.DefaultValue = "-1";
            result.PrimaryFields.Add(userFilialField);

            //  Тип ДС
            userFilialField = new FilterFieldDto();
            userFilialField.FieldTitle = "Тип оплаты";
            // This field is a Combobox, unlike the approval, payment-state and category fields,
            // which are CheckedList fields.
            userFilialField.FieldType = FilterFieldTypes.Combobox;
            userFilialField.FieldId = "ddlMoneyTransferTypes";
            userFilialField.Values = new List<FilterFieldValueDto>();
            userFilialField.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });
            // The options are five MoneyTransferTypes values sent as integer strings. Their titles
            // use ToBaseViewRepresentation, the same text the transfer-type cell shows in
            // RenderTableRow.
            userFilialField.Values.Add(new FilterFieldValueDto { Value = String.Format("{0}", (int)MoneyTransferTypes.None),
                Title = MoneyTransferTypes.None.ToBaseViewRepresentation() });
            userFilialField.Values.Add(new FilterFieldValueDto { Value = String.Format("{0}", (int)MoneyTransferTypes.Cash),
                Title = MoneyTransferTypes.Cash.ToBaseViewRepresentation() });
            userFilialField.Values.Add(new FilterFieldValueDto { Value = String.Format("{0}", (int)MoneyTransferTypes.Bank),
                Title = MoneyTransferTypes.Bank.ToBaseViewRepresentation() });
            userFilialField.Values.Add(new FilterFieldValueDto { Value = String.Format("{0}", (int)MoneyTransferTypes.EMoney),
                Title = MoneyTransferTypes.EMoney.ToBaseViewRepresentation() });
            userFilialField.Values.Add(new FilterFieldValueDto { Value = String.Format("{0}", (int)MoneyTransferTypes.PreAuthorization),
                Title = MoneyTransferTypes.PreAuthorization.ToBaseViewRepresentation() });
            userFilialField.DefaultValue = "-1";
            result.PrimaryFields.Add(userFilialField);

            //  Тип заявки
            userFilialField = new FilterFieldDto();
            userFilialField.FieldTitle = "Тип заявки";
            userFilialField.FieldType = FilterFieldTypes.Combobox;
            userFilialField.FieldId = "ddlTypePaymentRequest";
            userFilialField.Values = new List<FilterFieldValueDto>();
            userFilialField.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });
            // Request-type values are the fixed literals "1" and "2" rather than enum values, so
            // any code that reads this filter must use the same codes.
            userFilialField.Values.Add(new FilterFieldValueDto { Value = "1", Title = "Регулярная" });
            userFilialField.Values.Add(new FilterFieldValueDto { Value = "2", Title = "Разовая" });
            userFilialField.DefaultValue = "-1";
            result.PrimaryFields.Add(userFilialField);

            //  Составное поле
            userFilialField = new FilterFieldDto();
            // The planned-date field sets no FieldType and only groups the two date sub-fields.
            // Its FieldId joins the subField prefix with the two sub-field ids.
            userFilialField.FieldTitle = "Дата.План";
            userFilialField.FieldId = "subField-dateMoneyMoveBegin-dateMoneyMoveEnd";
            userFilialField.SubItems = new List<FilterFieldDto>();
            // The field is added to PrimaryFields before its sub-fields are filled. This works
            // because SubItems is a List object the added field already references, so the later
            // Adds appear in it.
            result.PrimaryFields.Add(userFilialField);

            //  Поля составного фильтра
            fieldComposite = new FilterFieldDto();
            fieldComposite.FieldTitle = "с";
            fieldComposite.FieldId = "dateMoneyMoveBegin";
            // Both date bounds start disabled, with an empty default value.
            fieldComposite.Disabled = true;
            fieldComposite.FieldType = FilterFieldTypes.Date;
            fieldComposite.DefaultValue = "";
            userFilialField.SubItems.Add(fieldComposite);

            fieldComposite = new FilterFieldDto();
            fieldComposite.FieldTitle = "по";
            fieldComposite.FieldId = "dateMoneyMoveEnd";
            fieldComposite.Disabled = true;
            fieldComposite.FieldType = FilterFieldTypes.Date;
            fieldComposite.DefaultValue = "";
            userFilialField.SubItems.Add(fieldComposite);

            #region Только мои
            userFilialField = new FilterFieldDto();
            userFilialField.FieldTitle = "Только мои заявки";
            userFilialField.FieldType = FilterFieldTypes.CheckBox;
            userFilialField.FieldId = "chbOnlyUserRequests";
            // The own-requests checkbox defaults to "0", not the "-1" used by the list fields.
            userFilialField.DefaultValue = "0";
            result.PrimaryFields.Add(userFilialField);
            #endregion

            #endregion
            return result;
        }
        public override string DefaultSortColumn
        {
            // This id must match a column declared in GetColumns. Here it is the Дата.План column,
            // so with the DESC direction below the table is sorted by planned date, latest first.
            get { return "D8FB02FD-8234-4080-A309-338CD197B1D1"; }
        }
        public override SortModes DefaultSortDirection
        {
            get
            { return SortModes.DESC; }
        }
        public override List<ColumnSettings> GetColumns()
        {
            // Declares seventeen columns, and each id is reused as the ColumnId of the cell
            // RenderTableRow builds for it. The Филиал, Компания and Время создания columns are
            // created with IsUsage set to false.
            List<ColumnSettings> result = new List<ColumnSettings>
            {
                new ColumnSettings("6E7FD4AD-152D-47A5-A825-FF9B5D384169", "Номер", 70, false, "Id"),
                new ColumnSettings("bb1d2e51-6c1b-41ff-8635-7a6570bd04ed", "Филиал", 120, true, "") { IsUsage = false },
                new ColumnSettings("61266990-8090-4c63-a609-56ee50b80af4", "Компания", 150, true, "") { IsUsage = false },
                new ColumnSettings("D8FB02FD-8234-4080-A309-338CD197B1D1", "Дата.План", 120, true, "factCreationDate"),
                new ColumnSettings("18C233E4-6CCB-4A84-8C77-6080657CC9EC", "Время создания", 130, false, "creationtime") { IsUsage = false },
                new ColumnSettings("3B0AA542-3F18-4CF2-BAA7-5B5DE70E250E", "Категория", 200, true, "objectid_1"),
                new ColumnSettings("394BC83A-BF7B-413A-BC91-938A12ED60E6", "Подкатегория", 200, true, "subCategory"),
                new ColumnSettings("ead047f4-7243-4e28-ae39-063fcd632e2e", "Сумма", 100, false, "floatSumm"),
                new ColumnSettings("91f8c865-7d98-42b4-8161-39e684868453", "Тип оплаты", 120, true, "TransferMoneyType"),
                new ColumnSettings("FE7E013C-5F98-4E75-8213-619152822E30", "Статус оплаты", 120, true, "calculationState"),
                new ColumnSettings("513D7E0D-1D40-499C-8A29-D1200CB38355", "Оплачено", 120, true, "paydSum"),
                new ColumnSettings("18A065A0-3907-431F-9F8B-19A7B55D275A", "Сотрудник", 150, true, "ownername"),
                new ColumnSettings("CE96A2BC-4E08-4EEB-B66B-79BADE0FD12A", "Основание", 250, true, ""),
                new ColumnSettings("f8a76a61-541b-459c-9e2c-8fc55c7e9f1e", "Утверждение", 120, true, "AggregatedSecurityStatusCode"),
                new ColumnSettings("779dd035-26f6-4a17-b966-d3f60c90f94a", "Утвердил", 150, true, ""),
                new ColumnSettings("3B1C72BA-46D0-4814-9C50-2CABE9F3B752", "Объект 1", 230, true, "dogovorStringNumber"),
                new ColumnSettings("4E487CE8-8F0D-48C5-B669-807ECEC83A70", "Флаги", 70, false, "")
            };

            return result;
        }
        /// <summary>
        /// Возвращает строку таблицы TableRowDto
        /// </summary>
        public override TableRowDto RenderTableRow(User currentUser, UserRoles.RoleModuleSettings.CommonPermitionLevels personalDataAccessLevel,
            IBaseObject obj, out IEnumerable<DRADELIN.Base.Flags.FlagInfo> userFlags)
        {
            // obj is expected to be a PaymentRequest. Any other type gives null here, and the
            // property reads in the initializer below then throw NullReferenceException.
            PaymentRequest paymentRequest = obj as PaymentRequest;

            // The row Id and Title come from the request's Id and BaseObjectName. Cells are
            // appended below in the same order as the columns in GetColumns.
            TableRowDto result = new TableRowDto
            {
                Id = paymentRequest.Id,
                Title = paymentRequest.BaseObjectName,
                Cells = new List<TableCellDto>()
            };

            TableCellDto cell = null;

            //  Номер
            cell = new TableCellDto();
            cell.ColumnId = "6E7FD4AD-152D-47A5-A825-FF9B5D384169";
            cell.CellType = TableCellTypes.Id;
            cell.Value = paymentRequest.Number;
            result.Cells.Add(cell);

            //  Филиал
            cell = new TableCellDto();
            cell.ColumnId = "bb1d2e51-6c1b-41ff-8635-7a6570bd04ed";
            cell.CellType = TableCellTypes.Text;
            // The filial and company cells hold titles looked up by the request's FilialId and
            // CompanyId, not the ids themselves.
            cell.Value = Filials.FilialsFactory.GetFilialTitleFromBuffer(paymentRequest.FilialId);
            result.Cells.Add(cell);

            //  Компания
            cell = new TableCellDto();
            cell.ColumnId = "61266990-8090-4c63-a609-56ee50b80af4";
            cell.CellType = TableCellTypes.Text;
            cell.Value = Companies.CompaniesFactory.GetCompanyShortTitleById(paymentRequest.CompanyId);
            result.Cells.Add(cell);

            //  Дата платежа
            cell = new TableCellDto();
            cell.ColumnId = "D8FB02FD-8234-4080-A309-338CD197B1D1";
            cell.CellType = TableCellTypes.Text;
            // The planned date and the creation time both go through GetSmartYearTimeString, so
            // the two date columns share one format.
            cell.Value = CommonTools.GetSmartYearTimeString(paymentRequest.AccountingDate);
            result.Cells.Add(cell);

            //  Дата создания
            cell = new TableCellDto();
            cell.ColumnId = "18C233E4-6CCB-4A84-8C77-6080657CC9EC";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.GetSmartYearTimeString(paymentRequest.CreationTime);
            result.Cells.Add(cell);

            //  Категория оплаты
            cell = new TableCellDto();
            cell.ColumnId = "3B0AA542-3F18-4CF2-BAA7-5B5DE70E250E";
            cell.CellType = TableCellTypes.Text;
            cell.Value = paymentRequest.CategoryTitle;
            result.Cells.Add(cell);

            //  Подкатегория
            cell = new TableCellDto();
            cell.ColumnId = "394BC83A-BF7B-413A-BC91-938A12ED60E6";
            cell.CellType = TableCellTypes.Text;
            cell.Value = paymentRequest.SubCategory;
            result.Cells.Add(cell);

            //  Сумма
            cell = new TableCellDto();
            cell.ColumnId = "ead047f4-7243-4e28-ae39-063fcd632e2e";
            cell.CellType = TableCellTypes.Text;
            // Sum here and PaydSum in the Оплачено cell both use FormatSumm, so the two amount
            // columns are formatted alike.
            cell.Value = paymentRequest.Sum.FormatSumm();
            result.Cells.Add(cell);

            //  Тип оплаты
            cell = new TableCellDto();
            cell.ColumnId = "91f8c865-7d98-42b4-8161-39e684868453";
            cell.CellType = TableCellTypes.Text;
            cell.Value = paymentRequest.TransferMoneyType.ToBaseViewRepresentation();
            result.Cells.Add(cell);

            //  Статус оплаты
            cell = new TableCellDto();
            cell.ColumnId = "FE7E013C-5F98-4E75-8213-619152822E30";
            cell.CellType = TableCellTypes.Text;
            cell.Value = paymentRequest.PaymentResultState.PaymentResultToBaseViewRepresentation(false);
            // Besides its text, the payment-state cell gets a background colour derived from the
            // same state and converted to a hex string.
            cell.BackColor = paymentRequest.PaymentResultState.PaymentResultToBaseColorRepresentation().ConvertColorToHex();
            result.Cells.Add(cell);

            //  Оплачено
            cell = new TableCellDto();
            cell.ColumnId = "513D7E0D-1D40-499C-8A29-D1200CB38355";
            cell.CellType = TableCellTypes.Text;
            cell.Value = paymentRequest.PaydSum.FormatSumm();
            result.Cells.Add(cell);

            //  Сотрудник
            cell = new TableCellDto();
            cell.ColumnId = "18A065A0-3907-431F-9F8B-19A7B55D275A";
            cell.CellType = TableCellTypes.Text;
            cell.Value = paymentRequest.OwnerTitle;
            result.Cells.Add(cell);

            //  Основание
            cell = new TableCellDto();
            cell.ColumnId = "CE96A2BC-4E08-4EEB-B66B-79BADE0FD12A";
            cell.CellType = TableCellTypes.Text;
            cell.Value = paymentRequest.MoneyDescription;
            result.Cells.Add(cell);

            //  Статус утверждения
            cell = new TableCellDto();
            cell.ColumnId = "f8a76a61-541b-459c-9e2c-8fc55c7e9f1e";
            cell.CellType = TableCellTypes.Text;
            // The approval column shows the request's aggregated approval status.
            cell.Value = paymentRequest.AggregatedSecurityStatusString;
            result.Cells.Add(cell);

            //  Утвердил
            cell = new TableCellDto();
            cell.ColumnId = "779dd035-26f6-4a17-b966-d3f60c90f94a";
            cell.CellType = TableCellTypes.Text;
            // Shows the name of the author of the last security step, next to the aggregated
            // approval status in the previous cell.
            cell.Value = paymentRequest.LastSecurityStepAuthorName;
            result.Cells.Add(cell);

            //  Объект 1
            cell = new TableCellDto();
            cell.ColumnId = "3B1C72BA-46D0-4814-9C50-2CABE9F3B752";
            cell.CellType = TableCellTypes.Text;
            // The Объект 1 column shows the name of the request's first slave object.
            cell.Value = paymentRequest.FirstSlaveObjectName;
            result.Cells.Add(cell);


            //  Флаги
            cell = new TableCellDto();
            cell.CellType = TableCellTypes.Flags;
            cell.ColumnId = "4E487CE8-8F0D-48C5-B669-807ECEC83A70";
            // RenderFlags returns the cell value and also fills the out parameter userFlags. This
            // is the only assignment of userFlags in the method, and C# requires it before the
            // method returns.
            cell.Value = RenderFlags(currentUser, "BusinessTasksModule", paymentRequest.Flags, out userFlags);
            result.Cells.Add(cell);

            return result;
        }
    }
}
