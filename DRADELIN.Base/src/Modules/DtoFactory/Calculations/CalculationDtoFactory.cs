/*
 * Supplies the list-view plumbing for calculation records. GetDtoObject wraps a single
 * CalculationInfo in one of three view DTOs, and GetFilter extends the base filter with
 * calculation-specific fields. GetColumns declares the table columns, and RenderTableRow fills one
 * row of cells for a record. The column identifiers tie these together: GetColumns defines each
 * column by a GUID string, RenderTableRow emits one cell per column under the same GUID, and
 * DefaultSortColumn points at one of them. Filter choices are read at call time from shared
 * buffers and configuration (payment categories, additional services, document packs, the current
 * project type), so the options offered can differ between calls.
 */
namespace DRADELIN.Base.Modules.DtoFactory.Calculations {
    #region using

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using OBBELOR.Libs;
    using Tortalor.Aquilon2.Core;
    using DRADELIN.Base.Calculations;
    using DRADELIN.Base.Common.BaseObjects;
    using DRADELIN.Base.Common.BaseObjects.Contracts;
    using DRADELIN.Base.Contacts;
    using DRADELIN.Base.Documents;
    using DRADELIN.Base.Filials;
    using DRADELIN.Base.AddServices;
    using DRADELIN.Base.Utils;
    using DRADELIN.Base.Modules.DtoFactory.Classes;
    using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
    using DRADELIN.Base.Money;
    using DRADELIN.Base.Operations;
    using DRADELIN.Base.Operations.View;
    using DRADELIN.Base.PaymentCategories;
    using DRADELIN.Base.Strategy;
    using DRADELIN.Base.TableViewSettings;
    using DRADELIN.Base.UserRoles.RoleModuleSettings;
    using DRADELIN.Base.Users.Dto;
    using Config = DRADELIN.Base.Config;
    using DRADELIN.Base.Companies;
    using DRADELIN.Base.Flags;
    using DRADELIN.Base.Dogovors;
    using DRADELIN.Base.Common;

    #endregion using

    /// <summary>
    /// Overrides the BaseDtoFactory hooks. The base class supplies the starting filter and helper
    /// builders such as GetUserFilialsField, GetCompanyComboBox and GetPayDirectionCombo, and this
    /// class keeps no fields of its own.
    /// </summary>
    public class CalculationDtoFactory : BaseDtoFactory {

        /// <summary>
        /// Picks the DTO class from dtoViewType and hands it the record and the user profile. It
        /// returns null when item is null, and also for any view type other than ContexView,
        /// PrimaryView and LiteView, so callers must handle a null view.
        /// </summary>
        public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName, Dictionary<String, String> filter, IBaseObject item, UserProfileDto userProfile) {
            if(item == null) {
                return null;
            }

            BaseObjectViewDto view = null;
            // The as cast yields null rather than throwing when item is some other IBaseObject,
            // and that null is passed on unchanged to whichever DTO constructor is chosen.
            CalculationInfo calculation = item as CalculationInfo;
            switch(dtoViewType) {
                case DtoObjectViewType.ContexView:
                    view = new ContextViewCalculationDto(calculation, userProfile);
                    break;

                case DtoObjectViewType.PrimaryView:
                    view = new PrimaryCalculationDto(calculation, userProfile);
                    break;
                case DtoObjectViewType.LiteView:
                    view = new LiteViewCalculationDto(calculation, userProfile);
                    break;
            }
            return view;
        }

