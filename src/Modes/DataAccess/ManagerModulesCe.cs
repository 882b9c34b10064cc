using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Modes.DataAccess
{
    /// <summary>
    /// Модули в локальной базе (модули станций или локальные модули).
    /// </summary>
    public class ManagerModulesCe : IManagerModules
    {
        private readonly Database _database;
        private readonly ModelType _modelType;
        private readonly bool _isLocalModules;

        public ManagerModulesCe(Database database, ModelType modelType, bool isLocalModules)
        {
            _database = database;
            _modelType = modelType;
            _isLocalModules = isLocalModules;
        }

        public DateTime GetVersionModule(ModesModule module)
        {
            throw new NotImplementedException();
        }

        public List<ModuleDate> GetModuleFromDate(ModesModule module, DateTime dt)
        {
            throw new NotImplementedException();
        }
    }
}
