/*
 * Holds the fixed GUID identifiers of the XML workflow actions. Each action class exposes its
 * entry through its Id property as ActionIds.X.ToString(), so these values are the identities the
 * engine sees for those actions. The GUIDs are parsed once, when the static class is first used.
 */
using System;

namespace Zalvavia.Workflow.Extension.XmlGeneric
{
    /// <summary>
    /// Changing a value here changes the Id string of the matching action, so workflows that stored
    /// the old identifier would no longer find it. Each value must also stay distinct from the
    /// others.
    /// </summary>
    public static class ActionIds
    {
        /// <summary>
        /// Guid.Parse accepts the braced form used throughout. ToString() later yields the default
        /// hyphenated form, in lowercase and without braces.
        /// </summary>
        public static readonly Guid AddXPathHelper = Guid.Parse("{E23F5AFA-DBEC-48EA-8E12-D15F2F5897E8}");
        public static readonly Guid CheckValueUniqueness = Guid.Parse("{4C1E5998-BB97-42E0-865D-D043B5965223}");
        public static readonly Guid CheckValueUniquenessBackbones = Guid.Parse("{3B5C00E9-70ED-464E-B5EE-C07132C4B0BD}");
        public static readonly Guid CheckXPathValueBackbones = Guid.Parse("{8AAC9B8C-7054-4089-9A70-29B5C5696510}");
        public static readonly Guid CheckXPathValueSingleFile = Guid.Parse("{B878A0EE-B877-43C1-8236-55761FD2556A}");
        public static readonly Guid ConcatMultipleXPathValuesBackbones = Guid.Parse("{A656A6F5-FC4C-4B22-A0BA-01035BC297B1}");
        public static readonly Guid ConcatMultipleXPathValuesSingleFile = Guid.Parse("{45B3C471-348B-453C-BEC6-3E5F1948644B}");
        public static readonly Guid GetAttributeValueFromNode = Guid.Parse("{F62F9992-9126-4B6B-BADA-2E3DFFC56E8A}");
        public static readonly Guid GetElementNameFromNode = Guid.Parse("{3CA88E6D-75DA-4154-B68D-F01A759F76F7}");
        public static readonly Guid GetInnerOuterXml = Guid.Parse("{9BFD04A2-C8F8-4FE6-8A53-441C8E7D78FE}");
        public static readonly Guid GetInnerOuterXmlFromMultipleNodes = Guid.Parse("{2E4ECE5E-DE73-458E-94E3-A0568828A81A}");
        public static readonly Guid GetInnerOuterXmlFromNode = Guid.Parse("{0384EF1C-21F9-4A75-9650-D3F91E69DE5B}");
        public static readonly Guid GetXPath = Guid.Parse("{3F988BD0-7A63-473D-B32E-48A39E5CA1F3}");
        public static readonly Guid GetXPathInnerTextFromNode = Guid.Parse("{BEC16ED6-CA89-4C50-B050-3F8C787E3B18}");
        public static readonly Guid GetXPathInnerTextFromNodeMultiple = Guid.Parse("{A83F1055-EBF3-439C-9DCD-EA0BD682EE3A}");
        public static readonly Guid RetrieveDataFromJson = Guid.Parse("{5D979503-4E02-4912-859A-8FF58A0FB35F}");
        public static readonly Guid RetrieveDataFromXmlBackbones = Guid.Parse("{BE3DED41-9809-4964-A30C-03EA074CE421}");
        public static readonly Guid RetrieveDataFromXmlSingleFile = Guid.Parse("{6C80ED55-7F53-43C4-A21D-8216BCF3DA51}");
        /// <summary>
        /// This entry is written in lowercase, unlike the rest. Guid.Parse ignores case, so its Id
        /// string has the same lowercase format as all the others.
        /// </summary>
        public static readonly Guid SignXmlFile = Guid.Parse("{e11f7868-b1a2-45ac-9403-924baf152bc1}");
        public static readonly Guid TransformJsonToXml = Guid.Parse("{6E0EB71A-9635-41E8-86E3-25AE98E2506C}");
        public static readonly Guid TransformXml = Guid.Parse("{57E2649E-9254-4BFE-806B-63EB94634605}");
        public static readonly Guid TransformXmlToJson = Guid.Parse("{CBDA252C-519E-4867-9C1A-377A2BFA3568}");
        public static readonly Guid ValidateXml = Guid.Parse("{A0674881-E934-4B07-B574-E4F5B5DFA704}");
        public static readonly Guid ValidateXmlFragment = Guid.Parse("{E9324D82-B71C-4A68-9945-DE7197117F8E}");
        public static readonly Guid VerifyXmlSignature = Guid.Parse("{69245DE5-12D2-49A4-A50C-21A17B108919}");
    }
}
