using System;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Modes.Common;

namespace Modes.DataAccess.News
{
    /// <summary>
    /// Новости в базе данных.
    /// </summary>
    public class ManagerNews
    {
        private readonly bool _isLocal;
        private readonly Database _database;

        public ManagerNews(bool isLocal, Database database)
        {
            _isLocal = isLocal;
            _database = database;
        }

        public Modes.Common.News[] GetNewsByUser(string login, DateTime dtFrom, DateTime? dtTo)
        {
            throw new NotImplementedException();
        }

        public NewsVersion[] GetNewsVersionsByLogin(string login, string clientId)
        {
            throw new NotImplementedException();
        }
    }
}
