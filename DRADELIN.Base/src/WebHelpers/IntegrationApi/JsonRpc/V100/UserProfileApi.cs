using System;
using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Users;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.UserProfile;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    /// <summary>
    /// Класс для обработки вызова функций профиля пользователя (вход, выход, смена филиала,
    /// расположение пунктов меню) в формате JSON-PRC
    /// </summary>
    public class UserProfileApi
    {
        /// <summary>
        /// Авторизация пользователя по логину и паролю. Каждый вход выдает пользователю новый токен,
        /// так что токен прежнего входа (на другом устройстве) перестает действовать.
        /// </summary>
        public LoginDtoOutput Login(LoginDtoInput parameters)
        {
            if (string.IsNullOrEmpty(parameters.Login))
                throw new InteractionApiException(ErrorCodes.ValidationError, "не задан логин");

            var user = User.GetUser(parameters.Login, parameters.Password);

            // заблокированный пользователь (свойство 7) не входит, как и при выборке только активных
            if (user == null || (user.GetItem().Properties[7L] as BooleanProperty).TypedValue)
                throw new InteractionApiException(ErrorCodes.ValidationError, "неверный логин или пароль");

            TransactionHelper.InTransaction(t =>
            {
                var userFactory = new UserItemsFactory();
                user = userFactory.GetUserFromDb(user.ID, t);

                user.CurrentItem.Properties[10L].ObjectValue = Guid.NewGuid();
                user.LastLoggined = DateTime.Now;

                if (!user.GetItem().Update(t))
                    throw new Exception("не удалось обновить профиль пользователя");

                userFactory.RegisterUserInCache(user);
            });

            var profile = new UserProfileDto(user);
            UserProfileFactory.Instance.AddUserProfile(profile);

            return new LoginDtoOutput { UserProfile = profile };
        }

        /// <summary>
        /// Выход пользователя: профиль удаляется, заблокированные им объекты освобождаются
        /// </summary>
        public VoidRequestParams Logout(VoidRequestParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            UserProfileFactory.Instance.Logout(parameters.CurrentUser);

            return new VoidRequestParams();
        }

        /// <summary>
        /// Сменить текущий филиал пользователя на филиал с кодом LongParamValue
        /// </summary>
        public VoidRequestParams ChangeUserFilial(SimpleInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            UserProfileFactory.Instance.ChangeUserFilial(parameters.CurrentUser, parameters.LongParamValue);

            return new VoidRequestParams();
        }

        /// <summary>
        /// Сохранить положение пунктов пользовательского меню
        /// </summary>
        public List<LayoutItem> UpdateLayoutItems(UpdateLayoutItemsInput parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            var profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            TransactionHelper.InTransaction(t =>
            {
                var userFactory = new UserItemsFactory();
                var user = userFactory.GetUserFromDb(parameters.CurrentUser.ID, t);
                var settings = user.GetAdditionalSetting();

                settings.LayoutItems = parameters.LayoutItems;

                user.SetAdditionalSettings(settings);

                //обновить данные в БД
                if (!user.GetItem().Update(t as System.Data.SqlClient.SqlTransaction))
                    throw new Exception("не удалось обновить профиль пользователя");

                profile.AdditionalSettings = settings;

                userFactory.RegisterUserInCache(user);
            });

            return profile.AdditionalSettings.LayoutItems;
        }

        /// <summary>
        /// Возвращает идентификаторы методов, которым не нужна форма ввода валидации
        /// </summary>
        /// <returns>List of string</returns>
        public static List<string> GetVoidValidationProcessors() =>
            new List<string>
            {
                "UserProfile.Login",
                "UserProfile.Logout",
                "UserProfile.ChangeFilial",
                "UserProfile.UpdateLayoutItems"
            };
    }
}
