/*
 * A typed DataSet for equipment objects with two tables. MODES_Objects is a typed table of objects
 * with their type, area, owner, order and validity dates. MODES_ConstValues is an untyped table of
 * constant parameter values stored as text and keyed by object id and parameter id. The typed
 * table follows the usual pattern: it declares its columns in its constructor, overrides the
 * factory hooks so clones and rows get the typed classes, and uses row properties that turn DBNull
 * into a StrongTypingException for ints or null for strings.
 */
using System;
using System.Data;

namespace Modes.DataAccess
{
    /// <summary>
    /// Оборудование (объекты генерации).
    /// </summary>
    public class EquipmentsDataSet : DataSet
    {
        public EquipmentsDataSet()
        {
            DataSetName = "EquipmentsDataSet";
            Tables.Add(new MODES_ObjectsDataTable());
            // This table stays a plain DataTable, so its rows are read through the indexer by
            // column name.
            DataTable constValues = new DataTable("MODES_ConstValues");
            constValues.Columns.Add("idObject", typeof(int));
            constValues.Columns.Add("idParam", typeof(int));
            // Values of any parameter type are held as strings, and callers convert them.
            constValues.Columns.Add("value", typeof(string));
            Tables.Add(constValues);
        }

        /// <summary>
        /// Значения постоянных параметров объектов.
        /// </summary>
        public DataTable MODES_ConstValues
        {
            get { return Tables["MODES_ConstValues"]; }
        }

        public MODES_ObjectsDataTable MODES_Objects
        {
            get { return (MODES_ObjectsDataTable)Tables["MODES_Objects"]; }
        }

        /// <summary>
        /// Объекты оборудования.
        /// </summary>
        public class MODES_ObjectsDataTable : TypedTableBase<MODES_ObjectsRow>
        {
            public MODES_ObjectsDataTable()
            {
                TableName = "MODES_Objects";
                // No primary key is declared. idOwner, ord, dt1 and dt2 have no row properties and
                // are read through the indexer.
                Columns.Add(new DataColumn("inner", typeof(int)));
                Columns.Add(new DataColumn("name", typeof(string)));
                Columns.Add(new DataColumn("description", typeof(string)));
                Columns.Add(new DataColumn("idObjectType", typeof(int)));
                Columns.Add(new DataColumn("idArea", typeof(int)));
                Columns.Add(new DataColumn("idOwner", typeof(int)));
                Columns.Add(new DataColumn("ord", typeof(int)));
                Columns.Add(new DataColumn("dt1", typeof(DateTime)));
                Columns.Add(new DataColumn("dt2", typeof(DateTime)));
            }

            /// <summary>
            /// Used by Clone and Copy, so copies keep the typed table class.
            /// </summary>
            protected override DataTable CreateInstance()
            {
                return new MODES_ObjectsDataTable();
            }

            /// <summary>
            /// Makes every new or loaded row a MODES_ObjectsRow, so casts to that type succeed.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new MODES_ObjectsRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(MODES_ObjectsRow);
            }
        }

        /// <summary>
        /// Строка таблицы MODES_Objects.
        /// </summary>
        public class MODES_ObjectsRow : DataRow
        {
            internal MODES_ObjectsRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public int inner
            {
                get
                {
                    try
                    {
                        // DBNull in inner gives StrongTypingException naming the column, not
                        // InvalidCastException.
                        return (int)this["inner"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'inner' in table 'MODES_Objects' is DBNull.", e);
                    }
                }
                set { this["inner"] = value; }
            }

            public string name
            {
                // A null name reads as null rather than throwing, and writing null stores DBNull.
                get { return IsNull("name") ? null : (string)this["name"]; }
                set { this["name"] = (object)value ?? DBNull.Value; }
            }

            public string description
            {
                get { return IsNull("description") ? null : (string)this["description"]; }
                set { this["description"] = (object)value ?? DBNull.Value; }
            }

            public int idObjectType
            {
                get
                {
                    try
                    {
                        // A row without a type throws here, so code that reads a row's type needs
                        // the column filled.
                        return (int)this["idObjectType"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'idObjectType' in table 'MODES_Objects' is DBNull.", e);
                    }
                }
                set { this["idObjectType"] = value; }
            }

            public int idArea
            {
                get
                {
                    try
                    {
                        return (int)this["idArea"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'idArea' in table 'MODES_Objects' is DBNull.", e);
                    }
                }
                set { this["idArea"] = value; }
            }

            /// <summary>
            /// Only idArea has a null check. For a row with DBNull idArea, this returns true and
            /// reading idArea throws StrongTypingException, so check this first.
            /// </summary>
            public bool IsidAreaNull()
            {
                return IsNull("idArea");
            }
        }
    }
}
