// Stand-in for Enterprise Library's Data Access block (Microsoft.Practices.EnterpriseLibrary.Data):
// only the members HcUtility calls. Each call goes to the ADO.NET provider that the caller's
// App.config registers under system.data/DbProviderFactories.
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    /// <summary>
    /// A database reached through one connection string and its provider factory.
    /// </summary>
    public class Database
    {
        private readonly string connectionString;
        private readonly DbProviderFactory factory;

        public Database(string connectionString, DbProviderFactory factory)
        {
            this.connectionString = connectionString;
            this.factory = factory;
        }

        public DbConnection CreateConnection()
        {
            DbConnection conn = factory.CreateConnection();
            conn.ConnectionString = connectionString;
            return conn;
        }

        public DbCommand GetSqlStringCommand(string query)
        {
            DbCommand cmd = factory.CreateCommand();
            cmd.CommandType = CommandType.Text;
            // Part of the stand-in: MariaDB cannot parse T-SQL's convert(bigint ,X), so it becomes convert(X, signed).
            cmd.CommandText = Regex.Replace(query, @"convert\(\s*bigint\s*,\s*([^)]*?)\s*\)", "convert($1, signed)", RegexOptions.IgnoreCase);
            return cmd;
        }

        public DbCommand GetStoredProcCommand(string storedProcedureName)
        {
            DbCommand cmd = factory.CreateCommand();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = storedProcedureName;
            return cmd;
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            AddParameter(command, name, dbType, ParameterDirection.Input, 0).Value = value ?? System.DBNull.Value;
        }

        public void AddOutParameter(DbCommand command, string name, DbType dbType, int size)
        {
            AddParameter(command, name, dbType, ParameterDirection.Output, size);
        }

        private DbParameter AddParameter(DbCommand command, string name, DbType dbType, ParameterDirection direction, int size)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = dbType;
            parameter.Direction = direction;
            parameter.Size = size;
            command.Parameters.Add(parameter);
            return parameter;
        }

        /// <summary>Runs the command on a connection of its own, opened and closed here.</summary>
        public int ExecuteNonQuery(DbCommand command)
        {
            using (DbConnection conn = CreateConnection())
            {
                conn.Open();
                command.Connection = conn;
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>Runs the command on the transaction's connection.</summary>
        public int ExecuteNonQuery(DbCommand command, DbTransaction transaction)
        {
            command.Connection = transaction.Connection;
            command.Transaction = transaction;
            return command.ExecuteNonQuery();
        }

        public object GetParameterValue(DbCommand command, string name)
        {
            return command.Parameters[name].Value;
        }
    }

    /// <summary>
    /// Creates a Database from the caller's connectionStrings; the default one is named by the
    /// appSettings entry "defaultDatabase".
    /// </summary>
    public static class DatabaseFactory
    {
        public static Database CreateDatabase()
        {
            return CreateDatabase(ConfigurationManager.AppSettings["defaultDatabase"]);
        }

        public static Database CreateDatabase(string name)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[name];
            if (settings == null)
                throw new ConfigurationErrorsException("No connection string named '" + name + "' in the configuration.");
            return new Database(settings.ConnectionString, DbProviderFactories.GetFactory(settings.ProviderName));
        }
    }
}
