/*
 * Builds an in-memory DataSet of metadata. Parameters, value types and enum values are strongly
 * typed tables; object types, per-type parameters and their area and task links are plain
 * DataTables whose columns are defined in code. The constructor creates all seven tables and the
 * properties look them up by name, so the names used in both places must match. Typed tables
 * return typed rows through TypedTableBase overrides, and those rows map NULL strings to null and
 * turn a NULL integer id into a StrongTypingException. No keys, constraints or relations are
 * declared between the tables.
 */
using System;
using System.Data;

namespace Modes.DataAccess
{
    /// <summary>
    /// Метаданные: параметры, типы значений и значения перечислений.
    /// </summary>
    public class MetadataDataSet : DataSet
    {
        public MetadataDataSet()
        {
            // DataSetName becomes the root element name when the DataSet is written to or read
            // from XML.
            DataSetName = "MetadataDataSet";
            // Typed tables are added as instances of their own classes, so the typed accessors
            // below can cast them.
            Tables.Add(new MODES_ParamsDataTable());
            Tables.Add(new MODES_ValueTypesDataTable());
            Tables.Add(new MODES_EnumValuesDataTable());

            // Rows of the plain tables are read through the DataRow indexer by column name; a
            // value assigned to one of these columns is converted to, or rejected by, the column's
            // DataType.
            DataTable objectTypes = new DataTable("MODES_ObjectTypes");
            objectTypes.Columns.Add("id", typeof(int));
            objectTypes.Columns.Add("name", typeof(string));
            objectTypes.Columns.Add("description", typeof(string));
            objectTypes.Columns.Add("infrangible", typeof(bool));
            Tables.Add(objectTypes);

            DataTable objectTypeParams = new DataTable("MODES_ObjectTypeParams");
            objectTypeParams.Columns.Add("id", typeof(int));
            objectTypeParams.Columns.Add("idObjectType", typeof(int));
            objectTypeParams.Columns.Add("idParam", typeof(int));
            objectTypeParams.Columns.Add("isConst", typeof(bool));
            objectTypeParams.Columns.Add("dt1", typeof(DateTime));
            objectTypeParams.Columns.Add("dt2", typeof(DateTime));
            objectTypeParams.Columns.Add("input", typeof(bool));
            objectTypeParams.Columns.Add("required", typeof(bool));
            objectTypeParams.Columns.Add("defSource", typeof(int));
            objectTypeParams.Columns.Add("defVal", typeof(string));
            objectTypeParams.Columns.Add("idSource", typeof(int));
            objectTypeParams.Columns.Add("ord", typeof(int));
            objectTypeParams.Columns.Add("description", typeof(string));
            objectTypeParams.Columns.Add("step", typeof(int));
            Tables.Add(objectTypeParams);

            // Link tables have no key: one row per pair is expected, but duplicate pairs are not
            // prevented.
            DataTable paramAreas = new DataTable("MODES_ObjectTypeParamAreas");
            paramAreas.Columns.Add("idObjectTypeParam", typeof(int));
            paramAreas.Columns.Add("idArea", typeof(int));
            Tables.Add(paramAreas);

            DataTable paramTasks = new DataTable("MODES_ObjectTypeParamTasks");
            paramTasks.Columns.Add("idObjectTypeParam", typeof(int));
            paramTasks.Columns.Add("idTask", typeof(int));
            Tables.Add(paramTasks);
        }

        /// <summary>
        /// Типы объектов.
        /// </summary>
        public DataTable MODES_ObjectTypes
        {
            // The Tables indexer returns null for a missing name, so these accessors return null
            // only if the table was removed or renamed.
            get { return Tables["MODES_ObjectTypes"]; }
        }

        /// <summary>
        /// Воплощения параметров в типах объектов (действуют с dt1 по dt2, исключительно).
        /// </summary>
        public DataTable MODES_ObjectTypeParams
        {
            get { return Tables["MODES_ObjectTypeParams"]; }
        }

        public DataTable MODES_ObjectTypeParamAreas
        {
            get { return Tables["MODES_ObjectTypeParamAreas"]; }
        }

        public DataTable MODES_ObjectTypeParamTasks
        {
            get { return Tables["MODES_ObjectTypeParamTasks"]; }
        }

        public MODES_ParamsDataTable MODES_Params
        {
            // The cast is valid because the constructor added a MODES_ParamsDataTable under this
            // name; a plain DataTable put in its place would throw InvalidCastException.
            get { return (MODES_ParamsDataTable)Tables["MODES_Params"]; }
        }

        public MODES_ValueTypesDataTable MODES_ValueTypes
        {
            get { return (MODES_ValueTypesDataTable)Tables["MODES_ValueTypes"]; }
        }

        public MODES_EnumValuesDataTable MODES_EnumValues
        {
            get { return (MODES_EnumValuesDataTable)Tables["MODES_EnumValues"]; }
        }

        /// <summary>
        /// Параметры.
        /// </summary>
        public class MODES_ParamsDataTable : TypedTableBase<MODES_ParamsRow>
        {
            /// <summary>
            /// These columns define what the typed rows read; MODES_ParamsRow exposes only id and
            /// name, so idValueType and xmlTag are reached through the row indexer.
            /// </summary>
            public MODES_ParamsDataTable()
            {
                TableName = "MODES_Params";
                Columns.Add(new DataColumn("id", typeof(int)));
                Columns.Add(new DataColumn("name", typeof(string)));
                Columns.Add(new DataColumn("idValueType", typeof(int)));
                Columns.Add(new DataColumn("xmlTag", typeof(string)));
            }

