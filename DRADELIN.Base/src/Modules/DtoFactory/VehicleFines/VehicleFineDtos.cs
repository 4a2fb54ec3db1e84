/*
 * Builds the view DTOs of a vehicle fine. BaseVehicleFineDto hands the fine, a view type and the
 * user's profile to BaseObjectViewDto, then adds a proxy that points to the fine. The three
 * subclasses each fix one view type (context, lite or primary), so the caller picks the view by
 * the class it constructs.
 */
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Users;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Users.Dto;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.VehicleFines;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Companies;

namespace DRADELIN.Base.Modules.DtoFactory.VehicleFines
{
    /// <summary>
    /// Класс, обеспечивающий отображение главного и контекстного объекта
    /// </summary>
    class BaseVehicleFineDto : BaseObjectViewDto
    {
        /// <summary>
        /// Сокращенное представление штрафа
        /// </summary>
        public BaseObjectProxy VehicleFine { get; set; }

        /// <summary>
        /// The base constructor runs first, so the proxy is set after the shared view fields. The
        /// fine is dereferenced for its Id and name, so a null item ends in an exception.
        /// </summary>
        public BaseVehicleFineDto(VehicleFine item, DtoObjectViewType viewType, UserProfileDto userProfile)
            : base(item, viewType, userProfile)
        {
            // The proxy carries only the id, the VehicleFine type tag and the display name, not
            // the fine itself.
            VehicleFine = new BaseObjectProxy(item.Id, BaseObjectTypes.VehicleFine, item.BaseObjectName);
        }        
    }

    /// <summary>
    /// Класс, обеспечивающий отображение контекстного представления
    /// </summary>
    class ContextViewVehicleFineDto : BaseVehicleFineDto
    {        
        public ContextViewVehicleFineDto(VehicleFine item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.ContexView, userProfile)
        {            
        }
    }

    /// <summary>
    /// Класс, обеспечивающий отображение короткого представления
    /// </summary>
    class LiteViewVehicleFineDto : BaseVehicleFineDto
    {
        public LiteViewVehicleFineDto(VehicleFine item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.LiteView, userProfile)
        {            
        }
    }

    /// <summary>
    /// Класс, обеспечивающий отображение полного представления
    /// </summary>
    class PrimaryVehicleFineDto : BaseVehicleFineDto
    {        
        public PrimaryVehicleFineDto(VehicleFine item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.PrimaryView, userProfile)
        {            
        }
    }    
}
