/*
 * Runs SQL Server commands for the installer through ADO.NET, opening and disposing a fresh
 * connection on each call. The four query helpers all use the shared static strConn, so it must be
 * set before any of them is called. CreateIDCSystemDBUser inherits that need because it goes
 * through ExcuteNonQuery. CreateIDCSystemDB instead connects to master on the local default
 * instance with Windows authentication, so it can run before any login exists. The two private
 * quoting helpers escape values that are formatted straight into SQL text.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace InstallTools
{
    /// <summary>
    /// 数据访问抽象基础类
    /// </summary>
    internal class DbHelperSQL
    {

        /// <summary>
        /// This process-wide connection string is read by every helper except CreateIDCSystemDB and
        /// stays empty until a caller assigns it.
        /// </summary>
        public static string strConn = string.Empty;

        public static DataTable GetDataTable(string strSql, params SqlParameter[] paras)
        {
            DataTable dt = null;
            using (SqlConnection connection = new SqlConnection(strConn))
            {
                SqlDataAdapter sda = new SqlDataAdapter(strSql, connection);
                sda.SelectCommand.Parameters.AddRange(paras);
                dt = new DataTable();
                // Fill opens and closes the connection itself, so no Open call is needed here.
                sda.Fill(dt);
            }
            return dt;
        }

        public static int ExcuteNonQuery(string strSql, params SqlParameter[] paras)
        {
            int iReturn = -1;
            using (SqlConnection connection = new SqlConnection(strConn))
            {
                SqlCommand cmd = new SqlCommand(strSql, connection);
                cmd.Parameters.AddRange(paras);
                connection.Open();
                iReturn = cmd.ExecuteNonQuery();
            }
            return iReturn;
        }


        /// <summary>
        /// 事物处理
        /// </summary>
        /// <param name="strSqls">SQL</param>
        /// <param name="paras2Arr">参数</param>
        /// <returns></returns>
        public static int ExcuteNonQuerys(string[] strSqls, SqlParameter[][] paras2Arr)
        {
            int iReturn = 0;
            using (SqlConnection connection = new SqlConnection(strConn))
            {
                connection.Open();
                SqlTransaction tran = connection.BeginTransaction();//开始一个事物
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = connection;
                cmd.Transaction = tran;
                try
                {
                    for (int i = 0; i < strSqls.Length; i++)
                    {
                        string strSql = strSqls[i];
                        cmd.CommandText = strSql;
                        // Parameter arrays pair with statements by index, and statements beyond
                        // the end of paras2Arr run without parameters. Clearing afterwards keeps
                        // one statement's parameters from carrying over to the next.
                        if (paras2Arr.Length > i)
                        {
                            cmd.Parameters.AddRange(paras2Arr[i]);
                        }
                        // The result is the sum of affected-row counts across all statements.
                        // Nothing is committed unless every statement succeeds; on any failure the
                        // transaction is rolled back and the exception is rethrown.
                        iReturn += cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                    }
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    iReturn = 0;
                    tran.Rollback();
                    throw ex;
                }
            }
            return iReturn;
        }

        public static int ExcuteScalar(string strSql, params SqlParameter[] paras)
        {
            int id = -1; //查询结果为空时返回的值
            using (SqlConnection connection = new SqlConnection(strConn))
            {
                SqlCommand cmd = new SqlCommand(strSql, connection);
                cmd.Parameters.AddRange(paras);
                connection.Open();
                // A NULL or empty result keeps -1.
                object result = cmd.ExecuteScalar();
                if (result != null && result != DBNull.Value)
                {
                    // Convert.ToInt32 throws if the first column of the first row is not numeric.
                    id = Convert.ToInt32(result);
                }
            }
            return id;
        }



        /// <summary>
        /// 设置数据库
        /// </summary>
        public static bool CreateIDCSystemDB(string path, string dbName)
        {
            // For example, path C:\Data and dbName Shop give CREATE DATABASE [Shop] with data file
            // C:\Data\Shop.mdf (logical name [Shop]) and log file C:\Data\Shop_log.ldf (logical
            // name [Shop_log]). The data file starts at 5 MB and grows by 10%; the log starts at 3
            // MB and grows by 1 MB.
            string createDatabaseSql = string.Format("CREATE DATABASE {1} on primary (name={1},filename='{0}\\{2}.mdf',size=5, maxsize=unlimited,filegrowth=10%) log on (name={3},filename='{0}\\{2}_log.ldf',size=3,filegrowth=1)",
                QuoteLiteral(path), QuoteIdentifier(dbName), QuoteLiteral(dbName), QuoteIdentifier(dbName + "_log"));
            try
            {
                using (SqlConnection connection = new SqlConnection(@"Data source = .;Integrated Security = SSPI;database=master"))
                {
                    using (SqlCommand sqlCommand = new SqlCommand(createDatabaseSql, connection))
                    {
                        connection.Open();
                        sqlCommand.ExecuteNonQuery();
                    }
                }

                return true;
            }
            catch
            {
                // Any failure, including a database of that name already existing, returns false
                // with no detail.
                return false;
            }
        }
        /// <summary>
        /// 创建数据库用户
        /// </summary>
        public static bool CreateIDCSystemDBUser(string name, string pwd, string dbName)
        {
            // The statements add a login whose default database is dbName and give it access and
            // db_owner membership in the database that strConn points at. They then reset its
            // password, unlock it, and turn off the policy and expiration checks.
            string[] createUserSqls = new string[4]{string.Format("exec sp_addlogin '{0}', '{1}', '{2}'",QuoteLiteral(name),QuoteLiteral(pwd),QuoteLiteral(dbName)),
            string.Format("exec sp_grantdbaccess N'{0}'",QuoteLiteral(name)),
             string.Format("exec sp_addrolemember N'db_owner', N'{0}'",QuoteLiteral(name)),
            string.Format("alter login {0} with password = '{1}'  unlock, check_policy = off, check_expiration = off",QuoteIdentifier(name),QuoteLiteral(pwd))};
            // Statements run one by one, each on its own connection and without a transaction. A
            // failure returns false but leaves the earlier statements applied.
            for (int i = 0; i < createUserSqls.Length; i++)
            {
                try
                {
                    ExcuteNonQuery(createUserSqls[i]);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            // Doubles single quotes for use inside '...', so it's becomes it''s; null becomes an
            // empty string.
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>
        /// 将名称转为带方括号的SQL标识符
        /// </summary>
        private static string QuoteIdentifier(string value)
        {
            // Wraps the value in brackets and doubles any closing bracket, so a]b becomes [a]]b]
            // and null becomes [].
            return "[" + (value ?? string.Empty).Replace("]", "]]") + "]";
        }
    }
}
