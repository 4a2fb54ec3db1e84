/*
 * Builds the list-screen DTOs a module shows: object views, the filter, table columns, table rows
 * and embedded tables. It does this through virtual members whose base versions return null or
 * empty results, and a module factory overrides them. Shared helpers build filter fields for
 * filials, companies, pay sources, flags, employees, client statuses, money directions, payment
 * orders, contract types and investors; most put a sentinel item such as "-1" first. Saved filters
 * come back through SetCurrentFilterForModule, which copies stored values into matching fields,
 * nested ones included, through GetAllFields and SetCurrentValuesForFiler.
 * FixFilterValuesToIndexes and FixFilterIndexesToValues turn filial and company codes into
 * positions in the user's lists and back, using the fields the overridden GetFilter reports. Cell
 * helpers mask phones and personal data below the required level, serialise visible flags to JSON
 * and pick a row color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using DRADELIN.Phone;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Integration.PaymentOrders;
using DRADELIN.Base.Investors;
using DRADELIN.Base.Money;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.FieldsView;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Sources;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Users;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Modules.DtoFactory
{
    /// <summary>
    /// Базовая фабрика DTO модуля: представления объекта, фильтр списка, колонки и строки
    /// таблицы. Модули переопределяют то, что показывают; здесь общие поля фильтров и их
    /// значения. Значения полей фильтра читают фабрики объектов через DtoUtils.Restore*:
    /// "-1" значит "все", "-2" в списке филиалов - "текущий филиал".
    /// </summary>
    public class BaseDtoFactory
    {
        /// <summary>
        /// Ключ текста "умного" поиска в значениях фильтра.
        /// </summary>
        public const string SmartFilterKey = "txtSmartFilter";

        /// <summary>
        /// Значение пункта "без флагов" (DtoUtils.RestoreFlags).
        /// </summary>
        public const string NoFlagsValue = "Нет флагов";

        /// <summary>
        /// Уровень доступа, начиная с которого персональные данные видны без маски.
        /// </summary>
        protected const CommonPermitionLevels PersonalDataOpenLevel = CommonPermitionLevels.Basiс;

        #region Переопределяемые модулями члены

        /// <summary>
        /// The base version returns null for every view type and item; a module that shows object
        /// views overrides it to build the DTO from the view type, custom view name, filter values
        /// and profile.
        /// </summary>
        public virtual BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName, Dictionary<string, string> filter,
            IBaseObject item, UserProfileDto userProfile)
        {
            return null;
        }

        /// <summary>
        /// Пустой фильтр: модули добавляют в него свои поля.
        /// </summary>
        public virtual FilterDto GetFilter(Dictionary<string, string> currentValues, List<FilialSimpleDTO> currentFilials, List<CompanySimpleDTO> currentCompanies)
        {
            // The field lists start empty rather than null, so GetAllFields and module overrides
            // can append to them or walk them without null checks.
            var result = new FilterDto
            {
                FilterName = DtoUtils.DefaultFilterName,
                PrimaryFields = new List<FilterFieldDto>(),
                SecondaryFields = new List<FilterFieldDto>()
            };
            string smartFilter;
            // currentValues may be null: FixFilterValues calls GetFilter with null values, so this
            // check, and the same care in overrides, keeps that call from failing. A null
            // smart-filter text is stored as an empty string.
            if (currentValues != null && currentValues.TryGetValue(SmartFilterKey, out smartFilter))
            {
                result.SmartFilterValue = smartFilter ?? "";
            }
            return result;
        }

        /// <summary>
        /// An empty string means the base factory names no default sort column.
        /// </summary>
        public virtual string DefaultSortColumn => "";

        public virtual SortModes DefaultSortDirection => SortModes.ASC;

        /// <summary>
        /// InitTableForModuleId picks its columns from this list, so a module that does not
        /// override it gets embedded tables with no columns.
        /// </summary>
        public virtual List<ColumnSettings> GetColumns()
        {
            return new List<ColumnSettings>();
        }

        /// <summary>
        /// userFlags is null here; SetColorForRow accepts a null flag list and then falls back to
        /// the color column.
        /// </summary>
        public virtual TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<FlagInfo> userFlags)
        {
            userFlags = null;
            return new TableRowDto
            {
                Id = obj?.BaseObjectId ?? -1,
                Title = obj?.BaseObjectName ?? "",
                Cells = new List<TableCellDto>()
            };
        }

        /// <summary>
        /// Блок асинхронной подгрузки; у модуля без блоков - null.
        /// </summary>
        public virtual AsyncBlockDto GetAsyncBlockInfo(IBaseObject primaryObject, string blockCode, UserProfileDto userProfile, Dictionary<string, string> filter = null)
        {
            return null;
        }

        /// <summary>
        /// Описание встроенной таблицы по её коду; у модуля без таблиц - null.
        /// </summary>
        public virtual ModuleTableDto GetModuleTableDtoForTableId(string tableId)
        {
            return null;
        }

        /// <summary>
        /// Фильтр строк встроенной таблицы и фабрика, которая их выбирает; у модуля без таблиц -
        /// null.
        /// </summary>
        public virtual object GetFilterForTableId(string tableId, long baseObjectId, List<long> aviableUserFilials, long currentUserFilial,
            List<long> aviableUserCompanies, long currentUserId, List<string> currentUserRoles, Dictionary<string, string> filter,
            out IBaseObjectFactory getItemsfactory)
        {
            // The out factory is null together with the null filter, so callers must check both
            // before selecting rows.
            getItemsfactory = null;
            return null;
        }

        #endregion

        #region Встроенные таблицы

        /// <summary>
        /// Описание встроенной таблицы: колонки берутся из GetColumns этой фабрики в указанном
        /// порядке (неизвестные коды пропускаются). Id таблицы - код модуля, ViewId - код таблицы,
        /// так что FullViewId ("модуль_таблица") восстанавливается в RestoreDtoFactoryFromTableViewId.
        /// </summary>
        protected ModuleTableDto InitTableForModuleId(string moduleId, List<string> columnIds, string tableId, string tabName,
            string sortColumn, SortModes sortDirection)
        {
            // GetColumns is virtual, so the overriding module's full column set is the source; it
            // is read once per table.
            var columns = GetColumns();
            var result = new ModuleTableDto
            {
                Id = moduleId,
                ViewId = tableId,
                TabName = tabName,
                SortedColumn = sortColumn,
                SortedDirection = (long)sortDirection,
                CurrentColumns = new List<ColumnDto>()
            };

            // Position counts only columns that were found, so positions stay consecutive: for ids
            // [a, x, b] with x unknown, a gets 0 and b gets 1.
            var position = 0;
            foreach (var columnId in columnIds)
            {
                // Matching is by exact Id; a repeated id in columnIds adds that column again with
                // the next position.
                var column = columns.FirstOrDefault(x => x.Id == columnId);
                if (column == null)
                {
                    continue;
                }
                var dto = column.ToDto();
                dto.Position = position++;
                result.CurrentColumns.Add(dto);
            }

            return result;
        }

        /// <summary>
        /// Разбирает полный код встроенной таблицы "модуль_таблица": возвращает DTO-фабрику модуля
        /// (null, если модуль неизвестен), а в viewId - код таблицы внутри модуля.
        /// </summary>
        public BaseDtoFactory RestoreDtoFactoryFromTableViewId(string tableViewId, out string viewId)
        {
            // A null input becomes an empty string, which has no separator and so returns null
            // with an empty viewId.
            viewId = tableViewId ?? "";
            // Only the first underscore splits, so the module code cannot contain one but the
            // table code can: "crm_main_list" gives module "crm" and viewId "main_list".
            var separator = viewId.IndexOf('_');
            // A missing separator (-1) or a leading one (0) returns null, and viewId then keeps
            // the whole input string.
            if (separator <= 0)
            {
                return null;
            }

            var moduleId = viewId.Substring(0, separator);
            // viewId is rewritten to the part after the separator before the lookup, so it is set
            // even when GetFactory finds no module.
            viewId = viewId.Substring(separator + 1);
            return BaseDtoModuleManager.Instance.GetFactory(moduleId, null);
        }

        #endregion

        #region Текущие значения фильтра

        /// <summary>
        /// Все поля фильтра, вложенные поля тоже.
        /// </summary>
        protected static IEnumerable<FilterFieldDto> GetAllFields(FilterDto filter)
        {
            // The Stack constructor pushes items in order, leaving the last on top, so the list is
            // reversed to pop the first primary field first; secondary fields follow primary ones
            // and null entries are dropped.
            var stack = new Stack<FilterFieldDto>((filter?.PrimaryFields ?? new List<FilterFieldDto>())
                .Concat(filter?.SecondaryFields ?? new List<FilterFieldDto>()).Where(x => x != null).Reverse());
            // Depth-first, parent before children: [A with A1, A2; B] yields A, A1, A2, B. The
            // method is an iterator, so the filter is read only when the caller starts
            // enumerating.
            while (stack.Count > 0)
            {
                var field = stack.Pop();
                yield return field;
                if (field.SubItems != null)
                {
                    // Sub-items are pushed in reverse for the same reason as the top level, so
                    // they pop in their listed order ahead of the parent's next sibling.
                    foreach (var sub in field.SubItems.Where(x => x != null).Reverse())
                    {
                        stack.Push(sub);
                    }
                }
            }
        }

        /// <summary>
        /// Переносит значения в поля фильтра по их кодам; поля без значения не меняются.
        /// </summary>
        public void SetCurrentValuesForFiler(FilterDto filter, Dictionary<string, string> values)
        {
            // With a null filter or null values nothing changes, including the smart-filter text.
            if (filter == null || values == null)
            {
                return;
            }

            foreach (var field in GetAllFields(filter))
            {
                string value;
                if (values.TryGetValue(field.FieldId, out value))
                {
                    // A key present with a null value clears the field to an empty string; fields
                    // whose code is absent keep their existing CurrentValue.
                    field.CurrentValue = value ?? "";
                }
            }

            string smartFilter;
            // The smart-filter text lives in the same dictionary under SmartFilterKey but goes to
            // the filter itself, not to a field.
            if (values.TryGetValue(SmartFilterKey, out smartFilter))
            {
                filter.SmartFilterValue = smartFilter ?? "";
            }
        }

        /// <summary>
        /// Делает текущим сохранённый фильтр модуля: его имя, значения и отключённые поля. Для
        /// кода, которого нет среди фильтров модуля (-1 - по умолчанию), значения пустые.
        /// </summary>
        public void SetCurrentFilterForModule(ModuleTableDto module, long filterId)
        {
            if (module == null)
            {
                return;
            }

            // An id that matches no saved filter, such as -1 for the default, leaves savedFilter
            // null, so the current values become an empty dictionary.
            var savedFilter = module.ModuleFilters?.FirstOrDefault(x => x.Id == filterId);
            module.CurrentFilterValues = savedFilter?.FilterValues ?? new Dictionary<string, string>();

            // CurrentFilterValues is set before this check, so a module without a filter DTO still
            // receives the saved values.
            if (module.Filter == null)
            {
                return;
            }

            // The filter id is reset to -1 when nothing saved matched, so an unknown id is shown
            // as the default filter.
            module.Filter.FilterId = savedFilter?.Id ?? -1;
            // A saved filter with an empty or missing name is shown under the default name.
            module.Filter.FilterName = string.IsNullOrEmpty(savedFilter?.FilterName) ? DtoUtils.DefaultFilterName : savedFilter.FilterName;
            // Fields whose codes are not among the saved values keep whatever CurrentValue they
            // already had.
            SetCurrentValuesForFiler(module.Filter, module.CurrentFilterValues);

            if (savedFilter?.DisabledControls != null)
            {
                // Fields are matched by FieldId at any nesting depth. This only sets Disabled to
                // true and never clears it.
                foreach (var field in GetAllFields(module.Filter).Where(x => savedFilter.DisabledControls.Contains(x.FieldId)))
                {
                    field.Disabled = true;
                }
            }
        }

        /// <summary>
        /// Перед сохранением фильтра заменяет коды филиалов и компаний в значениях полей-списков
        /// филиалов и компаний на их номера в списках пользователя. Служебные значения (меньше 0)
        /// остаются, коды вне списков отбрасываются.
        /// </summary>
        public void FixFilterValuesToIndexes(Dictionary<string, string> values, List<FilialSimpleDTO> filials, List<CompanySimpleDTO> companies)
        {
            // IndexOf gives -1 for a code the user does not have, and FixFilterValues drops it.
            // With filials [10, 25, 40], "25,-2,99" becomes "1,-2".
            FixFilterValues(values, filials, companies, (ids, code) => ids.IndexOf(code));
        }

        /// <summary>
        /// Обратное к FixFilterValuesToIndexes: номера в списках пользователя снова становятся
        /// кодами филиалов и компаний.
        /// </summary>
        public void FixFilterIndexesToValues(Dictionary<string, string> values, List<FilialSimpleDTO> filials, List<CompanySimpleDTO> companies)
        {
            // An index past the end maps to -1 and is dropped. With filials [10, 25, 40], "1,-2"
            // becomes "25,-2"; negative numbers never reach this lambda.
            FixFilterValues(values, filials, companies, (ids, index) => index < ids.Count ? ids[(int)index] : -1);
        }

        private void FixFilterValues(Dictionary<string, string> values, List<FilialSimpleDTO> filials, List<CompanySimpleDTO> companies,
            Func<List<long>, long, long> convert)
        {
            // A null or empty dictionary is left untouched.
            if (values == null || values.Count == 0)
            {
                return;
            }

            // Positions follow the order of the lists passed in, hidden filials included, so
            // saving and restoring must use the same lists in the same order or an index will name
            // a different filial.
            var filialIds = (filials ?? new List<FilialSimpleDTO>()).Select(x => x.ID).ToList();
            var companyIds = (companies ?? new List<CompanySimpleDTO>()).Select(x => x.ID).ToList();

            // The fields come from the module's own GetFilter, called with null values, so only
            // keys that the override reports are converted; other entries in values stay as they
            // are.
            foreach (var field in GetAllFields(GetFilter(null, filials, companies)))
            {
                List<long> ids;
                // Only these three field types are converted. Company fields of type CheckedList
                // or Combobox, as built by GetCompanyCheckedList and GetCompanyComboBoxByFilial,
                // keep their codes.
                switch (field.FieldType)
                {
                    case FilterFieldTypes.FilialsList:
                    case FilterFieldTypes.FilialsCheckedList:
                        ids = filialIds;
                        break;
                    case FilterFieldTypes.CompanyList:
                        ids = companyIds;
                        break;
                    default:
                        continue;
                }

                string value;
                // Missing or empty values are left as they are rather than rewritten to an empty
                // string.
                if (!values.TryGetValue(field.FieldId, out value) || string.IsNullOrEmpty(value))
                {
                    continue;
                }

                var converted = new List<string>();
                // The value is a comma list; empty parts are skipped and each part is trimmed
                // before parsing, so "25, 40" is read as 25 and 40.
                foreach (var part in value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    long number;
                    if (!long.TryParse(part.Trim(), out number))
                    {
                        // A part that is not a number is dropped from the rewritten value.
                        continue;
                    }
                    // Negative numbers are sentinels such as "-1" (all) and "-2" (current filial)
                    // and pass through unchanged in both directions.
                    if (number < 0)
                    {
                        converted.Add(number.ToString());
                        continue;
                    }
                    var result = convert(ids, number);
                    if (result >= 0)
                    {
                        converted.Add(result.ToString());
                    }
                }
                // The value is always rewritten, so a value whose parts were all dropped, such as
                // "abc", becomes an empty string.
                values[field.FieldId] = string.Join(",", converted);
            }
        }

        /// <summary>
        /// Ставит полю значение из текущих значений фильтра, если оно там есть.
        /// </summary>
        protected static FilterFieldDto SetCurrentValue(FilterFieldDto field, Dictionary<string, string> currentValues)
        {
            string value;
            if (currentValues != null && currentValues.TryGetValue(field.FieldId, out value))
            {
                // A null value is stored as an empty string; the same instance is returned so
                // field builders can end with this call.
                field.CurrentValue = value ?? "";
            }
            return field;
        }

        #endregion

        #region Поля фильтра: филиалы и компании

        /// <summary>
        /// Список филиалов пользователя (без скрытых из списков). needAllItem добавляет "-1" (все
        /// филиалы), needByDefault - "-2" (текущий филиал), needCompaniesAttribute пишет в Key
        /// каждого филиала коды его компаний через запятую.
        /// </summary>
        public FilterFieldDto GetUserFilialsField(string fieldId, List<FilialSimpleDTO> currentFilials, Dictionary<string, string> currentValues = null,
            bool needAllItem = true, bool needByDefault = false, bool needCompaniesAttribute = false)
        {
            var field = new FilterFieldDto
            {
                FieldId = fieldId,
                FieldTitle = "Филиал",
                FieldType = FilterFieldTypes.FilialsList,
                Values = new List<FilterFieldValueDto>(),
                AllowSearchable = true
            };

            // Sentinels come first in a fixed order: "-1" before "-2", then the filials.
            if (needAllItem)
            {
                field.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Все филиалы" });
            }
            if (needByDefault)
            {
                field.Values.Add(new FilterFieldValueDto { Value = "-2", Title = "Текущий филиал" });
            }

            // Filials marked NotViewFilialInLists are left out of the choices.
            foreach (var filial in (currentFilials ?? new List<FilialSimpleDTO>()).Where(x => !x.NotViewFilialInLists))
            {
                field.Values.Add(new FilterFieldValueDto
                {
                    Value = filial.ID.ToString(),
                    Title = filial.Title,
                    Key = needCompaniesAttribute ? string.Join(",", filial.AviableCompaniesIds ?? new List<long>()) : ""
                });
            }

            // The default is the first item: "-1" with needAllItem, else "-2" with needByDefault,
            // else the first visible filial, else an empty string.
            field.DefaultValue = field.Values.FirstOrDefault()?.Value ?? "";
            return SetCurrentValue(field, currentValues);
        }

        /// <summary>
        /// Множественный выбор филиалов пользователя; "-1" - все. Если ничего не выбрано, клиент
        /// шлёт "-2", и фильтр берёт текущий филиал (DtoUtils.RestoreFilials).
        /// </summary>
        public FilterFieldDto GetUserCheckedFilialsField(string fieldId, string title, List<FilialSimpleDTO> currentFilials, Dictionary<string, string> currentValues)
        {
            // "-1" is both the only fixed item and the default, so a fresh field means all
            // filials.
            var field = new FilterFieldDto
            {
                FieldId = fieldId,
                FieldTitle = title,
                FieldType = FilterFieldTypes.FilialsCheckedList,
                Values = new List<FilterFieldValueDto> { new FilterFieldValueDto { Value = "-1", Title = "Все филиалы" } },
                DefaultValue = "-1",
                AllowSearchable = true
            };

            // Filials hidden from lists are skipped, as in GetUserFilialsField.
            foreach (var filial in (currentFilials ?? new List<FilialSimpleDTO>()).Where(x => !x.NotViewFilialInLists))
            {
                field.Values.Add(new FilterFieldValueDto { Value = filial.ID.ToString(), Title = filial.Title });
            }

            return SetCurrentValue(field, currentValues);
        }

        private static IEnumerable<CompanySimpleDTO> VisibleCompanies(IEnumerable<CompanySimpleDTO> companies)
        {
            // A null company list is treated as empty, and companies marked HideInFilters are
            // removed.
            return (companies ?? new List<CompanySimpleDTO>()).Where(x => !x.HideInFilters);
        }

        /// <summary>
        /// Выбор одной компании из доступных пользователю; "-1" - все.
        /// </summary>
        public FilterFieldDto GetCompanyComboBox(string fieldId, string title, List<CompanySimpleDTO> currentCompanies)
        {
            // Unlike the filial fields, this builder does not apply current values; the caller
            // sets CurrentValue if needed.
            var field = new FilterFieldDto
            {
                FieldId = fieldId,
                FieldTitle = title,
                FieldType = FilterFieldTypes.CompanyList,
                Values = new List<FilterFieldValueDto> { new FilterFieldValueDto { Value = "-1", Title = "Все компании" } },
                DefaultValue = "-1"
            };
            field.Values.AddRange(VisibleCompanies(currentCompanies)
                .Select(x => new FilterFieldValueDto { Value = x.ID.ToString(), Title = x.DisplayName }));
            return field;
        }

        /// <summary>
        /// Множественный выбор компаний из доступных пользователю; "-1" - все.
        /// </summary>
        public FilterFieldDto GetCompanyCheckedList(string fieldId, string title, List<CompanySimpleDTO> currentCompanies)
        {
            // The values, "-1" included, are the combo's; only the field type changes, so
            // FixFilterValues no longer treats the field as a company list.
            var field = GetCompanyComboBox(fieldId, title, currentCompanies);
            field.FieldType = FilterFieldTypes.CheckedList;
            return field;
        }

        /// <summary>
        /// Компании, доступные пользователю в указанном филиале (все его компании, если филиал
        /// работает со всеми). Поле называется кодом и названием филиала.
        /// </summary>
        public FilterFieldDto GetCompanyComboBoxByFilial(string fieldId, string title, List<CompanySimpleDTO> currentCompanies,
            List<FilialSimpleDTO> currentFilials, long filialId)
        {
            // A filialId absent from currentFilials, or a null list, leaves filial null and the
            // field empty with an empty default.
            var filial = currentFilials?.FirstOrDefault(x => x.ID == filialId);
            var companies = VisibleCompanies(currentCompanies)
                .Where(x => filial != null && (filial.AviableAllCompanies || (filial.AviableCompaniesIds?.Contains(x.ID) ?? false)));

            var field = new FilterFieldDto
            {
                FieldId = fieldId,
                FieldTitle = title,
                FieldType = FilterFieldTypes.Combobox,
                Values = companies.Select(x => new FilterFieldValueDto { Value = x.ID.ToString(), Title = x.DisplayName }).ToList()
            };
            // There is no "all" item here, so the default is the first allowed company, or an
            // empty string when none are allowed.
            field.DefaultValue = field.Values.FirstOrDefault()?.Value ?? "";
            return field;
        }

        /// <summary>
        /// Источники оплаты, доступные ролям пользователя (без заблокированных), для указанного
        /// применения; checkFilial оставляет только разрешённые в филиале filialId.
        /// </summary>
        public FilterFieldDto GetPaySourcesComboBox(string fieldId, string title, List<string> roleIds, PaySourcesUsedType usedType,
            long filialId, bool checkFilial)
        {
            // A null role list is passed as empty. With checkFilial false, every source available
            // to the roles is kept whatever filialId is.
            var sources = SourcesManager.GetAviableSourcesForCurrentUsers(roleIds ?? new List<string>())
                .Where(x => !checkFilial || x.IsEnableForFilial(filialId));

            // Usage types not listed below add no extra condition, so all available sources are
            // offered.
            switch (usedType)
            {
                case PaySourcesUsedType.Filter:
                    sources = sources.Where(x => !x.HideInFilters);
                    break;
                case PaySourcesUsedType.ClientOperations:
                    sources = sources.Where(x => x.UseInClientOperations);
                    break;
                case PaySourcesUsedType.CashPoint:
                    sources = sources.Where(x => x.UseInKassaOperations);
                    break;
            }

            var field = new FilterFieldDto
            {
                FieldId = fieldId,
                FieldTitle = title,
                FieldType = FilterFieldTypes.Combobox,
                Values = sources.Select(x => new FilterFieldValueDto { Value = x.Code.ToString(), Title = x.Title, Key = x.ColorCode }).ToList()
            };
            // With no "all" item the default is the first remaining source, or an empty string
            // when none remain.
            field.DefaultValue = field.Values.FirstOrDefault()?.Value ?? "";
            return field;
        }

        #endregion

        #region Поля фильтра: флаги, сотрудники, клиенты

        /// <summary>
        /// Флаги объектов указанного типа (кроме неиспользуемых). Значение - код шаблона флага,
        /// "-1" - неважно; для исключающего выбора нет пункта "Нет флагов".
        /// </summary>
        public FilterFieldDto GetFlagsMultySelect(string fieldId, string title, BaseObjectTypes objectType, Dictionary<string, string> currentValues,
            bool isExcludingMultySelect = false)
        {
            var field = new FilterFieldDto
            {
                FieldId = fieldId,
                FieldTitle = title,
                FieldType = FilterFieldTypes.Flags,
                Values = new List<FilterFieldValueDto> { new FilterFieldValueDto { Value = "-1", Title = "Неважно" } },
                DefaultValue = "-1",
                AllowSearchable = true
            };

            // The "no flags" item uses the same text as value and title; an excluding selection
            // leaves it out.
            if (!isExcludingMultySelect)
            {
                field.Values.Add(new FilterFieldValueDto { Value = NoFlagsValue, Title = NoFlagsValue });
            }

            // A null flag cache gives only the fixed items; templates of other object types and
            // those marked NotUsing are skipped.
            var templates = (Flags.Config.FlagsCache?.Values ?? Enumerable.Empty<FlagTemplate>())
                .Where(x => x.BaseObjectType == objectType && !x.NotUsing);
            // Only the exact string "1" turns on alphabetic order by title; any other setting
            // orders by SortIndex.
            templates = Flags.Config.OrderFlagsByAlphabet == "1"
                ? templates.OrderBy(x => x.Title)
                : templates.OrderBy(x => x.SortIndex);

            field.Values.AddRange(templates.Select(x => new FilterFieldValueDto { Value = x.ItemID.ToString(), Title = x.Title, Key = x.ColorCode }));
            return SetCurrentValue(field, currentValues);
        }

        private static List<FilterFieldValueDto> GetUsersValues()
        {
            // Items are sorted by the display name after mapping, so equal names keep the order
            // GetUsers returned them in.
            return UserItemsFactory.Instance.GetUsers(true, true)
                .Select(x => new FilterFieldValueDto { Value = x.ID.ToString(), Title = x.FIO })
                .OrderBy(x => x.Title)
                .ToList();
        }

        /// <summary>
        /// Множественный выбор действующих сотрудников; "-1" - все.
        /// </summary>
        public FilterFieldDto GetUserMultySelect(string fieldId, string title, BaseObjectTypes objectType, Dictionary<string, string> currentValues)
        {
            var field = new FilterFieldDto
            {
                FieldId = fieldId,
                FieldTitle = title,
                FieldType = FilterFieldTypes.CheckedList,
                Values = new List<FilterFieldValueDto> { new FilterFieldValueDto { Value = "-1", Title = "Все сотрудники" } },
                DefaultValue = "-1",
                AllowSearchable = true
            };
            // Employees follow the "-1" item; the objectType argument does not affect the list.
            field.Values.AddRange(GetUsersValues());
            return SetCurrentValue(field, currentValues);
        }

        /// <summary>
        /// Выбор одного действующего сотрудника; needAllItem добавляет "-1" (все).
        /// </summary>
        public FilterFieldDto GetUserCombo(string fieldId, string title, BaseObjectTypes objectType, Dictionary<string, string> currentValues,
            bool needAllItem)
        {
            // The multiselect is built first, with current values already applied, and then only
            // its type is switched to a single choice.
            var field = GetUserMultySelect(fieldId, title, objectType, currentValues);
            field.FieldType = FilterFieldTypes.Combobox;
            if (!needAllItem)
            {
                // Without the "all" item the default moves to the first employee, or an empty
                // string when there are none.
                field.Values.RemoveAll(x => x.Value == "-1");
                field.DefaultValue = field.Values.FirstOrDefault()?.Value ?? "";
            }
            return field;
        }

        /// <summary>
        /// Уровень лояльности клиента; "-1" - неважно (значение None = -1 совпадает с ним и не
        /// показывается).
        /// </summary>
        public FilterFieldDto GetClientLoyaltyStatusMultySelect(string fieldId, string title, BaseObjectTypes objectType, Dictionary<string, string> currentValues)
        {
            var field = new FilterFieldDto
            {
                FieldId = fieldId,
                FieldTitle = title,
                FieldType = FilterFieldTypes.CheckedList,
                Values = new List<FilterFieldValueDto> { new FilterFieldValueDto { Value = "-1", Title = "Неважно" } },
                DefaultValue = "-1"
            };
            // None is excluded because its value equals the "-1" item.
            field.Values.AddRange(DtoUtils.GetFilterValuesFromEnum<ClientLoyaltyStatusTypes>(x => x.ToBaseViewRepresentation(),
                new[] { ClientLoyaltyStatusTypes.None }));
            return SetCurrentValue(field, currentValues);
        }

        /// <summary>
        /// Юридический статус клиента; "-1" - неважно. Синонимы перечисления (Company, PersonIe)
        /// дают один пункт.
        /// </summary>
        public FilterFieldDto GetClientLegalTypeMultySelect(string fieldId, string title, BaseObjectTypes objectType, Dictionary<string, string> currentValues)
        {
            var field = new FilterFieldDto
            {
                FieldId = fieldId,
                FieldTitle = title,
                FieldType = FilterFieldTypes.CheckedList,
                Values = new List<FilterFieldValueDto> { new FilterFieldValueDto { Value = "-1", Title = "Неважно" } },
                DefaultValue = "-1"
            };
            field.Values.AddRange(DtoUtils.GetFilterValuesFromEnum<ClientLegalStatusTypes>(x => x.ToBaseViewRepresentation(),
                    new[] { ClientLegalStatusTypes.None })
                .GroupBy(x => x.Value).Select(x => x.First()));
            return SetCurrentValue(field, currentValues);
        }

        #endregion

        #region Поля фильтра: деньги и договоры

        /// <summary>
        /// Направление движения денег; "0" (Undefined) - все направления.
        /// </summary>
        public FilterFieldDto GetPayDirectionCombo(string fieldId, string title, BaseObjectTypes objectType, Dictionary<string, string> currentValues)
        {
            // Undefined doubles as "all", so the first item and the default carry its numeric
            // value instead of "-1".
            var field = new FilterFieldDto
            {
                FieldId = fieldId,
                FieldTitle = title,
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto> { new FilterFieldValueDto { Value = ((long)MoneyDirection.Undefined).ToString(), Title = "Все" } },
                DefaultValue = ((long)MoneyDirection.Undefined).ToString()
            };
            // Undefined is excluded from the enum items, since the first item already stands for
            // it.
            field.Values.AddRange(DtoUtils.GetFilterValuesFromEnum<MoneyDirection>(x => x.ToBaseViewRepresentation(),
                new[] { MoneyDirection.Undefined }));
            return SetCurrentValue(field, currentValues);
        }

        /// <summary>
        /// Статусы платёжных поручений; "-1" - все (Unknown = -1 не показывается).
        /// </summary>
        public FilterFieldDto GetPaymentOrderStatusMultySelect(string fieldId, string title)
        {
            // This field takes no current values; the caller applies them if needed.
            var field = new FilterFieldDto
            {
                FieldId = fieldId,
                FieldTitle = title,
                FieldType = FilterFieldTypes.CheckedList,
                Values = new List<FilterFieldValueDto> { new FilterFieldValueDto { Value = "-1", Title = "Все" } },
                DefaultValue = "-1"
            };
            field.Values.AddRange(DtoUtils.GetFilterValuesFromEnum<PaymentOrderStates>(x => x.ToBaseViewRepresentation(),
                new[] { PaymentOrderStates.Unknown }));
            return field;
        }

        /// <summary>
        /// Shared by GetContractTypeCombo and the family branch of GetContractDocTypeCombo, so both
        /// lists leave out the same families.
        /// </summary>
        private static readonly DogovorFamily[] PhantomFamilies =
            { DogovorFamily.None, DogovorFamily.Commission, DogovorFamily.Untyped0, DogovorFamily.Untyped1 };

        /// <summary>
        /// Тип (семейство) договора; "-1" - все. Фантомные семейства не показываются.
        /// </summary>
        public static FilterFieldDto GetContractTypeCombo(string fieldId, string title)
        {
            var field = new FilterFieldDto
            {
                FieldId = fieldId,
                FieldTitle = title,
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto> { new FilterFieldValueDto { Value = "-1", Title = "Все" } },
                DefaultValue = "-1"
            };
            field.Values.AddRange(DtoUtils.GetFilterValuesFromEnum<DogovorFamily>(x => x.ToBaseViewRepresentation(), PhantomFamilies));
            return field;
        }

        /// <summary>
        /// Пакет документов договора. byAlias: значения - алиасы пакетов (договор хранит алиас
        /// пакета), иначе - семейства договоров; needAllItem добавляет "-1" (все).
        /// </summary>
        public static FilterFieldDto GetContractDocTypeCombo(string fieldId, string title, bool needAllItem = true, bool byAlias = true)
        {
            var field = new FilterFieldDto
            {
                FieldId = fieldId,
                FieldTitle = title,
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto>()
            };
            if (needAllItem)
            {
                field.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Все" });
            }

            if (byAlias)
            {
                // Packs sharing an alias collapse to the first one, whose title is shown.
                field.Values.AddRange(DocumentsFactory.Packs
                    .GroupBy(x => x.Alias).Select(x => x.First())
                    .Select(x => new FilterFieldValueDto { Value = x.Alias, Title = x.Title }));
            }
            else
            {
                field.Values.AddRange(DtoUtils.GetFilterValuesFromEnum<DogovorFamily>(x => x.ToBaseViewRepresentation(), PhantomFamilies));
            }

            // The default is "-1" with needAllItem, otherwise the first alias or family, or an
            // empty string when the list is empty.
            field.DefaultValue = field.Values.FirstOrDefault()?.Value ?? "";
            return field;
        }

        /// <summary>
        /// Множественный выбор пакетов документов по алиасу; "-1" - все.
        /// </summary>
        public FilterFieldDto GetContractDocTypeCheckedList(string fieldId, string title)
        {
            // Always built by alias and with the "-1" item; only the field type changes.
            var field = GetContractDocTypeCombo(fieldId, title, true, true);
            field.FieldType = FilterFieldTypes.CheckedList;
            return field;
        }

        /// <summary>
        /// Any value not listed, including values outside the named members, is shown as
        /// "Пользовательский". GetUserTypesCombo passes this method as the title converter.
        /// </summary>
        private static string ToBaseViewRepresentation(ContractUserTypes userType)
        {
            switch (userType)
            {
                case ContractUserTypes.None: return "Нет роли";
                case ContractUserTypes.Open: return "Открыл";
                case ContractUserTypes.Sign: return "Подписал";
                case ContractUserTypes.Closed: return "Закрыл";
                case ContractUserTypes.Request: return "Запрос";
                case ContractUserTypes.FirstPayment: return "Первый платеж";
                case ContractUserTypes.KPI_1: return "KPI_1";
                case ContractUserTypes.KPI_2: return "KPI_2";
                case ContractUserTypes.KPI_3: return "KPI_3";
                default: return "Пользовательский";
            }
        }

        /// <summary>
        /// Роль сотрудника в договоре (открыл, подписал, ...); "-1" - любая.
        /// </summary>
        public FilterFieldDto GetUserTypesCombo(string fieldId, string title)
        {
            var field = new FilterFieldDto
            {
                FieldId = fieldId,
                FieldTitle = title,
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto> { new FilterFieldValueDto { Value = "-1", Title = "Любая" } },
                DefaultValue = "-1"
            };
            // The method group resolves to the private converter above; None is excluded because
            // "-1" already means any role.
            field.Values.AddRange(DtoUtils.GetFilterValuesFromEnum<ContractUserTypes>(ToBaseViewRepresentation,
                new[] { ContractUserTypes.None }));
            return field;
        }

        /// <summary>
        /// Используемые инвесторы; "-1" - все.
        /// </summary>
        public FilterFieldDto GetInvestorMultySelect(string fieldId, string title)
        {
            var field = new FilterFieldDto
            {
                FieldId = fieldId,
                FieldTitle = title,
                FieldType = FilterFieldTypes.CheckedList,
                Values = new List<FilterFieldValueDto> { new FilterFieldValueDto { Value = "-1", Title = "Все" } },
                DefaultValue = "-1",
                AllowSearchable = true
            };
            // A null investor cache leaves only the "-1" item; investors marked NotUsing are
            // skipped and the value is the investor's ItemID.
            field.Values.AddRange((Investors.Config.InvestorsCache?.Values ?? Enumerable.Empty<Investor>())
                .Where(x => !x.NotUsing)
                .Select(x => new FilterFieldValueDto { Value = x.ItemID.ToString(), Title = x.InvestorName }));
            return field;
        }

        /// <summary>
        /// Партнёр сделки договора. Имена партнёров вводятся в договоре текстом, списка у них нет:
        /// поле с поиском, "-1" - неважно, выбранные имена уходят через запятую.
        /// </summary>
        public FilterFieldDto GetContractPartnerMultySelect(string fieldId, string title)
        {
            // Only the "-1" item is fixed; no partner list is loaded here.
            return new FilterFieldDto
            {
                FieldId = fieldId,
                FieldTitle = title,
                FieldType = FilterFieldTypes.CheckedList,
                Values = new List<FilterFieldValueDto> { new FilterFieldValueDto { Value = "-1", Title = "Неважно" } },
                DefaultValue = "-1",
                AllowSearchable = true
            };
        }

        #endregion

        #region Отрисовка ячеек

        /// <summary>
        /// Телефон для таблицы: полностью при достаточном доступе к персональным данным, иначе
        /// маской. Номер, который не разбирается, при маске не показывается.
        /// </summary>
        public string RenderPhone(CommonPermitionLevels personalDataAccessLevel, string phone)
        {
            // A null or empty phone renders as an empty string at any access level.
            if (string.IsNullOrEmpty(phone))
            {
                return "";
            }
            var parsed = phone.ParseNumber();
            // Levels are compared as enum values: the caller's level at or above Basiс gets the
            // formatted number, anything lower gets the masked form.
            return personalDataAccessLevel >= PersonalDataOpenLevel
                ? parsed.ToFormatedNumber(phone)
                : parsed.ToMaskedNumber("");
        }

        public string RenderPhone(CommonPermitionLevels personalDataAccessLevel, PhoneInfo phone)
        {
            if (phone == null)
            {
                return "";
            }
            // The same threshold applies to an already parsed phone, using its prepared formatted
            // and masked strings.
            return personalDataAccessLevel >= PersonalDataOpenLevel ? phone.FormattedPhone : phone.MaskedPhone;
        }

        /// <summary>
        /// Персональные данные: как есть, если уровень доступа не ниже требуемого, иначе скрыты
        /// звёздочками.
        /// </summary>
        public string RenderPersonalData(CommonPermitionLevels personalDataAccessLevel, CommonPermitionLevels requiredLevel, string value)
        {
            // The threshold here is the caller's requiredLevel, not PersonalDataOpenLevel, so each
            // column can demand its own level.
            return personalDataAccessLevel >= requiredLevel ? value : CommonTools.MaskData(value, 0, 0);
        }

        /// <summary>
        /// Флаги объекта, которые пользователь может видеть в модуле, в JSON для ячейки типа Flags;
        /// они же возвращаются в userFlags (по ним красится строка).
        /// </summary>
        public string RenderFlags(User currentUser, string moduleId, IEnumerable<FlagInfo> flags, out IEnumerable<FlagInfo> userFlags)
        {
            // Null entries and flags the user cannot see in this module are dropped; ToList fixes
            // the result so CanUserSee runs once per flag even though userFlags is enumerated
            // again. A null flag list gives an empty JSON array.
            userFlags = (flags ?? Enumerable.Empty<FlagInfo>()).Where(x => x != null && x.CanUserSee(moduleId, currentUser)).ToList();
            return JsonConvert.SerializeObject(userFlags.Select(x => x.ConvertToDto()).ToList(), Config.JsonDateFormatSettings);
        }

        /// <summary>
        /// Цвет строки: цвет первого видимого флага, красящего строку; без такого флага - фон ячейки
        /// колонки, отмеченной для окраски всей строки.
        /// </summary>
        public void SetColorForRow(TableRowDto row, IEnumerable<FlagInfo> userFlags, string colorColumnId)
        {
            if (row == null)
            {
                return;
            }

            // The first matching flag in userFlags order wins, and only flags that color the row
            // and have a color code count.
            var flag = userFlags?.FirstOrDefault(x => x.DrawRowWithFlagColor && !string.IsNullOrEmpty(x.ColorCode));
            if (flag != null)
            {
                // A flag color takes priority, so the column fallback below is never reached when
                // such a flag exists.
                row.Color = flag.ColorCode;
                return;
            }

            // With no qualifying flag and no color column, or a cell without a background color,
            // the row keeps its existing Color.
            if (!string.IsNullOrEmpty(colorColumnId))
            {
                var cell = row.Cells?.FirstOrDefault(x => x.ColumnId == colorColumnId);
                if (!string.IsNullOrEmpty(cell?.BackColor))
                {
                    row.Color = cell.BackColor;
                }
            }
        }

        #endregion
    }
}
