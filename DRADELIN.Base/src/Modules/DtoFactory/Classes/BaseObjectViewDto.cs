using System.Collections.Generic;
using System.Linq;
using LANBEREX.Fields;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Modules.DtoFactory.Classes.Command;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.Classes
{
    /// <summary>
    /// Базовый DTO объект для отображения
    /// </summary>
    public class BaseObjectViewDto : BaseObjectProxy
    {
        public BaseObjectViewDto() { }

        /// <summary>
        /// Представление объекта item (может быть null - тогда пустое): ссылка на объект, его
        /// имя в заголовке окна и флаги, которые видит пользователь профиля (чужие личные флаги
        /// не показываются).
        /// </summary>
        public BaseObjectViewDto(IBaseObject item, DtoObjectViewType viewType, UserProfileDto userProfile)
        {
            DtoViewType = viewType;
            if (item == null)
            {
                return;
            }

            BaseObjectId = item.BaseObjectId;
            BaseObjectType = item.BaseObjectType;
            BaseObjectName = item.BaseObjectName;
            BaseObjectDate = item.BaseObjectDate;
            WindowTitle = item.BaseObjectName ?? "";
            Flags = (item as IFlags)?.Flags?
                .Where(x => x != null && (!x.IsPrivate || x.UserId == userProfile?.CurrentUserId))
                .Select(x => x.ConvertToDto())
                .ToList();
        }

        public string WindowTitle { get; set; } = "";
        /// <summary>
        /// Stays Unknown until a view sets its own type. ClientAccountViewDto passes CustomView to
        /// its base.
        /// </summary>
        public DtoObjectViewType DtoViewType { get; set; } = DtoObjectViewType.Unknown;

        
        /// <summary>
        /// Установленные флажки
        /// </summary>
        public List<FlagDto> Flags { get; set; }
    }
}
