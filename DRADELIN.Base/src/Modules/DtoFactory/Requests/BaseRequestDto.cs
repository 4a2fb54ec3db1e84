/*
 * Turns a Request into the shared base view model for request cards. After the base class has
 * processed the request, the constructor sets up an empty phone collection and an empty client
 * link, then fills both from the request when one is given.
 */
using DRADELIN.Base.Classes;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.FieldsView;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
using DRADELIN.Base.Modules.DtoFactory.Clients;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Requests.View;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;
using System.Linq;

namespace DRADELIN.Base.Modules.DtoFactory.Requests
{
    /// <summary>
    /// Базовое dto заявки
    /// </summary>
    public class BaseRequestDto : BaseObjectViewDto
    {
        #region public
        public BaseRequestDto()
        {
            
        }

        public BaseRequestDto(Request item, DtoObjectViewType viewType, UserProfileDto userProfile)
            : base(item, viewType, userProfile)
        {
            // Both properties are created before the null check, so a null request still yields
            // non-null but empty Phones and Client.
            Phones = new JsonCollectionDto { EmptyObject = new PhoneDto() };
            Client = new BaseObjectProxy();

            if (item != null)
            {
                // The viewer's personal data access level is passed into the phone conversion, and
                // each result is boxed to object because the collection holds untyped items.
                Phones.Collection = item.Phones.ToDto(userProfile.PersonalDataAccessLevel)
                    .Select(x => (object) x).ToList();

                Client = new BaseObjectProxy(item.ClientId, BaseObjectTypes.Client, item.ClientFIO);
            }
        }
        #endregion

        #region Свойства
        /// <summary>
        /// Телефоны инициированные со стороны клиента
        /// </summary>
        public JsonCollectionDto Phones { get; set; }

        /// <summary>
        /// Ссылка  клиента
        /// </summary>
        public BaseObjectProxy Client { get; set; }
        #endregion
    }
}
