using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Modes.DataAccess
{
    /// <summary>
    /// Оборудование в базе данных.
    /// </summary>
    public class ManagerEquipments : IManagerEquipment
    {
        protected readonly Database _database;
        protected readonly ModelType _modelType;
        protected readonly string _login;

        public ManagerEquipments(Database database, ModelType modelType, string login)
        {
            _database = database;
            _modelType = modelType;
            _login = login;
        }

        public EquipmentsDataSet GetEquipments()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Версии описаний станций по их идентификаторам (clientId).
        /// </summary>
        public IDictionary<string, DateTime[]> GetEquipmentsVersion(string[] clientIds)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Оборудование в локальной базе (автономная работа).
    /// </summary>
    public class ManagerEquipmentsCe : ManagerEquipments
    {
        public ManagerEquipmentsCe(Database database, ModelType modelType, string login)
            : base(database, modelType, login)
        {
        }
    }
}
