/*
 * Keeps configuration values from the dbInfo table in a static in-memory dictionary, exposes reads
 * and writes over it, and holds the startup routines. Init must run first. LoadConfigKeys replaces
 * the dictionary with every dbInfo row, keyed as group, underscore, key. Each known setting is
 * then copied into a field of Config, and a missing setting is written to the database with its
 * default. Get and Set work on the "AZ" group only, and Set writes the database and the dictionary
 * together. InitDataBase is a separate startup step that waits for the catalog cache and registers
 * the task tables in a fixed order.
 */
using OBBELOR.Libs.Services.Tasks;
using Tortalor.Aquilon2.Core;
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using static Tortalor.Aquilon2.Core.Constants;
using DRADELIN.Base.Common.Utils;

namespace DRADELIN.Base.ConfigurationManagment
{
    /// <summary>
    /// Управление конфигурацией (через db config keys)
    /// </summary>
    public class ConfigurationManager
    {
        /// <summary>
        /// Shared cache for all callers, with keys such as "AZ_saveDocType". LoadConfigKeys swaps
        /// in a new instance, so a reference taken before a reload does not see the reloaded
        /// values.
        /// </summary>
        public static Dictionary<string, string> DbInfoKeys = new Dictionary<string, string>();

        #region SetConfigurationValue

        /// <summary>
        /// Сохранение настройки (переменной конфигурации)
        /// </summary>
        /// <param name="paramName">Имя переменной конфигурации</param>
        /// <param name="value">Значение</param>
        /// <param name="transaction">Транзакция</param>
        public static void SetConfigurationValue(string paramName, string value, IDbTransaction transaction = null)
        {
            // The database is written first; if SetValue throws, the cache below is left
            // unchanged.
            DbInfo.SetValue("AZ", paramName, value, transaction);
            // Updating the cache as well lets GetConfigurationValue return the new value without a
            // reload.
            DbInfoKeys["AZ_" + paramName] = value;
        }

        #endregion

        #region GetConfigurationValue

        /// <summary>
        /// Возвращает значение конфигурации (переменной).
        /// </summary>
        /// <param name="paramName">Имя переменной конфигурации</param>
        /// <returns>Значение переменной конфигурации</returns>
        /// <remarks>Данные в словарь переменных конфигурации загружают методы <see cref="InitDataBase"/>, <see cref="Init(out string)"/></remarks>
        public static string GetConfigurationValue(string paramName)
        {
            // Returns null for a name that was never loaded or set. Values loaded from the table
            // come from ToString and are never null, so null here means absent unless Set stored a
            // null.
            if (!DbInfoKeys.ContainsKey("AZ_" + paramName))
                return null;

            return DbInfoKeys["AZ_" + paramName];
        }

        #endregion

        #region InitDataBase

        /// <summary>
        /// Инициализация
        /// </summary>
        public static bool InitDataBase()
        {
            // Синхронизируем данные справочников
            CatalogsCache.IsActual = false;
            // The flag is set false and then polled every 100 ms, which blocks this thread until
            // other code marks the cache current again; the loop has no other exit.
            while (!CatalogsCache.IsActual)
            {
                System.Threading.Thread.Sleep(100);
            }

            // Настройка фабрики задач
            Settings.Init(BaseInfo.ConfigSettings.ConnectionString, new Guid("3b420a2e-67c4-40ee-bbb3-7675d8ffb9e3"));
            bool res = false;
            // The null cast picks the string overload. Each later Init runs only if all earlier
            // ones returned true, so the first failure skips the rest and becomes the result.
            res = OBBELOR.Libs.Services.Tasks.TaskFactory.Init((string)null);
            if (res)
                res = OBBELOR.Libs.Services.Tasks.TaskFactory.Init("sms_tasks");

            if (res)
                res = OBBELOR.Libs.Services.Tasks.TaskFactory.Init(DRADELIN.Base.Operations.Config.OperaitionsTableName);

            if (res)
                res = OBBELOR.Libs.Services.Tasks.TaskFactory.Init("pay_orders");

            if (res)
                res = OBBELOR.Libs.Services.Tasks.TaskFactory.Init("Notifications");

            if (res)
                res = OBBELOR.Libs.Services.Tasks.TaskFactory.Init("Blobs");

            if (res)
                res = OBBELOR.Libs.Services.Tasks.TaskFactory.Init("CommonCheck");

            if (res)
                res = OBBELOR.Libs.Services.Tasks.TaskFactory.Init("object_events");

            if (res)
                res = OBBELOR.Libs.Services.Tasks.TaskFactory.Init(DRADELIN.Base.CashExchange.Config.TableName);

            if (res)
                res = OBBELOR.Libs.Services.Tasks.TaskFactory.Init(DRADELIN.Base.OperationsExchange.Config.TableName);

            if (res)
                res = OBBELOR.Libs.Services.Tasks.TaskFactory.Init(DRADELIN.Base.AutoDamages.AutoDamagesConfig.TableName);

            if (res)
                res = OBBELOR.Libs.Services.Tasks.TaskFactory.Init(DRADELIN.Base.Auto.Equipment.Config.TableName);

            // True only when every table in the chain initialized.
            return res;
        }
        #endregion

