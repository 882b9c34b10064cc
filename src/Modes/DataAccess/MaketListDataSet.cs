/*
 * Holds makets as three in-memory tables: headers in MODES_Makets, each maket's objects in
 * MODES_MaketObjects and per-point parameter values in MODES_MaketValues. Rows of the second and
 * third tables point back to a header only by equal maketMrid values, since no relation, key or
 * constraint is declared. Typed row classes wrap column access. Required columns throw
 * StrongTypingException or InvalidCastException when the cell is DBNull. Optional columns map
 * DBNull to null or false and write null back as DBNull.
 */
using System;
using System.Data;

namespace Modes.DataAccess
{
    /// <summary>
    /// Макеты: заголовки, состав объектов и значения.
    /// </summary>
    public class MaketListDataSet : DataSet
    {
        /// <summary>
        /// All three tables are created and added here, so every table accessor below finds its
        /// table. DataSetName also becomes the root element name when the set is written as XML.
        /// </summary>
        public MaketListDataSet()
        {
            DataSetName = "MaketListDataSet";
            Tables.Add(new MODES_MaketsDataTable());
            Tables.Add(new MODES_MaketObjectsDataTable());
            Tables.Add(new MODES_MaketValuesDataTable());
        }

        /// <summary>
        /// Looks the table up by the name its constructor sets. If that TableName were changed,
        /// Tables[...] would return null and this accessor would return null instead of throwing.
        /// </summary>
        public MODES_MaketsDataTable MODES_Makets
        {
            get { return (MODES_MaketsDataTable)Tables["MODES_Makets"]; }
        }

        /// <summary>
        /// Same name lookup as MODES_Makets, tied to the TableName set in
        /// MODES_MaketObjectsDataTable.
        /// </summary>
        public MODES_MaketObjectsDataTable MODES_MaketObjects
        {
            get { return (MODES_MaketObjectsDataTable)Tables["MODES_MaketObjects"]; }
        }

        /// <summary>
        /// Same name lookup, tied to the TableName set in MODES_MaketValuesDataTable.
        /// </summary>
        public MODES_MaketValuesDataTable MODES_MaketValues
        {
            get { return (MODES_MaketValuesDataTable)Tables["MODES_MaketValues"]; }
        }

        /// <summary>
        /// Заголовки макетов.
        /// </summary>
        public class MODES_MaketsDataTable : TypedTableBase<MODES_MaketsRow>
        {
            /// <summary>
            /// Defines thirteen columns with no AllowDBNull limits or unique constraint. Any cell,
            /// mrid included, may hold DBNull, and two rows may share an mrid. The typed getters
            /// decide what a DBNull means when it is read.
            /// </summary>
            public MODES_MaketsDataTable()
            {
                TableName = "MODES_Makets";
                Columns.Add(new DataColumn("mrid", typeof(Guid)));
                Columns.Add(new DataColumn("dtTarget", typeof(DateTime)));
                Columns.Add(new DataColumn("idArea", typeof(int)));
                Columns.Add(new DataColumn("idTask", typeof(int)));
                Columns.Add(new DataColumn("idLayer", typeof(int)));
                Columns.Add(new DataColumn("state", typeof(int)));
                Columns.Add(new DataColumn("sender", typeof(string)));
                Columns.Add(new DataColumn("comment", typeof(string)));
                Columns.Add(new DataColumn("MPPMReply", typeof(string)));
                Columns.Add(new DataColumn("MPPMComment", typeof(string)));
                Columns.Add(new DataColumn("dtCreated", typeof(DateTime)));
                Columns.Add(new DataColumn("dtReceived", typeof(DateTime)));
                Columns.Add(new DataColumn("dtSent", typeof(DateTime)));
            }

            /// <summary>
            /// Positional access by row index, not by mrid. An index outside 0 to Rows.Count - 1
            /// throws from Rows.
            /// </summary>
            public MODES_MaketsRow this[int index]
            {
                get { return (MODES_MaketsRow)Rows[index]; }
            }

