using System;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Modes.DataAccess
{
    /// <summary>
    /// Метаданные в локальной базе.
    /// </summary>
    public class ManagerMetadataCe : IManagerMetadata
    {
        private readonly Database _database;
        private readonly ModelType _modelType;

        public ManagerMetadataCe(Database database, ModelType modelType)
        {
            _database = database;
            _modelType = modelType;
        }

        public DateTime GetMetaDataVersion(int syncZone)
        {
            throw new NotImplementedException();
        }

        public MetadataDataSet GetMetadataByDay(DateTime dt, int idArea)
        {
            throw new NotImplementedException();
        }
    }
}
