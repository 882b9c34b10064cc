using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Modes.Common;

namespace Modes.DataAccess.GraphInitialization
{
    /// <summary>
    /// Планы настройки мощности в локальной базе.
    /// </summary>
    public class ManagerGI
    {
        private readonly Database _database;

        public ManagerGI(Database database)
        {
            _database = database;
        }

        public IEnumerable<PowerPlan> GetPowerPlansByMainObject(int[] idInners)
        {
            throw new NotImplementedException();
        }

        public PowerPlan GetPowerPlan(int id)
        {
            throw new NotImplementedException();
        }
    }
}
