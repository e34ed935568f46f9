/*
 * Turns an XPT stream into CSV text. ConvertToCsv wraps the output writer in an
 * XptCsvConvertingJob and hands the job's two methods to XptReader as callbacks. The member
 * callback writes a header line of variable names, and the observation callback writes one row in
 * the same column order. The job carries the writer, separator and meta-data flag, which the
 * callbacks don't receive as arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.eCTD.StudyData.Xpt
{
    class XptCsvWriter
    {
        public static void ConvertToCsv(Stream inputStream, Stream outputStream, string separationString, bool onlyMetaData, IWorkflowEngine engine)
        {
            if (string.IsNullOrEmpty(separationString))
            {
                separationString = ",";
            }
            // Disposing the StreamWriter flushes the buffered text and also closes outputStream.
            using (StreamWriter writer = new StreamWriter(outputStream))
            {
                XptCsvConvertingJob job = new XptCsvConvertingJob(writer, separationString, onlyMetaData);
                XptReader reader = new XptReader(engine, null, null,  job.WriteHeaders, job.WriteObservation, null, true);
                reader.ReadDocument(inputStream);
            }
        }

        internal static void WriteHeaders(XptMember xptMember, StreamWriter writer, string separationString)
        {
            writer.WriteLine(string.Join(separationString, xptMember.NameStrs.Select(str => QuoteCsvField(str.Name, separationString))));
        }

        /// <summary>
        /// Wraps the field in double quotes and doubles each embedded quote when it holds a comma,
        /// quote, CR, LF or the separator; e.g. a"b;c with separator ";" becomes "a""b;c". A comma
        /// triggers quoting even when another separator is in use.
        /// </summary>
        internal static string QuoteCsvField(string value, string separationString)
        {
            if (value.Contains(',') || value.Contains('"') || value.Contains('\r') || value.Contains('\n') || value.Contains(separationString))
            {
                StringBuilder sb = new StringBuilder();
                sb.Append('"');
                foreach (char c in value)
                {
                    sb.Append(c);
                    if (c == '"')
                    {
                        sb.Append('"');
                    }
                }
                sb.Append('"');
                return sb.ToString();
            }
            return value;
        }

        internal static void WriteObservation(XptMember xptMember, StreamWriter writer, XptObservation xptObservation, string separationString)
        {
            // Columns follow the order of NameStrs, which matches the header line, and each value
            // is looked up in the observation by its NameStr entry.
            List<string> values = new List<string>(xptMember.NameStrs.Count);
            foreach (var item in xptMember.NameStrs)
            {
                values.Add(QuoteCsvField(xptObservation.Values[item].ToString(), separationString));
            }
            writer.WriteLine(string.Join(separationString, values));
        }
    }

    class XptCsvConvertingJob
    {
        private readonly StreamWriter _writer;
        private readonly string _separationString;
        private readonly bool _onlyMetaData;
        
        internal XptCsvConvertingJob(StreamWriter writer, string separationString, bool onlyMetaData)
        {
            _writer = writer;
            _separationString = separationString;
            _onlyMetaData = onlyMetaData;
            // Every line this job writes ends with CRLF, whatever the platform default is.
            _writer.NewLine = "\r\n";
        }

        internal bool WriteHeaders(XptMember member)
        {
            XptCsvWriter.WriteHeaders(member, _writer, _separationString);
            // The return value goes back to the reader and is false exactly when only meta data
            // was requested.
            return !_onlyMetaData;
        }

        internal bool WriteObservation(XptMember member, XptObservation observation)
        {
            XptCsvWriter.WriteObservation(member, _writer, observation, _separationString);
            return true;
        }
    }
}
