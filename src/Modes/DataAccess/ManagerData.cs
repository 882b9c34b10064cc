using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Modes.BusinessLogic;

namespace Modes.DataAccess
{
    /// <summary>
    /// Значения параметров в базе данных.
    /// </summary>
    public class ManagerData : IManagerData
    {
        private readonly Database _database;
        private readonly ModelType _modelType;

        public ManagerData(Database database, ModelType modelType)
        {
            _database = database;
            _modelType = modelType;
        }

        public DataDataSet GetActualDataForObjects(IList<int> objInners, DateTime dt, int sourceType = 0, int idTask = 0, IList<int> idParams = null)
        {
            throw new NotImplementedException();
        }

        public void Update(DataDataSet data, int userId, bool writeInHistory, bool overrideAuthRoles)
        {
            throw new NotImplementedException();
        }

        public void SetComment(int objInner, int idPar, DateTime dt, int idLayer, string comment, int userId)
        {
            throw new NotImplementedException();
        }

        public CommentInfo GetComment(int objInner, int idPar, DateTime dt, int idLayer)
        {
            throw new NotImplementedException();
        }

        public DataDataSet GetHistory(int objInner, int idPar, DateTime dt)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Передача команды (значения параметра) в ДПЦ.
        /// </summary>
        public void ProceedCommandToDpc(int idInnerObject, int idParam, int? value, int idLayerBefore, DateTime dt, int idSimulationType, bool isOverride)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// База данных объектов генерации на сервере.
    /// </summary>
    public class GenObjectsStorageServer : Database
    {
        public GenObjectsStorageServer()
            : base(GetConnectionString())
        {
        }

        private static string GetConnectionString()
        {
            throw new NotImplementedException();
        }
    }
}
