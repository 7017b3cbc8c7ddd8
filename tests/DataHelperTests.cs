/*
 * Tests the data helpers against a live MySQL database, reached through the connection string in
 * the built program's appsettings.json. The constructor sets the static config for MySQL and sends
 * logs to a fresh temp drive. It then rebuilds a three-row table and two stored procedures, so
 * every test starts from rows 1, 2 and 3. Tests change this shared static config, which works only
 * because test parallelization is switched off for the assembly.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using RalleLor.Profiler.FTPOS.Helper;
using Xunit;
using static RalleLor.Profiler.FTPOS.Tests.TestSupport;

namespace RalleLor.Profiler.FTPOS.Tests
{
    /// <summary>Logic, MySqlHelperDAL and NHibernateHelper against the MariaDB of setup.sh.</summary>
    public class DataHelperTests
    {
        /// <summary>
        /// Ends in "/" to match Seperator, so paths built by appending onto Drive land inside this
        /// temp folder.
        /// </summary>
        private readonly string _drive = NewTempFolder() + "/";

        /// <summary>
        /// xUnit creates a new instance for every test, so this runs before each one and undoes
        /// earlier changes such as DbType None or a wrong password.
        /// </summary>
        public DataHelperTests()
        {
            ConfigHelper.Config.DbType = ConfigHelper.DbConnectionType.MySql;
            ConfigHelper.Config.ServerConString = ShippedDbConnection;
            ConfigHelper.Config.Drive = _drive;
            ConfigHelper.Config.Seperator = "/";
            // Dropping and recreating clears rows left by an earlier test, such as the 4 the
            // procedure inserts or the +10 update.
            Execute("DROP TABLE IF EXISTS ftpos_test");
            Execute("CREATE TABLE ftpos_test (n INT NOT NULL)");
            foreach (int n in new[] { 1, 2, 3 }) Execute("INSERT INTO ftpos_test (n) VALUES (@n)", ("@n", n));
            Execute("DROP PROCEDURE IF EXISTS ftpos_test_rows");
            Execute("CREATE PROCEDURE ftpos_test_rows(IN p_min INT) SELECT n FROM ftpos_test WHERE n >= p_min ORDER BY n");
            Execute("DROP PROCEDURE IF EXISTS ftpos_test_add");
            Execute("CREATE PROCEDURE ftpos_test_add(IN p_n INT) INSERT INTO ftpos_test (n) VALUES (p_n)");
        }

        /// <summary>
        /// Reads column n from every row in order; Convert.ToInt32 accepts whichever numeric type
        /// the provider returns for INT.
        /// </summary>
        private static int[] Numbers(DataTable table) => table.Rows.Cast<DataRow>().Select(row => System.Convert.ToInt32(row["n"])).ToArray();

        [Fact]
        public void Logic_runs_queries_and_procedures_for_MySql_and_nothing_for_None()
        {
            Assert.Equal(new[] { 1, 2, 3 }, Numbers(Logic.GetDataTableByQuery("SELECT n FROM ftpos_test ORDER BY n")));
            // Parameters are passed by name without "@" and as strings; the result is a DataSet,
            // so the rows come from Tables[0].
            var rows = Logic.GetDataTableByProcedure(new Dictionary<string, string> { ["p_min"] = "2" }, "ftpos_test_rows");
            Assert.Equal(new[] { 2, 3 }, Numbers(rows.Tables[0]));
            // One inserted row gives an affected count of 1.
            Assert.Equal(1, Logic.ExecuteProcedure(new Dictionary<string, string> { ["p_n"] = "4" }, "ftpos_test_add"));
            // All four rows (1, 2, 3 and the inserted 4) match, so the count is 4.
            Assert.Equal(4, Logic.ExecuteIUQuery("UPDATE ftpos_test SET n = n + 10"));

            // With DbType None no query runs, and an empty table with no columns comes back.
            ConfigHelper.Config.DbType = ConfigHelper.DbConnectionType.None;
            var none = Logic.GetDataTableByQuery("SELECT n FROM ftpos_test");
            Assert.Equal(0, none.Rows.Count);
            Assert.Empty(none.Columns);
        }

        [Fact]
        public void A_wrong_password_gives_an_empty_table_and_a_failed_log_line()
        {
            // Putting "wrong" right after "Pwd=" prefixes the real password, so the login fails.
            ConfigHelper.Config.ServerConString = ShippedDbConnection.Replace("Pwd=", "Pwd=wrong");

            // The failure is not thrown: an empty table is returned, and the server's error and a
            // failed status are written to the log files under the drive.
            Assert.Equal(0, Logic.GetDataTableByQuery("SELECT n FROM ftpos_test").Rows.Count);
            string log = ReadLogs(_drive);
            Assert.Contains("GetDataTable. Error=", log);
            Assert.Contains("Access denied", log);
            Assert.Contains("Status=Failed", log);
        }

        [Fact]
        public void NHibernate_session_runs_sql()
        {
            using var session = NHibernateHelper.OpenSession();
            // COUNT(*) is converted to a 64-bit value and compared with the constructor's 3 rows.
            Assert.Equal(3L, System.Convert.ToInt64(session.CreateSQLQuery("SELECT COUNT(*) FROM ftpos_test").UniqueResult()));
        }

        [Fact]
        public void A_session_factory_that_cannot_be_built_is_reported_with_its_cause()
        {
            // A fresh copy of the program, so that NHibernateHelper's static constructor runs again.
            var assembly = new AssemblyLoadContext("fresh", true).LoadFromAssemblyPath(typeof(Worker).Assembly.Location);
            // The fresh copy has its own static config and enum type, so values are set by
            // reflection and the enum through Enum.ToObject from its integer value.
            var config = assembly.GetType(typeof(ConfigHelper.Config).FullName);
            config.GetProperty("DbType").SetValue(null, System.Enum.ToObject(config.GetProperty("DbType").PropertyType, (int)ConfigHelper.DbConnectionType.MySql));
            config.GetProperty("ServerConString").SetValue(null, ShippedDbConnection.Replace("Pwd=", "Pwd=wrong"));

            var open = assembly.GetType(typeof(NHibernateHelper).FullName).GetMethod("OpenSession");
            // Invoke wraps the error in TargetInvocationException; inside it is the static
            // constructor's TypeInitializationException, whose own inner exception carries the
            // database's refusal.
            var error = Assert.Throws<TargetInvocationException>(() => open.Invoke(null, null)).InnerException;
            Assert.IsType<System.TypeInitializationException>(error);
            Assert.Contains("Access denied", error.InnerException.ToString());
        }
    }
}
