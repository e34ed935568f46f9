/*
 * Exposes a DbDumpFile's current record through the ADO.NET IDataReader interface. Read advances
 * the dump file, and the value getters then read the matching entry of DumpFile.Record.Values. The
 * schema members read DumpFile.Schema. Close and Dispose both dispose the dump file, but only
 * Close clears the reference that IsClosed checks.
 */
using System;
using System.Data;

namespace Zalvavia.Data;

public class DbDumpFileReader : IDataReader
{
    public DbDumpFile DumpFile { get; private set; }

    public int FieldCount
    {
        get
        {
            // With no schema loaded the reader reports zero columns, so GetOrdinal then matches
            // nothing.
            if (DumpFile.Schema == null) return 0;
            return DumpFile.Schema.FieldCount;
        }
    }
    /// <summary>
    /// -1 is the IDataReader convention for a reader that changes no rows.
    /// </summary>
    public int RecordsAffected => -1;
    public int Depth => 0;
    /// <summary>
    /// Dispose leaves DumpFile set, so after Dispose alone this still reports false.
    /// </summary>
    public bool IsClosed => DumpFile == null;

    public object this[int i] => DumpFile.Record.Values[i];
    public object this[string name] => DumpFile.Record.Values[GetOrdinal(name)];

    public DbDumpFileReader(DbDumpFile dumpFile)
    {
        DumpFile = dumpFile;
    }

    public bool Read()
    {
        return DumpFile.Read();
    }

    public void Close()
    {
        DumpFile.Dispose();
        DumpFile = null;
    }

    public bool IsDBNull(int i)
    {
        return DumpFile.Record.Values[i] is DBNull;
    }

    public int GetOrdinal(string name)
    {
        // Upper-cases both sides for a case-insensitive match and returns the first hit: fields
        // "Id" and "ID" with name "id" give 0. Gives -1 when no field matches.
        for (int i = 0; i < FieldCount; i++)
            if (DumpFile.Schema.FieldNames[i].ToUpper() == name.ToUpper()) return i;

        return -1;
    }

    public string GetName(int i)
    {
        return DumpFile.Schema.FieldNames[i];
    }

    public Type GetFieldType(int i)
    {
        return DumpFile.Schema.FieldTypes[i];
    }

    public string GetDataTypeName(int i)
    {
        return DumpFile.Schema.FieldDataTypeNames[i];
    }

    public object GetValue(int i)
    {
        return DumpFile.Record.Values[i];
    }

    public int GetValues(object[] values)
    {
        // Copies the shorter of the two arrays, e.g. a 3-slot array against 5 values copies and
        // returns 3.
        int len = values.Length < DumpFile.Record.Values.Length ? values.Length : DumpFile.Record.Values.Length;

        Array.Copy(DumpFile.Record.Values, values, len);

        return len;
    }

    public bool GetBoolean(int i)
    {
        // The typed getters unbox directly, so the stored type must match exactly: a boxed int
        // read through GetInt64, or a DBNull, throws InvalidCastException.
        return (bool)DumpFile.Record.Values[i];
    }

    public byte GetByte(int i)
    {
        return (byte)DumpFile.Record.Values[i];
    }

    public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
    {
        var value = (byte[])DumpFile.Record.Values[i];
        int len = value.Length;

        // A null buffer asks only for the field's total length.
        if (buffer == null) return len;

        // Limits the copy to what remains after fieldOffset, e.g. a 10-byte value with offset 8
        // and length 5 copies 2.
        long copyLength = (fieldOffset + length > len) ? len - fieldOffset : length;
        Array.Copy(value, fieldOffset, buffer, bufferoffset, copyLength);

        return copyLength;
    }

    public char GetChar(int i)
    {
        return (char)DumpFile.Record.Values[i];
    }

    public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
    {
        var value = (char[])DumpFile.Record.Values[i];
        int len = value.Length;

        if (buffer == null) return len;

        // Same clamping as GetBytes, applied to a stored char array.
        long copyLength = (fieldoffset + length > len) ? len - fieldoffset : length;
        Array.Copy(value, fieldoffset, buffer, bufferoffset, copyLength);

        return copyLength;
    }

    public DateTime GetDateTime(int i)
    {
        return (DateTime)DumpFile.Record.Values[i];
    }

    public decimal GetDecimal(int i)
    {
        return (decimal)DumpFile.Record.Values[i];
    }

    public double GetDouble(int i)
    {
        return (double)DumpFile.Record.Values[i];
    }

    public float GetFloat(int i)
    {
        return (float)DumpFile.Record.Values[i];
    }

    public Guid GetGuid(int i)
    {
        return (Guid)DumpFile.Record.Values[i];
    }

    public short GetInt16(int i)
    {
        return (short)DumpFile.Record.Values[i];
    }

    public int GetInt32(int i)
    {
        return (int)DumpFile.Record.Values[i];
    }

    public long GetInt64(int i)
    {
        return (long)DumpFile.Record.Values[i];
    }

    public string GetString(int i)
    {
        return (string)DumpFile.Record.Values[i];
    }

    public IDataReader GetData(int i)
    {
        return null;
    }

    public bool NextResult()
    {
        // Only a single result set is exposed.
        return false;
    }

    public DataTable GetSchemaTable()
    {
        if (DumpFile.Schema == null) return null;

        return DumpFile.Schema.SchemaTable;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The disposing flag is not consulted, and exceptions from disposing the dump file are
    /// swallowed.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        try
        {
            if (DumpFile != null) DumpFile.Dispose();
        }
        catch
        {
            // Do nothing
        }
    }

    ~DbDumpFileReader()
    {
        Dispose(false);
    }
}
