/*
 * Converts an XML representation of study data into an XPT byte stream by handing XptXmlReader
 * callbacks that write as the data arrives. The library header is written once. Then, for each
 * member, the member, descriptor, namestr and observation headers are written, followed by each
 * row and padding to the record width. Every fixed-width text field is space-padded, and a value
 * too long for its field throws StringTooLongException instead of being truncated. Record
 * alignment is derived from the target stream's total length, and the writer disposes that stream.
 */
using System;
using System.IO;
using System.Text;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.eCTD.StudyData.Xpt.Exceptions;

namespace Zalvavia.Workflow.Extension.eCTD.StudyData.Xpt
{
    internal class XptWriter : IDisposable
    {
        /// <summary>
        /// ASCII space, used to pad fixed-width text fields.
        /// </summary>
        private const byte PlaceholderByte = 32;

        private readonly Stream _targetStream;
        private readonly IWorkflowEngine _engine;

        internal XptWriter(Stream targetStream, IWorkflowEngine engine)
        {
            _targetStream = targetStream;
            _engine = engine;
        }

        public void ConvertFromXml(Stream inputStream)
        {
            // The reader calls the handlers in the order the data appears; each handler here
            // returns true, so reading never stops early.
            XptXmlReader reader = new XptXmlReader(_engine, DocumentMetadataReadHandler, null, NameStrReadHandler,
                ObservationHandler, EndOfMemberHandler);
            reader.Read(inputStream);
        }

        private bool DocumentMetadataReadHandler(XptDocument document)
        {
            // The 78-character literal is padded with two spaces to a full 80-byte record. The
            // next record holds 8+8+8+8+8+24 = 64 bytes before the creation date, the offset from
            // which the reader takes that date.
            WriteString("HEADER RECORD*******LIBRARY HEADER RECORD!!!!!!!000000000000000000000000000000");
            PadTo80Bytes();
            WriteString("SAS", 8);
            WriteString("SAS", 8);
            WriteString("SASLIB", 8);
            WriteString(document.SasVersion, 8, nameof(XptDocument.SasVersion));
            WriteString(document.OperatingSystem, 8, nameof(XptDocument.OperatingSystem));
            WriteString(string.Empty, 24);
            WriteDate(document.CreationDate);
            // Padded to 80 so the third library record ends on a record boundary; the reader takes
            // the modification date from its first 16 characters.
            WriteDate(document.ModificationDate, 80);

            return true;
        }

        private bool NameStrReadHandler(XptMember member)
        {
            // Write header
            WriteString("HEADER RECORD*******MEMBER  HEADER RECORD!!!!!!!000000000000000001600000000");
            // After the 75-character literal, "140" makes the trimmed header end in "0140". The
            // reader parses that as a namestr length of 140 bytes, the size of each record written
            // below.
            WriteString("140");
            PadTo80Bytes();

            // Write header 2
            WriteString("HEADER RECORD*******DSCRPTR HEADER RECORD!!!!!!!000000000000000000000000000000");
            PadTo80Bytes();
            // In the second descriptor record, 64 bytes of fixed fields come before the creation
            // date. The third record holds the modification date, 16 blanks, the 40-byte label at
            // offset 32 and the 8-byte type at offset 72, matching the reader.
            WriteString("SAS", 8);
            // Throws StringTooLongException when the name does not fit 8 bytes rather than truncate
            // it; the same applies to every sized field.
            WriteString(member.DataSetName, 8, nameof(XptMember.DataSetName));
            WriteString(member.IsDataSetCreated ? "SASDATA" : string.Empty, 8);
            WriteString(member.SasVersion, 8, nameof(XptMember.SasVersion));
            WriteString(member.OperatingSystem, 8, nameof(XptMember.OperatingSystem));
            WriteString(string.Empty, 24);
            WriteDate(member.CreationDate);
            WriteDate(member.ModificationDate);
            WriteString(string.Empty, 16);
            WriteString(member.DataSetLabel, 40, nameof(XptMember.DataSetLabel));
            WriteString(member.DataSetType, 8, nameof(XptMember.DataSetType));

            // Write name strings
            WriteString(
                $"HEADER RECORD*******NAMESTR HEADER RECORD!!!!!!!000000{member.NameStrs.Count.ToString("D4")}00000000000000000000");
            PadTo80Bytes();

            // The header above carries the column count as four digits at offset 54, e.g. 12
            // columns as "0012", which is where the reader takes it from.
            foreach (var nameStr in member.NameStrs)
            {
                // Fields follow the offsets XptNameStr decodes, so the position ends at byte 88,
                // and the 52 zero bytes at the end bring each record to 140.
                WriteShort((short) nameStr.Type);
                WriteShort(nameStr.HashOfName);
                WriteShort(nameStr.Length);
                WriteShort(nameStr.Index);

                WriteString(nameStr.Name, 8, nameof(XptNameStr.Name));
                WriteString(nameStr.Label, 40, nameof(XptNameStr.Label));
                WriteString(nameStr.Format, 8, nameof(XptNameStr.Format));
                WriteShort(nameStr.FormatFieldLength);
                WriteShort(nameStr.FormatNumberOfDecimals);
                WriteShort((short) nameStr.FormatJustification);
                // Zero-fills bytes 70–71, which XptNameStr's constructor skips.
                RepeatCharacter('\0', 2);
                WriteString(nameStr.InputFormat, 8, nameof(XptNameStr.InputFormat));
                WriteShort(nameStr.InputFormatLength);
                WriteShort(nameStr.InputFormatDecimals);
                WriteInt(nameStr.Position);
                RepeatCharacter('\0', 52);
            }
            // Namestrs rarely end on a record boundary: with three columns, 420 bytes leave 20 in
            // the last record, so 60 spaces follow.
            PadTo80Bytes();

            WriteString("HEADER RECORD*******OBS     HEADER RECORD!!!!!!!000000000000000000000000000000");
            PadTo80Bytes();
            return true;
        }

