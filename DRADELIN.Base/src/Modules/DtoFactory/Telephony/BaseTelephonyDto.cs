/*
 * Builds the shared view data for a phone call window. The base view constructor runs first with
 * the call, view type and user profile. Then Call holds a proxy of the call's id, type and name,
 * and WindowTitle is built from the call direction.
 */
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.Telephony
{
    public class BaseTelephonyDto : BaseObjectViewDto
    {
        /// <summary>
        /// Звонок
        /// </summary>
        public BaseObjectProxy Call { get; set; }

        public BaseTelephonyDto()
        {

        }

        public BaseTelephonyDto(PhoneCall item, DtoObjectViewType viewType, UserProfileDto userProfile)
            : base(item, viewType, userProfile)
        {
            //Создадим идентификатор
            Call = new BaseObjectProxy(item.Id, BaseObjectTypes.Call, item.BaseObjectName);

            //Заголовок окна
            var title = item.CallDirection == MangoCalls.Common.CallDirections.In
                ? "Входящий звонок"
                : (item.CallDirection == MangoCalls.Common.CallDirections.Out ? "Исходящий звонок" : "");

            // An incoming call with Id 42 gives "Входящий звонок, ID: 42". A direction that is
            // neither In nor Out leaves the prefix empty, giving ", ID: 42".
            WindowTitle = $"{title}, ID: {item.Id}";

        }

    }
}
