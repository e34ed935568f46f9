namespace Zalvavia.Data
{
    using System;
    using System.IO;
    using System.Data;
    using System.Text;

    /// <summary>
    /// One dump: the magic string, a schema chunk, any number of data chunks, then a terminator
    /// chunk holding the total record count.
    /// </summary>
    public class DbDumpFile : IDisposable
    {
        internal DbDumpFileSchema Schema { get; private set; }
        internal DbDumpFileRecord Record { get; private set; }

        /// <summary>
        /// Gets whether the dump file has ownership over the stream it operates on.
        /// </summary>
        public bool IsStreamOwner { get; private set; }

        /// <summary>
        /// Gets the stream the dump file operates on top of.
        /// </summary>
        public Stream BaseStream { get; private set; }

        /// <summary>
        /// Gets what mode the dump file is in (Read or Write)
        /// </summary>
        public DbDumpMode Mode { get; private set; }

        /// <summary>
        /// Gets whether the file is compressed.
        /// </summary>
        public bool Compressed { get; private set; }

        /// <summary>
        /// Gets the records extracted or written so far.
        /// </summary>
        public long RecordsProcessed { get; private set;}

        /// <summary>
        /// Gets whether the dump file reached the end of the base stream.
        /// </summary>
        public bool EOF { get; private set; }

        /// <summary>
        /// Gets current chunk & reader to extract data from.
        /// </summary>
        private DbFileChunk CurrentChunk { get; set; }
        /// <summary>
        /// Rows taken from CurrentChunk so far. Compared with its ItemCount to know when the next
        /// chunk must be loaded.
        /// </summary>
        private long ChunkItemsRead { get; set; }

        /// <summary>
        /// gets the reader to read 
        /// </summary>
        private BinaryReader Reader { get; set; }

        /// <summary>
        /// Raised every n records depending on the property NotifyAfter during SQL query execution.
        /// </summary>
        public event EventHandler<DbRowCopyEventArgs> Progress;

        /// <summary>
        /// Gets or sets after how many records the Progress event gets raised.
        /// </summary>
        public int NotifyAfter { get; set; }
        
        /// <summary>
        ///  The dumpfile magic string is the identifier at the beginning of a dump file that identifies the file as a Zalvavia.Data.DbDumpFile.
        ///  The magic string is checked when the dump file is open. If the magic string doesn't match the file will be refused.
        /// </summary>
        private const string MAGIC_STRING = "Zalvavia.Data.DumpFile_V1.0";

        /// <summary>
        /// The max length of the data part of a dump file. When a data section exceeds 1 mb it will be closed and a new section will be started.
        /// </summary>
        private const Int32 MAX_DATA_CHUNKSIZE = 1048576; // 1 mb.

        /// <summary>
        /// Opens a named file for writing.
        /// </summary>
        /// <param name="filename">The filename of the file to create.</param>
        /// <param name="compress">Whether the file should be compressed.</param>
        /// <returns></returns>
        public static DbDumpFile OpenWrite(string filename, bool compress)
        {
            FileStream textFile = null;

            try
            {
                textFile = File.Create(filename);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create dump file: " + filename, ex);
            }

            // The initializer runs after the constructor, so the Compressed set here overrides the
            // false the constructor assigns.
            DbDumpFile file = new DbDumpFile(textFile, true, DbDumpMode.Write)
            {
                Compressed = compress
            };

            file.WriteHeader();
            return file;
        }

        /// <summary>
        /// Opens a stream for writing.
        /// </summary>
        /// <param name="stream">The stream to create.</param>
        /// <param name="compress">Whether the file should be compressed.</param>
        /// <returns></returns>
        public static DbDumpFile OpenWrite(Stream stream, bool compress)
        {
            DbDumpFile file = new DbDumpFile(stream, false, DbDumpMode.Write)
            {
                Compressed = compress
            };

            file.WriteHeader();
            return file;
        }

        /// <summary>
        /// Opens a named file for reading.
        /// </summary>
        /// <param name="filename">The name of the file to open. The file will be opened.</param>
        /// <returns></returns>
        public static DbDumpFile OpenRead(string filename)
        {
            FileStream file = null;

            try
            {
                file = File.OpenRead(filename);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to open dump file: " + filename, ex);
            }

            DbDumpFile df = new DbDumpFile(file, true, DbDumpMode.Read);

            df.ReadHeader();
            df.ReadSchema();

            return df;
        }

        /// <summary>
        /// Opens a stream for reading.
        /// </summary>
        /// <param name="stream">The stream to operate on.</param>
        /// <returns></returns>
        public static DbDumpFile OpenRead(Stream stream)
        {
            DbDumpFile df = new DbDumpFile(stream, false, DbDumpMode.Read);

            df.ReadHeader();
            df.ReadSchema();

            return df;
        }

        /// <summary>
        /// A "private" constructor, forcing instantiation through OpenRead or OpenWrite.
        /// </summary>
        /// <param name="stream">The stream to operate on.</param>
        /// <param name="ownStream">Whether the Dumpfile will own the stream.</param>
        /// <param name="mode">What mode the Dumpfile will operate in.</param>
        private DbDumpFile(Stream stream, bool ownStream, DbDumpMode mode)
        {
            if (mode == DbDumpMode.Read)
            {
                // Read mode requires a readable, seekable stream. Write mode requires only
                // writing, so streams that cannot seek are accepted for output.
                if (!(stream.CanRead && stream.CanSeek))
                {
                    throw new Exception("Dumpfile stream must be readable and seekable in read mode");
                }
            }

            if (mode == DbDumpMode.Write)
            {
                if (!stream.CanWrite)
                {
                    throw new Exception("Dumpfile stream must be writeable in write mode");
                }
            }

            Mode = mode;
            IsStreamOwner = ownStream;
            Compressed = false;
            BaseStream = stream;
            EOF = false;
            CurrentChunk = null;

            Record = null;

            RecordsProcessed = 0;

            NotifyAfter = 1000;
        }

        public bool Read()
        {
            if (Mode != DbDumpMode.Read)
            {
                throw new Exception("Dumpfile is not in read mode.");
            }

            if (EOF)
            {
                return false;
            }

            // Chunks are loaded lazily, one at a time. A terminator ends the dump only if its
            // count equals the rows returned, for example 2500 read against a terminator of 2500.
            if (CurrentChunk == null)
            {
                CurrentChunk = DbFileChunk.Read(BaseStream);

                if (CurrentChunk.ChunkType == (Int32)DbDumpFileDataType.Terminator )
                {
                    if (CurrentChunk.ItemCount != RecordsProcessed)
                    {
                        throw new Exception("The record count in the terminator chunk doesn't match the number of records read.");
                    }
                    EOF = true;
                    return false;
                }

                if (CurrentChunk.ChunkType != (Int32)DbDumpFileDataType.Data)
                {
                    throw new Exception("DumpFile corrupted.");
                }

                // Reset for each chunk, while RecordsProcessed keeps counting across chunks.
                ChunkItemsRead = 0;

                Reader = new BinaryReader( CurrentChunk.DataStream );
            }

            if (ChunkItemsRead < CurrentChunk.ItemCount)
            {
                // Record is a single buffer that is overwritten on every call, so earlier row
                // values are not kept.
                Record.Read(Reader);

                ChunkItemsRead += 1;
                RecordsProcessed += 1;

                return true;
            }

            // The chunk is used up, or held zero items. Drop it and recurse to load the next one.
            CurrentChunk = null;

            return this.Read();
        }

        /// <summary>
        /// Writes a given DataReader to the DumpFile.
        /// </summary>
        /// <param name="reader">The DataReader to get records from.</param>
        /// <returns></returns>
        public long Write(IDataReader reader)
        {
            if (Mode != DbDumpMode.Write)
            {
                throw new Exception("Dumpfile is not in write mode.");
            }

            BinaryWriter writer = null;
            DbFileChunk chunk = null;

            long sinceNotify = 0;         

            // Raise the progress event to indicate the operation has begun. 
            this.ReportProgress(0);

            while (reader.Read())
            {
                // Initialize the schema (and the first data chunk) when the first record is read.
                if (Schema == null)
                {
                    // An empty reader never gets here, so no schema chunk is written and only the
                    // header and terminator reach the stream.
                    Schema = new DbDumpFileSchema(reader);
                    chunk = DbFileChunk.Create((Int32)DbDumpFileDataType.Schema);
                    writer = new BinaryWriter(chunk.DataStream);
                    Schema.Write(writer);
                    chunk.Write(BaseStream, Compressed);
                    chunk = null;

                    // The value buffer is sized from the schema and reused for every row.
                    Record = new DbDumpFileRecord(Schema.FieldTypes);
                }

                // Initialize the next data chunk.
                if (chunk == null)
                {
                    chunk = DbFileChunk.Create((Int32)DbDumpFileDataType.Data);
                    writer = new BinaryWriter(chunk.DataStream);
                }

                // GetValues fills the reused array in place, and Record.Write serializes whatever
                // it then holds.
                reader.GetValues(Record.Values);
                Record.Write(writer);

                RecordsProcessed += 1;
                chunk.ItemCount += 1;

                sinceNotify += 1;

                // A NotifyAfter of zero or less raises the event on every row. With 1000 and 2500
                // rows, events fire at 0, 1000, 2000 and 2500.
                if (sinceNotify >= NotifyAfter)
                {
                    ReportProgress(RecordsProcessed);
                    sinceNotify = 0;
                }

                // The size is checked after the row is written, so a chunk can pass 1048576 bytes
                // by up to one record before it is flushed.
                if (chunk.DataLength > MAX_DATA_CHUNKSIZE)
                {
                    chunk.Write(BaseStream, Compressed);
                    chunk = null;
                }

            }

            // Flush the last, partly filled data chunk.
            if (chunk != null)
            {
                chunk.Write(BaseStream, Compressed);
            }

            // Write a "terminator" chunk to the stream. This will make it easier to skip this dump file when
            // several ones are included in the same stream.
            chunk = DbFileChunk.Create((Int32)DbDumpFileDataType.Terminator);
            // Read compares this total against the rows it returned and rejects the dump on a
            // mismatch.
            chunk.ItemCount = RecordsProcessed;
            chunk.Write(BaseStream, Compressed);

            ReportProgress(RecordsProcessed);

            return RecordsProcessed;
        }

        /// <summary>
        /// Closes the underlying stream if the dump file owns it.
        /// </summary>
        public void Close()
        {
            if (IsStreamOwner && BaseStream != null)
            {
                BaseStream.Close();
            }
        }

        #region Internal Logic

        /// <summary>
        /// Reads and validates the dump file header.
        /// </summary>
        private void ReadHeader()
        {
            try
            {              
                ASCIIEncoding encoding = new ASCIIEncoding();
                // ASCII gives one byte per character, so exactly 25 bytes are read and compared.
                byte[] data = new byte[encoding.GetByteCount(MAGIC_STRING)];

                // A single Read that returns fewer bytes is treated as end of stream.
                if (data.Length != BaseStream.Read(data, 0, data.Length))
                {
                    throw new EndOfStreamException();
                }

                if (MAGIC_STRING != encoding.GetString(data))
                {
                    throw new Exception("Magic string mismatch.");
                }
            }
            catch (Exception ex)
            {
                // Any failure here, including a mismatch, surfaces as this exception with the
                // cause as its inner exception.
                throw new Exception("Error reading dumpfile header.", ex);
            }
        }
    
        /// <summary>
        /// Reads the dumpfile schema.
        /// </summary>
        private void ReadSchema()
        {
            DbFileChunk chunk = DbFileChunk.Read(BaseStream);

            // A terminator right after the header means Write saw no rows. Schema and Record stay
            // null, and Read returns false from the start.
            if (chunk.ChunkType == (Int32)DbDumpFileDataType.Terminator)
            {
                EOF = true;
                return;
            }

            if (chunk.ChunkType != (Int32)DbDumpFileDataType.Schema)
            {
                throw new Exception("DumpFile corrupted.");
            }

            BinaryReader reader = new BinaryReader(chunk.DataStream);
            Schema = new DbDumpFileSchema();

            Schema.Read(reader);
            Record = new DbDumpFileRecord(Schema.FieldTypes);
        }

        /// <summary>
        /// Writes the dump file header.
        /// </summary>
        private void WriteHeader()
        {
            try
            {              
                ASCIIEncoding encoding = new ASCIIEncoding();
                BaseStream.Write(encoding.GetBytes(MAGIC_STRING), 0, encoding.GetByteCount(MAGIC_STRING));
            }
            catch (Exception ex)
            {
                throw new Exception("Error writing dumpfile header.", ex);
            }
        }

        private void ReportProgress(long rowsCopied)
        {
            DbRowCopyEventArgs e = new DbRowCopyEventArgs(rowsCopied);

            if (this.Progress != null)
            {
                this.Progress(this, e);
            }

            // A handler cancels by setting Abort. The exception leaves Write before the terminator
            // chunk is written, so the dump is left without one.
            if (e.Abort)
            {
                throw new OperationCanceledException();
            }
        }

        #endregion

        #region Dispose Logic

        /// <summary>
        /// Releases resources held by this DumpFile.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged resources held by this DumpFile.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (IsStreamOwner && BaseStream != null)
                {
                    try { BaseStream.Close(); }
                    catch {}
                }
            }

            // Also runs on the finalizer path. After the disposing branch has closed the stream,
            // this is a second call on the same stream.
            if (IsStreamOwner && BaseStream != null)
            {
                try { BaseStream.Dispose(); }
                catch {}
            }
        }

        /// <summary>
        /// Releases unmanaged resources held by this DumpFile.
        /// </summary>
        ~DbDumpFile()
        {
            this.Dispose(false);
        }


        #endregion

    }
}
