using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Modes.Common;

namespace Modes.DataAccess
{
    /// <summary>
    /// Настройки системы в базе данных.
    /// </summary>
    public class ManagerOptions : IManagerOptions
    {
        protected readonly Database _database;

        public ManagerOptions(Database database)
        {
            _database = database;
        }

        public IDictionary<string, string> GetSystemOptions(string[] options)
        {
            throw new NotImplementedException();
        }

        public bool SetSystemOptions(IDictionary<string, string> options)
        {
            throw new NotImplementedException();
        }

        public IList<ModesLayer> GetLayers()
        {
            throw new NotImplementedException();
        }

        public List<ModesLayer> GetLayersByArea(int idArea)
        {
            throw new NotImplementedException();
        }

        public ModesLayer GetModesLayerById(int idLayer)
        {
            throw new NotImplementedException();
        }

        public ModesTask GetModesTaskById(int idTask)
        {
            throw new NotImplementedException();
        }

        public LocalCCInfo GetLocalCCInfo(string login)
        {
            throw new NotImplementedException();
        }

        public List<ScheduleItem> GetSchedule()
        {
            throw new NotImplementedException();
        }

        public DateTime GetScheduleVersion()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Настройки системы в локальной базе (автономная работа).
    /// </summary>
    public class ManagerOptionsCe : ManagerOptions
    {
        public ManagerOptionsCe(Database database)
            : base(database)
        {
        }
    }
}
