/*
 * Defines the context view of a call analysis item, which adds no members and passes the item, the
 * ContexView view type and the user profile to BaseCallAnalysisDto.
 */
using DRADELIN.Base.CallAnalysis;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.CallAnalysis
{
    public class ContextViewCallAnalysisDto : BaseCallAnalysisDto
    {
        public ContextViewCallAnalysisDto()
        {
        }

        public ContextViewCallAnalysisDto(CallAnalysisItem item, UserProfileDto userProfile) : base(item, DtoObjectViewType.ContexView, userProfile)
        {
        }
    }
}
