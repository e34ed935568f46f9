/*
 * Serializes one row of typed values to and from a binary stream: a bitmap of null flags comes
 * first, then each non-null value in field order. The constructor binds a writer method and a
 * reader method to each field type by name. Read and Write then walk the fields by index over
 * those arrays and the shared Values array, so the type array passed in fixes the layout in both
 * directions. Write rebuilds the null bitmap from Values before writing it. Read fills Values from
 * the stream and puts DBNull.Value in null slots.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;

namespace Zalvavia.Data
{
    /// <summary>
    /// Represents a generic value array.
    /// </summary>
    internal class DbDumpFileRecord
    {
        /// <summary>
        /// Per-field codecs: a reader returns the boxed value it decodes, and a writer takes the
        /// boxed value to encode.
        /// </summary>
        private delegate object ValueReader(BinaryReader reader);
        private delegate void ValueWriter(BinaryWriter writer, object value);

        /// <summary>
        /// Holds one null flag per field, packed eight to a byte, with field i at bit i % 8 of byte
        /// i / 8.
        /// </summary>
        private class FieldIsNullInfos
        {
            private byte[] StateFlags { get; set; }

            public int FieldCount { get; private set; }

            public FieldIsNullInfos(int fieldCount)
            {
                FieldCount = fieldCount;

                // Rounds up to whole bytes, e.g. 10 fields give (10 + 7) / 8 = 2 bytes and 8
                // fields give exactly 1; zero fields give an empty map.
                int mapSize = (fieldCount + 7) / 8;

                StateFlags = new byte[mapSize];
            }

            /// <summary>
            /// The mask is 2 raised to index % 8, e.g. index 10 uses byte 1 with mask 4. An index
            /// at or past FieldCount that lands outside the map throws from the array access.
            /// </summary>
            public bool this[int index]
            {
                get { return (StateFlags[index / 8] & (byte)Math.Pow(2, index % 8)) != 0; }
                set
                {
                    if (value)
                    {
                        StateFlags[index / 8] |= (byte)Math.Pow(2, index % 8);
                    }
                    else
                    {
                        // Clears only the target bit by ANDing with the inverted mask, leaving the
                        // other seven flags in the byte unchanged.
                        StateFlags[index / 8] &= (byte)~(byte)Math.Pow(2, index % 8);
                    }
                }
            }
            
            public void Write(BinaryWriter writer)
            {
                writer.Write(StateFlags, 0, StateFlags.Length);
            }

            /// <summary>
            /// Fills the map in place with exactly StateFlags.Length bytes; a short read, as at end
            /// of stream, throws.
            /// </summary>
            public void Read(BinaryReader reader)
            {
                if (StateFlags.Length != reader.Read(StateFlags, 0, StateFlags.Length))
                {
                    throw new Exception("Unable to read record state-flags.");
                }
            }
        }

        /// <summary>
        /// Indexed like Values; entry i decodes field i and was chosen from the field's type at
        /// construction.
        /// </summary>
        private ValueReader[] _ReadValue;
        private ValueWriter[] _WriteValue;
        private FieldIsNullInfos _FieldInfos;

        /// <summary>
        /// Read overwrites the entries, and Write reads them; each non-null entry must unbox to the
        /// type given for its field.
        /// </summary>
        public object[] Values { get; private set; }

        /// <summary>
        /// Builds both codec arrays up front, so an unsupported field type throws here rather than
        /// partway through a stream.
        /// </summary>
        public DbDumpFileRecord(Type[] fieldTypes)
        {
            _WriteValue = fieldTypes.Select(t => GetWriteDelegate(t)).ToArray();
            _ReadValue = fieldTypes.Select(t => GetReadDelegate(t)).ToArray();
            _FieldInfos = new FieldIsNullInfos(fieldTypes.Length);

            Values = new object[fieldTypes.Length];
        }

        /// <summary>
        /// Returns false when the flag map can't be read, which lets a caller loop until the stream
        /// runs out. Failures while reading values after the map are not caught and propagate.
        /// </summary>
        public bool Read(BinaryReader reader)
        {
            try
            {
                // Read and verify the record header
                _FieldInfos.Read(reader);
            }
            catch
            {
                return false;
            }

            for (int i = 0; i < _FieldInfos.FieldCount; i++)
            {
                // Null fields consume no bytes, so the stream position only moves for the values
                // that are actually present.
                Values[i] = _FieldInfos[i] ? DBNull.Value : _ReadValue[i](reader);
            }

            return true;
        }

        /// <summary>
        /// Emits the flag map followed by only the non-null values, which is the exact layout Read
        /// expects.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            for (int i = 0; i < _FieldInfos.FieldCount; i++)
            {
                // Both null and DBNull count as null, and either one comes back from Read as
                // DBNull.Value.
                _FieldInfos[i] = Values[i] == null || Values[i] is DBNull;
            }

            _FieldInfos.Write(writer);

            for (int i = 0; i < _FieldInfos.FieldCount; i++)
            {
                if (_FieldInfos[i])
                {
                    continue;
                }

                // The cast inside the writer throws if the boxed value does not match the field's
                // declared type.
                _WriteValue[i](writer, Values[i]);
            }
        }

        #region Write

        private ValueWriter GetWriteDelegate(Type t)
        {
            // The method name comes from the type's short name, e.g. Int32 gives WriteInt32 and
            // Byte[] gives WriteByteArray. CreateDelegate binds it to this instance, ignoring
            // case, and a type without a matching method fails to bind.
            string methodName = "Write" + t.Name.Replace("[]", "Array");

            return (ValueWriter)Delegate.CreateDelegate(typeof(ValueWriter), this, methodName, true);
        }

        private void WriteBoolean(BinaryWriter writer, object value)
        {
            writer.Write((bool)value);
        }

        private void WriteByte(BinaryWriter writer, object value)
        {
            writer.Write((byte)value);
        }

        private void WriteChar(BinaryWriter writer, object value)
        {
            writer.Write((char)value);
        }

        /// <summary>
        /// ToBinary packs ticks and Kind into one Int64, which ReadDateTime restores with
        /// FromBinary.
        /// </summary>
        private void WriteDateTime(BinaryWriter writer, object value)
        {
            writer.Write(((DateTime)value).ToBinary());
        }

        private void WriteDecimal(BinaryWriter writer, object value)
        {
            writer.Write((decimal)value);
        }

        private void WriteDouble(BinaryWriter writer, object value)
        {
            writer.Write((double)value);
        }

        private void WriteInt16(BinaryWriter writer, object value)
        {
            writer.Write((short)value);
        }

        private void WriteInt32(BinaryWriter writer, object value)
        {
            writer.Write((int)value);
        }

        private void WriteInt64(BinaryWriter writer, object value)
        {
            writer.Write((long)value);
        }

        private void WriteSByte(BinaryWriter writer, object value)
        {
            writer.Write((sbyte)value);
        }

        private void WriteSingle(BinaryWriter writer, object value)
        {
            writer.Write((float)value);
        }

        private void WriteString(BinaryWriter writer, object value)
        {
            writer.Write((string)value);
        }

        private void WriteUInt16(BinaryWriter writer, object value)
        {
            writer.Write((ushort)value);
        }

        private void WriteUInt32(BinaryWriter writer, object value)
        {
            writer.Write((uint)value);
        }

        private void WriteUInt64(BinaryWriter writer, object value)
        {
            writer.Write((ulong)value);
        }

        /// <summary>
        /// Writes the raw 16 bytes with no length prefix; ReadGuid reads back exactly 16.
        /// </summary>
        private void WriteGuid(BinaryWriter writer, object value)
        {
            writer.Write(((Guid)value).ToByteArray());
        }

        private void WriteByteArray(BinaryWriter writer, object value)
        {
            byte[] byteArray = (byte[])value;

            // A 32-bit element count is written first so the reader knows how many bytes follow.
            writer.Write(byteArray.Length);
            writer.Write(byteArray);
        }

        private void WriteCharArray(BinaryWriter writer, object value)
        {
            char[] charArray = (char[])value;

            // The prefix counts characters, not bytes, which matches ReadChars on the reading side
            // under the writer's encoding.
            writer.Write(charArray.Length);
            writer.Write(charArray);
        }

        #endregion

        #region Read

        private ValueReader GetReadDelegate(Type t)
        {
            // Mirrors GetWriteDelegate, so every supported type needs a Read method and a Write
            // method with the same suffix.
            string methodName = "Read" + t.Name.Replace("[]", "Array");

            return (ValueReader)Delegate.CreateDelegate(typeof(ValueReader), this, methodName, true);
        }

        private object ReadBoolean(BinaryReader reader)
        {
            return reader.ReadBoolean();
        }

        private object ReadByte(BinaryReader reader)
        {
            return reader.ReadByte();
        }

        private object ReadChar(BinaryReader reader)
        {
            return reader.ReadChar();
        }

        private object ReadDateTime(BinaryReader reader)
        {
            // Decodes the Int64 from WriteDateTime, keeping the original Kind.
            return DateTime.FromBinary(reader.ReadInt64());
        }

        private object ReadDecimal(BinaryReader reader)
        {
            return reader.ReadDecimal();
        }

        private object ReadDouble(BinaryReader reader)
        {
            return reader.ReadDouble();
        }

        private object ReadInt16(BinaryReader reader)
        {
            return reader.ReadInt16();
        }

        private object ReadInt32(BinaryReader reader)
        {
            return reader.ReadInt32();
        }

        private object ReadInt64(BinaryReader reader)
        {
            return reader.ReadInt64();
        }

        private object ReadSByte(BinaryReader reader)
        {
            return reader.ReadSByte();
        }

        private object ReadSingle(BinaryReader reader)
        {
            return reader.ReadSingle();
        }

        private object ReadString(BinaryReader reader)
        {
            return reader.ReadString();
        }

        private object ReadUInt16(BinaryReader reader)
        {
            return reader.ReadUInt16();
        }

        private object ReadUInt32(BinaryReader reader)
        {
            return reader.ReadUInt32();
        }

        private object ReadUInt64(BinaryReader reader)
        {
            return reader.ReadUInt64();
        }

        private object ReadGuid(BinaryReader reader)
        {
            // Consumes exactly the 16 bytes WriteGuid produced.
            return new Guid(reader.ReadBytes(16));
        }

        private object ReadByteArray(BinaryReader reader)
        {
            // The length prefix from WriteByteArray decides how many bytes are taken.
            int length = reader.ReadInt32();

            return reader.ReadBytes(length);
        }

        private object ReadCharArray(BinaryReader reader)
        {
            int length = reader.ReadInt32();

            return reader.ReadChars(length);
        }

        #endregion
    }
}
