/*
 * Primary-view DTO for an accounts-receivable record. It has no members of its own; the
 * constructor hands the record and user profile to BaseAccountsReceivableDto with
 * DtoObjectViewType.PrimaryView.
 */
using Newtonsoft.Json;
using DRADELIN.Base.AccountsReceivable;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.Users;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Modules.DtoFactory.AccountsReceivable
{
    class PrimaryAccountsReceivableDto : BaseAccountsReceivableDto
    {
        public PrimaryAccountsReceivableDto(DRADELIN.Base.AccountsReceivable.AccountsReceivable item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.PrimaryView, userProfile)
        {
        }
    }
}
