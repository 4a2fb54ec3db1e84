/*
 * Builds the pieces of the operation list screen on top of the base DTO factory: a DTO for one
 * operation in a chosen view, the filter panel, the table's column set with its default sort, and
 * one table row per operation. GetColumns and RenderTableRow are tied together by column id
 * strings. Each cell carries the id of the column it fills, and DefaultSortColumn names one of
 * those ids. GetFilter starts from the base filter and appends its own fields. It draws option
 * lists from the OperationTypes enum, the static SourcesManager buffer, strategy contract types
 * and the current project type. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortalor.Aquilon2.Core;
using LANBEREX.Fields;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Operations.View;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Strategy;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Companies;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using OBBELOR.Libs;
using System.Drawing;

using DRADELIN.Base.Contracts;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Money;

using System.Xml.Serialization;
using System.Xml.Schema;

namespace DRADELIN.Base.Modules.DtoFactory.Operations
{
    /// <summary>
    /// Operation-specific overrides of BaseDtoFactory. Every method reads its inputs and static
    /// config afresh and returns newly built DTOs.
    /// </summary>
    public class OperationDtoFactory : BaseDtoFactory
    {
        #region Overrides of BaseDtoFactory
        /// <summary>
        /// Получение конкретного объекта в заданной форме
        /// </summary>
        public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName, Dictionary<string, string> filter, IBaseObject item, UserProfileDto userProfile)
        {
            // A null item yields null before the view type is looked at.
            if (item == null) return null;

            BaseObjectViewDto dto = null;
            // The as-cast gives null when item is not an Operation, and that null is handed to
            // whichever DTO constructor is chosen below.
            Operation op = item as Operation;

            // Only ContexView, PrimaryView and LiteView build a DTO. Any other view type leaves
            // dto null, so the caller gets null. customViewName and filter are not read here.
            switch (dtoViewType)
            {
                case DtoObjectViewType.ContexView:
                    dto = new ContextViewOperationDto(op, userProfile);
                    break;

                case  DtoObjectViewType.PrimaryView:
                    dto = new PrimaryOperationDto(op, userProfile);
                    break;

                case  DtoObjectViewType.LiteView:
                    dto = new LiteViewOperationDto(op, userProfile);
                    break;
            }

            return dto;
        }

        public override FilterDto GetFilter(Dictionary<string, string> currentValues, List<FilialSimpleDTO> currentFilials, List<CompanySimpleDTO> currentCompanies)
        {
            // The base filter comes first, so its fields stay ahead of the operation-specific
            // ones. Every field below is appended to PrimaryFields in the order written, and that
            // order is the order the panel lists them.
            FilterDto filterDto = base.GetFilter(currentValues, currentFilials, currentCompanies);

            // One variable is reused for every field. Each block assigns a new instance before
            // adding it, so fields already added are not changed by later blocks.
            FilterFieldDto field = null;

            #region Подразделения
            // Filial picker built by the base helper from currentFilials and currentValues under
            // the id ddlOperationsFilials; the three boolean flags are passed through as written.
            field = GetUserFilialsField("ddlOperationsFilials", currentFilials, currentValues, true, false, true);
            filterDto.PrimaryFields.Add(field);
            #endregion

            #region Компания
            // Company combo built from currentCompanies by the base helper.
            field = GetCompanyComboBox("ddlOperationsCompany", "Компания", currentCompanies);
            filterDto.PrimaryFields.Add(field);
            #endregion

            #region Даты Операции
            //Учетная дата с по
            field = new FilterFieldDto();
            // This parent field only groups two date subfields. Its FieldId joins the prefix
            // subField with both child ids, dateOperationsBegin and dateOperationsEnd, using
            // hyphens.
            field.FieldTitle = "Дата создания";
            field.FieldId = "subField-dateOperationsBegin-dateOperationsEnd";
            field.SubItems = new List<FilterFieldDto>();
            // The parent is added before its subitems. The list holds the same object, so the two
            // dates added afterwards still appear under it.
            filterDto.PrimaryFields.Add(field);

            var subField = new FilterFieldDto();
            subField.FieldTitle = "Учетная дата с";
            subField.FieldId = "dateOperationsBegin";
            // Both date subfields start disabled with an empty default value.
            subField.Disabled = true;
            subField.FieldType = FilterFieldTypes.Date;
            subField.DefaultValue = "";
            field.SubItems.Add(subField);

            subField = new FilterFieldDto();
            subField.FieldTitle = "по";
            subField.FieldId = "dateOperationsEnd";
            subField.Disabled = true;
            subField.FieldType = FilterFieldTypes.Date;
            subField.DefaultValue = "";
            field.SubItems.Add(subField);
            #endregion

            #region Тип операции
            field = new FilterFieldDto();
            field.FieldTitle = "Тип операции";
            field.FieldId = "ddlOperationTypes";
            field.FieldType = FilterFieldTypes.Combobox;
            // The first option, value -1, is also the default set after the loop, so the combo
            // opens on it rather than on a concrete operation type.
            field.Values = new List<FilterFieldValueDto>();
            field.Values.Add(new FilterFieldValueDto()
            {
                Title = "Неважно",
                Value = "-1"
            });

            // Each OperationTypes member except None, KomissionCanceled and KomissionClose becomes
            // an option, in the order Enum.GetValues returns. The value is the member's numeric
            // value as decimal text, so a member equal to 7 gives "7". The title comes from
            // ToBaseViewRepresentation.
            foreach (OperationTypes opType in Enum.GetValues(typeof(OperationTypes)).Cast<OperationTypes>())
            {
                switch (opType)
                {
                    case OperationTypes.None:
                    case OperationTypes.KomissionCanceled:
                    case OperationTypes.KomissionClose:
                        break;
                    default:
                        field.Values.Add(new FilterFieldValueDto()
                        {
                            Title = opType.ToBaseViewRepresentation(),
                            Value = string.Format("{0}", (long)opType)
                        });
                        break;
                }
            }


            field.DefaultValue = "-1";
            filterDto.PrimaryFields.Add(field);
            #endregion

            #region Источник ПКО
            field = new FilterFieldDto();
            field.FieldTitle = "Источник";
            field.FieldId = "ddlSources";
            field.FieldType = FilterFieldTypes.Combobox;
            field.Values = new List<FilterFieldValueDto>();
            field.Values.Add(new FilterFieldValueDto()
            {
                Title = "Неважно",
                Value = "-1"
            });

            // Only sources that are neither blocked nor marked HideInFilters are listed, in the
            // buffer's enumeration order. Each option's value is the source Code as text, and the
            // default -1 entry stays first.
            foreach (var item in SourcesManager.SourcesBuffer.Values.Where(x => !x.IsBlocked).ToList().Where(x => !x.HideInFilters).ToList())
            {
                field.Values.Add(new FilterFieldValueDto()
                {
                    Title = item.Title,
                    Value = item.Code.ToString()
                });
            }
            field.DefaultValue = "-1";
            filterDto.PrimaryFields.Add(field);
            #endregion

            #region Направление операции (приход или расход)
            // The direction, legal status and loyalty fields come from base helpers keyed by
            // BaseObjectTypes.Operation and seeded from currentValues.
            field = GetPayDirectionCombo("ddlPayDirection", "Направление", BaseObjectTypes.Operation, currentValues);
            filterDto.PrimaryFields.Add(field);
            #endregion

            #region Группа - Статус клиена
            //Юр статус
            field = GetClientLegalTypeMultySelect("ddlClientLegalType", "Юридический статус", BaseObjectTypes.Operation, currentValues);
            filterDto.PrimaryFields.Add(field);

            //Статус лояльности
            field = GetClientLoyaltyStatusMultySelect("ddlContractsCountType", "Уровень лояльности", BaseObjectTypes.Operation, currentValues);
            filterDto.PrimaryFields.Add(field);
            #endregion

            #region Тип пакета
            // A CheckedList with a leading -1 entry. Unlike the combos and the contract family
            // list, it sets no DefaultValue.
            field = new FilterFieldDto();
            field.FieldTitle = "Пакет документов";
            field.FieldType = FilterFieldTypes.CheckedList;
            field.FieldId = "ddlContractsType";
            field.Values = new List<FilterFieldValueDto>();
            field.Values.Add(new FilterFieldValueDto()
            {
                Value = "-1",
                Title = "Неважно"
            });

            // One entry per document pack from the strategy helper. A null Alias becomes an empty
            // string value, while Title is used as is.
            foreach (DocumentsPack type in StrategyHelper.Instance.GetContractTypes(true))
            {
                field.Values.Add(new FilterFieldValueDto()
                {
                    Value = type.Alias ?? "",
                    Title = type.Title
                });
            }
            filterDto.PrimaryFields.Add(field);
            #endregion

            #region Тип договора
            field = new FilterFieldDto();
            field.FieldTitle = "Тип договора";
            field.FieldType = FilterFieldTypes.CheckedList;
            field.FieldId = "ddlContractFamilyTypes";
            field.Values = new List<FilterFieldValueDto>();
            field.Values.Add(new FilterFieldValueDto()
            {
                Value = "-1",
                Title = "Неважно"
            });

            // Family options depend on the running project type. Zalsatro offers only Lease.
            // XLombard offers Loan, PlainLeasing, Commission, Lease, Purchase and Sale. Any other
            // type leaves only the -1 entry. Values are the DogovorFamily members cast to long and
            // written as decimal text.
            switch (Config.CurrentProjectType)
            {
                case ProjectType.Zalsatro:
                    {
                        field.Values.Add(new FilterFieldValueDto()
                        {
                            Value = ((long)DogovorFamily.Lease).ToString(),
                            Title = DogovorFamily.Lease.ToBaseViewRepresentation()
                        });
                        break;
                    }

                case ProjectType.XLombard:
                    {
                        field.Values.Add(new FilterFieldValueDto()
                        {
                            Value = ((long)DogovorFamily.Loan).ToString(),
                            Title = DogovorFamily.Loan.ToBaseViewRepresentation()
                        });

                        field.Values.Add(new FilterFieldValueDto()
                        {
                            Value = ((long)DogovorFamily.PlainLeasing).ToString(),
                            Title = DogovorFamily.PlainLeasing.ToBaseViewRepresentation()
                        });

                        field.Values.Add(new FilterFieldValueDto()
                        {
                            Value = ((long)DogovorFamily.Commission).ToString(),
                            Title = DogovorFamily.Commission.ToBaseViewRepresentation()
                        });

                        field.Values.Add(new FilterFieldValueDto()
                        {
                            Value = ((long)DogovorFamily.Lease).ToString(),
                            Title = DogovorFamily.Lease.ToBaseViewRepresentation()
                        });

                        field.Values.Add(new FilterFieldValueDto()
                        {
                            Value = ((long)DogovorFamily.Purchase).ToString(),
                            Title = DogovorFamily.Purchase.ToBaseViewRepresentation()
                        });

                        field.Values.Add(new FilterFieldValueDto()
                        {
                            Value = ((long)DogovorFamily.Sale).ToString(),
                            Title = DogovorFamily.Sale.ToBaseViewRepresentation()
                        });
                        break;
                    }
            }
            // The default -1 points at the leading entry, which is present for every project type.
            field.DefaultValue = "-1";
            filterDto.PrimaryFields.Add(field);
            #endregion

            #region Группа - Текущая операционная смена
            // Two checkboxes close the panel. Both are off by default with the value "0".
            field = new FilterFieldDto();
            field.FieldTitle = "Текущая операционная смена";
            field.FieldType = FilterFieldTypes.CheckBox;
            field.FieldId = "chbCurrentOperationExchange";
            field.DefaultValue = "0";
            filterDto.PrimaryFields.Add(field);
            #endregion

            field = new FilterFieldDto();
            field.FieldTitle = "Только платежные операции";
            field.FieldType = FilterFieldTypes.CheckBox;
            field.FieldId = "chbOnlyPaymentOperations";
            field.DefaultValue = "0";
            filterDto.PrimaryFields.Add(field);
            return filterDto;
        }

       /// <summary>
       /// Sorts by the id of the accounting date column defined in GetColumns. If that column's id
       /// changes there, this string must change with it.
       /// </summary>
       public override string DefaultSortColumn
        {
            get
            {
                return "2CBB2F96-B0BF-4266-B6A0-D70D743841B6"; // operationDate
            }
        }

        /// <summary>
        /// Descending, so the latest accounting dates come first unless the user sorts otherwise.
        /// </summary>
        public override SortModes DefaultSortDirection
        {
            get
            {
                return SortModes.DESC;
            }
        }

        /// <summary>
        /// Each ColumnSettings gets a column id, a caption, two further values as written, and a
        /// fifth argument holding either a field name or an SQL expression. Several columns also
        /// set IsUsage to false. Every fixed id here must match a ColumnId written by
        /// RenderTableRow.
        /// </summary>
        public override List<ColumnSettings> GetColumns()
        {
            // Поступление and Списание both include the Internal direction, so an internal
            // operation of 500 shows 500 in both columns; RenderTableRow applies the same rule.
            // The Сумма expression keeps summ for direction 1 and negates it for any other
            // direction. К оплате, Основание and Комментарий pass an empty expression.
            var columns = new List<ColumnSettings>()
            {
                new ColumnSettings("20DFF3C6-36DD-48A1-9097-24091A6EB936", "Номер", 70, true, "Id"),
                new ColumnSettings("b4276218-61cd-458d-b48f-ea34d48aedf4", "Компания", 120, true, "companyId") {IsUsage = false},
                new ColumnSettings("2CBB2F96-B0BF-4266-B6A0-D70D743841B6", "Учетная дата", 120, true, "operationDate"),
                new ColumnSettings("B60FA29E-1306-4796-BD86-9318E7352CF0", "Время операции", 130, true, "creationtime"){IsUsage = false },
                new ColumnSettings("DF2D0A7F-2863-469E-BA9F-96C1E5211C8E", "Тип операции", 200, true, "systemid"),
                new ColumnSettings("387301A3-56C9-49B5-A799-493947B2C031", "Поступление", 100, true, string.Format("CASE WHEN direction = {0} or direction = {1} THEN summ END",
                                                                                                (int)MoneyDirection.In, (int)MoneyDirection.Internal)),
                new ColumnSettings("9C2A48CE-F87C-4F3D-93E1-107F34FB2C88", "Списание", 100, true, string.Format("CASE WHEN direction = {0} or direction = {1} THEN summ END",
                                                                                                (int)MoneyDirection.Out, (int)MoneyDirection.Internal)),
                new ColumnSettings("ad7c37e7-cd27-4c29-918b-cd6e573a438c", "Сумма", 100, false, "CASE WHEN direction = 1 THEN summ ELSE -1*summ END"){IsUsage = false},
                new ColumnSettings("2C5EE783-8690-4B11-9D2B-203A1BDEE92B", "Статус оплаты", 120, true, "calculationState"),
                new ColumnSettings("D1F6CD02-1CAF-4C3B-90F4-91E5D9791AA6", "Оплачено", 100, true, "paydSum"),
                new ColumnSettings("885eb35f-6866-4ffe-a8c4-f51e3ba7facd", "Чек", 40, true, "CashCheckIsPrinted") {IsUsage = false},
                new ColumnSettings("33fd6138-03e3-475f-bb14-4486d2cd79da", "К оплате", 100, true, "") {IsUsage = false},
                new ColumnSettings("CABA9501-6C2F-4A76-8D55-64DB89C4E371", "Период с", 100, true, "amountIntervalBegin"),
                new ColumnSettings("9C7F0DD3-75F9-4255-9AE1-4572C0B3E29F", "Период по", 100, true, "amountIntervalEnd"),
                new ColumnSettings("91D1106F-D950-428F-9F17-86CDBC0B8A5D", "Кол-во", 100, true, "amount"),
                new ColumnSettings("E3A55299-26A5-430B-B02F-16540443C7F1", "Связанный договор", 230, true, "title"),
                new ColumnSettings("1be436da-e851-498a-8353-d1ef5a2e9b8f", "Договор1.Id", 120, false, "objectId_2") {IsUsage = false},
                new ColumnSettings("a7a399db-d7aa-4b6e-9ea6-4da97a02c096", "Договор2.Id", 120, false, "objectId_3") {IsUsage = false},
                new ColumnSettings("CE29FA8F-A1EA-4BCD-A85B-E4ED5FC1E1CC", "Клиент", 250, true, "dogovorClientFio"),
                new ColumnSettings("24B73D7F-D339-421C-9E1D-BB3F2892CE4D", "Сотрудник", 150, true, "ownername"),
                new ColumnSettings("516CB855-2A96-497E-90FC-15A93D1E0E95", "Источник", 230, true, "sourceCode"),
                new ColumnSettings("F5A15CE5-4B16-4977-86BE-4EB122064099", "Основание", 250, true, ""),
                new ColumnSettings("8a61e914-2cb6-40f2-b174-d43e3a112399", "Комментарий", 250, true, "") {IsUsage = false},
                new ColumnSettings("9EDE25F2-562F-4A2F-874E-21D38192FEF7", "Юридический статус", 150, true, "ClientLegalStatus") {IsUsage = false},
                new ColumnSettings("3E8121D5-3B51-497B-A46D-D9E0E043D654", "Уровень лояльности", 180, true, "ClientLoyaltyStatus") {IsUsage = false},
                new ColumnSettings("a8b7b42f-5209-4015-8773-f05bb157ee2b", "Пакет документов", 140, false, "ContractDocPackTypeCode") {IsUsage = false},
                new ColumnSettings("1894ea45-c848-4502-aad0-968cc279569c", "Тип договора", 140, false, "ContractFamilyTypeCode") {IsUsage = false}
            };

            #region Add summary data columns
            // One extra column is appended per summary view in the Requests config, after all
            // fixed columns. Its id is requestColumn_ plus the title with spaces turned into
            // underscores, so a view titled "Open debt" becomes requestColumn_Open_debt.
            foreach (var summaryView in DRADELIN.Base.Requests.Config.AllSummaryViews.Values)
            {
                // Two titles that differ only by a space versus an underscore produce the same id.
                columns.Add(new ColumnSettings("requestColumn_" + summaryView.Title.Replace(" ", "_"), summaryView.Title, 120, false, ""));
            }
            #endregion

            return columns;
        }

        /// <summary>
        /// Builds one row with a cell per fixed column, in the same order as GetColumns, each
        /// tagged with that column's id. obj must be an Operation; otherwise the as-cast gives null
        /// and the first member access throws. currentUser and personalDataAccessLevel are not
        /// read.
        /// </summary>
        public override TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<DRADELIN.Base.Flags.FlagInfo> userFlags)
        {
            Operation operation = obj as Operation;

            TableRowDto row = new TableRowDto()
            {
                Id = operation.Id,
                Title = operation.BaseObjectName,
                Cells = new List<TableCellDto>()
            };


            TableCellDto cell = null;

            #region Номер
            cell = new TableCellDto();
            cell.ColumnId = "20DFF3C6-36DD-48A1-9097-24091A6EB936";
            // Only the number cell uses the Id cell type; every other cell is Text.
            cell.CellType = TableCellTypes.Id;
            cell.Value = operation.Id.ToString();
            row.Cells.Add(cell);
            #endregion

            #region Компания
            cell = new TableCellDto();
            cell.ColumnId = "b4276218-61cd-458d-b48f-ea34d48aedf4";
            cell.CellType = TableCellTypes.Text;
            // Shows the company's short title, looked up by CompanyId rather than read from the
            // operation.
            cell.Value = CompaniesFactory.GetCompanyShortTitleById(operation.CompanyId);
            row.Cells.Add(cell);
            #endregion

            #region Учетная дата
            cell = new TableCellDto();
            cell.ColumnId = "2CBB2F96-B0BF-4266-B6A0-D70D743841B6";
            cell.CellType = TableCellTypes.Text;

            // The accounting date here and the creation time below are both formatted with
            // Config.DefaultTimeFormat.
            cell.Value = operation.AccountingDate.ToString(Config.DefaultTimeFormat);
            row.Cells.Add(cell);
            #endregion

            #region Время
            cell = new TableCellDto();
            cell.ColumnId = "B60FA29E-1306-4796-BD86-9318E7352CF0";
            cell.CellType = TableCellTypes.Text;

            cell.Value = operation.CreationTime.ToString(Config.DefaultTimeFormat);
            row.Cells.Add(cell);
            #endregion

            #region Тип операции
            cell = new TableCellDto();
            cell.ColumnId = "DF2D0A7F-2863-469E-BA9F-96C1E5211C8E";
            cell.CellType = TableCellTypes.Text;
            cell.Value = operation.OperationType.ToBaseViewRepresentation();
            row.Cells.Add(cell);
            #endregion

            #region Приход
            cell = new TableCellDto();
            cell.ColumnId = "387301A3-56C9-49B5-A799-493947B2C031";
            cell.CellType = TableCellTypes.Text;

            // Internal operations fill both the income cell and the expense cell with the same
            // formatted Sum, matching the SQL in GetColumns. In and Out each leave the other cell
            // blank.
            cell.Value = operation.Direction == MoneyDirection.In || operation.Direction == MoneyDirection.Internal ? operation.Sum.FormatSumm() : "";
            row.Cells.Add(cell);
            #endregion

            #region Расход
            cell = new TableCellDto();
            cell.ColumnId = "9C2A48CE-F87C-4F3D-93E1-107F34FB2C88";
            cell.CellType = TableCellTypes.Text;

            cell.Value = operation.Direction == MoneyDirection.Out || operation.Direction == MoneyDirection.Internal ? operation.Sum.FormatSumm() : "";
            row.Cells.Add(cell);
            #endregion

            #region Сумма
            cell = new TableCellDto();
            cell.ColumnId = "ad7c37e7-cd27-4c29-918b-cd6e573a438c";
            cell.CellType = TableCellTypes.Text;

            // The text shows AccouningSum, while the colour follows the sign of DirectionSum. It
            // is pink when DirectionSum is below zero and the window colour otherwise, and either
            // colour is converted to hex.
            cell.Value = operation.AccouningSum.FormatSumm();

            cell.BackColor = (operation.DirectionSum < 0 ? Color.Pink : SystemColors.Window).ConvertColorToHex();
            row.Cells.Add(cell);
            #endregion

            #region Статус оплаты
            cell = new TableCellDto();
            cell.ColumnId = "2C5EE783-8690-4B11-9D2B-203A1BDEE92B";
            cell.CellType = TableCellTypes.Text;
            // The payment state is rendered through its own PaymentResultToBaseViewRepresentation
            // helper, not ToBaseViewRepresentation.
            cell.Value = operation.PaymentResultState.PaymentResultToBaseViewRepresentation();
            row.Cells.Add(cell);
            #endregion

            #region Оплачено
            cell = new TableCellDto();
            cell.ColumnId = "D1F6CD02-1CAF-4C3B-90F4-91E5D9791AA6";
            cell.CellType = TableCellTypes.Text;

            cell.Value = operation.PaydSum.FormatSumm();
            row.Cells.Add(cell);
            #endregion

            #region Чек
            cell = new TableCellDto();
            cell.ColumnId = "885eb35f-6866-4ffe-a8c4-f51e3ba7facd";
            cell.CellType = TableCellTypes.Text;
            // A printed check shows Да; an unprinted one leaves the cell empty.
            cell.Value = operation.CashCheckIsPrinted ? "Да" : "";
            row.Cells.Add(cell);
            #endregion

            #region Подлежит оплате
            cell = new TableCellDto();
            cell.ColumnId = "33fd6138-03e3-475f-bb14-4486d2cd79da";
            cell.CellType = TableCellTypes.Text;

            cell.Value = operation.ToPaymentSum.FormatSumm();
            row.Cells.Add(cell);
            #endregion

            #region Период с
            cell = new TableCellDto();
            cell.ColumnId = "CABA9501-6C2F-4A76-8D55-64DB89C4E371";
            cell.CellType = TableCellTypes.Text;

            // Period dates not later than DateTime2.MinSystemDate count as unset and render blank.
            // A date equal to it is blank too.
            cell.Value = operation.AmountIntervalBegin > DateTime2.MinSystemDate ? operation.AmountIntervalBegin.ToString(Config.DefaultTimeFormat) : "";
            row.Cells.Add(cell);
            #endregion

            #region Период по
            cell = new TableCellDto();
            cell.ColumnId = "9C7F0DD3-75F9-4255-9AE1-4572C0B3E29F";
            cell.CellType = TableCellTypes.Text;

            cell.Value = operation.AmountIntervalEnd > DateTime2.MinSystemDate ? operation.AmountIntervalEnd.ToString(Config.DefaultTimeFormat) : "";
            row.Cells.Add(cell);
            #endregion

            #region Количество периодов
            cell = new TableCellDto();
            cell.ColumnId = "91D1106F-D950-428F-9F17-86CDBC0B8A5D";
            cell.CellType = TableCellTypes.Text;

            // The count cell shows the operation's ready-made AmountTitle text, not a number
            // formatted here.
            cell.Value = operation.AmountTitle;
            row.Cells.Add(cell);
            #endregion

            #region Связанный договор
            cell = new TableCellDto();
            cell.ColumnId = "E3A55299-26A5-430B-B02F-16540443C7F1";
            cell.CellType = TableCellTypes.Text;

            cell.Value = operation.DogovorNumbers;
            row.Cells.Add(cell);
            #endregion            

            #region Договор1.Id
            cell = new TableCellDto();
            cell.ColumnId = "1be436da-e851-498a-8353-d1ef5a2e9b8f";
            cell.CellType = TableCellTypes.Text;

            // Contract ids of zero or less render as empty text, so only positive ids are shown.
            cell.Value = operation.DogovorIdBegin > 0 ? operation.DogovorIdBegin.ToString() : "";
            row.Cells.Add(cell);
            #endregion

            #region Договор2.Id
            cell = new TableCellDto();
            cell.ColumnId = "a7a399db-d7aa-4b6e-9ea6-4da97a02c096";
            cell.CellType = TableCellTypes.Text;

            cell.Value = operation.DogovorIdEnd > 0 ? operation.DogovorIdEnd.ToString() : "";
            row.Cells.Add(cell);
            #endregion

            #region Клиент
            cell = new TableCellDto();
            cell.ColumnId = "CE29FA8F-A1EA-4BCD-A85B-E4ED5FC1E1CC";
            cell.CellType = TableCellTypes.Text;

            cell.Value = operation.DogovorClientFio;
            row.Cells.Add(cell);
            #endregion

            #region Сотрудник
            cell = new TableCellDto();
            cell.ColumnId = "24B73D7F-D339-421C-9E1D-BB3F2892CE4D";
            cell.CellType = TableCellTypes.Text;

            cell.Value = operation.OwnerTitle;
            row.Cells.Add(cell);
            #endregion

            #region Источник

            cell = new TableCellDto();
            cell.ColumnId = "516CB855-2A96-497E-90FC-15A93D1E0E95";
            cell.CellType = TableCellTypes.Text;

            // The source cell gets a colour only for payment operations whose SourceCode is
            // present in a non-null SourcesBuffer and whose source has a non-empty ColorCode. In
            // every other case it keeps the window colour. Because the conditions short-circuit,
            // the indexer only runs once the key is known to exist.
            Color color = SystemColors.Window;
            if (operation.IsPaymentOperation && SourcesManager.SourcesBuffer != null && SourcesManager.SourcesBuffer.ContainsKey(operation.SourceCode))
            {
                var source = SourcesManager.SourcesBuffer[operation.SourceCode];
                if (!string.IsNullOrEmpty(source.ColorCode))
                {
                    color = source.ColorCode.ConvertToColor();
                }
            }

            // The text comes from the operation's SourceTitle, not from the buffered source used
            // for the colour.
            cell.Value = operation.SourceTitle;
            cell.BackColor = color.ConvertColorToHex();
            row.Cells.Add(cell);
            #endregion

            #region Основание
            cell = new TableCellDto();
            cell.ColumnId = "F5A15CE5-4B16-4977-86BE-4EB122064099";
            cell.CellType = TableCellTypes.Text;

            cell.Value = operation.MoneyDescription;
            row.Cells.Add(cell);
            #endregion

            #region Комментарий
            cell = new TableCellDto();
            cell.ColumnId = "8a61e914-2cb6-40f2-b174-d43e3a112399";
            cell.CellType = TableCellTypes.Text;

            cell.Value = operation.OperationComment;
            row.Cells.Add(cell);
            #endregion

            #region Юридический статус клиента
            cell = new TableCellDto();
            cell.ColumnId = "9EDE25F2-562F-4A2F-874E-21D38192FEF7";
            cell.CellType = TableCellTypes.Text;
            cell.Value = operation.ClientLegalStatus.ToBaseViewRepresentation();
            row.Cells.Add(cell);
            #endregion

            #region Уровень лояльности клиента
            cell = new TableCellDto();
            cell.ColumnId = "3E8121D5-3B51-497B-A46D-D9E0E043D654";
            cell.CellType = TableCellTypes.Text;
            cell.Value = operation.ClientLoyaltyStatus.ToBaseViewRepresentation();
            row.Cells.Add(cell);
            #endregion

            #region Пакет документов
            cell = new TableCellDto();
            cell.ColumnId = "a8b7b42f-5209-4015-8773-f05bb157ee2b";
            cell.CellType = TableCellTypes.Text;

            cell.Value = operation.ContractDocPackTitle;
            row.Cells.Add(cell);
            #endregion

            #region Тип договора
            cell = new TableCellDto();
            cell.ColumnId = "1894ea45-c848-4502-aad0-968cc279569c";
            cell.CellType = TableCellTypes.Text;
            cell.Value = operation.ContractFamilyTitle;

            row.Cells.Add(cell);
            #endregion

            // Operations produce no flags, so the out parameter is always null.
            userFlags = null;
            return row;
        }

        #endregion
    }
}
