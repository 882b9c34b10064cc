/*
 * Contract for data 53500: saving and deleting values, refreshing and preparing generation objects
 * for editing, per-value comments and history, and locking stations.
 */
using System;
using System.Collections.Generic;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess;

namespace Modes.Api
{
    /// <summary>
    /// Работа с данными 53500: сохранение, обновление объектов, комментарии, история, блокировка станций.
    /// </summary>
    public interface IApiMaket53500
    {
        ResultOperation SaveData53500(IList<QuerySaveData> queries);

        /// <summary>
        /// dt and idArea are optional and default to null.
        /// </summary>
        void RefreshGenObjects(IList<IGenObject> genObjs, int sourceType, int idTask, DateTime? dt = null, int? idArea = null);

        /// <summary>
        /// Returns an array of objects rather than a single object.
        /// </summary>
        IGenObject[] RefreshGenObject(IGenObject genObj, int dataWnd, int sourceType, int idTask, DateTime? date = null);

        void PrepareForEdit(IList<IGenObject> genObjs);

        void SetComment53500(int objInner, int idPar, DateTime dt, int idLayer, string comment);

        CommentInfo GetComment53500(int objInner, int idPar, DateTime dt, int idLayer);

        HistoryValue[] GetHistory53500(int objInner, int idPar, DateTime dt);

        ResultOperation DeleteData53500(int[] objInners, int idLayer, int idSource, DateTime dt);

        /// <summary>
        /// Takes the stations to lock and returns one List&lt;InfoLock&gt;; ResetBlockStations
        /// accepts the same kind of list.
        /// </summary>
        List<InfoLock> BlockStations(List<TaskToLock> stationsToLock);

        void ResetBlockStations(List<TaskToLock> stationsToLock);
    }
}
