/*
 * Defines the view DTOs for operations. BaseOperationDto adds a proxy that links the view back to
 * the operation, and each of the three subclasses fixes one view type for the base constructor.
 */
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Filials;

namespace DRADELIN.Base.Modules.DtoFactory.Operations
{
    public class BaseOperationDto : BaseObjectViewDto
    {
        #region Code Properties

        public BaseObjectProxy Operation { get; set; }

        #endregion

        #region Constructors

        public BaseOperationDto(Operation item, DtoObjectViewType viewType, UserProfileDto userProfile)
            : base(item, viewType, userProfile)
        {
            // The proxy id comes from item.BaseObjectId, not from an Id property, and is typed as
            // Operation with the item's display name.
            Operation = new BaseObjectProxy(item.BaseObjectId, BaseObjectTypes.Operation, item.BaseObjectName);
        }

        #endregion
    }

    /// <summary>
    /// Context view: adds nothing beyond the fixed view type.
    /// </summary>
    public class ContextViewOperationDto : BaseOperationDto
    {
        public ContextViewOperationDto(Operation item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.ContexView, userProfile)
        {
        }
    }

    public class LiteViewOperationDto : BaseOperationDto
    {
        public LiteViewOperationDto(Operation item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.LiteView, userProfile)
        {
        }
    }

    public class PrimaryOperationDto : BaseOperationDto
    {
        public PrimaryOperationDto(Operation item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.PrimaryView, userProfile)
        {
        }
    }
}
