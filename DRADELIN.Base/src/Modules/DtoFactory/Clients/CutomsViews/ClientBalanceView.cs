/*
 * Custom client view that adds nothing to the base client data except a window title.
 */
namespace DRADELIN.Base.Modules.DtoFactory.Clients.CutomsViews
{
    using DRADELIN.Base.Clients;
    using DRADELIN.Base.Modules.DtoFactory.Classes;
    using DRADELIN.Base.Users.Dto;

    public class ClientBalanceView : BaseClientDto
    {
        public ClientBalanceView(ClientInfo item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.CustomView, userProfile)
        {
            // The title is the type name itself rather than a display caption.
            WindowTitle = "ClientBalanceView";
        }
    }
}
