/*
 * Context-view DTO for an accounts-receivable record. It adds no members; its constructor only
 * forwards the record and profile to BaseAccountsReceivableDto with DtoObjectViewType.ContexView.
 */
using Newtonsoft.Json;
using DRADELIN.Base.AccountsReceivable;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Users.Dto;
namespace DRADELIN.Base.Modules.DtoFactory.AccountsReceivable
{
    class ContextViewAccountsReceivableDto : BaseAccountsReceivableDto
    {
        public ContextViewAccountsReceivableDto(DRADELIN.Base.AccountsReceivable.AccountsReceivable item, UserProfileDto userProfile) : base(item, DtoObjectViewType.ContexView, userProfile) { }
    }
}
