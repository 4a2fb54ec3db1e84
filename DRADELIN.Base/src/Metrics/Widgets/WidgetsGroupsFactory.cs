/*
 * Reads WidgetsGroup rows by adding SQL condition text and parameters to the filter from
 * NewFilter. A user sees the groups they own, the groups whose TargetUserCodesString holds their
 * id, and the groups whose TargetRoleCodesString holds the id of one of their roles. Looking up a
 * single group puts the id condition in front of that whole OR chain, joined by AND. The count
 * method uses only the owner condition, so groups shared with the user are not counted.
 */
#region Usings

using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Utils.ViewHelpers;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.Users;

#endregion Usings

namespace DRADELIN.Base.Metrics.Widgets
{
    public class WidgetsGroupsFactory : DefaultMyVerySmartTaskItemsFactory<WidgetsGroup, long>
    {
        #region Переопределяемые свойства

        protected override string TableName => "WidgetsGroups";

        #endregion

        #region Основные методы

        /// <summary>
        /// Получить группы пользователя
        /// </summary>
        public IEnumerable<WidgetsGroup> GetWidgetGroupsByUser(long userId, IDbTransaction transaction = null)
        {
            return GetUserWidgetGroups(userId: userId, transaction: transaction);
        }

        /// <summary>
        /// Получить конкретную группу
        /// </summary>
        public WidgetsGroup GetSpecificWidgetGroup(long userId, long groupId, IDbTransaction transaction = null)
        {
            // Null when the group does not exist or is neither owned by nor shared with the user.
            return GetUserWidgetGroups(userId: userId, groudId: groupId, transaction: transaction).FirstOrDefault();
        }

        public long GetWidgetGroupsCountByUser(long userId, IDbTransaction transaction)
        {
            var filter = NewFilter;
            var builder = new StringBuilder();
            AppendFilter(filter, builder, userId, null, Conditions.Equal, nameof(WidgetsGroup.UserCode), nameof(WidgetsGroup.UserCode));
            // The condition is appended with +=, so any text NewFilter already carries is kept in
            // front of it.
            filter.AdditionalFilter += builder;

            return GetCountByFilter(filter, transaction);
        }


        private IEnumerable<WidgetsGroup> GetUserWidgetGroups(long userId = -1, long groudId = -1, IDbTransaction transaction = null)
        {
            var filter = NewFilter;
            var builder = new StringBuilder();
            AppendFilter(filter, builder, userId, null, Conditions.Equal, nameof(WidgetsGroup.UserCode), nameof(WidgetsGroup.UserCode));
            filter.AdditionalFilter += builder;
            // TargetUserCodes is serialized as a bare JSON array, so for userId 12 the LIKE
            // pattern matches "[3,12,40]" but not "[112]". The brackets and commas supply the
            // non-digit characters needed on both sides.
            filter.AdditionalFilter += $" OR {nameof(WidgetsGroup.TargetUserCodesString)} like @userCodesValue";
            // User ids are stored as bare JSON numbers, so the id is matched between non-digits.
            filter.FilterParams.Add(new System.Data.SqlClient.SqlParameter("@userCodesValue", $"%[^0-9]{userId}[^0-9]%"));

            // Roles are looked up only for a positive userId. A user who cannot be found, or who
            // has no roles, adds no role conditions.
            if (userId > 0)
            {
                var actualRoles = UserItemsFactory.Instance.GetUser(userId)?.GetUserRoles()?.ToList() ?? new List<IUserRole>();
                if (actualRoles.Count > 0)
                {
                    var count = 0;
                    foreach (var role in actualRoles)
                    {
                        count++;
                        // The counter gives each role its own parameter name (@userRolesValue1,
                        // @userRolesValue2, and so on), so the names never collide. Role ids are
                        // matched inside quotes because TargetRoles is a string list: role 7
                        // matches ["7","12"] but not ["17"].
                        filter.AdditionalFilter += $" OR {nameof(WidgetsGroup.TargetRoleCodesString)} like @userRolesValue{count}";
                        filter.FilterParams.Add(new System.Data.SqlClient.SqlParameter($"@userRolesValue{count}", $"%\"{role.Id}\"%"));
                    }
                }
            }

            if (groudId > 0)
            {
                builder = new StringBuilder();
                AppendFilter(filter, builder, groudId, null, Conditions.Equal, nameof(WidgetsGroup.Id), nameof(WidgetsGroup.Id));
                // The parentheses matter because AND binds tighter than OR. Without them the id
                // test would apply only to the owner condition, and any shared group would also be
                // returned.
                filter.AdditionalFilter = $"{builder} AND ({filter.AdditionalFilter})";
            }

            filter.OrderQuery = $" order by {nameof(WidgetsGroup.GroupOrder)}";

            return (GetByFilter(filter, transaction));
        }

        #endregion
    }
}
