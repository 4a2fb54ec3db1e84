using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Modules.DtoFactory.Classes.Kanban;
using DRADELIN.Base.Modules.ModuleContracts;
using DRADELIN.Base.Modules.ModuleListSettngs;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Users;
using DRADELIN.Base.Users.Dto;
namespace DRADELIN.Base.Modules.DtoFactory.Classes
{
    /// <summary>
    /// Module description sent to the web client: identity, colors, sorting and columns.
    /// </summary>
    public class ModuleDto
    {
        public string Title { get; set; } = "";

        /// <summary>
        /// UserModuleDto exposes this as ModuleId and BaseModuleId.
        /// </summary>
        public string Id { get; set; } = "";

        /// <summary>
        /// Базовый объект
        /// </summary>
        public BaseObjectTypes BaseObjectType { get; set; }
        
        /// <summary>
        /// Both colors default to white.
        /// </summary>
        public string PrimaryColor { get; set; } = "#FFFFFF";

        public string SecondaryColor { get; set; } = "#FFFFFF";

        /// <summary>
        /// Модуль с табличными данными
        /// </summary>
        public bool IsTableModule { get; set; }

        /// <summary>
        /// Defaults to true unless a module turns it off.
        /// </summary>
        public bool UseAsBaseTypeModule { get; set; } = true;

        public bool IgnoreAccessRights { get; set; }

        /// <summary>
        /// Сортировка по умолчанию: колонка, по которой производится сортировка
        /// </summary>
        public string DefaultSortColumn { get; set; } = "";

        /// <summary>
        /// Колонки
        /// </summary>
        public List<ColumnSettings> Columns { get; set; }

        /// <summary>
        /// Сортировка по умолчанию: направление сортировки
        /// </summary>
        public SortModes DefaultSortDirection { get; set; }
        
        /// <summary>
        /// Возможные канбан-представления в модуле
        /// </summary>
        public List<KanbanViewDto> KanbanViews { get; set; }
    }
}
