// Small replacement for the Enterprise Library data block (Microsoft.Practices.EnterpriseLibrary.Data.Database),
// which is not available here. It hands every command on to SQLite through Mono.Data.Sqlite: the database is a
// SQLite file, commands are plain SQL text with @name parameters, and each call opens its own connection.
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    /// <summary>
    /// Доступ к базе данных SQLite в стиле Enterprise Library.
    /// </summary>
    public class Database
    {
        private const char ParameterToken = '@';

        /// <summary>
        /// Создает доступ к базе по строке подключения SQLite ("Data Source=...") или по пути к файлу базы.
        /// </summary>
        public Database(string connectionString)
        {
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new ArgumentNullException("connectionString");
            }

            ConnectionString = connectionString.Contains("=")
                ? connectionString
                : new SqliteConnectionStringBuilder { DataSource = connectionString }.ToString();
        }

        public string ConnectionString { get; private set; }

        public DbCommand GetSqlStringCommand(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                throw new ArgumentNullException("query");
            }

            return new SqliteCommand(query) { CommandType = CommandType.Text };
        }

        /// <summary>
        /// Добавляет входной параметр; имя без префикса получает '@'. null передается как DBNull.
        /// </summary>
        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = BuildParameterName(name);
            parameter.DbType = dbType;
            parameter.Direction = ParameterDirection.Input;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        public DataSet ExecuteDataSet(DbCommand command)
        {
            DataSet dataSet = new DataSet();
            using (DbConnection connection = OpenConnection())
            {
                command.Connection = connection;
                using (SqliteDataAdapter adapter = new SqliteDataAdapter((SqliteCommand)command))
                {
                    adapter.Fill(dataSet);
                }
            }
            return dataSet;
        }

        public int ExecuteNonQuery(DbCommand command)
        {
            using (DbConnection connection = OpenConnection())
            {
                command.Connection = connection;
                return command.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar(DbCommand command)
        {
            using (DbConnection connection = OpenConnection())
            {
                command.Connection = connection;
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Открывает подключение; оно закрывается вместе с возвращенным читателем.
        /// </summary>
        public IDataReader ExecuteReader(DbCommand command)
        {
            DbConnection connection = OpenConnection();
            try
            {
                command.Connection = connection;
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        private DbConnection OpenConnection()
        {
            SqliteConnection connection = new SqliteConnection(ConnectionString);
            try
            {
                connection.Open();
            }
            catch
            {
                connection.Dispose();
                throw;
            }
            return connection;
        }

        private static string BuildParameterName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            char first = name[0];
            return (first == ParameterToken || first == ':' || first == '$') ? name : ParameterToken + name;
        }
    }
}
