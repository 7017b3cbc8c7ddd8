/*
 * Holds the process-wide settings as static properties that every class reads directly. Program
 * stores the host configuration here, and Worker.SetVariableValue copies the individual keys into
 * the other properties at start-up. Until then, strings are null and integers 0.
 */
using Microsoft.Extensions.Configuration;

namespace RalleLor.Profiler.FTPOS.Helper
{
    public class ConfigHelper
    {
        /// <summary>
        /// IsServer chooses the mode in Worker: 0 runs the FTP relay thread, and any other value
        /// reads lanes from the database. TransferTime is the pause between relay passes in
        /// seconds.
        /// </summary>
        public class Config
        {
            public static IConfiguration Configuration { get; set; }
            public static string ServerConString { get; set; }
            public static DbConnectionType DbType { get; set; }
            public static string Seperator { get; set; }
            public static string ProjectID { get; set; }
            public static string PlazaID { get; set; }
            public static bool AllowedHosts { get; set; }
            public static string Drive { get; set; }
            public static string LaneIp { get; set; }
            public static string LaneId { get; set; }
            public static string SERVER { get; set; }
            public static string FTPUID { get; set; }
            public static string FTPPWD { get; set; }
            public static string UploadPath { get; set; }
            public static string DownSERVER { get; set; }
            public static string DownFTPUID { get; set; }
            public static string DownFTPPWD { get; set; }
            public static string LocalPath { get; set; }
            public static int TransferTime { get; set; }
            public static int IsServer { get; set; }
        }
        /// <summary>
        /// SetVariableValue maps the dbType strings "1" to "4" onto SqlServer through Postgres,
        /// matching their implicit values 1 to 4. Any other string leaves DbType at None.
        /// </summary>
        public enum DbConnectionType
        {
            None = 0,
            SqlServer,
            MySql,
            Oracle,
            Postgres,
            Other,
        }
        public ConfigHelper() { }
    }
}
