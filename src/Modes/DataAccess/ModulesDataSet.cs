/*
 * Defines an in-memory DataSet of module versions: each MODES_Modules row pairs a module kind with
 * the date the version takes effect and the module's assembly bytes. The table is keyed on an
 * auto-incrementing id that counts down from -1, so rows added on the client get negative ids.
 * AddMODES_ModulesRow fills a row and adds it, and the typed row properties map each column to a
 * C# type.
 */
using System;
using System.Data;

namespace Modes.DataAccess
{
    /// <summary>
    /// Наборы модулей расчета (сырые данные модулей).
    /// </summary>
    public class ModulesDataSet : DataSet
    {
        public ModulesDataSet()
        {
            DataSetName = "ModulesDataSet";
            Tables.Add(new MODES_ModulesDataTable());
        }

        public MODES_ModulesDataTable MODES_Modules
        {
            get { return (MODES_ModulesDataTable)Tables["MODES_Modules"]; }
        }

        /// <summary>
        /// Версии модулей: вид модуля, дата начала действия, сборка.
        /// </summary>
        public class MODES_ModulesDataTable : TypedTableBase<MODES_ModulesRow>
        {
            public MODES_ModulesDataTable()
            {
                TableName = "MODES_Modules";
                DataColumn id = new DataColumn("id", typeof(int));
                // новые строки получают отрицательные id до сохранения на сервере
                id.AutoIncrement = true;
                // With seed -1 and step -1, the first added row gets id -1 and the second gets -2.
                id.AutoIncrementSeed = -1;
                id.AutoIncrementStep = -1;
                Columns.Add(id);
                Columns.Add(new DataColumn("module", typeof(int)));
                Columns.Add(new DataColumn("dtBegin", typeof(DateTime)));
                Columns.Add(new DataColumn("data", typeof(byte[])));
                // Because id is the primary key, Rows.Find can look rows up by id, and adding a
                // row whose id already exists throws a ConstraintException.
                PrimaryKey = new DataColumn[] { id };
            }

            /// <summary>
            /// The id is not passed in; the auto-increment column supplies it. Rows.Add attaches
            /// the row with state Added, so the returned row can be read at once.
            /// </summary>
            public MODES_ModulesRow AddMODES_ModulesRow(int module, DateTime dtBegin, byte[] data)
            {
                MODES_ModulesRow row = (MODES_ModulesRow)NewRow();
                row.module = module;
                row.dtBegin = dtBegin;
                row.data = data;
                Rows.Add(row);
                return row;
            }

            /// <summary>
            /// Lets Clone and Copy produce a MODES_ModulesDataTable, which keeps the typed
            /// AddMODES_ModulesRow method and row type available on copies.
            /// </summary>
            protected override DataTable CreateInstance()
            {
                return new MODES_ModulesDataTable();
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new MODES_ModulesRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(MODES_ModulesRow);
            }
        }

        /// <summary>
        /// Строка таблицы MODES_Modules.
        /// </summary>
        public class MODES_ModulesRow : DataRow
        {
            internal MODES_ModulesRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public int id
            {
                // This cast throws if the cell holds DBNull; the getters for module and dtBegin
                // behave the same way.
                get { return (int)this["id"]; }
                set { this["id"] = value; }
            }

            /// <summary>
            /// Вид модуля (ModesModule).
            /// </summary>
            public int module
            {
                // Stores the ModesModule value as its underlying int, for example CalcDll as 0 and
                // CheckDll as 2; callers cast it back to ModesModule.
                get { return (int)this["module"]; }
                set { this["module"] = value; }
            }

            public DateTime dtBegin
            {
                get { return (DateTime)this["dtBegin"]; }
                set { this["dtBegin"] = value; }
            }

            /// <summary>
            /// Сборка модуля.
            /// </summary>
            public byte[] data
            {
                // This is the only nullable column accessor: DBNull reads back as null, and the
                // setter stores a null array as DBNull.
                get { return IsNull("data") ? null : (byte[])this["data"]; }
                set { this["data"] = (object)value ?? DBNull.Value; }
            }
        }
    }
}