        /// <summary>
        /// Builds the filter panel by appending fields to PrimaryFields in a fixed order. Each
        /// field is identified by its FieldId. List-type fields use "-1" as the catch-all value,
        /// and checkboxes use "0" as unchecked. currentValues is only forwarded to the base
        /// helpers; the hand-built fields here take their DefaultValue from constants.
        /// </summary>
        public override FilterDto GetFilter(Dictionary<String, String> currentValues, List<FilialSimpleDTO> currentFilials, List<CompanySimpleDTO> currentCompanies) {

            // The base filter is created first and everything below only appends to its
            // PrimaryFields, so whatever the base placed there comes before the
            // calculation-specific fields.
            FilterDto filterContext = base.GetFilter(currentValues, currentFilials, currentCompanies);

            FilterFieldDto fieldContext = null;

            FilterFieldDto fieldFrom = null;
            FilterFieldDto fieldTo = null;

            // Branch and company selectors come from base helpers; the three boolean arguments to
            // GetUserFilialsField are passed through as given.
            fieldContext = GetUserFilialsField("ddlMoneyMoveFilials", currentFilials, currentValues, true, false, true);
            filterContext.PrimaryFields.Add(fieldContext);
            fieldContext = GetCompanyComboBox("ddlMoneyMoveCompany", "Компания", currentCompanies);
            filterContext.PrimaryFields.Add(fieldContext);

            // A date range is modelled as a parent field with no FieldType, whose SubItems hold
            // the begin and end date fields. The parent's FieldId is "subField-" followed by both
            // child ids joined with a hyphen, so keep it in step when renaming a child id.
            fieldFrom = new FilterFieldDto();
            fieldFrom.FieldTitle = "Учетная дата";
            fieldFrom.FieldId = "subField-dateMoneyMoveBegin-dateMoneyMoveEnd";
            fieldFrom.SubItems = new List<FilterFieldDto>();
            filterContext.PrimaryFields.Add(fieldFrom);
            fieldTo = new FilterFieldDto();
            fieldTo.FieldTitle = "с";
            fieldTo.FieldId = "dateMoneyMoveBegin";
            // Both date inputs start with Disabled set and an empty DefaultValue.
            fieldTo.Disabled = true;
            fieldTo.FieldType = FilterFieldTypes.Date;
            fieldTo.DefaultValue = "";
            fieldFrom.SubItems.Add(fieldTo);
            fieldTo = new FilterFieldDto();
            fieldTo.FieldTitle = "по";
            fieldTo.FieldId = "dateMoneyMoveEnd";
            fieldTo.Disabled = true;
            fieldTo.FieldType = FilterFieldTypes.Date;
            fieldTo.DefaultValue = "";
            fieldFrom.SubItems.Add(fieldTo);

            // Same parent-plus-two-children layout as above, this time for the contract date
            // range.
            fieldFrom = new FilterFieldDto();
            fieldFrom.FieldTitle = "Дата контракта";
            fieldFrom.FieldId = "subField-dateContractBegin-dateContractEnd";
            fieldFrom.SubItems = new List<FilterFieldDto>();
            filterContext.PrimaryFields.Add(fieldFrom);
            fieldTo = new FilterFieldDto();
            fieldTo.FieldTitle = "с";
            fieldTo.FieldId = "dateContractBegin";
            fieldTo.Disabled = true;
            fieldTo.FieldType = FilterFieldTypes.Date;
            fieldTo.DefaultValue = "";
            fieldFrom.SubItems.Add(fieldTo);
            fieldTo = new FilterFieldDto();
            fieldTo.FieldTitle = "по";
            fieldTo.FieldId = "dateContractEnd";
            fieldTo.Disabled = true;
            fieldTo.FieldType = FilterFieldTypes.Date;
            fieldTo.DefaultValue = "";
            fieldFrom.SubItems.Add(fieldTo);

            // Categories are read in sorted order. As each one becomes an option of the category
            // list, its subcategory names are gathered into subCategories for the next field, so
            // both lists follow the same category order.
            IEnumerable<FinCategory> categories = CategoriesFactory.GetSortedCategoryList(true, false, true);
            List<string> subCategories = new List<string>();
            fieldContext = new FilterFieldDto();
            fieldContext.FieldTitle = "Категория оплаты";
            fieldContext.FieldType = FilterFieldTypes.CheckedList;
            fieldContext.FieldId = "ddlCategories";
            fieldContext.Values = new List<FilterFieldValueDto>();
            // "-1" is the catch-all entry and is also set as this field's DefaultValue after the
            // loop.
            fieldContext.Values.Add(new FilterFieldValueDto()
            {
                Value = "-1",
                Title = "Все категории"
            });
            foreach(FinCategory category in categories) {
                fieldContext.Values.Add(new FilterFieldValueDto()
                {
                    Value = category.ItemID.ToString(),
                    Title = category.Title
                });
                // For the additional-services payment category, the subcategory names are the
                // titles from the sorted additional-services list instead of the category's own
                // SubCategories. Names are appended as they come, so a title found under two
                // categories appears twice.
                if(category.ItemID == PaymentCategories.Config.PaysCategoryAddServices) {
                    foreach(var item in AddServices.Config.GetSortedAddSeviceList(true, null)) {
                        subCategories.Add(item.Title);
                    }
                } else {
                    subCategories.AddRange(category.SubCategories);
                }
            }
            fieldContext.DefaultValue = "-1";
            filterContext.PrimaryFields.Add(fieldContext);

            // Subcategory options use the name itself as both Value and Title, because
            // subcategories here are plain strings collected above and carry no id.
            fieldContext = new FilterFieldDto();
            fieldContext.FieldTitle = "Подкатегория";
            fieldContext.FieldType = FilterFieldTypes.CheckedList;
            fieldContext.FieldId = "ctrlSubCat";
            fieldContext.Values = new List<FilterFieldValueDto>();
            foreach(string category in subCategories) {
                fieldContext.Values.Add(new FilterFieldValueDto()
                {
                    Value = category,
                    Title = category
                });
            }
            fieldContext.DefaultValue = "-1";
            filterContext.PrimaryFields.Add(fieldContext);

            // Direction selector from the base helper, scoped to BaseObjectTypes.Calculation and
            // given currentValues.
            fieldContext = GetPayDirectionCombo("ddlPayDirection", "Направление", BaseObjectTypes.Calculation, currentValues);
            filterContext.PrimaryFields.Add(fieldContext);

            // A single-choice combobox of linked object type. Each Value is the enum member cast
            // to long and written as a decimal string, and BaseObjectTypes.None serves both as the
            // "no matter" option and as the default.
            fieldContext = new FilterFieldDto();
            fieldContext.FieldTitle = "Тип объекта";
            fieldContext.FieldType = FilterFieldTypes.Combobox;
            fieldContext.FieldId = "ddlObjectType";
            fieldContext.Values = new List<FilterFieldValueDto>();
            fieldContext.Values.Add(new FilterFieldValueDto()
            {
                Value = $"{(long)BaseObjectTypes.None}",
                Title = "Неважно"
            });
            fieldContext.Values.Add(new FilterFieldValueDto()
            {
                Value = $"{(long)BaseObjectTypes.Auto}",
                Title = BaseObjectTypes.Auto.ToBaseViewRepresentation()
            });
            fieldContext.Values.Add(new FilterFieldValueDto()
            {
                Value = $"{(long)BaseObjectTypes.Contract}",
                Title = BaseObjectTypes.Contract.ToBaseViewRepresentation()
            });
            fieldContext.Values.Add(new FilterFieldValueDto()
            {
                Value = $"{(long)BaseObjectTypes.Client}",
                Title = BaseObjectTypes.Client.ToBaseViewRepresentation()
            });
            fieldContext.DefaultValue = $"{(long)BaseObjectTypes.None}";
            filterContext.PrimaryFields.Add(fieldContext);

            // Payment status is a multi-select of "-1" plus four PaymentResultStates, each valued
            // by its long cast. The titles come from PaymentResultToBaseViewRepresentation(false),
            // the same call RenderTableRow uses for the status cell, so filter labels and cell
            // text match.
            fieldContext = new FilterFieldDto();
            fieldContext.FieldTitle = "Статус оплаты";
            fieldContext.FieldType = FilterFieldTypes.CheckedList;
            fieldContext.FieldId = "ddlPaymentResultStates";
            fieldContext.Values = new List<FilterFieldValueDto>();
            fieldContext.Values.Add(new FilterFieldValueDto()
            {
                Value = "-1",
                Title = "Неважно"
            });
            fieldContext.Values.Add(new FilterFieldValueDto()
            {
                Value = $"{(long)PaymentResultStates.NotPayd}",
                Title = PaymentResultStates.NotPayd.PaymentResultToBaseViewRepresentation(false)
            });
            fieldContext.Values.Add(new FilterFieldValueDto()
            {
                Value = $"{(long)PaymentResultStates.PartPayd}",
                Title = PaymentResultStates.PartPayd.PaymentResultToBaseViewRepresentation(false)
            });
            fieldContext.Values.Add(new FilterFieldValueDto()
            {
                Value = $"{(long)PaymentResultStates.Payd}",
                Title = PaymentResultStates.Payd.PaymentResultToBaseViewRepresentation(false)
            });
            fieldContext.Values.Add(new FilterFieldValueDto()
            {
                Value = $"{(long)PaymentResultStates.Over}",
                Title = PaymentResultStates.Over.PaymentResultToBaseViewRepresentation(false)
            });
            fieldContext.DefaultValue = "-1";
            filterContext.PrimaryFields.Add(fieldContext);

            // Legal status and loyalty level selectors come from base helpers, both scoped to
            // BaseObjectTypes.Client.
            fieldContext = GetClientLegalTypeMultySelect("ddlClientLegalType", "Юридический статус", BaseObjectTypes.Client, currentValues);
            filterContext.PrimaryFields.Add(fieldContext);

            fieldContext = GetClientLoyaltyStatusMultySelect("ddlContractsCountType", "Уровень лояльности", BaseObjectTypes.Client, currentValues);
            filterContext.PrimaryFields.Add(fieldContext);

            fieldContext = new FilterFieldDto();
            fieldContext.FieldTitle = "Пакет документов";
            fieldContext.FieldType = FilterFieldTypes.CheckedList;
            fieldContext.FieldId = "ddlContractsType";
            fieldContext.Values = new List<FilterFieldValueDto>();
            fieldContext.Values.Add(new FilterFieldValueDto()
            {
                Value = "-1",
                Title = "Неважно"
            });
            // Document packs come from the StrategyHelper singleton; a pack whose Alias is null is
            // offered with an empty-string value instead of null.
            IEnumerable<DocumentsPack> packs = Strategy.StrategyHelper.Instance.GetContractTypes(true);
            foreach(DocumentsPack pack in packs) {
                fieldContext.Values.Add(new FilterFieldValueDto()
                {
                    Value = (pack.Alias ?? ""),
                    Title = pack.Title
                });
            }
            filterContext.PrimaryFields.Add(fieldContext);

            fieldContext = new FilterFieldDto();
            fieldContext.FieldTitle = "Тип договора";
            fieldContext.FieldType = FilterFieldTypes.CheckedList;
            fieldContext.FieldId = "ddlContractFamilyTypes";
            fieldContext.Values = new List<FilterFieldValueDto>();
            fieldContext.Values.Add(new FilterFieldValueDto()
            {
                Value = "-1",
                Title = "Неважно"
            });
            // Contract family options depend on Config.CurrentProjectType. OsagoHistory adds only
            // Lease, XLombard adds six families, and any other project type leaves the list with
            // just the "-1" entry.
            switch(Config.CurrentProjectType) {
                case ProjectType.OsagoHistory: {
                    fieldContext.Values.Add(new FilterFieldValueDto() {
                        Value = $"{(long)DogovorFamily.Lease}",
                        Title = DogovorFamily.Lease.ToBaseViewRepresentation()
                    });
                    break;
                }

                case ProjectType.XLombard: {
                    fieldContext.Values.Add(new FilterFieldValueDto() {
                        Value = $"{(long)DogovorFamily.Loan}",
                        Title = DogovorFamily.Loan.ToBaseViewRepresentation()
                    });
                    fieldContext.Values.Add(new FilterFieldValueDto() {
                        Value = $"{(long)DogovorFamily.PlainLeasing}",
                        Title = DogovorFamily.PlainLeasing.ToBaseViewRepresentation()
                    });
                    fieldContext.Values.Add(new FilterFieldValueDto() {
                        Value = $"{(long)DogovorFamily.Commission}",
                        Title = DogovorFamily.Commission.ToBaseViewRepresentation()
                    });
                    fieldContext.Values.Add(new FilterFieldValueDto() {
                        Value = $"{(long)DogovorFamily.Lease}",
                        Title = DogovorFamily.Lease.ToBaseViewRepresentation()
                    });
                    fieldContext.Values.Add(new FilterFieldValueDto() {
                        Value = $"{(long)DogovorFamily.Purchase}",
                        Title = DogovorFamily.Purchase.ToBaseViewRepresentation()
                    });
                    fieldContext.Values.Add(new FilterFieldValueDto() {
                        Value = $"{(long)DogovorFamily.Sale}",
                        Title = DogovorFamily.Sale.ToBaseViewRepresentation()
                    });
                    break;
                }
            }
            fieldContext.DefaultValue = "-1";
            filterContext.PrimaryFields.Add(fieldContext);

            // This checkbox and the next one are independent, and both default to unchecked ("0").
            fieldContext = new FilterFieldDto();
            fieldContext.FieldTitle = "Текущая операционная смена";
            fieldContext.FieldType = FilterFieldTypes.CheckBox;
            fieldContext.FieldId = "chbCurrentOperationExchange";
            fieldContext.DefaultValue = "0";
            filterContext.PrimaryFields.Add(fieldContext);

            fieldContext = new FilterFieldDto();
            fieldContext.FieldTitle = "Содержит начисления партнерам";
            fieldContext.FieldType = FilterFieldTypes.CheckBox;
            fieldContext.FieldId = "chbContainsPartnerCalculation";
            fieldContext.DefaultValue = "0";
            filterContext.PrimaryFields.Add(fieldContext);

            // Partner payment status list with an empty FieldTitle. Its values are "-1" for any,
            // "0" for not paid and "1" for paid, with "-1" as default.
            fieldContext = new FilterFieldDto();
            fieldContext.FieldTitle = "";
            fieldContext.FieldType = FilterFieldTypes.CheckedList;
            fieldContext.FieldId = "ddlPartnerPaydStatus";
            fieldContext.Values = new List<FilterFieldValueDto>();
            fieldContext.Values.Add(new FilterFieldValueDto() {
                Value = "-1",
                Title = "Неважно"
            });
            fieldContext.Values.Add(new FilterFieldValueDto() {
                Value = "0",
                Title = "Не оплачено"
            });
            fieldContext.Values.Add(new FilterFieldValueDto() {
                Value = "1",
                Title = "Оплачено"
            });
            fieldContext.DefaultValue = "-1";
            filterContext.PrimaryFields.Add(fieldContext);

            fieldContext = new FilterFieldDto();
            fieldContext.FieldTitle = "Тип операции";
            fieldContext.FieldId = "ddlOperationTypes";
            fieldContext.FieldType = FilterFieldTypes.CheckedList;
            fieldContext.Values = new List<FilterFieldValueDto>();
            fieldContext.Values.Add(new FilterFieldValueDto() {
                Title = "Неважно",
                Value = "-1"
            });
            // Every OperationTypes member is offered except None, KomissionCanceled and
            // KomissionClose, which land in empty cases. A member added to the enum later is
            // included automatically unless it gets its own empty case here. Enum.GetValues
            // returns members sorted by underlying value, which sets the option order.
            foreach(OperationTypes item in Enum.GetValues(typeof(OperationTypes)).Cast<OperationTypes>()) {
                switch(item) {
                    case OperationTypes.None: {
                        break;
                    }

                    case OperationTypes.KomissionCanceled: {
                        break;
                    }

                    case OperationTypes.KomissionClose: {
                        break;
                    }

                    default: {
                        fieldContext.Values.Add(new FilterFieldValueDto() {
                            Title = item.ToBaseViewRepresentation(),
                            Value = $"{(long)item}"
                        });
                        break;
                    }
                }
            }
            fieldContext.DefaultValue = "-1";
            filterContext.PrimaryFields.Add(fieldContext);

            return filterContext;
        }

