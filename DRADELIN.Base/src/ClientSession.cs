using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DRADELIN.Base.BusinessTasks;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Notifications;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Users;

namespace DRADELIN.Base
{
    public class ClientSession : IDisposable
    {
        /// <summary>
        /// Стать текущей. Сохраняет в статическую перменную Instance и возвращает новую сессию
        /// </summary>
        public static ClientSession InitSession(User user, out string error)
        {
            // The previous session is disposed first so that its notification and business-task
            // managers stop before a new session replaces it.
            Instance?.Dispose();
            Instance = null;

            error = "";
            try
            {
                Instance = new ClientSession(user);
                Instance.NotificationManager.Start();
                Instance.BusinessTasksManager.Start();
            }
            catch (Exception e)
            {
                // On failure the caller only gets the message. If the constructor threw, Instance
                // stays null. If a manager's Start threw, the new session is still stored and
                // returned.
                error = e.Message;
            }
            return Instance;
        }

        /// <summary>
        /// Serverside Instance
        /// </summary>
        public static ClientSession InitServerDefault()
        {
            Instance?.Dispose();
            // The server session has no user, so its ids stay -1 and its display name is "system".
            Instance = new ClientSession(null, "system");
            return Instance;
        }

        /// <summary>
        /// Текущая сессия
        /// </summary>
        public static ClientSession Instance { get; private set; }

        /// <summary>
        /// ID текущего юзера
        /// </summary>
        public long CurrentUserId { get; }

        public DateTime LastLoggined { get; }

        /// <summary>
        /// Логин текущего юзера
        /// </summary>
        public string CurrentUserLogin { get; }

        /// <summary>
        /// ФИО текущего юзера
        /// </summary>
        public string CurrentUserName { get; }

        /// <summary>
        /// ID текущего подразделения
        /// </summary>
        public long CurrentFilial { get; set; } = -1;

        /// <summary>
        /// Заголовок текущего подразделения
        /// </summary>
        public string CurrentFilialTitle { get; set; } = "";

        /// <summary>
        /// id организации пользователя
        /// </summary>
        public long OrganizationId { get; } = -1;


        public string PartnerCode { get; } = "";

        /// <summary>
        /// Уровень доступа к персональным данным пользователя
        /// </summary>
        public CommonPermitionLevels PersonalDataAccessLevel { get; private set; }

        /// <summary>
        /// Уровень доступа к данных клиентов
        /// </summary>
        public CommonPermitionLevels ClientsDataReadingAcessLevel { get; private set; }

        /// <summary>
        /// Уровень доступа к данным договоров
        /// </summary>
        public CommonPermitionLevels ContractsDataReadingAcessLevel { get; private set; }

        /// <summary>
        /// Уровень доступа к финансовым данным по договорам
        /// </summary>
        public CommonPermitionLevels ContractsFinancialDataAccessLevel { get; private set; }


        /// <summary>
        /// Guid пользоватля
        /// </summary>
        public Guid CurrentUserToken { get; } = Guid.Empty;

        /// <summary>
        /// "Текущий" пользователь
        /// </summary>
        public User User { get; private set; }

        /// <summary>
        /// Доп. подразделения пользователя 
        /// </summary>
        public List<long> AdditionalFilials { get; } = new List<long>();

        /// <summary>
        /// Коллекция ролей пользователя
        /// </summary>
        private List<IUserRole> RolesList { get; }
        /// <summary>
        /// Коллекция ролей пользователя
        /// </summary>
        public IEnumerable<IUserRole> Roles => RolesList;

        /// <summary>
        /// Id ролей пользователя
        /// </summary>
        public IEnumerable<string> RoleIds => Roles.Select(ur => ur.Id);

        /// <summary>
        /// Доп. настройки пользователя
        /// </summary>
        public UserAdditionalSettings AdditionalSettings { get; set; } = new UserAdditionalSettings();

        /// <summary>
        /// Список ID доступных подразделений, назначенных пользователю
        /// </summary>
        public List<long> AviableFilialsIds { get; } = new List<long>();

        /// <summary>
        /// Список подразделений, назначенных пользователю
        /// </summary>
        public List<Filial> AviableFilials { get; } = new List<Filial>();

        /// <summary>
        /// Список организаций, назначенных пользователю
        /// </summary>
        public List<Company> AviableCompanies { get; set; } = new List<Company>();

        /// <summary>
        /// Настройки пользователя для страницы профиля
        /// </summary>
        public UserProfileInfo UserProfile { get; } = new UserProfileInfo();

        /// <summary>
        /// Обработчик сообщений из шины сервиса
        /// </summary>
        public NotificationManager NotificationManager { get; }

        /// <summary>
        /// Обработчик бизнес-задач
        /// </summary>
        public BusinessTasksManager BusinessTasksManager { get; }

        private Dictionary<long, Tuple<string, string>> LoggedUsersInfo = new Dictionary<long, Tuple<string, string>>();

        /// <summary>
        /// Добавить в словарь информацию о пользователе
        /// </summary>
        public void AddLoggedUser(long userId, string userName, string userIP)
        {
            // A repeated id replaces the stored name and IP instead of throwing on Add.
            if (LoggedUsersInfo.ContainsKey(userId))
            {
                LoggedUsersInfo[userId] = new Tuple<string, string>(userName, userIP);
                return;
            }

            LoggedUsersInfo.Add(userId, new Tuple<string, string>(userName, userIP));
        }

