/*
 * Bundles per-request web state: the HTTP context, a query-string reader over it, the content
 * language shown on the UI and the signed-in user. The nested UIUser restores the user from the
 * session or, failing that, from a "user" cookie holding a GUID. On login it writes the user into
 * the session and issues that cookie. The content language is loaded from the database on first
 * read unless it was set before. Utils sends mail through an SMTP server whose settings are read
 * from the database.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using Tortalor.Aquilon2.Core;
using System.Net.Mail;
using System.Net;

namespace Tortalor.Aquilon2.ClientEnvironment 
{
    /// <summary>
    /// The context given to the constructor needs a session and a request, because the UIUser
    /// constructor reads both at once.
    /// </summary>
    public class UIEnvironment
    {
        #region fields

        /// <summary>
        /// текущий пользователь
        /// </summary>
        public UIUser User;

        #endregion

        #region private fields

        CommandString _cmdString = null;
        HttpContext _context = null;
        /// <summary>
        /// контент(язык), отображаемый на UI в текущем сеансе
        /// </summary>
        private ContentLanguage _currentLanguage = null;

        #endregion

        /// <summary>
        /// The context is stored first because both the query-string reader and the UIUser
        /// constructor read it from this object.
        /// </summary>
        public UIEnvironment(HttpContext context)
        {
            _context = context;
            _cmdString = new CommandString(this._context);
            User = new UIUser(this);
        }

        #region properties

        public CommandString CommandString
        {
            get
            {
                return _cmdString;
            }
        }

        public HttpContext Context
        {
            get
            {
                return _context;
            }
        }

        /// <summary>
        /// Replaces only the stored context; the CommandString made in the constructor keeps the
        /// context it was given.
        /// </summary>
        public void UpdateContext(HttpContext context)
        {
            _context = context;
        }

        public ContentLanguage CurrentLanguage
        {
            get
            {
                // The default language is loaded once; a value set through the setter or
                // SetContentLanguage skips this database read.
                if (_currentLanguage == null)
                {
                    _currentLanguage = ContentLanguage.GetDefaultFromDB();
                }
                return _currentLanguage;
            }
            set
            {
                _currentLanguage = value;
            }
        }

        #endregion

        #region methods

        public void SetContentLanguage(long contentLanguageId)
        {
            // Builds a ContentLanguage holding only its id and lets Select fill in the rest before
            // it becomes current.
            ContentLanguage cl = new ContentLanguage();
            cl.ID = contentLanguageId;
            cl.Select();
            _currentLanguage = cl;
        }

        #endregion

        #region privates


        #endregion

        #region types

        /// <summary>
        /// класс, хранящий текущего пользователя и его привилегии
        /// </summary>
        public class UIUser
        {
            #region fields

            UIEnvironment _environment;
            /// <summary>
            /// Signed-in user, or null when nobody is logged in; it is kept in the session under
            /// "CurrentUser".
            /// </summary>
            User _currentUser = null;
            /// <summary>
            /// Property caches filled on first read by the getters below and kept for the life of
            /// this object.
            /// </summary>
            StringProperty _firstName;
            StringProperty _lastName;
            StringProperty _login;
            EMailProperty _email;
            PasswordProperty _password;
            StringProperty _uniqueId;

            #endregion
            #region constructors

            public UIUser(UIEnvironment environment)
            {
                _environment = environment;
                // The session copy wins; the cookie and the database are read only when the
                // session holds no user.
                if (environment.Context.Session["CurrentUser"] != null)
                {
                    _currentUser = (User)environment.Context.Session["CurrentUser"];
                }
                else
                {
                    HttpCookie userCookie = environment.Context.Request.Cookies["user"];
                    if (userCookie != null)
                    {
                        object val = userCookie.Value;
                        // Only a nonempty string value is tried as a GUID.
                        if ((val != null) && (val is System.String) && (val.ToString() != ""))
                        {
                            try
                            {
                                // A value that is not in GUID format makes this constructor throw,
                                // and the catch below turns that into a logout.
                                Guid guid = new Guid(val.ToString());
                                if (guid != Guid.Empty)
                                {
                                    // Looks up one item whose "GUID" field equals the cookie
                                    // value, using the default language; a match is put into the
                                    // session so later requests skip this query.
                                    Item item = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 1).Condition("GUID", guid).QueryItem();
                                    if (item != null)
                                    {
                                        _currentUser = new User(item);
                                        environment.Context.Session.Add("CurrentUser", _currentUser);
                                    }
                                    else
                                    {
                                        _currentUser = null;
                                    }
                                }
                                else
                                {
                                    _currentUser = null;
                                    // LogoutUser reaches the context through Environment, so
                                    // _environment must already be set, as it is at the top of
                                    // this constructor.
                                    LogoutUser();
                                }
                            }
                            catch
                            {
                                _currentUser = null;
                                LogoutUser();
                            }

                        }

                    }
                }
            }

            #endregion

            #region privates

            /// <summary>
            /// Stores the user in the session, even when it is null, and for a real user issues the
            /// "user" cookie that the constructor reads back. A fresh GUID is made and saved on the
            /// item when the last login date is not today or the stored GUID is absent or empty.
            /// Otherwise the stored one is reused, so repeated logins on the same day keep the same
            /// cookie value. A failed save throws, and LoginUser catches that.
            /// </summary>
            void SetCurrentUserData(User user, int cookieCountDays)
            {
                Environment.Context.Session["CurrentUser"] = user;
                if (user != null)
                {
                    Item userItem = (Item)user.GetItem();
                    Guid newUid = Guid.Empty;
                    if ((((DateTimeProperty)userItem.AliasProperties["LastLoggined"]).TypedValue.Date != DateTime.Now.Date)
                        || (!((UIDProperty)userItem.Properties[10]).TypedValue.HasValue)
                        || (((UIDProperty)userItem.Properties[10]).TypedValue.HasValue && (((UIDProperty)userItem.Properties[10]).TypedValue.Value == Guid.Empty)))
                    {
                        newUid = Guid.NewGuid();
                        userItem.Properties[10].ObjectValue = newUid;
                        if (!userItem.Update())
                        {
                            throw (new Exception("ошибка обновления пользователя"));
                        }
                    }
                    else
                    {
                        newUid = ((UIDProperty)userItem.Properties[10]).TypedValue.Value;
                    }
                    if (user != null)
                    {
                        HttpCookie c = new HttpCookie("user", newUid.ToString());
                        // The cookie lifetime counts from now: cookieCountDays 30 gives a cookie
                        // that expires 30 days after this login.
                        c.Expires = DateTime.Now.AddDays(cookieCountDays);
                        Environment.Context.Response.Cookies.Add(c);
                    }
                }
            }

            #endregion

            #region properties

            public UIEnvironment Environment
            {
                get
                {
                    return _environment;
                }
            }

            public static bool IsLoginExists(string login)
            {
                return Core.User.IsUserExists(login);
            }

            public static bool IsEmailExists(string email)
            {
                return EMailProperty.IsEmailExists(email);
            }

            /// <summary>
            /// Returns true only when GetUser returned a user and storing it in the session and
            /// cookie succeeded. Any exception from that step is swallowed and leaves nobody logged
            /// in; a null user from GetUser also clears the session entry and returns false.
            /// </summary>
            public bool LoginUser(string login, string password, int cookieCountDays)
            {
                User user = Core.User.GetUser(login, password);
                try
                {
                    SetCurrentUserData(user, cookieCountDays);
                    _currentUser = user;
                }
                catch (Exception ex)
                {
                    string s = ex.ToString();
                    _currentUser = null;
                }
                if (_currentUser == null)
                    return false;
                return true;
            }

            /// <summary>
            /// Same as the overload above, with a cookie lifetime of one day.
            /// </summary>
            public bool LoginUser(string login, string password)
            {
                User user = Core.User.GetUser(login, password);
                try
                {
                    SetCurrentUserData(user, 1);
                    _currentUser = user;
                }
                catch (Exception ex)
                {
                    string s = ex.ToString();
                    _currentUser = null;
                }
                if (_currentUser == null)
                    return false;
                return true;
            }

            /// <summary>
            /// Finds the user by login alone, with no password check, and signs it in with a
            /// one-day cookie; only failures while storing the user are caught and turned into
            /// false.
            /// </summary>
            public bool LoginUser(string login)
            {
                User user = new User(BaseInfo.ConfigSettings.DefaultLanguage, login, UserInfoType.Login);
                try
                {
                    SetCurrentUserData(user, 1);
                    _currentUser = user;
                }
                catch (Exception ex)
                {
                    string s = ex.ToString();
                    _currentUser = null;
                }
                if (_currentUser == null)
                    return false;
                return true;
            }

            /// <summary>
            /// Clears the in-memory user, the session entry and every cookie in both the request
            /// and the response collections. Indexing Response.Cookies by name then adds a "user"
            /// cookie, so the response carries that cookie with an empty value.
            /// </summary>
            public void LogoutUser()
            {
                _currentUser = null;
                Environment.Context.Session["CurrentUser"] = null;
                Environment.Context.Response.Cookies.Clear();
                Environment.Context.Request.Cookies.Clear();
                Environment.Context.Response.Cookies["user"].Value = null;
                HttpCookie requestCookie = Environment.Context.Request.Cookies["user"];
                if (requestCookie != null)
                    requestCookie.Value = null;
            }

            public User CurrentUser
            {
                get
                {
                    return _currentUser;
                }
            }

            /// <summary>
            /// Returns null when nobody is logged in. Otherwise a new list is built on each read:
            /// every role gets the language of the current user's item, and a role with no
            /// properties yet is first loaded flat.
            /// </summary>
            public List<Role> Roles
            {
                get
                {
                    if (_currentUser == null)
                        return null;
                    List<Role> roles = new List<Role>();
                    IEnumerator<Role> iter = _currentUser.Roles.Values.GetEnumerator();
                    while (iter.MoveNext())
                    {
                        iter.Current.CurrentLanguage = Environment.User.CurrentUser.GetItem().CurrentLanguage;
                        if (iter.Current.Properties.Count == 0)
                            iter.Current.Select(LoadingType.FLAT);
                        roles.Add(iter.Current);
                    }
                    return roles;
                }
            }

            /// <summary>
            /// This getter and the five like it read the matching global property of the user's
            /// item on first access, with the property named by config settings. Each returns null
            /// while nobody is logged in.
            /// </summary>
            public StringProperty FirstName
            {
                get
                {
                    if ((_firstName == null) && (_currentUser != null))
                    {
                        _firstName = (StringProperty)((Item)_currentUser.GetItem()).GlobalProperties[BaseInfo.ConfigSettings.FirstNameProperty];
                    }
                    return _firstName;
                }
            }

            public StringProperty LastName
            {
                get
                {
                    if ((_lastName == null) && (_currentUser != null))
                    {
                        _lastName = (StringProperty)((Item)_currentUser.GetItem()).GlobalProperties[BaseInfo.ConfigSettings.LastNameProperty];
                    }
                    return _lastName;
                }
            }

            public StringProperty Login
            {
                get
                {
                    if ((_login == null) && (_currentUser != null))
                    {
                        _login = (StringProperty)((Item)_currentUser.GetItem()).GlobalProperties[BaseInfo.ConfigSettings.LoginProperty];
                    }
                    return _login;
                }
            }

            public EMailProperty Email
            {
                get
                {
                    if ((_email == null) && (_currentUser != null))
                    {
                        _email = (EMailProperty)((Item)_currentUser.GetItem()).GlobalProperties[BaseInfo.ConfigSettings.EmailProperty];
                    }
                    return _email;
                }
            }

            public PasswordProperty Password
            {
                get
                {
                    if ((_password == null) && (_currentUser != null))
                    {
                        _password = (PasswordProperty)((Item)_currentUser.GetItem()).GlobalProperties[BaseInfo.ConfigSettings.PasswordProperty];
                    }
                    return _password;
                }
            }

            public StringProperty UniqueId
            {
                get
                {
                    if ((_uniqueId == null) && (_currentUser != null))
                    {
                        _uniqueId = (StringProperty)((Item)_currentUser.GetItem()).GlobalProperties[BaseInfo.ConfigSettings.UserUniqProperty];
                    }
                    return _uniqueId;
                }
            }

            #endregion
        }

        public static class Utils
        {
            /// <summary>
            /// The SMTP host, login and password come from the "SystemSettings" values in the
            /// database, and port 25 is used. Any exception while building or sending the message
            /// gives false; true is returned once Send completes.
            /// </summary>
            public static bool SendEmail(string from, string to, string subj, string text)
            {
                try
                {
                    string host = DbInfo.GetValue("SystemSettings", "smtpServer");

                    System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();
                    msg.Subject = subj;
                    msg.Body = text;
                    msg.From = new System.Net.Mail.MailAddress(from);
                    msg.To.Add(new System.Net.Mail.MailAddress(to));
                    msg.BodyEncoding = System.Text.Encoding.UTF8;

                    System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient(); 
                    smtp.Credentials = new System.Net.NetworkCredential(DbInfo.GetValue("SystemSettings", "smtpLogin"), DbInfo.GetValue("SystemSettings", "smtpPassword")); 
                    smtp.Host = host;
                    smtp.Port = 25; 
                    smtp.UseDefaultCredentials = false; 


                    smtp.Send(msg);

                }
                catch
                {
                    return false;
                }
                return true;
            }

        }
        #endregion
    }
}
