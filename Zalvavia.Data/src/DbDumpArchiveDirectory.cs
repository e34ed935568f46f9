/*
 * Builds, writes and reads the header at the start of a dump archive: an ASCII magic string, a
 * 4-byte size, then a block with a four-part data version, an entry count and a name, position and
 * record count per entry. Create reserves the header by writing it while the list is still empty.
 * AddEntry then fills the list, and a later Update rewrites the whole header in place at offset 0.
 * Read parses an existing header into the same list, which the lookup members query.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Zalvavia.Data
{
    /// <summary>
    /// Stores file-list and some meta-data for dump-archives. This
    /// information is placed at the beginning of the archive.
    /// </summary>
    class DbDumpArchiveDirectory
    {        
        /// <summary>
        /// One directory record whose RecordCount sign sets its kind: a non-negative value marks a
        /// data entry with that many records, while a negative value marks a meta entry stored
        /// negated, so a meta value of 5 is kept as -5.
        /// </summary>
        private struct DbDumpArchiveDirectoryEntry
        {
            public string Name;
            public long Position;
            public long RecordCount;

            public DbDumpArchiveDirectoryEntry(string name, long position, long recordCount)
            {
                this.Name = name;
                this.Position = position;
                this.RecordCount = recordCount;
            }
        }

        private const string MAGIC_STRING = "Zalvavia.Data.DumpArchive_V1.0";

        public Version DataVersion { get; set; }

        /// <summary>
        /// Data entries only, keyed case-insensitively, so two data names differing only in case
        /// make ToDictionary throw.
        /// </summary>
        public Dictionary<string, long> Entries
        {
            get
            {
                return _Entries
                    .Where((e) => e.RecordCount >= 0)
                    .ToDictionary(e => e.Name, e => e.RecordCount, StringComparer.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Meta entries with their stored value negated back, so -5 becomes 5; unlike Entries,
        /// these keys are case-sensitive.
        /// </summary>
        public Dictionary<string, uint> MetaEntries
        {
            get
            {
                return _Entries
                    .Where((e) => e.RecordCount < 0)
                    .ToDictionary(e => e.Name, e => (uint)(-e.RecordCount));
            }
        }

        /// <summary>
        /// Byte length of the directory block after the size field, fixed once in Create; Update
        /// writes exactly this many bytes and zero-fills any unused tail.
        /// </summary>
        private int Size { get; set; }

        public static DbDumpArchiveDirectory Create(Stream baseStream, IEnumerable<string> entryNames)
        {
            // Each name needs its UTF-8 bytes, 2 for BinaryWriter's length prefix (room for names
            // up to 16383 bytes) and two 8-byte longs, and the block adds 16 for the version and 4
            // for the count, so one name "Orders" gives 6 + 2 + 8 + 8 + 20 = 44 bytes.
            var result = new DbDumpArchiveDirectory();

            // Calculate size of entire directory
            result.Size = entryNames.Select((en) => Encoding.UTF8.GetByteCount(en) + 2 + 8 + 8).Sum() + 16 + 4;

            // Update base-stream, so space for the directory will be reserverd
            result._Updated = true;
            // With no entries added yet, this writes the header and a zero-filled block, leaving
            // baseStream just past the reserved space where entry data can start.
            result.Update(baseStream);            

            return result;
        }

        public static DbDumpArchiveDirectory Read(Stream baseStream)
        {
            var result = new DbDumpArchiveDirectory();
            result.ReadDirectory(baseStream);

            return result;
        }


        private bool _Updated;
        private List<DbDumpArchiveDirectoryEntry> _Entries;

        private DbDumpArchiveDirectory()
        {
            _Entries = new List<DbDumpArchiveDirectoryEntry>();
            DataVersion = null;

            // Reset change-detection flag
            _Updated = false;
        }

        /// <summary>
        /// Matches names case-insensitively through ToUpper and returns the first match's position,
        /// with meta choosing negative-count entries instead of data ones; a missing match surfaces
        /// as a plain Exception naming the entry.
        /// </summary>
        public long GetEntryPosition(string entryName, bool meta = false)
        {
            try
            {
                return _Entries
                    .Where((e) => (meta ? e.RecordCount < 0 : e.RecordCount >= 0) && e.Name.ToUpper() == entryName.ToUpper())
                    .Select((e) => e.Position)
                    .First();
            }
            catch
            {
                throw new Exception("DbDumpArchive entry not found: " + entryName);
            }
        }

        public void AddEntry(string entryName, long position, long recordCount)
        {
            _Entries.Add(new DbDumpArchiveDirectoryEntry(entryName, position, recordCount));

            _Updated = true;
        }

        /// <summary>
        /// Rewrites the magic string, size and directory at offset 0, and does nothing unless
        /// Create or AddEntry set _Updated. The block is built in a fixed MemoryStream of Size
        /// bytes, so entries needing more room than Create reserved make the write throw instead of
        /// running into the data after the header.
        /// </summary>
        public void Update(Stream baseStream)
        {
            if (_Updated == false)
                return;

            try
            {
                // Position base-stream to start of directory
                baseStream.Position = 0;

                // Write magic string
                var ascii = new ASCIIEncoding();
                baseStream.Write(ascii.GetBytes(MAGIC_STRING), 0, ascii.GetByteCount(MAGIC_STRING));

                // Write size of directory
                var bytes = BitConverter.GetBytes(Size);
                baseStream.Write(bytes, 0, bytes.Length);

                bytes = new byte[this.Size];
                var directoryStream = new BinaryWriter(new MemoryStream(bytes, true));

                // Write data-version
                directoryStream.Write((DataVersion == null ? 0 : DataVersion.Major));
                directoryStream.Write((DataVersion == null ? 0 : DataVersion.Minor));
                directoryStream.Write((DataVersion == null ? 0 : DataVersion.Build));
                directoryStream.Write((DataVersion == null ? 0 : DataVersion.Revision));

                // Write number of entries
                directoryStream.Write(_Entries.Count);

                // Write entries
                foreach (var entry in _Entries)
                {
                    directoryStream.Write(entry.Name);
                    directoryStream.Write(entry.Position);
                    directoryStream.Write(entry.RecordCount);
                }

                baseStream.Write(bytes, 0, bytes.Length);

                // Set change-detection flag
                _Updated = false;
            }        
            catch(Exception ex)
            {
                throw new Exception("Error writing dump-archive directory.", ex);
            }
        }

        /// <summary>
        /// Follows Update's layout: it checks the magic string, reads the 4-byte size and then
        /// exactly that many bytes into memory before parsing, treats any short read as end of
        /// stream and wraps every error in one message.
        /// </summary>
        private void ReadDirectory(Stream baseStream)
        {
            try
            {
                // Position base-stream to start of directory
                baseStream.Position = 0;

                byte[] buffer;

                // Read magic string
                var ascii = new ASCIIEncoding();
                buffer = new byte[ascii.GetByteCount(MAGIC_STRING)];

                if (buffer.Length != baseStream.Read(buffer, 0, buffer.Length))
                    throw new EndOfStreamException();

                if (MAGIC_STRING != ascii.GetString(buffer))
                    throw new Exception("Magic string mismatch.");

                // Read directory-size
                buffer = new byte[4];
                if (buffer.Length != baseStream.Read(buffer, 0, buffer.Length))
                    throw new EndOfStreamException();

                var directorySize = BitConverter.ToInt32(buffer, 0);

                buffer = new byte[directorySize];
                if (buffer.Length != baseStream.Read(buffer, 0, buffer.Length))
                    throw new EndOfStreamException();

                var directoryStream = new BinaryReader(new MemoryStream(buffer));

                // Read data-version
                var major = directoryStream.ReadInt32();
                var minor = directoryStream.ReadInt32();
                var build = directoryStream.ReadInt32();
                var revision = directoryStream.ReadInt32();
                DataVersion = build < 0 ? new Version(major, minor)
                    : revision < 0 ? new Version(major, minor, build)
                    : new Version(major, minor, build, revision);

                // Read number of entries
                int numberOfEntries = directoryStream.ReadInt32();

                for(int i = 0; i < numberOfEntries; i++)
                {
                    // Arguments are evaluated left to right, so name, position and record count
                    // are read in the order Update wrote them.
                    _Entries.Add(new DbDumpArchiveDirectoryEntry(directoryStream.ReadString(), directoryStream.ReadInt64(), directoryStream.ReadInt64()));
                }
            }
            catch(Exception ex)
            {
                throw new Exception("Error reading dump-archive directory.", ex);
            }
        }
    }
}
