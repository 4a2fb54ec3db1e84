/*
 * Returns user DTOs to a logged-in caller: either the users whose ids were requested or, when no
 * ids are given, the list from GetUsers(false, true), which the code describes as active users.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Users;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    public class UsersApi
    {
        /// <summary>
        /// получить данные по списку пользователей
        /// </summary>
        public List<UserDto> GetUsers(SimpleIdsInputDto parameters)
        {
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            // если указаны ид пользователя то отдаем только запрошенных
            List<UserDto> result = null;
            // A null or empty id list both take the else branch. With ids, null lookups are
            // dropped, so the result can be shorter than the request. In the else branch, null
            // users stay as null entries.
            if ((parameters.LongParamIds?.Count ?? 0) > 0)
            {
                result =
                    new UserItemsFactory().GetUsersByIds(parameters.LongParamIds)
                        .Where(x => x != null)
                        .Select(x => x.ToDto())
                        .ToList();
            }
            else
            {
                // иначе только активные пользователи
                result =
                    new UserItemsFactory().GetUsers(false, true)
                        .Select(x => x?.ToDto())
                        .ToList();
            }

            return result;
        }
        /// <summary>
        /// GetVoidValidationProcessors - список процессоров которые нужно выполнить без сохранения результата
        /// </summary>
        public static List<string> GetVoidValidationProcessors()
        {
            // Lists this class's single operation code for callers that collect void processors.
            return new List<string>
            {
                "Users.GetUsers"
            };
        }
    }
}
