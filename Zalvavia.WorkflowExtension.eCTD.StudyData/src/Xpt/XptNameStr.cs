/*
 * Describes one column of an XPT member: its type, its byte width and offset within a row, its
 * name, label and formats. These are either set directly or decoded from one binary namestr
 * record.
 */
using System;
using System.Text;

namespace Zalvavia.Workflow.Extension.eCTD.StudyData.Xpt
{
    public class XptNameStr
    {
        public XptNameStrType Type { get; set; }
        public short HashOfName { get; set; }
        public short Length { get; set; }
        public short Index { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public string Format { get; set; }
        public short FormatFieldLength { get; set; }
        public short FormatNumberOfDecimals { get; set; }
        public XptJustification FormatJustification { get; set; }
        public string InputFormat { get; set; }
        public short InputFormatLength { get; set; }
        public short InputFormatDecimals { get; set; }
        /// <summary>
        /// Byte offset of this column inside one observation row; XptObservation reads Length bytes
        /// starting here.
        /// </summary>
        public int Position { get; set; }

        public XptNameStr()
        {
        }

        /// <summary>
        /// Fields sit at fixed offsets in the record: the 8-byte name at 8, the 40-byte label at
        /// 16, the format at 56, the input format at 72 and the position at 84. Bytes 70–71 are
        /// skipped, and the writer fills them with zeros. Text fields lose only trailing spaces.
        /// </summary>
        public XptNameStr(byte[] bytes)
        {
            Type = (XptNameStrType) XptDataConverter.ConvertToShort(bytes, 0);
            HashOfName = XptDataConverter.ConvertToShort(bytes, 2);
            Length = XptDataConverter.ConvertToShort(bytes, 4);
            Index = XptDataConverter.ConvertToShort(bytes, 6);
            // Encoding.ASCII turns any byte above 127 into '?'.
            Name = Encoding.ASCII.GetString(bytes, 8, 8).TrimEnd();
            Label = Encoding.ASCII.GetString(bytes, 16, 40).TrimEnd();
            Format = Encoding.ASCII.GetString(bytes, 56, 8).TrimEnd();
            FormatFieldLength = XptDataConverter.ConvertToShort(bytes, 64);
            FormatNumberOfDecimals = XptDataConverter.ConvertToShort(bytes, 66);
            FormatJustification = (XptJustification) XptDataConverter.ConvertToShort(bytes, 68);
            InputFormat = Encoding.ASCII.GetString(bytes, 72, 8).TrimEnd();
            InputFormatLength = XptDataConverter.ConvertToShort(bytes, 80);
            InputFormatDecimals = XptDataConverter.ConvertToShort(bytes, 82);
            Position = XptDataConverter.ConvertToInt(bytes, 84);
        }

        public override string ToString()
        {
            return
                $"Type: {Type}, HashOfName: {HashOfName}, Length: {Length}, Index: {Index}, Name: {Name}, Label: {Label}, Format: {Format}, FormatFieldLength: {FormatFieldLength}, FormatNumberOfDecimals: {FormatNumberOfDecimals}, FormatJustification: {FormatJustification}, InputFormat: {InputFormat}, InputFormatLength: {InputFormatLength}, InputFormatDecimals: {InputFormatDecimals}, Position: {Position}";
        }
    }
}
