using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Modes.Common;

namespace Modes.DataAccess.OriginalsArchive
{
    /// <summary>
    /// Архив оригиналов (данных шлюза) в локальной базе.
    /// </summary>
    public class ManagerOriginalsArchiveCE
    {
        private readonly Database _database;

        public ManagerOriginalsArchiveCE(Database database)
        {
            _database = database;
        }

        /// <summary>
        /// Все оригиналы архива: целевая дата, тип, шлюз, дата, данные, ответ шлюза.
        /// </summary>
        public List<Tuple<DateTime, OriginalStorageType, int, DateTime, byte[], byte[]>> GetAll()
        {
            throw new NotImplementedException();
        }
    }
}