        /// <summary>
        /// Returns the id of the accounting-date column from GetColumns. The two strings must stay
        /// identical for the default sort to refer to a declared column.
        /// </summary>
        public override string DefaultSortColumn {
            get {
                return "D8FB02FD-8234-4080-A309-338CD197B1D1";
            }
        }
        /// <summary>
        /// Descending, so with the default column the latest accounting dates come first.
        /// </summary>
        public override SortModes DefaultSortDirection {
            get {
                return SortModes.DESC;
            }
        }

        /// <summary>
        /// Declares every table column as a ColumnSettings with an id, a title, a width, a boolean
        /// flag and an expression. The expression is SQL text, either a column name or a CASE over
        /// payDirection, and is left empty for a few columns such as branch and remaining-to-pay.
        /// Columns created with IsUsage = false are declared with that flag turned off. Example:
        /// for payDirection 2 and floatSumm 500, the income expression yields NULL, the expense
        /// expression yields 500 and the signed sum expression yields -1*500 = -500.
        /// </summary>
        public override List<ColumnSettings> GetColumns() {
            return new List<ColumnSettings>() {
                new ColumnSettings("6E7FD4AD-152D-47A5-A825-FF9B5D384169", "Номер", 70, true, "Id"),
                new ColumnSettings("D8FB02FD-8234-4080-A309-338CD197B1D1", "Учетная дата", 120, true, "factCreationDate"),
                new ColumnSettings("18C233E4-6CCB-4A84-8C77-6080657CC9EC", "Время операции", 130, true, "creationtime") { IsUsage = false },
                new ColumnSettings("bb1d2e51-6c1b-41ff-8635-7a6570bd04ed", "Филиал", 120, true, ""),
                new ColumnSettings("c5798769-00f5-457a-97e4-1ae8c7c10438", "Компания", 120, false, "companyId") { IsUsage = false },
                new ColumnSettings("3B0AA542-3F18-4CF2-BAA7-5B5DE70E250E", "Категория", 200, true, "objectid_1"),
                new ColumnSettings("394BC83A-BF7B-413A-BC91-938A12ED60E6", "Подкатегория", 200, true, "subCategory"),
                new ColumnSettings("8CF25FB0-9EC3-46F3-A203-D7D99507D179", "Поступление", 100, true, "CASE WHEN payDirection = 1 THEN floatSumm END"),
                new ColumnSettings("AE8DF4D2-5456-42B5-BECB-3147587C49F2", "Списание", 100, true, "CASE WHEN payDirection = 2 THEN floatSumm END"),
                new ColumnSettings("026cb1c9-2364-4451-8109-73f3ece555b9", "Сумма", 100, false, "CASE WHEN payDirection = 1 THEN floatSumm ELSE -1*floatSumm END") { IsUsage = false },
                new ColumnSettings("595d8df7-e5cf-48a1-ae8b-2c1a0a0579a2", "Бонусы", 100, false, "CalculatedBonuses") { IsUsage = false },
                new ColumnSettings("FE7E013C-5F98-4E75-8213-619152822E30", "Статус оплаты", 120, true, "calculationState"),
                new ColumnSettings("12578892-6448-4427-BC45-56D084783FA4","Оплачено", 100, true, "paydSum"),
                new ColumnSettings("daf3f641-f2a2-48e6-bfa7-fad9907d93e8","Осталось оплатить", 100, true, ""),
                new ColumnSettings("B2B3C372-ADF7-4923-B1DC-A5BEDA640DA4","Период с", 100, true, "amountIntervalBegin"),
                new ColumnSettings("DB509172-0BFC-4797-A7C0-FD41EAD75D19","Период по", 100, true, "amountIntervalEnd"),
                new ColumnSettings("FB15AF1D-0736-4624-84DA-860346FF070F","Кол-во", 100, true, "itemsCount"),
                new ColumnSettings("3B1C72BA-46D0-4814-9C50-2CABE9F3B752","Объект 1", 230, true, "dogovorStringNumber"),
                new ColumnSettings("4b9733e1-5bf1-4f8a-ad50-8f5556c95513", "Объект 1.Дата", 120, true, "FirstSlaveObjectDate") { IsUsage = false },
                new ColumnSettings("605c0012-dc41-4ca0-94b4-3b6bf1fb4965", "Объект 1.Код1", 70, true, "SlaveObjectCode1") { IsUsage = false },
                new ColumnSettings("2fc49b48-6cfb-4f06-915a-505da6749ba0", "Объект 1.Код2", 70, true, "SlaveObjectCode2") { IsUsage = false },
                new ColumnSettings("64c7615d-90e8-4231-b401-315f41655ab8","Объект 2", 230, true, "SecondaryObjectName"),
                new ColumnSettings("6179bc4b-96e4-4149-9787-249e591a9823", "Объект 2.Дата", 120, true, "SecondSlaveObjectDate") { IsUsage = false },
                new ColumnSettings("155be53e-1070-49ec-aa1b-ece6448d2022", "Объект 2.Код1", 70, true, "SecondaryObjectCode1") { IsUsage = false },
                new ColumnSettings("d84b28ba-20d3-40f1-8362-845149c31d8f", "Объект 2.Код2", 70, true, "SecondaryObjectCode2") { IsUsage = false },
                new ColumnSettings("185C2D3A-4D1D-4988-B210-8F32945337E6","Клиент", 250, true, "dogovorClientFio"),
                new ColumnSettings("18A065A0-3907-431F-9F8B-19A7B55D275A","Сотрудник", 150, true, "ownername"),
                new ColumnSettings("48af1391-8d7f-4f10-b904-8211d1add12e","KPI-1", 150, true, "kpiManagerName") { IsUsage = false },
                new ColumnSettings("d4360796-7f90-4309-87b0-adb8da007992","KPI-2", 150, true, "kpiManagerName_2") { IsUsage = false },
                new ColumnSettings("22ce7a6c-ad91-484c-8136-42cdca6b25d4","KPI-3", 150, true, "kpiManagerName_3") { IsUsage = false },
                new ColumnSettings("CE96A2BC-4E08-4EEB-B66B-79BADE0FD12A","Основание", 250, true, ""),
                new ColumnSettings("87a256dc-4068-4a10-b9d0-dac710a97901", "Комментарий", 150, true, "") { IsUsage = false },
                new ColumnSettings("9EDE25F2-562F-4A2F-874E-21D38192FEF7", "Юридический статус", 150, true, "ClientLegalStatus") { IsUsage = false },
                new ColumnSettings("3E8121D5-3B51-497B-A46D-D9E0E043D654", "Уровень лояльности", 180, true, "ClientLoyaltyStatus") { IsUsage = false },
                new ColumnSettings("e53dcf55-6560-48af-8dec-a85967d28e0d", "Партнер", 250, true, "PartnerName") { IsUsage = false },
                new ColumnSettings("36dc6e84-2873-468d-a367-bbc2782d12ca", "Партнер.Сумма", 100, true, "CalculatedPartnerSum") { IsUsage = false },
                new ColumnSettings("fd408775-46aa-4dc4-8b41-2843daa4a5da", "Партнер.%", 70, true, "PartnerPercent") { IsUsage = false },
                new ColumnSettings("dfe1475b-156d-4897-9dac-393e9a0d4441", "Пакет документов", 140, false, "ContractDocPackTypeCode") { IsUsage = false },
                new ColumnSettings("ab896f29-6e69-46db-93cb-9565193febae", "Тип договора", 140, false, "ContractFamilyTypeCode") { IsUsage = false },
                new ColumnSettings("c969f4d7-074c-4b15-9c9f-aa814c9dd31b", "Тип операции", 160, false, "CalculationOperationType") { IsUsage = false }
            };
        }