            /// <summary>
            /// DataTable calls this when cloning or copying, so a copy remains
            /// MODES_MaketsDataTable with typed rows.
            /// </summary>
            protected override DataTable CreateInstance()
            {
                return new MODES_MaketsDataTable();
            }

            /// <summary>
            /// Makes NewRow and rows loaded by the framework instances of MODES_MaketsRow, which
            /// the cast in the indexer and typed enumeration rely on.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new MODES_MaketsRow(builder);
            }

            /// <summary>
            /// Tells DataTable which row type to use when it builds row arrays, for example for
            /// Select results.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(MODES_MaketsRow);
            }
        }

        /// <summary>
        /// Строка таблицы MODES_Makets.
        /// </summary>
        public class MODES_MaketsRow : DataRow
        {
            /// <summary>
            /// Rows are created only by the table through NewRowFromBuilder; callers obtain one
            /// from NewRow.
            /// </summary>
            internal MODES_MaketsRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public Guid mrid
            {
                get
                {
                    // A DBNull cell fails the unboxing cast with InvalidCastException, which is
                    // rethrown as StrongTypingException naming the column. Every value-type column
                    // of this row follows the same pattern.
                    try
                    {
                        return (Guid)this["mrid"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'mrid' in table 'MODES_Makets' is DBNull.", e);
                    }
                }
                // The setter stores the value as given; this property cannot write DBNull, so
                // clearing the cell needs the DataRow indexer or SetNull.
                set { this["mrid"] = value; }
            }

            public DateTime dtTarget
            {
                get
                {
                    try
                    {
                        return (DateTime)this["dtTarget"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'dtTarget' in table 'MODES_Makets' is DBNull.", e);
                    }
                }
                set { this["dtTarget"] = value; }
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
                        throw new StrongTypingException("The value for column 'idArea' in table 'MODES_Makets' is DBNull.", e);
                    }
                }
                set { this["idArea"] = value; }
            }

            /// <summary>
            /// idTask, idLayer and state are required in the same way: reading them on a new row
            /// before they are set throws StrongTypingException.
            /// </summary>
            public int idTask
            {
                get
                {
                    try
                    {
                        return (int)this["idTask"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'idTask' in table 'MODES_Makets' is DBNull.", e);
                    }
                }
                set { this["idTask"] = value; }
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
                        throw new StrongTypingException("The value for column 'idLayer' in table 'MODES_Makets' is DBNull.", e);
                    }
                }
                set { this["idLayer"] = value; }
            }

            public int state
            {
                get
                {
                    try
                    {
                        return (int)this["state"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'state' in table 'MODES_Makets' is DBNull.", e);
                    }
                }
                set { this["state"] = value; }
            }

            /// <summary>
            /// Optional text: DBNull reads as null, and assigning null stores DBNull, so null
            /// round-trips in both directions.
            /// </summary>
            public string sender
            {
                get { return IsNull("sender") ? null : (string)this["sender"]; }
                set { this["sender"] = (object)value ?? DBNull.Value; }
            }

            public string comment
            {
                get { return IsNull("comment") ? null : (string)this["comment"]; }
                set { this["comment"] = (object)value ?? DBNull.Value; }
            }

            /// <summary>
            /// Uses the same IsNull test as the comment getter, so it is true exactly when that
            /// getter returns null.
            /// </summary>
            public bool IscommentNull()
            {
                return IsNull("comment");
            }

            /// <summary>
            /// MPPMReply and MPPMComment follow the same null-to-DBNull mapping as sender and
            /// comment.
            /// </summary>
            public string MPPMReply
            {
                get { return IsNull("MPPMReply") ? null : (string)this["MPPMReply"]; }
                set { this["MPPMReply"] = (object)value ?? DBNull.Value; }
            }

            public bool IsMPPMReplyNull()
            {
                return IsNull("MPPMReply");
            }

            public string MPPMComment
            {
                get { return IsNull("MPPMComment") ? null : (string)this["MPPMComment"]; }
                set { this["MPPMComment"] = (object)value ?? DBNull.Value; }
            }

            /// <summary>
            /// dtCreated, dtReceived and dtSent are required like dtTarget. On a partly filled
            /// header, reading one that was never set throws StrongTypingException, so test it with
            /// IsNull first.
            /// </summary>
            public DateTime dtCreated
            {
                get
                {
                    try
                    {
                        return (DateTime)this["dtCreated"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'dtCreated' in table 'MODES_Makets' is DBNull.", e);
                    }
                }
                set { this["dtCreated"] = value; }
            }

            public DateTime dtReceived
            {
                get
                {
                    try
                    {
                        return (DateTime)this["dtReceived"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'dtReceived' in table 'MODES_Makets' is DBNull.", e);
                    }
                }
                set { this["dtReceived"] = value; }
            }

            public DateTime dtSent
            {
                get
                {
                    try
                    {
                        return (DateTime)this["dtSent"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'dtSent' in table 'MODES_Makets' is DBNull.", e);
                    }
                }
                set { this["dtSent"] = value; }
            }
        }

        /// <summary>
        /// Состав объектов макетов.
        /// </summary>
        public class MODES_MaketObjectsDataTable : TypedTableBase<MODES_MaketObjectsRow>
        {
            /// <summary>
            /// Four columns. infrangible and idLayerAccept are optional, while maketMrid and
            /// idObject are read as required.
            /// </summary>
            public MODES_MaketObjectsDataTable()
            {
                TableName = "MODES_MaketObjects";
                Columns.Add(new DataColumn("maketMrid", typeof(Guid)));
                Columns.Add(new DataColumn("idObject", typeof(int)));
                Columns.Add(new DataColumn("infrangible", typeof(bool)));
                Columns.Add(new DataColumn("idLayerAccept", typeof(int)));
            }

            /// <summary>
            /// Rows.Remove deletes the row and accepts the deletion at once. It leaves no Deleted
            /// row for change tracking to find, unlike row.Delete.
            /// </summary>
            public void RemoveMODES_MaketObjectsRow(MODES_MaketObjectsRow row)
            {
                Rows.Remove(row);
            }

            protected override DataTable CreateInstance()
            {
                return new MODES_MaketObjectsDataTable();
            }

            /// <summary>
            /// Same role as in MODES_MaketsDataTable: new and loaded rows become
            /// MODES_MaketObjectsRow.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new MODES_MaketObjectsRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(MODES_MaketObjectsRow);
            }
        }

        /// <summary>
        /// Строка таблицы MODES_MaketObjects.
        /// </summary>
        public class MODES_MaketObjectsRow : DataRow
        {
            /// <summary>
            /// Created only by the table, like MODES_MaketsRow.
            /// </summary>
            internal MODES_MaketObjectsRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public Guid maketMrid
            {
                // Plain unboxing cast without the StrongTypingException wrapper, so a DBNull here
                // surfaces as InvalidCastException.
                get { return (Guid)this["maketMrid"]; }
                set { this["maketMrid"] = value; }
            }

            /// <summary>
            /// Неделимый объект (станция).
            /// </summary>
            public bool infrangible
            {
                // A DBNull flag reads as false, so callers see an unset flag and an explicit false
                // alike; only IsNull("infrangible") tells them apart.
                get { return !IsNull("infrangible") && (bool)this["infrangible"]; }
                set { this["infrangible"] = value; }
            }

            /// <summary>
            /// Слой, в который акцептованы значения объекта; null - не акцептован.
            /// </summary>
            public int? idLayerAccept
            {
                // Example: writing 3 stores 3 and reads back 3; writing null stores DBNull, which
                // reads back as null.
                get { return IsNull("idLayerAccept") ? (int?)null : (int)this["idLayerAccept"]; }
                set { this["idLayerAccept"] = (object)value ?? DBNull.Value; }
            }

            public int idObject
            {
                // Unlike maketMrid, a DBNull here is reported as StrongTypingException naming the
                // column and table.
                get
                {
                    try
                    {
                        return (int)this["idObject"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'idObject' in table 'MODES_MaketObjects' is DBNull.", e);
                    }
                }
                set { this["idObject"] = value; }
            }
        }

        /// <summary>
        /// Значения параметров объектов макетов.
        /// </summary>
        public class MODES_MaketValuesDataTable : TypedTableBase<MODES_MaketValuesRow>
        {
            /// <summary>
            /// Eight columns. A row describes one point of one parameter of one object within one
            /// maket. Nothing in the table stops two rows for the same point.
            /// </summary>
            public MODES_MaketValuesDataTable()
            {
                TableName = "MODES_MaketValues";
                Columns.Add(new DataColumn("maketMrid", typeof(Guid)));
                Columns.Add(new DataColumn("idObject", typeof(int)));
                Columns.Add(new DataColumn("idParam", typeof(int)));
                Columns.Add(new DataColumn("point", typeof(int)));
                Columns.Add(new DataColumn("idSource", typeof(int)));
                Columns.Add(new DataColumn("value", typeof(double)));
                Columns.Add(new DataColumn("oldValue", typeof(double)));
                Columns.Add(new DataColumn("oldSource", typeof(int)));
            }

            /// <summary>
            /// Same as removal in MODES_MaketObjectsDataTable: the row leaves the table without a
            /// Deleted state.
            /// </summary>
            public void RemoveMODES_MaketValuesRow(MODES_MaketValuesRow row)
            {
                Rows.Remove(row);
            }

            protected override DataTable CreateInstance()
            {
                return new MODES_MaketValuesDataTable();
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                // New and loaded rows become MODES_MaketValuesRow.
                return new MODES_MaketValuesRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(MODES_MaketValuesRow);
            }
        }

        /// <summary>
        /// Строка таблицы MODES_MaketValues.
        /// </summary>
        public class MODES_MaketValuesRow : DataRow
        {
            internal MODES_MaketValuesRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public Guid maketMrid
            {
                get { return (Guid)this["maketMrid"]; }
                set { this["maketMrid"] = value; }
            }

            /// <summary>
            /// Номер точки в сутках.
            /// </summary>
            public int point
            {
                // point, idSource and maketMrid use plain casts, so reading one that was never set
                // throws InvalidCastException.
                get { return (int)this["point"]; }
                set { this["point"] = value; }
            }

            /// <summary>
            /// Источник значения (ValueSource).
            /// </summary>
            public int idSource
            {
                get { return (int)this["idSource"]; }
                set { this["idSource"] = value; }
            }

            public double? value
            {
                // A null value is stored as DBNull and stays distinct from 0. A point whose value
                // is null still exists as a row.
                get { return IsNull("value") ? (double?)null : (double)this["value"]; }
                set { this["value"] = (object)value ?? DBNull.Value; }
            }

            /// <summary>
            /// Значение слоя до акцепта.
            /// </summary>
            public double? oldValue
            {
                // Example: if before acceptance the layer held 12.5 from source 2, then oldValue =
                // 12.5 and oldSource = 2. If the layer held nothing, both are written as null and
                // read back as null.
                get { return IsNull("oldValue") ? (double?)null : (double)this["oldValue"]; }
                set { this["oldValue"] = (object)value ?? DBNull.Value; }
            }

            /// <summary>
            /// Источник значения слоя до акцепта; null - значения не было.
            /// </summary>
            public int? oldSource
            {
                // Read independently of oldValue: each getter checks only its own cell for DBNull.
                get { return IsNull("oldSource") ? (int?)null : (int)this["oldSource"]; }
                set { this["oldSource"] = (object)value ?? DBNull.Value; }
            }

            public int idObject
            {
                get
                {
                    // idObject and idParam, unlike point and idSource, wrap the failed DBNull cast
                    // in StrongTypingException.
                    try
                    {
                        return (int)this["idObject"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'idObject' in table 'MODES_MaketValues' is DBNull.", e);
                    }
                }
                set { this["idObject"] = value; }
            }

            public int idParam
            {
                get
                {
                    try
                    {
                        return (int)this["idParam"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'idParam' in table 'MODES_MaketValues' is DBNull.", e);
                    }
                }
                set { this["idParam"] = value; }
            }
        }
    }
}