            /// <summary>
            /// Used by DataTable.Clone and Copy, so copies stay typed; a plain DataTable would
            /// break the casts in the accessors.
            /// </summary>
            protected override DataTable CreateInstance()
            {
                return new MODES_ParamsDataTable();
            }

            /// <summary>
            /// Called by NewRow, so every new row of this table is a MODES_ParamsRow.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new MODES_ParamsRow(builder);
            }

            /// <summary>
            /// Reports the row type to the DataTable, matching what NewRowFromBuilder creates.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(MODES_ParamsRow);
            }
        }

        /// <summary>
        /// Строка таблицы MODES_Params.
        /// </summary>
        public class MODES_ParamsRow : DataRow
        {
            /// <summary>
            /// Internal, so code outside the assembly gets rows only through the table's
            /// NewRowFromBuilder.
            /// </summary>
            internal MODES_ParamsRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public int id
            {
                get
                {
                    try
                    {
                        // Unboxing DBNull to int throws InvalidCastException, which is rethrown as
                        // StrongTypingException with the original as inner exception, so a NULL id
                        // never reads as 0.
                        return (int)this["id"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'id' in table 'MODES_Params' is DBNull.", e);
                    }
                }
                set { this["id"] = value; }
            }

            public string name
            {
                // NULL reads as null and null writes DBNull, so missing names round-trip.
                get { return IsNull("name") ? null : (string)this["name"]; }
                // The cast to object lets ?? choose DBNull.Value, which is not a string.
                set { this["name"] = (object)value ?? DBNull.Value; }
            }
        }

        /// <summary>
        /// Типы значений.
        /// </summary>
        public class MODES_ValueTypesDataTable : TypedTableBase<MODES_ValueTypesRow>
        {
            /// <summary>
            /// The overrides below make rows MODES_ValueTypesRow and keep clones typed, in the same
            /// way as the parameters table.
            /// </summary>
            public MODES_ValueTypesDataTable()
            {
                TableName = "MODES_ValueTypes";
                Columns.Add(new DataColumn("id", typeof(int)));
                Columns.Add(new DataColumn("name", typeof(string)));
            }

            protected override DataTable CreateInstance()
            {
                return new MODES_ValueTypesDataTable();
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new MODES_ValueTypesRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(MODES_ValueTypesRow);
            }
        }

        /// <summary>
        /// Строка таблицы MODES_ValueTypes.
        /// </summary>
        public class MODES_ValueTypesRow : DataRow
        {
            internal MODES_ValueTypesRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public int id
            {
                get
                {
                    try
                    {
                        // Same DBNull rule as the parameter row's id: a NULL throws
                        // StrongTypingException.
                        return (int)this["id"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'id' in table 'MODES_ValueTypes' is DBNull.", e);
                    }
                }
                set { this["id"] = value; }
            }

            public string name
            {
                get { return IsNull("name") ? null : (string)this["name"]; }
                set { this["name"] = (object)value ?? DBNull.Value; }
            }
        }

        /// <summary>
        /// Значения перечислений.
        /// </summary>
        public class MODES_EnumValuesDataTable : TypedTableBase<MODES_EnumValuesRow>
        {
            /// <summary>
            /// All four columns here have a property on MODES_EnumValuesRow, unlike the parameter
            /// row.
            /// </summary>
            public MODES_EnumValuesDataTable()
            {
                TableName = "MODES_EnumValues";
                Columns.Add(new DataColumn("id", typeof(int)));
                Columns.Add(new DataColumn("idValueType", typeof(int)));
                Columns.Add(new DataColumn("name", typeof(string)));
                Columns.Add(new DataColumn("description", typeof(string)));
            }

            protected override DataTable CreateInstance()
            {
                return new MODES_EnumValuesDataTable();
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new MODES_EnumValuesRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(MODES_EnumValuesRow);
            }
        }

        /// <summary>
        /// Строка таблицы MODES_EnumValues.
        /// </summary>
        public class MODES_EnumValuesRow : DataRow
        {
            internal MODES_EnumValuesRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public int id
            {
                get
                {
                    try
                    {
                        return (int)this["id"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'id' in table 'MODES_EnumValues' is DBNull.", e);
                    }
                }
                set { this["id"] = value; }
            }

            /// <summary>
            /// This DataSet declares no constraint linking this column to MODES_ValueTypes, so a
            /// value with no matching type is accepted.
            /// </summary>
            public int idValueType
            {
                get
                {
                    try
                    {
                        // A NULL here also throws StrongTypingException, so both integer columns
                        // must be set before their getters are read.
                        return (int)this["idValueType"];
                    }
                    catch (InvalidCastException e)
                    {
                        throw new StrongTypingException("The value for column 'idValueType' in table 'MODES_EnumValues' is DBNull.", e);
                    }
                }
                set { this["idValueType"] = value; }
            }

            public string name
            {
                get { return IsNull("name") ? null : (string)this["name"]; }
                set { this["name"] = (object)value ?? DBNull.Value; }
            }

            public string description
            {
                get { return IsNull("description") ? null : (string)this["description"]; }
                set { this["description"] = (object)value ?? DBNull.Value; }
            }
        }
    }
}
