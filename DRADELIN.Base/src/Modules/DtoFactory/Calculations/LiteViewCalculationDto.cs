/*
 * Calculation DTO for the lite view. The constructor passes the calculation and user profile to
 * BaseCalculationDto with DtoObjectViewType.LiteView fixed.
 */
using DRADELIN.Base.Common.Utils.Enums;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Calculations;

namespace DRADELIN.Base.Modules.DtoFactory.Calculations
{
    public class LiteViewCalculationDto : BaseCalculationDto
    {
        public LiteViewCalculationDto(CalculationInfo item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.LiteView, userProfile)
        { }
    }
}
