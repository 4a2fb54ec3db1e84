/*
 * Calculation DTO for the context view. Its only constructor passes the calculation, the user
 * profile and DtoObjectViewType.ContexView to BaseCalculationDto.
 */
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Common.Utils.Enums;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;


namespace DRADELIN.Base.Modules.DtoFactory.Calculations
{
    public class ContextViewCalculationDto : BaseCalculationDto
    {
        public ContextViewCalculationDto(CalculationInfo item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.ContexView, userProfile)
        { }
    }
}
