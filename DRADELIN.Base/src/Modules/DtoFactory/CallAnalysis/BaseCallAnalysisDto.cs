/*
 * Builds the view DTO for one call analysis item. The base constructor fills the common view data
 * first. This type then adds a proxy pointing back at the item and a window title that contains
 * the item's call id.
 */
using DRADELIN.Base.CallAnalysis;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.CallAnalysis
{
    public class BaseCallAnalysisDto : BaseObjectViewDto
    {
        public BaseObjectProxy CallAnalysis { get; set; } 
        
        public BaseCallAnalysisDto() //без параметров для десериализации dto -> json
        {

        }
        public BaseCallAnalysisDto(CallAnalysisItem item, DtoObjectViewType viewType, UserProfileDto userProfile) : base(item, viewType, userProfile)
        {
            // The proxy reuses the item's own Id and name and tags it with the CallAnalysis object
            // type.
            CallAnalysis = new BaseObjectProxy(item.Id, BaseObjectTypes.CallAnalysis, item.BaseObjectName);
            WindowTitle = string.Format("Анализ звонка {0}", item.CallId);
        }
    }
}
