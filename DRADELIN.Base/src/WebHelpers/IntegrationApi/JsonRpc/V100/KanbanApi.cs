/*
 * Serves the Kanban board over JSON-RPC: one call loads the objects of a board view, and the other
 * runs a named command on one object in that view. Both calls reject a missing CurrentUser and
 * load the user profile. They then hand all work to a new KanbanProcessor, passing the user and
 * the profile along.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Kanban;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Kanban;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    /// <summary>
    /// функции для работы с Канбан доской
    /// </summary>
    public class KanbanApi
    {
        /// <summary>
        /// Получить объекты
        /// </summary>
        /// <param name="parameters">параметры</param>
        /// <returns></returns>
        public KanbanViewDto GetObjects(GetObjectsInputDto parameters)
        {
            //базовая проверка
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            //получаем профиль пользователя
            UserProfileDto profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            // The profile is already loaded when this check runs; a null or empty view code stops
            // the request before any KanbanProcessor is created.
            if (string.IsNullOrEmpty(parameters.KanbanViewCode))
                throw new Exception("в параметре StringParamValue не задано значение кода KanbanViewCode");

            KanbanProcessor processor = new KanbanProcessor();

            return processor.GetObjects(parameters.KanbanViewCode, parameters.Filter, parameters.CurrentUser, profile);
        }

        /// <summary>
        /// Выполнение комманды
        /// </summary>
        /// <param name="parameters">параметры</param>
        /// <returns></returns>
        public BaseObjectViewDto ExecuteCommand(ExecuteKanbanCommandInputDto parameters)
        {
            //базовая проверка
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            //получаем профиль пользователя
            UserProfileDto profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            if (string.IsNullOrEmpty(parameters.KanbanViewCode))
                throw new Exception("в параметре StringParamValue не задано значение кода KanbanViewCode");

            if (string.IsNullOrEmpty(parameters.CommandCode))
                throw new Exception("код команды для выполнения не указан");

            // The view code, the command code and a positive ObjectId are all required; an
            // ObjectId of 0 or below is refused here, before the processor runs.
            if (parameters.ObjectId <= 0)
                throw new Exception("код базового объекта не задан");

            KanbanProcessor processor = new KanbanProcessor();

            return processor.ExecuteCommand(parameters.KanbanViewCode, parameters.CommandCode, parameters.ObjectId, parameters.CurrentUser, profile);
        }

        /// <summary>
        /// Фукнции, которым не нужна проверка токена
        /// </summary>
        /// <returns></returns>
        public static List<string> GetVoidValidationProcessors()
        {
            // A new list is returned on each call, holding the Kanban-prefixed names of both
            // methods above.
            return new List<string>
            {
                "Kanban.GetObjects",
                "Kanban.ExecuteCommand",
            };
        }
    }
}
