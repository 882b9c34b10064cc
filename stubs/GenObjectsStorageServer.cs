// Stand-in for the server's own storage of generation objects (Modes.DataAccess.GenObjectsStorageServer): on the
// server it is the server's database. Here it is a Database over the database of the server stand-in that the
// client is connected to (see ServiceClient.cs); without a connected server it cannot be opened.
using Microsoft.Practices.EnterpriseLibrary.Data;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.NetAccess;

namespace Modes.DataAccess
{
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
            IAggregateApi api = ModesAggregateApiFactory.GetAggregateApi();
            ServiceClient client = api == null ? null : api.serviceClient as ServiceClient;
            if (client == null || client.Db == null)
            {
                throw new ModesCommonExeption("Нет подключения к серверу");
            }
            return client.Db.ConnectionString;
        }
    }
}
