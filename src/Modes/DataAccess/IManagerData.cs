/*
 * Declares reading one day's parameter values, saving changed value rows with a history flag,
 * per-cell comments, and the value history of one parameter. ManagerData implements it.
 */
using System;
using System.Collections.Generic;
using Modes.BusinessLogic;

namespace Modes.DataAccess
{
    /// <summary>
    /// Значения параметров объектов, комментарии и история значений.
    /// </summary>
    public interface IManagerData
    {
        /// <summary>
        /// In ManagerData, the defaults 0, 0 and null mean no source, task or parameter filter.
        /// </summary>
        DataDataSet GetActualDataForObjects(IList<int> objInners, DateTime dt, int sourceType = 0, int idTask = 0, IList<int> idParams = null);

        void Update(DataDataSet data, int userId, bool writeInHistory, bool overrideAuthRoles);

        void SetComment(int objInner, int idPar, DateTime dt, int idLayer, string comment, int userId);

        CommentInfo GetComment(int objInner, int idPar, DateTime dt, int idLayer);

        DataDataSet GetHistory(int objInner, int idPar, DateTime dt);
    }
}
