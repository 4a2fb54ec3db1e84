using System;
using System.Collections.Generic;

namespace DRADELIN.Base.Modules.Configs.Common
{
    /// <summary>
    /// Role id lists for the common module settings.
    /// </summary>
    public interface ICommonConfig
    {
        /// <summary>
        /// Кто является администратором
        /// </summary>
        [Obsolete("OldStyle")]
        IEnumerable<string> AdministratorRoleIds { get; set; }

        /// <summary>
        /// Кто является партнером
        /// </summary>
        IEnumerable<string> ParthnerRoleIds { get; set; }

        /// <summary>
        /// Кто является техническим работником
        /// </summary>
        IEnumerable<string> MechanicRoleIds { get; set; }

        /// <summary>
        /// Кто работает с заявками
        /// </summary>
        IEnumerable<string> RequestsRoleIds { get; set; }
    }
}
