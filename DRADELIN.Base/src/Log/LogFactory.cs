/*
 * Writes and reads rows of the az_logs table through ADO.NET. Typed helpers map domain values onto
 * the generic object, message and value columns and go through a chain of Append overloads ending
 * in the one that takes an open SqlConnection and runs the insert. GetCount and GetLogData build a
 * WHERE clause from optional filters, treating DateTime2.MinSystemDate, ids not above zero and
 * empty strings as unset; GetCount also works out the page count and GetLogData returns one page
 * as LogMessage objects. Each entry point opens its own connection from
 * ConfigSettings.ConnectionString, except the overloads that take one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using static Tortalor.Aquilon2.Core.BaseInfo;
using OBBELOR.Libs;
using OBBELOR.Libs.Text;
using DRADELIN.Finmonitoring.Classes;
using DRADELIN.Base.Clients;

namespace DRADELIN.Base.Log
{
    public class LogFactory
    {
        /// <summary>
        /// These systemId values are written to az_logs.systemId by the helpers below; they are
        /// public static and mutable, so every caller shares the same values.
        /// </summary>
        public static int RosFinComplexLog = 57;

        public static int RosFinLogId = 56;

        public static int ClientLogId = 45;

        public static int DogovorLogId = 11;

        public static int TaskLogSystemId = 3489;
        
        /// <summary>
        /// Mapping: objectId holds clientsCount, object2 the number of matches, object3
        /// checkDate.Ticks, object4 the catalog type, object5 companyId, object6 checkType, message
        /// reestrDate, value the formatted check date and prevValue the match ids. mathes must not
        /// be null; e.g. ids 12 and 30 are stored as "12,30", and an empty list stores "".
        /// </summary>
        public static bool AppendRosFinComplexLog(long userId, long companyId, int checkType, DateTime checkDate, string reestrDate, int clientsCount, RosFinCatalogType catalogType, List<ShortClientInfo> mathes)
        {
            string clientResults = "";
            if (mathes.Count > 0)
            {
                clientResults = string.Join(",", mathes.Select(x => x.Id.ToString()).ToArray());
            }
            
            return LogFactory.Append(RosFinComplexLog, clientsCount, mathes.Count, checkDate.Ticks, (long) catalogType, companyId, checkType, userId, reestrDate, checkDate.ToString("dd.MM.yyyy HH:mm"), clientResults, 0, "", "");
        }

        /// <summary>
        /// Uses the overload that takes a creation date, so checkDate becomes the row's
        /// creationDate, and a failure to open the connection is not caught here.
        /// </summary>
        public static bool AppendRosFinLog(long userId, long clientId, RosFinCatalogType catalogType, long companyId, int checkType, string checkResultText, string checkResultJSON, DateTime checkDate)
        {
            return LogFactory.Append(RosFinLogId, clientId, -1, -1, (long)catalogType, companyId, checkType, userId, checkResultJSON, checkResultText, "", 0, "", "",checkDate);
        }

        public static bool AppendClientLog(long filialId, long userId, long clientId, string message, string stringValue, string stringValue2)
        {
            // filialId goes to object2, the unused object columns get -1 and floatValue is 0.
            return LogFactory.Append(ClientLogId, clientId, filialId, -1, -1, -1, -1, userId, message, "", "", 0, stringValue, stringValue2);
        }

        public static bool AppendDogovorLog(long filialId, long userId, long dogId, string message, string stringValue, string stringValue2, double floatValue)
        {
            return LogFactory.Append(DogovorLogId, dogId, filialId, -1, -1, -1, -1, userId, message, "", "", floatValue, stringValue, stringValue2);
        }

        public static bool AppendDogovorLog(long filialId, long userId, long dogId, string message, string stringValue, double floatValue)
        {
            // Same as the overload above, with stringValue2 stored as empty.
            return LogFactory.Append(DogovorLogId, dogId, filialId, -1, -1, -1, -1, userId, message, "", "", floatValue, stringValue, "");
        }

        public static long GetCount(DateTime beginDate, DateTime endDate, int system, long userId, int pageSize, out int pagesCount)
        {
            // pagesCount stays 0 when nothing matches.
            pagesCount = 0;
            long count = 0;
            string dateWhere = "";
            bool hasBeginDate = false, hasEndDate = false;
            string sql = "select count(id)  from az_logs ";

            // MinSystemDate means no bound. Dates are bound as parameters, while system and userId
            // are added only when above zero and are written into the SQL as numbers.
            if (beginDate != DateTime2.MinSystemDate)
            {
                hasBeginDate = true;
                dateWhere = "creationDate >= @beginDate and ";
            }
            if (endDate != DateTime2.MinSystemDate)
            {
                hasEndDate = true;
                dateWhere += "creationDate <= @endDate and ";
            }
            if (system > 0)
                dateWhere += "systemId = " + system + " and ";
            if (userId > 0)
                dateWhere += "userId = " + userId + " and ";
            // Every condition ends with " and ", so the last five characters are cut, e.g.
            // "systemId = 3 and " becomes "systemId = 3".
            if (dateWhere.EndsWith(" and "))
                dateWhere = dateWhere.Substring(0, dateWhere.Length - 5);

            if (dateWhere != "")
                sql += " where " + dateWhere;

            using (SqlConnection connection = new SqlConnection(ConfigSettings.ConnectionString))
            {
                connection.Open();
                SqlCommand command = new SqlCommand(sql, connection);
                if (hasBeginDate)
                    command.Parameters.AddWithValue("@beginDate", beginDate);
                if (hasEndDate)
                    command.Parameters.AddWithValue("@endDate", endDate);
                object result = command.ExecuteScalar();
                // A DBNull result leaves count at 0.
                if (!(result is DBNull))
                    count = Convert.ToInt64(result);
                connection.Close();
            }
            if (count > 0)
            {
                // Rounds up: count 25 with pageSize 10 gives div 2 and ost 5, so 3 pages; count 20
                // gives 2; count 4 gives div 0, so 1. pageSize must not be 0, or the division
                // throws.
                long div = count/pageSize;
                long ost = count%pageSize;
                if (div == 0)
                    pagesCount = 1;
                else if (ost > 0)
                    pagesCount = (int) div + 1;
                else
                    pagesCount = (int) div;
            }
            return count;
        }

        public static List<LogMessage> GetLogData(DateTime beginDate, DateTime endDate, int system, long userId, string value, long objId, int page, int pageSize, string orderString, string filterString)
        {
            // Wraps the single id in an array; an id of 0 or less then adds no objectId condition.
            return GetLogData(beginDate, endDate, system, userId, value, new[] {objId}, page, pageSize, orderString, filterString);
        }

        public static List<LogMessage> GetLogData(DateTime beginDate, DateTime endDate, int system, long userId, string value, long[] objIds, int page, int pageSize, string orderString, string filterString)
        {
            List<LogMessage> result = new List<LogMessage>();
            bool hasBeginDate = false, hasEndDate = false, hasValue = false;
            string sql = "select az_logs.id, mesage, userId, value, prevValue, objectId, object2, object3, object4, object5, object6, floatValue, stringValue1, stringValue2, az_logs.creationdate from az_logs ";
            string dateWhere = "", sortW = "";
            // Same date rules as GetCount, but the column is qualified with az_logs.
            if (beginDate != DateTime2.MinSystemDate)
            {
                hasBeginDate = true;
                dateWhere = "az_logs.creationDate >= @beginDate and ";
            }

            if (endDate != DateTime2.MinSystemDate)
            {
                hasEndDate = true;
                dateWhere += "az_logs.creationDate <= @endDate and ";
            }

            if (system > 0)
                dateWhere += "systemId = " + system + " and ";
            if (userId > 0)
                dateWhere += "userId = " + userId + " and ";
            if (!string.IsNullOrEmpty(value))
            {
                hasValue = true;
                dateWhere += "value = @value and ";
            }
            // Only positive ids are kept, e.g. {5, 0, 7} gives "objectId in (5,7)"; if none are
            // positive, no condition is added.
            if (objIds != null)
            {
                string objIdsStr = "";
                foreach (var objId in objIds)
                {
                    if (objId > 0)
                        objIdsStr += objId + ",";
                }
                if (objIdsStr.Length > 0)
                    objIdsStr = objIdsStr.Substring(0, objIdsStr.Length - 1);
                if (!string.IsNullOrEmpty(objIdsStr))
                    dateWhere += "objectId in (" + objIdsStr + ") and ";
            }  

            if (dateWhere.EndsWith(" and "))
                dateWhere = dateWhere.Substring(0, dateWhere.Length - 5);
            // With no conditions the clause becomes " where az_logs.systemId > 0", so filterString
            // can always be appended after " and ". filterString must therefore be a plain SQL
            // condition.
            if (dateWhere != "")
                dateWhere = " where " + dateWhere;
            else
                dateWhere = " where az_logs.systemId > 0";
            if (!string.IsNullOrEmpty(filterString))
                dateWhere += " and " + filterString;

            // A supplied orderString replaces this text whole, so it must contain its own "order
            // by"; SQL Server accepts OFFSET only after ORDER BY.
            if (string.IsNullOrEmpty(orderString))
                orderString = " order by creationdate desc ";

            // page counts from 1: page 3 with pageSize 10 gives "OFFSET 20 ROW FETCH NEXT 10 ROWS
            // ONLY".
            sortW = sql + dateWhere + orderString + " OFFSET " + (pageSize * (page - 1)) + " ROW FETCH NEXT " + pageSize + " ROWS ONLY";
            
            using (SqlConnection connection = new SqlConnection(ConfigSettings.ConnectionString))
            {
                connection.Open();
                SqlCommand command = new SqlCommand(sortW, connection);
                if (hasBeginDate)
                    command.Parameters.AddWithValue("@beginDate", beginDate);
                if (hasEndDate)
                    command.Parameters.AddWithValue("@endDate", endDate);
                if (hasValue)
                    command.Parameters.AddWithValue("@value", value);

                SqlDataReader dataReader = command.ExecuteReader();
                if (dataReader.HasRows)
                {
                    while (dataReader.Read())
                    {
                        LogMessage logMessage = new LogMessage();
                        logMessage.Id = Convert.ToInt64(dataReader[0]);
                        logMessage.UserId = Convert.ToInt64(dataReader["userId"]);
                        logMessage.Value = dataReader["value"].ToString();
                        logMessage.PrevValue = dataReader["prevValue"].ToString();
                        logMessage.Message = dataReader["mesage"].ToString();
                        logMessage.ObjectId = Convert.ToInt64(dataReader["objectId"]);
                        logMessage.ObjectId2 = Convert.ToInt64(dataReader["object2"]);
                        logMessage.ObjectId3 = Convert.ToInt64(dataReader["object3"]);
                        logMessage.ObjectId4 = Convert.ToInt64(dataReader["object4"]);
                        logMessage.ObjectId5 = Convert.ToInt64(dataReader["object5"]);
                        logMessage.ObjectId6 = Convert.ToInt64(dataReader["object6"]);
                        logMessage.FloatValue = Convert.ToDouble(dataReader["floatValue"]);
                        logMessage.CreationDateTime = Convert.ToDateTime(dataReader["creationDate"]);
                        logMessage.StringValue1 = dataReader["stringValue1"].ToString();
                        logMessage.StringValue2 = dataReader["stringValue2"].ToString();
                        result.Add(logMessage);
                    }
                }
                dataReader.Close();
                connection.Close();
            }

            return result;
        }

        public static bool AppendLogForTask(string taskName, string methodName, string status, string value)
        {
            // Stores value as the message, taskName as value, methodName as prevValue and status
            // as stringValue1, with every object id and the user id set to -1.
            return LogFactory.Append(TaskLogSystemId, -1, -1, -1, -1, -1, -1, -1, value, taskName, methodName, 0, status, "");
        }

        public static bool Append(int systemId, long objectId, long objectId2, long objectId3, long objectId4, long objectId5, long objectId6, long userId, string message, string value, string prevValue)
        {
            // Fills floatValue with 0 and both extra strings with "".
            return Append(systemId, objectId, objectId2, objectId3, objectId4, objectId5, objectId6, userId, message, value, prevValue, 0, "", "");
        }

        public static bool Append(int systemId, long objectId, long objectId2, long objectId3, long objectId4, long objectId5, long objectId6, long userId, string message, string value, string prevValue, double floatValue, string stringValue1, string stringValue2)
        {
            // Any exception, including a failed connection open, is swallowed and reported as
            // false. Passing MinSystemDate makes the insert stamp the current time.
            bool result = false;
            try
            {
                using (SqlConnection connection = new SqlConnection(ConfigSettings.ConnectionString))
                {
                    connection.Open();
                    result = Append(systemId, objectId, objectId2, objectId3, objectId4, objectId5, objectId6, userId, message, value, prevValue, floatValue, stringValue1, stringValue2, DateTime2.MinSystemDate, connection);
                    connection.Close();
                }
            }
            catch
            {
            }
            return result;
        }

        public static bool Append(int systemId, long objectId, long objectId2, long objectId3, long objectId4, long objectId5, long objectId6, long userId, string message, string value, string prevValue, double floatValue, string stringValue1, string stringValue2, DateTime factCreationDate)
        {
            bool result = false;
            // Unlike the overload above, nothing is caught here: errors opening the connection
            // reach the caller, while insert errors are still turned into false by the overload
            // that runs the insert.
            using (SqlConnection connection = new SqlConnection(ConfigSettings.ConnectionString))
            {
                connection.Open();
                result = Append(systemId, objectId, objectId2, objectId3, objectId4, objectId5, objectId6, userId, message, value, prevValue, floatValue, stringValue1, stringValue2, factCreationDate, connection);
                connection.Close();
            }
            return result;
        }

        /// <summary>
        /// conn must already be open; the caller owns it and closes it. Returns true only after
        /// ExecuteNonQuery completes, and false on any exception.
        /// </summary>
        public static bool Append(int systemId, long objectId, long objectId2, long objectId3, long objectId4, long objectId5, long objectId6, long userId, string message, string value, string prevValue, double floatValue, string stringValue1, string stringValue2, DateTime creationDate, SqlConnection conn)
        {
            bool result = false;
            try
            {
                SqlCommand command = new SqlCommand(@"insert into az_logs (systemId, creationDate, objectId, object2, object3, object4, object5, object6, userId, mesage, value, prevValue, floatValue, stringValue1, stringValue2)  values (@systemId, @creationDate, @objectId, @objectId2, @objectId3, @objectId4, @objectId5, @objectId6, @userId, @message, @value, @prevValue, @floatValue, @stringValue1, @stringValue2)",
                    conn);
                // MinSystemDate is the sentinel for "now" and is replaced with local DateTime.Now.
                if (creationDate == DateTime2.MinSystemDate)
                    creationDate = DateTime.Now;
                command.Parameters.AddWithValue("@systemId", systemId);
                command.Parameters.AddWithValue("@creationDate", creationDate);
                command.Parameters.AddWithValue("@objectId", objectId);
                command.Parameters.AddWithValue("@objectId2", objectId2);
                command.Parameters.AddWithValue("@objectId3", objectId3);
                command.Parameters.AddWithValue("@objectId4", objectId4);
                command.Parameters.AddWithValue("@objectId5", objectId5);
                command.Parameters.AddWithValue("@objectId6", objectId6);
                command.Parameters.AddWithValue("@userId", userId);
                command.Parameters.AddWithValue("@message", message);
                command.Parameters.AddWithValue("@value", value);
                command.Parameters.AddWithValue("@prevValue", prevValue);
                command.Parameters.AddWithValue("@floatValue", floatValue);
                // Only the two extra strings go through ClearAndReplace.TrimString with 495;
                // message, value and prevValue are bound as given.
                command.Parameters.AddWithValue("@stringValue1", ClearAndReplace.TrimString(stringValue1, 495));
                command.Parameters.AddWithValue("@stringValue2", ClearAndReplace.TrimString(stringValue2, 495));
                command.ExecuteNonQuery();
                result = true;
            }
            catch (Exception e)
            {
                e.ToString();
                result = false;
            }

            return result;
        }

        public static bool Append(int systemId, long objectId, long objectId2, long objectId3, long objectId4, long objectId5, long objectId6, long userId, string message, string value, string prevValue, SqlConnection conn)
        {
            // Lets callers that already hold an open connection write several rows on it, using
            // floatValue 0, empty extra strings and the current time.
            return Append(systemId, objectId, objectId2, objectId3, objectId4, objectId5, objectId6, userId, message, value, prevValue, 0, "", "", DateTime2.MinSystemDate, conn);
        }
    }

    /// <summary>
    /// Plain container for one az_logs row; fields default to -1, "" or MinSystemDate until
    /// GetLogData fills them.
    /// </summary>
    public class LogMessage
    {
        public long Id = 0;
        public string UserName = "";
        public long UserId = -1;
        public string Message = "";
        public DateTime CreationDateTime = DateTime2.MinSystemDate;
        public long ObjectId = -1;
        public long ObjectId2 = -1;
        public long ObjectId3 = -1;
        public long ObjectId4 = -1;
        public long ObjectId5 = -1;
        public long ObjectId6 = -1;
        public string PrevValue = "";
        public string Value = "";
        public double FloatValue = 0;
        public string StringValue1 = "";
        public string StringValue2 = "";
    }
}