        #region Init

        #region LoadConfigKeys

        /// <summary>
        /// Загружает данные из DbInfo о конфигурации в словарь настроек конфигурации 
        /// </summary>
        /// <param name="error">Текст сообщения об ошибке</param>
        /// <returns>True, если загрузка прошла успешно, иначе False</returns>
        protected static bool LoadConfigKeys(out string error)
        {
            error = "";
            bool res = false;

            // A new dictionary is created before the query, so after a failure the cache is empty
            // or holds only the rows read before the error.
            DbInfoKeys = new Dictionary<string, string>();


            try
            {
                using (SqlConnection con = new SqlConnection(BaseInfo.ConfigSettings.ConnectionString))
                {
                    con.Open();

                    var sqlCommand = new SqlCommand("select * from dbInfo", con);

                    SqlDataReader rdr = sqlCommand.ExecuteReader();
                    if (rdr.HasRows)
                    {
                        while (rdr.Read())
                        {
                            // Example: _Group "AZ" and _Key "programmTitle" give
                            // "AZ_programmTitle", the form GetConfigurationValue looks up. A NULL
                            // column becomes an empty string through DBNull.ToString.
                            string key = rdr["_Group"].ToString() + "_" + rdr["_Key"].ToString();
                            // Duplicate keys do not throw; the row read last wins.
                            if (!DbInfoKeys.ContainsKey(key))
                                DbInfoKeys.Add(key, rdr["_Value"].ToString());
                            else
                                DbInfoKeys[key] = rdr["_Value"].ToString();
                        }
                    }
                    rdr.Close();
                    con.Close();
                    // Reached only after every row was read. An exception in open, query or read
                    // goes to the catch and returns its message.
                    res = true;
                }
            }
            catch (Exception ex)
            {
                res = false;
                error = ex.Message;
            }

            return res;
        }
        #endregion

        #region InitConfigurationValue
        /// <summary>
        /// Инициализирует значение настроек конфигурации по имени параметра (при необходимости добавит в БД, если значение отсутствует).
        /// </summary>
        /// <param name="paramName">Имя параметра</param>
        /// <param name="container">Ссылка на результирующее значение настроек конфигурации</param>
        /// <param name="defaultValue">Значение по умолчанию</param>
        /// <param name="exception">Сообщение об ошибке (исключения)</param>
        /// <returns>True, если операция выполнена успешно, иначе - false</returns>
        public static bool InitConfigurationValue(string paramName, out string container, string defaultValue, out string exception)
        {
            exception = "";
            // The out value is assigned up front, so it holds the default even when the method
            // fails.
            container = defaultValue;

            string val = "";
            bool res = false;

            try
            {
                // Looks only in the cache, so the keys must have been loaded first.
                val = DbInfoKeys.ContainsKey("AZ_" + paramName) ? DbInfoKeys["AZ_" + paramName] : null;
                if (val == null)
                {
                    val = defaultValue;
                    // A missing setting is saved to the database with its default. The cache is
                    // not updated, so GetConfigurationValue returns null for it until the next
                    // load.
                    DbInfo.AddValue("AZ", paramName, defaultValue);
                }

                res = true;
            }
            catch (Exception ex)
            {
                // The message is the parameter name, then " init fail: ", then the exception text.
                // In this case container keeps the default.
                exception = paramName + " init fail: " + ex.Message;
            }

            if (res)
                container = val;

            return res;
        }

