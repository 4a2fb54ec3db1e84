using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Base.Modules.ModuleContracts;
using DRADELIN.Base.Modules.ModuleListSettngs;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Users;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Modules.DtoFactory.Classes
{
    /// <summary>
    /// Модуль пользователя
    /// </summary>
    public class UserModuleDto : ModuleDto, IBaseModule
    {
        /// <summary>
        /// The user whose access levels the getters below return.
        /// </summary>
        private User _user;

        /// <summary>
        /// user must not be null; every access-level getter calls it.
        /// </summary>
        public UserModuleDto(User user)
        {
            _user = user;
        }
        
        /// <summary>Освобождает все ресурсы, использованные объектом.</summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Регистрация модуля в системе
        /// </summary>
        public void Register()
        {

        }

        /// <summary>
        /// Alias of Id. Setting ModuleId changes Id, and so also changes BaseModuleId.
        /// </summary>
        public string ModuleId
        {
            get => Id;
            set => Id = value;
        }

        /// <summary>
        /// Always equal to Id, so access checks use the module's own id.
        /// </summary>
        public string BaseModuleId => Id;
        public bool IsRoleModule { get; set; }

        /// <summary>
        /// Возвращает уровень доступа пользователя к модулю для просмотра данных
        /// </summary>
        /// <returns></returns>
        public CommonPermitionLevels GetDataReadingAccessLevel()
        {
            // Every access getter in this class delegates to the user with BaseModuleId. Changing
            // Id changes which rights are read.
            return _user.GetDataReadingAccessLevel(BaseModuleId);
        }

        /// <summary>
        /// Возвращает уровень доступа пользователя к модулю для добавления данных
        /// </summary>
        /// <returns></returns>
        public CommonPermitionLevels GetDataAddingAccessLevel()
        {
            return _user.GetDataAddingAccessLevel(BaseModuleId);
        }

        /// <summary>
        /// Возвращает уровень доступа пользователя к функциям модуля
        /// </summary>
        /// <returns></returns>
        public CommonPermitionLevels GetModuleFunctionsAccessLevel()
        {
            return _user.GetModuleFunctionsAccessLevel(BaseModuleId);
        }

        /// <summary>
        /// Возвращает уровень доступа пользователя к модулю для изменения данных
        /// </summary>
        /// <returns></returns>
        public CommonPermitionLevels GetDataModificationAccessLevel()
        {
            return _user.GetDataModificationAccessLevel(BaseModuleId);
        }

        /// <summary>
        /// Возвращает уровень доступа пользователя к модулю для удаления данных
        /// </summary>
        /// <returns></returns>
        public CommonPermitionLevels GetDataDropAccessLevel()
        {
            return _user.GetDataDropAccessLevel(BaseModuleId);
        }

        /// <summary>
        /// Возвращает уровень доступа пользователя к возможности выгрузки данных
        /// </summary>
        /// <returns></returns>
        public CommonPermitionLevels GetDataOutloadingAccessLevel()
        {
            return _user.GetDataOutloadingAccessLevel(BaseModuleId);
        }

        /// <summary>
        /// Возвращает уровень доступа пользователя к просмотру финансовых данных
        /// </summary>
        /// <returns></returns>
        public CommonPermitionLevels GetFinancialDataAccessLevel()
        {
            return _user.GetFinancialDataAccessLevel(BaseModuleId);
        }

        /// <summary>
        /// Возвращает уровень доступа пользователя к просмотру отчетов
        /// </summary>
        /// <returns></returns>
        public CommonPermitionLevels GetDataReportsAccessLevel()
        {
            return _user.GetDataReportsAccessLevel(BaseModuleId);
        }

        /// <summary>
        /// Возвращает уровень доступа пользователя к флажкам
        /// </summary>
        /// <returns></returns>
        public CommonPermitionLevels GetFlagsAccessLevel()
        {
            return _user.GetFlagsAccessLevel(BaseModuleId);
        }
    }
}