        /// <summary>
        /// Renders one record into a row. Id and Title come from the record, then one cell is added
        /// per column of GetColumns, in the same order and under the same column id, so a new
        /// column needs both a ColumnSettings entry and a cell here. obj must be a CalculationInfo:
        /// for any other type the as cast returns null and the first property read throws
        /// NullReferenceException. currentUser and personalDataAccessLevel are not read.
        /// </summary>
        public override TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<FlagInfo> userFlags) {
            CalculationInfo calculation = obj as CalculationInfo;

            // The row is keyed by Id and titled with BaseObjectName; Cells starts empty and is
            // appended to below.
            TableRowDto row = new TableRowDto() {
                Id = calculation.Id,
                Title = calculation.BaseObjectName,
                Cells = new List<TableCellDto>()
            };

            TableCellDto cell = null;

            cell = new TableCellDto();
            cell.ColumnId = "6E7FD4AD-152D-47A5-A825-FF9B5D384169";
            cell.CellType = TableCellTypes.Id;
            // The Id-typed cell shows Number, while the row itself carries Id.
            cell.Value = calculation.Number;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "D8FB02FD-8234-4080-A309-338CD197B1D1";
            cell.CellType = TableCellTypes.Text;
            // The accounting date here and the creation time below go through the same
            // GetSmartYearTimeString formatter.
            cell.Value = CommonTools.GetSmartYearTimeString(calculation.AccountingDate);
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "18C233E4-6CCB-4A84-8C77-6080657CC9EC";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.GetSmartYearTimeString(calculation.CreationTime);
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "bb1d2e51-6c1b-41ff-8635-7a6570bd04ed";
            cell.CellType = TableCellTypes.Text;
            // The branch title is looked up in the filials buffer by FilialId.
            cell.Value = FilialsFactory.GetFilialTitleFromBuffer(calculation.FilialId);
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "c5798769-00f5-457a-97e4-1ae8c7c10438";
            cell.CellType = TableCellTypes.Text;
            // The ContainsKey check guards the indexer, so a company missing from CompaniesBuffer
            // gives an empty cell instead of a KeyNotFoundException.
            cell.Value = Companies.Config.CompaniesBuffer.ContainsKey(calculation.CompanyId) ? Companies.Config.CompaniesBuffer[calculation.CompanyId].CompanyShortName : "";
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "3B0AA542-3F18-4CF2-BAA7-5B5DE70E250E";
            cell.CellType = TableCellTypes.Text;
            // The category background defaults to the system window colour. It takes the
            // category's ColorCode only when the buffer exists, holds CategoryId and the code is
            // non-empty, and the result is always sent as hex text.
            System.Drawing.Color cellcolor = System.Drawing.SystemColors.Window;
            if(PaymentCategories.Config.CategoriesBuffer != null && PaymentCategories.Config.CategoriesBuffer.ContainsKey(calculation.CategoryId)) {
                FinCategory category = PaymentCategories.Config.CategoriesBuffer[calculation.CategoryId];
                if(!string.IsNullOrEmpty(category.ColorCode)) {
                    cellcolor = ColorUtils.ConvertToColor(category.ColorCode);
                }
            }
            // The text comes from CategoryTitle on the record itself, so a category missing from
            // the buffer still shows its title, only without colour.
            cell.Value = calculation.CategoryTitle;
            cell.BackColor = ColorUtils.ConvertColorToHex(cellcolor);
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "394BC83A-BF7B-413A-BC91-938A12ED60E6";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.SubCategory;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "8CF25FB0-9EC3-46F3-A203-D7D99507D179";
            cell.CellType = TableCellTypes.Text;
            // Income and expense cells are exclusive: Direction In fills this one, Out fills the
            // next, and the other stays empty. This mirrors the payDirection CASE expressions
            // declared in GetColumns.
            cell.Value = calculation.Direction == MoneyDirection.In ? calculation.Sum.FormatSumm() : "";
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "AE8DF4D2-5456-42B5-BECB-3147587C49F2";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.Direction == MoneyDirection.Out ? calculation.Sum.FormatSumm() : "";
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "026cb1c9-2364-4451-8109-73f3ece555b9";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.DirectionSum.FormatSumm();
            // The signed amount is tinted pink only when negative. A DirectionSum of -500 gets
            // pink, while 0 or 500 keeps the window colour.
            cell.BackColor = ColorUtils.ConvertColorToHex(calculation.DirectionSum < 0 ? System.Drawing.Color.Pink : System.Drawing.SystemColors.Window);
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "595d8df7-e5cf-48a1-ae8b-2c1a0a0579a2";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.CalculatedBonuses.FormatSumm();
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "FE7E013C-5F98-4E75-8213-619152822E30";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.PaymentResultState.PaymentResultToBaseViewRepresentation(false);
            // The status colour comes from ColorUtils for the same PaymentResultState that
            // supplies the text.
            cell.BackColor = ColorUtils.ConvertColorToHex(ColorUtils.PaymentResultToBaseColorRepresentation(calculation.PaymentResultState));
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "12578892-6448-4427-BC45-56D084783FA4";
            cell.CellType = TableCellTypes.Text;
            // Paid and still-to-pay amounts are read as CalculationInfo provides them; this method
            // only formats them with FormatSumm.
            cell.Value = calculation.PaydSum.FormatSumm();
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "daf3f641-f2a2-48e6-bfa7-fad9907d93e8";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.ToPaymentSum.FormatSumm();
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "B2B3C372-ADF7-4923-B1DC-A5BEDA640DA4";
            cell.CellType = TableCellTypes.Text;
            // Interval bounds at or below DateTime2.MinSystemDate are treated as unset and
            // rendered empty. Otherwise they are formatted with Config.DefaultTimeFormat, for both
            // begin and end.
            cell.Value = calculation.AmountIntervalBegin > DateTime2.MinSystemDate ? calculation.AmountIntervalBegin.ToString(Config.DefaultTimeFormat) : "";
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "DB509172-0BFC-4797-A7C0-FD41EAD75D19";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.AmountIntervalEnd > DateTime2.MinSystemDate ? calculation.AmountIntervalEnd.ToString(Config.DefaultTimeFormat) : "";
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "FB15AF1D-0736-4624-84DA-860346FF070F";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.AmountTitle;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "3B1C72BA-46D0-4814-9C50-2CABE9F3B752";
            cell.CellType = TableCellTypes.Text;
            // Object 1 and object 2 each fill four cells following the same pattern: a name, a
            // date, and two code strings.
            cell.Value = calculation.FirstSlaveObjectName;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "4b9733e1-5bf1-4f8a-ad50-8f5556c95513";
            cell.CellType = TableCellTypes.Text;
            // Linked-object dates use the same MinSystemDate unset check, but format with
            // DefaultTimeMediumFormat instead of DefaultTimeFormat.
            cell.Value = calculation.FirstSlaveObjectDate > DateTime2.MinSystemDate ? calculation.FirstSlaveObjectDate.ToString(Config.DefaultTimeMediumFormat) : "";
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "605c0012-dc41-4ca0-94b4-3b6bf1fb4965";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.FirstSlaveObjectCode1;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "2fc49b48-6cfb-4f06-915a-505da6749ba0";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.FirstSlaveObjectCode2;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "64c7615d-90e8-4231-b401-315f41655ab8";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.SecondSlaveObjectName;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "6179bc4b-96e4-4149-9787-249e591a9823";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.SecondSlaveObjectDate > DateTime2.MinSystemDate ? calculation.SecondSlaveObjectDate.ToString(Config.DefaultTimeMediumFormat) : "";
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "155be53e-1070-49ec-aa1b-ece6448d2022";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.SecondSlaveObjectCode1;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "d84b28ba-20d3-40f1-8362-845149c31d8f";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.SecondSlaveObjectCode2;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "185C2D3A-4D1D-4988-B210-8F32945337E6";
            cell.CellType = TableCellTypes.Text;
            // Client, owner and the three KPI manager names are copied as plain strings without
            // lookup.
            cell.Value = calculation.CalculationClientFio;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "18A065A0-3907-431F-9F8B-19A7B55D275A";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.OwnerTitle;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "48af1391-8d7f-4f10-b904-8211d1add12e";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.KpiManagerName;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "d4360796-7f90-4309-87b0-adb8da007992";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.KpiManagerName_2;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "22ce7a6c-ad91-484c-8136-42cdca6b25d4";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.KpiManagerName_3;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "CE96A2BC-4E08-4EEB-B66B-79BADE0FD12A";
            cell.CellType = TableCellTypes.Text;
            // MoneyDescription fills the basis column and Annotation fills the comment column that
            // follows.
            cell.Value = calculation.MoneyDescription;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "87a256dc-4068-4a10-b9d0-dac710a97901";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.Annotation;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "9EDE25F2-562F-4A2F-874E-21D38192FEF7";
            cell.CellType = TableCellTypes.Text;
            // Legal and loyalty status enums become text through ToBaseViewRepresentation, the
            // same helper family used for filter titles.
            cell.Value = calculation.ClientLegalStatus.ToBaseViewRepresentation();
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "3E8121D5-3B51-497B-A46D-D9E0E043D654";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.ClientLoyaltyStatus.ToBaseViewRepresentation();
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "e53dcf55-6560-48af-8dec-a85967d28e0d";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.PartnerName;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "36dc6e84-2873-468d-a367-bbc2782d12ca";
            cell.CellType = TableCellTypes.Text;
            // The partner sum and the partner percentage are both formatted with FormatSumm.
            cell.Value = calculation.CalculatedPartnerSum.FormatSumm();
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "fd408775-46aa-4dc4-8b41-2843daa4a5da";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.PartnerPercent.FormatSumm();
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "dfe1475b-156d-4897-9dac-393e9a0d4441";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.ContractDocPackTitle;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "ab896f29-6e69-46db-93cb-9565193febae";
            cell.CellType = TableCellTypes.Text;
            cell.Value = calculation.ContractFamilyTitle;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "c969f4d7-074c-4b15-9c9f-aa814c9dd31b";
            cell.CellType = TableCellTypes.Text;
            // OperationTypes.None renders as an empty cell, consistent with the filter, which does
            // not offer None as an option.
            cell.Value = calculation.CalculationOperationType == OperationTypes.None ? "" : calculation.CalculationOperationType.ToBaseViewRepresentation();
            row.Cells.Add(cell);

            // The out parameter must be assigned before returning. This factory reports no flags,
            // so callers receive null rather than an empty sequence.
            userFlags = null;
            return row;
        }
    }
}
