/*
 * Wraps a User as a CoreValues object named by its FIO, with an auto-complete label of that name
 * and the ID.
 */
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.CoreLink;

namespace DRADELIN.Base.Users
{
    public class UserProxy : CoreValues
    {
        public User _user;

        public UserProxy(User user)
        {
            RealUser = user;
        }

        public override BaseObjectTypes BaseObjectType => BaseObjectTypes.UserProxy;

        public override string BaseObjectName => RealUser?.FIO ?? "";

        public User RealUser
        {
            get => _user;
            // Keeps the inherited _item on the user's CurrentItem; a null user throws here.
            set
            {
                _user = value;
                _item = _user.CurrentItem;
            }
        }

        public string AutoComliteDisplayName => $"{BaseObjectName}, {"ID:"}{ BaseObjectId }";
    }
}
