/*
 * Gathers diagnostic facts about the host and its database, and handles login by user name and
 * password. Check calls each private probe in turn: it counts rows in the database, reads the
 * registration server address and key from system settings, asks the registration server for this
 * host's external IP, and reads the motherboard serial through WMI. It adds one "name: value" line
 * per probe. The server address and IP are shown in full, while the key and serial are reduced to
 * ok or empty.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Net;

namespace DRADELIN.Api
{
    public class Common
    {
        /// <summary>
        /// получить url регистрационного сервера из системных настроек
        /// </summary>
        private string GetRegServerUrl()
        {
            string server = DbInfo.GetValue("AZ", "regServer");
            // A null setting is turned into "", so callers only ever test for an empty string.
            if (string.IsNullOrEmpty(server))
                server = "";
            return server;
        }

        /// <summary>
        /// получить ключ на сервере регистрации из системных настроек
        /// </summary>
        private string GetRegKey()
        {
            string key = DbInfo.GetValue("AZ", "regKey");
            // A null setting is turned into "" in the same way as the server address.
            if (string.IsNullOrEmpty(key))
                key = "";
            return key;
        }

        private string GetIpString()
        {
            var tempServerAddress = GetRegServerUrl();
            IPAddress clientIP;
            // The setting is used as a plain prefix, so it must end with a separator for
            // "func.aspx" to join correctly. Any reply that does not parse as an IP, including an
            // empty one, leaves clientIP null.
            if (!IPAddress.TryParse(WelneLin.Libs.HttpEngine.GetData(tempServerAddress + "func.aspx?func=ip", null, null, 2000), out clientIP))
                clientIP = null;
            if (clientIP == null)
            {
                return "0.0.0.0";
            }
            return clientIP.ToString();
        }

        /// <summary>
        /// получить серийный номер материнской платы сервера
        /// </summary>
        private string GetSerialNumber()
        {
            string serial = "";
            try
            {
                System.Management.ManagementObjectSearcher bios = new System.Management.ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard");
                foreach (System.Management.ManagementObject queryObj in bios.Get())
                {
                    foreach (System.Management.PropertyData pro in queryObj.Properties)
                    {
                        // Each property overwrites serial, so if several boards or properties are
                        // returned, only the last value is kept.
                        serial = pro.Value.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
                // Any WMI failure gives "error-serial", and no value gives "empty-serial", so
                // these two cases stay distinct from a real serial.
                serial = "error-serial";
            }
            if (string.IsNullOrEmpty(serial))
                serial = "empty-serial";
            return serial;
        }

        /// <summary>
        /// Returns true only when items_1 holds at least one row with an id, so a reachable but
        /// empty table reports false.
        /// </summary>
        private bool CheckBaseConnection()
        {
            //пытаемся получить данные
            if (OBBELOR.Libs.DB.Exec.ExecuteScalar(BaseInfo.ConfigSettings.ConnectionString, "select count(id) from items_1") <= 0) //если менее или равно 0
            {
                return false;
            }
            return true;
        }

        public string Check()
        {
            // Each line ends with "\r\n"; for example, output might begin "database connection:
            // true\r\nregserver: empty\r\n".
            var str = "database connection: "+ (CheckBaseConnection()?"true":"false") +"\r\n";

            var item = GetRegServerUrl();
            if (!string.IsNullOrEmpty(item))
                str += "regserver: " + item + "\r\n";
            else
                str += "regserver: empty\r\n";

            item = GetRegKey();
            if (!string.IsNullOrEmpty(item))
                str += "regkey: ok\r\n";
            else
                str += "regkey: empty\r\n";

            item = GetIpString();
            if (!string.IsNullOrEmpty(item) && item != "0.0.0.0")
                str += "server ip: " + item + "\r\n";
            else
                str += "server ip: fail\r\n";

            item = GetSerialNumber();
            if (!string.IsNullOrEmpty(item))
                str += "serial number: ok\r\n";
            else
                str += "serial number: empty\r\n";
            
            return str;
        }

        /// <summary>
        /// получить имя сервера БД и имя базы данных из подключения к БД приложения
        /// </summary>
        /// <param name="dbServerName">имя сервера</param>
        /// <param name="dbBaseName">имя базы данных</param>
        public void GetDbServerInfo(out string dbServerName, out string dbBaseName)
        {
            // Both out values start empty before the connection string is read.
            dbServerName = "";
            dbBaseName = "";
            //получаем строку подключения
            using (var oCon = new SqlConnection(BaseInfo.ConfigSettings.ConnectionString))
            {
                //определяем имя сервера и базы данных
                dbServerName = oCon.DataSource;
                // SqlConnection reads DataSource and Database from the connection string without
                // opening a connection; the using block then disposes it.
                dbBaseName = oCon.Database;
            }

        }


        /// <summary>
        /// вход пользователя по логину и паролю: отметка времени входа и его UID, пустая строка при неверных данных
        /// </summary>
        public string Login(string login, string password, System.Data.IDbTransaction transaction)
        {
            var user = User.GetUser(login, password);
            if (user == null)
                return "";
            // The login time uses local server time and is saved through Update before the UID is
            // returned.
            user.LastLoggined = DateTime.Now;
            user.Update();
            return user.UID.ToString();
        }

    }
}
