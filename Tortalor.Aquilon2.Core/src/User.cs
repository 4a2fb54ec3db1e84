/*
 * Wraps a catalog item as a user account: its constructors load the item by id, alias, e-mail,
 * unique id or login, and its typed properties read and write the item's property values through
 * property ids taken from configuration. Role membership lives in a UsersToRoles link table, which
 * the role methods read and change with SQL built from the user's ID. Most database methods that
 * take no transaction open their own connection and transaction, call the overload that takes one,
 * and commit. When a SqlException occurs they roll back and return null or false, or for insert
 * and delete they log it or rethrow it depending on the logging mode. A nested class stores, as
 * XML, which property elements are hidden for the user in which catalog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Tortalor.KORM;
namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Each user is a row in the item table of the configured user catalog; all data other than the
    /// role links is held in the wrapped Item.
    /// </summary>
    [Serializable]
    [ClassMap("Items_{CatalogId}")]
    public class User : DataElement
    {
        public User()
        {

            // The default language and the configured user catalog are used, so the item starts
            // empty and is not read from the database here.
            Item = new Item(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId);
        }
        public User(ContentLanguage currentLanguage, long id )
        {
            Item = new Item(currentLanguage, CatalogId, id);
        }
        public User(ContentLanguage currentLanguage, string alias)
        {
            Item = new Item(currentLanguage, CatalogId, alias);
        }
        public User(ContentLanguage currentLanguage, string info, UserInfoType infoType)
        {
            // An empty info string skips the query, leaving Item as the base class leaves it.
            if (info != "")
            {
                Query q = new Query(currentLanguage, CatalogId);
                // Only one condition is added, chosen by infoType, and QueryItem then returns the
                // single matching item in the user catalog.
                switch (infoType)
                {
                    case UserInfoType.Email: 
                        {
                            q.Condition(BaseInfo.ConfigSettings.EmailProperty, info);
                            break;
                        }
                    case UserInfoType.Guid:
                        {
                            // The text must be a valid GUID string, because the Guid constructor
                            // throws FormatException on anything else.
                            q.Condition(BaseInfo.ConfigSettings.UserUniqProperty, new Guid(info));
                            break;
                        }
                    case UserInfoType.Login:
                        {
                            q.Condition(BaseInfo.ConfigSettings.LoginProperty, info);
                            break;
                        }
                }
                Item=q.QueryItem();
            }
        }
        public User(Item item)
        {
            this.Item = item;
        }
        /// <summary>
        /// Gives the wrapped data as an Item, or null when no item is set.
        /// </summary>
        public Item CurrentItem
        {
            get
            {
                if (Item != null)
                {
                    return (Item)Item;
                }
                return null;
            }
        }
        /// <summary>
        /// The user catalog id always comes from configuration, so every User maps to the same
        /// catalog.
        /// </summary>
        public long CatalogId
        {
            get
            {
                return BaseInfo.ConfigSettings.UserCatalog;
            }
            set
            {
            }
        }
        /// <summary>
        /// Cache behind Roles; it stays null until the first read.
        /// </summary>
        private Dictionary<long, Role> _roles=null;
        [PropertyMap(Ignore=true)]
        public Dictionary<long, Role> Roles
        {
            get
            {
                // Lazy load on first access; the result is kept and not refreshed after later role
                // changes. If loading fails, GetAllRoles returns null and the next read tries
                // again.
                if (_roles == null)
                {
                    _roles = GetAllRoles();

                }
                return _roles;
            }
            set
            {
                _roles = value;

            }
        }
        /// <summary>
        /// Returns Dictionary of all Roles for this User
        /// </summary>
        /// <returns>Dictionary of User Roles</returns>
        public Dictionary<long, Role> GetAllRoles()
        {
            // Stays null when the query raises a SqlException, so callers must handle a null
            // dictionary as well as an empty one.
            Dictionary<long, Role> ret = null;

            using (IDbConnection conn = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction it = null;
                try
                {
                    conn.Open();
                    it = conn.BeginTransaction();
                    ret = GetAllRoles(it);
                    it.Commit();
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    // It is null when Open or BeginTransaction threw, and then there is nothing to
                    // roll back.
                    if (it != null) it.Rollback();
                    ret = null;
                }
                finally
                {
                    conn.Close();
                }
            }
            return ret;
        }
        /// <summary>
        /// Get Info about one Role By its alias
        /// </summary>
        /// <param name="alias">Alias</param>
        /// <returns>Role</returns>
        public Role GetRole(string alias)
        {
            Role ret = null;
            // Reloads from the database on each call and does not use the Roles cache.
            Dictionary<long, Role> roles = GetAllRoles();
            if (roles != null && roles.Values.Count > 0)
            {
                foreach (Role r in roles.Values)
                {
                    // Case-insensitive match that returns the first role found; alias must not be
                    // null, and null also comes back when the user has no roles or the load
                    // failed.
                    if (r.Alias.ToLower() == alias.ToLower())
                    {
                        ret = r;
                        break;
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Indicates if User have Role with specified Alias
        /// </summary>
        /// <param name="alias">Role alias</param>
        /// <returns>true if He have</returns>
        public bool IsHaveRole(string alias)
        {
            bool res = false;
            using (IDbConnection conn = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction it = null;
                try
                {
                    conn.Open();
                    it = conn.BeginTransaction();
                    // A SqlException yields false, so a database error looks the same as "no such
                    // role".
                    res = IsHaveRole(alias, it);
                    it.Commit();
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    if (it != null) it.Rollback();
                    res = false;
                }
                finally
                {
                    conn.Close();
                }
            }
            return res;
        }
        /// <summary>
        /// Indicates if User have Role with specified Alias
        /// </summary>
        /// <param name="alias">Role alias</param>
        /// <param name="tran">Specifies the IDbTransaction</param>
        /// <returns>true if He have</returns>
        public bool IsHaveRole(string alias, IDbTransaction tran)
        {
            // Resolves the alias to a role record in the user's current language inside the same
            // transaction, then checks by that role's ID.
            Role r = new Role(this.GetItem().CurrentLanguage, alias);
            r.Select(tran);
            return IsHaveRole(r.ID, tran);
        }
        /// <summary>
        /// Indicates if User have Role
        /// </summary>
        /// <param name="roleId">Role ID</param>
        /// <param name="transaction">IDbTransaction object</param>
        /// <returns>true if He have</returns>
        public bool IsHaveRole(long roleId, IDbTransaction transaction)
        {
            // Counts link rows for this role and user, so any count above zero means membership;
            // for example, roleId 7 and user 42 with one link row give 1, which is true.
            return Convert.ToInt64(ORM.DataQueries.GetScalar(string.Format(
                        "select count(*) from UsersToRoles where roleId = {0} and userId = {1}",
                        roleId, ID), transaction)) > 0;
        }
        /// <summary>
        /// Indicates if User have Role
        /// </summary>
        /// <param name="roleId">Role ID</param>
        /// <returns>true if He have</returns>
        public bool IsHaveRole(long roleId)
        {
            bool res = false;
            using (IDbConnection conn = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction it = null;
                try
                {
                    conn.Open();
                    it = conn.BeginTransaction();
                    res = IsHaveRole(roleId, it);
                    it.Commit();
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    if (it != null) it.Rollback();
                    res = false;
                }
                finally
                {
                    conn.Close();
                }
            }
            return res;
        }
        /// <summary>
        /// Returns Dictionary of all Roles for this User, searched by using current transaction
        /// </summary>
        /// <param name="tran">Specifies the IDbTransaction</param>
        /// <returns>Dictionary of Roles</returns>
        public Dictionary<long, Role> GetAllRoles(IDbTransaction tran)
        {
            // Roles are items of their own catalog, so the role table name is built from the
            // configured role catalog id.
            long roleCatalog = BaseInfo.ConfigSettings.RoleCatalog;
            // The ORM column placeholder is passed in as argument {2} so that string.Format does
            // not try to read its braces as a format item; for role catalog 3 and user 42 the text
            // becomes "select {Names:role.*} from Items_3 role join ... where u2r.UserId = 42".
            string command = string.Format(
                @"select {2} from Items_{0} role join UsersToRoles u2r on role.Id = u2r.RoleId where u2r.UserId = {1}",
                roleCatalog, ID, "{Names:role.*}");
            // Rows are turned into Role objects keyed by their Id column, so one role appears once
            // even if it is linked to the user more than once.
            Dictionary<long, Role> result = ORM.Core.GetNewDictionary<long, Role>(ORM.ObjectFactory.GetIndexedObjects(
                ORM.DataQueries.Build.BuildCommand(command, new Role(this.Item.CurrentLanguage), tran),
                "Id", new Role(this.Item.CurrentLanguage)));
            foreach (Role r in result.Values)
            {
                // Each loaded role takes the user's language, so its language-dependent values
                // match the user's.
                r.CurrentLanguage = this.Item.CurrentLanguage;
            }
            return result;
        }
        /// <summary>
        /// Remove all Roles for this User
        /// </summary>
        /// <returns>true if success</returns>
        public bool RemoveAllRoles()
        {
            // The result is true only when at least one row was deleted, so a user with no roles
            // gives false.
            if (ORM.DataQueries.Command(string.Format(" delete from UsersToRoles where UserId = {0}", ID)) != 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Add User to the Role
        /// </summary>
        /// <param name="role">The Role</param>
        /// <returns>true if success</returns>
        public bool AddToRole(Role role)
        {
            // Adds one link row under no explicit transaction; true means the insert affected a
            // row.
            if (ORM.DataQueries.Command(string.Format(" insert into UsersToRoles (UserId, RoleId) values ({0}, {1})", ID, role.ID)) != 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Remove User from Role
        /// </summary>
        /// <param name="role">The role object</param>
        /// <returns>true if success</returns>
        public bool RemoveRole(Role role)
        {
            // Gives false when the user was not in that role, because no row is deleted.
            if (ORM.DataQueries.Command(string.Format(" delete from UsersToRoles where UserId = {0} and RoleId = {1}", ID, role.ID)) != 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Insert new User in DB
        /// </summary>
        /// <returns>User with new Id</returns>
        public object InsertIdentity()
        {
            long groupsCat = BaseInfo.ConfigSettings.UserCatalog;
            object ret = null;
            
            // Insert runs on a fresh connection and transaction that belong to this call alone.
            using (IDbConnection conn = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction it = null;
                try
                {
                    conn.Open();
                    it = conn.BeginTransaction();
                    // Insert runs under this transaction, which is committed before the connection
                    // is closed.
                    this.Transaction = it;
                        Insert();
                        // A positive ID after Insert is taken as success; otherwise null is
                        // returned, though the transaction is still committed.
                        if (this.ID > 0)
                        {
                            ret = this;
                        }
                        else
                        {
                            ret = null;
                        }
                        it.Commit();

                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    if (it != null) it.Rollback();
                    // The rollback comes first, so the log entry that follows is written outside
                    // the failed transaction.
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut)
                    {
                        throw ex;
                    }
                    else
                    {
                        new Logs(1, "Cannot add new user to DB, Error: " + ex.Message, ex.StackTrace).InsertIdentity();
                    }
                    ret = null;
                }
                finally
                {
                    conn.Close();
                }
            }
            return ret;
        }
        /// <summary>
        /// Add new User with basic settings
        /// </summary>
        /// <param name="login">User login</param>
        /// <param name="password">User password</param>
        /// <param name="mail">Email</param>
        /// <param name="firstName">Users first name</param>
        /// <param name="lastName">Users last name</param>
        /// <returns>User</returns>
        public static User AddUser(string login, string password, string mail, string firstName, string lastName)
        {
            User result = null;
            // The base item must be inserted before its properties are set, because properties
            // belong to an existing row with an ID.
            Item u = new Item(BaseInfo.ConfigSettings.DefaultLanguage, BaseInfo.ConfigSettings.UserCatalog);
            string title = firstName;
            // The title is "first last", or the first name alone when lastName is empty; for
            // example "Ann" and "Lee" give "Ann Lee", while "Ann" and "" give "Ann".
            if (lastName != "")
            {
                title += " " + lastName;
            }
            u.Title = title;
            u.GroupId = 0;
            u.IsSystem = false;
            u.InsertIdentity();
            // Loads the global property slots so the property lookups by configured id that follow
            // find entries to fill.
            u.Select(LoadingType.GlobalProperties);
            u.Properties[BaseInfo.ConfigSettings.FirstNameProperty].ObjectValue = firstName;
            u.Properties[BaseInfo.ConfigSettings.LastNameProperty].ObjectValue = lastName;
            u.Properties[BaseInfo.ConfigSettings.LoginProperty].ObjectValue = login;
            // Only the hash of the password is stored, and GetUser compares against the same hash.
            u.Properties[BaseInfo.ConfigSettings.PasswordProperty].ObjectValue = PasswordProperty.GetHash(password);
            u.Properties[BaseInfo.ConfigSettings.EmailProperty].ObjectValue = mail;
            // The user is returned only when the property update succeeds; it is then read back as
            // a new User, so the result reflects what was stored.
            if (u.Update() && u.ID > 0)
            {
                result = new User(BaseInfo.ConfigSettings.DefaultLanguage, u.ID);
                result.Select();
            }
            return result;
        }
        /// <summary>
        /// Mark User as Deleted
        /// </summary>
        /// <returns>true if success</returns>
        public override bool Delete()
        {
            bool ret = true;

            using (IDbConnection conn = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction it = null;
                try
                {
                    conn.Open();
                    it = conn.BeginTransaction();
                    // base.Delete and the removal of role links run in one transaction, so a
                    // SqlException in either rolls back both.
                    this.Transaction = it;
                    base.Delete();
                    StringBuilder sb = new StringBuilder();
                    // Clears every role link of this user after the item is marked deleted.
                    sb.AppendFormat(" delete from UsersToRoles where UserId = {0}", ID);
                    ORM.DataQueries.Command(sb.ToString());
                    it.Commit();
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    if (it != null) it.Rollback();
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut)
                    {
                        throw ex;
                    }
                    else
                    {
                        new Logs(1, "Cannot delete user from DB, Error: " + ex.Message, ex.StackTrace).InsertIdentity();
                    }
                    // Reached only in logging mode, because ThrowOut rethrows above.
                    ret = false;
                }
                finally
                {
                    conn.Close();
                }
            }
            return ret;
        }
        /// <summary>
        /// Get User by its login and password
        /// </summary>
        /// <param name="login">Login</param>
        /// <param name="password">Password</param>
        /// <returns>User if exists</returns>
        public static User GetUser(string login, string password)
        {
            ContentLanguage cl = BaseInfo.ConfigSettings.DefaultLanguage;
            FilterManager fm = new FilterManager();
            fm.CurrentLanguage = cl;
            fm.Conditions = new List<SearchCondition>();
            fm.CatalogId = BaseInfo.ConfigSettings.UserCatalog;
            // Both conditions are joined with AND: the login must match exactly and the stored
            // password hash must equal the hash of the given password.
            fm.Conditions.Add(new SearchCondition(BaseInfo.ConfigSettings.LoginProperty, SearchSign.Equal, LogicOperators.AND, login));
            fm.Conditions.Add(new SearchCondition(BaseInfo.ConfigSettings.PasswordProperty, SearchSign.Equal, LogicOperators.AND, PasswordProperty.GetHash(password)));
            // Only active items of the user catalog with their global properties loaded are
            // searched.
            Dictionary<long, Item> u = Tortalor.Aquilon2.Core.Item.GetItems(cl, BaseInfo.ConfigSettings.UserCatalog, -1, HolderStatus.Active, LoadingType.GlobalProperties, fm);
            
            if (u == null || u.Count == 0)
            {
                return null;
            }
            else
            {
                // When several items match, the first one the dictionary enumerates is returned.
                IEnumerator<Item> r = u.Values.GetEnumerator();
                r.MoveNext();
                return new User(r.Current);
            }
        }
        /// <summary>
        /// Check is Object exists in system by its Login
        /// </summary>
        /// <param name="login">Users login</param>
        /// <returns>true if exists</returns>
        public static bool IsUserExists(string login)
        {
            long l = BaseInfo.ConfigSettings.DefaultLanguage.ID;
            // The login column name is built from the default language id and the login property
            // id; for language 1 and property 5 it is "Property_1_5".
            string loginPropColumn = "Property_" + l + "_" + BaseInfo.ConfigSettings.LoginProperty;
            // The login goes in as an SQL parameter; the count covers every row in the user table
            // with no status filter, unlike GetUser, which only looks at active items.
            long res = Convert.ToInt64(ORM.DataQueries.GetScalar("SELECT COUNT(*) FROM Items_"+ BaseInfo.ConfigSettings.UserCatalog + " WHERE "+ loginPropColumn + " = @login",
                new System.Data.SqlClient.SqlParameter[] { new System.Data.SqlClient.SqlParameter("@login", login) }));
            return (res > 0);
        }
        /// <summary>
        /// User Login
        /// </summary>
        [PropertyMap(Ignore = true)]
        public string Login
        {
            get
            {
                // This accessor and the ones below cast the property found under the configured id
                // to a fixed property type, so a configured property of a different type makes the
                // cast throw.
                return ((StringProperty)Item.Properties[BaseInfo.ConfigSettings.LoginProperty]).TypedValue;
            }
            set
            {
                ((StringProperty)Item.Properties[BaseInfo.ConfigSettings.LoginProperty]).TypedValue = value;
            }
        }
        /// <summary>
        /// User First Name
        /// </summary>
        [PropertyMap(Ignore = true)]
        public string FistName
        {
            get
            {
                return ((StringProperty)Item.Properties[BaseInfo.ConfigSettings.FirstNameProperty]).TypedValue;
            }
            set
            {
                ((StringProperty)Item.Properties[BaseInfo.ConfigSettings.FirstNameProperty]).TypedValue = value;
            }
        }
        /// <summary>
        /// User Last Name
        /// </summary>
        [PropertyMap(Ignore = true)]
        public string LastName
        {
            get
            {
                return ((StringProperty)Item.Properties[BaseInfo.ConfigSettings.LastNameProperty]).TypedValue;
            }
            set
            {
                ((StringProperty)Item.Properties[BaseInfo.ConfigSettings.LastNameProperty]).TypedValue = value;
            }
        }
        /// <summary>
        /// User is confirmed
        /// </summary>
        [PropertyMap(Ignore = true)]
        public bool IsConfirmed
        {
            get
            {
                return ((BooleanProperty)Item.Properties[BaseInfo.ConfigSettings.IsConfirmedProperty]).TypedValue;
            }
            set
            {
                ((BooleanProperty)Item.Properties[BaseInfo.ConfigSettings.IsConfirmedProperty]).TypedValue = value;
            }
        }
        /// <summary>
        /// Last time User was logined
        /// </summary>
        [PropertyMap(Ignore = true)]
        public DateTime LastLoggined
        {
            get
            {
                return ((DateTimeProperty)Item.Properties[BaseInfo.ConfigSettings.LastLogginedProperty]).TypedValue;
            }
            set
            {
                ((DateTimeProperty)Item.Properties[BaseInfo.ConfigSettings.LastLogginedProperty]).TypedValue = value;
            }
        }
        /// <summary>
        /// User's UID
        /// </summary>
        [PropertyMap(Ignore = true)]
        public Guid UID
        {
            get
            {
                // The stored string value is parsed back into a Guid; text that is not a valid
                // GUID throws FormatException.
                return new Guid(Item.Properties[BaseInfo.ConfigSettings.UserUniqProperty].StringValue);
            }
            set
            {
                ((UIDProperty)Item.Properties[BaseInfo.ConfigSettings.UserUniqProperty]).TypedValue = value;
            }
        }
        /// <summary>
        /// User E - mail
        /// </summary>
        [PropertyMap(Ignore = true)]
        public string Email
        {
            get
            {
                return ((EMailProperty)Item.Properties[BaseInfo.ConfigSettings.EmailProperty]).TypedValue;
            }
            set
            {
                ((EMailProperty)Item.Properties[BaseInfo.ConfigSettings.EmailProperty]).TypedValue = value;
            }
        }
        /// <summary>
        /// Password Hash String
        /// </summary>
        [PropertyMap(Ignore = true)]
        public string PasswordHash
        {
            get
            {
                // Returns the stored value as text, as opposed to Password below, which goes
                // through the property's typed value.
                return ((PasswordProperty)Item.Properties[BaseInfo.ConfigSettings.PasswordProperty]).ObjectValue.ToString();
            }
        }
        /// <summary>
        /// User password
        /// </summary>
        [PropertyMap(Ignore = true)]
        public string Password
        {
            get
            {
                return ((PasswordProperty)Item.Properties[BaseInfo.ConfigSettings.PasswordProperty]).TypedValue;
            }
            set
            {
                ((PasswordProperty)Item.Properties[BaseInfo.ConfigSettings.PasswordProperty]).TypedValue = value;
            }
        }
        ///<summary>
        /// User is Activated
        ///</summary>
        [PropertyMap(Ignore = true)]
        public bool IsActivated
        {
            get
            {
                // This flag and IsOpenIdAccount are looked up by a fixed property alias, not by a
                // configured property id.
                return ((BooleanProperty)Item.AliasProperties["IsActivated"]).TypedValue;
            }
            set
            {
                ((BooleanProperty)Item.AliasProperties["IsActivated"]).TypedValue = value;
            }
        }
        ///<summary>
        /// User is open ID
        ///</summary>
        [PropertyMap(Ignore = true)]
        public bool IsOpenIdAccount
        {
            get
            {
                return ((BooleanProperty)Item.AliasProperties["IsOpenIdAccount"]).TypedValue;
            }
            set
            {
                ((BooleanProperty)Item.AliasProperties["IsOpenIdAccount"]).TypedValue = value;
            }
        }
        /// <summary>
        /// Indicates whether some property is hide for this user in some catalog
        /// </summary>
        public List<UserPropertyHide> HidenProperties
        {
            get
            {
                // A new list is built on each read from the XML of the "CMSSettings" property, so
                // changes to it only take effect when the list is assigned back; without that
                // property the list is empty.
                List<UserPropertyHide> lst = new List<UserPropertyHide>();
                if (Item.AliasProperties.ContainsKey("CMSSettings"))
                {
                    foreach (XMLItem tmp in ((XMLProperty)(Item.AliasProperties["CMSSettings"])).TypedValue)
                    {
                        // An entry that is not a UserPropertyHide is added as null.
                        lst.Add(tmp as UserPropertyHide);
                    }
                }
                return lst;
            }
            set
            {
                // The whole XML value is replaced by the given list; the setter does not check
                // that the "CMSSettings" property exists.
                List<XMLItem> prop = new List<XMLItem>();
                foreach (UserPropertyHide up in value)
                {
                    prop.Add(up);
                }
                ((XMLProperty)(Item.AliasProperties["CMSSettings"])).TypedValue = prop;
            }
        }

        /// <summary>
        /// Returns the hidden entries for one catalog, keyed by element id; when an element id
        /// appears twice, the first entry is kept.
        /// </summary>
        public Dictionary<long, UserPropertyHide> GetHidenProperties(long catalogId)
        {
            Dictionary<long, UserPropertyHide> ret = new Dictionary<long, UserPropertyHide>();
            if (Item.AliasProperties.ContainsKey("CMSSettings"))
            {
                foreach (XMLItem tmp in ((XMLProperty)(Item.AliasProperties["CMSSettings"])).TypedValue)
                {
                    UserPropertyHide pr = tmp as UserPropertyHide;
                    // For example, entries (5,10), (5,10) and (6,11) with catalogId 5 give a
                    // single entry under key 10.
                    if (pr.CatalogId == catalogId)
                    {
                        if (!ret.ContainsKey(pr.ElementId))
                        {
                            ret.Add(pr.ElementId, pr);
                        }
                    }
                }
            }
            return ret;
        }
        ///<summary>
        /// Returns FIO
        ///</summary>
        [PropertyMap(Ignore = true)]
        public string FIO
        {
            get
            {
                // Read-only text of the configured FIO property.
                return Item.Properties[BaseInfo.ConfigSettings.FIOProperty].StringValue;
            }
        }
        /// <summary>
        /// Property element hidden for the user in some catalog
        /// </summary>
        public class UserPropertyHide : XMLItem
        {
            /// <summary>
            /// -1 in this field and in _elementId marks a value that has not been set.
            /// </summary>
            private long _catalogId;
            /// <summary>
            /// Catalog Id
            /// </summary>
            public long CatalogId
            {
                get
                {
                    return _catalogId;
                }
                set
                {
                    _catalogId = value;
                }
            }
            private long _elementId;
            /// <summary>
            /// Element Id
            /// </summary>
            public long ElementId
            {
                get
                {
                    return _elementId;
                }
                set
                {
                    _elementId = value;
                }
            }
            /// <summary>
            /// Empty constructor of Class
            /// </summary>
            public UserPropertyHide()
            {
                _catalogId = -1;
                _elementId = -1;
            }
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="catalogId">Catalog Id</param>
            /// <param name="elementId">Element Id</param>
            public UserPropertyHide(long catalogId, long elementId)
            {
                CatalogId = catalogId;
                ElementId = elementId;
            }
            /// <summary>
            /// Read XML representation of Fields
            /// </summary>
            /// <param name="reader">XML reader</param> 
            protected override void ReadFields(XmlReader reader)
            {
                // Both attributes must be present and hold whole numbers, or long.Parse throws.
                CatalogId = long.Parse(reader["CatalogId"]);
                ElementId = long.Parse(reader["ElementId"]);
            }
            /// <summary>
            /// Write XML representation of Fields
            /// </summary>
            /// <param name="writer">XML writer</param>  
            protected override void WriteFields(XmlWriter writer)
            {
                // The attribute names written here must match the ones ReadFields reads.
                writer.WriteAttributeString("CatalogId", CatalogId.ToString());
                writer.WriteAttributeString("ElementId", ElementId.ToString());
            }
        }

        /// <summary>
        /// Update User, setting Title from names if it is empty
        /// </summary>
        /// <returns>true if success</returns>
        public override bool Update()
        {
            // Only an empty title is filled, in "last first" order; for example LastName "Lee" and
            // FistName "Ann" give "Lee Ann". AddUser instead sets the title as "first last" before
            // this runs.
            if (String.IsNullOrEmpty(Title))
                Title = LastName + " " + FistName;

            return base.Update();
        }

        /// <summary>
        /// String Title representation
        /// </summary>
        /// <returns>String representation</returns>
        public override string ToString()
        {
            // Title is the display text of the user.
            return Title;
        }

        /// <summary>
        /// Cast Item to User
        /// </summary>
        /// <param name="it">Item to cast</param>
        /// <returns>User</returns>
        public static explicit operator User(Item it)
        {
            // Wraps the given item without reading anything from the database.
            return new User(it);
        }

        public User Clone()
        {
            // The new User wraps a clone of the item, so changing one user's properties does not
            // touch the other's item object.
            return new User(((Item)Item).Clone() as Item);
        }
    }
}
