/*
 * Lite-view DTO for an accounts-receivable record. It has no members of its own; the constructor
 * hands the record and user profile to BaseAccountsReceivableDto with DtoObjectViewType.LiteView.
 */
using Newtonsoft.Json;
using DRADELIN.Base.AccountsReceivable;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Modules.DtoFactory.AccountsReceivable
{
    class LiteViewAccountsReceivableDto : BaseAccountsReceivableDto
    {
        public LiteViewAccountsReceivableDto(DRADELIN.Base.AccountsReceivable.AccountsReceivable item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.LiteView, userProfile) 
        { 
        }
    }
}
