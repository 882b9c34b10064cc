using System;

namespace Modes.DataAccess
{
    /// <summary>
    /// Операции над наборами данных значений.
    /// </summary>
    public static class DataUtil
    {
        /// <summary>
        /// Добавляет строки значений source в target, сохраняя их состояние (добавлена, изменена, удалена).
        /// </summary>
        public static void MergeVarValuesDatasets(DataDataSet target, DataDataSet source)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            if (source == null)
            {
                return;
            }

            target.MODES_VarVal.Merge(source.MODES_VarVal);
        }
    }
}
