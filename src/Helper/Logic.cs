/*
 * Chooses the database back end for each query or command from the configured DbType and forwards
 * the call to MySqlHelperDAL when that type is MySql. The SqlServer branches are empty, so for any
 * type other than MySql the callers get an empty DataTable or DataSet, or 0. Three of the methods
 * swallow exceptions without logging.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace RalleLor.Profiler.FTPOS.Helper
{
    public class Logic
    {
        #region GetDataTable
        /// <summary>
        /// Unlike the methods below, this one has no try, so an exception from reading the
        /// configuration reaches the caller.
        /// </summary>
        public static DataTable GetDataTableByQuery(string query, int type = 0)
        {
            DataTable dt = new DataTable();
            ConfigHelper.DbConnectionType dbType = ConfigHelper.Config.DbType;
            // This branch does nothing, so for SqlServer, and for any other type that is not
            // MySql, the result is the empty DataTable created above.
            if (dbType == ConfigHelper.DbConnectionType.SqlServer)
            {
            }
            else if (dbType == ConfigHelper.DbConnectionType.MySql)
            {
                dt = MySqlHelperDAL.GetDataTableByQuery(query, type);
            }

            return dt;
        }
        #endregion

        #region GetList
        public static DataSet GetDataTableByProcedure(Dictionary<string, string> prams, string ProcedureName, int type = 0)
        {
            DataSet ds = new DataSet();
            try
            {
                ConfigHelper.DbConnectionType dbType = ConfigHelper.Config.DbType;
                if (dbType == ConfigHelper.DbConnectionType.SqlServer)
                {
                }
                else if (dbType == ConfigHelper.DbConnectionType.MySql)
                {
                    ds = MySqlHelperDAL.GetDataTableByProcedure(prams, ProcedureName, type);
                }

            }
            catch (Exception ex)
            {
            }

            return ds;
        }
        #endregion

        #region Execute
        public static int ExecuteProcedure(Dictionary<string, string> prams, string ProcedureName, int type = 0)
        {
            // 0 is returned for a non-MySql type, for a swallowed exception and for a call that
            // changed no rows, so callers cannot tell these cases apart.
            int retvalue = 0;

            try
            {
                ConfigHelper.DbConnectionType dbType = ConfigHelper.Config.DbType;
                if (dbType == ConfigHelper.DbConnectionType.SqlServer)
                {
                }
                else if (dbType == ConfigHelper.DbConnectionType.MySql)
                {
                    retvalue = MySqlHelperDAL.ExecuteProcedure(prams, ProcedureName, type);
                }

            }
            catch (Exception ex)
            {
            }

            return retvalue;
        }
        #endregion

        #region Execute
        /// <summary>
        /// Uses the same dispatch as ExecuteProcedure, but for a plain SQL text command. The result
        /// is the affected-row count, or 0.
        /// </summary>
        public static int ExecuteIUQuery(string Query, int type = 0)
        {
            int retvalue = 0;

            try
            {
                ConfigHelper.DbConnectionType dbType = ConfigHelper.Config.DbType;
                if (dbType == ConfigHelper.DbConnectionType.SqlServer)
                {
                }
                else if (dbType == ConfigHelper.DbConnectionType.MySql)
                {
                    retvalue = MySqlHelperDAL.ExecuteIUQuery(Query, type);
                }

            }
            catch (Exception ex)
            {
            }

            return retvalue;
        }
        #endregion
    }
}
