using System;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Modes.Common;

namespace Modes.DataAccess
{
    /// <summary>
    /// Версии макетов обратного хода в локальной базе.
    /// </summary>
    public class ManagerBack53500Ce : IManagerBack
    {
        private readonly Database _database;

        public ManagerBack53500Ce(Database database)
        {
            _database = database;
        }

        public GateTaskVersion[] GetVersions(DateTime dt)
        {
            throw new NotImplementedException();
        }

        public GateTaskVersion[] GetCurrentBackVersionByDay(DateTime dt, string clientId, string login)
        {
            throw new NotImplementedException();
        }
    }
}
