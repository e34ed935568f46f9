/*
 * Converts a source stream into the XML layout that XptXmlReader reads, by handing its Write
 * methods to an XptReader as callbacks so elements are written while the source is read. The
 * callbacks open and close elements across calls: WriteMemberMetaData leaves Member open,
 * WriteNameStrs leaves Observations open, and WriteEndOfMember closes both, so well-formed output
 * depends on that call order. Every text value passes through WriteElementString, which replaces
 * characters not allowed in XML and records any replacement in _hasAnythingChanged.
 */
using System;
using System.IO;
using System.Xml;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.StudyData.Xpt;

/// <summary>
/// Dispose disposes the XmlWriter, which flushes buffered output. Because the XmlWriter is created
/// with default settings, it leaves the target stream open.
/// </summary>
public class XptXmlWriter : IDisposable
{
    private readonly XmlWriter _writer;
    private readonly string? _invalidCharacterReplacement;
    /// <summary>
    /// When true, WriteNameStrs returns false, asking the reader to stop after the field
    /// definitions so no observations are written.
    /// </summary>
    private readonly bool _onlyMetaData;
    private readonly ILogger _logger;
    // Set to true if anything changed during the conversion
    private bool _hasAnythingChanged;

    public XptXmlWriter(Stream targetStream, string? invalidCharacterReplacement, bool onlyMetaData, ILogger logger)
    {
        _writer = XmlWriter.Create(targetStream);
        _invalidCharacterReplacement = invalidCharacterReplacement;
        _onlyMetaData = onlyMetaData;
        _logger = logger;
    }

    public bool ConvertToXml(Stream sourceStream, IWorkflowEngine engine)
    {
        // Reset so the result reports only replacements made during this conversion.
        _hasAnythingChanged = false;
        _writer.WriteStartDocument();
        _writer.WriteStartElement(XptConstants.XmlTagDocument);
        var xptReader = new XptReader(engine,
            WriteDocumentMetaData,
            WriteMemberMetaData,
            WriteNameStrs,
            WriteObservation,
            WriteEndOfMember,
            true);
        xptReader.ReadDocument(sourceStream);
        // WriteEndDocument closes every element still open. That includes the root and any Member
        // and Observations left open when the read stops early, as with _onlyMetaData.
        _writer.WriteEndDocument();
        // Output may still sit in the XmlWriter's buffer until Dispose, so dispose this writer
        // before reading the target stream.
        return _hasAnythingChanged;
    }

    private bool WriteDocumentMetaData(XptDocument document)
    {
        _writer.WriteStartElement(XptConstants.XmlTagDocumentMetadata);
        WriteElementString(XptConstants.XmlTagDocumentMetadataSasVersion, document.SasVersion);
        WriteElementString(XptConstants.XmlTagDocumentMetadataOperatingSystem, document.OperatingSystem);
        // Dates use XmlDateFormat, the pattern XptXmlReader parses back with ParseExact.
        WriteElementString(XptConstants.XmlTagDocumentMetadataCreationDate, document.CreationDate.ToString(XptConstants.XmlDateFormat));
        WriteElementString(XptConstants.XmlTagDocumentMetadataModificationDate, document.ModificationDate.ToString(XptConstants.XmlDateFormat));
        _writer.WriteEndElement();
        return true;
    }

    private bool WriteMemberMetaData(XptMember xptMember)
    {
        // Member stays open across calls, and WriteEndOfMember closes it after the observations.
        _writer.WriteStartElement(XptConstants.XmlTagMember);
        // The name attribute must come before any child element, since an XmlWriter can write
        // attributes only while the start tag is still open.
        _writer.WriteAttributeString(XptConstants.XmlTagMemberName, xptMember.DataSetName);
        _writer.WriteStartElement(XptConstants.XmlTagMemberMetadata);
        WriteElementString(XptConstants.XmlTagMemberMetadataIsDataSetCreated, xptMember.IsDataSetCreated.ToString());
        WriteElementString(XptConstants.XmlTagMemberMetadataDataSetLabel, xptMember.DataSetLabel);
        WriteElementString(XptConstants.XmlTagMemberMetadataDataSetType, xptMember.DataSetType);
        WriteElementString(XptConstants.XmlTagMemberMetadataSasVersion, xptMember.SasVersion);
        WriteElementString(XptConstants.XmlTagMemberMetadataOperatingSystem, xptMember.OperatingSystem);
        WriteElementString(XptConstants.XmlTagMemberMetadataCreationDate, xptMember.CreationDate.ToString(XptConstants.XmlDateFormat));
        WriteElementString(XptConstants.XmlTagMemberMetadataModificationDate, xptMember.ModificationDate.ToString(XptConstants.XmlDateFormat));
        _writer.WriteEndElement();
        return true;
    }

