using System;
using System.IO;
using System.Linq;
using System.Text;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.eCTD.StudyData.Xpt
{
    /// <summary>
    /// Streams a transport file in 80-byte records. Each optional handler may return false to stop
    /// reading; the member read so far is then still added to the document.
    /// </summary>
    public class XptReader
    {
        private const int ChunkSize = 80;//Fixed byte length of a chunk in the XPT file format.

        private readonly Func<XptDocument, bool> _documentMetadataReadHandler;
        private readonly Func<XptMember, bool> _metaDataReadHandler;
        private readonly Func<XptMember, bool> _nameStrReadHandler;
        private readonly Func<XptMember, bool> _endOfMemberHandler;
        private readonly bool _createObservationObjects;
        private readonly Func<XptMember, XptObservation, bool> _observationHandler;
        private readonly IWorkflowEngine _engine;

        private bool _continueReading = true;

        public XptReader(IWorkflowEngine engine, Func<XptDocument, bool> documentMetadataReadHandler = null,
            Func<XptMember, bool> metaDataReadHandler = null, Func<XptMember, bool> nameStrReadHandler = null,
            Func<XptMember, XptObservation, bool> observationHandler = null,
            Func<XptMember, bool> endOfMemberHandler = null,
            bool createObservationObjects = true)
        {
            _engine = engine;
            _documentMetadataReadHandler = documentMetadataReadHandler;
            _metaDataReadHandler = metaDataReadHandler;
            _nameStrReadHandler = nameStrReadHandler;
            // Without an observation handler, rows are kept in member.Observations, so the
            // document holds the whole file in memory.
            _observationHandler = observationHandler ?? StoreObservationInDocument;
            _endOfMemberHandler = endOfMemberHandler;
            _createObservationObjects = createObservationObjects;
        }

        // Read the XPT file and store all members, namestrings and observations into objects.
        public XptDocument ReadDocument(Stream stream)
        {
            // Reset so the same reader can read a second stream after an earlier one was stopped
            // early.
            _continueReading = true;
            XptDocument document = new XptDocument();
            int bytesToRead = ChunkSize;//XPT header cells are always 80 bytes long.
            byte[] buffer = new byte[bytesToRead];

            ReadLibraryHeader(stream, document, buffer, bytesToRead); //Extracts general document metadata

            if (_documentMetadataReadHandler != null && !_documentMetadataReadHandler(document))
            {
                return document;
            }

            // ReadMember returns null only at a clean end of stream before a member header.
            XptMember member = ReadMember(stream, buffer, bytesToRead);

            while (member != null)
            {
                document.Members.Add(member);//Save the new member in the list of members.
                // This handler runs after the member is fully read or stopped; returning false
                // ends reading, as does any earlier handler returning false.
                if (_endOfMemberHandler != null && !_endOfMemberHandler(member))
                {
                    return document;
                }
                
                if (!_continueReading)
                {
                    return document;
                }
                member = ReadMember(stream, buffer, bytesToRead);
            }

            return document;
        }

        // Extract general document metadata.
        private void ReadLibraryHeader(Stream stream, XptDocument document, byte[] buffer, int bytesToRead)
        {
            // The library header is three 80-byte records: the fixed marker, then versions and
            // creation date, then the modification date.
            var libraryHeaderReadErrorMessage
                    = _engine.Localization.Get("i18n_txt_rpt_ectd_xpt_reader_read_library_header_error");
            int bytesRead = stream.Read(buffer, 0, bytesToRead);
            string cell1A = Encoding.ASCII.GetString(buffer, 0, bytesRead);
            if (bytesRead != bytesToRead ||
                !cell1A.StartsWith(
                    "HEADER RECORD*******LIBRARY HEADER RECORD!!!!!!!000000000000000000000000000000"))
            {
                throw new IOException(libraryHeaderReadErrorMessage);
            }

            bytesRead = stream.Read(buffer, 0, bytesToRead);
            if (bytesRead != bytesToRead)
            {
                throw new IOException(libraryHeaderReadErrorMessage);
            }

            string cell1B = Encoding.ASCII.GetString(buffer, 0, bytesRead);
            // Offsets 24 and 32 hold 8-byte version and operating system fields; offset 64 holds a
            // 16-character date text.
            document.SasVersion = XptDataConverter.RemoveNullCharacters(cell1B.Substring(24, 8)).TrimEnd();
            document.OperatingSystem = XptDataConverter.RemoveNullCharacters(cell1B.Substring(32, 8)).TrimEnd();
            document.CreationDate = XptDataConverter.ConvertToDateTime(cell1B.Substring(64, 16));

            bytesRead = stream.Read(buffer, 0, bytesToRead);
            if (bytesRead != bytesToRead)
            {
                throw new IOException(libraryHeaderReadErrorMessage);
            }

            string cell1C = Encoding.ASCII.GetString(buffer, 0, bytesRead);
            document.ModificationDate = XptDataConverter.ConvertToDateTime(cell1C.Substring(0, 16));
        }

        // Each member has a header, a descriptor header, namestrs and observations. (See PDF documentation of the XPT file format)
        private XptMember ReadMember(Stream stream, byte[] buffer, int bytesToRead)
        {
            XptMember member = new XptMember();
            var nameStrLength = ReadMemberHeader(stream, member, buffer, bytesToRead);
            if (nameStrLength == -1)
            {
                return null;
            }
            
            ReadDscrptrHeader(stream, member, buffer, bytesToRead);

            if (_metaDataReadHandler != null && !_metaDataReadHandler(member))
            {
                _continueReading = false;
                return member;
            }

            ReadNameStrings(stream, member, buffer, bytesToRead, nameStrLength);

            if (_nameStrReadHandler != null && !_nameStrReadHandler(member))
            {
                _continueReading = false;
                return member;
            }

            ReadObsHeader(stream, buffer, bytesToRead);
            ReadObservations(stream, buffer, member);
            
            return member;
        }

        // This meta information about the member is needed to read the following namestrings (Column information) and observations (Values).
        private int ReadMemberHeader(Stream stream, XptMember member, byte[] buffer, int bytesToRead)
        {
            var memberHeaderReadErrorMessage
                = _engine.Localization.Get("i18n_txt_rpt_ectd_xpt_reader_read_member_header_error");
            int bytesRead = stream.Read(buffer, 0, bytesToRead);
            // Zero bytes at a member boundary is the normal end of file; a partial record falls
            // through to the exception below.
            if (bytesRead <= 0)
            { 
                return -1; //Reached end of the file stream. Nothing to read. All observations of all members are read.
            }
            string headerRecord1 = Encoding.ASCII.GetString(buffer, 0, bytesRead);
            // The marker ends before the last digits, so the namestr length, such as 0140, is not
            // part of the check and is parsed separately.
            if (bytesRead != bytesToRead || 
                !headerRecord1.StartsWith("HEADER RECORD*******MEMBER  HEADER RECORD!!!!!!!000000000000000001600000000"))
            {
                throw new IOException(memberHeaderReadErrorMessage);
            }

            try
            {
                var headerRecord1Trimmed = headerRecord1.TrimEnd();
                // Example: a record ending "...000000000000000001600000000140" plus trailing
                // blanks gives 140. The value sizes every namestr record read later.
                return int.Parse(headerRecord1Trimmed.Substring(headerRecord1Trimmed.Length - 4, 4));//The namestring length is stored in the last four characters of the header
            }
            catch (Exception e)
            {
                throw new IOException(memberHeaderReadErrorMessage, e);
            }
        }

        // This is needed information about the data of this member, but not really needed to interpret the actual member data.
        private void ReadDscrptrHeader(Stream stream, XptMember member, byte[] buffer, int bytesToRead)
        {
            var descriptorHeaderReadErrorMessage = _engine.Localization.Get("i18n_txt_rpt_ectd_xpt_reader_read_descriptor_header_error");
            int bytesRead = stream.Read(buffer, 0, bytesToRead);
            string descHeadCell1 = Encoding.ASCII.GetString(buffer, 0, bytesRead);
            if (bytesRead != bytesToRead ||
                !descHeadCell1.StartsWith(
                    "HEADER RECORD*******DSCRPTR HEADER RECORD!!!!!!!000000000000000000000000000000"))
            {
                throw new IOException(descriptorHeaderReadErrorMessage);
            }

            bytesRead = stream.Read(buffer, 0, bytesToRead);
            if (bytesRead != bytesToRead)
            {
                throw new IOException(descriptorHeaderReadErrorMessage);
            }

            string descHeadCell2 = Encoding.ASCII.GetString(buffer, 0, bytesRead);
            member.DataSetName = descHeadCell2.Substring(8, 8).TrimEnd();
            // The second descriptor record holds the 8-character data set name at offset 8;
            // MemberRead and the search job compare against it.
            member.IsDataSetCreated = descHeadCell2.Substring(16, 8).TrimEnd().Equals("SASDATA");
            member.SasVersion = XptDataConverter.RemoveNullCharacters(descHeadCell2.Substring(24, 8)).TrimEnd();
            member.OperatingSystem = XptDataConverter.RemoveNullCharacters(descHeadCell2.Substring(32, 8)).TrimEnd();
            member.CreationDate = XptDataConverter.ConvertToDateTime(descHeadCell2.Substring(64, 16));

            bytesRead = stream.Read(buffer, 0, bytesToRead);
            if (bytesRead != bytesToRead)
            {
                throw new IOException(descriptorHeaderReadErrorMessage);
            }

            string descHeadCell3 = Encoding.ASCII.GetString(buffer, 0, bytesRead);
            member.ModificationDate = XptDataConverter.ConvertToDateTime(descHeadCell3.Substring(0, 16));
            member.DataSetLabel = descHeadCell3.Substring(32, 40).TrimEnd();
            member.DataSetType = descHeadCell3.Substring(72, 8).TrimEnd();
        }

        // Namestrings are the column descriptions. Whenever we need the data of a specific column we first need to read the position and type of the
        // column from namestrings. This data is needed to extract the observation data.
        private void ReadNameStrings(Stream stream, XptMember member, byte[] buffer, int bytesToRead, int nameStrLength)
        {
            var nameStrHeaderReadErrorMessage
                = _engine.Localization.Get("i18n_txt_rpt_ectd_xpt_reader_read_namestr_header_error");
            int bytesRead = stream.Read(buffer, 0, bytesToRead);
            string headerRecord1 = Encoding.ASCII.GetString(buffer, 0, bytesRead);
            if (bytesRead != bytesToRead ||
                !headerRecord1.StartsWith(
                    "HEADER RECORD*******NAMESTR HEADER RECORD!!!!!!!000000"))
            {
                throw new IOException(nameStrHeaderReadErrorMessage);
            }

            // The column count is the four digits at offsets 54 to 57, for example "0003" gives 3
            // columns.
            int nameStrCount = int.Parse(headerRecord1.Substring(54, 4));//Read the amount of namestrings (column descriptions)
            var nameStrs = new System.Collections.Generic.List<XptNameStr>(nameStrCount);
            byte[] nameStrBuffer = new byte[nameStrLength];

            for (int nameStrIndex = 0; nameStrIndex < nameStrCount; nameStrIndex++)//Iterate over all columns and read the namestring for each column
            {
                bytesRead = stream.Read(nameStrBuffer, 0, nameStrLength);
                if (bytesRead != nameStrLength)
                {
                    throw new IOException(_engine.Localization.Get("i18n_txt_rpt_ectd_xpt_reader_read_namestr_header_incomplete_error"));
                }

                nameStrs.Add(new XptNameStr(nameStrBuffer));//Store namestring meta data in an object
            }

            // The namestr block is padded to a whole record. Example: 3 × 140 = 420 bytes, 420 %
            // 80 = 20, so 60 bytes are skipped. With an exact multiple the result is 80 and
            // nothing is skipped.
            int bytesToFillUpLastChunk = ChunkSize - ((nameStrLength * nameStrCount) % ChunkSize);//Namestrings almost never fit exactly in one or more chunks, so we need to read to the end of the last chunk before we can move on to the observations
            if (bytesToFillUpLastChunk < ChunkSize)
            {
                // Seek requires a seekable stream; ReadObservations also seeks back.
                stream.Seek(bytesToFillUpLastChunk, SeekOrigin.Current);//Read to the end of the last chunk
            }

            member.NameStrs = nameStrs;
        }

        private void ReadObsHeader(Stream stream, byte[] buffer, int bytesToRead)
        {
            var observationHeaderReadErrorMessage
                = _engine.Localization.Get("i18n_txt_rpt_ectd_xpt_reader_read_observation_header_error");
            int bytesRead = stream.Read(buffer, 0, bytesToRead);
            string obsHeadCell1 = Encoding.ASCII.GetString(buffer, 0, bytesRead);
            if (bytesRead != bytesToRead ||
                !obsHeadCell1.StartsWith(
                    "HEADER RECORD*******OBS     HEADER RECORD!!!!!!!000000000000000000000000000000"))
            {
                throw new IOException(observationHeaderReadErrorMessage);
            }
        }

        private void ReadObservations(Stream stream, byte[] buffer, XptMember member)
        {
            // The row length is the sum of the column lengths, for example 8 + 8 + 20 = 36 bytes.
            // Rows run across record boundaries, so bytes are copied one at a time into
            // observationBuffer.
            int observationLength = member.NameStrs.Aggregate(0, (i, nameStr) => i + nameStr.Length);
            byte[] observationBuffer = new byte[observationLength];
            int obsBufIndex = 0;

            int bytesRead = stream.Read(buffer, 0, buffer.Length);//Read one chunk of data from the file stream

            while (bytesRead == buffer.Length)//Every XPT file is divided into chunks of ChunkSize bytes lenght
            {
                for (int chunkIndex = 0; chunkIndex < buffer.Length; chunkIndex++)//Iterate over all bytes in the current chunk
                {
                    // The check runs on the whole record for every byte, but it can only match on
                    // the first byte of a record, before any byte of that record is copied.
                    if (IsNewMemberHeader(buffer))//In order to verify if we read the entirety of a member, we check, if the next chunk is extension to the observation data, or the start of a new member.
                    {
                        //There is a new member following. So we end reading this members observations.
                        stream.Seek(-buffer.Length, SeekOrigin.Current);//Move back in the file stream, so the next member can read it from the header again.
                        return;
                    }

                    observationBuffer[obsBufIndex] = buffer[chunkIndex];//Data of the current observation
                    obsBufIndex++;

                    //Since we already know how large one observation (One dataset) is, we can directly check if we are at the end of an observation.
                    if (obsBufIndex == observationLength)
                    {
                        obsBufIndex = 0;
                        // Blank padding at the end of the last record can fill a whole row; such a
                        // row is dropped, so a real row made only of blanks is dropped too.
                        if (!IsObservationEmpty(observationBuffer))//If the observation is nothing but space characters, it is not a valid observation.
                        {
                            XptObservation observation = null;
                            // With object creation off, the handler gets null and must not read
                            // the row.
                            if (_createObservationObjects)
                            {
                                observation = new XptObservation(observationBuffer, member.NameStrs);
                            }

                            // Returning false stops this member and any following ones.
                            if (!_observationHandler(member, observation))
                            {
                                _continueReading = false;
                                return;
                            }
                        }
                    }
                }

                bytesRead = stream.Read(buffer, 0, buffer.Length); //Read the next chunk from the stream
            }

            // After the loop, a short final read that leaves the position off an 80-byte boundary
            // means the file does not end on a whole record.
            if (bytesRead > 0 && stream.Position % ChunkSize != 0
                              || bytesRead > ChunkSize)//Problem during read of the file. Most likely a problem in this application
            {
                throw new Exception(string.Format(
                    _engine.Localization.Get("i18n_txt_rpt_ectd_xpt_reader_byte_offset_error"),
                    bytesRead, stream.Position, observationLength, ChunkSize));
            }
        }

        //Identifies whether the provided buffer contains the memberHeader string.
        internal static bool IsNewMemberHeader(byte[] buffer)
        {
            return Encoding.ASCII.GetString(buffer).StartsWith(
                "HEADER RECORD*******MEMBER  HEADER RECORD!!!!!!!000000000000000001600000000");
        }

        //An observation is empty it consis only of space characters.
        private static bool IsObservationEmpty(byte[] bytes)
        {
            return bytes.All(b => b == ' ');
        }

        private bool StoreObservationInDocument(XptMember member, XptObservation observation)
        {
            member.Observations.Add(observation);
            return true;
        }
    }
}
