/*
 * Handles JSON-RPC calls that read, check and change stored business objects for the calling user:
 * the last notification, validation, image containers, flags, view DTOs, async blocks and
 * favorites. Every handler first rejects a request whose CurrentUser is null with
 * UnauthorizedAccessException, then checks its own arguments and throws a plain Exception on bad
 * input. Objects are reached through a factory that BaseObjectsFactory builds for the requested
 * BaseObjectType. Reads and writes run inside a TransactionHelper.InTransaction lambda, and its
 * transaction t is passed to every factory call. View and async-block requests then pass the
 * loaded object to a module DTO factory from BaseDtoModuleManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.FieldsView;
using DRADELIN.Base.Notifications;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Users;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.DtoObjects;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.GetObjectView;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.SetFlagToObject;
using Newtonsoft.Json.Linq;
using DRADELIN.Base.Validation;
using DRADELIN.Images.Dom;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    /// <summary>
    /// функции для работы с Dto объектами
    /// </summary>
    public class DtoObjectApi
    {
        /// <summary>
        /// Получить последнее уведомление по объекту
        /// </summary>
        /// <param name="parameters">объект с параметрами</param>
        /// <returns></returns>
        public NotificationDto GetLastNotificationForObject(BaseObjectRequest parameters)
        {
            //базовая проверка
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // InputObject supplies both the type and the id for the lookup below, so it must be
            // present before anything else is read from it.
            if (parameters.InputObject == null)
                throw new Exception("Входящие параметры заданы не верно: parameters.InputObject is NULLL");

            // Any id of 0 or below counts as unset and is rejected before the user profile is
            // loaded.
            if (parameters.InputObject.BaseObjectId <= 0)
                throw new Exception("Входящие параметры заданы не верно: код базового объекта не определен");

            //получаем профиль
            UserProfileDto profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            //получаем уведомления
            Notification notification = profile.NotificationManager.GetLastNotificationForObject(parameters.InputObject.BaseObjectType, parameters.InputObject.BaseObjectId, NotificationEventTypes.FeedBack);
            // Only the last notification of the FeedBack event type for this object is looked up;
            // when the user's notification manager finds none, the method returns null rather than
            // an empty DTO.
            if (notification != null)
                return notification.ConvertToDto();

            return null;
        }

        /// <summary>
        /// Валидация объекта входными данными
        /// </summary>
        /// <param name="parameters">объект с параметрами</param>
        /// <returns></returns>
        public Validator.Validation.ValidationSummary ValidateObject(ValidateObjectInputParams parameters)
        {
            //базовая проверка
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // Vals is the only input checked here; OperationCode goes to the validator as given,
            // and a new ObjectValidationProcessor is created for every call, so no validator
            // instance is shared between requests.
            if (parameters.Vals == null)
                throw new Exception("Параметр Vals не задан или равен NULL");

            return new ObjectValidationProcessor().Validate(parameters.OperationCode, parameters.Vals);
        }

        /// <summary>
        /// Обновление контейнера файлов
        /// </summary>
        /// <param name="parameters">объект с параметрами</param>
        /// <returns></returns>
        public XImagesContainer UpdateImagesContainer(UpdateImagesContainerInputParams parameters)
        {
            //базовая проверка
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // A null container is refused, but an empty one is accepted and is assigned to the
            // object like any other.
            if (parameters.Images == null)
                throw new Exception("контейнер файлов имеет значение NULL");

            //получаем фабрику
            IBaseObjectFactory factory = new BaseObjectsFactory().CreateFactory(parameters.BaseObjectType, null);
            // CreateFactory can return null for a type it has no factory for; failing here means
            // no transaction is opened for such a request.
            if (factory == null)
                throw new Exception("не удалось создать фабрику для базового объекта: " + parameters.BaseObjectType);

            // Reading, changing and saving the object all use the one transaction t, and the
            // lambda's return value becomes the method's result.
            return TransactionHelper.InTransaction(t =>
            {
                //читаем объект
                IBaseObject baseObject = factory.GetById(parameters.ObjectId, t);

                // val stays null unless the loaded object implements IImagesHolder; if GetById
                // yields null, the is test fails as well and the request ends in the exception
                // below.
                IImagesHolder val = null;
                //проверяем, что данные переданы верно
                if (baseObject is IImagesHolder)
                {
                    val = baseObject as IImagesHolder;
                    val.Images = parameters.Images;
                    // The object is saved with SimpleUpdate here, whereas the flag methods save
                    // with Modify.
                    factory.SimpleUpdate(baseObject, t);
                }
                else
                    throw new Exception("Указанный объект не содержит контейнера файлов: " + parameters.ObjectId + ", " + parameters.BaseObjectType);

                // The result is what the object's Images getter returns after the save.
                return val.Images;
            });
        }

        /// <summary>
        /// Удаление флага, установленного на объект
        /// </summary>
        /// <param name="parameters">объект с параметрами</param>
        /// <returns></returns>
        public List<FlagDto> DelFlagFromObject(SetFlagToObjectInputParams parameters)
        {
            //базовая проверка
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // ObjectId, BaseObjectType and TemplateId are all required, and a flag on the object
            // is identified only by its TemplateId.
            if (parameters.ObjectId <= 0)
                throw new Exception("не задан код базового объекта");

            if (parameters.BaseObjectType == Common.BaseObjects.BaseObjectTypes.None)
                throw new Exception("не задан тип базового объекта в параметре BaseObjectType");

            if (parameters.TemplateId <= 0)
                throw new Exception("id шаблона флага не задан");

            //получаем фабрику
            IBaseObjectFactory factory = new BaseObjectsFactory().CreateFactory(parameters.BaseObjectType, null);
            if (factory == null)
                throw new Exception("не удалось создать фабрику для базового объекта: " + parameters.BaseObjectType);

            // The lambda returns the object's IFlags view, or null when the object does not carry
            // flags; the trailing ?. then gives a null result instead of a list, and otherwise
            // maps the object's final flag list to DTOs.
            return TransactionHelper.InTransaction(t =>
            {
                //читаем объект
                IBaseObject baseObject = factory.GetById(parameters.ObjectId, t);

                //проверяем, что данные переданы верно
                IFlags flags = null;
                if (baseObject is IFlags)
                {
                    flags = baseObject as IFlags;

                    // ToList builds a new list of Clone() results, so removing an item from
                    // tempList leaves the object's own Flags list untouched until the assignment
                    // below.
                    List<FlagInfo> tempList = flags.Flags.Select(x => x.Clone()).ToList();

                    // Only the first flag with this TemplateId is removed. Example: flags with
                    // templates 3 and 7 and TemplateId 7 leave [3]; TemplateId 9 matches nothing,
                    // so Modify is skipped and [3, 7] is returned unchanged.
                    FlagInfo flagInfo = tempList.FirstOrDefault(x => x.TemplateId == parameters.TemplateId);
                    if (flagInfo != null)
                    {
                        tempList.Remove(flagInfo);

                        //регистрируем изменения в ленте событий
                        FlagsFactory.SetFlagsChangesToEventTape(parameters.CurrentUser.ID, parameters.CurrentUser.FistName + " " + parameters.CurrentUser.LastName, baseObject, tempList, t);

                        // The event tape call above runs while the object still holds its old list
                        // and gets tempList as the new one; only then is the new list assigned and
                        // saved with Modify.
                        flags.Flags = tempList;
                        factory.Modify(baseObject, t);
                    }
                }
                return flags;
            })?.Flags.Select(x => x.ConvertToDto()).ToList();
        }

        /// <summary>
        /// Установка/обновление флага объекта
        /// </summary>
        /// <param name="parameters">объект с параметрами</param>
        /// <returns></returns>
        public List<FlagDto> SetFlagToObject(SetFlagToObjectInputParams parameters)
        {
            //базовая проверка
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.ObjectId <= 0)
                throw new Exception("не задан код базового объекта");

            if (parameters.BaseObjectType == Common.BaseObjects.BaseObjectTypes.None)
                throw new Exception("не задан тип базового объекта в параметре BaseObjectType");

            if (parameters.TemplateId <= 0)
                throw new Exception("id шаблона флага не задан");

            //получаем фабрику
            IBaseObjectFactory factory = new BaseObjectsFactory().CreateFactory(parameters.BaseObjectType, null);
            if (factory == null)
                throw new Exception("не удалось создать фабрику для базового объекта: " + parameters.BaseObjectType);

            return TransactionHelper.InTransaction(t =>
            {
                //читаем объект
                IBaseObject baseObject = factory.GetById(parameters.ObjectId, t);

                //проверяем, что данные переданы верно
                IFlags flags = null;
                // An object without IFlags is left unchanged and the method returns null, as
                // DelFlagFromObject does.
                if (baseObject is IFlags)
                {
                    flags = baseObject as IFlags;

                    List<FlagInfo> tempList = flags.Flags.Select(x => x.Clone()).ToList();

                    // A flag already on the object with this TemplateId is updated in tempList
                    // rather than added twice; only a missing one is built from the template
                    // cache, which must contain TemplateId or the whole call throws.
                    FlagInfo flagInfo = tempList.FirstOrDefault(x => x.TemplateId == parameters.TemplateId);
                    if (flagInfo == null)
                    {
                        //проверка наличия кеша шаблонов
                        if (Flags.Config.FlagsCache.ContainsKey(parameters.TemplateId) == false)
                            throw new Exception("шаблон флага с указанным кодом не найден");

                        //получаем флаг из шаблона
                        flagInfo = Flags.Config.FlagsCache[parameters.TemplateId].GetFlagInfo();
                        // NewFlag is set only on a flag built from a template; a flag found on the
                        // object keeps its current NewFlag value.
                        flagInfo.NewFlag = true;
                        tempList.Add(flagInfo);
                    }

                    // New and existing flags both get the caller's description, user id, name and
                    // local time, so setting a flag again overwrites its comment and author.
                    // Example: user 5 sets template 7 that user 2 set earlier, and the flag now
                    // shows user 5 and the current time.
                    flagInfo.Comment = parameters.Description;
                    flagInfo.UserId = parameters.CurrentUser.ID;
                    flagInfo.UserName = parameters.CurrentUser.FistName + " " + parameters.CurrentUser.LastName;
                    flagInfo.AddingTime = DateTime.Now;

                    //регистрируем изменения в ленте событий
                    FlagsFactory.SetFlagsChangesToEventTape(flagInfo.UserId, flagInfo.UserName, baseObject, tempList, t);

                    // As in removal, the change goes to the event tape before the object's list is
                    // replaced and saved.
                    flags.Flags = tempList;
                    factory.Modify(baseObject, t);

                    // The add notification is sent after Modify, for updated flags as well as new
                    // ones; it passes FIO, while the stored UserName is built from FistName and
                    // LastName.
                    flagInfo.SendAddFlagNotification(parameters.CurrentUser.ID, parameters.CurrentUser.FIO, baseObject, t);
                }
                return flags;
            })?.Flags.Select(x => x.ConvertToDto()).ToList();
        }

        /// <summary>
        /// Получение Dto объекта представления информации об объекте
        /// </summary>
        /// <param name="parameters">объект с параметрами</param>
        /// <returns></returns>
        public BaseObjectViewDto GetObjectDto(GetObjectViewInputParams parameters)
        {
            //базовая проверка
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // ObjectId is optional here: with 0 or below, no object is loaded at all.
            if (parameters.BaseObjectType == Common.BaseObjects.BaseObjectTypes.None)
                throw new Exception("не задан тип базового объекта в параметре BaseObjectType");

            //получаем профиль пользователя
            UserProfileDto profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            //получаем фабрику
            IBaseObjectFactory factory = new BaseObjectsFactory().CreateFactory(parameters.BaseObjectType, null);
            if (factory == null)
                throw new Exception("не удалось создать фабрику для базового объекта: " + parameters.BaseObjectType);

            //получаем соответствующий объект для загрузки view
            IBaseObject baseObject = null;
            // The object is read in its own short transaction, and everything after the read runs
            // outside any transaction.
            if (parameters.ObjectId > 0)
                baseObject = TransactionHelper.InTransaction(t =>
                {
                    return factory.GetById(parameters.ObjectId, t);
                });

            // A null object is allowed only when ReturnEmptyObject is true. Example: ObjectId 0
            // with ReturnEmptyObject set goes on, and the module factory then receives null as the
            // object.
            if (parameters.ReturnEmptyObject == false && baseObject == null)
                throw new Exception("не удалось получить базовый объект по коду: " + parameters.ObjectId + " и типу: " + parameters.BaseObjectType);

            //получаем фабрику Dto для обработки запроса на уровне модуля
            BaseDtoFactory moduleFactory = BaseDtoModuleManager.Instance.GetFactory(parameters.ModuleId, baseObject);
            if (moduleFactory == null)
                throw new Exception("ошибка инициализации DTO-фабрики для модуля");

            // The module DTO factory builds the view from DtoViewType, CustomViewName and Filter;
            // flags are attached afterwards, outside that factory.
            BaseObjectViewDto dtoObject = moduleFactory.GetDtoObject(parameters.DtoViewType, parameters.CustomViewName, parameters.Filter, baseObject, profile);

            // Flags set to null means the object carries no flags or no object was loaded, while
            // an empty list means it carries flags but the user filter returned null.
            IFlags flags = baseObject as IFlags;
            if (flags != null)
            {
                // Flags are filtered for the current user and ModuleId before conversion, so the
                // same object can show different flag lists to different users.
                IEnumerable<FlagInfo> filteredFlags = parameters.CurrentUser.FilterUserFlags(parameters.ModuleId, flags.Flags);
                if (filteredFlags != null)
                    dtoObject.Flags = filteredFlags.Select(x => x.ConvertToDto()).ToList();
                else
                    dtoObject.Flags = new List<FlagDto>();
            }
            else
                dtoObject.Flags = null;

            return dtoObject;
        }

        /// <summary>
        /// Получить данные для асинронного блока
        /// </summary>
        /// <param name="parameters">параметры</param>
        /// <returns></returns>
        public AsyncBlockDto GetAsyncBlockInfo(GetAsyncBlockInfoInputDto parameters)
        {
            //базовая проверка
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // BlockCode selects which block the module factory computes, so it must be non-empty.
            if (string.IsNullOrEmpty(parameters.BlockCode))
                throw new Exception("Не задано свойство для получение данных в параметре PropertyName");

            //получаем профиль пользователя
            UserProfileDto profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            //получаем фабрику
            IBaseObjectFactory factory = new BaseObjectsFactory().CreateFactory(parameters.BaseObjectType, null);
            if (factory == null)
                throw new Exception("не удалось создать фабрику для базового объекта: " + parameters.BaseObjectType);

            //получаем соответствующий объект для загрузки view
            IBaseObject baseObject = null;
            // Unlike GetObjectDto, this method requires an object: an id of 0 or below skips the
            // read, leaves baseObject null and ends in the exception below.
            if (parameters.BaseObjectId > 0)
                baseObject = TransactionHelper.InTransaction(t =>
                {
                    return factory.GetById(parameters.BaseObjectId, t);
                });

            if (baseObject == null)
                throw new Exception("не удалось получить базовый объект с кодом: " + parameters.BaseObjectId + " из фабрики " + factory.GetType().ToString());

            //получаем фабрику Dto для обработки запроса на уровне модуля
            BaseDtoFactory moduleFactory = BaseDtoModuleManager.Instance.GetFactory(parameters.ModuleId, baseObject);
            if (moduleFactory == null)
                throw new Exception("ошибка инициализации DTO-фабрики для модуля");

            // The module factory receives the object, block code, profile and Filter, and its
            // result is returned unchanged.
            return moduleFactory.GetAsyncBlockInfo(baseObject, parameters.BlockCode, profile, parameters.Filter);
        }

        /// <summary>
        /// Добавление объекта в ссылки на Избранное для пользователя
        /// </summary>
        /// <param name="parameters">параметры</param>
        /// <returns></returns>
        public List<BaseObjectFavoritesLinkDto> AddObjectToFavorites(BaseObjectRequest parameters)
        {
            //базовая проверка
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.InputObject == null)
                throw new Exception("не указан объект для создания ссылки");

            //получаем профиль пользователя
            UserProfileDto profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            // The user record is read from the database inside the transaction rather than taken
            // from CurrentUser, so the change is made to the stored settings.
            TransactionHelper.InTransaction(t =>
            {
                UserItemsFactory userFactory = new UserItemsFactory();
                User user = userFactory.GetUserFromDb(parameters.CurrentUser.ID, t);

                UserAdditionalSettings addSettings = user.GetAdditionalSetting();
                // A link is keyed by object id, object type and ModuleId together. Example: the
                // same object added under two modules gives two links, while a repeated request
                // for an existing key writes nothing and just returns the current list.
                if (addSettings.FavoritesObjects.Count(x => x.Object.BaseObjectId == parameters.InputObject.BaseObjectId && x.Object.BaseObjectType == parameters.InputObject.BaseObjectType && x.ModuleId == parameters.ModuleId) == 0)
                {
                    // Only the id, name and type are copied from InputObject into the stored link.
                    BaseObjectDto newObject = new BaseObjectDto();
                    newObject.BaseObjectId = parameters.InputObject.BaseObjectId;
                    newObject.BaseObjectName = parameters.InputObject.BaseObjectName;
                    newObject.BaseObjectType = parameters.InputObject.BaseObjectType;

                    BaseObjectFavoritesLinkDto linkNewObject = new BaseObjectFavoritesLinkDto() { ModuleId = parameters.ModuleId, Object = newObject };
                    addSettings.FavoritesObjects.Add(linkNewObject);

                    user.SetAdditionalSettings(addSettings);

                    // The update runs on t cast to SqlTransaction; a false result throws before
                    // the profile or the cache is touched.
                    if (!user.GetItem().Update(t as System.Data.SqlClient.SqlTransaction))
                        throw new Exception("не удалось обновить профиль пользователя");

                    // The in-memory profile and the user cache are refreshed only after the
                    // database update returns true.
                    profile.AdditionalSettings = addSettings;

                    userFactory.RegisterUserInCache(user);
                }
            });

            // The list is read from the profile after the transaction, so it includes the new link
            // when one was added and is the profile's existing list otherwise.
            return profile.AdditionalSettings.FavoritesObjects;
        }

        /// <summary>
        /// Удаление объекта из ссылок на Избранное для пользователя
        /// </summary>
        /// <param name="parameters">параметры</param>
        /// <returns></returns>
        public List<BaseObjectFavoritesLinkDto> DelObjectFromFavorites(BaseObjectRequest parameters)
        {
            //базовая проверка
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.InputObject == null)
                throw new Exception("не указан объект для удаления ссылки");

            //получаем профиль пользователя
            UserProfileDto profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            TransactionHelper.InTransaction(t =>
            {
                UserItemsFactory userFactory = new UserItemsFactory();
                User user = userFactory.GetUserFromDb(parameters.CurrentUser.ID, t);

                UserAdditionalSettings addSettings = user.GetAdditionalSetting();
                // Links are matched on the same id, type and ModuleId key as in
                // AddObjectToFavorites; only the first match is removed, and no match means
                // nothing is written.
                BaseObjectFavoritesLinkDto link = addSettings.FavoritesObjects.FirstOrDefault(x => x.Object.BaseObjectId == parameters.InputObject.BaseObjectId && x.Object.BaseObjectType == parameters.InputObject.BaseObjectType && x.ModuleId == parameters.ModuleId);
                if (link != null)
                {
                    addSettings.FavoritesObjects.Remove(link);

                    user.SetAdditionalSettings(addSettings);

                    // The order is the same as when adding: the database update comes first, then
                    // the profile and the cache.
                    if (!user.GetItem().Update(t as System.Data.SqlClient.SqlTransaction))
                        throw new Exception("не удалось обновить профиль пользователя");

                    profile.AdditionalSettings = addSettings;

                    userFactory.RegisterUserInCache(user);
                }
            });

            return profile.AdditionalSettings.FavoritesObjects;
        }

        /// <summary>
        /// Фукнции, которым не нужна проверка токена
        /// </summary>
        /// <returns></returns>
        public static List<string> GetVoidValidationProcessors()
        {
            // A new list is built on each call, so a caller can change the returned list without
            // affecting later calls.
            return new List<string>
            {
                "Objects.GetObjectDto",
                "Objects.GetAsyncBlockInfo",
                "Objects.AddObjectToFavorites",
                "Objects.DelObjectFromFavorites",
                "Objects.GetLastNotification",
                "Objects.SetFlagToObject",
                "Objects.DelFlagFromObject",
                "Objects.ValidateObject",
                "Objects.UpdateImagesContainer"
            };
        }
    }
}
