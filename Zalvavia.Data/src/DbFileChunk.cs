using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Configuration;
using static Zalvavia.Cryptography.HashAlgorithms;

namespace Zalvavia.Data
{
    /// <summary>
    /// Represents a single data chunk for DbFileStream.
    /// </summary>
    public class DbFileChunk
    {
        // 4 (type) + 1 (compressed) + 8 (length) + 8 (decomp. length) + 8 (item count) + 16 (hash) + 19 (reserved/free)
        private const int HeaderSize = 64;

        /// <summary>
        /// Gets/sets the chunk type info.
        /// </summary>
        public int ChunkType { get; set; }

        /// <summary>
        /// Gets/sets the number of items contained in the chunk.
        /// </summary>
        public long ItemCount { get; set; }

        /// <summary>
        /// Gets the memory stream containing the actual chunk data.
        /// </summary>
        public MemoryStream DataStream { get; private set; }

        /// <summary>
        /// Gets the current length of the data chunk -OR- 0 if no data is loaded yet.
        /// </summary>
        public long DataLength
        {
            // The cast to int overflows for streams of 2 GB or more.
            get { return (DataStream != null ? (int)DataStream.Length : 0); }
        }

        /// <summary>
        /// Creates a new chunk with the specified type.
        /// </summary>
        /// <returns>New <see cref="DbFileChunk"/> instance.</returns>
        public static DbFileChunk Create()
        {
            return Create(0);
        }

        /// <summary>
        /// Creates a new chunk with the specified type.
        /// </summary>
        /// <param name="chunkType">Integer type of chunk.</param>
        /// <returns>New <see cref="DbFileChunk"/> instance.</returns>
        public static DbFileChunk Create(int chunkType)
        {
            return new DbFileChunk
            {
                ChunkType = chunkType,
                DataStream = new MemoryStream(),
                ItemCount = 0
            };
        }

        /// <summary>
        /// Reads a chunk from <paramref name="baseStream"/>.
        /// </summary>
        /// <param name="baseStream">Stream to read chunk from.</param>
        /// <returns>New <see cref="DbFileChunk"/> instance.</returns>
        public static DbFileChunk Read(Stream baseStream)
        {
            return Read(baseStream, false);
        }

        /// <summary>
        /// Reads a chunk from <paramref name="baseStream"/>.
        /// </summary>
        /// <param name="baseStream">Stream to read chunk from.</param>
        /// <param name="headerOnly">Flag indicating whether or not the chunk data itself should be loaded.</param>
        /// <returns>New <see cref="DbFileChunk"/> instance.</returns>
        public static DbFileChunk Read(Stream baseStream, bool headerOnly)
        {
            DbFileChunk chunk = new DbFileChunk();

            chunk.ReadChunk(baseStream, headerOnly);

            return chunk;
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        private DbFileChunk()
        {
        }

        /// <summary>
        /// Writes the chunk to <paramref name="baseStream"/>, optionally compressed.
        /// </summary>
        /// <param name="baseStream">Stream wrapped by the chunk.</param>
        /// <param name="compressed">Flag indicating whether or not to compress the chunk.</param>
        public void Write(Stream baseStream, bool compressed)
        {
            byte[] rawData = DataStream.ToArray();
            // The hash covers the uncompressed data, so the reader compares it only after
            // decompression.
            byte[] checksum = MD5.ComputeHash(rawData);

            long rawDataSize = rawData.Length;

            if (compressed)
            {
                // compress data
                MemoryStream compData = new MemoryStream();
                // leaveOpen is true so compData can still be read after Close flushes the gzip
                // footer.
                GZipStream gzip = new GZipStream(compData, CompressionMode.Compress, true);

                gzip.Write(rawData, 0, rawData.Length);
                // The gzip output is complete only after Close, which must come before ToArray.
                gzip.Close();

                rawData = compData.ToArray();
            }

            long rawDataLength = rawData.Length;

            // header begins here
            byte[] chunkHeader = new byte[HeaderSize];
            BinaryWriter wtr = new BinaryWriter(new MemoryStream(chunkHeader, true));

            wtr.Write(ChunkType);
            wtr.Write((byte)(compressed ? 1 : 0));
            // The header keeps both lengths: the stored (maybe compressed) byte count, then the
            // original size used to size the decompression buffer.
            wtr.Write(rawDataLength);
            wtr.Write(rawDataSize);
            wtr.Write(ItemCount);
            wtr.Write(checksum);
            // xtra header space

            baseStream.Write(chunkHeader, 0, HeaderSize);
            baseStream.Write(rawData, 0, (int)rawDataLength);
        }

        /// <summary>
        /// Reads the chunk from <paramref name="baseStream"/>, optionally skipping data in exchange for length.
        /// </summary>
        /// <param name="baseStream">Stream wrapped by the chunk.</param>
        /// <param name="headerOnly">Flag indicating whether or not the header or a header and data should be read.</param>
        private void ReadChunk(Stream baseStream, bool headerOnly)
        {
            byte[] chunkHeader = new byte[HeaderSize];

            if (HeaderSize != baseStream.Read(chunkHeader, 0, HeaderSize))
            {
                throw new Exception("Unable to read chunk header: Unexpected end of file.");
            }

            BinaryReader rdr = new BinaryReader(new MemoryStream(chunkHeader, false));

            // header begins here
            ChunkType = rdr.ReadInt32();
            bool compressed = rdr.ReadByte() == 1;
            long dataLength = rdr.ReadInt64();
            long dataSize = rdr.ReadInt64();
            ItemCount = rdr.ReadInt64();
            byte[] dataHash = rdr.ReadBytes(16);

            // xtra header space

            if (headerOnly)
            {
                if (dataLength > 0)
                {
                    // Skipping needs a seekable stream; only the header fields are set, and
                    // DataStream stays null.
                    baseStream.Seek(dataLength, SeekOrigin.Current);
                }
            }
            else
            {
                byte[] rawData = new byte[dataLength];

                // Reads until the whole chunk is in; a truncated file is rejected.
                int read = 0;

                while (read < dataLength)
                {
                    int got = baseStream.Read(rawData, read, (int)dataLength - read);

                    if (got == 0)
                    {
                        throw new Exception("Unable to read chunk data: Unexpected end of file.");
                    }

                    read += got;
                }

                if (compressed)
                {
                    GZipStream gzip = new GZipStream(new MemoryStream(rawData), CompressionMode.Decompress);
                    byte[] buffer = new byte[dataSize];
                    int offset = 0;

                    while (offset < dataSize)
                    {
                        int bytesRead = gzip.Read(buffer, offset, buffer.Length - offset);

                        if (bytesRead == 0)
                        {
                            break;
                        }

                        offset += bytesRead;
                    }

                    // The decompressed size must match the header exactly, or the chunk is
                    // rejected.
                    if (dataSize != offset)
                    {
                        throw new Exception("Error decompressing chunk.");
                    }

                    rawData = buffer;
                }

                // Checksum checks are off unless the app setting ValidateDbFileChunkChecksum is
                // "true" in any case.
                if (ValidateChecksum)
                {
                    if (!dataHash.SequenceEqual(MD5.ComputeHash(rawData)))
                    {
                        throw new Exception("Invalid data checksum.");
                    }
                }

                DataStream = new MemoryStream(rawData);
            }
        }

        /// <summary>
        /// Gets or sets a flag determining whether or not to validate the DB file chunk checksum.
        /// </summary>
        public static bool ValidateChecksum { get; set; } = "true".Equals(ConfigurationManager.AppSettings["ValidateDbFileChunkChecksum"], StringComparison.OrdinalIgnoreCase);
    }
}
