/*
 * Defines an in-memory DataSet holding a single table, MODES_VarVal, whose rows carry parameter
 * values for model objects. The constructor creates and registers that table, and the MODES_VarVal
 * property reads it back by name. The row class adds no typed properties, so callers read and
 * write cells through the DataRow indexer using the column names set up in the table constructor.
 */
using System;
using System.Data;

namespace Modes.DataAccess
{
    /// <summary>
    /// Хранилище значений параметров для обновления объектов модели.
    /// </summary>
    public class ModesStorageDataSet : DataSet
    {
        public ModesStorageDataSet()
        {
            DataSetName = "ModesStorageDataSet";
            Tables.Add(new MODES_VarValDataTable());
        }

        public MODES_VarValDataTable MODES_VarVal
        {
            // The lookup key must equal the TableName set in the table constructor; if the two
            // differ, the indexer finds no table and this property returns null.
            get { return (MODES_VarValDataTable)Tables["MODES_VarVal"]; }
        }

        /// <summary>
        /// Значения параметров объектов.
        /// </summary>
        public class MODES_VarValDataTable : TypedTableBase<MODES_VarValRow>
        {
            public MODES_VarValDataTable()
            {
                TableName = "MODES_VarVal";
                Columns.Add(new DataColumn("idObject", typeof(int)));
                Columns.Add(new DataColumn("idLayer", typeof(int)));
                Columns.Add(new DataColumn("idSource", typeof(int)));
                Columns.Add(new DataColumn("user", typeof(int)));
                Columns.Add(new DataColumn("dtWrite", typeof(DateTime)));
                Columns.Add(new DataColumn("action", typeof(int)));
                // Typed as object, so this column accepts a value of any type; readers have to
                // cast it themselves.
                Columns.Add(new DataColumn("value", typeof(object)));
                Columns.Add(new DataColumn("comment", typeof(string)));
            }

            /// <summary>
            /// DataTable calls this when cloning or copying, so copies are created as
            /// MODES_VarValDataTable rather than as a plain DataTable.
            /// </summary>
            protected override DataTable CreateInstance()
            {
                return new MODES_VarValDataTable();
            }

            /// <summary>
            /// Makes NewRow and data loading create MODES_VarValRow instances, which the typed
            /// enumeration of TypedTableBase expects.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new MODES_VarValRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(MODES_VarValRow);
            }
        }

        /// <summary>
        /// Строка таблицы MODES_VarVal.
        /// </summary>
        public class MODES_VarValRow : DataRow
        {
            internal MODES_VarValRow(DataRowBuilder builder)
                : base(builder)
            {
            }
        }
    }
}
