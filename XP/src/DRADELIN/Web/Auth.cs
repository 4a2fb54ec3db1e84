using System.Xml.XPath;

namespace DRADELIN.Web
{
    public class Auth
    {
        /// <summary>
        /// возвращает ID филиала пользователя для фильтрации на вкладках
        /// -1 - если филиал не задан, то можно фильтровать данными по любому филиалу
        /// int.MaxValue - никакие данные не отображать, никакой филиал не задан или пользователь не определён
        /// </summary>
        public static long GetUserFilialForFilter(Tortalor.Aquilon2.Core.User user)
        {
            long res = -1;

            if (user != null)
            {
                if (DRADELIN.Base.Users.UserExtension.AllFilialsAccessLevel(user) < DRADELIN.Base.UserRoles.RoleModuleSettings.CommonPermitionLevels.Full)
                {
                    var filial = DRADELIN.Base.Users.UserExtension.GetUserFilial(user);
                    res = filial != null ? filial.ID : int.MaxValue;
                }
            }
            else
                res = int.MaxValue;
            return res;
        }
    }
}
