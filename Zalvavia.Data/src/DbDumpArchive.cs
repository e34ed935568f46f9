namespace Zalvavia.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Holds several dumps in one seekable stream. Every table and metadata block is appended at
    /// the end, its start position is recorded in the directory, and Close writes the directory
    /// back.
    /// </summary>
    public class DbDumpArchive : IDisposable
    {
        /// <summary>
        /// Set only by the static factories, after the constructor has checked the stream. The
        /// properties that forward to it depend on it being set.
        /// </summary>
        private DbDumpArchiveDirectory _Directory = null;

        /// <summary>
        /// Gets the underlying stream data is written to or read from.
        /// </summary>
        public Stream BaseStream { get; private set; }

        /// <summary>
        /// Gets whether the dump file has ownership over the stream it operates on.
        /// </summary>
        public bool IsStreamOwner { get; private set; }

        /// <summary>
        /// Gets or sets after how many records the Progress event gets raised.
        /// </summary>
        public int NotifyAfter { get; set; }
        /// <summary>
        /// Gets or sets the version of the data file.
        /// example: 19c
        /// </summary>
        public Version DataVersion
        {
            get {  return _Directory.DataVersion; }
            set {  _Directory.DataVersion = value; }
        }

        public Dictionary<string, long> Entries
        {
            get { return _Directory.Entries; }
        }

        public Dictionary<string, uint> MetaEntries
        {
            get { return _Directory.MetaEntries; }
        }

        /// <summary>
        /// Raised every n records depending on the property NotifyAfter during SQL query execution.
        /// </summary>
        public event EventHandler<DbRowCopyEventArgs> Progress;

        public static DbDumpArchive Create(string filename, IEnumerable<string> entryNames)
        {
            FileStream file = null;

            try
            {
                file = File.Create(filename);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create dump file: " + filename, ex);
            }

            return new DbDumpArchive(file, true)
            {
                _Directory = DbDumpArchiveDirectory.Create(file, entryNames)
            };
        }

        public static DbDumpArchive Create(Stream baseStream, IEnumerable<string> entryNames)
        {
            return new DbDumpArchive(baseStream, false)
            {
                _Directory = DbDumpArchiveDirectory.Create(baseStream, entryNames)
            };
        }

        public static DbDumpArchive Open(string filename)
        {
            return Open(filename, false);
        }

        public static DbDumpArchive Open(string filename, bool readOnly)
        {
            FileStream file = null;

            try
            {
                // With readOnly the file is opened with FileAccess.Read, so Write and
                // WriteMetaData on that archive throw at their CanWrite check.
                file = File.Open(filename, FileMode.Open, readOnly ? FileAccess.Read : FileAccess.ReadWrite );
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to open dump archive file: " + filename, ex);
            }

            return new DbDumpArchive(file, true)
            {
                _Directory = DbDumpArchiveDirectory.Read(file)
            };
        }

        public static DbDumpArchive Open(Stream baseStream)
        {
            return new DbDumpArchive(baseStream, false)
            {
                _Directory = DbDumpArchiveDirectory.Read(baseStream)
            };
        }

        private DbDumpArchive(Stream stream, bool ownStream)
        {
            IsStreamOwner = ownStream;
            BaseStream = stream;

            NotifyAfter = 1000;

            // Reading jumps to recorded entry positions and writing appends at the end, so both
            // need a settable Position.
            if (!BaseStream.CanSeek)
            {
                throw new Exception("Dump archive stream must be seekable.");
            }
        }

        /// <summary>
        /// Writes a given DataReader to the DumpFile.
        /// </summary>
        /// <param name="reader">The DataReader to get records from.</param>
        /// <returns></returns>
        public long Write(string entryName, IDataReader reader)
        {
            if (!BaseStream.CanWrite)
            {
                throw new Exception("Dump archive stream is not writeable.");
            }

            long records = 0;

            // Entries are only ever appended. positionBefore is where this entry's own magic
            // header starts, and GetReader seeks back to it.
            BaseStream.Position = BaseStream.Length;
            long positionBefore = BaseStream.Position;
            
            // The dump file does not own the archive stream, so finishing it leaves the stream
            // open for later entries. Its sections are written compressed.
            DbDumpFile file = DbDumpFile.OpenWrite(this.BaseStream, true);
            // Handlers are copied only if some are attached at this call. Subscriptions made later
            // do not reach this entry.
            if (this.Progress != null)
            {
                file.Progress += this.Progress;
                file.NotifyAfter = NotifyAfter;
            }
            // If a handler cancels, the OperationCanceledException leaves this method before
            // AddEntry, so the bytes already written get no directory entry.
            records = file.Write(reader);

            this._Directory.AddEntry(entryName, positionBefore, records);

            return records;
        }

        /// <summary>
        /// Writes a given DbFileChunk to the DumpFile.
        /// </summary>
        /// <param name="entryName">The Name of the Datachunk. Used to retrieve the chunk again.</param>
        /// <param name="entryType">A type number that identifies the type of the data chunk. The number must be greater 0!</param>
        /// <param name="chunk">The chunk to be written.</param>
        public void WriteMetaData(string entryName, uint entryType, DbFileChunk chunk)
        {
            if (!BaseStream.CanWrite)
            {
                throw new Exception("Dump archive stream is not writeable.");
            }

            // A table entry passes its record count here, which can be 0. Types therefore start at
            // 1, so the negated value below is always negative and never equals a record count.
            if (entryType < 1)
            {
                throw new Exception("Entry types for metadata must be greater 0");
            }

            if (chunk == null)
            {
                throw new ArgumentNullException();
            }
            

            BaseStream.Position = BaseStream.Length;

            long pos = BaseStream.Position;
            chunk.Write(BaseStream, true);

            // Unary minus on a uint yields a long, so type 3 is stored as -3.
            this._Directory.AddEntry( entryName, pos, -entryType );
        }

        /// <summary>
        /// Gets a DataReader to dump table by name.
        /// </summary>
        /// <param name="name">The name of the dump file entry to return a data reader for.</param>
        /// <returns></returns>
        public IDataReader GetReader(string name)
        {
            if (!BaseStream.CanRead)
            {
                throw new Exception("Dump archive stream is not readable.");
            }

            // GetReader passes false and ReadMetaData passes true to the same lookup.
            var pos = _Directory.GetEntryPosition(name, false);
            // The returned reader reads from the shared BaseStream. Opening another entry moves
            // the position under a reader still in use.
            BaseStream.Position = pos;
            DbDumpFile file = DbDumpFile.OpenRead(BaseStream);
            return new DbDumpFileReader(file);
        }

        public DbFileChunk ReadMetaData(string name)
        {
            if (!BaseStream.CanRead)
            {
                throw new Exception("Dump archive stream is not readable.");
            }

            var pos = _Directory.GetEntryPosition(name, true);
            BaseStream.Position = pos;
            return DbFileChunk.Read(BaseStream);
        }

        public Dictionary<string, List<string>> GetEntryInfos()
        {
            // Keeps only entries with a positive value. ToList runs inside ToDictionary, so each
            // entry's names are taken before the next GetReader moves the stream.
            return _Directory.Entries
                  .Where(kv => kv.Value > 0)
                  .Select(kv => kv.Key)
                  .ToDictionary(e => e, e => GetEntryInfo(e).ToList());                    
        }

        private IEnumerable<string> GetEntryInfo(string name)
        {
            IDataReader reader = GetReader(name);
            // An entry with no rows yields an empty name list, because Read returns false before
            // any field is looked at.
            if ( !reader.Read() )
            {
                return Enumerable.Empty<string>();
            }

            return Enumerable.Range(0, reader.FieldCount)
                 .Select(i => reader.GetName(i));
        }

        /// <summary>
        /// Writes the DumpFile TableOfContents before closing the file.
        /// </summary>
        public void Close()
        {
            if (BaseStream != null)
            {
                // The directory is written before the stream is closed. BaseStream is then nulled,
                // so a second Close does nothing.
                this._Directory.Update(BaseStream);
                
                if (IsStreamOwner)
                {
                    BaseStream.Close();
                }
                BaseStream = null;
            }
        }

        #region Dispose Logic

        /// <summary>
        /// Releases resources held by this DumpFile.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged resources held by this DumpFile.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // On the finalizer path Close is not called, so the directory is not written. After a
            // normal Close, BaseStream is null and the block below is skipped.
            if (disposing)
            {
                try { Close(); }
                catch { }
            }

            if (IsStreamOwner && BaseStream != null)
            {
                try { BaseStream.Dispose(); }
                catch { }
            }
        }

        /// <summary>
        /// Releases unmanaged resources held by this DumpFile.
        /// </summary>
        ~DbDumpArchive()
        {
            Dispose(false);
        }


        #endregion

    }
}
