using System;

namespace OBBELOR.Libs.Services.Tasks
{
    /// <summary>
    /// Where the stored tasks live: the SQL Server connection string, and the id of the program
    /// installation whose rows the tasks are (the clientid column).
    /// </summary>
    public static class Settings
    {
        public static string ConnectionString { get; set; } = "";

        public static Guid ClientId { get; set; } = Guid.Empty;

        public static void Init(string connectionString, Guid clientId)
        {
            ConnectionString = connectionString;
            ClientId = clientId;
        }
    }
}
