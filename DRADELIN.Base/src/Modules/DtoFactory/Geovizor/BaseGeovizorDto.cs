/*
 * Wraps a KenejdaSrv item as an object-view DTO: the base class gets the item, view type and user
 * profile, and Item keeps the typed item.
 */
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Geovisor.Kenejda;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.Geovizor
{
    public class BaseGeovizorDto : BaseObjectViewDto
    {
        public BaseGeovizorDto(KenejdaSrv item, DtoObjectViewType viewType, UserProfileDto userProfile) : 
            base(item, viewType, userProfile)
        {
            Item = item;
        }

        public KenejdaSrv Item { get; set; }
    }
}
