/*
 * Holds the host scheduling object and the database connection string taken from it, and runs ad
 * hoc SQL against that database. Assigning Source has to come first, since it fills dbConnection;
 * the query helpers and PlanningBoard fail until it has been set. Both SQL helpers log a failing
 * statement with its error text and then throw a new exception carrying the same message.
 */
using Preactor;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;

namespace Galririx.SC.Extend.Common
{
    public class DataSource
    {        
        private static IPreactor source ;

        public static string dbConnection;

        /// <summary>
        /// dbConnection is refreshed only here, when Source is assigned.
        /// </summary>
        public static IPreactor Source { get => source; set {
                source = value;
                dbConnection = source.ParseShellString("{RAW DB CONNECT STRING}");
            } }
        
        public static IPlanningBoard PlanningBoard
        {
            get { return source.PlanningBoard; }
        }
        /// <summary>
        /// Returns every row the statement yields in a new DataTable; a statement that returns no
        /// rows gives an empty table, not null.
        /// </summary>
        public static DataTable GetDataBySql(string sql)
        {
            DataTable dt = new DataTable();
            try
            {
                using (SqlConnection conn = new SqlConnection(dbConnection))
                {
                    SqlCommand command = new SqlCommand(sql, conn);
                    SqlDataAdapter adapter = new SqlDataAdapter(command);
                    conn.Open();
                    adapter.Fill(dt);
                    conn.Close();
                    conn.Dispose();
                }
                return dt;
            }
            catch (Exception e)
            {
                Loger.Error(string.Format("执行数据库语句出错！语句：{0}\r\n错误信息：{1}", sql, e.Message));
                throw new Exception(string.Format("执行数据库语句出错！语句：{0}\r\n错误信息：{1}", sql, e.Message));
            }
        }
        public static int ExcuteSql(string sql)
        {
            int result = 0;
            try
            {
                using (SqlConnection conn = new SqlConnection(dbConnection))
                {
                    SqlCommand command = new SqlCommand(sql, conn);
                    // Allows long updates up to 300 seconds before the command times out.
                    command.CommandTimeout = 300;
                    conn.Open();
                    // The result is the affected row count reported by ExecuteNonQuery.
                    result = command.ExecuteNonQuery();
                    conn.Close();
                    conn.Dispose();
                }
            }
            catch (Exception e)
            {
                result = -1;
                Loger.Error(string.Format("执行数据库语句出错！语句：{0}\r\n错误信息：{1}", sql, e.Message));
                throw new Exception(string.Format("执行数据库语句出错！语句：{0}\r\n错误信息：{1}", sql, e.Message));
            }
            return result;
        }
    }
}
