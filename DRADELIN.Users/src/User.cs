/*
 * Represents one row of the users table: identity, company, role, state, contact data and the
 * current session token. Objects are built either empty, for callers to fill before saving, or
 * from a SqlDataReader row, where IsLoading reports whether every column was read. Display titles
 * for state and role are derived on demand, the role title through UsersFactory.GetRoleTitle.
 */
using System;
using System.Data.SqlClient;

namespace DRADELIN.Users
{
    public class User
    {
        protected UserStates _userState = UserStates.Active;
        public UserStates UserState
        {
            get { return _userState; }
            set { _userState = value; }
        }

        /// <summary>
        /// Holds the session Guid; LoginUser replaces it with a new one after a successful password
        /// check.
        /// </summary>
        protected Guid _token;
        /// <summary>
        /// Returns a fixed display title for Active and Disabled and an empty string for any other
        /// state value.
        /// </summary>
        public string UserStateTitle
        {
            get
            {
                string ret = "";
                switch (_userState)
                {
                    case UserStates.Active:
                        ret = "Активен";
                        break;
                    case UserStates.Disabled:
                        ret = "Заблокирован";
                        break;
                }
                return ret;
            }
        }

        protected long _id = -1;
        public long Id
        {
            get { return _id; }
        }

        protected DateTime _creationTime = OBBELOR.Libs.DateTime2.MinSystemDate;
        public DateTime CreationTime
        {
            get { return _creationTime; }
            set { _creationTime = value; }
        }

        public DateTime LastLoginTime
        {
            get { return _lastLoginTime; }
            set { _lastLoginTime = value; }
        }
        protected DateTime _lastLoginTime = OBBELOR.Libs.DateTime2.MinSystemDate;

        protected string _mail = "";
        public string Mail
        {
            get { return _mail; }
            set { _mail = value; }
        } 

        public System.Guid Token
        {
            get { return _token; }
            set { _token = value; }
        }
        protected string _userTitle = "";
        public string UserTitle
        {
            get { return _userTitle; }
            set { _userTitle = value; }
        }
        public string Phone
        {
            get { return _phone; }
            set { _phone = value; }
        }
        protected string _phone = "";

        protected long _companyId = -1;
        public long CompanyId
        {
            get { return _companyId; }
            set { _companyId = value; }
        }

        public string UserRoleTitle
        {
            get 
            { 
                return UsersFactory.GetRoleTitle(_userRole); 
            }
        }

        protected UserRoles _userRole = UserRoles.Manager;
        public UserRoles UserRole
        {
            get { return _userRole; }
            set { _userRole = value; }
        }

        protected string _loadingError = "";
        public string LoadingError
        {
            get { return _loadingError; }
        }

        protected bool _isLoading = false;
        public bool IsLoading
        {
            get { return _isLoading; }
        }

        public User()
        {
        }

        /// <summary>
        /// Reads the current row, which the caller must have advanced with Read. A DBNull in any
        /// date or number column, or a token that is not a Guid, throws, leaves IsLoading false and
        /// stores the message in LoadingError; earlier fields keep what they read. The pass column
        /// is not read, so the hash never reaches the object.
        /// </summary>
        public User(SqlDataReader reader)
        {
            try
            {
                _id = Convert.ToInt64(reader["id"]);
                _creationTime = Convert.ToDateTime(reader["creationTime"]);
                _lastLoginTime = Convert.ToDateTime(reader["lastLoginTime"]);
                _userState = (UserStates)Convert.ToInt16(reader["userState"]);
                _mail = reader["mail"].ToString();
                _token = new Guid(reader["token"].ToString());
                _userTitle = reader["userTitle"].ToString();
                _phone = reader["phone"].ToString();
                _companyId = Convert.ToInt64(reader["companyId"]);
                _userRole = (UserRoles)Convert.ToInt16(reader["userRole"]);

                // Set last, so true means every column above converted without error.
                _isLoading = true;
            }
            catch (Exception ex)
            {
                _loadingError = ex.Message;
            }
        }
    }
}
