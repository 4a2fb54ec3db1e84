/*
 * Checks the SQL that TaskFilter builds and how TaskFactory reports a failed read. The count query
 * starts from "where 1 = 1", so each column that is set adds an "and" clause with a parameter
 * prefixed @tf_. The states list gets one parameter per state, AdditionalFilter is wrapped in
 * parentheses, and parameters the caller adds share the FilterParams list.
 */
using System.Data.SqlClient;
using System.Linq;
using OBBELOR.Libs.Services.Tasks;
using Xunit;

namespace Back.Tests.Libs
{
    public class TaskFilterTests
    {
        [Fact]
        public void CountQueryNarrowsByTheSetColumnsWithParameters()
        {
            var filter = new TaskFilter
            {
                TableName = "sms_tasks",
                SystemId = 99,
                ParentId = 0,
                States = { TaskStates.Accepted, TaskStates.Created },
                IgnoreClientIdInSelectQuery = true,
                TableHint = "nolock",
                AdditionalFilter = "phone like @phone"
            };
            filter.FilterParams.Add(new SqlParameter("@phone", "%900%"));

            // No clientid clause appears because IgnoreClientIdInSelectQuery is set, and ParentId
            // 0 still gives a clause, so zero counts as set.
            Assert.Equal("select count(*) from [sms_tasks] with (nolock) where 1 = 1 and systemid = @tf_systemid and parentid = @tf_parentid"
                + " and state in (@tf_state0, @tf_state1) and (phone like @phone)", filter.CountQuery);
            var values = filter.FilterParams.ToDictionary(p => p.ParameterName, p => p.Value);
            Assert.Equal(99, values["@tf_systemid"]);
            // Parameter types are expected to follow the filter: SystemId stays int 99, ParentId
            // becomes long 0, and each state is its enum number, Accepted being 1.
            Assert.Equal(0L, values["@tf_parentid"]);
            Assert.Equal(1, values["@tf_state0"]);
            Assert.Equal("%900%", values["@phone"]);
            // Five in all: system, parent, the two states and the caller's @phone.
            Assert.Equal(5, values.Count);
        }

        [Fact]
        public void AReadThatFailsGivesNullAndTheErrorOnTheFilter()
        {
            var saved = Settings.ConnectionString;
            // Points the shared connection string at a loopback port nothing listens on, with a
            // short connect timeout, so opening fails quickly; the finally block restores the
            // original value for other tests.
            Settings.ConnectionString = "Data Source=127.0.0.1," + LocalServer.FreePort() + ";Connect Timeout=3;User ID=u;Password=p";
            try
            {
                var filter = new TaskFilter { AdditionalFilter = " and state > 0" };

                // The failed read is expected to give null, with the error text kept in LastError
                // rather than thrown.
                Assert.Null(TaskFactory.GetTasksByPages(filter, typeof(Task)));
                Assert.False(string.IsNullOrEmpty(filter.LastError));
            }
            finally
            {
                Settings.ConnectionString = saved;
            }
        }
    }
}
