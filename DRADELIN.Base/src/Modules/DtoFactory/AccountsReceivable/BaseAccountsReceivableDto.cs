/*
 * Builds the view DTO of an accounts-receivable item: the base class receives the item, view type
 * and user profile, and Account is a proxy that points back at the same item by its Id and name.
 */
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.AccountsReceivable
{
    class BaseAccountsReceivableDto : BaseObjectViewDto
    {
        /// <summary>
        /// Поле счет
        /// </summary>
        public BaseObjectProxy Account { get; set; }

        public BaseAccountsReceivableDto(DRADELIN.Base.AccountsReceivable.AccountsReceivable item, DtoObjectViewType viewType, UserProfileDto userProfile)
            : base(item, viewType, userProfile)
        {
            //  Счет
            Account = new BaseObjectProxy(item.Id, BaseObjectTypes.AccountsReceivable, item.BaseObjectName);
        }
    }
}
