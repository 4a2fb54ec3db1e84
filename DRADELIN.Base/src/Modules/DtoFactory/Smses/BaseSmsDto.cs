/*
 * Exposes an SMS task as a view DTO: on top of the shared base object view data, it adds the task
 * as a BaseObjectProxy of type SMS, built from the task's Id and BaseObjectName.
 */
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Smses;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;

namespace DRADELIN.Base.Modules.DtoFactory.Smses
{
    public class BaseSmsDto : BaseObjectViewDto
    {
        /// <summary>
        /// Sms задача
        /// </summary>
        public BaseObjectProxy Sms { get; set; }


        public BaseSmsDto(SmsTask item, DtoObjectViewType viewType, UserProfileDto userProfile) : base(item, viewType, userProfile)
        {
            // A null item is still passed to the base constructor, and Sms is left null.
            if (item != null)
            {
                this.Sms = new BaseObjectProxy(item.Id, BaseObjectTypes.SMS, item.BaseObjectName);
            }
        }
    }
}
