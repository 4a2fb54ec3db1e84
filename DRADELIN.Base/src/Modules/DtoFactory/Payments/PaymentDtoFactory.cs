/*
 * Turns payment records (PayTask) into what the payment register shows: one of three DTO views for
 * a single record, the filter panel, the column set, and one table row per record. GetFilter
 * extends the base filter with fields built from static buffers and helper methods, and places
 * them in a main panel and an extended panel. GetColumns declares 53 columns with ids, captions,
 * widths and SQL sort expressions. RenderTableRow emits 53 cells keyed by the same ids, so the two
 * methods must change together. DefaultSortColumn names the number column, which sorts descending.
 * The class declares no fields, and each call reads the shared buffers as they stand at that
 * moment.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Money;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Strategy;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Modules.DtoFactory.Payments
{
    /// <summary>
    /// Supplies the payment register with its filter panel, its column set and one table row per
    /// PayTask. A column id in GetColumns and the ColumnId of the cell built for it in
    /// RenderTableRow must be the same string, so an id changed in one place must be changed in the
    /// other. The string comparison is exact, and the ids are mixed case as they stand.
    /// </summary>
    public class PaymentDtoFactory : BaseDtoFactory
    {
        #region Собственно DTO, настройка табличных представлений

        /// <summary>
        /// Returns null when item is null, and also when dtoViewType is none of the three cases
        /// handled below. A view type added to the enum stays null here until a case for it is
        /// added.
        /// </summary>
        public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName, Dictionary<string, string> filter, IBaseObject item, UserProfileDto userProfile)
        {
            // Returning here keeps a null item away from every DTO constructor, so the switch
            // below only ever sees a real object, though not necessarily a PayTask.
            if (item == null)
            {
                return null;
            }

            // The switch is the only place resultDto is assigned. Whatever it holds when the
            // switch ends, including the initial null, is what the caller receives.
            BaseObjectViewDto resultDto = null;

            // The "as" cast gives null for any object that is not a PayTask. That null is handed
            // to the DTO constructors unchanged, so a non-payment item does not stop at the null
            // check above.
            PayTask requestItem = item as PayTask;

            // Each case builds a new DTO from the same requestItem and userProfile, and only the
            // DTO type differs. Adding a view means adding a case that assigns resultDto and
            // breaks, as the three existing cases do.
            switch (dtoViewType)
            {
                case DtoObjectViewType.ContexView:
                    {
                        resultDto = new ContextViewPaymentDto(requestItem, userProfile);
                        break;
                    }

                case DtoObjectViewType.PrimaryView:
                    {
                        resultDto = new PrimaryPaymentDto(requestItem, userProfile);
                        break;
                    }

                case DtoObjectViewType.LiteView:
                    {
                        resultDto = new LiteViewPaymentDto(requestItem, userProfile);
                        break;
                    }
            }

            return resultDto;
        }

        #endregion

        #region Фильтр

        /// <summary>
        /// Builds on the base filter and then adds this module's fields. Values carry "-1" for "no
        /// restriction" wherever a "Неважно" or "all" entry exists. Fields added to PrimaryFields
        /// appear in the main panel, fields added to SecondaryFields in the extended one. Within
        /// each list, fields show in the order they are added.
        /// </summary>
        public override FilterDto GetFilter(Dictionary<string, string> currentValues, List<FilialSimpleDTO> currentFilials, List<CompanySimpleDTO> currentCompanies)
        {
            // The base filter is built first, so any fields it already placed in PrimaryFields or
            // SecondaryFields come before the ones added in this method. All additions here are
            // appends, and nothing is inserted or removed.
            var res = base.GetFilter(currentValues, currentFilials, currentCompanies);

            // These two variables are reused for every field below. Reassigning one after an Add
            // does not change the field already in a list, because the list holds the object and
            // not the variable.
            FilterFieldDto newItem;
            FilterFieldDto subItem;

            #region Филиалы

            // The flags passed here are forwarded as given. Their meaning comes from
            // GetUserFilialsField.
            newItem = GetUserFilialsField("ddlMoneyMoveFilials", currentFilials, currentValues, true, false, false);
            // The branch selector is the first field this module adds to the main panel. It is
            // built from currentFilials and currentValues as the caller passed them.
            res.PrimaryFields.Add(newItem);

            #endregion Филиалы

            #region Компания

            // The company combo is built from the currentCompanies list handed in by the caller,
            // not from a buffer read here, so the caller decides which companies are offered.
            newItem = GetCompanyComboBox("ddlMoneyMoveCompany", "Компания", currentCompanies);
            res.PrimaryFields.Add(newItem);

            #endregion

            #region Учетная дата

            // A date range field is a parent with two Date sub-items. The parent FieldId
            // "subField-<from>-<to>" lists the sub-item ids in order, so renaming a sub-item needs
            // the parent id changed too. The same pattern is used for every range below.
            newItem = new FilterFieldDto
            {
                FieldTitle = "Учетная дата",
                FieldId = "subField-dateMoneyMoveBegin-dateMoneyMoveEnd",
                SubItems = new List<FilterFieldDto>()
            };
            // The parent goes into the list before its sub-items are attached. This is safe
            // because the list keeps a reference to the same object, so sub-items added afterwards
            // are still part of the field the panel receives.
            res.PrimaryFields.Add(newItem);

            // Both bounds of every date range in this method start with Disabled set and an empty
            // DefaultValue. Only FieldTitle, FieldId and FieldType differ between ranges.
            subItem = new FilterFieldDto
            {
                FieldTitle = "с",
                FieldId = "dateMoneyMoveBegin",
                Disabled = true,
                FieldType = FilterFieldTypes.Date,
                DefaultValue = ""
            };
            newItem.SubItems.Add(subItem);

            subItem = new FilterFieldDto
            {
                FieldTitle = "по",
                FieldId = "dateMoneyMoveEnd",
                Disabled = true,
                FieldType = FilterFieldTypes.Date,
                DefaultValue = ""
            };
            newItem.SubItems.Add(subItem);

            #endregion Учетная дата

            // Built once and reused for the subcategory list below, so that both lists follow the
            // same category order. The ignore list further down fetches the categories again with
            // the same arguments.
            var categories = CategoriesFactory.GetSortedCategoryList(true, false, true);
            // Collects subcategory titles from every category in category order while the category
            // list is filled. Neither Add nor AddRange removes duplicates: if two categories each
            // have a subcategory titled "X", the subcategory filter lists "X" twice, with the same
            // value both times.
            var subCategoriesAll = new List<string>();

            #region категория

            // A CheckedList, so several categories can be chosen together with the leading "-1"
            // entry. The value list starts empty and is filled in the loop below.
            newItem = new FilterFieldDto
            {
                FieldTitle = "Категория оплаты",
                FieldType = FilterFieldTypes.CheckedList,
                FieldId = "ddlCategories",
                Values = new List<FilterFieldValueDto>()
            };

            // The "-1" entry is added before the loop so it is first in the list and matches the
            // DefaultValue set once the loop ends.
            newItem.Values.Add(new FilterFieldValueDto
            {
                Value = "-1",
                Title = "Все категории"
            });

            // One pass over the categories fills two things: a value in this list for each
            // category, and that category's subcategory titles in subCategoriesAll. An empty
            // category list leaves only the "-1" entry here and no subcategories at all.
            foreach (var category in categories)
            {
                // The value is the category ItemID as text, for example id 7 gives "7". The ignore
                // list further down builds its values from the same ItemID through string
                // interpolation, so one category carries the same value text in both lists.
                newItem.Values.Add(new FilterFieldValueDto
                {
                    Value = category.ItemID.ToString(),
                    Title = category.Title
                });

                // The additional services category takes its subcategories from the service list
                // rather than from category.SubCategories. The subcategory filter therefore offers
                // service titles for it.
                if (category.ItemID == PaymentCategories.Config.PaysCategoryAddServices)
                {
                    // специальный случай: категория скентроллены доп.услуги, список подкатегорий формируем по таблице доп.услуг
                    var drivedList = AddServices.Config.GetSortedAddSeviceList(true, null);
                    // Each service returned by GetSortedAddSeviceList(true, null) contributes its
                    // Title, in the order the call returns them. This category's own SubCategories
                    // are not read in this branch.
                    foreach (var drivedListService in drivedList)
                    {
                        subCategoriesAll.Add(drivedListService.Title);
                    }
                }
                else subCategoriesAll.AddRange(category.SubCategories);
            }

            // The default is set after the loop so it applies to the finished list. It matches the
            // "-1" entry added before the loop.
            newItem.DefaultValue = "-1";

            res.PrimaryFields.Add(newItem);

            #endregion Категория

            #region Подкатегория

            // Filled only from subCategoriesAll, so its content depends entirely on the category
            // loop above having run first. Moving this block above that loop would leave it empty.
            newItem = new FilterFieldDto
            {
                FieldTitle = "Подкатегория",
                FieldType = FilterFieldTypes.CheckedList,
                FieldId = "ctrlSubCat",
                Values = new List<FilterFieldValueDto>()
            };

            // A subcategory's value is its own title, so matching on the server side is by text,
            // not by id. An empty subCategoriesAll leaves a list with no entries at all.
            foreach (var subCat in subCategoriesAll)
            {
                // Value and Title are the same string, so two identical titles produce two entries
                // that cannot be told apart by value.
                newItem.Values.Add(new FilterFieldValueDto
                {
                    Value = subCat,
                    Title = subCat
                });
            }

            // No "-1" entry exists in this list, unlike the category list, yet the default is
            // still "-1".
            newItem.DefaultValue = "-1";

            res.PrimaryFields.Add(newItem);

            #endregion Подкатегория

            #region Источник

            // A CheckedList of sources with a leading "Неважно" entry. Entries come from
            // SourcesManager.SourcesBuffer as it stands at call time.
            newItem = new FilterFieldDto
            {
                FieldTitle = "Источник",
                FieldId = "ddlSources",
                FieldType = FilterFieldTypes.CheckedList,
                Values = new List<FilterFieldValueDto>()
            };
            newItem.Values.Add(new FilterFieldValueDto()
            {
                Title = "Неважно",
                Value = "-1"
            });

            // Only sources that are neither blocked nor hidden from filters are offered. The value
            // is Code, not an item id.
            var sources = SourcesManager.SourcesBuffer.Values.Where(x => !x.IsBlocked).ToList().Where(x => !x.HideInFilters).ToList();
            // Sources appear in the order the buffer enumerates its values after the two filters,
            // with no sort applied here. Value is source.Code as text, which is a different key
            // from the SourceTypeId used to colour the source cell in RenderTableRow.
            foreach (var source in sources)
            {
                newItem.Values.Add(new FilterFieldValueDto()
                {
                    Title = source.Title,
                    Value = source.Code.ToString()
                });
            }
            newItem.DefaultValue = "-1";
            res.PrimaryFields.Add(newItem);

            #endregion

            #region Направление

            // The direction combo is built for BaseObjectTypes.Calculation and receives
            // currentValues, while both flag lists below pass BaseObjectTypes.Request. Each helper
            // gets its own object type.
            newItem = GetPayDirectionCombo("ddlPayDirection", "Направление", BaseObjectTypes.Calculation, currentValues);
            res.PrimaryFields.Add(newItem);

            #endregion Направление

            #region Флаги

            // Two lists are built over the same flag set. The last argument decides which one they
            // are: false for flags to include, true for flags to exclude (ctrlExcludedFlags).
            newItem = GetFlagsMultySelect("ddlFlags", "Флаги", BaseObjectTypes.Request, currentValues, false);
            // Both flag lists read the same currentValues. Their FieldIds, ddlFlags and
            // ctrlExcludedFlags, keep their selections apart.
            res.PrimaryFields.Add(newItem);

            newItem = GetFlagsMultySelect("ctrlExcludedFlags", "Исключающие флаги", BaseObjectTypes.Request, currentValues, true);
            res.PrimaryFields.Add(newItem);

            #endregion

            #region Смена

            // Free text for the shift number. "Текущая" below is a separate checkbox, where "0"
            // means off.
            newItem = new FilterFieldDto(){
                FieldTitle="№Смены",
                FieldType=FilterFieldTypes.Text, 
                FieldId="txtOperationExchangeNumber", 
                DefaultValue=""
            };
            // Shift number and the "Текущая" checkbox are two separate fields next to each other
            // in the main panel. Nothing here links them, so both can be set at once.
            res.PrimaryFields.Add(newItem);

            newItem = new FilterFieldDto()
            {
                FieldTitle = "Текущая",
                FieldType = FilterFieldTypes.CheckBox,
                FieldId = "chbCurrentOperationExchange",
                DefaultValue = "0"
            };
            // Checkbox defaults in this method are "0", the same convention the merge checkbox
            // below uses.
            res.PrimaryFields.Add(newItem);

            #endregion

            // This checkbox sits outside any region but is still appended to PrimaryFields. It is
            // the last main-panel field, and every field after it goes to SecondaryFields.
            newItem = new FilterFieldDto
            {
                FieldTitle = "Склеить по операциям",
                FieldType = FilterFieldTypes.CheckBox,
                FieldId = "chbOperationsMerge",
                DefaultValue = "0"
            };
            res.PrimaryFields.Add(newItem);

            #region Тип доходов-расходов

            // The first field of the extended panel. It offers "-1" plus three ProfitTypes values
            // in the order Profit, Expense, None, each titled by ToBaseViewRepresentation.
            newItem = new FilterFieldDto
            {
                FieldTitle = "Доходы-расходы",
                FieldType = FilterFieldTypes.CheckedList,
                FieldId = "ddlProfitTypeNew",
                Values = new List<FilterFieldValueDto>()
            };
            newItem.Values.Add(new FilterFieldValueDto()
            {
                Title = "Неважно",
                Value = "-1"
            });
            // Values are the integer values of the ProfitTypes enum, written as text.
            newItem.Values.Add(new FilterFieldValueDto()
            {
                Title = ProfitTypes.Profit.ToBaseViewRepresentation(),
                Value = $"{(int)ProfitTypes.Profit}"
            });
            newItem.Values.Add(new FilterFieldValueDto()
            {
                Title = ProfitTypes.Expense.ToBaseViewRepresentation(),
                Value = $"{(int)ProfitTypes.Expense}"
            });
            newItem.Values.Add(new FilterFieldValueDto()
            {
                Title = ProfitTypes.None.ToBaseViewRepresentation(),
                Value = $"{(int)ProfitTypes.None}"
            });
            newItem.DefaultValue = "-1";
            // From here to the end of the method every field is appended to SecondaryFields, 14 in
            // all. The main panel gets 12 from this method.
            res.SecondaryFields.Add(newItem);

            #endregion

            #region Тип объекта

            // A Combobox, so only one object type can be chosen, unlike the CheckedList fields
            // around it. Only Auto, Contract and Client are offered besides the "Неважно" entry.
            newItem = new FilterFieldDto
            {
                FieldTitle = "Тип объекта",
                FieldType = FilterFieldTypes.Combobox,
                FieldId = "ddlObjectType",
                Values = new List<FilterFieldValueDto>()
            };
            // "Неважно" here is the enum name of BaseObjectTypes.None, not its integer value,
            // while every other entry uses the integer. The default below matches the name form.
            newItem.Values.Add(new FilterFieldValueDto()
            {
                Title = "Неважно",
                Value = $"{BaseObjectTypes.None}"
            });
            newItem.Values.Add(new FilterFieldValueDto()
            {
                Title = BaseObjectTypes.Auto.ToBaseViewRepresentation(),
                Value = $"{(int)BaseObjectTypes.Auto}"
            });
            newItem.Values.Add(new FilterFieldValueDto()
            {
                Title = BaseObjectTypes.Contract.ToBaseViewRepresentation(),
                Value = $"{(int)BaseObjectTypes.Contract}"
            });
            newItem.Values.Add(new FilterFieldValueDto()
            {
                Title = BaseObjectTypes.Client.ToBaseViewRepresentation(),
                Value = $"{(int)BaseObjectTypes.Client}"
            });
            // Written with the same interpolation as the "Неважно" value above, so the default and
            // that entry produce the same string.
            newItem.DefaultValue = $"{BaseObjectTypes.None}";
            res.SecondaryFields.Add(newItem);

            #endregion

            #region Юридический статус

            // The legal status list is built by a helper for BaseObjectTypes.Client from
            // currentValues. Its values are whatever that helper produces.
            newItem = GetClientLegalTypeMultySelect("ddlClientLegalType", "Юридический статус", BaseObjectTypes.Client, currentValues);
            res.SecondaryFields.Add(newItem);

            #endregion

            #region Уровень лояльности

            // The loyalty list also targets BaseObjectTypes.Client. Its FieldId,
            // ddlContractsCountType, is the key the selection is sent under, whatever the caption
            // says.
            newItem = GetClientLoyaltyStatusMultySelect("ddlContractsCountType", "Уровень лояльности", BaseObjectTypes.Client, currentValues);
            res.SecondaryFields.Add(newItem);

            #endregion

            #region Начисление партнеру

            // A tri-state combo: "-1" any, "1" has a partner accrual, "0" has none.
            newItem = new FilterFieldDto
            {
                FieldTitle = "Начисление партнеру",
                FieldType = FilterFieldTypes.Combobox,
                FieldId = "ddlPartnerCalculation",
                Values = new List<FilterFieldValueDto>()
            };
            newItem.Values.Add(new FilterFieldValueDto()
            {
                Title = "Неважно",
                Value = "-1"
            });
            newItem.Values.Add(new FilterFieldValueDto()
            {
                Title = "Есть",
                Value = "1"
            });
            newItem.Values.Add(new FilterFieldValueDto()
            {
                Title = "Нет",
                Value = "0"
            });
            newItem.DefaultValue = "-1";
            res.SecondaryFields.Add(newItem);

            #endregion

            #region Начисление партнеру

            // A separate field from the partner accrual combo above, even though the two share a
            // region heading. It is a CheckedList with FieldId ddlPartnerPaydStatus, where "0" is
            // "Не оплачено" and "1" is "Оплачено".
            newItem = new FilterFieldDto
            {
                FieldTitle = "Статус начисления",
                FieldType = FilterFieldTypes.CheckedList,
                FieldId = "ddlPartnerPaydStatus",
                Values = new List<FilterFieldValueDto>()
            };
            newItem.Values.Add(new FilterFieldValueDto()
            {
                Title = "Неважно",
                Value = "-1"
            });
            newItem.Values.Add(new FilterFieldValueDto()
            {
                Title = "Не оплачено",
                Value = "0"
            });
            newItem.Values.Add(new FilterFieldValueDto()
            {
                Title = "Оплачено",
                Value = "1"
            });
            newItem.DefaultValue = "-1";
            res.SecondaryFields.Add(newItem);

            #endregion

            #region исключить категорию

            // Lists categories to exclude, alongside the ddlCategories list that includes them.
            // The two FieldIds keep the selections apart, so the same category can be chosen in
            // both.
            newItem = new FilterFieldDto
            {
                FieldTitle = "Исключить категории оплаты",
                FieldType = FilterFieldTypes.CheckedList,
                FieldId = "ddlIgnoreCategories",
                Values = new List<FilterFieldValueDto>()
            };
            newItem.Values.Add(new FilterFieldValueDto()
            {
                Title = "Неважно",
                Value = "-1"
            });

            // Offers the same categories as the category filter, for exclusion. The additional
            // services special case is not needed here because only categories are listed.
            var cats = CategoriesFactory.GetSortedCategoryList(true, false, true);
            // Iterates a second category list fetched with the same arguments as the first. The
            // entries and their order here match the category filter only if that call returns the
            // same result both times.
            foreach (var category in cats)
            {
                newItem.Values.Add(new FilterFieldValueDto()
                {
                    Title = category.Title,
                    Value = $"{category.ItemID}"
                });
            }

            newItem.DefaultValue = "-1";
            res.SecondaryFields.Add(newItem);
            #endregion

            #region Сумма

            // The bounds are free text, so nothing on this side parses them or checks them as
            // numbers.
            newItem = new FilterFieldDto
            {
                FieldTitle = "Сумма",
                FieldId = "subField-txtSummFrom-txtSummTo",
                SubItems = new List<FilterFieldDto>()
            };
            // The sum range is appended before its two bounds are attached, the same pattern as
            // the date ranges.
            res.SecondaryFields.Add(newItem);

            // Both bounds are Text fields with an empty default, like the shift number field.
            subItem = new FilterFieldDto
            {
                FieldTitle = "от",
                FieldId = "txtSummFrom",
                Disabled = true,
                FieldType = FilterFieldTypes.Text,
                DefaultValue = ""
            };
            newItem.SubItems.Add(subItem);
            
            subItem = new FilterFieldDto
            {
                FieldTitle = "до",
                FieldId = "txtSummTo",
                Disabled = true,
                FieldType = FilterFieldTypes.Text,
                DefaultValue = ""
            };
            newItem.SubItems.Add(subItem);
            #endregion Сумма

            #region Пакет документов

            // A CheckedList of document packs whose values are each pack's Alias, not a numeric
            // id.
            newItem = new FilterFieldDto
            {
                FieldTitle = "Пакет документов",
                FieldType = FilterFieldTypes.CheckedList,
                FieldId = "ddlContractsType",
                Values = new List<FilterFieldValueDto>()
            };
       
            newItem.Values.Add(new FilterFieldValueDto()
            {
                Title = "Неважно",
                Value = "-1"
            });

            // A pack with a null Alias gets an empty string value. No DefaultValue is set for this
            // field, unlike its neighbours.
            var documentsPacks = StrategyHelper.Instance.GetContractTypes(true);

            // Packs are listed in the order GetContractTypes(true) returns them. A null Alias
            // turns into "", so two packs without an alias share the same value.
            foreach (var documentsPack in documentsPacks)
            {
                newItem.Values.Add(new FilterFieldValueDto()
                {
                    Value = documentsPack.Alias ?? "",
                    Title = documentsPack.Title
                });
            }
            res.SecondaryFields.Add(newItem);

            #endregion

            #region Тип договора
            // Contract family values are the integer values of DogovorFamily written as text, the
            // same form as the profit and object type lists.
            newItem = new FilterFieldDto
            {
                FieldTitle = "Тип договора",
                FieldType = FilterFieldTypes.CheckedList,
                FieldId = "ddlContractFamilyTypes",
                Values = new List<FilterFieldValueDto>()
            };

            newItem.Values.Add(new FilterFieldValueDto()
            {
                Title = "Неважно",
                Value = "-1"
            });

            // The contract families offered depend on the project type. Agency offers only Lease.
            // Any other project type leaves only the "Неважно" entry.
            switch (Config.CurrentProjectType)
            {
                // Agency projects offer a single family, Lease, after the "Неважно" entry.
                case ProjectType.Agency:
                {
                    newItem.Values.Add(new FilterFieldValueDto()
                    {
                        Value = $"{(int)DogovorFamily.Lease}",
                        Title = DogovorFamily.Lease.ToBaseViewRepresentation()
                    });
                    break;
                }
                // XLombard projects offer six families in this order: Loan, PlainLeasing,
                // Commission, Lease, Purchase, Sale. Lease has the same value here as in the
                // Agency case because both use (int)DogovorFamily.Lease.
                case ProjectType.XLombard:
                {
                    newItem.Values.Add(new FilterFieldValueDto()
                    {
                        Value = $"{(int)DogovorFamily.Loan}",
                        Title = DogovorFamily.Loan.ToBaseViewRepresentation()
                    });
                    newItem.Values.Add(new FilterFieldValueDto()
                    {
                        Value = $"{(int)DogovorFamily.PlainLeasing}",
                        Title = DogovorFamily.PlainLeasing.ToBaseViewRepresentation()
                    });
                    newItem.Values.Add(new FilterFieldValueDto()
                    {
                        Value = $"{(int)DogovorFamily.Commission}",
                        Title = DogovorFamily.Commission.ToBaseViewRepresentation()
                    });
                    newItem.Values.Add(new FilterFieldValueDto()
                    {
                        Value = $"{(int)DogovorFamily.Lease}",
                        Title = DogovorFamily.Lease.ToBaseViewRepresentation()
                    });
                    newItem.Values.Add(new FilterFieldValueDto()
                    {
                        Value = $"{(int)DogovorFamily.Purchase}",
                        Title = DogovorFamily.Purchase.ToBaseViewRepresentation()
                    });
                    newItem.Values.Add(new FilterFieldValueDto()
                    {
                        Value = $"{(int)DogovorFamily.Sale}",
                        Title = DogovorFamily.Sale.ToBaseViewRepresentation()
                    });
                    break;
                }
            }
            // The default is set after the switch, so it holds for every project type, including
            // the ones whose list has only the "Неважно" entry.
            newItem.DefaultValue = "-1";
            res.SecondaryFields.Add(newItem);

            #endregion Тип договора


            #region Дата начисления

            // The calculation date range follows the same parent and sub-item pattern. Its parent
            // FieldId must keep naming dateCalculationBegin and dateCalculationEnd in that order.
            newItem = new FilterFieldDto
            {
                FieldId = "subField-dateCalculationBegin-dateCalculationEnd",
                FieldTitle = "Дата начисления",
                SubItems = new List<FilterFieldDto>()
            };
            res.SecondaryFields.Add(newItem);

            subItem = new FilterFieldDto
            {
                FieldTitle = "с",
                FieldId = "dateCalculationBegin",
                Disabled = true,
                FieldType = FilterFieldTypes.Date,
                DefaultValue = ""
            };
            newItem.SubItems.Add(subItem);

            subItem = new FilterFieldDto
            {
                FieldTitle = "по",
                FieldId = "dateCalculationEnd",
                Disabled = true,
                FieldType = FilterFieldTypes.Date,
                DefaultValue = ""
            };
            newItem.SubItems.Add(subItem);

            #endregion Дата начисления

            #region Дата договора

            // The contract date range. Its sub-item ids dateContractBegin and dateContractEnd are
            // the ones listed in the parent FieldId.
            newItem = new FilterFieldDto
            {
                FieldTitle = "Дата договора",
                FieldId = "subField-dateContractBegin-dateContractEnd",
                SubItems = new List<FilterFieldDto>()
            };
            res.SecondaryFields.Add(newItem);

            subItem = new FilterFieldDto
            {
                FieldTitle = "с",
                FieldId = "dateContractBegin",
                Disabled = true,
                FieldType = FilterFieldTypes.Date,
                DefaultValue = ""
            };
            newItem.SubItems.Add(subItem);

            subItem = new FilterFieldDto
            {
                FieldTitle = "по",
                FieldId = "dateContractEnd",
                Disabled = true,
                FieldType = FilterFieldTypes.Date,
                DefaultValue = ""
            };
            newItem.SubItems.Add(subItem);

            #endregion Дата договора

            #region Последнее изменение

            // The last modification range. Its sub-item ids use the dt prefix and From/To
            // suffixes, and the parent FieldId repeats them exactly.
            newItem = new FilterFieldDto
            {
                FieldTitle = "Последнее изменение",
                FieldId = "subField-dtLastModificationFrom-dtLastModificationTo",
                SubItems = new List<FilterFieldDto>()
            };
            res.SecondaryFields.Add(newItem);

            subItem = new FilterFieldDto
            {
                FieldTitle = "с",
                FieldId = "dtLastModificationFrom",
                Disabled = true,
                FieldType = FilterFieldTypes.Date,
                DefaultValue = ""
            };
            newItem.SubItems.Add(subItem);

            subItem = new FilterFieldDto
            {
                FieldTitle = "по",
                FieldId = "dtLastModificationTo",
                Disabled = true,
                FieldType = FilterFieldTypes.Date,
                DefaultValue = ""
            };
            newItem.SubItems.Add(subItem);

            #endregion Последнее изменение


            #region Инвестор

            // A Combobox, so at most one investor is chosen. The "-1" entry doubles as the default
            // set after the loop.
            newItem = new FilterFieldDto
            {
                FieldTitle = "Инвестор",
                FieldType = FilterFieldTypes.Combobox,
                FieldId = "ddlInvestors",
                Values = new List<FilterFieldValueDto>()
            };

            // The "no investor" entry has an empty title rather than "Неважно". Investors are
            // listed in the order the cache enumerates them.
            newItem.Values.Add(new FilterFieldValueDto()
            {
                Value = "-1",
                Title = ""
            });

            // Value is the investor ItemID as text and Title is InvestorName. An empty cache
            // leaves only the untitled "-1" entry.
            foreach (var investor in Investors.Config.InvestorsCache.Values)
            {
                newItem.Values.Add(new FilterFieldValueDto()
                {
                    Value = investor.ItemID.ToString(),
                    Title = investor.InvestorName
                });
            }
            newItem.DefaultValue = "-1";
            res.SecondaryFields.Add(newItem);

            #endregion Инвестор
            
            // Returns the base filter extended with 12 main-panel and 14 extended-panel fields,
            // each list in the order added above.
            return res;
        }

        #endregion

        /// <summary>
        /// Must equal the id of the "Номер" column in GetColumns, so that default sorting runs on
        /// Id.
        /// </summary>
        public override string DefaultSortColumn
        {
            get
            {
                return "6E7FD4AD-152D-47A5-A825-FF9B5D384169";
            }
        }

        public override SortModes DefaultSortDirection
        {
            get
            {
                // Together with DefaultSortColumn this sorts the register by the "Id" expression,
                // largest first. For example, records with ids 10, 11 and 12 are shown as 12, 11,
                // 10.
                return SortModes.DESC;
            }
        }

        /// <summary>
        /// Each entry takes the column id, the caption, the width, a flag, and a sort expression.
        /// Where a sort expression is given, it is SQL placed as is. An empty string leaves no
        /// expression. Columns with IsUsage = false are defined but start hidden. Column order here
        /// is the default display order.
        /// </summary>
        public override List<ColumnSettings> GetColumns()
        {
            // 53 columns in all. 14 leave IsUsage as the constructor sets it: Номер, О.Смена,
            // Филиал, Учетная дата, Категория, Подкатегория, Поступление, Списание, Объект 1,
            // Клиент, Сотрудник, Источник, Основание and Флаги. The other 39 set it to false.
            // "Поступление" and "Списание" sort by CASE expressions that give NULL for rows of the
            // other payDirection, so a row with payDirection 2 has a NULL key in "Поступление".
            // Where NULLs land in the sort is up to the database. Some sort keys differ from the
            // displayed field: "Объект 1" sorts by dogovorStringNumber but shows
            // FirstSlaveObjectName.
            var list = new List<ColumnSettings>
            {
                new ColumnSettings("6E7FD4AD-152D-47A5-A825-FF9B5D384169", "Номер", 70, true, "Id"),
                new ColumnSettings("ff7d1ebc-72fb-4921-93bb-dd43df3b03dd", "Последнее изменение", 120, false, "lastmodification")
                {
                    IsUsage = false
                },
                new ColumnSettings("eafdd1e3-13d7-4881-8884-9d186f9704b7", "О.Смена", 70, false, "operationsExchangeId"),
                new ColumnSettings("ca2232aa-22cd-4e2e-aeff-3e987f2d6453", "К.Смена", 70, false, "cachExchangeId")
                {
                    IsUsage = false
                },
                new ColumnSettings("bb1d2e51-6c1b-41ff-8635-7a6570bd04ed", "Филиал", 120, true, ""),
                new ColumnSettings("c5798769-00f5-457a-97e4-1ae8c7c10438", "Компания", 120, false, "companyId")
                {
                    IsUsage = false
                },
                new ColumnSettings("D8FB02FD-8234-4080-A309-338CD197B1D1", "Учетная дата", 120, true, "factCreationDate"),
                new ColumnSettings("18C233E4-6CCB-4A84-8C77-6080657CC9EC", "Время операции", 130, false, "creationtime")
                {
                    IsUsage = false
                },
                new ColumnSettings("3B0AA542-3F18-4CF2-BAA7-5B5DE70E250E", "Категория", 200, true, "objectid_1"),
                new ColumnSettings("394BC83A-BF7B-413A-BC91-938A12ED60E6", "Подкатегория", 200, true, "subCategory"),
                new ColumnSettings("8CF25FB0-9EC3-46F3-A203-D7D99507D179", "Поступление", 100, true, "CASE WHEN payDirection = 1 THEN floatSumm END"),
                new ColumnSettings("AE8DF4D2-5456-42B5-BECB-3147587C49F2", "Списание", 100, true, "CASE WHEN payDirection = 2 THEN floatSumm END"),
                new ColumnSettings("ead047f4-7243-4e28-ae39-063fcd632e2e", "Сумма", 100, false, "CASE WHEN payDirection = 1 THEN floatSumm ELSE -1*floatSumm END")
                {
                    IsUsage = false
                },
                new ColumnSettings("885eb35f-6866-4ffe-a8c4-f51e3ba7facd", "Чек", 40, true, "CashCheckIsPrinted")
                {
                    IsUsage = false
                },
                new ColumnSettings("1e9598c2-4745-4987-9c3b-57a5508f54f4", "Сумма.Н", 100, false, "paydSum")
                {
                    IsUsage = false
                },
                new ColumnSettings("9d25482b-5e88-4411-b461-4cf347f745a0", "Бонусы", 100, false, "CalculatedBonuses")
                {
                    IsUsage = false
                },
                new ColumnSettings("EF7B9133-F366-46DA-A06C-76CFDB3EDBBD", "Доход-расход", 150, false, "profitType")
                {
                    IsUsage = false
                },
                new ColumnSettings("10C16CF0-DD13-47B0-81D0-A48D26D7B259", "Период с", 100, true, "amountIntervalBegin")
                {
                    IsUsage = false
                },
                new ColumnSettings("1126B206-FA72-42BB-834F-0635ABECEF8C", "Период по", 100, true, "amountIntervalEnd")
                {
                    IsUsage = false
                },
                new ColumnSettings("EC59619F-7D6F-4075-B3F6-C4F986D70F1C", "Кол-во", 100, true, "itemsCount")
                {
                    IsUsage = false
                },
                new ColumnSettings("3B1C72BA-46D0-4814-9C50-2CABE9F3B752", "Объект 1", 230, true, "dogovorStringNumber"),
                new ColumnSettings("f3c487cc-e827-4890-bbb2-ee70bf55b772", "Объект 1.Id", 70, true, "")
                {
                    IsUsage = false
                },
                new ColumnSettings("519d4f48-e702-41b5-ac1f-1efa9e1520cd", "Объект 1.Дата", 120, true, "FirstSlaveObjectDate")
                {
                    IsUsage = false
                },
                new ColumnSettings("3ee3950e-cce7-4b2a-8979-6daeecf949e8", "Объект 1.Код1", 70, true, "SlaveObjectCode1")
                {
                    IsUsage = false
                },
                new ColumnSettings("c349a7a1-44d8-4cb3-ba38-dd70558c4c56", "Объект 1.Код2", 70, true, "SlaveObjectCode2")
                {
                    IsUsage = false
                },
                new ColumnSettings("9ffbb844-fd5c-4b19-a546-6ebf726b7a21", "Объект 2", 230, true, "SecondaryObjectName")
                {
                    IsUsage = false
                },
                new ColumnSettings("3b6060a8-e108-426b-9fbe-cb980a6f6349", "Объект 2.Id", 70, true, "")
                {
                    IsUsage = false
                },
                new ColumnSettings("c633ac5b-89b7-4190-8285-a18c888a56e2", "Объект 2.Дата", 120, true, "SecondSlaveObjectDate")
                {
                    IsUsage = false
                },
                new ColumnSettings("71213c7e-3daa-4777-ac60-cfd43e857058", "Объект 2.Код1", 70, true, "SecondaryObjectCode1")
                {
                    IsUsage = false
                },
                new ColumnSettings("5820869a-51b1-4903-b885-6866edd7d5e4", "Объект 2.Код2", 70, true, "SecondaryObjectCode2")
                {
                    IsUsage = false
                },
                new ColumnSettings("506d73ae-e6cf-452e-8fe0-74cf47e05e63", "Код начисления", 70, true, "calculationId")
                {
                    IsUsage = false
                },
                new ColumnSettings("e4127dfa-d1bf-4d98-9f37-ff1814dd9903", "Дата начисления", 70, true, "CalculationAccountDate")
                {
                    IsUsage = false
                },
                new ColumnSettings("185C2D3A-4D1D-4988-B210-8F32945337E6", "Клиент", 250, true, "dogovorClientFio"),
                new ColumnSettings("18A065A0-3907-431F-9F8B-19A7B55D275A", "Сотрудник", 150, true, "ownername"),
                new ColumnSettings("2521496f-920f-443f-b45e-b2bc3dea19a3", "Ответственный", 150, true, "LinkedWorkerId")
                {
                    IsUsage = false
                },
                new ColumnSettings("62d014bd-3a43-4946-8dac-2dc3ca52b8b6", "Заявку создал", 150, true, "RequestCreatorManagerName")
                {
                    IsUsage = false
                },
                new ColumnSettings("3efd1c2c-e114-4807-a37c-c4583580ce9b", "Договор создал", 150, true, "openedContractManagerName")
                {
                    IsUsage = false
                },
                new ColumnSettings("6a3eeaba-8d11-4a7a-a268-879458adef9a", "Договор оформил", 150, true, "SignContractManagerName")
                {
                    IsUsage = false
                },
                new ColumnSettings("9dc6a326-c3a6-440d-99f7-6402aacc2899", "Первый платеж", 150, true, "FirstPaymentManagerName")
                {
                    IsUsage = false
                },
                new ColumnSettings("48af1391-8d7f-4f10-b904-8211d1add12e", "KPI-1", 150, true, "kpiManagerName")
                {
                    IsUsage = false
                },
                new ColumnSettings("d4360796-7f90-4309-87b0-adb8da007992", "KPI-2", 150, true, "kpiManagerName_2")
                {
                    IsUsage = false
                },
                new ColumnSettings("22ce7a6c-ad91-484c-8136-42cdca6b25d4", "KPI-3", 150, true, "kpiManagerName_3")
                {
                    IsUsage = false
                },
                new ColumnSettings("12578892-6448-4427-BC45-56D084783FA4", "Источник", 230, true, "objectid_3"),
                new ColumnSettings("CE96A2BC-4E08-4EEB-B66B-79BADE0FD12A", "Основание", 250, true, ""),
                new ColumnSettings("71b35883-d028-43c0-a4ab-cd3c2c3140b5", "Комментарий", 150, true, "")
                {
                    IsUsage = false
                },
                new ColumnSettings("9EDE25F2-562F-4A2F-874E-21D38192FEF7", "Юридический статус", 150, true, "ClientLegalStatus")
                {
                    IsUsage = false
                },
                new ColumnSettings("3E8121D5-3B51-497B-A46D-D9E0E043D654", "Уровень лояльности", 180, true, "ClientLoyaltyStatus")
                {
                    IsUsage = false
                },
                new ColumnSettings("e53dcf55-6560-48af-8dec-a85967d28e0d", "Партнер", 250, true, "PartnerName")
                {
                    IsUsage = false
                },
                new ColumnSettings("36dc6e84-2873-468d-a367-bbc2782d12ca", "Партнер.Сумма", 100, true, "CalculatedPartnerSum")
                {
                    IsUsage = false
                },
                new ColumnSettings("fd408775-46aa-4dc4-8b41-2843daa4a5da", "Партнер.%", 70, true, "PartnerPercent")
                {
                    IsUsage = false
                },
                new ColumnSettings("d6bd3595-fd45-4915-b7be-cc191a19b440", "Флаги", 70, false, ""),
                new ColumnSettings("7634dd68-ce0f-4dd1-8af9-90737f476f51", "Пакет документов", 140, false, "ContractDocPackTypeCode")
                {
                    IsUsage = false
                },
                new ColumnSettings("92ab38d5-c596-4c70-ac59-14260b82887d", "Тип договора", 140, false, "ContractFamilyTypeCode")
                {
                    IsUsage = false
                }
            };
            // Columns given "" as their sort expression are the branch, the two object ids, the
            // basis, the comment and the flags columns. The signed "Сумма" column sorts by
            // floatSumm made negative when payDirection is not 1; for example 500 outgoing sorts
            // as -500.
            return list;
        }

        /// <summary>
        /// Builds the cells in the same order as GetColumns. Each cell is matched to its column by
        /// ColumnId, not by its position. A null or non-PayTask obj throws at the first property
        /// read. userFlags is assigned only through RenderFlags near the end, so an exception
        /// earlier leaves it unassigned.
        /// </summary>
        public override TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<FlagInfo> userFlags)
        {
            PayTask item = obj as PayTask;

            // The row's Id and Title come straight from the PayTask. Cells starts empty and gets
            // exactly one cell per region below, 53 in all, matching the column count in
            // GetColumns.
            TableRowDto res = new TableRowDto
            {
                Id = item.Id,
                Title = item.BaseObjectName,
                Cells = new List<TableCellDto>()
            };

            // Reused for every cell. Each Add keeps the object just built, so reassigning newCell
            // afterwards does not alter cells already in the row.
            TableCellDto newCell = null;

            #region Cells

            #region Номер

            // The only cell typed TableCellTypes.Id. Its Value is item.Number as it is, with no
            // formatting applied here.
            newCell = new TableCellDto
            {
                ColumnId = "6E7FD4AD-152D-47A5-A825-FF9B5D384169",
                CellType = TableCellTypes.Id,
                Value = item.Number
            };
            res.Cells.Add(newCell);

            #endregion Номер

            #region Последнее изменение

            // A date no later than DateTime2.MinSystemDate is treated as unset and shown as "".
            // The same test guards the period, object and calculation dates. This cell sets no
            // CellType, unlike its neighbours, so it keeps the default of TableCellDto.
            newCell = new TableCellDto
            {
                ColumnId = "ff7d1ebc-72fb-4921-93bb-dd43df3b03dd",
                Value = item.LastModification > DateTime2.MinSystemDate ? item.LastModification.ToString(Config.DefaultDateFormat) : ""
            };
            res.Cells.Add(newCell);

            #endregion Последнее изменение

            #region Номер операционной смены

            // The shift id is printed without the "greater than 0" test used for the calculation
            // id, so every value is shown as it is.
            newCell = new TableCellDto()
            {
                ColumnId = "eafdd1e3-13d7-4881-8884-9d186f9704b7",
                CellType = TableCellTypes.Text,
                Value = item.OperationsExchangeId.ToString(),
            };
            // Marks a row whose operational shift is due for recalculation by giving the cell a
            // pink background.
            if (item.NeedRecalcOperationsExchange)
            {
                // Both colours are sent as hex strings from ConvertColorToHex. Rows without the
                // recalculation mark leave this cell's colours unset.
                newCell.BackColor = Color.Pink.ConvertColorToHex();
                newCell.TextColor = Color.Black.ConvertColorToHex();
            }
            res.Cells.Add(newCell);
            #endregion
            #region Номер кассовой смены

            newCell = new TableCellDto()
            {
                ColumnId = "ca2232aa-22cd-4e2e-aeff-3e987f2d6453",
                CellType = TableCellTypes.Text,
                Value = item.CashExchangeId.ToString(),
            };
            res.Cells.Add(newCell);
            #endregion
            #region Филиал

            // The branch title comes from a buffer lookup by FilialId. What an unknown id returns
            // is up to GetFilialTitleFromBuffer.
            newCell = new TableCellDto
            {
                ColumnId = "bb1d2e51-6c1b-41ff-8635-7a6570bd04ed",
                CellType = TableCellTypes.Text,
                Value = FilialsFactory.GetFilialTitleFromBuffer(item.FilialId)
            };
            res.Cells.Add(newCell); 
            #endregion
            #region Компания

            // The lookup is guarded by ContainsKey, so a CompanyId missing from CompaniesBuffer
            // gives an empty cell instead of reaching the indexer.
            newCell = new TableCellDto
            {
                ColumnId = "c5798769-00f5-457a-97e4-1ae8c7c10438",
                CellType = TableCellTypes.Text,
                Value = Companies.Config.CompaniesBuffer.ContainsKey(item.CompanyId) ? Companies.Config.CompaniesBuffer[item.CompanyId].CompanyShortName : "",
            };
            res.Cells.Add(newCell);
            #endregion
            #region Дата создания платежа (Учетная)

            // AccountingDate goes through GetSmartYearTimeString without the MinSystemDate test
            // applied to the period dates, so it is formatted whatever its value.
            newCell = new TableCellDto
            {
                ColumnId = "D8FB02FD-8234-4080-A309-338CD197B1D1",
                CellType = TableCellTypes.Text,
                Value = CommonTools.GetSmartYearTimeString(item.AccountingDate)
            };
            res.Cells.Add(newCell); 
            #endregion
            #region Время создания

            // Shows only the time part of CreationTime, using Config.DefaultTimeFormat. Its column
            // sorts by the creationtime expression.
            newCell = new TableCellDto
            {
                ColumnId = "18C233E4-6CCB-4A84-8C77-6080657CC9EC",
                CellType = TableCellTypes.Text,
                Value = item.CreationTime.ToString(Config.DefaultTimeFormat)
            };
            res.Cells.Add(newCell);

            #endregion Время создания

            #region категория

            // The text is item.CategoryTitle, while the colour below is looked up separately by
            // item.CategoryId. The two come from different fields of the record.
            newCell = new TableCellDto
            {
                ColumnId = "3B0AA542-3F18-4CF2-BAA7-5B5DE70E250E",
                CellType = TableCellTypes.Text,
                Value = item.CategoryTitle
            };

            // The colour comes from the category buffer when it is loaded and holds the category.
            // Otherwise the cell keeps its default colour.
            if (PaymentCategories.Config.CategoriesBuffer != null && PaymentCategories.Config.CategoriesBuffer.ContainsKey(item.CategoryId))
            {
                // The buffer is read through its indexer only after the null and ContainsKey
                // checks above, so a missing buffer or category never reaches this line.
                var category = PaymentCategories.Config.CategoriesBuffer[item.CategoryId];
                if (!string.IsNullOrEmpty(category.ColorCode))
                {
                    // The stored ColorCode is turned into a Color and back into hex, so the cell
                    // gets the form ConvertColorToHex produces whatever form the code is stored
                    // in. An empty code leaves the cell without a background colour.
                    newCell.BackColor = category.ColorCode.ConvertToColor().ConvertColorToHex();
                }
            }

            res.Cells.Add(newCell);

            #endregion категория

            #region Подкатегория

            newCell = new TableCellDto
            {
                ColumnId = "394BC83A-BF7B-413A-BC91-938A12ED60E6",
                CellType = TableCellTypes.Text,
                Value = item.SubCategory
            };
            res.Cells.Add(newCell);

            #endregion Подкатегория

            #region Сумма поступления

            // Sum is shown for In and for Internal. Together with the next cell, an Internal
            // payment of 1000 shows the same formatted 1000 under both "Поступление" and
            // "Списание", while a direction other than In, Out or Internal leaves both empty.
            newCell = new TableCellDto
            {
                ColumnId = "8CF25FB0-9EC3-46F3-A203-D7D99507D179",
                CellType = TableCellTypes.Text,
                Value = item.Direction == MoneyDirection.In || item.Direction == MoneyDirection.Internal ? item.Sum.FormatSumm() : ""
            };
            res.Cells.Add(newCell);

            #endregion Сумма поступления

            #region Сумма списания

            // Sum is shown for Out and for Internal, so only In payments leave this cell empty.
            newCell = new TableCellDto
            {
                ColumnId = "AE8DF4D2-5456-42B5-BECB-3147587C49F2",
                CellType = TableCellTypes.Text,
                Value = item.Direction == MoneyDirection.Out || item.Direction == MoneyDirection.Internal ? item.Sum.FormatSumm() : ""
            };
            res.Cells.Add(newCell);

            #endregion Сумма списания

            #region Сумма

            // DirectionSum carries the sign itself. For example -500 is formatted as negative with
            // a pink background, while 0 or 500 get SystemColors.Window. The colour is always set,
            // unlike the category and source cells.
            newCell = new TableCellDto
            {
                ColumnId = "ead047f4-7243-4e28-ae39-063fcd632e2e",
                CellType = TableCellTypes.Text,
                Value = item.DirectionSum.FormatSumm(),
                BackColor = (item.DirectionSum < 0 ? Color.Pink : SystemColors.Window).ConvertColorToHex()
            };
            res.Cells.Add(newCell);

            #endregion Сумма

            #region Чек

            // Shows "Да" only when the receipt is printed and an empty string otherwise, never a
            // "no" text.
            newCell = new TableCellDto
            {
                ColumnId = "885eb35f-6866-4ffe-a8c4-f51e3ba7facd",
                CellType = TableCellTypes.Text,
                Value = item.CashCheckIsPrinted ? "Да" : ""
            };
            res.Cells.Add(newCell); 
            #endregion
            #region Сумма начисления

            // Formatted with "F2", two decimals in the current culture, instead of FormatSumm like
            // the other money cells. For example 1234.5 becomes "1234.50". Its column sorts by
            // paydSum.
            newCell = new TableCellDto
            {
                ColumnId = "1e9598c2-4745-4987-9c3b-57a5508f54f4",
                CellType = TableCellTypes.Text,
                Value = item.CalculationSum.ToString("F2")
            };
            res.Cells.Add(newCell); 
            #endregion
            #region Бонусы

            // Same colour rule as the signed "Сумма" cell: a negative bonus gets pink, zero or
            // positive gets SystemColors.Window.
            newCell = new TableCellDto
            {
                ColumnId = "9d25482b-5e88-4411-b461-4cf347f745a0",
                CellType = TableCellTypes.Text,
                Value = item.CalculatedBonuses.FormatSumm(),
                BackColor = (item.CalculatedBonuses < 0 ? Color.Pink : SystemColors.Window).ConvertColorToHex()
            };
            res.Cells.Add(newCell);

            #endregion Бонусы

            #region Тип доходов-расходов

            // The text comes from ToBaseViewRepresentation of ProfitType, the same method that
            // titles the entries of the "Доходы-расходы" filter.
            newCell = new TableCellDto
            {
                ColumnId = "EF7B9133-F366-46DA-A06C-76CFDB3EDBBD",
                CellType = TableCellTypes.Text,
                Value = item.ProfitType.ToBaseViewRepresentation()
            };
            res.Cells.Add(newCell);

            #endregion Тип доходов-расходов

            #region Сумма за период с

            // Both period bounds use the MinSystemDate test and GetSmartYearTimeString, so an
            // unset bound shows as an empty cell.
            newCell = new TableCellDto
            {
                ColumnId = "10C16CF0-DD13-47B0-81D0-A48D26D7B259",
                CellType = TableCellTypes.Text,
                Value = item.AmountIntervalBegin > DateTime2.MinSystemDate ? CommonTools.GetSmartYearTimeString(item.AmountIntervalBegin) : ""
            };
            res.Cells.Add(newCell);

            #endregion Сумма за период с

            #region Сумма за период по

            newCell = new TableCellDto
            {
                ColumnId = "1126B206-FA72-42BB-834F-0635ABECEF8C",
                CellType = TableCellTypes.Text,
                Value = item.AmountIntervalEnd > DateTime2.MinSystemDate ? CommonTools.GetSmartYearTimeString(item.AmountIntervalEnd) : ""
            };
            res.Cells.Add(newCell);

            #endregion Сумма за период по

            #region Сумма за количество

            // Shows AmountTitle, a prepared text, under the "Кол-во" column, whose sort expression
            // is itemsCount.
            newCell = new TableCellDto
            {
                ColumnId = "EC59619F-7D6F-4075-B3F6-C4F986D70F1C",
                CellType = TableCellTypes.Text,
                Value = item.AmountTitle
            };
            res.Cells.Add(newCell);

            #endregion Сумма за количество

            #region Объект 1

            // The first linked object's name. Its id, date and two codes follow as four separate
            // cells, each with its own column.
            newCell = new TableCellDto
            {
                ColumnId = "3B1C72BA-46D0-4814-9C50-2CABE9F3B752",
                CellType = TableCellTypes.Text,
                Value = item.FirstSlaveObjectName
            };
            res.Cells.Add(newCell);

            #endregion Объект 1

            #region Объект 1.Id

            // The id is printed without a "greater than 0" test, so whatever value the record
            // holds is shown. The same holds for the second object's id.
            newCell = new TableCellDto
            {
                ColumnId = "f3c487cc-e827-4890-bbb2-ee70bf55b772",
                CellType = TableCellTypes.Text,
                Value = item.FirstSlaveObjectId.ToString()
            };
            res.Cells.Add(newCell);

            #endregion Объект 1.Id

            #region Объект 1.Дата

            // The object dates use Config.DefaultTimeMediumFormat, while the last modification and
            // calculation dates use Config.DefaultDateFormat.
            newCell = new TableCellDto
            {
                ColumnId = "519d4f48-e702-41b5-ac1f-1efa9e1520cd",
                CellType = TableCellTypes.Text,
                Value = item.FirstSlaveObjectDate > DateTime2.MinSystemDate ? item.FirstSlaveObjectDate.ToString(Config.DefaultTimeMediumFormat) : ""
            };
            res.Cells.Add(newCell);

            #endregion Объект 1.Дата

            #region Объект 1.Код1

            newCell = new TableCellDto
            {
                ColumnId = "3ee3950e-cce7-4b2a-8979-6daeecf949e8",
                CellType = TableCellTypes.Text,
                Value = item.FirstSlaveObjectCode1
            };
            res.Cells.Add(newCell);

            #endregion Объект 1.Код1

            #region Объект 1.Код2

            newCell = new TableCellDto
            {
                ColumnId = "c349a7a1-44d8-4cb3-ba38-dd70558c4c56",
                CellType = TableCellTypes.Text,
                Value = item.FirstSlaveObjectCode2
            };
            res.Cells.Add(newCell);

            #endregion Объект 1.Код2

            #region Объект 2

            // The second linked object follows the same five-cell layout as the first, with
            // SecondSlave properties.
            newCell = new TableCellDto
            {
                ColumnId = "9ffbb844-fd5c-4b19-a546-6ebf726b7a21",
                CellType = TableCellTypes.Text,
                Value = item.SecondSlaveObjectName
            };
            res.Cells.Add(newCell);

            #endregion Объект 2

            #region Объект 2.Id

            newCell = new TableCellDto
            {
                ColumnId = "3b6060a8-e108-426b-9fbe-cb980a6f6349",
                CellType = TableCellTypes.Text,
                Value = item.SecondSlaveObjectId.ToString()
            };
            res.Cells.Add(newCell);

            #endregion Объект 2.Id

            #region Объект 2.Дата

            newCell = new TableCellDto
            {
                ColumnId = "c633ac5b-89b7-4190-8285-a18c888a56e2",
                CellType = TableCellTypes.Text,
                Value = item.SecondSlaveObjectDate > DateTime2.MinSystemDate ? item.SecondSlaveObjectDate.ToString(Config.DefaultTimeMediumFormat) : ""
            };
            res.Cells.Add(newCell);

            #endregion Объект 2.Дата

            #region Объект 2.Код1

            newCell = new TableCellDto
            {
                ColumnId = "71213c7e-3daa-4777-ac60-cfd43e857058",
                CellType = TableCellTypes.Text,
                Value = item.SecondSlaveObjectCode1
            };
            res.Cells.Add(newCell);

            #endregion Объект 2.Код1

            #region Объект 2.Код2

            newCell = new TableCellDto
            {
                ColumnId = "5820869a-51b1-4903-b885-6866edd7d5e4",
                CellType = TableCellTypes.Text,
                Value = item.SecondSlaveObjectCode2
            };
            res.Cells.Add(newCell);

            #endregion Объект 2.Код2

            #region Код начисления

            // Only a positive CalculationId is shown, so 0 or a negative value gives an empty
            // cell. For example 0 shows "" and 42 shows "42".
            newCell = new TableCellDto
            {
                ColumnId = "506d73ae-e6cf-452e-8fe0-74cf47e05e63",
                CellType = TableCellTypes.Text,
                Value = item.CalculationId > 0 ? item.CalculationId.ToString() : ""
            };
            res.Cells.Add(newCell);

            #endregion Код начисления

            #region Дата начисления

            // Same MinSystemDate test as the other dates, formatted with Config.DefaultDateFormat.
            newCell = new TableCellDto
            {
                ColumnId = "e4127dfa-d1bf-4d98-9f37-ff1814dd9903",
                CellType = TableCellTypes.Text,
                Value = item.CalculationAccountDate > DateTime2.MinSystemDate ? item.CalculationAccountDate.ToString(Config.DefaultDateFormat) : ""
            };
            res.Cells.Add(newCell);

            #endregion Дата начисления

            #region Клиент

            // Client name from PaymentClientFio. Its column sorts by dogovorClientFio.
            newCell = new TableCellDto
            {
                ColumnId = "185C2D3A-4D1D-4988-B210-8F32945337E6",
                CellType = TableCellTypes.Text,
                Value = item.PaymentClientFio
            };
            res.Cells.Add(newCell);

            #endregion Клиент

            #region Сотрудник

            // The employee cell shows OwnerTitle, and its column sorts by ownername.
            newCell = new TableCellDto
            {
                ColumnId = "18A065A0-3907-431F-9F8B-19A7B55D275A",
                CellType = TableCellTypes.Text,
                Value = item.OwnerTitle
            };
            res.Cells.Add(newCell);

            #endregion Сотрудник

            #region Ответственный

            newCell = new TableCellDto
            {
                ColumnId = "2521496f-920f-443f-b45e-b2bc3dea19a3",
                CellType = TableCellTypes.Text,
                Value = item.LinkedWorkerName
            };
            res.Cells.Add(newCell);

            #endregion Ответственный

            #region Заявку создал

            // The creator and manager cells below each show one name property of the record as it
            // is, with no lookup or formatting.
            newCell = new TableCellDto
            {
                ColumnId = "62d014bd-3a43-4946-8dac-2dc3ca52b8b6",
                CellType = TableCellTypes.Text,
                Value = item.RequestCreatorManagerName
            };
            res.Cells.Add(newCell);

            #endregion Заявку создал

            #region Договор создал

            newCell = new TableCellDto
            {
                ColumnId = "3efd1c2c-e114-4807-a37c-c4583580ce9b",
                CellType = TableCellTypes.Text,
                Value = item.OpenedContractManagerName
            };
            res.Cells.Add(newCell);

            #endregion Договор создал

            #region Договор оформил

            newCell = new TableCellDto
            {
                ColumnId = "6a3eeaba-8d11-4a7a-a268-879458adef9a",
                CellType = TableCellTypes.Text,
                Value = item.SignContractManagerName
            };
            res.Cells.Add(newCell);

            #endregion Договор оформил

            #region Первый платеж

            newCell = new TableCellDto
            {
                ColumnId = "9dc6a326-c3a6-440d-99f7-6402aacc2899",
                CellType = TableCellTypes.Text,
                Value = item.FirstPaymentManagerName
            };
            res.Cells.Add(newCell);

            #endregion Первый платеж

            #region KPI-1

            newCell = new TableCellDto
            {
                ColumnId = "48af1391-8d7f-4f10-b904-8211d1add12e",
                CellType = TableCellTypes.Text,
                Value = item.KpiManagerName
            };
            res.Cells.Add(newCell);

            #endregion KPI-1

            #region KPI-2

            newCell = new TableCellDto
            {
                ColumnId = "d4360796-7f90-4309-87b0-adb8da007992",
                CellType = TableCellTypes.Text,
                Value = item.KpiManagerName_2
            };
            res.Cells.Add(newCell);

            #endregion KPI-2

            #region KPI-3

            newCell = new TableCellDto
            {
                ColumnId = "22ce7a6c-ad91-484c-8136-42cdca6b25d4",
                CellType = TableCellTypes.Text,
                Value = item.KpiManagerName_3
            };
            res.Cells.Add(newCell);

            #endregion KPI-3

            #region Источник

            // The text is SourceTypeTitle. The colour below is looked up by SourceTypeId, in the
            // same guarded way as the category colour.
            newCell = new TableCellDto
            {
                ColumnId = "12578892-6448-4427-BC45-56D084783FA4",
                CellType = TableCellTypes.Text,
                Value = item.SourceTypeTitle
            };

            // The colour comes from the source's colour code, looked up by SourceTypeId. It is
            // applied only when the buffer holds that source and the code is not empty.
            if (SourcesManager.SourcesBuffer != null && SourcesManager.SourcesBuffer.ContainsKey(item.SourceTypeId))
            {
                var source = SourcesManager.SourcesBuffer[item.SourceTypeId];
                if (!string.IsNullOrEmpty(source.ColorCode))
                {
                    // The same ColorCode round trip as the category cell. A source with an empty
                    // code leaves the cell without a background colour.
                    newCell.BackColor = source.ColorCode.ConvertToColor().ConvertColorToHex();
                }
            }

            res.Cells.Add(newCell);

            #endregion Источник

            #region Основание

            newCell = new TableCellDto
            {
                ColumnId = "CE96A2BC-4E08-4EEB-B66B-79BADE0FD12A",
                CellType = TableCellTypes.Text,
                Value = item.MoneyDescription
            };
            res.Cells.Add(newCell);

            #endregion Основание

            #region Комментарий

            newCell = new TableCellDto
            {
                ColumnId = "71b35883-d028-43c0-a4ab-cd3c2c3140b5",
                CellType = TableCellTypes.Text,
                Value = item.Annotation
            };
            res.Cells.Add(newCell);

            #endregion Комментарий

            #region юридический статус

            // The legal status and loyalty cells use ToBaseViewRepresentation, the same text
            // source the enum-based filters use.
            newCell = new TableCellDto
            {
                ColumnId = "9EDE25F2-562F-4A2F-874E-21D38192FEF7",
                CellType = TableCellTypes.Text,
                Value = item.ClientLegalStatus.ToBaseViewRepresentation()
            };
            res.Cells.Add(newCell);

            #endregion

            #region уровень лояльности клиента

            newCell = new TableCellDto
            {
                ColumnId = "3E8121D5-3B51-497B-A46D-D9E0E043D654",
                CellType = TableCellTypes.Text,
                Value = item.ClientLoyaltyStatus.ToBaseViewRepresentation()
            };
            res.Cells.Add(newCell);

            #endregion

            #region Название партнера

            newCell = new TableCellDto
            {
                ColumnId = "e53dcf55-6560-48af-8dec-a85967d28e0d",
                CellType = TableCellTypes.Text,
                Value = item.PartnerName
            };
            res.Cells.Add(newCell);

            #endregion

            #region Начислено партнеру

            // The partner sum and the partner percent below are both formatted with FormatSumm, so
            // the percent is shown in the money format.
            newCell = new TableCellDto
            {
                ColumnId = "36dc6e84-2873-468d-a367-bbc2782d12ca",
                CellType = TableCellTypes.Text,
                Value = item.CalculatedPartnerSum.FormatSumm()
            };
            res.Cells.Add(newCell);

            #endregion

            #region Процент начисления партнеру 

            newCell = new TableCellDto
            {
                ColumnId = "fd408775-46aa-4dc4-8b41-2843daa4a5da",
                CellType = TableCellTypes.Text,
                Value = item.PartnerPercent.FormatSumm()
            };
            res.Cells.Add(newCell);

            #endregion

            #region Флаги

            // Built with property setters rather than an initializer because Value comes from a
            // call that also sets the out parameter.
            newCell = new TableCellDto();

            newCell.CellType = TableCellTypes.Flags;
            newCell.ColumnId = "d6bd3595-fd45-4915-b7be-cc191a19b440";
            // Flags are rendered with the "RequestsModule" settings, matching the filter above,
            // which uses BaseObjectTypes.Request for flags. This call also fills the out parameter
            // userFlags for the caller.
            newCell.Value = RenderFlags(currentUser, "RequestsModule", item.Flags, out userFlags);

            // The flags cell goes in after RenderFlags has returned. A failure inside that call
            // stops the row before this Add and before any later cell.
            res.Cells.Add(newCell);

            #endregion Флаги

            #region Пакет документов

            // The document pack and contract family cells show prepared titles. Their columns sort
            // by the code fields ContractDocPackTypeCode and ContractFamilyTypeCode.
            newCell = new TableCellDto
            {
                ColumnId = "7634dd68-ce0f-4dd1-8af9-90737f476f51",
                CellType = TableCellTypes.Text,
                Value = item.ContractDocPackTitle
            };
            res.Cells.Add(newCell);

            #endregion

            #region Тип договора

            newCell = new TableCellDto
            {
                ColumnId = "92ab38d5-c596-4c70-ac59-14260b82887d",
                CellType = TableCellTypes.Text,
                Value = item.ContractFamilyTitle
            };
            res.Cells.Add(newCell);

            #endregion

            #endregion Cells

            // The finished row holds 53 cells in the same order as the columns in GetColumns, each
            // tagged with its column id.
            return res;
        }
    }
}
