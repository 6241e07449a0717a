using System;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace HcUtility.Tests
{
    /// <summary>Reads and writes the MariaDB stand-in directly, to set up and check what a job did.</summary>
    public static class TestDb
    {
        public static string NewBillNo()
        {
            return "T" + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        /// <summary>Runs a query whose @no parameter is the given bill number.</summary>
        public static object Scalar(string sql, string billNo, string name = "HcDb")
        {
            Database db = DatabaseFactory.CreateDatabase(name);
            using (DbConnection conn = db.CreateConnection())
            using (DbCommand cmd = db.GetSqlStringCommand(sql))
            {
                conn.Open();
                cmd.Connection = conn;
                db.AddInParameter(cmd, "no", DbType.String, billNo);
                return cmd.ExecuteScalar();
            }
        }

        public static long Count(string sql, string billNo, string name = "HcDb")
        {
            return Convert.ToInt64(Scalar("select count(*) from " + sql, billNo, name));
        }
    }
}
