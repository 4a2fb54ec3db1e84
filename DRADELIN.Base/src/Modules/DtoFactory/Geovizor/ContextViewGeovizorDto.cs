/*
 * Builds the short context view of a KenejdaSrv item by fixing the view type to
 * DtoObjectViewType.ContexView and passing the rest to BaseGeovizorDto.
 */
using DRADELIN.Base.Geovisor.Kenejda;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.Geovizor
{
    /// <summary>
    /// Краткая информация об активе
    /// </summary>
    public class ContextViewGeovizorDto : BaseGeovizorDto
    {
        public ContextViewGeovizorDto(KenejdaSrv item, UserProfileDto userProfile) : 
            base(item, DtoObjectViewType.ContexView, userProfile)
        {
        }
    }
}
