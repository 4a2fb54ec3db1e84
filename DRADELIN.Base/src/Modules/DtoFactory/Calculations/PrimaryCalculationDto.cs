/*
 * Calculation DTO for the primary view. The constructor fixes DtoObjectViewType.PrimaryView and
 * passes the calculation and user profile to BaseCalculationDto.
 */
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.Calculations
{
    public class PrimaryCalculationDto : BaseCalculationDto
    {
        public PrimaryCalculationDto(CalculationInfo item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.PrimaryView, userProfile)
        { }
    }
}
