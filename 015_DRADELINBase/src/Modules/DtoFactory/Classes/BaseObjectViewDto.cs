using System.Collections.Generic;
using LANBEREX.Fields;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Modules.DtoFactory.Classes.Command;

namespace DRADELIN.Base.Modules.DtoFactory.Classes
{
    /// <summary>
    /// Базовый DTO объект для отображения
    /// </summary>
    public class BaseObjectViewDto : BaseObjectProxy
    {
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