        /// <summary>
        /// Инициализирует значение настроек конфигурации по имени параметра (при необходимости добавит в БД, если значение отсутствует).
        /// </summary>
        /// <param name="paramName">Имя параметра</param>
        /// <param name="container">Ссылка на результирующее значение настроек конфигурации</param>
        /// <param name="defaultValue">Значение по умолчанию</param>
        /// <returns>Сообщение об ошибке (исключения), если операция выполнена успешно, иначе - пустая строка</returns>
        public static string InitConfigurationValue(string paramName, out string container, string defaultValue)
        {
            var exception = "";

            // Returns the error text on failure and an empty string on success, so callers test
            // the result with string.IsNullOrEmpty.
            if (!InitConfigurationValue(paramName, out container, defaultValue, out exception))
                return exception;

            return "";
        }
        #endregion
        /// <summary>
        /// Инициализация настроек
        /// </summary>
        /// <param name="error">Текст сообщения об ошибке</param>
        /// <returns>True, если операция выполнена успешно, иначе - false</returns>
        public static bool Init(out string error)
        {
            error = "";
            // When loading fails, error is made non-empty, using a fixed text if the exception had
            // no message. The return below therefore yields false, and no setting is initialized.
            if (!LoadConfigKeys(out error))
            {
                if (string.IsNullOrEmpty(error))
                {
                    error = "LoadConfigKeys untyped error";
                }
                return string.IsNullOrEmpty(error);
            }


            var exception = "";

            // Each setting is tried even if earlier ones failed, and each failure adds its message
            // as one line to error. The out targets are static fields of Config, filled directly.
            if (!InitConfigurationValue("AdminMessage", out Config.AdminMessage, "", out exception))
                error += exception + Environment.NewLine;
            if (!InitConfigurationValue("saveDocType", out Config.SaveDocType, "0", out exception))
                error += exception + Environment.NewLine;
            if (!InitConfigurationValue("saveDocsReadOnlyMode", out Config.SaveDocsReadOnlyMode, "0", out exception))
                error += exception + Environment.NewLine;
            if (!InitConfigurationValue("openDocumentType", out Config.OpenDocumentType, "0", out exception))
                error += exception + Environment.NewLine;
            if (!InitConfigurationValue("printSummSeparator", out Config.PrintSummSeparator, ".", out exception))
                error += exception + Environment.NewLine;
            if (!InitConfigurationValue("editSummSeparator", out Config.EditSummSeparator, " ", out exception))
                error += exception + Environment.NewLine;
            if (!InitConfigurationValue("showConfigButton", out Config.ShowConfigButton, "0", out exception))
                error += exception + Environment.NewLine;
            if (!InitConfigurationValue("programmTitle", out Config.ProgrammTitle, "", out exception))
                error += exception + Environment.NewLine;

            // These three go through Config.InitConfigurationValue rather than this class's
            // method, and they fill fields of Config.Modules.
            if (!Config.InitConfigurationValue("modules_Export_Enable", out Config.Modules.Modules_Export_Enable, "0", out exception))
                error += exception + Environment.NewLine;

            if (!Config.InitConfigurationValue("modules_Export_Key", out Config.Modules.Modules_Export_Key, "0", out exception))
                error += exception + Environment.NewLine;

            if (!Config.InitConfigurationValue("modules_WEB_Enable", out Config.Modules.Modules_WEB_Enable, "0", out exception))
                error += exception + Environment.NewLine;

            // True only when no step added text to error.
            return string.IsNullOrEmpty(error);
        }

        #endregion
    }
}
