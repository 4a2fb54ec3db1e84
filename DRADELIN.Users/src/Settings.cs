/*
 * Holds process-wide settings as mutable statics; the connection string is read lazily from
 * appSettings, preferring tl_connectionString and falling back to connectionString.
 */
using System;
using System.Configuration;

namespace DRADELIN.Users
{ 
    public class Settings
    {
        static public int AuthTokenLimits = 1000;
        static public string ExecPath = "";
        static public string UserCookieName = "bdkey";

        static protected string _connectionString = "";
        static public string ConnectionString 
        {
            get
            {
                // Only a non-empty value is cached, so when both keys are missing every access
                // reads the configuration again and returns null or empty.
                if (String.IsNullOrEmpty(_connectionString))
                {
                    _connectionString = ConfigurationManager.AppSettings["tl_connectionString"];
                    if (String.IsNullOrEmpty(_connectionString))
                    {
                        _connectionString = ConfigurationManager.AppSettings["connectionString"];
                    }
                }
                return _connectionString;
            }
        }
    }
}