    private bool WriteNameStrs(XptMember xptMember)
    {
        _writer.WriteStartElement(XptConstants.XmlTagNameStrs);
        foreach (var nameStr in xptMember.NameStrs)
        {
            _writer.WriteStartElement(XptConstants.XmlTagNameStr);
            // Enum names such as Numeric or Char are written, which the reader turns back into
            // values with Enum.TryParse.
            WriteElementString(XptConstants.XmlTagNameStrType, nameStr.Type.ToString());
            WriteElementString(XptConstants.XmlTagNameStrHashOfName, nameStr.HashOfName.ToString());
            WriteElementString(XptConstants.XmlTagNameStrLength, nameStr.Length.ToString());
            WriteElementString(XptConstants.XmlTagNameStrIndex, nameStr.Index.ToString());
            WriteElementString(XptConstants.XmlTagNameStrName, nameStr.Name);
            WriteElementString(XptConstants.XmlTagNameStrLabel, nameStr.Label);
            WriteElementString(XptConstants.XmlTagNameStrFormat, nameStr.Format);
            WriteElementString(XptConstants.XmlTagNameStrFormatFieldLength, nameStr.FormatFieldLength.ToString());
            WriteElementString(XptConstants.XmlTagNameStrFormatNumberOfDecimals, nameStr.FormatNumberOfDecimals.ToString());
            // Store a string representation of the justification.
            WriteElementString(XptConstants.XmlTagNameStrFormatJustification, nameStr.FormatJustification.ToString());
            WriteElementString(XptConstants.XmlTagNameStrInputFormat, nameStr.InputFormat);
            WriteElementString(XptConstants.XmlTagNameStrInputFormatLength, nameStr.InputFormatLength.ToString());
            WriteElementString(XptConstants.XmlTagNameStrInputFormatDecimals, nameStr.InputFormatDecimals.ToString());
            WriteElementString(XptConstants.XmlTagNameStrPosition, nameStr.Position.ToString());
            _writer.WriteEndElement();
        }

        _writer.WriteEndElement();

        // Left open for WriteObservation, and WriteEndOfMember closes it first.
        _writer.WriteStartElement(XptConstants.XmlTagObservations);
        // Returns false when only metadata is wanted, which tells the reader to stop before any
        // observations.
        return !_onlyMetaData;
    }

    private bool WriteObservation(XptMember xptMember, XptObservation xptObservation)
    {
        _writer.WriteStartElement(XptConstants.XmlTagObservation);
        foreach (var nameStr in xptMember.NameStrs)
        {
            // Note that the value is written as a string to the element.
            // This way we do not loose information in case we decide to convert to a different format.
            WriteElementString(nameStr.Name, xptObservation.Values[nameStr].ToString()!);
        }

        _writer.WriteEndElement();
        return true;
    }
    private bool WriteEndOfMember(XptMember member)
    {
        // Closes Observations, then Member, the two elements left open by WriteNameStrs and
        // WriteMemberMetaData.
        _writer.WriteEndElement();
        _writer.WriteEndElement();
        return true;
    }
    private void WriteElementString(string localName, string value)
    {
        var newValue = XmlHelper.ReplaceInvalidCharacters(value, _invalidCharacterReplacement);
        // Any difference between the input and the replaced text sets the flag that ConvertToXml
        // returns, and both texts are logged.
        if (newValue != value)
        {
            _hasAnythingChanged = true;
            _logger.LogWarning("Replaced characters illegal in XML which changed \"{0}\" to \"{1}\".", value, newValue);
        }
        _writer.WriteElementString(localName, newValue);
    }

    public void Dispose()
    {
        _writer.Dispose();
    }
}
