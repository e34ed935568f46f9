/*
 * Derives machine-bound license keys and moves license data to and from files. BuildHardwareKey
 * takes a hardware identifier (a long enough cached id, otherwise CPU data, an alternate id or a
 * system serial), appends a fixed string and any KeyPrefix, and encrypts it with EncryptText. It
 * then turns the first 16 bytes of the Base64 result into a delimited key kept in HardwareKey, and
 * BuildFormattedKey shapes a fixed string the same way. The Load helpers query WMI on the first
 * call and keep the result in static fields guarded by loaded flags. File helpers read and write
 * whole files, or text under a path joined to a stream name through handle calls, and their Try
 * wrappers turn exceptions into default values.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace HardwareLicense
{
    internal partial class EmbeddedLicenseProvider : LicenseProvider
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static String EncryptText(String text)
        {
            // placeholder key material
            byte[] key = new byte[32];
            byte[] iv = new byte[16];
            MemoryStream buffer = new MemoryStream();

            // The cipher comes from the factory, so its block size and padding are set there; only
            // the mode is forced to CBC here.
            SymmetricAlgorithm algorithm = EmbeddedResources.CipherFactory.CreateAlgorithm();

            algorithm.Mode = global::System.Security.Cryptography.CipherMode.CBC;

            ICryptoTransform encryptor = algorithm.CreateEncryptor(key, iv);
            CryptoStream cryptoStream = new CryptoStream(buffer, encryptor, global::System.Security.Cryptography.CryptoStreamMode.Write);
            // Text is encoded as UTF-16 before encryption, and key and IV are built the same way
            // on every call, so equal input text always gives equal output.
            byte[] plain = global::System.Text.Encoding.Unicode.GetBytes(text);

            cryptoStream.Write(plain, 0, plain.Length);
            // FlushFinalBlock writes the padded last block into buffer; reading buffer before this
            // call would miss it.
            cryptoStream.FlushFinalBlock();
            byte[] encrypted = buffer.ToArray();
            buffer.Close();
            cryptoStream.Close();
            return Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// With refresh true the method also rebuilds HardwareKey as a side effect, prepends
        /// KeyPrefix and stores the result in LastFormattedKey; with refresh false it only formats
        /// the fixed string from GetString(1802), with no prefix and no stored state.
        /// </summary>
        internal static string BuildFormattedKey(bool refresh)
        {
            if (refresh)
            {
                BuildHardwareKey();
            }

            string key = EmbeddedResources.CipherFactory.GetString(1802);
            if (refresh && KeyPrefix.Length > 0)
            {
                key = KeyPrefix + key;
            }

            key = EncryptText(key);
            // Base64 characters are ASCII, so in UTF-16 each takes two bytes and the 16 bytes read
            // below cover only the first 8 characters; the rest of the ciphertext does not affect
            // the key.
            byte[] bytes = System.Text.Encoding.Unicode.GetBytes(key);

            key = "";
            for (int i = 0; i < 16; i++)
            {
                // Each byte is rendered with the format string from GetString(1742), and the
                // pieces are joined in byte order.
                key += bytes[i].ToString(EmbeddedResources.CipherFactory.GetString(1742));
            }

            key = EmbeddedResources.CipherFactory.GetString(1886) + key + EmbeddedResources.CipherFactory.GetString(1892);
            // The four inserts run in sequence, so each index counts positions in the string
            // already lengthened by the earlier inserts; String.Insert throws if an index passes
            // the current length.
            key = key.Insert(9, EmbeddedResources.CipherFactory.GetString(60));
            key = key.Insert(14, EmbeddedResources.CipherFactory.GetString(60));
            key = key.Insert(19, EmbeddedResources.CipherFactory.GetString(60));
            key = key.Insert(24, EmbeddedResources.CipherFactory.GetString(60));

            // Only refreshed keys are remembered, so LastFormattedKey reflects the latest call
            // that also rebuilt HardwareKey.
            if (refresh)
            {
                LastFormattedKey = key;
            }

            return key;
        }

        internal static string BuildHardwareKey()
        {
            byte[] bytes;
            HardwareKey = "";
            // A cached id of at least 29 characters is reused as is and skips every hardware
            // query; a shorter or null id falls through to the lookup chain.
            if (CachedHardwareId != null && CachedHardwareId.Length >= 29)
            {
                HardwareKey = CachedHardwareId;
            }
            else
            {
                // The chain moves to the next source only when a loader throws; LoadCpuInfo
                // catches its own errors, so an empty result from it is kept rather than passed
                // on.
                try
                {
                    HardwareKey = LoadCpuInfo();
                }
                catch
                {
                    try
                    {
                        HardwareKey = LoadAlternateHardwareId();
                    }
                    catch
                    {
                        try
                        {
                            HardwareKey = LoadSystemSerial();
                        }
                        catch
                        {
                            HardwareKey = "";
                        }
                    }
                }
            }

            // Whatever the source, even an empty one, the suffix from GetString(1898) and any
            // KeyPrefix are added, so a key is still produced when no hardware data was found.
            HardwareKey += EmbeddedResources.CipherFactory.GetString(1898);
            if (KeyPrefix.Length > 0)
            {
                HardwareKey = KeyPrefix + HardwareKey;
            }

            // From here the shaping matches BuildFormattedKey step for step, so a change to one
            // must be mirrored in the other for both keys to keep the same format.
            HardwareKey = EncryptText(HardwareKey);
            {
                bytes = System.Text.Encoding.Unicode.GetBytes(HardwareKey);

                HardwareKey = "";
                for (int i = 0; i < 16; i++)
                {
                    HardwareKey += bytes[i].ToString(EmbeddedResources.CipherFactory.GetString(1742));
                }

                HardwareKey = EmbeddedResources.CipherFactory.GetString(1886) + HardwareKey + EmbeddedResources.CipherFactory.GetString(1892);
                HardwareKey = HardwareKey.Insert(9, EmbeddedResources.CipherFactory.GetString(60));
                HardwareKey = HardwareKey.Insert(14, EmbeddedResources.CipherFactory.GetString(60));
                HardwareKey = HardwareKey.Insert(19, EmbeddedResources.CipherFactory.GetString(60));
                HardwareKey = HardwareKey.Insert(24, EmbeddedResources.CipherFactory.GetString(60));
            }
            return HardwareKey;
        }

        /// <summary>
        /// Parameters arrive as path, stream, data and are reordered for WriteFileData; any
        /// exception yields 0, while a failed write that does not throw yields 33.
        /// </summary>
        internal static uint TryWriteFileData(string path, string stream, string data)
        {
            uint written;
            try
            {
                written = WriteFileData(data, path, stream);
            }
            catch
            {
                written = 0;
            }

            return written;
        }

        /// <summary>
        /// Every failure, including a missing file, comes back as an empty string, so callers
        /// cannot tell a missing stream from an empty one.
        /// </summary>
        internal static string TryReadFileText(string path, string stream)
        {
            string text;
            try
            {
                text = ReadFileText(path, stream);
            }
            catch
            {
                text = "";
            }

            return text;
        }

        internal static RsaKey CreateVerifier(string xml, int keySize)
        {
            // The key size is set before FromXmlString loads the key parameters from the XML text.
            RsaKey verifier = new RsaKey(keySize);
            verifier.FromXmlString(xml);
            return verifier;
        }

        internal static bool VerifySignature(RsaKey verifier, byte[] data, byte[] signature)
        {
            return verifier.VerifySignedData(data, signature);
        }

        internal static byte[] ReadFileBytes(String path)
        {
            byte[] data;
            using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                int offset = 0;
                int remaining = (int)file.Length;
                data = new byte[remaining];
                // Read may return fewer bytes than requested, so the loop keeps filling from the
                // next offset until the full length has been read.
                while (remaining > 0)
                {
                    int read = file.Read(data, offset, remaining);
                    offset += read;
                    remaining -= read;
                }
            }

            return data;
        }

        public static void WriteFileBytes(String path, byte[] data)
        {
            // FileMode.Create replaces the contents of an existing file.
            using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                file.Write(data, 0, data.Length);
            }
        }

        private static string ReadFileText(string path, string stream)
        {
            // The target name joins the path, the string from GetString(1982) and the stream name;
            // a handle equal to uint.MaxValue counts as failure and leads to an exception carrying
            // the path.
            uint handle = CreateFile(path + EmbeddedResources.CipherFactory.GetString(1982) + stream, GenericRead, 1, IntPtr.Zero, 3, 0, IntPtr.Zero);
            if (handle != uint.MaxValue)
            {
                // The buffer is sized from GetFileSize and decoded as ASCII in full, so each byte
                // becomes one character.
                uint size = GetFileSize(handle, IntPtr.Zero);

                byte[] buffer = new byte[size];
                uint read = 0;
                ReadFile(handle, buffer, size, ref read, IntPtr.Zero);
                CloseHandle(handle);
                return Encoding.ASCII.GetString(buffer, 0, buffer.Length);
            }

            throw new Exception(path);
        }

        private static uint WriteFileData(string data, string path, string stream)
        {
            uint written = 0;
            byte[] buffer = Encoding.ASCII.GetBytes(data);
            // Names are joined as in ReadFileText; the data is ASCII-encoded first, so characters
            // outside ASCII are not stored as given.
            uint handle = CreateFile(path + EmbeddedResources.CipherFactory.GetString(1982) + stream, GenericWrite, 2, IntPtr.Zero, 2, 0, IntPtr.Zero);

            bool success = WriteFile(handle, buffer, (uint)buffer.Length, ref written, IntPtr.Zero);
            CloseHandle(handle);
            // The handle is closed before the result is checked, so it is released on both paths;
            // on failure 33 replaces the byte count.
            if (!success)
            {
                return 33;
            }

            return written;
        }

        private static string LoadSystemSerial()
        {
            // SystemSerialLoaded is set after the attempt even when the query fails, so WMI is not
            // queried again and later calls return the cached value.
            if (!SystemSerialLoaded)
            {
                try
                {
                    string serial = string.Empty;

                    // The first record whose property value is non-empty wins; records whose
                    // property read throws are skipped.
                    foreach (WmiRecord record in new WmiQuery(EmbeddedResources.CipherFactory.GetString(1988), EmbeddedResources.CipherFactory.GetString(2022)).GetRecords())
                    {
                        if (serial == string.Empty)
                        {
                            try
                            {
                                serial = record[EmbeddedResources.CipherFactory.GetString(2022)].ToString();
                                if (serial.Length == 0)
                                {
                                    serial = string.Empty;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }

                    CachedSystemSerial = serial;
                }
                catch
                {
                }

                SystemSerialLoaded = true;
            }

            if (CachedSystemSerial == string.Empty)
            {
                CachedSystemSerial = "";
            }

            return CachedSystemSerial;
        }

        private static string LoadCpuInfo()
        {
            if (!CpuInfoLoaded)
            {
                // The flag is set before the query, so a failed query is not retried and
                // CachedCpuInfo keeps whatever it held before.
                CpuInfoLoaded = true;
                try
                {
                    PropertyBag properties = QueryWmiProperties(EmbeddedResources.CipherFactory.GetString(2048));
                    // The three property texts are joined in a fixed order, and changing that
                    // order changes every hardware key derived from them.
                    CachedCpuInfo = GetPropertyText(properties, EmbeddedResources.CipherFactory.GetString(2082)) + GetPropertyText(properties, EmbeddedResources.CipherFactory.GetString(2100)) + GetPropertyText(properties, EmbeddedResources.CipherFactory.GetString(2128));
                }
                catch
                {
                }

                if (CachedCpuInfo == string.Empty)
                {
                    CachedCpuInfo = "";
                }
            }

            return CachedCpuInfo;
        }

        private static string LoadBoardId()
        {
            if (!BoardIdLoaded)
            {
                try
                {
                    // The direct lookup is tried first; WMI is used only when it returns an empty
                    // string.
                    string boardId = LoadBoardIdDirect();
                    if (boardId.Length == 0)
                    {
                        boardId = string.Empty;
                        WmiQuery query = new WmiQuery(EmbeddedResources.CipherFactory.GetString(2156));
                        foreach (WmiRecord record in query.GetRecords())
                        {
                            if (boardId != string.Empty)
                            {
                                break;
                            }

                            try
                            {
                                // A record qualifies only when its GetString(2226) property,
                                // lowercased, equals GetString(2248) and its GetString(2260)
                                // property is non-empty; the loop stops at the first match.
                                if (record[EmbeddedResources.CipherFactory.GetString(2226)] != null && record[EmbeddedResources.CipherFactory.GetString(2226)].ToString().ToLower() == EmbeddedResources.CipherFactory.GetString(2248) && record[EmbeddedResources.CipherFactory.GetString(2260)] != null && record[EmbeddedResources.CipherFactory.GetString(2260)].ToString().Length > 0)
                                {
                                    boardId = record[EmbeddedResources.CipherFactory.GetString(2260)].ToString().ToUpper();
                                    // The value is uppercased and the same separator string used
                                    // to join paths and stream names is removed from it.
                                    boardId = boardId.Replace(EmbeddedResources.CipherFactory.GetString(1982), "");
                                }
                            }
                            catch
                            {
                            }
                        }
                    }

                    CachedBoardId = boardId;
                }
                catch
                {
                }

                // As in LoadSystemSerial, the flag is set after the attempt, so a failed lookup is
                // cached too.
                BoardIdLoaded = true;
            }

            if (CachedBoardId == string.Empty)
            {
                CachedBoardId = "";
            }

            return CachedBoardId;
        }
    }
}
