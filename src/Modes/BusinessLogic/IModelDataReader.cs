using System;
using Modes.Common;

namespace Modes.BusinessLogic
{
    /// <summary>
    /// Чтение сохраненных значений в срез модели.
    /// </summary>
    public interface IModelDataReader
    {
        void Read(IModesTimeSlice ts, DateTime dt, int idLayer, int modelType, int valueSource, CardUser user,
            int[] idInnerFilter = null, int[] idParamFilter = null, bool keepOtherLayerComment = false);
    }
}
