using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Modes.BusinessLogic;
using Modes.DataAccess;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Modes.Tests
{
    /// <summary>
    /// Gives each test its own application-data folder (the local cache and csvConfigurations.xml
    /// live there) and server-data folder (MODES_SERVER_DATA), and the culture the code was
    /// written for.
    /// </summary>
    public abstract class TestEnvironment : IDisposable
    {
        protected readonly string AppData;
        protected readonly string ServerData;

        /// <summary>The operating-system login as the factory builds it.</summary>
        protected static readonly string OsLogin = (Environment.UserDomainName + "\\" + Environment.UserName).ToLower();

        protected TestEnvironment()
        {
            var root = Path.Combine(Path.GetTempPath(), "modes-tests", Guid.NewGuid().ToString("N"));
            AppData = Path.Combine(root, "appdata");
            ServerData = Path.Combine(root, "server");
            Directory.CreateDirectory(AppData);
            Directory.CreateDirectory(ServerData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
            Environment.SetEnvironmentVariable("MODES_SERVER_DATA", ServerData);
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
        }

        /// <summary>
        /// Writes the server's data, &lt;serverName&gt;.sql, from files in tests/Data (base.sql first
        /// when asked), with {oslogin} replaced by the operating-system login.
        /// </summary>
        protected void UseServer(string serverName, params string[] dataFiles)
        {
            File.WriteAllText(Path.Combine(ServerData, serverName + ".sql"), ReadData(dataFiles));
        }

        /// <summary>Fills the local cache with files from tests/Data, as loaded from the server named.</summary>
        protected static void FillCache(string serverName, params string[] dataFiles)
        {
            using (var cache = new ManagerLocalCash())
            {
                ManagerLocalCash.ExecuteScript(cache.DatabaseStorage, ReadData(dataFiles));
                ManagerLocalCash.SetInfo(cache.DatabaseStorage, "server", serverName);
            }
        }

        private static string ReadData(string[] dataFiles)
        {
            var sql = new System.Text.StringBuilder();
            foreach (var file in dataFiles)
            {
                sql.AppendLine(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", file)));
            }
            return sql.ToString().Replace("{oslogin}", OsLogin.Replace("'", "''"));
        }

        /// <summary>Runs SQL on the database of the server "srv"; gives the first column of the rows.</summary>
        protected List<string> ServerSql(string sql)
        {
            var result = new List<string>();
            using (var connection = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(ServerData, "srv.db")))
            {
                connection.Open();
                var cmd = connection.CreateCommand();
                cmd.CommandText = sql;
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(reader.GetString(0));
                    }
                }
            }
            return result;
        }

        public virtual void Dispose()
        {
            ModesAggregateApiFactory.Disconnect();
        }
    }
}
