using System;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;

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

        /// <summary>
        /// Добавляет в target строки запроса (по совпадающим именам столбцов) как неизмененные.
        /// </summary>
        internal static void Fill(Database db, DbCommand cmd, DataTable target)
        {
            using (IDataReader reader = db.ExecuteReader(cmd))
            {
                while (reader.Read())
                {
                    DataRow row = target.NewRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        string name = reader.GetName(i);
                        if (target.Columns.Contains(name))
                        {
                            row[name] = reader.IsDBNull(i) ? DBNull.Value : reader.GetValue(i);
                        }
                    }
                    target.Rows.Add(row);
                }
            }
            target.AcceptChanges();
        }

        /// <summary>
        /// Дата для параметра запроса: в базе даты хранятся без признака UTC.
        /// </summary>
        internal static DateTime Plain(DateTime dt)
        {
            return DateTime.SpecifyKind(dt, DateTimeKind.Unspecified);
        }
    }
}
