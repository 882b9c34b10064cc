using System;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Modes.Common;

namespace Modes.DataAccess
{
    /// <summary>
    /// Шлюзы и параметры подключения к ним в локальной базе.
    /// </summary>
    public class GateWayManagerCe : IManagerGate
    {
        private readonly Database _database;

        public GateWayManagerCe(Database database)
        {
            _database = database;
        }

        public GateConnectionParam[] GetConnectionParams()
        {
            throw new NotImplementedException();
        }

        public ResultOperation SetConnectionParams(GateConnectionParam[] modifed, int[] removed)
        {
            throw new NotImplementedException();
        }

        public GateWay[] GetGates()
        {
            throw new NotImplementedException();
        }

        public ResultOperation SetGates(GateWay[] modifedGates, int[] removed)
        {
            throw new NotImplementedException();
        }

        public GateInteractionOptions GetGateOptions()
        {
            throw new NotImplementedException();
        }
    }
}
