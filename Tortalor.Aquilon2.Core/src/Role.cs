using System;
using Tortalor.KORM;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Роль пользователя: an item of the roles catalog (BaseInfo.ConfigSettings.RoleCatalog); users
    /// are tied to roles through the UsersToRoles table.
    /// </summary>
    [Serializable]
    [ClassMap("Items_{CatalogId}")]
    public class Role : Item
    {
        public Role() { }

        public Role(ContentLanguage currentLanguage)
            : base(currentLanguage, BaseInfo.ConfigSettings.RoleCatalog)
        {
        }

        public Role(ContentLanguage currentLanguage, string alias)
            : base(currentLanguage, BaseInfo.ConfigSettings.RoleCatalog, alias)
        {
        }

        public Role(ContentLanguage currentLanguage, long id)
            : base(currentLanguage, BaseInfo.ConfigSettings.RoleCatalog, id)
        {
        }
    }
}
