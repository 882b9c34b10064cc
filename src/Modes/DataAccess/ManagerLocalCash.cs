using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Modes.Common;

namespace Modes.DataAccess
{
    /// <summary>
    /// Локальный кэш (база данных автономной работы).
    /// </summary>
    public class ManagerLocalCash : IDisposable
    {
        public ManagerLocalCash()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// База данных кэша.
        /// </summary>
        public Database DatabaseStorage
        {
            get { throw new NotImplementedException(); }
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }

        public void TryCheckWithRevers()
        {
            throw new NotImplementedException();
        }

        public bool CheckDB()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Пустая строка, если кэш заполнен с этого сервера, иначе текст ошибки.
        /// </summary>
        public string IsServerInDBCe(string server)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Пользователи кэша: логин -> хэш пароля.
        /// </summary>
        public Dictionary<string, string> GetUsers()
        {
            throw new NotImplementedException();
        }

        public ModesUserInfo GetUserInfo(string login)
        {
            throw new NotImplementedException();
        }

        public void SetStartOfflineTime(DateTime dt)
        {
            throw new NotImplementedException();
        }

        public DateTime? GetStartOffline()
        {
            throw new NotImplementedException();
        }

        public void FixIdentityBug()
        {
            throw new NotImplementedException();
        }

        public IDictionary<SyncZone, string> GetSyncZoneConfig()
        {
            throw new NotImplementedException();
        }

        public ICollection<string> GetConnectionEndPoins()
        {
            throw new NotImplementedException();
        }

        public void SetConnectionEndPoin(string server)
        {
            throw new NotImplementedException();
        }

        public string GetSqlUid()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Версии НСИ в кэше по ключам вида "db.model_sz0".
        /// </summary>
        public Dictionary<string, DateTime> GetVersionNSI(string login)
        {
            throw new NotImplementedException();
        }
    }
}
