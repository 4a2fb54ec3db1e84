/*
 * Manages the users table: checks that an email is free, lists a company's users, creates users
 * with hashed passwords, updates details, state and password, and logs users in. Passwords are
 * stored only as the Base64 SHA-1 of their UTF-8 bytes made by GetPasswordHash, so AddUser,
 * UpdateUserPass and LoginUser must all hash the same way. Most methods open their own connection
 * from Settings.ConnectionString; AddUser and GetUser also have forms that run inside a caller's
 * transaction. Errors come back through the out error string rather than as exceptions.
 */
using OBBELOR.Libs;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;

namespace DRADELIN.Users
{
    public class UsersFactory
    {
        /// <summary>
        /// Returns true only when no row in users has this mail, compared with surrounding spaces
        /// trimmed. A positive userId excludes that user's own row, so an unchanged address passes
        /// when editing; zero or negative checks all rows, as for a new user.
        /// </summary>
        static public bool CheckMail(string mail, long userId, out string error)
        {
            error = "";
            bool ret = false;
            try
            {
                using (SqlConnection conn = new SqlConnection(Settings.ConnectionString))
                {
                    conn.Open();

                    string sql = "select count(id) from users where mail = @mail";
                    if (userId > 0)
                    {
                        sql += " and id <> @id"; 
                    }

                    SqlCommand cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@mail", mail.Trim());
                    if (userId > 0)
                    {
                        cmd.Parameters.AddWithValue("@id", userId);
                    }

                    object cntObj = cmd.ExecuteScalar();
                    // A COUNT query always yields one row, so a null or DBNull result is reported
                    // as a type error rather than treated as zero.
                    if ((cntObj != null) && (cntObj is DBNull == false))
                    {
                        try
                        {
                            if (Convert.ToInt64(cntObj) == 0)
                            {
                                ret = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            error = ex.Message;
                        }
                    }
                    else
                    {
                        error = "db value type error";
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// Maps a role to its fixed display title; roles outside the three listed give an empty
        /// string.
        /// </summary>
        static public string GetRoleTitle(UserRoles role)
        {
            string ret = "";
            switch (role)
            {
                case UserRoles.Admin:
                    ret = "Администратор";
                    break;
                case UserRoles.Manager:
                    ret = "Менеджер";
                    break;
                case UserRoles.Security:
                    ret = "Служба безопасности";
                    break;
            }
            return ret;
        }
        /// <summary>
        /// Returns every user of the company whose row loads; rows that fail to load are dropped
        /// without an error. If an exception occurs partway, the users read so far are returned
        /// along with the message.
        /// </summary>
        static public List<User> GetUsers(long companyId, out string error)
        {
            List<User> ret = new List<User>();

            error = "";
            try
            {
                using (SqlConnection conn = new SqlConnection(Settings.ConnectionString))
                {
                    conn.Open();

                    string sql = "select * from users where companyId = @companyId";

                    SqlCommand cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@companyId", companyId);

                    SqlDataReader reader = cmd.ExecuteReader();
                    if (reader.HasRows == true)
                    {
                        while (reader.Read() == true)
                        {
                            User st = new User(reader);
                            if (st.IsLoading == true)
                            {
                                ret.Add(st);
                            }
                        }
                    }
                    reader.Close();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of pass with SHA-1 and Base64-encodes the 20-byte digest, so
        /// every result is 28 characters; the same input always gives the same string, which is how
        /// LoginUser compares. A null pass throws from Encoding.GetBytes.
        /// </summary>
        static public string GetPasswordHash(string pass)
        {
            string ret = "";
            using (HashAlgorithm algorithm = new SHA1Managed()) 
            {
                ret = Convert.ToBase64String(algorithm.ComputeHash(Encoding.UTF8.GetBytes(pass)));
            }

            return ret;
        }

        /// <summary>
        /// Inserts a user under tran with the password hashed and reads back the identity the batch
        /// selects, then reloads the full row through GetUser in the same transaction, scoped to
        /// companyId. Mail uniqueness is not checked here; CheckMail answers that separately. The
        /// caller must commit tran to keep the row.
        /// </summary>
        static public User AddUser(SqlTransaction tran, string title, string mail, string pass, UserRoles role,  long companyId, out string error)
        {
            error = "";
            User ret = null;
            long addedId = -1;
            try
            {
                SqlConnection conn = tran.Connection;
                string sql = "insert into users (mail, pass, userTitle, companyId, userRole) values (@mail, @pass, @userTitle, @companyId, @userRole);SELECT @@IDENTITY";
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.Transaction = tran;
                cmd.Parameters.AddWithValue("@mail", mail);
                cmd.Parameters.AddWithValue("@pass", GetPasswordHash(pass));
                cmd.Parameters.AddWithValue("@userTitle", title);
                cmd.Parameters.AddWithValue("@userRole", (int)role);
                cmd.Parameters.AddWithValue("@companyId", companyId);
                SqlDataReader reader = cmd.ExecuteReader();
                // The insert produces no result set, so the first set the reader sees is the one
                // from SELECT @@IDENTITY.
                if (reader.HasRows == true)
                {
                    reader.Read();
                    addedId = Convert.ToInt64(reader[0]);
                } 
                reader.Close();
                // A non-positive id, or a reload that returns null without its own message, both
                // end as "insert user fail", so callers always get some error text.
                if (addedId > 0)
                {
                    ret = GetUser(tran, addedId, companyId, out error);
                    if ((ret == null) && (String.IsNullOrEmpty(error) == true))
                    {
                        error = "insert user fail";
                    }
                }
                else
                {
                    error = "insert user fail";
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// Self-contained form that commits only when a user comes back, so a failed reload also
        /// undoes the insert.
        /// </summary>
        static public User AddUser(string title, string mail, string pass, UserRoles role, long companyId, out string error)
        {
            error = "";
            User ret = null;
            try
            {
                using (SqlConnection conn = new SqlConnection(Settings.ConnectionString))
                {
                    conn.Open();
                    SqlTransaction tran = conn.BeginTransaction();

                    ret = AddUser(tran, title, mail, pass, role, companyId, out error);
                    if (ret != null)
                    {
                        tran.Commit();
                    }
                    else
                    {
                        tran.Rollback();
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// Writes only title, mail and role by id; password, state, company and token stay as
        /// stored. The match is on id alone, without companyId, and runs outside any transaction. A
        /// null user throws inside the try and comes back as the error message.
        /// </summary>
        static public bool UpdateUser(User user, out string error)
        {
            error = "";
            bool ret = false;
            try
            {
                using (SqlConnection conn = new SqlConnection(Settings.ConnectionString))
                {
                    conn.Open();
                    string sql = "update users set userTitle = @userTitle, mail = @mail, userRole = @userRole where id = @id";
                    SqlCommand cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@id", user.Id);
                    cmd.Parameters.AddWithValue("@mail", user.Mail);
                    cmd.Parameters.AddWithValue("@userTitle", user.UserTitle);
                    cmd.Parameters.AddWithValue("@userRole", (int)user.UserRole);

                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        ret = true;
                    }
                    else
                    {
                        error = "object not found";
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// Loads one user only if it belongs to companyId; a user in another company gives null
        /// with an empty error, the same as a missing id.
        /// </summary>
        static public User GetUser(SqlTransaction tran, long id, long companyId, out string error)
        {
            User ret = null;
            error = "";
            try
            {
                SqlConnection conn = tran.Connection;
                SqlCommand cmd = new SqlCommand("select * from users where id = @id and companyId = @companyId", conn);
                cmd.Parameters.AddWithValue("@id", id);
                cmd.Parameters.AddWithValue("@companyId", companyId);
                cmd.Transaction = tran;

                SqlDataReader reader = cmd.ExecuteReader();
                if (reader.HasRows == true)
                {
                    reader.Read();
                    ret = new User(reader);
                    if (ret.IsLoading == false)
                    {
                        error = ret.LoadingError;
                        ret = null;
                    }
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// Wraps the transactional lookup in its own connection, committing when a user is found
        /// and rolling back otherwise.
        /// </summary>
        static public User GetUser(long id, long companyId, out string error)
        {
            User ret = null;
            error = "";
            try
            {
                using (SqlConnection conn = new SqlConnection(Settings.ConnectionString))
                {
                    conn.Open();
                    SqlTransaction tran = conn.BeginTransaction();

                    ret = GetUser(tran, id, companyId, out error);
                    if (ret != null)
                    {
                        tran.Commit();
                    }
                    else
                    {
                        tran.Rollback();
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// Sets userState to 1 when disabled is true and to 0 otherwise, only for a user in
        /// companyId; zero matched rows give "update fail".
        /// </summary>
        static public bool ChangeUserState(long id, bool disabled, long companyId, out string error)
        {
            error = "";
            bool ret = false;
            try
            {
                using (SqlConnection conn = new SqlConnection(Settings.ConnectionString))
                {
                    conn.Open();
                    string sql = "update users set userState = @userState where id = @id and companyId = @companyId";
                    SqlCommand cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@id", id);
                    cmd.Parameters.AddWithValue("@userState", disabled ? 1 : 0);
                    cmd.Parameters.AddWithValue("@companyId", companyId);

                    if (cmd.ExecuteNonQuery() <= 0)
                    {
                        error = "update fail";
                    }
                    else
                    {
                        ret = true;
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            return ret;
        }

        /// <summary>
        /// Stores the hash of the new password for a user in companyId; zero matched rows give
        /// "update fail" and the old hash stays.
        /// </summary>
        static public bool UpdateUserPass(long id, string pass, long companyId, out string error)
        {
            error = "";
            bool ret = false;

            try
            {
                using (SqlConnection conn = new SqlConnection(Settings.ConnectionString))
                {
                    conn.Open();
                    string sql = "update users set pass = @pass where id = @id and companyId = @companyId";
                    SqlCommand cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@id", id);
                    cmd.Parameters.AddWithValue("@pass", GetPasswordHash(pass));
                    cmd.Parameters.AddWithValue("@companyId", companyId);

                    if (cmd.ExecuteNonQuery() <= 0)
                    {
                        error = "update fail";
                    }
                    else
                    {
                        ret = true;
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            return ret;
        }

        /// <summary>
        /// Checks mail and password, then issues a new session token. Only the first row with this
        /// mail is examined, and its stored hash must equal GetPasswordHash(pass) exactly. Failure
        /// reasons are "user not found", "invalid pass", "user disabled" or the row's loading
        /// error, each with a null result.
        /// </summary>
        static public User LoginUser(string mail, string pass, out Guid previousToken, out string error)
        {
            User ret = null;
            error = "";
            previousToken = Guid.Empty;
            try
            {
                using (SqlConnection conn = new SqlConnection(Settings.ConnectionString))
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("select * from users where mail = @mail", conn);
                    cmd.Parameters.AddWithValue("@mail", mail);
                    SqlDataReader reader = cmd.ExecuteReader();
                    if (reader.HasRows == true)
                    {
                        reader.Read();
                        if (reader["pass"].ToString() == GetPasswordHash(pass))
                        {
                            ret = new User(reader);
                            if (ret.IsLoading == false)
                            {
                                error = ret.LoadingError;
                                ret = null;
                            }
                            else if (ret.UserState == UserStates.Disabled)
                            {
                                error = "user disabled";
                                ret = null;
                            }
                        }
                        else
                        {
                            error = "invalid pass";
                        }
                    }
                    else
                    {
                        error = "user not found";
                    }
                    // The reader must be closed before the token update, since a connection with
                    // an open SqlDataReader cannot run another command unless multiple active
                    // result sets are enabled.
                    reader.Close();

                    // On success the old token goes out through previousToken and a new random
                    // Guid replaces it in both the object and the row, so the old value no longer
                    // matches the stored one. The returned User still carries the LastLoginTime
                    // read before this login, not the time written here. If the update hits no
                    // row, the login fails with "token update fail".
                    if ((String.IsNullOrEmpty(error) == true) && (ret != null))
                    {
                        previousToken = ret.Token;
                        ret.Token = Guid.NewGuid();
                        SqlCommand tokenUpdateCmd = new SqlCommand("update users set token = @token, lastLoginTime = @lastLoginTime where id = @id", conn);
                        tokenUpdateCmd.Parameters.AddWithValue("@token", ret.Token);
                        tokenUpdateCmd.Parameters.AddWithValue("@lastLoginTime", DateTime.Now);
                        tokenUpdateCmd.Parameters.AddWithValue("@id", ret.Id);
                        if (tokenUpdateCmd.ExecuteNonQuery() <= 0)
                        {
                            ret = null;
                            error = "token update fail";
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return ret;
        }
    }
}
