/*
 * Wraps a client record as a view DTO. The base class handles the shared view fields, and this
 * class adds the client's phones, filtered by the viewer's personal-data access level.
 */
using System.Linq;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.Clients
{
  public class BaseClientDto : BaseObjectViewDto
  {
    public BaseClientDto()
    {
    }

    public BaseClientDto(ClientInfo item, DtoObjectViewType viewType, UserProfileDto userProfile) : base(item, viewType, userProfile)
    {
      Phones = new JsonCollectionDto() { EmptyObject = new PhoneDto() };
      // Phones are boxed to object to fit the untyped collection. With a null item the collection
      // stays unset and userProfile is never read.
      if (item != null) Phones.Collection = item.Phones.ToDto(userProfile.PersonalDataAccessLevel).Select(x => (object)x).ToList();
    }

    public JsonCollectionDto Phones { get; set; }
  }
}
