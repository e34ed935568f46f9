/*
 * Maps a check's result to XML attributes, with the numeric level written through a string so that
 * level 0 becomes an empty attribute.
 */
using System.Xml.Serialization;

namespace Zalvavia.JobManagementServices.Report.Contracts.XmlReport
{
    public class CheckResult
    {
        [XmlAttribute("name")]
        public string Name { get; set; } = string.Empty;

        [XmlAttribute("i18n")]
        public string I18N { get; set; } = string.Empty;

        [XmlAttribute("reportcolor")]
        public string Color { get; set; } = "#00AA00";

        [XmlIgnore]
        public int Level { get; set; }

        [XmlAttribute("level")]
        public string StringLevel
        {
            get => Level == 0 ? string.Empty : $"{Level}";
            // An empty string maps back to level 0. Any other text must parse as an integer, or
            // int.Parse throws.
            set => Level = value == string.Empty ? 0 : int.Parse(value);
        }
    }
}
