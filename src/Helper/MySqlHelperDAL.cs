/*
 * Runs MySQL commands for Logic, opening a new connection for each call from the configured
 * ServerConString formatted with a user and password. The query methods fill and return a
 * DataTable or DataSet, and the execute methods return the count from ExecuteNonQuery. Each method
 * catches exceptions raised inside its try, logs them in full with the caller's type value, and
 * then returns the result as it stands, or 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;

namespace RalleLor.Profiler.FTPOS.Helper
{
    public class MySqlHelperDAL
    {
        public static DataTable GetDataTableByQuery(string query, int type = 0)
        {
            // ServerConString is a format string whose {0} and {1} receive the user and password.
            // A malformed one throws FormatException here, before the try, so the caller sees it.
            string connectionString = string.Format(ConfigHelper.Config.ServerConString, "<db-user>", "<db-password>");
            DataTable dt = new DataTable();
            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    using (MySqlCommand com = new MySqlCommand(query, con))
                    {
                        com.CommandType = CommandType.Text;
                        // Fill opens the closed connection itself and closes it again afterwards,
                        // so no explicit Open is needed here.
                        using (MySqlDataAdapter da = new MySqlDataAdapter(com))
                        {
                            da.Fill(dt);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // ex.ToString() writes the exception type, message, stack trace and inner
                // exceptions to the log.
                Common.WriteLog("GetDataTable. Error=" + ex.ToString(), false, type);
            }
            return dt;
        }

        public static DataSet GetDataTableByProcedure(Dictionary<string, string> prams, string ProcedureName, int type = 0)
        {
            string connectionString = string.Format(ConfigHelper.Config.ServerConString, "<db-user>", "<db-password>");
            DataSet ds = new DataSet();
            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    using (MySqlCommand com = new MySqlCommand(ProcedureName, con))
                    {
                        com.CommandType = CommandType.StoredProcedure;
                        // Each pair becomes a parameter named by its key with a string value. A
                        // null or empty dictionary calls the procedure with no parameters.
                        if (prams != null && prams.Count > 0)
                        {
                            foreach (var item in prams)
                            {
                                com.Parameters.AddWithValue(item.Key, item.Value);
                            }
                        }
                        using (MySqlDataAdapter da = new MySqlDataAdapter(com))
                        {
                            // Fill adds one DataTable to ds for each result set the procedure
                            // returns.
                            da.Fill(ds);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetDataTableByProcedure. Error=" + ex.ToString(), false, type);
            }
            return ds;
        }

        public static int ExecuteProcedure(Dictionary<string, string> prams, string ProcedureName, int type = 0)
        {
            string connectionString = string.Format(ConfigHelper.Config.ServerConString, "<db-user>", "<db-password>");
            int RetVal = 0;
            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    using (MySqlCommand com = new MySqlCommand(ProcedureName, con))
                    {
                        com.CommandType = CommandType.StoredProcedure;
                        if (prams != null && prams.Count > 0)
                        {
                            foreach (var item in prams)
                            {
                                com.Parameters.AddWithValue(item.Key, item.Value);
                            }
                        }
                        // A newly created connection is closed, so this always opens it. The using
                        // block disposes it even if ExecuteNonQuery throws.
                        if (con.State == ConnectionState.Closed)
                        {
                            con.Open();
                        }
                        // RetVal stays 0 on failure, the same value a command that touched no rows
                        // returns.
                        RetVal = com.ExecuteNonQuery();
                        if (con.State == ConnectionState.Open)
                        {
                            con.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("ExecuteProcedure. Error=" + ex.ToString(), false, type);
            }
            return RetVal;
        }

        /// <summary>
        /// Runs Query as text with no parameters, so every value must already be part of the
        /// string.
        /// </summary>
        public static int ExecuteIUQuery(string Query, int type = 0)
        {
            string connectionString = string.Format(ConfigHelper.Config.ServerConString, "<db-user>", "<db-password>");
            int RetVal = 0;
            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    using (MySqlCommand com = new MySqlCommand(Query, con))
                    {
                        com.CommandType = CommandType.Text;
                        if (con.State == ConnectionState.Closed)
                        {
                            con.Open();
                        }

                        RetVal = com.ExecuteNonQuery();
                        if (con.State == ConnectionState.Open)
                        {
                            con.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("ExecuteIUQuery(). Error=" + ex.ToString(), false, type);
            }
            return RetVal;
        }
    }
}
