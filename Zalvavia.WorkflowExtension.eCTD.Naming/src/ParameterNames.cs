/*
 * Parameter name strings for the naming actions: backbone key, index XML file, DTD skipping, check
 * type and whether cross-application links are included.
 */
namespace Zalvavia.Workflow.Extension.eCTD.Naming
{
    public static class ParameterNames
    {
        public const string BackboneKey = "backbone_key";
        public const string XmlFile = "xml_file";
        public const string IgnoreDtd = "ignore_dtd";
        public const string CheckType = "check_type";
        public const string IncludeCrossApplicationLinks = "include_cross_application_links";
    }
}
