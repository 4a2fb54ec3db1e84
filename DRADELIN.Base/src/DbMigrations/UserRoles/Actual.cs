/*
 * For each user role, sets the roles-management permission from the users-management permission.
 * It also sets the personal data access level to the highest level found in that role's module
 * settings. All roles are read, changed and saved within one transaction.
 */
using Tortalor.Aquilon2.Core;
using System.Data;
using System.Linq;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.UserRoles.RoleModuleSettings;

namespace DRADELIN.Base.DbMigrations.UserRoles
{
    public static class Actual
    {
        public static void AddRoleAndPersonalDataAccess(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var urf = new UserRoleItemsFactory();
                var modSetFactory = new RoleModuleSettingItemsFactory();
                foreach (var r in urf.GetAll(t))
                {
                    // Any role that may manage users may now also manage roles, and any role that
                    // may not manage users loses roles management.
                    r.RolesManagmentPermitted = r.UsersManagmentPermitted;

                    var settings = modSetFactory.GetByRole(r.Id, t);
                    // The role's level becomes the maximum over its module settings. For example,
                    // settings with levels 1 and 3 give the role level 3.
                    r.PersonalDataAccessLevel =
                        settings.Max(s => s.PersonalDataAccessLevel);
                    urf.Modify(r, t);
                }

            }, transaction);
            
        }
    }
}
