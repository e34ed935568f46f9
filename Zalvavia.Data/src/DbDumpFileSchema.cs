/*
 * Captures a data reader's column layout (names, CLR types, provider type names and a copy of its
 * schema table) and serializes it to or from a binary stream. Write and Read keep the same order:
 * the field count, then name, type full name and type name per field, then the schema table as an
 * XML string with embedded schema. The parameterless constructor leaves the arrays and table unset
 * for Read to fill.
 */
using System;

using System.Data;
using System.Data.SqlClient;

using System.IO;


namespace Zalvavia.Data
{
    /// <summary>
    /// Holds schema-information of tables from which records have been stored to dump-file.
    /// </summary>
    class DbDumpFileSchema
    {
        public int FieldCount { get; private set; }
        public Type[] FieldTypes { get; private set; }
        public string[] FieldDataTypeNames { get; private set; }
        public string[] FieldNames { get; private set; }        
        public DataTable SchemaTable { get; private set; }

        public DbDumpFileSchema()
        {
            this.FieldCount = 0;                        
        }

        public DbDumpFileSchema(IDataReader reader)
        {            
            this.FieldCount = reader.FieldCount;
            this.FieldTypes = new Type[FieldCount];
            this.FieldDataTypeNames = new string[FieldCount];
            this.FieldNames = new string[FieldCount];

            for(int i = 0; i < this.FieldCount; i++)
            {
                this.FieldNames[i] = reader.GetName(i);
                this.FieldTypes[i] = reader.GetFieldType(i);
                this.FieldDataTypeNames[i] = reader.GetDataTypeName(i);
            }

            // Copy yields a table that no DataSet owns, which Write needs because a DataTable can
            // belong to only one DataSet.
            this.SchemaTable = reader.GetSchemaTable().Copy();
        }


        public void Write(BinaryWriter writer)
        {
            try
            {
                // Init writer
                writer.Write(this.FieldCount);
                for (int i = 0; i < this.FieldCount; i++)
                {
                    writer.Write(this.FieldNames[i]);
                    writer.Write(this.FieldTypes[i].FullName);
                    writer.Write(this.FieldDataTypeNames[i]);
                }

                using (StringWriter xmlWriterData = new StringWriter())
                {
                    DataSet outputDataset = new DataSet();
                    outputDataset.Tables.Add(this.SchemaTable);
                    // WriteSchema embeds the XSD so ReadXml can restore the column types without a
                    // separate schema.
                    outputDataset.WriteXml(xmlWriterData, XmlWriteMode.WriteSchema);
                    writer.Write(xmlWriterData.ToString());
                }
            }
            catch(Exception ex)
            {
                throw new Exception("Error writing to schema-information to dump-file.", ex);
            }
        }

        public void Read(BinaryReader reader)
        {
            try
            {
                this.FieldCount = reader.ReadInt32();
                this.FieldTypes = new Type[FieldCount];
                this.FieldDataTypeNames = new string[FieldCount];
                this.FieldNames = new string[FieldCount];

                for (int i = 0; i < this.FieldCount; i++)
                {
                    this.FieldNames[i] = reader.ReadString();
                    // GetType with throwOnError true fails on a name it cannot resolve; a bare
                    // full name finds core types such as System.Int32 but not types that need an
                    // assembly-qualified name.
                    this.FieldTypes[i] = System.Type.GetType(reader.ReadString(), true);
                    this.FieldDataTypeNames[i] = reader.ReadString();
                }

                using (StringReader xmlReaderData = new StringReader(reader.ReadString()))
                {
                    DataSet inputDataset = new DataSet();
                    inputDataset.ReadXml(xmlReaderData);
                    // Tables[0] is the single table that Write put in its DataSet.
                    this.SchemaTable = inputDataset.Tables[0];
                }
            }
            catch(Exception ex)
            {
                throw new Exception("Error reading dump-file schema information.", ex);
            }
        }
    }
}
