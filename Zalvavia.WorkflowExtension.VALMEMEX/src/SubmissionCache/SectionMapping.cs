/*
 * Maps a legacy section to a code and lists keywords to add, read by XmlSerializer from attributes
 * and repeated KeywordsToAdd elements.
 */
using System.Xml.Serialization;

namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;

public class SectionMapping
{
    [XmlAttribute("legacy")]
    public string Legacy { get; set; }

    [XmlAttribute("ectd4_code")]
    public string Code { get; set; }

    [XmlElement]
    public List<AdditionalKeyword> KeywordsToAdd { get; set; } = [];
}

public class AdditionalKeyword
{
    [XmlAttribute("ectd4_keyword_type")]
    public string KeywordType { get; set; }

    [XmlAttribute("ectd4_type")]
    public string Type { get; set; }
}
