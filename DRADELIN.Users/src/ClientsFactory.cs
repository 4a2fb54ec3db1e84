/*
 * Loads, creates and updates rows of the clients table as Client objects. Each lookup comes in two
 * forms: one runs inside a caller's SqlTransaction and leaves committing to the caller, and a
 * wrapper opens its own connection from Settings.ConnectionString, calls it, and commits only on
 * success. Every method reports problems through the out error string instead of throwing,
 * returning null or false alongside it. Client details are stored as JSON made with
 * Formats.GetJSONSettings so the Client row constructor can read them back.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json;

namespace DRADELIN.Users
{
    public class ClientsFactory
    {
        /// <summary>
        /// Looks up one client by apiKey inside tran. Only the first row is read; no row gives null
        /// with an empty error, while a row that fails to load gives null with the Client's
        /// LoadingError.
        /// </summary>
        static public Client GetClient(SqlTransaction tran, string apiKey, out string error)
        {
            Client ret = null;
            error = "";
            try
            {
                SqlConnection conn = tran.Connection;
                SqlCommand cmd = new SqlCommand("select * from clients where apiKey = @apiKey", conn);
                cmd.Parameters.AddWithValue("@apiKey", apiKey);
                // The command must be bound to tran, because a connection with a pending
                // transaction refuses commands that are not enlisted in it.
                cmd.Transaction = tran;

                SqlDataReader reader = cmd.ExecuteReader();
                if (reader.HasRows == true)
                {
                    reader.Read();
                    ret = new Client(reader);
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
        /// Runs the transactional lookup on a fresh connection, committing when a client is
        /// returned and rolling back otherwise; connection failures come back as the error message.
        /// </summary>
        static public Client GetClient(string apiKey, out string error)
        {
            Client ret = null;
            error = "";
            try
            {
                using (SqlConnection conn = new SqlConnection(Settings.ConnectionString))
                {
                    conn.Open();
                    SqlTransaction tran = conn.BeginTransaction();

                    ret = GetClient(tran, apiKey, out error);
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
        /// Same as the apiKey lookup but keyed on id; CreateClient relies on it to read back a row
        /// it inserted in the same, still uncommitted transaction.
        /// </summary>
        static public Client GetClient(SqlTransaction tran, long id, out string error)
        {
            Client ret = null;
            error = "";
            try
            {
                SqlConnection conn = tran.Connection;
                SqlCommand cmd = new SqlCommand("select * from clients where id = @id", conn);
                cmd.Parameters.AddWithValue("@id", id);
                cmd.Transaction = tran;

                SqlDataReader reader = cmd.ExecuteReader();
                if (reader.HasRows == true)
                {
                    reader.Read();
                    ret = new Client(reader);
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
        /// Self-contained id lookup with the same commit-on-found rule as the apiKey wrapper.
        /// </summary>
        static public Client GetClient(long id, out string error)
        {
            Client ret = null;
            error = "";
            try
            {
                using (SqlConnection conn = new SqlConnection(Settings.ConnectionString))
                {
                    conn.Open();
                    SqlTransaction tran = conn.BeginTransaction();

                    ret = GetClient(tran, id, out error);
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
        /// A null clientInfo returns false with an empty error and opens no connection; otherwise
        /// the transactional update decides whether to commit.
        /// </summary>
        static public bool UpdateClientInfo(long id, ClientInfo clientInfo, out string error)
        {
            bool ret = false;
            error = "";
            if (clientInfo != null)
            {
                try
                {
                    using (SqlConnection conn = new SqlConnection(Settings.ConnectionString))
                    {
                        conn.Open();
                        SqlTransaction tran = conn.BeginTransaction();

                        ret = UpdateClientInfo(tran, id, clientInfo, out error);
                        if (ret == true)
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
            }

            return ret;
        }

        /// <summary>
        /// Replaces only the clientInfo JSON of the row with this id, and zero affected rows mean
        /// no such id and yield "object not found". The details must match the row's clientType,
        /// because the row constructor deserializes the column as LegalInfo or PersonInfo by that
        /// value.
        /// </summary>
        static public bool UpdateClientInfo(SqlTransaction tran, long id, ClientInfo clientInfo, out string error)
        {
            bool ret = false;
            error = "";
            if (clientInfo != null)
            {
                try
                {
                    SqlConnection conn = tran.Connection;
                    string sql = "update clients set clientInfo = @clientInfo where id = @id";
                    string subjExt = JsonConvert.SerializeObject(clientInfo, Formats.GetJSONSettings());
                    SqlCommand cmd = new SqlCommand(sql, conn);
                    cmd.Transaction = tran;
                    cmd.Parameters.AddWithValue("@id", id);
                    cmd.Parameters.AddWithValue("@clientInfo", subjExt);

                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        ret = true;
                    }
                    else
                    {
                        error = "object not found";
                    }
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
            }
            return ret;
        }

        /// <summary>
        /// Inserts a row with a fresh random Guid as signKey and the given clientType, then reads
        /// back the new identity and loads the full Client through GetClient in the same
        /// transaction. A missing identity value returns null with an empty error; the caller must
        /// commit tran for the row to persist.
        /// </summary>
        static public Client CreateClient(SqlTransaction tran, ClientTypes clientType, out string error)
        {
            Client ret = null;
            error = "";
            try
            {
                SqlConnection conn = tran.Connection;
                string sql = "insert into clients (signKey, clientType) values (@signKey, @clientType); select @@IDENTITY;";
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.Transaction = tran;

                cmd.Parameters.AddWithValue("@signKey", Guid.NewGuid().ToString());
                cmd.Parameters.AddWithValue("@clientType", (int)clientType);

                object newId = cmd.ExecuteScalar();
                // ExecuteScalar gives null when no row comes back and DBNull when the identity is
                // NULL; both skip the read-back.
                if ((newId != null) && (newId is DBNull == false))
                {
                    long id = Convert.ToInt64(newId);
                    ret = GetClient(tran, id, out error);
                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// Writes signKey, tarifCode and partnerId for client.Id on its own connection without a
        /// transaction; apiKey and clientType are not written. A null client returns false with an
        /// empty error.
        /// </summary>
        static public bool UpdateClient(Client client, out string error)
        {
            bool ret = false;
            error = "";

            if (client != null)
            {
                try
                {
                    using (SqlConnection conn = new SqlConnection(Settings.ConnectionString))
                    {
                        conn.Open();

                        string sql = "update clients set signKey = @signKey, tarifCode = @tarifCode, partnerId = @partnerId";
                        string subjExt = "";
                        // The clientInfo column is set only when ClientInfo is present, so a null
                        // ClientInfo leaves the stored JSON unchanged instead of clearing it.
                        if (client.ClientInfo != null)
                        {
                            subjExt = JsonConvert.SerializeObject(client.ClientInfo, Formats.GetJSONSettings());
                            sql += ", clientInfo = @clientInfo";
                        }
                        sql += " where id = @id";

                        SqlCommand cmd = new SqlCommand(sql, conn);
                        cmd.Parameters.AddWithValue("@id", client.Id);
                        cmd.Parameters.AddWithValue("@signKey", client.SignKey);
                        cmd.Parameters.AddWithValue("@tarifCode", client.TarifCode);
                        cmd.Parameters.AddWithValue("@partnerId", client.PartnerId);
                        if (client.ClientInfo != null)
                        {
                            cmd.Parameters.AddWithValue("@clientInfo", subjExt);
                        }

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
            }
            return ret;
        }
    }
}
