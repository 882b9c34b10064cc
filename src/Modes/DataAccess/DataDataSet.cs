/*
 * A typed DataSet with one table, MODES_VarVal, that holds per-point parameter values of objects
 * by day, layer and source. The table declares its columns in its constructor and overrides the
 * DataTable factory hooks, so clones and new rows get MODES_VarValDataTable and MODES_VarValRow.
 * The row class exposes each column as a typed property. DeleteData marks matching rows as deleted
 * rather than dropping them, so the deletions can still be read from row states.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Modes.DataAccess
{
    /// <summary>
    /// Значения параметров объектов.
    /// </summary>
    public class DataDataSet : DataSet
    {
        public DataDataSet()
        {
            DataSetName = "DataDataSet";
            // The property below finds the table by name, so the table constructor must keep
            // TableName "MODES_VarVal".
            Tables.Add(new MODES_VarValDataTable());
        }

        public MODES_VarValDataTable MODES_VarVal
        {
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
                // No primary key or non-null rule is declared, so duplicate points and DBNull
                // values are accepted.
                Columns.Add(new DataColumn("idObject", typeof(int)));
                Columns.Add(new DataColumn("idParam", typeof(int)));
                Columns.Add(new DataColumn("dt", typeof(DateTime)));
                Columns.Add(new DataColumn("point", typeof(int)));
                Columns.Add(new DataColumn("idLayer", typeof(int)));
                Columns.Add(new DataColumn("idSource", typeof(int)));
                Columns.Add(new DataColumn("user", typeof(int)));
                Columns.Add(new DataColumn("dtWrite", typeof(DateTime)));
                Columns.Add(new DataColumn("action", typeof(int)));
                // число; у строкового параметра - текст
                Columns.Add(new DataColumn("value", typeof(object)));
                Columns.Add(new DataColumn("comment", typeof(string)));
            }

            /// <summary>
            /// Rows.Count also counts rows marked Deleted until changes are accepted.
            /// </summary>
            public int Count
            {
                get { return Rows.Count; }
            }

            /// <summary>
            /// Помечает удаленными строки объектов idObjects с указанными слоем и источником.
            /// </summary>
            public void DeleteData(int[] idObjects, int idLayer, int idSource)
            {
                HashSet<int> objects = new HashSet<int>(idObjects);
                // Deleted and detached rows are skipped. The ToList snapshot is needed because
                // deleting an Added row removes it from Rows, which would change the collection
                // while it is being enumerated. Because of short-circuiting, idLayer and idSource
                // are read only for rows of the listed objects.
                foreach (MODES_VarValRow row in this.Where(n => n.RowState != DataRowState.Deleted && n.RowState != DataRowState.Detached).ToList())
                {
                    if (objects.Contains(row.idObject) && row.idLayer == idLayer && row.idSource == idSource)
                    {
                        // An Added row is removed completely; other rows stay with state Deleted
                        // until changes are accepted.
                        row.Delete();
                    }
                }
            }

            /// <summary>
            /// Used by Clone and Copy, so copies are also MODES_VarValDataTable.
            /// </summary>
            protected override DataTable CreateInstance()
            {
                return new MODES_VarValDataTable();
            }

            /// <summary>
            /// Makes NewRow and loaded rows MODES_VarValRow, so the typed enumeration in DeleteData
            /// can cast every row.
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

            /// <summary>
            /// Casting DBNull to int throws InvalidCastException, which is rethrown as
            /// StrongTypingException naming the column.
            /// </summary>
            public int idObject
            {
                get
                {
                    try
                    {
                        return (int)this["idObject"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'idObject' in table 'MODES_VarVal' is DBNull.", e);
                    }
                }
                set { this["idObject"] = value; }
            }

            public int idParam
            {
                // idParam, dt and point do not wrap the cast, so DBNull here gives a plain
                // InvalidCastException.
                get { return (int)this["idParam"]; }
                set { this["idParam"] = value; }
            }

            /// <summary>
            /// Начало суток (системное время).
            /// </summary>
            public DateTime dt
            {
                get { return (DateTime)this["dt"]; }
                set { this["dt"] = value; }
            }

            /// <summary>
            /// Номер точки в сутках.
            /// </summary>
            public int point
            {
                get { return (int)this["point"]; }
                set { this["point"] = value; }
            }

            public int idLayer
            {
                get
                {
                    try
                    {
                        return (int)this["idLayer"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'idLayer' in table 'MODES_VarVal' is DBNull.", e);
                    }
                }
                set { this["idLayer"] = value; }
            }

            public int idSource
            {
                get
                {
                    try
                    {
                        return (int)this["idSource"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'idSource' in table 'MODES_VarVal' is DBNull.", e);
                    }
                }
                set { this["idSource"] = value; }
            }

            public int user
            {
                get
                {
                    try
                    {
                        return (int)this["user"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'user' in table 'MODES_VarVal' is DBNull.", e);
                    }
                }
                set { this["user"] = value; }
            }

            public DateTime dtWrite
            {
                get
                {
                    try
                    {
                        return (DateTime)this["dtWrite"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'dtWrite' in table 'MODES_VarVal' is DBNull.", e);
                    }
                }
                set { this["dtWrite"] = value; }
            }

            public int action
            {
                get
                {
                    try
                    {
                        return (int)this["action"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'action' in table 'MODES_VarVal' is DBNull.", e);
                    }
                }
                set { this["action"] = value; }
            }

            public double value
            {
                get
                {
                    try
                    {
                        return Convert.ToDouble(this["value"]);
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'value' in table 'MODES_VarVal' is DBNull.", e);
                    }
                }
                // The setter takes only a double; text for a string parameter has to be written
                // through the indexer.
                set { this["value"] = value; }
            }

            public string comment
            {
                // DBNull reads as null and null writes as DBNull, so this property never throws
                // for an empty value.
                get { return IsNull("comment") ? null : (string)this["comment"]; }
                set { this["comment"] = (object)value ?? DBNull.Value; }
            }
        }
    }
}
