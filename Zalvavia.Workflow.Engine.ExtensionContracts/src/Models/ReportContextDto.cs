using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1.Models
{
    public class ReportContextDto
    {
        [XmlElement(ElementName = "jobId")]
        public string JobId { get; set; }
        [XmlElement(ElementName = "translationContext")]
        public string TranslationContext { get; set; }
        [XmlElement(ElementName = "translationRevision")]
        public int TranslationRevision { get; set; }
        [XmlElement(ElementName = "application")]
        public string Application { get; set; }
        [XmlElement(ElementName = "sequence")]
        public string Sequence { get; set; }
        [XmlElement(ElementName = "jobDescription")]
        public string JobDescription { get; set; }
        [XmlElement(ElementName = "reportDescription")]
        public string ReportDescription { get; set; }
        [XmlElement(ElementName = "basePath")]
        public string BasePath { get; set; }
        [XmlElement(ElementName = "reportPath")]
        public string ReportPath { get; set; }

        [XmlIgnore]
        public DateTimeOffset? Created { get; set; }

        /// <summary>
        /// Written in round-trip form, such as 2020-01-02T03:04:05.0000000+01:00, and parsed back
        /// with its offset; a null Created gives a null string, and XmlSerializer then writes no
        /// created element.
        /// </summary>
        [XmlElement(ElementName = "created")]
        public string SerializableCreated
        {
            get =>
                Created?.ToString("o");
            set =>
                Created = DateTimeOffset.Parse(value);
        }

        [XmlElement(ElementName = "runtime")]
        public int Runtime { get; set; }
        [XmlElement(ElementName = "profile")]
        public string Profile { get; set; }
        [XmlElement(ElementName = "userId")]
        public int? UserId { get; set; }
        /// <summary>
        /// Found by XmlSerializer's ShouldSerialize naming rule, so no userId element is written
        /// while UserId is null.
        /// </summary>
        public bool ShouldSerializeUserId()
        {
            return UserId != null;
        }
        [XmlElement(ElementName = "resultOkColor")]
        public string ResultOkColor { get; set; }
        [XmlArray("severities")]
        [XmlArrayItem("severity")]
        public List<ReportSeverityDto> Severities { get; set; }
        [XmlIgnore]
        public Dictionary<string, string[]> Attributes
        {
            get
            {
                // Turns the pending list into the dictionary once and then clears it, so later
                // reads return that same dictionary; each value array is reused as it stands.
                // Example: one element with key a and values x, y gives a dictionary mapping a to
                // those two values. Two elements with the same key make ToDictionary throw.
                if (_pendingAttributes != null)
                {
                    _attributes = _pendingAttributes.ToDictionary(x => x.Key, x => x.Values);
                    _pendingAttributes = null;
                }
                return _attributes;
            }
            set
            {
                // Clearing the pending list stops a list set earlier from replacing this
                // dictionary on the next read.
                _attributes = value;
                _pendingAttributes = null;
            }
        }

        private Dictionary<string, string[]> _attributes;
        /// <summary>
        /// Holds the list from SerializableAttributes until Attributes next reads it; it is null at
        /// every other time.
        /// </summary>
        private List<AttributeElement> _pendingAttributes;

        [XmlArray(ElementName = "attributes")]
        [XmlArrayItem(ElementName = "attribute")]
        public List<AttributeElement> SerializableAttributes
        {
            // Returns the list last set, so items added to it reach Attributes on its next read;
            // otherwise builds a new list from Attributes, or null when there are none.
            get =>
                _pendingAttributes ?? Attributes?.Select(x => new AttributeElement { Key = x.Key, Values = x.Value }).ToList();
            // The list is kept as given and turned into Attributes when that is next read.
            set =>
                _pendingAttributes = value;
        }
    }
}
