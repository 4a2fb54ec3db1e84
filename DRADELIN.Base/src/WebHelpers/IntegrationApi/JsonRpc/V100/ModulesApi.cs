/*
 * Serves the module-related calls of the integration API. These calls read request rows with
 * optional timing logs, hand out the module configuration, and keep each user's favorite modules
 * and saved filters. They also return paged and sorted table rows for module views and custom
 * tables. Most handlers follow one path: require CurrentUser, turn a null ViewId into "", load the
 * user profile, and find the ModuleTableDto whose Id and ViewId both match. Database changes run
 * inside TransactionHelper.InTransaction. The ModuleTableDto taken from the profile is changed in
 * place and returned, so its filter, current values, paging and sorting reflect the last call that
 * touched it.
 */
namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{


    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Tortalor.Aquilon2.Core;
    using DRADELIN.Base.Common.BaseObjects;
    using DRADELIN.Base.Common.BaseObjects.Contracts;
    using DRADELIN.Base.Common.Transactions;
    using DRADELIN.Base.Companies;
    using DRADELIN.Base.Filials;
    using DRADELIN.Base.Flags;
    using DRADELIN.Base.Modules;
    using DRADELIN.Base.Modules.DtoFactory;
    using DRADELIN.Base.Modules.DtoFactory.Classes;
    using DRADELIN.Base.ModuleFilter;
    using DRADELIN.Base.Requests;
    using DRADELIN.Base.Security;
    using DRADELIN.Base.TableViewSettings;
    using DRADELIN.Base.UserLogs;
    using DRADELIN.Base.Users;
    using DRADELIN.Base.Users.Dto;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Core;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.GetDtoObjects;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Requests;

    #region modules



    /// <summary>
    /// Has no fields, so every method works only from its parameters and the shared singletons it
    /// calls.
    /// </summary>
    public class ModulesApi
    {
        #region requests

        /// <summary>
        /// Получить часть заявок в соответствии с запрошенным представлением, фильтром, сортировкой, группировкой
        /// </summary>
        
        public GetRequestsModuleResponceDto GetRequestsModule(GetCoreModuleObjectsDtoRequest parameters)
        {
            
            
            try
            {
                // Timing is collected only when the setting is exactly the string "1"; any other
                // value, including null, switches it off and skips every timing line below.
                bool needTimeLog = Security.Config.EnablePerfomanceLog == "1";
                string timeLog = string.Empty;

                if (needTimeLog) // сохранить время затраченное на вычисления данных для последующей записи в лог
                    timeLog = timeLog + "user: " + parameters.CurrentUser?.FIO + Environment.NewLine;

                var factory = new RequestItemsFactory();
                // startDate measures the whole call for the final log entry, while stamp is reset
                // before each step so that each logged figure covers one step only.
                var startDate = DateTime.Now;
                var stamp = DateTime.Now;
                // The same factory instance that restores the query also runs it and counts it
                // below, so the query and the factory must stay paired.
                var query = parameters.RestoreQuery<Request>(factory);
                query.MainIsolationLevel = "nolock";

                if (needTimeLog)
                    timeLog += "RestoreQuery: " + (DateTime.Now - stamp).TotalSeconds + Environment.NewLine;

                // The lambda's return value becomes result, and it adds to timeLog and stamp
                // through the closure, so the timing text written inside the transaction is still
                // there after it returns.
                var result = TransactionHelper.InTransaction(t =>
                    {
                        try
                        {
                            stamp = DateTime.Now;
                            // Items and count come from the same query object within one
                            // transaction.
                            var items = factory.GetByFilter(query, t);

                            if (needTimeLog)
                                timeLog += "GetByFilter: " + (DateTime.Now - stamp).TotalSeconds + Environment.NewLine;

                            stamp = DateTime.Now;
                            var count = factory.GetCountByFilter(query, t);

                            if (needTimeLog)
                                timeLog += "GetCountByFilter: " + (DateTime.Now - stamp).TotalSeconds + Environment.NewLine;

                            stamp = DateTime.Now;
                            // Select is deferred: ToModuleDto actually runs when ToList is called
                            // while the response is built, so the "ToModuleDto" figure logged next
                            // measures only setting up the projection.
                            var list = items.Select(r => r.ToModuleDto());

                            if (needTimeLog)
                                timeLog += "ToModuleDto: " + (DateTime.Now - stamp).TotalSeconds + Environment.NewLine;

                            return new GetRequestsModuleResponceDto
                            {
                                Items = list.ToList(),
                                TotalCount = count
                            };
                        }
                        catch (Exception ex)
                        {
                            // This entry is written before the exception leaves the transaction,
                            // and the outer catch logs it again, so a failing query leaves two
                            // error entries.
                            UserLogManager.Instance.AddErrorLog("ошибка выборки данных", ex.Message, ex.StackTrace, "", false);
                            throw ex;
                        }
                    });


                if (needTimeLog) // сбросить в лог время затраченное на вычисления
                {
                    // Items is already a materialized list here, so Count is the number of rows on
                    // this page, while TotalCount is the full match count.
                    timeLog += "selected: " + result.Items.Count + Environment.NewLine;
                    timeLog += "total: " + result.TotalCount + Environment.NewLine;
                }

                // The last argument is the total elapsed seconds of the call as text, measured
                // from startDate.
                if (needTimeLog)
                    UserLogManager.Instance.AddMessageLog("производительность операций", UserActionType.Action, "GetRequests", timeLog, "", (DateTime.Now - startDate).TotalSeconds.ToString());

                return result;
            }
            catch (Exception ex)
            {
                // Catches failures from RestoreQuery and the logging steps as well as those
                // rethrown from the transaction.
                UserLogManager.Instance.AddErrorLog("ошибка выборки данных", ex.Message, ex.StackTrace, "", false);
                throw ex;
            }
        }

        #endregion

        /// <summary>
        /// Проинициализировать конфигурацию работы с модулями
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public ModulesConfigurationDto GetConfiguration(VoidRequestParams parameters)
        {
            // The parameters are ignored; every caller gets the configuration object held by the
            // module manager.
            return BaseDtoModuleManager.Instance.ModulesConfiguration;
        }

        /// <summary>
        /// Синхронизировать фильтр модуля с профилем пользователя
        /// </summary>
        /// <param name="parameters">ID модуля, ID фильтра, текущие значения фильтра</param>
        /// <returns></returns>
        public ModuleTableDto SetCurrentFilter(SetCurrentFilterInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // An empty string is used instead of null so that the equality test below matches
            // modules registered with an empty ViewId.
            if (parameters.ViewId == null)
                parameters.ViewId = "";

            var profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);
            // A module can appear in several views, so both Id and ViewId must match; a module the
            // profile does not list counts as no access.
            var module = profile.AvailableModules.FirstOrDefault(x => x.Id == parameters.ModuleId && x.ViewId == parameters.ViewId);

            if (module == null)
                throw new Exception("Указанный пользователь не имеет доступа к модулю: " + parameters.ModuleId);

            // The DTO factory is looked up by module Id alone, so all views of one module share
            // it.
            var dtoFactory = BaseDtoModuleManager.Instance.GetFactory(module.Id);

            if (dtoFactory == null)
                throw new Exception("Ошибка создания DTO-фабрики для модуля " + module.Id);

            // The filter description is rebuilt from scratch (first argument null) using the
            // profile's filials and companies before the chosen saved filter is applied to it.
            module.Filter = dtoFactory.GetFilter(null, profile.AviableFilials, profile.AviableCompanies);

            // The module now in the profile carries the selected filter and is what the caller
            // receives.
            dtoFactory.SetCurrentFilterForModule(module, parameters.FilterId);

            return module;
        }

        /// <summary>
        /// Добавить модуль в избранное
        /// </summary>
        /// <param name="parameters">ID модуля</param>
        /// <returns></returns>
        public List<FavoriteModule> AddModuleToFavorites(SimpleViewInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.ViewId == null)
                parameters.ViewId = "";

            // The profile is used only for the access check and to receive the new settings; the
            // data being changed is read fresh from the database below.
            var profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            var module = profile.AvailableModules.FirstOrDefault(x => x.Id == parameters.ModuleId && x.ViewId == parameters.ViewId);

            if (module == null)
                throw new Exception("Указанный пользователь не имеет доступа к модулю: " + parameters.ModuleId);

            TransactionHelper.InTransaction(t =>
            {
                var userFactory = new UserItemsFactory();
                // Reading the user inside the transaction means the settings being changed are the
                // stored ones, not a cached copy.
                var user = userFactory.GetUserFromDb(parameters.CurrentUser.ID, t);
                var settings = user.GetAdditionalSetting();

                // An entry is added only if no favorite with the same FullViewId exists, so
                // repeated calls write nothing and simply return the current list.
                if (settings.FavoritesModulesNew.Count(x => x.FullViewId == module.FullViewId) == 0)
                {
                    settings.FavoritesModulesNew.Add(new FavoriteModule { FullViewId = module.FullViewId });

                    user.SetAdditionalSettings(settings);

                    //обновить данные в БД
                    if (!user.GetItem().Update(t as System.Data.SqlClient.SqlTransaction))
                        throw new Exception("не удалось обновить профиль пользователя");

                    // The profile is refreshed only after the database update succeeds; if Update
                    // fails the exception leaves the profile as it was.
                    profile.AdditionalSettings = settings;

                    userFactory.RegisterUserInCache(user);
                }
            });

            // When nothing was written, this is the profile's existing list unchanged.
            return profile.AdditionalSettings.FavoritesModulesNew;
        }

        /// <summary>
        /// Удалить модуль из избранного
        /// </summary>
        /// <param name="parameters">ID модуля</param>
        /// <returns></returns>
        public List<FavoriteModule> DelModuleFromFavorites(SimpleViewInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.ViewId == null)
                parameters.ViewId = "";

            var profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            var module = profile.AvailableModules.FirstOrDefault(x => x.Id == parameters.ModuleId && x.ViewId == parameters.ViewId);

            if (module == null)
                throw new Exception("Указанный пользователь не имеет доступа к модулю: " + parameters.ModuleId);

            TransactionHelper.InTransaction(t =>
            {
                var userFactory = new UserItemsFactory();
                var user = userFactory.GetUserFromDb(parameters.CurrentUser.ID, t);
                var settings = user.GetAdditionalSetting();

                // Nothing is written when the module is not a favorite, so removing an absent
                // module is a no-op that returns the current list.
                if (settings.FavoritesModulesNew.Count(x => x.FullViewId == module.FullViewId) > 0)
                {
                    // RemoveAll drops every entry with this FullViewId, so duplicates are removed
                    // in one call.
                    settings.FavoritesModulesNew.RemoveAll(x => x.FullViewId == module.FullViewId);

                    user.SetAdditionalSettings(settings);

                    //обновить данные в БД
                    if (!user.GetItem().Update(t as System.Data.SqlClient.SqlTransaction))
                        throw new Exception("не удалось обновить профиль пользователя");

                    profile.AdditionalSettings = settings;

                    userFactory.RegisterUserInCache(user);
                }
            });

            return profile.AdditionalSettings.FavoritesModulesNew;
        }

        /// <summary>
        /// Shared by the two table-widget methods below; only the boolean written into the matching
        /// favorites differs.
        /// </summary>
        private List<FavoriteModule> UpdateModuleTableWidgetState(SimpleViewInputDto parameters, bool hasTableWidget)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.ViewId == null)
                parameters.ViewId = "";

            var profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            var module = profile.AvailableModules.FirstOrDefault(x => x.Id == parameters.ModuleId && x.ViewId == parameters.ViewId);

            if (module == null)
                throw new Exception("Указанный пользователь не имеет доступа к модулю: " + parameters.ModuleId);

            TransactionHelper.InTransaction(t =>
            {
                var userFactory = new UserItemsFactory();
                var user = userFactory.GetUserFromDb(parameters.CurrentUser.ID, t);
                var settings = user.GetAdditionalSetting();

                // The flag lives on favorite entries, so a module that is not a favorite is left
                // untouched and no error is raised.
                if (settings.FavoritesModulesNew.Count(x => x.FullViewId == module.FullViewId) > 0)
                {
                    // ToList is needed because ForEach is defined on List, not on the filtered
                    // sequence; every matching entry gets the same flag value.
                    settings.FavoritesModulesNew.Where(x => x.FullViewId == module.FullViewId).ToList().ForEach(x => { x.HasTableWidget = hasTableWidget; });

                    user.SetAdditionalSettings(settings);

                    //обновить данные в БД
                    if (!user.GetItem().Update(t as System.Data.SqlClient.SqlTransaction))
                        throw new Exception("не удалось обновить профиль пользователя");

                    profile.AdditionalSettings = settings;

                    userFactory.RegisterUserInCache(user);
                }
            });

            return profile.AdditionalSettings.FavoritesModulesNew;
        }

        /// <summary>
        /// Установить флаг - модуль отображается в виджете табличной части на главной странице
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public List<FavoriteModule> SetFavoriteModuleToTableWidget(SimpleViewInputDto parameters)
        {
            return UpdateModuleTableWidgetState(parameters, true);
        }

        /// <summary>
        /// Снять флаг - модуль отображается в виджете табличной части на главной странице
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public List<FavoriteModule> DelFavoriteModuleFromTableWidget(SimpleViewInputDto parameters)
        {
            return UpdateModuleTableWidgetState(parameters, false);
        }

        /// <summary>
        /// Добавить фильтр пользователя для модуля
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public ModuleTableDto AddModuleFilter(AddModuleFilterInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.ViewId == null)
                parameters.ViewId = "";

            // The name "По умолчанию" is reserved because DelModuleFilter treats a filter with
            // that name, or with an empty name, as the default and refuses to delete it.
            if (string.IsNullOrEmpty(parameters.FilterName))
                throw new Exception("не задано имя фильтра");

            if (parameters.FilterName == "По умолчанию")
                throw new Exception("невозможно добавить фильтр с зарезервированным именем По умолчанию");

            // Both a null and an empty collection of values are rejected, so a saved filter always
            // carries at least one value.
            if (parameters.CurrentFilterValues == null || parameters.CurrentFilterValues?.Count == 0)
                throw new Exception("для создаваемого фильтра не указана коллекция значений");

            var profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            var module = profile.AvailableModules.FirstOrDefault(x => x.Id == parameters.ModuleId && x.ViewId == parameters.ViewId);

            if (module == null)
                throw new Exception("Указанный пользователь не имеет доступа к модулю: " + parameters.ModuleId);

            var dtoFactory = BaseDtoModuleManager.Instance.GetFactory(module.Id);

            if (dtoFactory == null)
                throw new Exception("Ошибка создания DTO-фабрики для модуля " + module.Id);

            // The lambda returns the id of the saved filter, which then becomes the module's
            // current filter after the transaction.
            var filterId = TransactionHelper.InTransaction(t =>
            {
                var filterFactory = new ModuleFilterFactory();

                //добавить фильтр в БД
                var filter = filterFactory.Create();
                filter.FilterName = parameters.FilterName;
                filter.UserId = parameters.CurrentUser.ID;
                filter.ModuleId = module.FullViewId;
                // New filters start with no disabled controls, stored as an empty JSON array.
                filter.DisabledControlsStr = "[]";
                // Must run before SetData: its result is not captured, so the conversion has to
                // act on the same collection that SetData then stores.
                dtoFactory.FixFilterValuesToIndexes(parameters.CurrentFilterValues, profile.AviableFilials, profile.AviableCompanies);
                filter.SetData(parameters.CurrentFilterValues);
                // The id returned at the end of this lambda is read after ModifyOrAdd.
                filterFactory.ModifyOrAdd(filter, t);

                //перезагрузить данные о фильтрах для модуля
                ModuleHelper.InitFiltersForModule(parameters.CurrentUser.ID, module, profile.AviableFilials, profile.AviableCompanies, dtoFactory, t);

                return filter.Id;
            });

            // The filter description is rebuilt outside the transaction and then pointed at the
            // new filter, the same two steps SetCurrentFilter uses.
            module.Filter = dtoFactory.GetFilter(null, profile.AviableFilials, profile.AviableCompanies);

            dtoFactory.SetCurrentFilterForModule(module, filterId);

            return module;
        }

        /// <summary>
        /// Удалить фильтр пользователя для модуля
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public ModuleTableDto DelModuleFilter(SetCurrentFilterInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.ViewId == null)
                parameters.ViewId = "";

            // Ids of zero or below are rejected before any profile or database work.
            if (parameters.FilterId <= 0)
                throw new Exception("не задан идентификатор фильтра");

            var profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            var module = profile.AvailableModules.FirstOrDefault(x => x.Id == parameters.ModuleId && x.ViewId == parameters.ViewId);

            if (module == null)
                throw new Exception("Указанный пользователь не имеет доступа к модулю: " + parameters.ModuleId);

            var dtoFactory = BaseDtoModuleManager.Instance.GetFactory(module.Id);

            if (dtoFactory == null)
                throw new Exception("Ошибка создания DTO-фабрики для модуля " + module.Id);

            TransactionHelper.InTransaction(t =>
            {
                var filterFactory = new ModuleFilterFactory();

                //удалить фильтр
                var filter = filterFactory.GetById(parameters.FilterId, t);

                // A filter owned by another user or bound to another module view gets the same
                // message as a missing one, so a caller can delete only their own filters for this
                // view.
                if (filter == null || filter.UserId != parameters.CurrentUser.ID || filter.ModuleId != module.FullViewId)
                    throw new Exception("фильтр не найден для указанного пользователя и модуля: " + parameters.FilterId);

                // Deleting a filter with an empty name or the reserved default name is refused, so
                // that filter stays in the collection.
                if (string.IsNullOrEmpty(filter.FilterName) || filter.FilterName ==  "По умолчанию")
                    throw new Exception("нельзя удалить фильтр по умолчанию");

                filterFactory.Delete(filter, t);

                //перезагрузить данные о фильтрах для модуля
                ModuleHelper.InitFiltersForModule(parameters.CurrentUser.ID, module, profile.AviableFilials, profile.AviableCompanies, dtoFactory, t);
            });

            //полностью перечитать описание модуля и установить фильтр по умолчанию
            module.Filter = dtoFactory.GetFilter(null, profile.AviableFilials, profile.AviableCompanies);
            // -1 is passed when no filters remain; otherwise the first key in the collection's
            // enumeration order becomes current.
            long newCurrentFilter = -1;

            if (module.ModuleFilterCollection.Count > 0)
                newCurrentFilter = module.ModuleFilterCollection.Keys.First();

            dtoFactory.SetCurrentFilterForModule(module, newCurrentFilter);

            return module;
        }

        /// <summary>
        /// Получить актуальное описание модуля для указанного представления (профиль пользователя -> фильтр)
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public ModuleTableDto GetModuleState(SimpleViewInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.ViewId == null)
                parameters.ViewId = "";

            var profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            var module = profile.AvailableModules.FirstOrDefault(x => x.Id == parameters.ModuleId && x.ViewId == parameters.ViewId);

            if (module == null)
                throw new Exception("Указанный пользователь не имеет доступа к модулю: " + parameters.ModuleId);

            // Copies the module's stored current values back into its filter description, so the
            // returned state shows the values from the last query.
            new BaseDtoFactory().SetCurrentValuesForFiler(module.Filter, module.CurrentFilterValues);

            return module;
        }

        /// <summary>
        /// Получить объекты из таблицы. Выборка выполняется согласно текущим параметрам фильтрации и текущему представлению
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public TableResultOutputDto GetDtoObjects(GetDtoObjectsInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.ViewId == null)
                parameters.ViewId = "";

            var result = new TableResultOutputDto();
            result.Rows = new List<TableRowDto>();

            //восстановить модуль по идентификатору
            var module = BaseDtoModuleManager.Instance.GetModuleById(parameters.ModuleId);

            if (module == null)
                throw new Exception("не удалось найти зарегистрированный модуль: " + parameters.ModuleId);

            // The base object type must be positive, since it selects which object factory is
            // created.
            if (module.BaseObjectType <= 0)
                throw new Exception("не задан тип базового объекта для выборки данных: " + module.BaseObjectType);

            var factory = new BaseObjectsFactory().CreateFactory(module.BaseObjectType, module.Id, true);

            if (factory == null)
                throw new Exception("не удалось создать фабрику для базового объекта: " + module.BaseObjectType);

            var profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);
            // Access check: the user's profile must list this module under the requested ViewId;
            // that profile entry also supplies the column order and keeps the view state.
            var moduleTableDto = profile.AvailableModules.FirstOrDefault(x => x.Id == module.Id && x.ViewId == parameters.ViewId);

            if (moduleTableDto == null)
                throw new Exception("Указанный пользователь не имеет доступа к модулю: " + module.Id);

            // Sorting falls back from the requested column to the module's default sort column,
            // both looked up in the module's registered columns; if neither exists the call fails.
            var sortSettings = module.Columns.FirstOrDefault(x => x.Id == parameters.SortColumn) ?? module.Columns.FirstOrDefault(x => x.Id == module.DefaultSortColumn);

            if (sortSettings == null)
                throw new Exception("не удалось идентифицировать столбец сортировки: " + parameters.SortColumn);

            var dtoFactory = BaseDtoModuleManager.Instance.GetFactory(parameters.ModuleId);

            if (dtoFactory == null)
                throw new Exception("ошибка инициализации DTO-фабрики для модуля");

            // With no SortMode the query sorts ascending.
            var sortOrder = parameters.SortMode.HasValue ? parameters.SortMode.Value : SortModes.ASC;
            // The restored filter already receives the page and sort arguments; paging and sorting
            // are applied again below from the same values.
            var filter = factory.RestoreCollectionFilter(module.Id, profile.AviableFilials.Select(x => x.ID).ToList(),
                                profile.CurrentFilial, profile.AviableCompanies.Select(x => x.ID).ToList(), profile.CurrentUserId, profile.RoleIds,
                                parameters.Filter, parameters.PageNumber, parameters.PageSize,
                                sortSettings.SortProperty, sortOrder);

            if (filter == null)
                throw new Exception("не удалось создать фильтр для базового объекта");

            // указать постраничный вывод
            if (parameters.PageNumber.HasValue && parameters.PageSize.HasValue)
            {
                // Page numbers are 1-based: page 3 with size 20 gives start 40 and limit 20.
                // Paging is applied only when both values are supplied.
                var start = (parameters.PageNumber.Value - 1) * parameters.PageSize.Value;
                var limit = parameters.PageSize.Value;
                filter = filter.ApplyPagingCommon(start, limit);
            }

            // указать сортировку
            if (!string.IsNullOrEmpty(sortSettings.SortProperty))
                filter = filter.ApplySortingCommon(new List<Tuple<string, int, int>>
                {
                    new Tuple<string, int, int>(sortSettings.SortProperty, (sortOrder == SortModes.ASC ? 1 : 0), -1)
                });

            // The count is written into result as a side effect of the lambda, and both queries
            // run in the same transaction with the same filter.
            var items = TransactionHelper.InTransaction(t =>
            {
                IEnumerable<IBaseObject> tmp = factory.GetByFilter(filter, t);
                result.TotalCount = factory.GetCountByFilter(filter, t);
                return tmp;
            });

            foreach (var item in items)
            {
                IEnumerable<FlagInfo> flags = null;
                // The flags returned through out are used only for the row colour below.
                var row = dtoFactory.RenderTableRow(parameters.CurrentUser, profile.PersonalDataAccessLevel, item, out flags);

                //переупорядочить ячейки таблицы согласно текущему описанию столбцов
                var resultRow = new TableRowDto();
                resultRow.Id = row.Id;
                resultRow.Title = row.Title;
                resultRow.Color = row.Color;
                resultRow.Cells = new List<TableCellDto>();

                // Cells are emitted in the order of the user's current columns; a column with no
                // cell gets placeholder text naming it, and cells for columns not shown are
                // dropped.
                foreach (var col in moduleTableDto.CurrentColumns)
                {
                    var cell = row.Cells.FirstOrDefault(x => x.ColumnId == col.Id);

                    if (cell != null)
                        resultRow.Cells.Add(cell);
                    else
                        resultRow.Cells.Add(new TableCellDto { Value = "столбец не найден: " + col.Title });
                }

                // The id of the first column marked IsColorForAllRow, or null when none is marked,
                // decides how the row is coloured from its flags.
                dtoFactory.SetColorForRow(resultRow, flags, moduleTableDto.CurrentColumns.FirstOrDefault(x => x.IsColorForAllRow)?.Id);

                result.Rows.Add(resultRow);
            }

            //обновить параметры текущего представления согласно переданным параметрам (фильтрация, сортировка и так далее)
            moduleTableDto.CurrentFilterValues = parameters.Filter;

            // Filter is dereferenced without a null check here, so callers must always send it,
            // even empty.
            if (parameters.Filter.ContainsKey("txtSmartFilter"))
                moduleTableDto.Filter.SmartFilterValue = parameters.Filter["txtSmartFilter"];

            // When paging was not supplied the stored view state still records page size 50 and
            // page 1, although no paging was applied to the query.
            moduleTableDto.PageSize = parameters.PageSize.HasValue ? parameters.PageSize.Value : 50;
            moduleTableDto.PageNumber = parameters.PageNumber.HasValue ? parameters.PageNumber.Value : 1;
            moduleTableDto.SortedColumn = sortSettings.Id;
            // The direction is stored as the enum's integer value, or 0 when no SortMode was sent.
            moduleTableDto.SortedDirection = parameters.SortMode.HasValue ? (int) parameters.SortMode.Value : 0;

            return result;
        }

        /// <summary>
        /// Получить объекты из пользовательской таблицы. Выборка выполняется согласно текущим параметрам фильтрации и указанного представления
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public TableResultOutputDto GetDtoObjectsForCustomTable(GetDtoObjectsForCustomTableInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // A null ViewId is turned into "" and then rejected by the next check, so a table code
            // is required.
            if (parameters.ViewId == null)
                parameters.ViewId = "";

            if (string.IsNullOrEmpty(parameters.ViewId))
                throw new Exception("Не задан код табличной части, ожидается в параметре ViewId");

            var result = new TableResultOutputDto();
            result.Rows = new List<TableRowDto>();

            //восстановить фабрику и встроенное описание для указанного представления
            string viewId = "";
            // The out viewId is the table id restored from the code; it is what the error message
            // and the lookups below use.
            var dtoFactory = new BaseDtoFactory().RestoreDtoFactoryFromTableViewId(parameters.ViewId, out viewId);

            if (dtoFactory == null)
                throw new Exception("не удалось создать фабрику для указанного кода таблицы, текущее значение: " + viewId);

            ModuleTableDto tableDto = dtoFactory.GetModuleTableDtoForTableId(viewId);

            // Unlike GetDtoObjects, sort columns come from the table's current columns, falling
            // back to the table's own sorted column.
            var sortSettings = tableDto.CurrentColumns.FirstOrDefault(x => x.Id == parameters.SortColumn) ?? tableDto.CurrentColumns.FirstOrDefault(x => x.Id == tableDto.SortedColumn);

            if (sortSettings == null)
                throw new Exception("не удалось идентифицировать столбец сортировки: " + parameters.SortColumn);

            var sortOrder = parameters.SortMode.HasValue ? parameters.SortMode.Value : SortModes.ASC;

            var profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);
            // The object factory is filled in through the out argument of GetFilterForTableId, so
            // the two must be called in this order.
            IBaseObjectFactory factory = null;

            // BaseObjectId and the profile's filials, companies, user and roles are passed to the
            // table's filter builder to restrict the rows.
            var filter = dtoFactory.GetFilterForTableId(viewId, parameters.BaseObjectId, profile.AviableFilials.Select(x => x.ID).ToList(),
                                profile.CurrentFilial, profile.AviableCompanies.Select(x => x.ID).ToList(), profile.CurrentUserId, profile.RoleIds,
                                parameters.Filter, out factory);

            if (filter == null)
                throw new Exception("не удалось создать фильтр для базового объекта");

            // указать постраничный вывод
            if (parameters.PageNumber.HasValue && parameters.PageSize.HasValue)
            {
                var start = (parameters.PageNumber.Value - 1) * parameters.PageSize.Value;
                var limit = parameters.PageSize.Value;
                filter = filter.ApplyPagingCommon(start, limit);
            }

            // указать сортировку
            if (!string.IsNullOrEmpty(sortSettings.SortProperty))
                filter = filter.ApplySortingCommon(new List<Tuple<string, int, int>>
                {
                    new Tuple<string, int, int>(sortSettings.SortProperty, (sortOrder == SortModes.ASC ? 1 : 0), -1)
                });

            var items = TransactionHelper.InTransaction(t =>
            {
                IEnumerable<IBaseObject> tmp = factory.GetByFilter(filter, t);
                result.TotalCount = factory.GetCountByFilter(filter, t);
                return tmp;
            });
            // Rows are rendered by the object factory's own DTO factory, not by the factory that
            // built the filter.
            var rowDtoFactory = factory.GetDtoFactory();

            if (rowDtoFactory == null)
                throw new Exception("Не удалось получить фабрику для генерации строк результата");

            foreach (var item in items)
            {
                IEnumerable<FlagInfo> flags = null;
                var row = rowDtoFactory.RenderTableRow(parameters.CurrentUser, profile.PersonalDataAccessLevel, item, out flags);

                //переупорядочить ячейки таблицы согласно текущему описанию столбцов
                var resultRow = new TableRowDto();
                resultRow.Id = row.Id;
                resultRow.Title = row.Title;
                resultRow.Color = row.Color;
                resultRow.Cells = new List<TableCellDto>();

                // Same reordering as in GetDtoObjects, but against the table's own columns;
                // nothing in the profile is updated by this method.
                foreach (var col in tableDto.CurrentColumns)
                {
                    var cell = row.Cells.FirstOrDefault(x => x.ColumnId == col.Id);

                    if (cell != null)
                        resultRow.Cells.Add(cell);
                    else
                        resultRow.Cells.Add(new TableCellDto { Value = "столбец не найден: " + col.Title });
                }

                rowDtoFactory.SetColorForRow(resultRow, flags, tableDto.CurrentColumns.FirstOrDefault(x => x.IsColorForAllRow)?.Id);

                result.Rows.Add(resultRow);
            }

            return result;
        }

        /// <summary>
        /// A new list is built on every call with twelve entries, some with a "Modules." prefix and
        /// some without, so the names must be spelled exactly as they are matched.
        /// </summary>
        public static List<string> GetVoidValidationProcessors()
        {
            return new List<string>
            {
                "GetRequestsModule",
                "Modules.GetItems",
                "Modules.GetDtoObjectsForCustomTable",
                "Modules.GetModuleState",
                "Modules.SetCurrentFilter",
                "Modules.AddModuleFilter",
                "Modules.DelModuleFilter",
                "Modules.SetFavoriteModuleToTableWidget",
                "Modules.DelFavoriteModuleFromTableWidget",
                "Modules.AddModuleToFavorites",
                "Modules.DelModuleFromFavorites",
                "System.GetConfiguration"
            };
        }

    }

    #endregion

}
