/*
 * Builds an in-memory typed DataSet with two tables, events and event parameters, linked by a
 * relation from MODES_Event.id to MODES_EventParams.idEvent. The constructor adds both tables
 * before the relation, because the relation finds its columns through the table properties, which
 * look tables up by name. Each table class overrides CreateInstance, NewRowFromBuilder and
 * GetRowType so that DataTable creates its own row subclass. Row classes expose columns as
 * properties, and an event row reaches its parameter rows through the named relation.
 */
using System;
using System.Data;

namespace Modes.DataAccess
{
    /// <summary>
    /// Журнал событий: события и их параметры.
    /// </summary>
    public class EventsDataSet : DataSet
    {
        public EventsDataSet()
        {
            DataSetName = "EventsDataSet";
            Tables.Add(new MODES_EventDataTable());
            Tables.Add(new MODES_EventParamsDataTable());
            // This Relations.Add overload also creates constraints: a unique constraint on
            // MODES_Event.id and a foreign-key constraint on idEvent. While constraints are
            // enforced, a second event with the same id, or a parameter row whose idEvent matches
            // no event id, raises an exception.
            Relations.Add(RelationEventParams, MODES_Event.Columns["id"], MODES_EventParams.Columns["idEvent"]);
        }

        public MODES_EventDataTable MODES_Event
        {
            // Tables["MODES_Event"] returns null if no table has that name, and the cast then
            // yields null rather than throwing.
            get { return (MODES_EventDataTable)Tables["MODES_Event"]; }
        }

        public MODES_EventParamsDataTable MODES_EventParams
        {
            get { return (MODES_EventParamsDataTable)Tables["MODES_EventParams"]; }
        }

        internal const string RelationEventParams = "FK_MODES_Event_MODES_EventParams";

        /// <summary>
        /// События.
        /// </summary>
        public class MODES_EventDataTable : TypedTableBase<MODES_EventRow>
        {
            public MODES_EventDataTable()
            {
                TableName = "MODES_Event";
                // Columns get only a name and a type. No primary key, default or AllowDBNull=false
                // is set, so any column can hold DBNull.
                Columns.Add(new DataColumn("id", typeof(int)));
                Columns.Add(new DataColumn("evId", typeof(int)));
                Columns.Add(new DataColumn("message", typeof(string)));
                Columns.Add(new DataColumn("host", typeof(string)));
            }

            /// <summary>
            /// DataTable.Clone and Copy create the new table through CreateInstance, so copies keep
            /// this typed table class and its row type.
            /// </summary>
            protected override DataTable CreateInstance()
            {
                return new MODES_EventDataTable();
            }

            /// <summary>
            /// NewRow and rows loaded into the table are built here, so every row of this table is
            /// a MODES_EventRow.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new MODES_EventRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(MODES_EventRow);
            }
        }

        /// <summary>
        /// Строка таблицы MODES_Event.
        /// </summary>
        public class MODES_EventRow : DataRow
        {
            internal MODES_EventRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public int evId
            {
                get
                {
                    try
                    {
                        // If the cell holds DBNull the unboxing cast throws InvalidCastException,
                        // which is rethrown as StrongTypingException with the original as the
                        // inner exception; test IsNull("evId") before reading a row that may lack
                        // it.
                        return (int)this["evId"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'evId' in table 'MODES_Event' is DBNull.", e);
                    }
                }
                set { this["evId"] = value; }
            }

            public string message
            {
                // DBNull is read as null, and the setter stores a null string as DBNull.Value, so
                // null round-trips through the row.
                get { return IsNull("message") ? null : (string)this["message"]; }
                set { this["message"] = (object)value ?? DBNull.Value; }
            }

            public bool IsmessageNull()
            {
                return IsNull("message");
            }

            public string host
            {
                get { return IsNull("host") ? null : (string)this["host"]; }
                set { this["host"] = (object)value ?? DBNull.Value; }
            }

            public bool IshostNull()
            {
                return IsNull("host");
            }

            public MODES_EventParamsRow[] GetMODES_EventParamsRows()
            {
                // The relation is found by RelationEventParams in the owning table's
                // ChildRelations. The cast holds because GetChildRows builds its array with the
                // child table's row type, which is MODES_EventParamsRow. An event with no
                // parameters gives an empty array.
                return (MODES_EventParamsRow[])GetChildRows(Table.ChildRelations[RelationEventParams]);
            }
        }

        /// <summary>
        /// Параметры событий.
        /// </summary>
        public class MODES_EventParamsDataTable : TypedTableBase<MODES_EventParamsRow>
        {
            public MODES_EventParamsDataTable()
            {
                TableName = "MODES_EventParams";
                // idEvent is the child side of the relation; the row class has no property for it,
                // so it is set by column name.
                Columns.Add(new DataColumn("idEvent", typeof(int)));
                Columns.Add(new DataColumn("idParam", typeof(int)));
                Columns.Add(new DataColumn("value", typeof(string)));
            }

            protected override DataTable CreateInstance()
            {
                return new MODES_EventParamsDataTable();
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new MODES_EventParamsRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(MODES_EventParamsRow);
            }
        }

        /// <summary>
        /// Строка таблицы MODES_EventParams.
        /// </summary>
        public class MODES_EventParamsRow : DataRow
        {
            internal MODES_EventParamsRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public int idParam
            {
                get
                {
                    try
                    {
                        // Same DBNull handling as evId: reading a null idParam throws
                        // StrongTypingException.
                        return (int)this["idParam"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'idParam' in table 'MODES_EventParams' is DBNull.", e);
                    }
                }
                set { this["idParam"] = value; }
            }

            public string value
            {
                // Same null and DBNull mapping as MODES_EventRow.message.
                get { return IsNull("value") ? null : (string)this["value"]; }
                set { this["value"] = (object)value ?? DBNull.Value; }
            }
        }
    }
}