        private bool ObservationHandler(XptMember member, XptObservation observation)
        {
            // Rows are written back to back with no padding between them, and EndOfMemberHandler
            // pads after the last row. Values are looked up by the same namestr instances the
            // member holds.
            foreach (var nameStr in member.NameStrs)
            {
                switch (nameStr.Type)
                {
                    case XptNameStrType.Numeric:
                        // Numeric values are written as the leading nameStr.Length bytes of the
                        // 8-byte value, so the row layout matches the namestr lengths and positions.
                        _targetStream.Write(XptDataConverter.ConvertFromDouble((double) observation.Values[nameStr]), 0,
                            nameStr.Length);
                        break;
                    case XptNameStrType.Char:
                        // Char values are space-padded to the column width and throw
                        // StringTooLongException if longer; the field name in the message carries
                        // the column name.
                        WriteString(observation.Values[nameStr].ToString(), nameStr.Length,
                            "XptObservation => " + nameStr.Name);
                        break;
                }
            }

            return true;
        }

        private bool EndOfMemberHandler(XptDocument document, XptMember member)
        {
            // Pads the last row out to a full record so the next member header starts on a
            // boundary.
            PadTo80Bytes();
            return true;
        }

        private void WriteInt(int value)
        {
            var bytes = XptDataConverter.ConvertFromInt(value);
            _targetStream.Write(bytes, 0, bytes.Length);
        }

        private void WriteString(string stringToWrite)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(stringToWrite);
            _targetStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Writes exactly byteCount bytes, the ASCII bytes followed by spaces, e.g. "SAS" in 8
        /// bytes is followed by five spaces.
        /// </summary>
        private void WriteString(string stringToWrite, long byteCount, string fieldName = null)
        {
            byte[] stringBytes = Encoding.ASCII.GetBytes(stringToWrite);
            if (stringBytes.Length > byteCount)//If the string is longer than the provided byteCount, throw an exception. The string would be cutoff, so it would make no sense to write it in this case.
            {
                if (fieldName != null)
                {
                    throw new StringTooLongException(stringToWrite, byteCount, fieldName, _engine);
                }
                else
                {
                    throw new StringTooLongException(stringToWrite, byteCount, _engine);
                }
            }

            //iterate the byte count and fill the target stream with bytes. Fill it with space characters if the string is shorter than the provided byte count.
            for (int i = 0; i < byteCount; i++)
            {
                _targetStream.WriteByte(i < stringBytes.Length ? stringBytes[i] : PlaceholderByte);
            }
        }

        private void RepeatCharacter(char character, int count)
        {
            byte b = (byte) character;
            for (int i = 0; i < count; i++)
            {
                _targetStream.WriteByte(b);
            }
        }

        /// <summary>
        /// Without byteCount, the converter's text is written at its own length; with byteCount, it
        /// is space-padded to that width.
        /// </summary>
        private void WriteDate(DateTime date, int? byteCount = null)
        {
            var dateString = XptDataConverter.ConvertFromDateTime(date);
            if (byteCount.HasValue)
            {
                WriteString(dateString, byteCount.Value);
            }
            else
            {
                WriteString(dateString);
            }
        }

        private void PadTo80Bytes()
        {
            // Based on the stream's total Length, so the stream has to support Length and hold
            // only this writer's output. For example, with a width of 80, a length of 78 gets 2
            // spaces.
            long distanceTo80Bytes = _targetStream.Length % XptConstants.LineWidth;
            if (distanceTo80Bytes == 0)//No need to fill if data has already exactly ChunkSize number of bytes
            {
                return;
            }

            WriteString(string.Empty, XptConstants.LineWidth - distanceTo80Bytes);//Fill the rest of the chunk with space characters.
        }

        private void WriteShort(short value)
        {
            var bytes = XptDataConverter.ConvertFromShort(value);
            _targetStream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            // The writer owns the target stream and closes it here.
            _targetStream?.Dispose();
        }
    }
}
