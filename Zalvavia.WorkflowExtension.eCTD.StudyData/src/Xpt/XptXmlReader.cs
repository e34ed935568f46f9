/*
 * Rebuilds an XptDocument from its XML form in one forward pass of an XmlReader. Read takes the
 * document metadata and then each Member through ReadMember, which reads member metadata, then the
 * NameStrs field definitions, then the Observations, matched to those definitions by name and
 * order. Optional callbacks run after each stage and stop the whole read by returning false;
 * _stopRequested carries such a stop back to Read, which returns whatever was gathered. Without an
 * observation callback, every observation is kept on its member.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.eCTD.StudyData.Xpt.Exceptions;

namespace Zalvavia.Workflow.Extension.eCTD.StudyData.Xpt;

/// <summary>
/// Holds per-read state in _stopRequested, which is reset at the start of each Read, so one
/// instance must not run two reads at the same time.
/// </summary>
internal class XptXmlReader
{
    /// <summary>
    /// Each callback returns true to let reading go on and false to stop it. A null callback lets
    /// reading go on.
    /// </summary>
    private readonly Func<XptDocument, bool>? _documentMetadataReadHandler;
    private readonly Func<XptMember, bool>? _memberMetaDataReadHandler;
    private readonly Func<XptMember, bool>? _nameStrReadHandler;
    private readonly Func<XptMember, XptObservation, bool>? _observationHandler;
    private readonly Func<XptDocument, XptMember, bool>? _endOfMemberHandler;
    private readonly IWorkflowEngine _engine;
    /// <summary>
    /// Set when a member-level or observation callback returns false. Read checks it after adding
    /// each member and returns at once.
    /// </summary>
    private bool _stopRequested;

    internal XptXmlReader(
        IWorkflowEngine engine,
        Func<XptDocument, bool>? documentMetadataReadHandler = null,
        Func<XptMember, bool>? memberMetaDataReadHandler = null,
        Func<XptMember, bool>? nameStrReadHandler = null,
        Func<XptMember, XptObservation, bool>? observationHandler = null,
        Func<XptDocument, XptMember, bool>? endOfMemberHandler = null)
    {
        _engine = engine;
        _documentMetadataReadHandler = documentMetadataReadHandler;
        _memberMetaDataReadHandler = memberMetaDataReadHandler;
        _nameStrReadHandler = nameStrReadHandler;
        // A supplied handler replaces StoreObservationInMember, so observations stay on the member
        // only if that handler adds them itself.
        _observationHandler = observationHandler ?? StoreObservationInMember;
        _endOfMemberHandler = endOfMemberHandler;
    }

    private static bool StoreObservationInMember(XptMember member, XptObservation observation)
    {
        member.Observations.Add(observation);
        return true;
    }

    internal XptDocument Read(Stream inputStream)
    {
        XptDocument document = new();
        _stopRequested = false;
        // Dropping whitespace keeps the reader on elements, so the reader.Name checks that end the
        // member, NameStr and Observation loops see the next tag.
        XmlReaderSettings settings = new() { IgnoreWhitespace = true };
        using var xmlReader = XmlReader.Create(inputStream, settings);
        xmlReader.MoveToContent();

        xmlReader.ReadStartElement(XptConstants.XmlTagDocument);
        ReadDocumentMetadata(xmlReader, document);
        if (_documentMetadataReadHandler != null && !_documentMetadataReadHandler(document))
            return document;

        // ReadMember returns null when the current node is not a Member, which ends the loop at
        // the root's end tag, including for a document with no members.
        var member = ReadMember(xmlReader);
        while (member != null)
        {
            // Added before the stop checks, so a member cut short by a callback is still in the
            // result, filled up to the stage where reading stopped.
            document.Members.Add(member);
            if (_stopRequested)
                return document;
            if (_endOfMemberHandler != null && !_endOfMemberHandler(document, member))
                return document;
            member = ReadMember(xmlReader);
        }

        xmlReader.ReadEndElement();
        return document;
    }

    private void ReadDocumentMetadata(XmlReader reader, XptDocument document)
    {
        // The metadata children must appear in exactly this order, since
        // ReadElementContentAsString throws an XmlException when the current element has another
        // name.
        reader.ReadStartElement(XptConstants.XmlTagDocumentMetadata);

        document.SasVersion = reader.ReadElementContentAsString(XptConstants.XmlTagDocumentMetadataSasVersion, string.Empty);
        document.OperatingSystem = reader.ReadElementContentAsString(XptConstants.XmlTagDocumentMetadataOperatingSystem, string.Empty);
        document.CreationDate = ReadDateTimeFromElement(reader, XptConstants.XmlTagDocumentMetadataCreationDate);
        document.ModificationDate = ReadDateTimeFromElement(reader, XptConstants.XmlTagDocumentMetadataModificationDate);

        reader.ReadEndElement();
    }

    private XptMember? ReadMember(XmlReader reader)
    {
        if (reader.Name != XptConstants.XmlTagMember) return null;

        var member = new XptMember();
        // ReadAttributeValue moves onto the attribute's text node, whose Value is then the name.
        // MoveToElement below must return to the Member element before ReadStartElement can
        // consume it.
        if (!reader.MoveToAttribute(XptConstants.XmlTagMemberName) || !reader.ReadAttributeValue())
        {
            throw new Exception(_engine.Localization.Get(LocalDef.I18N_TXT_RPT_ECTD_XML_READER_MEMBER_WITHOUT_NAME_ERROR));
        }
        member.DataSetName = reader.Value;
        reader.MoveToElement();

        reader.ReadStartElement(XptConstants.XmlTagMember);
        ReadMemberMetadata(reader, member);
        if (_memberMetaDataReadHandler != null && !_memberMetaDataReadHandler(member))
        {
            // Stops with only metadata read, leaving this member's NameStrs and Observations
            // unread.
            _stopRequested = true;
            return member;
        }

        ReadNameStrs(reader, member);
        if (_nameStrReadHandler != null && !_nameStrReadHandler(member))
        {
            _stopRequested = true;
            return member;
        }

        ReadObservations(reader, member);
        // When the observation callback stopped the read, the Observation, Observations and Member
        // end tags stay unread, so the member is returned as is.
        if (_stopRequested)
            return member;

        reader.ReadEndElement();
        return member;
    }

    private void ReadMemberMetadata(XmlReader reader, XptMember member)
    {
        reader.ReadStartElement(XptConstants.XmlTagMemberMetadata);

        // The text is turned into a bool by the engine's BoolFromString. XptXmlWriter writes it
        // with bool.ToString, that is True or False.
        member.IsDataSetCreated = _engine.BoolFromString(reader.ReadElementContentAsString(XptConstants.XmlTagMemberMetadataIsDataSetCreated, string.Empty));
        member.DataSetLabel = reader.ReadElementContentAsString(XptConstants.XmlTagMemberMetadataDataSetLabel, string.Empty);
        member.DataSetType = reader.ReadElementContentAsString(XptConstants.XmlTagMemberMetadataDataSetType, string.Empty);
        member.SasVersion = reader.ReadElementContentAsString(XptConstants.XmlTagMemberMetadataSasVersion, string.Empty);
        member.OperatingSystem = reader.ReadElementContentAsString(XptConstants.XmlTagMemberMetadataOperatingSystem, string.Empty);
        member.CreationDate = ReadDateTimeFromElement(reader, XptConstants.XmlTagMemberMetadataCreationDate);
        member.ModificationDate = ReadDateTimeFromElement(reader, XptConstants.XmlTagMemberMetadataModificationDate);

        reader.ReadEndElement();
    }

    private void ReadNameStrs(XmlReader reader, XptMember member)
    {
        reader.ReadStartElement(XptConstants.XmlTagNameStrs);

        while (reader.Name == XptConstants.XmlTagNameStr)
        {
            reader.ReadStartElement(XptConstants.XmlTagNameStr);

            // The fourteen children are read in exactly the order XptXmlWriter.WriteNameStrs
            // writes them. Integer elements are read as int and narrowed to short, except
            // Position.
            var nameStr = new XptNameStr
            {
                Type = ReadNameStrTypeFromElement(reader, XptConstants.XmlTagNameStrType, _engine),
                HashOfName = (short)reader.ReadElementContentAsInt(XptConstants.XmlTagNameStrHashOfName, string.Empty),
                Length = (short)reader.ReadElementContentAsInt(XptConstants.XmlTagNameStrLength, string.Empty),
                Index = (short)reader.ReadElementContentAsInt(XptConstants.XmlTagNameStrIndex, string.Empty),
                Name = reader.ReadElementContentAsString(XptConstants.XmlTagNameStrName, string.Empty),
                Label = reader.ReadElementContentAsString(XptConstants.XmlTagNameStrLabel, string.Empty),
                Format = reader.ReadElementContentAsString(XptConstants.XmlTagNameStrFormat, string.Empty),
                FormatFieldLength =
                    (short)reader.ReadElementContentAsInt(XptConstants.XmlTagNameStrFormatFieldLength, string.Empty),
                FormatNumberOfDecimals =
                    (short)reader.ReadElementContentAsInt(XptConstants.XmlTagNameStrFormatNumberOfDecimals, string.Empty),
                FormatJustification =
                    ReadJustificationFromElement(reader, XptConstants.XmlTagNameStrFormatJustification, _engine),
                InputFormat = reader.ReadElementContentAsString(XptConstants.XmlTagNameStrInputFormat, string.Empty),
                InputFormatLength =
                    (short)reader.ReadElementContentAsInt(XptConstants.XmlTagNameStrInputFormatLength, string.Empty),
                InputFormatDecimals =
                    (short)reader.ReadElementContentAsInt(XptConstants.XmlTagNameStrInputFormatDecimals, string.Empty),
                Position = reader.ReadElementContentAsInt(XptConstants.XmlTagNameStrPosition, string.Empty),
            };
            member.NameStrs.Add(nameStr);

            reader.ReadEndElement(); // NameStr
        }

        reader.ReadEndElement(); // NameStrs
    }

    private void ReadObservations(XmlReader reader, XptMember member)
    {
        reader.ReadStartElement(XptConstants.XmlTagObservations);

        while (reader.Name == XptConstants.XmlTagObservation)
        {
            reader.ReadStartElement(XptConstants.XmlTagObservation);
            XptObservation observation = new();

            // Values are read in the member's NameStrs order, each from an element named after its
            // field, so a missing or reordered value element makes ReadElementContentAsString
            // throw. Values is keyed by the XptNameStr object itself.
            foreach (var nameStr in member.NameStrs)
            {
                var value = reader.ReadElementContentAsString(nameStr.Name, string.Empty);
                // If a name str of type Char, is filled with an empty string, we store
                // a string of length zero. The XPT format (I think) doesn't specify
                // whether to store an empty string.
                if (nameStr.Type == XptNameStrType.Char)
                {
                    observation.Values[nameStr] = value;
                }
                else
                {
                    // Any type other than Char is parsed as a double, so an empty numeric value
                    // throws a FormatException.
                    observation.Values[nameStr] = double.Parse(value);
                }
            }

            // Never null here, since the constructor falls back to StoreObservationInMember. A
            // false result stops the read with this Observation element still open.
            if (_observationHandler != null && !_observationHandler.Invoke(member, observation))
            {
                _stopRequested = true;
                return;
            }
            reader.ReadEndElement();
        }

        reader.ReadEndElement();
    }

    private static DateTime ReadDateTimeFromElement(XmlReader reader, string elementName)
    {
        // For example, 15-05-21 09:56:15 becomes 15 May 2021, 09:56:15. Text in any other shape
        // throws a FormatException.
        return DateTime.ParseExact(reader.ReadElementContentAsString(elementName, string.Empty),
                XptConstants.XmlDateFormat, CultureInfo.InvariantCulture);
    }

    private static XptNameStrType ReadNameStrTypeFromElement(XmlReader reader, string elementName,
        IWorkflowEngine engine)
    {
        var typeValue = reader.ReadElementContentAsString(elementName, string.Empty);
        // Enum.TryParse accepts the member name written by XptXmlWriter, such as Char. Text it
        // rejects is put into the localized message as {0}.
        if (!Enum.TryParse<XptNameStrType>(typeValue, out var type))
        {
            throw new Exception(string.Format(engine.Localization.Get(LocalDef.I18N_TXT_RPT_ECTD_XML_READER_INVALID_NAMESTR_TYPE_ERROR), typeValue));
        }

        return type;
    }

    private static XptJustification ReadJustificationFromElement(XmlReader reader, string elementName,
        IWorkflowEngine engine)
    {
        var justificationValue = reader.ReadElementContentAsString(elementName, string.Empty);
        if (!Enum.TryParse<XptJustification>(justificationValue, out var justification))
        {
            throw new Exception(string.Format(engine.Localization.Get(LocalDef.I18N_TXT_RPT_ECTD_XML_READER_INVALID_FORMAT_JUSTIFICATION_ERROR), justificationValue));
        }

        return justification;
    }
}