        /// <summary>
        /// Получить информацию о пользователе по Id. Если нет возвращает пустые строки
        /// </summary>
        public Tuple<string, string> GetLoggedUserInfo(long userId)
        {
            if (!LoggedUsersInfo.ContainsKey(userId))
            {
                // An unknown id returns a pair of empty strings, never null.
                return new Tuple<string, string>("", "");
            }

            return LoggedUsersInfo[userId];
        }

        /// <summary>
        /// IP адрес клиента
        /// </summary>
        public string IpAddress { get; }

        public ClientSession(User user, string currentUserName = null)
        {
            User = user;

            CurrentUserId = user?.ID ?? -1;
            CurrentUserLogin = user?.Login ?? "";
            LastLoggined = user?.LastLoggined ?? DateTime2.MinSystemDate;
            // Organization, token and partner code are read only for a stored user with a positive
            // id. Otherwise they keep -1, Guid.Empty and "".
            if (CurrentUserId > 0)
            {
                OrganizationId = (user?.GetItem().AliasProperties["OrganizationId"] as IntegerProperty).TypedValue;
                CurrentUserToken = (user?.GetItem().Properties[10] as UIDProperty).TypedValue ?? Guid.Empty;
                PartnerCode = (user?.GetItem().AliasProperties["PartnerCode"] as StringProperty).TypedValue;
            }
            var f = new Filial(user?.GetUserFilial());
            CurrentFilial = user == null ? -1 : f.ID;
            CurrentFilialTitle = user == null ? "" : f.Title;

            AdditionalFilials = user?.GetAdditionaFilials() ?? new List<long>();

            // User PROFILES
            var stringizedProfile = user?.GetItem().AliasProperties["UserProfileInfo"].StringValue;
            if (!string.IsNullOrEmpty(stringizedProfile))
            {
                try
                {
                    // A profile string that cannot be parsed does not fail the session. It falls
                    // back to an empty profile, as it also does when the string is null or empty.
                    UserProfile = JsonConvert.DeserializeObject(stringizedProfile, typeof(UserProfileInfo), Config.JsonDateFormatSettings) as UserProfileInfo;
                }
                catch (Exception)
                {
                    UserProfile = new UserProfileInfo();
                }
            }

            AviableFilialsIds = user.GetAviableFilialsIds();
            AviableFilials = user.GetUserAviableFilials();
            AviableCompanies = user.GetUserAviableCompanies();
            // An explicitly passed name takes precedence over the user's full name. This is how
            // the server session gets "system".
            CurrentUserName = currentUserName ?? user?.FIO ?? "";
            // When there is no user or no role list, the session gets an empty collection, so
            // Roles and RoleIds are never null.
            RolesList = user?.GetUserRoles()?.ToList() ?? new List<IUserRole>();

            AdditionalSettings = UserExtension.GetAdditionalSetting(user);

            if (user != null)
            {
                // true is passed as the default for the notification-management flag, and it is
                // forwarded to the manager together with the role ids and available branches.
                var notificationPermitted = ExceptionsEater.CallDefault(() => user?.NotificationsManagmentPermitted(), true);
                NotificationManager = new NotificationManager(user.ID, CurrentUserName, notificationPermitted.Value, RoleIds.ToList(), AviableFilialsIds);
            }
            else
            {
                // Without a user the notification manager runs as "system" with id -1, management
                // permitted, and no roles or branches.
                NotificationManager = new NotificationManager(-1, "system", true, new List<string>(), new List<long>());
            }

            // The manager receives this session before the constructor finishes, so IpAddress is
            // still unset at that point.
            BusinessTasksManager = new BusinessTasksManager(this);

            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
            {
                // Connecting a UDP socket sends no packet; it only makes the OS choose a route, so
                // LocalEndPoint then holds the address of the local interface that outbound
                // traffic would use. The port number has no effect on that choice.
                socket.Connect("8.8.8.8", 65530);
                var endPoint = socket.LocalEndPoint as IPEndPoint;
                IpAddress = endPoint?.Address?.ToString() ?? "";
            }
        }

        /// <summary>
        /// Инициализировать правила доступа к данным пользователя
        /// </summary>
        public void IniUserPermissions(ModuleManager manager)
        {
            // Access levels are set only for a real user when a module manager is given. Otherwise
            // they keep their default enum value.
            if (CurrentUserId > 0 && manager != null)
            {
                // уровни доступа к персональным данным
                PersonalDataAccessLevel = GetCurrentUserPersonalDataAccessLevel();
                ClientsDataReadingAcessLevel = manager.GetDataReadingAccessLevel(BaseObjectTypes.Client);
                ContractsDataReadingAcessLevel = manager.GetDataReadingAccessLevel(BaseObjectTypes.Contract);
                ContractsFinancialDataAccessLevel = manager.GetFinancialDataAccessLevel(BaseObjectTypes.Contract);
            }
        }

        /// <summary>
        /// Возвращает уровень доступа к персональным данным для текущего пользователя
        /// </summary>
        public CommonPermitionLevels GetCurrentUserPersonalDataAccessLevel()
        {
            // When there is no user, the level is 0.
            var dataLevel = User?.GetPersonalDataAccessLevel() ?? 0;
            // The "support" login, compared case-insensitively, always gets the basic level,
            // whatever level is stored for it.
            if (CurrentUserLogin.ToLower() == "support")
            {
                dataLevel = CommonPermitionLevels.Basiс;
            }
            return dataLevel;
        }

        public void Dispose()
        {
            NotificationManager?.Dispose();
            BusinessTasksManager?.Dispose();
        }

        /// <summary>
        /// Установить пользователя в сессии
        /// </summary>
        public void SetUserInSession(User user)
        {
            User = user;
        }
    }
}
