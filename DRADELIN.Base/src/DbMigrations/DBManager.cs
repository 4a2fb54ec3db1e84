/*
 * Runs numbered SQL migration scripts against a database and prepares the catalog cache and task
 * tables the rest of the program relies on. One shared DbManager comes from Instance, and Init
 * must be called with a connection string and a log callback before anything that logs.
 * CheckDbVersion reads the stored database version and collects the files named like 12.sql in a
 * scripts folder. It sorts them by number and passes each one newer than the stored version to
 * ApplyScript, saving the version after every success and stopping at the first failure.
 * ApplyScript reads each line by its prefix and then runs raw SQL, inserts catalog items, adds
 * properties or calls a named function.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Tortalor.Aquilon2.Core;
using System.IO;
using System.Text;
using OBBELOR.Libs.DB;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Common.Utils.Delegates;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.DBMigrations;
using DRADELIN.Base.Operations;
using DRADELIN.Base.CashExchange;
using DRADELIN.Base.OperationsExchange;
using DRADELIN.Base.AutoDamages;
using DRADELIN.Base.Auto.Equipment;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Chat;
using DRADELIN.Base.Telephony.CallTraking;
using DRADELIN.Base.PaymentOrders;


namespace DRADELIN.Base.DbMigrations
{
    /// <summary>
    /// A process-wide migration runner reached through Instance; the private constructor keeps
    /// other code from making a second one.
    /// </summary>
    public class DbManager
    {
        #region  instance
        /// <summary>
        /// Holds the single instance; it stays null until Instance is first read.
        /// </summary>
        private static DbManager _instance;
        public static DbManager Instance
        {
            get
            {
                // The instance is created lazily on first access and then reused for every later
                // call.
                if (_instance == null)
                    _instance = new DbManager();

                return _instance;
            }
        }

        #endregion

        //=========================
        private DbManager()
        {
        }
        //=========================

        private string ConnectionString { get; set; }
        /// <summary>
        /// The log callback is used by the file-based ApplyScript and by CheckDbVersion to report
        /// failures; Init assigns it only after the connection check passes.
        /// </summary>
        private Action<string> AddLog { get; set; }

        //=========================

        public void Init(string connectionString, Action<string> addLog)
        {
            // ConnectionString must be set before CheckBaseConnection runs, because that check
            // reads it.
            ConnectionString = connectionString;
            // When the check fails the exception leaves ConnectionString set but AddLog
            // unassigned, so the manager should not be used after a failed Init.
            if (!CheckBaseConnection())
                throw new InvalidInitializationException("DbManager", "");
            AddLog = addLog;
        }

        private bool CheckBaseConnection()
        {
            // The check passes only when items_1 holds at least one row, so a reachable database
            // with an empty items_1 table still fails Init.
            return Exec.ExecuteScalar(ConnectionString, "select count(1) from items_1") > 0;
        }

        //=========================

        public bool InitCoreCache(out string error)
        {
            // error stays empty on success and also when the catalog settings check below fails.
            error = "";

            Exception exception;
            // The cache reset and the following read of IsActual both run inside the delegate, so
            // a failure in either is reported through the out exception and a false return.
            if (!ExceptionsEater.TryCallDefault(delegate
                                                      {
                                                          CatalogsCache.IsActual = false;
                                                          if (CatalogsCache.IsActual) { }
                                                      }, out exception))
            {
                // The exception may be null here, in which case only the fixed prefix goes into
                // error.
                error = "ошибка инициализации Core: " + (exception != null ? exception.Message : null);
                return false;
            }

            // A user or role catalog id of zero or less makes the method return false with an
            // empty error and leaves IsActual false.
            if (BaseInfo.ConfigSettings.UserCatalog <= 0 || BaseInfo.ConfigSettings.RoleCatalog <= 0)
            {
                return false;
            }

            // The cache is marked actual only after both the reset and the settings check have
            // passed.
            CatalogsCache.IsActual = true;
            return true;
        }

        //=========================

        public bool InitTaskTables(out string error)
        {
            // error stays empty when every table initialises.
            error = "";

            // Task settings take the connection string from BaseInfo.ConfigSettings rather than
            // the one passed to Init, together with a fixed identifier.
            OBBELOR.Libs.Services.Tasks.Settings.Init(BaseInfo.ConfigSettings.ConnectionString, new Guid("3B420A2E-67C4-40EE-BBB3-7675D8FFB9E3"));
            // The && chain stops at the first Init that returns false, so tables before it stay
            // initialised, the ones after it are never touched, and the error does not say which
            // table failed.
            if (OBBELOR.Libs.Services.Tasks.TaskFactory.Init(null) &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init("sms_tasks") &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init(Operations.Config.OperaitionsTableName) &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init("pay_orders") &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init("Notifications") &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init("Blobs") &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init("CommonCheck") &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init("object_events") &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init(CashExchange.Config.TableName) &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init(OperationsExchange.Config.TableName) &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init(AutoDamagesConfig.TableName) &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init(Auto.Equipment.Config.TableName) &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init("AutoStatistics") &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init(UserLogItemsFactory.TableName) &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init(ChatDialogsFactory.TableName) &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init(ChatMessagesFactory.TableName) &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init(CallTrakingMetaInfoFactory.TableName) &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init("request_state_log") &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init("warehouse_nomenclature") &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init("warehouse_documents") &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init("warehouse_documents_tablepart") &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init("warehouse_balance") &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init("kenejda_service") &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init("lombardContractHistory") &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init("dog_operation_bigData") &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init("request_bigData") &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init("contract_bigData") &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init("AccountsReceivable") &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init("call_analysis") &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init(PaymentOrderItem.TableName) &&
                OBBELOR.Libs.Services.Tasks.TaskFactory.Init("recording_action")
                )
                return true;

            // One generic message covers a failure at any position in the chain.
            error = "ошибка инциализации системных таблицы";
            return false;
        }

        #region ApplyScript

        /// <summary>
        /// Runs a migration script held as lines in list order; each line is picked by its prefix
        /// (script:, scriptstart:/scriptend:, insertitem:, changepropertytype:,
        /// insertitemifnotexist:, addproperty:, execfunc:) and lines with any other prefix are
        /// ignored. Number parsing throws on bad input, and that exception leaves this method.
        /// </summary>
        public bool ApplyScript(List<string> lines, string sqlfilename, out string error)
        {
            var result = true;
            error = "";

            // The function runner is told the script's file name without the extension, so
            // "12.sql" becomes "12"; Replace removes every ".sql" in the name, not only the last
            // one.
            var execFunc = new DbManagerExecFunc() {SqlFilename = sqlfilename.Replace(".sql", "")};

            // i is also moved forward inside the scriptstart branch, so a multi-line block is
            // consumed in one pass.
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i];

                // Lines holding only whitespace are skipped as well as empty ones.
                if (line.Trim() == "")
                    continue;
                
                if (line.StartsWith("script:"))
                {
                    // Replace removes every "script:" in the line, not only the prefix;
                    // "script:update t set a = 1" runs "update t set a = 1".
                    result = Exec.ExecuteNoQuery(BaseInfo.ConfigSettings.ConnectionString, line.Replace("script:", ""));
                    if (!result)
                        error = "exec sql file fail: exec script fail; line = " + line;
                }
                else if (line.StartsWith("scriptstart:"))
                {
                    // Text after the tag on the opening line becomes the first line of the SQL
                    // batch.
                    string multyline = line.Replace("scriptstart:", "");
                    int nScriptEnd = -1;
                    // The first later line that starts with "scriptend:" closes the block; nested
                    // blocks are not recognised.
                    for (int j = i + 1; j < lines.Count; j++)
                        if (lines[j].StartsWith("scriptend:"))
                        {
                            nScriptEnd = j;
                            break; 
                        }

                    if (nScriptEnd < 0)
                    {
                        result = false;
                        error = "exec sql file fail: the `scriptstart:` tag is missing a corresponding `scriptend:` tag.";
                    }
                    else
                    {
                        // The lines between the tags are joined with CRLF, and any text on the
                        // scriptend line is dropped; "scriptstart:create proc p as", "select 1",
                        // "scriptend:" yields "create proc p as\r\nselect 1".
                        for (int j = i+1; j < nScriptEnd; j++)
                        {
                            multyline += "\r\n"+lines[j];
                        }

                        result = Exec.ExecuteNoQuery(BaseInfo.ConfigSettings.ConnectionString, multyline);
                        if (!result)
                            error = "exec sql file fail: exec script fail; multyline = " + multyline;
                    }
                    // This skips past the closing tag. With no closing tag i becomes -1, but
                    // result is already false, so the loop ends at the check below before i is
                    // used.
                    i = nScriptEnd;
                }
                else if (line.StartsWith("insertitem:"))
                {
                    line = line.Replace("insertitem:", "");

                    // RemoveEmptyEntries drops empty fields, so "3;0;Title;alias;1" gives five
                    // parts, while "3;;Title;alias;1" gives four and is rejected as a format
                    // failure.
                    string[] parts = line.Split(new [] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 5)
                    {
                        var catalogId = Convert.ToInt32(parts[0]);
                        var groupId = Convert.ToInt32(parts[1]);
                        // A negative group id is treated the same as 0, which means no group.
                        if (groupId <= 0)
                            groupId = 0;
                        var title = parts[2].Trim();
                        var alias = parts[3].Trim();
                        // Only the exact text "1" marks the item as system; any other value means
                        // false.
                        var isSystem = parts[4].Trim() == "1";

                        Group group = null;
                        // The group is looked up by ID only when a positive id was given; group id
                        // 0 skips the lookup.
                        if (groupId > 0)
                            group =
                                new Query(BaseInfo.ConfigSettings.DefaultLanguage, catalogId).Condition(
                                    DbItemField.ID, groupId).QueryGroup();

                        if (group != null || groupId == 0)
                        {
                            var item =
                                new Query(BaseInfo.ConfigSettings.DefaultLanguage, catalogId).Condition(
                                    DbItemField.Alias, alias).QueryItem();

                            // Under insertitem an item whose alias already exists in the catalog
                            // is an error, and it stops the script.
                            if (item == null)
                            {
                                // InsertIdentity's result is cast to bool to decide success; a
                                // failed insert fills error.
                                result = (bool)new Item(BaseInfo.ConfigSettings.DefaultLanguage, catalogId)
                                {
                                    Title = title,
                                    Alias = alias,
                                    GroupId = groupId,
                                    IsSystem = isSystem,
                                }.InsertIdentity();

                                if (!result)
                                    error = "exec sql file fail: insert item fail; line = " + line;
                            }
                            else
                            {
                                result = false;
                                error = "exec sql file fail: item already exists; line = " + line;
                            }
                        }
                        else
                        {
                            result = false;
                            error = "exec sql file fail: group not found; line = " + line;
                        }
                    }
                    else
                    {
                        result = false;
                        error = "exec sql file fail:insertitem line format fail; line = " + line;
                    }
                }
                else if (line.StartsWith("changepropertytype:"))
                {
                    line = line.Replace("changepropertytype:", "");

                    string[] parts = line.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 3)
                    {
                        var catalogId = Convert.ToInt32(parts[0]);
                        var alias = parts[1].Trim();
                        var newValue = Convert.ToInt64(parts[2]);
                    }
                }
                else if (line.StartsWith("insertitemifnotexist:"))
                {
                    // Same line format and checks as insertitem; the only difference is how an
                    // existing alias is handled.
                    line = line.Replace("insertitemifnotexist:", "");

                    string[] parts = line.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 5)
                    {

                        var catalogId = Convert.ToInt32(parts[0]);
                        var groupId = Convert.ToInt32(parts[1]);
                        if (groupId <= 0)
                            groupId = 0;
                        var title = parts[2].Trim();
                        var alias = parts[3].Trim();
                        var isSystem = parts[4].Trim() == "1";

                        Group group = null;

                        if (groupId > 0)
                            group =
                                new Query(BaseInfo.ConfigSettings.DefaultLanguage, catalogId).Condition(
                                    DbItemField.ID, groupId).QueryGroup();

                        if (group != null || groupId == 0)
                        {
                            var item =
                                new Query(BaseInfo.ConfigSettings.DefaultLanguage, catalogId).Condition(
                                    DbItemField.Alias, alias).QueryItem();

                            if (item == null)
                            {
                                result = (bool)new Item(BaseInfo.ConfigSettings.DefaultLanguage, catalogId)
                                {
                                    Title = title,
                                    Alias = alias,
                                    GroupId = groupId,
                                    IsSystem = isSystem,
                                }.InsertIdentity();

                                if (!result)
                                    error = "exec sql file fail: insert item fail; line = " + line;
                            }
                            else
                            {
                                // An existing alias counts as success, and the stored item is left
                                // unchanged even if title, group or system flag differ.
                                result = true;
                            }
                        }
                        else
                        {
                            result = false;
                            error = "exec sql file fail: group not found; line = " + line;
                        }
                    }
                    else
                    {
                        result = false;
                        // The format error text names insertitem even though the line used
                        // insertitemifnotexist.
                        error = "exec sql file fail:insertitem line format fail; line = " + line;
                    }
                }
                else if (line.StartsWith("addproperty:"))
                {
                    line = line.Replace("addproperty:", "");

                    // Format is catalogId;propertiesGroupId;title;alias;type, then optional
                    // isGroup and default value; title and alias are not trimmed here, unlike the
                    // insertitem branches.
                    string[] parts = line.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length >= 5)
                    {
                        var catalogId = Convert.ToInt64(parts[0]);
                        var propertiesGroupId = Convert.ToInt64(parts[1]);
                        var title = parts[2];
                        var alias = parts[3];
                        var type = Convert.ToInt64(parts[4]);
                        var isGroup = false;

                        if (parts.Length > 5)
                        {
                            // isGroup is true only for the exact text "1".
                            isGroup = parts[5] == "1";
                        }

                        var defValue = "";
                        if (parts.Length > 6)
                        {
                            defValue = parts[6];
                        }

                        bool isNotExistInDB = true;
                        // The alias is first checked directly in the properties_<catalogId> table;
                        // the catalog id has already been parsed as a number, and the alias is
                        // passed as an SQL parameter.
                        using (var conn = new SqlConnection(BaseInfo.ConfigSettings.ConnectionString))
                        {
                            conn.Open();
                            SqlCommand cmd = new SqlCommand("select id from properties_" + catalogId + " where alias = @alias", conn);
                            cmd.Parameters.AddWithValue("@alias", alias);
                            var reader = cmd.ExecuteReader();
                            // Any matching row means the property exists, which makes the line a
                            // success without any insert.
                            if (reader.HasRows)
                            {
                                isNotExistInDB = false;
                            }
                            conn.Close();
                        }

                        if (isNotExistInDB)
                        {
                            Property property = null;
                            // The numeric type is mapped to a property class; a number with no
                            // case leaves property null and fails the line as an invalid type.
                            switch ((PropertyType)type)
                            {
                                case PropertyType.IntegerProperty:
                                    property = new IntegerProperty();
                                    // Only integer, string and boolean properties take the default
                                    // value; for the other types a seventh field is read but not
                                    // used.
                                    if (!string.IsNullOrEmpty(defValue))
                                        property.ObjectValue = CommonTools.GetLong(defValue);
                                    break;
                                case PropertyType.StringProperty:
                                    property = new StringProperty();
                                    ((StringProperty)property)._systemColumnType = "varchar(8000)"; // начиная с 4.7.08 строки, по возможности, запихиваются в колонку типа varchar(8000)
                                    if (!string.IsNullOrEmpty(defValue))
                                        property.ObjectValue = defValue;
                                    break;
                                case PropertyType.TextProperty:
                                    property = new TextProperty();
                                    break;
                                case PropertyType.DoubleProperty:
                                    property = new DoubleProperty();
                                    break;
                                case PropertyType.BooleanProperty:
                                    property = new BooleanProperty();
                                    if (!string.IsNullOrEmpty(defValue))
                                        property.ObjectValue = CommonTools.GetBool(defValue);
                                    break;
                                case PropertyType.DateProperty:
                                    property = new DateProperty();
                                    break;
                                case PropertyType.DateTimeProperty:
                                    property = new DateTimeProperty();
                                    break;
                                case PropertyType.DecimalProperty:
                                    property = new DecimalProperty();
                                    break;
                                case PropertyType.UIDProperty:
                                    property = new UIDProperty();
                                    break;
                            }

                            if (property != null)
                            {
                                property.CatalogId = catalogId;
                                property.PropertiesGroupId = propertiesGroupId;
                                property.CurrentLanguage = BaseInfo.ConfigSettings.DefaultLanguage;
                                property.Ptype = (PropertyType) type;
                                // Properties added by scripts always get the same flags: global,
                                // not system, not main, not multilingual and not required.
                                property.IsGlobal = true;
                                property.IsGroup = isGroup;
                                property.IsSystem = false;
                                property.IsMain = false;
                                property.IsLingual = false;
                                property.IsRequired = false;
                                property.Title = title;
                                property.Alias = alias;
                                // Author id 1 is recorded as the last change author for every
                                // property added this way.
                                property.LastChangeAuthorId = 1;

                                // A second existence check looks at the cached catalog for the
                                // default language, which can differ from the database table
                                // checked above.
                                var props = Tortalor.Aquilon2.Core.CatalogsCache.Catalogs[BaseInfo.ConfigSettings.DefaultLanguage.ID][catalogId].AliasProperties;
                                if (!props.ContainsKey(alias))
                                {           
                                    // The inserted property comes back from InsertIdentity; a null
                                    // result is treated as a failed insert.
                                    property = (Property) property.InsertIdentity();

                                    if (property != null)
                                        result = true;
                                    else
                                    {
                                        result = false;
                                        error = "exec sql file fail: add property fail; line = " + line;
                                    }
                                }
                                else
                                {
                                    // An alias already in the cache counts as success without
                                    // inserting anything.
                                    result = true;
                                }
                            }
                            else
                            {
                                result = false;
                                error = "exec sql file fail: invalid property type; line = " + line;
                            }
                        }
                        else
                        {
                            result = true;
                        }
                    }
                    else
                    {
                        result = false;
                        error = "exec sql file fail:addproperty line format fail; line = " + line;
                    }
                }
                else if (line.StartsWith("execfunc:"))
                {
                    // The function name is the rest of the line, trimmed; one runner instance
                    // serves every execfunc line of the script.
                    var exfuncname = line.Replace("execfunc:", "").Trim();
                    Exception exExecFunc;
                    result = execFunc.TryExecuteFunction(exfuncname, out exExecFunc);

                    // On failure the message, exception text and stack trace are combined into
                    // error.
                    if (!result)
                        error = @"exec sql file fail: exec func fail; func = " + exfuncname
                            + ".\nerror = " + exExecFunc.Message
                            + "\nstacktrace = " + exExecFunc.StackTrace;
                }

                // The first failing line stops the script. After that, result and error describe
                // that line, and the lines after it are never run.
                if (!result)
                    break;
            }

            return result;
        }

        /// <summary>
        /// Loads a script file and runs it through the list-based ApplyScript, logging any error it
        /// returns.
        /// </summary>
        private bool ApplyScript(FileInfo fi, out string error)
        {
            var result = true;
            error = "";
            // A null file is rejected before anything is read.
            if (fi == null)
                throw new ArgumentNullException("fi");

            // The file is read as text with Windows code page 1251.
            var fileReader = new StreamReader(fi.FullName, Encoding.GetEncoding(1251));
            var line = "";
            var parts = new List<string>();

            while ((line = fileReader.ReadLine()) != null)
            {
                // Empty lines are dropped here; whitespace-only lines are kept and then skipped by
                // the list-based ApplyScript.
                if (string.IsNullOrEmpty(line))
                    continue;

                parts.Add(line);
            }
            fileReader.Close();

            // A file with no non-empty lines returns true without running anything, so
            // CheckDbVersion still records its number as applied.
            if (parts.Count > 0)
            {
                result = ApplyScript(parts, fi.Name, out error);

                if (!result)
                    AddLog.SafeInvoke(error);
            }


            return result;
        }

        #endregion 

        /// <summary>
        /// Returns true when every pending script ran; changed reports whether at least one script
        /// was applied and recorded.
        /// </summary>
        public bool CheckDbVersion(string scriptsPath, out bool changed, out string error)
        {
            var result = false;
            changed = false;
            error = "";
            try
            {
                var dbmversion = 0;
                // A missing or non-numeric stored version parses to 0, so every numbered script
                // counts as pending.
                Int32.TryParse(DbInfo.GetValue("SystemSettings","DataBaseVersion"), out dbmversion);

                var vscripts = new List<KeyValuePair<int, FileInfo>>();

                var di = new DirectoryInfo(scriptsPath);
                // A missing folder gives no scripts; expect and exec both stay 0, and the method
                // returns true.
                if (di.Exists)
                {
                    foreach (var fi in di.GetFiles("*.sql"))
                    {
                        int cnum;
                        // Only files whose whole name before .sql is an integer are used: "12.sql"
                        // is kept and "12_fix.sql" is ignored.
                        if (int.TryParse(fi.Name.Replace(".sql", ""), out cnum))
                        {
                            var pair = new KeyValuePair<int, FileInfo>(cnum, fi);
                            vscripts.Add(pair);    
                        }
                        
                    }
                }
                // Scripts are sorted numerically, so 9.sql runs before 10.sql even though text
                // order would put it after.
                vscripts.Sort(new SortByNumber());

                var expect = 0;
                var exec = 0;

                foreach (var fi in vscripts)
                {
                    // Scripts whose number is at or below the stored version are skipped.
                    if (fi.Key > dbmversion)
                    {
                        expect++;
                        if (ApplyScript(fi.Value, out error))
                        {
                            exec++;

                            // The version is saved after every successful script, so a later
                            // failure keeps the earlier ones recorded and the next run resumes
                            // after them.
                            DbInfo.SetValue("SystemSettings", "DataBaseVersion", fi.Key.ToString());
                            dbmversion = fi.Key;
                            changed = true;
                        }
                        else
                        {
                            AddLog.SafeInvoke("exec sql file fail: " + fi.Value.Name);
                            // After a failure the remaining scripts are not tried, which keeps
                            // them in number order.
                            break;
                        }
                    }
                }
                // Example: stored version 10 and files 9, 11, 12; 9 is skipped, 11 succeeds, 12
                // fails; expect is 2 and exec is 1, so the result is false and the stored version
                // is 11.
                result = (expect == exec);
            }
            catch(Exception ex)
            {
                // Exceptions thrown while applying scripts, such as number parsing errors in a
                // line, end up here; result stays false, while changed keeps any earlier success.
                error = ex.Message;
                AddLog.SafeInvoke("configure database version fail: " + ex);
            }

            return result;
        }

        /// <summary>
        /// Orders script entries by file number in ascending order; equal numbers compare as 0.
        /// </summary>
        private class SortByNumber : IComparer<KeyValuePair<int, FileInfo>>
        {
            public int Compare(KeyValuePair<int, FileInfo> x, KeyValuePair<int, FileInfo> y)
            {
                int result = 0;

                int xNum = x.Key;
                int yNum = y.Key;

                if (xNum > yNum)
                {
                    result = 1;
                }
                else if (xNum < yNum)
                {
                    result = -1;
                }

                return result;
            }
        }
    }
}
