using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using static DRADELIN.Base.Filials.Config;
using DRADELIN.Base.Locking;
using DRADELIN.Base.UserLogs;
using DRADELIN.Images;
using Filial = DRADELIN.Base.Filials.Filial;
using DRADELIN.Base.Common.Transactions;
using System.Net.NetworkInformation;

namespace DRADELIN.Base.Users.Dto
{
    /// <summary>
    /// Управление профилями пользователей.
    /// Профиль - это минимальный набор свойств пользователя, таких как:
    /// текущий филиал и т.д.
    /// Профили - это более гибкий механизм, в отличие от Users и UserItems
    /// (последние, по сути, лишь предоставляют API для управления
    /// таблицами пользователей и филиалов пользователей)
    /// </summary>
    public class UserProfileFactory
    {
        /// <summary>
        /// Профили авторизованных пользователей. Самый актуальный набор данных об авторизованном
        /// пользователе
        /// </summary>
        Dictionary<long, UserProfileDto> _currentProfiles { get; set; } = new Dictionary<long, UserProfileDto>();

        /// <summary>
        /// Локер для профилей
        /// </summary>
        object _locker = new object();

        /// <summary>
        /// Экземпляр класса
        /// </summary>
        static UserProfileFactory _instance;

        public static UserProfileFactory Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UserProfileFactory();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Логаут данного пользователя
        /// </summary>
        /// <param name="user">Пользователь</param>
        public void Logout(User user)
        {
            RemoveUserProfile(user.ID);

            bool isSuccess;
            string log;

            // Runs after the profile is removed, so a failed release never keeps the user signed
            // in. Failure is reported only through isSuccess and log, not by an exception.
            LockManager.Instance.ReleaseAllObjects(user.ID, out isSuccess, out log, null);

            if (!isSuccess)
            {
                Exception ex;

                // The release log text goes into the entry. The logging error in ex is ignored, so
                // sign-out always completes.
                UserLogManager.Instance.AddLogActionSafe(UserEventTypes.Error, UserActionType.Logout, "Не удалось разблокировать все объекты при выходе из аккаунта", null, "", user.ID, user.FIO, log, "", "", out ex);
            }
        }

        /// <summary>
        /// Сменить филиал
        /// </summary>
        /// <param name="user">Пользователь</param>
        /// <param name="newFilialId">Код нового филиала</param>
        public void ChangeUserFilial(User user, long newFilialId)
        {
            // Passing true creates the profile if it is absent, so profile is never null here.
            var profile = GetUserProfile(user, true);

            // An unknown filial code throws before any transaction is opened.
            if (!FilialsBuffer.ContainsKey(newFilialId))
            {
                throw new Exception("Филиал с указанным кодом не найден");
            }

            // Moving a user to the filial they are already in does nothing, and no transaction is
            // opened.
            if (newFilialId != profile.CurrentFilial)
            {
                Filial newFilial = FilialsBuffer[newFilialId];

                TransactionHelper.InTransaction((t) =>
                {
                    new UserItemsFactory().GetUserFromDb(user.ID, t);
                   
                    // A failed move throws inside the transaction, so the cache and profile below
                    // stay untouched.
                    if (!newFilial.MoveUserToFilial(user.GetItem() as Item, t))
                    {
                        throw new Exception("Произошла ошибка перемещения пользователя в указанный филиал. Рекомендуем закрыть приложение и повторить операцию изменения пользователя заново.");
                    }
                    // Reads the user again inside the same transaction, so the cache and profile
                    // get the new filial.
                    user = new UserItemsFactory().GetUserFromDb(user.ID, t);

                    UserItemsFactory.Instance.RegisterUserInCache(user);

                    // Replaces the old profile, so CurrentFilial reflects the new filial.
                    profile = new UserProfileDto(user);
                    AddUserProfile(profile);
                });
            }
        }

        /// <summary>
        /// Удаляет из списка авторизованных пользователей данного пользователя. 
        /// Используется при выходе из аккаунта.
        /// </summary>
        /// <param name="userId"></param>
        public void RemoveUserProfile(long userId)
        {
            lock (_locker)
            {
                // Removing a user who has no profile does nothing.
                if (_currentProfiles.ContainsKey(userId))
                {
                    _currentProfiles.Remove(userId);
                }
            }
        }

        public void AddUserProfile(UserProfileDto profile)
        {
            lock (_locker)
            {
                // Dictionary.Add throws on a duplicate key, so an existing profile is removed
                // first and the new one replaces it.
                if (_currentProfiles.ContainsKey(profile.CurrentUserId))
                {
                    _currentProfiles.Remove(profile.CurrentUserId);
                }

                _currentProfiles.Add(profile.CurrentUserId, profile);
            }
        }

        /// <summary>
        /// Получить профиль указанного пользователя
        /// </summary>
        /// <param name="user">Пользователь</param>
        /// <param name="addIfNotExists">Добавить, если отсутствует</param>
        /// <returns></returns>
        public UserProfileDto GetUserProfile(User user, bool addIfNotExists)
        {
            UserProfileDto profile = null;

            lock (_locker)
            {
                if (_currentProfiles.ContainsKey(user.ID))
                {
                    profile = _currentProfiles[user.ID];
                }
                else
                {
                    // Returns null when the profile is absent and addIfNotExists is false.
                    if (addIfNotExists)
                    {
                        profile = new UserProfileDto(user);

                        _currentProfiles.Add(user.ID, profile);
                    }
                }
            }

            return profile;
        }
    }
}
