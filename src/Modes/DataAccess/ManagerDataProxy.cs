/*
 * Forwards data-value work to the server through the service client: actual values for objects,
 * updates, per-layer comments and history. The model type given at construction goes into the
 * value, update and history calls, but not into the comment calls. Nothing is cached here, so each
 * method makes one client call, and any exception from the client reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Modes.BusinessLogic;
using Modes.NetAccess;

namespace Modes.DataAccess
{
    /// <summary>
    /// Значения параметров на сервере.
    /// </summary>
    public class ManagerDataProxy : IManagerData
    {
        private readonly IServiceClient _serviceClient;
        private readonly ModelType _modelType;

        public ManagerDataProxy(IServiceClient serviceClient, ModelType modelType)
        {
            _serviceClient = serviceClient;
            _modelType = modelType;
        }

        public DataDataSet GetActualDataForObjects(IList<int> objInners, DateTime dt, int sourceType = 0, int idTask = 0, IList<int> idParams = null)
        {
            // Lists are copied to arrays for the client call. A null list stays null and does not
            // become an empty array.
            return _serviceClient.GetActualDataForObjects(_modelType, objInners == null ? null : objInners.ToArray(), dt, sourceType, idTask,
                idParams == null ? null : idParams.ToArray());
        }

        public void Update(DataDataSet data, int userId, bool writeInHistory, bool overrideAuthRoles)
        {
            _serviceClient.Update(_modelType, data, userId, writeInHistory, overrideAuthRoles);
        }

        public void SetComment(int objInner, int idPar, DateTime dt, int idLayer, string comment, int userId)
        {
            // Автора комментария сервер берет из подключения.
            _serviceClient.SetComment53500(objInner, idPar, dt, idLayer, comment);
        }

        public CommentInfo GetComment(int objInner, int idPar, DateTime dt, int idLayer)
        {
            return _serviceClient.GetComment53500(objInner, idPar, dt, idLayer);
        }

        public DataDataSet GetHistory(int objInner, int idPar, DateTime dt)
        {
            return _serviceClient.GetHistory(_modelType, objInner, idPar, dt);
        }
    }
}
